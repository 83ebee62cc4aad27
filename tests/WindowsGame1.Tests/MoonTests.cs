using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;
using PT = WindowsGame1.Pieces.PieceType;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// The trial level with moons, played as the game joins it: GamePreTransition sets up the planet
    /// and its moons from the shipped files, then each frame runs the state step, MainUpdate and the
    /// deferred ball step that Draw runs.
    /// </summary>
    [Collection("Game")]
    public class MoonTests : IDisposable
    {
        const float kFrame = 0.05f;
        static readonly MethodInfo sMainUpdate = typeof(MainGame).GetMethod("MainUpdate", BindingFlags.NonPublic | BindingFlags.Instance);

        readonly MainGame mGame;
        readonly NoSounds mNoSounds = new NoSounds();
        readonly GameBoard[] mBoards;

        public MoonTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            mBoards = (GameBoard[])mGame.mGameBoards.Clone();
            // What the running game has before a level: the device and art, the sound engine, a
            // profile, the world select and the player's animations.
            if (mGame.GraphicsDevice == null)
            {
                ((IGraphicsDeviceManager)mGame.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
                mGame.mArtManager.LoadContent(mGame.GraphicsDevice);
            }
            Render.sViewPortWidth = mGame.GraphicsDevice.Viewport.Width;
            Render.sViewPortHeight = mGame.GraphicsDevice.Viewport.Height;
            if (mGame.mAudioManager.mAudioEngine == null)
            {
                mGame.mAudioManager.LoadContent(mGame);
            }
            mGame.mProfile.Setup(mGame, true);
            mGame.mWorldSelect.Setup(mGame, 0, true, false);
            mGame.SetupGenericAnimations();
            TestInput.Hold();
        }

        public void Dispose()
        {
            mNoSounds.Dispose();
            mGame.mGameState = mGame.mPrevGameState = MainGame.GameState.WorldSelect;
            mGame.mNumMoons = 0;
            mGame.mMainGameBoard = null;
            mBoards.CopyTo(mGame.mGameBoards, 0);
        }

        void Run(int frames, Func<bool> until = null)
        {
            for (int i = 0; i < frames && (until == null || !until()); i++)
            {
                mGame.NonThreadedUpdate(kFrame);
                sMainUpdate.Invoke(mGame, new object[] { kFrame });
                mGame.LogicUpdateCamera(kFrame);
                if (mGame.mUpdatePlayerPending)
                {
                    mGame.mMainGameBoard?.UpdatePlayerBalls(kFrame);
                    for (int n = 0; n < mGame.mNumMoons; n++)
                    {
                        mGame.mMoonGameBoards[n].UpdatePlayerBalls(kFrame);
                    }
                    mGame.mUpdatePlayerPending = false;
                }
            }
        }

        /// <summary>
        /// Starts the third trial level as the world select's Play does, lands on it and lets the
        /// start shot end. No loader thread runs here: the level is marked as loaded, so its art
        /// stays the placeholder.
        /// </summary>
        GameBoard StartLevel()
        {
            mGame.mLevelNo = LevelTunables.sSystemDemoOrder[2];
            typeof(MainGame).GetField("mLoadLevelNo", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, mGame.mLevelNo);
            mGame.mGameState = MainGame.GameState.GamePreTransition;
            Run(200, () => mGame.mGameState == MainGame.GameState.Game);
            Run(100, () => mGame.mMainGameBoard.GetFirstBall().mState == Ball.BallState.Normal);
            Assert.Equal(Ball.BallState.Normal, mGame.mMainGameBoard.GetFirstBall().mState);
            return mGame.mMainGameBoard;
        }

        static Vector3 TeleportHole(GameBoard board)
        {
            return board.mAreaCollisions.Single(a => a.mPieceType == PT.TeleportHole).mAreaCenter;
        }

        [Fact]
        public void ReachingTheExitWithTheCritterTargetFliesTheBallToTheBonusMoonWhoseCrystalsEndTheLevel()
        {
            // Below the target the level ends at the exit.
            GameBoard planet = StartLevel();
            planet.GetFirstBall().mState = Ball.BallState.EndStart;
            Run(100, () => mGame.mGameState != MainGame.GameState.Game);
            Assert.Equal(MainGame.GameState.WorldSelectFromLevel, mGame.mGameState);
            Assert.Same(planet, mGame.mGameBoards[0]);

            planet = StartLevel();
            Ball ball = planet.GetFirstBall();
            ball.AddCritters(planet.mLevelInfo.mCrittersToFinish, false);
            ball.mState = Ball.BallState.EndStart;
            GameBoard moon = mGame.mMoonGameBoards[0];
            Run(400, () => mGame.mGameBoards[0] == moon && moon.GetFirstBall().mEnabled);
            Assert.Same(moon, mGame.mGameBoards[0]);
            Assert.Equal(moon.mTimeRemaining, mGame.mTimeRemaining, 0);

            // The bonus moon's crystals count, and once all are taken the level ends and is recorded.
            Ball moonBall = moon.GetFirstBall();
            foreach (Pieces crystal in moon.mArbitraryObjects.Where(p => p.mPieceType == PT.Crystal_Blue).ToList())
            {
                moonBall.mPlayerPosition = crystal.mPos;
                Run(2);
            }
            Assert.True(moon.GetTotalCrystals() > 0);
            Assert.Equal(moon.GetTotalCrystals(), moon.GetNumCrystalsCollected());
            Assert.True(mGame.mTimeRemaining < moon.mTimeRemaining);
            Run(300, () => mGame.mGameState == MainGame.GameState.WorldSelect);
            Assert.Equal(MainGame.GameState.WorldSelect, mGame.mGameState);
            Profile.LevelInfo record = mGame.mProfile.GetLevelInfo(mGame.mLevelNo);
            Assert.Equal(1, record.mLevelCompleted);
            Assert.Equal(planet.mLevelInfo.mCrittersToFinish, record.mNumCrittersSaved);
        }

        [Fact]
        public void ATeleportHoleDropsTheBallIntoTheUndergroundMoonAndItsOwnHoleLetsItOut()
        {
            GameBoard planet = StartLevel();
            GameBoard underground = mGame.mMoonGameBoards[1];
            Assert.True(underground.mLevelInfo.mInverted);

            planet.GetFirstBall().mPlayerPosition = TeleportHole(planet);
            Run(2);
            Assert.Same(underground, mGame.mGameBoards[0]);
            Assert.False(planet.GetFirstBall().mEnabled);

            underground.GetFirstBall().mPlayerPosition = TeleportHole(underground);
            Run(20);
            Assert.Same(planet, mGame.mGameBoards[0]);
            Assert.True(planet.GetFirstBall().mEnabled);
        }
    }
}
