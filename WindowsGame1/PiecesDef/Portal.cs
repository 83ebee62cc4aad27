/*
 * A portal piece that, outside the editor, starts a swirling particle effect and draws three
 * stacked portal quads, each turning at its own rate. Each update it pulls nearby player balls
 * toward its centre. A ball touching it low enough is sent into the portal transition. One
 * countdown, shared by Update and the collision callback, holds off the looping portal sound for
 * two seconds after setup and four after each use; the callback stops the sound, and Update starts
 * it again once the countdown drops below zero.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WindowsGame1.PiecesDef
{
	class Portal : Pieces
	{
		public override void InitCustomPiece(int idx)
		{
			//You can draw a portal in the editor.
			if (mGameBoard.IsInEditor())
			{
				// In the editor no particles are made and the sound, countdown and size are not
				// reset; DrawPiece also falls back to the base drawing there.
				return;
			}

			if (mPieceType == PieceType.LargePortal)
			{
				// The large portal's swirl is two ball radii wide, against 1.3 for the other
				// types, and is placed above the surface by the ball radius, the piece height and
				// the ray-cast height.
				mGame.mParticleManager.CreateParticleSystem(
					ParticleSystem.ParticleTypes.PortalParticles, 
					mPos * (1.0f + mGameBoard.mBallRadius * 1.2f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius * 2.0f, 
					mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
			}
			else
			{
				mGame.mParticleManager.CreateParticleSystem(
					ParticleSystem.ParticleTypes.PortalParticles, 
					mPos * (1.0f + mGameBoard.mBallRadius * 1.2f + mHeight + mRayCastHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius * 1.3f, 
					mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
			}

			mPortalSound = null;

			mPortalStartIgnoreTime = 2.0f;

			mPortalSize = 0.0f;
		}

		float mPortalStartIgnoreTime = 2.0f;
		
		AudioManager.SoundInstance mPortalSound;
		float mPortalSize;

		public override void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx)
		{
			//Not custom draw in the editor.
			if (mGameBoard.IsInEditor())
			{
				base.DrawPiece(graphics, alpha, playerNo, pieceIdx);
				return;
			}
			if (mLineCollisions.Count == 0)
			{
				return;
			}
			mGame.mArtManager.SetAlpha(alpha);

			float spacingOnPortal = 0.035f;

			
			if (mPieceType == PieceType.LargePortal)
			{
				// For the large portal the quad size scales with 1 - mPieceStatus, so it shrinks
				// to nothing as status ramps to 1; e.g. status 0.5 gives 0.035 * 2.5 * 0.5 ≈
				// 0.044.
				spacingOnPortal *= 2.5f * (1.0f - mPieceStatus);
			}

			float spacingOnPortal2 = spacingOnPortal * 1.2f;
			float spacingOnPortal3 = spacingOnPortal2 * 1.2f;
			
			// A unit tangent to the sphere at the piece, across its rotation; the three quad axes
			// are this vector turned about mPos.
			Vector3 v2 = Vector3.Cross(mPos, mRot);
			v2.Normalize();

			// mPortalSize grows by the frame time each update, so it acts as a clock: after one
			// second the three layers have turned 3.19, 1.63 and 1.0 radians.
			Vector3 v3 = Vector3.Transform(v2, Matrix.CreateFromAxisAngle(mPos, -mPortalSize * 3.19f) );
			Vector3 v4 = Vector3.Transform(v2, Matrix.CreateFromAxisAngle(mPos, -mPortalSize * 1.63f) );
			Vector3 v5 = Vector3.Transform(v2, Matrix.CreateFromAxisAngle(mPos, -mPortalSize * 1.0f) );
			
			//Draw portals.
			{
				Vector3 v = Vector3.Cross(v3, mPos) * spacingOnPortal;
				Vector3 v2_2 = v3 * spacingOnPortal;
				
				
				// The quad corners are centre ± v ± v2_2, two perpendicular half-axes scaled by
				// the spacing.
				Vector3 piecePosition = mPos * (1.0f + mRayCastHeight + mHeight + 0.01f);

				mGame.mRender.DrawTexture(mGame.mPortal, piecePosition + v + v2_2, piecePosition + v - v2_2, piecePosition - v + v2_2, piecePosition - v - v2_2, 0x60404040u);
			}
			//Draw portals.
			{
				// Each later layer is scaled out by another 1.0015 and drawn 1.2 times wider, so
				// the layers sit just above one another instead of in the same surface.
				Vector3 piecePosition = mPos * (1.0f + mRayCastHeight + mHeight + 0.01f) * 1.0015f;
				
				Vector3 v = Vector3.Cross(v4, mPos) * spacingOnPortal2;
				Vector3 v2_2 = v4 * spacingOnPortal2;

				mGame.mRender.DrawTexture(mGame.mPortal, piecePosition + v + v2_2, piecePosition + v - v2_2, piecePosition - v + v2_2, piecePosition - v - v2_2, 0x40404040u);
			}
			{
				Vector3 piecePosition = mPos * (1.0f + mRayCastHeight + mHeight + 0.01f) * 1.0015f * 1.0015f;
				
				Vector3 v = Vector3.Cross(v5, mPos) * spacingOnPortal3;
				Vector3 v2_2 = v5 * spacingOnPortal3;

				mGame.mRender.DrawTexture(mGame.mPortal, piecePosition + v + v2_2, piecePosition + v - v2_2, piecePosition - v + v2_2, piecePosition - v - v2_2, 0x40404040u);
			}
			
		}
		
		public override void Update(float time)
		{
			// The sound starts only when none is playing and the countdown has passed zero; the
			// countdown keeps falling after that.
			if (mPortalSound == null && mPortalStartIgnoreTime < 0.0f)
			{
				//Portal sound.
				mPortalSound = PlaySound(AudioManager.SoundName.WarpPortal);
			}

			mPortalStartIgnoreTime -= time;

			mPortalSize += time;
			
			// Once something has set the status above zero, it ramps to 1 at one unit per second,
			// which shrinks the large portal's quads.
			if (mPieceStatus > 0.0f)
			{
				mPieceStatus = Math.Min(1.0f, mPieceStatus + time);
			}


			// The pull reaches 10 ball radii and is squared to compare with squared distances.
			float pullPower = 10.0f * mGameBoard.mBallRadius;
			pullPower *= pullPower;

			for (int i = 0; i < mGameBoard.mNumPlayers; i++)
			{
				Vector3 ballPosition = mGameBoard.mBallSystem.GetBallAtIndex(i).mPlayerPosition;

				float distanceSquared;
				{
					Vector3 vdist;
					vdist = mPos - ballPosition;
					distanceSquared = vdist.LengthSquared();
				}

				// Balls closer than about 0.32 radii (the square root of 0.1) are left alone,
				// which also avoids normalising a near-zero vector.
				if (distanceSquared < pullPower && distanceSquared > mGameBoard.mBallRadius * mGameBoard.mBallRadius * 0.1f)
				{
					Vector3 pullVector = mPos - ballPosition;
					pullVector.Normalize();

					float d2 = (mPos - ballPosition).Length() * (1.0f / mGameBoard.mBallRadius);

					// Power falls linearly from 10 at the centre to 0 at the edge of the pull; a
					// ball 4 radii away gets 6.
					float power = (10.0f - d2) * 1.0f;

					mGameBoard.mBallSystem.GetBallAtIndex(i).AddPull(pullVector, power);
				}
			}
		}
		
		public override void PieceCollisionCallback(Ball ballSystem, float time, float collisionVel,
			out float collisionBoost, CollisionType collisionType)
		{
			collisionBoost = 0;
			
			//Check the height to see if the player should be pulled into the portal.
			{
				// Only a ball within 1.5 radii of its floor is taken, so a ball jumping high
				// enough passes over the portal.
				float max = mGameBoard.mBallRadius * 1.5f;
				float diff = ballSystem.mBallZ - ballSystem.mFloorPosition;
				if (diff > max)
				{
					return;
				}
			}
			
			// The ball enters the portal start state from an identity matrix, zero progress and
			// unit scale, aimed at a point just above the portal centre.
			ballSystem.mState = Ball.BallState.PortalStartState;
			ballSystem.mTeleportMatrix = Matrix.Identity;
			ballSystem.mTransitionValue = 0;
			ballSystem.mTeleportScale = 1;
			ballSystem.mTeleportVector = mPos *
			                             (1.0f + mGameBoard.mBallRadius + mHeight + mRayCastHeight / mGameBoard.mScale);
			PlaySoundPanned(AudioManager.SoundName.Warping, ballSystem.mPlayerNo);

			// This keeps the sound off for four seconds after a use; Update restarts it
			// afterwards.
			mPortalStartIgnoreTime = 4.0f;

			if (mPortalSound != null)
			{
				mGame.mAudioManager.Stop(mPortalSound, false);
				mPortalSound = null;
			}

		}
	

	}
}
