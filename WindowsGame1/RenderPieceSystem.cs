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
        // Effects are kept in fixed rings: a new one overwrites the oldest, so a board that adds
        // lights every frame never grows its lists.
        const int kMaxLightParticles = 64;
        const int kMaxCritterParticles = 32;
        const int kMaxForceFields = 16;
        const int kMaxTrailParticles = 64;

        struct LightParticle
        {
            public Vector3 mPos;
            public float mSize;
        }

        struct CritterParticle
        {
            public Vector3[] mPositions;
            public float mSize;
        }

        struct ForceField
        {
            public Pieces mPiece;
            public Ball mBall;
            public float mTime;
            public float mScale;
        }

        struct TrailParticle
        {
            public Vector3 mPos;
            public Vector3 mSide;
            public Vector3 mForward;
            public float mRadius;
            public Color mColor;
        }

        static MainGame sGame;

        public List<RenderPieces> mRenderPieces = new List<RenderPieces>();

        GameBoard mGameBoard;

        LightParticle[] mLightParticles = new LightParticle[kMaxLightParticles];
        CritterParticle[] mCritterParticles = new CritterParticle[kMaxCritterParticles];
        ForceField[] mForceFields = new ForceField[kMaxForceFields];
        TrailParticle[,] mTrailParticles = new TrailParticle[MainGame.kMaxPlayers, kMaxTrailParticles];
        int mNextLightParticle;
        int mNextCritterParticle;
        int mNextForceField;
        int[] mNextTrailParticle = new int[MainGame.kMaxPlayers];

        public static void Initialize(MainGame game)
        {
            sGame = game;
        }

        public void SetGameBoard(GameBoard board)
        {
            mGameBoard = board;
            mRenderPieces = new List<RenderPieces>();
            Array.Clear(mLightParticles, 0, mLightParticles.Length);
            Array.Clear(mCritterParticles, 0, mCritterParticles.Length);
            Array.Clear(mForceFields, 0, mForceFields.Length);
            Array.Clear(mTrailParticles, 0, mTrailParticles.Length);
            Array.Clear(mNextTrailParticle, 0, mNextTrailParticle.Length);
            mNextLightParticle = 0;
            mNextCritterParticle = 0;
            mNextForceField = 0;
        }

        /// <summary>
        /// Fits every render piece to the terrain and builds its matrix. The level number seeds
        /// the random sizes, so a level's props look the same on every load.
        /// </summary>
        public void GenerateDrawData(int levelNo)
        {
            Random rand = new Random(levelNo);
            foreach (RenderPieces piece in mRenderPieces)
            {
                piece.RayCast(ref rand);
            }
        }

        public void AddLightParticle(Vector3 pos, float size)
        {
            LightParticle light = new LightParticle();
            light.mPos = pos;
            light.mSize = size;
            mLightParticles[mNextLightParticle] = light;
            mNextLightParticle = (mNextLightParticle + 1) % kMaxLightParticles;
        }

        /// <summary>
        /// The positions are copied, because the caller fills the same array again every frame.
        /// </summary>
        public void AddCritterParticle(Vector3[] positions, float size)
        {
            CritterParticle critter = new CritterParticle();
            critter.mPositions = (Vector3[])positions.Clone();
            critter.mSize = size;
            mCritterParticles[mNextCritterParticle] = critter;
            mNextCritterParticle = (mNextCritterParticle + 1) % kMaxCritterParticles;
        }

        /// <summary>
        /// A force field surrounds either a piece or a ball for time seconds; scale is its size in
        /// ball radii.
        /// </summary>
        public void AddForceField(Pieces piece, Ball ball, float time, float scale)
        {
            ForceField field = new ForceField();
            field.mPiece = piece;
            field.mBall = ball;
            field.mTime = time;
            field.mScale = scale;
            mForceFields[mNextForceField] = field;
            mNextForceField = (mNextForceField + 1) % kMaxForceFields;
        }

        public void AddTrailParticle(int playerNo, Vector3 pos, Vector3 side, Vector3 forward, float radius, Color color)
        {
            TrailParticle trail = new TrailParticle();
            trail.mPos = pos;
            trail.mSide = side;
            trail.mForward = forward;
            trail.mRadius = radius;
            trail.mColor = color;
            mTrailParticles[playerNo, mNextTrailParticle[playerNo]] = trail;
            mNextTrailParticle[playerNo] = (mNextTrailParticle[playerNo] + 1) % kMaxTrailParticles;
        }
    }
}
