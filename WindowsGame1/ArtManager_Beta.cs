/*
 * Keeps the art side of the game: a table of model definitions with two model caches, per-moon
 * door animation state, the building and queueing of a level's procedural geometry, and ray casts
 * against the level terrain. Start-up runs LoadContent to fill the definition table and count the
 * first-load models, then calls LoadNextArtAsset once per count. A level load runs LoadLevel on
 * the loader thread, which only notes the terrain name in mLevelData, and then LoadPieceModels on
 * the main thread, which loads that terrain and the pieces' models. mIsGlobalLoad decides whether
 * a model fetched by LoadModelContent goes into the global or the level cache. Each frame Update
 * advances the animation values that UpdateDoorModels and DrawLevelGenerate read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace WindowsGame1
{
	public partial class ArtManager
	{
		private Vector3 mLastNonAddedVector = Vector3.Zero;

		/// <summary>
		/// Per-player sky alpha written by SetSkyAlpha; the player number must be below
		/// GameConstants.MaxPlayers.
		/// </summary>
		private float[] mSkyAlpha = new float[GameConstants.MaxPlayers];

		/// <summary>
		/// Update scrolls X and Y and wraps each into [0, 1); Z and W are left untouched here.
		/// </summary>
		public Vector4 mCloudShadowState = new Vector4(0, 0, 0, 0);

		/// <summary>
		/// Indexed by (int)ModelName and filled by LoadContent; the None and Custom slots stay
		/// null, and every enum value must be below 125.
		/// </summary>
		public ArtManager.ModelDefinitions[] mModelNameCrossRef = new ArtManager.ModelDefinitions[125];
		/// <summary>
		/// Set only by LoadNextArtAsset, under the same index as mModelNameCrossRef.
		/// </summary>
		public bool[] mModelLoaded = new bool[125];

		private Vector4 mSaturationColor = new Vector4(0.75f, 0.9f, 0.4f, 1);
		private Vector3 mColor = new Vector3(1f, 1f, 1.0f);
		private Vector3 mColorRender = new Vector3(1f, 1f, 1.0f);

		public float mFEShadowColor = 1.0f;

		/// <summary>
		/// One list per moon (levelNo / 100), so levels must be below 400. After LoadLevel it holds
		/// just the terrain name. After LoadPieceModels it holds the terrain definition, and, when
		/// the art file exists, also its int indices and its VertList vertices.
		/// </summary>
		private List<Object>[] mLevelData = new List<Object>[4];
		private List<Object>[] mSkyboxData = new List<Object>[4];
		
		private List<Object>[] mLevelRotateData = new List<Object>[4];
		private List<Object>[] mLevelMoveWallData = new List<Object>[4];

		/// <summary>
		/// Door arrays are [moon, door], ten doors per moon; LoadLevel clears one moon's row.
		/// </summary>
		private bool[,] mLevelDoorOpened = new bool[4, 10];
		private bool[,] mLevelDoorOpenable = new bool[4, 10];
		/// <summary>
		/// Climbs from 0 to 1 once a door is opened; at 1 the door is no longer rebuilt or drawn.
		/// </summary>
		private float[,] mLevelDoorOpenValue = new float[4, 10];
		/// <summary>
		/// Seconds the door has been openable; it grows without bound and drives the wobble and the
		/// glow.
		/// </summary>
		private float[,] mLevelDoorOpenableValue = new float[4, 10];
		private float[,] mLevelDoorHeight = new float[4, 10];
		public List<Object> mWorldSelectData = new List<Object>();

		public float mAlpha = 1.0f;
		public float mAlphaRender = 1.0f;

		public Vector3 mShakePosition = new Vector3(0, 0, 0);
		public float[] mShakeValues = new float[5];

		public bool mIsGlobalLoad = true;

		/// <summary>
		/// Models that survive level changes; mLevelModels is dropped by UnloadLevelContent.
		/// </summary>
		private List<ModelOrganizer> mGlobalModels = new List<ModelOrganizer>(100);
		private List<ModelOrganizer> mLevelModels = new List<ModelOrganizer>(50);

		public ArtManager(ContentManager content, Render render)
		{
			mContent = content;
			mRender = render;
		}

		public void SetMainGame(MainGame game)
		{
			mGame = game;
		}

		public void SetWorld(Matrix world)
		{
			mWorld = world;
		}

		public void SetAlpha(float alpha)
		{
			mAlpha = alpha;
		}

		public void SetColor(Vector3 color)
		{
			mColor = color;
		}

		public void SetCamPosition(Vector3 pos)
		{
			mCamPosition = pos;
		}

		public void SetSkyAlpha(int playerNo, float alpha)
		{
			mSkyAlpha[playerNo] = alpha;
		}

		/// <summary>
		/// Animates the water and the cloud shadows, and moves every opened door on toward fully
		/// open over half a second.
		/// </summary>
		public void Update(float time)
		{
			// At 0.25 per second the water animation wraps every 4 seconds; the clouds wrap every
			// 100 s on X and every 200 s on Y.
			mWaterAnimValue = (mWaterAnimValue + time * 0.25f) % 1.0f;

			mCloudShadowState.X = (mCloudShadowState.X + time * 0.01f) % 1.0f;
			mCloudShadowState.Y = (mCloudShadowState.Y + time * 0.005f) % 1.0f;

			for (int moon = 0; moon < mLevelDoorOpened.GetLength(0); moon++)
			{
				for (int i = 0; i < mLevelDoorOpened.GetLength(1); i++)
				{
					if (mLevelDoorOpened[moon, i])
						mLevelDoorOpenValue[moon, i] = Math.Min(1.0f, mLevelDoorOpenValue[moon, i] + time / 0.5f);
					if (mLevelDoorOpenable[moon, i])
						mLevelDoorOpenableValue[moon, i] += time;
				}
			}
		}

		/// <summary>
		/// Called by the board's door logic: an openable door glows and wobbles, an opened door
		/// pops up and fades away.
		/// </summary>
		public void SetDoorState(int moonIdx, int doorIdx, bool openable, bool opened)
		{
			// Both flags stay set until changed again; clearing opened stops the open value from
			// advancing but does not reset it.
			mLevelDoorOpenable[moonIdx, doorIdx] = openable;
			mLevelDoorOpened[moonIdx, doorIdx] = opened;
		}

		private List<Vector3>[,] mSmallTriangleList = new List<Vector3>[25, 25];
		private List<Vector2>[,] mSmallTriangleListUV = new List<Vector2>[25, 25];

		/// <summary>
		/// Rebuilds the mesh of each door of the moon that is mid-opening, so its shape follows the
		/// open value; closed doors keep the mesh they have.
		/// </summary>
		public void UpdateDoorModels(GameBoard board, int moonIdx)
		{
			ArtManager.LevelGenerate gen = board.mProceduralArt;
			float ballRadius = board.mBallRadius;
			for (int i = 0; i < gen.mDoorGenerates.Length; i++)
			{
				// Only values strictly between 0 and 1 need a new mesh: 0 is the closed shape and
				// 1 is not drawn.
				if (mLevelDoorOpenValue[moonIdx, i] >= 1.0f || mLevelDoorOpenValue[moonIdx, i] <= 0)
					continue;
				
				// A door with no area segments ends the whole loop, so the doors after it are not
				// rebuilt in this call.
				if (gen.mDoorAreaInfo[i].Count == 0)
					return;

				List<int> door_indexList = new List<int>(50);
				List<ArtManager.ProceduralMapDualTextureFormat> door_triangleList = new List<ArtManager.ProceduralMapDualTextureFormat>(50);

				int index = 0;

				float maxLineLen = 0;

				foreach (ArtManager.DoorAreaInfo door_info in gen.mDoorAreaInfo[i])
				{
					maxLineLen = Math.Max(maxLineLen, door_info.lineLen);
				}

				// The lift stops growing at half open, so the panel reaches its top height while
				// it is still shrinking.
				float percent = Math.Min(mLevelDoorOpenValue[moonIdx, i], 0.5f);

				// Lerps from a small gap of 0.05 ball radii up to 0.75 of the longest segment.
				// With radius 1 and longest segment 4 at half open: 0.5*0.05 + 0.5*3 = 1.525.
				float height = (1 - percent)* ballRadius*0.05f + percent*(maxLineLen * 0.75f);

				// Stays 3.5 up to half open and then falls to 0. For example, an open value of 0.8
				// gives min(0.5, 0.2)*7 = 1.4.
				float targetPercent = Math.Min(0.5f, 1 - mLevelDoorOpenValue[moonIdx, i])*7f;
				foreach (ArtManager.DoorAreaInfo door_info in gen.mDoorAreaInfo[i])
				{
					GenerateAreaMeshDoor(board, door_info, targetPercent, 40f, ballRadius*4, ref index, ref door_indexList, ref door_triangleList, height);
				}

				// The door's vertices and indices become its render object, using the door
				// textures and the Door light type.
				gen.mDoorGenerates[i] = ConvertToArray(
					door_indexList, door_triangleList,
					mGame.mDoorGenTexture, mGame.mMoveBlockTexture,
					LightType.Door);
				
			}
		}

		/// <summary>
		/// Builds one bevelled panel on the door segment: it stands openShape ball radii high
		/// (3.5 when closed, falling to 0 as the door finishes opening) with its foot lifted
		/// height above the ground, so an opening door pops up and shrinks away.
		/// </summary>
		void GenerateAreaMeshDoor(GameBoard board, ArtManager.DoorAreaInfo info, float openShape, float textureScale, float thickness, ref int lastIdx, ref List<int> idx, ref List<ArtManager.ProceduralMapDualTextureFormat> verts, float height)
		{
			// The segment points are taken as directions from the board centre, so avgPos
			// normalised is the local up and the cross product faces out of the door.
			Vector3 nHoriz = Vector3.Normalize(info.to - info.from);
			Vector3 nVert = Vector3.Normalize(info.avgPos);
			Vector3 nDoor = Vector3.Normalize(Vector3.Cross(nHoriz, nVert));
			// The bevel is the smaller of the thickness and a quarter of the segment length,
			// scaled by openShape/3.5, so it is full width while closed and 0 when open.
			float width = Math.Min(thickness, info.lineLen / 4.0f) * openShape / 3.5f;
			float top = height + board.mBallRadius * openShape;

			// Multiplying by 1 + height pushes each end point outward along its own radius, which
			// lifts the panel off the surface.
			AddDoorPoly(info.from * (1 + height), info.from * (1 + top), info.to * (1 + height), info.to * (1 + top), nDoor, nHoriz, nVert,
				width, (top - height) / 4.0f, ref lastIdx, ref idx, ref verts, board);
		}


	    /// <summary>
	    /// Queues every procedural part of a level for the deferred renderer. Static parts use the
	    /// identity world. Doors, rotating walls and moving walls each set their own world first,
	    /// and the identity is restored after them.
	    /// </summary>
	    public void DrawLevelGenerate(GameBoard board, int moonIdx, LevelGenerate gen, float ballRadius)
			{
				mGame.mArtManager.SetWorld(
									Matrix.Identity);

				DeferredRender.AddProceduralObject(gen.mLowerWallGenerates, mAlpha, false, false, 0, false, board.mLevelNo);

				for (int i = 0; i < gen.mDoorGenerates.Length; i++)
				{
					// Fully open doors are skipped; their alpha would be 0 anyway.
					if (mLevelDoorOpenValue[moonIdx, i] >= 1.0f)
						continue;

					if (gen.mDoorAreaInfo[i].Count == 0)
						continue;

					Vector3 normal = gen.mDoorAreaInfo[i][0].avgPos;

					float shakeRatio = 0;
					// Stays 0 until the door is openable, since the openable value is 0 until
					// then; after that it swings at 10 radians per second with an amplitude of
					// 0.015, fading as the door opens.
					shakeRatio += (float)Math.Sin((double)(mLevelDoorOpenableValue[moonIdx, i] * 10f)) * 0.015f * (1 - mLevelDoorOpenValue[moonIdx, i]);

					float scaleValue2 = 1;
					if (shakeRatio != 0)
						scaleValue2 = (float)Math.Sin(Math.Min(1.5f, shakeRatio * 2) * Math.PI) * 0.75f * (1 - mLevelDoorOpenValue[moonIdx, i]) + 1; 

					Vector3 pos = normal * board.mScale * (1+mLevelDoorHeight[moonIdx, i]) + board.mCenterPos;
					// Scales about the door's own centre: move it to the origin, scale, move it
					// back.
					Matrix mat5 = Matrix.CreateTranslation(-pos) *Matrix.CreateScale(scaleValue2)* Matrix.CreateTranslation(pos); 

					mGame.mArtManager.SetWorld(mat5);

					// The door fades out with 1 minus its open value.
					DeferredRender.AddProceduralObject(gen.mDoorGenerates[i], mAlpha * (1-mLevelDoorOpenValue[moonIdx, i]), true, false, 0, false, board.mLevelNo, true, false, true, normal);

					if (mLevelDoorOpenable[moonIdx, i])
					{
						Vector3 perpenticularVec = GameMath.GetPerpendicularVector(pos);
						Vector3 perpenticularVec2 = Vector3.Cross(pos, perpenticularVec);
						float size = 0.05f;
						float length = 0.05f;
						// Six spokes turn around the door at 2.5 radians per second of openable
						// time; even spokes reach 0.20 and odd ones 0.15.
						float tweenVal = mLevelDoorOpenableValue[moonIdx, i] * 2.5f;

						int linePoints = 6;
						for (int j = 0; j < linePoints; j++)
						{
							Vector3 startPos2 = pos + normal * 0.005f;
							// 6.28 is about 2π, so the spokes are spaced evenly round a circle.
							float angle2 = 6.28f * j / (float)linePoints;
							float size2 = 0.15f;
							if ((j % 2) == 0)
								size2 = 0.20f;

							float pitch = (float)Math.Sin(tweenVal + angle2);
							float roll = (float)Math.Cos(tweenVal + angle2);

							Vector3 startPos3 = startPos2 + perpenticularVec * roll * size + perpenticularVec2 * pitch * size;
							Vector3 startPos4 = startPos2 - perpenticularVec * roll * size - perpenticularVec2 * pitch * size;
							Vector3 endPos3 = startPos2 + perpenticularVec * roll * length + perpenticularVec2 * pitch * length + perpenticularVec * pitch * size2 - perpenticularVec2 * roll * size2;
							Vector3 endPos4 = startPos2 - perpenticularVec * roll * length - perpenticularVec2 * pitch * length + perpenticularVec * pitch * size2 - perpenticularVec2 * roll * size2;

							// The glow stays off for the first 1.5 s of being openable, reaches
							// full strength at 2.5 s, and fades again as the door opens.
							float glow = Math.Min(1.0f, Math.Max(mLevelDoorOpenableValue[moonIdx, i] - 1.5f, 0));
							uint color = WorldSelect.FadeColor(0x9f9f9f9f, (1 - mLevelDoorOpenValue[moonIdx, i]) * glow);
							mGame.mRender.DrawTextureGlow(mGame.mDoorLight, startPos3, endPos3, startPos4, endPos4, color);
						}
					}
				}

				mGame.mArtManager.SetWorld(
									Matrix.Identity);

				for (int j = 0; j < 5; j++)
				{
					// Five neon layers are queued; the flag that takes !mInverted depends on
					// whether the level is inverted.
					DeferredRender.AddProceduralObject(gen.mNeonWallGenerates[j], mAlpha, true, true, 0, false, board.mLevelNo, !board.mLevelInfo.mInverted, true, false, Vector3.Zero);
				}

				for (int j= 0; j < 5; j++)
				{
					// The slope and second neon layers pass j + 1, numbering their five bands from
					// 1 to 5.
					DeferredRender.AddProceduralObject(gen.mSlopeGenerates[j], mAlpha, true, false, j+1, false, board.mLevelNo, true, true, false, Vector3.Zero);
					DeferredRender.AddProceduralObject(gen.mNeonWall2Generates[j], mAlpha, false, true, j+1, false, board.mLevelNo, !board.mLevelInfo.mInverted, true, false, Vector3.Zero);
				}

				// The floating pieces always use alpha 1.0, not mAlpha.
				DeferredRender.AddProceduralObject(gen.mFloatWall, 1.0f, false, false, 0, false, board.mLevelNo);
				DeferredRender.AddProceduralObject(gen.mFloatTop, 1.0f, false, false, 0, false, board.mLevelNo);

				DeferredRender.AddProceduralObject(gen.mStepGeneratesWall, mAlpha, false, false, 0, false, board.mLevelNo);
				DeferredRender.AddProceduralObject(gen.mStepGeneratesTop, mAlpha, false, false, 0, false, board.mLevelNo);

				// The lava layers are queued only while the level shows debug lines.
				if (board.mLevelInfo.mDebugLines)
				{
					DeferredRender.AddProceduralObject(gen.mLavaData, mAlpha, false, false, 0, false, board.mLevelNo);
					DeferredRender.AddProceduralObject(gen.mOverLavaData, mAlpha, false, false, 0, false, board.mLevelNo);
				}

				if (!board.IsInEditor())
				{
					// Each rotating wall turns about the board centre by the axis and angle
					// GetRotateValue gives.
					for (int i = 0; i < gen.mRotateWallGenerates.Length; i++)
					{
						Vector3 rotation;
						float rot = board.GetRotateValue(i, out rotation);
						board.mGame.mArtManager.SetWorld(
							Matrix.CreateTranslation(-board.mCenterPos) *
							Matrix.CreateFromAxisAngle(rotation, rot) *
							Matrix.CreateTranslation(board.mCenterPos));
						DeferredRender.AddProceduralObject(gen.mRotateWallGenerates[i], mAlpha, true, false, 0, false, board.mLevelNo);
						DeferredRender.AddProceduralObject(gen.mRotateTopGenerates[i], mAlpha, true, false, 0, false, board.mLevelNo);

					}

					for (int i = 0; i < gen.mMoveWallGenerates.Length; i++)
					{
						Vector3 value = board.GetWallValue(i);

						Matrix rotation = board.GetWallMatrixTransform(i);

						if (board.IsWallVisible(i))
						{
							// A moving wall is oriented first and then moved to its current
							// offset; hidden walls are not queued at all.
							board.mGame.mArtManager.SetWorld(rotation * Matrix.CreateTranslation(value));
							DeferredRender.AddProceduralObject(gen.mMoveWallGenerates[i], mAlpha, true, false, 0, false, board.mLevelNo);
							DeferredRender.AddProceduralObject(gen.mMoveTopGenerates[i], mAlpha, true, false, 0, false, board.mLevelNo);
						}
					}
				}

				board.mGame.mArtManager.SetWorld(
					Matrix.Identity);
				DeferredRender.AddProceduralObject(gen.mCrystalGenerates, mAlpha, true, false, 0, false, board.mLevelNo);

				DeferredRender.AddProceduralObject(gen.mSideWallGenerates, mAlpha, true, false, 0, false, board.mLevelNo);

				mGame.mArtManager.SetWorld(
									Matrix.Identity);
			}



		/// <summary>
		/// Picks a light type from the model name and the level number within its moon. Water
		/// models pick sky water on levels 1 and 5 and space water elsewhere. Other models beyond
		/// level 24 use WorldGeneric, and the rest map straight to 23 + levelNo, so level 3 gives
		/// the value 26.
		/// </summary>
		private ArtManager.LightType GetLightType(string modelName, int levelNo)
		{
			if (modelName.Contains("water"))
			{
				if (levelNo == 1 || levelNo == 5)
					return ArtManager.LightType.WaterSky;
				else
					return ArtManager.LightType.WaterSpace;
			}
			if (modelName.Contains("flower"))
			{
				return ArtManager.LightType.Flower;
			}

			if (levelNo > 24)
				return ArtManager.LightType.WorldGeneric;
			
			return (ArtManager.LightType)(23 + levelNo);
		}

		/// <summary>
		/// Linear search of the static definitions; a type with no entry falls back to the Generic
		/// entry.
		/// </summary>
		public static ArtManager.LightingDefinition GetLightingDef(ArtManager.LightType lightType)
		{
			for (int i = 0; i < mLightingDefinitions.Length; i++)
			{
				if (mLightingDefinitions[i].mLightType == lightType)
				{
					return mLightingDefinitions[i];
				}
			}

			return GetLightingDef(ArtManager.LightType.Generic);
		}

		/// <summary>
		/// Looks the name up in the global and then the level cache. On a miss it loads the model
		/// through the content manager and stores it in the cache that mIsGlobalLoad selects, so
		/// one name is kept once per cache set.
		/// </summary>
		public Model LoadModelContent(string modelName)
		{
			foreach (ModelOrganizer mo in mGlobalModels)
			{
				if (mo.mModelLoadName == modelName)
				{
					return mo.mModel;
				}
			}

			foreach (ModelOrganizer mo in mLevelModels)
			{
				if (mo.mModelLoadName == modelName)
				{
					return mo.mModel;
				}
			}

			Model model = mContent.Load<Model>(modelName);

			ModelOrganizer organizer = new ModelOrganizer();
			organizer.mModel = model;
			organizer.mModelLoadName = modelName;

			if (mIsGlobalLoad)
			{
				mGlobalModels.Add(organizer);
			}
			else
			{
				mLevelModels.Add(organizer);
			}

			return model;
		}

		/// <summary>
		/// A blended definition loads two custom models and keeps only their merged buffers,
		/// leaving mModel null; other definitions get a plain Model through the caches.
		/// </summary>
		public void LoadModel(ModelDefinitions def)
		{
			if (def.mModelNameBlend != null)
			{
				def.mCustomModel = mContent.Load<GameModel.CustomModel>(def.mModelName);
				GameModel.CustomModel blendModel = mContent.Load<GameModel.CustomModel>(def.mModelNameBlend);
				def.mBlendedVertexList = CreateBlendedMesh(def.mCustomModel, blendModel, def.mModelName, def.mModelNameBlend, out def.mBlendedIndexList);
			}
			else
				def.mModel = LoadModelContent(def.mModelName);
		}

		/// <summary>
		/// Builds the definition of every model name and returns how many of them the start-up
		/// loading bar loads.
		/// </summary>
		public int LoadContent(GraphicsDevice device)
		{
			// The device and the normal-mapping effect are stored here, before any model is built.
			mGraphics = device;
			mNormalMapEffect = mContent.Load<Effect>("NormalMapping");

			int numFirstLoaded = 0;
			foreach (ModelName name in Enum.GetValues(typeof(ModelName)))
			{
				if (name == ModelName.None || name == ModelName.Custom)
					continue;

				// Every definition starts with Generic lighting and the path "Art/models/" plus
				// the enum name; nothing is loaded from disk yet.
				ModelDefinitions def = new ModelDefinitions(name, "Art/models/" + name, GetModelDrawType(name), LightType.Generic);
				switch (name)
				{
					case ModelName.SpaceBox:
						def.mVisibilityCheck = false;
						def.mCullingEnabled = false;
						break;
					case ModelName.FlowerBlueModel:
					case ModelName.FlowerRedModel:
					case ModelName.FlowerYellowModel:
					case ModelName.TreeModel:
						def.mCullingEnabled = false;
						break;
				}
				// Normal-map reflection models, which are the orbs, also draw without culling.
				if (def.mModelDrawType == ModelDrawType.NormalMapReflection)
					def.mCullingEnabled = false;

				mModelNameCrossRef[(int)name] = def;
				if (IsEnumFirstLoaded(name))
					numFirstLoaded++;
			}

			// Gives each of the four moons empty level and skybox lists, so later code can index
			// them before any level loads.
			for (int i = 0; i < mLevelData.Length; i++)
			{
				mLevelData[i] = new List<Object>();
				mSkyboxData[i] = new List<Object>();
			}
			mIsGlobalLoad = true;

			// The caller uses this count as the number of LoadNextArtAsset steps.
			return numFirstLoaded;
		}

		/// <summary>
		/// Procedural pieces are never loaded from content; LoadPieceModels builds their boxes
		/// instead.
		/// </summary>
		private ModelDrawType GetModelDrawType(ModelName name)
		{
			switch (name)
			{
				case ModelName.CharacterAnimEarWiggle:
				case ModelName.CharacterAnimFlat:
				case ModelName.CharacterAnimIdleEarRotation:
				case ModelName.CharacterAnimJump:
				case ModelName.CharacterAnimSlippery:
				case ModelName.CritterAnimModelA:
				case ModelName.CritterAnimModelB:
				case ModelName.CritterAnimModelC:
				case ModelName.FlowerBlueModel:
				case ModelName.FlowerRedModel:
				case ModelName.FlowerYellowModel:
					return ModelDrawType.Skinned;
				case ModelName.SmallOrbInner:
				case ModelName.SmallOrbMid:
				case ModelName.SmallOrbOuter:
				case ModelName.MediumOrbInner:
				case ModelName.MediumOrbMid:
				case ModelName.MediumOrbOuter:
				case ModelName.LargeOrbInner:
				case ModelName.LargeOrbMid:
				case ModelName.LargeOrbOuter:
					return ModelDrawType.NormalMapReflection;
				case ModelName.ArrowBlock:
				case ModelName.BlockadeBlock:
				case ModelName.BlockadeMiniBlock:
				case ModelName.CrumbleBlock:
				case ModelName.DirectionBlock:
				case ModelName.FlipFloorBlock:
				case ModelName.FloorPlateA:
				case ModelName.FloorPlateB:
				case ModelName.IceWallBlock:
				case ModelName.LargeCrumbleBlock:
				case ModelName.MoveBlock:
				case ModelName.MPBlockNone:
				case ModelName.MPBlockOne:
				case ModelName.PillarBlock:
				case ModelName.PlatformBlockLarge:
				case ModelName.PlatformBlockLarge2:
				case ModelName.PlatformBlockLarge3:
				case ModelName.PlatformBlockMedium:
				case ModelName.PlatformBlockMedium2:
				case ModelName.PlatformBlockMedium3:
				case ModelName.PlatformBlockSmall:
				case ModelName.QuestionBlock:
				case ModelName.RockWallBlock:
					return ModelDrawType.Procedural;
				default:
					return ModelDrawType.NormalMap;
			}
		}

		/// <summary>
		/// Top texture of a procedural box piece; every box uses the moving-block wall texture on
		/// its sides.
		/// </summary>
		private Texture2D GetProceduralTopTexture(ModelName name)
		{
			switch (name)
			{
				case ModelName.FloorPlateA: return mGame.mFloorPlateA;
				case ModelName.FloorPlateB: return mGame.mFloorPlateB;
				case ModelName.IceWallBlock: return mGame.mIceWall;
				case ModelName.ArrowBlock: return mGame.mArrowBlock;
				case ModelName.QuestionBlock: return mGame.mQuestion;
				case ModelName.FlipFloorBlock: return mGame.mFlipFloor;
				case ModelName.CrumbleBlock:
				case ModelName.LargeCrumbleBlock: return mGame.mCrackedFloor;
				case ModelName.PlatformBlockLarge:
				case ModelName.PlatformBlockLarge2:
				case ModelName.PlatformBlockLarge3:
				case ModelName.PlatformBlockMedium:
				case ModelName.PlatformBlockMedium2:
				case ModelName.PlatformBlockMedium3:
				case ModelName.PlatformBlockSmall: return mGame.mPlatformFloor;
				default: return mGame.mTopBlockTexture;
			}
		}

		/// <summary>
		/// One start-up loading bar step: loads the index-th model of the first load set.
		/// </summary>
		public void LoadNextArtAsset(int index, int total)
		{
			mIsGlobalLoad = true;
			int count = 0;
			for (int i = 0; i < mModelNameCrossRef.Length; i++)
			{
				ModelDefinitions def = mModelNameCrossRef[i];
				if (def == null || !IsEnumFirstLoaded(def.mModelEnum))
					continue;

				if (count == index)
				{
					LoadModel(def);
					mModelLoaded[i] = true;
					return;
				}
				count++;
			}
		}

		/// <summary>
		/// Loads the models of the board's pieces into the level cache, the level terrain that
		/// LoadLevel found, and builds the procedural box pieces once their textures exist.
		/// </summary>
		public void LoadPieceModels(GameBoard board)
		{
			// Models loaded from here on belong to the level cache, which UnloadLevelContent
			// drops.
			mIsGlobalLoad = false;

			LoadPieceModels(board.mArbitraryObjects);
			if (board.IsInEditor())
			{
				LoadPieceModels(board.mArbitraryObjectsSPOnly);
				LoadPieceModels(board.mArbitraryObjectsMPOnly);
				LoadPieceModels(board.mArbitraryObjectsHardOnly);
			}

			// The terrain is loaded here, on the main thread, because LoadLevel runs on the loader
			// thread while the main thread waits, and must not create GPU resources.
			List<Object> levelData = mLevelData[board.mMoonNo];
			// The terrain is loaded only while the list still holds just the name LoadLevel left,
			// so a second call does not load it again.
			if (levelData != null && levelData.Count == 1 && levelData[0] is string)
			{
				string name = (string)levelData[0];
				levelData.Clear();
				// The light type gets the level number within its moon, levelNo % 100.
				ModelDefinitions def = new ModelDefinitions(ModelName.None, name, ModelDrawType.NormalMap, GetLightType(name, board.mLevelNo % 100));
				def.mModel = LoadModelContent(name);
				levelData.Add(def);
				// Missing terrain art is a placeholder planet at height 0, the height the ray casts
				// give without terrain data, so only real terrain is ray cast.
				if (System.IO.File.Exists(System.IO.Path.Combine(mContent.RootDirectory, name + ".xnb")))
				{
					// These add the two entries RayCastTerrain reads: the indices of the first
					// mesh part and the vertices of the first mesh.
					levelData.Add((int[])CreateIndexedList(def.mModel)[0]);
					levelData.Add(CreateNormalVertexList(def.mModel.Meshes[0]));
				}
			}

			for (int i = 0; i < mModelNameCrossRef.Length; i++)
			{
				ModelDefinitions def = mModelNameCrossRef[i];
				// A procedural box is built once, the first time its list is empty, and it is kept
				// across levels.
				if (def != null && def.mModelDrawType == ModelDrawType.Procedural && def.mProceduralList.Count == 0)
				{
					AddProceduralHalfBox(0.5f, 1.0f, ref def, null, GetProceduralTopTexture(def.mModelEnum), mGame.mMoveBlockWallTexture);
				}
			}

			// Restores global loading so later loads go to the cache that persists.
			mIsGlobalLoad = true;
		}

		private void LoadPieceModels(List<Pieces> pieces)
		{
			foreach (Pieces piece in pieces)
			{
				ModelDefinitions def = mModelNameCrossRef[(int)piece.mPieceInfoData.mModel];
				// Skips procedural pieces and any definition that already has a model or blended
				// buffers, so shared piece types load once.
				if (def != null && def.mModelDrawType != ModelDrawType.Procedural && def.mModel == null && def.mBlendedVertexList == null)
				{
					LoadModel(def);
				}
			}
		}

		/// <summary>
		/// Runs on the loader thread: resets the moon's door state and level lists. The level's
		/// terrain model is only noted by name; LoadPieceModels loads it on the main thread.
		/// </summary>
		public void LoadLevel(int levelNo)
		{
			int moon = levelNo / 100;
			for (int i = 0; i < mLevelDoorOpened.GetLength(1); i++)
			{
				mLevelDoorOpened[moon, i] = false;
				mLevelDoorOpenable[moon, i] = false;
				mLevelDoorOpenValue[moon, i] = 0;
				mLevelDoorOpenableValue[moon, i] = 0;
				mLevelDoorHeight[moon, i] = 0;
			}

			mLevelData[moon] = new List<Object>();
			mSkyboxData[moon] = new List<Object>();

			mLevelData[moon].Add(kLevelArtName + levelNo);
		}


		/// <summary>
		/// Merges two models part by part into vertices that carry both poses, for morphing between
		/// them. Each m1 part also gets the matching m2 part's texture as Texture2. The part counts
		/// and each part's index count must match, or InvalidOperationException is thrown.
		/// </summary>
		public VertexBuffer[] CreateBlendedMesh(GameModel.CustomModel m1, GameModel.CustomModel m2, string modelName1, string modelName2, out IndexBuffer[] indexList)
		{
			indexList = new IndexBuffer[m1.modelParts.Count];
			VertexBuffer[] returnVertex = new VertexBuffer[m1.modelParts.Count];

			if (m1.modelParts.Count != m2.modelParts.Count)
				throw new InvalidOperationException("Model Parts does not match: " + modelName1 + " & " + modelName2);

			for (int j = 0; j < m1.modelParts.Count; j++)
			{
				m1.modelParts[j].Effect.Parameters["Texture2"].SetValue((Texture)m2.modelParts[j].Effect.Parameters["Texture"].GetValueTexture2D());

				if (m1.modelParts[j].IndexBuffer.IndexCount != m2.modelParts[j].IndexBuffer.IndexCount)
					throw new InvalidOperationException("Index Count does not match: " + modelName1 + " & " + modelName2);

				ArtManager.NormalMapTextureFormat[] vertexData = new ArtManager.NormalMapTextureFormat[m1.modelParts[j].VertexCount];
				ArtManager.NormalMapTextureFormat[] vertexData2 = new ArtManager.NormalMapTextureFormat[m2.modelParts[j].VertexCount];

				m1.modelParts[j].VertexBuffer.GetData(vertexData);
				m2.modelParts[j].VertexBuffer.GetData(vertexData2);

				// With equal vertex counts the vertices pair by position in the buffer and the
				// first model's index buffer is reused.
				if (m1.modelParts[j].VertexCount == m2.modelParts[j].VertexCount)
				{
					indexList[j] = m1.modelParts[j].IndexBuffer;

					List<ArtManager.NormalMapBlendTextureFormat> vertexBlendData = new List<ArtManager.NormalMapBlendTextureFormat>(m1.modelParts[j].VertexCount);

					int i;
					ArtManager.NormalMapBlendTextureFormat norm;
					for (i = 0; i < m1.modelParts[j].VertexCount; i++)
					{
						norm = new ArtManager.NormalMapBlendTextureFormat();
						norm.mPosition = vertexData[i].mPosition;
						norm.mTextCoord = vertexData[i].mTextCoord;
						norm.mNormal = vertexData[i].mNormal;
						norm.mBinormal = vertexData[i].mBinormal;
						norm.mTangent = vertexData[i].mTangent;
						norm.mPosition2 = vertexData2[i].mPosition;
						norm.mTextCoord2 = vertexData2[i].mTextCoord;
						norm.mNormal2 = vertexData2[i].mNormal;
						norm.mBinormal2 = vertexData2[i].mBinormal;
						norm.mTangent2 = vertexData2[i].mTangent;

						vertexBlendData.Add(norm);
					}

					VertexBuffer vb = new VertexBuffer(mGame.GraphicsDevice, typeof(NormalMapBlendTextureFormat), m1.modelParts[j].VertexCount, BufferUsage.WriteOnly);
					vb.SetData(vertexBlendData.ToArray());

					returnVertex[j] = vb;
				}
				else
				{
					// Both index buffers are read as 16-bit values.
					short[] indexData = new short[m1.modelParts[j].IndexBuffer.IndexCount];
					m1.modelParts[j].IndexBuffer.GetData(indexData);

					short[] indexData2 = new short[m2.modelParts[j].IndexBuffer.IndexCount];
					m2.modelParts[j].IndexBuffer.GetData(indexData2);

					List<short> indexBlendData = new List<short>(m1.modelParts[j].IndexBuffer.IndexCount);
					List<ArtManager.NormalMapBlendTextureFormat> vertexBlendData = new List<ArtManager.NormalMapBlendTextureFormat>(m1.modelParts[j].IndexBuffer.IndexCount);

					short newIndex = 0;

					int i, i1;
					ArtManager.NormalMapBlendTextureFormat norm;
					// With different vertex counts the mesh is unindexed: each index makes its own
					// vertex from the vertex it points to in each model. The new index list is
					// simply 0, 1, 2 and so on. For example, indices [0,1,2] against [0,2,1] give
					// the pairs (0,0), (1,2) and (2,1). The index count must fit in a short.
					for (i = 0; i < m1.modelParts[j].IndexBuffer.IndexCount; i++)
					{
						if (indexData[i] == indexData2[i])
						{
							i1 = indexData[i];
							norm = new NormalMapBlendTextureFormat();
							norm.mPosition = vertexData[i1].mPosition;
							norm.mTextCoord = vertexData[i1].mTextCoord;
							norm.mNormal = vertexData[i1].mNormal;
							norm.mBinormal = vertexData[i1].mBinormal;
							norm.mTangent = vertexData[i1].mTangent;
							norm.mPosition2 = vertexData2[i1].mPosition;
							norm.mTextCoord2 = vertexData2[i1].mTextCoord;
							norm.mNormal2 = vertexData2[i1].mNormal;
							norm.mBinormal2 = vertexData2[i1].mBinormal;
							norm.mTangent2 = vertexData2[i1].mTangent;

							indexBlendData.Add(newIndex++);
							vertexBlendData.Add(norm);
						}
						else
						{
							i1 = indexData[i];
							norm = new NormalMapBlendTextureFormat();
							norm.mPosition = vertexData[i1].mPosition;
							norm.mTextCoord = vertexData[i1].mTextCoord;
							norm.mNormal = vertexData[i1].mNormal;
							norm.mBinormal = vertexData[i1].mBinormal;
							norm.mTangent = vertexData[i1].mTangent;
							i1 = indexData2[i];
							norm.mPosition2 = vertexData2[i1].mPosition;
							norm.mTextCoord2 = vertexData2[i1].mTextCoord;
							norm.mNormal2 = vertexData2[i1].mNormal;
							norm.mBinormal2 = vertexData2[i1].mBinormal;
							norm.mTangent2 = vertexData2[i1].mTangent;

							indexBlendData.Add(newIndex++);

							vertexBlendData.Add(norm);
						}
					}

					IndexBuffer ib = new IndexBuffer(mGame.GraphicsDevice, IndexElementSize.SixteenBits, indexBlendData.Count, BufferUsage.WriteOnly);
					ib.SetData(indexBlendData.ToArray());

					indexList[j] = ib;

					VertexBuffer vb = new VertexBuffer(mGame.GraphicsDevice, typeof(NormalMapBlendTextureFormat), vertexBlendData.Count, BufferUsage.WriteOnly);
					vb.SetData(vertexBlendData.ToArray());

					returnVertex[j] = vb;
				}
			}

			return returnVertex;
		}
		
		/// <summary>
		/// Only forgets the level cache list; a later request for one of those names loads it again
		/// through the content manager.
		/// </summary>
		public void UnloadLevelContent()
		{
			mLevelModels = new List<ModelOrganizer>();
		}

		public void LoadSecondSet()
		{

		}

		/// <summary>
		/// The models listed here load at start-up through the loading bar into the global cache;
		/// the rest load per level through LoadPieceModels.
		/// </summary>
		private bool IsEnumFirstLoaded(ArtManager.ModelName modelName)
		{
			switch (modelName)
			{
				case ArtManager.ModelName.FlowerBlueModel:
				case ArtManager.ModelName.FlowerRedModel:
				case ArtManager.ModelName.FlowerYellowModel:
				case ArtManager.ModelName.SpaceBox:
				case ArtManager.ModelName.CritterStand:
				case ArtManager.ModelName.CritterSensor:

				case ArtManager.ModelName.CritterFace:
				case ArtManager.ModelName.CritterAnimModelA:
				case ArtManager.ModelName.CritterAnimModelB:
				case ArtManager.ModelName.CritterAnimModelC:
				case ArtManager.ModelName.CharacterAnimEarWiggle:
				case ArtManager.ModelName.CharacterAnimSlippery:
				case ArtManager.ModelName.CharacterAnimIdleEarRotation:
				case ArtManager.ModelName.CharacterAnimJump:
				case ArtManager.ModelName.CharacterAnimFlat:
				case ArtManager.ModelName.EnemyFollower:
				case ArtManager.ModelName.EnemyFollowerFur:
				case ArtManager.ModelName.RedKey:
				case ArtManager.ModelName.GreenKey:
				case ArtManager.ModelName.BlueKey:
				case ArtManager.ModelName.RedKeyLock:
				case ArtManager.ModelName.GreenKeyLock:
				case ArtManager.ModelName.BlueKeyLock:
				case ArtManager.ModelName.Gun1:
				case ArtManager.ModelName.MoonSphere:
				case ArtManager.ModelName.IceSphere:
				case ArtManager.ModelName.SunSphere:
				case ArtManager.ModelName.Boulder1:
				case ArtManager.ModelName.Barrel_BreakLeft:
				case ArtManager.ModelName.Barrel_BreakRight:
				case ArtManager.ModelName.Asteroid:
				case ArtManager.ModelName.EnemyRollerWheel:
				case ArtManager.ModelName.EnemyRollerHead:
				case ArtManager.ModelName.EnemyBlockerHead:
				case ArtManager.ModelName.EnemyBlockerStation:
				case ArtManager.ModelName.EnemyParasiteBody:
				case ArtManager.ModelName.EnemyParasiteWheel:
				case ArtManager.ModelName.EnemyMagnetBase:
				case ArtManager.ModelName.EnemyMagnetBody:
				case ArtManager.ModelName.EnemyMagnetHead:

				case ArtManager.ModelName.EnemySyphon:
				case ArtManager.ModelName.EnemyBarrelMover:

				case ArtManager.ModelName.SmallOrbInner:
				case ArtManager.ModelName.SmallOrbMid:
				case ArtManager.ModelName.SmallOrbOuter:
                case ArtManager.ModelName.MediumOrbInner:
                case ArtManager.ModelName.MediumOrbMid:
                case ArtManager.ModelName.MediumOrbOuter:
                case ArtManager.ModelName.LargeOrbInner:
                case ArtManager.ModelName.LargeOrbMid:
                case ArtManager.ModelName.LargeOrbOuter:
					return true;
				default:
					return false;
			}
		}

		//Generation

		public List<Object> CreateIndexedList(Model model)
		{
			List<Object> geneList = new List<Object>();

			foreach (ModelMesh mesh in model.Meshes)
			{
				foreach (ModelMeshPart part in mesh.MeshParts)
				{
					short[] indexData = new short[part.IndexBuffer.IndexCount];
					int[] indexData2 = new int[part.IndexBuffer.IndexCount];
					part.IndexBuffer.GetData(indexData);

					for (int i = 0; i < part.IndexBuffer.IndexCount; i++)
					{
						indexData2[i] = indexData[i];
					}

					geneList.Add(indexData2);
					return geneList;
				}

			}

			return geneList;
		}

		/// <summary>
		/// Joins the indices of every part of the mesh, widened to int, with no offset added per
		/// part.
		/// </summary>
		public List<int> CreateIndexedList(ModelMesh mesh)
		{
			List<int> indexGene = new List<int>();

			foreach (ModelMeshPart part in mesh.MeshParts)
			{
				short[] indexData = new short[part.IndexBuffer.IndexCount];
				int[] indexData2 = new int[part.IndexBuffer.IndexCount];
				part.IndexBuffer.GetData(indexData);

				for (int i = 0; i < part.IndexBuffer.IndexCount; i++)
				{
					indexData2[i] = indexData[i];
				}

				indexGene.AddRange(indexData2);
			}

			return indexGene;
		}

		/// <summary>
		/// Copies only the position and texture coordinate from the first part of the mesh; a mesh
		/// with no parts gives null.
		/// </summary>
		public ArtManager.VertList[] CreateNormalVertexList(ModelMesh mesh)
		{
			foreach (ModelMeshPart part in mesh.MeshParts)
			{
				// A 60-byte stride marks the format with vertex colour; any other stride is read
				// as the plain normal-map format.
				if (part.VertexBuffer.VertexDeclaration.VertexStride == 60)
				{
					ArtManager.NormalMapColorTextureFormat[] vertexData = new ArtManager.NormalMapColorTextureFormat[part.VertexBuffer.VertexCount];
					ArtManager.VertList[] vertexData2 = new ArtManager.VertList[part.VertexBuffer.VertexCount];
					part.VertexBuffer.GetData(vertexData);
					for (int i = 0; i < part.VertexBuffer.VertexCount; i++)
					{
						vertexData2[i].mPosition = vertexData[i].mPosition;
						vertexData2[i].mTextCoord = vertexData[i].mTextCoord;
					}
					return vertexData2;
				}

				ArtManager.NormalMapTextureFormat[] vertexData3 = new ArtManager.NormalMapTextureFormat[part.VertexBuffer.VertexCount];
				ArtManager.VertList[] vertexData4 = new ArtManager.VertList[part.VertexBuffer.VertexCount];
				part.VertexBuffer.GetData(vertexData3);
				for (int i = 0; i < part.VertexBuffer.VertexCount; i++)
				{
					vertexData4[i].mPosition = vertexData3[i].mPosition;
					vertexData4[i].mTextCoord = vertexData3[i].mTextCoord;
				}
				return vertexData4;

			}
			return null;
		}

		/// <summary>
		/// The nearest terrain hit along the ray through pos.
		/// </summary>
		public Vector3 RayCastModel(Vector3 pos)
		{
			Vector2 uv;
			return RayCastTerrain(pos, false, out uv);
		}

		/// <summary>
		/// The farthest terrain hit, the outermost surface along the ray.
		/// </summary>
		public Vector3 RayCastModelHighest(Vector3 pos)
		{
			Vector2 uv;
			return RayCastTerrain(pos, true, out uv);
		}

		/// <summary>
		/// The texture coordinate at the nearest hit, or zero when nothing is hit.
		/// </summary>
		public Vector2 RayCastModelUV(Vector3 pos)
		{
			Vector2 uv;
			RayCastTerrain(pos, false, out uv);
			return uv;
		}

		/// <summary>
		/// Casts a ray from the centre of the main level out through pos against the terrain
		/// triangles, and returns the nearest or the farthest hit with its texture coordinate. With
		/// no direction, no terrain or no hit the point is on the unit sphere, height 0.
		/// </summary>
		private Vector3 RayCastTerrain(Vector3 pos, bool highest, out Vector2 uv)
		{
			uv = Vector2.Zero;
			// A zero point has no direction, so the answer is straight up.
			if (pos == Vector3.Zero)
				return Vector3.Up;

			Vector3 dir = Vector3.Normalize(pos);
			Vector3 hit = dir;

			// Only moon 0's terrain is tested, and it needs all three entries that LoadPieceModels
			// adds.
			List<Object> data = mLevelData[0];
			if (data == null || data.Count < 3)
				return hit;

			int[] indices = (int[])data[1];
			VertList[] verts = (VertList[])data[2];

			float best = highest ? float.MinValue : float.MaxValue;
			for (int i = 0; i + 2 < indices.Length; i += 3)
			{
				VertList a = verts[indices[i]];
				VertList b = verts[indices[i + 1]];
				VertList c = verts[indices[i + 2]];

				// Moller-Trumbore intersection of the ray origin + t * dir with the triangle.
				Vector3 e1 = b.mPosition - a.mPosition;
				Vector3 e2 = c.mPosition - a.mPosition;
				Vector3 p = Vector3.Cross(dir, e2);
				float det = Vector3.Dot(e1, p);
				// A determinant near zero means the ray runs parallel to the triangle. Using the
				// absolute value counts triangles seen from either side.
				if (Math.Abs(det) < 1e-9f)
					continue;
				float inv = 1.0f / det;
				// The ray starts at the origin, so origin minus a is just -a.
				Vector3 s = -a.mPosition;
				float u = Vector3.Dot(s, p) * inv;
				if (u < 0 || u > 1)
					continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(dir, q) * inv;
				if (v < 0 || u + v > 1)
					continue;
				// t is the distance along the unit direction, so a surface of radius 1.2 gives t =
				// 1.2 and a hit of dir * 1.2.
				float t = Vector3.Dot(e2, q) * inv;
				// Keeps the smallest t, or the largest when highest is set; hits behind the origin
				// are ignored.
				if (t <= 0 || (highest ? t <= best : t >= best))
					continue;

				best = t;
				hit = dir * t;
				// The barycentric weights u and v blend the three corners' texture coordinates at
				// the hit.
				uv = a.mTextCoord * (1 - u - v) + b.mTextCoord * u + c.mTextCoord * v;
			}
			return hit;
		}
	}
}
