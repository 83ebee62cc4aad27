/*
 * Turns a level's curved lines and collision areas into the generated meshes a LevelGenerate
 * holds: walls, lids over areas, slope ramps, crystals and door meshes.
 * GenerateProceduralLevelData drives the build; it first sets the point spacing from the ball
 * radius, then runs AddWall, AddLid or the slope walk over the matching lines and hands the
 * collected indices and vertices to ConvertToArray. Points sit at radius 1 plus a height along
 * their normalized position, so heights always act outward from the sphere centre. Slope ramps
 * pair a rail that leaves the ground with its nearest partner; GetSplineInfo and FindConnectedLine
 * walk both rails through mSplineLines and set each line's tagged flag to keep it from being
 * walked again, and GenerateSlopeFloors stitches the two point lists into quads. Index and vertex
 * lists travel by ref with a running lastIdx, so every Add call appends to whichever mesh the
 * caller is building at that moment.
 */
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
        /// <summary>
        /// Builds the ramp for one slope rail: it finds a partner rail, then walks both rails one
        /// line at a time with GetSplineInfo and turns each pair of point lists into a strip of
        /// quads in verts and idx. The caller passes a line with one end at height 0, and both
        /// walks start from their ground end. When the rail comes back down (an M shape) there is
        /// no partner to walk, and the same rail's points, mirrored and pulled toward its middle,
        /// form the second edge.
        /// </summary>
        public void GenerateSlopeFloors(ref List<CurvedLine> lines, CurvedLine line, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapDualTextureFormat> verts, GameBoard board)
        {
            // Partner search: among untagged lines with one end on the ground and the other
            // raised, keep the one whose mConnectFrom is nearest line's mConnectFrom; -1 means
            // none was found and nothing is built.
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
                            // Squared distances give the same order as distances; on a tie the
                            // earlier line stays chosen.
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
                // Tagged before walking so neither this walk nor later ramps in the caller's loop
                // pick the partner up again.
                lines[index].tagged = 1;
                CurvedLine current = lines[index];
                // Each walk starts at its rail's ground end: mFrom, unless mTo is the end at
                // height 0.
                Vector3 currentStart = line.mFrom;
                Vector3 nextStart = current.mFrom;

                if (line.mHeightValueTo == 0 && line.mHeightValueFrom > 0) currentStart = line.mTo;
                if (current.mHeightValueTo == 0 && current.mHeightValueFrom > 0) nextStart = current.mTo;
                // fVecLength sums the arc length walked along the main rail over all passes;
                // fVecLengthM is reset each pass.
                float fVecLength = 0;
                CurvedLine splineL = line;
                CurvedLine splineN = current;
                bool done = false;
                // Each pass takes the next line of each rail, so the ramp is built one line pair
                // at a time until the main rail ends or reaches a flat stretch on the ground.
                do
                {
                    List<Vector3> newVectorListM = new List<Vector3>();
                    bool isM = false;
                    float fVecLengthM = 0;

                    // Read before GetSplineInfo replaces splineL with the next line, so it
                    // describes the line whose points are about to be added; equal end heights
                    // mark a level stretch, which later gets a radial normal.
                    bool slanted = (splineL.mHeightValueTo != splineL.mHeightValueFrom);
                    splineL = GetSplineInfo(splineL, ref currentStart, ref fVecLength, ref newVectorListM, ref isM);

                    List<Vector3> newVectorListN = new List<Vector3>();

                    // For an M rail the second edge comes from the same points: each point is
                    // averaged with its mirror from the other end, scaled by 0.75, and a quarter
                    // of the chord midpoint avg is added. With 5 points, entry 0 blends points 0
                    // and 4, and entry 2 is 0.75 times point 2 plus 0.25 times avg. The whole rail
                    // is already in one list, so this is the last pass.
                    if (isM)
                    {
                        int count = newVectorListM.Count;
                        Vector3 avg = (newVectorListM[0] + newVectorListM[count - 1]) / 2.0f;
                        for (int i = 0; i < count; i++)
                        {
                            newVectorListN.Add(((newVectorListM[i] + newVectorListM[count - 1 - i]) * 0.75f / 2.0f) + (avg * 0.25f));
                        }
                        done = true;
                    }
                    else
                    {
                        splineN = GetSplineInfo(splineN, ref nextStart, ref fVecLengthM, ref newVectorListN, ref isM);
                    }
                    // Both edges need at least two points; a partner rail that has run out gives
                    // an empty list, which ends the build.
                    if (newVectorListM.Count > 1 && newVectorListN.Count > 1)
                    {
                        // Points lie at radius 1 plus height, so a first or last point inside
                        // radius 1.05 counts as touching the ground; those ends get faded colours
                        // below.
                        bool start = (newVectorListM[0].LengthSquared() < 1.05f*1.05f);
                        bool end = (newVectorListM[newVectorListM.Count - 1].LengthSquared() < 1.05f*1.05f);

                        // The strip has as many rungs as the longer list has points, and both
                        // edges are sampled by fraction of length, so lists with different point
                        // counts still pair up.
                        int iNewCount = Math.Max(newVectorListM.Count, newVectorListN.Count);

                        Vector3 Start0 = newVectorListM[0];
                        Vector3 Start1 = newVectorListN[0];

                        // The first rung's normal is the radial direction at the main edge's
                        // start.
                        Vector3 SmoothPos0 = Start0;
                        SmoothPos0.Normalize();

                        float fPartialLength0 = 0;
                        float fPartialLength1 = 0;
                        float fPartialFLength0 = 0;
                        float fPartialFLength1 = 0;

                        // Second texture set: Start0Up and up are the previous rung's coordinates
                        // on the main and partner edge, Start1Up and up2 the current rung's, all
                        // built from projected distances times gridSize.
                        Vector2 Start0Up = Vector2.Zero;
                        Vector2 Start1Up = Vector2.Zero;

                        // vec0 is the rail's first direction and rot the sideways axis; up is the
                        // first rung, from main to partner, expressed in that frame, so the main
                        // edge starts at zero and the partner edge offset from it.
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
                            // Fractions step by 1/iNewCount and the last rung is pinned to 1 so
                            // rounding cannot stop the strip short of the ends; with iNewCount 4
                            // the rungs sit at 0.25, 0.5, 0.75 and 1.
                            fPartialLength0 += (float)(1.0f / (float)iNewCount);
                            fPartialLength1 += (float)(1.0f / (float)iNewCount);
                            if (count == iNewCount)
                            {
                                fPartialLength0 = 1.0f;
                                fPartialLength1 = 1.0f;
                            }

                            // Half a step: each inner rung also tries moving the main point back
                            // and the partner forward by this much, or the other way round.
                            float partialVariation = (float)(0.5f / (float)iNewCount);

                            Vector3 a0, a1;
                            GetVectorPoints(newVectorListM, newVectorListN, fPartialLength0, fPartialLength1, out a0, out a1);
                            Vector3 test0a0, test0a1;
                            GetVectorPoints(newVectorListM, newVectorListN, fPartialLength0 - partialVariation, fPartialLength1 + partialVariation, out test0a0, out test0a1);
                            Vector3 test1a0, test1a1;
                            GetVectorPoints(newVectorListM, newVectorListN, fPartialLength0 + partialVariation, fPartialLength1 - partialVariation, out test1a0, out test1a1);

                            // The pairing with the shortest rung wins, and its shift stays in the
                            // fractions, so later rungs carry on from it and the rungs follow the
                            // shortest crossing between the rails. The last rung is never shifted,
                            // so both edges finish at their ends.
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

                            // Main-edge texture coordinates grow by the step from the previous
                            // rung projected onto the local frame, stretched by temp4 so sloped
                            // steps get more texture length.
                            if (count < iNewCount)
                            {
                                dir = Start0;
                                dir.Normalize();
                                // temp1 is the change in radius (the rise), temp2 the chord and
                                // temp3 the ground distance, so temp4 is chord over ground length;
                                // a chord of 5 with a rise of 3 gives ground 4 and temp4 1.25, and
                                // a flat step gives 1.
                                float temp1 = Math.Abs((Start0.Length() - a0.Length()));
                                float temp2 = (a0 - Start0).Length();
                                float temp3 = (float)Math.Sqrt((temp2 * temp2) - (temp1 * temp1));
                                float temp4 = temp2 / temp3;
                                // Keeps the stretch factor at or above 1.
                                if (temp4 < 1.0f) temp4 = 1.0f / temp4;

                                // Rebuilds the frame at the previous rung: rot is sideways, and
                                // vec0 is recomputed from rot and dir so it lies in the tangent
                                // plane while keeping the along-rail direction from the last step.
                                rot = Vector3.Cross(dir, vec0);
                                rot.Normalize();

                                vec0 = Vector3.Cross(rot, dir);
                                vec0.Normalize();

                                Start1Up += new Vector2(Vector3.Dot(a0 - Start0, rot), Vector3.Dot(a0 - Start0, vec0)) * gridSize*temp4;

                                // The partner corner is the main corner plus the rung projected in
                                // the same frame, without the slope stretch.
                                up2 = Start1Up + (new Vector2(Vector3.Dot(a1 - a0, rot), Vector3.Dot(a1 - a0, vec0)) * gridSize);
                            }

                            // Face normal from the previous rung and the new partner point,
                            // flipped when needed so it points away from the sphere centre.
                            Vector3 testVector1 = Start1 - Start0;
                            Vector3 testVector2 = a1 - Start0;
                            testVector1.Normalize();
                            testVector2.Normalize();
                            Vector3 testCross00 = Vector3.Cross(testVector1, testVector2);
                            if (Vector3.Dot(testCross00, Start0) < 0)
                            {
                                testCross00 = -testCross00;
                            }
                            testCross00.Normalize();

                            float dist0 = (a0 - Start0).Length();
                            float dist0o = (a1 - Start1).Length();

                            // Where the main edge starts or ends on the ground, the two colours of
                            // the first two and last two quads go from a packed zero through
                            // 0x80808080 to white, and each quad's second colour equals the next
                            // quad's first, so the ramp fades into the floor. On strips of three
                            // or fewer rungs these checks overlap and the later assignment wins.
                            Color startC = Color.White;
                            Color startCO = Color.White;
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

                            // A level stretch uses a radial direction instead of the face normal:
                            // the partner point's for an M ramp, the direction of the two points'
                            // sum otherwise.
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

                            // An M ramp maps only the texture's upper half (v up to 0.5); a paired
                            // ramp maps v from 0 to 1 across its width.
                            if (isM)
                            {
                                AddProceduralPoly(Start0, Start1, a0, a1, SmoothPos0, testCross00, new Vector2(0, 0), new Vector2(0, 0.5f), new Vector2(1, 0), new Vector2(1, 0.5f), Start0Up, up, Start1Up, up2, startC, startCO,  ref lastIdx, ref idx, ref verts, board);
                            }
                            else
                            {
                                AddProceduralPoly(Start0, Start1, a0, a1, SmoothPos0, testCross00, new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1), Start0Up, up, Start1Up, up2, startC, startCO, ref lastIdx, ref idx, ref verts, board);
                            }

                            fPartialFLength0 += dist0;
                            fPartialFLength1 += dist0o;

                            // The current rung becomes the previous one, and its normal is carried
                            // so the next quad's first edge shares it.
                            SmoothPos0 = testCross00;

                            Start0 = a0;
                            Start1 = a1;

                            Start0Up = Start1Up;
                            up = up2;
                            // splineL already holds the main rail's next line here, so this stops
                            // when the rail has no next line or the next line lies flat on the
                            // ground; nothing in the rung loop changes these inputs.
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
        /// Negated cross product of the two edges from v1, each normalized first; the result has
        /// unit length only when those edges are perpendicular.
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
        /// Builds a pointed four-sided crystal: a square base sunk two ball radii below pos along
        /// posvec, a wider square ring 4 size units up and a tip at 6. With rot and posvec unit and
        /// perpendicular, corners lie on the diagonals of rot and orot. For size 1, after the 0.65
        /// scale, base corners sit 0.4875 along each diagonal, ring corners 0.975 along at height
        /// 2.6, and the tip at 3.9.
        /// </summary>
        public void GenerateCrystal(Vector3 pos, Vector3 posvec, Vector3 rot, Color col, float size, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapTextureFormat> verts, GameBoard board)
        {
            size *= 0.65f;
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

            // Four side quads from base to ring, then four triangles from ring to tip, going round
            // v1 to v4 in order; each face gets one flat normal and all faces share col.
            Vector3 normal = GetNormal(v1, v2, v1p);
            AddProceduralPoly(v1, v2, v1p, v2p, normal, normal, new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(1, 0.5f), new Vector2(1, 1), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v2, v3, v2p);
            AddProceduralPoly(v2, v3, v2p, v3p, normal, normal, new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(1, 0.5f), new Vector2(1, 1), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v3, v4, v3p);
            AddProceduralPoly(v3, v4, v3p, v4p, normal, normal, new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(1, 0.5f), new Vector2(1, 1), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v4, v1, v4p);
            AddProceduralPoly(v4, v1, v4p, v1p, normal, normal, new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(1, 0.5f), new Vector2(1, 1), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v1p, v2p, topPos);
            AddProceduralPoly(v1p, v2p, topPos, normal, new Vector2(0, 0.5f), new Vector2(0.5f, 0f), new Vector2(1, 0.5f), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v2p, v3p, topPos);
            AddProceduralPoly(v2p, v3p, topPos, normal, new Vector2(0, 0.5f), new Vector2(0.5f, 0f), new Vector2(1, 0.5f), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v3p, v4p, topPos);
            AddProceduralPoly(v3p, v4p, topPos, normal, new Vector2(0, 0.5f), new Vector2(0.5f, 0f), new Vector2(1, 0.5f), col, ref lastIdx, ref idx, ref verts, board);
            normal = GetNormal(v4p, v1p, topPos);
            AddProceduralPoly(v4p, v1p, topPos, normal, new Vector2(0, 0.5f), new Vector2(0.5f, 0f), new Vector2(1, 0.5f), col, ref lastIdx, ref idx, ref verts, board);
        }

        // The slope rails GetSplineInfo walks, and the longest step between their points.
        List<CurvedLine> mSplineLines = new List<CurvedLine>();
        /// <summary>
        /// Used as an angle in radians, since GetLinePoints divides a line's arc angle by it; on
        /// the unit sphere that equals arc length.
        /// </summary>
        float mSplineStep = 0.02f;

        /// <summary>
        /// Builds the level's generated art from its lines: walls, hole rims, slopes, neon walls,
        /// steps, floating floors, rotating and moving walls, decorative crystals, doors and, with
        /// debug lines on, the lava areas. Everything is in board space.
        /// </summary>
        public LevelGenerate GenerateProceduralLevelData(CurvedSpheres curves, bool debugLines, GameBoard board)
        {
            // Door state is reset only for this moon's row before rebuilding; every door starts
            // closed and not openable, at a small height.
            int moon = board.mMoonNo;
            float r = board.mBallRadius;
            // Must be set before any GetLinePoints call below, so points along every line lie at
            // most one ball diameter apart.
            mSplineStep = r * 2.0f;

            for (int i = 0; i < mLevelDoorOpened.GetLength(1); i++)
            {
                mLevelDoorOpened[moon, i] = false;
                mLevelDoorOpenable[moon, i] = false;
                mLevelDoorOpenValue[moon, i] = 0;
                mLevelDoorOpenableValue[moon, i] = 0;
                mLevelDoorHeight[moon, i] = r * 0.05f;
            }

            LevelGenerate gen = new LevelGenerate();
            List<CurvedLine> lines = curves.mCurvedLines;

            // Side walls stand from the ground to 2 radii with half a radius of thickness; hole
            // rims hang as thin walls from 4 radii below up to the ground.
            gen.mSideWallGenerates = BuildWalls(lines, Pieces.PieceType.Wall, 0, r * 2.0f, r * 0.5f, Color.White, mGame.mWallBottom, board);
            gen.mLowerWallGenerates = BuildWalls(lines, Pieces.PieceType.Hole, -r * 4.0f, 0, 0, Color.White, mGame.mWallBottom, board);
            // One mesh per neon colour, counting up from NeonWall_Red; the transparent top colour
            // makes these walls fade upward.
            for (int j = 0; j < 5; j++)
            {
                gen.mNeonWallGenerates[j] = BuildWalls(lines, Pieces.PieceType.NeonWall_Red + j, 0, r * 2.0f, 0, Color.Transparent, mGame.mGlowFloorTexture[j], board);
            }

            // Steps: a wall as high as the step, in ball radii, with a lid over its area.
            List<int> idx = new List<int>();
            List<ProceduralMapTextureFormat> verts = new List<ProceduralMapTextureFormat>();
            List<int> topIdx = new List<int>();
            List<ProceduralMapTextureFormat> topVerts = new List<ProceduralMapTextureFormat>();
            int lastIdx = 0;
            int topLastIdx = 0;
            // All three step heights share one wall mesh and one lid mesh, each with its own
            // running index.
            for (int k = 0; k < 3; k++)
            {
                foreach (CurvedLine line in lines)
                {
                    if (line.mPieceType == Pieces.PieceType.StepWallHeight1 + k)
                        AddWall(GetLinePoints(line), 0, r * (k + 1), 0, Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);
                }
                foreach (GameBoard.AreaCollision area in board.mAreaCollisions)
                {
                    if (area.mPieceType == Pieces.PieceType.StepWallHeight1 + k)
                        AddLid(area.mCurveList, area.mAreaCenter, r * (k + 1), ref topLastIdx, ref topIdx, ref topVerts, board);
                }
            }
            gen.mStepGeneratesWall = ConvertToArray(idx, verts, mGame.mMoveBlockWallTexture);
            gen.mStepGeneratesTop = ConvertToArray(topIdx, topVerts, mGame.mTopBlockTexture);

            // Floating levels get a rim two radii deep under each floor-over-hole area and a grass
            // lid at ground level.
            if (board.mLevelFloating)
            {
                gen.mFloatWall = BuildWalls(lines, Pieces.PieceType.FloorOverHole, -r * 2.0f, 0, 0, Color.White, mGame.mWallBottom, board);
                gen.mFloatTop = BuildLids(board, Pieces.PieceType.FloorOverHole, 0, mGame.mGrassFloorTexture);
            }

            // Lava lids sit just above the ground for fire sections and 4 radii below for holes.
            if (debugLines)
            {
                gen.mLavaData = BuildLids(board, Pieces.PieceType.FireSection, r * 0.05f, mGame.mLavaSphere);
                gen.mOverLavaData = BuildLids(board, Pieces.PieceType.Hole, -r * 4.0f, mGame.mLavaSphere);
            }

            // Rotating and moving walls are built where they start; DrawLevelGenerate moves them.
            gen.mRotateWallGenerates = new CustomGenerateObject[board.mRotationalWallCollisionList.Count];
            gen.mRotateTopGenerates = new CustomGenerateObject[board.mRotationalWallCollisionList.Count];
            // Each block's flag picks the floor form; the outputs go straight into the matching
            // array slots.
            for (int i = 0; i < board.mRotationalWallCollisionList.Count; i++)
            {
                GameBoard.RotationList rot = board.mRotationalWallCollisionList[i];
                BuildBlock(rot.mCurvedLineList, rot.mPieceType == Pieces.PieceType.FloorRotate, board, out gen.mRotateWallGenerates[i], out gen.mRotateTopGenerates[i]);
            }
            gen.mMoveWallGenerates = new CustomGenerateObject[board.mMoveWallCollisionList.Count];
            gen.mMoveTopGenerates = new CustomGenerateObject[board.mMoveWallCollisionList.Count];
            for (int i = 0; i < board.mMoveWallCollisionList.Count; i++)
            {
                GameBoard.MoveWallList move = board.mMoveWallCollisionList[i];
                BuildBlock(move.mCurvedLineList, move.mPieceInfo.mType == Pieces.PieceType.FloorMove, board, out gen.mMoveWallGenerates[i], out gen.mMoveTopGenerates[i]);
            }

            // Slopes: each rail rising from the ground is paired with its nearest partner rail.
            List<CurvedLine> slopeLines = lines.FindAll(l => l.mHeightValueFrom > 0 || l.mHeightValueTo > 0);
            // GetSplineInfo and FindConnectedLine search mSplineLines, so it must hold slopeLines
            // before GenerateSlopeFloors runs.
            mSplineLines = slopeLines;
            // One mesh per height bucket: j is the rail's top height minus 1, capped at 4, so tops
            // 1 to 4 map to buckets 0 to 3 and any top of 5 or more to bucket 4; the bucket also
            // picks the glow texture.
            for (int j = 0; j < 5; j++)
            {
                List<int> slopeIdx = new List<int>();
                List<ProceduralMapDualTextureFormat> slopeVerts = new List<ProceduralMapDualTextureFormat>();
                int slopeLastIdx = 0;
                foreach (CurvedLine line in slopeLines)
                {
                    int top = Math.Max(line.mHeightValueFrom, line.mHeightValueTo);
                    // Only untagged rails in this bucket with one end on the ground start a ramp;
                    // lines tagged by earlier ramps, including partners and continuations, are
                    // skipped here and in later buckets.
                    if (line.tagged != 0 || Math.Min(4, top - 1) != j || (line.mHeightValueFrom != 0 && line.mHeightValueTo != 0))
                        continue;
                    // Tagged before the walk so the partner search cannot return this line.
                    line.tagged = 1;
                    GenerateSlopeFloors(ref slopeLines, line, ref slopeLastIdx, ref slopeIdx, ref slopeVerts, board);
                }
                gen.mSlopeGenerates[j] = ConvertToArray(slopeIdx, slopeVerts, mGame.mGrassFloorTexture, mGame.mGlowFloorTexture[j], LightType.WorldProcedural);
            }

            // Decorative crystals stand at the start of every wall line.
            idx = new List<int>();
            verts = new List<ProceduralMapTextureFormat>();
            lastIdx = 0;
            foreach (CurvedLine line in lines)
            {
                if (line.mPieceType != Pieces.PieceType.Wall)
                    continue;
                // along is the line direction with its radial part removed, the tangent at the
                // start point; a line with no such tangent gets no crystal.
                Vector3 up = Vector3.Normalize(line.mFrom);
                Vector3 along = Vector3.Cross(up, Vector3.Cross(line.mTo - line.mFrom, up));
                if (along.LengthSquared() < 1e-12f)
                    continue;
                // pos and posvec are both the unit direction, so the crystal stands on the unit
                // sphere at the line start, sized by the ball radius.
                GenerateCrystal(up, up, Vector3.Normalize(along), Color.White, r, ref lastIdx, ref idx, ref verts, board);
            }
            gen.mCrystalGenerates = ConvertToArray(idx, verts, mGame.mCrystal);

            // Doors: one area per door line, indexed by door kind.
            foreach (CurvedLine line in lines)
            {
                // k is the door kind's offset from Door1; this relies on Door1 through
                // DoorForKey_Blue being consecutive in the enum, and other piece types fall
                // outside the range.
                int k = (int)line.mPieceType - (int)Pieces.PieceType.Door1;
                if (k < 0 || k > (int)Pieces.PieceType.DoorForKey_Blue - (int)Pieces.PieceType.Door1)
                    continue;
                DoorAreaInfo info = new DoorAreaInfo();
                info.from = line.mFrom;
                info.to = line.mTo;
                // avgPos is the unit direction of the chord midpoint; lineLen is the straight
                // chord length, not the arc.
                info.avgPos = Vector3.Normalize((line.mFrom + line.mTo) / 2.0f);
                info.lineLen = (line.mTo - line.mFrom).Length();
                gen.mDoorAreaInfo[k].Add(info);
            }
            for (int k = 0; k < gen.mDoorGenerates.Length; k++)
            {
                List<int> doorIdx = new List<int>();
                List<ProceduralMapDualTextureFormat> doorVerts = new List<ProceduralMapDualTextureFormat>();
                int doorLastIdx = 0;
                foreach (DoorAreaInfo info in gen.mDoorAreaInfo[k])
                {
                    // All doors of one kind go into a single mesh with its own running index.
                    GenerateAreaMeshDoor(board, info, 3.5f, 40f, r * 4, ref doorLastIdx, ref doorIdx, ref doorVerts, r * 0.05f);
                }
                gen.mDoorGenerates[k] = ConvertToArray(doorIdx, doorVerts, mGame.mDoorGenTexture, mGame.mMoveBlockTexture, LightType.Door);
            }

            return gen;
        }

        /// <summary>
        /// Points along a line's great-circle arc, no further apart than one ball diameter, at
        /// radius 1 plus the line's heights.
        /// </summary>
        List<Vector3> GetLinePoints(CurvedLine line)
        {
            return GetLinePoints(line.mFrom, line.mTo, GetLineHeight(line.mHeightValueFrom), GetLineHeight(line.mHeightValueTo));
        }

        /// <summary>
        /// Lerps between the normalized ends and re-normalizes each point, so points follow the
        /// great circle, though not at equal angles; the height is lerped linearly over t.
        /// </summary>
        List<Vector3> GetLinePoints(Vector3 from, Vector3 to, float heightFrom, float heightTo)
        {
            from = Vector3.Normalize(from);
            to = Vector3.Normalize(to);
            // The clamp keeps Acos from returning NaN when rounding pushes the dot product just
            // past 1 or -1.
            float angle = (float)Math.Acos(MathHelper.Clamp(Vector3.Dot(from, to), -1.0f, 1.0f));
            // An angle of 0.25 with mSplineStep 0.1 gives ceil(2.5) = 3 steps and 4 points;
            // identical ends still give one step and two points.
            int numSteps = Math.Max(1, (int)Math.Ceiling(angle / mSplineStep));

            List<Vector3> points = new List<Vector3>(numSteps + 1);
            for (int i = 0; i <= numSteps; i++)
            {
                float t = i / (float)numSteps;
                points.Add(Vector3.Normalize(Vector3.Lerp(from, to, t)) * (1 + MathHelper.Lerp(heightFrom, heightTo, t)));
            }
            return points;
        }

        /// <summary>
        /// A height index of 0 or below means ground level; positive indices are looked up in
        /// mHeightMapping.
        /// </summary>
        static float GetLineHeight(int heightValue)
        {
            return (heightValue > 0) ? mHeightMapping[heightValue] : 0;
        }

        /// <summary>
        /// Every line of the given type goes into one mesh.
        /// </summary>
        CustomGenerateObject BuildWalls(List<CurvedLine> lines, Pieces.PieceType type, float bottom, float top, float thickness, Color topColor, Texture2D texture, GameBoard board)
        {
            List<int> idx = new List<int>();
            List<ProceduralMapTextureFormat> verts = new List<ProceduralMapTextureFormat>();
            int lastIdx = 0;
            foreach (CurvedLine line in lines)
            {
                if (line.mPieceType == type)
                    AddWall(GetLinePoints(line), bottom, top, thickness, Color.White, topColor, ref lastIdx, ref idx, ref verts, board);
            }
            return ConvertToArray(idx, verts, texture);
        }

        CustomGenerateObject BuildLids(GameBoard board, Pieces.PieceType type, float height, Texture2D texture)
        {
            List<int> idx = new List<int>();
            List<ProceduralMapTextureFormat> verts = new List<ProceduralMapTextureFormat>();
            int lastIdx = 0;
            foreach (GameBoard.AreaCollision area in board.mAreaCollisions)
            {
                if (area.mPieceType == type)
                    AddLid(area.mCurveList, area.mAreaCenter, height, ref lastIdx, ref idx, ref verts, board);
            }
            return ConvertToArray(idx, verts, texture);
        }

        /// <summary>
        /// A rotating or moving block: walls two ball radii high with a lid, or for a floor a rim
        /// below the ground with the lid at ground level.
        /// </summary>
        void BuildBlock(List<CurvedLine> lines, bool floor, GameBoard board, out CustomGenerateObject wall, out CustomGenerateObject top)
        {
            float r = board.mBallRadius;
            // A floor gets a rim from one radius below up to the ground with its lid at ground
            // level; otherwise a wall from the ground to 2 radii with the lid on top.
            float bottom = floor ? -r : 0;
            float height = floor ? 0 : r * 2.0f;

            List<int> idx = new List<int>();
            List<ProceduralMapTextureFormat> verts = new List<ProceduralMapTextureFormat>();
            int lastIdx = 0;
            Vector3 center = Vector3.Zero;
            foreach (CurvedLine line in lines)
            {
                AddWall(GetLinePoints(line), bottom, height, 0, Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);
                // Summing both ends of every line and normalizing gives the direction of the
                // outline's mean point, used as the lid's fan centre.
                center += line.mFrom + line.mTo;
            }
            wall = ConvertToArray(idx, verts, mGame.mMoveBlockWallTexture);

            idx = new List<int>();
            verts = new List<ProceduralMapTextureFormat>();
            lastIdx = 0;
            // An empty list gets no lid, but top is still built from the empty lists.
            if (lines.Count > 0)
                AddLid(lines, Vector3.Normalize(center), height, ref lastIdx, ref idx, ref verts, board);
            top = ConvertToArray(idx, verts, mGame.mTopBlockTexture);
        }

        /// <summary>
        /// A wall along the points, from bottom to top above them. A wall with thickness gets a
        /// face on each side and a top; a thin one is two faces back to back. The colour runs from
        /// bottomColor at the foot to topColor at the top.
        /// </summary>
        void AddWall(List<Vector3> points, float bottom, float top, float thickness, Color bottomColor, Color topColor,
                     ref int lastIdx, ref List<int> idx, ref List<ProceduralMapTextureFormat> verts, GameBoard board)
        {
            float u = 0;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Vector3 p0 = points[i];
                Vector3 p1 = points[i + 1];
                Vector3 up0 = Vector3.Normalize(p0);
                Vector3 up1 = Vector3.Normalize(p1);
                // side is horizontal, across both the segment and the surface normal; a
                // zero-length segment has none and is skipped without advancing u.
                Vector3 side = Vector3.Cross(p1 - p0, up0);
                if (side.LengthSquared() < 1e-12f)
                    continue;
                side = Vector3.Normalize(side);
                // u grows by segment length over wall height so the texture keeps its aspect; a
                // wall 0.1 high with a segment 0.05 long advances u by 0.5.
                float u1 = u + (p1 - p0).Length() / Math.Max(top - bottom, 1e-6f);

                // Two faces, one looking each way, offset half the thickness to each side; with
                // zero thickness they coincide back to back.
                for (int s = -1; s <= 1; s += 2)
                {
                    Vector3 offset = side * (s * thickness * 0.5f);
                    // bottom and top are added along each point's own radial direction, on top of
                    // the line height already in its radius.
                    AddFacingQuad(p0 + offset + up0 * bottom, p0 + offset + up0 * top, p1 + offset + up1 * bottom, p1 + offset + up1 * top,
                        side * s, u, u1, bottomColor, topColor, ref lastIdx, ref idx, ref verts, board);
                }
                // Only a wall with thickness gets a top face, facing outward.
                if (thickness > 0)
                {
                    Vector3 offset = side * (thickness * 0.5f);
                    AddFacingQuad(p0 - offset + up0 * top, p0 + offset + up0 * top, p1 - offset + up1 * top, p1 + offset + up1 * top,
                        up0, u, u1, topColor, topColor, ref lastIdx, ref idx, ref verts, board);
                }
                // u carries on into the next segment so the texture runs unbroken along the wall.
                u = u1;
            }
        }

        /// <summary>
        /// Adds a quad whose front face looks along facing, swapping its two edges when the given
        /// winding would face the other way.
        /// </summary>
        void AddFacingQuad(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1, Vector3 facing, float u0, float u1, Color col0, Color col1,
                           ref int lastIdx, ref List<int> idx, ref List<ProceduralMapTextureFormat> verts, GameBoard board)
        {
            facing.Normalize();
            // The cross of edges a0 to a1 and a0 to b0 gives the given winding's face direction;
            // when it agrees with facing the corners go in as b then a, otherwise a then b, so
            // both branches hand AddProceduralPolyDualColor the same winding relative to facing. u
            // follows its corners through the swap; v is 1 at a0 and b0 and 0 at a1 and b1.
            if (Vector3.Dot(Vector3.Cross(a1 - a0, b0 - a0), facing) > 0)
            {
                AddProceduralPolyDualColor(b0, b1, a0, a1, facing, facing, new Vector2(u1, 1), new Vector2(u1, 0), new Vector2(u0, 1), new Vector2(u0, 0),
                    col0, col1, ref lastIdx, ref idx, ref verts, board);
            }
            else
            {
                AddProceduralPolyDualColor(a0, a1, b0, b1, facing, facing, new Vector2(u0, 1), new Vector2(u0, 0), new Vector2(u1, 1), new Vector2(u1, 0),
                    col0, col1, ref lastIdx, ref idx, ref verts, board);
            }
        }

        /// <summary>
        /// Covers an outline with a fan of triangles from its centre, height above the ground,
        /// facing outward. The texture is mapped flat in the tangent plane at the centre.
        /// </summary>
        void AddLid(List<CurvedLine> outline, Vector3 center, float height, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapTextureFormat> verts, GameBoard board)
        {
            // up is the lid's normal; tx and ty span its tangent plane at the centre for texture
            // mapping.
            Vector3 up = Vector3.Normalize(center);
            Vector3 c = up * (1 + height);
            Vector3 tx = GameMath.GetPerpendicularVector(up);
            Vector3 ty = Vector3.Cross(up, tx);
            // One texture repeat spans 4 ball radii, centred at 0.5; with a radius of 0.05 the
            // scale is 5, so a point 0.1 from the centre along tx gets u = 1.0.
            float uvScale = 1.0f / (board.mBallRadius * 4.0f);

            foreach (CurvedLine line in outline)
            {
                // The outline is sampled flat at the lid's height; the outline lines' own heights
                // are not used.
                List<Vector3> points = GetLinePoints(line.mFrom, line.mTo, height, height);
                for (int i = 0; i + 1 < points.Count; i++)
                {
                    Vector3 v0 = points[i];
                    Vector3 v1 = points[i + 1];
                    // The swap makes every fan triangle wind the same way relative to up,
                    // whichever way the outline lines run.
                    if (Vector3.Dot(Vector3.Cross(v0 - c, v1 - c), up) > 0)
                    {
                        Vector3 t = v0;
                        v0 = v1;
                        v1 = t;
                    }
                    AddProceduralPoly(c, v0, v1, up,
                        new Vector2(0.5f, 0.5f),
                        new Vector2(Vector3.Dot(v0 - c, tx), Vector3.Dot(v0 - c, ty)) * uvScale + new Vector2(0.5f, 0.5f),
                        new Vector2(Vector3.Dot(v1 - c, tx), Vector3.Dot(v1 - c, ty)) * uvScale + new Vector2(0.5f, 0.5f),
                        Color.White, ref lastIdx, ref idx, ref verts, board);
                }
            }
        }

        /// <summary>
        /// Walks a slope rail from start, its end on the ground. A rail that comes back down to the
        /// ground (an M shape) is collected whole in one call, isM is set and null returned.
        /// Otherwise only this line is added, and the rail line joined at its far end is tagged
        /// and returned, or null at the end of the rail.
        /// </summary>
        CurvedLine GetSplineInfo(CurvedLine line, ref Vector3 start, ref float length, ref List<Vector3> points, ref bool isM)
        {
            // The partner rail can run out before this one does.
            if (line == null)
                return null;

            // Look ahead along the untagged rail for a line that comes back down to the ground.
            bool comesDown = false;
            // risen becomes true once any height above 0 is seen along the look-ahead.
            bool risen = false;
            Vector3 lookStart = start;
            CurvedLine look = line;
            CurvedLine prev = null;
            // The bound of one more than the line count stops the look-ahead on a closed loop of
            // rails; tag false claims nothing, and prev keeps it from stepping straight back.
            for (int k = 0; look != null && k <= mSplineLines.Count; k++)
            {
                // Each line is read from whichever end is nearer the current point, so rails may
                // be drawn in either direction.
                bool forward = IsNearer(look.mFrom, look.mTo, lookStart);
                int heightStart = forward ? look.mHeightValueFrom : look.mHeightValueTo;
                int heightEnd = forward ? look.mHeightValueTo : look.mHeightValueFrom;
                if (heightStart > 0 || heightEnd > 0)
                    risen = true;
                // Because risen is checked first, a rail starting on the ground is not taken as
                // coming down; after the rise, the first line whose far end is at 0 marks an M.
                if (risen && heightEnd <= 0)
                {
                    comesDown = true;
                    break;
                }
                lookStart = forward ? look.mTo : look.mFrom;
                CurvedLine next = FindConnectedLine(look, prev, lookStart, false);
                prev = look;
                look = next;
            }

            if (comesDown)
            {
                // Walks the rail again, now tagging, appending each line and moving start and
                // length on with it; the walk stops at the first line after the starting one whose
                // far end is on the ground, or when no connected line is left.
                CurvedLine current = line;
                while (current != null)
                {
                    int heightEnd = AppendLinePoints(current, ref start, ref length, points);
                    if (current != line && heightEnd <= 0)
                        break;
                    current = FindConnectedLine(current, null, start, true);
                }
                isM = true;
                return null;
            }

            // Normal case: only this line's points are added, and the next rail line is claimed
            // and returned.
            AppendLinePoints(line, ref start, ref length, points);
            return FindConnectedLine(line, null, start, true);
        }

        /// <summary>
        /// On equal distances a counts as nearer.
        /// </summary>
        static bool IsNearer(Vector3 a, Vector3 b, Vector3 point)
        {
            return (a - point).LengthSquared() <= (b - point).LengthSquared();
        }

        /// <summary>
        /// Adds the line's points from its end at start to its far end, moves start there and adds
        /// the arc length. Returns the height index at the far end.
        /// </summary>
        int AppendLinePoints(CurvedLine line, ref Vector3 start, ref float length, List<Vector3> points)
        {
            // The line is read from its end nearer start, so the points run away from where the
            // walk already is.
            bool forward = IsNearer(line.mFrom, line.mTo, start);
            Vector3 from = forward ? line.mFrom : line.mTo;
            Vector3 to = forward ? line.mTo : line.mFrom;
            int heightFrom = forward ? line.mHeightValueFrom : line.mHeightValueTo;
            int heightTo = forward ? line.mHeightValueTo : line.mHeightValueFrom;

            List<Vector3> linePoints = GetLinePoints(from, to, GetLineHeight(heightFrom), GetLineHeight(heightTo));
            // After the first line, a line's first point repeats the previous last point, so index
            // 0 is skipped; length adds each gap to a point that is added, including the gap from
            // the shared joint.
            for (int i = (points.Count == 0) ? 0 : 1; i < linePoints.Count; i++)
            {
                if (i > 0)
                    length += (linePoints[i] - linePoints[i - 1]).Length();
                points.Add(linePoints[i]);
            }
            // start moves to the raw far endpoint, not the height-scaled point, to match line
            // endpoints in later searches.
            start = to;
            return heightTo;
        }

        /// <summary>
        /// Returns the first line in mSplineLines order, other than line and prev and not yet
        /// tagged, with either end within 0.001 of end; tag true claims it.
        /// </summary>
        CurvedLine FindConnectedLine(CurvedLine line, CurvedLine prev, Vector3 end, bool tag)
        {
            foreach (CurvedLine l in mSplineLines)
            {
                if (l == line || l == prev || l.tagged != 0)
                    continue;
                // 0.000001 is the squared tolerance, that is 0.001 in distance.
                if ((l.mFrom - end).LengthSquared() < 0.000001f || (l.mTo - end).LengthSquared() < 0.000001f)
                {
                    if (tag)
                        l.tagged = 1;
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// The points at the given fractions of the two polylines' lengths, clamped to their ends.
        /// </summary>
        void GetVectorPoints(List<Vector3> listA, List<Vector3> listB, float partialA, float partialB, out Vector3 pointA, out Vector3 pointB)
        {
            pointA = GetPolylinePoint(listA, partialA);
            pointB = GetPolylinePoint(listB, partialB);
        }

        /// <summary>
        /// Points (0,0,0), (1,0,0), (1,2,0) have total length 3; fraction 0.5 gives target 1.5,
        /// which passes the first segment and lands 0.5 into the second, so the result is
        /// (1,0.5,0).
        /// </summary>
        static Vector3 GetPolylinePoint(List<Vector3> list, float fraction)
        {
            float total = 0;
            for (int i = 0; i + 1 < list.Count; i++)
            {
                total += (list[i + 1] - list[i]).Length();
            }

            float target = total * MathHelper.Clamp(fraction, 0.0f, 1.0f);
            for (int i = 0; i + 1 < list.Count; i++)
            {
                float segment = (list[i + 1] - list[i]).Length();
                if (target <= segment)
                    return Vector3.Lerp(list[i], list[i + 1], (segment > 0) ? target / segment : 0);
                target -= segment;
            }
            // Reached when rounding leaves target past the last segment, or when the list has a
            // single point.
            return list[list.Count - 1];
        }

        /// <summary>
        /// Offsets every point sideways by width, across the curve and the surface normal, giving
        /// the two edges of a ribbon along the points.
        /// </summary>
        public void GetBorderingSplineInfo(List<Vector3> points, out List<Vector3> top, out List<Vector3> bottom, float width, bool looping, bool unused)
        {
            // Both edges have one point per input point, in the same order.
            top = new List<Vector3>(points.Count);
            bottom = new List<Vector3>(points.Count);
            int count = points.Count;
            for (int i = 0; i < count; i++)
            {
                Vector3 prev = points[i];
                Vector3 next = points[i];
                // prev and next are the neighbours used for the curve direction; at open ends the
                // point itself is used, giving a one-sided difference.
                if (i > 0)
                    prev = points[i - 1];
                else if (looping)
                    prev = points[count - 1];
                if (i < count - 1)
                    next = points[i + 1];
                else if (looping)
                    next = points[0];

                // The point's own position serves as the surface normal, so side is perpendicular
                // to the curve and to the normal; a zero result, as for a lone point, is left as
                // it is and both edges equal the point.
                Vector3 side = Vector3.Cross(points[i], next - prev);
                if (side.LengthSquared() > 0)
                    side.Normalize();
                top.Add(points[i] + side * width);
                bottom.Add(points[i] - side * width);
            }
        }
    }
}
