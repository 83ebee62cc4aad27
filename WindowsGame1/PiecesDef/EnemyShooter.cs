/*
 * Runs an enemy turret that picks a nearby player ball, turns to aim at it, pulses its mouth and
 * fires a projectile that it made once and keeps reusing. InitCustomPiece builds that projectile
 * and resets all state. Update runs each frame as a small state machine: it waits out a cooldown,
 * locks onto a random player, rotates toward the ball's predicted position, then plays a firing
 * animation that launches the shot partway through. DrawPiece renders the body, base and mouth
 * using the matrices that Update rebuilds every frame, with a tint that depends on the shooter
 * variant.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace WindowsGame1.PiecesDef
{
    class EnemyShooter : Pieces
    {
        /// <summary>
        /// Holds the reusable projectile and the cooldown before the next shot; while the cooldown
        /// is negative, Update may try to lock on.
        /// </summary>
        ShooterInfo mShooterInfo = new ShooterInfo();

        /// <summary>
        /// Firing-animation timer: set to 1 once aiming settles, then counted down at twice real
        /// time, so the animation lasts about half a second.
        /// </summary>
        float mTimer;

        Matrix mBodyMatrix;
        Matrix mTurretMatrix;
        /// <summary>
        /// Zero means no target; otherwise it is the locked player's index plus one.
        /// </summary>
        int mTargetIndex;

        AudioManager.SoundInstance mAudioInstance;

        public bool mTargeted;

        /// <summary>
        /// Does nothing in the editor, so no projectile exists there. The cooldown starts at 0, so
        /// a shot can be attempted on the first frames of play.
        /// </summary>
        public override void InitCustomPiece(int idx)
        {
            if (mGameBoard.IsInEditor())
            {
                return;
            }
            Pieces o;
            // create the projectile

            o = new Pieces();
            o.Setup(mGame, mGameBoard);

            o.mPos = Vector3.Zero;

            if (mPieceType == PieceType.ShooterReversal)
            {
                o.mPieceType = PieceType.Projectile_Reverse;
                CreateParticles(ParticleSystem.ParticleTypes.ShooterEmission, 3.0f, 3.0f);
            }
            else if (mPieceType == PieceType.ShooterSlowdown)
            {
                o.mPieceType = PieceType.Projectile_SlowDown;
                CreateParticles(ParticleSystem.ParticleTypes.ShooterEmission, 3.0f, 3.0f);
            }
            else
            {
                o.mPieceType = PieceType.Projectile_AirFire;
            }

            // The fire particle system is handed the projectile, and its start point is raised
            // above the turret by the ball radius, the piece height and the ray-cast height.
            mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.FireProjectile,
                mPos * (1 + mGameBoard.mBallRadius + mHeight + mRayCastHeight / mGameBoard.mScale), mRot,
                            mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, o, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

            o.mLineCollisions = sNewLineCollisions;
            o.mCustomPieces = new List<object>();
            // Gives the projectile a single float custom slot, starting at zero.
            o.mCustomPieces.Add(0.0f); 
            mGameBoard.mArbitraryObjects.Add(o);

            mShooterInfo.mBullet = o;
            mShooterInfo.mTimer = 0;

            mPieceStatus = 0;
            mTimer = 0;
            mBodyMatrix = CreateMatrix(-Vector3.Cross(mPos, mRot));
            mTurretMatrix = Matrix.Identity;
            mTargetIndex = 0;
            mAudioInstance = null;
            mTargeted = false;
        }

        public override void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx)
        {
            if (mGameBoard.IsInEditor())
            {
                base.DrawPiece(graphics, alpha, playerNo, pieceIdx);
                return;
            }
            // A shooter with no line collisions draws nothing at all outside the editor.
            if (mLineCollisions.Count == 0)
            {
                return;
            }

            if(mPieceType == PieceType.ShooterReversal)
            {
                mGame.mArtManager.SetColor(new Vector3(0.4f, 1.5f, 0.2f));
                mGame.mArtManager.SetAlpha(alpha);
                mGame.mArtManager.SetWorld(mBodyMatrix);
                mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyTurretFireballBody, 0);

                mGame.mArtManager.SetWorld(mMatrix);
                mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyTurretFlameBase, 0);

                // The turret pulse matrix is applied before the body matrix, so the mouth scales
                // in the body's local space.
                mGame.mArtManager.SetWorld(mTurretMatrix * mBodyMatrix);
                mGame.mArtManager.SetColor(new Vector3(0.2f, 0.2f, 0.2f));
                mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyTurretFireballMouth, 0);
                // Resets the tint to white so later draws are not tinted.
                mGame.mArtManager.SetColor(new Vector3(1.0f, 1.0f, 1.0f));
            }
            else if (mPieceType == PieceType.ShooterSlowdown)
            {
                mGame.mArtManager.SetColor(new Vector3(1, 0f, 2));
                mGame.mArtManager.SetAlpha(alpha);
                mGame.mArtManager.SetWorld(mBodyMatrix);
                mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyTurretFireballBody, 0);

                mGame.mArtManager.SetWorld(mMatrix);
                mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyTurretFlameBase, 0);

                mGame.mArtManager.SetWorld(mTurretMatrix * mBodyMatrix);
                mGame.mArtManager.SetColor(new Vector3(0.2f, 0.2f, 0.2f));
                mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyTurretFireballMouth, 0);
                mGame.mArtManager.SetColor(new Vector3(1.0f, 1.0f, 1.0f));
            }
            else
            {
                mGame.mArtManager.SetAlpha(alpha);
                mGame.mArtManager.SetWorld(mBodyMatrix);
                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyTurretFireballBody, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);

                mGame.mArtManager.SetWorld(mTurretMatrix * mBodyMatrix);
                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyTurretFireballMouth, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);

                mGame.mArtManager.SetWorld(mMatrix);
                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyTurretFlameBase, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
            }
        }

        public override void Update(float time)
        {
            if (mGameBoard.mBossNISActivated == true)
            {
                return;
            }
            mShooterInfo.mTimer -= time;
            float ds = 0;
            bool targeted = true;

            // mPieceStatus is cleared at the end of every Update, so a positive value forces
            // targeting only for the update that sees it.
            bool targetable = mPieceStatus > 0;
            for (int j = 0; j < mGameBoard.mNumPlayers; j++)
            {
                if (mGameBoard.GetBallAtIndex(j).mTargeted == true)
                {
                    targetable = true;
                }
            }
            if (mGameBoard.mBossDefeated == true ||
                targetable == false)
            {
                targeted = false;
            }

            // Enters the active branch when the cooldown has run out (with the boss alive and no
            // dialog showing), or when forced, mid-animation or mid-aim.
            if ((mShooterInfo.mTimer < 0
                && mGameBoard.mBossDefeated == false
                && mGameBoard.mCharacterDialog == null) ||
                mPieceStatus > 0 ||
                mTimer > 0 ||
                mTargetIndex > 0)
            {
                targeted = true;
                if (mTimer > 0)
                {
                    float f = mTimer;
                    mTimer -= time * 2;
                    // f is the timer before this frame's decrement. Example: f = 0.75 gives
                    // sin(4.71) ≈ -1, so ds = -0.3 and the mouth shrinks to 0.7; f = 0.25 gives ds
                    // = 0.6, so it grows to 1.6.
                    if (f < 0.5f)
                    {
                        ds = (float)Math.Sin(f * 6.28f) * 0.6f;
                    }
                    else
                    {
                        ds = (float)Math.Sin(f * 6.28f) * 0.3f;
                    }

                    // Fires once, on the first frame past the animation's midpoint. Clearing
                    // mTargetIndex afterwards stops any refire for the rest of the animation.
                    if (f < 0.5f && mTargetIndex > 0)
                    {
                        mGame.mAudioManager.Stop(mAudioInstance, false);
                        Vector3 facedirection = -Vector3.Cross(mPos, mRot);
                        SetProjectile(ref mShooterInfo.mBullet, facedirection);

                        // The facing is -Cross(mPos, mRot), so this moves the bullet forward two
                        // ball radii, out of the turret.
                        mShooterInfo.mBullet.mPos -= Vector3.Cross(mPos, mRot) * mGameBoard.mBallRadius * 2;

                        if (mGame.mProfile.IsNewGamePlus())
                        {
                            mShooterInfo.mTimer = 2.0f;
                        }
                        else
                        {
                            mShooterInfo.mTimer = 3.0f;
                        }

                        PlaySound(AudioManager.SoundName.Fireball_Cannons);
                        mTargetIndex = 0;
                    }
                }
                else
                {
                    if (mTargetIndex > 0)
                    {
                        // Converts the one-based target index back to a player index.
                        int i = mTargetIndex - 1;

                        Vector3 newDirection = mGameBoard.GetBallAtIndex(i).mPlayerPosition - mPos;
                        Vector3 ballrot = mGameBoard.GetBallAtIndex(i).mPlayerRotation;
                        Vector3 ballvec = Vector3.Cross(mGameBoard.GetBallAtIndex(i).mPlayerRotation, mGameBoard.GetBallAtIndex(i).mPlayerPosition);
                        Vector3 direction = newDirection;
                        // Leads the target. The offset along the ball's motion vector grows with
                        // distance (length is a distance term over 8 plus the radius) and with the
                        // ball's mBallVY.
                        float length = newDirection.Length() / 8 + mGameBoard.mBallRadius;
                        newDirection += ballvec * mGameBoard.GetBallAtIndex(i).mBallVY * length * 0.25f;
                        float dot = Vector3.Dot(direction, newDirection);
                        // If leading would aim more than 90 degrees away from the ball itself, the
                        // code aims straight at the ball instead.
                        if (dot <= 0)
                        {
                            newDirection = direction;
                        }
                        Vector3 oldrot = mRot;
                        FaceDirection(time * 1.5f, newDirection, false);
                        // Aiming counts as settled once a frame's rotation change falls below
                        // 0.0004 squared; that is when the firing animation starts.
                        if ((oldrot - mRot).LengthSquared() < 0.0002f * 2.0f)
                        {
                            mTimer = 1.0f;
                        }
                    }
                    else if (targetable == false && mPieceStatus == 0)
                    {
                        // With nothing to target, the cooldown is pushed back up by half a second
                        // so the search is not repeated every frame.
                        mShooterInfo.mTimer += 0.5f;
                        targeted = false;
                    }
                    else
                    {
                        // The ranges are in ball radii: a candidate must be within 25 and farther
                        // than 6. Both are squared to match LengthSquared.
                        float targetdist2 = mGameBoard.mBallRadius * 25f;
                        float mindist2 = mGameBoard.mBallRadius * 6f;
                        targetdist2 *= targetdist2;
                        mindist2 *= mindist2;
                        // One random player is checked per frame. On failure the cooldown stays
                        // negative, so another pick is made next frame.
                        int ip = sRandom.Next(mGameBoard.mNumPlayers);
                        if (mGameBoard.GetBallAtIndex(ip).mTargeted == true ||
                            mPieceStatus > 0)
                        {
                            if ((mGameBoard.GetBallAtIndex(ip).mPlayerPosition - mPos).LengthSquared() < targetdist2)
                            {
                                if ((mGameBoard.GetBallAtIndex(ip).mPlayerPosition - mPos).LengthSquared() > mindist2)
                                {
                                    if (mGameBoard.GetBallAtIndex(ip).mState == Ball.BallState.Normal)
                                    {
                                        bool doit = true;
                                        
                                        // Skips a ball that already carries the effect this
                                        // shooter's projectile applies.
                                        if ((mPieceType == PieceType.ShooterSlowdown
                                            && mGameBoard.GetBallAtIndex(ip).mSlowdown) 
                                            || (mPieceType == PieceType.ShooterReversal
                                            && mGameBoard.GetBallAtIndex(ip).mReversed))
                                        {
                                            doit = false;
                                            targeted = false;
                                        }
                                        if (doit)
                                        {
                                            mTargetIndex = 1 + ip;
                                            // The turning sound is kept so it can be stopped when
                                            // the shot fires.
                                            mAudioInstance = PlaySound(AudioManager.SoundName.TurretTurning);
                                        }
                                    }
                                }
                            }
                        }

                        if ((mGameBoard.GetBallAtIndex(ip).mPlayerPosition - mPos).LengthSquared() > targetdist2 ||
                            (!mGameBoard.GetBallAtIndex(ip).mTargeted && mPieceStatus == 0))
                        {
                            targeted = false;
                        }
                    }
                }
            }
            if (targeted)
            {
                // Emits a light marker near the turret, in world space, for each frame it is
                // active.
                mGameBoard.mRenderPieceSystem.AddLightParticle(mPos * 0.09f + mPos * (1 + mHeight + mRayCastHeight)
                    * mGameBoard.mScale + (mGameBoard.mCenterPos),
                        0.05f);
            }
            mTargeted = targeted;

            // Unlike InitCustomPiece, the cross product is not negated here, and this rebuild
            // replaces the initial matrix on the first update.
            mBodyMatrix = CreateMatrix(Vector3.Cross(mPos, mRot));
            // Moves down 4 units, scales X and Y by 1 + ds, then moves back, so the mouth pulses
            // about the point at height 4 instead of the origin.
            mTurretMatrix =
                Matrix.CreateTranslation(0.0f, -4, 0.0f) *
                Matrix.CreateScale(1 + ds, 1 + ds, 1.0f) *
                Matrix.CreateTranslation(0, 4, 0);

            mPieceStatus = 0;
        }

        /// <summary>
        /// A value type kept in a field, so its members are changed in place and mBullet can be
        /// passed by ref to SetProjectile.
        /// </summary>
        private struct ShooterInfo
        {
            public Pieces mBullet;
            public float mTimer;
        }

    }
}
