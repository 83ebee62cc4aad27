using System;
using Microsoft.Xna.Framework;

namespace SceneEditor.Elements
{
    public class TimeLine
    {
        public Matrix GetCameraPose(bool looped, float time)
        {
            throw new NotImplementedException("Level editor");
        }
    }
}
