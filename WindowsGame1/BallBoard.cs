/*
 * Moves a ball through its scripted states once per update: respawn after a fall or squish, rocket
 * transport, board flips, portal trips between the main board and moon board 1, bomb and boom
 * launches, and the end-of-level sequence. Most states drive mTransitionValue from 0 toward 1 at
 * their own rate, scaled by the frame time, and switch to the next state when it reaches 1. Flip
 * and portal states hand the player over to the ball at index mPlayerNo on the other board: they
 * repoint mGame.mGameBoards[mPlayerNo] and copy state onto that ball. The bool result is true for
 * most scripted states. It is false for the break cases, for any state not listed (Normal among
 * them), for FlipEndState, for the first PortalOutState call and for the landing path of the
 * explosion states.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace WindowsGame1
{
    public partial class Ball
    {

        /// <summary>
        /// Every rate below is multiplied by time, so durations follow from it. With time in
        /// seconds, time * 2 reaches 1 after 0.5 s and time / 3.0f after 3 s.
        /// </summary>
        public bool UpdateState(float time, float spinRadius, Input.InputData data)
        {

            // mPlayerHurt counts down and is clamped at exactly 0, which BombTicker's == 0 test
            // depends on. mPlayerHurtable is set back to true on every call, so any state that
            // must stay unhurtable sets it false again before returning.
            mPlayerHurt = Math.Max(0,mPlayerHurt - time);
            mPlayerHurtable = true;

            float distance, transition;
            switch (mState)
            {
                // Slides the ball over the surface from mPlayerOrigin back to mReturnAreaPosition.
                // Neither point is set in this case, so both must hold the death point and the
                // respawn point before Restart is entered with mTransitionValue at 0.
                // FallWaitRestart and Squish_Wait both zero it before switching here.
                case BallState.Restart:
                    {

                        Vector3 distanceCheck = mReturnAreaPosition - mPlayerOrigin;
                        distance = distanceCheck.Length();

                        // The base rate is 0.5 per second in race mode and 1 otherwise. Being
                        // within 8 ball radii of the return point adds 0.5 more. Far away in race
                        // mode this takes 2 s, close by in race mode 1 s, and close by in normal
                        // play about 0.67 s.
                        if (mBoard.mGame.mRaceMode)
                        {
                            mTransitionValue = Math.Min(1, mTransitionValue + time * 0.5f);
                        }
                        else
                        {
                            mTransitionValue = Math.Min(1, mTransitionValue + time * 1.0f);
                        }

                        if (distance < mBallRadius * 8)
                        {
                            mTransitionValue = Math.Min(1, mTransitionValue + time * 0.5f);
                        }

                        // The blend uses the eased value from GetSmoothTransition, while the
                        // completion test further down uses the raw linear mTransitionValue.
                        transition = mBoard.mGame.GetSmoothTransition(mTransitionValue);

                        mBoostTimer = 0;
                        mSpeedUpActivated = false;
                        mSpeedUpAmount = 0;
                        // A blend of two unit directions is shorter than 1 everywhere except its
                        // ends. It is renormalized so the ball stays on the unit sphere that
                        // positions use; elsewhere they are scaled by mBoard.mScale and offset by
                        // mCenterPos.
                        mPlayerPosition = mPlayerOrigin * (1 - transition) + mReturnAreaPosition * transition;

                        NaNCheck(2);

                        mPlayerPosition.Normalize();
                        NaNCheck(3);

                        // The position changes on every call, so the camera rotation is rebuilt
                        // from mPlayerRotation about the new position by mCameraRotate and then
                        // renormalized.
                        mPlayerCameraRotation = RotateAroundVector(mPlayerRotation, mPlayerPosition, mCameraRotate);


                        NaNCheck(4);

                        mPlayerCameraRotation.Normalize();

                        NaNCheck(5);


                        // The ball is unhurtable while it glides back. This overrides the reset to
                        // true at the top of the method.
                        mPlayerHurtable = false;

                        CorrectRotationVector();

                        // On arrival the ball pops up at the return point and clears all motion
                        // and status effects. mPlayerHurt is set to kPlayerHurtTime to give a
                        // grace period, and mNumDied counts the death. mTransitionValue is zeroed
                        // so RestartPopUp starts counting from 0.
                        if (mTransitionValue >= 1)
                        {
                            {
                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPlayerPosition * (1.0f), mPlayerRotation, mBallRadius * 0.5f, mBoard.mCenterPos, mBoard.mScale, 0, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                            }

                            mState = BallState.RestartPopUp;
                            mSlowdown = false;
                            mSlowdownEffectTimer = 0;
                            mReversed = false;
                            mReversedEffectTimer = 0;
                            mBallZ = 0;
                            mBallVX = 0;
                            mBallVY = 0;
                            mBallVXAdd = mBallVYAdd = 0;
                            mSlipperyBallVX = 0;
                            mSlipperyBallVY = 0;
                            mFloorPosition = 0;
                            mAccPullX = 0;
                            mAccPullY = 0;
                            mPlayerHurt = kPlayerHurtTime;
                            mNumDied++;
                            mRotationMatrix = Matrix.Identity;
                            mTransitionValue = 0;
                        }

                        // Only the player ball has its audio and rumble zeroed while respawning.
                        if (mIsPlayer)
                            SetBallAudioAndRumbleSpeed(0);

                        return true;
                    }
                // Pauses for 0.5 s at rate 2 and then hands control to Normal, leaving
                // mTransitionValue at 1. Normal is not handled in this method.
                case BallState.RestartPopUp:

                    mTransitionValue = Math.Min(1, mTransitionValue + time * 2.0f);

                    if (mTransitionValue >= 1)
                    {
                        mState = BallState.Normal;
                    }

                    return true;
                // A 0.5 s delay that counts up from whatever mTransitionValue holds on entry. It
                // then zeroes the counter so Restart starts its glide from the beginning.
                case BallState.FallWaitRestart:
                    mTransitionValue = Math.Min(1, mTransitionValue + time * 2.0f);

                    if (mTransitionValue >= 1)
                    {
                        mTransitionValue = 0;
                        mState = BallState.Restart;
                    }

                    return true;
                // One-call setup for a rocket flight. It leaves mPlayerOrigin and mEndPosition
                // alone, and Transport blends between those two, so they must already be set. The
                // boost position, direction and particle flag go into game arrays indexed by
                // mPlayerNo, and Transport keeps them current.
                case BallState.TransportStart:
                    mPlayerHurtable = false;
                    mState = BallState.Transport;
                    mTransitionValue = 0;
                    mBoostTimer = 0;
                    mBallZ = 0;
                    mBallVX = 0;
                    mBallVY = 0;
                    mSlipperyBallVX = 0;
                    mSlipperyBallVY = 0;
                    mFloorPosition = 0;
                    mSpeedUpActivated = false;
                    mSpeedUpAmount = 0;
                    mBoard.mGame.mBoostPlayerPosition[mPlayerNo] = mPlayerPosition;
                    mBoard.mGame.mBoostParticles[mPlayerNo] = true;
                    mBoard.mGame.mBoostDirection[mPlayerNo] = mPlayerRotation;
                    // Both effects spawn one radius above the surface through (1 + mBallRadius).
                    // Only the rocket system receives the player number and the game object; the
                    // explosion gets 0 and null.
                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PlayerRocket, mPlayerPosition * (1.0f + mBallRadius), mPlayerRotation, mBallRadius, mBoard.mCenterPos, mBoard.mScale, mPlayerNo, mBoard.mGame, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion, mPlayerPosition * (1.0f + mBallRadius), mPlayerRotation, mBallRadius, mBoard.mCenterPos, mBoard.mScale, 0, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                    PlaySound(AudioManager.SoundName.Rocket_Blast_Off);
                    // Sets a strength of 2 for this player's bomb light at the ball's lifted
                    // position. The bomb states use 0.5 here.
                    LightManager.mBombPlayerLight[mPlayerNo] = 2;
                    LightManager.mBombPlayerPos[mPlayerNo] = GetCalculatedPositionWithZ() + mPlayerPosition * (0.1f);
                    return true;
                // A linear 3 s flight from mPlayerOrigin to mEndPosition, renormalized onto the
                // sphere on each call.
                case BallState.Transport:

                    mTransitionValue = Math.Min(1, mTransitionValue + time / 3.0f);

                    mPlayerPosition = mPlayerOrigin * (1 - mTransitionValue) + mEndPosition * mTransitionValue;

                    mPlayerPosition.Normalize();
                    mPlayerCameraRotation = RotateAroundVector(mPlayerRotation, mPlayerPosition, mCameraRotate);

                    mPlayerCameraRotation.Normalize();
                    // The height follows sin(pi * t). It is 0 at launch, peaks at 1 at t = 0.5
                    // (1.5 s in), and is back at 0 on arrival.
                    mBallZ = (float)(Math.Sin(mTransitionValue * Math.PI) * 1);

                    mPlayerHurtable = false;

                    CorrectRotationVector();

                    // The published boost position is lifted by the current height so the rocket
                    // effect follows the arc.
                    mBoard.mGame.mBoostPlayerPosition[mPlayerNo] = mPlayerPosition * (1 + mBallZ);
                    mBoard.mGame.mBoostDirection[mPlayerNo] = mPlayerRotation;

                    // The animation blend decays toward 0 at 4 per second during flight, while the
                    // other scripted states push it toward 1.
                    mBallAnimTransition = Math.Max(0, mBallAnimTransition - time * 4);

                    // Spins the ball around X at 12 radians per second. Landing resets the matrix
                    // to identity.
                    mRotationMatrix *= Matrix.CreateRotationX(time * 12);

                    // Clearing the boost particle flag on arrival stops the per-player rocket
                    // trail.
                    if (mTransitionValue >= 1)
                    {
                        mBoard.mGame.mBoostParticles[mPlayerNo] = false;
                        mState = BallState.Normal;
                        mBallZ = 0;
                        mBallVX = 0;
                        mBallVY = 0;
                        mFloorPosition = 0;
                        mRotationMatrix = Matrix.Identity;
                    }

                    if (mIsPlayer)
                        SetBallAudioAndRumbleSpeed(0);

                    return true;

                // Zooms the camera out to 0.5 over 0.25 s before the board swap. Audio is zeroed
                // here whether or not this is the player ball, unlike Restart.
                case BallState.FlipStartState:
                    SetBallAudioAndRumbleSpeed(0);

                    mTransitionValue = Math.Min(1, mTransitionValue + time * 4);
                    mCameraZoomScale = mTransitionValue * 0.5f;
                    if (mTransitionValue >= 1)
                    {
                        // From mMoonNo 0 the player goes to moon board 1; from any other board
                        // they return to the main board. mBoard still points at the old board
                        // afterwards. Each following line reads mGameBoards[mPlayerNo] after the
                        // reassignment, so the copies must stay below it.
                        mEnabled = false;

                        if (mBoard.mMoonNo == 0)
                        {
                            mBoard.mGame.mGameBoards[mPlayerNo] = mBoard.mGame.mMoonGameBoards[1];
                        }
                        else
                        {
                            mBoard.mGame.mGameBoards[mPlayerNo] = mBoard.mGame.mMainGameBoard;
                        }

                        // The destination ball sits at index mPlayerNo on the new board. It is
                        // enabled, put into FlipEndState at 0, and given this ball's position,
                        // orientation and zoom. mReturnAreaPosition is set to the flip point, so a
                        // later Restart on that board slides back here, and mPlayerHurt gives
                        // kPlayerHurtTime of immunity.
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mEnabled = true;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mState = BallState.FlipEndState;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mTransitionValue = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mPlayerPosition = mPlayerPosition;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mPlayerRotation = mPlayerRotation;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mPlayerRotation = mPlayerRotation;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mBallRotate = mBallRotate;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mCameraRotate = mCameraRotate;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mReturnAreaPosition = mPlayerPosition;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mPlayerHurt = kPlayerHurtTime;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mBallVX = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mBallVY = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mCameraZoomScale = mCameraZoomScale;
                    }
                    return true;
                // Zooms back from 0.5 to 0 over 0.25 s; at transition 0.5 the zoom is 0.25. This
                // state returns false on every call, including the one that switches to Normal.
                case BallState.FlipEndState:

                    mTransitionValue = Math.Min(1, mTransitionValue + time * 4);

                    mCameraZoomScale = 0.5f - (mTransitionValue * 0.5f);
                    if (mTransitionValue >= 1)
                    {
                        mState = BallState.Normal;
                    }
                    return false;
                // On the first call only (mTransitionValue still 0), the ambient audio is swapped.
                // Leaving board mMoonNo 0 stops the main ambience and starts the parallel-world
                // one. Leaving any other board restarts the ambiences of the main board's
                // environment.
                case BallState.PortalStartState:

                    if (mTransitionValue == 0)
                    {
                        // With more than one player, the ambience changes only when the other
                        // player's board, at index 1 - mPlayerNo, has mMoonNo 0. That index is
                        // valid only for mPlayerNo 0 or 1.
                        if (mBoard.mGame.mNumPlayers > 1)
                        {
                            if (mBoard.mGame.mGameBoards[1 - mPlayerNo].mMoonNo == 0)
                            {
                                if (mBoard.mMoonNo == 0)
                                {
                                    mBoard.mGame.mWorldSelect.StopMainAmbience();
                                    mBoard.mGame.mWorldSelect.PlayParallelWorldAmbience();
                                }
                                else
                                {
                                    mBoard.mGame.mWorldSelect.StopMainAmbience();
                                    mBoard.mGame.mWorldSelect.StartAmbiences(mBoard.mGame.mMainGameBoard.mLevelInfo.mEnvironmentType, mBoard.mGame.mMainGameBoard.mLevelInfo.mSpecialWorld);
                                }
                            }
                        }
                        else
                        {
                            if (mBoard.mMoonNo == 0)
                            {
                                mBoard.mGame.mWorldSelect.StopMainAmbience();
                                mBoard.mGame.mWorldSelect.PlayParallelWorldAmbience();
                            }
                            else
                            {
                                mBoard.mGame.mWorldSelect.StopMainAmbience();
                                mBoard.mGame.mWorldSelect.StartAmbiences(mBoard.mGame.mMainGameBoard.mLevelInfo.mEnvironmentType, mBoard.mGame.mMainGameBoard.mLevelInfo.mSpecialWorld);
                            }
                        }
                    }                   
                    mBallAnimTransition = Math.Min(1, mBallAnimTransition + time * 4);
                    mBallAnimation = BallAnimation.Jump;
                    SetBallAudioAndRumbleSpeed(0);
                    // The start phase lasts 0.5 s. Over it the camera zoom eases up to 0.25.
                    mTransitionValue = Math.Min(1, mTransitionValue + time * 2);
                    mCameraZoomScale = mBoard.mGame.GetSmoothTransition(mTransitionValue) * 0.25f;
                    // The teleport matrix tumbles around all three axes at unequal rates.
                    // PortalOutState and PortalEndState use the same rates with the signs
                    // reversed.
                    mTeleportMatrix *= Matrix.CreateRotationX(time * 7.5f);
                    mTeleportMatrix *= Matrix.CreateRotationY(time * 10.27f);
                    mTeleportMatrix *= Matrix.CreateRotationZ(time * 8.27f);

                    // The position moves 10% of the way toward mTeleportVector on each call. This
                    // factor is not scaled by time, so the approach speed depends on how often the
                    // method runs, and the result is not renormalized.
                    mPlayerPosition = mPlayerPosition * 0.9f + mTeleportVector * 0.1f;
                    // The height converges to 0.05, the fixed point of z = 0.95z + 0.0025.
                    // Starting from 0, the first call gives 0.0025.
                    mBallZ = mBallZ * 0.95f + 0.0025f;
                    
                    if (mTransitionValue >= 1)
                    {
                        mState = BallState.PortalInState;
                        mTransitionValue = 0;                       
                    }

                    return true;
                // The ball shrinks over 0.5 s as mTeleportScale falls from 1 to 0. The height
                // decays 5% per call toward 0, and the player hurt effect follows the transition.
                case BallState.PortalInState:

                    mBallAnimTransition = Math.Min(1, mBallAnimTransition + time * 4);
                    mBallAnimation = BallAnimation.Jump;
                    SetBallAudioAndRumbleSpeed(0);
                    mTransitionValue = Math.Min(1,mTransitionValue + time * 2);
                    mCameraZoomScale = 0.25f; 
                    mTeleportMatrix *= Matrix.CreateRotationX(time * 7.5f);
                    mTeleportMatrix *= Matrix.CreateRotationY(time * 10.27f);
                    mTeleportMatrix *= Matrix.CreateRotationZ(time * 8.27f);
                   
                    mTeleportScale = 1-mTransitionValue;
                  
                    mBallZ = mBallZ * 0.95f  + 00f;
                    mBoard.mGame.mPlayerHurtEffect[mPlayerNo] = mTransitionValue;
                    
                    if (mTransitionValue >= 1)
                    {
                        // The nearest portal notice piece is looked up on this board, before the
                        // player is moved off it.
                        RenderPieces portalNotifyPiece = mBoard.FindClosestRenderPiece(mPlayerPosition,
                            RenderPieces.RenderPieceType.PortalNotifyRedKey, 
                            RenderPieces.RenderPieceType.PortalNotifyPortal);

                        mEnabled = false;

                        // The key flags and the outgoing board are read from
                        // mGameBoards[mPlayerNo] before it is repointed. After the swap, the same
                        // expression gives the destination board.
                        bool redKeyGet = mBoard.mGame.mGameBoards[mPlayerNo].mRedKeyGet;
                        bool blueKeyGet = mBoard.mGame.mGameBoards[mPlayerNo].mBlueKeyGet;
                        bool greenKeyGet = mBoard.mGame.mGameBoards[mPlayerNo].mGreenKeyGet;
                        GameBoard teleportOutGameBoard = mBoard.mGame.mGameBoards[mPlayerNo];

                        if (mBoard.mMoonNo == 0)
                        {
                            mBoard.mGame.mGameBoards[mPlayerNo] = mBoard.mGame.mMoonGameBoards[1];
                        }
                        else
                        {
                            mBoard.mGame.mGameBoards[mPlayerNo] = mBoard.mGame.mMainGameBoard;
                        }

                        // The portal HUD is shown only when the notice piece lies within 2 board
                        // ball radii. Each key test rejects only its own notice type, and only
                        // when that key is already held. The HUD number is the piece's offset from
                        // PortalNotifyRedKey in enum order, so the red key notice gives 0. The HUD
                        // stays on the destination board for 3.5.
                        if (portalNotifyPiece != null)
                        {
                            if ((portalNotifyPiece.mPos - mPlayerPosition).Length() < mBoard.mBallRadius * 2)
                            {
                                if (redKeyGet == false || portalNotifyPiece.mPieceType != RenderPieces.RenderPieceType.PortalNotifyRedKey)
                                {
                                    if (greenKeyGet == false || portalNotifyPiece.mPieceType != RenderPieces.RenderPieceType.PortalNotifyGreenKey)
                                    {
                                        if (blueKeyGet == false || portalNotifyPiece.mPieceType != RenderPieces.RenderPieceType.PortalNotifyBlueKey)
                                        {
                                            mBoard.mGame.mGameBoards[mPlayerNo].mPortalHUDOn[mPlayerNo] = true;
                                            mBoard.mGame.mGameBoards[mPlayerNo].mPortalHUDTimer[mPlayerNo] = 3.5f;
                                            mBoard.mGame.mGameBoards[mPlayerNo].mPortalHUDNo[mPlayerNo] = (int)portalNotifyPiece.mPieceType - (int)RenderPieces.RenderPieceType.PortalNotifyRedKey;
                                        }                                       
                                    }
                                }
                            }
                        }
                        
                        // A running combo timer is refreshed to 7.5. A combo timer at 0 or below
                        // is left alone.
                        mBoard.mGame.mParallelTimeRemaining[mPlayerNo] = maxPlayerVel;
                        if (mBoard.mGame.mComboTimer > 0)
                        {
                            mBoard.mGame.mComboTimer = 7.5f;
                        }

                        // The camera bound, type and transition blend for this player are copied
                        // from the outgoing board so the camera carries on without a jump.
                        mBoard.mGame.mGameBoards[mPlayerNo].mCameraBound[mPlayerNo] = teleportOutGameBoard.mCameraBound[mPlayerNo];
                        mBoard.mGame.mGameBoards[mPlayerNo].mCameraType[mPlayerNo] = teleportOutGameBoard.mCameraType[mPlayerNo];
                        mBoard.mGame.mGameBoards[mPlayerNo].mCameraTransitionPrevType[mPlayerNo] = teleportOutGameBoard.mCameraTransitionPrevType[mPlayerNo];
                        mBoard.mGame.mGameBoards[mPlayerNo].mCameraTransitionBlend[mPlayerNo] = teleportOutGameBoard.mCameraTransitionBlend[mPlayerNo];

                        // Sets up the destination ball. Boosts, velocities, pulls, slowdown,
                        // reverse and slippery motion are cleared. Orientation, tumble, zoom and
                        // floor values are copied. It starts in PortalOutState at 0, raised 3
                        // board ball radii above this ball's height so PortalEndState can ease it
                        // down to the floor.
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mEnabled = true;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mBoostTimer = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mSpeedUpActivated = false;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mSpeedUpYVel = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mSpeedUpXVel = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mSpeedUpAmount = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mState = BallState.PortalOutState;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mTransitionValue = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mPlayerPosition = mPlayerPosition;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mPlayerRotation = mPlayerRotation;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mPlayerRotation = mPlayerRotation;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mBallRotate = mBallRotate;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mCameraRotate = mCameraRotate;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mFaceRotation = mFaceRotation;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mPlayerCameraRotation = mPlayerCameraRotation;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mBallRotate = mBallRotate;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mReturnAreaPosition = mPlayerPosition;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mPlayerHurt = kPlayerHurtTime;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mBallVX = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mBallVY = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mAccPullX = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mAccPullY = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mSlowdown = false;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mReversed = false;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mSlipperyBallVX = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mSlipperyBallVY = 0;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mTeleportMatrix = mTeleportMatrix;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mCameraZoomScale = mCameraZoomScale;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mFloorPosition = mFloorPosition;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mLastFloorPosition = mLastFloorPosition;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mFloorCameraPosition = mFloorCameraPosition;
                        mBoard.mGame.mGameBoards[mPlayerNo].GetBallAtIndex(mPlayerNo).mBallZ = mBallZ + mBoard.mBallRadius * 3;

                        // Copy any keys we need.
                        mBoard.mGame.mGameBoards[mPlayerNo].mRedKeyGet |= redKeyGet;
                        // Because the flags are ORed, keys already held on the destination board
                        // are kept, and travelling never clears a key.
                        mBoard.mGame.mGameBoards[mPlayerNo].mBlueKeyGet |= blueKeyGet;
                        mBoard.mGame.mGameBoards[mPlayerNo].mGreenKeyGet |= greenKeyGet;

                        // The destination board's moving walls are updated with a time of 0 once
                        // the handover is complete.
                        mBoard.mGame.mGameBoards[mPlayerNo].UpdateMovingWalls(0);
                    }
                    return true;
                                       
                // The ball re-emerges over 0.5 s as mTeleportScale grows from 0 to 1, with the
                // tumble reversed and the zoom held at 0.25. This state returns false only on its
                // first call, when mTransitionValue is still 0, and true after that.
                case BallState.PortalOutState:

                    bool activeCamera = true;

                    if (mTransitionValue == 0)
                    {
                        activeCamera = false;
                    }

                    mBallAnimTransition = Math.Min(1, mBallAnimTransition + time * 4);
                    mBallAnimation = BallAnimation.Jump;
                    mTransitionValue = Math.Min(1,mTransitionValue + time * 2);
                    mTeleportMatrix *= Matrix.CreateRotationX(-time * 7.5f);
                    mTeleportMatrix *= Matrix.CreateRotationY(-time * 10.27f);
                    mTeleportMatrix *= Matrix.CreateRotationZ(-time * 8.27f);

                    mTeleportScale = mTransitionValue;
                    mCameraZoomScale = 0.25f; 
                    if (mTransitionValue >= 1)
                    {
                        mState = BallState.PortalEndState;
                        mTransitionValue = 0;
                    }
                    return activeCamera;

                // Over 0.5 s the zoom eases from 0.25 to 0, and the height moves 5% per call
                // toward mFloorPosition. On completion the ball returns to Normal, plays the
                // landing sound, and starts dialog 6 on level 3 or dialog 5 on level 0. These play
                // once because the state then changes.
                case BallState.PortalEndState:

                    mBallAnimTransition = Math.Min(1, mBallAnimTransition + time * 4);
                    mBallAnimation = BallAnimation.Jump;
                    mTransitionValue = Math.Min(1, mTransitionValue + time * 2);
                    mTeleportMatrix *= Matrix.CreateRotationX(-time * 7.5f);
                    mTeleportMatrix *= Matrix.CreateRotationY(-time * 10.27f);
                    mTeleportMatrix *= Matrix.CreateRotationZ(-time * 8.27f);

                    mCameraZoomScale = 0.25f - mBoard.mGame.GetSmoothTransition(mTransitionValue) * 0.25f;

                    mBallZ = mBallZ * 0.95f + mFloorPosition * 0.05f;

                    if (mTransitionValue >= 1)
                    {
                        mState = BallState.Normal;
                        PlaySoundPanned(AudioManager.SoundName.Impact_Dirt);
                        if (mBoard.mLevelNo == 3)
                        {
                            mBoard.StartPlayingDialog(6);
                        }
                        if (mBoard.mLevelNo == 0)
                        {
                            mBoard.StartPlayingDialog(5);
                        }
                    }

                    return true;
                // Plays the jump animation with audio silenced and does not change state here. It
                // flags face caution in entry 0 of mPlayerFaceCaution, whatever mPlayerNo is.
                case BallState.SuckedIn:

                    SetBallAudioAndRumbleSpeed(0);

                    mBallAnimTransition = Math.Min(1, mBallAnimTransition + time * 4);
                    mBallAnimation = BallAnimation.Jump;

                    mBoard.mGame.mPlayerFaceCaution[0] = true;
                    return true;

                // Pins the ball one board ball radius above the floor and zeroes every velocity
                // component on each call, while mPlayerBreakShake drops by 4 per second.
                case BallState.SuckedInAlready:

                    SetBallAudioAndRumbleSpeed(0);

                    mBallAnimTransition = Math.Min(1, mBallAnimTransition + time * 4);
                    mBoard.mGame.mPlayerFaceCaution[0] = true;

                    mBallZ = mFloorPosition + mBoard.mBallRadius * 1.0f;
                    mPlayerBreakShake -= time * 4;
                    mBallVX = 0;
                    mBallVY = 0;
                    mBallVXAdd = 0;
                    mBallVYAdd = 0;
                    mSlipperyBallVX = 0;
                    mSlipperyBallVY = 0;

                    return true;

                // One-call entry into the squish. It sets full boost rumble, makes the ball
                // unhurtable and starts Squish_Wait from 0.
                case BallState.Squish:

                    SetBallAudioAndRumbleSpeed(0);                   
                    mBallBoostRumble = 1;

                    mPlayerHurtable = false;
                    mState = BallState.Squish_Wait;
                    mTransitionValue = 0;

                    return true;

                // An axis-angle rotation of 0 is the identity matrix, so this clears the ball's
                // roll on every call.
                case BallState.Squish_Wait:

                    mPlayerHurtable = false;

                    mBallAnimTransition = Math.Min(1, mBallAnimTransition + time * 4);
                    mBallAnimation = BallAnimation.Jump;

                    mRotationMatrix = Matrix.CreateFromAxisAngle(mPlayerPosition, 0);

                    // At 0.75 per second with a strict > 1 test, the wait lasts a little over 1.33
                    // s.
                    mTransitionValue += time * 0.75f;

                    // After the wait the player loses lives, the no-hit bonus stat is lost, and
                    // the hurt effect is set to full. The ball goes to Restart with the counter at
                    // 0.
                    if (mTransitionValue > 1)
                    {
                        mBoard.PlayerLivesDecrease(mPlayerNo,2);
                        mState = BallState.Restart;
                        mBoard.mGame.mStatNoHitBonus = false;
                        mBoard.mGame.mPlayerHurtEffect[mPlayerNo] = 1;
                        mTransitionValue = 0;

                    }

                    return true;
                // A dead ball stays here. Only the player ball's audio and rumble are silenced.
                case BallState.Dead:
                    if (mIsPlayer)
                        SetBallAudioAndRumbleSpeed(0);
                    return true;
                // Only the player ball is processed here. For any other ball the case breaks and
                // the method returns false.
                case BallState.EndStart:

                    if (mIsPlayer)
                    {
                        PlaySound(AudioManager.SoundName.CrittersEndOfLevelSuckedIn);

                        SetBallAudioAndRumbleSpeed(0);

                        // If other players are still playing, this ball waits. If the game is
                        // already finished, the launch stops. Otherwise, once no player is waiting
                        // to finish, the game is marked finished and Ending begins with the ball
                        // at floor height. If a player is still waiting, nothing changes and this
                        // branch runs again on the next call, sound included.
                        if (mBoard.IsAllPlayersFinished() == false)
                        {
                            mState = BallState.EndWaitForOtherPlayer;
                        }
                        else
                        {
                            if (mBoard.mGame.mGameFinished)
                            {
                                mState = BallState.EndBallLaunch_Stop;                           
                            }
                            else
                            {                                                               
                                if (mBoard.IsPlayerWaitingForFinish() == false)
                                {
                                    mBoard.mGame.mGameFinished = true;
                                    mTransitionValue = 0;
                                    mState = BallState.Ending;
                                    mBallZ = mFloorPosition;                                   
                                }
                            }
                        }

                        return true;
                    }
                    
                    break;
                // mPlayerHurt = 2 acts as the fuse, counted down by the clamp at the top of the
                // method, and the timer sound's cue is kept in mBombTimerCue. The case breaks, so
                // it returns false.
                case BallState.BombStart:
                    mPlayerHurt = 2;
                    mBombTimer = 0;
                    mState = BallState.BombTicker;                    
                    mBombTimerCue = PlaySoundPanned(AudioManager.SoundName.BombTimer);
                    break;
                // Launches at once. mBombTimer starts at 0.1, already past the delay that
                // BombTicker waits for, and the jump velocity is 60 radii against the bomb's 100.
                // The explosion is drawn at 0.75 of the ball radius.
                case BallState.BoomStart:
                    mBombTimer = 0.1f;
                    mJumpVel = 60 * mBallRadius;
                    mState = BallState.BoomExploding;

                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion, mPlayerPosition * (1 +mBallRadius), mPlayerRotation, mBallRadius * 0.75f, mBoard.mCenterPos, mBoard.mScale, 0, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                    LightManager.mBombPlayerLight[mPlayerNo] = 0.5f;
                    LightManager.mBombPlayerPos[mPlayerNo] = GetCalculatedPositionWithZ() + mPlayerPosition * (0.1f);

                    PlaySound(AudioManager.SoundName.BombExplodes);
                    PlaySound(AudioManager.SoundName.MegaJumpBasic);
                    mBallBoostRumble = 1;

                    break;

                // Waits until the 2 s fuse in mPlayerHurt has run out and then another 0.1 s on
                // mBombTimer, so a bomb goes off about 2.1 s after BombStart. The ball then jumps
                // at 100 radii per second.
                case BallState.BombTicker:

                    if (mPlayerHurt == 0)
                    {
                        mBombTimer += time;

                        if (mBombTimer > 0.1f)
                        {
                            mJumpVel = 100 * mBallRadius;
                            mState = BallState.BombExploding;

                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion, mPlayerPosition * (1 + mBallRadius), mPlayerRotation, mBallRadius, mBoard.mCenterPos, mBoard.mScale, 0, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                            LightManager.mBombPlayerLight[mPlayerNo] = 0.5f;
                            LightManager.mBombPlayerPos[mPlayerNo] = GetCalculatedPositionWithZ() + mPlayerPosition * (0.1f);

                            PlaySound(AudioManager.SoundName.BombExplodes);

                            // An mAudioCueType of 0 plays the MegaJump sound; any other value
                            // plays MegaJumpBasic.
                            if (mAudioCueType == 0)
                            {
                               
                                PlaySound(AudioManager.SoundName.MegaJump);

                            }
                            else
                            {
                                
                                PlaySound(AudioManager.SoundName.MegaJumpBasic);

                            }

                            mBallBoostRumble = 1;
                        }
                    }
                    break;
                case BallState.BombExploding:
                case BallState.BoomExploding:
                    // Only BombExploding shakes the screen, and only while mBombTimer is at most
                    // 1.1, which covers about the first second after the launch. Outside that
                    // window, and for the boom, shake values 0 and 2 are zeroed and the others are
                    // left as they were.
                    if (mBombTimer <= 0.1f + 1.0f && mState == BallState.BombExploding)
                    {
                        
                        float shakeValue = GameMath.GetValueFromZeroToOneToZero(mBombTimer - 0.1f, 0.5f);
                        mBoard.mGame.mShakeValues[0] = shakeValue * 1.0f;
                        mBoard.mGame.mShakeValues[1] = 15;
                        mBoard.mGame.mShakeValues[2] = shakeValue * 0.03f;
                        mBoard.mGame.mShakeValues[3] = shakeValue * 0.03f;
                        mBoard.mGame.mShakeValues[4] = shakeValue * maxPlayerVel;
                        mBoard.mGame.mShakePosition = mPlayerPosition * mBoard.mScale + mBoard.mCenterPos;
                    }
                    else
                    {
                        mBoard.mGame.mShakeValues[0] = 0;
                        mBoard.mGame.mShakeValues[2] = 0;
                    }
                    mPlayerHurtable = false;
                    mBallAnimTransition = Math.Min(1, mBallAnimTransition + time * 4);
                    mBallAnimation = BallAnimation.Jump;
                    mBombTimer += time;

                    // Gravity is 120 ball radii per second squared, pulling down.
                    float gravity = -120.0f * mBallRadius;

                    // Only BombExploding takes this rising branch; BoomExploding always goes to
                    // the else branch. The velocity is updated before the position, so each step
                    // uses the new velocity plus the half-gravity term. A 100-radius launch
                    // reaches its apex after about 100/120 ≈ 0.83 s. Horizontal motion stays at
                    // zero while rising.
                    if (mJumpVel > 0 && mState != BallState.BoomExploding)
                    {
                        mBallVX = 0;
                        mBallVY = 0;

                        mJumpVel += gravity * time;
                        mBallZ += mJumpVel * time + 0.5f * gravity * time * time;

                        // While the player ball rises, it checks the high floating green crystals
                        // for collisions on every call, using throwaway velocity refs.
                        if (mIsPlayer)
                        {
                            for (int i = 0; i < mBoard.mArbitraryObjects.Count; i++)
                            {
                                Pieces piece = mBoard.mArbitraryObjects[i];
                                if (piece.mPieceType == Pieces.PieceType.Crystal_Green_Float_High)
                                {
                                    float refX = 0;
                                    float refY = 0;
                                    ProcessPieceCollision(time, ref piece, ref refX, ref refY);
                                }
                            }
                        }

                        return true;
                    }
                    else
                    {
                        // The horizontal speed is capped at maxPlayerIceVel while keeping its
                        // direction. A velocity of (3, 4), length 5, with a cap of 2.5 becomes
                        // (1.5, 2). In this branch only mJumpVel changes; mBallZ is not integrated
                        // here.
                        float xySpeed = new Vector2(mBallVX, mBallVY).Length();

                        float maxSpeed = maxPlayerIceVel;
                        if (xySpeed > maxSpeed)
                        {
                            mBallVX = (mBallVX) * maxSpeed / xySpeed;
                            mBallVY = (mBallVY) * maxSpeed / xySpeed;
                        }

                        mJumpVel += gravity * time;
                        // The ball lands when it is below 2 board ball radii and falling. The
                        // impact intensity is |mJumpVel| × 350, clamped to 0..1000; a speed of 2
                        // gives 700 and a hit rumble of 0.7.
                        if (mBallZ < mBoard.mBallRadius * 2 && mJumpVel < 0)
                        {
                            float intensity = (float)Math.Abs(mJumpVel) * 350;              

                            intensity = Math.Min(1000, intensity);

                            intensity = Math.Max(0, intensity);

                            // A bomb landing bounces: the height is set to 0.02 and the velocity
                            // is reversed at 20%. A boom landing keeps both. Either way the ball
                            // returns to Normal with no horizontal velocity.
                            if (mState == BallState.BombExploding)
                            {
                                mBallZ = 0.02f;
                                mJumpVel = -mJumpVel * 0.2f;
                            }

                            mState = BallState.Normal;
                            mBallVX = 0;
                            mBallVY = 0;

                            AudioManager.SoundInstance ins = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.Impact_Dirt, mPlayerPosition * mBoard.mScale * (1 + mFloorPosition) + mBoard.mCenterPos, mPlayerPosition, mPlayerRotation, GetAudioDirection());

                            mBoard.mGame.mAudioManager.SetIntensity(ins, intensity);
                            mBoard.mGame.mAudioManager.Play(ins);

                            mBallHitRumble = intensity / 1000;
                        }

                        // While falling, fire input and the camera keep updating, and the method
                        // returns false.
                        UpdateBallFire((PlayerIndex)mPlayerNo, time, data);

                        AutoCameraUpdate(time, spinRadius);

                        UpdateCameraRotation();
                        return false;
                    }
                // Each call moves the ball 4 × time of the remaining gap toward mEndPosition. At
                // 60 calls per second that is about 6.7% per call, so the ball approaches the
                // point without quite reaching it. mPlayerOrigin follows the ball, and
                // SetAllSpawnToEnding runs on every call.
                case BallState.EndWaitForOtherPlayer:
                case BallState.Ending:
                case BallState.Teleport:

                    mPlayerHurtable = false;
                    Vector3 diff = mEndPosition - mPlayerPosition;

                    mPlayerPosition += diff * time * 4.0f;

                    
                    SetBallAudioAndRumbleSpeed(0);                    
                    mPlayerOrigin = mPlayerPosition;


                    SetAllSpawnToEnding();

                    // In Ending, the board's zoom camera is switched to the exit view.
                    if (mState == BallState.Ending)
                    {
                        mBoard.mCurrentZoomCameraType = GameBoard.CameraZoomTypes.OnExit;
                    }

                    // A waiting ball moves to Ending once every player has finished, with the same
                    // effects as the last branch of EndStart.
                    if (mState == BallState.EndWaitForOtherPlayer && mBoard.IsAllPlayersFinished() == true)
                    {
                        mBoard.mGame.mGameFinished = true;
                        mTransitionValue = 0;
                        mState = BallState.Ending;
                        mBallZ = mFloorPosition;
                    }
                    return true;
                // The spin sound plays only when mTransitionValue is exactly 0, so this state must
                // be entered with it at 0. At 0.4 per second the phase lasts 2.5 s, and the strict
                // > 1 test ends it just after that.
                case BallState.EndBallLaunch_Bonus_Start:

                    if (mTransitionValue == 0)
                    {
                        PlaySound(AudioManager.SoundName.CrittersEndOfLevelSpinning);
                    }

                    float prevTransition = mTransitionValue;
                    mTransitionValue += time * 0.4f;

                    // Comparing the previous and current values makes the end particle effects
                    // start exactly once, when the counter crosses 0.10, about 0.25 s in.
                    if (prevTransition < 0.10f && mTransitionValue >= 0.10f)
                    {
                        mBoard.CreateEndParticleEffects();
                    }

                    // The spawn speed boost grows with the transition, from 0 up to
                    // kPlayerHurtTime.
                    mSpawnSpeedBoost = mTransitionValue * kPlayerHurtTime;
                    if (mTransitionValue > 1.0f)
                    {
                        mState = BallState.EndBallLaunch_Bonus;
                    }

                    return true;
                // In one call, starts a teleport transition for every player on the board toward
                // moon 1, beginning at 0 with a zero previous position. mPlayerAnimNo is shared by
                // all players and set to 1. The ball then sits in EndBallLaunch_Bonus_Done.
                case BallState.EndBallLaunch_Bonus:

                    for (int i = 0; i < mBoard.mNumPlayers; i++)
                    {
                        mBoard.mGame.mTeleportTransition[i] = true;
                        mBoard.mGame.mTeleportPrevPlayerPos[i] = Vector3.Zero; ;
                        mBoard.mGame.mPlayerAnimNo = 1;
                        mBoard.mGame.mTeleportTransitionValue[i] = 0;
                        mBoard.mGame.mTeleportTransitionMoon[i] = 1;
                    }
                    mState = BallState.EndBallLaunch_Bonus_Done;

                    return true;
                case BallState.EndBallLaunch_Bonus_Done:
                    return true;
                // Sets the game state to world select, runs the state transitions, and then copies
                // the current state into mPrevGameState. The ball's own state is not changed here.
                case BallState.EndBallLaunch_NoBonus:

                    mPlayerHurtable = false;
                    SetBallAudioAndRumbleSpeed(0);

                    mBoard.mGame.mGameState = MainGame.GameState.WorldSelectFromLevel;
                    mBoard.mGame.PerformStateTransitions();
                    mBoard.mGame.mPrevGameState = mBoard.mGame.mGameState;

                    return true;
                // The stop and done states do nothing but report true.
                case BallState.EndBallLaunch_Stop:

                    return true;
                case BallState.Done:
                    return true;
            }

            // Reached by the break cases and by every state not listed above, such as Normal.
            return false;
        }
    }
}
