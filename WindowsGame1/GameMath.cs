/*
 * Static helpers for vectors and blend curves: a vector perpendicular to a given one, fade and
 * ease curves, the crossing point of two infinite 2D lines, and mapping between 3D points and 2D
 * coordinates on a plane given by an origin and two axis vectors.
 */
using Microsoft.Xna.Framework;
using System;

namespace WindowsGame1
{
    class GameMath
    {
        public static Vector3 GetPerpendicularVector(Vector3 vec)
        {
            Vector3 initVec = Vector3.Up;

            // Swaps the helper axis for Left when vec lies close to the up axis, so the cross
            // product below does not shrink toward zero.
            if ( Vector3.Dot( initVec, vec) > 0.75f
                || Vector3.Dot( initVec, vec) < - 0.75f)
            {
                initVec = Vector3.Left;
            }

            vec.Normalize();

            // The result is perpendicular to both vec and the helper axis and is not normalized
            // here.
            initVec = Vector3.Cross(vec, initVec);

            return initVec;
        }

        /// <summary>
        /// Rises from 0 to 1 over [0, scale], holds 1, then falls back to 0 over [1 - scale, 1];
        /// e.g. scale 0.2 and value 0.9 give 0.1 / 0.2 = 0.5.
        /// </summary>
        public static float GetValueFromZeroToOneToZero(float value, float scale )
        {
            // Quick Fade in Fade out
            if (value < scale)
            {
                return value / scale;
            }
            else if (value > 1.0f - scale)
            {
                return (1.0f - value) / scale;
            }
            else
            {
                return 1;
            }
        }

        public static void IntersectInfLine( Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 result )
        {
            // uA is the parameter along p1 to p2 where that line crosses the line through p3 and
            // p4; for parallel lines the denominator is zero.
            float uA = ((p4.X-p3.X) * (p1.Y-p3.Y) - (p4.Y - p3.Y) * (p1.X - p3.X) ) / ((p4.Y-p3.Y) * (p2.X - p1.X) - (p4.X - p3.X) * (p2.Y-p1.Y) );

            result.X = p1.X + (uA * (p2.X - p1.X));
            result.Y = p1.Y + (uA * (p2.Y - p1.Y));
        }

        public static Vector2 Vec3ToVec2(Vector3 pos, Vector3 origin, Vector3 xVector, Vector3 yVector)
        {
            Vector2 ret = new Vector2();

            ret.X = Vector3.Dot(pos - origin, xVector);
            ret.Y = Vector3.Dot(pos - origin, yVector);

            return ret;
        }

        public static Vector3 Vec2ToVec3(Vector2 pos, Vector3 origin, Vector3 xVector, Vector3 yVector)
        {
            return origin + xVector * pos.X + yVector * pos.Y;
        }

        /// <summary>
        /// Cosine ease: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends.
        /// </summary>
        public static float GetSmoothTransition(float transition)
        {
            return ((1.0f - (float)Math.Cos(transition * Math.PI)) / 2.0f);
        }
    }
}
