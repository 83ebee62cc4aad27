using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using static WindowsGame1.CurvedSpheres;
using WindowsGame1;

namespace WindowsGame1
{
    public partial class ArtManager
    {
        public void GenerateSlopeFloors(ref List<CurvedLine> lines, CurvedLine line, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapDualTextureFormat> verts, GameBoard board)
        {
            int index = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                CurvedLine l = lines[i];
                if (l.tagged == 0)
                {
                    if ((l.mHeightValueTo == 0 && l.mHeightValueFrom > 0) ||
                        (l.mHeightValueTo > 0 && l.mHeightValueFrom == 0))
                    {
                        if (index == -1)
                        {
                            index = i;
                        }
                        else
                        {
                            // Among the untagged lines that rise from or fall to zero height,
                            // keeps the one whose mConnectFrom is nearest to that of the given
                            // line; distances are compared squared, which keeps the same order.
                            if ((line.mConnectFrom - l.mConnectFrom).LengthSquared() < (line.mConnectFrom - lines[index].mConnectFrom).LengthSquared())
                            {
                                index = i;
                            }
                        }
                    }
                }
            }

            if (index > -1)
            {
                // Tagging the chosen partner stops a later call from pairing it again, since only
                // lines with tagged == 0 are candidates.
                lines[index].tagged = 1;
                CurvedLine current = lines[index];
                Vector3 currentStart = line.mFrom;
                Vector3 nextStart = current.mFrom;

                // Both strips start walking from their zero-height end: if a line falls from
                // raised ground to zero at mTo, the walk begins at mTo instead of mFrom.
                if (line.mHeightValueTo == 0 && line.mHeightValueFrom > 0) currentStart = line.mTo;
                if (current.mHeightValueTo == 0 && current.mHeightValueFrom > 0) nextStart = current.mTo;
                float fVecLength = 0;
                CurvedLine splineL = line;
                CurvedLine splineN = current;
                bool done = false;
                do
                {
                    List<Vector3> newVectorListM = new List<Vector3>();
                    bool isM = false;
                    float fVecLengthM = 0;

                    bool slanted = (splineL.mHeightValueTo != splineL.mHeightValueFrom);
                    splineL = GetSplineInfo(splineL, ref currentStart, ref fVecLength, ref newVectorListM, ref isM);

                    List<Vector3> newVectorListN = new List<Vector3>();

                    if (isM)
                    {
                        int count = newVectorListM.Count;
                        Vector3 avg = (newVectorListM[0] + newVectorListM[count - 1]) / 2.0f;
                        for (int i = 0; i < count; i++)
                        {
                            // With no partner spline, the second edge is made by folding the list
                            // onto its reverse and pulling it a quarter of the way toward the
                            // midpoint of its ends. For example, points 0, 2 and 4 on one axis
                            // give avg 2, and the first point becomes (0+4)*0.375 + 0.5 = 2.
                            newVectorListN.Add(((newVectorListM[i] + newVectorListM[count - 1 - i]) * 0.75f / 2.0f) + (avg * 0.25f));
                        }
                        // The folded edge is built from this one pass only, so the loop ends after
                        // it.
                        done = true;
                    }
                    else
                    {
                        splineN = GetSplineInfo(splineN, ref nextStart, ref fVecLengthM, ref newVectorListN, ref isM);
                    }
                    if (newVectorListM.Count > 1 && newVectorListN.Count > 1)
                    {
                        // A point within radius 1.05 of the origin counts as resting on the base
                        // surface, so that end of the strip is faded in or out below.
                        bool start = (newVectorListM[0].LengthSquared() < 1.05f*1.05f);
                        bool end = (newVectorListM[newVectorListM.Count - 1].LengthSquared() < 1.05f*1.05f);

                        // Both edges are sampled with the same step count, taken from the longer
                        // list, so every quad has one point on each side.
                        int iNewCount = Math.Max(newVectorListM.Count, newVectorListN.Count);

                        Vector3 Start0 = newVectorListM[0];
                        Vector3 Start1 = newVectorListN[0];

                        Vector3 SmoothPos0 = Start0;
                        SmoothPos0.Normalize();

                        float fPartialLength0 = 0;
                        float fPartialLength1 = 0;
                        float fPartialFLength0 = 0;
                        float fPartialFLength1 = 0;

                        Vector2 Start0Up = Vector2.Zero;
                        Vector2 Start1Up = Vector2.Zero;

                        Vector3 vec0 = newVectorListM[1] - newVectorListM[0];
                        vec0.Normalize();
                        Vector3 dir = newVectorListM[0];
                        dir.Normalize();
                        Vector3 rot = Vector3.Cross(dir, vec0);
                        float gridSize = 4.0f;
                        Vector2 up = new Vector2(Vector3.Dot(newVectorListN[0] - newVectorListM[0], rot), Vector3.Dot(newVectorListN[0] - newVectorListM[0], vec0)) * gridSize;
                        Vector2 up2 = up;

                        for (int count = 1; count <= iNewCount; count++)
                        {
                            fPartialLength0 += (float)(1.0f / (float)iNewCount);
                            fPartialLength1 += (float)(1.0f / (float)iNewCount);
                            // Forcing exactly 1 on the last step stops the float sum of
                            // 1/iNewCount from ending short of the end of the edge.
                            if (count == iNewCount)
                            {
                                fPartialLength0 = 1.0f;
                                fPartialLength1 = 1.0f;
                            }

                            // Each sample may slide by half a step along both edges in opposite
                            // directions. The shortest rung out of the three tries is kept, which
                            // stops the quads from skewing when the two edges differ in length.
                            float partialVariation = (float)(0.5f / (float)iNewCount);

                            Vector3 a0, a1;
                            GetVectorPoints(newVectorListM, newVectorListN, fPartialLength0, fPartialLength1, out a0, out a1);
                            Vector3 test0a0, test0a1;
                            GetVectorPoints(newVectorListM, newVectorListN, fPartialLength0 - partialVariation, fPartialLength1 + partialVariation, out test0a0, out test0a1);
                            Vector3 test1a0, test1a1;
                            GetVectorPoints(newVectorListM, newVectorListN, fPartialLength0 + partialVariation, fPartialLength1 - partialVariation, out test1a0, out test1a1);

                            // The last sample stays fixed at the ends, so it is never shifted.
                            if (count < iNewCount)
                            {

                                float dist0l = (a0 - a1).Length();
                                float dist0ltest0 = (test0a0 - test0a1).Length();
                                float dist0ltest1 = (test1a0 - test1a1).Length();

                                if (dist0ltest0 < dist0l && dist0ltest0 < dist0ltest1)
                                {
                                    a0 = test0a0;
                                    a1 = test0a1;

                                    fPartialLength0 -= partialVariation;
                                    fPartialLength1 += partialVariation;
                                }
                                if (dist0ltest1 < dist0l && dist0ltest1 < dist0ltest0)
                                {
                                    a0 = test1a0;
                                    a1 = test1a1;

                                    fPartialLength0 += partialVariation;
                                    fPartialLength1 -= partialVariation;
                                }
                            }

                            if (count < iNewCount)
                            {
                                dir = Start0;
                                dir.Normalize();
                                // temp4 is the ratio of the slope length to its horizontal part,
                                // always at least 1. It stretches the texture along steep
                                // stretches so texels keep their spacing. If the height does not
                                // change, temp3 equals temp2 and the ratio is 1.
                                float temp1 = Math.Abs((Start0.Length() - a0.Length()));
                                float temp2 = (a0 - Start0).Length();
                                float temp3 = (float)Math.Sqrt((temp2 * temp2) - (temp1 * temp1));
                                float temp4 = temp2 / temp3;
                                if (temp4 < 1.0f) temp4 = 1.0f / temp4;

                                // rot and vec0 are made orthonormal again around the current start
                                // direction at each step, so the 2D texture axes follow the curve.
                                rot = Vector3.Cross(dir, vec0);
                                rot.Normalize();

                                vec0 = Vector3.Cross(rot, dir);
                                vec0.Normalize();

                                Start1Up += new Vector2(Vector3.Dot(a0 - Start0, rot), Vector3.Dot(a0 - Start0, vec0)) * gridSize*temp4;

                                up2 = Start1Up + (new Vector2(Vector3.Dot(a1 - a0, rot), Vector3.Dot(a1 - a0, vec0)) * gridSize);
                            }

                            Vector3 testVector1 = Start1 - Start0;
                            Vector3 testVector2 = a1 - Start0;
                            testVector1.Normalize();
                            testVector2.Normalize();
                            Vector3 testCross00 = Vector3.Cross(testVector1, testVector2);
                            // The face normal is flipped whenever needed so that it points away
                            // from the origin, on the same side as the position.
                            if (Vector3.Dot(testCross00, Start0) < 0)
                            {
                                testCross00 = -testCross00;
                            }
                            testCross00.Normalize();

                            float dist0 = (a0 - Start0).Length();
                            float dist0o = (a1 - Start1).Length();

                            Color startC = Color.White;
                            Color startCO = Color.White;
                            // Colour fade at a strip end resting on the base: the end quad runs
                            // from transparent to half, the next from half to white. The last two
                            // quads mirror this at the far end.
                            if (count == 1)
                            {
                                if (start)
                                {
                                    startC.PackedValue = 0x00000000;
                                    startCO.PackedValue = 0x80808080;
                                }
                            }
                            if (count == 2)
                            {
                                if (start)
                                {
                                    startC.PackedValue = 0x80808080;
                                    startCO = Color.White;
                                }
                            }
                            if (count == iNewCount)
                            {
                                if (end)
                                {
                                    startC.PackedValue = 0x80808080;
                                    startCO.PackedValue = 0x00000000;
                                }
                            }
                            if (count == iNewCount - 1)
                            {
                                if (end)
                                {
                                    startC = Color.White;
                                    startCO.PackedValue = 0x80808080;
                                }
                            }

                            // On a flat stretch the normal is simply the radial direction at the
                            // points, so it matches the curved ground around it.
                            if (!slanted)
                            {
                                if (isM)
                                {
                                    testCross00 = a1;
                                }
                                else
                                {
                                    testCross00 = a0 + a1;
                                }
                                testCross00.Normalize();
                            }

                            if (isM)
                            {
                                // A folded strip uses only half the texture height (V from 0 to
                                // 0.5).
                                AddProceduralPoly(Start0, Start1, a0, a1, SmoothPos0, testCross00, new Vector2(0, 0), new Vector2(0, 0.5f), new Vector2(1, 0), new Vector2(1, 0.5f), Start0Up, up, Start1Up, up2, startC, startCO,  ref lastIdx, ref idx, ref verts, board);
                            }
                            else
                            {
                                AddProceduralPoly(Start0, Start1, a0, a1, SmoothPos0, testCross00, new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1), Start0Up, up, Start1Up, up2, startC, startCO, ref lastIdx, ref idx, ref verts, board);
                            }

                            fPartialFLength0 += dist0;
                            fPartialFLength1 += dist0o;

                            // This quad's far normal and edge become the near side of the next
                            // quad, so neighbouring quads share seams.
                            SmoothPos0 = testCross00;

                            Start0 = a0;
                            Start1 = a1;

                            Start0Up = Start1Up;
                            up = up2;
                            // Stops once the spline walk has run out or has come back down to zero
                            // height on both ends.
                            if (splineL == null || (splineL.mHeightValueFrom == 0 && splineL.mHeightValueTo == 0))
                            {
                                done = true;
                            }
                        }
                    }
                    else
                    {
                        done = true;
                    }
                } while (!done);
            }
        }

        /// <summary>
        /// Normal of the triangle v1, v2, v3, negated to match the winding AddProceduralPoly uses.
        /// </summary>
        private Vector3 GetNormal(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            Vector3 a = v2 - v1;
            Vector3 b = v3 - v1;
            a.Normalize();
            b.Normalize();
            return -Vector3.Cross(a, b);
        }

        /// <summary>
        /// Builds a four-sided crystal along posvec, which is taken as its up axis. Its base sits
        /// two ball radii below pos, so it is sunk into the board. It widens to a rim at 4*size and
        /// ends in a point at 6*size, with size already scaled by 0.65.
        /// </summary>
        public void GenerateCrystal(Vector3 pos, Vector3 posvec, Vector3 rot, Color col, float size, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapTextureFormat> verts, GameBoard board)
        {
            size *= 0.65f;
            // orot is perpendicular to both posvec and rot, so the corners at rot±orot form a
            // square around the axis.
            Vector3 orot = Vector3.Cross(posvec, rot);
            float fmoveslightly = size*0.75f;
            float fheight = -board.mBallRadius * 2.0f;
            Vector3 v1 = pos + ((rot + orot) * fmoveslightly) + (posvec * fheight);
            Vector3 v2 = pos + ((rot - orot) * fmoveslightly) + (posvec * fheight);
            Vector3 v3 = pos - ((rot + orot) * fmoveslightly) + (posvec * fheight);
            Vector3 v4 = pos - ((rot - orot) * fmoveslightly) + (posvec * fheight);
            fheight = size*4.0f;
            fmoveslightly = size * 1.5f;
            Vector3 v1p = pos + ((rot + orot) * fmoveslightly) + (posvec * fheight);
            Vector3 v2p = pos + ((rot - orot) * fmoveslightly) + (posvec * fheight);
            Vector3 v3p = pos - ((rot + orot) * fmoveslightly) + (posvec * fheight);
            Vector3 v4p = pos - ((rot - orot) * fmoveslightly) + (posvec * fheight);
            Vector3 topPos = pos + (posvec * size * 6.0f);

            // Each side uses one flat normal taken from its own corners, giving faceted shading.
            Vector3 normal = GetNormal(v1, v2, v1p);
            AddProceduralPoly(v1, v2, v1p, v2p, normal, normal, new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(1, 0.5f), new Vector2(1, 1), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v2, v3, v2p);
            AddProceduralPoly(v2, v3, v2p, v3p, normal, normal, new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(1, 0.5f), new Vector2(1, 1), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v3, v4, v3p);
            AddProceduralPoly(v3, v4, v3p, v4p, normal, normal, new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(1, 0.5f), new Vector2(1, 1), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v4, v1, v4p);
            AddProceduralPoly(v4, v1, v4p, v1p, normal, normal, new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(1, 0.5f), new Vector2(1, 1), col, ref lastIdx, ref idx, ref verts, board);
            // The four top triangles use the upper half of the texture with the apex at (0.5, 0),
            // while the sides use V from 0.5 to 1.
            normal = GetNormal(v1p, v2p, topPos);
            AddProceduralPoly(v1p, v2p, topPos, normal, new Vector2(0, 0.5f), new Vector2(0.5f, 0f), new Vector2(1, 0.5f), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v2p, v3p, topPos);
            AddProceduralPoly(v2p, v3p, topPos, normal, new Vector2(0, 0.5f), new Vector2(0.5f, 0f), new Vector2(1, 0.5f), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v3p, v4p, topPos);
            AddProceduralPoly(v3p, v4p, topPos, normal, new Vector2(0, 0.5f), new Vector2(0.5f, 0f), new Vector2(1, 0.5f), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v4p, v1p, topPos);
            AddProceduralPoly(v4p, v1p, topPos, normal, new Vector2(0, 0.5f), new Vector2(0.5f, 0f), new Vector2(1, 0.5f), col, ref lastIdx, ref idx, ref verts, board);
        }

        public LevelGenerate GenerateProceduralLevelData(CurvedSpheres curves, bool debugLines, GameBoard board)
        {
            throw new NotImplementedException("Art manager, models and animation");
        }

        CurvedLine GetSplineInfo(CurvedLine line, ref Vector3 start, ref float length, ref List<Vector3> points, ref bool isM)
        {
            throw new NotImplementedException("Art manager, models and animation");
        }

        void GetVectorPoints(List<Vector3> listA, List<Vector3> listB, float partialA, float partialB, out Vector3 pointA, out Vector3 pointB)
        {
            throw new NotImplementedException("Art manager, models and animation");
        }

        public void GetBorderingSplineInfo(List<Vector3> points, out List<Vector3> top, out List<Vector3> bottom, float width, bool looping, bool unused)
        {
            throw new NotImplementedException("Art manager, models and animation");
        }
    }
}
