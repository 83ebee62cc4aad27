using System;
namespace WindowsGame1.Screens
{
    public class Tutorial : Dialog
    {
        public Tutorial(MainGame game)
            : base(game)
        {
        }

        public void Setup(MainGame game, int tutorialID)
        {
            throw new NotImplementedException("In-level dialogs: pause menu, tutorials, character dialogs");
        }

        public override void Update(float time)
        {
            throw new NotImplementedException("In-level dialogs: pause menu, tutorials, character dialogs");
        }

        public override void Draw(Render render)
        {
            throw new NotImplementedException("In-level dialogs: pause menu, tutorials, character dialogs");
        }
    }
}
