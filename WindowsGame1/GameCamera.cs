/*
 * Holds a perspective camera's position, target, up vector and lens settings, and turns them into
 * XNA view and projection matrices. The base Camera ignores writes to CameraPosition, while
 * GameCamera turns them on in its constructor; Translate changes the position field directly in
 * both cases. InitFE, InitBE and InitBECompetitive fill in preset values. GetProjectionMatrix
 * falls back to InitBE(1.0f) when the near plane is not positive, and the FE matrix getters use
 * fixed values instead of the stored fields.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    public class Camera
    {
        #region constructor
        public Camera()
        {
            // Near and far stay 0 until an Init call runs, which is the case GetProjectionMatrix
            // guards against.
            CameraFov = 1.57f; //default fov
            // With this false, the CameraPosition setter drops every value it is given.
            mAllowExternalUpdate = false;
        }
        #endregion

        #region camera properties
        private Vector3 mCamTarget;
        /// <summary>
        /// Protected so that subclasses and Translate can change the position without going through
        /// the guarded setter.
        /// </summary>
        protected Vector3 mCamPosition;
        private Vector3 mCamUp;
        private float mCamFov;
        private float mNearZ;
        private float mFarZ;

        public Vector3 CameraTarget
        {
            get
            {
                return mCamTarget;
            }
            set
            {
                mCamTarget = value;
            }
        }
        public Vector3 CameraPosition
        {
            get
            {
                return mCamPosition;
            }
            set
            {
                // A rejected write is silently discarded, with no exception, and the old position
                // stays in place.
                if (mAllowExternalUpdate)
                {
                    mCamPosition = value;
                }
            }
        }

        public Vector3 CameraUp
        {
            get
            {
                return mCamUp;
            }
            set
            {
                mCamUp = value;
            }
        }

        public Vector3 CameraSide
        {
            get
            {
                // Normalized forward crossed with up, for example position (0,0,10), target origin
                // and up (0,1,0) give forward (0,0,-1) and side (1,0,0). Up is not normalized, so
                // the result's length depends on up's length and angle.
                Vector3 tVec = CameraTarget - CameraPosition;
                tVec.Normalize();
                return Vector3.Cross(tVec, mCamUp);
            }
        }
        public float CameraFov
        {
            get
            {
                return mCamFov;
            }
            set
            {
                mCamFov = value;
            }
        }

        public float CameraNearZ
        {
            get
            {
                return mNearZ;
            }
            set
            {
                mNearZ = value;
            }
        }

        public float CameraFarZ
        {
            get
            {
                return mFarZ;
            }
            set
            {
                mFarZ = value;
            }
        }

        protected bool mAllowExternalUpdate;
        #endregion

        #region class implementation
        
        public void InitFE()
        {
            // On a plain Camera this assignment has no effect because of the setter's flag.
            CameraPosition = new Vector3(0.0f, 0.0f, 10.0f);
            CameraTarget = new Vector3(0.0f, 0.0f, 0.0f);
            CameraUp = new Vector3(0.0f, 1.0f, 0.0f);

            CameraFov = 1.57f;
            CameraNearZ = 1.0f;
            CameraFarZ = 100.0f;

        }

        public void InitBE(float nearZ)
        {

            // Changes only the lens values and leaves position, target and up as they were.
            CameraFov = 0.44857144f;
            CameraNearZ = nearZ;
            CameraFarZ = 10000.0f;
            
        }

        public void InitBECompetitive()
        {

            CameraFov = 0.44857144f;
            CameraNearZ = 0.5f;
            CameraFarZ = 10000.0f;

        }

        public Matrix GetViewFEMatrix()
        {
            // Built from constants equal to the InitFE defaults, so moving the camera does not
            // change this matrix.
            Matrix tempView = Matrix.CreateLookAt( new Vector3(0.0f, 0.0f, 10.0f),
                                                   new Vector3(0.0f, 0.0f, 0.0f),
                                                   new Vector3(0.0f, 1.0f, 0.0f));                                     
            return tempView;
        }

        public Matrix GetProjectionFEMatrix(GraphicsDeviceManager devManager)
        {

            // Takes the aspect ratio from the device's current viewport, not from a passed-in one.
            Matrix tempProj = Matrix.CreatePerspectiveFieldOfView(1.57f,
                                                      (float)devManager.GraphicsDevice.Viewport.Width / (float)devManager.GraphicsDevice.Viewport.Height,
                                                      1.0f, 100.0f);

            return tempProj;
        }

        public Matrix GetViewMatrix()
        {

            Matrix tempView = Matrix.CreateLookAt(CameraPosition, CameraTarget, CameraUp);
            return tempView;
        }

        public Matrix GetProjectionMatrix(GraphicsDeviceManager devManager, Viewport viewport)
        {

            // XNA's CreatePerspectiveFieldOfView rejects a near distance that is not positive.
            // This fallback also resets the field of view and the far plane, overwriting any
            // earlier values.
            if (CameraNearZ <= 0)
            {
                InitBE(1.0f);
            }

            // The aspect comes from the given viewport, for example 1280/720 ≈ 1.78, so each
            // split-screen viewport gets its own ratio.
            Matrix tempProj = Matrix.CreatePerspectiveFieldOfView(CameraFov,
                                                      (float)viewport.Width / (float)viewport.Height,
                                                      CameraNearZ, CameraFarZ);

            return tempProj;
        }

        public Matrix GetSkyProjectionMatrix(GraphicsDeviceManager devManager, Viewport viewport)
        {

            // Fixed field of view of 1.0, with no near-plane fallback.
            Matrix tempProj = Matrix.CreatePerspectiveFieldOfView(1.0f,
                                                      (float)viewport.Width / (float)viewport.Height,
                                                      CameraNearZ, CameraFarZ);

            return tempProj;
        }

        /// <summary>
        /// Empty hook that subclasses override to move the camera each frame.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {

        }

        public void Translate(Vector3 trans)
        {

            // Writes the field directly, so it works even when mAllowExternalUpdate is false.
            mCamPosition += trans;
        }
        
        #endregion
    }

    class GameCamera : Camera
    {
        #region constructor
        public GameCamera()
        {
            // Lets outside code set CameraPosition on this camera.
            mAllowExternalUpdate = true;
        }
        #endregion


        #region class implementation
        
        public override void Update(float elapsedTime)
        {


        }
        #endregion
    }
}
