/*
 * Base spatial state for scene entities: a position, an up vector, a world-space point to look at,
 * and yaw and pitch angles stored as given. Derived types read these to build matrices, and
 * Translate moves the position relatively.
 */
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    public class BaseEntity
    {
        public BaseEntity()
        {
            // Defaults place the entity at the origin with +Y up, facing +Z toward the point
            // (0,0,1).
            Position = Vector3.Zero;
            Up = Vector3.Up;
            LookTarget = Vector3.UnitZ;
        }

        Vector3 mPos;
        public Vector3 Position
        {
            get { return mPos; }
            set { mPos = value; }
        }

        Vector3 mUp;
        public Vector3 Up
        {
            get { return mUp; }
            set { mUp = value; }
        }

        Vector3 mLookTarget;
        public Vector3 LookTarget
        {
            get { return mLookTarget; }
            set { mLookTarget = value; }
        }

        float mLookRotateYaw;
        public float LookYaw
        {
            get { return mLookRotateYaw; }
            set { mLookRotateYaw = value; }
        }

        float mLookRotatePitch;
        public float LookPitch
        {
            get { return mLookRotatePitch; }
            set { mLookRotatePitch = value; }
        }

        public void Translate(Vector3 trans)
        {
            Position += trans;
        }


    }
}
