/*
 * Keeps per-player light state for gem and bomb flashes and owns one Light object per player.
 * Other code writes the timers, colours and positions in the public arrays. Update counts every
 * timer down toward zero. While the debug light is enabled, Update also moves player one's light
 * from pad one. Initialize must run before GetLight returns anything but null.
 */
using System;
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    static class LightManager
    {
        public const int kNumGemLights = 4;

        public static int[] mGemIdx = new int[MainGame.kMaxPlayers];
        /// <summary>
        /// Indexed [player, gem slot]. Update lowers each entry by the frame time and stops at
        /// zero, so zero means the flash is over.
        /// </summary>
        public static float[,] mGemTimer = new float[MainGame.kMaxPlayers, kNumGemLights];
        public static Vector3[,] mGemColor = new Vector3[MainGame.kMaxPlayers, kNumGemLights];
        public static Vector3[,] mGemPos = new Vector3[MainGame.kMaxPlayers, kNumGemLights];

        /// <summary>
        /// Per-player bomb light timers, counted down and clamped at zero in the same way as the
        /// gem timers.
        /// </summary>
        public static float[] mBombPlayerLight = new float[MainGame.kMaxPlayers];
        public static Vector3[] mBombPlayerPos = new Vector3[MainGame.kMaxPlayers];
        public static float mBombEnemyLight;
        public static Vector3 mBombEnemyPos;

        /// <summary>
        /// Holds null until Initialize creates one Light per player.
        /// </summary>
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

        /// <summary>
        /// Fades the gem and bomb lights out over their timers. While the debug light is on, pad
        /// one moves player one's light: the left stick across the view, the triggers toward or
        /// away from its target.
        /// </summary>
        public static void Update(float time)
        {
            for (int n = 0; n < MainGame.kMaxPlayers; n++)
            {
                for (int i = 0; i < kNumGemLights; i++)
                {
                    mGemTimer[n, i] = Math.Max(0.0f, mGemTimer[n, i] - time);
                }
                mBombPlayerLight[n] = Math.Max(0.0f, mBombPlayerLight[n] - time);
            }
            mBombEnemyLight = Math.Max(0.0f, mBombEnemyLight - time);

            if (sDebugLightEnabled)
            {
                Light light = sLights[0];
                Input.InputData input = Input.GetInput(0);
                // Builds the light's own basis: forward toward its target, and side as forward
                // crossed with its Up.
                Vector3 forward = Vector3.Normalize(light.LookTarget - light.Position);
                Vector3 side = Vector3.Normalize(Vector3.Cross(forward, light.Up));
                // For example, a full right trigger with the left trigger released gives +1 along
                // forward, so the light moves 1 unit per second toward its target.
                Vector3 move = side * input.mLStick.X + light.Up * input.mLStick.Y + forward * (input.mRTButton - input.mLTButton);
                light.Position += move * time;
            }
        }

        public static void EnableDebugLight(bool enable)
        {
            sDebugLightEnabled = enable;
        }
    }
}
