using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace WindowsGame1
{
    public class CurvedSpheres
    {
        public class CurvedLine
        {
        }
    }
}
