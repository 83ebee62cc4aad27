/*
 * Keeps the raw bytes of up to three level files in memory and replaces slots in rotation. It also
 * keeps per-moon references to a board's collision and spline structures, so a board can get them
 * back without rebuilding them. It draws a level preview straight from the raw bytes.
 * LoadLevelData hands back a slot index that DrawPreviewWorld and GetNumCritters use to find that
 * slot's floor outline list and critter count. DrawPreviewWorld walks the byte stream strictly in
 * order (header pieces, four piece lists through DrawPieceList, then render props), so every
 * reader must advance the offset by exactly the size of the records it consumes. SetSplineCache
 * must run for a moon before RestoreSplineCache, which depends on the same curved-line order to
 * pair door collision lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace WindowsGame1
{
	static class LevelCache
	{
        /// <summary>
        /// One node of a singly linked list of edge segments read from a special world's header
        /// pieces. FloorOverHole nodes are also linked to the neighbours that share an endpoint, so
        /// closed outlines can be walked.
        /// </summary>
        public class FloorCache
        {
                public Pieces.PieceType	mPieceType;
                /// <summary>
                /// Segment endpoints as stored in the level data, in level space before the world
                /// transform is applied.
                /// </summary>
                public Vector3		mPos;
                public Vector3		mPos2;
                /// <summary>
                /// Normalized average of the far endpoints of the outline this node belongs to; it
                /// is the apex vertex of the top triangle.
                /// </summary>
                public Vector3		mAvg;
                /// <summary>
                /// Point along mAvg pulled inward by the outline's nearest endpoint distance,
                /// capped at 0.1; it is the low vertex of the single side triangle on worlds other
                /// than water and lava.
                /// </summary>
                public Vector3		mDropPos;
                /// <summary>
                /// Normalized direction of the outline's starting segment, shared by every node on
                /// that outline and used as one UV projection axis.
                /// </summary>
                public Vector3          mCross;
                /// <summary>
                /// Texture coordinates at mPos (mUV) and at mPos2 (mUV2); the UV pass sets them
                /// only for FloorOverHole nodes.
                /// </summary>
                public Vector2          mUV;
                public Vector2          mUV2;
                /// <summary>
                /// Neighbour whose endpoint coincides with this node's mPos (A) or mPos2 (B) within
                /// squared distance 0.000001; null at an open end.
                /// </summary>
                public FloorCache       mConnectedA;
                public FloorCache       mConnectedB;
                public FloorCache       mNext;
                /// <summary>
                /// Set false when the outline walk from this node hit the step cap, which keeps it
                /// out of the UV and draw passes.
                /// </summary>
                public bool		mDraw;
                /// <summary>
                /// Marks nodes whose outline has already received mAvg and mCross, so each outline
                /// is walked from only one start node.
                /// </summary>
                public bool		mProcessed;
                                
        };   

		/// <summary>
		/// Moon count used when clearing the per-moon spline caches; the arrays below are sized 4
		/// directly.
		/// </summary>
		const int kMaxNumMoons = 4;
		/// <summary>
		/// Level number held in each data slot; -1 marks an empty slot.
		/// </summary>
		static int   mLevelCacheA = -1;
		static int   mLevelCacheB = -1;
		static int   mLevelCacheC = -1;
		static byte [] mLevelDataA = null;
		static byte [] mLevelDataB = null;
		static byte [] mLevelDataC = null;
		/// <summary>
		/// Critter count per slot, written by DrawPreviewWorld and indexed by the slot index that
		/// LoadLevelData returns.
		/// </summary>
		static int [] mNumCritters = new int [3];
                /// <summary>
                /// Head of each slot's floor outline list; it is nulled whenever its slot is
                /// refilled, because the list is derived from that slot's bytes.
                /// </summary>
                static FloorCache [] mFloorCache = new FloorCache [3];
		/// <summary>
		/// Slot filled most recently (A=0, B=1, C=2). The next load goes into the slot after it,
		/// wrapping, so from a cleared cache the fill order is B, C, A, B and so on.
		/// </summary>
		static int   mLastCacheded = 0;

		/// <summary>
		/// One flower animation, created on the first preview draw and shared by every flower and
		/// tree drawn afterwards.
		/// </summary>
		static SkinnedModel.AnimationPlayer	mFlowerAnim = null;


                /// <summary>
                /// Empties all three data slots and the per-moon spline cache. The floor outline
                /// lists are left alone and are only dropped when LoadLevelData refills their slot.
                /// </summary>
                public static void ClearCache()
                {
                        mLevelCacheA = -1;
                        mLevelCacheB = -1;
                        mLevelCacheC = -1;

                        mLevelDataA = null;
                        mLevelDataB = null;
                        mLevelDataC = null;
                        mNumCritters [0] = -1;
                        mNumCritters [1] = -1;
                        mNumCritters [2] = -1;

                        // Resetting to 0 makes the next file load land in slot B.
                        mLastCacheded        = 0;

			ClearLevelSplineCache();

                }

		/// <summary>
		/// Level number that each moon's cached structures belong to; -1 marks a moon with nothing
		/// cached.
		/// </summary>
		static int [] mLevelNoSplineCache = new int [4];
		static CurvedSpheres [] mCurvedSphereCache = new CurvedSpheres [4];
		static List <GameBoard.AreaCollision>[] mAreaCollisionCache = new List <GameBoard.AreaCollision>[4];
		static List <GameBoard.RotationList>[] mRotationalWallCollisionListCache = new List <GameBoard.RotationList>[4];
		static List <GameBoard.MoveWallList>[] mMoveWallCollisionListCache = new List <GameBoard.MoveWallList>[4];
		static List <GameBoard.SplineList>[] mSplineListCache = new List <GameBoard.SplineList>[4];
		static List <GameBoard.HeightChangeAreaCollection>[] mHeightAreaListCache = new List <GameBoard.HeightChangeAreaCollection>[4];
		/// <summary>
		/// Door collision lists for all moons: 100 entries per moon, and within each moon 10
		/// entries per door type, indexed by the type's value minus 11 and by the line's order
		/// among lines of that type.
		/// </summary>
		static List <Pieces.LineCollision>[]	mDoorCollisionCache = new List<Pieces.LineCollision>[400];

		public static void ClearLevelSplineCache ()
		{
			for ( int i = 0; i < kMaxNumMoons; i++ )
			{
				mLevelNoSplineCache[i]          = -1;
				mCurvedSphereCache[i]		= null;
				mAreaCollisionCache[i]		= null;
				mRotationalWallCollisionListCache[i] = null;	
				mMoveWallCollisionListCache[i]	= null;         
				mSplineListCache[i]		= null;		
				mHeightAreaListCache[i]		= null;
			}
		}


		/// <summary>
		/// Returns true only when this moon's entry was last stored for the same level. moonNo must
		/// be 0 to 3.
		/// </summary>
		public static bool IsLevelSplineCached ( int levelNo, int moonNo )
		{
			if ( mLevelNoSplineCache[moonNo] == levelNo )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Call this only after IsLevelSplineCached returns true for the moon; otherwise
		/// board.mCurvedSpheres becomes null and the foreach below throws.
		/// </summary>
		public static void RestoreSplineCache ( GameBoard board, int moonNo )
		{	
			// Assume the levels have already been loaded....

			board.mCurvedSpheres	= mCurvedSphereCache[moonNo];
			// The lists are handed over by reference, so the board and the cache share the same
			// list objects.
			board.mAreaCollisions	= mAreaCollisionCache[moonNo];		
			board.mRotationalWallCollisionList = mRotationalWallCollisionListCache[moonNo];	
			board.mMoveWallCollisionList    = mMoveWallCollisionListCache[moonNo];         
			board.mSplineList	= mSplineListCache[moonNo];		
			board.mHeightAreaList	= mHeightAreaListCache[moonNo];

			// Per-door-type counters: the nth line of a type receives the nth entry of that type's
			// 10-entry block.
			int [] doorHits = new int[10];
			for ( int i = 0; i < 10; i++ )
			{
				doorHits[i] = 0;
			}

			// Lines must come in the same order SetSplineCache stored them, so each door line gets
			// back the collision list stored for its position.
			foreach ( CurvedSpheres.CurvedLine line in board.mCurvedSpheres.mCurvedLines )
			{
				switch ( line.mPieceType )
				{
				case Pieces.PieceType.Door1:
				case Pieces.PieceType.Door2:
				case Pieces.PieceType.Door3:
				case Pieces.PieceType.Door4:
				case Pieces.PieceType.Door5:
				case Pieces.PieceType.Door6:
				case Pieces.PieceType.Door7:
				case Pieces.PieceType.DoorForKey_Red:
				case Pieces.PieceType.DoorForKey_Green:
				case Pieces.PieceType.DoorForKey_Blue:
					// Example: on moon 2, with base0 equal to 3, the third line of that type reads
					// entry 3*10 + 2*100 + 2 = 232.
					int base0 = (int)line.mPieceType - 11;
					line.mCollisionList = mDoorCollisionCache[base0*10 + moonNo*100 + doorHits[base0]];
					doorHits[base0]++;
					break;
				}
			}
		}

		/// <summary>
		/// Records the board's structures for moonNo under levelNo, then stores each door line's
		/// collision list in that moon's 100-entry block.
		/// </summary>
		public static void SetSplineCache ( GameBoard board, int moonNo, int levelNo )
		{
			mLevelNoSplineCache[moonNo] 		= levelNo;
			mCurvedSphereCache[moonNo] 		= board.mCurvedSpheres;
			mAreaCollisionCache[moonNo] 		= board.mAreaCollisions;
			mRotationalWallCollisionListCache[moonNo] = board.mRotationalWallCollisionList;
			mMoveWallCollisionListCache[moonNo] 	= board.mMoveWallCollisionList;       
			mSplineListCache[moonNo] 		= board.mSplineList;		
			mHeightAreaListCache[moonNo] 		= board.mHeightAreaList;

			// go ahead and clear these!
			for ( int i = 0; i < 100; i++ )
			{
				// Clears only this moon's block (moonNo*100 to moonNo*100+99), so entries that
				// this board's doors don't overwrite are left null.
				mDoorCollisionCache[i + moonNo*100] = null;
			}

			int [] doorHits = new int[10];
			for ( int i = 0; i < 10; i++ )
			{
				doorHits[i] = 0;
			}
			// The order of this iteration decides which entry each door gets; RestoreSplineCache
			// must see the lines in the same order.
			foreach ( CurvedSpheres.CurvedLine line in board.mCurvedSpheres.mCurvedLines )
			{
				switch ( line.mPieceType )
				{
				case Pieces.PieceType.Door1:
				case Pieces.PieceType.Door2:
				case Pieces.PieceType.Door3:
				case Pieces.PieceType.Door4:
				case Pieces.PieceType.Door5:
				case Pieces.PieceType.Door6:
				case Pieces.PieceType.Door7:
				case Pieces.PieceType.DoorForKey_Red:
				case Pieces.PieceType.DoorForKey_Green:
				case Pieces.PieceType.DoorForKey_Blue:
					int base0 = (int)line.mPieceType - 11;
					mDoorCollisionCache[base0*10+moonNo*100 + doorHits[base0]] = line.mCollisionList;
					doorHits[base0]++;
					break;
				}
			}
		}

		/// <summary>
		/// idxNo is the slot index from LoadLevelData. The value comes from DrawPreviewWorld for
		/// that slot and reads -1 after ClearCache until the next draw.
		/// </summary>
		public static int GetNumCritters ( int idxNo )
		{
			return mNumCritters [idxNo];
		}

		/// <summary>
		/// Returns the cached bytes when a slot already holds levelNo and sets idxNo to that slot.
		/// Otherwise it reads the whole file and overwrites the slot that follows the one filled
		/// last.
		/// </summary>
		public static byte [] LoadLevelData ( int levelNo, ref int idxNo, MainGame game )
		{
			if ( mLevelCacheA == levelNo )
			{
				idxNo = 0;
				return mLevelDataA;
			}
			if ( mLevelCacheB == levelNo )
			{
				idxNo = 1;
				return mLevelDataB;
			}
			if ( mLevelCacheC == levelNo )
			{
				idxNo = 2;
				return mLevelDataC;
			}

			// Load it...
			string fileName = game.Content.RootDirectory + "/leveldata/gamelevel";
			// Path is RootDirectory/leveldata/gamelevel<levelNo>.dat. A missing file throws here,
			// before any slot changes.
			System.IO.FileStream stream = new System.IO.FileStream ( fileName + levelNo + ".dat", System.IO.FileMode.Open, System.IO.FileAccess.Read );
			System.IO.BinaryReader binReader = new System.IO.BinaryReader ( stream );
			// Reads the full file length in one call, so the returned array holds the entire
			// level.
			byte [] data = binReader.ReadBytes ( (int)stream.Length );
			binReader.Close ();
			stream.Close ();

			// Put in the Cache Slot....

			if ( mLastCacheded == 0 )
			{
				mLevelDataB = data;
				mLevelCacheB = levelNo;
				// Dropping the old floor list makes DrawPreviewWorld rebuild it from the new
				// bytes.
				mFloorCache[1] = null;
				mLastCacheded = 1;
				idxNo = 1;
			}
			else if ( mLastCacheded == 1 )
			{
				mLevelDataC = data;
				mLevelCacheC = levelNo;
				mFloorCache[2] = null;
				mLastCacheded = 2;
				idxNo = 2;
			}
			else if ( mLastCacheded == 2 )
			{
				mLevelDataA = data;
				mLevelCacheA = levelNo;
				mFloorCache[0] = null;
				mLastCacheded = 0;
				idxNo = 0;
			}

			return data;
		}

		/// <summary>
		/// Parses the level bytes front to back and draws the preview in a single pass. loadIdx
		/// selects the slot's floor list and critter count, and cam is dotted with level-space
		/// positions to shade the floor triangles. On a special world, the call that builds the
		/// floor outlines only computes their geometry; the floor is drawn on later calls, once the
		/// list exists.
		/// </summary>
		public static void DrawPreviewWorld ( byte [] data, Matrix world, MainGame game, int levelNo, int loadIdx, Vector3 cam )
		{
			if ( mFlowerAnim == null )
			{
				mFlowerAnim = game.mArtManager.SetupAnimation ( ArtManager.ModelName.FlowerBlueModel );
				game.mArtManager.StartAnimation ( mFlowerAnim, "Take 001", true );
			}		
			// Advances the animation by a fixed 0.02 on every call, whatever the frame time.
			game.mArtManager.UpdateAnimation ( 0.02f, mFlowerAnim );

			// Read the header data...
			int ofs = 0;
			bool spcialWorld = false;
			// pc is the number of 30-byte header piece records.
			int pc = SceneEditor.ObjectManager.ReadIntFromArray ( data, ref ofs );
			// The outline list is built once per slot; when it already exists, or the world is not
			// special, the header is skipped instead.
			if ( LevelTunables.sLevelInfo[0, levelNo].mSpecialWorld != 0 && mFloorCache[loadIdx] == null )
			{
				for ( int i = 0; i < pc; i++ )
				{
					// Skip size and strings
					ofs += 26;
					// After the 26-byte skip, the type field closes the record, so ofs now points
					// at the next record.
					Pieces.PieceType type = (Pieces.PieceType)SceneEditor.ObjectManager.ReadIntFromArray ( data, ref ofs );
					switch ( type )
					{
					case Pieces.PieceType.Door1:
					case Pieces.PieceType.Door2:
					case Pieces.PieceType.Door3:
					case Pieces.PieceType.Door4:
					case Pieces.PieceType.Door5:
					case Pieces.PieceType.Door6:
					case Pieces.PieceType.Door7:
					case Pieces.PieceType.DoorForKey_Red:
					case Pieces.PieceType.DoorForKey_Green:
					case Pieces.PieceType.DoorForKey_Blue:
						break;
					case Pieces.PieceType.Wall1:
					case Pieces.PieceType.Wall2:
					case Pieces.PieceType.Wall3:
					case Pieces.PieceType.Wall4:
					case Pieces.PieceType.Wall5:
					case Pieces.PieceType.Wall6:
					case Pieces.PieceType.Wall7:
					case Pieces.PieceType.Wall8:
					case Pieces.PieceType.ColoredWall1:
					case Pieces.PieceType.ColoredWall2:
					case Pieces.PieceType.IngameTerrain1:
					case Pieces.PieceType.RotateableWall:
						break;
					case Pieces.PieceType.FloorOverHole:
					case Pieces.PieceType.NeonWall_Red:								
					case Pieces.PieceType.NeonWall_Blue:							
					case Pieces.PieceType.NeonWall_Green:								
					case Pieces.PieceType.NeonWall_Purple:								
					case Pieces.PieceType.NeonWall_Yellow:								
					{
						FloorCache cache = new FloorCache ();
						// Steps back to the start of the record, where the two endpoints are
						// stored. The extra 6 bytes (2 unread bytes plus the 4-byte type) return
						// ofs to the record end when each vector read takes 12 bytes.
						ofs -= 30;
						cache.mPieceType = type;
						cache.mPos = GetVec3 ( data, ref ofs );
						cache.mPos2 = GetVec3 ( data, ref ofs );
						cache.mNext = null;
						cache.mConnectedA = null;
						cache.mConnectedB = null;
						spcialWorld = true;
						ofs += 6;
						// New nodes are pushed at the head, so the list runs in reverse file
						// order.
						if ( mFloorCache[loadIdx] == null )
						{
						       mFloorCache [loadIdx] = cache;
						}
						else
						{
							cache.mNext = mFloorCache[loadIdx];
							mFloorCache[loadIdx] = cache;
						}
					}
						break;
					
					case Pieces.PieceType.MoveWall1:
						break;
					case Pieces.PieceType.HeightArea1:
						break;					
					default:
						break;
					}
				}
			}
			else
			{
				for ( int i = 0; i < pc; i++ )
				{
					// Uses the same 30-byte stride as the parse above, leaving ofs at the first
					// piece list.
					ofs += 30;
				}
			}

			
			int [] totalGems = new int [1];
			totalGems[0] = 0;

			DrawPieceList ( data, ref ofs, world, game, ref totalGems[0] );
			DrawPieceList ( data, ref ofs, world, game, ref totalGems[0] );
			
			// Only the first two lists feed the critter count, by integer division: 23 gems give 4
			// critters.
			mNumCritters[loadIdx] = totalGems[0] / 5;

			DrawPieceList ( data, ref ofs, world, game, ref totalGems[0] );
			DrawPieceList ( data, ref ofs, world, game, ref totalGems[0] );
			
			// We now must render individual pieces....
			int rpc = SceneEditor.ObjectManager.ReadIntFromArray ( data, ref ofs );

			List <RenderPieces> renderPieces = new List <RenderPieces> ();
			// Each render record is a type followed by 24 bytes of position and up vectors;
			// unknown types skip those 24 bytes.
			for ( int i = 0; i < rpc; i++ )
			{
				RenderPieces.RenderPieceType	renderType = (RenderPieces.RenderPieceType)SceneEditor.ObjectManager.ReadIntFromArray ( data, ref ofs );

				switch ( renderType )
				{
				case RenderPieces.RenderPieceType.RedFlower:
				case RenderPieces.RenderPieceType.BlueFlower:
				case RenderPieces.RenderPieceType.YellowFlower:
				{
					Vector3 pos = GetVec3 ( data, ref ofs );
					Vector3 up = GetVec3 ( data, ref ofs );

					Vector3 cross = Vector3.Cross ( pos, up );

					// With up set to pos, the model stands along the line from the origin through
					// pos, facing pos cross up.
					Matrix mat = Matrix.CreateWorld ( new Vector3 ( 0, 0, 0 ), cross, pos );

					// Scales by 0.02, moves to pos, then applies the caller's world. The extra
					// scale of 4 below gives flowers an overall factor of 0.08.
					Matrix f = mat * Matrix.CreateScale ( 0.02f ) * Matrix.CreateTranslation ( pos ) * world;

					game.mArtManager.SetWorld ( Matrix.CreateScale ( 4.0f ) * f );
					switch ( renderType )
					{
					case RenderPieces.RenderPieceType.BlueFlower:							
						game.mArtManager.DrawLevelObject ( ArtManager.ModelName.FlowerBlueModel, 0.0f, mFlowerAnim ); 
						break;
					case RenderPieces.RenderPieceType.RedFlower:
						game.mArtManager.DrawLevelObject ( ArtManager.ModelName.FlowerRedModel, 0.0f, mFlowerAnim );	
						break;
					case RenderPieces.RenderPieceType.YellowFlower:
						game.mArtManager.DrawLevelObject ( ArtManager.ModelName.FlowerYellowModel, 0.0f, mFlowerAnim );	
						break;
					}
				}							
					break;
				case RenderPieces.RenderPieceType.TreeProp:
				{
					Vector3 pos = GetVec3 ( data, ref ofs );
					Vector3 up = GetVec3 ( data, ref ofs );

					Vector3 cross = Vector3.Cross ( pos, up );

					Matrix mat = Matrix.CreateWorld ( new Vector3 ( 0, 0, 0 ), cross, pos );

					Matrix f = mat * Matrix.CreateScale ( 0.02f ) * Matrix.CreateTranslation ( pos ) * world;
					// Trees get 37.5 × 0.02 = 0.75 overall.
					game.mArtManager.SetWorld ( Matrix.CreateScale ( 37.5f ) * f );
					game.mArtManager.DrawLevelObject ( ArtManager.ModelName.TreeModel, 0.0f, mFlowerAnim );	
				}
					break;
					
				default:
					ofs += 24;
					break;
				}
			}

			// spcialWorld is true only on the call that built the list and found at least one
			// floor or neon record, so this setup runs once per slot.
			if ( spcialWorld == true )
			{
				FloorCache cache = mFloorCache[loadIdx];
				while ( cache != null )
				{
					cache.mDraw = true;
					// Links each FloorOverHole to any other node, neon walls included, that has an
					// endpoint within distance 0.001 of its own; a later match overwrites an
					// earlier one.
					if ( cache.mPieceType == Pieces.PieceType.FloorOverHole )
					{
						// Find connecting pieces
						FloorCache cache2 = mFloorCache[loadIdx];
						while ( cache2 != null )
						{
							if ( cache != cache2 )
							{
								if ( ( cache.mPos - cache2.mPos ).LengthSquared () < 0.000001f )
								{
									cache.mConnectedA = cache2;
								}
								if ( ( cache.mPos - cache2.mPos2 ).LengthSquared () < 0.000001f )
								{
									cache.mConnectedA = cache2;
								}
								if ( ( cache.mPos2 - cache2.mPos ).LengthSquared () < 0.000001f )
								{
									cache.mConnectedB = cache2;
								}									
								if ( ( cache.mPos2 - cache2.mPos2 ).LengthSquared () < 0.000001f )
								{
									cache.mConnectedB = cache2;
								}									
							}
							cache2 = cache2.mNext;
						}
					}
					cache = cache.mNext;
				}

				// Clear Processing flags...
				cache = mFloorCache[loadIdx];
				while ( cache != null )
				{
					cache.mProcessed = false;
					cache = cache.mNext;
				}

				cache = mFloorCache[loadIdx];
				while ( cache != null )
				{
					if ( cache.mProcessed == false && cache.mPieceType == Pieces.PieceType.FloorOverHole )
					{
						Vector3 avgPos = Vector3.Zero;
						int numPos = 0;
						FloorCache iCache = cache;
						// Starting with mPos2 as the incoming endpoint makes the first step leave
						// through mPos, by way of mConnectedA.
						Vector3 testEndpoint = cache.mPos2;
						Vector3 cross = cache.mPos2 - cache.mPos ;
						cross.Normalize ();
						float shortestSize = 100000000.0f;
						do
						{
							numPos++;
			
							// The end of the node that matches the incoming endpoint decides the
							// exit, and the other end becomes the new endpoint. If neither end
							// matches, iCache stays the same and only the step cap ends the loop.
							if ( ( iCache.mPos - testEndpoint ).LengthSquared () < 0.000001f )
							{
								testEndpoint = iCache.mPos2;
								iCache = iCache.mConnectedB;
							}
							else if ( ( iCache.mPos2 - testEndpoint ).LengthSquared () < 0.000001f )
							{
								testEndpoint = iCache.mPos;
								iCache = iCache.mConnectedA;
							}

							// Sums the far endpoint of each visited segment, and numPos counts
							// them.
							avgPos += testEndpoint;
						} while ( iCache != null && iCache != cache && numPos < 10000 );
						// The walk stops at a null neighbour (open chain), back at the start
						// (closed outline), or after 10000 steps. In the last case only this start
						// node is marked undrawn.
						if ( numPos >= 10000 )
						{
							// Error, skip it...
							cache.mDraw = false;
							cache = cache.mNext;
							continue;
						}
						// Averages and then normalizes: endpoints (1,0,0) and (0,1,0) average to
						// (0.5,0.5,0), which becomes about (0.707,0.707,0).
						avgPos /= numPos;
						avgPos.Normalize ();


						// The second walk follows the same path as the first, so it ends the same
						// way, and stamps the shared outline values on each node.
						iCache = cache;
						testEndpoint = cache.mPos2;
						do
						{
							iCache.mAvg = avgPos;
							iCache.mCross = cross;
							iCache.mProcessed = true;
			
							if ( ( iCache.mPos - testEndpoint ).LengthSquared () < 0.000001f )
							{
								testEndpoint = iCache.mPos2;
								iCache = iCache.mConnectedB;
							}
							else if ( ( iCache.mPos2 - testEndpoint ).LengthSquared () < 0.000001f )
							{
								testEndpoint = iCache.mPos;
								iCache = iCache.mConnectedA;
							}
							// Tracks the smallest squared distance from any far endpoint to
							// avgPos.
							shortestSize = Math.Min ( shortestSize, ( testEndpoint - avgPos ).LengthSquared () );							
						} while ( iCache != null && iCache != cache );
						// Example: a nearest distance of 0.05 gives a drop point of avg×0.95,
						// while 0.3 is capped to 0.1 and gives avg×0.9.
						shortestSize = Math.Min ( 0.1f, (float)Math.Sqrt ( shortestSize ) );

						// The third walk writes that drop point onto every node of the outline.
						iCache = cache;
						testEndpoint = cache.mPos2;
						do
						{
							iCache.mDropPos = avgPos *  ( 1.0f - shortestSize ) ;
			
							if ( ( iCache.mPos - testEndpoint ).LengthSquared () < 0.000001f )
							{
								testEndpoint = iCache.mPos2;
								iCache = iCache.mConnectedB;
							}
							else if ( ( iCache.mPos2 - testEndpoint ).LengthSquared () < 0.000001f )
							{
								testEndpoint = iCache.mPos;
								iCache = iCache.mConnectedA;
							}
						} while ( iCache != null && iCache != cache );
					}
					cache = cache.mNext;
				}


				// generate the uvs
				cache = mFloorCache[loadIdx];
				while ( cache != null )
				{
					if ( cache.mPieceType == Pieces.PieceType.FloorOverHole && cache.mDraw == true )
					{
						// Projects each endpoint's offset from mAvg onto two axes, mCross and
						// mCross × endpoint, and scales by 2, or by 1 on water worlds.
						Vector3 cross = Vector3.Cross ( cache.mCross, cache.mPos );
						Vector3 offset = cache.mPos - cache.mAvg;

						float uvScale = 2.0f;
						if ( LevelTunables.sLevelInfo[0, levelNo].mSpecialWorld == LevelTunables.ProceduralWorldType.WaterWorld )
						{
							uvScale = 1.0f;
						}

						cache.mUV = new Vector2 ( Vector3.Dot ( cross, offset ) * uvScale, Vector3.Dot ( cache.mCross, offset ) * uvScale );
						cross = Vector3.Cross ( cache.mCross, cache.mPos2 );
						offset = cache.mPos2 - cache.mAvg;
						cache.mUV2 = new Vector2 ( Vector3.Dot ( cross, offset ) * uvScale, Vector3.Dot ( cache.mCross, offset ) * uvScale );

					}
					cache = cache.mNext;
				}
			}
			else
			{
				// Drawing runs only once the slot's list exists, which means on calls after the
				// one that built it.
				if ( mFloorCache[loadIdx] != null )
				{
					Texture2D	tex = game.mMoveBlockTexture;
					if ( LevelTunables.sLevelInfo[0, levelNo].mSpecialWorld == LevelTunables.ProceduralWorldType.WaterWorld )
					{
						tex = game.mGrassFloorTexture;
					}	
					if ( LevelTunables.sLevelInfo[0, levelNo].mSpecialWorld == LevelTunables.ProceduralWorldType.LavaWorld )
					{
						tex = game.mMoveBlockWallTexture;
					}														
					FloorCache cache = mFloorCache[loadIdx];
					// Alpha fade is forced to 1 for the floor draw and restored at the end.
					float fadeSave = game.mRender.mAlphaFade;
					game.mRender.mAlphaFade = 1.0f;
					if ( LevelTunables.sLevelInfo[0, levelNo].mSpecialWorld == LevelTunables.ProceduralWorldType.WaterWorld 
						|| LevelTunables.sLevelInfo[0, levelNo].mSpecialWorld == LevelTunables.ProceduralWorldType.LavaWorld )
					{
						cache = mFloorCache[loadIdx];
						while ( cache != null )
						{
							if ( cache.mPieceType == Pieces.PieceType.FloorOverHole && cache.mDraw == true )
							{
								Vector3 p1 = Vector3.Transform ( cache.mPos, world );
								Vector3 p2 = Vector3.Transform ( cache.mPos2, world );
								Vector3 avg = Vector3.Transform ( cache.mAvg, world );
								// Water and lava walls drop from the edge to 0.6 of each
								// endpoint's position vector, which makes two side triangles per
								// segment.
								Vector3 p1Low = Vector3.Transform ( cache.mPos * 0.6f, world );
								Vector3 p2Low = Vector3.Transform ( cache.mPos2 * 0.6f, world );

								// Shade is max(0, cam·point) × 128, copied into the three low
								// bytes with 0xff above them: a dot of 0.5 gives 64, so
								// 0xFF404040. a4 uses -mAvg, so side vertices brighten as cam
								// turns away from the outline direction.
								uint a1 = (uint)( Math.Max ( 0, Vector3.Dot ( cam, cache.mPos ) ) * 128 );
								uint a2 = (uint)( Math.Max ( 0, Vector3.Dot ( cam, cache.mPos2 ) ) * 128 );
								uint a3 = (uint)( Math.Max ( 0, Vector3.Dot ( cam, cache.mAvg ) ) * 128 );
								uint a4 = (uint)( Math.Max ( 0, Vector3.Dot ( cam, -cache.mAvg ) ) * 128 );
								a1 = (uint)( (0xff << 24) | (a1 << 16) | (a1 << 8) | (a1) );
								a2 = (uint)( (0xff << 24) | (a2 << 16) | (a2 << 8) | (a2) );
								a3 = (uint)( (0xff << 24) | (a3 << 16) | (a3 << 8) | (a3) );
								a4 = (uint)( (0xff << 24) | (a4 << 16) | (a4 << 8) | (a4) );

								// Top triangle runs from the edge to the outline apex; the side
								// triangles use the wall texture and reuse the top UVs.
								game.mRender.DrawTriangle ( tex, p1, p2, avg, cache.mUV, cache.mUV2, Vector2.Zero, a1, a2, a3 );
								game.mRender.DrawTriangle ( game.mMoveBlockWallTexture, p1, p2, p1Low, cache.mUV, cache.mUV2, Vector2.Zero, a1, a2, a4 );	
								game.mRender.DrawTriangle ( game.mMoveBlockWallTexture, p2, p1Low, p2Low, cache.mUV, cache.mUV2, Vector2.Zero, a1, a2, a4 );	
							}
							cache = cache.mNext;
						}
					}
					else
					{
						cache = mFloorCache[loadIdx];
						while ( cache != null )
						{
							if ( cache.mPieceType == Pieces.PieceType.FloorOverHole && cache.mDraw == true )
							{
								Vector3 p1 = Vector3.Transform ( cache.mPos, world );
								Vector3 p2 = Vector3.Transform ( cache.mPos2, world );
								Vector3 avg = Vector3.Transform ( cache.mAvg, world );
								// Other worlds draw a single side triangle from the edge down to
								// the shared drop point.
								Vector3 drop = Vector3.Transform ( cache.mDropPos, world );

								uint a1 = (uint)( Math.Max ( 0, Vector3.Dot ( cam, cache.mPos ) ) * 128 );
								uint a2 = (uint)( Math.Max ( 0, Vector3.Dot ( cam, cache.mPos2 ) ) * 128 );
								uint a3 = (uint)( Math.Max ( 0, Vector3.Dot ( cam, cache.mAvg ) ) * 128 );
								uint a4 = (uint)( Math.Max ( 0, Vector3.Dot ( cam, -cache.mAvg ) ) * 128 );
								a1 = (uint)( (0xff << 24) | (a1 << 16) | (a1 << 8) | (a1) );
								a2 = (uint)( (0xff << 24) | (a2 << 16) | (a2 << 8) | (a2) );
								a3 = (uint)( (0xff << 24) | (a3 << 16) | (a3 << 8) | (a3) );
								a4 = (uint)( (0xff << 24) | (a4 << 16) | (a4 << 8) | (a4) );

								game.mRender.DrawTriangle ( tex, p1, p2, avg, cache.mUV, cache.mUV2, Vector2.Zero, a1, a2, a3 );
								game.mRender.DrawTriangle ( game.mMoveBlockWallTexture, p1, p2, drop, cache.mUV, cache.mUV2, Vector2.Zero, a1, a2, a4 );									
							}
							cache = cache.mNext;
						}
					}

					// High-up worlds add a glow strip along every non-floor segment, from the edge
					// out to 1.1 times each endpoint.
					if ( LevelTunables.sLevelInfo[0, levelNo].mSpecialWorld == LevelTunables.ProceduralWorldType.HighUpWorld )
					{
						cache = mFloorCache[loadIdx];
						uint [] colors = new uint [5] { 0x3c << 24 | 0x1c << 16 | 0x00 << 8 | 0x30, 
						0x3c << 24 | 0x10 << 16 | 0x30 << 8 | 0x00, 
						0x3c << 24 | 0x30 << 16 | 0x20 << 8 | 0x08, 
						0x3c << 24 | 0x3c << 16 | 0x00 << 8 | 0x30, 
						0x3c << 24 | 0x00 << 16 | 0x30 << 8 | 0x30, 
						};
						while ( cache != null )
						{
							if ( cache.mPieceType != Pieces.PieceType.FloorOverHole )
							{
								Vector3 p1 = Vector3.Transform ( cache.mPos, world );
								Vector3 p2 = Vector3.Transform ( cache.mPos2, world );
								Vector3 p1Low = Vector3.Transform ( cache.mPos * 1.1f, world );
								Vector3 p2Low = Vector3.Transform ( cache.mPos2 * 1.1f, world );
								// Colour index is the piece type value minus 91 and must fall in 0
								// to 4. Edge vertices get colour 0 and the outer vertices get the
								// table colour. These nodes' UVs stay at their default zero.
								uint a1 = colors [ (int)cache.mPieceType - 91 ];
								uint a2 = colors [ (int)cache.mPieceType - 91 ];
								uint a3 = 0;
								uint a4 = 0;

								game.mRender.DrawTriangle ( game.mElectric, p1, p2, p1Low, cache.mUV, cache.mUV2, Vector2.Zero, a3, a4, a1 );
								game.mRender.DrawTriangle ( game.mElectric, p2, p1Low, p2Low, cache.mUV, cache.mUV2, Vector2.Zero, a4, a1, a2 );	
							}
							cache = cache.mNext;
						}						
					}
					game.mRender.mAlphaFade = fadeSave;
				}
			}
		}


		/// <summary>
		/// Reads x, y and z in that order, advancing ofs past all three.
		/// </summary>
		public static Vector3 GetVec3 ( byte [] data, ref int ofs )
		{
			float x = SceneEditor.ObjectManager.ReadFloatFromArray ( data, ref ofs );
			float y = SceneEditor.ObjectManager.ReadFloatFromArray ( data, ref ofs );
			float z = SceneEditor.ObjectManager.ReadFloatFromArray ( data, ref ofs );

			return new Vector3 ( x, y, z );


		}

		/// <summary>
		/// Reads a count, then that many records, each a type plus 24 bytes. It adds gem values to
		/// totalGems and draws platforms; every other type is skipped by its 24 bytes.
		/// </summary>
		public static void DrawPieceList ( byte [] data, ref int ofs, Matrix world, MainGame game, ref int totalGems )
		{
			List <Pieces>	pieceList = new List <Pieces> ();

			int c = SceneEditor.ObjectManager.ReadIntFromArray ( data, ref ofs );

			// A fixed seed on every call gives each platform the same tint every frame, as long as
			// the list order stays the same.
			Random critRandom = new Random ( 38209 );


			for ( int i = 0; i < c; i++ )
			{

				Pieces.PieceType type = (Pieces.PieceType)SceneEditor.ObjectManager.ReadIntFromArray ( data, ref ofs );
				switch ( type )
				{
				case Pieces.PieceType.Crystal_Blue:
				case Pieces.PieceType.Crystal_Green:
				case Pieces.PieceType.Crystal_Red:
				case Pieces.PieceType.Crystal_Yellow:
				case Pieces.PieceType.Crystal_Purple:
				case Pieces.PieceType.Crystal_Blue_Float:
				case Pieces.PieceType.Crystal_Green_Float:
				case Pieces.PieceType.Crystal_Red_Float:
				case Pieces.PieceType.Crystal_Blue_Rotate:
				case Pieces.PieceType.Crystal_Blue_Rotate_Reverse:	
				case Pieces.PieceType.Crystal_Green_Rotate:
				case Pieces.PieceType.Crystal_Green_Rotate_Reverse:	
				case Pieces.PieceType.Crystal_Green_Rotate_Fast:	
				case Pieces.PieceType.Crystal_Green_Float_High:	
					// Small crystals, slopes and orbs count 1 each, CrystalMedium counts 5 and
					// CrystalLarge counts 20.
					totalGems++;
					ofs += 24;
					break;

				case Pieces.PieceType.CrystalMedium:
					totalGems += 5;
					ofs += 24;
					break;
				case Pieces.PieceType.CrystalLarge:
					totalGems += 20;
					ofs += 24;
					break;
				case Pieces.PieceType.CrystalBlueSlope:
				case Pieces.PieceType.BoostBlockOrb:
					totalGems++;
					ofs += 24;
					break;
				case Pieces.PieceType.PlatformSmall:
				case Pieces.PieceType.PlatformMedium:
				case Pieces.PieceType.PlatformLarge:
					{
						Vector3 pos = GetVec3 ( data, ref ofs );
						Vector3 up = GetVec3 ( data, ref ofs );

						Vector3 cross = Vector3.Cross ( pos, up );

						Matrix mat = Matrix.CreateWorld ( new Vector3 ( 0, 0, 0 ), cross, pos );

						// Platforms are drawn at 0.97 of their stored position, pulled toward the
						// origin.
						Matrix f = mat * Matrix.CreateScale ( 0.02f ) * Matrix.CreateTranslation ( pos*0.97f ) * world;
						game.mArtManager.SetWorld ( f );
						// Tint ranges: red and blue in [0.7, 1.0), green in [0.7, 0.85).
						game.mArtManager.SetColor ( new Vector3 ( (float)critRandom.NextDouble () * 0.3f + 0.7f, (float)critRandom.NextDouble () * 0.15f + 0.7f, (float)critRandom.NextDouble () * 0.3f + 0.7f ) );
						switch ( type )
						{
						case Pieces.PieceType.PlatformSmall:					
							game.mArtManager.DrawLevelObject ( ArtManager.ModelName.PlatformBlockSmall, 0.0f );
							break;
						case Pieces.PieceType.PlatformMedium:
							game.mArtManager.DrawLevelObject ( ArtManager.ModelName.PlatformBlockMedium, 0.0f );
							break;
						case Pieces.PieceType.PlatformLarge:
							game.mArtManager.DrawLevelObject ( ArtManager.ModelName.PlatformBlockLarge, 0.0f );
							break;
						}
					}
					break;
				default:
					ofs += 24;
					break;
				}
			}

		}



	}
}
