using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace WindowsGame1
{
    public partial class Ball
    {
        /// <summary>
        /// Per-frame update. `time` is the frame delta in seconds and may be scaled down during a
        /// cutscene before the physics uses it. `spinRadius` is a local copy: for the player it is
        /// replaced by the shoulder-button spin, and for other balls it is set to zero before it
        /// matters. `data` carries this player's buttons and left stick.
        /// </summary>
        public void UpdateBall(float time, float spinRadius, Input.InputData data)
        {
            // Each `NaNCheck` call site passes its own number, and the ones after the position
            // update use 6 to 11, so a report can be traced to the step that produced it.
            NaNCheck(25);

            // These three flags last for one frame only, so they are cleared before anything in
            // this update can set them.
            mSquishDead = false;
            mReturnAreaProcessed = false;
            mStopFlybySounds = false;

            if (mIsPlayer)
            {
                // Counts down six times faster than real time and has no floor here, so it can go
                // negative between sparks.
                mShootSparkEffectTimer -= time * 6.0f;

                // A burn runs only once something else sets the value above zero. It then climbs
                // by 0.5 per second and wraps to 0 at 1, so a burn started at 0.01 lasts about two
                // seconds.
                if (mBurnValue > 0.0f)
                {
                    mBurnValue += time * 0.5f;

                    if (mBurnValue >= 1.0f)
                        mBurnValue = 0.0f;
                }

                // With both shoulder buttons pressed or both released, the spin decays toward zero
                // at 1 per second and each branch clamps at 0 so the sign cannot flip. LB alone
                // raises it toward +0.25 and RB alone lowers it toward -0.25, each at 2 per
                // second, so holding LB from rest reaches the limit after 0.125 s.
                if (data.mLBButton == data.mRBButton)
                {
                    if (mCameraSpinRadius > 0.0f)
                        mCameraSpinRadius = (float)Math.Max(mCameraSpinRadius - time, 0.0f);
                    if (mCameraSpinRadius < 0.0f)
                        mCameraSpinRadius = (float)Math.Min(mCameraSpinRadius + time, 0.0f);
                }
                else if (data.mLBButton == true)
                    mCameraSpinRadius = (float)Math.Min(mCameraSpinRadius + time * 2.0f, 0.25f);
                else if (data.mRBButton == true)
                    mCameraSpinRadius = (float)Math.Max(mCameraSpinRadius - time * 2.0f, -0.25f);

                // Turns the spin into a per-frame angle step. At the full 0.25 and a 1/60 s frame
                // this gives about 0.042 per frame, or 2.5 per second. `AutoCameraUpdate` and
                // `mBallRotate` use it later.
                spinRadius = mCameraSpinRadius * time * 10.0f;

                // Keeps a two-point trail of the player's path. Only when the player has moved
                // more than one ball radius from point A does A move to B and the current position
                // become A, so B lags A by at least one radius.
                if ((mCritterTargetPositionA - mPlayerPosition).Length() > mBallRadius)
                {
                    mCritterTargetPositionB = mCritterTargetPositionA;
                    mCritterTargetPositionA = mPlayerPosition;
                }

                // The model is rebuilt when none exists yet or when the requested animation
                // differs from the one playing. Any sound tied to the previous animation is
                // stopped first so it does not outlive its animation.
                if ((mPlayerAnim == null) || (mBallAnimation != mBallCurrentAnimation))
                {
                    if(mAnimSound != null)
                    {
                        mBoard.mGame.mAudioManager.Stop(mAnimSound, false);
                        mAnimSound = null;
                    }

                    mBallCurrentAnimation = mBallAnimation;

                    // Only the slippery-floor and jump animations loop. The others play once, and
                    // the finished check below returns them to None.
                    bool doLoop = false;
                    switch (mBallAnimation)
                    {
                        case BallAnimation.SlipperyFloor:
                            mPlayerAnim = mBoard.mGame.mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimSlippery);
                            doLoop = true;
                            break;
                        case BallAnimation.EarRotation:
                            mPlayerAnim = mBoard.mGame.mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimIdleEarRotation);
                            // Only this sound is kept in `mAnimSound`, so it is the only one the
                            // switch above can stop early. The ears-wiggle sound is
                            // fire-and-forget.
                            mAnimSound = PlaySoundPanned(AudioManager.SoundName.IdleJumpEarRotation);
                            break;
                        case BallAnimation.PlayerShake:
                            mPlayerAnim = mBoard.mGame.mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimSlippery);
                            break;
                        case BallAnimation.Jump:
                            mPlayerAnim = mBoard.mGame.mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimJump);
                            doLoop = true;
                            break;
                        // The default case covers None, EarsWiggle and any other value with the
                        // ear-wiggle model, and only EarsWiggle plays its sound.
                        default:
                            mPlayerAnim = mBoard.mGame.mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimEarWiggle);
                            if(mBallAnimation == BallAnimation.EarsWiggle)
                                PlaySoundPanned(AudioManager.SoundName.EarsWiggleShort);
                            break;
                    }

                    mBoard.mGame.mArtManager.StartAnimation(mPlayerAnim, "Take 001", doLoop);

                    // For None a model still exists but is stopped at once, so `mPlayerAnim` stays
                    // non-null and no rebuild is forced every frame.
                    if (mBallAnimation == BallAnimation.None)
                        mPlayerAnim.StopAnimation();
                }

                // The flat model is built once and loops. It only advances while the ball is in
                // Squish_Wait, further down.
                if (mPlayerFlatAnim == null)
                {
                    mPlayerFlatAnim = mBoard.mGame.mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimFlat);
                    mBoard.mGame.mArtManager.StartAnimation(mPlayerFlatAnim, "Take 001", true);
                }

                // A one-shot animation that has ended sets the request back to None, and the
                // mismatch check above swaps the model on the next frame.
                if(mPlayerAnim != null && mPlayerAnim.IsAnimFinished())
                    mBallAnimation = BallAnimation.None;

                // Passes `mBallSpeedAudio` by reference with `mHyperSpeedMorph` as target and step
                // arguments of 500 per second, so the audio value trails the morph and does not
                // jump to it.
                mBoard.mGame.TimeValueInterpolation(ref mBallSpeedAudio, mHyperSpeedMorph, time * 500.0f, time * 500.0f);

                // Decays at 3 per second and is floored at zero, so a burst of 1 is gone after one
                // third of a second.
                mFoodCollectedBurst = Math.Max(0.0f, mFoodCollectedBurst - time * 3.0f);

                Vector3 lastPosition = mPlayerPosition;

                // `lastPosition` is reassigned to each shadow just after it is updated, so shadow
                // 0 chases the ball and each later shadow chases the one before it. This forms a
                // chain that lags further behind as the index rises.
                for (int i = 0; i < 5; i++)
                {
                    lastPosition = mNumPlayerShadows[i] = mNumPlayerShadows[i] * (1.0f - time * 65.0f) + lastPosition * time * 65.0f;
                }
            }
            else
            {
                // While lights are on, the value cycles through 0..1 at one unit per second,
                // wrapping by subtracting 1. While they are off it is held at 1.
                if (mEnemyLights == true)
                {
                    mEnemyLightMove += time;

                    if (mEnemyLightMove >= 1.0f)
                        mEnemyLightMove--;
                }
                else
                    mEnemyLightMove = 1.0f;
            }

            // This runs before the disabled check, so animations keep playing on balls that do not
            // move.
            if(mPlayerAnim != null)
                mBoard.mGame.mArtManager.UpdateAnimation(time, mPlayerAnim);

            if(mPlayerFlatAnim != null && mState == BallState.Squish_Wait)
                mBoard.mGame.mArtManager.UpdateAnimation(time, mPlayerFlatAnim);

            if (mBallEmotion != BallEmotion.None)
            {
                // All three emotion values are passed by reference so `UpdateEmotions` can change
                // the emotion itself as well as its timers. With no emotion the timer is held at
                // zero so the next emotion starts fresh.
                UpdateEmotions(ref mBallEmotion, time, ref mEmotionTimer, ref mEmotionTimeLeft);
            }
            else
                mEmotionTimer = 0.0f;

            // A disabled ball only lets its spawn boost decay, at 4 per second, and then skips all
            // movement, collision and gravity.
            if (mEnabled == false)
            {
                if (mSpawnSpeedBoost > 0.0f)
                    mSpawnSpeedBoost = Math.Max(0.0f, mSpawnSpeedBoost - time * 4.0f);

                return;
            }

            // During a boss cutscene, a piece sequence or an open dialog, the player's rumble is
            // cut. Above 0.9 slowdown the ball is treated as frozen: audio speed is zeroed and the
            // update ends, with only a dialog advancing the pose transition. Below that, both
            // audio speed and `time` are scaled by (1 - slowdown). For example, a slowdown of 0.5
            // turns a 1/60 s frame into 1/120 s for the rest of this update.
            if (mBoard.mBossNISActivated == true || mBoard.mNISPieceSequence == true ||
                mBoard.mCharacterDialog != null)
            {
                if (mIsPlayer == true)
                    GamePad.SetVibration((PlayerIndex)mPlayerNo, 0.0f, 0.0f);

                if(mBoard.mNISTimerSlowdown > 0.9f)
                {
                    if(mBoard.mCharacterDialog != null)
                    {
                        mBallAnimTransition = Math.Min(1.0f, mBallAnimTransition + time * 4.0f);
                    }

                    SetBallAudioAndRumbleSpeed(0.0f);

                    return;
                }

                float directionalVelocity = (float)Math.Sqrt(mBallVX * mBallVX + mBallVY * mBallVY);
                SetBallAudioAndRumbleSpeed(((mBoard.mGame.mAudioManager).GetBallVelocity(directionalVelocity) * (1.0f - mBoard.mNISTimerSlowdown)));

                time = time * (1.0f - mBoard.mNISTimerSlowdown);
            }

            // Moves the fire gun toward the magnet target over one second. The clank plays on the
            // single frame the progress crosses 0.5. The smooth-transition argument only covers 0
            // to 0.5 and its result is doubled. The blend is applied to the already-moved gun
            // position, so each frame pulls it a further step toward the target.
            if (mIsPlayer == true && mFireMagnet == true && mFireMagnetInterpolate < 1.0f)
            {
                float lastMagnetInterpolate = mFireMagnetInterpolate;
                mFireMagnetInterpolate = Math.Min(1.0f, mFireMagnetInterpolate + time);

                if (lastMagnetInterpolate < 0.5f && mFireMagnetInterpolate >= 0.5f)
                    PlaySoundPanned(AudioManager.SoundName.MagnetClank, mFireMagnetDest);

                float smoothTransition = mBoard.mGame.GetSmoothTransition(mFireMagnetInterpolate / 2.0f) * 2.0f;
                mFireGunPosition = mFireMagnetDest * smoothTransition + mFireGunPosition * (1.0f - smoothTransition);
            }

            // A player with no hearts left keeps animating above but no longer moves or collides.
            if(mIsPlayer == true && mBoard.mGame.mPlayerHearts[mPlayerNo] == 0)
            {
                return;
            }

            // While this countdown is positive, the movement gate below lets even a resting
            // non-player ball run its physics.
            mPreUpdateTime = Math.Max(0.0f, mPreUpdateTime - time);

            mBallAnimScaleUp = Math.Min(1.0f, mBallAnimScaleUp + time * 4.0f);

            // Players always pass this gate. Other balls pass only while moving by at least 0.01
            // on an axis, holding or waiting on a held distance, still in pre-update time, or
            // being a MovingBall. A resting enemy therefore skips everything below, including
            // gravity and collisions.
            float lowestVelocity = 0.01f;
            if (mPreUpdateTime > 0.0f || mIsPlayer == true ||
                (Math.Abs(mBallVX) >= lowestVelocity || Math.Abs(mBallVY) >= lowestVelocity ||
                Math.Abs(mHeldDistance.X) >= lowestVelocity || Math.Abs(mHeldDistance.Y) >= lowestVelocity ||
                mHeldDistanceDelay > 0.0f ||
                Math.Abs(mHeldDistanceTarget.X) >= lowestVelocity || Math.Abs(mHeldDistanceTarget.Y) >= lowestVelocity ||
                mBallPieceType == Pieces.PieceType.MovingBall))
            {
                // The speed cap depends on the kind of ball. The slippery flag here still holds
                // last frame's value, because it is cleared and detected again further down.
                float maxSpeed = maxPlayerVel;
                if (mIsPlayer == false)
                    maxSpeed = maxEnemyVel;
                else if (mBallInSlipperySection == true)
                    maxSpeed = maxPlayerIceVel;

                float lengthSpeed = (float)Math.Sqrt(mBallVX * mBallVX + mBallVY * mBallVY);
                // Rescales the velocity to the cap without changing its direction. For example,
                // with a cap of 40 a velocity of (30, 40), length 50, becomes (24, 32).
                if (lengthSpeed >= maxSpeed)
                {
                    mBallVX = (mBallVX / lengthSpeed) * maxSpeed;
                    mBallVY = (mBallVY / lengthSpeed) * maxSpeed;
                }

                // The boost effect is cancelled once the ball has slowed to 12.5 or less.
                if (lengthSpeed <= 12.5f)
                    mBallBoostEffectTimer = 0.0f;

                // These two piece types track a roll offset from vertical speed. Their heading
                // eases toward atan2(vx, -vy) with a blend of 4·time, but only while |vy| exceeds
                // 0.25, so a nearly still ball keeps its last heading.
                if (mBallPieceType == Pieces.PieceType.BigBallSpawner || 
                    mBallPieceType == Pieces.PieceType.HeavyBallFollower)
                {
                    mRollOffset -= mBallVY * time;

                    if (Math.Abs(mBallVY) > 0.25f)
                    {
                        float interpolateRotate = 4.0f * time;
                        mRollAngle = (float)Math.Atan2(mBallVX, -mBallVY) * interpolateRotate +
                                     mRollAngle * (1.0f - interpolateRotate);
                    }
                }

                if (mIsPlayer == true)
                {
                    mNoHyperSpeed = Math.Max(0.0f, mNoHyperSpeed - time);

                    // Rumble runs only when the profile enables vibration. The left motor takes
                    // the boost rumble and the right takes speed plus hit rumble, capped at 1.
                    if (mBoard.mGame.mProfile.GetData().mVibrationOn > 0)
                        GamePad.SetVibration((PlayerIndex)mPlayerNo, mBallBoostRumble, Math.Min(1.0f, mBallSpeedRumble + mBallHitRumble));

                    // Both rumbles fade after being sent. A boost rumble of 0.75 fades in 0.3 s at
                    // 2.5 per second.
                    mBallBoostRumble = Math.Max(0.0f, mBallBoostRumble - time * 2.5f);
                    mBallHitRumble = Math.Max(0.0f, mBallHitRumble - time * 4.5f);
                }

                // Collision bookkeeping is reset before this frame's collision passes fill it
                // again. `mCurPieceNo` of -1 means no piece is being processed.
                mNumCollisions = 0;
                mWallCollision = false;
                mMovingCollision = false;
                mNumPieceCollision = 0;
                mCurPieceNo = -1;
                mCurCollisionType = 0;

                // Only the player branch below can request a jump. Other balls force this to
                // false.
                bool moveJump = false;

                if (mIsPlayer == true)
                {
                    // With no rolling cue, the roll audio speed is zeroed, and the speed-trail
                    // particle system is created once, guarded by `mCreatedParticles`.
                    if (mBallRollCue == null)
                    {
                        SetBallAudioAndRumbleSpeed(0.0f);
                        if (mCreatedParticles == false)
                        {
                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.SpeedTrail,
                                mPlayerPosition, mPlayerRotation, mBallRadius, mBoard.mCenterPos, mBoard.mScale,
                                0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                            mCreatedParticles = true;
                        }

                        // Sound type 0 is the normal rolling loop and 1 is the ice rolling loop.
                        // The two blocks below swap cues only when the slippery state and the
                        // current type disagree, so a cue is not restarted every frame.
                        mBallSoundType = 0;
                    }
                    else
                    {
                        if (mBallInSlipperySection == true && mBallSoundType != 1)
                        {
                            mBoard.mGame.mAudioManager.Stop(mBallRollCue, false);
                            // The world position of a sound is the unit-sphere position scaled by
                            // the board scale and raised by the floor height (1 + mFloorPosition),
                            // then offset by the board centre. The jump, boost and impact sounds
                            // use the same formula.
                            mBallRollCue = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.RollingBallIce,
                                                                  mPlayerPosition * mBoard.mScale * (1.0f + mFloorPosition) + mBoard.mCenterPos,
                                                                  mPlayerPosition, mPlayerRotation, GetAudioDirection());
                            mBoard.mGame.mAudioManager.Play(mBallRollCue);

                            mBallSoundType = 1;

                            // Entering a slippery section also requests the slippery-floor
                            // animation. Leaving it clears the request only if that animation is
                            // still the one requested.
                            if(mBallAnimation != BallAnimation.SlipperyFloor)
                                mBallAnimation = BallAnimation.SlipperyFloor;
                        }

                        if (mBallInSlipperySection == false && mBallSoundType != 0)
                        {
                            mBoard.mGame.mAudioManager.Stop(mBallRollCue, false);
                            mBallRollCue = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.BallRolling,
                                                                  mPlayerPosition * mBoard.mScale * (1.0f + mFloorPosition) + mBoard.mCenterPos,
                                                                  mPlayerPosition, mPlayerRotation, GetAudioDirection());
                            mBoard.mGame.mAudioManager.Play(mBallRollCue);

                            mBallSoundType = 0;

                            if (mBallAnimation == BallAnimation.SlipperyFloor)
                                mBallAnimation = BallAnimation.None;
                        }

                        // Sound positions follow the ball only in games with fewer than two
                        // players.
                        if(mBoard.mNumPlayers < 2)
                        {
                            mBoard.mGame.mAudioManager.UpdateSoundPos(mBallRollCue,
                                                   mPlayerPosition * mBoard.mScale * (1.0f + mFloorPosition) + mBoard.mCenterPos,
                                                   mPlayerPosition, mPlayerRotation, mBoard);

                            mBoard.mGame.mAudioManager.UpdateSoundPos(mBallHyperSpeedCue,
                                                   mPlayerPosition * mBoard.mScale * (1.0f + mFloorPosition) + mBoard.mCenterPos,
                                                   mPlayerPosition, mPlayerRotation, mBoard);
                        }
                    }
                }

                // Both timers run down every frame. A boost or jump press sets them back to 3, so
                // a positive value means a press within the last three seconds.
                mLastBoostTimer -= time;
                mLastJumpTimer -= time;

                // When the state machine takes over the frame, the camera still updates, with zero
                // spin, and the idle timer resets. Movement, the spawn-boost decay and everything
                // below are skipped.
                if (UpdateState(time, spinRadius, data) == true)
                {
                    AutoCameraUpdate(time, 0.0f);
                    mAnimIdleTimer = 0.0f;
                    return;
                }

                if (mSpawnSpeedBoost > 0.0f)
                    mSpawnSpeedBoost = Math.Max(0.0f, mSpawnSpeedBoost - time * 4.0f);

                AutoCameraUpdate(time, spinRadius);

                // These start at the maximum player speed and are then scaled by stick or
                // held-distance input. From here on they hold the desired acceleration that feeds
                // `accX` and `accY`, not a velocity.
                float velocityX = maxPlayerVel;
                float velocityY = maxPlayerVel;

                mBallRotate += spinRadius;

                mFireBobble = Math.Max(0.0f, mFireBobble - time);
                mWallTouched = Math.Max(0.0f, mWallTouched - time);

                if (mIsPlayer == true && mState != BallState.FadeIn)
                {
                    // Removing the platform-carried part leaves the ball's own speed. Squish scale
                    // follows it, so speed 22.5 gives 0.5 and speed 45 or more gives 1.
                    // `mSquishyValue` only accumulates, by speed plus the bobble term.
                    float lastVelX = mBallVX - mBallVXAdd;
                    float lastVelY = mBallVY - mBallVYAdd;
                    float lastVelLength = (float)Math.Sqrt(lastVelX * lastVelX + lastVelY * lastVelY);

                    mSquishyScale = Math.Min(1.0f, lastVelLength / 45.0f);

                    mSquishyValue += (lastVelLength + mFireBobble * maxPlayerIceVel) * time * 5.0f;

                    // Maps player number 0 to 3 onto PlayerIndex One to Four. Any other number
                    // stays at One.
                    PlayerIndex overrideIndex = PlayerIndex.One;
                    switch (mPlayerNo)
                    {
                        case 1: overrideIndex = PlayerIndex.Two; break;
                        case 2: overrideIndex = PlayerIndex.Three; break;
                        case 3: overrideIndex = PlayerIndex.Four; break;
                    }

                    moveJump = data.mAButton;
                    if (moveJump == true)
                        mLastJumpTimer = 3.0f;

                    // Both stick axes are negated. The modifiers then apply in order: slowdown
                    // ×0.33 until its timer runs out, reversal negates, inverted levels flip X,
                    // race boost multiplies by 1 + boost/10, and ice halves. For example, slowdown
                    // plus ice turns a full stick of 1 into 0.165, and a race boost of 2 gives
                    // ×1.2.
                    Vector2 inputData = new Vector2(-data.mLStick.X, -data.mLStick.Y);
                    if (mSlowdown == true)
                    {
                        inputData *= 0.33f;
                        mSlowdownEffectTimer -= time;
                        if (mSlowdownEffectTimer < 0.0f)
                            mSlowdown = false;
                    }

                    if (mReversed == true)
                    {
                        inputData = -inputData;
                        mReversedEffectTimer -= time;
                        if (mReversedEffectTimer < 0.0f)
                            mReversed = false;
                    }

                    if (mBoard.mLevelInfo.mInverted == true)
                        inputData.X = -inputData.X;

                    if(mBoard.mGame.mRaceMode == true)
                    {
                        // Race boost drains at 0.15 per second, so a boost of 2 lasts about 13
                        // seconds.
                        mRaceSpeedBoost = Math.Max(mRaceSpeedBoost - time * 0.15f, 0.0f);

                        if(mRaceSpeedBoost > 0.0f)
                            inputData *= 1.0f + (mRaceSpeedBoost / 10.0f);
                    }

                    if (mBallInIceSection == true)
                        inputData *= 0.5f;

                    // `mTempMove` decays at 6 per second. At 1 or more it blocks all stick input.
                    // Below 1 it is added to the X input as a sideways push that fades out.
                    mTempMove = (float)Math.Max(0.0f, mTempMove - time * 6.0f);

                    if (mTempMove < 1.0f)
                    {
                        // Rotates the input by the camera angle so the stick is camera-relative:
                        // X' = x·cos − y·sin and Y' = x·sin + y·cos, each times the maximum speed.
                        // With a camera angle of 0 this is just the input times the maximum.
                        velocityY = ((inputData.X + mTempMove) * (float)Math.Sin(mCameraRotate) +
                                     inputData.Y * (float)Math.Cos(mCameraRotate)) * velocityY;
                        velocityX = ((inputData.X + mTempMove) * (float)Math.Cos(mCameraRotate) -
                                     inputData.Y * (float)Math.Sin(mCameraRotate)) * velocityX;
                    }
                    else
                    {
                        velocityX = 0.0f;
                        velocityY = 0.0f;
                    }

                    // Stick length uses the raw stick, before slowdown, reversal or ice scaling,
                    // so the boost direction choice below does not depend on those effects.
                    float stickLength = (float)Math.Sqrt(data.mLStick.Y * data.mLStick.Y + data.mLStick.X * data.mLStick.X);

                    // The facing angle atan2(-vx, vy) is built so that (-sin, cos) of it gives
                    // back the unit direction of (vx, vy). Own velocity is used when there is no
                    // platform motion, total velocity otherwise. Below a speed of 0.25 the
                    // previous facing is kept.
                    if (lastVelLength > 0.25f && mBallVXAdd == 0.0f && mBallVYAdd == 0.0f)
                        mFaceRotation = (float)Math.Atan2(-lastVelX, lastVelY);
                    else if (lastVelLength > 0.25f)
                        mFaceRotation = (float)Math.Atan2(-mBallVX, mBallVY);

                    // A boost fires while X is held and the boost timer is under 0.75. Each boost
                    // adds 1.25, capped at 2, and the timer drains at 0.5 per second. Holding X
                    // from 0 fires at once (timer 1.25), fires again after 1 s (timer 1.999), and
                    // then waits another 2.5 s.
                    if (data.mXButton == true && mBoostTimer < 0.75f)
                    {
                        mLastBoostTimer = 3.0f;

                        Vector2 facingDirection = new Vector2(-(float)Math.Sin(mFaceRotation), (float)Math.Cos(mFaceRotation));
                        // A firmly pushed stick (over half) aims the boost along the
                        // camera-relative input. Otherwise it goes along the facing.
                        if(stickLength > 0.5f)
                            facingDirection = new Vector2(velocityX, velocityY);

                        if (facingDirection.LengthSquared() > 0.0f)
                        {
                            // From below speed 20 the boost uses 50; otherwise it uses the maximum
                            // player speed. It is halved on slippery floor and applied at half
                            // strength below. For example, from rest a boost adds 25 to the speed,
                            // or 12.5 to the slippery velocity.
                            float boostSpeed = maxPlayerVel;
                            if (mBallVX * mBallVX + mBallVY * mBallVY < 20.0f * 20.0f)
                                boostSpeed = 50.0f;

                            if (mBallInSlipperySection == true)
                                boostSpeed *= 0.5f;

                            // Boosting ends tutorial step 1.
                            if (mBoard.mTutorialOn == true && mBoard.mTutorialNum == 1)
                                mBoard.mTutorialOn = false;

                            facingDirection.Normalize();
                            facingDirection *= boostSpeed;

                            mBoostTimer = (float)Math.Min(mBoostTimer + 1.25f, 2.0f);

                            AudioManager.SoundInstance cue = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.Boost_One_Shots,
                                                     mPlayerPosition * mBoard.mScale * (1.0f + mFloorPosition) + mBoard.mCenterPos,
                                                     mPlayerPosition, mPlayerRotation, GetAudioDirection());
                            mBoard.mGame.mAudioManager.Play(cue);

                            mBallBoostRumble = 0.75f;
                            mBallBoostEffectTimer = kPlayerHurtTime;

                            // On slippery floor the boost goes into the separate slippery
                            // velocity, which replaces the normal velocity later in this update.
                            if (mBallInSlipperySection == true)
                            {
                                mSlipperyBallVX += facingDirection.X * 0.5f;
                                mSlipperyBallVY += facingDirection.Y * 0.5f;
                            }
                            else
                            {
                                mBallVX += facingDirection.X * 0.5f;
                                mBallVY += facingDirection.Y * 0.5f;
                            }

                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.SpeedBoost,
                                mPlayerPosition * (1.0f + mBallZ), mPlayerRotation,
                                mBoard.mBallRadius,
                                mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.StompRings,
                                mPlayerPosition * (1.0f + mBallZ), mPlayerRotation,
                                mBoard.mBallRadius * kPlayerHurtTime,
                                mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                        }
                    }

                    if (mBoostTimer > 0.0f)
                    {
                        mBoostTimer = Math.Max(0.0f, mBoostTimer - time * 0.5f);
                        // Holding X as the timer reaches zero leaves it just above zero, so this
                        // decay branch keeps running while the button stays down.
                        if (mBoostTimer == 0.0f && data.mXButton == true)
                            mBoostTimer = 0.0001f;
                    }

                    UpdateBallFire(overrideIndex, time, data);
                    mBallBoostEffectTimer -= time;
                }
                else
                {
                    // A non-player ball does not drive itself while its hold delay runs. After
                    // that its held distance eases toward the target with a blend of `time`, and
                    // its drive is minus the held distance times the maximum speed. For example, a
                    // held distance of (0.5, 0) gives velocityX = -0.5·maxPlayerVel.
                    if (mHeldDistanceDelay > 0.0f)
                    {
                        velocityX = 0.0f;
                        velocityY = 0.0f;
                        mHeldDistanceDelay -= time;
                    }
                    else
                    {
                        if (mHeldDistanceTarget != Vector2.Zero)
                            mHeldDistance = mHeldDistanceTarget * time + mHeldDistance * (1.0f - time);

                        velocityY = -mHeldDistance.Y * velocityY;
                        velocityX = -mHeldDistance.X * velocityX;
                    }

                    // Non-player balls never spin the camera or jump.
                    spinRadius = 0.0f;
                    moveJump = false;
                }

                if (mIsPlayer == true)
                {
                    float destAngle = mFaceRotation;
                    float maxPi = (float)Math.PI;

                    // Moves the target angle to within π of the current angle so the turn takes
                    // the short way. For example, current 3.0 and target -3.0 becomes a target of
                    // about 3.28, a turn of 0.28 instead of 6.
                    while (destAngle > mFaceRotationInterpolate + maxPi)
                        destAngle -= maxPi * 2.0f;
                    while (destAngle < mFaceRotationInterpolate - maxPi)
                        destAngle += maxPi * 2.0f; 
                    
                    // Turns toward the target at most 15 radians per second without overshooting,
                    // then wraps the result back into -π..π.
                    if (mFaceRotationInterpolate > destAngle)
                        mFaceRotationInterpolate = Math.Max(destAngle, mFaceRotationInterpolate - time * 15.0f);
                    else if (mFaceRotationInterpolate < destAngle)
                        mFaceRotationInterpolate = Math.Min(destAngle, mFaceRotationInterpolate + time * 15.0f);

                    if (mFaceRotationInterpolate > maxPi)
                        mFaceRotationInterpolate -= maxPi * 2.0f;
                    if (mFaceRotationInterpolate < -maxPi)
                        mFaceRotationInterpolate += maxPi * 2.0f;
                    // The face direction is the rotation vector turned about the position axis by
                    // the face angle plus π/2. The blended copy follows it with a factor of
                    // 2.5·time, which smooths sudden turns.
                    mFaceDirection = RotateAroundVector(mPlayerRotation, mPlayerPosition, mFaceRotationInterpolate + maxPi / 2.0f);
                    mFaceDirection.Normalize();

                    float blendValue = time * 2.5f;
                    mFaceDirectionBlend = mFaceDirection * blendValue + mFaceDirectionBlend * (1.0f - blendValue);
                }
                else 
                {
                    if (mBallPieceType == Pieces.PieceType.HeavyBallFollower ||
                        mBallPieceType == Pieces.PieceType.MiniBoss2)
                    {
                        // For followers and this boss type, takes the direction from the nearest
                        // player to this ball and crosses it with the position to get a tangent on
                        // the sphere. The tangent is expressed in the ball's local frame (rotation
                        // vector, plane vector) to find the turn angle. Followers closer than
                        // √0.001 keep their heading.
                        Vector3 targetPlayerPosition = mPlayerPosition - mBoard.mBallSystem.GetClosestPlayerPosition(mPlayerPosition);

                        if (targetPlayerPosition.LengthSquared() > 0.001f)
                        {
                            targetPlayerPosition.Normalize();
                            targetPlayerPosition = -Vector3.Cross(targetPlayerPosition, mPlayerPosition);

                            Vector3 planeVector = Vector3.Cross(mPlayerPosition, mPlayerRotation);
                            Vector2 relativeTarget = new Vector2(Vector3.Dot(targetPlayerPosition, mPlayerRotation),
                                                                 Vector3.Dot(targetPlayerPosition, planeVector));

                            float targetAngle = (float)Math.Atan2(relativeTarget.Y, relativeTarget.X);

                            float maxFollowBallTurnSpeed = 5.0f;
                            // Turn speed is 2.5 and the turn is proportional to the angle. A 1
                            // radian error at 1/60 s turns about 0.042 radians this frame.
                            maxFollowBallTurnSpeed *= 0.5f;

                            mPlayerRotation = Vector3.Transform(mPlayerRotation, Matrix.CreateFromAxisAngle(mPlayerPosition,
                                 targetAngle * time * maxFollowBallTurnSpeed));
                        }
                    }

                    // Non-player balls face along their rotation vector at once, with no blending.
                    mFaceDirection = mPlayerRotation;
                    mFaceDirectionBlend = mFaceDirection;
                }

                // Update size of ball over time
                float lastBallGrowRadius = mBallGrowTimer;

                // While the grow timer runs, the radius grows at 0.5 per second up to the target.
                // On the frame the timer reaches zero the deflate sound plays, and the radius then
                // shrinks at 0.35 per second down to 1. For example, a growth of 1.7 takes 2 s to
                // return to 1.
                mBallGrowTimer = (float)Math.Max(mBallGrowTimer - time, 0.0f);

                if (mBallGrowTimer == 0.0f)
                {
                    if (lastBallGrowRadius > 0.0f)
                        PlaySoundPanned(AudioManager.SoundName.Deflate);

                    mBallGrowthRadius = Math.Max(1.0f, mBallGrowthRadius - time * 0.35f);
                }
                else
                    mBallGrowthRadius = Math.Min(mBallTargetGrowth, mBallGrowthRadius + time * 0.5f);

                // Object collision collecting
                mRotateCollision = false;
                mMovingWallCollision = false;
                // The minimum collision radius starts at the full radius each frame. The squish
                // test near the end compares it with 0.35 of the radius.
                mMinCollisionRadius = mBallRadius;

                // Platform-carried velocity is taken out before damping so only the ball's own
                // motion is damped. It is added back after the slippery swap.
                mBallVX -= mBallVXAdd;
                mBallVY -= mBallVYAdd;

                mBallCollisionTimer = (float)Math.Max(0.0f, mBallCollisionTimer - time);
                // The damper works only when the collision timer has expired and the ball is not
                // on ice. When the drive opposes the current velocity on an axis, the drive is
                // multiplied by 1 + |v|/15, up to 2. Speed 7.5 gives ×1.5, and 15 or more gives
                // ×2, so reversing direction is quicker.
                if (mBallCollisionTimer == 0.0f && mBallInIceSection == false)
                {
                    // Damper
                    if ((velocityY * mBallVY) < 0.0f)
                    {
                        velocityY *= (float)System.Math.Min(2.0f, 1.0f + Math.Abs(mBallVY) / 15.0f);
                    }
                    if ((velocityX * mBallVX) < 0.0f)
                    {
                        velocityX *= (float)System.Math.Min(2.0f, 1.0f + Math.Abs(mBallVX) / 15.0f);
                    }
                }

                // The constant drag is 2 normally. While riding a platform it rises to 6, and tiny
                // speeds within ±0.2 snap to zero so the ball does not creep across the platform.
                float maxDampSpeed = 2.0f;

                // Force speed to zero
                if (mBallVXAdd != 0.0f || mBallVYAdd != 0.0f)
                {
                    if (mBallVX < 0.2f && mBallVX > -0.2f)
                        mBallVX = 0.0f;
                    if (mBallVY < 0.2f && mBallVY > -0.2f)
                        mBallVY = 0.0f;
                    maxDampSpeed = 6.0f;
                }

                // Ice uses a linear drag of 1.05·v. Elsewhere the drag is 1.25·v plus a
                // constant-size pull against the direction of motion. For example, vx 10, vy 0
                // with drag 2 lowers velocityX by 14.5. With full input the top speed on open
                // floor settles near (maxPlayerVel − 2)/1.25.
                if (mBallInIceSection == true)
                {
                    // Damper
                    velocityY -= mBallVY * 1.05f;
                    velocityX -= mBallVX * 1.05f;
                }
                else
                {
                    float curspeed = (float)Math.Sqrt(mBallVY * mBallVY + mBallVX * mBallVX);
                    // Damper
                    velocityY -= mBallVY * 1.25f;
                    velocityX -= mBallVX * 1.25f;
                    if (curspeed > 0.01f)
                    {
                        velocityY -= maxDampSpeed * mBallVY / curspeed;
                        velocityX -= maxDampSpeed * mBallVX / curspeed;
                    }
                }

                // External pulls are added to the drive here and cleared at the end of the update,
                // so a pull lasts one frame unless it is set again.
                float accX = velocityX + mAccPullX;
                float accY = velocityY + mAccPullY;

                // The position and the velocities just below are kept before any collision work
                // changes them.
                mPlayerPosBack = mPlayerPosition;

                // Own speed before platform motion. It drives the rolling and hyper-speed audio at
                // the end of the update.
                float lastBallSpeed = (float)Math.Sqrt(mBallVX * mBallVX + mBallVY * mBallVY);

                // Off slippery floor the slippery velocity mirrors the normal one. On it, the
                // damped normal velocity is thrown away in favour of the stored slippery velocity,
                // so input and drag do not steer the ball there.
                if (mBallInSlipperySection == false)
                {
                    mSlipperyBallVX = mBallVX;
                    mSlipperyBallVY = mBallVY;
                }
                else
                {
                    mBallVX = mSlipperyBallVX;
                    mBallVY = mSlipperyBallVY;
                }

                mBallVX += mBallVXAdd;
                mBallVY += mBallVYAdd;

                mXVelBack = mBallVX;
                mYVelBack = mBallVY;

                mEdgeDetectFound = false;
                mNonEdgeDetectFound = false;

                float moveAddX = 0.0f;
                float moveAddY = 0.0f;
                bool isFloorOverHole = false;

                // The hole and step radii start at the full radius and the step height at zero
                // each frame. Later collision work can lower or raise them.
                mHoleCollisionRadius = mBallRadius;
                mStepCollisionRadius = mBallRadius;
                mStepCollisionHeight = 0;
                mInvalidateSnowParticles = false;

                bool setFloorHeight = false;
                // A ball within 0.001 of the floor counts as resting on it. Resting balls follow
                // height-map changes directly.
                bool moveWithFloor = Math.Abs(mBallZ - mFloorPosition) < 0.001f;
                if (mIsPlayer == true)
                {
                    Vector3 checkPosition = mPlayerPosition;
                    checkPosition = RotateAroundVector(mPlayerPosition, mPlayerRotation, mBallY / mBallDivisor);
                    checkPosition = RotateAroundVector(mPlayerPosition, GetUpVector(), -mBallX / mBallDivisor);
                    checkPosition.Normalize();

                    // The check against each collection's centre and squared radius skips whole
                    // groups of areas before the exact curve test.
                    foreach (GameBoard.HeightChangeAreaCollection collection in mBoard.mHeightAreaList)
                    {
                        float lengthSquared = (collection.mAreaCenter - checkPosition).LengthSquared();
                        if (lengthSquared <= collection.mAreaDistanceSquared)
                        {
                            foreach (GameBoard.HeightChangeArea area in collection.mHeightAreas)
                            {
                                if (mBoard.mCurvedSpheres.IsPointInCollisionList(checkPosition, mPlayerRotation, area.mCurveList) == true)
                                {
                                    float result = 0.0f;
                                    Vector3 closestPoint1 = CurvedSpheres.GetClosestPoint(area.mPoint1A, area.mPoint1B, checkPosition, ref result);
                                    Vector3 closestPoint2 = CurvedSpheres.GetClosestPoint(area.mPoint2A, area.mPoint2B, checkPosition, ref result);

                                    float length1 = (closestPoint1 - checkPosition).Length();
                                    float length2 = (closestPoint2 - checkPosition).Length();

                                    // Height blends between the two edges of the area by relative
                                    // distance. With distance 1 to edge one and 3 to edge two,
                                    // gradient 0.25 gives 0.75·h1 + 0.25·h2.
                                    float gradient = length1 / (length1 + length2);
                                    mFloorHeightMapPosition = area.mPoint1Height * (1.0f - gradient) + area.mPoint2Height * gradient;

                                    Vector3 direction = closestPoint2 - closestPoint1;
                                    // Slope is the height change over the edge spacing. It is
                                    // projected onto the up and rotation axes and scaled by 10, so
                                    // the ball accelerates downhill.
                                    float slope = area.mPoint2Height - area.mPoint1Height;
                                    float slopeAmount = slope / direction.Length();

                                    direction.Normalize();
                                    Vector3 flooUp = GetUpVector();
                                    accY += slopeAmount * Vector3.Dot(flooUp, direction) * 10.0f;
                                    accX += slopeAmount * Vector3.Dot(mPlayerRotation, direction) * 10.0f;

                                    mSlopeAddTarget = Math.Abs(slopeAmount * mBallRadius * 0.5f);

                                    mFloorHeightMapPosition += mSlopeAdd;

                                    // Any acceleration under 0.5 on an axis is dropped, including
                                    // stick drive, so a ball left alone on a gentle slope stays
                                    // where it is.
                                    if (Math.Abs(accX) < 0.5f)
                                        accX = 0;
                                    if (Math.Abs(accY) < 0.5f)
                                        accY = 0;

                                    // A resting ball is set onto the ramp height. A ball higher
                                    // than 0.1 above it is pulled down to that level.
                                    if (moveWithFloor == true)
                                        mBallZ = mFloorHeightMapPosition;
                                    else if (mBallZ > mFloorHeightMapPosition + 0.1f)
                                        mBallZ = mFloorHeightMapPosition + 0.1f;
                                    setFloorHeight = true;

                                    mFloorClampPosition = area.mFloorClampValue;
                                }
                            }
                        }
                    }
                }

                // Outside height areas the slope lift target is zero.
                if (setFloorHeight == false)
                    mSlopeAddTarget = 0.0f;
                if (mSlopeAddTarget > mSlopeAdd)
                    mSlopeAdd = Math.Min(mSlopeAdd + time * mBallRadius * maxPlayerIceVel, mSlopeAddTarget);
                else if (mSlopeAddTarget < mSlopeAdd)
                    mSlopeAdd = Math.Max(mSlopeAdd - time * mBallRadius * maxPlayerIceVel, mSlopeAddTarget);

                mSlopeAdd = mSlopeAddTarget;

                // Outside height areas, a floor within one radius of the clamp value snaps the
                // height map to that clamp.
                if (setFloorHeight == false && Math.Abs(mFloorPosition - mFloorClampPosition) < mBallRadius)
                    mFloorHeightMapPosition = mFloorClampPosition;

                // A ball more than one radius below a raised floor has dropped off it. The floor
                // resets to base level, and the old height is kept for a camera blend that starts
                // at 1.
                if (mFloorPosition > 0.0f && mBallZ < mFloorPosition - mBallRadius)
                {
                    mFloorClampOriginal = mFloorHeightMapPosition;
                    mFloorPosition = 0.0f;
                    mFloorClampPosition = 0.0f;
                    mFloorCameraTransition = 1.0f;
                }

                if (mFloorCameraTransition > 0.0f)
                {
                    // The camera blend runs out over `kPlayerHurtTime` seconds and moves the
                    // camera floor height smoothly from the old floor to the new one.
                    mFloorCameraTransition = Math.Max(0.0f, mFloorCameraTransition - time / kPlayerHurtTime);
                    float smoothTransition = mBoard.mGame.GetSmoothTransition(mFloorCameraTransition);
                    mFloorCameraPosition = smoothTransition * mFloorClampOriginal + mFloorHeightMapPosition * (1.0f - smoothTransition);
                }
                else
                    mFloorCameraPosition = mFloorHeightMapPosition;

                if (mBoard.mAllowHeightMaps == true)
                {
                    // The ray hit's distance from the sphere centre minus 1 gives the height above
                    // the base sphere, floored at -0.02. It is smoothed with a factor of 2·time.
                    // The height map, when non-zero, acts as a lower bound.
                    float checkPos = Math.Max(-0.02f, (mBoard.mGame.mArtManager.RayCastModel(mPlayerPosition).Length() - 1.0f));

                    // The ignore flag still holds last frame's hole result here. While it is set
                    // the floor height is left as it was, so a ball over a hole does not snap to
                    // the geometry below.
                    if(mIgnoreRayCast == false)
                    {
                        float interTime = time * 2.0f;
                        mLastFloorPosition = checkPos * interTime + mLastFloorPosition * (1.0f - interTime);
                        checkPos = mLastFloorPosition;
                        if (mFloorHeightMapPosition == 0.0f)
                            mFloorPosition = checkPos;
                        else
                            mFloorPosition = Math.Max(mFloorHeightMapPosition, checkPos);
                    }
                }
                else
                    mFloorPosition = mFloorHeightMapPosition;

                // `lastPosZ` is the height the ball lands at this frame. Steps, hole rims and
                // falls below change it.
                float lastPosZ = mFloorPosition;

                // The radius on the unit sphere shrinks with height so the ball's world size stays
                // fixed. With an original radius of 0.02, height 0.25 and growth 1, the radius
                // becomes 0.016 and the display radius stays 0.02.
                mBallRadius = mOriginalBallRadius / (1.0f + mBallZ) * mBallGrowthRadius;
                mBallDisplayRadius = mBallRadius * (1.0f + mBallZ) * mBallGrowthRadius;

                Vector3 upVector = GetUpVector();
                Vector3 rightVector = GetRotateVector();

                mBallInHole = false;
                // On floating levels a floor at or below a tenth of the board radius counts as a
                // hole.
                if(mBoard.mLevelFloating && mFloorPosition <= mBoard.mBallRadius * 0.1f)
                    mBallInHole = true;
                // All area flags are cleared here and set again by the area pass below, so they
                // reflect only the current position.
                mIgnoreRayCast = false;
                mTargeted = false;
                mDoorNotify = false;
                mDoorOpenCollisionLine = false;
                mBallInSlipperySection = false;

                // Level number 108 turns the whole board slippery once the pre-game timer reaches
                // zero.
                if(mBoard.mLevelNo == 108 && mBoard.mPreGameTimer == 0.0f)
                    mBallInSlipperySection = true;

                mBallInIceSection = false;
                mIsInFireArea = false;
                mOnStepPosition = 0.0f;
                // When both conditions hold, the whole board acts as a fire area and every ball
                // there counts as targeted.
                if (mBoard.mMoonNo > 0 && mBoard.mBallRadius > 0.045f)
                {
                    mIsInFireArea = true;
                    mTargeted = true;
                }

                if (mEnemyBallSpike == true)
                    mBallInSlipperySection = true;
                if (mBossHeight > 0.0f)
                    mOnStepPosition = mBossHeight;

                bool isInFallness = true;

                // In special worlds a ball already below the cutoff skips every area and collision
                // test and falls freely.
                if ((mBoard.mLevelInfo).mSpecialWorld != 0 && mBallZ < -mBallRadius * kPlayerHurtTime)
                    isInFallness = false;

                if (isInFallness == true)
                {
                    for (int i = 0; i < mBoard.mAreaCollisions.Count; i++)
                    {
                        GameBoard.AreaCollision collision = mBoard.mAreaCollisions[i];

                        if (mBoard.mCurvedSpheres.IsPointInArea(mPlayerPosition, mPlayerRotation, collision))
                        {
                            float len = 0.0f;
                            // An area applies only when its first curve's height matches the
                            // current floor within 0.1, so areas on other levels of a stacked
                            // board are ignored. A negative height index means base height 0.
                            if ((collision.mCurveList)[0].mHeightValueFrom >= 0)
                                len = CurvedSpheres.mHeightMapping[(collision.mCurveList)[0].mHeightValueFrom];

                            if (Math.Abs(len - mFloorPosition) <= 0.1f)
                            {
                                // Hole, slippery and ice are separate checks. The remaining types
                                // form one chain, so each area sets at most one of them.
                                if ((collision.mPieceType == Pieces.PieceType.Hole))
                                {
                                    mBallInHole = true;
                                    mIgnoreRayCast = true;
                                }

                                if (collision.mPieceType == Pieces.PieceType.SlipperySection)
                                    mBallInSlipperySection = true;

                                if (collision.mPieceType == Pieces.PieceType.IceSection)
                                    mBallInIceSection = true;

                                if (collision.mPieceType == Pieces.PieceType.DoorNotifyRegion)
                                    mDoorNotify = true;
                                else if (collision.mPieceType == Pieces.PieceType.FloorOverHole)
                                {
                                    // Floor-over-hole pieces cancel the hole result after
                                    // collisions. This one also drops any platform-carried
                                    // velocity.
                                    isFloorOverHole = true;
                                    mBallVXAdd = 0;
                                    mBallVYAdd = 0;
                                }
                                else if (collision.mPieceType == Pieces.PieceType.FloorRotate)
                                    isFloorOverHole = true;
                                else if (collision.mPieceType == Pieces.PieceType.FloorMove)
                                    isFloorOverHole = true;
                                else if (collision.mPieceType == Pieces.PieceType.Enemy_Target_Area)
                                    mTargeted = true;
                                else if (collision.mPieceType == Pieces.PieceType.FireSection)
                                    mIsInFireArea = true;
                                else if (collision.mPieceType == Pieces.PieceType.TeleportHole)
                                {
                                    // For the player this calls the board transition and the
                                    // transport on every frame it stays inside the area.
                                    if (mIsPlayer)
                                    {
                                        mBoard.SetTransition(0);
                                        mBoard.mGame.TransportToUndergroundMoon(mPlayerNo);
                                    }
                                }
                                else if (collision.mPieceType == Pieces.PieceType.Instruction_Area)
                                {
                                    if (mIsPlayer == true)
                                        (mBoard.mInstructionsOn)[mPlayerNo] = true;
                                }
                                else if (collision.mPieceType == Pieces.PieceType.StepWallHeight1)
                                    mOnStepPosition = Math.Max(mOnStepPosition, 1.0f);
                                else if (collision.mPieceType == Pieces.PieceType.StepWallHeight2)
                                    mOnStepPosition = Math.Max(mOnStepPosition, 2.0f);
                                else if (collision.mPieceType == Pieces.PieceType.StepWallHeight3)
                                    mOnStepPosition = Math.Max(mOnStepPosition, 3.0f);
                            }
                        }
                    }
                }

                // The down vector and the two world-space velocity vectors come from the final
                // velocities before collision.
                mDownVector = Vector3.Cross(mPlayerRotation, mPlayerPosition);
                mPlayXVel = mBallVX * mPlayerRotation;
                mPlayYVel = mBallVY * mDownVector;

                mAvoidDeath = false;

                mFlipPlatePiece = null;
                Pieces lastPlatePiece = null;

                bool touchedPushBlock = false;
                mCurCollisionType = 0;

                if (isInFallness == true)
                {
                    Pieces newPiece = null;

                    Vector3 testPos = mPlayerPosition;
                    testPos.Normalize();
                    // Maps each coordinate of the unit position from -1..1 to a grid cell 0..N-1.
                    // The 0.0001 keeps +1 inside the last cell. With N = 8: x = 1 gives 7, x = 0
                    // gives 3, x = -1 gives 0.
                    int xCollPos = (int)(((testPos.X + 1.0f) / 2.0f) * (mBoard.mCollisionSubDivide - 0.0001f)); 
                    int yCollPos = (int)(((testPos.Y + 1.0f) / 2.0f) * (mBoard.mCollisionSubDivide - 0.0001f)); 
                    int zCollPos = (int)(((testPos.Z + 1.0f) / 2.0f) * (mBoard.mCollisionSubDivide - 0.0001f)); 

                    // Tests the 3×3×3 block of cells around the ball, skipping cells outside the
                    // grid, so lines in nearby cells are not missed.
                    for (int x = -1; x <= 1; x++)
                    {
                        for (int y = -1; y <= 1; y++)
                        {
                            for (int z = -1; z <= 1; z++)
                            {
                                if (xCollPos + x >= 0 && xCollPos + x < mBoard.mCollisionSubDivide &&
                                    yCollPos + y >= 0 && yCollPos + y < mBoard.mCollisionSubDivide &&
                                    zCollPos + z >= 0 && zCollPos + z < mBoard.mCollisionSubDivide)
                                {
                                    List<Pieces.LineCollision> col = mBoard.mCollisionOptimizer[xCollPos + x, yCollPos + y, zCollPos + z];

                                    if (col != null)
                                    {
                                        foreach (Pieces.LineCollision lineCollision in col)
                                        {
                                            // Sloped lines, with two different heights, are always
                                            // tested. Flat lines count only when they sit within
                                            // 0.1 of the current floor.
                                            if (lineCollision.mHeight != lineCollision.mHeight2 || 
                                                Math.Abs(lineCollision.mHeight - mFloorPosition) < 0.1f)
                                            {
                                                ProcessLineCollision(lineCollision, time, ref newPiece, ref accX, ref accY, lineCollision.pieceInfo);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A step overlap smaller than the board radius keeps the death check from
                    // firing this frame.
                    if(mStepCollisionRadius < mBoard.mBallRadius)
                    {
                        mAvoidDeath = true;
                    }
                    // To climb a higher step, the ball must not already be above the step top and
                    // must overlap by less than three quarters of the board radius. The landing
                    // height dips by a sine of the overlap fraction, and the ball is pushed along
                    // the step vector with power overlap fraction ×50. For example, half-radius
                    // overlap gives a dip of 0.707 radius and a power of 25.
                    if(mStepCollisionHeight > mOnStepPosition &&
                       mBallZ - float.Epsilon <= ((float)mStepCollisionHeight * mBoard.mBallRadius * 1.0f) &&
                       mStepCollisionRadius < mBoard.mBallRadius * 0.75f)
                    {
                        lastPosZ = -(float)(Math.Sin((Math.PI / 2.0) * mStepCollisionRadius / mBallRadius)) * mBallRadius + mFloorPosition;
                        float collisionPower = (mStepCollisionRadius / mBallRadius) * 50.0f;
                        accX += mStepCollisionVector.X * collisionPower;
                        accY += mStepCollisionVector.Y * collisionPower;
                        mOnStepPosition = (float)mStepCollisionHeight;
                    }

                    // A step raises both the floor and the landing height to the step number times
                    // the board radius. For example, step 2 with board radius 0.02 gives a floor
                    // of at least 0.04.
                    if(mOnStepPosition > 0.0f)
                    {
                        mFloorPosition = Math.Max(mFloorPosition, (float)mOnStepPosition * mBoard.mBallRadius * 1.0f);
                        lastPosZ = Math.Max(lastPosZ, (float)mOnStepPosition * mBoard.mBallRadius * 1.0f);
                    }

                    // Collision type 1 marks the piece pass and type 2 marks the rotating and
                    // moving wall passes.
                    mCurCollisionType = 1;
                    mLastPieceNo = -1;

                    if (mIsPlayer == true)
                    {
                        // Pieces farther than 7 ball radii are skipped, or 15 on level number 15.
                        // The distance is compared in squared form. Pieces whose placement has
                        // rotation set are always tested.
                        float playerTestDistance = mBallRadius * 7.0f * (mBallRadius * 7.0f);

                        if (mBoard.mLevelNo == 15)
                            playerTestDistance = mBallRadius * 15.0f * (mBallRadius * 15.0f);

                        for (int i = 0; i < mBoard.mArbitraryObjects.Count; i++)
                        {
                            Pieces lastPiece = mBoard.mArbitraryObjects[i];

                            mCurPieceNo = i;
                            if(lastPiece.mPlaceInfoData.mRotation == false)
                            {
                                if(((lastPiece).mPos - mPlayerPosition).LengthSquared() >= playerTestDistance)
                                    continue;
                            }

                            // Only pieces whose height plus ray-cast height match the current
                            // floor within 0.1 are considered.
                            if (Math.Abs((lastPiece).mHeight + (lastPiece).mRayCastHeight - mFloorPosition) < 0.1f)
                            {
                                // These piece types act as floors the ball can stand on. After the
                                // shared collision call, the chain below handles each type's extra
                                // behaviour.
                                if ((lastPiece).mPieceType == Pieces.PieceType.DisintegrateFloor ||
                                    (lastPiece).mPieceType == Pieces.PieceType.PlatformSmall ||
                                    (lastPiece).mPieceType == Pieces.PieceType.PlatformMedium ||
                                    (lastPiece).mPieceType == Pieces.PieceType.PlatformLarge ||
                                    (lastPiece).mPieceType == Pieces.PieceType.FlipPlate ||
                                    (lastPiece).mPieceType == Pieces.PieceType.PuzzleSlideBlock ||
                                    (lastPiece).mPieceType == Pieces.PieceType.ArrowBlockFloorStart ||
                                    (lastPiece).mPieceType == Pieces.PieceType.ArrowBlockFloor ||
                                    (lastPiece).mPieceType == Pieces.PieceType.Floor_TimedDisappear ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor1 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor2 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor3 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor4 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor5 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor6 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor7 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor8 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor9 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.MPFloor10 ||
                                    (lastPiece).mPieceType == Pieces.PieceType.CritterFloor)
                                {
                                    ProcessPieceCollision(time, ref lastPiece, ref accX, ref accY);

                                    if (lastPiece.mPieceType == Pieces.PieceType.ArrowBlockFloor ||
                                        lastPiece.mPieceType == Pieces.PieceType.ArrowBlockFloorStart)
                                    {
                                        if (mBoard.mCurvedSpheres.IsPointInCollisionList(mPlayerPosition, mPlayerRotation, lastPiece.mLineCollisions) == true)
                                        {
                                            isFloorOverHole = true;

                                            // Stepping onto the start block remembers it and
                                            // re-arms every arrow floor block whose status is
                                            // below -2. A block with no collision lines gets them
                                            // rebuilt, with an appear effect. Each re-armed block
                                            // then has both custom slots cleared and status set to
                                            // 1.
                                            if (lastPiece.mPieceType == Pieces.PieceType.ArrowBlockFloorStart)
                                            {
                                                mLastArrowBlock = lastPiece;
                                                for (int j = 0; j < mBoard.mArbitraryObjects.Count; j++)
                                                {
                                                    Pieces lastPiece2 = mBoard.mArbitraryObjects[j];
                                                    if (lastPiece2.mPieceType == Pieces.PieceType.ArrowBlockFloor && lastPiece2.mPieceStatus < -2.0f)
                                                    {
                                                        if (lastPiece2.mLineCollisions.Count == 0)
                                                        {
                                                            lastPiece2.SetupPieceCollision();
                                                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                                                                                               lastPiece2.mPos * (1.0f + mBoard.mBallRadius + lastPiece2.mHeight + lastPiece2.mRayCastHeight / mBoard.mScale),
                                                                                               lastPiece2.mRot,
                                                                                               mBoard.mBallRadius * 0.75f,
                                                                                               mBoard.mCenterPos,
                                                                                               mBoard.mScale,
                                                                                               2,
                                                                                               this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                                        }

                                                        lastPiece2.mCustomPieces[0] = false;
                                                        lastPiece2.mCustomPieces[1] = false;
                                                        lastPiece2.mPieceStatus = 1.0f;
                                                    }
                                                }
                                            }

                                            if (lastPiece.mPieceType == Pieces.PieceType.ArrowBlockFloor)
                                            {
                                                // The first arrow block reached with no history, or
                                                // right after the start block, fills both history
                                                // slots, so the step test below has a reference.
                                                if(mLastArrowBlock == null ||
                                                   mLastArrowBlock.mPieceType == Pieces.PieceType.ArrowBlockFloorStart)
                                                {
                                                    mLastArrowBlock = lastPiece;
                                                    mLastLastArrowBlock = lastPiece;
                                                }

                                                // When the ball reaches a block that is neither of
                                                // the last two, the move is on the path only if it
                                                // points within about 41° of the reverse of the last
                                                // block's normal (dot below -0.75) and stays within
                                                // 8 board radii. Otherwise the search below looks
                                                // for a middle block B that is on-path from the last
                                                // block and from which the new block is on-path. If
                                                // no such B exists, every arrow floor block has its
                                                // first custom slot set to true.
                                                if (mLastArrowBlock != lastPiece && mLastLastArrowBlock != lastPiece)
                                                {
                                                    Vector3 normal = Vector3.Cross(mLastArrowBlock.mRot, mLastArrowBlock.mPos);

                                                    Vector3 dirVec = lastPiece.mPos - mLastArrowBlock.mPos;
                                                    float dirLength = dirVec.Length();
                                                    dirVec.Normalize();

                                                    if (Vector3.Dot(normal, dirVec) > -0.75f || dirLength > mBoard.mBallRadius * 8.0f)
                                                    {
                                                        bool foundAreaB = false;

                                                        for (int j = 0; j < mBoard.mArbitraryObjects.Count; j++)
                                                        {
                                                            Pieces lastArrowBlockB = mBoard.mArbitraryObjects[j];

                                                            if (lastArrowBlockB.mPieceType == Pieces.PieceType.ArrowBlockFloor)
                                                            {
                                                                dirVec = lastArrowBlockB.mPos - mLastArrowBlock.mPos;
                                                                dirLength = dirVec.Length();
                                                                dirVec.Normalize();

                                                                if (lastPiece != mLastArrowBlock && Vector3.Dot(normal, dirVec) < -0.75f && dirLength < mBoard.mBallRadius * 8.0f)
                                                                {
                                                                    normal = Vector3.Cross(lastArrowBlockB.mRot, lastArrowBlockB.mPos);

                                                                    dirVec = lastPiece.mPos - lastArrowBlockB.mPos;
                                                                    dirLength = dirVec.Length();
                                                                    dirVec.Normalize();

                                                                    if (Vector3.Dot(normal, dirVec) < -0.75f && dirLength < mBoard.mBallRadius * 8.0f)
                                                                    {
                                                                        foundAreaB = true;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if (foundAreaB == false)
                                                        {
                                                            for (int j = 0; j < mBoard.mArbitraryObjects.Count; j++)
                                                            {
                                                                Pieces lastArrowBlockB = mBoard.mArbitraryObjects[j];

                                                                if (lastArrowBlockB.mPieceType == Pieces.PieceType.ArrowBlockFloor)
                                                                {
                                                                    lastArrowBlockB.mCustomPieces[0] = true;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // The history shifts on every new block, valid or
                                                    // not, so the next check is made from the block just
                                                    // entered.
                                                    mLastLastArrowBlock = mLastArrowBlock;
                                                    mLastArrowBlock = lastPiece;
                                                }
                                            }
                                        }
                                    }
                                    else if (lastPiece.mPieceType == Pieces.PieceType.PuzzleSlideBlock)
                                    {
                                        if (mBoard.mCurvedSpheres.IsPointInCollisionList(mPlayerPosition, mPlayerRotation, lastPiece.mLineCollisions) == true)
                                        {
                                            // Remembered so that a hard landing later in this
                                            // update can set this block's first custom slot from 0
                                            // to 1.
                                            lastPlatePiece = lastPiece;
                                        }
                                    }
                                    else if (lastPiece.mPieceType == Pieces.PieceType.FlipPlate)
                                    {
                                        if (mBoard.mCurvedSpheres.IsPointInCollisionList(mPlayerPosition, mPlayerRotation, lastPiece.mLineCollisions) == true)
                                        {
                                            // Remembered so that a landing with impact level over
                                            // 140 starts the flip state.
                                            mFlipPlatePiece = lastPiece;
                                        } 
                                    }
                                    else if (mBoard.mCurvedSpheres.IsPointInCollisionList(mPlayerPosition, mPlayerRotation, lastPiece.mLineCollisions) == true)
                                    {
                                        isFloorOverHole = true;

                                        // A disintegrating floor at exactly 1.0 that the ball is
                                        // standing on is moved just off 1.0. This check waits for
                                        // exactly 1.0, so it happens once.
                                        if (lastPiece.mPieceType == Pieces.PieceType.DisintegrateFloor && (float)lastPiece.mPieceStatus == 1.0f &&
                                            mBallZ - mFloorPosition <= 0.01f)
                                            lastPiece.mPieceStatus -= 0.00001f;
                                    }
                                }
                                else
                                {
                                    if (lastPiece.mPieceType == Pieces.PieceType.PushPuzzleBlock)
                                    {
                                        // A push block within 2.5 board radii that has collision
                                        // lines sets the flag that sends the ball to the death
                                        // check below.
                                        if (((lastPiece).mPos - mPlayerPosition).LengthSquared() <= mBoard.mBallRadius * mBoard.mBallRadius * 2.5f * 2.5f)
                                        {
                                            if (lastPiece.mLineCollisions.Count > 0)
                                                touchedPushBlock = true;
                                        }
                                    }

                                    ProcessPieceCollision(time, ref lastPiece, ref accX, ref accY);

                                    (mBoard.mArbitraryObjects)[i] = lastPiece;
                                }
                            }
                        }
                    }
                    else
                    {
                        float playerTestDistance = mBallRadius * 7.0f * (mBallRadius * 7.0f);

                        for (int i = 0; i < mBoard.mArbitraryObjects.Count; i++)
                        {
                            mCurPieceNo = i;
                            Pieces lastPiece = mBoard.mArbitraryObjects[i];

                            if (lastPiece.mPlaceInfoData.mRotation == false)
                            {
                                if (((lastPiece).mPos - mPlayerPosition).LengthSquared() >= playerTestDistance)
                                    continue;
                            }
                            
                            if (Math.Abs((lastPiece).mHeight + (lastPiece).mRayCastHeight - mFloorPosition) < 0.1f)
                            {
                                // Non-player balls can trigger red or green toggles. They must be
                                // within 1.25 radii and not sunk more than a radius. The callback
                                // gets collision type None.
                                if (lastPiece.mPieceType == Pieces.PieceType.MPToggleRed ||
                                    lastPiece.mPieceType == Pieces.PieceType.MPToggleGreen)
                                {
                                    if (((lastPiece).mPos - mPlayerPosition).LengthSquared() < mBallRadius * 1.25f * mBallRadius * 1.25f &&
                                        mBallZ > -mBallRadius)
                                    {
                                        float collisionResult;

                                        lastPiece.PieceCollisionCallback(this, time, 0.0f, out collisionResult, Pieces.CollisionType.None);
                                    }
                                }

                                if(lastPiece.mPieceType == Pieces.PieceType.PinballBouncer ||
                                    lastPiece.mPieceType == Pieces.PieceType.SpeedUpBlock || 
                                    lastPiece.mPieceType == Pieces.PieceType.Enemy_Spike ||
                                    lastPiece.mPieceType == Pieces.PieceType.TogglePlateGreen ||
                                    lastPiece.mPieceType == Pieces.PieceType.BarrelExplode ||
                                    lastPiece.mPieceType == Pieces.PieceType.SuperBreakBlock ||
                                    lastPiece.mPieceType == Pieces.PieceType.PlatformMedium ||
                                    lastPiece.mPieceType == Pieces.PieceType.PlatformLarge ||
                                    lastPiece.mPieceType == Pieces.PieceType.TogglePlateRed)
                                {
                                    if (lastPiece.mHeight < 0.1f)
                                    {
                                        // Only these piece types, and only at height under 0.1,
                                        // collide with non-player balls. BigBallSpawner balls are
                                        // not affected by speed-up blocks.
                                        if (mBallPieceType != Pieces.PieceType.BigBallSpawner || lastPiece.mPieceType != Pieces.PieceType.SpeedUpBlock)
                                        {
                                            ProcessPieceCollision(time, ref lastPiece, ref accX, ref accY);
                                            (mBoard.mArbitraryObjects)[i] = lastPiece;
                                        }

                                        if ((lastPiece.mPieceType == Pieces.PieceType.PlatformMedium ||
                                             lastPiece.mPieceType == Pieces.PieceType.PlatformLarge))
                                        {
                                            if (mBoard.mCurvedSpheres.IsPointInCollisionList(mPlayerPosition, mPlayerRotation, lastPiece.mLineCollisions) == true)
                                            {
                                                isFloorOverHole = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    mCurCollisionType = 2;
                    mRotateCollision = true;
                    bool platformDetected = false;
                    bool rotationDetected = false;

                    float platformPower = 0.0f;
                    Vector3 lastPlatformCenter = new Vector3(0.0f, 0.0f, 0.0f);

                    foreach (GameBoard.RotationList rotationList in mBoard.mRotationalWallCollisionList)
                    {
                        // Finds the rotating floor under the ball, and the last match wins. Its
                        // speed is divided by the radius relative to 0.02, so larger balls get a
                        // proportionally smaller value.
                        mRotateCenterPoint = rotationList.mCenterPoint;
                        mRotateSpeed = rotationList.mSpeed / (mBallRadius / 0.02f);

                        if (rotationList.mPieceType == Pieces.PieceType.FloorRotate)
                        {
                            if (mBoard.mCurvedSpheres.IsPointInList(mPlayerPosition, mPlayerRotation, rotationList.mCurvedLineList) == true)
                            {
                                platformDetected = true;
                                platformPower = rotationList.mSpeed / (mBallRadius / 0.02f);
                                lastPlatformCenter = rotationList.mCenterPoint;
                            }
                        }
                    }

                    if (platformDetected == true)
                    {
                        Vector3 directionXZ2 = mPlayerPosition - lastPlatformCenter;

                        // The circumference term divides out, leaving divisor × power × distance
                        // from the centre. For example, distance 0.1 and power 2 give 0.2 ×
                        // divisor. The tangent direction is then split onto the rotation and up
                        // axes as carried motion.
                        float result2 = mBallDivisor * platformPower * (2.0f * directionXZ2.Length() * (float)Math.PI) / (2.0f * (float)Math.PI);
                        directionXZ2.Normalize();

                        directionXZ2 = Vector3.Cross(directionXZ2, mPlayerPosition);
                        float valX = Vector3.Dot(mPlayerRotation, directionXZ2) * result2;
                        float valY = Vector3.Dot(GetUpVector(), directionXZ2) * result2;

                        moveAddX += valX;
                        moveAddY += valY;

                        isFloorOverHole = true;
                    }

                    rotationDetected = platformDetected || rotationDetected;

                    // Every rotating wall line is tested with immediate squish on and this list's
                    // rotation centre and speed set. A zero-speed list uses half the board's
                    // activated rotation speed. Lines with collision type None are skipped.
                    mImmediateSquish = true;

                    foreach (GameBoard.RotationList rotationList in mBoard.mRotationalWallCollisionList)
                    {
                        mRotateCenterPoint = rotationList.mCenterPoint;
                        mRotateSpeed = rotationList.mSpeed / (mBallRadius / 0.02f);
                        if (rotationList.mSpeed == 0.0f)
                            mRotateSpeed = mBoard.mActivatedRotationSpeed * 0.5f / (mBallRadius / 0.02f);

                        foreach (CurvedSpheres.CurvedLine curveLine in rotationList.mCurvedLineList)
                        {
                            List<Pieces.LineCollision> collisionList = curveLine.mCollisionList;
                            for (int i = 0; i < collisionList.Count; i++)
                            {
                                Pieces.LineCollision coll = collisionList[i];
                                if (coll.pieceInfo.mCollisionType != Pieces.CollisionType.None)
                                {
                                    ProcessLineCollision(coll, time, ref newPiece, ref accX, ref accY, coll.pieceInfo);
                                }
                            }
                        }
                    }

                    mImmediateSquish = false;

                    mRotateCollision = false;
                    // Moving-floor platforms mark themselves as stepped on. Their velocity, scaled
                    // by the divisor, is subtracted from the carried motion. The sign is the
                    // opposite of the rotating platform's.
                    mMovingWallCollision = true;

                    platformDetected = false;
                    foreach (GameBoard.MoveWallList wallList in mBoard.mMoveWallCollisionList)
                    {
                        if (wallList.mPieceInfo.mType == Pieces.PieceType.FloorMove &&
                            mBoard.mCurvedSpheres.IsPointInList(mPlayerPosition, mPlayerRotation, wallList) == true)
                        {
                            platformDetected = true;
                            wallList.mSteppedOn = true;
                            mWallVelocity = wallList.mVelocity * mBallDivisor;
                        }
                    }

                    if (platformDetected == true)
                    {
                        float valX = Vector3.Dot(mPlayerRotation, mWallVelocity);
                        float valY = Vector3.Dot(GetUpVector(), mWallVelocity);

                        moveAddX -= valX;
                        moveAddY -= valY;

                        isFloorOverHole = true;
                    }

                    rotationDetected = platformDetected || rotationDetected;

                    // When the ball is on neither kind of platform, carried velocity is dropped
                    // right away.
                    if (rotationDetected == false)
                    {
                        mBallVXAdd = 0;
                        mBallVYAdd = 0;
                    }

                    // Each moving wall's vertex pairs are tested as line collisions through the
                    // one shared `mTempCollision`. `mWallVelocity` is set to that wall's velocity
                    // and cleared after the loop.
                    mImmediateSquish = true;
                    foreach (GameBoard.MoveWallList wallList in mBoard.mMoveWallCollisionList)
                    {
                        mWallVelocity = wallList.mVelocity * mBallDivisor;

                        mTempCollision.pieceInfo = wallList.mPieceInfo;

                        foreach (GameBoard.MoveVertexData vertexData in wallList.mVertexData)
                        {
                            mTempCollision.mPos = vertexData.mPosition1;
                            mTempCollision.mPos2 = vertexData.mPosition2;

                            ProcessLineCollision(mTempCollision, time, ref newPiece, ref accX, ref accY, mTempCollision.pieceInfo);
                        }
                    }

                    mWallVelocity = Vector3.Zero;
                    mImmediateSquish = false;

                    mMovingWallCollision = false;
                }

                // Any floor-over-hole piece or platform found this frame overrides a hole, so the
                // ball does not fall through.
                if (isFloorOverHole == true)
                    mBallInHole = false;

                // Resolves stored contact points. A contact deeper than 0.999 radius pushes the
                // position so the contact sits at exactly 0.999 radius. A contact just inside the
                // radius moves the position to the contact minus the stored normals times the
                // radius. Both results are kept on the unit sphere.
                for (int i = 0; i < mNumCollisions; i++)
                {
                    float epsilon = 0.999f;
                    if ((mNumCollsionStores[i].mCollisionPos - mPlayerPosition).LengthSquared() <
                        mBallRadius * mBallRadius * epsilon * epsilon)
                    {
                        Vector3 direction = (mNumCollsionStores[i].mCollisionPos - mPlayerPosition);
                        direction.Normalize();
                        direction = direction * mBallRadius * epsilon;
                        
                        mPlayerPosition = (mNumCollsionStores[i].mCollisionPos) - direction;

                        mPlayerPosition.Normalize();
                    }
                    else if ((mNumCollsionStores[i].mCollisionPos - mPlayerPosition).LengthSquared() <
                        mBallRadius * mBallRadius)
                    {
                        Vector3 pos = mNumCollsionStores[i].mCollisionPos - mNumCollsionStores[i].mNormX * mPlayerRotation * mBallRadius - mNumCollsionStores[i].mNormY * GetUpVector() * mBallRadius;
                        pos.Normalize();

                        Vector3 checkVerticalHeight = pos - mPlayerPosition;

                        mPlayerPosition += checkVerticalHeight;
                    }
                }

                if (mBallInHole == true)
                {
                    // Near a hole's rim (overlap under half the radius), the landing height dips
                    // by the same sine rule as steps, and the ball is pushed along the hole
                    // vector. For example, an overlap of 0.25 radius dips by about 0.383 radius
                    // with power 12.5. Deeper in, the landing target drops to (fall length + 2)
                    // radii below zero, so the ball falls.
                    if (mHoleCollisionRadius < mBallRadius / 2.0f)
                    {
                        lastPosZ = -(float)(Math.Sin((Math.PI/2.0) * mHoleCollisionRadius / mBallRadius)) * mBallRadius + mFloorPosition;
                        float collisionPower = (mHoleCollisionRadius / mBallRadius) * 50.0f;
                        accX += mHoleCollisionVector.X * collisionPower;
                        accY += mHoleCollisionVector.Y * collisionPower;
                    }
                    else
                    {
                        lastPosZ = -(mBoard.mLevelInfo.mFallLengthScale + 2.0f) * mBallRadius;
                    }
                }

                // A ball already far below its floor keeps falling even outside a hole.
                if (mBallZ < mFloorPosition - mBoard.mBallRadius * kPlayerHurtTime)
                {
                    lastPosZ = -(mBoard.mLevelInfo.mFallLengthScale + 2.0f) * mBallRadius;
                }

                // The speed-up drains at 75 per second and pushes at 600 per second along its
                // direction. The direction is taken from the current velocity only after the
                // amount drops below 100 and only while the ball moves. Starting from 150, the
                // effect lasts 2 s.
                if (mSpeedUpActivated == true)
                {
                    float addMod = time * 75.0f;
                    mSpeedUpAmount -= addMod;
                    if (mSpeedUpAmount < 100.0f)
                    {
                        float curspeed = (float)Math.Sqrt(mBallVX * mBallVX + mBallVY * mBallVY);
                        if (curspeed > 0.0f)
                        {
                            mSpeedUpXVel = mBallVX / curspeed;
                            mSpeedUpYVel = mBallVY / curspeed;
                        }
                    }
                    mBallVX += mSpeedUpXVel * addMod * 8.0f;
                    mBallVY += mSpeedUpYVel * addMod * 8.0f;

                    if (mSpeedUpAmount < 0)
                        mSpeedUpActivated = false;
                }

                // A second cap after collisions and speed-ups, using this frame's fresh slippery
                // flag.
                maxSpeed = maxPlayerVel;
                if (mIsPlayer == false)
                    maxSpeed = maxEnemyVel;
                else if (mBallInSlipperySection == true)
                    maxSpeed = maxPlayerIceVel;

                lengthSpeed = (float)Math.Sqrt(mBallVX * mBallVX + mBallVY * mBallVY);
                if (lengthSpeed > maxSpeed)
                {
                    mBallVX = (maxSpeed * mBallVX) / lengthSpeed;
                    mBallVY = (maxSpeed * mBallVY) / lengthSpeed;
                }

                // The frame's displacement is rebuilt from zero below.
                mBallX = 0.0f;
                mBallY = 0.0f;

                if (mBallInSlipperySection == false)
                {
                    mBallVX += (accX) * time;
                    mBallVY += (accY) * time;
                }
                else
                {
                    // On slippery floor the input drive is ignored. Below speed 10 the ball is
                    // pushed along its current direction at 5 per second, or 3 for spiked enemies.
                    // A ball at rest is sent along +Y.
                    if ((float)Math.Sqrt(mBallVX * mBallVX + mBallVY * mBallVY) < 10.0f)
                    {
                        Vector2 addVector = new Vector2(mBallVX, mBallVY);

                        if (addVector.LengthSquared() == 0.0f)
                            addVector.Y = 0.1f;
                        
                        addVector.Normalize();

                        // Actual speed
                        if (mEnemyBallSpike == true)
                        {
                            mBallVX += addVector.X * time * 3.0f;
                            mBallVY += addVector.Y * time * 3.0f;
                        }
                        else
                        {
                            mBallVX += addVector.X * time * 5.0f;
                            mBallVY += addVector.Y * time * 5.0f;
                        }
                    }

                    mSlipperyBallVX = mBallVX;
                    mSlipperyBallVY = mBallVY;
                }

                // Displacement is v·t + ½·a·t², scaled by radius/0.02. At radius 0.02 the factor
                // is 1, and at 0.01 the ball moves half as far.
                mBallX += ((mBallVX * time) + 0.5f * accX * time * time) * (mBallRadius / 0.02f);
                mBallY += ((mBallVY * time) + 0.5f * accY * time * time) * (mBallRadius / 0.02f);

                // The platform part of the displacement, removed from the non-player roll below so
                // carried motion does not spin the ball.
                float velMoveX = mBallVXAdd * time * (mBallRadius / 0.02f);
                float velMoveY = mBallVYAdd * time * (mBallRadius / 0.02f);

                // The displacement is applied by turning the position about the rotation axis and
                // then about the up axis, each by the displacement divided by the divisor. The
                // result is renormalised onto the unit sphere.
                mPlayerPosition = RotateAroundVector(mPlayerPosition, mPlayerRotation, mBallY / mBallDivisor);
                NaNCheck(6);
                mPlayerPosition = RotateAroundVector(mPlayerPosition, GetUpVector(), -mBallX / mBallDivisor);
                NaNCheck(7);
                mPlayerPosition.Normalize();
                NaNCheck(8);

                CorrectRotationVector();
                NaNCheck(9);
                // The camera vector is the rotation vector turned by the camera angle about the
                // position axis.
                mPlayerCameraRotation = RotateAroundVector(mPlayerRotation, mPlayerPosition, mCameraRotate);
                NaNCheck(10);
                mPlayerCameraRotation.Normalize();
                NaNCheck(11);

                if (mIsPlayer == true)
                {
                    mBlinkTimer -= time;
                    // Picks the next blink 3 s plus a random share of up to 39 divided by
                    // maxPlayerIceVel.
                    if (mBlinkTimer < 0.0f)
                        mBlinkTimer = 3.0f + ParticleSystem.sRandom.Next(40) / maxPlayerIceVel;

                    // Always rotate around ball
                    if (mBallInSlipperySection == false)
                    {
                        // Rolls the player mesh about its X axis by its own velocity measured
                        // along the face direction, at 0.8 per unit.
                        Vector3 rotInput = mPlayerRotation * (mBallVX - mBallVXAdd) +
                                           GetUpVector() * (mBallVY - mBallVYAdd);

                        mRotationMatrix = mRotationMatrix *
                            Matrix.CreateRotationX(Vector3.Dot(rotInput, mFaceDirection) * time * 0.8f);
                    }
                }
                else
                {
                    // Other balls roll by arc length over radius about both axes, excluding
                    // platform movement, so the surface appears to grip the floor.
                    mRotationMatrix = mRotationMatrix *
                        Matrix.CreateFromAxisAngle(mPlayerRotation, 1.0f / mBallRadius * (mBallY - velMoveY) / (mBallDivisor));

                    mRotationMatrix = mRotationMatrix *
                        Matrix.CreateFromAxisAngle(GetUpVector(), -(1.0f / mBallRadius) * (mBallX - velMoveX) / (mBallDivisor));
                }

                // A displacement under a tenth of the radius on both axes counts as standing still
                // for the idle and pose checks.
                float accelFactor = mBallRadius / 10.0f;

                if (mIsPlayer == true)
                {
                    // The upright pose is used when the ball is still on the floor, airborne by
                    // more than a quarter board radius, on slippery floor, rising from a jump, or
                    // early in a burn, and fire is off. Otherwise it rolls.
                    if (((Math.Abs(mBallY) < accelFactor && Math.Abs(mBallX) < accelFactor &&
                          Math.Abs(mBallZ - mFloorPosition) < 0.001f) ||
                         Math.Abs(mBallZ - mFloorPosition) > mBoard.mBallRadius * 0.25f ||
                         mBallInSlipperySection == true || mJumpVel >= 0.5f ||
                         (mBurnValue > 0.0f && mBurnValue < 0.25f)) &&
                        mFireEnabled == false)
                    {
                        // The starting orientation is captured only while the transition is at 0,
                        // so the blend always starts from the rolling pose.
                        if (mBallAnimTransition == 0.0f)
                            mOriginRotationMatrix = mRotationMatrix;

                        if (Math.Abs(mBallZ - mFloorPosition) > mBoard.mBallRadius * 0.25f || mJumpVel >= 0.5f)
                            mBallAnimation = BallAnimation.Jump;
                        else if (mBallAnimation == BallAnimation.Jump)
                            mBallAnimation = BallAnimation.None;

                        float lastAnimTransition = mBallAnimTransition;
                        mBallAnimTransition = Math.Min(1.0f, mBallAnimTransition + time * 4.0f);

                        if(mBallAnimation == BallAnimation.None)
                        {
                            // Each ear sound plays on the single frame the transition crosses 0.1
                            // or 0.9, and only with no other animation requested.
                            if (lastAnimTransition < 0.1f && mBallAnimTransition >= 0.1f)
                                PlaySoundPanned(AudioManager.SoundName.EarsFlap);
                            if (lastAnimTransition < 0.9f && mBallAnimTransition >= 0.9f)
                                PlaySoundPanned(AudioManager.SoundName.EarsPopOut);
                        }

                        // An angle of zero makes this the identity, so the pose blends from the
                        // rolled orientation to upright. Doubling the transition finishes the
                        // blend at 0.5, which is 0.125 s at 4 per second.
                        Matrix moveTransitionMatrix = Matrix.CreateFromAxisAngle(mPlayerPosition, 0.0f);

                        float smoothTransition = mBoard.mGame.GetSmoothTransition(Math.Min(1.0f, mBallAnimTransition * 2.0f));
                        mRotationMatrix = InterpolateMatrix(mOriginRotationMatrix, moveTransitionMatrix,
                                                            smoothTransition);

                        if (Math.Abs(mBallY) < accelFactor && Math.Abs(mBallX) < accelFactor &&
                            Math.Abs(mBallZ - mFloorPosition) < 0.001f)
                            mAnimIdleTimer += time;
                        else
                            mAnimIdleTimer = 0.0f;
                    }
                    else
                    {
                        // Rolling cancels the jump animation and fades the upright pose at 4 per
                        // second. The origin orientation follows the mesh while the fade lasts.
                        if (mBallAnimation == BallAnimation.Jump)
                            mBallAnimation = BallAnimation.None;

                        mBallAnimTransition = Math.Max(0.0f, mBallAnimTransition - time * 4.0f);
                        mAnimIdleTimer = 0.0f;

                        if (mBallAnimTransition > 0.0f)
                            mOriginRotationMatrix = mRotationMatrix;

                        // Blink!
                        if (mIsPlayer == true && (mBoard.mGame).mPlayerBlinkLeft[mPlayerNo] < 2.0f)
                            (mBoard.mGame).mPlayerBlinkLeft[mPlayerNo] = 3.0f + (float)mBoard.mGame.mGenericRandom.NextDouble();
                    }
                }

                // An idle choice is made only in the Normal state after at least 7 seconds of
                // idling.
                if(mIsPlayer == true && mAnimIdleTimer >= 7.0f && mState == BallState.Normal)
                {
                    // The random index is drawn from the range 0..kNumCollisionStores-1. Values 0
                    // to 2 wiggle the ears, 3 rotates them with a longer cooldown, and any other
                    // value retries half a second later.
                    int idleRandom = mBoard.mParticleRandom.Next(kNumCollisionStores);
                    switch (idleRandom)
                    {
                        case 0:
                        case 1:
                        case 2:
                            mBallAnimation = BallAnimation.EarsWiggle;
                            mAnimIdleTimer = 0.0f;
                            break;
                        case 3:
                            mBallAnimation = BallAnimation.EarRotation;
                            // Starting at -3 means the next choice comes after 10 seconds of
                            // idling, against 7 after a wiggle.
                            mAnimIdleTimer = -3.0f;
                            break;
                        default:
                            mAnimIdleTimer -= 0.5f;
                            break;
                    }
                }

                // Carried platform velocity is updated only while the ball is at or below its
                // landing height. An airborne ball keeps whatever value was left earlier in this
                // update.
                if (mBallZ <= lastPosZ)
                {
                    mBallVXAdd = moveAddX;
                    mBallVYAdd = moveAddY;
                }

                bool doJump = false;
                // Jumping is blocked only inside a real hole with no floor over it and an overlap
                // of 0.9 radius or more.
                if (mBallInHole == false || isFloorOverHole == true || mHoleCollisionRadius < mBallRadius * 0.9f)
                {
                    doJump = true;
                }

                if(mIsPlayer == true)
                {
                    // The caution face shows whenever the ball could not start a jump this frame.
                    if (mBallZ - mFloorPosition < 0.001f && mJumpHeld == false && doJump != false)
                    {
                        (mBoard.mGame).mPlayerFaceCaution[mPlayerNo] = false;
                    }
                    else
                        (mBoard.mGame).mPlayerFaceCaution[mPlayerNo] = true;
                }

                // A jump needs a fresh A press (`mJumpHeld` clears on release), a grounded ball
                // and permission. At radius 0.02 on the base floor, the start speed 0.44 against
                // gravity 1.5 peaks after about 0.29 s, at about 0.065, roughly three radii.
                // Horizontal speed drops to 66%.
                if (moveJump == true && mBallZ - mFloorPosition < 0.001f && mJumpHeld == false && doJump != false)
                {
                    if(mBoard.mTutorialOn == true && mBoard.mTutorialNum == 3)
                        mBoard.mTutorialOn = false;

                    mJumpVel = 22.0f * mBallRadius * (1.0f + mFloorPosition);
                    mJumpHeld = true;
                    mBallVX *= 0.66f;
                    mBallVY *= 0.66f;

                    AudioManager.SoundInstance jumpCue = (mBoard.mGame).mAudioManager.SetupSound(AudioManager.SoundName.Jump,
                                                      mPlayerPosition * mBoard.mScale * (1.0f + mFloorPosition) + mBoard.mCenterPos,
                                                      mPlayerPosition, mPlayerRotation, GetAudioDirection());
                    (mBoard.mGame).mAudioManager.Play(jumpCue);
                }
                else if (moveJump == false)
                    mJumpHeld = false;

                // Gravity

                float fallEffect = -75.0f * mBallRadius * (1.0f + mFloorPosition);
                // Gravity scales with radius and floor height the same way the jump does.
                // Exploding balls fall at a third of it.
                if (mState == BallState.BoomExploding)
                    fallEffect /= 3.0f;

                mJumpVel += fallEffect * time;

                float lastBallZ = mBallZ;
                mBallZ += mJumpVel * time + 0.5f * fallEffect * time * time;

                float fallnessCutOff = mFloorPosition - mBallRadius * kPlayerHurtTime;

                // Plays once, on the frame the ball first drops past the cutoff.
                if (mIsPlayer == true && mBallZ < fallnessCutOff && lastBallZ >= fallnessCutOff &&
                    mBallZ >= lastPosZ) // not falling in hole
                    PlaySoundPanned(AudioManager.SoundName.Falling);

                // Rising builds squish to 1 at 5 per second. After landing it decays at 3 per
                // second with a cosine wobble, value t·cos((1−t)·10). For example, t = 0.5 gives
                // about 0.14.
                mBallZSquish = 0;
                if (mBallZ > lastPosZ)
                {
                    mBallZSquishTimer = Math.Min(1.0f, mBallZSquishTimer + time * 5.0f);
                    mBallZSquish = mBallZSquishTimer;
                }
                else
                {
                    mBallZSquishTimer = Math.Max(0.0f, mBallZSquishTimer - time * 3.0f);
                    if (mBallZSquishTimer > 0.0f)
                    {
                        mBallZSquish = mBallZSquishTimer * (float)Math.Cos((1.0f - mBallZSquishTimer) * 10.0f);
                    }
                }

                float fallness = mBoard.mLevelInfo.mFallLengthScale;
                // Death needs a fall below fall length radii, or a wall squish under 0.35 radius,
                // without the avoid flag; a touched push block always counts. It also needs one
                // of: more than 5 radii down, the squish-dead flag, the push block, a recent wall
                // touch or the squish. With a fall length of 3, a ball at -4 radii is not killed
                // until it passes -5.
                if (((mBallZ <= -mBallRadius * fallness || mMinCollisionRadius < mBallRadius * 0.35f && mEnableWallSquish) &&
                    mAvoidDeath == false) || touchedPushBlock == true)
                {
                    bool smackedAgainstWall = mBallZ <= -mBallRadius * 5.0f || mSquishDead ||
                                              touchedPushBlock == true ||
                                              mWallTouched > 0.0f ||
                                              mMinCollisionRadius < mBallRadius * 0.35f;

                    if (smackedAgainstWall == true)
                    {
                        mSpeedUpActivated = false;

                        mBallVX = 0;
                        mBallVY = 0;
                        mBallVXAdd = 0;
                        mBallVYAdd = 0;

                        // A non-player is simply marked dead. A player loses lives, stops
                        // rumbling, and goes to FallWaitRestart after a fall or to Restart after a
                        // squish. Either way the no-hit bonus is lost and the current position
                        // becomes the restart transition's origin.
                        if (mIsPlayer == false)
                        {
                            mState = BallState.Dead;
                        }
                        else
                        {
                            GamePad.SetVibration((PlayerIndex)mPlayerNo, 0.0f, 0.0f);
                            mBoard.PlayerLivesDecrease(mPlayerNo, 2);
                            if (mBallZ <= -mBallRadius * fallness)
                            {
                                mState = BallState.FallWaitRestart;

                                // Falls show the hurt effect, or a splash and swimming sound on
                                // levels with water.
                                if (mBoard.mLevelInfo.mWaterSplash == false)
                                {
                                    mBoard.mGame.mPlayerHurtEffect[mPlayerNo] = 1.0f;
                                }
                                else
                                {
                                    (mBoard.mGame).mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Splash,
                                    mPlayerPosition * (1.0f + mBallZ), mPlayerRotation,
                                    mBallRadius, mBoard.mCenterPos, mBoard.mScale,
                                    0, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                                    PlaySoundPanned(AudioManager.SoundName.GoneSwimming);
                                }
                            }
                            else
                            {
                                mState = BallState.Restart;
                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                                    mPlayerPosition * (1.0f + mFloorPosition + mBallZ), mPlayerRotation,
                                    mBoard.mBallRadius,
                                    mBoard.mCenterPos, mBoard.mScale, 0, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                (mBoard.mGame).mPlayerHurtEffect[mPlayerNo] = 1.0f;
                            }

                            mBoard.mGame.mStatNoHitBonus = false;

                            mPlayerOrigin = mPlayerPosition;
                            mTransitionValue = 0;
                        }
                    }
                }

                bool limitJump = false;

                if (mBallZ <= lastPosZ)
                {
                    // Player impacts need a vertical speed of at least 0.27. Level is 350·|v|,
                    // clamped to 0..1000. The minimum gives 94.5, and a jump from flat ground
                    // landing at about 0.44 gives 154, enough for the flip-plate threshold of 140.
                    // Hit rumble is the level over 1000.
                    if (Math.Abs(mJumpVel) >= 0.27f && mIsPlayer)
                    {
                        float soundLevel = Math.Abs(mJumpVel) * 350.0f;
                        soundLevel = Math.Min(1000.0f, soundLevel);
                        soundLevel = Math.Max(0.0f, soundLevel);

                        if (soundLevel > 0.0f)
                        {
                            AudioManager.SoundInstance impactCue = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.Impact_Dirt,
                                mPlayerPosition * mBoard.mScale * (1.0f + mFloorPosition) + mBoard.mCenterPos,
                                mPlayerPosition, mPlayerRotation, GetAudioDirection());
                            mBoard.mGame.mAudioManager.SetIntensity(impactCue, soundLevel);
                            mBoard.mGame.mAudioManager.Play(impactCue);

                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                                                               mPlayerPosition * (1.0f + mFloorPosition),
                                                               mPlayerRotation,
                                                               mBoard.mBallRadius * 0.5f,
                                                               mBoard.mCenterPos, mBoard.mScale,
                                                               2,
                                                               null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                            mBallHitRumble = soundLevel / 1000.0f;

                            // A hard landing on a slide block sets its first custom slot to 1, but
                            // only when it is still 0.
                            if (lastPlatePiece != null && (float)lastPlatePiece.mCustomPieces[0] == 0.0f)
                            {
                                lastPlatePiece.mCustomPieces[0] = 1.0f;
                            }

                            if (mFlipPlatePiece != null && soundLevel > 140.0f)
                            {
                                mState = BallState.FlipStartState;
                                mTransitionValue = 0.0f;
                            }
                        }
                    }

                    // Landing snaps to the landing height and stops vertical motion.
                    mBallZ = lastPosZ;
                     mJumpVel = 0;
                }
                else
                {
                    // More than half a radius above the landing height, rolling audio is silenced
                    // below.
                    if (mBallZ > lastPosZ + mBallRadius / 2.0f)
                        limitJump = true;
                }

                if (mIsPlayer == true)
                {
                    // The player leaves a snow trail of three particles each time it moves more
                    // than half a board radius from the last drop. Two side marks are offset by a
                    // quarter radius at 0.6 radius height, and a centre mark sits at 0.2 radius
                    // height. The trail stops while on slippery floor or in the air.
                    if(mSnowTrailEnabled == true && mInvalidateSnowParticles == false &&
                       mBallInSlipperySection == false && mBallZ < lastPosZ + mBallRadius / 2.0f)
                    {
                        if ((mSnowPlayerPosition - mPlayerPosition).LengthSquared() > mBoard.mBallRadius * mBoard.mBallRadius * 0.5f * 0.5f)
                        {
                            Vector3 sideVector = Vector3.Cross(mPlayerPosition, mPlayerRotation);
                            float sizeVector = mBoard.mBallRadius * 0.25f;

                            (mBoard.mRenderPieceSystem).AddTrailParticle(mPlayerNo, GetCalculatedPosition() + mPlayerPosition * mBoard.mBallRadius * 0.6f + sideVector * sizeVector + mPlayerRotation * sizeVector,
                                           sideVector, mPlayerRotation, mBoard.mBallRadius, new Color(0.05f, 0.05f, 0.05f, 0.01f));
                            (mBoard.mRenderPieceSystem).AddTrailParticle(mPlayerNo, GetCalculatedPosition() + mPlayerPosition * mBoard.mBallRadius * 0.2f - sideVector * 0.0f - mPlayerRotation * 0.0f,
                                           sideVector, mPlayerRotation, mBoard.mBallRadius, new Color(0.0f, 0.0f, 0.03f, 0.2f));
                            (mBoard.mRenderPieceSystem).AddTrailParticle(mPlayerNo, GetCalculatedPosition() + mPlayerPosition * mBoard.mBallRadius * 0.6f - sideVector * sizeVector - mPlayerRotation * sizeVector,
                                           sideVector, mPlayerRotation, mBoard.mBallRadius, new Color(0.05f, 0.05f, 0.05f, 0.01f));

                            mSnowPlayerPosition = mPlayerPosition;
                        }
                    }

                    // Rolling audio speed follows the ball's own speed from before collisions,
                    // except when high in the air.
                    if (limitJump == true)
                        SetBallAudioAndRumbleSpeed(0.0f);
                    else
                        SetBallAudioAndRumbleSpeed((mBoard.mGame).mAudioManager.GetBallVelocity(lastBallSpeed));

                    // The hyper-speed morph gets a first step argument of 2000 per second while
                    // below 1000 and 1000 per second otherwise.
                    if (mHyperSpeedMorph < 1000.0f)
                        (mBoard.mGame).TimeValueInterpolation(ref mHyperSpeedMorph, (mBoard.mGame).mAudioManager.GetBallVelocity(lastBallSpeed), time * 2000.0f, time * 1000.0f);
                    else
                        (mBoard.mGame).TimeValueInterpolation(ref mHyperSpeedMorph, (mBoard.mGame).mAudioManager.GetBallVelocity(lastBallSpeed), time * 1000.0f, time * 1000.0f);

                    (mBoard.mGame).TimeValueInterpolation(ref mBallSpeedMorph, (mBoard.mGame).mAudioManager.GetBallVelocity(lastBallSpeed), time * 2000.0f, time * 2000.0f);
                    (mBoard.mGame).mAudioManager.SetLocal(mBallHyperSpeedCue, "Ball_Speed", (float)mHyperSpeedMorph);

                    // While hyper speed is suppressed its cue is muted. A morph of 800 or more
                    // keeps the suppression running for at least another half second.
                    if (mNoHyperSpeed > 0.0f)
                    {
                        if (mHyperSpeedMorph >= 800.0f)
                            mNoHyperSpeed = Math.Max(mNoHyperSpeed, 0.5f);

                        (mBoard.mGame).mAudioManager.SetLocal(mBallHyperSpeedCue, "Ball_Speed", 0.0f);
                    }

                    if (limitJump == true)
                        mBoard.mGame.mAudioManager.SetLocal(mBallRollCue, "Ball_Speed", 0.0f);
                    else
                        mBoard.mGame.mAudioManager.SetLocal(mBallRollCue, "Ball_Speed", (float)mBallSpeedMorph);
                }

                // Pulls last one frame, so whatever sets them must do so again before each update.
                mAccPullX = 0.0f;
                mAccPullY = 0.0f;
            }
        }
    }
}
