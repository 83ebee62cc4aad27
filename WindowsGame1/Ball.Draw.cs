/*
 * Draws one ball for the current frame, whether it is a player character, an enemy follower, a
 * spike, a boss ball or a generic enemy ball. During the first 0.25 of an explosion's bomb timer
 * it also applies the blast, destroying or scoring nearby crazy balls and board pieces. The method
 * first decides whether the ball is visible and whether it flashes, doing so through the shared
 * art manager's alpha and an overbright flag. It then builds a world matrix from the ball's
 * position, face direction and board scale, and draws the model that matches the ball's kind. The
 * static DeferredRender.mDrawState is switched for the duration of the draw and set back to Normal
 * on exit.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace WindowsGame1
{
    #region Ball
    public partial class Ball
    {
#region Drawing
        /// <summary>
        /// Renders this ball and, as side effects, advances the shared flash counter
        /// mPlayerHurtToggle, sets mBombRadius, destroys balls, changes pieces and adds score. The
        /// render argument is used only for the editor circle at the end.
        /// </summary>
        public void DrawBall(int playerNo, Render render, int ballIdx)
        {
            // Hidden states bail out before any draw state or alpha has been changed, so nothing
            // needs restoring on this path.
            if (mState == BallState.Restart ||
                mState == BallState.Dead ||
                mState == BallState.FallWaitRestart ||
                !mEnabled)
                return;

            if( mIsPlayer)
            {
                playerNo = mPlayerNo;
            }

            // Hurt flicker: the counter cycles 0,1,2 on each call and the ball is skipped on 2, so
            // it shows two frames out of three. A ticking bomb is excluded because it reads
            // mPlayerHurt below to choose its own flash rate.
            if (mPlayerHurt > 0.0f && mState != BallState.BombTicker)
            {
                mPlayerHurtToggle = (mPlayerHurtToggle + 1) % 3;
                if (mPlayerHurtToggle >= 2)
                    return;
            }

            Vector3 centerPos = mBoard.mCenterPos;
            bool setOverbright = false;
            // The current alpha is captured here so that the overbright multiplications below can
            // be undone when the method exits normally.
            float defaultAlpha = mBoard.mGame.mArtManager.mAlpha;
            // Grow flash: while the timer is strictly between 0 and 2, the counter runs 0..7 and
            // the values 6 and 7 draw at 12× alpha, which is 2 frames in 8. The same counter is
            // also stepped by the hurt flicker and the bomb flash, so those effects share its
            // phase.
            if (mBallGrowTimer > 0.0f && mBallGrowTimer < 2.0f)
            {
                mPlayerHurtToggle = (mPlayerHurtToggle + 1) % 8;
                if (mPlayerHurtToggle >= 6)
                {
                    setOverbright = true;
                    mBoard.mGame.mArtManager.SetAlpha(defaultAlpha * 12);
                }
            }
            // Bomb ticker flash: when mPlayerHurt is above 1 the counter runs mod 10 and is bright
            // on 5..9, half of a 10-frame cycle. Otherwise it runs mod 4 and is bright on 2 and 3,
            // which blinks faster. Both cases multiply alpha by 5.
            if (mState == BallState.BombTicker)
            {
                if (mPlayerHurt > 1.0f)
                {
                    mPlayerHurtToggle = (mPlayerHurtToggle + 1) % 10;
                    if (mPlayerHurtToggle >= 5)
                    {
                        setOverbright = true;
                        mBoard.mGame.mArtManager.SetAlpha(defaultAlpha * 5);
                    }
                }
                else
                {
                    mPlayerHurtToggle = (mPlayerHurtToggle + 1) % 4;
                    if (mPlayerHurtToggle >= 2)
                    {
                        setOverbright = true;
                        mBoard.mGame.mArtManager.SetAlpha(defaultAlpha * 5);
                    }
                }
            }

            // Selects which deferred world the models below are submitted to, depending on the
            // level's parallel-universe flag.
            DeferredRender.mDrawState = DeferredRender.DrawState.NonParallelWorldOnly;
            if (mBoard.mLevelInfo.mParallelUniverse)
                DeferredRender.mDrawState = DeferredRender.DrawState.ParallelWorldOnly;

            // mBombRadius is cleared on every call, so it is nonzero only while the explosion
            // window below is active.
            mBombRadius = 0;
            if (mState == BallState.BombExploding)
            {
                Vector3 dir = mPlayerPosition;
                dir.Normalize();

                // The blast radius grows linearly from 1× to 7× mBallRadius as the bomb timer goes
                // from 0 to 0.25. For example, at a timer of 0.125 it is (0.5·6+1) = 4× the
                // radius. The blast is re-applied on every frame inside this window.
                if (mBombTimer < 0.25f)
                {
                    float explodeRadius = mBallRadius * ((mBombTimer / 0.25f) * 6.0f + 1.0f);
                    // soundIntensity counts the block and portal hits made this frame, and
                    // soundPos sums their positions so that a single impact sound can be placed at
                    // their average.
                    int soundIntensity = 0;
                    Vector3 soundPos = Vector3.Zero;

                    mBombRadius = explodeRadius;
                    int numBalls = mBoard.mBallSystem.GetNumBalls();
                    for (int i = 0; i < numBalls; i++)
                    {
                        Ball ball = mBoard.GetBallAtIndex(i);
                        // Only crazy balls are affected here, and the index equal to mPlayerNo is
                        // skipped. A ball must be within the current radius and still enabled to
                        // be destroyed.
                        if (i != mPlayerNo && ball.mBallPieceType == Pieces.PieceType.CrazyBall)
                        {
                            // close?
                            if ((mPlayerPosition - ball.mPlayerPosition).Length() < explodeRadius &&
                                ball.mEnabled)
                            {
                                ball.Destroy();

                                // Score for destroyed crazy balls is capped per board by
                                // mRollerJrScoreNo: awards stop once it reaches 5, and nothing
                                // here resets it. Each award is 150 × combo, so a combo of 2.0
                                // gives 300.
                                if (mBoard.mRollerJrScoreNo < 5)
                                {
                                    mBoard.AddScore(ball.GetCalculatedPositionWithZ(), (int)(150 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Medium);
                                    mBoard.mRollerJrScoreNo++;
                                }
                            }
                        }
                    }

                    for (int i = 0; i < mBoard.mArbitraryObjects.Count; i++)
                    {
                        Pieces piece = mBoard.mArbitraryObjects[i];
                        // Blob enemies in range get their collision list replaced with
                        // Pieces.sNewLineCollisions. The Count > 0 test decides whether the same
                        // piece can be hit again on later frames of the window.
                        if (piece.mPieceType == Pieces.PieceType.Enemy_Blob)
                        {
                            // close?
                            if ((mPlayerPosition - piece.mPos).Length() < explodeRadius &&
                                piece.mLineCollisions.Count > 0)
                            {
                                piece.mLineCollisions = Pieces.sNewLineCollisions;
                                piece.PlaySound(AudioManager.SoundName.ParasiteDestroy);
                                // The effect is spawned along the piece's position vector, scaled
                                // by 1 plus the ball radius, the piece height and the raycast
                                // height divided by board scale. Only the raycast term is divided
                                // by scale. Blobs score 100 × combo.
                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                mBoard.AddScore(piece.GetCalcPos(), (int)(100 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Medium);

                            }
                        }

                        // Spikes and rotating spikes in range spawn two particle bursts, play the
                        // break sound from this ball and score 100 × combo. Their collision list
                        // is replaced last, after scoring.
                        if (piece.mPieceType == Pieces.PieceType.Enemy_Spike ||
                            piece.mPieceType == Pieces.PieceType.Enemy_Rotating_Spike)
                        {
                            // close?
                            if ((mPlayerPosition - piece.mPos).Length() < explodeRadius &&
                                piece.mLineCollisions.Count > 0)
                            {
                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 3, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 1.75f, mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                PlaySound(AudioManager.SoundName.Barrel_Break);
                                mBoard.AddScore(piece.GetCalcPos(), (int)(100 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Medium);

                                piece.mLineCollisions = Pieces.sNewLineCollisions;
                            }
                        }
                        // Breakable blocks in range: a Blockade scores 100 × combo at medium size,
                        // and any other match scores 50 × combo at small size, so a combo of 3
                        // gives 150. Every hit adds to the averaged impact sound.
                        if (piece.mPieceType == Pieces.PieceType.SuperBreakBlock ||
                            piece.mPieceType == Pieces.PieceType.Blockade ||
                            piece.mPieceType == Pieces.PieceType.SuperBreakBlock)
                        {
                            // close?
                            if ((mPlayerPosition - piece.mPos).Length() < explodeRadius &&
                                piece.mLineCollisions.Count > 0)
                            {
                                if (piece.mPieceType == Pieces.PieceType.Blockade)
                                {
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 1.75f, mBoard.mCenterPos, mBoard.mScale, 3, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 2.75f, mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                    
                                    mBoard.AddScore(piece.GetCalcPos(), (int)(100 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Medium);
                                }
                                else
                                {
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 1.75f, mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PortalParticles, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 0.75f, mBoard.mCenterPos, mBoard.mScale, 2, piece, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                                    mBoard.AddScore(piece.GetCalcPos(), (int)(50 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Small);
                                }
                                
                                soundPos = soundPos + piece.mPos;
                                piece.mLineCollisions = Pieces.sNewLineCollisions;
                                soundIntensity++;
                            }
                        }
                        // A portal machine counts only while mPieceStatus is 0, and the hit sets
                        // it to 1. It therefore scores 200 × combo once, and no collision-list
                        // check is needed here.
                        if (piece.mPieceType == Pieces.PieceType.PortalMachine &&
                            piece.mPieceStatus == 0)
                        {
                            // close?
                            if ((mPlayerPosition - piece.mPos).Length() < explodeRadius)
                            {
                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 1.75f, mBoard.mCenterPos, mBoard.mScale, 4, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 2.75f, mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                                mBoard.AddScore(piece.GetCalcPos(), (int)(200 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Medium);
                                soundPos = soundPos + piece.mPos;

                                piece.mPieceStatus = 1.0f;
                                soundIntensity++;
                            }
                        }
                    }
                    // One sound covers every block or portal hit in this frame, placed at the mean
                    // position. For example, hits at A and B place it at (A+B)/2 and pass 2 as the
                    // items-hit parameter.
                    if (soundIntensity > 0)
                    {
                        soundPos /= soundIntensity;
                        AudioManager.SoundInstance sound = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.MetalBoxImpact, soundPos, mPlayerRotation, mFloorPosition, 0, mBoard);
                        mBoard.mGame.mAudioManager.SetLocal(sound, "Impact Number of Items Hit", soundIntensity);
                        mBoard.mGame.mAudioManager.SetLocal(sound, "Intensity", 1000);
                        mBoard.mGame.mAudioManager.Play(sound);
                    }
                }

            }

            // A player with no hearts left still applies the bomb logic above but draws nothing.
            // The draw state is reset on this early exit.
            if( mIsPlayer &&
                mBoard.mGame.mPlayerHearts[mPlayerNo] == 0)
            {
                DeferredRender.mDrawState = DeferredRender.DrawState.Normal;
                return;
            }

            // A fire bobble value above 0.95 forces the overbright draw regardless of the flash
            // counters.
            if (mFireBobble > 0.95f)
                setOverbright = true;

            // CreateWorld is given the origin, forward = face direction and up = position vector,
            // so the model stands radially on the sphere. Inverted levels negate the up vector.
            Matrix worldMatrix = Matrix.CreateWorld(new Vector3(0, 0, 0), mFaceDirection, mPlayerPosition);
            if (mBoard.mLevelInfo.mInverted)
            {
                worldMatrix = Matrix.CreateWorld(new Vector3(0, 0, 0), mFaceDirection, -mPlayerPosition);
            }

            // Portal states prepend the teleport scale and matrix. The restart pop-up scales by
            // mTransitionValue and spins about Y by up to 10 radians as the smoothed transition
            // runs, with z squish zeroed.
            switch (mState)
            {
                case BallState.PortalStartState:
                case BallState.PortalInState:
                case BallState.PortalOutState:
                case BallState.PortalEndState:
                    worldMatrix = Matrix.CreateScale(mTeleportScale) * mTeleportMatrix * worldMatrix;
                    break;

                case BallState.RestartPopUp:
                    worldMatrix = Matrix.CreateScale(mTransitionValue) * Matrix.CreateRotationY(mBoard.mGame.GetSmoothTransition(1.0f - mTransitionValue) * 10) * worldMatrix;
                    mBallZSquish = 0.0f;
                    break;
            }

            // Trail shadows scale with the combo: below 2 there are none, at 2 or more there are
            // 2, then 3 at 3, 4 at 4 and 5 at 6. A combo of 5 gives 4. mPlayerShadowMatrix and
            // mNumPlayerShadows are indexed up to 4, so each needs at least five entries.
            int numPlayerShadows = 0;
            if (mIsPlayer)
            {
                if (mBoard.mGame.mComboMultiplier >= 2.0f)
                    numPlayerShadows = 2;
                if (mBoard.mGame.mComboMultiplier >= 3.0f)
                    numPlayerShadows = 3;
                if (mBoard.mGame.mComboMultiplier >= 4.0f)
                    numPlayerShadows = 4;
                if (mBoard.mGame.mComboMultiplier >= 6.0f)
                    numPlayerShadows = 5;
            }

            // display player ball
            float displayRadius = mBallDisplayRadius;
            // The debug flag enlarges the displayed ball tenfold.
            if (Debug.mCharacterBlowUp)
                displayRadius *= 10;

            Matrix worldMatrix2 = Matrix.Identity;
            // Squish_Wait keeps the roll rotation and anchors the ball at half its radius plus
            // mBallZ above the surface.
            if (mState == BallState.Squish_Wait)
            {
                worldMatrix2 = worldMatrix * mRotationMatrix;
                worldMatrix2 = worldMatrix2 * Matrix.CreateScale(displayRadius * mBoard.mScale) * Matrix.CreateTranslation(mBoard.mScale * mPlayerPosition * (1.0f + mBallRadius * 0.5f + mBallZ) + centerPos);
                (mBoard.mGame as MainGame).mArtManager.SetWorld(worldMatrix2);
            }
            else
            {
                // ballAnchorZ is the ball's radial height. On inverted levels it becomes -(r+z)-r,
                // so r = 0.1 and z = 0.02 give 0.12 normally and -0.22 inverted.
                float ballAnchorZ = mBallRadius + mBallZ;
                if (mBoard.mLevelInfo.mInverted)
                    ballAnchorZ = -ballAnchorZ - mBallRadius;
                if (mIsPlayer)
                {
                    Vector3 playerPos = mBoard.mScale * mPlayerPosition * (1.0f + ballAnchorZ) + centerPos;

                    // Growth wobble is derived from the gap between the current and target growth.
                    // A gap of 0.0123 gives 123 % 1000 = 123, then 0.492, then a radius × 1.0369.
                    // The ball is also nudged sideways along cross(face, position) by
                    // sin(gap·300)·0.005.
                    if (mBallGrowthRadius > 1.0f)
                    {
                        int test = (int)(Math.Abs(mBallGrowthRadius - mBallTargetGrowth) * 10000) % 1000;
                        float offsetSquish = test / 250.0f;
                        if (offsetSquish > 1.0f)
                        {
                            offsetSquish = 2.0f - offsetSquish;
                            if (offsetSquish < -1.0f)
                                offsetSquish = -2.0f - offsetSquish;
                        }

                        displayRadius *= 1.0f + offsetSquish * 0.075f;
                        Vector3 offsetPlayerPosition = Vector3.Cross(mFaceDirection, mPlayerPosition);
                        playerPos += offsetPlayerPosition * (float)Math.Sin((mBallGrowthRadius - mBallTargetGrowth) * 300) * 0.005f;
                    }

                    // The burst squish peaks at 0.3 when mFoodCollectedBurst is 0.5, where
                    // sin(π/2) = 1, and is zero at whole numbers.
                    float burstSquish = Math.Abs((float)Math.Sin(mFoodCollectedBurst * Math.PI)) * 0.3f;
                    float animSineSquish = (float)Math.Sin(mSquishyValue) * 0.1f;
                    float animCosSquish = (float)Math.Cos(mSquishyValue * 0.5f) * 0.05f;
                    // On slippery sections the idle squish runs at 1.5× the usual frequencies.
                    if (mBallInSlipperySection)
                    {
                        animSineSquish = (float)Math.Sin(mSquishyValue * 1.5f) * 0.1f;
                        animCosSquish = (float)Math.Cos(mSquishyValue * 0.75f) * 0.05f;
                    }

                    // The idle squish fades out as mBallAnimTransition approaches 1, which hands
                    // off to the animated model below.
                    animSineSquish *= (1.0f - mBallAnimTransition);
                    animCosSquish *= (1.0f - mBallAnimTransition);
                    // squishHeight goes from 1.0 when mSquishyScale is 0 to 0.75 when it is 1. It
                    // is then multiplied by a blend of itself and 1: at a transition of 0 it is
                    // squared (0.75 becomes 0.5625), and at 1 it is unchanged.
                    float squishHeight = (1.0f - mSquishyScale) * 0.25f + 0.75f;
                    squishHeight *= squishHeight * (1.0f - mBallAnimTransition) + mBallAnimTransition;

                    float zSquish = 1.0f + mBallZSquish/8.0f - burstSquish;
                    float zSquish2 = 1.0f + mBallZSquish/4.0f;
                    // X is multiplied by squishHeight and Z divided by it, so the ball flattens
                    // one way as it stretches the other. The z squish shrinks both, and Y takes
                    // the cosine wobble and zSquish2.
                    Vector3 squishMod = new Vector3((1.0f + animSineSquish) * squishHeight / zSquish, (1.0f + animCosSquish) * zSquish2, (1.0f - animSineSquish) / squishHeight / zSquish);
                    // Conjugating the scale by worldMatrix applies it in the ball's own face/up
                    // frame. worldMatrix times this product reduces algebraically to the scale
                    // followed by worldMatrix.
                    Matrix bounceMatrix = Matrix.Invert(worldMatrix) * Matrix.CreateScale(squishMod) * worldMatrix;
                    worldMatrix2 = worldMatrix * bounceMatrix;
                    Matrix ballMatrix = Matrix.CreateTranslation(playerPos);

                    worldMatrix2 *= Matrix.CreateScale(displayRadius * mBoard.mScale);
                    // The shadows reuse the squished, radius-scaled matrix before the ball's own
                    // translation is added. Each one is placed at its stored position with the
                    // same anchor height.
                    for (int i = 0; i < numPlayerShadows; i++)
                    {
                        mPlayerShadowMatrix[i] = worldMatrix2 * Matrix.CreateTranslation(mBoard.mScale * mNumPlayerShadows[i] * (1.0f + ballAnchorZ) + centerPos);
                    }
                    worldMatrix2 *= ballMatrix;

                    // Grow pulse: scaleValue is a triangle that is 1 at a timer of 1 and 0 at 0
                    // and 2. The scale oscillates by up to ±10% of that, so at a timer of 1 it is
                    // 1 + sin(20)·0.1.
                    if (mBallGrowTimer > 0 && mBallGrowTimer < 2)
                    {
                        float scaleValue = 1.0f - Math.Abs(mBallGrowTimer - 1.0f) / (1.0f);
                        worldMatrix2 = Matrix.CreateScale(1.0f + (float)Math.Sin(mBallGrowTimer * 20) * scaleValue * 0.1f) * worldMatrix2;
                    }

                    // The break shake adds a local translation whose amplitude is proportional to
                    // mPlayerBreakShake, so it dies away as that value reaches 0.
                    if (mState == BallState.SuckedInAlready && mPlayerBreakShake > 0)
                    {
                        worldMatrix2 = Matrix.CreateTranslation(new Vector3((float)Math.Sin(mPlayerBreakShake * 150) * 0.25f, (float)Math.Cos(mPlayerBreakShake * 75) * 0.15f, (float)Math.Sin(mPlayerBreakShake * 30) * 0.25f) * mPlayerBreakShake) * worldMatrix2;
                    }
                    (mBoard.mGame as MainGame).mArtManager.SetWorld(worldMatrix2);

                }
                else
                {
                    // Non-player balls use their roll rotation, the radius scale and the
                    // translation at ballAnchorZ.
                    worldMatrix2 = worldMatrix * mRotationMatrix;
                    worldMatrix2 = worldMatrix2 * Matrix.CreateScale(displayRadius * mBoard.mScale) * Matrix.CreateTranslation(mBoard.mScale * mPlayerPosition * (1.0f + ballAnchorZ) + centerPos);
                    (mBoard.mGame as MainGame).mArtManager.SetWorld(worldMatrix2);
                }
            }

            if (mState != BallState.Restart ||
                !mBoard.mGame.mIsCompetitive ||
                !mIsPlayer)
            {
                if (mIsPlayer)
                {
                    // Player 1 uses the red character model; every other player number uses the
                    // default one.
                    ArtManager.ModelName mn = ArtManager.ModelName.Character;
                    switch (mPlayerNo)
                    {
                        case 1:
                            mn = ArtManager.ModelName.CharacterRed;
                            break;
                    }
                    // The model is lifted in local units by mFloorPosition, with a minimum of
                    // 0.25. It is prepended so the lift is scaled along with the model.
                    worldMatrix2 = Matrix.CreateTranslation(0, Math.Max(0.25f,mFloorPosition), 0) * worldMatrix2;
                    // The burn alpha is 0 when not burning. It ramps up over 0 to 0.1, holds at 1
                    // up to 0.5 and then falls linearly to 0 at 1.0, so 0.75 gives 0.5.
                    float alphaValue = 0.0f;
                    if (mBurnValue > 0)
                    {
                        alphaValue = 1.0f;
                        if (mBurnValue < 0.1f)
                            alphaValue = mBurnValue / 0.1f;
                        else if (mBurnValue > 0.5f)
                            alphaValue = (1.0f - mBurnValue) / 0.5f;
                    }
                    // With squishiness 4, the animated model's scale runs from 1.25·0.75 = 0.9375
                    // to 1.25 as mix goes 0 to 1. The base model's scale shrinks from 1.0 to 0.75
                    // over the same range.
                    if (mBallAnimTransition > 0 && !mFireEnabled)
                    {
                        float squishiness = 4.0f;
                        float mixValue = mBallAnimTransition;
                        if (mixValue > 0)
                        {
                            float horizontalJumpVelocity = mJumpVel;
                            // Jump velocity is clamped to [-0.45, 0.9] and tilts the model about X
                            // by -v-0.2 radians. A velocity of 1.5 clamps to 0.9 and gives -1.1.
                            horizontalJumpVelocity = Math.Min(0.9f, Math.Max(-0.45f, horizontalJumpVelocity));
                            Matrix worldMatrix3 = Matrix.CreateRotationX(-horizontalJumpVelocity - 0.2f) * Matrix.CreateScale(1.25f * (mixValue / squishiness + (1.0f - 1.0f / squishiness))) * worldMatrix2;
                            if (mBallInSlipperySection)
                            {
                                float squishyHorizontalOffset = (float)Math.Sin(mSquishyValue * 3) * 0.075f;
                                float squishyVerticalOffset = (float)Math.Cos(mSquishyValue * 1.5f) * 0.05f;
                                worldMatrix3 = Matrix.CreateScale(new Vector3(1.0f + squishyHorizontalOffset, 1.0f + squishyVerticalOffset, 1.0f - squishyHorizontalOffset)) * worldMatrix3;
                            }
                            worldMatrix2 = Matrix.CreateScale(1.0f * ((1.0f - mixValue) / squishiness + (1.0f - 1.0f / squishiness))) * worldMatrix2;
                            (mBoard.mGame as MainGame).mArtManager.SetWorld(worldMatrix3);
                            // Squish_Wait draws the flat animation. Otherwise player 0 gets the
                            // ear-wiggle clip and other players the idle ear rotation, and nothing
                            // animated is drawn when mPlayerAnim is null.
                            if (mState == BallState.Squish_Wait)
                            {
                                mBoard.mGame.mArtManager.DrawCharacter(ArtManager.ModelName.CharacterAnimFlat, false, false, mPlayerFlatAnim, alphaValue);
                            }
                            else if (mPlayerAnim != null)
                            {
                                if (mPlayerNo == 0)
                                {
                                    mBoard.mGame.mArtManager.DrawCharacter(ArtManager.ModelName.CharacterAnimEarWiggle, false, false, mPlayerAnim, alphaValue);
                                }
                                else
                                {
                                    mBoard.mGame.mArtManager.DrawCharacter(ArtManager.ModelName.CharacterAnimIdleEarRotation, false, false, mPlayerAnim, alphaValue);
                                }
                            }
                        }
                        // The base model is widened 1.25× in X. It is drawn on top of the
                        // animation except during the ear-rotation animation or Squish_Wait, where
                        // only the animated model shows.
                        worldMatrix2 = Matrix.CreateScale(1.25f, 1, 1) * worldMatrix2;
                        if (mBallAnimation != BallAnimation.EarRotation && mState != BallState.Squish_Wait)
                        {
                            (mBoard.mGame as MainGame).mArtManager.SetWorld(mRotationMatrix * worldMatrix2);
                            mBoard.mGame.mArtManager.DrawCharacter(mn, setOverbright, false, alphaValue);
                        }
                    }
                    else
                    {
                        // Without an animation blend only the widened base model is drawn, using
                        // the flash and burn values computed above.
                        worldMatrix2 = Matrix.CreateScale(1.25f, 1, 1) * worldMatrix2;
                        (mBoard.mGame as MainGame).mArtManager.SetWorld(mRotationMatrix * worldMatrix2);
                        mBoard.mGame.mArtManager.DrawCharacter(mn, setOverbright, false, alphaValue);
                    }
                    (mBoard.mGame as MainGame).mArtManager.SetAlpha(1.0f);
                }
                else if (mEnemyFollower)
                {
                    // The enemy follower faces cross(face, position), which is perpendicular to
                    // both the face direction and the up vector. It is drawn at 0.8× radius times
                    // mBallAnimScaleUp, with the head parts first and then the wheel rolled by
                    // mRollOffset.
                    float displayRadius2 = mBallRadius + mBallZ;

                    Vector3 offsetPlayerPosition = Vector3.Cross(mFaceDirection, mPlayerPosition);
                    worldMatrix = Matrix.CreateWorld(new Vector3(0, 0, 0), offsetPlayerPosition, mPlayerPosition);
                    worldMatrix2 = worldMatrix * Matrix.CreateScale(displayRadius * mBoard.mScale * 0.8f * mBallAnimScaleUp) * Matrix.CreateTranslation(mBoard.mScale * mPlayerPosition * (1.0f + displayRadius2) + centerPos);
                    (mBoard.mGame as MainGame).mArtManager.SetWorld(worldMatrix2);

                    mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyRollerHead, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                    mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerHead, mPlayerPosition, 0, false, -1, true, mFloorPosition);

                    (mBoard.mGame as MainGame).mArtManager.SetWorld(Matrix.CreateRotationX(mRollOffset) * worldMatrix2);
                    mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyRollerWheel, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                    if (mEnemyLights)
                    {
                        // |x-0.5|·2 maps 0 → 1, 0.5 → 0 and 1 → 1. After smoothing it is mapped to
                        // -1..1, so the two lights swing mirrored at ±0.6 in local space before
                        // being transformed to world space.
                        float lightMove = mBoard.mGame.GetSmoothTransition(Math.Abs(mEnemyLightMove - 0.5f) * 2) * 2.0f - 1.0f;
                        Vector3 lightPosition = Vector3.Transform(new Vector3(0.6f * lightMove, 1.5f, 0), worldMatrix2);
                        mBoard.mRenderPieceSystem.AddLightParticle(lightPosition, 0.035f);
                        lightPosition = Vector3.Transform(new Vector3(-0.6f * lightMove, 1.5f, 0), worldMatrix2);
                        mBoard.mRenderPieceSystem.AddLightParticle(lightPosition, 0.035f);
                    }
                }
                else if (mEnemyBallSpike)
                {
                    // The spike and boss models use the world matrix already set in the
                    // positioning block above.
                    mBoard.mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.Spike1, 0);
                }
                else if (mBossBall)
                {
                    mBoard.mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyFollower, 0);
                    mBoard.mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.EnemyFollowerFur, 0);
                }
                else
                {
                    float displayRadius2 = mBallRadius + mBallZ;
                    // Generic balls are drawn by piece type. Each tinted draw sets the art manager
                    // color back to white afterwards so later draws are not tinted.
                    switch (mBallPieceType)
                    {
                        case Pieces.PieceType.MovingBall:
                            mBoard.mGame.mArtManager.SetColor(new Vector3(1, 0.75f, 0.5f));
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Asteroid3, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                            break;

                        case Pieces.PieceType.BigBallSpawner:
                            {
                                Vector3 offsetPlayerPosition = Vector3.Cross(mFaceDirection, mPlayerPosition);
                                worldMatrix = Matrix.CreateWorld(new Vector3(0, 0, 0), offsetPlayerPosition, mPlayerPosition);
                                worldMatrix2 = worldMatrix * Matrix.CreateScale(displayRadius * mBoard.mScale * mBallAnimScaleUp) * Matrix.CreateTranslation(mBoard.mScale * mPlayerPosition * (1.0f + displayRadius2) + centerPos);
                                // The spawner adds a yaw of mRollAngle on top of the
                                // follower-style orientation. Its lights sit at the same local
                                // height as the follower's but are brighter (0.05 versus 0.035).
                                worldMatrix2 = Matrix.CreateRotationY(mRollAngle) * worldMatrix2;
                                (mBoard.mGame as MainGame).mArtManager.SetWorld(worldMatrix2);

                                mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyRollerHead, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                                (mBoard.mGame as MainGame).mArtManager.SetWorld(Matrix.CreateRotationX(mRollOffset) * worldMatrix2);
                                mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyRollerWheel, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                                if (mEnemyLights)
                                {
                                    float lightMove = mBoard.mGame.GetSmoothTransition(Math.Abs(mEnemyLightMove - 0.5f) * 2) * 2.0f - 1.0f;
                                    Vector3 lightPosition = Vector3.Transform(new Vector3(0.6f * lightMove, 0.5f * 3.0f, 0), worldMatrix2);
                                    mBoard.mRenderPieceSystem.AddLightParticle(lightPosition, 0.05f);
                                    lightPosition = Vector3.Transform(new Vector3(-0.6f * lightMove, 0.5f * 3.0f, 0), worldMatrix2);
                                    mBoard.mRenderPieceSystem.AddLightParticle(lightPosition, 0.05f);
                                }
                            }
                            break;

                        // A crazy ball is a grey asteroid with three 0.6-scale rings. The second
                        // and third rings are turned about 1.57 radians, roughly a quarter turn,
                        // about Z and about X.
                        case Pieces.PieceType.CrazyBall:
                            mBoard.mGame.mArtManager.SetColor(new Vector3(0.75f, 0.75f, 0.75f));
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Asteroid2, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                            mBoard.mGame.mArtManager.SetColor(new Vector3(1,1,1));
                            (mBoard.mGame as MainGame).mArtManager.SetWorld(Matrix.CreateScale(0.6f) * worldMatrix2);
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyFlyerRing, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                            (mBoard.mGame as MainGame).mArtManager.SetWorld(Matrix.CreateRotationZ(1.57f) * Matrix.CreateScale(0.6f) * worldMatrix2);
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyFlyerRing, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                            (mBoard.mGame as MainGame).mArtManager.SetWorld(Matrix.CreateRotationX(1.57f) * Matrix.CreateScale(0.6f) * worldMatrix2);
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyFlyerRing, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                            mBoard.mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                            break;

                        // Any other piece type falls back to a tinted boulder with the same
                        // three-ring arrangement.
                        default:
                            mBoard.mGame.mArtManager.SetColor(new Vector3(0.75f, 0.5f, 1));
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Boulder1, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                            mBoard.mGame.mArtManager.SetColor(new Vector3(1, 1, 1));

                            // flyer ring thingie
                            (mBoard.mGame as MainGame).mArtManager.SetWorld(Matrix.CreateScale(0.6f) * worldMatrix2);
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyFlyerRing, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                            (mBoard.mGame as MainGame).mArtManager.SetWorld(Matrix.CreateRotationZ(1.57f) * Matrix.CreateScale(0.6f) * worldMatrix2);
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyFlyerRing, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                            (mBoard.mGame as MainGame).mArtManager.SetWorld(Matrix.CreateRotationX(1.57f) * Matrix.CreateScale(0.6f) * worldMatrix2);
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyFlyerRing, mPlayerPosition, 0, false, -1, true, mFloorPosition);
                            mBoard.mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                            break;
                    }
                }
            }

            // In the editor, a circle is drawn around the player's footprint on the sphere. Its
            // height uses the smaller of -radius and mBallZ, plus 1.1 radius and the floor offset.
            if (mIsPlayer && mBoard.IsInEditor())
            {
                render.DrawCircleOnSphere(centerPos + mBoard.mScale * mPlayerPosition * (1.0f + Math.Min(-mBallRadius,mBallZ) + mBallRadius * 1.1f + mFloorPosition), GetRotateVector(), GetUpVector(), 0, mBallDisplayRadius * mBoard.mScale, kNumCollisionStores, 0xFF000000);
            }
            
            // Undoes the overbright alpha and returns the deferred draw state to Normal for
            // whatever draws next.
            mBoard.mGame.mArtManager.SetAlpha(defaultAlpha);
            DeferredRender.mDrawState = DeferredRender.DrawState.Normal;
        }
#endregion
    }
#endregion
}
