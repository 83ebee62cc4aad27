using System;
namespace WindowsGame1
{
    public class Editor
    {
    }
}
