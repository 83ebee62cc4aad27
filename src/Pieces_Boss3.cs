using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WindowsGame1 {
	public partial class Pieces {
			
			/// <summary>
			/// Values are numbered by position, so put new shapes at the end to keep existing
			/// numbers unchanged.
			/// </summary>
			public enum ShapeType
			{
				Circle,
				Hexagon,
				Diamond,
				Square,
				Diamond_Floating,
				SpeedUp,
				SquareArrowFloor,
				Boss1,
			}
			public struct PieceInfo
			{
				public PieceInfo(PieceType type, Color col, CollisionType collisionType, ArtManager.ModelName model)
				{
					mType = type;
					mColor = col;
					mCollisionType = collisionType;
					mModel = model;
				}	
				/// <summary>
				/// Takes the colour as one packed 32-bit value. Starting from white only gives a
				/// value before PackedValue overwrites all four channels.
				/// </summary>
				public PieceInfo(PieceType type, uint col, CollisionType collisionType, ArtManager.ModelName model)
				{
					mType = type;
					mColor = Color.White;
					mColor.PackedValue = col;
					mCollisionType = collisionType;
					mModel = model;
				}	
				public PieceType mType;
				public Color mColor;
				public CollisionType mCollisionType;
				public ArtManager.ModelName mModel;

			}
			public struct PlaceInfo
			{
				public PlaceInfo(PieceType type, float scale, ShapeType shapeType, bool rotation)
				{
					mType = type;
					mScale = scale;
					mShapeType = shapeType;
					mRotation = rotation;
				}	
				public PieceType mType;
				public float mScale;
				public ShapeType mShapeType;
				public bool mRotation;
			}

			/// <summary>
			/// Numbered by position, as the trailing comments show; a new state placed in the
			/// middle renumbers everything after it.
			/// </summary>
			public enum Boss3State
			{
				SpawnFirstBoss,

				KnockOutState,
				KnockOutRecovery,

				GrowState1,
				TransitionState1,

				ArenaInit,
				ArenaWait,
				ArenaCrush,
				ArenaCharging,
				ArenaStuck,

				TransitionGrowState2,

				GrowState2,
				TransitionState2,

				CircleArenaInit,
				CircleArenaMove,

				TransitionGrowState3,

				GrowState3,
				TransitionState3,

				CircleArenaFight,

				FinalBattleDestroyMachine,	//19
				FinalBattleDone,

				Ending//21
			};

			/// <summary>
			/// The trailing comment expects Ending to be 13, so a state added before it moves that
			/// number.
			/// </summary>
			public enum Boss4State
			{
				WaitNIS,

				FireStage,

				TransitionFireToSquish,

				SquishStageInit,
				SquishStageWait,
				SquishStageAttack,
				
				TransitionSquishToFinal,

				FinalBattleStart,
				FinalBattleFlyUp,
				FinalBattleStomp,
				FinalBattleFire,
				FinalBattleDestroyMachine,
				FinalBattleDone,

				Ending//13
			};

			void InitializeBoss3()
			{
				throw new NotImplementedException("Bosses and rollers");
			}

			void UpdateBoss3(float time)
			{
				throw new NotImplementedException("Bosses and rollers");
			}

			void DrawEnemyBoss3(Matrix matrix)
			{
				throw new NotImplementedException("Bosses and rollers");
			}

			void InitBoss3FromCheckpoint(int checkpointNo)
			{
				throw new NotImplementedException("Bosses and rollers");
			}

			void InitializeBoss4()
			{
				throw new NotImplementedException("Bosses and rollers");
			}

			void UpdateBoss4(float time)
			{
				throw new NotImplementedException("Bosses and rollers");
			}

			void DrawEnemyBoss4(Matrix matrix)
			{
				throw new NotImplementedException("Bosses and rollers");
			}

			void InitBoss4FromCheckpoint(int checkpointNo)
			{
				throw new NotImplementedException("Bosses and rollers");
			}

		
	}

}
