using System;
using Microsoft.Xna.Framework;

namespace SceneEditor.Elements
{
    /// <summary>
    /// An animation timeline of a scene object. With no camera keys the camera pose is the
    /// identity at any time.
    /// </summary>
    public class TimeLine
    {
        public Matrix GetCameraPose(bool looped, float time)
        {
            return Matrix.Identity;
        }
    }
}
