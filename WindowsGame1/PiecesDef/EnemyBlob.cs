/*
 * Drives a piece that, outside the editor, waits a random time, picks a random nearby point on the
 * sphere, turns to face it, then rolls there while spinning its wheel model. Update runs a wait,
 * turn and move cycle whose state lives in mBlob, and advances it only while mLineCollisions is
 * non-empty. When that list empties, both looping sounds are stopped. Engine sound speed eases
 * toward a target that peaks mid-move, and a move ends early when it comes within three ball radii
 * of any piece from GetEnemyTypeList.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AnimLibrary;

namespace WindowsGame1.PiecesDef
{
    class EnemyBlob : Pieces
    {
        /// <summary>
        /// Per-piece state set by InitCustomPiece and advanced by Update. In the editor it is never
        /// initialised.
        /// </summary>
        EnemyBlobInfo mBlob;

        private struct EnemyBlobInfo
        {
            public bool mEnemyMoving;
            public bool mEnemyTurning;
            public Vector3 mOriginPosition;
            public Vector3 mDestinationPosition;
            /// <summary>
            /// Progress of the current move from 0 to 1. It grows by elapsed time, so a full move
            /// lasts one second.
            /// </summary>
            public float mRatio;
            public float mTimeLeft;
            /// <summary>
            /// Wheel roll angle in radians, accumulated as distance travelled divided by ball
            /// radius.
            /// </summary>
            public float mRollPosition;
            public GameBoard.AreaCollision mArea;
            public List<Pieces> mOtherList;
            public AudioManager.SoundInstance mTurningAudio;
            public AudioManager.SoundInstance mEngineAudio;
            public float mEngineTargetSpeed;
            public float mEngineSpeed;
        }
        public override void InitCustomPiece(int idx)
        {
            if (mGameBoard.IsInEditor())
            {
                return;
            }
            mBlob.mEnemyMoving = false;
            mBlob.mEnemyTurning = false;
            mBlob.mArea = GetEnemyAreaCollision();
            mBlob.mRollPosition = 0;
            mBlob.mTimeLeft = ((float)sRandom.Next(1000) / 1000.0f) + 0.5f;
            mBlob.mOtherList = GetEnemyTypeList();

            mBlob.mTurningAudio = null;
            mBlob.mEngineAudio = null;
            mBlob.mEngineTargetSpeed = 0;
            mBlob.mEngineSpeed = 0;
        }
        public override void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx)
        {
             if (mGameBoard.IsInEditor())
            {
                 base.DrawPiece(graphics, alpha, playerNo, pieceIdx);
                 return;
            }
            // A piece with no line collisions is not drawn at all.
            if (mLineCollisions.Count == 0)
            {
                return;
            }

            mGame.mArtManager.SetAlpha(alpha);

            // The wheel is spun about X by the roll angle and offset from the body before the
            // piece matrix is applied.
            mGame.mArtManager.SetWorld(Matrix.CreateRotationX(mBlob.mRollPosition) * Matrix.CreateTranslation(0.0f, 0.4f, -0.5f) * mMatrix);
            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyParasiteWheel, mPos, 0,
                                              false, mGameBoard.mLevelNo, true, mHeight);

            mGame.mArtManager.SetWorld(mMatrix);
            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyParasiteBody, mPos, 0,
                                              false, mGameBoard.mLevelNo, true, mHeight);
        }

        public override void Update(float time)
        {
            if (mLineCollisions.Count == 0 &&
                mBlob.mTurningAudio != null)
            {
                mGame.mAudioManager.Stop(mBlob.mTurningAudio, false);
                mBlob.mTurningAudio = null;
            }
            if (mLineCollisions.Count == 0 &&
                mBlob.mEngineAudio != null)
            {
                mGame.mAudioManager.Stop(mBlob.mEngineAudio, false);
                mBlob.mEngineAudio = null;

                mBlob.mEngineSpeed = 0;
                mBlob.mEngineTargetSpeed = 0;
            }

            // Engine speed moves toward the target by at most 10 per second; at a 0.016 s frame a
            // step is 0.16.
            if (mBlob.mEngineSpeed > 0 || mBlob.mEngineTargetSpeed > 0)
            {
                if (mBlob.mEngineAudio == null)
                {
                    mBlob.mEngineAudio = PlaySound(AudioManager.SoundName.ParasiteEngine);
                }
                if (mBlob.mEngineTargetSpeed > mBlob.mEngineSpeed)
                {
                    mBlob.mEngineSpeed = Math.Min(mBlob.mEngineTargetSpeed, mBlob.mEngineSpeed + time*10);
                }
                if (mBlob.mEngineTargetSpeed < mBlob.mEngineSpeed)
                {
                    mBlob.mEngineSpeed = Math.Max(mBlob.mEngineTargetSpeed, mBlob.mEngineSpeed - time * 10);
                }
                mGame.mAudioManager.UpdateSoundPos(mBlob.mEngineAudio, GetCalcPos(), mRot, mPos, mGameBoard);
                mGame.mAudioManager.SetLocal(mBlob.mEngineAudio, "Parasite Speed", mBlob.mEngineSpeed * 15);

                // Releasing the sound at zero speed makes the next move start a fresh engine
                // instance.
                if (mBlob.mEngineSpeed == 0)
                {
                    mGame.mAudioManager.Stop(mBlob.mEngineAudio, false);
                     mBlob.mEngineAudio = null;
                }
            }

            if (mBlob.mEnemyTurning && mLineCollisions.Count > 0)
            {
                // The turn ends when one FaceDirection step changes mRot by less than 0.01 in
                // length. mEnemyMoving is already true, so the move begins on the next frame.
                Vector3 destination = mBlob.mDestinationPosition - mBlob.mOriginPosition;
                Vector3 d1 = mRot;
                FaceDirection(time * 1.0f, destination, true);
                Vector3 d2 = d1 - mRot;
                if (d2.LengthSquared() < 0.0001f)
                {
                    mBlob.mEnemyTurning = false;

                    mGame.mAudioManager.Stop(mBlob.mTurningAudio, false);
                    mBlob.mTurningAudio = null;
                }
            }
            else if (mBlob.mEnemyMoving && mLineCollisions.Count > 0)
            {
                mBlob.mRatio = Math.Min(1.0f, mBlob.mRatio + time);
                float ftime = mGame.GetSmoothTransition(mBlob.mRatio);
                Vector3 olpos = mPos;

                // The target speed peaks halfway through a move. For a distance of 0.1 at mRatio
                // 0.5, sin(1.57) is about 1, giving 2, which is sent to the sound as 30.
                mBlob.mEngineTargetSpeed = (float)Math.Sin(mBlob.mRatio*3.14f) * (mBlob.mDestinationPosition - mBlob.mOriginPosition).Length() * 20;
                 
                mPos = mBlob.mOriginPosition * (1 - ftime) + mBlob.mDestinationPosition * ftime;
                // Normalising projects the linear blend of two surface points back onto the unit
                // sphere.
                mPos.Normalize();
                mBlob.mRollPosition += (olpos - mPos).Length() / mGameBoard.mBallRadius;

                UpdatePieceCollision(mPos);

                bool collided = false;
                foreach (Pieces p in mBlob.mOtherList)
                {
                    // Any piece closer than three ball radii pushes this one out to exactly three
                    // radii along the line between them.
                    if ((mPos - p.mPos).Length() < mGameBoard.mBallRadius * 3)
                    {
                        collided = true;

                        Vector3 dir = mPos - p.mPos;
                        dir.Normalize();
                        dir *= mGameBoard.mBallRadius * 3;
                        mPos = p.mPos + dir;
                    }
                }

                if (mBlob.mRatio >= 1.0f || collided)
                {
                    mBlob.mDestinationPosition = mPos; 
                    // Origin and destination both collapse to the stopping point. After a
                    // collision mTimeLeft is 0, so a new move is chosen on the next frame.
                    mBlob.mOriginPosition = mBlob.mDestinationPosition;
                    mBlob.mEnemyMoving = false;
                    mBlob.mEngineTargetSpeed = 0;

                    if (collided)
                    {
                        mBlob.mTimeLeft = 0;
                    }
                    else
                    {
                        mBlob.mTimeLeft = ((float)sRandom.Next(1000) / 1000.0f) + 0.5f;
                    }
                }
            }
            else  if (mLineCollisions.Count > 0)
            {
                mBlob.mTimeLeft -= time;
                if (mBlob.mTimeLeft < 0)
                {
                    mBlob.mEnemyMoving = true;
                    mBlob.mOriginPosition = mPos; 
                    mBlob.mRatio = 0; 
                   
                    // The direction is a random angle in [0, 2π). The distance is 3 to about 19.66
                    // ball radii, because Next(5000)/300 spans 0 to 16.66.
                    float rot = MathHelper.TwoPi * sRandom.Next(1000) / 1000.0f;
                    float dist = (3.0f + (sRandom.Next(5000) / 300.0f)) * mGameBoard.mBallRadius;
                    Vector3 r = Vector3.Cross(mRot, mPos);
                    mBlob.mDestinationPosition = mPos + dist * (float)Math.Sin(rot) * mRot + dist * (float)Math.Cos(rot) * r;

                    // A destination outside the allowed area cancels the move. mTimeLeft stays
                    // negative, so another point is tried on the next frame.
                    if (mBlob.mArea != null &&
                        !mGameBoard.mCurvedSpheres.IsPointInArea(mBlob.mDestinationPosition, mRot, mBlob.mArea))
                    {
                        mBlob.mEnemyMoving = false;
                    }
                    if (mBlob.mEnemyMoving)
                    {
                        mBlob.mEnemyTurning = true;
                        mBlob.mTurningAudio = PlaySound(AudioManager.SoundName.ParasiteTurning);
                    }
                }
            }

            if (mLineCollisions.Count > 0)
            {
                // A light particle is added every frame at a fixed local offset carried by the
                // piece matrix.
                Vector3 p = new Vector3(0.0f, 1.2f, 0.3f);
                p = Vector3.Transform(p, mMatrix);
                mGameBoard.mRenderPieceSystem.AddLightParticle(p, 0.04f);
            }
        }
    }
}
