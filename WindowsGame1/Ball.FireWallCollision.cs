/*
 * The partial Ball class here extracts a rotation axis and angle from a matrix, blends between two
 * rotation matrices with it, and tests whether a direction from the sphere's centre lies near a
 * wall. GetAxisAngle feeds InterpolateMatrix, which turns matrix a toward b by the fraction t.
 * IsFireCollidedWithWall first searches the board's grid of wall segments, then its rotating and
 * moving wall lists, and returns true at the first hit. The grid search needs
 * mBoard.mCollisionSubDivide and mCollisionOptimizer to be filled before it is called.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace WindowsGame1
{
    public partial class Ball
    {
        public Vector3 GetAxisAngle(Matrix m, out float angle)
        {
            // The trace of a rotation equals 1 + 2cos(angle). For example, a trace of 1 gives
            // acos(0), a quarter turn.
            angle = (float)Math.Acos(((m.M11 + m.M22 + m.M33 - 1) / 2));
            // Float rounding can push the argument slightly outside [-1, 1], where Acos returns
            // NaN, so that case falls back to no rotation.
            if (float.IsNaN(angle))
                angle = 0.0f;
            const float epsilon = 0.001f;
            // The antisymmetric differences vanish both at zero and at 180 degrees, so the axis
            // cannot be read from them here.
            if (Math.Abs(m.M32 - m.M23) < epsilon &&
                Math.Abs(m.M13 - m.M31) < epsilon &&
                Math.Abs(m.M21 - m.M12) < epsilon)
            {
                // singularity found
                // first check for identity matrix which must have +1 for all terms
                //  in leading diagonaland zero in other terms
                if (Math.Abs(m.M11 + m.M22 + m.M33 - 3) > epsilon)
                {
                    // not the identity matrix, so this singularity is a 180 degree rotation
                    angle = MathHelper.Pi;
                    // A half turn has the form 2nnᵀ − I, so (Mii + 1) / 2 gives the squared axis
                    // components and the off-diagonal sums over 4 give their products. For
                    // example, a half turn about X has diagonal (1, -1, -1), which gives xx = 1
                    // and yy = zz = 0.
                    float xx = (m.M11 + 1) / 2;
                    float yy = (m.M22 + 1) / 2;
                    float zz = (m.M33 + 1) / 2;
                    float xy = (m.M12 + m.M21) / 4;
                    float xz = (m.M13 + m.M31) / 4;
                    float yz = (m.M23 + m.M32) / 4;
                    // Dividing by the largest component keeps the other two divisions well
                    // conditioned.
                    if ((xx > yy) && (xx > zz))
                    { // m.M[0][0] is the largest diagonal term
                        if (xx < epsilon)
                        {
                            // If even the largest squared component is below epsilon, a fixed
                            // diagonal axis is returned instead of dividing by near zero.
                            return new Vector3(0, 0.7071f, 0.7071f);
                        }

                        float x = (float)Math.Sqrt(xx);
                        return new Vector3(x, xy / x, xz / x);

                    }
                    else if (yy > zz)
                    { // m.M[1][1] is the largest diagonal term
                        if (yy < epsilon)
                        {
                            return new Vector3(0.7071f, 0, 0.7071f);
                        }

                        float y = (float)Math.Sqrt(yy);
                        return new Vector3(xy / y, y, yz / y);

                    }
                    else
                    { // m.M[2][2] is the largest diagonal term so base result on that
                        if (zz < epsilon)
                        {
                            return new Vector3(0.7071f, 0.7071f, 0);

                        }

                        float z = (float)Math.Sqrt(zz);
                        return new Vector3(xz / z, yz / z, z);
                    }
                }
                else
                {
                    // For the identity the angle is zero, so any axis gives the same result; Y is
                    // returned.
                    return new Vector3(0, 1, 0);
                }
            }
            // The length of the difference vector is 2·sin(angle), so dividing by it yields a unit
            // axis.
            float s = (float)Math.Sqrt((m.M32 - m.M23) * (m.M32 - m.M23) + (m.M13 - m.M31) * (m.M13 - m.M31) + (m.M21 - m.M12) * (m.M21 - m.M12));
            float s1 = (float)Math.Sqrt((m.M32 - m.M23) * (m.M32 - m.M23) + (m.M13 - m.M31) * (m.M13 - m.M31) + (m.M21 - m.M12) * (m.M21 - m.M12));
            float s2 = (float)Math.Sqrt((m.M32 - m.M23) * (m.M32 - m.M23) + (m.M13 - m.M31) * (m.M13 - m.M31) + (m.M21 - m.M12) * (m.M21 - m.M12));
            // This guards the divisions below when the angle is close to 0 or π but the singular
            // branch was not taken.
            if (Math.Abs(s) < epsilon || Math.Abs(s1) < epsilon || Math.Abs(s2) < epsilon)
            {
                return new Vector3(0, 1, 0);
            }
            return new Vector3(
                    (m.M32 - m.M23) / s,   //x축회전
                    (m.M13 - m.M31) / s1,  //y축회전
                    (m.M21 - m.M12) / s2); //z축회전
        }

        Matrix InterpolateMatrix(Matrix a, Matrix b, float t)
        {
            // For an orthonormal a the transpose is its inverse, so a * skew_matrix equals b. That
            // makes skew_matrix the relative rotation from a to b.
            Matrix skew_matrix = Matrix.Transpose(a) * b;
            float angle = 0;

            // XNA matrices act on row vectors, so the antisymmetric terms give the axis with the
            // opposite sign to what CreateFromAxisAngle uses, and the negation realigns them. With
            // t = 0 the result is a, and with t = 1 it is a times the full relative rotation.
            Vector3 axis = -GetAxisAngle(skew_matrix, out angle);
            Matrix result = a * Matrix.CreateFromAxisAngle(axis, angle * t);
            return result;
        }

        public bool IsFireCollidedWithWall(Vector3 posNorm)
        {
            // Vector3 is a struct, so normalising here leaves the caller's vector unchanged.
            posNorm.Normalize();
            // Each component maps from [-1, 1] to a cell index. The small subtraction keeps 1 from
            // reaching mCollisionSubDivide: with 16 cells, X = 1 gives 1 * 15.9999, which
            // truncates to 15.
            int x = (int) (((posNorm.X + 1)/2) * (mBoard.mCollisionSubDivide - 0.0001f));
            int y = (int) (((posNorm.Y + 1)/2) * (mBoard.mCollisionSubDivide - 0.0001f));
            int z = (int) (((posNorm.Z + 1)/2) * (mBoard.mCollisionSubDivide - 0.0001f));
            float distanceDummy = 0;
            // The grid test uses half the ball radius and compares squared lengths, which avoids a
            // square root.
            float dis = mBoard.mBallRadius / 2;
                dis *= dis;

            // Scanning the 3×3×3 neighbourhood finds segments in adjacent cells when posNorm lies
            // near a cell border. The bounds check skips indices outside the grid.
            for (int xx = -1; xx <= 1; xx++)
            {
                for (int yy = -1; yy <= 1; yy++)
                {
                    for (int zz = -1; zz <= 1; zz++)
                    {
                        if (x + xx >= 0 && x + xx < mBoard.mCollisionSubDivide &&
                            y + yy >= 0 && y + yy < mBoard.mCollisionSubDivide &&
                            z + zz >= 0 && z + zz < mBoard.mCollisionSubDivide)
                        {
                            List<Pieces.LineCollision> collisionList =
                                mBoard.mCollisionOptimizer[x + xx, y + yy, z + zz];
                            if (collisionList != null)
                            {
                                foreach (Pieces.LineCollision lineCollision in collisionList)
                                {
                                    Pieces.LineCollision col = lineCollision;
                                    // Only door, no-critter and neon wall types are tested; every
                                    // other piece type falls through without a check.
                                    switch (col.pieceInfo.mType)
                                    {
                                        case Pieces.PieceType.Door1:
                                        case Pieces.PieceType.Door2:
                                        case Pieces.PieceType.Door3:
                                        case Pieces.PieceType.Door4:
                                        case Pieces.PieceType.Door5:
                                        case Pieces.PieceType.Door6:
                                        case Pieces.PieceType.Door7:
                                        case Pieces.PieceType.DoorForKey_Red:
                                        case Pieces.PieceType.DoorForKey_Green:
                                        case Pieces.PieceType.DoorForKey_Blue:
                                        case Pieces.PieceType.NoCritterWall:
                                        case Pieces.PieceType.NeonWall_Red:
                                        case Pieces.PieceType.NeonWall_Green:
                                        case Pieces.PieceType.NeonWall_Blue:
                                        case Pieces.PieceType.NeonWall_Purple:
                                        case Pieces.PieceType.NeonWall_Yellow:
                                            // The distance is measured to the closest point on the
                                            // segment from mPos to mPos2. The out value in
                                            // distanceDummy is not used.
                                            Vector3 dif = CurvedSpheres.GetClosestPoint(col.mPos, col.mPos2, posNorm, ref distanceDummy) - posNorm;
                                            if (dif.LengthSquared() < dis)
                                                return true;
                                            
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Rotating and moving walls use the full radius and test only segment endpoints, not
            // the closest point on the segment.
            dis = mBoard.mBallRadius  * 1;
            dis *= dis;
            foreach(GameBoard.RotationList rotationList in mBoard.mRotationalWallCollisionList)
            {
                // Rotating floors are skipped, so only rotating walls can stop the fire.
                if(rotationList.mPieceType != Pieces.PieceType.FloorRotate)
                {
                    for (int i = 0; i < rotationList.mCurvedLineList.Count; i++)
                    {
                        List<Pieces.LineCollision> collList = rotationList.mCurvedLineList[i].mCollisionList;
                        for (int j = 0; j < collList.Count; j++)
                        {
                            Vector3 dif = collList[j].mPos - posNorm;
                            if (dif.LengthSquared() < dis)
                                return true;
                            dif = collList[j].mPos2 - posNorm;
                            if (dif.LengthSquared() < dis)
                                return true;
                        }
                    }
                }
                
            }

            foreach (GameBoard.MoveWallList moveWallList in mBoard.mMoveWallCollisionList)
            {
                // Moving floors are likewise skipped.
                if (moveWallList.mPieceInfo.mType != Pieces.PieceType.FloorMove)
                {
                    for (int j = 0; j < moveWallList.mVertexData.Count; j++)
                    {
                        Vector3 dif = moveWallList.mVertexData[j].mPosition1 - posNorm;
                        if (dif.LengthSquared() < dis)
                            return true;
                        dif = moveWallList.mVertexData[j].mPosition2 - posNorm;
                        if (dif.LengthSquared() < dis)
                            return true;
                    }
                }
            }

            // Reached only when no grid segment, rotating wall or moving wall endpoint is within
            // range.
            return false;
        }
    }
}
