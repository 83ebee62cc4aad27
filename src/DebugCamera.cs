using System;
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    class DebugCamera : Camera
    {
        public DebugCamera()
        {
            mAllowExternalUpdate = true;
        }

        public override void Update(float elapsedTime)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }
    }
}
