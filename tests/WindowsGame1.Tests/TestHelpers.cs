using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// Feeds keys into MonoGame's own keyboard list, as the platform does for typed keys, and runs frames of the
    /// code under test with them held.
    /// </summary>
    public sealed class TestInput
    {
        static readonly MethodInfo sSetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);

        readonly Action mFrame;

        public TestInput(Action frame)
        {
            mFrame = frame;
        }

        // Holds exactly these keys (none: all let go) until the next call.
        public static void Hold(params Keys[] keys)
        {
            sSetKeys.Invoke(null, new object[] { new List<Keys>(keys) });
        }

        // Runs the frames with these keys held, then lets them go.
        public void Run(int frames, params Keys[] keys)
        {
            Hold(keys);
            for (int i = 0; i < frames; i++)
            {
                mFrame();
            }
            Hold();
        }

        // Presses the key for one frame and lets it go for one, as many times as asked.
        public void Tap(Keys key, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                Run(1, key);
                Run(1);
            }
        }
    }

    public static class TestBoards
    {
        // Reads a level's file into a board, as SetupBoard does before it sets the pieces up.
        public static GameBoard Load(MainGame game, int levelNo)
        {
            GameBoard board = new GameBoard { mGame = game, mLevelNo = levelNo };
            board.Load();
            return board;
        }

        // What SetupBoard gives a board besides its pieces, at unit scale: the level's tunables, the random sources,
        // an empty collision grid and one ball a player on the north pole facing +Z.
        public static GameBoard Setup(GameBoard board, MainGame game, int levelNo = 0, int numPlayers = 1)
        {
            board.mGame = game;
            board.mLevelNo = levelNo;
            board.mLevelInfo = LevelTunables.sLevelInfo[0, levelNo];
            board.mScale = 1;
            board.mNumPlayers = numPlayers;
            board.mBoardRandom = new Random(828);
            board.mParticleRandom = new Random(1);
            board.mCollisionOptimizer = new List<Pieces.LineCollision>[board.mCollisionSubDivide, board.mCollisionSubDivide, board.mCollisionSubDivide];
            for (int i = 0; i < board.mArbitrarySpawnObjects.Length; i++)
            {
                board.mArbitrarySpawnObjects[i] = new List<Pieces>();
            }
            board.mBallSystem.SetupSystem(board.mBallRadius, board);
            for (int i = 0; i < numPlayers; i++)
            {
                board.mBallSystem.AddBall(i);
                board.GetBallAtIndex(i).mPlayerPosition = Vector3.UnitY;
                board.GetBallAtIndex(i).mPlayerRotation = Vector3.UnitZ;
                board.mCameraZoomValue[i] = board.mCameraZoomTarget[i] = board.mCameraZoomOrigin[i] = 1;
            }
            return board;
        }
    }

    /// <summary>
    /// No sound banks are loaded here: with no sound definitions every cue comes back null (SetupSound hands back no
    /// instance). Dispose puts the definitions back.
    /// </summary>
    public sealed class NoSounds : IDisposable
    {
        readonly AudioManager.SoundDefinitions[] mSounds = AudioManager.mSoundDef;

        public NoSounds()
        {
            AudioManager.mSoundDef = new AudioManager.SoundDefinitions[0];
        }

        public void Dispose()
        {
            AudioManager.mSoundDef = mSounds;
        }
    }

    /// <summary>
    /// Points the game's content root at a fresh temp folder with an empty leveldata folder; Dispose points it back
    /// and deletes the folder.
    /// </summary>
    public sealed class TempContent : IDisposable
    {
        readonly MainGame mGame;
        readonly string mRoot = Path.Combine(Path.GetTempPath(), "tests" + Guid.NewGuid().ToString("N"));
        readonly string mOldRoot;

        public TempContent(MainGame game)
        {
            mGame = game;
            Directory.CreateDirectory(Path.Combine(mRoot, "leveldata"));
            mOldRoot = game.Content.RootDirectory;
            game.Content.RootDirectory = mRoot;
            LevelCache.ClearCache();
        }

        public string LevelFile(int levelNo)
        {
            return Path.Combine(mRoot, "leveldata", "gamelevel" + levelNo + ".dat");
        }

        public void Dispose()
        {
            mGame.Content.RootDirectory = mOldRoot;
            LevelCache.ClearCache();
            Directory.Delete(mRoot, true);
        }
    }

    /// <summary>
    /// What LoadContent gives the running game and some tests need: the device, the art's model table and the
    /// viewport size.
    /// </summary>
    public static class TestDevice
    {
        public static void Create(MainGame game)
        {
            if (game.GraphicsDevice == null)
            {
                ((IGraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
                game.mArtManager.LoadContent(game.GraphicsDevice);
            }
            Render.sViewPortWidth = game.GraphicsDevice.Viewport.Width;
            Render.sViewPortHeight = game.GraphicsDevice.Viewport.Height;
        }
    }

    /// <summary>
    /// A shipped level played as the game joins it: GamePreTransition sets up the planet and its moons from the
    /// level files, then each frame runs the state step, MainUpdate and the deferred ball step that Draw runs.
    /// No loader thread runs here: the level is marked as loaded, so its art stays the placeholder. Dispose
    /// gives the world select back.
    /// </summary>
    public sealed class TestLevel : IDisposable
    {
        const float kFrame = 0.05f;
        static readonly MethodInfo sMainUpdate = typeof(MainGame).GetMethod("MainUpdate", BindingFlags.NonPublic | BindingFlags.Instance);

        readonly MainGame mGame;
        readonly NoSounds mNoSounds = new NoSounds();
        readonly GameBoard[] mBoards;

        public TestLevel(MainGame game)
        {
            mGame = game;
            mBoards = (GameBoard[])mGame.mGameBoards.Clone();
            // What the running game has before a level: the device and art, the sound engine, a profile, the
            // world select and the player's animations.
            TestDevice.Create(mGame);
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

        public void Run(int frames, Func<bool> until = null)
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
        /// Starts the level as the world select's Play does, lands on it and lets the start shot end.
        /// </summary>
        public GameBoard Start(int levelNo)
        {
            mGame.mLevelNo = levelNo;
            typeof(MainGame).GetField("mLoadLevelNo", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, levelNo);
            mGame.mGameState = MainGame.GameState.GamePreTransition;
            Run(200, () => mGame.mGameState == MainGame.GameState.Game);
            Run(100, () => mGame.mMainGameBoard.GetFirstBall().mState == Ball.BallState.Normal);
            Xunit.Assert.Equal(Ball.BallState.Normal, mGame.mMainGameBoard.GetFirstBall().mState);
            return mGame.mMainGameBoard;
        }
    }
}
