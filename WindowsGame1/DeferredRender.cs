/*
 * Queues one frame of draw requests from the game side and replays them per view on the render
 * side. Sprites and text go through GetRenderObject followed by SetRenderObject, which sorts each
 * entry into the scene or HUD list. Models are queued as given, and procedural objects are queued
 * with the world matrix that is current at that moment. TransferToDeferredRenderer must run
 * between a frame's queuing and its Render call: it snapshots cameras, viewports, fades, flags,
 * board floor fades and lights into static fields. Render reads only that snapshot and the render
 * queue, drawing each view's shadow map and scene into its own targets, then the HUD once over the
 * whole screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    /// <summary>
    /// Double-buffered draw queue. The game queues one frame of draws into the fill buffer,
    /// TransferToDeferredRenderer swaps it with the render buffer and takes a snapshot of the
    /// per-view state, and Render draws the transferred frame while the next one is queued.
    /// </summary>
    public static class DeferredRender
    {
        /// <summary>
        /// Entries tagged Normal or Both show in every view; ParallelWorldOnly and
        /// NonParallelWorldOnly show only in views whose parallel-world flag matches, as
        /// IsDrawStateVisible checks against mDrawStateRender.
        /// </summary>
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

        /// <summary>
        /// mDrawState is the queue-side state stamped onto new entries, while mDrawStateRender is
        /// set by Render for each view before that view is drawn.
        /// </summary>
        public static DrawState mDrawState = DrawState.Normal;
        public static DrawState mDrawStateRender = DrawState.Normal;

        public static bool[] mAtHeight = new bool[MainGame.kMaxPlayers];
        /// <summary>
        /// Per-view level filter read by IsLevelVisible; -1 in mLevelNo makes every level visible
        /// in that view.
        /// </summary>
        public static int[] mLevelNo = new int[MainGame.kMaxPlayers];
        public static int[] mLevelNo2 = new int[MainGame.kMaxPlayers];

        /// <summary>
        /// Written per view at transfer and read by Render, so they hold the cameras of the frame
        /// being drawn, not of the frame being queued.
        /// </summary>
        public static Matrix[] mViewMatrix = new Matrix[MainGame.kMaxPlayers];
        public static Matrix[] mProjectionMatrix = new Matrix[MainGame.kMaxPlayers];

        /// <summary>
        /// Only the first mNumLights entries are valid; entries past the count keep stale values
        /// from earlier frames.
        /// </summary>
        public static int mNumLights;
        public static float[] mLightShineLength = new float[MainGame.kMaxLights];
        public static float[] mLightShineLengthInner = new float[MainGame.kMaxLights];
        public static Vector3[] mLightPosition = new Vector3[MainGame.kMaxLights];
        public static Vector3[] mLightColor = new Vector3[MainGame.kMaxLights];

        /// <summary>
        /// Filled by AddVertexLight, which drops lights once kMaxVertexLights is reached.
        /// </summary>
        public static int mNumVertexLights;
        public static float[] mVertexLightShineLength = new float[kMaxVertexLights];
        public static float[] mVertexLightShineLengthInner = new float[kMaxVertexLights];
        public static Vector3[] mVertexLightPosition = new Vector3[kMaxVertexLights];
        public static Vector3[] mVertexLightColor = new Vector3[kMaxVertexLights];

        /// <summary>
        /// One queued procedural object with the world matrix that was current when it was queued.
        /// </summary>
        internal class ProceduralRenderInfo
        {
            public ArtManager.CustomGenerateObject mObject;
            /// <summary>
            /// Captured from ArtManager.GetWorld at queue time, so later changes to the art
            /// manager's world do not move an already queued object.
            /// </summary>
            public Matrix mWorld;
            public float mAlpha;
            public bool mCastShadow;
            public bool mGlow;
            /// <summary>
            /// Zero or below means no floor fade; otherwise the value minus one is the floor row in
            /// the board's fade table.
            /// </summary>
            public int mFloorFadeSet;
            public bool mCharacter;
            public int mLevelNo;
            public bool mCullingEnabled;
            public bool mSingleWinding;
            public bool mVisibilityCheck;
            /// <summary>
            /// Only read when mVisibilityCheck is set: the object is skipped in a view whose camera
            /// direction gives a negative dot product with it.
            /// </summary>
            public Vector3 mNormal;
            public DrawState mDrawState;
        }

        /// <summary>
        /// One frame of queued draws. Entries are pooled and reused every frame.
        /// </summary>
        internal class FrameQueue
        {
            /// <summary>
            /// The pool only grows; mNumPool counts the entries handed out this frame, and entries
            /// past it stay allocated for reuse. mScene and mHUD hold references into this pool.
            /// </summary>
            public List<Render.DeferredRenderInfo> mPool = new List<Render.DeferredRenderInfo>(1024);
            public int mNumPool;
            public List<Render.DeferredRenderInfo> mScene = new List<Render.DeferredRenderInfo>(1024);
            public List<Render.DeferredRenderInfo> mHUD = new List<Render.DeferredRenderInfo>(512);
            /// <summary>
            /// The list's Count is the pool size, not this frame's count; mNumProcedural is the
            /// count DrawProcedurals walks.
            /// </summary>
            public List<ProceduralRenderInfo> mProcedural = new List<ProceduralRenderInfo>(128);
            public int mNumProcedural;
            public List<ArtManager.ModelRenderInfo> mModels = new List<ArtManager.ModelRenderInfo>(256);

            public void Reset()
            {
                // Pooled entries are kept and only the counters drop to zero, so a frame of the
                // same size allocates nothing; models are not pooled here, so their list is
                // cleared.
                mNumPool = 0;
                mScene.Clear();
                mHUD.Clear();
                mNumProcedural = 0;
                mModels.Clear();
            }
        }

        /// <summary>
        /// The game queues into sFill and Render reads sRender; the transfer swaps the references
        /// instead of copying entries.
        /// </summary>
        internal static FrameQueue sFill = new FrameQueue();
        internal static FrameQueue sRender = new FrameQueue();

        static MainGame sGame;
        static GraphicsDevice sDevice;
        static GraphicsDeviceManager sGraphics;

        // InitShadowMap has just run for one view outside the editor when Initialize is called.
        static int sShadowMapViews = 1;
        /// <summary>
        /// Compared against each transfer's view count and editor flag so InitShadowMap runs only
        /// when either changes.
        /// </summary>
        static bool sShadowMapEditor = false;

        // Render-side snapshot taken at transfer.
        static int sNumViews;
        static Viewport[] sViewports = new Viewport[MainGame.kMaxPlayers];
        static Matrix[] sSkyProjection = new Matrix[MainGame.kMaxPlayers];
        static float[] sPlayerFade = new float[MainGame.kMaxPlayers];
        static Vector3[] sCameraDirections = new Vector3[MainGame.kMaxPlayers];
        static bool[] sInParallelWorld = new bool[MainGame.kMaxPlayers];
        static bool sWorldSelectView;
        static float sGlobalFade;
        static bool sShadowsEnabled;
        static bool sShadowsRendered;
        static bool sRenderLite;
        static bool sDisableHUD;
        static bool sRenderSafeZone;

        // Floor fade values of every board, keyed by the board's level number.
        const int kMaxBoards = 4;
        /// <summary>
        /// Room for the main board plus moons; boards beyond kMaxBoards are not added, and their
        /// objects get a floor fade of 1.
        /// </summary>
        static int sNumBoards;
        static int[] sBoardLevelNo = new int[kMaxBoards];
        static float[][,] sFloorFade = new float[kMaxBoards][,];

        /// <summary>
        /// Must run before anything is queued, since GetRenderObject, SetRenderObject and the
        /// transfer read sGame and sDevice.
        /// </summary>
        public static void Initialize(GraphicsDevice device, GraphicsDeviceManager graphics, MainGame game)
        {
            sGame = game;
            sDevice = device;
            sGraphics = graphics;
            mDrawState = DrawState.Normal;
            game.mRender.mAlphaFade = 1.0f;
            sShadowMapViews = 1;
            sShadowMapEditor = false;
            for (int i = 0; i < kMaxBoards; i++)
            {
                // One fade table per board slot, sized floor levels by players, allocated once so
                // AddFloorFade can copy into it every frame.
                sFloorFade[i] = new float[ArtManager.kMaxFloorLevels, MainGame.kMaxPlayers];
            }
            sFill.Reset();
            sRender.Reset();
        }

        public static void UnInitialize()
        {
            sFill.Reset();
            sRender.Reset();
            sGame = null;
            sDevice = null;
            sGraphics = null;
        }

        /// <summary>
        /// Does not advance mNumPool, so two calls without SetRenderObject between them return the
        /// same entry. Fields a previous frame may have set are reset here, and the player index
        /// and alpha fade come from the render at request time, or -1 and 1 when sGame is null.
        /// </summary>
        public static Render.DeferredRenderInfo GetRenderObject()
        {
            if (sFill.mNumPool == sFill.mPool.Count)
            {
                sFill.mPool.Add(new Render.DeferredRenderInfo());
            }
            Render.DeferredRenderInfo info = sFill.mPool[sFill.mNumPool];

            info.mPlayerNo = -1;
            info.mAlphaFade = 1.0f;
            if (sGame != null)
            {
                info.mPlayerNo = sGame.mRender.mPlayerIdx;
                info.mAlphaFade = sGame.mRender.mAlphaFade;
            }
            // Normal is stored as Both, so sprites queued outside a parallel-world section show in
            // every view.
            info.mDrawState = (mDrawState == DrawState.Normal) ? DrawState.Both : mDrawState;
            info.mBatched = true;
            info.mGlow = false;
            info.mDialog = false;
            info.mString = null;
            info.mLineCollisionList = null;
            return info;
        }

        /// <summary>
        /// Commits the entry last handed out by GetRenderObject: to the scene while the render is
        /// in camera view, otherwise to the HUD.
        /// </summary>
        public static void SetRenderObject(Render.DeferredRenderInfo info)
        {
            // Commits the entry by advancing the pool counter; an entry that is never committed is
            // handed out again by the next GetRenderObject.
            sFill.mNumPool++;
            if (sGame == null || sGame.mRender.mCameraView)
            {
                sFill.mScene.Add(info);
            }
            else
            {
                sFill.mHUD.Add(info);
            }
        }

        public static void AddModelObject(ArtManager.ModelRenderInfo info)
        {
            sFill.mModels.Add(info);
        }

        public static void AddProceduralObject(ArtManager.CustomGenerateObject obj, float alpha, bool castShadow, bool glow, int floorFadeSet, bool character, int levelNo)
        {
            // Defaults: culling on, single winding, no visibility check and a zero normal.
            AddProceduralObject(obj, alpha, castShadow, glow, floorFadeSet, character, levelNo, true, true, false, Vector3.Zero);
        }

        public static void AddProceduralObject(ArtManager.CustomGenerateObject obj, float alpha, bool castShadow, bool glow, int floorFadeSet, bool character, int levelNo,
                                               bool cullingEnabled, bool singleWinding, bool visibilityCheck, Vector3 normal)
        {
            // A null object queues nothing and does not use up a pool slot.
            if (obj == null)
                return;

            if (sFill.mNumProcedural == sFill.mProcedural.Count)
            {
                sFill.mProcedural.Add(new ProceduralRenderInfo());
            }
            ProceduralRenderInfo info = sFill.mProcedural[sFill.mNumProcedural++];
            info.mObject = obj;
            // Reads sGame, so this needs Initialize to have run.
            info.mWorld = sGame.mArtManager.GetWorld();
            info.mAlpha = alpha;
            info.mCastShadow = castShadow;
            info.mGlow = glow;
            info.mFloorFadeSet = floorFadeSet;
            info.mCharacter = character;
            info.mLevelNo = levelNo;
            info.mCullingEnabled = cullingEnabled;
            info.mSingleWinding = singleWinding;
            info.mVisibilityCheck = visibilityCheck;
            info.mNormal = normal;
            // Unlike GetRenderObject, Normal is kept as Normal here; IsDrawStateVisible treats it
            // the same as Both.
            info.mDrawState = mDrawState;
        }

        public static void TransferToDeferredRenderer(float time, int numViews, bool worldSelectView, bool editorView, float[] playerFade, float globalFade, Vector3[] cameraDirections)
        {
            // The queue just rendered becomes the new fill queue and is emptied, so its pooled
            // entries are reused by the next frame's queuing.
            FrameQueue swap = sRender;
            sRender = sFill;
            sFill = swap;
            sFill.Reset();

            MainGame game = sGame;

            if (numViews != sShadowMapViews || editorView != sShadowMapEditor)
            {
                game.mRender.InitShadowMap(numViews, editorView);
                sShadowMapViews = numViews;
                sShadowMapEditor = editorView;
            }

            sNumViews = numViews;
            for (int n = 0; n < numViews; n++)
            {
                Camera camera = CameraManager.GetCamera(n);
                Viewport vp = game.mDefaultViewport;
                // One view uses the default viewport, two use left and right halves, and three or
                // four take quarters by index, so with three views the bottom-right quarter gets
                // no view.
                if (numViews == 2)
                {
                    vp = (n == 0) ? game.mLeftViewport : game.mRightViewport;
                }
                else if (numViews > 2)
                {
                    Viewport[] quarters = { game.mTopLeftViewport, game.mTopRightViewport, game.mBottomLeftViewport, game.mBottomRightViewport };
                    vp = quarters[n];
                }

                sViewports[n] = vp;
                mViewMatrix[n] = camera.GetViewMatrix();
                mProjectionMatrix[n] = camera.GetProjectionMatrix(sGraphics, vp);
                sSkyProjection[n] = camera.GetSkyProjectionMatrix(sGraphics, vp);
                // playerFade and cameraDirections must hold at least numViews entries.
                sPlayerFade[n] = playerFade[n];
                sCameraDirections[n] = cameraDirections[n];
                sInParallelWorld[n] = game.mInParallelWorld[n];

                // Motion blur eases toward the target the game logic sets.
                float blur = game.mRender.mMotionBlur[n];
                float target = game.mMotionBlurTarget[n];
                // Blur moves toward the target at 4 units per second and clamps at it: from 0
                // toward 1 with time 0.1 it goes 0.4, 0.8, then 1.0 instead of 1.2.
                if (blur < target)
                    game.mRender.mMotionBlur[n] = Math.Min(target, blur + time * 4.0f);
                else
                    game.mRender.mMotionBlur[n] = Math.Max(target, blur - time * 4.0f);
            }

            // Copies the first five shake values and the shake position into the art manager so
            // its drawing uses this frame's shake.
            for (int i = 0; i < 5; i++)
            {
                game.mArtManager.mShakeValues[i] = game.mShakeValues[i];
            }
            game.mArtManager.mShakePosition = game.mShakePosition;

            sWorldSelectView = worldSelectView;
            sGlobalFade = globalFade;
            sShadowsEnabled = game.mShadowsEnabled;
            sShadowsRendered = game.mShadowsRendered;
            sRenderLite = game.mRenderLite;
            sDisableHUD = game.mDisableHUDDebug;
            sRenderSafeZone = game.mRenderSafeZone;

            // Board fade tables are rebuilt every transfer; with no main board none are added and
            // every object fades by 1.
            sNumBoards = 0;
            if (game.mMainGameBoard != null)
            {
                AddFloorFade(game.mMainGameBoard);
                for (int m = 0; m < game.mNumMoons; m++)
                {
                    AddFloorFade(game.mMoonGameBoards[m]);
                }
            }

            TransferLights(game);
        }

        /// <summary>
        /// Copies the board's whole two-dimensional fade table; the board's array must hold at
        /// least as many values as the destination table.
        /// </summary>
        static void AddFloorFade(GameBoard board)
        {
            if (board == null || sNumBoards >= kMaxBoards)
                return;
            sBoardLevelNo[sNumBoards] = board.mLevelNo;
            Array.Copy(board.mFloorFadeValue, sFloorFade[sNumBoards], sFloorFade[sNumBoards].Length);
            sNumBoards++;
        }

        /// <summary>
        /// For example, floorFadeSet 2 in view 1 reads row 1, column 1 of the table whose board has
        /// the object's level number; no matching board gives 1.
        /// </summary>
        static float GetFloorFade(int levelNo, int floorFadeSet, int view)
        {
            if (floorFadeSet <= 0)
                return 1.0f;
            for (int i = 0; i < sNumBoards; i++)
            {
                if (sBoardLevelNo[i] == levelNo)
                    return sFloorFade[i][floorFadeSet - 1, view];
            }
            return 1.0f;
        }

        /// <summary>
        /// Packs the game's lights into the arrays the model effects read: the game's own pixel
        /// lights plus each boosting player's light, and the bomb and gem glows as vertex lights.
        /// </summary>
        static void TransferLights(MainGame game)
        {
            // The game's lights come first, capped at kMaxLights; the inner length is length times
            // ratio, so length 10 with ratio 0.5 gives 5.
            mNumLights = Math.Min(game.mNumLights, MainGame.kMaxLights);
            for (int i = 0; i < mNumLights; i++)
            {
                mLightPosition[i] = game.mLightPosition[i];
                mLightColor[i] = game.mLightColor[i];
                mLightShineLength[i] = game.mLightShineLength[i];
                mLightShineLengthInner[i] = game.mLightShineLength[i] * game.mLightShineLengthInnerRatio[i];
            }
            // Boosting players' lights are appended only while slots remain; a shine of 20 gives
            // length 1.0 and inner length 0.5, in a fixed warm colour.
            for (int n = 0; n < game.mNumPlayers && mNumLights < MainGame.kMaxLights; n++)
            {
                if (game.mPlayerLightShine[n] > 0.0f)
                {
                    mLightPosition[mNumLights] = game.mLightPlayerPosition[n];
                    mLightColor[mNumLights] = new Vector3(1.0f, 0.8f, 0.5f);
                    mLightShineLength[mNumLights] = game.mPlayerLightShine[n] * 0.05f;
                    mLightShineLengthInner[mNumLights] = mLightShineLength[mNumLights] * 0.5f;
                    mNumLights++;
                }
            }

            // Added per player as the bomb light then its gem lights, and the enemy bomb light
            // last, so the enemy bomb is the first to be dropped when the 16 slots fill up.
            mNumVertexLights = 0;
            for (int n = 0; n < MainGame.kMaxPlayers; n++)
            {
                if (LightManager.mBombPlayerLight[n] > 0.0f)
                {
                    AddVertexLight(LightManager.mBombPlayerPos[n], new Vector3(1.0f, 0.6f, 0.2f), LightManager.mBombPlayerLight[n]);
                }
                for (int i = 0; i < LightManager.kNumGemLights; i++)
                {
                    if (LightManager.mGemTimer[n, i] > 0.0f)
                    {
                        AddVertexLight(LightManager.mGemPos[n, i], LightManager.mGemColor[n, i], LightManager.mGemTimer[n, i]);
                    }
                }
            }
            if (LightManager.mBombEnemyLight > 0.0f)
            {
                AddVertexLight(LightManager.mBombEnemyPos, new Vector3(1.0f, 0.6f, 0.2f), LightManager.mBombEnemyLight);
            }
        }

        /// <summary>
        /// Strength scales the colour up to 1: strength 0.5 halves it, and strength 3 gives the
        /// full colour. The radii are fixed for every vertex light.
        /// </summary>
        static void AddVertexLight(Vector3 pos, Vector3 color, float strength)
        {
            if (mNumVertexLights >= kMaxVertexLights)
                return;
            mVertexLightPosition[mNumVertexLights] = pos;
            mVertexLightColor[mNumVertexLights] = color * Math.Min(1.0f, strength);
            mVertexLightShineLength[mNumVertexLights] = 0.1f;
            mVertexLightShineLengthInner[mNumVertexLights] = 0.05f;
            mNumVertexLights++;
        }

        /// <summary>
        /// An object on level -1 shows everywhere, a view on level -1 shows everything, and
        /// otherwise the object's level must match either of the view's two levels.
        /// </summary>
        internal static bool IsLevelVisible(int levelNo, int view)
        {
            return levelNo == -1 || mLevelNo[view] == -1 || levelNo == mLevelNo[view] || levelNo == mLevelNo2[view];
        }

        internal static bool IsDrawStateVisible(DrawState state)
        {
            return state == DrawState.Normal || state == DrawState.Both || state == mDrawStateRender;
        }

        /// <summary>
        /// The sky and background flags must both match, so Render's three calls pick background
        /// models (false, true), sky models (true, false) and level models (false, false).
        /// </summary>
        static void DrawModels(ArtManager art, ArtManager.RenderPass pass, int view, bool sky, bool background)
        {
            foreach (ArtManager.ModelRenderInfo info in sRender.mModels)
            {
                if (info.mSky != sky || info.mBackground != background)
                    continue;
                if (!IsLevelVisible(info.mLevelNo, view) || !IsDrawStateVisible(info.mDrawState))
                    continue;
                // The shadow map pass draws only the models that cast shadows.
                if (pass == ArtManager.RenderPass.RENDERPASS_SHADOWMAP && !info.mCastShadow)
                    continue;
                art.DrawModelRenderInfo(info, pass, view);
            }
        }

        static void DrawProcedurals(ArtManager art, ArtManager.RenderPass pass, int view)
        {
            // Walks only this frame's count, since pooled entries past it hold earlier frames'
            // objects.
            for (int i = 0; i < sRender.mNumProcedural; i++)
            {
                ProceduralRenderInfo info = sRender.mProcedural[i];
                if (!IsLevelVisible(info.mLevelNo, view) || !IsDrawStateVisible(info.mDrawState))
                    continue;
                if (pass == ArtManager.RenderPass.RENDERPASS_SHADOWMAP && !info.mCastShadow)
                    continue;
                if (info.mVisibilityCheck && Vector3.Dot(info.mNormal, sCameraDirections[view]) < 0.0f)
                    continue;

                // Glowing objects use the stencil-writing state, which leaves the stencil marks
                // the glow mask step reads later; the shadow pass keeps the state ShadowMapBegin
                // set.
                if (pass != ArtManager.RenderPass.RENDERPASS_SHADOWMAP)
                {
                    sDevice.DepthStencilState = info.mGlow ? sGame.mStencilStateWrite : sGame.mStencilState;
                }
                // Only doors clear mSingleWinding; their panels (AddDoorPoly) mix both windings.
                sDevice.RasterizerState = info.mCullingEnabled && info.mSingleWinding ? RasterizerState.CullCounterClockwise : RasterizerState.CullNone;
                // The queued alpha is multiplied by the floor fade for this object's level, fade
                // set and view.
                art.SetRenderState(info.mWorld, info.mAlpha * GetFloorFade(info.mLevelNo, info.mFloorFadeSet, view), Vector3.One);
                art.DrawProceduralModel(info.mObject, pass, info.mGlow, false);
            }
        }

        static void ResetInstancedFlags(List<Render.DeferredRenderInfo> list)
        {
            foreach (Render.DeferredRenderInfo info in list)
            {
                // Only instanced texture entries are reset to unbatched; every other entry keeps
                // its flag.
                if (info.mType == WindowsGame1.Render.RenderType.TextureInstanced)
                    info.mBatched = false;
            }
        }

        /// <summary>
        /// worldSelectView turns off the shadow pass and switches the HUD to camera 0's front-end
        /// matrices.
        /// </summary>
        public static void Render(bool worldSelectView)
        {
            MainGame game = sGame;
            WindowsGame1.Render render = game.mRender;
            ArtManager art = game.mArtManager;
            Effect effect = render.effect;

            // Every view is drawn into its own targets and then committed to the back buffer, so
            // the back buffer has to keep the views already committed when targets are switched.
            sDevice.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;

            for (int n = 0; n < sNumViews; n++)
            {
                // Sets which draw-state-restricted entries this view accepts, from the transfer's
                // parallel-world snapshot.
                mDrawStateRender = sInParallelWorld[n] ? DrawState.ParallelWorldOnly : DrawState.NonParallelWorldOnly;
                // The effects take the inverse of the player fade, so a player fade of 0.25 draws
                // at 0.75.
                float fade = 1.0f - sPlayerFade[n];

                art.mView = mViewMatrix[n];
                art.mProjection = mProjectionMatrix[n];
                art.mFade = fade;
                render.SetShadowIndex(n);

                // Shadow maps are drawn only when shadows are rendered, the lite mode is off and
                // the world select is not shown.
                if (sShadowsRendered && !sRenderLite && !worldSelectView)
                {
                    Profiler.StartRenderSection(Profiler.MainRenderSection.RenderShadows);
                    render.ShadowMapBegin(n);
                    sDevice.BlendState = BlendState.Opaque;
                    DrawModels(art, ArtManager.RenderPass.RENDERPASS_SHADOWMAP, n, false, false);
                    DrawProcedurals(art, ArtManager.RenderPass.RENDERPASS_SHADOWMAP, n);
                    render.ShadowMapEnd();
                    Profiler.EndRenderSection();
                }

                // The motion blur history reads last frame's scene, so it runs before the scene
                // target is drawn again.
                render.PreBlurRender(n);

                // Each view's scene goes into its blur target slot 0, cleared to black with depth
                // and stencil reset.
                sDevice.SetRenderTarget(render.mBlurRenderTarget[n, 0]);
                sDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Black, 1.0f, 0);
                sDevice.DepthStencilState = game.mStencilState;
                sDevice.BlendState = game.mDefaultBlend;
                art.mDrawGlowMask = false;

                effect.Parameters["WorldView"].SetValue(mViewMatrix[n]);
                effect.Parameters["Projection"].SetValue(mProjectionMatrix[n]);
                effect.Parameters["Fade"].SetValue(fade);
                effect.Parameters["AlphaFade"].SetValue(1.0f);

                // The shadowed pass is used only when shadows are both enabled and rendered.
                ArtManager.RenderPass pass = (sShadowsEnabled && sShadowsRendered) ? ArtManager.RenderPass.RENDERPASS_SHADOW : ArtManager.RenderPass.RENDERPASS_NORMAL;

                Profiler.StartRenderSection(Profiler.MainRenderSection.RenderSky);
                // Background models are drawn with depth read only, so they leave the depth buffer
                // for the level; the sky then uses the sky projection, which is restored for the
                // level models.
                sDevice.DepthStencilState = DepthStencilState.DepthRead;
                DrawModels(art, pass, n, false, true);
                sDevice.DepthStencilState = game.mStencilState;
                art.mDrawGlowMask = false;
                art.mProjection = sSkyProjection[n];
                DrawModels(art, pass, n, true, false);
                art.mProjection = mProjectionMatrix[n];

                Profiler.StartRenderSection(Profiler.MainRenderSection.RenderLevels);
                DrawModels(art, pass, n, false, false);

                Profiler.StartRenderSection(Profiler.MainRenderSection.RenderProcedural);
                DrawProcedurals(art, pass, n);
                sDevice.DepthStencilState = game.mStencilState;
                sDevice.RasterizerState = RasterizerState.CullNone;
                sDevice.BlendState = game.mDefaultBlend;
                art.mDrawGlowMask = false;

                Profiler.StartRenderSection(Profiler.MainRenderSection.RenderParticles);
                // Scene sprites are drawn twice over the same list: a pre-particle pass with the
                // normal stencil state, then the main pass with the particle state after instanced
                // entries are marked unbatched.
                render.DrawDeferredRenderObjectsPreParticles(sRender.mScene, sRender.mScene.Count, n, game.mStencilState, fade);
                ResetInstancedFlags(sRender.mScene);
                render.DrawDeferredRenderObjects(sRender.mScene, sRender.mScene.Count, n, game.mParticleState, fade);

                // The scene's alpha carries the glow mask into the post effects: cleared, then set
                // where glowing draws left the stencil at one.
                Profiler.StartRenderSection(Profiler.MainRenderSection.RenderGlow);
                // Both rectangles are drawn with identity view and the projection still set,
                // covering the target from -1 to 1.
                effect.Parameters["WorldView"].SetValue(Matrix.Identity);
                sDevice.BlendState = game.mSetAlphaOnlyBlend;
                sDevice.DepthStencilState = DepthStencilState.None;
                render.DrawRectangleRender(-1.0f, -1.0f, 1.0f, 1.0f, 0.0f, Color.Transparent, 1.0f);
                sDevice.DepthStencilState = game.mDrawStencilAtOne;
                render.DrawRectangleRender(-1.0f, -1.0f, 1.0f, 1.0f, 0.0f, Color.White, 1.0f);
                sDevice.BlendState = game.mDefaultBlend;
                Profiler.EndRenderSection();

                // Post effects run on the view's targets, then the back buffer is selected with
                // the view's viewport and the scene is committed into it.
                render.PostSceneEffects(n, sNumViews);

                sDevice.SetRenderTarget(null);
                sDevice.Viewport = sViewports[n];
                render.CommitScene(n);
            }

            // The HUD is drawn once over the full screen after every view, with view index -1 and
            // the global fade in place of a player fade.
            sDevice.Viewport = game.mDefaultViewport;
            sDevice.BlendState = game.mDefaultBlend;

            if (!sDisableHUD)
            {
                Profiler.StartRenderSection(Profiler.MainRenderSection.RenderHUD);
                sDevice.DepthStencilState = game.mNoDepthState;
                ResetInstancedFlags(sRender.mHUD);
                if (worldSelectView)
                {
                    Camera camera = CameraManager.GetCamera(0);
                    effect.Parameters["WorldView"].SetValue(camera.GetViewFEMatrix());
                    effect.Parameters["Projection"].SetValue(camera.GetProjectionFEMatrix(sGraphics));
                }
                else
                {
                    // Outside the world select the HUD coordinates are used as given, with
                    // identity view and projection.
                    effect.Parameters["WorldView"].SetValue(Matrix.Identity);
                    effect.Parameters["Projection"].SetValue(Matrix.Identity);
                }
                effect.Parameters["Fade"].SetValue(1.0f - sGlobalFade);
                render.DrawDeferredRenderObjects(sRender.mHUD, sRender.mHUD.Count, -1, game.mNoDepthState, 1.0f - sGlobalFade);
                Profiler.EndRenderSection();
            }

            if (sRenderSafeZone)
            {
                // Outlines the safe area at 0.9 of each half-axis, which is 90 percent of the
                // screen in each direction.
                render.DrawLineRender(-0.9f, -0.9f, 0.9f, -0.9f, 0.0f, 0xffffffff);
                render.DrawLineRender(0.9f, -0.9f, 0.9f, 0.9f, 0.0f, 0xffffffff);
                render.DrawLineRender(0.9f, 0.9f, -0.9f, 0.9f, 0.0f, 0xffffffff);
                render.DrawLineRender(-0.9f, 0.9f, -0.9f, -0.9f, 0.0f, 0xffffffff);
            }

            // The shadow map debug view is drawn last, over the HUD, and only when shadows were
            // rendered.
            if (game.mShadowMapDebugEnable && sShadowsRendered)
            {
                render.ShadowMapDebugDraw();
            }
        }
    }
}
