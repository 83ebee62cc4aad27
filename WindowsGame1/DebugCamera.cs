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

        /// <summary>
        /// Flies with pad one: the left stick moves forward and sideways, the right stick turns and
        /// pitches, and the shoulder buttons move down and up.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            Input.InputData input = Input.GetInput(0);
            float speed = elapsedTime;
            float turnSpeed = elapsedTime * 1.5f;

            Vector3 forward = CameraTarget - CameraPosition;
            float distance = forward.Length();
            forward.Normalize();
            Vector3 side = CameraSide;
            side.Normalize();

            // Turning keeps the target at the same distance in front of the camera.
            Matrix turn = Matrix.CreateFromAxisAngle(CameraUp, -input.mRStick.X * turnSpeed) *
                Matrix.CreateFromAxisAngle(side, input.mRStick.Y * turnSpeed);
            forward = Vector3.TransformNormal(forward, turn);
            CameraUp = Vector3.Normalize(Vector3.TransformNormal(CameraUp, turn));

            Vector3 move = forward * input.mLStick.Y * speed + side * input.mLStick.X * speed;
            if (input.mRBButton)
                move += CameraUp * speed;
            if (input.mLBButton)
                move -= CameraUp * speed;

            Translate(move);
            CameraTarget = CameraPosition + forward * distance;
        }
    }
}
