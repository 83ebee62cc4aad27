using System;
namespace WindowsGame1.Screens
{
    public class EndLevelDialog : Dialog
    {
        public EndLevelDialog(MainGame game)
            : base(game)
        {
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
