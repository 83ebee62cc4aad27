/*
 * Keeps one non-following enemy ball alive at a station drawn as a flattened model.
 * InitCustomPiece spawns the first ball at the piece's position. When Update finds the ball dead,
 * it removes it, and after a 2-second idle countdown spawns a new one at the station with appear
 * particles. The spawn settings in Update repeat those in InitCustomPiece, so any change must be
 * made in both places.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AnimLibrary;


namespace WindowsGame1.PiecesDef {
	class MovingBall : Pieces {


		public struct CrazyBallInfo
		{
			public Ball mBall;
			public float mIdleTimeLeft;
		};

		public CrazyBallInfo mBallInfo = new CrazyBallInfo();

		public override void InitCustomPiece(int idx) {
			
			if (mGameBoard.IsInEditor())
				return;

			mBallInfo.mBall = mGameBoard.mBallSystem.AddEnemyBall(mGameBoard.mBallRadius * 1.75f, mPieceType);

			mBallInfo.mBall.mEnemyFollower = false;
			mBallInfo.mBall.UpdateBall(0.01f, 0.0f, null);
			mBallInfo.mBall.mFloorPosition = mHeight;
			mBallInfo.mBall.mFloorClampPosition = mHeight;

			mBallInfo.mBall.mPlayerPosition = mPos;
			mBallInfo.mBall.mPlayerRotation = mRot;

			mPieceStatus = 0.0f;
		}

		public override void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx)
		{
			if (mGameBoard.IsInEditor())
			{
				base.DrawPiece(graphics, alpha, playerNo, pieceIdx);

				return;
			}

			mGame.mArtManager.SetAlpha(alpha);
			mGame.mArtManager.SetWorld(Matrix.CreateScale(3, 0.5f, 3) * mMatrix);
			mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
		}

		public override void Update(float time)
		{
			if (mBallInfo.mBall != null)
			{
				if (mBallInfo.mBall.mState == Ball.BallState.Dead)
				{
					Vector3 posToClear = mBallInfo.mBall.mPlayerPosition;

					mGameBoard.mBallSystem.RemoveEnemyBall(mBallInfo.mBall);
					mBallInfo.mBall = null;

					mBallInfo.mIdleTimeLeft = 2.0f;
				}
			}
			else
			{
				// Returns early while counting down. The respawn happens on the first frame after
				// the timer reaches zero or below.
				if (mBallInfo.mIdleTimeLeft > 0)
				{
					mBallInfo.mIdleTimeLeft -= time;

					return;
				}
				CreateParticles(ParticleSystem.ParticleTypes.ObjectAppear, 0.5f, 1.5f);

				mBallInfo.mBall = mGameBoard.mBallSystem.AddEnemyBall(mGameBoard.mBallRadius * 1.75f, mPieceType);

				mBallInfo.mBall.mEnemyFollower = false;
				mBallInfo.mBall.UpdateBall(0.01f, 0.0f, null);
				mBallInfo.mBall.mFloorPosition = mHeight;
				mBallInfo.mBall.mFloorClampPosition = mHeight;

				mBallInfo.mBall.mPlayerPosition = mPos;
				mBallInfo.mBall.mPlayerRotation = mRot;
			}
		}
	}
}
