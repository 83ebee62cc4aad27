/*
 * Treats a light as a perspective camera whose view and projection matrices are rebuilt on each
 * call from the inherited position, look target and up vector plus its own lens settings.
 */
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    class Light : BaseEntity, IUpdateEntity
    {
        float mFov;
        public float Fov
        {
            get { return mFov; }
            set { mFov = value; }
        }

        float mNearZ;
        public float NearZ
        {
            get { return mNearZ; }
            set { mNearZ = value; }
        }

        float mFarZ;
        public float FarZ
        {
            get { return mFarZ; }
            set { mFarZ = value; }
        }
        
        float mAspectRatio;
        public float AspectRatio
        {
            get { return mAspectRatio; }
            set { mAspectRatio = value; }
        }

        public Light()
        {
            // 0.785 radians is about 45 degrees.
            mFov = 0.785f;
            mNearZ = 1.0f;
            mFarZ = 10.0f;
            mAspectRatio = 1.0f;
        }

        public Matrix GetViewMatrix()
        {
            return Matrix.CreateLookAt(Position, LookTarget, Up);
        }

        public Matrix GetProjectionMatrix()
        {
            // XNA throws if Fov is outside (0, π), NearZ is not positive or FarZ is not above
            // NearZ.
            return Matrix.CreatePerspectiveFieldOfView(Fov, AspectRatio, NearZ, FarZ);
        }


        public virtual void Update(float dt)
        {
        }
    }
}
