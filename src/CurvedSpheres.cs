using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace WindowsGame1
{
    /// <summary>
    /// The level's line pieces on the unit sphere, their collision data and the point-in-area tests.
    /// </summary>
    public class CurvedSpheres
    {
        public class CurvedLine
        {
            public Vector3 mFrom;
            public Vector3 mTo;
            public Pieces.PieceType mPieceType;
            public List<Pieces.LineCollision> mCollisionList;
            public int mHeightValueFrom;
            public int mHeightValueTo;
            public Vector3 mConnectFrom;
            public int tagged;
            public bool isSpecialType;
        }

        public List<CurvedLine> mCurvedLines = new List<CurvedLine>();

        /// Heights of the HeightLine kinds as fractions of the radius, indexed by mHeightValueFrom/To.
        public static float[] mHeightMapping = { 0.0f, 0.1f, 0.25f, 0.5f, 0.75f, 1.0f, 1.5f };

        GameBoard mBoard;
        int mLevelNo;

        public void Clear(int levelNo)
        {
            mCurvedLines = new List<CurvedLine>();
            mLevelNo = levelNo;
            mBoard = null;
        }

        public void Setup(GameBoard board)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public void GenerateCollisionData()
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public bool IsPointInArea(Vector3 pos, Vector3 rot, GameBoard.AreaCollision area)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public bool IsPointInList(Vector3 pos, Vector3 rot, List<CurvedLine> list)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public bool IsPointInList(Vector3 pos, Vector3 rot, GameBoard.MoveWallList wallList)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public bool IsPointInCollisionList(Vector3 pos, Vector3 rot, List<Pieces.LineCollision> list)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }

        public static Vector3 GetClosestPoint(Vector3 from, Vector3 to, Vector3 point, ref float offset)
        {
            throw new NotImplementedException("Levels: tunables, curves and level files");
        }
    }
}
