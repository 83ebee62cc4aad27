using System;
namespace WindowsGame1.Screens
{
    public class InGameDialog : Dialog
    {
        public InGameDialog(MainGame game)
            : base(game)
        {
        }
    }
}
