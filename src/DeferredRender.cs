using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    public static class DeferredRender
    {
        public enum DrawState
        {
            Normal,
            Both,
            ParallelWorldOnly,
            NonParallelWorldOnly,
        }

        /// <summary>
        /// Length of the vertex light arrays; the model effects' arrays must have the same length.
        /// </summary>
        public const int kMaxVertexLights = 16;

        public static DrawState mDrawState = DrawState.Normal;
        public static DrawState mDrawStateRender = DrawState.Normal;

        public static bool[] mAtHeight = new bool[MainGame.kMaxPlayers];
        public static int[] mLevelNo = new int[MainGame.kMaxPlayers];
        public static int[] mLevelNo2 = new int[MainGame.kMaxPlayers];

        public static Matrix[] mViewMatrix = new Matrix[MainGame.kMaxPlayers];
        public static Matrix[] mProjectionMatrix = new Matrix[MainGame.kMaxPlayers];

        public static int mNumLights;
        public static float[] mLightShineLength = new float[MainGame.kMaxLights];
        public static float[] mLightShineLengthInner = new float[MainGame.kMaxLights];
        public static Vector3[] mLightPosition = new Vector3[MainGame.kMaxLights];
        public static Vector3[] mLightColor = new Vector3[MainGame.kMaxLights];

        public static int mNumVertexLights;
        public static float[] mVertexLightShineLength = new float[kMaxVertexLights];
        public static float[] mVertexLightShineLengthInner = new float[kMaxVertexLights];
        public static Vector3[] mVertexLightPosition = new Vector3[kMaxVertexLights];
        public static Vector3[] mVertexLightColor = new Vector3[kMaxVertexLights];

        public static void Initialize(GraphicsDevice device, GraphicsDeviceManager graphics, MainGame game)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public static void UnInitialize()
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public static Render.DeferredRenderInfo GetRenderObject()
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public static void SetRenderObject(Render.DeferredRenderInfo info)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public static void AddProceduralObject(ArtManager.CustomGenerateObject obj, float alpha, bool castShadow, bool glow, int floorFadeSet, bool character, int levelNo)
        {
            AddProceduralObject(obj, alpha, castShadow, glow, floorFadeSet, character, levelNo, true, true, false, Vector3.Zero);
        }

        public static void AddProceduralObject(ArtManager.CustomGenerateObject obj, float alpha, bool castShadow, bool glow, int floorFadeSet, bool character, int levelNo,
                                               bool cullingEnabled, bool flag9, bool visibilityCheck, Vector3 normal)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public static void TransferToDeferredRenderer(float time, int numViews, bool worldSelectView, bool editorView, float[] playerFade, float globalFade, Vector3[] cameraDirections)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }

        public static void Render(bool worldSelectView)
        {
            throw new NotImplementedException("Deferred renderer, lights and particles");
        }
    }
}
