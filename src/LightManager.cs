using System;
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    static class LightManager
    {
        public const int kNumGemLights = 4;

        public static int[] mGemIdx = new int[MainGame.kMaxPlayers];
        public static float[,] mGemTimer = new float[MainGame.kMaxPlayers, kNumGemLights];
        public static Vector3[,] mGemColor = new Vector3[MainGame.kMaxPlayers, kNumGemLights];
        public static Vector3[,] mGemPos = new Vector3[MainGame.kMaxPlayers, kNumGemLights];

        public static float[] mBombPlayerLight = new float[MainGame.kMaxPlayers];
        public static Vector3[] mBombPlayerPos = new Vector3[MainGame.kMaxPlayers];
        public static float mBombEnemyLight;
        public static Vector3 mBombEnemyPos;

        static Light[] sLights = new Light[MainGame.kMaxPlayers];
        static bool sDebugLightEnabled = false;

        public static bool DebugLightEnabled
        {
            get { return sDebugLightEnabled; }
        }

        public static void Initialize()
        {
            for (int n = 0; n < MainGame.kMaxPlayers; n++)
            {
                sLights[n] = new Light();
            }
        }

        public static Light GetLight(int playerNo)
        {
            return sLights[playerNo];
        }

        public static void Update(float time)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public static void EnableDebugLight(bool enable)
        {
            sDebugLightEnabled = enable;
        }
    }
}
