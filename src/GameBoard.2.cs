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

        public void UpdateMovingWalls(float time)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public float GetRotateValue(int wallIdx, out Vector3 axis)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public Vector3 GetWallValue(int wallIdx)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public Matrix GetWallMatrixTransform(int wallIdx)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public bool IsWallVisible(int wallIdx)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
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
