/*
 * Static geometry helpers for the editor: spherical blending of unit vectors, cosine easing, a
 * Gaussian weight, cubic Hermite curves, closest point on a segment and line intersection. The
 * only shared state is the read-only Hermite basis matrix, which GetCurvedPoint and GetCurveList
 * both use to turn a time value into point weights. GetCurveLineList derives two tangents from
 * four consecutive points and passes them to GetCurveList to sample the segment between the middle
 * two.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SceneEditor {
    class GameMath {
        /// <summary>
        /// The row vector [t³, t², t, 1] times this matrix gives the weights for pos1, pos2,
        /// tangent1 and tangent2: 2t³-3t²+1, -2t³+3t², t³-2t²+t and t³-t².
        /// </summary>
        static Matrix mHermiteMatrix = new Matrix(2, -2, 1, 1,
                                                    -3, 3, -2, -1,
                                                    0, 0, 1, 0,
                                                    1, 0, 0, 0);

        public static Vector3 Slerp(Vector3 p0, Vector3 p1, float t) {
            // Inputs are treated as unit vectors. A dot product of 1 or more means they point the
            // same way, so p0 is returned before sin(theta) can be zero.
            if(Vector3.Dot(p0, p1) >= 1f) {
                return p0;
            }
            else if(Vector3.Dot(p0, p1) <= -1f) {
                // For opposite vectors, p0 is nudged off the line so that theta is below pi and
                // the division by sin(theta) stays finite.
                p0 += new Vector3(0.01f, 0.01f, 0);
                p0.Normalize();
            }
            float theta = (float)Math.Acos(Vector3.Dot(p0, p1));
            // Example: p0=(1,0,0), p1=(0,1,0), t=0.5 gives theta=pi/2 and both weights
            // sin(pi/4)≈0.707, so the result is (0.707, 0.707, 0).
            Vector3 temp1 = p0*(float)Math.Sin((1f - t)*theta) / (float)Math.Sin(theta);
            Vector3 temp2 = p1*(float)Math.Sin(t*theta) / (float)Math.Sin(theta);
            return temp1 + temp2;
        }

        public static float GetSmoothTransition(float transition) {
            // Maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends.
            return (1.0f - (float)Math.Cos(transition*Math.PI)) / 2f;
        }

        public static Vector3 GetCurvedPoint(Vector3 pos1, Vector3 pos2, Vector3 tangent1, Vector3 tangent2, float time) {
            Matrix d = new Matrix();
            d.M11 = pos1.X;
            d.M12 = pos1.Y;
            d.M13 = pos1.Z;
            d.M14 = 0;
            d.M21 = pos2.X;
            d.M22 = pos2.Y;
            d.M23 = pos2.Z;
            d.M24 = 0;
            d.M31 = tangent1.X;
            d.M32= tangent1.Y;
            d.M33 = tangent1.Z;
            d.M34 = 0;
            d.M41 = tangent2.X;
            d.M42 = tangent2.Y;
            d.M43 = tangent2.Z;
            d.M44 = 0;

            // Example: time 0.5 gives weights (0.5, 0.5, 0.125, -0.125), which is the midpoint of
            // the positions adjusted by the tangent difference.
            Vector4 T = new Vector4(time*time*time, time*time, time, 1);
            Vector4 tempPos = Vector4.Transform(T, mHermiteMatrix);
            tempPos = Vector4.Transform(tempPos, d);
            return new Vector3(tempPos.X,tempPos.Y,tempPos.Z);
        }

        static private Vector3[] GetCurveList(Vector3 pos1, Vector3 pos2, Vector3 tangent1, Vector3 tangent2, int numSubDivide) {
            Matrix d = new Matrix();
            d.M11 = pos1.X;
            d.M12 = pos1.Y;
            d.M13 = pos1.Z;
            d.M14 = 0;
            d.M21 = pos2.X;
            d.M22 = pos2.Y;
            d.M23 = pos2.Z;
            d.M24 = 0;
            d.M31 = tangent1.X;
            d.M32 = tangent1.Y;
            d.M33 = tangent1.Z;
            d.M34 = 0;
            d.M41 = tangent2.X;
            d.M42 = tangent2.Y;
            d.M43 = tangent2.Z;
            d.M44 = 0;

            Vector3[] tempPosList = new Vector3[numSubDivide + 1];

            // The loop runs numSubDivide+1 times, so the samples include both endpoints at time 0
            // and time 1.
            for(int i = 0; i <= numSubDivide; ++i) {
                float time = (float)i / (float)numSubDivide;

                Vector4 T = new Vector4(time * time * time, time * time, time, 1);
                Vector4 tempPos = Vector4.Transform(T, mHermiteMatrix);
                tempPos = Vector4.Transform(tempPos, d);
                tempPosList[i] = new Vector3(tempPos.X, tempPos.Y, tempPos.Z);
            }

            return tempPosList;
        }

        public static Vector3 ToV3(Vector2 vec) {
            return new Vector3(vec, 0);
        }

        public static Vector3[] GetCurveLineList(Vector3 prevPoint, Vector3 curPoint, Vector3 nextPoint, 
            Vector3 nextNextPoint, bool curPointCurved, bool nextPointCurved, int numSubDivide) {
            Vector3 curTangent = new Vector3(), nextTangent=new Vector3();
           
            // With the curved flag, the tangent is half the span between the neighbours. Otherwise
            // it is the straight chord to the next point.
            if(curPointCurved)
                curTangent = (nextPoint - prevPoint) / 2f;
            else
                curTangent = (nextPoint - curPoint);
            if(nextPointCurved)
                nextTangent = (nextNextPoint - curPoint) / 2f;
            else
                nextTangent = (nextPoint - curPoint);

            if(numSubDivide <= 0) {
                // The automatic count is one segment per 0.3 units, with a minimum of 8. A length
                // of 6 gives 20, and a length of 1 gives 3, which is raised to 8.
                numSubDivide = Math.Max((int)((curPoint - nextPoint).Length() / 0.3f), 8);
            }

            Vector3[] m_CachedLine = GetCurveList(curPoint, nextPoint, curTangent, nextTangent, numSubDivide);

            return m_CachedLine;
        }

        public static float ComputeGaussian(float n) {
            float theta = 2f;

            // Theta is fixed at 2. For example, n=0 gives 1/sqrt(4π)≈0.282.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }

        /// <summary>
        /// Projects c onto the segment, clamps the parameter into t in the range [0,1] and returns
        /// that point. Example: a segment from (0,0) to (10,0) with c=(4,3) gives t=0.4 and (4,0).
        /// </summary>
        public static Vector2 GetClosestPoint(Vector2 line1, Vector2 line2, Vector2 c, ref float t) {
            Vector2 AC = c - line1;
            Vector2 AB = line2 - line1;

            float denom = AB.X*AB.X + AB.Y*AB.Y;
            float num = AC.X*AB.X + AC.Y*AB.Y;
            // A zero-length segment uses t=0, which returns line1.
            if(denom == 0)
                t = 0;
            else
                t = num / denom;

            if(t<0)
                t = 0;
            if(t>1)
                t = 1;

            return line1 + AB * t;
        }

        static public bool Intersect(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 result) {

            // a1 is the hit parameter along p1-p2 and a2 the parameter along p3-p4. Parallel lines
            // divide by zero and give NaN or infinity, and the range check rejects both. In that
            // case result is left unchanged.
            float a1 = ((p4.X - p3.X) * (p1.Y - p3.Y) - (p4.Y - p3.Y) * (p1.X - p3.X)) / ((p4.Y - p3.Y) * (p2.X - p1.X) - (p4.X - p3.X) * (p2.Y - p1.Y));
            float a2 = ((p2.X - p1.X) * (p1.Y - p3.Y) - (p2.Y - p1.Y) * (p1.X - p3.X)) / ((p4.Y - p3.Y) * (p2.X - p1.X) - (p4.X - p3.X) * (p2.Y - p1.Y));

            if(float.IsNaN(a1) || float.IsNaN(a2) || (a1 < 0) || (a2 < 0) || (a1 > 1) || (a2 > 1))
            {

                // p1 p2 and p3 p4 are not intersecting
                return false; // There is no intersection

            }
            else
            {
                // p1 p2 and p3 p4 are intersecting
                result.X = p1.X + a1 * (p2.X - p1.X);
                result.Y = p1.Y + a1 * (p2.Y - p1.Y);
                return true;
            }
        }

        static public Vector2 IntersectInfinite(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4) {
            // There is no range check, so this returns the crossing point of the infinite lines.
            // Parallel input gives non-finite coordinates.
            float a1 = ((p4.X - p3.X) * (p1.Y - p3.Y) - (p4.Y - p3.Y) * (p1.X - p3.X)) / ((p4.Y - p3.Y) * (p2.X - p1.X) - (p4.X - p3.X) * (p2.Y - p1.Y));

            Vector2 result = Vector2.Zero;
            

                result.X = p1.X + a1 * (p2.X - p1.X);
                result.Y = p1.Y + a1 * (p2.Y - p1.Y);
                return result;
        }

    }
}
