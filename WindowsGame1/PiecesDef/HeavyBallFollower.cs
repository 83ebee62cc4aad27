/*
 * Drives a rolling enemy ball that chases the nearest unhurt player inside its allowed area, and
 * otherwise rolls back to its home position. InitCustomPiece creates the ball through the ball
 * system and records its home, area and lives. Each Update turns hit flags into life loss, steers
 * the ball by writing mHeldDistance, and drives the rolling sound from the ball's speed. When the
 * ball dies it is removed, and after the last ball of this type is destroyed by damage, a short
 * timer drops a key at the death spot. DrawPiece shows a life meter above the ball once damage has
 * set the bar totals.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AnimLibrary;
using System.Linq;


namespace WindowsGame1.PiecesDef 
{
	class HeavyBallFollower : Pieces 
	{
		/// <summary>
		/// Per-piece state for the owned enemy ball. mDest is the current steering target,
		/// mLifeLeft counts the fire hits left, and the delay fields are countdown timers in
		/// seconds that Update consumes.
		/// </summary>
		public struct CrazyBallInfo
		{
			public Ball	mBall;
			public Vector3 mDest;
			public GameBoard.AreaCollision mArea;
			public int mLifeLeft;
			public bool mHitByProjectile;
			public bool mHitByFire;
			public float mIdleTimeLeft;
			public AudioManager.SoundInstance mTurningAudio;
			public AudioManager.SoundInstance mRollingAudio;
			public Pieces.AudioRotationCalculations mAudioRotation;
			public float mBossKeyDropDelay;
			public float mMiniBossHeldDelay;
			public Vector3 mMiniBossHeldDir;
			public Vector3 mBossKeyDropPosition;
		};

        public CrazyBallInfo mBallInfo = new CrazyBallInfo();
        public float mAudioSpeed;

		/// <summary>
		/// Draws a bar that faces the given player's camera. meterVec points sideways on screen,
		/// from the cross product of the view direction and up, so the bar is 6*scale wide and
		/// 2*scale tall and sits above the ball.
		/// </summary>
		public void DrawLifeMeter(int playerNo)
		{
			Vector3 vec = mGameBoard.GetLookAtPosition(playerNo) - mGameBoard.GetLookFromPosition(playerNo);
			vec.Normalize();

			Vector3 up = mGameBoard.GetUpVector(playerNo);
			up.Normalize();

			float height = 0;

			Vector3 posToUse = mPos;
			float scale = mGameBoard.mScale * mGameBoard.mBallRadius;

			height = mGameBoard.mBallRadius * 4.5f;
			if (mPieceType == PieceType.MiniBoss2)
				height = mGameBoard.mBallRadius * 6.5f;

			if (mBallInfo.mBall == null)
				return;

			posToUse = mBallInfo.mBall.mPlayerPosition;
			scale *= 0.75f;
			
			// The board point is pushed radially outward by the piece height plus the meter
			// height, then board scale and centre are applied.
			posToUse = posToUse * (1 + mHeight + height) * mGameBoard.mScale + mGameBoard.mCenterPos;

			posToUse += up * 2 * scale;

			Vector3 meterVec = Vector3.Cross(vec, up);
			Texture2D meterTexDown = mGame.mBossFull;

			meterVec *= 3;

			float lifePercent = (float)mLifeBarValue / (float)mLifeBarTotal;

			mGame.mRender.DrawTexture(mGame.mBossEmpty, posToUse - meterVec * scale - up * scale, posToUse - meterVec * scale + up * scale, posToUse + meterVec * scale - up * scale, posToUse + meterVec * scale + up * scale, 0xffffffff);
			// Moving slightly toward the camera keeps the filled texture in front of the empty
			// one.
			posToUse -= vec * 0.0001f;

			// The filled part runs from the left edge across lifePercent of the width. For
			// example, 10 of 15 lives gives 0.667, so about two thirds of the bar is filled.
			Vector3 endPoint = posToUse - meterVec * scale + meterVec * scale * 2 * lifePercent;
			mGame.mRender.DrawTexture(mGame.mBossFull, posToUse - meterVec * scale - up * scale, posToUse - meterVec * scale + up * scale, endPoint - up * scale, endPoint + up * scale, 0xffffffff, 0xffffffff, lifePercent, 0);

		}

		/// <summary>
		/// Skipped in the editor, so there the piece has no ball. MiniBoss2 gets a 2.5-radius ball
		/// and 15 lives; other types get 1.75 radii and 5 lives, matching the bar totals that
		/// Update sets.
		/// </summary>
		public override void InitCustomPiece(int idx)
		{
			if (mGameBoard.IsInEditor())
				return;

			mBallInfo.mTurningAudio = null;
			mBallInfo.mRollingAudio = null;

			if (mPieceType == PieceType.MiniBoss2)
			{
				mBallInfo.mBall = mGameBoard.mBallSystem.AddEnemyBall(mGameBoard.mBallRadius * 2.5f, mPieceType);
				mBallInfo.mLifeLeft = 15;
			}
			else
			{
				mBallInfo.mBall = mGameBoard.mBallSystem.AddEnemyBall(mGameBoard.mBallRadius * 1.75f, mPieceType);
				mBallInfo.mLifeLeft = 5;
			}

			mBallInfo.mBall.mEnemyFollower = true;
			mBallInfo.mBall.UpdateBall(0.01f, 0.0f, null);
			mBallInfo.mBall.mFloorPosition = mHeight;
			mBallInfo.mBall.mFloorClampPosition = mHeight;
			// Home starts as the destination, so the ball has nothing to steer toward until a
			// player comes near.
			mBallInfo.mDest = mPos;
			mBallInfo.mBall.mPlayerPosition = mPos;
			mBallInfo.mBall.mPlayerRotation = mRot;
			mBallInfo.mArea = GetEnemyAreaCollision();
			mBallInfo.mAudioRotation = new Pieces.AudioRotationCalculations();
			mBallInfo.mBossKeyDropDelay = 0;
			mBallInfo.mMiniBossHeldDelay = 0;

			mPieceStatus = 0.0f;
		}

		public override void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx) 
		{
			if (mGameBoard.IsInEditor())
			{
				base.DrawPiece(graphics, alpha, playerNo, pieceIdx);

				return;
			}

			if (mLineCollisions.Count == 0)
				return;

			// Update sets mLifeBarTotal on a fire hit, so the meter appears once the ball has
			// taken fire damage.
			if (mLifeBarTotal > 0)
				DrawLifeMeter(playerNo);
		}

		public override void Update(float time)
		{
			// The key-drop timer keeps counting after the ball is gone. The key colour is chosen
			// from the piece type when the timer expires.
			if (mBallInfo.mBossKeyDropDelay > 0)
			{
				mBallInfo.mBossKeyDropDelay -= time;

				if (mBallInfo.mBossKeyDropDelay <= 0)
				{
					mBallInfo.mBossKeyDropDelay = 0;

					if (mPieceType == PieceType.MiniBoss2)
						DropPiece(PieceType.Item_Key_Green, mBallInfo.mBossKeyDropPosition);
					else
						DropPiece(PieceType.Item_Key_Blue, mBallInfo.mBossKeyDropPosition);

					PlaySound(AudioManager.SoundName.KeyDropped);
				}
			}

			if (mBallInfo.mBall != null)
			{
				// The rolling loop starts on the first frame with a ball. Later frames move the
				// sound with the ball and map mBallVY to the "Roller Speed" parameter.
				if (mBallInfo.mRollingAudio == null)
				{
					mBallInfo.mRollingAudio = this.PlaySound(AudioManager.SoundName.EnemyRoller);
					mGame.mAudioManager.SetLocal(mBallInfo.mRollingAudio, "Roller Speed", 0.0f);
					mAudioSpeed = 0;
				}
				else
				{
					mGame.mAudioManager.UpdateSoundPos(mBallInfo.mRollingAudio, mBallInfo.mBall.mPlayerPosition * mGameBoard.mScale * (1 + mBallInfo.mBall.mFloorPosition) + mGameBoard.mCenterPos, 
														mBallInfo.mBall.mPlayerRotation, mBallInfo.mBall.mPlayerPosition, mGameBoard);

					float rollSpeed = mBallInfo.mBall.mBallVY;

					// Speeds below 3 are doubled and larger ones get 3 added; the result is then
					// scaled by 5, made positive and clamped to 100. For example, 2 gives 20, 5
					// gives 40, and -4 gives 40.
					if (rollSpeed < 3.0f)
						rollSpeed *= 2.0f;
					else
						rollSpeed = (rollSpeed - 3.0f) + 3.0f + 3.0f;

					rollSpeed = (float)Math.Abs(rollSpeed * 5.0f);

					rollSpeed = (float)Math.Min(rollSpeed, 100);
					mAudioSpeed = rollSpeed;
					mGame.mAudioManager.SetLocal(mBallInfo.mRollingAudio, "Roller Speed", rollSpeed);
				}

				// A projectile hit only stops a regular ball, while MiniBoss2 keeps rolling. Only
				// fire costs a life and refreshes the bar. Both flags are cleared, so each hit
				// counts once.
				if (mBallInfo.mHitByFire || mBallInfo.mHitByProjectile)
				{
					if (mPieceType != PieceType.MiniBoss2)
					{
						mBallInfo.mBall.mBallVX = 0;
						mBallInfo.mBall.mBallVY = 0;
					}

					if (mBallInfo.mHitByFire)
					{
						mBallInfo.mLifeLeft -= 1;

						mBallInfo.mBall.mPlayerHurt = 1.0f;
						PlaySound(AudioManager.SoundName.RollerShot);

						mLifeBarTotal = 5;

						if (mPieceType == PieceType.MiniBoss2)
							mLifeBarTotal = 15;

						mLifeBarValue = mBallInfo.mLifeLeft;
					}
					mBallInfo.mHitByFire = false;
					mBallInfo.mHitByProjectile = false;
				}

				float turnIdle = (float)(sRandom.Next(1000) / 1000.0f) * 2 * 3.1415962f;
				float turn = (float)(sRandom.Next(5000) / 300.0f) * 2 * 3.1415962f;
				
				float testRadius = mGameBoard.mBallRadius;
				
				Vector3 testVec = Vector3.Cross(mRot, mPos);
				
				Vector3 playerPos = Vector3.Zero;
				int closestIdx = 0;
				float lowestDistance = 10000000;
				// Picks the nearest player by squared distance, skipping players whose mPlayerHurt
				// is 0.5 or more. If every player is hurt, index 0 is kept, and the check below
				// rejects it.
				for (int i = 0; i < mGameBoard.mNumPlayers; i++)
				{
					playerPos = mGameBoard.mBallSystem.GetBallAtIndex(i).mPlayerPosition;
					Vector3 distance = mBallInfo.mBall.mPlayerPosition - playerPos;
					float lenSquared = distance.LengthSquared();

					if (lenSquared < lowestDistance && mGameBoard.mBallSystem.GetBallAtIndex(i).mPlayerHurt < 0.5f)
					{
						lowestDistance = lenSquared;
						closestIdx = i;
					}
				}

				playerPos = mGameBoard.mBallSystem.GetBallAtIndex(closestIdx).mPlayerPosition;

				float checkDir = mGameBoard.mBallRadius * 20;

				bool foundEnemy = false;

				// Chases only within 20 ball radii. The target is the normalized player position,
				// used only if it lies inside the piece's area; otherwise the ball heads home.
				// With no area, the previous destination stays.
				if ((mBallInfo.mBall.mPlayerPosition - playerPos).LengthSquared() < checkDir * checkDir &&
					mGameBoard.mBallSystem.GetBallAtIndex(closestIdx).mPlayerHurt < 0.5f)
				{
					Vector3 clampDest = playerPos;
					clampDest.Normalize();

					if (mBallInfo.mArea != null)
					{
						if (mGameBoard.mCurvedSpheres.IsPointInArea(clampDest, mRot, mBallInfo.mArea))
						{
							mBallInfo.mDest = clampDest;
							foundEnemy = true;
						}
						else
							mBallInfo.mDest = mPos;
					}

					// mHeldDistance still holds last frame's steering here, so the surprised face
					// shows when a nearly still ball spots a player.
					if (mBallInfo.mBall.mHeldDistance.LengthSquared() < 0.1f)
					{
						if (foundEnemy)
						{
							mBallInfo.mBall.mBallEmotion = Ball.BallEmotion.Surprised;
							mBallInfo.mBall.mEmotionTimeLeft = 0.5f;
						}
					}
				}
				else
				{
					mBallInfo.mDest = mPos;
				}

				Vector3 testVec2 = Vector3.Cross(mBallInfo.mBall.mPlayerRotation, mBallInfo.mBall.mPlayerPosition);

				Vector3 movementVec = mBallInfo.mDest - mBallInfo.mBall.mPlayerPosition;

				Vector3 dest = mBallInfo.mDest;
				Vector3 lookFrom = mBallInfo.mBall.mPlayerPosition;
				dest.Normalize();
				lookFrom.Normalize();

				Vector3 diffVec = dest - lookFrom;

				// Chasing uses a fixed 0.8. Returning home uses min(0.75, 0.05 + gap/(10 radii)),
				// so a gap of 2.5 radii gives 0.3. Both are then scaled by 0.75.
				float speed = 0.8f;
				if (!foundEnemy)
					speed = Math.Min(0.75f, 0.05f + diffVec.Length() / (mGameBoard.mBallRadius * 10.0f));

				if (movementVec.LengthSquared() > 0)
					movementVec.Normalize();

				speed *= 0.75f;

				// The unit direction is split into a component along mPlayerRotation, damped by a
				// further 0.25, and one along cross(rotation, position); y is stored negated.
				float x = Vector3.Dot(movementVec, mBallInfo.mBall.mPlayerRotation) * speed * 0.25f;
				float y = Vector3.Dot(movementVec, testVec2) * speed;
				
				// While chasing, MiniBoss2 commits to a direction for 2 seconds. When the timer
				// runs out it stores the current direction; until then it steers by the stored
				// one. The timer only counts down while a player is found.
				if (mPieceType == PieceType.MiniBoss2)
				{
					if (foundEnemy)
					{
						mBallInfo.mMiniBossHeldDelay -= time;

						if (mBallInfo.mMiniBossHeldDelay <= 0)
						{
							mBallInfo.mMiniBossHeldDir = movementVec;

							mBallInfo.mMiniBossHeldDelay = 2.0f;
						}
						else
						{
							x = Vector3.Dot(mBallInfo.mMiniBossHeldDir, mBallInfo.mBall.mPlayerRotation) * speed * 0.25f;
							y = Vector3.Dot(mBallInfo.mMiniBossHeldDir, testVec2) * speed;
						}
					}
				}

				mBallInfo.mBall.mHeldDistance = new Vector2(x,  -y);

				// Lights show while steering or speed passes the thresholds.
				mBallInfo.mBall.mEnemyLights = false;
				if (Math.Abs(x) > 0.1f || Math.Abs(y) > 0.1f || Math.Abs(mBallInfo.mBall.mBallVX) > 1.0f || Math.Abs(mBallInfo.mBall.mBallVY) > 1.0f)
					mBallInfo.mBall.mEnemyLights = true;

				// The ball ends either in its own dead state or by losing all lives. A ball that
				// dies with lives left explodes at the ball's height. Both paths award 1000 points
				// times the combo multiplier.
				if (mBallInfo.mBall.mState == Ball.BallState.Dead || mBallInfo.mLifeLeft <= 0)
				{
					Vector3 posToClear = mBallInfo.mBall.mPlayerPosition;

					if (mBallInfo.mLifeLeft > 0)
					{
						PlaySound(AudioManager.SoundName.RollerDestroyed, posToClear);
						mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
							posToClear * (1 + mGameBoard.mBallRadius * 3.5f +mBallInfo.mBall.mBallZ + mRayCastHeight / mGameBoard.mScale),
							mRot, mGameBoard.mBallRadius * 1.5f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
						mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion,
							posToClear * (1 + mGameBoard.mBallRadius * 3.5f + mBallInfo.mBall.mBallZ + mRayCastHeight / mGameBoard.mScale),
							mRot, mGameBoard.mBallRadius * 1.25f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
					}

					mGameBoard.AddScore(posToClear, (int)(1000.0f * mGameBoard.mGame.mComboMultiplier), -1, GameBoard.ScoreSize.Medium);

					// Removal happens before IsAnyEnemyBallRemaining is asked below.
					mGameBoard.mBallSystem.RemoveEnemyBall(mBallInfo.mBall);
					mBallInfo.mBall = null;

					if (mBallInfo.mLifeLeft <= 0)
					{
						PlaySound(AudioManager.SoundName.BumperDestroyed);

						mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
							posToClear * (1 + mGameBoard.mBallRadius * 0.5f + mHeight + mRayCastHeight / mGameBoard.mScale),
							mRot, mGameBoard.mBallRadius * 1.5f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
						mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion,
							posToClear * (1 + mGameBoard.mBallRadius * 0.5f + mHeight + mRayCastHeight / mGameBoard.mScale),
							mRot, mGameBoard.mBallRadius * 1.25f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
						
						// Only when no ball of this piece type remains is the key scheduled, 0.5
						// seconds later at the death position.
						if (!mGameBoard.mBallSystem.IsAnyEnemyBallRemaining(mPieceType))
						{
							mBallInfo.mBossKeyDropDelay = 0.5f;
							mBallInfo.mBossKeyDropPosition = posToClear;
						}
					}
				}
			}
			else
			{
				// With no ball, the rolling sound is stopped once and cleared.
				if (mBallInfo.mRollingAudio != null)
				{
					mGame.mAudioManager.Stop(mBallInfo.mRollingAudio, false);
						mAudioSpeed = 0;
					mBallInfo.mRollingAudio = null;
				}
			}

			int playerNo = this.GetClosestPlayerIdx(mPos);

			float pickCollsionRadius = mGameBoard.mBallRadius * 4.0f;

			pickCollsionRadius *= pickCollsionRadius;
		}
	}
}
