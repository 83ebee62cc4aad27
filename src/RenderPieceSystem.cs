using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace WindowsGame1
{
    /// <summary>
    /// The board's decorative render pieces and its short-lived effects (lights, trails, force fields).
    /// </summary>
    public class RenderPieceSystem
    {
        static MainGame sGame;

        public List<RenderPieces> mRenderPieces = new List<RenderPieces>();

        GameBoard mGameBoard;

        public static void Initialize(MainGame game)
        {
            sGame = game;
        }

        public void SetGameBoard(GameBoard board)
        {
            mGameBoard = board;
            mRenderPieces = new List<RenderPieces>();
        }

        public void GenerateDrawData(int levelNo)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public void AddLightParticle(Vector3 pos, float size)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public void AddCritterParticle(Vector3[] positions, float size)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public void AddForceField(Pieces piece, Ball ball, float time, float scale)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public void AddTrailParticle(int playerNo, Vector3 pos, Vector3 side, Vector3 forward, float radius, Color color)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }
    }
}
