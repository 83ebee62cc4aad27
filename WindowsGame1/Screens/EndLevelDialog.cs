using System;
namespace WindowsGame1.Screens
{
    /// <summary>
    /// MainGame keeps a slot for an end-of-level dialog (updated, drawn and waited on while set),
    /// but nothing creates one: levels finish through the world select. Update, Draw and
    /// IsFinished are the base dialog's.
    /// </summary>
    public class EndLevelDialog : Dialog
    {
        public EndLevelDialog(MainGame game)
            : base(game)
        {
        }
    }
}
