/*
 * Checks the debug pages by tapping keys through TestInput, which runs one Debug.Update frame of
 * 1/60 s per step, then reading the game fields each row changes. Open closes any page, runs one
 * frame with no keys, taps a function key and checks which page opened. Because the MainGame is
 * shared by the collection, each test puts back what it changed. The ducker file test also moves
 * the working directory into a temporary tree and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// Drives the debug pages the way Debug.Update reads them: one frame per Update, with the keys held in that
    /// frame fed to MonoGame's keyboard state.
    /// </summary>
    [Collection("Game")]
    public class DebugTests
    {
        readonly MainGame mGame;
        readonly TestInput mInput;

        public DebugTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            mInput = new TestInput(() => mGame.mDebug.Update(1.0f / 60.0f));
        }

        void Open(Keys page, MainGame.DebugMenus menu)
        {
            // -1 means no page is open. The empty frame holds no key before the page key goes
            // down.
            mGame.mDebug.mDebugMenuOn = -1;
            mInput.Run(1);
            mInput.Tap(page);
            Assert.Equal((int)menu, mGame.mDebug.mDebugMenuOn);
        }

        [Fact]
        public void AudioPageSetsTheMusicIntensityOverride()
        {
            Open(Keys.F1, MainGame.DebugMenus.Audio);

            // Row 7 is "[+] Music Intensity"; once open, row 9 is "Intensity Override 0".
            mInput.Tap(Keys.Down, 7);
            mInput.Tap(Keys.Enter);
            mInput.Tap(Keys.Down, 2);
            mInput.Tap(Keys.Enter);

            Assert.Equal(0, mGame.mMusicIntensityOverride);
            // Set back because the fixture game is shared with the other tests in the collection.
            mGame.mMusicIntensityOverride = -1;
        }

        [Fact]
        public void GraphicsPageDisablesTheHud()
        {
            mGame.mDisableHUDDebug = false;
            Open(Keys.F2, MainGame.DebugMenus.Graphics);

            // Row 3 on this page turns the HUD flag on.
            mInput.Tap(Keys.Down, 3);
            mInput.Tap(Keys.Enter);

            Assert.True(mGame.mDisableHUDDebug);
            mGame.mDisableHUDDebug = false;
        }

        [Fact]
        public void GameplayPageGimmeAllGivesTheKeys()
        {
            GameBoard board = mGame.mGameBoards[0];
            board.mBlueKeyGet = board.mRedKeyGet = board.mGreenKeyGet = false;
            Open(Keys.F3, MainGame.DebugMenus.Gameplay);

            // Row 0, where the cursor sits when the page opens, gives all three keys to board 0.
            mInput.Tap(Keys.Enter);

            Assert.True(board.mBlueKeyGet && board.mRedKeyGet && board.mGreenKeyGet);
        }

        [Fact]
        public void GameplayPageLevelEditorRowEntersTheEditorOnTheSelectedLevel()
        {
            MainGame.GameState state = mGame.mGameState;
            mGame.mWorldSelect.mLevelNo = 3;
            Open(Keys.F3, MainGame.DebugMenus.Gameplay);

            // Row 9 enters the editor and takes mLevelNo from the world select's level, which is 3
            // here.
            mInput.Tap(Keys.Down, 9);
            mInput.Tap(Keys.Enter);

            Assert.Equal(MainGame.GameState.Editor, mGame.mGameState);
            Assert.Equal(3, mGame.mLevelNo);
            // The page closes, so the arrows go to the editor's cursor only.
            Assert.Equal(-1, mGame.mDebug.mDebugMenuOn);
            mGame.mGameState = state;
        }

        [Fact]
        public void DuckerPageStepsTheMediumGemTimeScalar()
        {
            float scalar = mGame.mAudioManager.mMediumGemTimeScalar;
            Open(Keys.F4, MainGame.DebugMenus.AudioDuckers);

            mInput.Tap(Keys.Down);
            // Down picks the second row and Right adds 0.05, which is checked to four places.
            mInput.Tap(Keys.Right);

            Assert.Equal(scalar + 0.05f, mGame.mAudioManager.mMediumGemTimeScalar, 4);
            mGame.mAudioManager.mMediumGemTimeScalar = scalar;
        }

        [Fact]
        public void DuckerRowChangeIsWrittenIntoTheTableFileFourFoldersUp()
        {
            // The game runs in <project>/bin/<configuration>/<framework>; here a temp tree stands in for that layout.
            string root = Path.Combine(Path.GetTempPath(), "duckers" + Guid.NewGuid().ToString("N"));
            string run = Path.Combine(root, "WindowsGame1", "bin", "Debug", "net10.0");
            Directory.CreateDirectory(run);
            string folder = Directory.GetCurrentDirectory();
            // Saved so that finally can restore this music ducker's type after the rows change it.
            AudioManager.GenericDuckers row = AudioManager.mMusicDuckers[0];
            AudioManager.DuckerType type = row.mDuckerType;
            try
            {
                Directory.SetCurrentDirectory(run);
                Open(Keys.F4, MainGame.DebugMenus.AudioDuckers);

                // Row 4 is "[+] Music"; once open, row 5 is its first sound, Barrel_Break (Short).
                mInput.Tap(Keys.Down, 4);
                mInput.Tap(Keys.Enter);
                mInput.Tap(Keys.Down);
                // Enter on row 5, then Up and Enter, leave Barrel_Break at Medium. The page then
                // writes the whole table to AudioGenerated.cs in the WindowsGame1 folder above
                // bin.
                mInput.Tap(Keys.Enter);
                mInput.Tap(Keys.Up);
                mInput.Tap(Keys.Enter);

                string table = File.ReadAllText(Path.Combine(root, "WindowsGame1", "AudioGenerated.cs"));
                Assert.Contains("public partial class AudioManager", table);
                Assert.Contains("new GenericDuckers(SoundName.Barrel_Break, DuckerType.Medium, DuckerDistanceType.Max250),", table);
            }
            finally
            {
                // The working directory goes back first so that the temporary tree can be deleted;
                // the row type and the references built from the table follow.
                Directory.SetCurrentDirectory(folder);
                row.mDuckerType = type;
                mGame.mAudioManager.UpdateDuckerReferences();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void SpeedPageListsTheRollersOfTheMainBoard()
        {
            mGame.mMainGameBoard = new GameBoard();
            // One roller with audio speed 42 on a fresh main board gives the page a single row to
            // list.
            mGame.mMainGameBoard.mArbitraryObjects.Add(new PiecesDef.LargeRoller { mPieceType = Pieces.PieceType.BigBallSpawner, mAudioSpeed = 42 });
            Open(Keys.F5, MainGame.DebugMenus.AudioSpeeds);

            mInput.Tap(Keys.Enter);

            // mStringList is private, so reflection reads the rows the page built once Enter
            // expanded it.
            List<string> rows = (List<string>)typeof(Debug).GetField("mStringList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mGame.mDebug);
            Assert.Equal(new[] { "[-] Audio Speeds", "    Big Rollers  Speed: 42" }, rows);
            mGame.mMainGameBoard = null;
        }

        [Fact]
        public void AnyPageKeyClosesTheOpenPage()
        {
            Open(Keys.F2, MainGame.DebugMenus.Graphics);
            // F5 while another page is open closes that page instead of switching to the speed
            // page.
            mInput.Tap(Keys.F5);

            Assert.Equal(-1, mGame.mDebug.mDebugMenuOn);
        }

        [Fact]
        public void ProfilerThreadSamplesTheCurrentSection()
        {
            Profiler.StartMainSection(Profiler.MainGameSection.Particles);
            // 100 ms gives the sampling thread time to record Particles before the section ends.
            Thread.Sleep(100);
            Profiler.EndMainSection();

            // sMainGameSection is private and static, so reflection reads the samples the thread
            // stored.
            Profiler.MainGameSection[] samples = (Profiler.MainGameSection[])typeof(Profiler).GetField("sMainGameSection", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Contains(Profiler.MainGameSection.Particles, samples);
        }
    }
}
