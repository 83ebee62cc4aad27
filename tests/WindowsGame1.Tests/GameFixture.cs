using System;
using Xunit;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// One MainGame for the whole test run: MonoGame keeps a single game per process. Tests that need it join the
    /// "Game" collection and take the fixture in their constructor.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly MainGame mGame;

        public GameFixture()
        {
            mGame = new MainGame();
        }

        public void Dispose()
        {
            mGame.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
