using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    public partial class GameBoard
    {
        private void OptimizeCollisions()
        {
            
            // Every non-special curve's segments are added to the grid, so calling this twice puts
            // each segment into its cell twice.
            for (int i = 0; i < mCurvedSpheres.mCurvedLines.Count; i++)
            {
                CurvedSpheres.CurvedLine curve = mCurvedSpheres.mCurvedLines[i];
                if (curve.isSpecialType) continue;      // skip special type curved lines (level lines)
                List<Pieces.LineCollision> collisionList = curve.mCollisionList;
                for (int j = 0; j < collisionList.Count; j++)
                {
                    Pieces.LineCollision line = collisionList[j];
                    switch (line.pieceInfo.mCollisionType)
                    {
                        case Pieces.CollisionType.None:
                            // we do not want to have to check "None" collision type.
                            break;
                        default:
                            Vector3 vPos = line.mPos;    // position of the middle of the line
                            // Maps a coordinate in -1..1 onto cell index 0..mCollisionSubDivide-1.
                            // Shrinking the scale by 0.0001 keeps 1.0 inside the last cell; with 8
                            // cells, X=1.0 gives (int)(7.9999)=7, X=0 gives 3.
                            int iX = (int)((vPos.X + 1.0f) / 2.0f * (mCollisionSubDivide - 0.0001f));
                            int iY = (int)((vPos.Y + 1.0f) / 2.0f * (mCollisionSubDivide - 0.0001f));
                            int iZ = (int)((vPos.Z + 1.0f) / 2.0f * (mCollisionSubDivide - 0.0001f));

                            // Only X is tested for a negative index; Y and Z are used as computed.
                            if (iX >= 0)
                            {
                                // Cells are created lazily, so empty cells stay null and readers
                                // must expect null.
                                if (mCollisionOptimizer[iX, iY, iZ] == null)
                                {
                                    mCollisionOptimizer[iX, iY, iZ] = new List<Pieces.LineCollision>();
                                }
                                mCollisionOptimizer[iX, iY, iZ].Add(line);
                            }
                            break;

                    }

                }
            }
        }

        void AddLineCollisionToOptimizer(Pieces.LineCollision line)
        {
            switch (line.pieceInfo.mCollisionType)
            {
                case Pieces.CollisionType.None:
                    // we do not want to have to check "None" collision type.
                    break;
                default:
                    // Same cell mapping as in OptimizeCollisions; both must stay identical or
                    // lookups will miss segments added here.
                    Vector3 vPos = line.mPos;    // position of the middle of the line
                    int iX = (int)((vPos.X + 1.0f) / 2.0f * (mCollisionSubDivide - 0.0001f));
                    int iY = (int)((vPos.Y + 1.0f) / 2.0f * (mCollisionSubDivide - 0.0001f));
                    int iZ = (int)((vPos.Z + 1.0f) / 2.0f * (mCollisionSubDivide - 0.0001f));

                    if (iX >= 0)
                    {
                        if (mCollisionOptimizer[iX, iY, iZ] == null)
                        {
                            mCollisionOptimizer[iX, iY, iZ] = new List<Pieces.LineCollision>();
                        }
                        mCollisionOptimizer[iX, iY, iZ].Add(line);
                    }
                    break;

            }

        }

        /// <summary>
        /// Turns the rotating walls and carries the moving walls along their splines. Collision is
        /// always rebuilt from the stored start geometry, so no error builds up.
        /// </summary>
        public void UpdateMovingWalls(float time)
        {
            foreach (RotationList rotation in mRotationalWallCollisionList)
            {
                // Rotators with no speed of their own turn at half the activated speed, as the
                // balls riding them assume.
                rotation.mRotateValue += (rotation.mSpeed != 0 ? rotation.mSpeed : mActivatedRotationSpeed * 0.5f) * time;
                Vector3 axis = Vector3.Normalize(rotation.mCenterPoint);
                int index = 0;
                foreach (CurvedSpheres.CurvedLine curve in rotation.mCurvedLineList)
                {
                    for (int j = 0; j < curve.mCollisionList.Count; j++)
                    {
                        Pieces.LineCollision line = curve.mCollisionList[j];
                        line.mPos = Ball.RotateAroundVector(rotation.mOriginalLineCollisionList[index++], axis, rotation.mRotateValue);
                        line.mPos2 = Ball.RotateAroundVector(rotation.mOriginalLineCollisionList[index++], axis, rotation.mRotateValue);
                        curve.mCollisionList[j] = line;
                    }
                    curve.mFrom = Ball.RotateAroundVector(rotation.mOriginalLineCollisionList[index++], axis, rotation.mRotateValue);
                    curve.mTo = Ball.RotateAroundVector(rotation.mOriginalLineCollisionList[index++], axis, rotation.mRotateValue);
                }
            }

            foreach (MoveWallList wall in mMoveWallCollisionList)
            {
                // A wall without a path stays where it was built.
                if (wall.mSpline == null)
                {
                    continue;
                }
                Vector3 prevPoint = wall.mMovePoint;
                bool moving = wall.mSpline.mPieceType != Pieces.PieceType.Spline_OneDir_StepOn || wall.mSteppedOn;
                if (wall.mFlashing > 0)
                {
                    // A respawning wall blinks at the end of its run, then starts again.
                    moving = false;
                    wall.mMiscTimer -= time;
                    if (wall.mMiscTimer <= 0)
                    {
                        wall.mMiscTimer = 0.15f;
                        wall.mFlashing--;
                        if (wall.mFlashing == 0)
                        {
                            wall.mCurvedLineIndex = 0;
                            wall.mRatio = 0;
                            wall.mDirection = true;
                            wall.mSteppedOn = false;
                        }
                    }
                }
                else if (wall.mMiscTimer > 0)
                {
                    moving = false;
                    wall.mMiscTimer -= time;
                }
                if (moving)
                {
                    MoveWallAlongSpline(wall, wall.mSpline.mVelocity * time);
                }

                wall.mMovePoint = GetSplinePoint(wall);
                wall.mVelocity = time > 0 ? (wall.mMovePoint - prevPoint) / time : Vector3.Zero;

                // The outline is kept as offsets from the wall's middle along mRotateVector and
                // across it, and is placed again around the moved middle.
                Matrix move = GetWallRotation(wall);
                Vector3 middle = Vector3.Transform(wall.mAvgPoint, move);
                Vector3 forward = Vector3.Transform(wall.mRotateVector, move);
                Vector3 across = Vector3.Cross(middle, forward);
                foreach (MoveVertexData vertex in wall.mVertexData)
                {
                    vertex.mPosition1 = Vector3.Normalize(GameMath.Vec2ToVec3(vertex.mDisplacePoint1, middle, forward, across));
                    vertex.mPosition2 = Vector3.Normalize(GameMath.Vec2ToVec3(vertex.mDisplacePoint2, middle, forward, across));
                }
            }
        }

        /// <summary>
        /// Walks distance along the wall's spline from curve to curve, handling the spline's kind
        /// at either end.
        /// </summary>
        void MoveWallAlongSpline(MoveWallList wall, float distance)
        {
            List<SplineCurveDetails> curves = wall.mSpline.mCurveDetails;
            while (distance > 0)
            {
                CurvedSpheres.CurvedLine curve = curves[wall.mCurvedLineIndex].mCurveLine;
                float length = Math.Max(0.0001f, (curve.mTo - curve.mFrom).Length());
                float left = (wall.mDirection ? 1 - wall.mRatio : wall.mRatio) * length;
                if (distance < left)
                {
                    wall.mRatio += (wall.mDirection ? distance : -distance) / length;
                    return;
                }
                distance -= left;
                wall.mRatio = wall.mDirection ? 1 : 0;
                int next = wall.mCurvedLineIndex + (wall.mDirection ? 1 : -1);
                if (next >= 0 && next < curves.Count)
                {
                    wall.mCurvedLineIndex = next;
                    wall.mRatio = wall.mDirection ? 0 : 1;
                    continue;
                }
                switch (wall.mSpline.mPieceType)
                {
                    case Pieces.PieceType.Spline_OneDir_Loop:
                        wall.mCurvedLineIndex = 0;
                        wall.mRatio = 0;
                        break;
                    case Pieces.PieceType.Spline_OneDir_Respawn:
                        wall.mFlashing = 8;
                        wall.mMiscTimer = 0.15f;
                        return;
                    case Pieces.PieceType.Spline_BackForward:
                    case Pieces.PieceType.Spline_BackForward_Pause:
                    case Pieces.PieceType.Spline_Crush:
                        wall.mDirection = !wall.mDirection;
                        if (wall.mSpline.mPieceType == Pieces.PieceType.Spline_BackForward_Pause)
                        {
                            wall.mMiscTimer = 1.0f;
                            return;
                        }
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// The wall's point on its path. The lines of a path keep their own direction, so each is
        /// walked from the end that meets the line before it (the first from the path's start).
        /// </summary>
        Vector3 GetSplinePoint(MoveWallList wall)
        {
            CurvedSpheres.CurvedLine curve = wall.mSpline.mCurveDetails[wall.mCurvedLineIndex].mCurveLine;
            float fromDist = (curve.mFrom - wall.mInitPoint).LengthSquared();
            float toDist = (curve.mTo - wall.mInitPoint).LengthSquared();
            if (wall.mCurvedLineIndex > 0)
            {
                CurvedSpheres.CurvedLine prev = wall.mSpline.mCurveDetails[wall.mCurvedLineIndex - 1].mCurveLine;
                fromDist = Math.Min((curve.mFrom - prev.mFrom).LengthSquared(), (curve.mFrom - prev.mTo).LengthSquared());
                toDist = Math.Min((curve.mTo - prev.mFrom).LengthSquared(), (curve.mTo - prev.mTo).LengthSquared());
            }
            if (toDist < fromDist)
            {
                return Vector3.Normalize(Vector3.Lerp(curve.mTo, curve.mFrom, wall.mRatio));
            }
            return Vector3.Normalize(Vector3.Lerp(curve.mFrom, curve.mTo, wall.mRatio));
        }

        /// <summary>
        /// The rotation about the board centre that carries the spline's start to the wall's
        /// current point; the wall's mesh and outline were made at the start.
        /// </summary>
        Matrix GetWallRotation(MoveWallList wall)
        {
            Vector3 axis = Vector3.Cross(wall.mInitPoint, wall.mMovePoint);
            float sin = axis.Length();
            if (sin < 0.000001f)
            {
                return Matrix.Identity;
            }
            float angle = (float)Math.Atan2(sin, Vector3.Dot(wall.mInitPoint, wall.mMovePoint));
            return Matrix.CreateFromAxisAngle(axis / sin, angle);
        }

        public float GetRotateValue(int wallIdx, out Vector3 axis)
        {
            RotationList rotation = mRotationalWallCollisionList[wallIdx];
            axis = Vector3.Normalize(rotation.mCenterPoint);
            return rotation.mRotateValue;
        }

        /// <summary>
        /// The translation that goes with GetWallMatrixTransform, so that the pair turns the
        /// wall's mesh about the board centre.
        /// </summary>
        public Vector3 GetWallValue(int wallIdx)
        {
            MoveWallList wall = mMoveWallCollisionList[wallIdx];
            Vector3 start = wall.mInitPoint * mScale + mCenterPos;
            return wall.mMovePoint * mScale + mCenterPos - Vector3.Transform(start, GetWallRotation(wall));
        }

        public Matrix GetWallMatrixTransform(int wallIdx)
        {
            return GetWallRotation(mMoveWallCollisionList[wallIdx]);
        }

        /// <summary>
        /// A respawning wall blinks while it waits to start again.
        /// </summary>
        public bool IsWallVisible(int wallIdx)
        {
            return mMoveWallCollisionList[wallIdx].mFlashing % 2 == 0;
        }

        /// <summary>
        /// Determines if a point is located within this level.
        /// </summary>
        /// <param name="x">X pos</param>
        /// <param name="y">Y pos</param>
        /// <param name="circleRadius">The radius of the circle</param>
        /// <returns>True if the pos is within the level. False else.</returns>
        protected bool IsInGrid(float x, float y, float circleRadius)
        {
            // Distance between the pos and the center.
            float disX = 1 / 2f - x;
            // The circle is centred at (0.5, 0.5), so x and y are expected in 0..1 space, unlike
            // the -1..1 range used by the grid.
            float disY = 1 / 2f - y;

            // Calculate distance between pos and center.
            double distance = Math.Sqrt(disX * disX + disY * disY);

            // Strict comparison: a point exactly on the radius counts as outside.
            if (distance < circleRadius)
            {
                return true;
            }

            return false;
        }
    }

}
