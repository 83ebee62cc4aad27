/*
 * Plays the front end through typed keys: WorldSelect.Update runs every 0.1 s frame and reads the
 * keys through Input, moving from the title to the save slots, difficulty, intro, level list,
 * options, cut scenes and boss endings. The helpers build on one another: Press gives a key one
 * frame after two released frames, NewSlot makes save slot 0, and LevelList skips the intro to
 * reach the level list of the trial or the full game. Profile saves go to a random temp folder set
 * as the storage root for each test, and Reload sets the profile up again and loads it from disk,
 * so the assertions check what was saved. Dispose restores the demo flag, the storage root and the
 * game's flags, and deletes that folder. Some tests reach private MainGame members by reflection
 * to run the final boss or read the finished dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        readonly TestInput mInput;
        readonly NoSounds mNoSounds = new NoSounds();
        readonly bool mDemo;
        /// <summary>
        /// mFolder is a new random temp folder for each test; mRootFolder keeps the storage root in
        /// force before it, so Dispose can restore it.
        /// </summary>
        readonly string mFolder;
        readonly string mRootFolder;

        public FrontEndTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            mWorld = mGame.mWorldSelect;
            mInput = new TestInput(() => mWorld.Update(0.1f, true));
            // Keeps the demo flag, because LevelList(true) clears it for tests of the full game.
            mDemo = Profile.mDemo;
            mFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            mRootFolder = StorageDevice.sRootFolder;
            // Points save storage at the empty temp folder, so each test starts with no profile,
            // and nulls the container so it is opened again there.
            StorageDevice.sRootFolder = mFolder;
            mWorld.mStorageContainer = null;
            mGame.mProfile.Setup(mGame, Guide.IsTrialMode);
            // Opens the world select at level 0, as the title screen would be first entered.
            mWorld.Setup(mGame, 0, true, false);
        }

        public void Dispose()
        {
            TestInput.Hold();
            // Disposing mNoSounds restores sound playback, and resetting mForceExit and mGameOver
            // stops a quit or an ending from one test carrying into the next.
            mNoSounds.Dispose();
            Profile.mDemo = mDemo;
            mGame.mGameState = MainGame.GameState.WorldSelect;
            mGame.mForceExit = false;
            mGame.mGameOver = false;
            mWorld.mStorageContainer = null;
            StorageDevice.sRootFolder = mRootFolder;
            // The folder exists only if something was saved, so it is deleted only when present.
            if (Directory.Exists(mFolder))
            {
                Directory.Delete(mFolder, true);
            }
        }

        // Every screen ignores a key until everything has been let go once after it opened.
        void Press(Keys key)
        {
            // Two frames with nothing held satisfy that rule, and the key is then held for exactly
            // one frame, so it counts as one press.
            mInput.Run(2);
            mInput.Run(1, key);
        }

        // Title, save slot 0, Normal (or a move on the difficulty list first): ends in the intro.
        void NewSlot(params Keys[] difficultyKeys)
        {
            // The first Enter leaves the title and the second picks slot 0; the five idle frames
            // give the difficulty list time to open.
            Press(Keys.Enter);
            Press(Keys.Enter);
            mInput.Run(5);
            foreach (Keys key in difficultyKeys)
            {
                Press(key);
            }
            // Enter confirms the difficulty, and the five frames after let the intro cut scene
            // start.
            Press(Keys.Enter);
            mInput.Run(5);
        }

        // A new slot with its intro skipped (of the full game, or of the trial): ends on the level list.
        void LevelList(bool fullGame = false)
        {
            NewSlot();
            Press(Keys.Escape);
            if (fullGame)
            {
                // The full game is switched on only after the slot is made, so the slot is still
                // created as in the trial.
                Profile.mDemo = false;
            }
        }

        Profile.SlotData Reload()
        {
            // Setting the profile up again before LoadGame drops the in-memory copy, so the result
            // is what was written to the save folder.
            mGame.mProfile.Setup(mGame, Guide.IsTrialMode);
            mGame.mProfile.LoadGame();
            return mGame.mProfile.GetDataAtSlot(0);
        }

        [Fact]
        public void NewSlotGetsTheChosenDifficultyAndLoadsBack()
        {
            // One Down from Normal chooses difficulty 2, which must hold both in the game and in
            // the reloaded slot.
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
            // Escape on the intro marks it as read and as a watched Intro cut scene, and both
            // flags must be saved.
            Assert.Equal(1, data.mReadIntro);
            Assert.Equal(1, data.mWatchedCutscene[(int)CutScene.CutSceneType.Intro]);
        }

        [Fact]
        public void CutScenePagesTurnByThemselvesUntilTheTextRunsOut()
        {
            LevelList();
            // Starts the cut scene by hand and sets the return state, so when it ends control goes
            // back to the level list.
            mWorld.mCutScene.StartCutScene(CutScene.CutSceneType.AfterBoss1Fight, mGame);
            mWorld.mReturnState = mWorld.mState;
            mWorld.mState = WorldSelect.State.CutScene;

            // Three lines, six seconds each.
            mInput.Run(175);
            Assert.Equal(WorldSelect.State.CutScene, mWorld.mState);
            mInput.Run(10);
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
        }

        [Fact]
        public void StartingALevelHandsTheChosenLevelToTheGame()
        {
            LevelList();
            // Right moves to the second entry of the demo order, which is why index 1 is expected
            // as the level.
            Press(Keys.Right);
            Press(Keys.Enter);

            int level = LevelTunables.sSystemDemoOrder[1];
            Assert.Equal(level, mGame.mLevelNo);
            // Starting a level sets mFETipsShown to 1.0.
            Assert.Equal(1.0f, mGame.mFETipsShown);
            // The hand-over to GamePreTransition happens one frame after Enter, not on the same
            // frame.
            mInput.Run(1);
            Assert.Equal(MainGame.GameState.GamePreTransition, mGame.mGameState);
            // The level just started is saved as the last level played of slot 0.
            Assert.Equal(level, Reload().mLastLevelPlayed[0]);
        }

        [Fact]
        public void TrialProfileOffersTheDemoListOnly()
        {
            LevelList();

            List<int> seen = new List<int> { mWorld.mLevelNo };
            // The loop presses Right once for each demo level, one press more than the moves
            // available, so the last press must leave the cursor on the last demo level.
            foreach (int level in LevelTunables.sSystemDemoOrder)
            {
                Press(Keys.Right);
                seen.Add(mWorld.mLevelNo);
            }
            Press(Keys.Down);

            List<int> expected = new List<int>(LevelTunables.sSystemDemoOrder);
            // The expected list repeats the last demo level for that extra press.
            expected.Add(LevelTunables.sSystemDemoOrder[LevelTunables.sSystemDemoOrder.Length - 1]);
            Assert.Equal(expected, seen);
            // Down must not leave system 0, because the trial offers no other system.
            Assert.Equal(0, mGame.mSystemNo);
        }

        [Fact]
        public void LockedLevelRefusesToStart()
        {
            LevelList(true);
            int[] order = LevelTunables.sSystemRetailOrder1;
            // Puts the cursor on the last level of the first retail order, which is still locked
            // in a fresh slot.
            mWorld.Setup(mGame, order[order.Length - 1], false, false);

            Press(Keys.Enter);
            // One more frame after Enter, so a start that went through would have reached the game
            // state.
            mInput.Run(1);

            Assert.True(mGame.mProfile.IsLevelLocked(mWorld.mLevelNo));
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
            Assert.Equal(MainGame.GameState.WorldSelect, mGame.mGameState);
        }

        [Fact]
        public void CompletedLevelRaisesItsMedalAndOpensTheNextLevel()
        {
            LevelList(true);
            int[] order = LevelTunables.sSystemRetailOrder1;
            int level = order[order.Length - 2];
            int boss = order[order.Length - 1];
            // The score is exactly the first target and the critter count exactly the boss target,
            // the least that should earn the first medal and open the boss.
            mGame.mTotalScore = LevelTunables.sLevelInfo[0, level].mScoreTargets[0];
            mGame.mNumCritters = LevelTunables.sBossLevelCritterTarget[0];

            // Setup is called as on the way back from a finished level, with the medal and the
            // next level taken from the score just set.
            mWorld.Setup(mGame, level, false, true);

            Assert.Equal(1, mGame.mProfile.GetMedalType(level));
            Assert.Equal(boss, mWorld.mLevelNo);
            Assert.True(mGame.mProfile.IsLevelLocked(boss));
            // Enough critters are saved on the system, so the boss barrier gives way.
            mInput.Run(1);
            Assert.False(mGame.mProfile.IsLevelLocked(boss));
            Assert.Equal(1, Reload().mBossBarrierDefeated[0]);
        }

        // Takes the crystals of a board in order; a slow run lets the combo drop before each one.
        void TakeCrystals(GameBoard board, int count, bool quick)
        {
            // The combo starts empty, so the first crystal scores the same in every run.
            mGame.mComboValue = 0;
            mGame.mComboMultiplier = 1;
            foreach (Pieces crystal in board.mArbitraryObjects.FindAll(p => p.mPieceType == Pieces.PieceType.Crystal_Blue).GetRange(0, count))
            {
                board.IncrementCrystalCollected(GameBoard.CrystalTypes.Blue, 0, crystal.mPos);
                // In a slow run the combo is reset after each crystal, so no multiplier builds up;
                // a quick run lets it grow.
                if (!quick)
                {
                    mGame.mComboValue = 0;
                    mGame.mComboMultiplier = 1;
                }
            }
        }

        [Fact]
        public void TrialLevelsCrystalsEarnRisingMedalsThatStayAfterARestart()
        {
            LevelList();
            foreach (int levelNo in LevelTunables.sSystemDemoOrder)
            {
                int[] targets = LevelTunables.sLevelInfo[0, levelNo].mScoreTargets;
                // The four score targets must rise strictly, or a higher score could not earn a
                // higher medal.
                Assert.True(targets[0] < targets[1] && targets[1] < targets[2] && targets[2] < targets[3]);
                List<GameBoard> boards = new List<GameBoard>();
                // n runs from 0 up to mNumMoons inclusive: the planet's board and one board per
                // moon, read from levelNo + n * 100; for level 5 with two moons that is 5, 105 and
                // 205.
                for (int n = 0; n <= LevelTunables.sLevelInfo[0, levelNo].mNumMoons; n++)
                {
                    boards.Add(TestBoards.Setup(TestBoards.Load(mGame, levelNo + n * 100), mGame, levelNo));
                }

                // Most of the planet's crystals, slowly, earn the first medal.
                mGame.mTotalScore = 0;
                int total = boards[0].mArbitraryObjects.Count(p => p.mPieceType == Pieces.PieceType.Crystal_Blue);
                // Integer arithmetic takes 60 percent: 25 crystals give 25 * 6 / 10 = 15.
                TakeCrystals(boards[0], total * 6 / 10, false);
                Assert.True(mGame.mProfile.GetMedal(new Profile.LevelInfo { mLevelCompleted = 1, mMaxScore = (int)mGame.mTotalScore }, levelNo) >= 1);

                // Every crystal, quickly, earns the top one as the level ends.
                mGame.mTotalScore = 0;
                // Every crystal on the planet and all its moons, taken without combo resets, must
                // reach medal 4 once Setup finishes the level.
                boards.ForEach(b => TakeCrystals(b, b.mArbitraryObjects.Count(p => p.mPieceType == Pieces.PieceType.Crystal_Blue), true));
                mWorld.Setup(mGame, levelNo, false, true);
                Assert.Equal(4, mGame.mProfile.GetMedalType(levelNo));
            }
            // After reloading from disk, every demo level must still hold medal 4, so the medals
            // were saved and not only kept in memory.
            Reload();
            Assert.All(LevelTunables.sSystemDemoOrder, levelNo => Assert.Equal(4, mGame.mProfile.GetMedalType(levelNo)));
        }

        [Fact]
        public void CrittersSavedInTheTrialLevelsOpenTheTrialBoss()
        {
            LevelList();
            int[] order = LevelTunables.sSystemDemoOrder;
            int boss = order[order.Length - 1];

            // Each level before the boss is finished with an even share of the target, rounded up.
            for (int i = 0; i < order.Length - 1; i++)
            {
                Assert.True(mGame.mProfile.IsLevelLocked(boss));
                // This is integer ceiling division by the number of levels before the boss: a
                // target of 10 over 4 levels gives (10 + 3) / 4 = 3, and 3 * 4 = 12 reaches the
                // target.
                mGame.mNumCritters = (LevelTunables.sDemoLevelCritterTarget + order.Length - 2) / (order.Length - 1);
                mWorld.Setup(mGame, order[i], false, true);
                // One frame after each finished level lets the barrier check run; it must stay
                // locked until the last share is in.
                mInput.Run(1);
            }
            Assert.False(mGame.mProfile.IsLevelLocked(boss));
            Assert.Equal(1, Reload().mBossBarrierDefeated[0]);
        }

        [Fact]
        public void BeatingRotosLairEndsTheTrialWithTheFirstBossCutSceneAndTheFinishedDialog()
        {
            LevelList();
            int[] order = LevelTunables.sSystemDemoOrder;
            int boss = order[order.Length - 1];
            // World strings are indexed by level number plus one.
            Assert.Equal("Roto's Lair", Localization.GetWorldString(boss + 1));
            mGame.mProfile.CheatHack();
            // The way back from a finished level remakes the shadow maps: this needs a device and the viewport size.
            TestDevice.Create(mGame);
            FieldInfo finished = typeof(MainGame).GetField("mFinishedDialog", BindingFlags.NonPublic | BindingFlags.Instance);

            mGame.mLevelNo = boss;
            mGame.mGameFinished = true;
            mGame.mGameState = MainGame.GameState.WorldSelectFromLevelDone;
            // The transition lets go of the level's boards, so a copy is taken and put back so
            // later tests still have them.
            GameBoard[] boards = (GameBoard[])mGame.mGameBoards.Clone();
            mGame.PerformStateTransitions();
            boards.CopyTo(mGame.mGameBoards, 0);
            object dialog = finished.GetValue(mGame);
            // The finished dialog is read and then cleared, so it does not stay open for later
            // tests.
            finished.SetValue(mGame, null);

            Assert.Equal(WorldSelect.State.CutScene, mWorld.mState);
            // Beating the trial's boss plays the same AfterBoss1Fight cut scene as the full game's
            // first boss.
            Assert.Equal(CutScene.CutSceneType.AfterBoss1Fight, mWorld.mCutScene.GetCutSceneType());
            Assert.NotNull(dialog);
        }

        [Fact]
        public void BeatingTheFirstBossPlaysItsCutSceneThenTheFirstCompletionIsCongratulated()
        {
            LevelList(true);
            mGame.mProfile.CheatHack();
            int[] order = LevelTunables.sSystemRetailOrder1;

            // Finishing the last level of the first retail order must play its cut scene and set
            // mNewGamePlusUnlocked.
            mWorld.Setup(mGame, order[order.Length - 1], false, true);

            Assert.Equal(WorldSelect.State.CutScene, mWorld.mState);
            Assert.Equal(CutScene.CutSceneType.AfterBoss1Fight, mWorld.mCutScene.GetCutSceneType());
            Assert.Equal(1, mGame.mProfile.mNewGamePlusUnlocked);
            // Escape ends the cut scene into CongratulationsWait, and Enter after five frames
            // closes it back to the level list.
            Press(Keys.Escape);
            Assert.Equal(WorldSelect.State.CongratulationsWait, mWorld.mState);
            mInput.Run(5);
            Press(Keys.Enter);
            mInput.Run(5);
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
        }

        [Fact]
        public void LastLevelWaitsForTheGameOverScroll()
        {
            LevelList(true);
            int[] order = LevelTunables.sSystemRetailOrder4;
            // While mGameOver is set, the screen stays in FinalBossDefeated; clearing it lets the
            // next frame return to the level list.
            mGame.mGameOver = true;

            mWorld.Setup(mGame, order[order.Length - 1], false, false);
            mInput.Run(3);
            Assert.Equal(WorldSelect.State.FinalBossDefeated, mWorld.mState);
            mGame.mGameOver = false;
            mInput.Run(1);
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
        }

        [Fact]
        public void FinishingTheLastLevelRunsTheFinalBossThenItsBannerAndCongratulations()
        {
            LevelList(true);
            int[] order = LevelTunables.sSystemRetailOrder4;
            // The stage loads its art and the transition remakes the shadow maps: this needs a device,
            // the viewport size and the model table, as LoadContent gives them.
            TestDevice.Create(mGame);
            FieldInfo finalBoss = typeof(MainGame).GetField("mFinalBoss", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo update = typeof(MainGame).GetMethod("UpdateFinalBoss", BindingFlags.NonPublic | BindingFlags.Instance);
            TestInput input = new TestInput(() =>
            {
                // MainGame runs the stage for as long as it is there.
                if (finalBoss.GetValue(mGame) != null)
                {
                    // UpdateFinalBoss is private, so the test calls it by reflection only while
                    // the stage object exists.
                    update.Invoke(mGame, new object[] { 0.1f });
                }
            });

            mGame.mLevelNo = order[order.Length - 1];
            mGame.mGameFinished = true;
            mGame.mGameState = MainGame.GameState.WorldSelectFromLevelDone;
            // The transition lets go of the level's boards; other tests use the game's own.
            GameBoard[] boards = (GameBoard[])mGame.mGameBoards.Clone();
            mGame.PerformStateTransitions();
            boards.CopyTo(mGame.mGameBoards, 0);
            object boss = finalBoss.GetValue(mGame);
            Assert.NotNull(boss);
            // The stage is created while the game state is already back to WorldSelect.
            Assert.Equal(MainGame.GameState.WorldSelect, mGame.mGameState);

            // The eye down to its last hit with the laser on: the held trigger's shots finish it.
            boss.GetType().GetField("mFinalBossLife", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boss, 1);
            boss.GetType().GetField("mLaserOn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boss, true);
            // Five frames of held Space do not end the game yet; twenty more lead to
            // FinalBossDefeated and set mGameOver.
            input.Run(5, Keys.Space);
            Assert.False(mGame.mGameOver);
            input.Run(20, Keys.Space);
            Assert.Equal(WorldSelect.State.FinalBossDefeated, mWorld.mState);
            Assert.True(mGame.mGameOver);

            // Once the banner has scrolled, Congratulations opens; closing it gives back the level list.
            mGame.mGameOver = false;
            input.Run(5);
            input.Run(1, Keys.Enter);
            input.Run(5);
            // Closing Congratulations removes the final boss stage along with returning to the
            // level list.
            Assert.Null(finalBoss.GetValue(mGame));
            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
        }

        [Fact]
        public void OptionsChangesAreSavedAndBackingOutUndoesThem()
        {
            LevelList();
            // RightShift opens the options; Left then lowers the sound effects volume, and Enter
            // keeps the change, so the saved value is 90.
            Press(Keys.RightShift);
            mInput.Run(5);
            Press(Keys.Left);
            Press(Keys.Enter);
            mInput.Run(5);

            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
            Assert.Equal(90, Reload().mSoundEffectsVolume);

            Press(Keys.RightShift);
            mInput.Run(5);
            Press(Keys.Left);
            // This time Escape backs out after Left, so the volume stays 90 both in memory and on
            // disk.
            Press(Keys.Escape);
            mInput.Run(5);

            Assert.Equal(WorldSelect.State.PlanetSelect, mWorld.mState);
            Assert.Equal(90, mGame.mProfile.GetData().mSoundEffectsVolume);
            Assert.Equal(90, Reload().mSoundEffectsVolume);
        }

        [Fact]
        public void DeletingASlotEmptiesIt()
        {
            LevelList();
            // Escape from the level list goes back to the save slot list.
            Press(Keys.Escape);
            Assert.Equal(WorldSelect.State.ProfileSlotSelect, mWorld.mState);
            Press(Keys.Delete);
            // Twenty frames let the delete finish; an empty slot reloads with difficulty -1.
            mInput.Run(20);

            Assert.Equal(WorldSelect.State.ProfileSlotSelect, mWorld.mState);
            Assert.Equal(-1, Reload().mDifficulty);
        }

        [Fact]
        public void EscapeBacksOutToTheTitleAndQuitsFromThere()
        {
            Press(Keys.Enter);
            // One frame after Enter lets the slot list settle, so the Escape counts as backing out
            // to the title.
            mInput.Run(1);
            Press(Keys.Escape);
            Assert.Equal(WorldSelect.State.PressStart, mWorld.mState);
            Assert.False(mGame.mForceExit);

            Press(Keys.Escape);
            // A second Escape on the title sets mForceExit instead of moving to another state.
            Assert.True(mGame.mForceExit);
        }

        [Fact]
        public void PlayTimeIsSavedOnLeavingTheLevelListAndOnQuittingFromTheTitle()
        {
            LevelList();
            // UpdateTimer(100) adds play time in memory only; the Escape from the level list is
            // what saves it.
            mGame.mProfile.UpdateTimer(100);
            float played = mGame.mProfile.GetDataAtSlot(0).mTimeElapsed;
            Press(Keys.Escape);
            Assert.Equal(played, Reload().mTimeElapsed);

            Press(Keys.Escape);
            Assert.Equal(WorldSelect.State.PressStart, mWorld.mState);
            // Play time not saved yet when the title is reached.
            mGame.mProfile.GetDataAtSlot(0).mTimeElapsed += 10;
            Press(Keys.Escape);
            Assert.True(mGame.mForceExit);
            Assert.Equal(played + 10, Reload().mTimeElapsed);
        }

        [Fact]
        public void FadeColorAndSlerpKeepTheirRanges()
        {
            // Every channel is multiplied by the factor: at 0.5, 0xFF80 4020 becomes 0x7F402010;
            // factors above 1 and below 0 are clamped, giving the colour unchanged or zero.
            Assert.Equal(0x7F402010u, WorldSelect.FadeColor(0xFF804020, 0.5f));
            Assert.Equal(0xFF804020u, WorldSelect.FadeColor(0xFF804020, 2.0f));
            Assert.Equal(0u, WorldSelect.FadeColor(0xFF804020, -1.0f));

            // Halfway between X and Y, both of length 2, lies on the arc: length 2 with equal X
            // and Y.
            Vector3 half = WorldSelect.Slerp(Vector3.UnitX * 2.0f, Vector3.UnitY * 2.0f, 0.5f);
            Assert.Equal(2.0f, half.Length(), 4);
            Assert.Equal(half.X, half.Y, 4);
            // For opposite vectors the halfway point is still unit length and perpendicular to
            // both.
            Vector3 opposite = WorldSelect.Slerp(Vector3.UnitX, -Vector3.UnitX, 0.5f);
            Assert.Equal(1.0f, opposite.Length(), 4);
            Assert.Equal(0.0f, Vector3.Dot(opposite, Vector3.UnitX), 4);
        }
    }
}
