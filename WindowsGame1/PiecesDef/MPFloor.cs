/*
 * Implements pressure plates and the blocks they control: a plate of type T acts on pieces of type
 * T + 10. Touching a switched-off plate gives matching blocks that have no collision lines their
 * collision back, and lights the plate. In Update, a lit plate fades to off unless the closest
 * player stays within one ball radius. When a plate goes off and every plate of its type is off,
 * the matching blocks lose their collision lines, which also stops them from being drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AnimLibrary;
using System.Linq;


namespace WindowsGame1.PiecesDef {
	class MPFloor : Pieces {
		 bool mIsPlate = false;

		public override void InitCustomPiece(int idx) {

			if (mGameBoard.IsInEditor())
				return;

			mPieceStatus = 0.0f;

			// Types below 351 are plates; all others are blocks.
			if ((int)mPieceType < 351)
				mIsPlate = true;

			if (mIsPlate)
			{
				mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ToggleCircle,
						mPos * (1 + mGameBoard.mBallRadius * 0.5f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot,
						mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

				return;
			}
			// Blocks start with sNewLineCollisions and status 1.
			mLineCollisions = sNewLineCollisions;
			mPieceStatus = 1.0f;
		}

		public override void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx) {
			if (mGameBoard.IsInEditor())
			{
				base.DrawPiece(graphics, alpha, playerNo, pieceIdx);

				return;
			}

			if (mLineCollisions.Count == 0)
				return;

			if (!mIsPlate)
			{
				mGame.mArtManager.SetAlpha(alpha);
				mGame.mArtManager.SetWorld(Matrix.CreateTranslation(0, -0.5f, 0) * Matrix.CreateScale(2) * mMatrix);
				mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.CrumbleBlock, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
			}
		}

		public override void Update(float time) {
			
			// Only lit plates update; an off plate is lit again only by PieceCollisionCallback.
			if (mIsPlate && mPieceStatus > 0.0f)
			{
				if (mIsPlate)
				{
					// Fades at 4 per second, so it goes from 1 to 0 in a quarter second.
					mPieceStatus = Math.Max(0.0f, mPieceStatus - time * 4);
					int closestIdx = GetClosestPlayerIdx(mPos);

					float playerCheckDistance = mGameBoard.mBallRadius;
					if ((mGameBoard.GetBallAtIndex(closestIdx).mPlayerPosition - mPos).LengthSquared() < playerCheckDistance * playerCheckDistance)
					{
						mPieceStatus = 1;
						mGameBoard.SetGreenSwitch(mPos);
					}

					if (mPieceStatus == 0)
					{
						mGameBoard.SetRedSwitch(mPos);
						PlaySound(AudioManager.SoundName.LEDSwitchOff);

						bool redIsAllActive = true;
						// Any plate of the same type that is still lit keeps the blocks in place.
						foreach (Pieces p in mGameBoard.mArbitraryObjects)
						{
							if (p.mPieceType == mPieceType && p.mPieceStatus != 0)
								redIsAllActive = false;
						}

						if (redIsAllActive)
						{
							PieceType piecesToSwitchOnOff = mPieceType + 10;

							foreach (Pieces p in mGameBoard.mArbitraryObjects)
							{
								if (p.mPieceType == piecesToSwitchOnOff && p.mLineCollisions.Count > 0)
									p.mLineCollisions = sNewLineCollisions;
							}
						}
					}
				}
			}
		}

		public override void PieceCollisionCallback(Ball ballSystem, float time, float collisionVel, out float collisionBoost, CollisionType collisionType)
		{
			collisionBoost = 0;

			if (mIsPlate)
			{
				if (mPieceStatus == 0)
				{
					PieceType piecesToSwitchOnOff = mPieceType + 10;

					foreach (Pieces p in mGameBoard.mArbitraryObjects)
					{
						if (p.mPieceType == piecesToSwitchOnOff && p.mLineCollisions.Count == 0)
							p.SetupPieceCollision();
					}
				}

				if (mPieceStatus == 0)
					PlaySound(AudioManager.SoundName.LEDSwitchOn);

				mPieceStatus = 1;
				mGameBoard.SetGreenSwitch(mPos);
			}
		}
	}
}
