/*
 * Plays one shipped level, picked from the system demo order, through TestLevel and checks how the
 * planet hands play to its moons. Each test starts the level fresh. It drives the ball by setting
 * its state or position directly, then runs frames until the active board or the game state
 * changes. Dispose puts back the world select and the boards the fixture had, so later tests in
 * the "Game" collection see the usual state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using PT = WindowsGame1.Pieces.PieceType;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// The trial level with moons, played as the game joins it.
    /// </summary>
    [Collection("Game")]
    public class MoonTests : IDisposable
    {
        readonly MainGame mGame;
        readonly TestLevel mLevel;

        public MoonTests(GameFixture fixture)
        {
            mGame = fixture.mGame;
            mLevel = new TestLevel(mGame);
        }

        public void Dispose()
        {
            mLevel.Dispose();
        }

        GameBoard StartLevel()
        {
            return mLevel.Start(LevelTunables.sSystemDemoOrder[2]);
        }

        static Vector3 TeleportHole(GameBoard board)
        {
            // Single throws unless the board has exactly one teleport-hole area, so both tests
            // need exactly one hole on the planet and one on the underground moon.
            return board.mAreaCollisions.Single(a => a.mPieceType == PT.TeleportHole).mAreaCenter;
        }

        [Fact]
        public void ReachingTheExitWithTheCritterTargetFliesTheBallToTheBonusMoonWhoseCrystalsEndTheLevel()
        {
            // Below the target the level ends at the exit.
            GameBoard planet = StartLevel();
            // With no critters added the ball is below the target, so reaching the exit returns to
            // the world select and the planet stays in board slot 0.
            planet.GetFirstBall().mState = Ball.BallState.EndStart;
            mLevel.Run(100, () => mGame.mGameState != MainGame.GameState.Game);
            Assert.Equal(MainGame.GameState.WorldSelectFromLevel, mGame.mGameState);
            Assert.Same(planet, mGame.mGameBoards[0]);

            planet = StartLevel();
            Ball ball = planet.GetFirstBall();
            // Adding exactly mCrittersToFinish meets the target, which sends the ball to moon 0
            // instead of ending the level.
            ball.AddCritters(planet.mLevelInfo.mCrittersToFinish, false);
            ball.mState = Ball.BallState.EndStart;
            GameBoard moon = mGame.mMoonGameBoards[0];
            mLevel.Run(400, () => mGame.mGameBoards[0] == moon && moon.GetFirstBall().mEnabled);
            Assert.Same(moon, mGame.mGameBoards[0]);
            // The game clock takes over the moon's time, compared to zero decimal places.
            Assert.Equal(moon.mTimeRemaining, mGame.mTimeRemaining, 0);

            // The bonus moon's crystals count, and once all are taken the level ends and is recorded.
            Ball moonBall = moon.GetFirstBall();
            // ToList fixes the crystal set before the loop, so running frames cannot change what
            // is being iterated.
            foreach (Pieces crystal in moon.mArbitraryObjects.Where(p => p.mPieceType == PT.Crystal_Blue).ToList())
            {
                // Placing the ball on each crystal and running two frames is enough for the pickup
                // to register.
                moonBall.mPlayerPosition = crystal.mPos;
                mLevel.Run(2);
            }
            Assert.True(moon.GetTotalCrystals() > 0);
            Assert.Equal(moon.GetTotalCrystals(), moon.GetNumCrystalsCollected());
            // The game clock kept running down while the crystals were taken.
            Assert.True(mGame.mTimeRemaining < moon.mTimeRemaining);
            mLevel.Run(300, () => mGame.mGameState == MainGame.GameState.WorldSelect);
            Assert.Equal(MainGame.GameState.WorldSelect, mGame.mGameState);
            Profile.LevelInfo record = mGame.mProfile.GetLevelInfo(mGame.mLevelNo);
            Assert.Equal(1, record.mLevelCompleted);
            // The recorded critter count is the planet's target, not anything gathered on the
            // moon.
            Assert.Equal(planet.mLevelInfo.mCrittersToFinish, record.mNumCrittersSaved);
        }

        [Fact]
        public void ATeleportHoleDropsTheBallIntoTheUndergroundMoonAndItsOwnHoleLetsItOut()
        {
            GameBoard planet = StartLevel();
            // Moon slot 1 is the underground board, and its level info must be marked inverted.
            GameBoard underground = mGame.mMoonGameBoards[1];
            Assert.True(underground.mLevelInfo.mInverted);

            planet.GetFirstBall().mPlayerPosition = TeleportHole(planet);
            mLevel.Run(2);
            Assert.Same(underground, mGame.mGameBoards[0]);
            // Only one ball is live at a time, so the planet's ball is disabled while play is
            // underground.
            Assert.False(planet.GetFirstBall().mEnabled);

            underground.GetFirstBall().mPlayerPosition = TeleportHole(underground);
            // The way back gets 20 frames rather than 2 before the planet must be active again.
            mLevel.Run(20);
            Assert.Same(planet, mGame.mGameBoards[0]);
            Assert.True(planet.GetFirstBall().mEnabled);
        }
    }
}
