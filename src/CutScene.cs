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

    }
}
