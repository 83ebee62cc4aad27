/*
 * Declares the GameBoard state that the partial class's other parts share: per-player arrays sized
 * by MainGame.kMaxPlayers for camera, HUD, NIS and checkpoint data, fixed-size tables for doors,
 * section hiders, floating numbers and bubble strings, and nested data types for collision areas,
 * splines, moving walls and checkpoint snapshots. The constructor body is empty, so every field
 * gets its starting value from its initializer. A new board therefore starts with zeroed numbers,
 * false flags, null references and the few non-zero defaults written here. Arrays of one size
 * declared together act as parallel tables, one slot per player, door or hider, so their lengths
 * have to change together.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using AnimLibrary;
using System.Xml.Serialization;
using SceneEditor.Elements;
using SceneEditor.Data;

namespace WindowsGame1
{
	public partial class GameBoard
	{
        /// <summary>
        /// Each of these camera arrays holds one entry per player, indexed 0 to
        /// MainGame.kMaxPlayers - 1; a player index outside that range throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool[] mCameraBound = new bool[MainGame.kMaxPlayers];
        public bool[] mCameraRotation = new bool[MainGame.kMaxPlayers];
        public bool[] mCameraNextIgnore = new bool[MainGame.kMaxPlayers];
        public float[] mCameraBlend = new float[MainGame.kMaxPlayers];
        public float[] mCameraTransitionBlend = new float[MainGame.kMaxPlayers];
        public int[] mCameraTransitionPrevType = new int[MainGame.kMaxPlayers];
        public int[] mCameraType = new int[MainGame.kMaxPlayers];
        public float[] mCameraRotationBlend = new float[MainGame.kMaxPlayers];
        public Vector3[] mCameraRotVector = new Vector3[MainGame.kMaxPlayers];
        private float[] mDrawOverlayArrow = new float[MainGame.kMaxPlayers];
        private Vector3[] mDrawOverlayArrowIdx = new Vector3[MainGame.kMaxPlayers];
        public float[] mCameraZoom = new float[MainGame.kMaxPlayers];
        public float[] mCameraZoomValue = new float[MainGame.kMaxPlayers];
        public float[] mCameraUpBlend = new float[MainGame.kMaxPlayers];
        public float[] mCameraZoomTarget = new float[MainGame.kMaxPlayers];
        public float[] mCameraZoomOrigin = new float[MainGame.kMaxPlayers];
        public float[] mCameraZoomTransition = new float[MainGame.kMaxPlayers];
        public float[] mCameraZoomCharacterDelay = new float[MainGame.kMaxPlayers];
        /// <summary>
        /// A new enum array starts with every element at underlying value 0, so each player's clip
        /// setting begins as CameraClipValues.VeryNear, not Normal, until something assigns it.
        /// </summary>
        public CameraClipValues[] mCameraClipValues = new CameraClipValues[MainGame.kMaxPlayers];

        public float[] mCameraShake = new float[MainGame.kMaxPlayers];
        public float[] mCameraShakeCurrent = new float[MainGame.kMaxPlayers];
        public float[] mHeartFlash = new float[MainGame.kMaxPlayers];
        public float[] mCheckPointArrowTimer = new float[MainGame.kMaxPlayers];
        public Vector3[] mCheckPointArrowDir = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mCheckPointArrowPos = new Vector3[MainGame.kMaxPlayers];
        public bool[] mArrowHUDIndicator = new bool[MainGame.kMaxPlayers];
        public float mSlimeSparkTimer = 3.0f;

		public BallSystem mBallSystem = new BallSystem();
		public int mTimeRemaining = 60;
		public int mGoldMedalTime = 40;
		public int mSilverMedalTime = 20;
		public float mBallRadius = 0.02f;
		/// <summary>
		/// Underlying values run from Blue = 0 to Purple = 4, with None = 5 after the five colors,
		/// so a loop over the colors can stop when it reaches None.
		/// </summary>
		public enum CrystalTypes
		{
			Blue,
			Green,
			Red,
			Yellow,
			Purple,
			None
		};

		public enum ScoreSize
		{
			Small,
			Medium,
			Large
		};

		private RenderPieces.RenderPieceType mNISPieceType = RenderPieces.RenderPieceType.NISSequenceID1;
		private Vector3 mNISPosOrigin = Vector3.Zero;
		private Vector3 mNISCurrentPos = Vector3.Zero;
		/// <summary>
		/// Sized 5 and 8, the same lengths as CheckPointInfo.mNISSequencePlayed and
		/// mCharacterDialogPlayed, so copying between the board and a snapshot stays element for
		/// element.
		/// </summary>
		private bool[] mNISSequencePlayed = new bool[5];
		private bool[] mCharacterDialogPlayed = new bool[8];
		private Vector3[] mNISLookFromTarget = new Vector3[MainGame.kMaxPlayers];
		private Vector3[] mNISLookAtTarget = new Vector3[MainGame.kMaxPlayers];
		private Vector3[] mNISLookFromOrigin = new Vector3[MainGame.kMaxPlayers];
		private Vector3[] mNISLookAtOrigin = new Vector3[MainGame.kMaxPlayers];
		private Vector3[] mNISLookFromPrev = new Vector3[MainGame.kMaxPlayers];
		private Vector3[] mNISLookAtPrev = new Vector3[MainGame.kMaxPlayers];
        public int mPrevMusicIntensity = -1;
        /// <summary>
        /// Static tables shared by every GameBoard. mPlaceCol and mPlaceStr have four entries each
        /// and pair by position, so one index from 0 to 3 picks both a color value and a label; for
        /// example, index 1 gives "2nd".
        /// </summary>
        static uint[] mPlaceCol = new uint[] { 0xFF00FFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFF0000FF };
        static String[] mPlaceStr = new String[] { "1st", "2nd", "3rd", "4th" };

        public int[] mLastBossTrigger = new int[MainGame.kMaxPlayers];
        /// <summary>
        /// These fields are public, static and writable, so changing any of these scale values
        /// affects every GameBoard instance at once.
        /// </summary>
        public static float mCamFastFromUpScale = 1.25f;
        public static float mCamFastFromPosScale = 1.15f;
        public static float mCamFastFromScalePost = 0.2f;
        public static float mCamFastAtUpScale = -0.7f;

        private int[] mDebugCheckPointIndex = new int[MainGame.kMaxPlayers];
        public Vector3[] mBossNISLookFromOrigin = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mBossNISLookAtOrigin = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mBossNISLookUpOrigin = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mBossNISLookFrom = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mBossNISLookAt = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mBossNISLookUp = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mBossNISLookFromTarget = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mBossNISLookAtTarget = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mBossNISLookUpTarget = new Vector3[MainGame.kMaxPlayers];

        public bool[] mRaceModePreLineHit = new bool[MainGame.kMaxPlayers];
        public float[] mEnviroEffectTarget = new float[MainGame.kMaxPlayers];
        public float[] mEnviroEffectValue = new float[MainGame.kMaxPlayers];

        private bool mDebugClickPressed = true;
		/// <summary>
		/// The floating-number arrays form one 20-slot table: slot i is described by entry i of
		/// each array, so all of them must keep the same length.
		/// </summary>
		public float[] mFloatingNumberTimer = new float[20];
		public float[] mFloatingNumberSize = new float[20];
		public int[] mFloatingNumberPlayerNo = new int[20];
		public int[] mFloatingNumberValue = new int[20];
        public Vector3[] mFloatingNumberPosition = new Vector3[20];
        public float[] mFloatingNumberScreenTimer = new float[20];
        public Vector2[] mFloatingNumberScreenPosition = new Vector2[20];
        public int[] mFloatingNumberScreenValue = new int[20];
        public float[] mFloatingNumberScreenCross = new float[20];
        public bool[] mSmallBallSpawn = new bool[MainGame.kMaxPlayers];
        public bool[] mLargeBallSpawn = new bool[MainGame.kMaxPlayers];
        public bool[] mFlameSpawn = new bool[MainGame.kMaxPlayers];
        public Vector3[] mTransportEndPosition = new Vector3[MainGame.kMaxPlayers];
        /// <summary>
        /// Indexed [i, player] with i from 0 to 4; CheckPointInfo.mFloorFadeTarget holds the same
        /// five entries for a single player.
        /// </summary>
        public float[,] mFloorFadeTarget = new float[5, MainGame.kMaxPlayers];
        public float[,] mFloorFadeValue = new float[5, MainGame.kMaxPlayers];
        public bool[] mModel1Disappear = new bool[MainGame.kMaxPlayers];
        public bool[] mModel2Disappear = new bool[MainGame.kMaxPlayers];
        public float[] mModel1DisappearValue = new float[MainGame.kMaxPlayers];
        public float[] mModel2DisappearValue = new float[MainGame.kMaxPlayers];
        public bool[] mTutorialShown = new bool[4];
        
        public bool[] mPortalHUDOn = new bool[MainGame.kMaxPlayers];
        public float[] mPortalHUDTimer = new float[MainGame.kMaxPlayers];
        public int[] mPortalHUDNo = new int[MainGame.kMaxPlayers];
        public float[] mParallelTimerWarningTimer = new float[MainGame.kMaxPlayers];
        public int[] mParallelWarningTime = new int[MainGame.kMaxPlayers];

        public Pieces[] mCheckpoint = new Pieces[MainGame.kMaxPlayers];
        public Vector3[] mCheckpointRot = new Vector3[MainGame.kMaxPlayers];
        public float[] mCheckpointCamRot = new float[MainGame.kMaxPlayers];
        public int[] mCheckpointMPNo = new int[MainGame.kMaxPlayers];
        public float[] mCheckpointMPTimer = new float[MainGame.kMaxPlayers];
        public Vector3 mCenterPos = new Vector3(0, 0, 0);
        public float mPieceAlpha = 1.0f;
        /// <summary>
        /// Matrix is a struct, so new entries are all-zero matrices rather than identity matrices;
        /// each must be set before it is used as a transform.
        /// </summary>
        public Matrix[] mRotateMatrixOrbInner = new Matrix[10];
        public float[] mGlowOrbInner = new float[10];

        /// <summary>
        /// The array holds five list references that all start null; each list must be created
        /// before anything is added to it or iterated over it.
        /// </summary>
        public List<Pieces>[] mArbitrarySpawnObjects = new List<Pieces>[5];
        /// <summary>
        /// The section-hider arrays all have 100 slots and pair by index; the buffers and the B
        /// point lists are null in every slot until they are assigned.
        /// </summary>
        public int[] mLevelSectionHidersDisplayMode = new int[100];
        public float[] mLevelSectionHidersDisplayModeTransition = new float[100];
        public VertexBuffer[] mSectionHiderVertBuffer = new VertexBuffer[100];
        public IndexBuffer[] mSectionHiderIndexBuffer = new IndexBuffer[100];
        public List<Vector3>[] mLevelSectionHidersB = new List<Vector3>[100];
        public VertexBuffer[] mSectionHiderVertBufferB = new VertexBuffer[100];
        public IndexBuffer[] mSectionHiderIndexBufferB = new IndexBuffer[100];
        public Vector3[] mSectionHiderPos0 = new Vector3[100];
        public Vector3[] mSectionHiderPos1 = new Vector3[100];
        public Pieces.PieceType[] mSectionHiderPieceType = new Pieces.PieceType[100];
        /// <summary>
        /// Both arrays are 16 slots long; the indices start at 0 and the piece references start
        /// null.
        /// </summary>
        public int[] mPuzzleShufflePieceIdx = new int[16];
        public Pieces[] mPuzzleShufflePieces = new Pieces[16];
        public float mCritterDialogTimer = 1.0f;
        public int[] mNumCrystalsCollectedPlayer = new int[MainGame.kMaxPlayers]; 
        /// <summary>
        /// Five entries, the same count as the CrystalTypes values ahead of None; the explicit
        /// initializer gives the same zeros that a plain new int[5] would.
        /// </summary>
        private int[] mTotalNumCrystals = new int[5] { 0, 0, 0, 0, 0 };
        
        /// <summary>
        /// The six door arrays here and mDoorDisplayValues below all have 10 slots, so any door
        /// index used with them must stay below 10.
        /// </summary>
        private bool[] mDoorsOpened = new bool[10];
        private bool[] mDoorsProcessed = new bool[10];
        private float[] mDoorOpenedTimer = new float[10];
        private float[] mDoorsDelayTimer = new float[10];
        private int[] mDoorNumLeft = new int[10];
        private int[] mDoorRequestCritters = new int[10];
        /// <summary>
        /// Indexed [0 or 1, player].
        /// </summary>
        private float[,] mRotateHistory = new float[2, MainGame.kMaxPlayers];
        public ArtManager.LevelGenerate mProceduralArt = new ArtManager.LevelGenerate();
        public RenderPieceSystem mRenderPieceSystem = new RenderPieceSystem();

        public int mCollisionSubDivide = 10;

		/// <summary>
		/// Snapshot of board and player state for a checkpoint. Only mFloorFadeTarget,
		/// mNISSequencePlayed and mCharacterDialogPlayed are allocated here; every other array and
		/// list field stays null until it is assigned. Assigning one of the board's arrays to a
		/// field shares that array rather than copying it, so later changes on the board also show
		/// up in the snapshot.
		/// </summary>
		public class CheckPointInfo
		{
			public int mLevelNo;
			public Pieces mCheckpointPiece;
			public bool mArrowIndicator;
            public Vector3 mPlayerRotation;
            public float mCamRotation;
			public bool mGreenKeyGet;
			public bool mRedKeyGet;
            public bool mBlueKeyGet;
            public bool mSmallBallSpawn;
            public bool mLargeBallSpawn;
            public bool mFlameSpawn;
            public int mLastBossTrigger;
            public float mTotalScore;
            public float mScoreP1;
            public float mScoreP2;
            public float[] mFloorFadeTarget = new float[5];
            public int[] mCrystalsCollected;
            public int[] mNumCritters;
            public int[] mNumEmptyCritters;
            public int[] mNumFoodCollected;
            public bool[] mNISSequencePlayed = new bool[5];
            public bool[] mCharacterDialogPlayed = new bool[8];
            public bool[] mPlayerFire;
            public bool[] mDoorsProcessed;
            public bool[] mSpawnObjects;
            public float mCameraZoom;
            public float mEnviroFXTarget;
            public bool mSnowTrailEnable;
            public CameraClipValues mCameraClip;
            public int mCritterCongregateNo;
            public int mRollerJrScoreNo;
            public int mRollerSrScoreNo;
            public List<Pieces.PieceType> mPieceTypes;
            public List<int> mPieceCollsionsA;
            public List<int> mPieceCollsionsB;
            public List<int> mPieceCollsionsC;
            public List<int> mPieceCollsionsD;
            public List<int> mSpawnHeldGrabber;
            public List<int> mSpawnHeldGrabberPlayerNo;
		};

		public bool[] mInstructionsOn = new bool[MainGame.kMaxPlayers];
		/// <summary>
		/// The bubble-string tables are indexed [slot, player] with 22 slots; mBubbleStringStr and
		/// mBubbleStringText start with null in every cell.
		/// </summary>
		public bool[,] mBubbleStringsOn = new bool[22, MainGame.kMaxPlayers];
		public bool[,] mBubbleStringsArrow = new bool[22, MainGame.kMaxPlayers];

		public int[,] mBubbleStringTextures = new int[22, MainGame.kMaxPlayers];
		public float[,] mBubbleStringFade = new float[22, MainGame.kMaxPlayers];
		public Vector3[,] mBubbleStringPos = new Vector3[22, MainGame.kMaxPlayers];
		public Vector3[,] mBubbleStringOfs = new Vector3[22, MainGame.kMaxPlayers];
		public String[,] mBubbleStringStr = new String[22, MainGame.kMaxPlayers];
		public Texture2D[,] mBubbleStringText = new Texture2D[22, MainGame.kMaxPlayers];
		public Color[,] mBubbleStringColor = new Color[22, MainGame.kMaxPlayers];
		public Pieces.PieceType[] mGameInstruction = new Pieces.PieceType[MainGame.kMaxPlayers];
		public Vector3[] mGameInstructionPosition = new Vector3[MainGame.kMaxPlayers];

        /// <summary>
        /// Because this is a struct, all 10 entries of mDoorDisplayValues exist immediately with a
        /// zero average position and a point count of 0. Update entries through
        /// mDoorDisplayValues[i].field; changing a copy held in a local does not write back to the
        /// array.
        /// </summary>
        struct DoorDisplay
        {
            public Vector3 mAvgPos;
            public int mNumPoints;
        };
        private DoorDisplay[] mDoorDisplayValues = new DoorDisplay[10];

		public class AreaCollision
		{
			public List<CurvedSpheres.CurvedLine> mCurveList;
			public Vector3 mAreaCenter;
			/// <summary>
			/// Holds a squared distance, so it must be compared against squared distances; a reach
			/// of 3 units, for example, is stored as 9.
			/// </summary>
			public float mAreaDistanceSquared;
			public Pieces.PieceType mPieceType;
			public Pieces.CollisionType mCollsionType;
            public RotationList mRotationList;
		}

		public class RotationList
		{
			public Vector3 mCenterPoint;
			public float mSpeed;
			public List<CurvedSpheres.CurvedLine> mCurvedLineList;
			public Pieces.PieceType mPieceType;
			public float mRotateValue;
            public List<Vector3> mOriginalLineCollisionList;
		}

        public class HeightChangeAreaCollection
        {
            public Vector3 mAreaCenter;
            public float mAreaDistanceSquared;
            public List<HeightChangeArea> mHeightAreas;
        }

        public class HeightChangeArea
        {
            public List<Pieces.LineCollision> mCurveList;
            public Vector3 mPoint1A;
            public Vector3 mPoint1B;
            public float mPoint1Height;
            public Vector3 mPoint2A;
            public Vector3 mPoint2B;
            public float mPoint2Height;
            public float mFloorClampValue;
        }

        public class MoveVertexData
        {
            public Vector2 mDisplacePoint1;
            public Vector3 mPosition1;
            public Vector2 mDisplacePoint2;
            public Vector3 mPosition2;
        }

        public class SplineCurveDetails
        {
            public int mNumLineSegments;
            public CurvedSpheres.CurvedLine mCurveLine;
        }        

        public class SplineList
        {
            public CurvedSpheres.CurvedLine mCurvedLineList;
            public Pieces.PieceType mPieceType;
            public float mTotalLen;
            public int mNumCurves;
            public float mVelocity;
            public List<SplineCurveDetails> mCurveDetails;
        }        

        public class MoveWallList
        {
            public Vector3 mMovePoint;
            public Vector3 mAvgPoint;
            public Vector3 mInitPoint;
            public Vector3 mVelocity;
            public Vector3 mRotateVector;
            public int mCurvedLineIndex;
            public int mLineSegmentIndex;
            public float mRatio;
            public bool mDirection;
            public SplineList mSpline;
            public List<MoveVertexData> mVertexData;
            public Pieces.PieceInfo mPieceInfo;
            public List<CurvedSpheres.CurvedLine> mCurvedLineList;
            public bool mSteppedOn;
            public float mMiscTimer;
            public int mFlashing;
        }

		/// <summary>
		/// Declared from nearest to farthest, so the underlying values 0 to 4 increase with
		/// distance, and VeryNear is the default value of the type.
		/// </summary>
		public enum CameraClipValues
		{
			VeryNear,
			Near,
			SomewhatNear,
			Normal,
			Far
		};

        /// <summary>
        /// Empty: all setup comes from the field initializers above, which run before this body.
        /// </summary>
        public GameBoard()
		{
		}

        /// <summary>
        /// Because this is a struct, assigning or returning it copies all seven counters, and
        /// changes made to a copy do not reach the original.
        /// </summary>
        public struct PauseMenuStats
        {
            public int mNumGemsCollected;
            public int mTotalGems;
            public int mTimeElapsed;
            public int mNumCritters;
            public int mNumTargetToBonusStage;
            public int mNumTargetToBossUnlock;
            public int mMedalNo;
        };
	};
}
