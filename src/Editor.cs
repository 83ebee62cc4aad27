using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    /// <summary>
    /// In-game level editor, active while the game is in GameState.Editor.
    /// </summary>
    public class Editor
    {
        public MainGame mGame;
        public GameBoard mGameBoard;

        public Editor()
        {
        }

        public void SetGameBoard(MainGame game, GameBoard board)
        {
            mGame = game;
            mGameBoard = board;
            MainGame.sGame = game;
        }

        public void Update(float timeElapsed)
        {
            throw new NotImplementedException("Level editor");
        }

        public void DrawGrid(Render render)
        {
            throw new NotImplementedException("Level editor");
        }

        public void DrawObjectsAndMouse(Render render, GraphicsDeviceManager graphics, float mouseX, float mouseY)
        {
            throw new NotImplementedException("Level editor");
        }

        public void DrawEditorControls(GraphicsDeviceManager graphics)
        {
            throw new NotImplementedException("Level editor");
        }

        public void DrawEditorHUD(GraphicsDeviceManager graphics)
        {
            throw new NotImplementedException("Level editor");
        }
    }
}
