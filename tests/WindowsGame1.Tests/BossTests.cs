/*
 * Drives the boss and roller state machines on a fresh GameBoard that belongs to the shared
 * fixture game. Each test calls Update with fixed frame times and then reads the state, life and
 * position fields the pieces leave. AddPiece runs setup and appends the piece; StartPiece adds the
 * custom init and a checkpoint restore. Bosses 2 to 4 keep their info in mCustomPieces[0], so
 * tests read it again from there after updates and store it back after changing it. Each loop that
 * waits for a state stops after 100 frames, so a stuck boss fails an assert instead of hanging.
 */
using System;
using Microsoft.Xna.Framework;
using WindowsGame1.PiecesDef;
using Xunit;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// Boss and roller pieces on a board built the way SetupBoard builds one (Setup and collision for
    /// every piece, then InitCustomPiece, then the checkpoint restore), with no sound definitions.
    /// </summary>
    [Collection("Game")]
    public class BossTests : IDisposable
    {
        readonly MainGame mGame;
        readonly NoSounds mNoSounds = new NoSounds();
        readonly GameBoard mBoard;

        public BossTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            mBoard = TestBoards.Setup(new GameBoard(), mGame);
            // Puts the player at normalize(0.3, 0, 1), about 0.29 radians from UnitZ, where the
            // bosses here start.
            mBoard.GetBallAtIndex(0).mPlayerPosition = Vector3.Normalize(new Vector3(0.3f, 0, 1));
            mBoard.GetBallAtIndex(0).mPlayerRotation = Vector3.UnitY;
        }

        public void Dispose()
        {
            // xUnit makes a new instance for each test and disposes it afterwards, so the NoSounds
            // scope covers one test.
            mNoSounds.Dispose();
        }

        T AddPiece<T>(Pieces.PieceType type, Vector3 pos) where T : Pieces, new()
        {
            T piece = new T();
            piece.mPieceType = type;
            piece.mPos = Vector3.Normalize(pos);
            piece.mRot = Vector3.UnitX;
            // The index passed is the count before Add, so it equals the slot the piece then takes
            // in mArbitraryObjects.
            piece.Setup(mGame, mBoard, mBoard.mArbitraryObjects.Count);
            piece.SetupPieceCollision();
            mBoard.mArbitraryObjects.Add(piece);
            return piece;
        }

        T StartPiece<T>(Pieces.PieceType type, Vector3 pos, int checkpointNo = 0) where T : Pieces, new()
        {
            T piece = AddPiece<T>(type, pos);
            piece.InitCustomPiece(0);
            // Checkpoint 0 gives the opening state; the tests at checkpoints 1 to 3 restart
            // further into each fight.
            piece.InitPieceFromCheckPoint(checkpointNo);
            return piece;
        }

        static void Hit(Pieces boss)
        {
            // The copy-out and write-back that Ball.UpdateBallFire does for a hit on Boss2/3/4.
            object info = boss.mCustomPieces[0];
            // Reflection reaches mHitByFire on whichever of the Boss2, Boss3 or Boss4 info types
            // sits in the slot, so one helper serves all three.
            info.GetType().GetField("mHitByFire").SetValue(info, true);
            boss.mCustomPieces[0] = info;
        }

        [Fact]
        public void RotoWaitsForItsIntroductionThenTakesFiveShotsWhileAttacking()
        {
            // This is the only BossTarget, and each attack stop below is checked against its
            // position.
            AddPiece<Pieces>(Pieces.PieceType.BossTarget, new Vector3(0.04f, 0, 1));
            Boss1Piece boss = StartPiece<Boss1Piece>(Pieces.PieceType.Enemy_Boss1, Vector3.UnitZ);

            boss.Update(0.1f);
            Assert.Equal(Boss1Piece.Boss1State.WaitNIS, boss.mEnemyBoss1Info.mState);

            // The Boss_TriggerNIS line starts the introduction; the boss swings every camera onto
            // itself and hands back, with the board running its frames as in the game. It starts
            // from the camera as it stands, up vector included.
            Vector3 up = mBoard.GetUpVector(0);
            mBoard.ActivateBossTrigger(Pieces.PieceType.Boss_TriggerNIS, 0);
            Assert.Equal(up, mBoard.mBossNISLookUp[0]);
            boss.Update(0.1f);
            Assert.Equal(boss.GetAbsolutePosition(), mBoard.mBossNISLookAtTarget[0]);
            // mInitialized is true only while board frames run. The loop ends when the boss leaves
            // WaitNIS or after 100 frames of 0.1 s.
            mBoard.mInitialized = true;
            for (int i = 0; i < 100 && boss.mEnemyBoss1Info.mState == Boss1Piece.Boss1State.WaitNIS; i++)
                mBoard.Update(0.1f);
            mBoard.mInitialized = false;
            Assert.Equal(Boss1Piece.Boss1State.Moving, boss.mEnemyBoss1Info.mState);
            Assert.True(mBoard.mBossNISDone && !mBoard.mBossNISActivated);

            for (int hit = 1; hit <= 5; hit++)
            {
                // Each round waits for IceAttackWait at the target. One fire hit then lowers the
                // life bar from 5 through 4, 3, 2 and 1 to 0, and the fifth hit brings Dying.
                for (int i = 0; i < 100 && boss.mEnemyBoss1Info.mState != Boss1Piece.Boss1State.IceAttackWait; i++)
                    boss.Update(0.1f);
                Assert.True((boss.mPos - Vector3.Normalize(new Vector3(0.04f, 0, 1))).Length() < mBoard.mBallRadius);

                boss.mEnemyBoss1Info.mHitByFire = true;
                boss.Update(0.1f);
                Assert.Equal(5 - hit, boss.mLifeBarValue);
            }
            Assert.Equal(Boss1Piece.Boss1State.Dying, boss.mEnemyBoss1Info.mState);
        }

        [Fact]
        public void RotoTravelsItsTargetsRoundAgainAfterTheLastOne()
        {
            Vector3 first = Vector3.Normalize(new Vector3(0.04f, 0, 1)), second = Vector3.Normalize(new Vector3(0, 0.04f, 1));
            AddPiece<Pieces>(Pieces.PieceType.BossTarget, first);
            AddPiece<Pieces>(Pieces.PieceType.BossTarget, second);
            Boss1Piece boss = StartPiece<Boss1Piece>(Pieces.PieceType.Enemy_Boss1, Vector3.UnitZ);
            // Forcing Moving skips the introduction.
            boss.mEnemyBoss1Info.mState = Boss1Piece.Boss1State.Moving;

            // The order first, second, first, second shows the boss returning to the first target
            // after the last one. Each leg waits for IceAttackWait, then for Moving again.
            foreach (Vector3 target in new[] { first, second, first, second })
            {
                for (int i = 0; i < 100 && boss.mEnemyBoss1Info.mState != Boss1Piece.Boss1State.IceAttackWait; i++)
                    boss.Update(0.1f);
                Assert.True((boss.mPos - target).Length() < mBoard.mBallRadius);
                for (int i = 0; i < 100 && boss.mEnemyBoss1Info.mState != Boss1Piece.Boss1State.Moving; i++)
                    boss.Update(0.1f);
            }
        }

        [Fact]
        public void RotoLaserHurtsAPlayerInFrontOfIt()
        {
            Boss1Piece boss = StartPiece<Boss1Piece>(Pieces.PieceType.Enemy_Boss1, Vector3.UnitZ);
            Ball ball = mBoard.GetBallAtIndex(0);
            // A piece faces across its mRot (as the shooter fires).
            ball.mPlayerPosition = Vector3.Normalize(boss.mPos - Vector3.Cross(boss.mPos, boss.mRot) * mBoard.mBallRadius * 5.0f);
            ball.mState = Ball.BallState.Normal;
            // With 2 s left on the attack timer, one 0.1 s frame is enough for the laser to hurt
            // the ball.
            boss.mEnemyBoss1Info.mState = Boss1Piece.Boss1State.IceAttack;
            boss.mEnemyBoss1Info.mTimer = 2.0f;

            boss.Update(0.1f);
            Assert.True(ball.mPlayerHurt > 0);
        }

        [Fact]
        public void MiniBossChasesAfterEachShotAndStartsDyingOnTheThird()
        {
            Boss1Piece boss = StartPiece<Boss1Piece>(Pieces.PieceType.MiniBoss1, Vector3.UnitZ);

            // After the first shot the mini-boss chases and has left UnitZ within that same frame.
            boss.mEnemyMiniBoss1Info.mHitByFire = true;
            boss.Update(0.1f);
            Assert.Equal(Boss1Piece.MiniBoss1State.Chase, boss.mEnemyMiniBoss1Info.mState);
            Assert.True((boss.mPos - Vector3.UnitZ).Length() > 0);

            // Two more shots, three in all, empty the life bar and start Dying.
            boss.mEnemyMiniBoss1Info.mHitByFire = true;
            boss.Update(0.1f);
            boss.mEnemyMiniBoss1Info.mHitByFire = true;
            boss.Update(0.1f);
            Assert.Equal(Boss1Piece.MiniBoss1State.Dying, boss.mEnemyMiniBoss1Info.mState);
            Assert.Equal(0, boss.mLifeBarValue);
        }

        [Fact]
        public void WormRestartedAtTheSecondTriggerGoesStraightToTheMachineFight()
        {
            Pieces boss = StartPiece<Pieces>(Pieces.PieceType.Enemy_Boss2, Vector3.UnitZ);
            // At checkpoint 0 the boss adds five balls to the player's one; restoring checkpoint 2
            // removes them again.
            Assert.Equal(1 + 5, mBoard.mBallSystem.GetNumBalls());

            boss.InitPieceFromCheckPoint(2);
            Pieces.EnemyBoss2Info info = (Pieces.EnemyBoss2Info)boss.mCustomPieces[0];
            Assert.Equal(Pieces.Boss2State.FinalBattleStart, info.mState);
            Assert.True(mBoard.mBossNISDone);
            Assert.Equal(1, mBoard.mBallSystem.GetNumBalls());

            // Two frames take it to FinalBattleFlyUp, off the ground, with a life bar total of 10.
            boss.Update(0.1f);
            boss.Update(0.1f);
            info = (Pieces.EnemyBoss2Info)boss.mCustomPieces[0];
            Assert.Equal(Pieces.Boss2State.FinalBattleFlyUp, info.mState);
            Assert.True(boss.mHeight > 0);
            Assert.Equal(10, boss.mLifeBarTotal);
        }

        [Fact]
        public void SlitheringWormPieceFollowsTheMoveLinesFromJointToJoint()
        {
            Pieces boss = StartPiece<Pieces>(Pieces.PieceType.Enemy_Boss2, Vector3.UnitZ, 1);
            Pieces.EnemyBoss2Info info = (Pieces.EnemyBoss2Info)boss.mCustomPieces[0];
            Ball ball = info.mWormPieces[0].mBall;
            Assert.True(ball.mEnabled);

            // a lies 0.05 above the ball in Y, b lies 0.3 further in Y, and c lies 0.3 from b in
            // X. The lines b–a and b–c meet only at b, so a is a dead end.
            Vector3 a = Vector3.Normalize(ball.mPlayerPosition + new Vector3(0, 0.05f, 0));
            Vector3 b = Vector3.Normalize(a + new Vector3(0, 0.3f, 0));
            Vector3 c = Vector3.Normalize(b + new Vector3(0.3f, 0, 0));
            mBoard.mCurvedSpheres.mCurvedLines.Add(new CurvedSpheres.CurvedLine { mFrom = b, mTo = a, mPieceType = Pieces.PieceType.EnemyMoveLine });
            mBoard.mCurvedSpheres.mCurvedLines.Add(new CurvedSpheres.CurvedLine { mFrom = b, mTo = c, mPieceType = Pieces.PieceType.EnemyMoveLine });

            // 40 frames of 0.05 s (2 s in all) bring the piece into SpikyMovingNormal, spiked and
            // heading for a.
            for (int i = 0; i < 40; i++)
                boss.Update(0.05f);
            info = (Pieces.EnemyBoss2Info)boss.mCustomPieces[0];
            Assert.Equal(Pieces.Boss2State.SpikyMovingNormal, info.mState);
            Assert.True(ball.mEnemyBallSpike);
            Assert.Equal(a, info.mWormPieces[0].mDest);

            // At a dead end it turns back along its line; at a joint it takes the joined line.
            ball.mPlayerPosition = a;
            boss.Update(0.05f);
            Assert.Equal(b, ((Pieces.EnemyBoss2Info)boss.mCustomPieces[0]).mWormPieces[0].mDest);
            ball.mPlayerPosition = b;
            boss.Update(0.05f);
            Assert.Equal(c, ((Pieces.EnemyBoss2Info)boss.mCustomPieces[0]).mWormPieces[0].mDest);
            // mHeldDistance is nonzero once the piece is moving on toward c.
            Assert.True(ball.mHeldDistance.LengthSquared() > 0);
        }

        [Fact]
        public void GrownBossRestartedAtTheThirdTriggerBlowsUpOnItsThirdHit()
        {
            // Checkpoint 3 restarts in the arena fight with a ball three board radii wide.
            Pieces boss = StartPiece<Pieces>(Pieces.PieceType.Enemy_Boss3, Vector3.UnitZ, 3);
            Pieces.EnemyBoss3Info info = (Pieces.EnemyBoss3Info)boss.mCustomPieces[0];
            Assert.Equal(Pieces.Boss3State.CircleArenaFight, info.mState);
            Assert.Equal(mBoard.mBallRadius * 3.0f, info.mBall.mBallRadius, 5);

            // Each hit is set after a frame and handled in the next one, so the third hit takes
            // effect in the frame after the loop. Meanwhile the piece sits on its ball.
            for (int hit = 1; hit <= 3; hit++)
            {
                boss.Update(0.1f);
                Assert.Equal(info.mBall.mPlayerPosition, boss.mPos);
                Hit(boss);
            }
            boss.Update(0.1f);
            info = (Pieces.EnemyBoss3Info)boss.mCustomPieces[0];
            Assert.Equal(Pieces.Boss3State.FinalBattleDestroyMachine, info.mState);
            Assert.False(info.mBall.mEnabled);
        }

        [Fact]
        public void SmallGrowingBossIsOnlyHurtByShotsAtItsBallInTheArena()
        {
            Pieces boss = StartPiece<Pieces>(Pieces.PieceType.Enemy_Boss3, Vector3.UnitZ);
            Ball ball = ((Pieces.EnemyBoss3Info)boss.mCustomPieces[0]).mBall;

            // Before the fight a shot at the hidden ball does nothing.
            ball.mHitByFire = true;
            boss.Update(0.1f);
            // The attack life stays at its starting 3.
            Assert.Equal(3, ((Pieces.EnemyBoss3Info)boss.mCustomPieces[0]).mAttackLife);

            // Checkpoint 1 and two frames start the arena fight. A hit along the ball's own facing
            // then knocks it out, takes one life and leaves it with negative X velocity.
            boss.InitPieceFromCheckPoint(1);
            boss.Update(0.1f);
            boss.Update(0.1f);
            ball.mHitByFire = true;
            ball.mHitByFireDir = ball.mPlayerRotation;
            boss.Update(0.1f);
            Pieces.EnemyBoss3Info info = (Pieces.EnemyBoss3Info)boss.mCustomPieces[0];
            Assert.Equal(Pieces.Boss3State.KnockOutState, info.mState);
            Assert.Equal(2, info.mAttackLife);
            Assert.True(ball.mBallVX < 0);
        }

        [Fact]
        public void TurretBossFiresAfterItsIntroductionAndMovesOnAtItsFifthHit()
        {
            Pieces boss = StartPiece<Pieces>(Pieces.PieceType.Enemy_Boss4, Vector3.UnitZ);
            Pieces.EnemyBoss4Info info = (Pieces.EnemyBoss4Info)boss.mCustomPieces[0];
            // Marking the introduction done lets the turret fire at once; 12 frames (1.2 s) give
            // its first two projectiles line collisions.
            mBoard.mBossNISDone = true;

            for (int i = 0; i < 12; i++)
                boss.Update(0.1f);
            Assert.True(info.mProjectilePieces[0].mLineCollisions.Count > 0);
            Assert.True(info.mProjectilePieces[1].mLineCollisions.Count > 0);
            // Five hits, each handled in the frame after it, bring the squish transition and turn
            // the boss camera on.
            for (int hit = 1; hit <= 5; hit++)
            {
                Hit(boss);
                boss.Update(0.1f);
            }
            info = (Pieces.EnemyBoss4Info)boss.mCustomPieces[0];
            Assert.Equal(Pieces.Boss4State.TransitionFireToSquish, info.mState);
            Assert.True(mBoard.mBossCameraEnabled);
        }

        [Fact]
        public void BeatenBossTellsTheBoardAndDropsTheExitWhereItStarted()
        {
            Pieces boss = StartPiece<Pieces>(Pieces.PieceType.Enemy_Boss4, Vector3.UnitZ, 2);
            // Moving the boss off UnitZ shows that the exit goes where it started, not where it is
            // now.
            boss.mPos = Vector3.UnitX;
            Pieces.EnemyBoss4Info info = (Pieces.EnemyBoss4Info)boss.mCustomPieces[0];
            info.mState = Pieces.Boss4State.FinalBattleDone;
            // Stored back so that the next Update sees FinalBattleDone.
            boss.mCustomPieces[0] = info;
            mBoard.mAllowHeightMaps = true;

            boss.Update(0.1f);
            // The exit is the last piece appended to mArbitraryObjects.
            Pieces exit = mBoard.mArbitraryObjects[mBoard.mArbitraryObjects.Count - 1];
            Assert.True(mBoard.mBossDefeated);
            Assert.Equal(Pieces.PieceType.EndPoint, exit.mPieceType);
            Assert.Equal(Vector3.UnitZ, exit.mPos);
            // It is fitted to the ground where it lands, so a ball on the floor can touch it.
            Assert.Equal(0.0f, exit.mRayCastHeight);
            Assert.Equal(Pieces.Boss4State.Ending, ((Pieces.EnemyBoss4Info)boss.mCustomPieces[0]).mState);
        }

        [Fact]
        public void RollerStationKeepsOneBallRollingWhileSpawningIsOn()
        {
            LargeRoller roller = StartPiece<LargeRoller>(Pieces.PieceType.BigBallSpawner, Vector3.UnitZ);
            roller.Update(5.0f);
            Assert.Null(roller.mBallInfo.mBall);
            // With spawning off, a 5 s frame leaves no ball and 2.0 s of idle time.
            Assert.Equal(2.0f, roller.mBallInfo.mIdleTimeLeft);

            Ball ball = mBoard.mBallSystem.AddEnemyBall(mBoard.mBallRadius * 2.0f, Pieces.PieceType.BigBallSpawner);
            ball.mPlayerPosition = roller.mPos;
            ball.mPlayerRotation = roller.mRot;
            roller.mBallInfo.mBall = ball;

            // The station keeps its ball rolling straight on, across its facing.
            for (int i = 0; i < 5; i++)
            {
                roller.Update(0.1f);
                mBoard.mBallSystem.UpdateBalls(0.1f);
            }
            // Five 0.1 s rounds carry the ball from UnitZ along -Y, across the UnitX facing, until
            // its Y is below -radius. X stays near 0 and the held distance is (0, -0.6).
            Assert.Equal(new Vector2(0, -0.6f), ball.mHeldDistance);
            Assert.True(ball.mPlayerPosition.Y < -mBoard.mBallRadius);
            Assert.Equal(0, ball.mPlayerPosition.X, 3);

            // Once the ball is dead the station drops it, and the count falls back to the player's
            // single ball.
            ball.mState = Ball.BallState.Dead;
            roller.Update(0.1f);
            Assert.Null(roller.mBallInfo.mBall);
            Assert.Equal(1, mBoard.mBallSystem.GetNumBalls());

            // With spawning on for board 0, a 1 s frame still spawns nothing and leaves 1.0 s of
            // idle time.
            mBoard.mLargeBallSpawn[0] = true;
            roller.Update(1.0f);
            Assert.Null(roller.mBallInfo.mBall);
            Assert.Equal(1.0f, roller.mBallInfo.mIdleTimeLeft);
        }
    }
}
