using System;
namespace WindowsGame1.Screens
{
    public class PauseMenuDialog : Dialog
    {
        public enum ExitType
        {
            None,
            Restart,
            Exit,
        }

        private ExitType mExitType;

        public PauseMenuDialog(MainGame game)
            : base(game)
        {
        }

        public void Setup(bool multiplayer, MainGame game)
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

        public ExitType GetExitType()
        {
            return mExitType;
        }
    }
}
