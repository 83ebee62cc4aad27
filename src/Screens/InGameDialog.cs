using System;
namespace WindowsGame1.Screens
{
    public class InGameDialog : Dialog
    {
    }
}
