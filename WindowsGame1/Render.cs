/*
 * Turns the game's drawing requests into GPU work for each player's view. Most Draw* methods do
 * not touch the device. They fill a DeferredRenderInfo taken from DeferredRender.GetRenderObject
 * and hand it back with SetRenderObject. DrawDeferredRenderObjects and
 * DrawDeferredRenderObjectsPreParticles later replay that list for each player, folding
 * same-texture instanced quads into one instanced draw. The *Render methods and the border,
 * light-line and bar builders instead draw or build buffers at once. For each player the class
 * also owns a shadow-map target and three blur targets; ShadowMapBegin/ShadowMapEnd and the post
 * chain (motion blur, bloom or a plain copy, hurt blur, then CommitScene) write and read them in a
 * fixed order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
	/// <summary>
	/// Handles rendering to the device: post effects, shadow maps and the deferred draw queue.
	/// </summary>
	public class Render
	{
		/// <summary>
		/// Cap on the quads packed into one instanced draw. It sizes mInstancedMatrix, and through
		/// that the dynamic instance buffer made in SetupTextureVertices, so the replay loop never
		/// gathers more than this many per batch.
		/// </summary>
		private const int kMaxRenderInst = 100;
		public Vector3 lookFromPoint;

        /// <summary>
        /// One single-channel float target per player, written between ShadowMapBegin and
        /// ShadowMapEnd. After InitShadowMap, the entries at or past the current player count are
        /// null.
        /// </summary>
        public RenderTarget2D[] mShadowMapRenderTarget = new RenderTarget2D[MainGame.kMaxPlayers];
        /// <summary>
        /// Three colour targets per player. The post chain reads slot 0 as its input image, uses
        /// slot 1 as scratch for the hurt blur, and writes slot 2 as the finished image that
        /// CommitScene presents; DrawBloom also uses slots 1 and 2 as temporaries before leaving
        /// its result in slot 2.
        /// </summary>
        public RenderTarget2D[,] mBlurRenderTarget = new RenderTarget2D[MainGame.kMaxPlayers, 3];
        /// <summary>
        /// Main effect. Every immediate and deferred draw in this class selects one of its
        /// techniques by name and sets its parameters before applying a pass.
        /// </summary>
        public Effect effect;
		/// <summary>
		/// graphics, spriteBatch, effect and the fonts are public, and the constructor does not set
		/// them, so they must be assigned before InitShadowMap or any draw call.
		/// </summary>
		public GraphicsDeviceManager graphics;
		public SpriteBatch spriteBatch;
        public SpriteFont mStandardFont;
        public SpriteFont mNormalFont;
        public SpriteFont mHeadingsFont;
        public SpriteFont xboxController;
        private ContentManager mContent;
        /// <summary>
        /// Per-player motion-blur strength. PreBlurRender and PostBlurRender act only when it is
        /// above 0.1, and PostBlurRender uses it directly as the blend alpha.
        /// </summary>
        public float[] mMotionBlur = new float[MainGame.kMaxPlayers];
        public MainGame mGame;
        public DepthStencilState mShadowMapDSS;
        public Effect mShadowMapEffect;
        public float mFade;
        public float mAlphaFade;
        /// <summary>
        /// Copied into every entry queued while it is set. DrawDeferredRenderObjects forces the
        /// effect's Fade to 1 around such entries, so dialog content ignores the caller's fade.
        /// </summary>
        public bool mDialog;
        public bool mCameraView;
        /// <summary>
        /// The player whose shadow map GetShadowMap and ShadowMapDebugDraw use. ShadowMapBegin and
        /// SetShadowIndex set it.
        /// </summary>
        public int mShadowPlayerIdx;
        public int mPlayerIdx;
        /// <summary>
        /// Fed to the SwayTimer parameter when TextureDialogEffect entries are replayed, so
        /// advancing it animates the electric overlay on every dialog quad at once.
        /// </summary>
        public float mElectricMovement;
        /// <summary>
        /// When set, every String-family entry is drawn with the headings font, whatever its type
        /// or mV1 override asks for.
        /// </summary>
        public bool mDebugForceAllHeadingFont;

        /// <summary>
        /// A single quad (four corners, six indices) shared by every instanced batch.
        /// SetupTextureVertices builds it once.
        /// </summary>
        VertexBuffer mRenderVertBuffer;
        IndexBuffer mRenderIndexBuffer;
        /// <summary>
        /// Holds one matrix per instance. It is refilled with Discard for each batch.
        /// </summary>
        DynamicVertexBuffer mRenderInstancedBuffer;

        /// <summary>
        /// Bloom settings. DrawBloom pushes them into the bloom effect every time it runs, so a
        /// change takes effect on the next bloom pass.
        /// </summary>
        public float BloomThreshold = 0.35f;
        public float BlurAmount = 1.25f;
        public float BloomIntensity = 1.3f;
        public float BaseIntensity = 1.0f;
        public float BloomSaturation = 1.0f;
        public float BaseSaturation = 0.75f;

        /// <summary>
        /// Fixed 15-tap kernels, a centre plus seven pairs, for the horizontal and vertical blur
        /// passes. InitBlurEffect fills them from the blur-target size, and ApplyBlur,
        /// PostSceneEffects and CommitScene read them.
        /// </summary>
        Vector2[] mOffsetsH = new Vector2[15];
        float[] mWeightsH = new float[15];
        Vector2[] mOffsetsV = new Vector2[15];
        float[] mWeightsV = new float[15];

        /// <summary>
        /// Recorded by InitShadowMap as the viewport size, with the width halved for two-player
        /// non-competitive play.
        /// </summary>
        int mOriginWidth = 1280;
        int mOriginHeight = 720;
        /// <summary>
        /// Bloom on or off. The controller chord checked in PostSceneEffects flips it.
        /// </summary>
        bool mEnableBloom = true;
        /// <summary>
        /// True between ShadowMapEnableInstancedMode and ShadowMapDisableInstancedMode. The blend
        /// and skinned disable calls read it to pick which base technique to fall back to.
        /// </summary>
        bool mInInstancedMode;

        /// <summary>
        /// Scratch vertex arrays reused by every deferred entry, so the replay loop allocates
        /// nothing for quads, triangles, circles, rectangles and single lines. The 50-slot array
        /// limits circle entries to 24 segments, because 24*2+2 = 50.
        /// </summary>
        TextureVertexColorFormat[] mTextureVertexColor4 = new TextureVertexColorFormat[4];
        VertexPositionColor[] mVertexPositionColor50 = new VertexPositionColor[50];

        /// <summary>
        /// Per-instance data for one batch. Rows 1 to 4 carry the four corner positions in their
        /// first three columns, and column 4 carries the RGBA tint.
        /// </summary>
        public Matrix[] mInstancedMatrix = new Matrix[kMaxRenderInst];

        /// <summary>
        /// Must be set before InitShadowMap, which sizes every render target from these two values.
        /// </summary>
        public static int sViewPortWidth;
        public static int sViewPortHeight;
        /// <summary>
        /// Remembers that the bloom chord was already held on the previous frame, so holding it
        /// down flips bloom only once.
        /// </summary>
        bool mButtonHeld = false;


		/// <summary>
		/// Stores only the content manager and the game. SetupTextureVertices must run before any
		/// instanced entry is replayed, and InitShadowMap before the shadow or post-effect methods.
		/// </summary>
		public Render(ContentManager content, MainGame game)
		{
			this.mContent = content;
            this.mGame = game;
		}

        /// <summary>
        /// Builds the unit quad and the empty instance buffer used to draw textured quads by
        /// instancing. The loop runs once, for quad 0. Indices 0,1,2 and 3,2,1 form two triangles
        /// over the strip-ordered corners. Each corner's mParticleIndex holds its own number 0 to 3
        /// in both components, which lets the instanced shader pick that corner's row from the
        /// per-instance matrix.
        /// </summary>
        public void SetupTextureVertices()
        {
            mRenderVertBuffer = new VertexBuffer(mGame.GraphicsDevice, typeof(RenderTextureVertexFormat), 4, BufferUsage.WriteOnly); // initializing vertexBuffer
            mRenderIndexBuffer = new IndexBuffer(mGame.GraphicsDevice, IndexElementSize.ThirtyTwoBits, 6, BufferUsage.WriteOnly); // initializing indexBuffer

            RenderTextureVertexFormat[] vertices = new RenderTextureVertexFormat[4];
            int[] indices = new int[6];

            int i;
            for (i = 0; i < 1; i++)
            {
                int ofs = i * 6;
                int idx = i * 4;

                indices[ofs + 0] = idx;
                indices[ofs + 1] = idx + 1;
                indices[ofs + 2] = idx + 2;
                indices[ofs + 3] = idx + 3;
                indices[ofs + 4] = idx + 2;
                indices[ofs + 5] = idx + 1;

                vertices[idx + 0].mTextCoord = new Vector2(0, 1);
                vertices[idx + 1].mTextCoord = new Vector2(0, 0);
                vertices[idx + 2].mTextCoord = new Vector2(1, 1);
                vertices[idx + 3].mTextCoord = new Vector2(1, 0);

                vertices[idx + 0].mParticleIndex = new Vector2(0, 0);
                vertices[idx + 1].mParticleIndex = new Vector2(1, 1);
                vertices[idx + 2].mParticleIndex = new Vector2(2, 2);
                vertices[idx + 3].mParticleIndex = new Vector2(3, 3);
            }

            mRenderVertBuffer.SetData<RenderTextureVertexFormat>(vertices);
            mRenderIndexBuffer.SetData<int>(indices);

            // Sized for kMaxRenderInst matrices. DrawDeferredRenderObjects uploads at most that
            // many per batch.
            mRenderInstancedBuffer = new DynamicVertexBuffer(mGame.GraphicsDevice, ArtManager.InstanceVertexDeclaration, mInstancedMatrix.Length,
							           BufferUsage.WriteOnly);
        }

		/// <summary>
		/// Builds a raised border ribbon along a spline. Each input point gets four vertices:
		/// vertex 0 on the spline, vertex 1 the same point scaled by heightVal to form a wall, and
		/// vertices 2 and 3 the top and bottom edge points from GetBorderingSplineInfo scaled
		/// slightly further out to form a cap. The first half of the index list stitches the walls
		/// between neighbouring points and the second half the caps, six indices per segment each,
		/// so n points give (n-1)*12 indices. At least two points are needed for any segment to
		/// exist.
		/// </summary>
		public void GenerateBorderData(List<Vector3> vecList, out VertexBuffer vBuf, out IndexBuffer iBuf, UInt32 col, UInt32 colB, UInt32 colC, bool looping)
		{
            List<Vector3> vecTop;
            List<Vector3> vecBottom;
            mGame.mArtManager.GetBorderingSplineInfo(vecList, out vecTop, out vecBottom, 0.005f, looping, false);

			int numVertices = vecList.Count;
			BorderVertexFormat[] vertices = new BorderVertexFormat[numVertices*4];
			int[] indices = new int[(numVertices-1)*12];
            vBuf = new VertexBuffer(mGame.GraphicsDevice, typeof(BorderVertexFormat),
									  numVertices * 4, BufferUsage.WriteOnly); // initializing vertexBuffer
            iBuf = new IndexBuffer(mGame.GraphicsDevice, IndexElementSize.ThirtyTwoBits,
											(numVertices - 1) * 12, BufferUsage.WriteOnly); // initializing indexBuffer

            Color color = Color.White;
            color.PackedValue = col;
            Color colorB = Color.White;
            colorB.PackedValue = colB;

            Color colorC = Color.White; colorC.PackedValue = colC;

            // c turns 0-255 byte channels into the 0-1 floats that Color's float constructor
            // expects. a2 is a fixed 1.
            float c = 1f/255f;
            float a2 = 1f;

            // Positions are scaled about the origin, so a factor above 1 pushes them outward.
            // Levels after 15 get the taller border.
            float heightVal = 1.05f;
            if (mGame.mMainGameBoard.mLevelNo > 15)
            {
                heightVal = 1.11f;
            }

            // numVertices / 32 is integer division, so V only turns in whole circles. 40 points
            // give one turn (2π), 64 give two, and fewer than 32 give zero, which leaves every V
            // at 0.
            float fractionToAnimate = MathHelper.TwoPi * (numVertices / 32); // animate around whole circle
            float b = fractionToAnimate / (numVertices - 1);

            // The second texture's U runs from 0 up to numVertices/16 (a whole number) along the
            // ribbon. For example, 33 points give 2/32 = 0.0625 per point, ending at 2 on the last
            // point.
            float texMove = (float)(numVertices / 16) / (numVertices - 1);


			for (int i = 0; i < numVertices; i++)
			{
                float fadeOut = 1f;
                // Open borders fade alpha at both ends: the first and last points get 0 and their
                // neighbours 0.5. Looping borders keep full alpha everywhere so the seam does not
                // show.
                if (!looping)
                {
                    if (i < 2)
                        fadeOut = (i / 2f);
                    if (i > numVertices - 3)
                        fadeOut = (numVertices - 1 - i) / 2f;
                }


                // Vertex 0 on the spline takes col. Vertices 1 to 3 take colB, and each alpha is
                // multiplied by the end fade.
                vertices[i * 4].mColor = new Color(color.R * c * 1, color.G * c* 1, color.B * c* 1, color.A * fadeOut * c* a2);
                vertices[i * 4].mTextCoord.X = 0;
                vertices[i * 4].mTextCoord.Y = 0;
                vertices[i * 4].mTextCoord2.X = (texMove * i);
                vertices[i * 4].mTextCoord2.Y = 0;
                vertices[i * 4].mPosCoord = vecList[i];

                vertices[i * 4 + 1].mColor = new Color(colorB.R * c * a2, colorB.G * c * a2, colorB.B * c * a2, colorB.A * fadeOut * c * a2);
                vertices[i * 4 + 1].mTextCoord.X = 1;
                vertices[i * 4 + 1].mTextCoord.Y = i * b;
                // The wall top is the spline point pushed outward by heightVal from the origin,
                // not moved along a surface normal.
                vertices[i * 4 + 1].mPosCoord = vertices[i * 4].mPosCoord * heightVal;
                vertices[i * 4 + 1].mTextCoord2.X = (texMove * i);
                vertices[i * 4 + 1].mTextCoord2.Y = 0.4f;

                vertices[i * 4 + 2].mColor = new Color(colorB.R * c, colorB.G * c, colorB.B * c, colorB.A * fadeOut * c);
                vertices[i * 4 + 2].mTextCoord.X = 1;
                vertices[i * 4 + 2].mTextCoord.Y = i * b;
                vertices[i * 4 + 2].mTextCoord2.X = 0;
                vertices[i * 4 + 2].mTextCoord2.Y = 1f;
                // Cap edges use heightVal plus 5e-4, so the cap sits slightly beyond the wall top
                // rather than exactly on it.
                vertices[i * 4 + 2].mPosCoord = vecTop[i]*(heightVal+5e-4f);

                vertices[i * 4 + 3].mColor = new Color(colorB.R * c, colorB.G * c, colorB.B * c, colorB.A * fadeOut * c);
                vertices[i * 4 + 3].mTextCoord.X = 1;
                vertices[i * 4 + 3].mTextCoord.Y = i * b;
                vertices[i * 4 + 3].mTextCoord2.X = 0;
                vertices[i * 4 + 3].mTextCoord2.Y = 0;
                vertices[i * 4 + 3].mPosCoord = vecBottom[i]*(heightVal+5e-4f);
			}

			// Segment i joins point i to point i+1. Its wall quad uses vertices 4i, 4i+1, 4i+4 and
			// 4i+5. Its cap quad is stored after all the wall quads, at slot ofs = i + numVertices
			// - 1, and uses 4i+2, 4i+3, 4i+6 and 4i+7. For three points, the walls fill index
			// slots 0 to 11 and the caps fill 12 to 23.
			for (int i = 0; i < numVertices-1; i++)
			{
				indices[i*6] = i*4;
				indices[i*6+1] = i*4+1;
				indices[i*6+2] = i*4+4;
				indices[i*6+3] = i*4+5;
				indices[i*6+4] = i*4+4;
                indices[i * 6 + 5] = i * 4 + 1;

                int ofs = i + numVertices - 1;
                indices[ofs * 6] = i * 4 + 2;
                indices[ofs * 6 + 1] = i * 4 + 3;
                indices[ofs * 6 + 2] = i * 4 + 6;
                indices[ofs * 6 + 3] = i * 4 + 7;
                indices[ofs * 6 + 4] = i * 4 + 6;
                indices[ofs * 6 + 5] = i * 4 + 3;
			}

            vBuf.SetData<BorderVertexFormat>(vertices);
            iBuf.SetData<int>(indices);

		}

        /// <summary>
        /// Builds a flat strip that lies on the spline's top and bottom edges: two vertices per
        /// point, six indices per segment, all coloured with colB. Its height comes from
        /// ray-casting the first and last top-edge points against the model and scaling by the
        /// larger distance from the origin, plus 5e-3. The strip therefore follows the spline's
        /// shape at one fixed radius.
        /// </summary>
        public void GenerateLightLineData(List<Vector3> vecList, out VertexBuffer vBuf, out IndexBuffer iBuf, UInt32 col, UInt32 colB, UInt32 colC, bool looping, Boolean greenLightLine)
        {
            List<Vector3> vecTop;
            List<Vector3> vecBottom;
            mGame.mArtManager.GetBorderingSplineInfo(vecList, out vecTop, out vecBottom, 0.005f, looping, false);

            int numVertices = vecList.Count;
            BorderVertexFormat[] vertices = new BorderVertexFormat[numVertices * 2];
            int[] indices = new int[(numVertices - 1) * 6];
            vBuf = new VertexBuffer(mGame.GraphicsDevice, typeof(BorderVertexFormat),
                                      numVertices * 2, BufferUsage.WriteOnly); // initializing vertexBuffer
            iBuf = new IndexBuffer(mGame.GraphicsDevice, IndexElementSize.ThirtyTwoBits,
                                            (numVertices - 1) * 6, BufferUsage.WriteOnly); // initializing indexBuffer

            Color color = Color.White;
            color.PackedValue = colB;

            float c = 1f / 255f;

            // Both end points are probed and the larger distance wins, so the strip clears the
            // surface at whichever end stands higher.
            Vector3 rayPos = mGame.mArtManager.RayCastModel(vecTop[0]);
            Vector3 rayPos2 = mGame.mArtManager.RayCastModel(vecTop[vecTop.Count - 1]);
            float heightVal = Math.Max(rayPos.Length(), rayPos2.Length());

            float fractionToAnimate = MathHelper.TwoPi * (numVertices / 32); // animate around whole circle
            float b = fractionToAnimate / (numVertices - 1);

            float distance = 0;

            for (int i = 0; i < numVertices; i++)
            {
                float fadeOut = 1f;
                // Only the two end points fade, both to alpha 0. i > numVertices - 2 is true only
                // for the last point.
                if (!looping)
                {
                    if (i < 1)
                        fadeOut = (i / 2f);
                    if (i > numVertices - 2)
                        fadeOut = (numVertices - 1 - i) / 2f;
                }
                vertices[i * 2].mColor = new Color(color.R * c, color.G * c, color.B * c, color.A * fadeOut * c);
                vertices[i * 2].mTextCoord.X = 0;
                vertices[i * 2].mTextCoord.Y = i * b;
                vertices[i * 2].mTextCoord2.X = (0);
                vertices[i * 2].mTextCoord2.Y = 1;
                vertices[i * 2].mPosCoord = vecTop[i] * (heightVal + 5e-3f);

                vertices[i * 2 + 1].mColor = new Color(color.R * c, color.G * c, color.B * c, color.A * fadeOut * c);
                vertices[i * 2 + 1].mTextCoord.X = 0;
                vertices[i * 2 + 1].mTextCoord.Y = i * b;
                vertices[i * 2 + 1].mTextCoord2.X = (0);
                vertices[i * 2 + 1].mTextCoord2.Y = 0;
                vertices[i * 2 + 1].mPosCoord = vecBottom[i] * (heightVal + 5e-3f);


                // Green light lines take U from the arc length along the top edge times 5. With
                // points 0.1 apart, U runs 0, 0.5, 1.0, so the texture repeats at a fixed world
                // spacing however unevenly the points are spread.
                if (greenLightLine)
                {
                    if (i > 0)
                        distance += (vertices[i * 2].mPosCoord - vertices[i * 2 - 2].mPosCoord).Length();
                    vertices[i * 2].mTextCoord2.X = distance * 5f;
                    vertices[i * 2 + 1].mTextCoord2.X = distance * 5f;
                }
            }

            // Vertices 2i and 2i+1 are the top and bottom of point i. Indices 2i, 2i+1, 2i+2 and
            // 2i+3, 2i+2, 2i+1 make the quad reaching to the next point.
            for (int i = 0; i < numVertices - 1; i++)
            {
                indices[i * 6] = i * 2;
                indices[i * 6 + 1] = i * 2 + 1;
                indices[i * 6 + 2] = i * 2 + 2;
                indices[i * 6 + 3] = i * 2 + 3;
                indices[i * 6 + 4] = i * 2 + 2;
                indices[i * 6 + 5] = i * 2 + 1;
            }

            vBuf.SetData<BorderVertexFormat>(vertices);
            iBuf.SetData<int>(indices);
        }

        /// <summary>
        /// Same strip layout as GenerateLightLineData, but lowered by ballRadius from the ray-cast
        /// height. Its texture always advances along the strip by a per-point step rather than by
        /// arc length.
        /// </summary>
        public void GenerateBarData(List<Vector3> vecList, out VertexBuffer vBuf, out IndexBuffer iBuf, UInt32 col, UInt32 colB, UInt32 colC, bool looping, 
            Boolean greenLightLine, float ballRadius)
        {
            List<Vector3> vecTop;
            List<Vector3> vecBottom;
            mGame.mArtManager.GetBorderingSplineInfo(vecList, out vecTop, out vecBottom, 0.005f, looping, false);

            int numVertices = vecList.Count;
            BorderVertexFormat[] vertices = new BorderVertexFormat[numVertices * 2];
            int[] indices = new int[(numVertices - 1) * 6];
            vBuf = new VertexBuffer(mGame.GraphicsDevice, typeof(BorderVertexFormat),
                                      numVertices * 2, BufferUsage.WriteOnly); // initializing vertexBuffer
            iBuf = new IndexBuffer(mGame.GraphicsDevice, IndexElementSize.ThirtyTwoBits,
                                            (numVertices - 1) * 6, BufferUsage.WriteOnly); // initializing indexBuffer

            Color color = Color.White;
            color.PackedValue = colB;

            float c = 1f / 255f;

            Vector3 rayPos = mGame.mArtManager.RayCastModel(vecTop[0]);
            Vector3 rayPos2 = mGame.mArtManager.RayCastModel(vecTop[vecTop.Count - 1]);
            // The bar sits ballRadius below the higher probed end, then 5e-3 is added back when
            // the positions are scaled.
            float heightVal = Math.Max(rayPos.Length(), rayPos2.Length()) - ballRadius * 1f;

            // This uses float division, unlike the border builders. For 33 points, b =
            // 5·2π·(33/32)/32 ≈ 1.01, so the second texture's U grows by about 1.01 per point.
            float b = 5 * (MathHelper.TwoPi * (numVertices / 32.0f)) / (numVertices - 1);

            for (int i = 0; i < numVertices; i++)
            {
                float fadeOut = 1f;
                if (!looping)
                {
                    if (i < 1)
                        fadeOut = (i / 2f);
                    if (i > numVertices - 2)
                        fadeOut = (numVertices - 1 - i) / 2f;
                }
                vertices[i * 2].mColor = new Color(color.R * c, color.G * c, color.B * c, color.A * fadeOut * c);
                vertices[i * 2].mTextCoord.X = 0;
                vertices[i * 2].mTextCoord.Y = 0;

                vertices[i * 2].mTextCoord2.X = (i*b);
                vertices[i * 2].mTextCoord2.Y = 1;
                vertices[i * 2].mPosCoord = vecTop[i]*(heightVal+5e-3f);

                vertices[i * 2 + 1].mColor = new Color(color.R * c, color.G * c, color.B * c, color.A * fadeOut * c);
                vertices[i * 2 + 1].mTextCoord.X = 0;
                vertices[i * 2 + 1].mTextCoord.Y = 0;
                vertices[i * 2 + 1].mTextCoord2.X = (i*b);
                vertices[i * 2 + 1].mTextCoord2.Y = 0;
                vertices[i * 2 + 1].mPosCoord = vecBottom[i]*(heightVal+5e-3f);
            }

            for (int i = 0; i < numVertices - 1; i++)
            {
                indices[i * 6] = i * 2;
                indices[i * 6 + 1] = i * 2 + 1;
                indices[i * 6 + 2] = i * 2 + 2;
                indices[i * 6 + 3] = i * 2 + 3;
                indices[i * 6 + 4] = i * 2 + 2;
                indices[i * 6 + 5] = i * 2 + 1;
            }

            vBuf.SetData<BorderVertexFormat>(vertices);
            iBuf.SetData<int>(indices);
        }

        /// <summary>
        /// Fills a fixed 15-tap kernel for one direction. (dx, dy) is one texel step, so the taps
        /// land at ±1.5, ±3.5 up to ±13.5 texels. Sigma is 2 texels here, unlike
        /// SetBlurEffectParameters, which reads BlurAmount and the effect's own tap count. Both
        /// arrays must hold at least 15 entries.
        /// </summary>
        void SetBlurParams(float dx, float dy, ref Vector2[] offsets, 
            ref float[] weights)
        {
            float sigma = 2.0f;

            // The centre tap uses the same sigma as the loop, written as a literal.
            weights[0] = ComputeGaussian(0, 2.0f);
            offsets[0] = new Vector2(0);

            float totalWeights = weights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < 7; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1, sigma);

                weights[i * 2 + 1] = weight;
                weights[i * 2 + 2] = weight;

                // Relative to the centre, the first pair weighs exp(-1/8) ≈ 0.88 and the seventh
                // exp(-49/8) ≈ 0.002, so the outer taps add very little.
                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                offsets[i * 2 + 1] = delta;
                offsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < 15; i++)
            {
                weights[i] /= totalWeights;
            }
        }

        /// <summary>
        /// Sets one texel per step in each direction of a width by height target. For a 1024-wide
        /// target, dx = 1/1024 in texture coordinates. InitShadowMap calls it with the blur-target
        /// size.
        /// </summary>
        public void InitBlurEffect(float width, float height)
        {
            SetBlurParams(1.0f / width, 0, ref mOffsetsH, ref mWeightsH);
            SetBlurParams(0, 1.0f / height, ref mOffsetsV, ref mWeightsV);
        }

        /// <summary>
        /// Returns a Gaussian of n with spread blurAmount. Every caller divides by the summed
        /// weights afterwards, so the leading constant cancels and only exp(-n²/(2θ²)) shapes the
        /// kernel. For θ = 2 and n = 1 that is about 0.88 of the centre weight.
        /// </summary>
        private float ComputeGaussian(float n, float blurAmount)
        {
            float theta = blurAmount;
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                    Math.Exp(-(n * n) / (2 * theta * theta)));
        }

		/// <summary>
		/// Reallocates every per-player render target for the current viewport and player count,
		/// rebuilds the blur kernels for the blur-target size, and loads the shadow-map effect.
		/// Blur targets run at 80% of the viewport (80% by 85% for one player, full size in the
		/// editor), and shadow maps run at full size. Two non-competitive players halve both
		/// widths, so 1280x720 gives 512x576 blur targets and 640x720 shadow maps. Players at or
		/// beyond mNumPlayers get null targets, so their index must not reach the shadow or post
		/// methods.
		/// </summary>
		public void InitShadowMap(int mNumPlayers, bool editor)
		{
            float reduce = 0.80f;
            int width = (int)(sViewPortWidth * reduce);
            int height = (int)(sViewPortHeight * reduce);
            int fullrenderWidth = sViewPortWidth;
            int fullrenderHeight = sViewPortHeight;

            if (mNumPlayers == 1)
            {
                width = (int)(sViewPortWidth * 0.80f);
                height = (int)(sViewPortHeight * 0.85f);
                fullrenderWidth = (int)(sViewPortWidth * 1.0f);
                fullrenderHeight = (int)(sViewPortHeight * 1.0f);
            }

            if (editor)
            {
                width = (int)(sViewPortWidth * 1f);
                height = (int)(sViewPortHeight * 1f);
            }

            mOriginWidth = sViewPortWidth;
            mOriginHeight = sViewPortHeight;

            if (mNumPlayers == 2 && !mGame.mIsCompetitive)
            {
                width /= 2;
                mOriginWidth /= 2;

                fullrenderWidth /= 2;
            }

            for (int i = 0; i < MainGame.kMaxPlayers; i++)
            {
                // The old targets are freed here: MonoGame's finalizer of a render target waits
                // for the main thread, which SetupBoard's WaitForPendingFinalizers would block.
                if (mShadowMapRenderTarget[i] != null)
                {
                    mShadowMapRenderTarget[i].Dispose();
                }
                for (int j = 0; j < 3; j++)
                {
                    if (mBlurRenderTarget[i, j] != null)
                    {
                        mBlurRenderTarget[i, j].Dispose();
                    }
                }
                // The blur targets use Color. The shadow map uses SurfaceFormat.Single, one 32-bit
                // float channel. All of them get the preferred depth-stencil format, so depth and
                // stencil tests work while drawing into them.
                if (i < mNumPlayers)
                {
                    mShadowMapRenderTarget[i] = new RenderTarget2D(graphics.GraphicsDevice, fullrenderWidth, fullrenderHeight, false, SurfaceFormat.Single, graphics.PreferredDepthStencilFormat);
                    mBlurRenderTarget[i, 0] = new RenderTarget2D(graphics.GraphicsDevice, width, height, false, SurfaceFormat.Color, graphics.PreferredDepthStencilFormat);
                    mBlurRenderTarget[i, 1] = new RenderTarget2D(graphics.GraphicsDevice, width, height, false, SurfaceFormat.Color, graphics.PreferredDepthStencilFormat);
                    mBlurRenderTarget[i, 2] = new RenderTarget2D(graphics.GraphicsDevice, width, height, false, SurfaceFormat.Color, graphics.PreferredDepthStencilFormat);
                }
                else
                {
                    mShadowMapRenderTarget[i] = null;
                    mBlurRenderTarget[i, 0] = null;
                    mBlurRenderTarget[i, 1] = null;
                    mBlurRenderTarget[i, 2] = null;
                }
            }

            // The kernels follow the blur-target width and height chosen above, so one step is one
            // texel of those targets, not of the screen.
            InitBlurEffect(width, height);

            // Builds a new state on each call. LessEqual with depth writes on keeps the nearest
            // surface per texel. ContentManager returns its cached effect on repeat loads of the
            // same name.
            mShadowMapDSS = new DepthStencilState();
            mShadowMapDSS.DepthBufferEnable = true;
            mShadowMapDSS.DepthBufferFunction = CompareFunction.LessEqual;
            mShadowMapDSS.DepthBufferWriteEnable = true;
            mShadowMapEffect = mContent.Load<Effect>("ShadowMap");
        }

        /// <summary>
        /// Starts the shadow pass for one player. It binds that player's shadow target, clears it,
        /// selects the plain technique and loads world, light position, view and projection from
        /// LightManager's light for that player. Scene draws then go through mShadowMapEffect until
        /// ShadowMapEnd unbinds the target. It also records the player for GetShadowMap.
        /// </summary>
        public void ShadowMapBegin(int playerNo)
        {
            graphics.GraphicsDevice.DepthStencilState = mShadowMapDSS;
			graphics.GraphicsDevice.SetRenderTarget(mShadowMapRenderTarget[playerNo]);
			// White in a single-channel float target reads as 1.0, the same value as the cleared
			// depth, so texels that nothing draws into hold the largest value.
			graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.White, 1, 0);
            mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRender"];
            mShadowMapEffect.Parameters["g_mWorld"].SetValue(Matrix.Identity);
            mShadowMapEffect.Parameters["g_LightPos"].SetValue(LightManager.GetLight(playerNo).Position);
            mShadowMapEffect.Parameters["g_mLightView"].SetValue(LightManager.GetLight(playerNo).GetViewMatrix());
            mShadowMapEffect.Parameters["g_mLightProj"].SetValue(LightManager.GetLight(playerNo).GetProjectionMatrix());
            mShadowPlayerIdx = playerNo;
        }

        public int GetPlayerIndex()
        {
            return mShadowPlayerIdx;
        }

        /// <summary>
        /// Separable blur done in place. The horizontal pass runs from source into temp, then the
        /// vertical pass from temp back into source. amount scales the stored offsets, so 2 doubles
        /// the tap spacing while keeping the same weights. Source is left bound as the render
        /// target when it returns.
        /// </summary>
        public void ApplyBlur(RenderTarget2D source, RenderTarget2D temp, float amount)
        {
            graphics.GraphicsDevice.SetRenderTarget(temp);
            graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1, 0);

            // One scratch array serves both passes. Its size comes from the weight count, which
            // matches the 15 offsets.
            Vector2[] offsetsH = new Vector2[mWeightsH.Length];

            for (int x = 0; x < mOffsetsH.Length; x++)
            {
                offsetsH[x] = mOffsetsH[x] * amount;
            }
            mGame.mBlurPostEffect.CurrentTechnique = mGame.mBlurPostEffect.Techniques["GaussianBlur"];
            mGame.mBlurPostEffect.Parameters["ITexture"].SetValue(source);
            mGame.mBlurPostEffect.Parameters["weights"].SetValue(mWeightsH);
            mGame.mBlurPostEffect.Parameters["offsets"].SetValue(offsetsH);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, mGame.mBlurPostEffect);

            spriteBatch.Draw(source,
                             new Rectangle(0, 0, source.Width, source.Height),
                             Color.White);

            spriteBatch.End();

            graphics.GraphicsDevice.SetRenderTarget(source);

            for (int x = 0; x < mOffsetsV.Length; x++)
            {
                offsetsH[x] = mOffsetsV[x] * amount;
            }
            mGame.mBlurPostEffect.Parameters["ITexture"].SetValue(temp);
            mGame.mBlurPostEffect.Parameters["weights"].SetValue(mWeightsV);
            mGame.mBlurPostEffect.Parameters["offsets"].SetValue(offsetsH);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, mGame.mBlurPostEffect);

            spriteBatch.Draw(temp,
                             new Rectangle(0, 0, source.Width, source.Height),
                             Color.White);

            spriteBatch.End();
        }

        /// <summary>
        /// A triangle ramp over a 0-1 hurt value that peaks at 0.75 when blur is 0.85. 0.425 gives
        /// 0.375, 0.925 gives 0.375 and 1 gives 0. Values above 1 come out negative.
        /// </summary>
        float GetBlurAmount(float blur)
        {
            float ret = 0.75f;
            if (blur > 0.85f)
                return ret * (1f - ((blur - 0.85f) / (1f - 0.85f)));
            return ret * (blur / 0.85f);
        }

        /// <summary>
        /// Binds renderTarget, then stretches texture over all of it, opaque, through the given
        /// effect.
        /// </summary>
        private void DrawFullscreenQuad(Texture2D texture, 
            RenderTarget2D renderTarget, Effect effect)
        {
            graphics.GraphicsDevice.SetRenderTarget(renderTarget);
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect);
        }

        /// <summary>
        /// Draws into whatever target is bound, at width by height from the top-left corner.
        /// </summary>
        private void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Bloom in four passes over three targets. It extracts pixels brighter than BloomThreshold
        /// from curBuffer into tempBuffer, blurs them horizontally into tempBuffer2, blurs
        /// vertically back into tempBuffer, then combines into tempBuffer2 with curBuffer as the
        /// base image. The result is left in tempBuffer2, which is slot 2 when PostSceneEffects
        /// calls it, the slot CommitScene presents. These blurs take BlurAmount through
        /// SetBlurEffectParameters, not the fixed 15-tap kernels.
        /// </summary>
        public void DrawBloom(RenderTarget2D curBuffer, RenderTarget2D tempBuffer,
            RenderTarget2D tempBuffer2)
        {
            mGame.mBloomPostEffect.CurrentTechnique = mGame.mBloomPostEffect.Techniques["BloomExtract"];
            mGame.mBloomPostEffect.Parameters["BloomThreshold"].SetValue(BloomThreshold);
            DrawFullscreenQuad(curBuffer, tempBuffer, mGame.mBloomPostEffect);

            SetBlurEffectParameters(1.0f / tempBuffer.Width, 0);
            mGame.mBlurPostEffect.CurrentTechnique = mGame.mBlurPostEffect.Techniques["GaussianBlur"];
            DrawFullscreenQuad(tempBuffer, tempBuffer2, mGame.mBlurPostEffect);

            // The vertical step uses tempBuffer's height. Both temp buffers are the same size when
            // PostSceneEffects calls this.
            SetBlurEffectParameters(0, 1.0f / tempBuffer.Height);
            DrawFullscreenQuad(tempBuffer2, tempBuffer, mGame.mBlurPostEffect);

            graphics.GraphicsDevice.SetRenderTarget(tempBuffer2);
            mGame.mBloomPostEffect.CurrentTechnique = mGame.mBloomPostEffect.Techniques["BloomCombine"];
            EffectParameterCollection bloomparams = mGame.mBloomPostEffect.Parameters;
            bloomparams["BloomIntensity"].SetValue(BloomIntensity);
            bloomparams["BaseIntensity"].SetValue(BaseIntensity);
            bloomparams["BloomSaturation"].SetValue(BloomSaturation);
            bloomparams["BaseSaturation"].SetValue(BaseSaturation);
            // The base image goes into texture slot 1 by hand, because SpriteBatch binds only the
            // sprite texture, here the blurred bright pass, to slot 0.
            graphics.GraphicsDevice.Textures[1] = curBuffer;
            // Drawn into the target bound just above, at curBuffer's size.
            DrawFullscreenQuad(tempBuffer, curBuffer.Width, curBuffer.Height, mGame.mBloomPostEffect);
        }

        /// <summary>
        /// Unlike SetBlurParams, this sizes the kernel from the effect's own weights array and uses
        /// BlurAmount as sigma. A 15-element array gives the same seven pairs. The arrays are
        /// allocated fresh on each call.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter = mGame.mBlurPostEffect.Parameters["weights"];
            EffectParameter offsetsParameter = mGame.mBlurPostEffect.Parameters["offsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0, BlurAmount);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1, BlurAmount);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Runs the per-player post chain, reading blur slot 0 as its input. It blends in motion
        /// blur, then writes bloom or a plain copy into slot 2, then, while the player is hurt,
        /// blurs slot 2 horizontally into slot 1. CommitScene finishes the chain. pno must be a
        /// player with allocated targets.
        /// </summary>
        public void PostSceneEffects(int pno, int numViewports)
        {
            // A SpriteBatch with a custom effect needs its own projection. This one maps the blur
            // target's pixel rectangle to clip space, shifted half a pixel so texel centres line
            // up with pixel centres.
            Matrix halfPixelOffsetBlur = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            Matrix viewportBlur = Matrix.CreateOrthographicOffCenter(0,
                mGame.mRender.mBlurRenderTarget[pno,0].Width,
                mGame.mRender.mBlurRenderTarget[pno, 0].Height, 0, 0, 1);

            mGame.mBlurPostEffect.Parameters["MatrixTransform"].SetValue(
                halfPixelOffsetBlur * viewportBlur);

            PostBlurRender(pno);


            // Bloom toggles when Right Stick, LB and RB are all down on controller one. Holding
            // the chord toggles only once: the first frame sets mButtonHeld and flips
            // mEnableBloom, later held frames clear enableBloom, and the first frame after release
            // clears mButtonHeld.
            bool enableBloom = false;
            if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.RightStick) &&
                GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.LeftShoulder) &&
                GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.RightShoulder))
                enableBloom = true;

            if (mButtonHeld && enableBloom == true)
                enableBloom = false;
            else
                if (mButtonHeld && enableBloom == false)
                    mButtonHeld = false;
                else
                    if (!mButtonHeld && enableBloom == true)
                    {
                        mButtonHeld = true;
                        mEnableBloom ^= true;
                    }

            if (mEnableBloom)
                DrawBloom(mBlurRenderTarget[pno, 0], mBlurRenderTarget[pno, 1], mBlurRenderTarget[pno, 2]);
            else
            {
                // Without bloom, slot 0 is copied unchanged into slot 2, so the later steps find
                // the image in the same slot either way.
                graphics.GraphicsDevice.SetRenderTarget(mBlurRenderTarget[pno, 2]);

                mGame.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                spriteBatch.Begin(SpriteSortMode.Deferred,
					BlendState.Opaque, null, null, null, mGame.mBlurPostEffect);

                mGame.mBlurPostEffect.CurrentTechnique = mGame.mBlurPostEffect.Techniques["CopyScreen"];

                int select = 0;

                mGame.mBlurPostEffect.Parameters["ITexture"].SetValue(mGame.mRender.mBlurRenderTarget[pno, select]);
                spriteBatch.Draw(
					mGame.mRender.mBlurRenderTarget[pno, select],
                                 new Rectangle(0, 0, mBlurRenderTarget[pno, select].Width, mBlurRenderTarget[pno, select].Height),
                                 Color.White);

                spriteBatch.End();
            }

            // First half of the hurt effect: slot 2 is blurred horizontally into slot 1 with the
            // fixed kernel, weighted by BlurBase from GetBlurAmount and by the filter texture in
            // ITexture3. The vertical half runs in CommitScene.
            if (mGame.mPlayerHurtEffect[pno] > 0)
            {
                mGame.GraphicsDevice.DepthStencilState = mGame.mStencilState;

                mGame.GraphicsDevice.SetRenderTarget(mGame.mRender.mBlurRenderTarget[pno, 1]);
                mGame.mBlurPostEffect.CurrentTechnique = mGame.mBlurPostEffect.Techniques["BlurFullScreen"];
                mGame.mBlurPostEffect.Parameters["weights"].SetValue(mWeightsH);
                mGame.mBlurPostEffect.Parameters["offsets"].SetValue(mOffsetsH);
                mGame.mBlurPostEffect.Parameters["BlurBase"].SetValue(GetBlurAmount(mGame.mPlayerHurtEffect[pno]));
                mGame.mBlurPostEffect.Parameters["ITexture3"].SetValue(mGame.mFilter);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, mGame.mBlurPostEffect);

                spriteBatch.Draw(
					mGame.mRender.mBlurRenderTarget[pno, 2],
                                 new Rectangle(0, 0, mGame.mRender.mBlurRenderTarget[pno, 0].Width, mGame.mRender.mBlurRenderTarget[pno, 0].Height),
                                 Color.White);

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Presents a player's finished image into whatever target the caller has bound; it binds
        /// none itself. While the player is hurt, it runs the vertical blur pass over slot 1,
        /// completing the horizontal pass that PostSceneEffects left there. Otherwise it copies
        /// slot 2.
        /// </summary>
        public void CommitScene(int pno)
        {
            if(mGame.mPlayerHurtEffect[pno] > 0)
            {
                // Both hurt passes set the same BlurBase, so the horizontal and vertical blur
                // strengths always match.
                mGame.mBlurPostEffect.CurrentTechnique = mGame.mBlurPostEffect.Techniques["BlurFullScreen"];
                mGame.mBlurPostEffect.Parameters["weights"].SetValue(mWeightsV);
                mGame.mBlurPostEffect.Parameters["offsets"].SetValue(mOffsetsV);
                mGame.mBlurPostEffect.Parameters["ITexture3"].SetValue(mGame.mFilter);
                mGame.mBlurPostEffect.Parameters["BlurBase"].SetValue(GetBlurAmount(mGame.mPlayerHurtEffect[pno]));

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, mGame.mBlurPostEffect);

                spriteBatch.Draw(
					mGame.mRender.mBlurRenderTarget[pno, 1],
                                 new Rectangle(0, 0, mBlurRenderTarget[pno, 1].Width, mBlurRenderTarget[pno, 1].Height),
                                 Color.White);

                spriteBatch.End();
            }
            else
            {
                mGame.GraphicsDevice.BlendState = BlendState.AlphaBlend;

                spriteBatch.Begin(SpriteSortMode.Deferred,
					BlendState.Opaque, null, null, null, mGame.mBlurPostEffect);

                mGame.mBlurPostEffect.CurrentTechnique = mGame.mBlurPostEffect.Techniques["CopyScreen"];

                int select = 0;


				mGame.mBlurPostEffect.Parameters["ITexture"].SetValue(
					mGame.mRender.mBlurRenderTarget[pno, select]);

				spriteBatch.Draw(
					mGame.mRender.mBlurRenderTarget[pno, 2],
									 new Rectangle(0, 0, mBlurRenderTarget[pno, 2].Width, mBlurRenderTarget[pno, 2].Height),
									 Color.White);

                spriteBatch.End();
			}

		}

		/// <summary>
		/// When motion blur is on, draws slot 0 into slot 2 with the game's inverse-alpha blend
		/// state at full alpha; otherwise it does nothing. Slot 2 stays bound afterwards, and the
		/// device blend is reset to AlphaBlend.
		/// </summary>
		public void PreBlurRender(int pno)
		{
            if (mMotionBlur[pno] > 0.1f)
            {
                mGame.GraphicsDevice.SetRenderTarget(mGame.mRender.mBlurRenderTarget[pno, 2]);

                spriteBatch.Begin(SpriteSortMode.Deferred,
                    mGame.mInverseAlpha, null, null, null, mGame.mBlurPostEffect);

                mGame.mBlurPostEffect.CurrentTechnique = mGame.mBlurPostEffect.Techniques["MotionBlur"];
                mGame.mBlurPostEffect.Parameters["Alpha"].SetValue(1.0f);

                spriteBatch.Draw(
					mGame.mRender.mBlurRenderTarget[pno, 0],
                                 new Rectangle(0, 0, mBlurRenderTarget[pno, 1].Width, mBlurRenderTarget[pno, 1].Height),
                                 Color.White);

                spriteBatch.End();
                mGame.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            }
		}
		
		/// <summary>
		/// Blends slot 2 over the currently bound target at mMotionBlur alpha, through the game's
		/// colour-only blend state. Slot 2 still holds what was last written there, so the earlier
		/// image lies over the new one as a trail. PostSceneEffects calls this before it changes
		/// targets.
		/// </summary>
		public void PostBlurRender(int pno)
		{
			if (mMotionBlur[pno] > 0.1f)
			{
				spriteBatch.Begin(SpriteSortMode.Deferred,
					mGame.mSetColorOnlyBlend, null, null, null, mGame.mBlurPostEffect);

				mGame.mBlurPostEffect.CurrentTechnique = mGame.mBlurPostEffect.Techniques["MotionBlur"];
				mGame.mBlurPostEffect.Parameters["Alpha"].SetValue(mMotionBlur[pno]);

				spriteBatch.Draw(
					mGame.mRender.mBlurRenderTarget[pno, 2],
					new Rectangle(0, 0, mBlurRenderTarget[pno, 1].Width, mBlurRenderTarget[pno, 1].Height),
									 Color.White);

				spriteBatch.End();
				mGame.GraphicsDevice.BlendState = BlendState.AlphaBlend;

			}
		}

        /// <summary>
        /// Selects the player for GetShadowMap and ShadowMapDebugDraw without starting a shadow
        /// pass.
        /// </summary>
        public void SetShadowIndex(int playerNo)
        {
            mShadowPlayerIdx = playerNo;
        }

        /// <summary>
        /// Switches shadow drawing to the instanced technique and records that, so later blend and
        /// skinned disables return to the instanced technique rather than the plain one.
        /// </summary>
        public void ShadowMapEnableInstancedMode()
        {
            mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRenderInstanced"];
            mInInstancedMode = true;
        }

        public void ShadowMapDisableInstancedMode()
        {
            mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRender"];
            mInInstancedMode = false;
        }

        /// <summary>
        /// Leaves mInInstancedMode alone. ShadowMapDisableInstancedSkinnedMode returns to the plain
        /// instanced technique.
        /// </summary>
        public void ShadowMapEnableInstancedSkinnedMode()
        {
            mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRenderSkinnedInstanced"];
        }

        public void ShadowMapDisableInstancedSkinnedMode()
        {
            mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRenderInstanced"];
        }

        /// <summary>
        /// Picks the blend-shape technique that matches the current instanced mode and sets the
        /// blend weight.
        /// </summary>
        public void ShadowMapBlendEnable(float blendValue)
        {
            if (mInInstancedMode)
                mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRenderBlendshapeInstanced"];
            else
                mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRenderBlendshape"];
            mShadowMapEffect.Parameters["BlendShapeValue"].SetValue(blendValue);
        }

        public void ShadowMapBlendDisable()
        {
            if (mInInstancedMode)
                mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRenderInstanced"];
            else
                mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRender"];
        }

        /// <summary>
        /// Selects the skinned technique and loads the bone palette from the animation player's
        /// current pose. It does not check instanced mode.
        /// </summary>
        public void ShadowMapSkinnedEnable(SkinnedModel.AnimationPlayer anim)
        {
            mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRenderSkinned"];
            mShadowMapEffect.Parameters["Bones"].SetValue(anim.GetSkinTransforms());
        }

        /// <summary>
        /// Returns to the base technique for the current instanced mode.
        /// </summary>
        public void ShadowMapSkinnedDisable()
        {
            if (mInInstancedMode)
                mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRenderInstanced"];
            else
                mShadowMapEffect.CurrentTechnique = mShadowMapEffect.Techniques["ShadowMapRender"];
        }

        /// <summary>
        /// Binds the back buffer again, after which the shadow map can be sampled as a texture.
        /// </summary>
        public void ShadowMapEnd()
        {
				graphics.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Debug view that draws the selected player's shadow map into the top-left quarter-width,
        /// half-height area of the current viewport. It opens its own SpriteBatch, so it must not
        /// run inside another Begin/End.
        /// </summary>
        public void ShadowMapDebugDraw()
        {
            Rectangle position;


				Viewport viewport = graphics.GraphicsDevice.Viewport;
				position = new Rectangle(viewport.X, graphics.GraphicsDevice.Viewport.Y,
					graphics.GraphicsDevice.Viewport.Width / 4, graphics.GraphicsDevice.Viewport.Height / 2);

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            spriteBatch.Draw(mShadowMapRenderTarget[mShadowPlayerIdx], position, Color.White);
            spriteBatch.End();
        }

        public Effect GetShadowMapEffect()
        {
            return mShadowMapEffect;
        }

        /// <summary>
        /// Returns the target of the player set by ShadowMapBegin or SetShadowIndex. It is null for
        /// a player beyond the count given to InitShadowMap.
        /// </summary>
        public Texture2D GetShadowMap()
        {
            return mShadowMapRenderTarget[mShadowPlayerIdx];
        }

        /// <summary>
        /// Queues a prebuilt vertex and index buffer for the swaying draw in
        /// DrawDeferredRenderObjectsPreParticles, with swayTimer carried in mV0.X. mAlphaFade holds
        /// alpha only while the entry is fetched and handed back, then the old value is restored,
        /// so the temporary value is visible only to code reached from those two calls.
        /// </summary>
        public void DrawTextureVertsSway(Texture2D text, VertexBuffer vert, IndexBuffer indices, float swayTimer, float alpha)
		{
			float oldAlpha = mGame.mRender.mAlphaFade;
			mGame.mRender.mAlphaFade = alpha;
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();

            newInfo.mType = RenderType.VertsSway;
            newInfo.mTexture = text;
            newInfo.mV0 = new Vector3(swayTimer, 0, 0);
            newInfo.mVertexSway = vert;
            newInfo.mIndexSway = indices;
            DeferredRender.SetRenderObject(newInfo);
			mGame.mRender.mAlphaFade = oldAlpha;
        }

		/// <summary>
		/// Draws at once with whatever vertex and index buffers are bound on the device, so the
		/// caller binds them first. It draws numIndices / 3 triangles.
		/// </summary>
		public void DrawTextureVertsDeferredRender(Texture2D text, int numVerts, int numIndices)
        {
			effect.CurrentTechnique = effect.Techniques["TextureTechniqueColorVertex"];

			effect.Parameters["textureSample"].SetValue(text);


			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();

				graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 0, numIndices / 3);

			}
        }

        /// <summary>
        /// Draws a black copy at position + shadowAdd first, then the coloured text on top. It must
        /// run inside a SpriteBatch Begin/End.
        /// </summary>
        public void OutputString(SpriteFont font, String str, Color col, Vector2 position, Vector2 shadowAdd, float fontScale)
        {
            spriteBatch.DrawString(font, str, position + shadowAdd, Color.Black, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, str, position, col, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Maps a button name, in any case, to the single character the xboxController font draws
        /// for that button. Unknown names give an empty string.
        /// </summary>
        public string ChangeButtonString(string str)
        {
            switch (str.ToUpper())
            {
            case "X": return "&";
            case "Y": return "(";
            case "A": return "'";
            case "B": return ")";
            case "RT": return "+";
            case "LT": return ",";
            case "BACK": return "#";
            case "LB": return "-";
            case "RB": return "*";
            case "START": return "%";
            }
            return "";
        }

        /// <summary>
        /// Draws the glyph 50 units (times scale) above the text line, then moves position right by
        /// the glyph's width so the following text starts after it.
        /// </summary>
        public void OutputButton(String str, Color col, ref Vector2 position, float scale)
        {
            str = ChangeButtonString(str);
            spriteBatch.DrawString(xboxController, str, position + (new Vector2(0, -50) * scale), col, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);
            position.X += xboxController.MeasureString(str).X * scale;
        }

        /// <summary>
        /// Draws text with inline button glyphs written as [NAME]. Characters collect in buttonStr:
        /// '[' flushes them as text and starts a name, ']' draws the name as a glyph, and '\n'
        /// flushes and moves to the start of the next line. For example, "Press [A] now" draws
        /// "Press ", the A glyph, then " now". It opens and closes its own SpriteBatch.
        /// </summary>
        public void DrawButtonString(SpriteFont font, String str, Color col, Color buttonCol, Vector2 position, Vector2 shadowAdd, float buttonScale, float fontScale)
        {
            spriteBatch.Begin();
            Vector2 workingPosition = position;
            bool insideButton = false;
            String buttonStr = "";
            for (int x = 0; x < str.Length; x++)
            {
                if (str[x] == '[')
                {
                    OutputString(font, buttonStr, col, workingPosition, shadowAdd, fontScale);
                    workingPosition.X += font.MeasureString(buttonStr).X * fontScale;
                    insideButton = true;
                    buttonStr = "";
                }
                else if (str[x] == ']')
                {
                    insideButton = false;
                    OutputButton(buttonStr, buttonCol, ref workingPosition, buttonScale);
                    buttonStr = "";
                }
                else if (str[x] == '\n')
                {
                    OutputString(font, buttonStr, col, workingPosition, shadowAdd, fontScale);
                    workingPosition.X = position.X;
                    workingPosition.Y += font.LineSpacing * fontScale;
                    buttonStr = "";
                }
                else
                    buttonStr += str[x];
            }
            // Trailing text is flushed unless the string ended inside an open bracket, in which
            // case the partial name is not drawn.
            if (!insideButton)
            {
                OutputString(font, buttonStr, col, workingPosition, shadowAdd, fontScale);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Replays the first count queued entries for one player, in list order, and draws each one
        /// through the effect technique chosen by its type. Entries with mPlayerNo -1 draw for
        /// every player. Each entry sets AlphaFade. Dialog entries run with Fade forced to 1 and
        /// restore it to fade afterwards. Branches that change depth-stencil state put stencilState
        /// back when they finish, so each entry starts from the caller's state. Same-texture
        /// instanced quads are gathered into one instanced draw the first time the loop meets one
        /// of them.
        /// </summary>
        public void DrawDeferredRenderObjects(List<DeferredRenderInfo> list, int count, int playerNo, DepthStencilState stencilState, float fade)
        {
            graphics.GraphicsDevice.DepthStencilState = stencilState;

            // oldFade scales string colours. It is 1 while a dialog entry is drawn and fade
            // otherwise.
            float oldFade = fade;

            for (int x = 0; x < count; x++)
            {
                DeferredRenderInfo info = list[x];
                if (info.mPlayerNo == -1 || info.mPlayerNo == playerNo)
                {
                    // AlphaFade is set for every entry, so none inherits the previous entry's
                    // value.
                    effect.Parameters["AlphaFade"].SetValue(info.mAlphaFade);
                    if (info.mDialog)
                    {
                        mGame.mRender.effect.Parameters["Fade"].SetValue(1f);
                        oldFade = 1;
                    }
                    switch (info.mType)
                    {
                        case RenderType.Texture:
                            {
                                // Draw-state filter: the entry draws only when tagged Both or with
                                // the pass DeferredRender is currently rendering. The break leaves
                                // the switch, so the entry is skipped.
                                if (info.mDrawState != DeferredRender.DrawState.Both &&
                                    info.mDrawState != DeferredRender.mDrawStateRender)
                                    break;
                            }

                            // Glow quads draw with the stencil-writing state, and stencilState is
                            // restored after the draw.
                            if (info.mGlow)
                                graphics.GraphicsDevice.DepthStencilState = mGame.mStencilStateWrite;
                            effect.CurrentTechnique = effect.Techniques["TextureTechnique"];

                            effect.Parameters["textureSample"].SetValue(info.mTexture);

                            Color rect = Color.White;
                            rect.PackedValue = info.mCol0;

                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();

                                // Corners follow triangle-strip order. With the queue helpers'
                                // layout that is (x,y), (x,y2), (x2,y), (x2,y2), so two triangles
                                // cover the quad.
                                mTextureVertexColor4[0].mPosition = info.mV0;
                                mTextureVertexColor4[0].mTextCoord = info.mUV0;
                                mTextureVertexColor4[0].mColor.PackedValue = info.mCol0;
                                mTextureVertexColor4[1].mPosition = info.mV1;
                                mTextureVertexColor4[1].mTextCoord = info.mUV1;
                                mTextureVertexColor4[1].mColor.PackedValue = info.mCol1;
                                mTextureVertexColor4[2].mPosition = info.mV2;
                                mTextureVertexColor4[2].mTextCoord = info.mUV2;
                                mTextureVertexColor4[2].mColor.PackedValue = info.mCol2;
                                mTextureVertexColor4[3].mPosition = info.mV3;
                                mTextureVertexColor4[3].mTextCoord = info.mUV3;
                                mTextureVertexColor4[3].mColor.PackedValue = info.mCol3;
                                graphics.GraphicsDevice.DrawUserPrimitives(
                                PrimitiveType.TriangleStrip, mTextureVertexColor4, 0, 2);
                            }

                            if (info.mGlow)
                                graphics.GraphicsDevice.DepthStencilState = stencilState;

                            break;
                        case RenderType.TextureInstanced:

                            // An entry already folded into an earlier instanced batch has
                            // mBatched set and draws nothing here. DrawTexture and DrawTextureGlow
                            // clear mBatched when they queue an entry.
                            if (!info.mBatched)
                            {
                                int numInstances = 0;
                                // Batching scans forward from the current entry and gathers every
                                // later TextureInstanced entry for this player and draw state that
                                // uses the same texture, up to kMaxRenderInst. Each gathered entry
                                // gets mBatched set, so when the outer loop reaches it, it is
                                // skipped rather than drawn twice. Only TextureInstanced entries
                                // with a matching texture and a clear mBatched are packed as
                                // instances.
                                for (int x2 = x; x2 < count; x2++)
                                {
                                    // Batch objects that use the same texture
                                    DeferredRenderInfo curInfo = list[x2];

                                    // An entry outside the current draw pass is neither drawn nor
                                    // marked, so it stays available for the pass it belongs to.
                                    if (curInfo.mDrawState != DeferredRender.DrawState.Both && curInfo.mDrawState != DeferredRender.mDrawStateRender)
                                        continue;
                                    if (curInfo.mPlayerNo == -1 || playerNo == curInfo.mPlayerNo)
                                    {
                                        // Once kMaxRenderInst entries are gathered, the rest stay
                                        // unmarked. The outer loop reaches them later and starts a
                                        // new batch from there.
                                        if (!curInfo.mBatched && numInstances < kMaxRenderInst && curInfo.mTexture == info.mTexture && curInfo.mType == RenderType.TextureInstanced)
                                        {
                                            // Each corner position goes into the first three
                                            // columns of one row. UVs come from the shared quad
                                            // and match the ones DrawTexture and DrawTextureGlow
                                            // store.
                                            mInstancedMatrix[numInstances].M11 = curInfo.mV0.X;
                                            mInstancedMatrix[numInstances].M12 = curInfo.mV0.Y;
                                            mInstancedMatrix[numInstances].M13 = curInfo.mV0.Z;
                                            mInstancedMatrix[numInstances].M21 = curInfo.mV1.X;
                                            mInstancedMatrix[numInstances].M22 = curInfo.mV1.Y;
                                            mInstancedMatrix[numInstances].M23 = curInfo.mV1.Z;
                                            mInstancedMatrix[numInstances].M31 = curInfo.mV2.X;
                                            mInstancedMatrix[numInstances].M32 = curInfo.mV2.Y;
                                            mInstancedMatrix[numInstances].M33 = curInfo.mV2.Z;
                                            mInstancedMatrix[numInstances].M41 = curInfo.mV3.X;
                                            mInstancedMatrix[numInstances].M42 = curInfo.mV3.Y;
                                            mInstancedMatrix[numInstances].M43 = curInfo.mV3.Z;


                                            // ToVector4 gives 0-1 channels, so a packed colour
                                            // with every byte 127 becomes about 0.5 in each
                                            // column-4 entry.
                                            Color col = new Color();
                                            col.PackedValue = curInfo.mCol0;
                                            Vector4 colV4 = col.ToVector4();

                                            mInstancedMatrix[numInstances].M14 = colV4.X;
                                            mInstancedMatrix[numInstances].M24 = colV4.Y;
                                            mInstancedMatrix[numInstances].M34 = colV4.Z;

                                            mInstancedMatrix[numInstances].M44 = colV4.W;

                                            curInfo.mBatched = true;
                                            numInstances++;
                                        }
                                    }
                                }

                                if (numInstances > 0)
                                {
                                    // Unbinding first means the instance buffer is not attached to
                                    // the device while its data is replaced.
                                    mGame.GraphicsDevice.SetVertexBuffer(null);
                                    // Discard lets the driver hand back fresh memory instead of
                                    // waiting on the previous batch's draw. Only the first
                                    // numInstances matrices are uploaded.
                                    mRenderInstancedBuffer.SetData
                                    (mInstancedMatrix, 0, numInstances, SetDataOptions.Discard);

                                    // The starting entry's texture is used for the whole batch,
                                    // and the match test guarantees every gathered entry has that
                                    // same texture.
                                    effect.Parameters["textureSample"].SetValue(info.mTexture);
                                    mGame.GraphicsDevice.Indices = mRenderIndexBuffer;
                                    // Stream 0 supplies the four shared corners, and stream 1
                                    // supplies one matrix per instance (instance frequency 1).
                                    mGame.GraphicsDevice.SetVertexBuffers(
                                        new VertexBufferBinding(mRenderVertBuffer, 0, 0),
                                        new VertexBufferBinding(mRenderInstancedBuffer, 0, 1));

                                    effect.CurrentTechnique = effect.Techniques["TextureRenderInstances"];
                                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                                    {
                                        pass.Apply();

                                        // Four vertices and two triangles per instance, drawn
                                        // numInstances times. Each corner picks its row of the
                                        // instance matrix through mParticleIndex.
                                        mGame.GraphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2, numInstances);
                                    }
                                }
                            }
                            break;
                        case RenderType.TextureTriangle:
                            // A single triangle with its own UVs, drawn with TextureTechniqueWrap.
                            // This branch has no draw-state filter.
                            effect.CurrentTechnique = effect.Techniques["TextureTechniqueWrap"];

                            effect.Parameters["textureSampleWrap"].SetValue(info.mTexture);
                            Color rectTri = Color.White;
                            rectTri.PackedValue = info.mCol0;
                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();

                                mTextureVertexColor4[0].mPosition = info.mV0;
                                mTextureVertexColor4[0].mTextCoord = info.mUV0;
                                mTextureVertexColor4[0].mColor.PackedValue = info.mCol0;
                                mTextureVertexColor4[1].mPosition = info.mV1;
                                mTextureVertexColor4[1].mTextCoord = info.mUV1;
                                mTextureVertexColor4[1].mColor.PackedValue = info.mCol1;
                                mTextureVertexColor4[2].mPosition = info.mV2;
                                mTextureVertexColor4[2].mTextCoord = info.mUV2;
                                mTextureVertexColor4[2].mColor.PackedValue = info.mCol2;
                                // A three-vertex strip is one triangle, so only the first three
                                // scratch slots are filled.
                                graphics.GraphicsDevice.DrawUserPrimitives(
                                PrimitiveType.TriangleStrip, mTextureVertexColor4, 0, 1);
                            }
                            break;

                        case RenderType.TextureDialogEffect:
                            if (info.mGlow)
                                graphics.GraphicsDevice.DepthStencilState = mGame.mStencilStateWrite;
                            // The dialog texture goes in textureSample and mGame.mElectric in
                            // textureSampleWrap, animated by mElectricMovement.
                            effect.CurrentTechnique = effect.Techniques["TextureDialogTechnique"];
                            effect.Parameters["SwayTimer"].SetValue(mElectricMovement);

                            effect.Parameters["textureSample"].SetValue(info.mTexture);
                            effect.Parameters["textureSampleWrap"].SetValue(mGame.mElectric);
                            Color rectDialog = Color.White;
                            rectDialog.PackedValue = info.mCol0;

                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();

                                mTextureVertexColor4[0].mPosition = info.mV0;
                                mTextureVertexColor4[0].mTextCoord = info.mUV0;
                                mTextureVertexColor4[0].mColor.PackedValue = info.mCol0;
                                mTextureVertexColor4[1].mPosition = info.mV1;
                                mTextureVertexColor4[1].mTextCoord = info.mUV1;
                                mTextureVertexColor4[1].mColor.PackedValue = info.mCol1;
                                mTextureVertexColor4[2].mPosition = info.mV2;
                                mTextureVertexColor4[2].mTextCoord = info.mUV2;
                                mTextureVertexColor4[2].mColor.PackedValue = info.mCol2;
                                mTextureVertexColor4[3].mPosition = info.mV3;
                                mTextureVertexColor4[3].mTextCoord = info.mUV3;
                                mTextureVertexColor4[3].mColor.PackedValue = info.mCol3;
                                graphics.GraphicsDevice.DrawUserPrimitives(
                                PrimitiveType.TriangleStrip, mTextureVertexColor4, 0, 2);
                            }

                            if (info.mGlow)
                                graphics.GraphicsDevice.DepthStencilState = stencilState;

                            break;

                        case RenderType.TextureWrap:
                            // TextureWrap entries draw with mNoStencilState, and stencilState is
                            // restored straight after.
                            graphics.GraphicsDevice.DepthStencilState = mGame.mNoStencilState;
                            effect.CurrentTechnique = effect.Techniques["TextureTechniqueWrap"];

                            effect.Parameters["textureSampleWrap"].SetValue(info.mTexture);

                            Color rectWrap = Color.White;
                            rectWrap.PackedValue = info.mCol0;

                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();

                                mTextureVertexColor4[0].mPosition = info.mV0;
                                mTextureVertexColor4[0].mTextCoord = info.mUV0;
                                mTextureVertexColor4[0].mColor.PackedValue = info.mCol0;
                                mTextureVertexColor4[1].mPosition = info.mV1;
                                mTextureVertexColor4[1].mTextCoord = info.mUV1;
                                mTextureVertexColor4[1].mColor.PackedValue = info.mCol1;
                                mTextureVertexColor4[2].mPosition = info.mV2;
                                mTextureVertexColor4[2].mTextCoord = info.mUV2;
                                mTextureVertexColor4[2].mColor.PackedValue = info.mCol2;
                                mTextureVertexColor4[3].mPosition = info.mV3;
                                mTextureVertexColor4[3].mTextCoord = info.mUV3;
                                mTextureVertexColor4[3].mColor.PackedValue = info.mCol3;
                                graphics.GraphicsDevice.DrawUserPrimitives(
                                PrimitiveType.TriangleStrip, mTextureVertexColor4, 0, 2);
                            }
                            graphics.GraphicsDevice.DepthStencilState = stencilState;
                            break;
                        // An arc fan drawn as a strip that alternates centre and rim points. mV3
                        // packs start angle, end angle and radius, and mCol1 the segment count.
                        // Angle a puts the rim at pos + xdir·sin(a)·r + ydir·cos(a)·r, so a = 0
                        // lies along ydir. For example, 4 segments from 0 to π use angles 0, π/4,
                        // π/2, 3π/4 and π: 10 vertices and 8 strip triangles, of which the 4
                        // spanning neighbouring rim points have area.
                        case RenderType.OpenCircle:
                            Vector3 pos = info.mV0;
                            Vector3 xdir = info.mV1;
                            Vector3 ydir = info.mV2;
                            float startPos = info.mV3.X;
                            float endPos = info.mV3.Y;
                            float rad = info.mV3.Z;
                            UInt32 colCircle = info.mCol0;
                            int numComponents = (int)info.mCol1;

                            // The 50-slot scratch array allows at most 24 segments. A larger count
                            // skips the entry without drawing.
                            if ((numComponents * 2 + 2) <= mVertexPositionColor50.Length)
                            {
                                for (int i = 0; i < numComponents+1; i++)
                                {
                                    float frameVal = (startPos) + (((float)i) / (float)(numComponents)) * (endPos - startPos);

                                    mVertexPositionColor50[i * 2].Position = pos;
                                    mVertexPositionColor50[i * 2].Color.PackedValue = colCircle;
                                    mVertexPositionColor50[i * 2 + 1].Position = pos + xdir * (float)Math.Sin(frameVal) * rad + ydir * (float)Math.Cos(frameVal) * rad;
                                    mVertexPositionColor50[i * 2 + 1].Color.PackedValue = colCircle;
                                }

                                effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];
                                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                                {
                                    pass.Apply();
                                    graphics.GraphicsDevice.DrawUserPrimitives(
                                    PrimitiveType.TriangleStrip, mVertexPositionColor50, 0, numComponents * 2);
                                }
                            }
                            break;
                        // A full ring between minRad and maxRad. Each angle step adds an inner and
                        // an outer point, and the strip fills the space between them. The segment
                        // count in mCol1 has the same 24 limit as OpenCircle.
                        case RenderType.CircleOnSphere:
                            Vector3 posSphere = info.mV0;
                            Vector3 xdirSphere = info.mV1;
                            Vector3 ydirSphere = info.mV2;
                            float minRad = info.mV3.X;
                            float maxRad = info.mV3.Y;
                            UInt32 colSphere = info.mCol0;
                            int numComponentsSphere = (int)info.mCol1;

                            if ((numComponentsSphere * 2 + 2) <= mVertexPositionColor50.Length)
                            {
                                for (int i = 0; i < numComponentsSphere+1; i++)
                                {
                                    // The last step, i = numComponentsSphere, lands on 2π and
                                    // closes the ring onto the first point. With 6 segments the
                                    // step is π/3.
                                    float frameVal = MathHelper.TwoPi * i / numComponentsSphere;

                                    mVertexPositionColor50[i * 2].Position = posSphere + xdirSphere * (float)Math.Sin(frameVal) * minRad + ydirSphere * (float)Math.Cos(frameVal) * minRad;
                                    mVertexPositionColor50[i * 2].Color.PackedValue = colSphere;
                                    mVertexPositionColor50[i * 2 + 1].Position = posSphere + xdirSphere * (float)Math.Sin(frameVal) * maxRad + ydirSphere * (float)Math.Cos(frameVal) * maxRad;
                                    mVertexPositionColor50[i * 2 + 1].Color.PackedValue = colSphere;
                                }

                                effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];
                                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                                {
                                    pass.Apply();
                                    graphics.GraphicsDevice.DrawUserPrimitives(
                                    PrimitiveType.TriangleStrip, mVertexPositionColor50, 0, numComponentsSphere * 2);
                                }
                            }
                            break;
                        // Four corners in strip order, one colour, untextured.
                        case RenderType.Rectangle:
                            effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];

                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();

                                mVertexPositionColor50[0].Position = info.mV0;
                                mVertexPositionColor50[0].Color.PackedValue = info.mCol0;
                                mVertexPositionColor50[1].Position = info.mV1;
                                mVertexPositionColor50[1].Color.PackedValue = info.mCol0;
                                mVertexPositionColor50[2].Position = info.mV2;
                                mVertexPositionColor50[2].Color.PackedValue = info.mCol0;
                                mVertexPositionColor50[3].Position = info.mV3;
                                mVertexPositionColor50[3].Color.PackedValue = info.mCol0;
                                graphics.GraphicsDevice.DrawUserPrimitives
                                    <VertexPositionColor>(PrimitiveType.TriangleStrip, mVertexPositionColor50, 0, 2);
                            }
                            break;
                        // One segment from mV0 to mV1 in the entry's colour.
                        case RenderType.Line:
                            effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];
                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();

                                mVertexPositionColor50[0].Position = info.mV0;
                                mVertexPositionColor50[0].Color.PackedValue = info.mCol0;
                                mVertexPositionColor50[1].Position = info.mV1;
                                mVertexPositionColor50[1].Color.PackedValue = info.mCol0;

                                graphics.GraphicsDevice.DrawUserPrimitives(
                                PrimitiveType.LineStrip, mVertexPositionColor50, 0, 1);
                            }
                            break;

                        case RenderType.String:
                        case RenderType.GameString:
                        case RenderType.KindaBigString:
                        case RenderType.BigString:
                        case RenderType.BigStringCentered:
                        case RenderType.NormalFontString:
                            {

                                // Defaults for the String family: normal font at 0.35 scale,
                                // button glyphs at 1, and a 3-pixel black shadow. The inner switch
                                // adjusts these per type. Colours are multiplied by oldFade, which
                                // scales all four channels, so a fade of 0.5 halves both alpha and
                                // brightness.
                                SpriteFont fontType = mNormalFont;
                                Color color = Color.White;
                                color.PackedValue = info.mCol0;
                                color *= oldFade;
                                Color color2 = Color.White;
                                color2 *= oldFade;

                                Vector2 position = new Vector2(info.mV0.X, info.mV0.Y);
                                int fontAdd = 3;
                                float buttonScale = 1f;
                                float fontScale = 0.35f;

                                switch (info.mType)
                                {
                                    case RenderType.BigString:
                                    case RenderType.BigStringCentered:
                                        fontScale = 1f;
                                        break;
                                    case RenderType.KindaBigString:
                                        fontScale = 0.75f;
                                        break;
                                    case RenderType.GameString:
                                        buttonScale = 0.45f;
                                        fontScale = 0.50f;
                                        break;
                                    case RenderType.String:
                                        fontAdd = 1;
                                        buttonScale = 0.35f;
                                        break;
                                    case RenderType.NormalFontString:
                                        fontScale = 1f;
                                        fontType = mStandardFont;
                                        break;
                                }

                                // mV1 carries optional overrides set by the queue helpers. X > 0
                                // selects the headings font, Y > 0 replaces fontScale and Z > 0
                                // replaces buttonScale. Zero keeps the per-type default.
                                if (info.mV1.X > 0)
                                {
                                        fontType = mHeadingsFont;
                                }

								if (mDebugForceAllHeadingFont)
									fontType = mHeadingsFont;

                                if (info.mV1.Y > 0)
                                    fontScale = info.mV1.Y;
                                if (info.mV1.Z > 0)
                                    buttonScale = info.mV1.Z;

                                // Strings containing '[' go through DrawButtonString, which does
                                // its own layout and batching. Glow, centring and the mV0.Z growth
                                // are not applied to them.
                                if (info.mString.Contains("["))
                                {
                                    DrawButtonString(fontType, info.mString, color, color2,
                                         position, new Vector2(fontAdd, fontAdd), buttonScale, fontScale);
                                }
                                else
                                {
                                    if (info.mGlow)
                                    {
                                        // Glow text uses an immediate batch with the
                                        // stencil-writing state and the SimpleClip technique.
                                        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, mGame.mStencilStateWrite, null, mGame.mBlurPostEffect);
                                        mGame.mBlurPostEffect.CurrentTechnique = mGame.mBlurPostEffect.Techniques["SimpleClip"];
                                    }
                                    else
                                        spriteBatch.Begin();

                                    // mV0.Z grows the text by (1+Z) about the centre of its
                                    // unscaled box. For a measured size of 100x20 at fontScale 1
                                    // with Z = 0.2, midVec is (-10,-2), so the 120x24 text
                                    // overhangs by 10 and 2 on each side. The shadow offset is not
                                    // scaled.
                                    if (info.mV0.Z != 0)
                                    {

                                        Vector2 midVec = fontType.MeasureString(info.mString);
                                        midVec = -(midVec * (1 + info.mV0.Z) - midVec) / 2;
                                        midVec *= fontScale;
                                        spriteBatch.DrawString(fontType, info.mString, position + midVec + new Vector2(fontAdd, fontAdd), Color.Black, 0f, Vector2.Zero, fontScale * (1 + info.mV0.Z), SpriteEffects.None, 0);
                                        spriteBatch.DrawString(fontType, info.mString, position + midVec, color, 0f, Vector2.Zero, fontScale * (1 + info.mV0.Z), SpriteEffects.None, 0);
                                    }
                                    else if (info.mType == RenderType.BigStringCentered)
                                    {
                                        // Centred on position: the text is offset by half its
                                        // measured size times fontScale.
                                        Vector2 midVec = fontType.MeasureString(info.mString);
                                        midVec = -(midVec / 2);
                                        midVec *= fontScale;
                                        spriteBatch.DrawString(fontType, info.mString, position + midVec + new Vector2(fontAdd, fontAdd), Color.Black, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                                        spriteBatch.DrawString(fontType, info.mString, position + midVec, color, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                                    }
                                    else
                                    {
                                        spriteBatch.DrawString(fontType, info.mString, position + new Vector2(fontAdd, fontAdd), Color.Black, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                                        spriteBatch.DrawString(fontType, info.mString, position, color, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                                    }
                                    spriteBatch.End();
                                }
                            }
                            // SpriteBatch leaves its own depth-stencil state on the device, so the
                            // caller's state is put back for the next entry.
                            graphics.GraphicsDevice.DepthStencilState = stencilState;
                            break;
                        // Draws collision segments raised by their heights. Each endpoint becomes
                        // pos·(csca + h) + centre, because (1 + h/csca)·csca = csca + h. For
                        // example, csca 2 and h 0.1 scale the point by 2.1. The vertex array is
                        // allocated per pass from the list count. Any exception while building or
                        // drawing is caught and dropped, so the entry may draw nothing that frame.
                        case RenderType.LineCollisionHeight:
                            List<Pieces.LineCollision> lCollide = info.mLineCollisionList;
                            effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];
                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();

                                {
                                    VertexPositionColor[] renderVertex = new VertexPositionColor[lCollide.Count * 2];
                                    int vertCount = 0;

                                    float csca = info.mV1.X;
                                    Vector3 pos2 = info.mV0;

                                    try
                                    {
										foreach (Pieces.LineCollision lc in lCollide)
										{
											Pieces.LineCollision lc2 = lc;
											float height = 1 + lc2.mHeight / csca;
											float height2 = 1 + lc2.mHeight2 / csca;
											renderVertex[vertCount].Position = lc2.mPos * height * csca + pos2;
											renderVertex[vertCount + 1].Position = lc2.mPos2 * height2 * csca + pos2;
											renderVertex[vertCount].Color = lc2.pieceInfo.mColor;
											renderVertex[vertCount + 1].Color = lc2.pieceInfo.mColor;
											vertCount += 2;
										}
										if (vertCount > 0)
										{
											graphics.GraphicsDevice.DrawUserPrimitives(
												PrimitiveType.LineList, renderVertex, 0, vertCount / 2);
										}
									}
									catch
									{
									}
								}
							}
							break;

						// Same as the branch above without the height term: endpoints are pos·csca
						// + centre.
						case RenderType.LineCollision:
							List<Pieces.LineCollision> lCollide2 = info.mLineCollisionList;
							effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];

							foreach (EffectPass pass in effect.CurrentTechnique.Passes)
							{
								pass.Apply();

								VertexPositionColor[] renderVertex = new VertexPositionColor[lCollide2.Count * 2];

								int vertCount = 0;

								float csca = info.mV1.X;
								Vector3 pos2 = info.mV0;

								try
                                {
                                    foreach (Pieces.LineCollision lc in lCollide2)
                                    {
                                        renderVertex[vertCount].Position = lc.mPos * csca + pos2;
                                        renderVertex[vertCount + 1].Position = lc.mPos2 * csca + pos2;
                                        renderVertex[vertCount].Color = lc.pieceInfo.mColor;
                                        renderVertex[vertCount + 1].Color = lc.pieceInfo.mColor;
                                        vertCount += 2;
                                    }
                                    if (vertCount > 0)
                                    {
                                        graphics.GraphicsDevice.DrawUserPrimitives(
                                        PrimitiveType.LineList, renderVertex, 0, vertCount / 2);
                                    }
                                }
                                catch
                                {
                                }
                            }
                            break;
                    }
                    // Undoes the dialog fade override, so later entries use the caller's fade
                    // again.
                    if (info.mDialog)
                    {
                        mGame.mRender.effect.Parameters["Fade"].SetValue(fade);
                        oldFade = fade;
                    }
                }
            }
        }

        /// <summary>
        /// Replays the same queue as DrawDeferredRenderObjects but draws only VertsSway entries,
        /// each from its own vertex and index buffers with the sway technique. They are skipped
        /// entirely in lite rendering. In the editor they switch to mGame.mStencilState for the
        /// draw and restore stencilState afterwards. The blend is set to inverse alpha for the
        /// draw, then to mDefaultBlend, not back to whatever was set before.
        /// </summary>
        public void DrawDeferredRenderObjectsPreParticles(List<DeferredRenderInfo> list, int count, int playerNo, DepthStencilState stencilState, float fade)
        {
            graphics.GraphicsDevice.DepthStencilState = stencilState;
            for (int x = 0; x < count; x++)
            {
                DeferredRenderInfo info = list[x];
                if (info.mPlayerNo == -1 || info.mPlayerNo == playerNo)
                {
                    effect.Parameters["AlphaFade"].SetValue(info.mAlphaFade);
                    if (info.mDialog)
                    {
                        mGame.mRender.effect.Parameters["Fade"].SetValue(1f);
                    }
                    switch (info.mType)
                    {
                        case RenderType.VertsSway:
                            if (mGame.mRenderLite)
                                break;
                            if (mGame.mGameState == MainGame.GameState.Editor)
                                graphics.GraphicsDevice.DepthStencilState = mGame.mStencilState;
                            mGame.GraphicsDevice.BlendState = mGame.mInverseAlpha;
                            effect.CurrentTechnique = effect.Techniques["TextureTechniqueColorVertexSway"];

                            effect.Parameters["textureSample"].SetValue(info.mTexture);
                            effect.Parameters["SwayTimer"].SetValue(info.mV0.X);

                            mGame.GraphicsDevice.SetVertexBuffer(info.mVertexSway);
                            mGame.GraphicsDevice.Indices = info.mIndexSway;

							foreach (EffectPass pass in effect.CurrentTechnique.Passes)
							{
								pass.Apply();

								// Vertex and triangle counts come straight from the buffers, so
								// each whole buffer is drawn.
								graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, info.mVertexSway.VertexCount, 0, info.mIndexSway.IndexCount / 3);

							}
							mGame.GraphicsDevice.BlendState = mGame.mDefaultBlend;

                            if (mGame.mGameState == MainGame.GameState.Editor)
                                graphics.GraphicsDevice.DepthStencilState = stencilState;
                            break;
                    }

                    if (info.mDialog)
                    {
                        mGame.mRender.effect.Parameters["Fade"].SetValue(fade);
                    }
                }
            }
        }

        /// <summary>
        /// Queues a quad for instanced drawing, with corners in strip order p1 to p4 and the full
        /// texture mapped so that p1 gets (0,1) and p2 gets (0,0). Clearing mBatched lets the next
        /// replay gather it. Many quads queued with the same texture become one instanced draw.
        /// </summary>
        public void DrawTexture(Texture2D texture, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, UInt32 col)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.TextureInstanced;
            newInfo.mBatched = false;
            newInfo.mCol0 = col;
            newInfo.mCol1 = col;
            newInfo.mCol2 = col;
            newInfo.mCol3 = col;
            newInfo.mTexture = texture;
            newInfo.mV0 = p1;
            newInfo.mUV0 = new Vector2(0, 1);
            newInfo.mV1 = p2;
            newInfo.mUV1 = new Vector2(0, 0);
            newInfo.mV2 = p3;
            newInfo.mUV2 = new Vector2(1, 1);
            newInfo.mV3 = p4;
            newInfo.mUV3 = new Vector2(1, 0);
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Queues one textured triangle in a single colour, with caller-supplied UVs per corner.
        /// </summary>
        public void DrawTriangle(Texture2D texture, Vector3 p1, Vector3 p2, Vector3 p3, Vector2 uv1, Vector2 uv2, Vector2 uv3, UInt32 col)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.TextureTriangle;
            newInfo.mCol0 = col;
            newInfo.mCol1 = col;
            newInfo.mCol2 = col;
            newInfo.mTexture = texture;
            newInfo.mV0 = p1;
            newInfo.mUV0 = uv1;
            newInfo.mV1 = p2;
            newInfo.mUV1 = uv2;
            newInfo.mV2 = p3;
            newInfo.mUV2 = uv3;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;

            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Same, with a separate colour for each corner.
        /// </summary>
        public void DrawTriangle(Texture2D texture, Vector3 p1, Vector3 p2, Vector3 p3, Vector2 uv1, Vector2 uv2, Vector2 uv3, UInt32 col, UInt32 col2, UInt32 col3)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.TextureTriangle;
            newInfo.mCol0 = col;
            newInfo.mCol1 = col2;
            newInfo.mCol2 = col3;
            newInfo.mTexture = texture;
            newInfo.mV0 = p1;
            newInfo.mUV0 = uv1;
            newInfo.mV1 = p2;
            newInfo.mUV1 = uv2;
            newInfo.mV2 = p3;
            newInfo.mUV2 = uv3;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;

            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Non-instanced quad with V flipped relative to DrawTexture: p1 gets (0,0) and p2 gets
        /// (0,1).
        /// </summary>
        public void DrawTextureVFlipped(Texture2D texture, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, UInt32 col)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mCol0 = col;
            newInfo.mCol1 = col;
            newInfo.mCol2 = col;
            newInfo.mCol3 = col;
            newInfo.mTexture = texture;
            newInfo.mV0 = p1;
            newInfo.mUV0 = new Vector2(0, 0);
            newInfo.mV1 = p2;
            newInfo.mUV1 = new Vector2(0, 1);
            newInfo.mV2 = p3;
            newInfo.mUV2 = new Vector2(1, 0);
            newInfo.mV3 = p4;
            newInfo.mUV3 = new Vector2(1, 1);
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Instanced like DrawTexture but flagged as glow. The instanced replay branch does not
        /// switch depth-stencil state for mGlow.
        /// </summary>
        public void DrawTextureGlow(Texture2D texture, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, UInt32 col)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.TextureInstanced;
            newInfo.mBatched = false;
            newInfo.mCol0 = col;
            newInfo.mCol1 = col;
            newInfo.mCol2 = col;
            newInfo.mCol3 = col;
            newInfo.mTexture = texture;
            newInfo.mV0 = p1;
            newInfo.mUV0 = new Vector2(0, 1);
            newInfo.mV1 = p2;
            newInfo.mUV1 = new Vector2(0, 0);
            newInfo.mV2 = p3;
            newInfo.mUV2 = new Vector2(1, 1);
            newInfo.mV3 = p4;
            newInfo.mUV3 = new Vector2(1, 0);
            newInfo.mGlow = true;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Textured quad with caller UVs on the non-instanced Texture path, where mGlow does switch
        /// to the stencil-writing state.
        /// </summary>
        public void DrawTextureGlow(Texture2D texture, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4, UInt32 col)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mCol0 = col;
            newInfo.mCol1 = col;
            newInfo.mCol2 = col;
            newInfo.mCol3 = col;
            newInfo.mTexture = texture;
            newInfo.mV0 = p1;
            newInfo.mUV0 = uv1;
            newInfo.mV1 = p2;
            newInfo.mUV1 = uv2;
            newInfo.mV2 = p3;
            newInfo.mUV2 = uv3;
            newInfo.mV3 = p4;
            newInfo.mUV3 = uv4;
            newInfo.mGlow = true;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Horizontal gradient: col on p1 and p2, col2 on p3 and p4. U runs from uadd to uadd +
        /// maxu, so maxu 2 with uadd 0.5 covers 0.5 to 2.5.
        /// </summary>
        public void DrawTexture(Texture2D texture, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, UInt32 col, UInt32 col2, float maxu, float uadd)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mCol0 = col;
            newInfo.mCol1 = col;
            newInfo.mCol2 = col2;
            newInfo.mCol3 = col2;
            newInfo.mGlow = false;
            newInfo.mTexture = texture;
            newInfo.mV0 = p1; 
            newInfo.mUV0 = new Vector2(uadd, 1);
            newInfo.mV1 = p2;
            newInfo.mUV1 = new Vector2(uadd, 0);
            newInfo.mV2 = p3;
            newInfo.mUV2 = new Vector2(maxu + uadd, 1);
            newInfo.mV3 = p4;
            newInfo.mUV3 = new Vector2(maxu + uadd, 0);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        public void DrawTexture(Texture2D texture, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4, UInt32 col)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mCol0 = col;
            newInfo.mCol1 = col;
            newInfo.mCol2 = col;
            newInfo.mCol3 = col;
            newInfo.mGlow = false;
            newInfo.mTexture = texture;
            newInfo.mV0 = p1;
            newInfo.mUV0 = uv1;
            newInfo.mV1 = p2;
            newInfo.mUV1 = uv2;
            newInfo.mV2 = p3;
            newInfo.mUV2 = uv3;
            newInfo.mV3 = p4;
            newInfo.mUV3 = uv4;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Same layout as the gradient DrawTexture above, but replayed with TextureTechniqueWrap
        /// under mNoStencilState.
        /// </summary>
        public void DrawTextureWrap(Texture2D texture, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, UInt32 col, UInt32 col2, float maxu, float uadd)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.TextureWrap;
            newInfo.mCol0 = col;
            newInfo.mCol1 = col;
            newInfo.mCol2 = col2;
            newInfo.mCol3 = col2;
            newInfo.mGlow = false;
            newInfo.mTexture = texture;
            newInfo.mV0 = p1;
            newInfo.mUV0 = new Vector2(uadd, 1);
            newInfo.mV1 = p2;
            newInfo.mUV1 = new Vector2(uadd, 0);
            newInfo.mV2 = p3;
            newInfo.mUV2 = new Vector2(maxu + uadd, 1);
            newInfo.mV3 = p4;
            newInfo.mUV3 = new Vector2(maxu + uadd, 0);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Axis-aligned glow quad from (x,y) to (x2,y2) at depth z. Alpha is packed into all four
        /// bytes, so 0.5 gives 127 in each: white scaled by alpha in all channels. alpha must stay
        /// within 0 to 1, since 1.2 gives 306, which spills into the next byte after the shift.
        /// </summary>
        public void DrawTextureGlow(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha, float maxU)
        {
            UInt32 valf = ((UInt32)(alpha * 255f));
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mGlow = true;
            newInfo.mCol0 = (valf << 24) | (valf << 16) | (valf << 8) | (valf);
            newInfo.mCol1 = newInfo.mCol0;
            newInfo.mCol2 = newInfo.mCol0;
            newInfo.mCol3 = newInfo.mCol0;
            newInfo.mTexture = texture;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mUV0 = new Vector2(0, 1);
            newInfo.mV1 = new Vector3(x, y2, z);
            newInfo.mUV1 = new Vector2(0, 0);
            newInfo.mV2 = new Vector3(x2, y, z);
            newInfo.mUV2 = new Vector2(maxU, 1);
            newInfo.mV3 = new Vector3(x2, y2, z);
            newInfo.mUV3 = new Vector2(maxU, 0);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Same quad without glow, with U running 0 to maxU.
        /// </summary>
        public void DrawTexture(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha, float maxU)
        {
            UInt32 valf = ((UInt32)(alpha * 255f));
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mGlow = false;
            newInfo.mCol0 = (valf << 24) | (valf << 16) | (valf << 8) | (valf);
            newInfo.mCol1 = newInfo.mCol0;
            newInfo.mCol2 = newInfo.mCol0;
            newInfo.mCol3 = newInfo.mCol0;
            newInfo.mTexture = texture;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mUV0 = new Vector2(0, 1);
            newInfo.mV1 = new Vector3(x, y2, z);
            newInfo.mUV1 = new Vector2(0, 0);
            newInfo.mV2 = new Vector3(x2, y, z);
            newInfo.mUV2 = new Vector2(maxU, 1);
            newInfo.mV3 = new Vector3(x2, y2, z);
            newInfo.mUV3 = new Vector2(maxU, 0);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// The caller sets the U range u1 to u2 and the V range v1 to v2. (x,y) gets (u1,v2) and
        /// (x2,y2) gets (u2,v1).
        /// </summary>
        public void DrawTexture(Texture2D texture, float x, float y, float x2, float y2,
            float z, float alpha, float u1, float u2, float v1, float v2)
        {
            UInt32 valf = ((UInt32)(alpha * 255f));
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mGlow = false;
            newInfo.mCol0 = (valf << 24) | (valf << 16) | (valf << 8) | (valf);
            newInfo.mCol1 = newInfo.mCol0;
            newInfo.mCol2 = newInfo.mCol0;
            newInfo.mCol3 = newInfo.mCol0;
            newInfo.mTexture = texture;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mUV0 = new Vector2(u1, v2);
            newInfo.mV1 = new Vector3(x, y2, z);
            newInfo.mUV1 = new Vector2(u1, v1);
            newInfo.mV2 = new Vector3(x2, y, z);
            newInfo.mUV2 = new Vector2(u2, v2);
            newInfo.mV3 = new Vector3(x2, y2, z);
            newInfo.mUV3 = new Vector2(u2, v1);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// The right edge has its own heights: (x2,y3) and (x2,y4) replace (x2,y) and (x2,y2),
        /// which gives a slanted quad.
        /// </summary>
        public void DrawTextureYOfs(Texture2D texture, float x, float y, float x2, float y2, float y3, float y4,
            float z, float alpha, float u1, float u2, float v1, float v2)
        {
            UInt32 valf = ((UInt32)(alpha * 255f));
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mGlow = false;
            newInfo.mCol0 = (valf << 24) | (valf << 16) | (valf << 8) | (valf);
            newInfo.mCol1 = newInfo.mCol0;
            newInfo.mCol2 = newInfo.mCol0;
            newInfo.mCol3 = newInfo.mCol0;
            newInfo.mTexture = texture;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mUV0 = new Vector2(u1, v2);
            newInfo.mV1 = new Vector3(x, y2, z);
            newInfo.mUV1 = new Vector2(u1, v1);
            newInfo.mV2 = new Vector3(x2, y3, z);
            newInfo.mUV2 = new Vector2(u2, v2);
            newInfo.mV3 = new Vector3(x2, y4, z);
            newInfo.mUV3 = new Vector2(u2, v1);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Draws at once instead of queueing. With WorldView and Projection set to identity, x, y
        /// and z are clip-space coordinates, -1 to 1 across the bound target. AlphaFade and Fade
        /// are forced to 1, so only the alpha in the vertex colour fades the image.
        /// </summary>
        public void DrawTextureRender(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha)
        {
            effect.CurrentTechnique = effect.Techniques["TextureTechnique"];

            effect.Parameters["textureSample"].SetValue(texture);
            effect.Parameters["WorldView"].SetValue(Matrix.Identity);
           effect.Parameters["Projection"].SetValue(Matrix.Identity);
            effect.Parameters["AlphaFade"].SetValue(1.0f);
            effect.Parameters["Fade"].SetValue(1.0f);

            Color rect = Color.White;
            rect.A = ((byte)(alpha * 255f));
            rect.R = ((byte)(alpha * 255f));
            rect.G = ((byte)(alpha * 255f));
            rect.B = ((byte)(alpha * 255f));

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // The immediate variants allocate a fresh vertex array per pass instead of using
                // the scratch arrays.
                TextureVertexColorFormat[] vertices = new TextureVertexColorFormat[4];

               vertices[0].mPosition = new Vector3(x, y, z);
               vertices[0].mTextCoord = new Vector2(0, 1);
               vertices[0].mColor = rect;
               vertices[1].mPosition = new Vector3(x, y2, z);
               vertices[1].mTextCoord = new Vector2(0, 0);
               vertices[1].mColor = rect;
               vertices[2].mPosition = new Vector3(x2, y, z);
               vertices[2].mTextCoord = new Vector2(1, 1);
               vertices[2].mColor = rect;
               vertices[3].mPosition = new Vector3(x2, y2, z);
               vertices[3].mTextCoord = new Vector2(1, 0);
                vertices[3].mColor = rect;
                graphics.GraphicsDevice.DrawUserPrimitives(
                PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }

        /// <summary>
        /// Immediate quad drawn with TextureTechniqueWrap and caller UVs, in the same clip-space
        /// setup.
        /// </summary>
        public void DrawTextureRenderUVWrap(Texture2D texture, float x, float y, float x2, float y2, float z, float u1, float u2, float v1, float v2, float alpha)
        {
            effect.CurrentTechnique = effect.Techniques["TextureTechniqueWrap"];

            effect.Parameters["textureSampleWrap"].SetValue(texture);
            effect.Parameters["WorldView"].SetValue(Matrix.Identity);
            effect.Parameters["Projection"].SetValue(Matrix.Identity);
            effect.Parameters["AlphaFade"].SetValue(1.0f);
            effect.Parameters["Fade"].SetValue(1.0f);

            Color rect = Color.White;
            rect.A = ((byte)(alpha * 255f));
            rect.R = ((byte)(alpha * 255f));
            rect.G = ((byte)(alpha * 255f));
            rect.B = ((byte)(alpha * 255f));

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                TextureVertexColorFormat[] vertices = new TextureVertexColorFormat[4];

                vertices[0].mPosition = new Vector3(x, y, z);
                vertices[0].mTextCoord = new Vector2(u1, v2);
                vertices[0].mColor = rect;
                vertices[1].mPosition = new Vector3(x, y2, z);
                vertices[1].mTextCoord = new Vector2(u1, v1);
                vertices[1].mColor = rect;
                vertices[2].mPosition = new Vector3(x2, y, z);
                vertices[2].mTextCoord = new Vector2(u2, v2);
                vertices[2].mColor = rect;
                vertices[3].mPosition = new Vector3(x2, y2, z);
                vertices[3].mTextCoord = new Vector2(u2, v1);
                vertices[3].mColor = rect;
                graphics.GraphicsDevice.DrawUserPrimitives(
                PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }

        /// <summary>
        /// Immediate quad with U from u1 to u2 and the full V range.
        /// </summary>
        public void DrawTextureRenderU(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha, float u1, float u2)
        {
            effect.CurrentTechnique = effect.Techniques["TextureTechnique"];

            effect.Parameters["textureSample"].SetValue(texture);
            effect.Parameters["WorldView"].SetValue(Matrix.Identity);
            effect.Parameters["Projection"].SetValue(Matrix.Identity);
            effect.Parameters["AlphaFade"].SetValue(1.0f);
            effect.Parameters["Fade"].SetValue(1.0f);

            Color rect = Color.White;
            rect.A = ((byte)(alpha * 255f));
            rect.R = ((byte)(alpha * 255f));
            rect.G = ((byte)(alpha * 255f));
            rect.B = ((byte)(alpha * 255f));

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                TextureVertexColorFormat[] vertices = new TextureVertexColorFormat[4];

                vertices[0].mPosition = new Vector3(x, y, z);
                vertices[0].mTextCoord = new Vector2(u1, 1);
                vertices[0].mColor = rect;
                vertices[1].mPosition = new Vector3(x, y2, z);
                vertices[1].mTextCoord = new Vector2(u1, 0);
                vertices[1].mColor = rect;
                vertices[2].mPosition = new Vector3(x2, y, z);
                vertices[2].mTextCoord = new Vector2(u2, 1);
                vertices[2].mColor = rect;
                vertices[3].mPosition = new Vector3(x2, y2, z);
                vertices[3].mTextCoord = new Vector2(u2, 0);
                vertices[3].mColor = rect;
                graphics.GraphicsDevice.DrawUserPrimitives(
                PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }

        /// <summary>
        /// Immediate quad whose vertex colour has RGB 0 and A set to alpha, so the texture comes
        /// out black at that opacity.
        /// </summary>
        public void DrawTextureRenderBlack(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha)
        {
            effect.CurrentTechnique = effect.Techniques["TextureTechnique"];

            effect.Parameters["textureSample"].SetValue(texture);
            effect.Parameters["WorldView"].SetValue(Matrix.Identity);
            effect.Parameters["Projection"].SetValue(Matrix.Identity);
            effect.Parameters["AlphaFade"].SetValue(1.0f);
            effect.Parameters["Fade"].SetValue(1.0f);

            Color rect = Color.White;
            rect.A = ((byte)(alpha * 255f));
            rect.R = ((byte)(0));
            rect.G = ((byte)(0));
            rect.B = ((byte)(0));

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                TextureVertexColorFormat[] vertices = new TextureVertexColorFormat[4];

                vertices[0].mPosition = new Vector3(x, y, z);
                vertices[0].mTextCoord = new Vector2(0, 1);
                vertices[0].mColor = rect;
                vertices[1].mPosition = new Vector3(x, y2, z);
                vertices[1].mTextCoord = new Vector2(0, 0);
                vertices[1].mColor = rect;
                vertices[2].mPosition = new Vector3(x2, y, z);
                vertices[2].mTextCoord = new Vector2(1, 1);
                vertices[2].mColor = rect;
                vertices[3].mPosition = new Vector3(x2, y2, z);
                vertices[3].mTextCoord = new Vector2(1, 0);
                vertices[3].mColor = rect;
                graphics.GraphicsDevice.DrawUserPrimitives(
                PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }

        /// <summary>
        /// Rotates the corners about the clip-space origin, the centre of the target, not about the
        /// quad's own centre. A quad at x 0.5 to 0.7 rotated by π moves to -0.7 to -0.5.
        /// </summary>
        public void DrawTextureRenderRotate(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha, float rot)
        {
            effect.CurrentTechnique = effect.Techniques["TextureTechnique"];

            effect.Parameters["textureSample"].SetValue(texture);
            effect.Parameters["WorldView"].SetValue(Matrix.Identity);
            effect.Parameters["Projection"].SetValue(Matrix.Identity);
            effect.Parameters["AlphaFade"].SetValue(1.0f);
            effect.Parameters["Fade"].SetValue(1.0f);

            Color rect = Color.White;
            rect.A = ((byte)(alpha * 255f));
            rect.R = ((byte)(alpha * 255f));
            rect.G = ((byte)(alpha * 255f));
            rect.B = ((byte)(alpha * 255f));

            // The rotation is built once and applied to each corner inside the pass loop.
            Matrix transform = Matrix.CreateRotationZ(rot);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                TextureVertexColorFormat[] vertices = new TextureVertexColorFormat[4];

                vertices[0].mPosition =
                    Vector3.Transform(new Vector3(x, y, z), transform);
                vertices[0].mTextCoord = new Vector2(0, 1);
                vertices[0].mColor = rect;
                vertices[1].mPosition =
                    Vector3.Transform(new Vector3(x, y2, z), transform);
                vertices[1].mTextCoord = new Vector2(0, 0);
                vertices[1].mColor = rect;
                vertices[2].mPosition =
                    Vector3.Transform(new Vector3(x2, y, z), transform);
                vertices[2].mTextCoord = new Vector2(1, 1);
                vertices[2].mColor = rect;
                vertices[3].mPosition =
                    Vector3.Transform(new Vector3(x2, y2, z), transform);
                vertices[3].mTextCoord = new Vector2(1, 0);
                vertices[3].mColor = rect;
                graphics.GraphicsDevice.DrawUserPrimitives(
                PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }

        /// <summary>
        /// Leaves WorldView as the caller set it and only resets Projection, so the corners go
        /// through the caller's WorldView.
        /// </summary>
        public void DrawTextureRenderMat(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha)
        {
            effect.CurrentTechnique = effect.Techniques["TextureTechnique"];

            effect.Parameters["textureSample"].SetValue(texture);
            effect.Parameters["Projection"].SetValue(Matrix.Identity);
            effect.Parameters["AlphaFade"].SetValue(1.0f);
            effect.Parameters["Fade"].SetValue(1.0f);

            Color rect = Color.White;
            rect.A = ((byte)(alpha * 255f));
            rect.R = ((byte)(alpha * 255f));
            rect.G = ((byte)(alpha * 255f));
            rect.B = ((byte)(alpha * 255f));

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                TextureVertexColorFormat[] vertices = new TextureVertexColorFormat[4];

                vertices[0].mPosition = new Vector3(x, y, z);
                vertices[0].mTextCoord = new Vector2(0, 1);
                vertices[0].mColor = rect;
                vertices[1].mPosition = new Vector3(x, y2, z);
                vertices[1].mTextCoord = new Vector2(0, 0);
                vertices[1].mColor = rect;
                vertices[2].mPosition = new Vector3(x2, y, z);
                vertices[2].mTextCoord = new Vector2(1, 1);
                vertices[2].mColor = rect;
                vertices[3].mPosition = new Vector3(x2, y2, z);
                vertices[3].mTextCoord = new Vector2(1, 0);
                vertices[3].mColor = rect;
                graphics.GraphicsDevice.DrawUserPrimitives(
                PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }

        /// <summary>
        /// Like DrawTextureRenderMat, but the (x,y) corner moves right and the (x2,y2) corner moves
        /// left by skew times the width. Their UVs move with them, so the texture is cut rather
        /// than squashed. skew 0.25 on x from 0 to 1 puts those corners at 0.25 and 0.75.
        /// </summary>
        public void DrawTextureRenderMatSkew(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha, float skew)
        {
            effect.CurrentTechnique = effect.Techniques["TextureTechnique"];

            effect.Parameters["textureSample"].SetValue(texture);
            effect.Parameters["Projection"].SetValue(Matrix.Identity);
            effect.Parameters["AlphaFade"].SetValue(1.0f);
            effect.Parameters["Fade"].SetValue(1.0f);

            Color rect = Color.White;
            rect.A = ((byte)(alpha * 255f));
            rect.R = ((byte)(alpha * 255f));
            rect.G = ((byte)(alpha * 255f));
            rect.B = ((byte)(alpha * 255f));

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                TextureVertexColorFormat[] vertices = new TextureVertexColorFormat[4];

                vertices[0].mPosition = new Vector3(x + (x2 - x) * skew, y, z);
                vertices[0].mTextCoord = new Vector2(skew, 1);
                vertices[0].mColor = rect;
                vertices[1].mPosition = new Vector3(x, y2, z);
                vertices[1].mTextCoord = new Vector2(0, 0);
                vertices[1].mColor = rect;
                vertices[2].mPosition = new Vector3(x2, y, z);
                vertices[2].mTextCoord = new Vector2(1, 1);
                vertices[2].mColor = rect;
                vertices[3].mPosition = new Vector3(x2 - (x2 - x) * skew, y2, z);
                vertices[3].mTextCoord = new Vector2(1 - skew, 0);
                vertices[3].mColor = rect;
                graphics.GraphicsDevice.DrawUserPrimitives(
                PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }

        /// <summary>
        /// Immediate flat-coloured quad. alpha drives both AlphaFade and Fade rather than the
        /// vertex colour, and WorldView is left as it was.
        /// </summary>
        public void DrawRectangleRender(float x, float y, float x2, float y2, float z, Color col, float alpha)
        {
            effect.Parameters["Projection"].SetValue(Matrix.Identity);
            effect.Parameters["AlphaFade"].SetValue(alpha);
            effect.Parameters["Fade"].SetValue(alpha);
            effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                VertexPositionColor[] vertices = new VertexPositionColor[4];

                vertices[0].Position = new Vector3(x, y, z);
                vertices[0].Color = col;
                vertices[1].Position = new Vector3(x, y2, z);
                vertices[1].Color = col;
                vertices[2].Position = new Vector3(x2, y, z);
                vertices[2].Color = col;
                vertices[3].Position = new Vector3(x2, y2, z);
                vertices[3].Color = col;
                graphics.GraphicsDevice.DrawUserPrimitives
                    <VertexPositionColor>(PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }

        /// <summary>
        /// Wrap-technique quad with separate brightness and alpha: A comes from alpha and RGB from
        /// colScale. colScale 0.5 with alpha 1 gives RGB 127 and A 255. The parameter order here is
        /// u1, v1, u2, v2.
        /// </summary>
        public void DrawTexture(Texture2D texture, float x, float y, float x2, float y2,
            float z, float colScale, float alpha, float u1, float v1, float u2, float v2)
        {
            UInt32 valf = ((UInt32)(alpha * 255f));
            UInt32 valf2 = ((UInt32)(colScale * 255f));
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.TextureWrap;
            newInfo.mGlow = false;
            newInfo.mCol0 = (valf << 24) | (valf2 << 16) | (valf2 << 8) | (valf2);
            newInfo.mCol1 = newInfo.mCol0;
            newInfo.mCol2 = newInfo.mCol0;
            newInfo.mCol3 = newInfo.mCol0;
            newInfo.mTexture = texture;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mUV0 = new Vector2(u1, v2);
            newInfo.mV1 = new Vector3(x, y2, z);
            newInfo.mUV1 = new Vector2(u1, v1);
            newInfo.mV2 = new Vector3(x2, y, z);
            newInfo.mUV2 = new Vector2(u2, v2);
            newInfo.mV3 = new Vector3(x2, y2, z);
            newInfo.mUV3 = new Vector2(u2, v1);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Full-texture quad at a uniform alpha on the Texture path.
        /// </summary>
        public void DrawTexture(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha)
        {
            UInt32 valf = ((UInt32)(alpha * 255f));
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mGlow = false;
            newInfo.mCol0 = (valf << 24) | (valf << 16) | (valf << 8) | (valf);
            newInfo.mCol1 = newInfo.mCol0;
            newInfo.mCol2 = newInfo.mCol0;
            newInfo.mCol3 = newInfo.mCol0;
            newInfo.mTexture = texture;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mUV0 = new Vector2(0, 1);
            newInfo.mV1 = new Vector3(x, y2, z);
            newInfo.mUV1 = new Vector2(0, 0);
            newInfo.mV2 = new Vector3(x2, y, z);
            newInfo.mUV2 = new Vector2(1, 1);
            newInfo.mV3 = new Vector3(x2, y2, z);
            newInfo.mUV3 = new Vector2(1, 0);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Queued as a TextureDialogEffect entry, so it replays with the electric overlay driven by
        /// mElectricMovement.
        /// </summary>
        public void DrawTextureUV(Texture2D texture, float x, float y, float x2, float y2, float z, float u1, float u2, float v1, float v2, float alpha)
        {
            UInt32 valf = ((UInt32)(alpha * 255f));
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.TextureDialogEffect;
            newInfo.mGlow = false;
            newInfo.mCol0 = (valf << 24) | (valf << 16) | (valf << 8) | (valf);
            newInfo.mCol1 = newInfo.mCol0;
            newInfo.mCol2 = newInfo.mCol0;
            newInfo.mCol3 = newInfo.mCol0;
            newInfo.mTexture = texture;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mUV0 = new Vector2(u1, v2);
            newInfo.mV1 = new Vector3(x, y2, z);
            newInfo.mUV1 = new Vector2(u1, v1);
            newInfo.mV2 = new Vector3(x2, y, z);
            newInfo.mUV2 = new Vector2(u2, v2);
            newInfo.mV3 = new Vector3(x2, y2, z);
            newInfo.mUV3 = new Vector2(u2, v1);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        // Renders a dialog box, stretching it in the *middle*.
        public void DrawTextureDialog(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha, float stretch)
        {
            // mid1 is the fraction of the width given to each end cap. With x 0, x2 1 and stretch
            // 4, mid1 is 0.125: the caps span 0 to 0.125 and 0.875 to 1, showing the left and
            // right texture halves, and the middle 0.125 to 0.875 stretches the single column at U
            // 0.5. stretch 1 leaves no middle, and stretch below 1 makes the caps overlap.
            float mid1 = (0.5f / stretch);
            float mid2 = 1f - mid1;
            float mid1s = x2 * mid1 + x * (1 - mid1);
            float mid2s = x2 * mid2 + x * (1 - mid2);

            DrawTextureUV(texture, x, y, mid1s, y2, z, 0, 0.5f, 0, 1, alpha);
            DrawTextureUV(texture, mid1s, y, mid2s, y2, z, 0.5f, 0.5f, 0, 1, alpha);
            DrawTextureUV(texture, mid2s, y, x2, y2, z, 0.5f, 1, 0, 1, alpha);
        }

        public void DrawBEDialogTextureOverText(Texture2D texture, Vector2 textPos,
            float x, float y, float x2, float y2, float z, float alpha, float stretch)
        {
            float xScale = 0.0011764705f; // 1 / 850f

            float yScale = 0.0020833334f; // 1 / 480f

            // xOfs is the 30-pixel shift the string helpers add, expressed as a fraction of the
            // back-buffer width.
            float xOfs = 30f / graphics.PreferredBackBufferWidth;

            // Virtual y grows downward but clip y grows upward, so y is flipped before mapping.
            textPos.Y = 480 - textPos.Y;

            // Maps virtual 850x480 coordinates to clip space, then adds x to y2 as clip-space
            // offsets. On a 1280-wide buffer, textPos (425,240) gives x ≈ 0.047 + x and y = 0 + y.
            x = (textPos.X * xScale + xOfs) * 2 - 1 + x;
            y = (textPos.Y * yScale * 2 - 1) + y;
            x2 = (textPos.X * xScale + xOfs) * 2 - 1 + x2;
            y2 = (textPos.Y * yScale * 2 - 1) + y2;

            DrawTextureDialog(texture, x, y, x2, y2, z, alpha, stretch);
        }

        /// <summary>
        /// Full-texture glow quad, replayed on the Texture path with the stencil-writing state.
        /// </summary>
        public void DrawTextureGlow(Texture2D texture, float x, float y, float x2, float y2, float z, float alpha)
        {
            UInt32 valf = ((UInt32)(alpha * 255f));
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Texture;
            newInfo.mGlow = true;
            newInfo.mCol0 = (valf << 24) | (valf << 16) | (valf << 8) | (valf);
            newInfo.mCol1 = newInfo.mCol0;
            newInfo.mCol2 = newInfo.mCol0;
            newInfo.mCol3 = newInfo.mCol0;
            newInfo.mTexture = texture;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mUV0 = new Vector2(0, 1);
            newInfo.mV1 = new Vector3(x, y2, z);
            newInfo.mUV1 = new Vector2(0, 0);
            newInfo.mV2 = new Vector3(x2, y, z);
            newInfo.mUV2 = new Vector2(1, 1);
            newInfo.mV3 = new Vector3(x2, y2, z);
            newInfo.mUV3 = new Vector2(1, 0);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Queues a one-segment line in world space for the Line replay.
        /// </summary>
        public void DrawLine(Vector3 pos, Vector3 pos2, UInt32 color)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Line;
            newInfo.mCol0 = color;
            newInfo.mV0 = pos;
            newInfo.mV1 = pos2;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// The list is stored by reference and read only when the queue is replayed, so changes
        /// made to it before then show up in the drawing.
        /// </summary>
        public void DrawLineCollisionListHeight(List<Pieces.LineCollision> lineCollision, float scale, Vector3 centerPos)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.LineCollisionHeight;
            newInfo.mLineCollisionList = lineCollision;
            newInfo.mV0 = centerPos;
            newInfo.mV1 = new Vector3(scale, 0, 0);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        public void DrawLineCollisionList(List<Pieces.LineCollision> lineCollision, float scale, Vector3 centerPos)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.LineCollision;
            newInfo.mLineCollisionList = lineCollision;
            newInfo.mV0 = centerPos;
            newInfo.mV1 = new Vector3(scale, 0, 0);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Draws at once with the caller's matrices, one triangle-strip band per latitude step.
        /// division sets the longitude steps and division/2 the latitude steps. division 8 gives 4
        /// bands of 18 vertices and 16 strip triangles each. Odd divisions round the latitude count
        /// down, so 9 also gives 4 bands.
        /// </summary>
        public void DrawFilledSphereRender(Vector3 center, float radius, int division, UInt32 color)
        {
            effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];

            int m_div = division / 2;
            float delta_latitude = (float)Math.PI / m_div;
            float delta_longitude = (float)(2 * Math.PI) / division;
            VertexPositionColor[] quadVertices = new VertexPositionColor[(2 * division + 2)];

            Vector3 p0 = new Vector3(0, 0, 0);
            Vector3 p1 = new Vector3(0, 0, 0);

            for (int v = 0; v < m_div; v++)
            {
                float s0 = (float)Math.Sin(v * delta_latitude);
                float t0 = (float)Math.Cos(v * delta_latitude);
                float s1 = (float)Math.Sin((v + 1) * delta_latitude);
                float t1 = (float)Math.Cos((v + 1) * delta_latitude);
                p0.Z = t0;
                p1.Z = t1;

                for (int u = 0; u < division + 1; u++)
                {
                    p0.X = (float)Math.Sin(u * delta_longitude) * s0;
                    p0.Y = (float)Math.Cos(u * delta_longitude) * s0;
                    p1.X = (float)Math.Sin(u * delta_longitude) * s1;
                    p1.Y = (float)Math.Cos(u * delta_longitude) * s1;
                    quadVertices[u * 2].Position = p0 * radius + center;
                    quadVertices[u * 2 + 1].Position = p1 * radius + center;
                    quadVertices[u * 2].Color.PackedValue = color;
                    quadVertices[u * 2 + 1].Color.PackedValue = color;

                }

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    graphics.GraphicsDevice.DrawUserPrimitives(
                   PrimitiveType.TriangleStrip, quadVertices, 0, division * 2);
                }
            }
        }

        /// <summary>
        /// Packs start, end and radius into mV3 and the segment count into mCol1 for the OpenCircle
        /// replay, which drops counts above 24.
        /// </summary>
        public void DrawOpenCircle(Vector3 pos, Vector3 xdir, Vector3 ydir, float radius, float startPos, float endPos, int numComponents, UInt32 color)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.OpenCircle;
            newInfo.mV0 = pos;
            newInfo.mV1 = xdir;
            newInfo.mV2 = ydir;
            newInfo.mV3 = new Vector3(startPos, endPos, radius);
            newInfo.mCol0 = color;
            newInfo.mCol1 = (uint)numComponents;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Packs both radii into mV3 and the segment count into mCol1 for the CircleOnSphere
        /// replay, which has the same 24-segment limit.
        /// </summary>
        public void DrawCircleOnSphere(Vector3 pos, Vector3 xdir, Vector3 ydir, float minRadius, float maxRadius, int numComponents, UInt32 color)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.CircleOnSphere;
            newInfo.mV0 = pos;
            newInfo.mV1 = xdir;
            newInfo.mV2 = ydir;
            newInfo.mV3 = new Vector3(minRadius, maxRadius, 0);
            newInfo.mCol0 = color;
            newInfo.mCol1 = (uint)numComponents;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        public void DrawLine(float x, float y, float x2, float y2, float z, UInt32 color)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Line;
            newInfo.mCol0 = color;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mV1 = new Vector3(x2, y2, z);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Immediate line in clip space, since WorldView and Projection are set to identity.
        /// </summary>
        public void DrawLineRender(float x, float y, float x2, float y2, float z, UInt32 color)
        {
            VertexPositionColor[] vertices = new VertexPositionColor[2];

            vertices[0].Position = new Vector3(x, y, z);
            vertices[0].Color.PackedValue = color;
            vertices[1].Position = new Vector3(x2, y2, z);
            vertices[1].Color.PackedValue = color;

            effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];
            effect.Parameters["WorldView"].SetValue(Matrix.Identity);
            effect.Parameters["Projection"].SetValue(Matrix.Identity);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                graphics.GraphicsDevice.DrawUserPrimitives(
                PrimitiveType.LineStrip, vertices, 0, 1);
            }
        }


        /// <summary>
        /// Makes fifty separate one-segment draws around the circle at z 0. No technique is
        /// selected and no pass applied here, so it draws with whatever effect pass was applied
        /// last.
        /// </summary>
        public void DrawCircleLineRender(float x, float y, float r, UInt32 color)
        {
                int numComponents = 50;

            for (int i = 0; i < numComponents; i++)
            {
                float startPos = (i / (float)(numComponents)) * MathHelper.TwoPi;
                float endPos = ((i + 1) / (float)(numComponents)) * MathHelper.TwoPi;

                float xx1 = (float)Math.Sin(startPos) * r + x;
                float yy1 = (float)Math.Cos(startPos) * r + y;
                float xx2 = (float)Math.Sin(endPos) * r + x;
                float yy2 = (float)Math.Cos(endPos) * r + y;

                VertexPositionColor[] vertices = new VertexPositionColor[2];

                vertices[0].Position = new Vector3(xx1, yy1, 0);
                vertices[0].Color.PackedValue = color;
                vertices[1].Position = new Vector3(xx2, yy2, 0);
                vertices[1].Color.PackedValue = color;
                
                graphics.GraphicsDevice.DrawUserPrimitives(
                PrimitiveType.LineStrip, vertices, 0, 1);
            }
        }

        /// <summary>
        /// Axis-aligned rectangle corners in strip order for the Rectangle replay.
        /// </summary>
        public void DrawRectangle(float x, float y, float x2, float y2, float z, UInt32 color)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Rectangle;
            newInfo.mCol0 = color;
            newInfo.mV0 = new Vector3(x, y, z);
            newInfo.mV1 = new Vector3(x, y2, z);
            newInfo.mV2 = new Vector3(x2, y, z);
            newInfo.mV3 = new Vector3(x2, y2, z);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Shears the rectangle: the y edge shifts left by skew and the y2 edge right by skew, in
        /// the same units as x.
        /// </summary>
        public void DrawRectangleSkew(float x, float y, float x2, float y2, float z, UInt32 color, float skew)
        {
            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.Rectangle;
            newInfo.mCol0 = color;
            newInfo.mV0 = new Vector3(x - skew, y, z);
            newInfo.mV1 = new Vector3(x + skew, y2, z);
            newInfo.mV2 = new Vector3(x2 - skew, y, z);
            newInfo.mV3 = new Vector3(x2 + skew, y2, z);
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Immediate Gouraud draw of a caller-built array. numComponents is a primitive count, not
        /// a vertex count.
        /// </summary>
        public void DrawShadedPolys(PrimitiveType type, VertexPositionColor[] vert, int numComponents)
        {
            effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphics.GraphicsDevice.DrawUserPrimitives(
                type, vert, 0, numComponents);
            }
        }

        /// <summary>
        /// Positions are in a virtual 850x480 space. X scales to the back-buffer width plus a
        /// 30-pixel margin, and Y to the height. On 1280x720, (425,240) becomes (670,360).
        /// ConvertFromScreenToCoord reverses this.
        /// </summary>
        public void DrawString(string value, Vector2 position, uint col)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.String;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = Vector3.Zero;
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        public void DrawGameString(string value, Vector2 position, uint col)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.GameString;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = Vector3.Zero;
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Draws at once with the headings font and a 1-pixel shadow in its own SpriteBatch. Unlike
        /// the queued strings, it applies no fade.
        /// </summary>
        public void DrawFEOnTextureString(string value, Vector2 position, uint col, float scale)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            Color color = Color.White;
            color.PackedValue = col;

            spriteBatch.Begin();
            spriteBatch.DrawString(mHeadingsFont, value, position + new Vector2(1, 1), Color.Black, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(mHeadingsFont, value, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);
            spriteBatch.End();
        }

        /// <summary>
        /// Same as DrawFEOnTextureString with the normal font.
        /// </summary>
        public void DrawNormalFontOnTextureString(string value, Vector2 position, uint col, float scale)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            Color color = Color.White;
            color.PackedValue = col;

            spriteBatch.Begin();
            spriteBatch.DrawString(mNormalFont, value, position + new Vector2(1, 1), Color.Black, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(mNormalFont, value, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);
            spriteBatch.End();
        }

        /// <summary>
        /// Inverse of the string helpers' mapping: (670,360) on 1280x720 gives back (425,240).
        /// </summary>
        public Vector2 ConvertFromScreenToCoord(Vector2 coord)
        {
            coord.X = 850 * ((coord.X - 30) / graphics.PreferredBackBufferWidth);
            coord.Y = 480 * (coord.Y / graphics.PreferredBackBufferHeight);
            return coord;
        }

        /// <summary>
        /// BigString entry with mV1 = (1, stringScale, buttonScale): the headings font, with scales
        /// that fall back to 1 when zero or less.
        /// </summary>
        public void DrawHeadingString(string value, Vector2 position, uint col, float stringScale, float buttonScale)
        {
			position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
			position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.BigString;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = new Vector3(1f, stringScale, buttonScale);
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Same BigString path with the normal font, since mV1.X is 0.
        /// </summary>
        public void DrawNormalString(string value, Vector2 position, uint col, float stringScale, float buttonScale)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.BigString;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = new Vector3(0, stringScale, buttonScale);
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// NormalFontString type: the standard font at scale 1 unless stringScale is above 0.
        /// </summary>
        public void DrawNormalStringStandardFont(string value, Vector2 position, uint col, float stringScale, float buttonScale)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.NormalFontString;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = new Vector3(0, stringScale, buttonScale);
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }


        /// <summary>
        /// Centred on position using the normal font.
        /// </summary>
        public void DrawNormalStringCentered(string value, Vector2 position, uint col, float stringScale, float buttonScale)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.BigStringCentered;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = new Vector3(0, stringScale, buttonScale);
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Centred on position using the headings font.
        /// </summary>
        public void DrawHeadingStringCentered(string value, Vector2 position, uint col, float stringScale, float buttonScale)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.BigStringCentered;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = new Vector3(1, stringScale, buttonScale);
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        public void DrawBigString(string value, Vector2 position, uint col)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.BigString;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = Vector3.Zero;
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Headings font at 1.15 scale, grown by (1 + scale) about its centre through mV0.Z.
        /// </summary>
        public void DrawHeadingStringScaled(string value, Vector2 position, uint col, float scale)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.BigString;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, scale);
            newInfo.mV1 = new Vector3(1f, 1.15f, 0);
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Same growth as DrawHeadingStringScaled, using the normal font.
        /// </summary>
        public void DrawBigStringScaled(string value, Vector2 position, uint col, float scale)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.BigString;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, scale);
            newInfo.mV1 = new Vector3(0f, 1.15f, 0);
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// KindaBigString type: the normal font at 0.75 scale with no overrides.
        /// </summary>
        public void DrawKindaBigString(string value, Vector2 position, uint col)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.KindaBigString;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = Vector3.Zero;
            newInfo.mString = value;
            newInfo.mGlow = false;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }

        /// <summary>
        /// Glow BigString, drawn in an immediate batch with the stencil-writing state and
        /// SimpleClip.
        /// </summary>
        public void DrawBigStringGlow(string value, Vector2 position, uint col)
        {
            position.X = (graphics.PreferredBackBufferWidth * (position.X / 850f)) + 30;
            position.Y = (graphics.PreferredBackBufferHeight * (position.Y / 480f));

            DeferredRenderInfo newInfo =
                DeferredRender.GetRenderObject();
            newInfo.mType = RenderType.BigString;
            newInfo.mCol0 = col;
            newInfo.mV0 = new Vector3(position.X, position.Y, 0);
            newInfo.mV1 = Vector3.Zero;
            newInfo.mString = value;
            newInfo.mGlow = true;
            newInfo.mDialog = mDialog;
            DeferredRender.SetRenderObject(newInfo);
        }


        /// <summary>
        /// Chooses the replay branch for a queued entry. VertsSway entries are drawn only by
        /// DrawDeferredRenderObjectsPreParticles.
        /// </summary>
        public enum RenderType
        {
            Texture,
            TextureInstanced,
            TextureWrap,
            TextureDialogEffect,
            TextureTriangle,
            CircleOnSphere,
            OpenCircle,
            ShadedSphere,
            Line,
            LineCollisionHeight,
            LineCollision,
            Rectangle,
            String,
            GameString,
            KindaBigString,
            BigString,
            BigStringCentered,
            NormalFontString,
            VertsSway,
        }

        /// <summary>
        /// One queued draw, whose fields mean different things depending on mType. Quads use mV0 to
        /// mV3, mUV0 to mUV3 and mCol0 to mCol3. Circles pack angles or radii into mV3 and a
        /// segment count into mCol1. Strings put the position in mV0.XY, growth in mV0.Z and font
        /// and scale overrides in mV1. Sway entries put the timer in mV0.X. mPlayerNo -1 means
        /// every player.
        /// </summary>
        public class DeferredRenderInfo
        {
            public RenderType mType;
            public Texture2D mTexture;
            public Vector3 mV0;
            public Vector3 mV1;
            public Vector3 mV2;
            public Vector3 mV3;
            public Vector2 mUV0;
            public Vector2 mUV1;
            public Vector2 mUV2;
            public Vector2 mUV3;
            public UInt32 mCol0;
            public UInt32 mCol1;
            public UInt32 mCol2;
            public UInt32 mCol3;
            public float mFade; 
            public float mAlphaFade;
            public int mPlayerNo;
            public string mString;
            public List<Pieces.LineCollision> mLineCollisionList;
			public VertexBuffer mVertexSway;
			public IndexBuffer mIndexSway;
            public bool mGlow;
            public bool mDialog;
            /// <summary>
            /// Set once an instanced entry has been drawn as part of a batch. The instanced queue
            /// helpers clear it.
            /// </summary>
            public bool mBatched;
            public DeferredRender.DrawState mDrawState;
        }

		/// <summary>
		/// Position at byte 0, UV at 12 and packed colour at 20, making a 24-byte vertex. The field
		/// order must match these offsets, because the declaration describes the struct's memory
		/// layout.
		/// </summary>
		public struct TextureVertexColorFormat : IVertexType
		{
			public Vector3 mPosition;
			public Vector2 mTextCoord;
			public Color mColor;
			public static readonly VertexDeclaration VertexDeclaration;

			VertexDeclaration IVertexType.VertexDeclaration
			{
				get { return TextureVertexColorFormat.VertexDeclaration; }
			}

			static TextureVertexColorFormat()
			{
				VertexElement[] vertexElements = new VertexElement[] {
				new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 ),
				new VertexElement( 12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0 ),
				new VertexElement( 20, VertexElementFormat.Color, VertexElementUsage.Color, 0 ),
			};
				VertexDeclaration = new VertexDeclaration( vertexElements );
		}
	}

		/// <summary>
		/// Like TextureVertexColorFormat with a second UV pair (texture coordinate 1) at 20 and the
		/// colour moved to 28, making 32 bytes per vertex.
		/// </summary>
		public struct TextureVertexColorSwayFormat : IVertexType
		{
			public Vector3 mPosition;
			public Vector2 mTextCoord;
			public Vector2 mSway;
			public Color mColor;
			public static readonly VertexDeclaration VertexDeclaration;

			VertexDeclaration IVertexType.VertexDeclaration
			{
				get { return TextureVertexColorSwayFormat.VertexDeclaration; }
			}

			static TextureVertexColorSwayFormat()
			{
				VertexElement[] vertexElements = new VertexElement[] {
				new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 ),
				new VertexElement( 12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0 ),
				new VertexElement( 20, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1 ),
				new VertexElement( 28, VertexElementFormat.Color, VertexElementUsage.Color, 0 ),
			};
				VertexDeclaration = new VertexDeclaration( vertexElements );
		}
	}

        /// <summary>
        /// Position, normal and colour: 12 + 12 + 4 = 28 bytes per vertex.
        /// </summary>
        public struct BallVertexFormat : IVertexType
        {
            public Vector3 mPosition;
            public Vector3 mNormal;
            public Color mColor;
            public static readonly VertexDeclaration VertexDeclaration;

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return BallVertexFormat.VertexDeclaration; }
            }

            static BallVertexFormat()
            {
                VertexElement[] vertexElements = new VertexElement[] {
				new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 ),
				new VertexElement( 12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0 ),
				new VertexElement( 24, VertexElementFormat.Color, VertexElementUsage.Color, 0 ),
			};
                VertexDeclaration = new VertexDeclaration(vertexElements);
            }
        }

        /// <summary>
        /// Three 2D values, all declared as texture coordinates 0 to 2, making 24 bytes per vertex.
        /// </summary>
        public struct ParticleVertexFormat : IVertexType
        {
            public Vector2 mPosCoord;
            public Vector2 mTextCoord;
            public Vector2 mParticleIndex;
            public static readonly VertexDeclaration VertexDeclaration;

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return ParticleVertexFormat.VertexDeclaration; }
            }

            static ParticleVertexFormat()
            {
                VertexElement[] vertexElements = new VertexElement[] {
				new VertexElement( 0, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0 ),
				new VertexElement( 8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1 ),
				new VertexElement( 16, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 2 ),
			};
                VertexDeclaration = new VertexDeclaration(vertexElements);
            }
        }

        /// <summary>
        /// The vertex of the shared instanced quad. mParticleIndex is texture coordinate 0 and
        /// mTextCoord texture coordinate 1, 16 bytes in all, matching the field order.
        /// </summary>
        public struct RenderTextureVertexFormat : IVertexType
        {
            public Vector2 mParticleIndex;
            public Vector2 mTextCoord;
            public static readonly VertexDeclaration VertexDeclaration;

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return RenderTextureVertexFormat.VertexDeclaration; }
            }

            static RenderTextureVertexFormat()
            {
                VertexElement[] vertexElements = new VertexElement[] {
				new VertexElement( 0, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0 ),
				new VertexElement( 8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1 ),
			};
                VertexDeclaration = new VertexDeclaration(vertexElements);
            }
        }

        /// <summary>
        /// Used by the border, light-line and bar builders: position, two UV sets and colour, 32
        /// bytes per vertex.
        /// </summary>
        public struct BorderVertexFormat : IVertexType
        {
            public Vector3 mPosCoord;
            public Vector2 mTextCoord;
            public Vector2 mTextCoord2;
            public Color mColor;
            public static readonly VertexDeclaration VertexDeclaration;

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return BorderVertexFormat.VertexDeclaration; }
            }

            static BorderVertexFormat()
            {
                VertexElement[] vertexElements = new VertexElement[] {
				new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 ),
				new VertexElement( 12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0 ),
                new VertexElement( 20, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1 ),
				new VertexElement( 28, VertexElementFormat.Color, VertexElementUsage.Color, 0 ),
			};
                VertexDeclaration = new VertexDeclaration(vertexElements);
            }
        }
	}
}
