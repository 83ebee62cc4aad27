/*
 * Runs the level editor against a copy of level 0 in a temporary content folder and checks what
 * its keys do and what survives a save. Each test opens a board with Open, which prepares every
 * piece list and puts the cursor ball on the start point before handing the board to the Editor.
 * Keys are then fed through TestInput, one Editor.Update of 0.1 s per frame. Saving with F9 or
 * Save writes the level file, and TestBoards.Load reads it back so the assertions check the file
 * rather than the editor's memory. The constructor switches the game into the Editor state, and
 * Dispose puts it back to WorldSelect and removes the temporary content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SceneEditor;
using Xunit;
using PT = WindowsGame1.Pieces.PieceType;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// The level editor on a board read from a copy of a shipped level in a temp folder (the game's
    /// content root points there), driven one frame per Update with the keys held in that frame.
    /// </summary>
    [Collection("Game")]
    public class EditorTests : IDisposable
    {
        readonly MainGame mGame;
        readonly TempContent mContent;
        /// <summary>
        /// Each Run or Tap frame calls mEditor.Update(0.1f) with the keys held in that frame.
        /// </summary>
        readonly TestInput mInput;
        readonly Editor mEditor = new Editor();

        public EditorTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            // TempContent points the game's content root at a temporary folder, so saves never
            // touch the shipped level files.
            mContent = new TempContent(mGame);
            File.Copy(Path.Combine("Content", "leveldata", "gamelevel0.dat"), mContent.LevelFile(0));
            mInput = new TestInput(() => mEditor.Update(0.1f));
            mGame.mGameState = mGame.mPrevGameState = MainGame.GameState.Editor;
            // Starts from a frame with no key held, so no key from an earlier test counts as still
            // down.
            TestInput.Hold();
        }

        public void Dispose()
        {
            // Releases every key and restores the front-end state, so the next test in the shared
            // "Game" collection starts clean.
            TestInput.Hold();
            mGame.mGameState = mGame.mPrevGameState = MainGame.GameState.WorldSelect;
            mContent.Dispose();
        }

        /// <summary>
        /// The board as the editor's SetupBoard leaves it: unit scale, every list set up, the
        /// cursor ball on the start point.
        /// </summary>
        GameBoard Open(int levelNo)
        {
            // A level that has no file yet opens as an empty GameBoard, which the last test uses
            // for level 3.
            GameBoard board = TestBoards.Setup(File.Exists(mContent.LevelFile(levelNo)) ? TestBoards.Load(mGame, levelNo) : new GameBoard(), mGame, levelNo);
            // Pieces in all four lists get Setup and their collision, because the editor selects
            // pieces through collision and a piece without it could not be picked under the
            // cursor.
            foreach (Pieces piece in board.mArbitraryObjects.Concat(board.mArbitraryObjectsSPOnly).Concat(board.mArbitraryObjectsMPOnly).Concat(board.mArbitraryObjectsHardOnly))
            {
                piece.Setup(mGame, board);
                piece.SetupPieceCollision();
            }
            Ball ball = board.GetBallAtIndex(0);
            Pieces start = board.mArbitraryObjects.FirstOrDefault(p => p.mPieceType == PT.PlayerStartPoint);
            // If there is no start point, the cursor falls back to Vector3.UnitY facing
            // Vector3.UnitZ.
            ball.mPlayerPosition = start != null ? start.mPos : Vector3.UnitY;
            ball.mPlayerRotation = ball.mPlayerCameraRotation = start != null ? start.mRot : Vector3.UnitZ;
            // A zero move applies the new position and rotation to the cursor without shifting it.
            ball.MoveSceneEditor(0, 0, 0);
            mGame.mLevelNo = levelNo;
            mEditor.SetGameBoard(mGame, board);
            return board;
        }

        [Fact]
        public void ACrystalPlacedInTheSinglePlayerListIsSavedAndLoadsBackThere()
        {
            GameBoard board = Open(0);
            int numAll = board.mArbitraryObjects.Count;
            int numCurves = board.mCurvedSpheres.mCurvedLines.Count;
            // Moves the cursor three steps, so the crystal lands away from any piece already in
            // the level.
            mInput.Tap(Keys.Right, 3);
            Vector3 cursor = board.GetBallAtIndex(0).mPlayerPosition;

            // Tab switches which list new pieces go into; the load below shows it chose the
            // single-player list.
            mInput.Tap(Keys.Tab);
            // E steps through Pieces.mPlaceInfo, so pressing it as many times as the crystal's
            // index selects Crystal_Blue.
            mInput.Tap(Keys.E, Array.FindIndex(Pieces.mPlaceInfo, p => p.mType == PT.Crystal_Blue));
            mInput.Tap(Keys.Space);
            mInput.Tap(Keys.F9);

            GameBoard loaded = TestBoards.Load(mGame, 0);
            Pieces crystal = Assert.Single(loaded.mArbitraryObjectsSPOnly);
            Assert.Equal(PT.Crystal_Blue, crystal.mPieceType);
            Assert.True((crystal.mPos - cursor).Length() < 0.0001f);
            // The shared list and the curve count must be unchanged, so placing into one list
            // touches no other data.
            Assert.Equal(numAll, loaded.mArbitraryObjects.Count);
            Assert.Empty(loaded.mArbitraryObjectsMPOnly);
            Assert.Equal(numCurves, loaded.mCurvedSpheres.mCurvedLines.Count);
        }

        [Fact]
        public void ThePieceUnderTheCursorIsDeletedAndStaysDeletedAfterSaving()
        {
            GameBoard board = Open(0);
            Pieces crystal = board.mArbitraryObjects.First(p => p.mPieceType == PT.Crystal_Blue);
            int numCrystals = board.mArbitraryObjects.Count(p => p.mPieceType == PT.Crystal_Blue);
            // Puts the cursor exactly on one crystal so that it is the piece under the cursor.
            board.GetBallAtIndex(0).mPlayerPosition = crystal.mPos;

            // One idle frame lets the editor select the piece under the cursor before Back deletes
            // it.
            mInput.Run(1);
            Assert.Same(crystal, mEditor.mSelected);
            mInput.Tap(Keys.Back);
            mInput.Tap(Keys.F9);

            List<Pieces> loaded = TestBoards.Load(mGame, 0).mArbitraryObjects;
            Assert.Equal(numCrystals - 1, loaded.Count(p => p.mPieceType == PT.Crystal_Blue));
            // Checks by position as well as by count, so deleting some other crystal instead would
            // fail.
            Assert.DoesNotContain(loaded, p => (p.mPos - crystal.mPos).Length() < 0.0001f);
        }

        [Fact]
        public void HoldingMCarriesTheSelectedPieceAndRTurnsIt()
        {
            GameBoard board = Open(0);
            Pieces exit = board.mArbitraryObjects.Single(p => p.mPieceType == PT.EndPoint);
            board.GetBallAtIndex(0).mPlayerPosition = exit.mPos;
            mInput.Run(1);
            Vector3 rot = exit.mRot;

            // Two frames with M and Up held carry the selected exit along with the cursor; the
            // empty frame after lets go of M.
            mInput.Run(1, Keys.M, Keys.Up);
            mInput.Run(1, Keys.M, Keys.Up);
            mInput.Run(1);
            mInput.Tap(Keys.R);

            Vector3 pos = board.GetBallAtIndex(0).mPlayerPosition;
            Assert.Equal(pos, exit.mPos);
            Assert.Same(exit, mEditor.mSelected);
            // After R, the exit's rotation is perpendicular to the cursor position vector, to four
            // decimal places.
            Assert.Equal(0.0f, Vector3.Dot(exit.mRot, pos), 4);
            // The exit's collision lines must move with it, each within 0.1 of the new position.
            Assert.True(exit.mLineCollisions.All(l => (l.mPos - pos).Length() < 0.1f));
            mInput.Tap(Keys.F9);
            Pieces saved = TestBoards.Load(mGame, 0).mArbitraryObjects.Single(p => p.mPieceType == PT.EndPoint);
            Assert.True((saved.mPos - pos).Length() < 0.0001f);
            Assert.True((saved.mRot - exit.mRot).Length() < 0.0001f);
            // The saved rotation must differ from the starting one, so R really turned the piece.
            Assert.NotEqual(rot, saved.mRot);
        }

        [Fact]
        public void LevelKeysStepTheLevelWithinTheTableAndEscapeReturnsToTheWorldSelect()
        {
            Open(0);
            // PageDown on level 0 stays on 0, because the level number never goes below the start
            // of the table.
            mInput.Tap(Keys.PageDown);
            Assert.Equal(0, mGame.mLevelNo);
            mInput.Tap(Keys.PageUp);
            Assert.Equal(1, mGame.mLevelNo);

            // The highest level number is one less than the second dimension of
            // LevelTunables.sLevelInfo; PageUp there stays put.
            int last = LevelTunables.sLevelInfo.GetLength(1) - 1;
            mGame.mLevelNo = last;
            mInput.Tap(Keys.PageUp);
            Assert.Equal(last, mGame.mLevelNo);

            mInput.Tap(Keys.Escape);
            // Escape leaves the editor through WorldSelectFromLevelDone.
            Assert.Equal(MainGame.GameState.WorldSelectFromLevelDone, mGame.mGameState);
        }

        [Fact]
        public void ArrowsMoveTheCursorTowardsTheTopAndRightOfTheScreenAndBracketsTurnIt()
        {
            GameBoard board = Open(0);
            Ball ball = board.GetBallAtIndex(0);
            // The camera's up is the ball's camera up and its right the camera rotation (see
            // GameBoard.GetLookFromPosition).
            Vector3 up = ball.GetUpCameraVector();
            Vector3 right = ball.mPlayerCameraRotation;
            Vector3 pos = ball.mPlayerPosition;

            mInput.Run(1, Keys.Up);
            Assert.True(Vector3.Dot(ball.mPlayerPosition - pos, up) > 0.03f);
            // Up moves the cursor by more than 0.03 along the camera's up and by nothing sideways,
            // to three decimal places.
            Assert.Equal(0.0f, Vector3.Dot(ball.mPlayerPosition - pos, right), 3);

            pos = ball.mPlayerPosition;
            right = ball.mPlayerCameraRotation;
            mInput.Run(1, Keys.Right);
            Assert.True(Vector3.Dot(ball.mPlayerPosition - pos, right) > 0.03f);

            // [ turns the view to the left: the heading swings towards the old left.
            right = ball.mPlayerCameraRotation;
            mInput.Run(1, Keys.OemOpenBrackets);
            Assert.True(Vector3.Dot(ball.GetUpCameraVector(), -right) > 0.1f);
        }

        [Fact]
        public void SaveKeepsCurvesAndTrailingBytesRestoresTypesAndHeightsAndStartsANewFile()
        {
            // Three extra bytes appended to the file must survive a save unchanged, even though
            // loading does not read them.
            byte[] original = File.ReadAllBytes(mContent.LevelFile(0)).Concat(new byte[] { 7, 8, 9 }).ToArray();
            File.WriteAllBytes(mContent.LevelFile(0), original);
            GameBoard board = Open(0);
            mEditor.Save();
            Assert.Equal(original, File.ReadAllBytes(mContent.LevelFile(0)));

            Pieces raised = board.mArbitraryObjects[0];
            Vector3 pos = raised.mPos;
            // A raised height must be saved and loaded back, while Save leaves the piece's
            // position as it was.
            raised.mHeight = 0.2f;
            // Stored types below 101 load 100 higher, so they are written back 100 lower.
            board.mArbitraryObjects[1].mPieceType = (PT)150;
            mEditor.Save();
            Assert.Equal(pos, raised.mPos);
            GameBoard loaded = TestBoards.Load(mGame, 0);
            Assert.Equal(0.2f, loaded.mArbitraryObjects[0].mHeight, 4);
            Assert.Equal((PT)150, loaded.mArbitraryObjects[1].mPieceType);
            Assert.Equal(original.Skip(original.Length - 3), File.ReadAllBytes(mContent.LevelFile(0)).Skip(original.Length - 3));

            // A level with no file yet: no curves, the four lists and no render pieces.
            Open(3);
            // List number 3 is the hard-only list, as the single piece loaded back from level 3
            // shows.
            mEditor.mListNo = 3;
            mEditor.PlacePiece(PT.Crystal_Red, Vector3.UnitY, Vector3.UnitZ);
            mEditor.Save();
            // Counting the parts gives 4 + 16 + 28 + 4 = 52 bytes for a new file holding one
            // piece; an extra piece or a curve would change the length.
            Assert.Equal(4 + 4 * 4 + 28 + 4, File.ReadAllBytes(mContent.LevelFile(3)).Length);
            loaded = TestBoards.Load(mGame, 3);
            Assert.Empty(loaded.mCurvedSpheres.mCurvedLines);
            Assert.Equal(PT.Crystal_Red, Assert.Single(loaded.mArbitraryObjectsHardOnly).mPieceType);
        }

        [Fact]
        public void SceneObjectsAreSharedByDirectoryAndNameAndTheirAnimationsKeepTime()
        {
            SceneEditor.Elements.Object obj = ObjectManager.GetObjectInstance("props", "lamp");
            // Objects are cached by directory and name: the same pair gives the same instance, and
            // another directory gives a new one.
            Assert.Same(obj, ObjectManager.GetObjectInstance("props", "lamp"));
            Assert.NotSame(obj, ObjectManager.GetObjectInstance("plants", "lamp"));

            SceneEditor.Elements.AnimInstance anim = ObjectManager.CreateAnimationInstance(obj, "idle");
            Assert.True(anim.mMainAnimProgress.mPlaying);
            ObjectManager.SetAnimAbsoluteTime(obj, ref anim, 2.0f);
            ObjectManager.UpdateAnim(obj, ref anim, 0.5f);
            // Setting absolute time 2.0 and then updating by 0.5 leaves the animation at 2.5, so
            // the update adds to the time instead of replacing it.
            Assert.Equal(2.5f, anim.mMainAnimProgress.mTime);
            Assert.Equal(Matrix.Identity, ObjectManager.GetSceneCameraMatrix(anim));
            // Empties the object cache, so later tests do not share these instances.
            ObjectManager.ClearList();
        }
    }
}
