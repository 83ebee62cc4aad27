/*
 * Loads shipped and hand-built levels and checks what GameBoard and CurvedSpheres make of them. P
 * maps two angles to a unit-sphere point, Line and Loop build curved lines and closed outlines,
 * and Generate runs CurvedSpheres setup and collision generation on a bare board. Some tests write
 * a level in the loader's binary layout under TempContent, then load it through TestBoards or play
 * it through TestLevel. All share the single MainGame of the "Game" collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using PT = WindowsGame1.Pieces.PieceType;

namespace WindowsGame1.Tests
{
    [Collection("Game")]
    public class LevelTests
    {
        readonly MainGame mGame;

        public LevelTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
        }

        static Vector3 P(float a, float b)
        {
            // b leans toward X and a turns from +Y toward +Z, so P(0,0) is UnitY. Every result has
            // length 1, since sin²b + cos²b(cos²a + sin²a) = 1.
            return new Vector3((float)Math.Sin(b), (float)(Math.Cos(b) * Math.Cos(a)), (float)(Math.Cos(b) * Math.Sin(a)));
        }

        static CurvedSpheres.CurvedLine Line(PT type, Vector3 from, Vector3 to, int heightFrom = 0, int heightTo = 0)
        {
            return new CurvedSpheres.CurvedLine { mPieceType = type, mFrom = from, mTo = to, mHeightValueFrom = heightFrom, mHeightValueTo = heightTo };
        }

        static List<CurvedSpheres.CurvedLine> Loop(PT type, params Vector3[] corners)
        {
            // Joins each corner to the next and the last back to the first, so n corners give n
            // lines forming a closed outline.
            return corners.Select((c, i) => Line(type, c, corners[(i + 1) % corners.Length])).ToList();
        }

        static GameBoard Generate(List<CurvedSpheres.CurvedLine> lines)
        {
            GameBoard board = new GameBoard();
            board.mCurvedSpheres.mCurvedLines = lines;
            // Assigns the lines, then runs Setup with the board and GenerateCollisionData, in that
            // order.
            board.mCurvedSpheres.Setup(board);
            board.mCurvedSpheres.GenerateCollisionData();
            return board;
        }

        [Fact]
        public void EveryTrialLevelLoadsItsStartCrystalsWallsAndExitOrBoss()
        {
            // Each trial level needs one start, at least ten blue crystals and walls. It also
            // needs either a boss with its target and cut-scene trigger, or one exit.
            foreach (int levelNo in LevelTunables.sSystemDemoOrder)
            {
                GameBoard board = TestBoards.Load(mGame, levelNo);

                List<Pieces> pieces = board.mArbitraryObjects;
                Assert.Single(pieces, p => p.mPieceType == PT.PlayerStartPoint);
                Assert.True(pieces.Count(p => p.mPieceType == PT.Crystal_Blue) >= 10);
                if (new Profile().IsBossLevel(levelNo))
                {
                    Assert.IsType<Boss1Piece>(Assert.Single(pieces, p => p.mPieceType == PT.Enemy_Boss1));
                    Assert.Contains(pieces, p => p.mPieceType == PT.BossTarget);
                    Assert.Contains(board.mCurvedSpheres.mCurvedLines, l => l.mPieceType == PT.Boss_TriggerNIS);
                }
                else
                {
                    // The ball heads along cross(position, heading): the exit lies ahead of the start.
                    Pieces start = pieces.Single(p => p.mPieceType == PT.PlayerStartPoint);
                    Pieces exit = Assert.Single(pieces, p => p.mPieceType == PT.EndPoint);
                    Assert.True(Vector3.Dot(Vector3.Cross(start.mPos, start.mRot), exit.mPos - start.mPos) > 0);
                }
                // Every piece lies on the unit sphere, and the SP-only, MP-only and hard-only
                // lists are empty for these levels.
                Assert.All(pieces, p => Assert.Equal(1.0f, p.mPos.Length(), 3));
                Assert.Contains(board.mCurvedSpheres.mCurvedLines, l => l.mPieceType == PT.Wall);
                Assert.Empty(board.mArbitraryObjectsSPOnly.Concat(board.mArbitraryObjectsMPOnly).Concat(board.mArbitraryObjectsHardOnly));
            }
        }

        [Fact]
        public void TheFirstTrialLevelHoldsATutorialADialogADoorACheckpointAndAHole()
        {
            GameBoard board = TestBoards.Load(mGame, LevelTunables.sSystemDemoOrder[0]);

            Assert.Contains(board.mArbitraryObjects, p => p.mPieceType == PT.Tutorial1);
            Assert.Contains(board.mArbitraryObjects, p => p.mPieceType == PT.CheckPoint);
            List<PT> lines = board.mCurvedSpheres.mCurvedLines.Select(l => l.mPieceType).ToList();
            // The first trial level's lines must include a tutorial trigger, a dialog, a door, a
            // fall-return line and a hole.
            Assert.All(new[] { PT.TriggerTutorial, PT.Dialog1, PT.Door1, PT.FallReturnLine, PT.Hole }, t => Assert.Contains(t, lines));
        }

        [Fact]
        public void TheSecondTrialLevelRampsUpAndDownBetweenItsStartAndExit()
        {
            GameBoard board = TestBoards.Load(mGame, LevelTunables.sSystemDemoOrder[1]);
            // Setup and collision generation run on the loaded board before its height areas are
            // read.
            board.mCurvedSpheres.Setup(board);
            board.mCurvedSpheres.GenerateCollisionData();

            Vector3 start = board.mArbitraryObjects.Single(p => p.mPieceType == PT.PlayerStartPoint).mPos;
            Vector3 exit = board.mArbitraryObjects.Single(p => p.mPieceType == PT.EndPoint).mPos;
            Assert.Equal(2, board.mHeightAreaList.Count);
            foreach (float t in new[] { 0.3f, 0.7f })
            {
                // Points 30% and 70% along the start-to-exit chord each fall in exactly one area.
                // That area spans 0 and height level 1 in either direction, hence the sort.
                Vector3 pos = Vector3.Normalize(Vector3.Lerp(start, exit, t));
                GameBoard.HeightChangeArea area = board.mHeightAreaList.SelectMany(c => c.mHeightAreas).Single(a => board.mCurvedSpheres.IsPointInCollisionList(pos, Vector3.UnitX, a.mCurveList));
                Assert.Equal(new[] { 0.0f, CurvedSpheres.mHeightMapping[1] }, new[] { area.mPoint1Height, area.mPoint2Height }.OrderBy(h => h));
            }
        }

        [Fact]
        public void TheSecondTrialLevelsRollersComeWhileTheBallIsInTheirSpawnLineAndFlattenIt()
        {
            using (TestLevel level = new TestLevel(mGame))
            {
                GameBoard board = level.Start(LevelTunables.sSystemDemoOrder[1]);
                CurvedSpheres.CurvedLine line = board.mCurvedSpheres.mCurvedLines.First(l => l.mPieceType == PT.LargeBallStartSpawn);
                // The midpoint of the spawn line, pushed back onto the sphere, puts the ball
                // inside that line's region.
                board.GetFirstBall().mPlayerPosition = Vector3.Normalize(line.mFrom + line.mTo);
                int hearts = mGame.mPlayerHearts[0];

                level.Run(500, () => mGame.mPlayerHearts[0] < hearts);

                // The roller spawn for player 0 has been set off.
                Assert.True(board.mLargeBallSpawn[0]);
                // A roller more than twice the ball's size squashes it, which costs two hearts.
                // An enemy hit costs two hearts, and a fireball leaves the ball burning.
                Assert.Equal(hearts - 2, mGame.mPlayerHearts[0]);
            }
        }

        [Fact]
        public void AShootersFireballThatReachesTheBallHurtsIt()
        {
            // A level file with a start, a shooter ahead of it and a target area round both.
            List<byte> data = new List<byte>();
            // Ints are written as four bytes and vectors as three floats, the layout
            // LevelBytesTests reads back.
            Action<int> i32 = v => data.AddRange(BitConverter.GetBytes(v));
            Action<Vector3> v3 = v => { data.AddRange(BitConverter.GetBytes(v.X)); data.AddRange(BitConverter.GetBytes(v.Y)); data.AddRange(BitConverter.GetBytes(v.Z)); };
            // The area spans a from −0.2 to 0.5 and b from −0.2 to 0.2, covering the start at
            // P(0,0) and the shooter at P(0.3,0).
            List<CurvedSpheres.CurvedLine> area = Loop(PT.Enemy_Target_Area, P(-0.2f, -0.2f), P(0.5f, -0.2f), P(0.5f, 0.2f), P(-0.2f, 0.2f));
            i32(area.Count);
            foreach (CurvedSpheres.CurvedLine line in area)
            {
                // Each line: from, to, two height bytes of 0, then its type.
                v3(line.mFrom); v3(line.mTo); data.Add(0); data.Add(0); i32((int)line.mPieceType);
            }
            // The first piece list holds two pieces, each written as type, position and rotation.
            i32(2);
            i32((int)PT.PlayerStartPoint); v3(P(0, 0)); v3(Vector3.UnitX);
            i32((int)PT.Enemy_Shooter); v3(P(0.3f, 0)); v3(Vector3.UnitX);
            // The other three piece lists and the render piece list are written empty.
            i32(0); i32(0); i32(0); i32(0);
            using (TempContent content = new TempContent(mGame))
            using (TestLevel level = new TestLevel(mGame))
            {
                File.WriteAllBytes(content.LevelFile(1), data.ToArray());
                GameBoard board = level.Start(1);
                int hearts = mGame.mPlayerHearts[0];

                level.Run(400, () => mGame.mPlayerHearts[0] < hearts);

                // An enemy hit costs two hearts, and a fireball leaves the ball burning.
                Assert.Equal(hearts - 2, mGame.mPlayerHearts[0]);
                // mBurnValue above zero shows the hit came from a fireball.
                Assert.True(board.GetFirstBall().mBurnValue > 0);
            }
        }

        [Fact]
        public void TrialLevelsGiveEnoughCrittersToOpenTheBossAndEverySystemEndsWithItsBoss()
        {
            Profile profile = new Profile();
            // Each level's blue crystals count as critters at one per five, with integer division,
            // so 23 crystals give 4. The sum over non-boss trial levels must reach the demo
            // target.
            int critters = LevelTunables.sSystemDemoOrder.Where(n => !profile.IsBossLevel(n))
                .Sum(n => TestBoards.Load(mGame, n).mArbitraryObjects.Count(p => p.mPieceType == PT.Crystal_Blue) / 5);
            Assert.True(critters >= LevelTunables.sDemoLevelCritterTarget);

            int[][] systems = { LevelTunables.sSystemRetailOrder1, LevelTunables.sSystemRetailOrder2, LevelTunables.sSystemRetailOrder3, LevelTunables.sSystemRetailOrder4, LevelTunables.sSystemDemoOrder };
            Assert.All(systems, s => Assert.True(profile.IsBossLevel(s[s.Length - 1])));
            // Every level number in every system must index inside the second dimension of
            // sLevelInfo.
            Assert.All(systems.SelectMany(s => s), n => Assert.True(n < LevelTunables.sLevelInfo.GetLength(1)));
            // A board that never ran SetupBoard still reads as an ordinary world.
            Assert.False(new GameBoard().mLevelInfo.mParallelUniverse);
        }

        [Fact]
        public void LoadSplitsTheFourPieceListsRemapsOldTypesAndReadsRenderPieces()
        {
            List<byte> data = new List<byte>();
            Action<int> i32 = v => data.AddRange(BitConverter.GetBytes(v));
            Action<Vector3> v3 = v => { data.AddRange(BitConverter.GetBytes(v.X)); data.AddRange(BitConverter.GetBytes(v.Y)); data.AddRange(BitConverter.GetBytes(v.Z)); };
            i32(1);
            // One Door1 line with height bytes 2 and 0xFF; the second reads back as −1, so the
            // bytes are signed.
            v3(P(0, 0)); v3(P(0.1f, 0)); data.Add(2); data.Add(0xFF); i32((int)PT.Door1);
            // EndPoint − 100 is an older type number that loading maps back to EndPoint. The four
            // lists fill the main, SP-only, MP-only and hard-only collections in order.
            int[] types = { (int)PT.EndPoint - 100, (int)PT.Crystal_Blue, (int)PT.Enemy_Shooter, (int)PT.MPFloor3 };
            foreach (int type in types)
            {
                i32(1);
                // Written at 1.2 times unit length; the crystal comes back normalized to length 1
                // with the extra 0.2 kept as mHeight.
                i32(type); v3(P(0.2f, 0) * 1.2f); v3(Vector3.UnitZ);
            }
            i32(1);
            i32((int)RenderPieces.RenderPieceType.TreeProp); v3(P(0.3f, 0)); v3(Vector3.UnitZ);
            GameBoard board;
            using (TempContent content = new TempContent(mGame))
            {
                File.WriteAllBytes(content.LevelFile(49), data.ToArray());
                board = TestBoards.Load(mGame, 49);
                // No file exists for level 48 here, so loading it throws FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => TestBoards.Load(mGame, 48));
            }

            CurvedSpheres.CurvedLine line = Assert.Single(board.mCurvedSpheres.mCurvedLines);
            Assert.Equal(PT.Door1, line.mPieceType);
            Assert.Equal(2, line.mHeightValueFrom);
            Assert.Equal(-1, line.mHeightValueTo);
            Assert.Equal(PT.EndPoint, Assert.Single(board.mArbitraryObjects).mPieceType);
            Pieces crystal = Assert.Single(board.mArbitraryObjectsSPOnly);
            Assert.Equal(0.2f, crystal.mHeight, 4);
            Assert.Equal(1.0f, crystal.mPos.Length(), 4);
            Assert.IsType<PiecesDef.EnemyShooter>(Assert.Single(board.mArbitraryObjectsMPOnly));
            Assert.IsType<PiecesDef.MPFloor>(Assert.Single(board.mArbitraryObjectsHardOnly));
            Assert.Equal(RenderPieces.RenderPieceType.TreeProp, Assert.Single(board.mRenderPieceSystem.mRenderPieces).mPieceType);
        }

        [Fact]
        public void AreaHoldsThePointsInsideItsClosedOutlineOnly()
        {
            // A square of Hole lines, 0.2 across in each angle around P(0,0), becomes one hole
            // area.
            GameBoard board = Generate(Loop(PT.Hole, P(-0.1f, -0.1f), P(0.1f, -0.1f), P(0.1f, 0.1f), P(-0.1f, 0.1f)));

            GameBoard.AreaCollision area = Assert.Single(board.mAreaCollisions);
            Assert.Equal(PT.Hole, area.mPieceType);
            Assert.Equal(Pieces.CollisionType.HoleArea, area.mCollsionType);
            Vector3 rot = Vector3.UnitZ;
            CurvedSpheres curves = board.mCurvedSpheres;
            // The centre and a point just inside the corner are inside. 0.12 along a and −0.3
            // along b are outside.
            Assert.True(curves.IsPointInArea(P(0, 0), rot, area));
            Assert.True(curves.IsPointInArea(P(0.09f, 0.09f), rot, area));
            Assert.False(curves.IsPointInArea(P(0.12f, 0), rot, area));
            Assert.False(curves.IsPointInArea(P(0, -0.3f), rot, area));
            // The far side of the sphere projects onto no edge, with or without the centre check.
            Assert.False(curves.IsPointInList(-P(0, 0), rot, area.mCurveList));
        }

        [Fact]
        public void WallCollisionFollowsTheArcInChordsShorterThanAGridCell()
        {
            Vector3 from = P(0, 0), to = P(0.5f, 0);
            // A wall rising from height 0 to 2 over 0.5 radians of arc, and an enemy move line on
            // the same arc that counts as a special type.
            GameBoard board = Generate(new List<CurvedSpheres.CurvedLine> { Line(PT.Wall, from, to, 0, 2), Line(PT.EnemyMoveLine, from, to) });

            CurvedSpheres.CurvedLine wall = board.mCurvedSpheres.mCurvedLines[0];
            List<Pieces.LineCollision> list = wall.mCollisionList;
            // Thirteen chords average 0.5/13 ≈ 0.038 of arc, under the 2/20 = 0.1 limit checked
            // for each.
            Assert.Equal(13, list.Count);
            Assert.Equal(from, list[0].mPos);
            Assert.True((list[list.Count - 1].mPos2 - to).Length() < 0.0001f);
            for (int i = 0; i < list.Count; i++)
            {
                Assert.True((list[i].mPos2 - list[i].mPos).Length() < 2.0f / 20);
                Assert.Equal(1.0f, list[i].mPos.Length(), 4);
                Assert.Equal(PT.Wall, list[i].pieceInfo.mType);
                if (i > 0)
                {
                    // Consecutive chords share end points, so the chain has no gaps.
                    Assert.Equal(list[i - 1].mPos2, list[i].mPos);
                }
            }
            Assert.Equal(0.0f, list[0].mHeight);
            // Height runs from 0 at the start to mHeightMapping[2] at the last chord's end.
            Assert.Equal(CurvedSpheres.mHeightMapping[2], list[list.Count - 1].mHeight2, 4);
            Assert.False(wall.isSpecialType);
            Assert.True(board.mCurvedSpheres.mCurvedLines[1].isSpecialType);
        }

        [Fact]
        public void ClosestPointIsClampedToTheSegment()
        {
            float offset = -1;
            Vector3 from = Vector3.Zero, to = new Vector3(10, 0, 0);
            // (4,3,0) projects to x = 4 on a segment of length 10, so the offset is 4/10 = 0.4.
            Assert.Equal(new Vector3(4, 0, 0), CurvedSpheres.GetClosestPoint(from, to, new Vector3(4, 3, 0), ref offset));
            Assert.Equal(0.4f, offset, 5);
            // x = 15 lies past the end, so the point clamps to it with offset 1.
            Assert.Equal(to, CurvedSpheres.GetClosestPoint(from, to, new Vector3(15, 1, 0), ref offset));
            Assert.Equal(1.0f, offset);
            // A zero-length segment gives back its start with offset 0.
            Assert.Equal(from, CurvedSpheres.GetClosestPoint(from, from, new Vector3(1, 1, 0), ref offset));
            Assert.Equal(0.0f, offset);
        }

        [Fact]
        public void MovingWallRidesTheSplineChainThatStartsNearestIt()
        {
            List<CurvedSpheres.CurvedLine> lines = new List<CurvedSpheres.CurvedLine>
            {
                Line(PT.Spline_BackForward, P(0.3f, 0), P(0.6f, 0)),
                Line(PT.Spline_BackForward, P(0, 0), P(0.3f, 0)),
            };
            // The two spline lines are listed end-first. The chain must begin at lines[1], whose
            // start P(0,0) is the block's centre.
            lines.AddRange(Loop(PT.BlockMove, P(-0.05f, -0.05f), P(0.05f, -0.05f), P(0.05f, 0.05f), P(-0.05f, 0.05f)));
            GameBoard board = Generate(lines);

            GameBoard.SplineList spline = Assert.Single(board.mSplineList);
            Assert.Equal(2, spline.mNumCurves);
            Assert.Same(lines[1], spline.mCurveDetails[0].mCurveLine);
            Assert.Same(lines[0], spline.mCurveDetails[1].mCurveLine);
            GameBoard.MoveWallList wall = Assert.Single(board.mMoveWallCollisionList);
            Assert.Same(spline, wall.mSpline);
            Assert.Equal(P(0, 0), wall.mInitPoint);
            // One vertex entry per collision segment of the four BlockMove lines.
            Assert.Equal(lines.Skip(2).Sum(l => l.mCollisionList.Count), wall.mVertexData.Count);
            Assert.True(board.mCurvedSpheres.IsPointInList(P(0, 0), Vector3.UnitZ, wall));
            Assert.False(board.mCurvedSpheres.IsPointInList(P(0.1f, 0), Vector3.UnitZ, wall));
            // The block's outline becomes a moving wall, not an area collision.
            Assert.Empty(board.mAreaCollisions);
        }

        [Fact]
        public void SlopeBetweenTwoHeightLinesBecomesAHeightArea()
        {
            Vector3 a = P(0, -0.05f), b = P(0, 0.05f), c = P(0.2f, 0.05f), d = P(0.2f, -0.05f);
            // Height lines at a–b and c–d, joined by walls rising 0 to 3 and falling 3 to 0,
            // enclose a slope 0.2 long.
            GameBoard board = Generate(new List<CurvedSpheres.CurvedLine>
            {
                Line(PT.HeightLine0, a, b),
                Line(PT.Wall, b, c, 0, 3),
                Line(PT.HeightLine50, c, d),
                Line(PT.Wall, d, a, 3, 0),
            });

            // Exactly one group with one area, from 0 to mHeightMapping[3]; its floor clamp equals
            // the point-2 height.
            GameBoard.HeightChangeArea area = Assert.Single(Assert.Single(board.mHeightAreaList).mHeightAreas);
            Assert.Equal(0.0f, area.mPoint1Height);
            Assert.Equal(CurvedSpheres.mHeightMapping[3], area.mPoint2Height);
            Assert.Equal(area.mPoint2Height, area.mFloorClampValue);
            Assert.True(board.mCurvedSpheres.IsPointInCollisionList(P(0.1f, 0), Vector3.UnitZ, area.mCurveList));
            Assert.False(board.mCurvedSpheres.IsPointInCollisionList(P(0.3f, 0), Vector3.UnitZ, area.mCurveList));
            // A slope side is walked from its zero-height end.
            Assert.Equal(a, board.mCurvedSpheres.mCurvedLines[3].mConnectFrom);
        }

        [Fact]
        public void RenderPiecesGetTheSameMatricesOnEveryLoadOfALevel()
        {
            GameBoard board = new GameBoard();
            board.mScale = 1;
            RenderPieceSystem system = board.mRenderPieceSystem;
            system.SetGameBoard(board);
            RenderPieces tree = new RenderPieces { mPieceType = RenderPieces.RenderPieceType.TreeProp, mPos = Vector3.UnitY, mRot = Vector3.UnitZ };
            tree.Setup(mGame, board);
            system.mRenderPieces.Add(tree);

            // Generating draw data twice must give the same matrix, with translation equal to the
            // position UnitY at scale 1.
            system.GenerateDrawData(8);
            Matrix first = tree.mMatrix;
            system.GenerateDrawData(8);

            Assert.Equal(first, tree.mMatrix);
            Assert.Equal(Vector3.UnitY, tree.mMatrix.Translation);
        }
    }
}
