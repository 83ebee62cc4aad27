using System;
namespace WindowsGame1
{
    public static class DeferredRender
    {
        public enum DrawState
        {
            Normal,
            Both,
            ParallelWorldOnly,
            NonParallelWorldOnly,
        }

    }
}
