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

    }
}
