using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.Screens;
using Xunit;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// Drives the in-level dialogs the way the game does: keys go into MonoGame's keyboard state,
    /// Input maps them (Enter = A + Start, Escape = B, arrows = stick) and each dialog reads them
    /// through Dialog.UpdateCursor, one 0.05 s frame at a time.
    /// </summary>
    [Collection("Game")]
    public class DialogTests
    {
        private const float kFrame = 0.05f;

        private readonly MainGame mGame;

        public DialogTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            // Player one claims the keyboard with Enter, as on the title screen.
            TestInput.Hold(Keys.Enter);
            Input.WaitStartInput(0);
            TestInput.Hold();
        }

        /// <summary>
        /// Dialogs play FE sounds, which need the sound banks.
        /// </summary>
        private void LoadSounds()
        {
            if (mGame.mAudioManager.mAudioEngine == null)
            {
                mGame.mAudioManager.LoadContent(mGame);
            }
        }

        private void UpdateDialogues()
        {
            typeof(MainGame).GetMethod("UpdateDialogues", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mGame, new object[] { kFrame });
        }

        /// <summary>
        /// Opens the box (0.25 s), then presses each key for one frame with a released frame after
        /// it, then lets the box close.
        /// </summary>
        private static void Press(System.Action frame, params Keys[] keys)
        {
            TestInput input = new TestInput(frame);
            input.Run(6);
            foreach (Keys key in keys)
            {
                input.Tap(key);
            }
            input.Run(6);
        }

        private PauseMenuDialog OpenPauseMenu()
        {
            LoadSounds();
            mGame.mGameState = MainGame.GameState.Game;
            mGame.mPrevGameState = MainGame.GameState.Game;
            mGame.mPauseMenuDialog = new PauseMenuDialog(mGame);
            mGame.mPauseMenuDialog.Setup(false, mGame);
            return mGame.mPauseMenuDialog;
        }

        [Theory]
        [InlineData(1, PauseMenuDialog.ExitType.Restart, MainGame.GameState.GameRestartTransition)]
        [InlineData(2, PauseMenuDialog.ExitType.Exit, MainGame.GameState.WorldSelectFromLevel)]
        public void RestartAndExitInThePauseMenuDoWhatTheySay(int row, PauseMenuDialog.ExitType exitType, MainGame.GameState next)
        {
            PauseMenuDialog pause = OpenPauseMenu();
            mGame.mCheckPoints[0] = new GameBoard.CheckPointInfo();

            List<Keys> keys = new List<Keys>();
            for (int i = 0; i < row; i++)
            {
                keys.Add(Keys.Down);
            }
            keys.Add(Keys.Enter);
            Press(UpdateDialogues, keys.ToArray());

            Assert.Equal(exitType, pause.GetExitType());
            Assert.Null(mGame.mPauseMenuDialog);
            Assert.Equal(next, mGame.mGameState);
            // Both leave the checkpoint behind, so the level starts over from its start.
            Assert.Null(mGame.mCheckPoints[0]);
        }

        [Fact]
        public void BResumesWhicheverRowIsHighlighted()
        {
            PauseMenuDialog pause = OpenPauseMenu();

            // Up from Resume wraps to the last row, Exit; B still resumes.
            Press(UpdateDialogues, Keys.Up, Keys.Escape);

            Assert.Equal(2, pause.mIndex);
            Assert.Equal(PauseMenuDialog.ExitType.None, pause.GetExitType());
            Assert.Null(mGame.mPauseMenuDialog);
            Assert.Equal(MainGame.GameState.Game, mGame.mGameState);
        }

        [Fact]
        public void ATutorialTriggerOpensTheNearestTutorialOnceAndAClosesIt()
        {
            LoadSounds();
            GameBoard board = new GameBoard { mGame = mGame };
            board.mArbitraryObjects.Add(new Pieces { mPieceType = Pieces.PieceType.Tutorial5, mPos = Vector3.UnitY });
            FieldInfo tutorialField = typeof(MainGame).GetField("mTutorialDialog", BindingFlags.NonPublic | BindingFlags.Instance);

            board.TriggerTutorialDialog(Vector3.UnitY, 0, Pieces.PieceType.TriggerTutorial);
            Tutorial tutorial = (Tutorial)tutorialField.GetValue(mGame);
            Assert.NotNull(tutorial);
            Press(() => tutorial.Update(kFrame), Keys.Enter);
            Assert.True(tutorial.IsFinished());

            // Still on the trigger line after closing: the same tutorial does not open again.
            tutorialField.SetValue(mGame, null);
            board.TriggerTutorialDialog(Vector3.UnitY, 0, Pieces.PieceType.TriggerTutorial);
            Assert.Null(tutorialField.GetValue(mGame));
        }

        [Fact]
        public void TutorialCardLinesShowEachCardOncePerLevel()
        {
            GameBoard board = new GameBoard { mGame = mGame };

            board.TriggerTutorialDialog(Vector3.UnitX, 0, Pieces.PieceType.Tut_Jump_Imm);
            Assert.True(board.mTutorialOn);
            Assert.Equal(3, board.mTutorialNum);
            Assert.Equal(Pieces.PieceType.Tut_Jump_Imm, board.mGameInstruction[0]);

            // The ball closes the jump card on a jump; the line it still touches does not bring it back.
            board.mTutorialOn = false;
            board.TriggerTutorialDialog(Vector3.UnitX, 0, Pieces.PieceType.Tut_Jump_Wait);
            Assert.False(board.mTutorialOn);

            board.TriggerTutorialDialog(Vector3.UnitX, 0, Pieces.PieceType.Tut_Boost_Imm);
            Assert.Equal(1, board.mTutorialNum);
            board.TriggerTutorialDialog(Vector3.UnitX, 0, Pieces.PieceType.Tutorial_Stop);
            Assert.False(board.mTutorialOn);
        }

        [Fact]
        public void ACharacterDialogClosesOnStartAndIsNotPlayedTwice()
        {
            LoadSounds();
            GameBoard board = new GameBoard { mGame = mGame };

            board.StartPlayingDialog(5);
            InGameDialog dialog = board.mCharacterDialog;
            Assert.NotNull(dialog);
            // B does not close a character dialog; Enter (A and Start) does.
            Press(() => dialog.Update(kFrame), Keys.Escape);
            Assert.False(dialog.IsFinished());
            Press(() => dialog.Update(kFrame), Keys.Enter);
            Assert.True(dialog.IsFinished());

            board.mCharacterDialog = null;
            board.StartPlayingDialog(5);
            Assert.Null(board.mCharacterDialog);
            board.StartPlayingDialog(6);
            Assert.NotNull(board.mCharacterDialog);
        }
    }
}
