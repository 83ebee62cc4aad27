/*
 * Exercises GameBoard against the one MainGame shared through GameFixture. The constructor resets
 * the game's score, combo, player count, clock and checkpoints so every test starts from the same
 * totals. Dispose puts back the game state and board array that Play overwrites. A test builds a
 * board with NewBoard and, if Update must see it as the running game, registers it with Play. It
 * then drives the board through Update, PhantomUpdate or direct calls and checks fields, using
 * reflection in PlaceDoor to fill a private door table. Because the game object is shared, this
 * reset is what keeps tests in the "Game" collection apart.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace WindowsGame1.Tests
{
    [Collection("Game")]
    public class GameBoardTests : IDisposable
    {
        readonly MainGame mGame;
        /// <summary>
        /// Captured before a test runs so Dispose can restore whatever Play or the test changed.
        /// </summary>
        readonly MainGame.GameState mState;
        /// <summary>
        /// Clone copies the array, so later writes into mGame.mGameBoards by Play leave these saved
        /// references untouched.
        /// </summary>
        readonly GameBoard[] mBoards;

        public GameBoardTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            mGame.mTotalScore = 0;
            mGame.mComboValue = 0;
            // The multiplier resets to 1, not 0: the first crystal test expects one blue crystal
            // to score 10 at this multiplier.
            mGame.mComboMultiplier = 1;
            mGame.mNumPlayers = 1;
            // A clock above zero keeps Update's time-out path quiet.
            // RunningOutOfTimeTakesThePlayersLastHearts shows that a zero clock takes every heart.
            mGame.mTimeRemaining = 100;
            for (int i = 0; i < mGame.mCheckPoints.Length; i++)
            {
                // Checkpoints sit on the shared game, where a board made later can restore them,
                // so one left by an earlier test must not leak into the next.
                mGame.mCheckPoints[i] = null;
            }
            mState = mGame.mGameState;
            mBoards = (GameBoard[])mGame.mGameBoards.Clone();
        }

        public void Dispose()
        {
            mGame.mGameState = mState;
            // CopyTo writes the saved references back into the game's existing array instead of
            // replacing the array field.
            mBoards.CopyTo(mGame.mGameBoards, 0);
        }

        /// <summary>
        /// A board as SetupBoard leaves it, without a level: players on the north pole facing +Z.
        /// </summary>
        GameBoard NewBoard(int numPlayers = 1)
        {
            GameBoard board = TestBoards.Setup(new GameBoard(), mGame, 0, numPlayers);
            board.mInitialized = true;
            return board;
        }

        /// <summary>
        /// Puts the board in play as the running game has it: the Game state, every player on the board.
        /// </summary>
        void Play(GameBoard board)
        {
            mGame.mGameState = MainGame.GameState.Game;
            mGame.mNumPlayers = board.mNumPlayers;
            // Each player slot up to the board's player count refers to this one board. Slots
            // beyond it keep their old value, and Dispose restores all of them.
            for (int i = 0; i < board.mNumPlayers; i++)
            {
                mGame.mGameBoards[i] = board;
            }
        }

        static Pieces NewPiece(Pieces.PieceType type, Vector3 pos)
        {
            // Only type, position and an empty line-collision list are set; every other field
            // keeps its default.
            Pieces piece = new Pieces();
            piece.mPieceType = type;
            piece.mPos = pos;
            piece.mLineCollisions = new List<Pieces.LineCollision>();
            return piece;
        }

        /// <summary>
        /// SetupBoard averages each door's line ends into a private table; this fills one entry.
        /// </summary>
        static void PlaceDoor(GameBoard board, int doorIdx, Vector3 pos)
        {
            // The door table is private, so it is reached through reflection on the instance
            // field.
            Array doors = (Array)typeof(GameBoard).GetField("mDoorDisplayValues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board);
            object door = doors.GetValue(doorIdx);
            door.GetType().GetField("mAvgPos").SetValue(door, pos);
            // A count of 2 matches one door line whose two ends were averaged into mAvgPos.
            door.GetType().GetField("mNumPoints").SetValue(door, 2);
            // If the entries are structs, GetValue returned a boxed copy, and this writes the
            // changed box back into the array. For a class entry the write changes nothing.
            doors.SetValue(door, doorIdx);
        }

        [Fact]
        public void CrystalsRaiseTheCountAndTheScoreAndEveryFifthInAComboTheMultiplier()
        {
            GameBoard board = NewBoard();

            // The first blue crystal scores 10 at x1 and starts player 0's floating number with
            // timer 1 showing the 10 points.
            board.IncrementCrystalCollected(GameBoard.CrystalTypes.Blue, 0, Vector3.UnitY);
            Assert.Equal(1, board.GetNumCrystalsCollected());
            Assert.Equal(10, mGame.mTotalScore);
            Assert.Equal(1, board.mFloatingNumberTimer[0]);
            Assert.Equal(10, board.mFloatingNumberValue[0]);

            // Pickups two to four add 10 each (total 40). The fifth lifts the multiplier to 2 and
            // scores 20 (total 60).
            for (int i = 0; i < 4; i++)
            {
                board.IncrementCrystalCollected(GameBoard.CrystalTypes.Blue, 0, Vector3.UnitY);
            }
            Assert.Equal(2, mGame.mComboMultiplier);
            // 4 at x1 and the fifth at x2.
            Assert.Equal(60, mGame.mTotalScore);

            // A medium crystal counts five and scores five crystals at the multiplier.
            board.IncrementCrystalCollected(GameBoard.CrystalTypes.Green, 0, Vector3.UnitY, 5);
            // The Green call passes 5, so the count goes 5 → 10 and the score gains 5 × 10 × 2 =
            // 100, giving 160.
            Assert.Equal(10, board.GetNumCrystalsCollected());
            Assert.Equal(160, mGame.mTotalScore);
        }

        [Fact]
        public void ARestoredCheckpointPutsTheBallBackWhereItWasSet()
        {
            GameBoard board = NewBoard();
            Vector3 checkpointPos = Vector3.Normalize(new Vector3(0, 1, 1));
            board.GetBallAtIndex(0).mPlayerRotation = Vector3.UnitX;
            // The state to be saved: one crystal worth 10 points and the red key.
            board.IncrementCrystalCollected(GameBoard.CrystalTypes.Blue, 0, Vector3.UnitY);
            board.ItemCollected(Pieces.PieceType.Item_Key_Red);

            board.SetCheckpoint(NewPiece(Pieces.PieceType.CheckPoint, checkpointPos), 0);
            // Taking the checkpoint adds 60 to the 100 the constructor put on the clock.
            Assert.Equal(160, mGame.mTimeRemaining);

            // The respawn sets the board up again; the score since the checkpoint is lost.
            mGame.mTotalScore = 500;
            GameBoard respawned = NewBoard();
            // The new board must get back position, heading, key, crystal count and the score of
            // 10 from the saved checkpoint, overwriting the 500.
            respawned.RestoreCheckpoint();

            Ball ball = respawned.GetBallAtIndex(0);
            Assert.Equal(checkpointPos, ball.mPlayerPosition);
            Assert.Equal(Vector3.UnitX, ball.mPlayerRotation);
            Assert.Equal(checkpointPos, respawned.GetCheckpointPosition(0));
            Assert.True(respawned.mRedKeyGet);
            Assert.Equal(1, respawned.GetNumCrystalsCollected());
            Assert.Equal(10, mGame.mTotalScore);
        }

        [Fact]
        public void RunningOutOfTimeTakesThePlayersLastHearts()
        {
            GameBoard board = NewBoard();
            Play(board);
            mGame.mPlayerHearts[0] = 6;
            mGame.mTimeRemaining = 0;

            // One step with the clock at zero drops the hearts from 6 to 0 and sets the heart
            // flash for player 0.
            board.Update(0.02f);
            Assert.Equal(0, mGame.mPlayerHearts[0]);
            Assert.Equal(1, board.mHeartFlash[0]);

            // The first moon is the bonus stage, whose clock ends the level instead.
            mGame.mPlayerHearts[0] = 6;
            board.mMoonNo = 1;
            // The same zero clock now leaves all 6 hearts in place.
            board.Update(0.02f);
            Assert.Equal(6, mGame.mPlayerHearts[0]);
        }

        [Fact]
        public void PlayAndTheClockBeginOnceTheStartShotEnds()
        {
            GameBoard board = NewBoard();
            Play(board);
            // The landing leaves the ball in Start while the start shot plays.
            Ball ball = board.GetBallAtIndex(0);
            ball.mState = Ball.BallState.Start;
            board.mCurrentZoomCameraType = GameBoard.CameraZoomTypes.OnPlayerStart;

            // While the start-shot camera is active the ball stays paused.
            board.Update(0.02f);
            Assert.True(ball.IsPaused());

            board.mCurrentZoomCameraType = GameBoard.CameraZoomTypes.None;
            // With the camera type cleared, the next step moves the ball from Start to Normal and
            // unpauses it.
            board.Update(0.02f);
            Assert.Equal(Ball.BallState.Normal, ball.mState);
            Assert.False(ball.IsPaused());
        }

        [Fact]
        public void CrittersSentToADoorOpenIt()
        {
            GameBoard board = NewBoard();
            Ball ball = board.GetBallAtIndex(0);
            // Door 0 sits at UnitY, where NewBoard puts the player, so the critter's target is
            // close at hand.
            PlaceDoor(board, 0, Vector3.UnitY);
            Pieces.LineCollision doorLine = new Pieces.LineCollision();
            doorLine.pieceInfo = Pieces.GetPieceInfo(Pieces.PieceType.Door1);
            Pieces.LineCollision wallLine = new Pieces.LineCollision();
            wallLine.pieceInfo = Pieces.GetPieceInfo(Pieces.PieceType.Wall);
            // Grid cell [0,0,0] holds a door line and a wall line, so the test can see that
            // opening removes only the door's entry.
            board.mCollisionOptimizer[0, 0, 0] = new List<Pieces.LineCollision> { doorLine, wallLine };
            CurvedSpheres.CurvedLine doorCurve = new CurvedSpheres.CurvedLine();
            doorCurve.mPieceType = Pieces.PieceType.Door1;
            // The curve shares the door line, so opening shows both in the grid cell and in the
            // curve's own list.
            doorCurve.mCollisionList = new List<Pieces.LineCollision> { doorLine };
            board.mCurvedSpheres.mCurvedLines.Add(doorCurve);

            // Without a critter nothing is sent and the door stays shut.
            board.Update(0.02f);
            Assert.Equal(0, ball.NumCrittersLookingForDoor());
            Assert.Equal(2, board.mCollisionOptimizer[0, 0, 0].Count);

            // One critter; the next step sends it toward the door, but both grid lines remain
            // until it arrives.
            ball.AddCritters(1, false);
            board.Update(0.02f);
            Assert.Equal(1, ball.NumCrittersLookingForDoor());
            Assert.Equal(2, board.mCollisionOptimizer[0, 0, 0].Count);

            // Once the critter has settled at the door (UpdatePlayerSpawns), the door opens.
            ball.mPlayerSpawns[0].mInterpolate = 1;
            board.Update(0.02f);
            // Only the door line leaves the cell. The wall line stays, the curve's list is emptied
            // and mDoorReadyToOpen is set.
            Assert.Equal(new[] { wallLine }, board.mCollisionOptimizer[0, 0, 0]);
            Assert.Empty(doorCurve.mCollisionList);
            Assert.True(board.mDoorReadyToOpen);
        }

        [Fact]
        public void AKeyDoorOpensOnlyWhenItsKeyIsHeld()
        {
            GameBoard board = NewBoard();
            PlaceDoor(board, 7, Vector3.UnitY);
            Pieces.LineCollision doorLine = new Pieces.LineCollision();
            doorLine.pieceInfo = Pieces.GetPieceInfo(Pieces.PieceType.DoorForKey_Red);
            board.mCollisionOptimizer[0, 0, 0] = new List<Pieces.LineCollision> { doorLine };
            Pieces doorLock = NewPiece(Pieces.PieceType.DoorLock_Red, Vector3.UnitY);
            board.mArbitraryObjects.Add(doorLock);

            // A green key doesn't match the red lock: after a step the door line is still in the
            // cell and the lock status is still 0.
            board.ItemCollected(Pieces.PieceType.Item_Key_Green);
            board.Update(0.02f);
            Assert.Single(board.mCollisionOptimizer[0, 0, 0]);
            Assert.Equal(0, doorLock.mPieceStatus);

            // The red key raises the lock's status at once, before any Update. The following step
            // clears the door line from the cell.
            board.ItemCollected(Pieces.PieceType.Item_Key_Red);
            Assert.True(doorLock.mPieceStatus > 0);
            board.Update(0.02f);
            Assert.Empty(board.mCollisionOptimizer[0, 0, 0]);
        }

        [Fact]
        public void PlayersFinishTogetherAndTheFirstWaits()
        {
            GameBoard board = NewBoard(2);
            Play(board);

            board.GetBallAtIndex(0).mState = Ball.BallState.EndWaitForOtherPlayer;
            board.GetBallAtIndex(1).mState = Ball.BallState.Normal;
            // One player waiting while the other still rolls counts as waiting but not yet
            // finished.
            Assert.False(board.IsAllPlayersFinished());
            Assert.True(board.IsPlayerWaitingForFinish());

            // EndStart counts as finished alongside EndWaitForOtherPlayer.
            board.GetBallAtIndex(1).mState = Ball.BallState.EndStart;
            Assert.True(board.IsAllPlayersFinished());
        }

        [Fact]
        public void TwoBallsRollingIntoEachOtherBounceApart()
        {
            GameBoard board = NewBoard(2);
            Ball first = board.GetBallAtIndex(0);
            Ball second = board.GetBallAtIndex(1);
            // The two balls sit either side of the pole along Z, about 1.8 radii apart, so they
            // overlap. They carry opposite mBallVX of 5 and -5, and one collision step must flip
            // both signs.
            first.mPlayerPosition = Vector3.Normalize(new Vector3(0, 1, -first.mBallRadius * 0.9f));
            second.mPlayerPosition = Vector3.Normalize(new Vector3(0, 1, second.mBallRadius * 0.9f));
            first.mBallVX = 5;
            second.mBallVX = -5;

            first.UpdateBallToBallCollision(0.02f, second);

            Assert.True(first.mBallVX < 0 && second.mBallVX > 0);
        }

        [Fact]
        public void ARaceEndsOnlyOnAFinishLineCrossedAfterThePreLine()
        {
            GameBoard board = NewBoard(2);

            // A finish line crossed before the pre-finish line is ignored, so player 1 stays
            // Normal.
            board.TriggerFinishLine(Pieces.PieceType.MPFinishLine1, 1);
            Assert.Equal(Ball.BallState.Normal, board.GetBallAtIndex(1).mState);

            board.TriggerFinishLine(Pieces.PieceType.MPPreFinishLine, 1);
            // After the pre line, the same finish line moves player 1 to EndStart.
            board.TriggerFinishLine(Pieces.PieceType.MPFinishLine1, 1);
            Assert.Equal(Ball.BallState.EndStart, board.GetBallAtIndex(1).mState);
        }

        [Fact]
        public void PiecesSpinAndGlowAsTimePasses()
        {
            GameBoard board = NewBoard();

            // Two quarter-second steps. The matrix must stay a rotation (determinant 1 to three
            // places) yet change between steps, and every inner glow value stays within 0 to 1.
            board.PhantomUpdate(0.25f);
            Matrix first = board.mRotateMatrix;
            board.PhantomUpdate(0.25f);

            Assert.Equal(1, first.Determinant(), 3);
            Assert.NotEqual(first, board.mRotateMatrix);
            Assert.All(board.mGlowOrbInner, glow => Assert.InRange(glow, 0, 1));
        }

        [Fact]
        public void ACutSceneHoldsTheBallsPlaysOnceAndHandsTheCameraBack()
        {
            GameBoard board = NewBoard();
            RenderPieces from = new RenderPieces();
            from.mPieceType = RenderPieces.RenderPieceType.NISSequenceID1;
            from.mPos = Vector3.UnitX * 2;
            RenderPieces at = new RenderPieces();
            at.mPieceType = RenderPieces.RenderPieceType.NISSequencePT1;
            at.mPos = Vector3.UnitX;
            // Both cut-scene pieces, an ID1 at 2X and a PT1 at X, are set up against the board
            // before the render system gets them.
            from.Setup(mGame, board);
            at.Setup(mGame, board);
            board.mRenderPieceSystem.mRenderPieces.Add(from);
            board.mRenderPieceSystem.mRenderPieces.Add(at);

            board.StartPlayingNIS(Vector3.UnitY);
            Assert.True(board.mNISPieceSequence);
            // Forty steps of 0.1 s (4 s): the scene still runs and the slowdown holds at 1.
            for (int i = 0; i < 40; i++)
            {
                board.Update(0.1f);
            }
            Assert.True(board.mNISPieceSequence);
            Assert.Equal(1, board.mNISTimerSlowdown);
            // Thirty more (7 s in all): the scene has ended and the slowdown is back at 0.
            for (int i = 0; i < 30; i++)
            {
                board.Update(0.1f);
            }
            Assert.False(board.mNISPieceSequence);
            Assert.Equal(0, board.mNISTimerSlowdown);

            // A second start leaves the sequence off, so the scene plays once per board.
            board.StartPlayingNIS(Vector3.UnitY);
            Assert.False(board.mNISPieceSequence);
        }

        [Fact]
        public void TheShufflePuzzleIsScrambledByRowTurnsOnly()
        {
            GameBoard board = NewBoard();
            for (int i = 0; i < 6; i++)
            {
                board.mArbitraryObjects.Add(NewPiece(Pieces.PieceType.PuzzleSlideBlock, Vector3.UnitY));
            }

            // Six slide blocks make two rows of three. Setup records 6 shuffles, leaves the puzzle
            // unsolved and gives each block its index as status, as block 5 shows.
            board.SetupShufflePuzzle();

            Assert.Equal(6, board.mNumPuzzleShuffles);
            Assert.False(board.IsShufflePuzzleComplete());
            Assert.Equal(5, (int)board.mArbitraryObjects[5].mPieceStatus);
            for (int row = 0; row < 6; row += 3)
            {
                // Each row holds its own three pieces, turned by one or two places.
                int turn = (row + 3 - board.mPuzzleShufflePieceIdx[row]) % 3;
                Assert.InRange(turn, 1, 2);
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(row + (i + 3 - turn) % 3, board.mPuzzleShufflePieceIdx[row + i]);
                }
            }
            for (int i = 0; i < 6; i++)
            {
                board.mPuzzleShufflePieceIdx[i] = i;
            }
            Assert.True(board.IsShufflePuzzleComplete());
        }

        [Fact]
        public void RotatingWallsTurnFromTheirStartAtTheirSpeed()
        {
            GameBoard board = NewBoard();
            CurvedSpheres.CurvedLine wall = new CurvedSpheres.CurvedLine();
            wall.mFrom = Vector3.UnitX;
            wall.mTo = Vector3.UnitZ;
            wall.mCollisionList = new List<Pieces.LineCollision> { new Pieces.LineCollision() };
            GameBoard.RotationList rotation = new GameBoard.RotationList();
            rotation.mCenterPoint = Vector3.UnitY;
            rotation.mCurvedLineList = new List<CurvedSpheres.CurvedLine> { wall };
            // The stored original points are what each update turns from, so the result depends on
            // the total angle, not on the previous step's position.
            rotation.mOriginalLineCollisionList = new List<Vector3> { Vector3.UnitX, Vector3.UnitZ, Vector3.UnitX, Vector3.UnitZ };
            board.mRotationalWallCollisionList.Add(rotation);

            // A wall without a speed of its own turns at half the activated speed.
            board.mActivatedRotationSpeed = MathHelper.Pi;
            // Two half-second steps at half of π per second total π/2 about UnitY. This carries
            // UnitX to −Z for both the line start and its collision point.
            board.UpdateMovingWalls(0.5f);
            board.UpdateMovingWalls(0.5f);

            Vector3 axis;
            Assert.Equal(MathHelper.PiOver2, board.GetRotateValue(0, out axis), 4);
            Assert.Equal(Vector3.UnitY, axis);
            Vector3 expected = Vector3.Transform(Vector3.UnitX, Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2));
            Assert.True((wall.mFrom - expected).Length() < 0.0001f);
            Assert.True((wall.mCollisionList[0].mPos - expected).Length() < 0.0001f);
        }

        [Fact]
        public void AMovingWallRidesItsPathAndTurnsBackAtTheEnd()
        {
            GameBoard board = NewBoard();
            Vector3 start = Vector3.UnitY;
            Vector3 end = Vector3.Normalize(new Vector3(0, 1, 0.2f));
            // The chord length L between start and end, about 0.197, against which the ratio is
            // measured.
            float length = (end - start).Length();
            // The path's only line is stored end to start; it is still walked from the start.
            CurvedSpheres.CurvedLine path = new CurvedSpheres.CurvedLine();
            path.mFrom = end;
            path.mTo = start;
            GameBoard.SplineCurveDetails details = new GameBoard.SplineCurveDetails();
            details.mCurveLine = path;
            GameBoard.SplineList spline = new GameBoard.SplineList();
            spline.mPieceType = Pieces.PieceType.Spline_BackForward;
            spline.mVelocity = 0.1f;
            spline.mCurveDetails = new List<GameBoard.SplineCurveDetails> { details };
            GameBoard.MoveVertexData vertex = new GameBoard.MoveVertexData();
            // The vertex is offset 0.01 from the move point and must stay that far from it as the
            // wall moves.
            vertex.mDisplacePoint1 = new Vector2(0.01f, 0);
            GameBoard.MoveWallList wall = new GameBoard.MoveWallList();
            wall.mSpline = spline;
            wall.mInitPoint = wall.mMovePoint = wall.mAvgPoint = start;
            wall.mRotateVector = Vector3.UnitZ;
            wall.mDirection = true;
            wall.mVertexData = new List<GameBoard.MoveVertexData> { vertex };
            board.mMoveWallCollisionList.Add(wall);

            // One second at speed 0.1 gives ratio 0.1/L. The move point is the normalized lerp at
            // that ratio.
            board.UpdateMovingWalls(1.0f);

            Assert.Equal(0.1f / length, wall.mRatio, 3);
            Assert.True((wall.mMovePoint - Vector3.Normalize(Vector3.Lerp(start, end, wall.mRatio))).Length() < 0.0001f);
            Assert.Equal(0.01f, (vertex.mPosition1 - wall.mMovePoint).Length(), 3);
            // The mesh, made at the start, is carried onto the moved point.
            Vector3 moved = Vector3.Transform(start, board.GetWallMatrixTransform(0)) + board.GetWallValue(0);
            Assert.True((moved - wall.mMovePoint).Length() < 0.0001f);

            // Two more seconds would reach 0.3, past L. The wall turns back by the overshoot 0.3 −
            // L, leaving ratio (2L − 0.3)/L ≈ 0.48 and clearing mDirection.
            board.UpdateMovingWalls(2.0f);
            Assert.False(wall.mDirection);
            Assert.Equal((2 * length - 0.3f) / length, wall.mRatio, 3);
        }

        [Fact]
        public void ABoardThatWasNeverSetUpAnswersSafely()
        {
            // A bare GameBoard that never went through TestBoards.Setup. Every call must give a
            // neutral answer (null, 0, false or the zero vector) and not throw.
            GameBoard board = new GameBoard();

            board.PhantomUpdate(0.1f);
            board.Update(0.1f);
            board.Draw(0, null);
            Assert.Null(board.GetFirstBall());
            Assert.Equal(0, board.GetNumCritters());
            Assert.Equal(0, board.GetNumCrystalsCollected());
            Assert.Equal(0, board.GetTotalCrystals());
            Assert.Equal(0, board.GetTotalCritters());
            Assert.Equal(0, board.GetCrittersToBossUnlock());
            Assert.Equal(0, board.GetCurrentMedalNo());
            Assert.False(board.IsInParallelWorld(0));
            Assert.False(board.IsShufflePuzzleComplete());
            Assert.Equal(Vector3.Zero, board.GetCheckpointPosition(0));
            Assert.Null(board.FindClosestPiece(Vector3.UnitY, Pieces.PieceType.CheckPoint, Pieces.PieceType.CheckPoint));
        }
    }
}
