using Microsoft.Xna.Framework;
namespace WindowsGame1
{
    public static class LevelTunables
    {
        public enum ProceduralWorldType
        {
            None,
            WaterWorld,
            LavaWorld,
            HighUpWorld,
        }

        public enum EnvironmentType
        {
            Normal,
            SnowFall,
        }

        // A value type, so that a board that has not run SetupBoard yet reads a zeroed entry.
        public struct LevelInfo
        {
            public Vector3 mCenter;
            public float mBallRadius;
            public float mCameraScale;
            public float mFallLengthScale;
            public float mGemGlowScale;
            public float mRotateSpeedScale;
            public float mParallelWorldColorScale;
            public int[] mCheckPointTimes;
            public int[] mMPCheckPointTimes;
            public int[] mScoreTargets;
            public int mCrittersToFinish;
            public int mNumMoons;
            public ProceduralWorldType mSpecialWorld;
            public EnvironmentType mEnvironmentType;
            public bool mInverted;
            public bool mParallelUniverse;
            public bool mWaterSplash;
            public bool mDebugLines;
        }

        public static LevelInfo[,] sLevelInfo;

        public static int[] sSystemRetailOrder1 = { 0, 1, 2, 4, 5, 6, 3 };
        public static int[] sSystemRetailOrder2 = { 7, 8, 9, 10, 11, 12, 20 };
        public static int[] sSystemRetailOrder3 = { 13, 14, 15, 16, 17, 18, 26 };
        public static int[] sSystemRetailOrder4 = { 19, 21, 22, 23, 25 };
        public static int[] sSystemRetailOrder5 = { 24, 27, 28, 29 };
        // The trial plays the start of the first system and ends, as every system does, with its
        // boss level; the demo critter target opens that boss.
        public static int[] sSystemDemoOrder = { 0, 1, 2, 3 };

        public static int[] sBossLevelCritterTarget = { 10, 20, 30, 40, 0 };
        public static int sDemoLevelCritterTarget = 10;

        // Bronze, silver, gold and platinum of the trial's levels 0 to 3, at ten points a crystal
        // times the combo: most of the crystals, all of them, and all of them in quick combos.
        static int[][] sTrialScoreTargets =
        {
            new int[] { 150, 250, 320, 400 },
            new int[] { 150, 250, 300, 350 },
            new int[] { 180, 400, 700, 1000 },
            new int[] { 60, 100, 130, 150 },
        };

        /// Fills sLevelInfo with one entry per moon row and level.
        public static void SetLevelInfo()
        {
            sLevelInfo = new LevelInfo[4, 50];
            for (int row = 0; row < sLevelInfo.GetLength(0); row++)
            {
                for (int levelNo = 0; levelNo < sLevelInfo.GetLength(1); levelNo++)
                {
                    LevelInfo info = new LevelInfo();
                    info.mCenter = Vector3.Zero;
                    info.mBallRadius = 0.02f;
                    info.mCameraScale = 1.0f;
                    info.mFallLengthScale = 5.0f;
                    info.mGemGlowScale = 1.0f;
                    info.mRotateSpeedScale = 1.0f;
                    info.mParallelWorldColorScale = 1.0f;
                    info.mCheckPointTimes = new int[] { 60 };
                    info.mMPCheckPointTimes = new int[] { 60 };
                    info.mScoreTargets = new int[] { 5000, 10000, 20000, 40000 };
                    if (row == 0 && levelNo < sTrialScoreTargets.Length)
                    {
                        info.mScoreTargets = sTrialScoreTargets[levelNo];
                    }
                    info.mCrittersToFinish = 0;
                    info.mNumMoons = 0;
                    info.mSpecialWorld = ProceduralWorldType.None;
                    info.mEnvironmentType = EnvironmentType.Normal;
                    if (row == 1)
                    {
                        info.mCenter = new Vector3(0.0f, 0.0f, -3.0f);
                        info.mBallRadius = 0.04f;
                    }
                    else if (row == 2)
                    {
                        info.mInverted = true;
                    }
                    // The third trial level has both moons: its critter target earns the
                    // bonus moon, and a teleport hole leads to the underground moon.
                    if (row == 0 && levelNo == 2)
                    {
                        info.mCrittersToFinish = 5;
                        info.mNumMoons = 2;
                    }
                    sLevelInfo[row, levelNo] = info;
                }
            }
        }
    }
}
