using System;
namespace WindowsGame1
{
    public class CutScene
    {
        public enum CutSceneType
        {
            Intro,
            AfterBoss1Fight,
        }

        public void StartCutScene(CutSceneType type, MainGame game)
        {
            throw new NotImplementedException("Front end: title, save slots, cut scenes, world select");
        }
    }
}
