/*
 * Declares piece description records and the state machines of two bosses. Each boss keeps its
 * whole state in one struct boxed as mCustomPieces[0]. Initialize builds that struct; Update
 * unboxes a copy each frame, runs the shared flash, camera and hit handling, then one switch case,
 * and writes the copy back at the end. Without that write-back the frame's changes are lost. Boss
 * 3 is an enemy ball that charges the players in an arena and is knocked back by fire, then grows
 * twice and runs a circle shooting. Boss 4 spins and fires, then squashes targets from above, then
 * repeats fly-up, stomp and fire. The checkpoint methods jump straight to a later state and mark
 * the introduction as done.
 */
using System;
using System.Collections.Generic;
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
			/// The shape kind carried by PlaceInfo.mShapeType.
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
			/// <summary>
			/// Ties a piece type to its colour, collision reaction and model; LineCollision carries
			/// one of these for its piece.
			/// </summary>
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
				/// Color.White is assigned first because a struct field must be definitely assigned
				/// before its PackedValue setter can run; the packed value then replaces all four
				/// channels.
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
			/// UpdateBoss3 tests ranges of these states (ArenaWait to ArenaStuck for knock-backs,
			/// below FinalBattleDone for the camera), so reordering members changes which states
			/// those tests cover.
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
			/// UpdateBoss4 keeps the boss camera on for every state below FinalBattleDone, so the
			/// order of members matters here too.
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
				EnemyBoss3Info info = new EnemyBoss3Info();
				info.mState = Boss3State.SpawnFirstBoss;
				info.mOrigin = mPos;
				info.mOriginRot = mRot;
				info.mEnemySize = 1.0f;
				// The boss has three lives in each of its stages. mTransition3 is the sign of its
				// circling direction, and each direct hit flips it.
				info.mAttackLife = 3;
				info.mTransition3 = 1.0f;
				info.mArea = GetEnemyAreaCollision();
				info.mBombPieces = CreateBossProjectiles(PieceType.Projectile_Bomb, 4);
				info.mProjectilePieces = CreateBossProjectiles(PieceType.Projectile_AirFire, 8);

				// The boss's body is an enemy ball; it stays hidden (and the piece draws the boss) until
				// the boss is let loose in the arena.
				info.mBall = AddBossBall(1.5f, PieceType.Enemy_Boss3);

				// The life bar starts full at three.
				mLifeBarTotal = mLifeBarValue = info.mAttackLife;

				mCustomPieces = new List<Object>();
				mCustomPieces.Add(info);
			}

			/// <summary>
			/// A point of the circle, ten radii round the boss's start, that the grown boss runs along.
			/// </summary>
			Vector3 GetBoss3CirclePos(EnemyBoss3Info info)
			{
				// side is perpendicular to the start position and start rotation. mTransition2 is
				// the angle: 0 gives the start plus mOriginRot times ten radii, π/2 the same
				// distance along side. Normalising puts the point back on the unit sphere.
				Vector3 side = Vector3.Cross(info.mOrigin, info.mOriginRot);
				Vector3 dir = info.mOriginRot * (float)Math.Cos(info.mTransition2) + side * (float)Math.Sin(info.mTransition2);

				return Vector3.Normalize(info.mOrigin + dir * mGameBoard.mBallRadius * 10.0f);
			}

			void UpdateBoss3(float time)
			{
				if (mCustomPieces == null || mLineCollisions.Count == 0)
					return;

				// The cast copies the struct, so the write-back at the end of this method is what
				// keeps the frame's changes.
				EnemyBoss3Info info = (EnemyBoss3Info)mCustomPieces[0];
				Ball ball = info.mBall;
				float radius = mGameBoard.mBallRadius;

				UpdateBossFlashAndCamera(time, ref info.mFlashTimer, ref info.mBossFlashing,
					info.mState != Boss3State.SpawnFirstBoss && info.mState < Boss3State.FinalBattleDone);

				// In the arena a fire hit on the ball knocks the boss back along the shot; that is the
				// only way to hurt it while it is small.
				if (ball != null && ball.mHitByFire)
				{
					ball.mHitByFire = false;
					// Fire hits landing outside the arena states are cleared and have no effect.
					if (info.mState >= Boss3State.ArenaWait && info.mState <= Boss3State.ArenaStuck)
					{
						BossTakeHit(ref info.mAttackLife, ref info.mFlashTimer);
						ball.mPlayerHurt = 1.0f;
						ball.mHeldDistance = Vector2.Zero;
						// The shot direction is projected on the ball's rotation and up axes,
						// negated and scaled by 10; a shot lying fully along mPlayerRotation gives
						// VX = -10 and VY = 0.
						ball.mBallVX = -Vector3.Dot(ball.mHitByFireDir, ball.mPlayerRotation) * 10.0f;
						ball.mBallVY = -Vector3.Dot(ball.mHitByFireDir, ball.GetUpVector()) * 10.0f;
						info.mGenericTimer = 1.0f;
						info.mState = Boss3State.KnockOutState;
					}
				}

				// Once grown it is hit directly (Ball.UpdateBallFire), and each hit turns it round.
				if (info.mHitByFire)
				{
					info.mHitByFire = false;
					// The direction flips on every direct hit, the last one included.
					info.mTransition3 = -info.mTransition3;
					// A last life lost on the circle during the full fight blows the boss up; in
					// any other state it starts the growth to the third size.
					if (BossTakeHit(ref info.mAttackLife, ref info.mFlashTimer))
					{
						if (info.mState == Boss3State.CircleArenaFight)
						{
							PlaySound(AudioManager.SoundName.BossDestroyed);
							// Disabling the ball hands drawing back to the piece, which shows the
							// explosions.
							ball.mEnabled = false;
							info.mTransition = 0;
							// The first explosion comes after 0.4 s; UpdateBossExplosions then
							// repeats at that interval.
							info.mGenericTimer = 0.4f;
							info.mState = Boss3State.FinalBattleDestroyMachine;
						}
						else
						{
							info.mTransition = 0;
							info.mState = Boss3State.TransitionGrowState3;
						}
					}
				}

				// A boss that fell off the arena comes back where it started.
				if (ball != null && ball.mState == Ball.BallState.Dead)
				{
					// This reset runs in every state and always sends the boss back to ArenaWait,
					// with a one-second wait.
					ball.mState = Ball.BallState.Normal;
					ball.mPlayerPosition = info.mOrigin;
					ball.mBallZ = ball.mFloorPosition;
					ball.mBallVX = 0;
					ball.mBallVY = 0;
					info.mGenericTimer = 1.0f;
					info.mState = Boss3State.ArenaWait;
				}

				// The nearest player to the piece, used for charging and for aiming shots.
				Vector3 playerPos = mGameBoard.GetBallAtIndex(GetClosestPlayerIdx(mPos)).mPlayerPosition;

				switch (info.mState)
				{
					case Boss3State.SpawnFirstBoss:
						// mNISDelayTimer serves as the introduction's hold timer.
						if (UpdateBossNIS(time, ref info.mNISDelayTimer))
						{
							info.mTransition = 0;
							PlaySound(AudioManager.SoundName.BossImpact);
							info.mState = Boss3State.GrowState1;
						}
						break;

					case Boss3State.GrowState1:
						if (BossTimePassed(ref info.mTransition, time, 1.5f))
						{
							info.mState = Boss3State.TransitionState1;
						}
						break;

					case Boss3State.TransitionState1:
						// From here the ball draws the boss and the piece follows it.
						ball.mEnabled = true;
						ball.mPlayerPosition = mPos;
						info.mState = Boss3State.ArenaInit;
						break;

					case Boss3State.ArenaInit:
						info.mAttackLife = 3;
						mLifeBarTotal = mLifeBarValue = info.mAttackLife;
						// The first wait is 1.5 s. When a wait ends, BossTimerDone reloads the
						// timer with 2.5 s, which the charge then uses as its own clock.
						info.mGenericTimer = 1.5f;
						info.mState = Boss3State.ArenaWait;
						break;

					case Boss3State.ArenaWait:
						ball.mHeldDistance = Vector2.Zero;
						// The target is the player's position reflected away from the boss: a
						// point as far beyond the player as the boss is before it.
						if (BossTimerDone(ref info.mGenericTimer, time, 2.5f))
						{
							// Charges at where the player is now, a little past it.
							info.mTarget = Vector3.Normalize(playerPos + (playerPos - ball.mPlayerPosition));
							PlaySound(AudioManager.SoundName.RollerImpacts);
							info.mState = Boss3State.ArenaCharging;
						}
						break;

					case Boss3State.ArenaCharging:
						{
							SteerBall(ball, info.mTarget, 1.0f);
							info.mGenericTimer -= time;

							for (int i = 0; i < mGameBoard.mNumPlayers; i++)
							{
								Ball player = mGameBoard.GetBallAtIndex(i);
								// A boss radius plus 1.25 player radii. The loop goes on after a
								// hit, so several players can be hurt in the same frame.
								float reach = ball.mBallRadius + player.mBallRadius * 1.25f;
								if ((player.mPlayerPosition - ball.mPlayerPosition).LengthSquared() < reach * reach &&
									player.mState == Ball.BallState.Normal)
								{
									player.HurtPlayer(2, PieceType.Enemy_Boss3);
									info.mGenericTimer = 1.0f;
									info.mState = Boss3State.ArenaCrush;
								}
							}

							// Once it has got going, losing its speed means it ran into a wall.
							float speed = (float)Math.Sqrt(ball.mBallVX * ball.mBallVX + ball.mBallVY * ball.mBallVY);
							// The timer starts a charge at 2.5 s, so stalling only counts after
							// 0.5 s of charging (timer below 2.0) with speed under 0.5. This check
							// runs first, so a stalled ball is not mistaken for one that arrived.
							if (info.mState == Boss3State.ArenaCharging && info.mGenericTimer < 2.0f && speed < 0.5f)
							{
								mGameBoard.AddCameraShake(ball.mPlayerPosition, 0.5f);
								PlaySound(AudioManager.SoundName.MetalBoxImpact);
								info.mGenericTimer = 2.0f;
								info.mState = Boss3State.ArenaStuck;
							}
							else if (info.mState == Boss3State.ArenaCharging &&
								(info.mGenericTimer <= 0 || (ball.mPlayerPosition - info.mTarget).LengthSquared() < radius * radius))
							{
								// A charge also ends after 2.5 s or within one radius of its
								// target.
								info.mGenericTimer = 1.5f;
								info.mState = Boss3State.ArenaWait;
							}
						}
						break;

					case Boss3State.ArenaCrush:
					case Boss3State.ArenaStuck:
						// Crushing and being stuck both hold the boss still for one second. The
						// reload value of 1.0 then makes the next ArenaWait last one second.
						ball.mHeldDistance = Vector2.Zero;
						if (BossTimerDone(ref info.mGenericTimer, time, 1.0f))
						{
							info.mState = Boss3State.ArenaWait;
						}
						break;

					case Boss3State.KnockOutState:
						// For the first second after a knock-back the ball keeps the velocity it
						// was given; the next second holds it still.
						if (BossTimerDone(ref info.mGenericTimer, time, 1.0f))
						{
							info.mState = Boss3State.KnockOutRecovery;
						}
						break;

					case Boss3State.KnockOutRecovery:
						ball.mHeldDistance = Vector2.Zero;
						if (BossTimerDone(ref info.mGenericTimer, time, 1.0f))
						{
							info.mTransition = 0;
							// With no lives left it grows; otherwise it goes back to waiting, for
							// one second because of the reload value.
							info.mState = info.mAttackLife <= 0 ? Boss3State.TransitionGrowState2 : Boss3State.ArenaWait;
						}
						break;

					case Boss3State.TransitionGrowState2:
					case Boss3State.TransitionGrowState3:
						{
							// Grows by half its first size over a second and a half.
							float from = info.mState == Boss3State.TransitionGrowState2 ? 1.0f : 1.5f;
							ball.mHeldDistance = Vector2.Zero;
							info.mTransition = Math.Min(1.0f, info.mTransition + time / 1.5f);
							info.mEnemySize = from + 0.5f * info.mTransition;
							ball.mBallRadius = radius * 1.5f * info.mEnemySize;
							if (info.mTransition >= 1.0f)
							{
								PlaySound(AudioManager.SoundName.BossImpact);
								info.mTransition = 0;
								info.mState = info.mState == Boss3State.TransitionGrowState2 ? Boss3State.GrowState2 : Boss3State.GrowState3;
							}
						}
						break;

					case Boss3State.GrowState2:
					case Boss3State.GrowState3:
						if (BossTimePassed(ref info.mTransition, time, 1.0f))
						{
							info.mTransition = 0;
							info.mState = info.mState == Boss3State.GrowState2 ? Boss3State.TransitionState2 : Boss3State.TransitionState3;
						}
						break;

					case Boss3State.TransitionState2:
					case Boss3State.TransitionState3:
						// Rolls onto its circle round the arena.
						info.mTransition += time;
						// mTransition2 only advances in the circle states, so during this roll the
						// target point stays put.
						SteerBall(ball, GetBoss3CirclePos(info), 0.8f);
						// The roll gives up after two seconds even if the circle has not been
						// reached.
						if (info.mTransition >= 2.0f || (ball.mPlayerPosition - GetBoss3CirclePos(info)).LengthSquared() < radius * radius)
						{
							if (info.mState == Boss3State.TransitionState2)
							{
								info.mState = Boss3State.CircleArenaInit;
							}
							else
							{
								// Only the third stage resets the lives here; the second stage
								// resets them in CircleArenaInit.
								info.mAttackLife = 3;
								mLifeBarTotal = mLifeBarValue = info.mAttackLife;
								info.mTransition = 0;
								info.mState = Boss3State.CircleArenaFight;
							}
						}
						break;

					case Boss3State.CircleArenaInit:
						info.mAttackLife = 3;
						mLifeBarTotal = mLifeBarValue = info.mAttackLife;
						info.mTransition = 0;
						info.mState = Boss3State.CircleArenaMove;
						break;

					case Boss3State.CircleArenaMove:
					case Boss3State.CircleArenaFight:
						{
							// Runs round the circle, faster and throwing bombs as well once fully grown.
							bool fight = info.mState == Boss3State.CircleArenaFight;
							// The boss circles at 0.6 rad/s while moving and 1.0 rad/s while
							// fighting, so a lap takes about 10.5 s or 6.3 s. mTransition3 sets
							// the direction.
							info.mTransition2 += time * (fight ? 1.0f : 0.6f) * info.mTransition3;
							// The ball is placed directly and its velocities cleared, so its own
							// physics does not pull it off the circle.
							ball.mPlayerPosition = GetBoss3CirclePos(info);
							ball.mBallVX = 0;
							ball.mBallVY = 0;
							ball.mHeldDistance = Vector2.Zero;

							// mTransition is reused as the shot timer. It is zero when the state
							// is entered, so the first shot fires at once; after that one shot
							// every 1.2 s while moving, 0.6 s while fighting.
							info.mTransition -= time;
							if (info.mTransition <= 0)
							{
								info.mTransition = fight ? 0.6f : 1.2f;
								FireBossProjectile(info.mProjectilePieces, ref info.mIndex, GetBossDirection(playerPos));
								// While fighting, every fourth shot also throws a bomb, which at
								// 0.6 s a shot is one every 2.4 s; bombs are taken in turn by
								// mStompIndex.
								if (fight && info.mIndex % 4 == 0)
								{
									FireBossBomb(info.mBombPieces[info.mStompIndex % info.mBombPieces.Length], GetBossDirection(playerPos));
									info.mStompIndex++;
								}
							}
						}
						break;

					case Boss3State.FinalBattleDestroyMachine:
						// The explosions scale with the boss's grown size.
						if (UpdateBossExplosions(time, ref info.mTransition, ref info.mGenericTimer, 1.5f, 2.0f * info.mEnemySize))
						{
							info.mState = Boss3State.FinalBattleDone;
						}
						break;

					case Boss3State.FinalBattleDone:
					case Boss3State.Ending:
						// The ball is removed on the first pass. UpdateBossEnding drops the exit
						// on that first call and lights it on the next.
						if (ball != null)
						{
							mGameBoard.mBallSystem.RemoveEnemyBall(ball);
							info.mBall = null;
						}
						UpdateBossEnding(info.mOrigin);
						info.mState = Boss3State.Ending;
						break;
				}

				// The piece follows its ball, so shots and the life bar find the boss.
				if (info.mBall != null && info.mBall.mEnabled)
				{
					mPos = info.mBall.mPlayerPosition;
					// Moving the collision with the piece lets shots and the life bar find the
					// boss at the ball's position.
					UpdatePieceCollision(mPos);
				}
				// The world position used for drawing: the unit-sphere position lifted by the
				// piece height and the body radius, then scaled and offset by the board centre.
				info.mDrawPos = mPos * (1 + mHeight + radius * 1.5f * info.mEnemySize) * mGameBoard.mScale + mGameBoard.mCenterPos;

				mCustomPieces[0] = info;
			}

			/// <summary>
			/// While its ball is in play the ball draws the boss; otherwise (before the fight, and while
			/// it blows up) the piece draws it, pulsing as it grows.
			/// </summary>
			void DrawEnemyBoss3(Matrix matrix)
			{
				if (mCustomPieces == null || mLineCollisions.Count == 0)
					return;

				EnemyBoss3Info info = (EnemyBoss3Info)mCustomPieces[0];
				// While the ball is in play it draws the boss, so the piece draws nothing.
				if (info.mBall != null && info.mBall.mEnabled)
					return;

				if (info.mFlashTimer > 0 && (info.mBossFlashing & 1) == 1)
					return;

				float size = info.mEnemySize;
				// While growing at the start, the boss pulses by ±10% on sin(10t), a cycle of
				// about 0.63 s.
				if (info.mState == Boss3State.GrowState1)
					size *= 1.0f + (float)Math.Sin(info.mTransition * 10.0f) * 0.1f;

				Vector3 forward = Vector3.Normalize(Vector3.Cross(mPos, mRot));
				// The model faces across mPos and mRot, with up along mPos, at the body radius,
				// placed at mDrawPos.
				mGame.mArtManager.SetWorld(Matrix.CreateWorld(Vector3.Zero, forward, mPos) *
					Matrix.CreateScale(mGameBoard.mBallRadius * 1.5f * size * mGameBoard.mScale) *
					Matrix.CreateTranslation(info.mDrawPos));
				mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyFollower, 0);
				mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyFollowerFur, 0);
			}

			/// <summary>
			/// Boss_Trigger1 restarts the first arena fight, Boss_Trigger2 the grown boss on its circle and
			/// Boss_Trigger3 the fully grown fight; each skips the introduction.
			/// </summary>
			void InitBoss3FromCheckpoint(int checkpointNo)
			{
				if (mCustomPieces == null || checkpointNo <= 0)
					return;

				EnemyBoss3Info info = (EnemyBoss3Info)mCustomPieces[0];
				mGameBoard.mBossNISDone = true;

				// Checkpoint 1 keeps the first-stage size and state.
				info.mEnemySize = 1.0f;
				info.mState = Boss3State.ArenaInit;
				if (checkpointNo == 2)
				{
					info.mEnemySize = 1.5f;
					// The second checkpoint leaves the lives alone, because CircleArenaInit resets
					// them to three.
					info.mState = Boss3State.CircleArenaInit;
				}
				else if (checkpointNo >= 3)
				{
					info.mEnemySize = 2.0f;
					info.mAttackLife = 3;
					mLifeBarTotal = mLifeBarValue = info.mAttackLife;
					info.mState = Boss3State.CircleArenaFight;
				}

				info.mBall.mEnabled = true;
				// The ball's radius has to match the size, or the ball and the drawn body would
				// differ.
				info.mBall.mBallRadius = mGameBoard.mBallRadius * 1.5f * info.mEnemySize;
				// Later checkpoints put the ball on the circle at the current mTransition2 angle,
				// which is 0 on a fresh board.
				info.mBall.mPlayerPosition = checkpointNo == 1 ? mPos : GetBoss3CirclePos(info);

				mCustomPieces[0] = info;
			}

			void InitializeBoss4()
			{
				EnemyBoss4Info info = new EnemyBoss4Info();
				info.mState = Boss4State.WaitNIS;
				info.mOrigin = mPos;
				info.mOriginPos = mPos;
				info.mOriginRot = mRot;
				// Five lives for each of the three stages.
				info.mAttackLife = 5;
				info.mArea = GetEnemyAreaCollision();
				info.mProjectilePieces = CreateBossProjectiles(PieceType.Projectile_AirFire, 8);
				info.mBombPieces = CreateBossProjectiles(PieceType.Projectile_Bomb, 4);

				// The life bar starts full at five.
				mLifeBarTotal = mLifeBarValue = info.mAttackLife;

				mCustomPieces = new List<Object>();
				mCustomPieces.Add(info);
			}

			void UpdateBoss4(float time)
			{
				if (mCustomPieces == null || mLineCollisions.Count == 0)
					return;

				EnemyBoss4Info info = (EnemyBoss4Info)mCustomPieces[0];
				float radius = mGameBoard.mBallRadius;

				// The camera and flash run in every state from the fire stage until the boss is
				// done.
				UpdateBossFlashAndCamera(time, ref info.mFlashTimer, ref info.mBossFlashing,
					info.mState != Boss4State.WaitNIS && info.mState < Boss4State.FinalBattleDone);

				// Hits only arrive in the fire, squash and final fire stages (Ball.UpdateBallFire); the
				// last one of a stage moves the boss on to the next.
				if (info.mHitByFire)
				{
					info.mHitByFire = false;
					if (BossTakeHit(ref info.mAttackLife, ref info.mFlashTimer))
					{
						info.mTransition = 0;
						info.mTransition2 = 0.4f;
						// A last hit moves the fire stage on to the squash stage and the squash
						// attack on to the final battle; in any other state it blows the boss up.
						if (info.mState == Boss4State.FireStage)
						{
							info.mState = Boss4State.TransitionFireToSquish;
						}
						else if (info.mState == Boss4State.SquishStageAttack)
						{
							info.mState = Boss4State.TransitionSquishToFinal;
						}
						else
						{
							PlaySound(AudioManager.SoundName.BossDestroyed);
							info.mState = Boss4State.FinalBattleDestroyMachine;
						}
					}
				}

				switch (info.mState)
				{
					case Boss4State.WaitNIS:
						if (UpdateBossNIS(time, ref info.mNISDelayTimer))
						{
							// The first pair of shots comes after one second.
							info.mTransition2 = 1.0f;
							info.mState = Boss4State.FireStage;
						}
						break;

					case Boss4State.FireStage:
						{
							// Turns on the spot and fires a pair of shots every half second, so the shots
							// spiral out.
							info.mShootAngle += time * 0.75f;
							// dir turns at 0.75 rad/s about the boss, one full turn in about 8.4
							// s, and the shots go out in opposite pairs.
							Vector3 side = Vector3.Cross(mPos, info.mOriginRot);
							Vector3 dir = info.mOriginRot * (float)Math.Cos(info.mShootAngle) + side * (float)Math.Sin(info.mShootAngle);
							FaceDirection(time, dir, false);
							UpdatePieceCollision(mPos);

							info.mTransition2 -= time;
							if (info.mTransition2 <= 0)
							{
								// Each pair uses two of the eight projectiles, so each one is
								// reused after four pairs, every two seconds.
								info.mTransition2 = 0.5f;
								FireBossProjectile(info.mProjectilePieces, ref info.mIndex2, dir);
								FireBossProjectile(info.mProjectilePieces, ref info.mIndex2, -dir);
							}
						}
						break;

					case Boss4State.TransitionFireToSquish:
						if (BossTimePassed(ref info.mTransition, time, 1.5f))
						{
							info.mState = Boss4State.SquishStageInit;
						}
						break;

					case Boss4State.SquishStageInit:
						// Lives are reset to five and the first target is chosen.
						info.mAttackLife = 5;
						mLifeBarTotal = mLifeBarValue = info.mAttackLife;
						info.mTarget = GetBossTarget(info.mIndex);
						info.mTransition = 0;
						info.mState = Boss4State.SquishStageWait;
						break;

					case Boss4State.SquishStageWait:
						// Hovers ten radii up, over the next target.
						info.mTransition += time;
						// The boss climbs at ten radii a second up to ten radii.
						info.mHeight = Math.Min(radius * 10.0f, info.mHeight + time * radius * 10.0f);
						// Each frame it closes min(1, 3 × time) of the gap to the target; at 60
						// frames a second that is 5%. Normalising keeps it on the sphere.
						mPos = Vector3.Normalize(mPos + (info.mTarget - mPos) * Math.Min(1.0f, time * 3.0f));
						ApplyBossHeight(info.mHeight);
						if (info.mTransition >= 1.5f)
						{
							info.mTransition = 0;
							info.mState = Boss4State.SquishStageAttack;
						}
						break;

					case Boss4State.SquishStageAttack:
						if (info.mHeight > 0)
						{
							// Whoever it lands on is squashed.
							info.mHeight = Math.Max(0.0f, info.mHeight - time * radius * 40.0f);
							// The boss drops at 40 radii a second, so the fall from ten radii
							// takes 0.25 s. Bit i of the returned mask marks player i as squashed.
							int squashed = PreventBallClip(info.mHeight, 10.0f, 6.0f, true);
							for (int i = 0; i < mGameBoard.mNumPlayers; i++)
							{
								if ((squashed & (1 << i)) != 0)
									mGameBoard.GetBallAtIndex(i).HurtPlayer(2, PieceType.Enemy_Boss4);
							}
							ApplyBossHeight(info.mHeight);

							if (info.mHeight <= 0)
							{
								// The landing hurts players on a ring 6.5 radii out and sends out
								// rings of size 5.
								BossStompLands(6.5f, 5.0f);
							}
						}
						else
						{
							// Then it sits on the floor for two seconds, open to fire.
							if (BossTimePassed(ref info.mTransition, time, 2.0f))
							{
								// The next target is the next BossTarget in turn.
								info.mIndex++;
								info.mTarget = GetBossTarget(info.mIndex);
								info.mTransition = 0;
								info.mState = Boss4State.SquishStageWait;
							}
						}
						break;

					case Boss4State.TransitionSquishToFinal:
						info.mTransition += time;
						// The boss sinks at ten radii a second during the 1.5 s change-over.
						info.mHeight = Math.Max(0.0f, info.mHeight - time * radius * 10.0f);
						ApplyBossHeight(info.mHeight);
						if (info.mTransition >= 1.5f)
						{
							info.mState = Boss4State.FinalBattleStart;
						}
						break;

					case Boss4State.FinalBattleStart:
						// Lives reset to five only when the final battle starts. After that, the
						// fire phase goes straight back to FlyUp, so later rounds keep the lives
						// already lost.
						info.mAttackLife = 5;
						mLifeBarTotal = mLifeBarValue = info.mAttackLife;
						info.mTarget = GetBossTarget(info.mStompIndex);
						info.mTransition = 0;
						ApplyBossHeight(info.mHeight);
						info.mState = Boss4State.FinalBattleFlyUp;
						break;

					case Boss4State.FinalBattleFlyUp:
						if (UpdateBossFlyUp(time, info.mTarget, ref info.mHeight, ref info.mTransition))
						{
							info.mState = Boss4State.FinalBattleStomp;
						}
						break;

					case Boss4State.FinalBattleStomp:
						if (UpdateBossStomp(time, ref info.mHeight, info.mBombPieces, 6.0f, 6.5f, 5.0f))
						{
							info.mTransition = 0;
							info.mTransition2 = 0;
							info.mState = Boss4State.FinalBattleFire;
						}
						break;

					case Boss4State.FinalBattleFire:
						// Shots come every 0.4 s and share mIndex2 with the fire stage, so the
						// projectiles are used in turn.
						if (UpdateBossFire(time, ref info.mTransition, ref info.mTransition2, 0.4f, info.mProjectilePieces, ref info.mIndex2))
						{
							info.mStompIndex++;
							info.mTarget = GetBossTarget(info.mStompIndex);
							info.mTransition = 0;
							info.mState = Boss4State.FinalBattleFlyUp;
						}
						break;

					case Boss4State.FinalBattleDestroyMachine:
						// While exploding, the boss sinks at 16 radii a second.
						info.mHeight = Math.Max(0.0f, info.mHeight - time * radius * 16.0f);
						ApplyBossHeight(info.mHeight);
						if (UpdateBossExplosions(time, ref info.mTransition, ref info.mTransition2, 2.0f, 4.0f))
						{
							info.mState = Boss4State.FinalBattleDone;
						}
						break;

					case Boss4State.FinalBattleDone:
					case Boss4State.Ending:
						// The exit drops where the boss first stood.
						UpdateBossEnding(info.mOriginPos);
						info.mState = Boss4State.Ending;
						break;
				}

				mCustomPieces[0] = info;
			}

			void DrawEnemyBoss4(Matrix matrix)
			{
				if (mCustomPieces == null || mLineCollisions.Count == 0)
					return;

				EnemyBoss4Info info = (EnemyBoss4Info)mCustomPieces[0];
				if (info.mFlashTimer > 0 && (info.mBossFlashing & 1) == 1)
					return;

				// The turret body and mouth are drawn 2.5 times larger than the piece matrix.
				mGame.mArtManager.SetWorld(Matrix.CreateScale(2.5f) * matrix);
				mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyTurretFireballBody, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
				mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyTurretFireballMouth, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
			}

			/// <summary>
			/// Boss_Trigger1 restarts the squash stage, Boss_Trigger2 or later the final battle; both skip
			/// the introduction.
			/// </summary>
			void InitBoss4FromCheckpoint(int checkpointNo)
			{
				if (mCustomPieces == null || checkpointNo <= 0)
					return;

				EnemyBoss4Info info = (EnemyBoss4Info)mCustomPieces[0];
				mGameBoard.mBossNISDone = true;
				// Both targets reset the lives and choose targets in their own init states.
				info.mState = checkpointNo == 1 ? Boss4State.SquishStageInit : Boss4State.FinalBattleStart;

				mCustomPieces[0] = info;
			}

		
	}

}
