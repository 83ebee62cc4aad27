using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// Drives the front end with typed keys: the keys go into MonoGame's own keyboard list, and
    /// WorldSelect reads them through Input like the running game does.
    /// </summary>
    [Collection("Game")]
    public class FrontEndTests : IDisposable
    {
        readonly MainGame mGame;
        readonly WorldSelect mWorld;
        readonly List<Keys> mKeys;
        readonly AudioManager.SoundDefinitions[] mSounds;
        readonly bool mDemo;
        readonly string mFolder;
        readonly string mRootFolder;

        public FrontEndTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            mWorld = mGame.mWorldSelect;
            mKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // No sound banks are loaded here; with no sound definitions every cue comes back null.
            mSounds = AudioManager.mSoundDef;
            AudioManager.mSoundDef = new AudioManager.SoundDefinitions[0];
            mDemo = Profile.mDemo;
            mFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            mRootFolder = StorageDevice.sRootFolder;
            StorageDevice.sRootFolder = mFolder;
            mWorld.mStorageContainer = null;
            mGame.mProfile.Setup(mGame, Guide.IsTrialMode);
            mWorld.Setup(mGame, 0, true, false);
        }

        public void Dispose()
        {
            mKeys.Clear();
            AudioManager.mSoundDef = mSounds;
            Profile.mDemo = mDemo;
            mGame.mGameState = MainGame.GameState.WorldSelect;
            mGame.mForceExit = false;
            mGame.mGameOver = false;
            mWorld.mStorageContainer = null;
            StorageDevice.sRootFolder = mRootFolder;
            if (Directory.Exists(mFolder))
            {
                Directory.Delete(mFolder, true);
            }
        }

        void Run(int frames, params Keys[] keys)
        {
            mKeys.Clear();
            mKeys.AddRange(keys);
            for (int i = 0; i < frames; i++)
            {
                mWorld.Update(0.1f, true);
            }
            mKeys.Clear();
        }

        // Every screen ignores a key until everything has been let go once after it opened.
        void Press(Keys key)
        {
            Run(2);
            Run(1, key);
        }

        // Title, save slot 0, Normal (or a move on the difficulty list first): ends in the intro.
        void NewSlot(params Keys[] difficultyKeys)
        {
            Press(Keys.Enter);
            Press(Keys.Enter);
            Run(5);
            foreach (Keys key in difficultyKeys)
            {
                Press(key);
            }
            Press(Keys.Enter);
            Run(5);
        }

        Profile.SlotData Reload()
        {
            mGame.mProfile.Setup(mGame, Guide.IsTrialMode);
            mGame.mProfile.LoadGame();
            return mGame.mProfile.GetDataAtSlot(0);
        }

        [Fact]
        public void NewSlotGetsTheChosenDifficultyAndLoadsBack()
        {
            NewSlot(Keys.Down);

            Assert.Equal(WorldSelect.State.CutScene, mWorld.mState);
            Assert.Equal(2, mGame.mDifficultyLevel);
            Assert.Equal(2, Reload().mDifficulty);
        }

        [Fact]
        public void SkippedIntroIsRememberedAndLeadsToTheLevelList()
        {
            NewSlot();
            Press(Keys.Escape);

            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
            Profile.SlotData data = Reload();
            Assert.Equal(1, data.mReadIntro);
            Assert.Equal(1, data.mWatchedCutscene[(int)CutScene.CutSceneType.Intro]);
        }

        [Fact]
        public void CutScenePagesTurnByThemselvesUntilTheTextRunsOut()
        {
            NewSlot();
            Press(Keys.Escape);
            mWorld.mCutScene.StartCutScene(CutScene.CutSceneType.AfterBoss1Fight, mGame);
            mWorld.mReturnState = mWorld.mState;
            mWorld.mState = WorldSelect.State.CutScene;

            // Three lines, six seconds each.
            Run(175);
            Assert.Equal(WorldSelect.State.CutScene, mWorld.mState);
            Run(10);
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
        }

        [Fact]
        public void StartingALevelHandsTheChosenLevelToTheGame()
        {
            NewSlot();
            Press(Keys.Escape);
            Press(Keys.Right);
            Press(Keys.Enter);

            int level = LevelTunables.sSystemDemoOrder[1];
            Assert.Equal(level, mGame.mLevelNo);
            Assert.Equal(1.0f, mGame.mFETipsShown);
            Run(1);
            Assert.Equal(MainGame.GameState.GamePreTransition, mGame.mGameState);
            Assert.Equal(level, Reload().mLastLevelPlayed[0]);
        }

        [Fact]
        public void TrialProfileOffersTheDemoListOnly()
        {
            NewSlot();
            Press(Keys.Escape);

            List<int> seen = new List<int> { mWorld.mLevelNo };
            foreach (int level in LevelTunables.sSystemDemoOrder)
            {
                Press(Keys.Right);
                seen.Add(mWorld.mLevelNo);
            }
            Press(Keys.Down);

            List<int> expected = new List<int>(LevelTunables.sSystemDemoOrder);
            expected.Add(LevelTunables.sSystemDemoOrder[LevelTunables.sSystemDemoOrder.Length - 1]);
            Assert.Equal(expected, seen);
            Assert.Equal(0, mGame.mSystemNo);
        }

        [Fact]
        public void LockedLevelRefusesToStart()
        {
            NewSlot();
            Press(Keys.Escape);
            Profile.mDemo = false;
            int[] order = LevelTunables.sSystemRetailOrder1;
            mWorld.Setup(mGame, order[order.Length - 1], false, false);

            Press(Keys.Enter);
            Run(1);

            Assert.True(mGame.mProfile.IsLevelLocked(mWorld.mLevelNo));
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
            Assert.Equal(MainGame.GameState.WorldSelect, mGame.mGameState);
        }

        [Fact]
        public void CompletedLevelRaisesItsMedalAndOpensTheNextLevel()
        {
            NewSlot();
            Press(Keys.Escape);
            Profile.mDemo = false;
            int[] order = LevelTunables.sSystemRetailOrder1;
            int level = order[order.Length - 2];
            int boss = order[order.Length - 1];
            mGame.mTotalScore = LevelTunables.sLevelInfo[0, level].mScoreTargets[0];
            mGame.mNumCritters = LevelTunables.sBossLevelCritterTarget[0];

            mWorld.Setup(mGame, level, false, true);

            Assert.Equal(1, mGame.mProfile.GetMedalType(level));
            Assert.Equal(boss, mWorld.mLevelNo);
            Assert.True(mGame.mProfile.IsLevelLocked(boss));
            // Enough critters are saved on the system, so the boss barrier gives way.
            Run(1);
            Assert.False(mGame.mProfile.IsLevelLocked(boss));
            Assert.Equal(1, Reload().mBossBarrierDefeated[0]);
        }

        [Fact]
        public void CrittersSavedInTheTrialLevelsOpenTheTrialBoss()
        {
            NewSlot();
            Press(Keys.Escape);
            int[] order = LevelTunables.sSystemDemoOrder;
            int boss = order[order.Length - 1];

            // Each level before the boss is finished with an even share of the target, rounded up.
            for (int i = 0; i < order.Length - 1; i++)
            {
                Assert.True(mGame.mProfile.IsLevelLocked(boss));
                mGame.mNumCritters = (LevelTunables.sDemoLevelCritterTarget + order.Length - 2) / (order.Length - 1);
                mWorld.Setup(mGame, order[i], false, true);
                Run(1);
            }
            Assert.False(mGame.mProfile.IsLevelLocked(boss));
            Assert.Equal(1, Reload().mBossBarrierDefeated[0]);
        }

        [Fact]
        public void BeatingTheFirstBossPlaysItsCutSceneThenTheFirstCompletionIsCongratulated()
        {
            NewSlot();
            Press(Keys.Escape);
            Profile.mDemo = false;
            mGame.mProfile.CheatHack();
            int[] order = LevelTunables.sSystemRetailOrder1;

            mWorld.Setup(mGame, order[order.Length - 1], false, true);

            Assert.Equal(WorldSelect.State.CutScene, mWorld.mState);
            Assert.Equal(CutScene.CutSceneType.AfterBoss1Fight, mWorld.mCutScene.GetCutSceneType());
            Assert.Equal(1, mGame.mProfile.mNewGamePlusUnlocked);
            Press(Keys.Escape);
            Assert.Equal(WorldSelect.State.CongratulationsWait, mWorld.mState);
            Run(5);
            Press(Keys.Enter);
            Run(5);
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
        }

        [Fact]
        public void LastLevelWaitsForTheGameOverScroll()
        {
            NewSlot();
            Press(Keys.Escape);
            Profile.mDemo = false;
            int[] order = LevelTunables.sSystemRetailOrder4;
            mGame.mGameOver = true;

            mWorld.Setup(mGame, order[order.Length - 1], false, false);
            Run(3);
            Assert.Equal(WorldSelect.State.FinalBossDefeated, mWorld.mState);
            mGame.mGameOver = false;
            Run(1);
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
        }

        [Fact]
        public void FinishingTheLastLevelRunsTheFinalBossThenItsBannerAndCongratulations()
        {
            NewSlot();
            Press(Keys.Escape);
            Profile.mDemo = false;
            int[] order = LevelTunables.sSystemRetailOrder4;
            // The stage loads its art and the transition remakes the shadow maps: this needs a device,
            // the viewport size and the model table, as LoadContent gives them.
            if (mGame.GraphicsDevice == null)
            {
                ((IGraphicsDeviceManager)mGame.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
                mGame.mArtManager.LoadContent(mGame.GraphicsDevice);
            }
            Render.sViewPortWidth = mGame.GraphicsDevice.Viewport.Width;
            Render.sViewPortHeight = mGame.GraphicsDevice.Viewport.Height;
            FieldInfo finalBoss = typeof(MainGame).GetField("mFinalBoss", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo update = typeof(MainGame).GetMethod("UpdateFinalBoss", BindingFlags.NonPublic | BindingFlags.Instance);
            Action<int, Keys[]> frames = (n, keys) =>
            {
                mKeys.Clear();
                mKeys.AddRange(keys);
                // MainGame runs the stage for as long as it is there.
                for (int i = 0; i < n && finalBoss.GetValue(mGame) != null; i++)
                {
                    update.Invoke(mGame, new object[] { 0.1f });
                }
                mKeys.Clear();
            };

            mGame.mLevelNo = order[order.Length - 1];
            mGame.mGameFinished = true;
            mGame.mGameState = MainGame.GameState.WorldSelectFromLevelDone;
            // The transition lets go of the level's boards; other tests use the game's own.
            GameBoard[] boards = (GameBoard[])mGame.mGameBoards.Clone();
            mGame.PerformStateTransitions();
            boards.CopyTo(mGame.mGameBoards, 0);
            object boss = finalBoss.GetValue(mGame);
            Assert.NotNull(boss);
            Assert.Equal(MainGame.GameState.WorldSelect, mGame.mGameState);

            // The eye down to its last hit with the laser on: the held trigger's shots finish it.
            boss.GetType().GetField("mFinalBossLife", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boss, 1);
            boss.GetType().GetField("mLaserOn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boss, true);
            frames(5, new[] { Keys.Space });
            Assert.False(mGame.mGameOver);
            frames(20, new[] { Keys.Space });
            Assert.Equal(WorldSelect.State.FinalBossDefeated, mWorld.mState);
            Assert.True(mGame.mGameOver);

            // Once the banner has scrolled, Congratulations opens; closing it gives back the level list.
            mGame.mGameOver = false;
            frames(5, new Keys[0]);
            frames(1, new[] { Keys.Enter });
            frames(5, new Keys[0]);
            Assert.Null(finalBoss.GetValue(mGame));
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
        }

        [Fact]
        public void OptionsChangesAreSaved()
        {
            NewSlot();
            Press(Keys.Escape);
            Press(Keys.RightShift);
            Run(5);
            Press(Keys.Left);
            Press(Keys.Enter);
            Run(5);

            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
            Assert.Equal(90, Reload().mSoundEffectsVolume);
        }

        [Fact]
        public void DeletingASlotEmptiesIt()
        {
            NewSlot();
            Press(Keys.Escape);
            Press(Keys.Escape);
            Assert.Equal(WorldSelect.State.ProfileSlotSelect, mWorld.mState);
            Press(Keys.Delete);
            Run(20);

            Assert.Equal(WorldSelect.State.ProfileSlotSelect, mWorld.mState);
            Assert.Equal(-1, Reload().mDifficulty);
        }

        [Fact]
        public void EscapeBacksOutToTheTitleAndQuitsFromThere()
        {
            Press(Keys.Enter);
            Run(1);
            Press(Keys.Escape);
            Assert.Equal(WorldSelect.State.PressStart, mWorld.mState);
            Assert.False(mGame.mForceExit);

            Press(Keys.Escape);
            Assert.True(mGame.mForceExit);
        }

        [Fact]
        public void FadeColorAndSlerpKeepTheirRanges()
        {
            Assert.Equal(0x7F402010u, WorldSelect.FadeColor(0xFF804020, 0.5f));
            Assert.Equal(0xFF804020u, WorldSelect.FadeColor(0xFF804020, 2.0f));
            Assert.Equal(0u, WorldSelect.FadeColor(0xFF804020, -1.0f));

            Vector3 half = WorldSelect.Slerp(Vector3.UnitX * 2.0f, Vector3.UnitY * 2.0f, 0.5f);
            Assert.Equal(2.0f, half.Length(), 4);
            Assert.Equal(half.X, half.Y, 4);
            Vector3 opposite = WorldSelect.Slerp(Vector3.UnitX, -Vector3.UnitX, 0.5f);
            Assert.Equal(1.0f, opposite.Length(), 4);
            Assert.Equal(0.0f, Vector3.Dot(opposite, Vector3.UnitX), 4);
        }
    }
}
