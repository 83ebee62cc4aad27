/*
 * Holds the ball's state enums, its per-player data records and its heads-up display logic, and
 * draws the held gun, the gun's muzzle spark and the floating HUD above the ball. UpdateHUD runs
 * each frame with the elapsed time. It creates five PlayerHUD slots on first use, re-arms each
 * slot while its condition holds (boost, hearts, slowdown, reversed controls, fire prompt), and
 * advances each slot's fade and timeout. DrawHUD reads those slots to place camera-facing quads
 * and numbers above the ball, and skips any slot that is still null. The gun pass in DrawHUD
 * stores mFireGunPosition, which the magnet branch reuses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace WindowsGame1
{
    public partial class Ball
    {

        /// <summary>
        /// Lifecycle states of the ball. DrawHUD draws the gun in any state, but it draws the HUD
        /// slots only while mState is Normal.
        /// </summary>
        public enum BallState
        {
            Start = 0,
            Normal,
            Restart,
            RestartPopUp,
            FallWaitRestart,
            TransportStart,
            Transport,
            Hurt,
            EndStart,
            EndWaitForOtherPlayer,
            Ending,

            EndBallLaunch_Bonus_Start,
            EndBallLaunch_Bonus,
            EndBallLaunch_Bonus_Done,
            EndBallLaunch_NoBonus,
            EndBallLaunch_Stop,

            Squish,
            Squish_Wait,
            Dead,

            BombStart,
            BombTicker,
            BombExploding,

            BoomStart,
            BoomExploding,

            FlipStartState,
            FlipEndState,

            PortalStartState,
            PortalInState,
            PortalOutState,
            PortalEndState,
            Teleport,
            SuckedIn,
            SuckedInAlready,

            Done,
            FadeIn,
        };
        /// <summary>
        /// Starts in Normal. Any other value makes DrawHUD return after the gun pass, so no HUD
        /// slot is drawn.
        /// </summary>
        public BallState mState = BallState.Normal;

        public enum PlayerSpawnMode
        {
            None = 0,
            InitialSpawn,
            FollowPlayer,
            EndingIdle,
            AttachToDoor,
            AttachToDoorInActive,
            GunFire,
            GunFireReturn,
            FlyingAway,
            GettingSuckedIn,
            SuckedIn,
            CritterHelpingActive,
            CritterHelpingInactive,
        }

        public enum BallAnimation
        {
            None = 0,
            EarsWiggle,
            EarRotation,
            PlayerShake,
            Jump,
            SlipperyFloor,
        };
        public enum BallEmotion
        {
            None = 0,
            Happy,
            Surprised,
            Panic,
            Angry,
        };

        public float mPreUpdateTime = 0.5f;

        public float mEnemyLightMove = 1.0f;
        public Vector3[] mOverlayArrowPosition = new Vector3[5];

        public Vector3 mOverlayDirection = Vector3.Zero;
        public int mMPFloorToggle = -1;
        public int mMPWallToggle = -1;

        /// <summary>
        /// Fixed pool of 20 structs. Because CollisionStores is a value type, each element exists
        /// as soon as the array is created, with no per-element allocation.
        /// </summary>
        public Ball.CollisionStores[] mNumCollsionStores = new Ball.CollisionStores[20];
        public List<Ball.PlayerSpawn> mPlayerSpawns = new List<Ball.PlayerSpawn>(100);

        public Vector3[] mNumPlayerShadows = new Vector3[5];
        public Matrix[] mPlayerShadowMatrix = new Matrix[5];

        public float mBallGrowthRadius = 1;
        public float mBallTargetGrowth = 1;

        public Vector3 mHitByFireDir = Vector3.Zero;

        public class BallFire
        {
            public bool mActive;
            public Vector3 mPos;
            public Vector3 mCamRot;
            public Vector3 mRot;
            public Vector3 mUp;
            public Vector3 mPrevPlayerPos;
            public float mDirX;
            public float mDirY;
            public float mVelX;
            public float mVelY;
            public float mTimer;
            public float mHeight;
            public float mInactiveTimer;

            public bool mOnFire;
        };
        List<BallFire> mBallFire = new List<BallFire>(16);

        Vector2 mLastFireThumbStick = Vector2.Zero;
        public Vector3 mFireGunPosition = Vector3.Zero;
        public Vector3 mFireMagnetDest = Vector3.Zero;
        public bool mIsPlayer = true;

        public Vector3 mPlayerPosition = new Vector3(0, 1, 0);
        public Vector3 mPlayerRotation = new Vector3(1, 0, 0);
        public Vector3 mPlayerCameraRotation = new Vector3(1, 0, 0);
        public Vector3 mFaceDirection = new Vector3(1, 0, 0);
        public Vector3 mFaceDirectionBlend = new Vector3(1, 0, 0);
        public Vector3 mSnowPlayerPosition = new Vector3(0, 1, 0);
        public Vector3[] mParticlePositions = new Vector3[6];

        public bool mPlayerHurtable = true;
        public float mBlinkTimer = 1;

        public struct CollisionStores
        {
            public float mDotProduct;
            public float mNormX;
            public float mNormY;
            public float mReflectionVal;
            public float mVXRot;
            public float mVYRot;
            public float mVrX;
            public float mVrY;
            public Vector3 mCollisionPos;
        };

        /// <summary>
        /// Entry kept in mPlayerSpawns, whose behaviour is chosen by a PlayerSpawnMode. Each
        /// instance allocates its own 30-slot position and time arrays when it is created.
        /// </summary>
        public class PlayerSpawn
        {
            public Vector3 mPos;
            public Vector3 mRot;
            public Vector3 mOriginalPos;
            public float mFloat;
            public float mInterpolate;

            public PlayerSpawnMode mSpawnMode;
            public BallFire mAttachedBallFire;
            public Vector3 mDoorPosition;
            public int mPlayerNo;

            public BallEmotion mBallEmotion;
            public float mEmotionTimeLeft;
            public float mEmotionTimer;

            public float mFollowPlayerTimer;

            public bool mIsArrow;

            public int mCritterID;
            public int mPieceID;

            public int mPrevIdx;
            public Vector3[] mPrevPos = new Vector3[30];
            public float[] mPrevTime = new float[30];
        };

        Vector3[] mStringPositions = new Vector3[6];
        Vector3[] mStringTargetPositions = new Vector3[6];
        Vector3[] mStringVelocities = new Vector3[6];
        public float mCreatureAlpha = 1;
        public float mCreatureDisplayTimer = 3;

        public Matrix mTeleportMatrix = Matrix.Identity;
        public float mTeleportScale = 1;
        public Vector3 mTeleportVector = Vector3.Zero;

        Pieces.LineCollision mTempCollision = new Pieces.LineCollision();

        bool mStartPositionPuff = true;

        /// <summary>
        /// One floating HUD element. mShown keeps it in the update and draw passes. mHUDTimeOut
        /// counts down while it is shown, and mStopDisplay switches the fade from rising to
        /// falling. mHUDFade stays within 0 to 1 and drives both the alpha and mYPos. Only slot 4
        /// accumulates mCustomTimer, and only slots 2 and 3 set mTimerDisplay.
        /// </summary>
        public class PlayerHUD
        {
            public bool mShown = false;
            public bool mStopDisplay = false;
            public float mHUDTimeOut = 0;
            public float mHUDFade = 0;
            public float mYPos = 0;
            public float mYPosOrigin = 0;
            public float mCustomTimer = 0;
            public int mTimerDisplay = 0;
            public bool mFlashing = false;
        };
        /// <summary>
        /// The slots by index are 0 boost bar, 1 hearts, 2 slowdown countdown, 3 reversed-controls
        /// countdown and 4 fire-stick prompt. Entries start null and are created by UpdateHUD.
        /// </summary>
        public PlayerHUD[] mPlayerHUD = new PlayerHUD[5];
        /// <summary>
        /// Heart count seen on the previous UpdateHUD. The starting value of -1 differs from any
        /// real count, so the first frame always shows the hearts slot.
        /// </summary>
        public int mLastPlayerLife = -1;
        public int mLastNumCritters = -1;
        Vector3 mHUDPos = Vector3.Zero;
        Vector3 mHUDPlayerCachePosition = Vector3.Zero;

        /// <summary>
        /// Advances every HUD slot by the frame time. The switch re-arms a slot (shown, not
        /// stopping, fresh timeout) on each frame its trigger holds. The common block after it then
        /// counts the timeout down, moves the fade toward 1 or 0, and hides the slot once it has
        /// fully faded out.
        /// </summary>
        public void UpdateHUD( float time )
        {
            if (mBoostTimer > 0)
            {
                mPlayerHUD[0].mShown = true;
                mPlayerHUD[0].mHUDTimeOut = 1.0f;
                mPlayerHUD[0].mYPos = -3.5f;
            }

            for (int i = 0; i < 5; i++)
            {
                // Set only on the frame a slot's record is created. This forces the hearts slot to
                // appear at once.
                bool justSpawned = false;

                if (mPlayerHUD[i] == null)
                {
                    mPlayerHUD[i] = new PlayerHUD();
                    mPlayerHUD[i].mShown = false;
                    mPlayerHUD[i].mCustomTimer = 0;

                    justSpawned = true;
                }
                switch (i)
                {
                    case 0:
                        if (mBoostTimer > 0)
                        {
                            mPlayerHUD[0].mShown = true;
                            mPlayerHUD[0].mStopDisplay = false;
                            mPlayerHUD[0].mHUDTimeOut = 1.0f;
                            mPlayerHUD[0].mYPos = -3.5f;
                        }
                        break;
                    case 1:
                        // Re-arms the hearts slot when the count changed, on every frame while 2
                        // or fewer hearts remain, and on creation. So at low health the slot never
                        // times out.
                        if (mLastPlayerLife != mBoard.mGame.mPlayerHearts[mPlayerNo] || mBoard.mGame.mPlayerHearts[mPlayerNo] <= 2 || justSpawned )
                        {
                            mLastPlayerLife = mBoard.mGame.mPlayerHearts[mPlayerNo];
                            mPlayerHUD[1].mShown = true;
                            mPlayerHUD[1].mStopDisplay = false;
                            mPlayerHUD[1].mHUDTimeOut = 2.0f;
                            // Vertical offset that mYPos approaches as this slot fades in.
                            mPlayerHUD[1].mYPosOrigin = Ball.kPlayerHurtTime;
                            // Flashing is chosen each time the slot is re-armed, from the board's
                            // heart-flash value being above 0.5.
                            mPlayerHUD[1].mFlashing = mBoard.mHeartFlash[mPlayerNo] > 0.5f;
                        }
                        break;
                    case 2:
                        if (mSlowdown)
                        {
                            mPlayerHUD[2].mShown = true;
                            mPlayerHUD[2].mStopDisplay = false;
                            // A 0.01 timeout keeps this slot up only while mSlowdown re-arms it
                            // every frame. The fade-out starts shortly after the effect ends.
                            mPlayerHUD[2].mHUDTimeOut = 0.01f;
                            mPlayerHUD[2].mYPosOrigin = Ball.kPlayerHurtTime;
                            // The cast truncates, so a timer of 3.9 displays as 3.
                            mPlayerHUD[2].mTimerDisplay = (int)mSlowdownEffectTimer;
                            mPlayerHUD[2].mFlashing = false;
                        }
                        break;
                    case 3:
                        if (mReversed)
                        {
                            mPlayerHUD[3].mShown = true;
                            mPlayerHUD[3].mStopDisplay = false;
                            mPlayerHUD[3].mHUDTimeOut = 0.01f;
                            mPlayerHUD[3].mYPosOrigin = Ball.kPlayerHurtTime;
                            mPlayerHUD[3].mTimerDisplay = (int)mReversedEffectTimer;
                            mPlayerHUD[3].mFlashing = false;
                        }
                        break;
                    case 4:
                        if (mPressFireButton)
                        {
                            mPlayerHUD[4].mShown = true;
                            mPlayerHUD[4].mStopDisplay = false;
                            mPlayerHUD[4].mHUDTimeOut = 0.2f;
                            mPlayerHUD[4].mYPosOrigin = 2.0f;
                            // Grows only while the prompt is active and is never reset here.
                            // DrawHUD feeds it to a sine to bob the instruction text.
                            mPlayerHUD[4].mCustomTimer += time;
                        }
                        break;
                }
                if (mPlayerHUD[i].mShown)
                {
                    mPlayerHUD[i].mHUDTimeOut -= time;

                    if (!mPlayerHUD[i].mStopDisplay)
                    {
                        // Fades in at 4 units per second. At 60 frames per second each frame adds
                        // about 0.067, so the fade is full after 15 frames (0.25 s).
                        mPlayerHUD[i].mHUDFade = Math.Min(1, mPlayerHUD[i].mHUDFade + time * 4f);
                    }
                    else
                    {
                        // Math.Max clamps the fade to exactly 0. The equality test below depends
                        // on that.
                        mPlayerHUD[i].mHUDFade = Math.Max(0, mPlayerHUD[i].mHUDFade - time * 4f);
                    }

                    if (i != 0)
                    {
                        // Slot 0 keeps the fixed mYPos set above. The other slots slide from 0 to
                        // mYPosOrigin in step with the fade, so they rise as they appear.
                        mPlayerHUD[i].mYPos = mPlayerHUD[i].mYPosOrigin * mPlayerHUD[i].mHUDFade;
                    }
                    // A timeout below zero switches the slot to fading out. The slot is hidden
                    // only once its fade reaches 0. If the slot is re-armed before then,
                    // mStopDisplay is cleared and it fades back in without disappearing.
                    if (mPlayerHUD[i].mHUDTimeOut < 0)
                    {
                        mPlayerHUD[i].mStopDisplay = true;
                        if (mPlayerHUD[i].mHUDFade == 0)
                        {
                            mPlayerHUD[i].mShown = false;
                        }
                    }
                }
            }

            float followSpeed = maxPlayerIceVel;
            // Exponential follow with a blend weight of time times maxPlayerIceVel. For example, a
            // weight of 0.25 moves mHUDPos a quarter of the remaining distance toward the ball's
            // current position this frame.
            mHUDPos = GetCalculatedPositionWithZ() * (time * followSpeed) + mHUDPos * (1 - time * followSpeed);
        }
        /// <summary>
        /// Snapshots the ball's current calculated position into mHUDPlayerCachePosition.
        /// </summary>
        public void CacheHUDPlayerPosition()
        {
            mHUDPlayerCachePosition = GetCalculatedPositionWithZ();
        }


        /// <summary>
        /// Draws a camera-facing quad centred on pos. The quad is built from the normalized view
        /// direction and camera up vector of this ball's player on the board.
        /// </summary>
        public void DrawCritterSpawnSpark(Vector3 pos)
        {
            Vector3 CameraToPlayerVector = mBoard.GetLookAtPosition(mPlayerNo) - mBoard.GetLookFromPosition(mPlayerNo);
            CameraToPlayerVector.Normalize();

            Vector3 camUp = mBoard.GetUpVector(mPlayerNo);

            camUp.Normalize();

            Vector3 rightVector = Vector3.Cross(CameraToPlayerVector, camUp);
            // Half-size of the quad is mBallRadius times 3.5 times (1 + mFloorPosition). For
            // example, a radius of 0.1 with mFloorPosition 0 gives a half-width of 0.35.
            rightVector *= mBallRadius * 3.5f * (1.0f + mFloorPosition);
            camUp *= mBallRadius * 3.5f * (1.0f + mFloorPosition);

            mBoard.mGame.mRender.DrawTexture( mBoard.mGame.mParticleManager.mTextures[7], pos - rightVector - camUp, pos - rightVector + camUp, pos + rightVector - camUp, pos + rightVector + camUp, 0x08C0C0C0 );

        }


        /// <summary>
        /// Draws the gun first, in any state. It then returns early during scripted sequences,
        /// dialogs, any state other than Normal or a disabled ball, and otherwise draws the shown
        /// HUD slots stacked upward above the ball.
        /// </summary>
        public void DrawHUD()
        {
            if (mIsPlayer)
            {
                if (mFireEnabled)
                {
                    Vector3 dir = mFireDirection;

                    // The cross product of the fire direction and the player's position vector
                    // gives a sideways axis, used to shift the gun one ball radius to the side.
                    Vector3 dirRight = Vector3.Cross(dir, mPlayerPosition);

                    // Lifts the gun off the ball along the position vector by 1 + 3·radius +
                    // mBallZ, then nudges it forward and sideways before scaling into board space.
                    // The result is stored in mFireGunPosition.
                    Vector3 calcPos = mBoard.mScale * (mPlayerPosition * (1 + mBallRadius * 3 + mBallZ) + dir * mBallRadius * 0.5f + dirRight * mBallRadius * 1.0f) * 1.0f + mBoard.mCenterPos;
                    mFireGunPosition = calcPos;
                    // Orients the gun model so it points along the fire direction, with the
                    // player's position vector as its up axis.
                    Matrix rotMatrix = Matrix.CreateWorld(new Vector3(0, 0, 0), dir, mPlayerPosition);

                    Matrix targetMatrix = rotMatrix * Matrix.CreateScale(mBoard.mBallRadius * 1.0f * mBoard.mScale) * Matrix.CreateTranslation(calcPos);
                    mBoard.mGame.mArtManager.SetWorld(targetMatrix);

                    // draw gun

                    mBoard.mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.Gun1, 0.0f);

                    // While mShootSparkEffectTimer is non-negative, draws two stacked spinning
                    // billboard quads at the gun's muzzle.
                    if (mShootSparkEffectTimer >= 0)
                    {
                        Vector3 CameraToPlayerVector = CameraManager.GetCamera(mPlayerNo).CameraTarget - CameraManager.GetCamera(mPlayerNo).CameraPosition;
                        CameraToPlayerVector.Normalize();

                        Vector3 camUp = CameraManager.GetCamera(mPlayerNo).CameraUp;
                        camUp.Normalize();

                        // Spins the camera up vector about the view axis by mGenericTimer times
                        // maxEnemyVel, so the first spark layer rotates over time.
                        Matrix mat = Matrix.CreateFromAxisAngle(CameraToPlayerVector, mBoard.mGenericTimer * maxEnemyVel);
                        camUp = Vector3.Transform(camUp, mat);

                        Vector3 rightVector = Vector3.Cross(CameraToPlayerVector, camUp);

                        uint alpha = 0xFF80FFFF;

                        // Spark size is 4 times the value GameMath.GetValueFromZeroToOneToZero
                        // returns for the current timer, times the board's ball radius.
                        float mBallRadiusCam = 4.0f * GameMath.GetValueFromZeroToOneToZero(mShootSparkEffectTimer, 0.5f);
                        float mBallUpCam = mBoard.mBallRadius * mBallRadiusCam;
                        float mBallRightCam = mBoard.mBallRadius * mBallRadiusCam;

                        // The muzzle point (0, 0, -1.55) in gun model space, moved into the world
                        // by the gun's matrix. It is then pulled toward the camera so the spark
                        // draws in front of the gun model.
                        Vector3 minDelta = Vector3.Transform(new Vector3(0, 0, -1.55f), targetMatrix) - CameraToPlayerVector * mBallRadius * 1.5f * (1 + mFloorPosition);

                        mBoard.mGame.mRender.DrawTexture(mBoard.mGame.mParticleManager.mTextures[8],
                            minDelta - rightVector * mBallUpCam - camUp * mBallRightCam,
                            minDelta - rightVector * mBallUpCam + camUp * mBallRightCam,
                            minDelta + rightVector * mBallUpCam - camUp * mBallRightCam,
                            minDelta + rightVector * mBallUpCam + camUp * mBallRightCam, alpha, alpha, 1.0f, 0.0f);

                        // The second layer is 75% of the first layer's size.
                        mBallUpCam *= 0.75f;
                        mBallRightCam *= 0.75f;

                        alpha = 0xFFFFFFFF;

                        mat = Matrix.CreateFromAxisAngle(CameraToPlayerVector, mBoard.mGenericTimer * 15.0f);
                        camUp = Vector3.Transform(camUp, mat);
                        // Both basis vectors get the same extra rotation, so they stay
                        // perpendicular and the second quad stays square.
                        rightVector = Vector3.Transform(rightVector, mat);

                        mBoard.mGame.mRender.DrawTexture( mBoard.mGame.mParticleManager.mTextures[ 8 ],
                            minDelta - rightVector * mBallUpCam - camUp * mBallRightCam,
                            minDelta - rightVector * mBallUpCam + camUp * mBallRightCam,
                            minDelta + rightVector * mBallUpCam - camUp * mBallRightCam,
                            minDelta + rightVector * mBallUpCam + camUp * mBallRightCam, alpha, alpha, 1.0f, 0.0f );
                    }
                }

                if (mFireMagnet)
                {
                    // Once the magnet interpolation reaches the halfway point and a piece is held,
                    // the gun is drawn attached to that piece instead of the ball.
                    if ( mFireMagnetInterpolate >= 0.5f && mFireMagnetPiece != null )
                    {
                        Vector3 calcPos = mFireMagnetPiece.GetCalcPos();

                        Matrix rotMatrix = Matrix.CreateWorld(new Vector3(0, 0, 0), mFireMagnetPiece.mRot, mFireMagnetPiece.mPos);

                        // The offset (2.75, 0.75, 0) is applied in the piece's local space, before
                        // the board rotation, the piece orientation and the scale, so it moves
                        // with the piece.
                        Matrix targetMatrix = Matrix.CreateTranslation(2.75f, 0.75f, 0) * mBoard.mRotateMatrix * rotMatrix * Matrix.CreateScale(mBoard.mBallRadius * 1.0f * mBoard.mScale) * Matrix.CreateTranslation(calcPos);
                        mBoard.mGame.mArtManager.SetWorld(targetMatrix);
                        mBoard.mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.Gun1, 0.0f);
                    }
                    else
                    {
                        // Until then, the gun stays at mFireGunPosition, the position last
                        // computed by the fire-enabled branch.
                        Matrix rotMatrix = Matrix.CreateWorld(new Vector3(0, 0, 0), mFireDirection, mPlayerPosition);
                        Matrix targetMatrix = rotMatrix * Matrix.CreateScale(mBoard.mBallRadius * 1.0f * mBoard.mScale) * Matrix.CreateTranslation(mFireGunPosition);
                        mBoard.mGame.mArtManager.SetWorld(targetMatrix);
                        mBoard.mGame.mArtManager.DrawLevelObject(ArtManager.ModelName.Gun1, 0.0f);
                    }
                }
            }

            // No HUD is drawn during scripted piece or boss sequences, while a character dialog is
            // open, in any state other than Normal, or while the ball is disabled.
            if (mBoard.mNISPieceSequence || mBoard.mBossNISActivated || mBoard.mCharacterDialog != null || mState != BallState.Normal || !mEnabled)
            {
                return;
            }
            

            // Camera-facing basis for the HUD quads: view direction, up and right.
            Vector3 CameraToPlayerVector2 = CameraManager.GetCamera(mPlayerNo).CameraTarget - CameraManager.GetCamera(mPlayerNo).CameraPosition;
            CameraToPlayerVector2.Normalize();

            Vector3 camUp2 = CameraManager.GetCamera(mPlayerNo).CameraUp;
            camUp2.Normalize();
            Vector3 rightVector2 = Vector3.Cross(CameraToPlayerVector2, camUp2);

            // One HUD unit is the board ball radius times the board scale. All slot sizes and
            // offsets are multiples of it.
            float dist = mBoard.mBallRadius * mBoard.mScale;

            Vector3 midPos = CameraManager.GetCamera(mPlayerNo).CameraTarget - mBoard.mCenterPos;
            midPos.Normalize();
            float mlocalBallZ = mBallZ;
            if (mState == BallState.BoomExploding || mState == BallState.BombExploding || mState == BallState.Transport)
            {
                mlocalBallZ = 0;
            }

            midPos *= (mlocalBallZ - mFloorPosition);

            // Base height of the stack in HUD units. Each shown slot other than 0 adds its mYPos,
            // so later slots sit higher.
            float offsetY = 2.5f;

            for (int i = 0; i < 5; i++)
            {
                if (mPlayerHUD[i] != null && mPlayerHUD[i].mShown) 
                {
                    float targetWidth = dist;
                    float targetHeight = dist;
                    float targetFade = 1.0f;
                    Vector3 renderPos = GetCalculatedPositionWithZ();
                    // Pulls the anchor toward the camera by 5.5 ball radii, so the HUD draws in
                    // front of the ball, then lifts it along camera up by (offsetY + mYPos) units.
                    Vector3 targetPos = renderPos - CameraToPlayerVector2 * mBallRadius * 5.5f * (1 + mFloorPosition) * mBoard.mScale + camUp2 * (offsetY + mPlayerHUD[i].mYPos) * dist;

                    Texture2D renderTexture = null;
                    // Two-thirds of the fade as a byte, copied into all four channels. A fade of 1
                    // gives 510 / 3 = 170, which is 0xAAAAAAAA.
                    uint fadeMult = (2 * ((uint)((mPlayerHUD[i].mHUDFade) * 255)) / 3);
                    fadeMult = fadeMult << 24 | fadeMult << 16 | fadeMult << 8 | fadeMult;
                    // The full fade as a byte in every channel. A fade of 0.5 gives 127, which is
                    // 0x7F7F7F7F.
                    uint solidAlpha = ((uint)((mPlayerHUD[i].mHUDFade) * 255));
                    solidAlpha = solidAlpha << 24 | solidAlpha << 16 | solidAlpha << 8 | solidAlpha;
                    switch (i)
                    {
                        case 0:
                            renderTexture = mBoard.mGame.mBoostTexture;
                            targetWidth *= 2;
                            targetHeight *= 0.25f;
                            if (mBoostTimer > 0)
                            {
                                // Fill from mBoostTimer. A timer of 2.0 gives 1 − 1.25/1.25 = 0,
                                // 1.375 gives 0.5, and 0.75 or less gives 1.
                                targetFade = 1 - Math.Max(0, (mBoostTimer - ( 2.0f - 1.25f ) ) / 1.25f);
                            }
                            else
                            {
                                renderTexture = mBoard.mGame.mBoost2Texture;
                            }
                            // The bar is drawn only while partly filled. When mBoostTimer is 0 or
                            // below, targetFade stays 1 and nothing is drawn.
                            if (targetFade < 1.0f)
                            {
                                // The left edge stays fixed at −width. The right edge moves to
                                // −width + 2·width·targetFade, so the bar grows from left to
                                // right.
                                Vector3 upVec = rightVector2 * targetWidth * 2 * targetFade - rightVector2 * targetWidth;

                                mBoard.mGame.mRender.DrawTexture(renderTexture, targetPos - rightVector2 * targetWidth - camUp2 * targetHeight, targetPos - rightVector2 * targetWidth + camUp2 * targetHeight, targetPos + upVec - camUp2 * targetHeight, targetPos + upVec + camUp2 * targetHeight, fadeMult, fadeMult, targetFade, 0.0f);
                            }
                            break;
                        case 1:
                            targetWidth *= 0.5f;
                            targetHeight *= 0.4f;
                            int maxLives = mBoard.mGame.mPlayerHearts[mPlayerNo];
                            // Each icon stands for two heart units, so the loop steps j by 2.
                            for (int j = 0; j < maxLives; j += 2)
                            {
                                if (mPlayerHUD[i].mFlashing)
                                {
                                    renderTexture = mBoard.mGame.mLifeTexture2;
                                }
                                else
                                {
                                    renderTexture = mBoard.mGame.mLifeTexture;
                                }
                                targetFade = 1.0f;
                                // With an odd count, the last icon covers one unit and is drawn
                                // half-width. For example, 5 hearts gives icons at j = 0, 2 and 4,
                                // and the one at j = 4 is half.
                                if (j + 1 == maxLives)
                                {
                                    targetFade = 0.5f;
                                }

                                // Icons start half the heart count to the left of the anchor and
                                // are placed at j units. Each one spans 1.75 units, or 0.875 when
                                // halved.
                                Vector3 heartTexturePos = targetPos - rightVector2 * targetWidth * (float)maxLives / 2.0f + rightVector2 * targetWidth * (float)j;
                                Vector3 targetMaxPos = targetPos - rightVector2 * targetWidth * (float)maxLives / 2.0f + rightVector2 * targetWidth * ((float)j + 1.75f * targetFade);

                                mBoard.mGame.mRender.DrawTexture(renderTexture, heartTexturePos - camUp2 * targetHeight, heartTexturePos + camUp2 * targetHeight, targetMaxPos - camUp2 * targetHeight, targetMaxPos + camUp2 * targetHeight, solidAlpha, solidAlpha, targetFade, 0.0f);
                            }
                            break;
                        case 2:
                            float offsetCountY = 2.5f;
                            // Placed a further 2.5 units higher and nudged slightly to the right.
                            // It is pulled toward the camera with only half the floor factor.
                            targetPos = renderPos + rightVector2 * 0.015f - CameraToPlayerVector2 * mBallRadius * 5.5f * (1 + mFloorPosition / 2) * mBoard.mScale + camUp2 * (offsetY + offsetCountY + mPlayerHUD[i].mYPos) * dist;

                            targetHeight *= 0.75f;
                            // Draws the whole seconds left of the slowdown effect, truncated by
                            // the cast.
                            mBoard.DrawNumber(mPlayerNo, (int)mSlowdownEffectTimer, targetPos, Ball.kPlayerHurtTime, 0, 0xFF3030C0);
                            break;
                        case 3:
                            float offsetCountY2 = 2.5f;
                            targetPos = renderPos + rightVector2 * 0.015f - CameraToPlayerVector2 * mBallRadius * 5.5f * (1 + mFloorPosition / 2) * mBoard.mScale + camUp2 * (offsetY + offsetCountY2 + mPlayerHUD[i].mYPos) * dist;

                            targetHeight *= 0.75f;
                            mBoard.DrawNumber(mPlayerNo, (int)mReversedEffectTimer, targetPos, Ball.kPlayerHurtTime, 0, 0xFF30C030);
                            break;
                        case 4:
                            float offsetCountY3 = 2.5f;
                            // The stick icon is sized by kPlayerHurtTime, and the size is divided
                            // back out after drawing.
                            targetWidth *= kPlayerHurtTime;
                            targetHeight *= kPlayerHurtTime;
                            Vector3 up = rightVector2 * targetWidth;

                            mBoard.mGame.mRender.DrawTexture(mBoard.mGame.mRightStick, targetPos - rightVector2 * targetWidth - camUp2 * targetHeight, targetPos - rightVector2 * targetWidth + camUp2 * targetHeight, targetPos + up - camUp2 * targetHeight, targetPos + up + camUp2 * targetHeight, solidAlpha, solidAlpha, targetFade, 0.0f);

                            targetWidth /= kPlayerHurtTime;
                            targetHeight /= kPlayerHurtTime;

                            // Bobs the instruction text by ±0.25 units, using mCustomTimer at 20
                            // radians per second.
                            float offsetCountY4 = offsetCountY3 + (float)Math.Sin(mPlayerHUD[4].mCustomTimer * 20) * 0.25f;

                            // Pulled 15.5 radii toward the camera, further than the other slots,
                            // so the text draws in front of the stick icon.
                            targetPos = renderPos - CameraToPlayerVector2 * mBallRadius * 15.5f * (1 + mFloorPosition / 2) * mBoard.mScale + camUp2 * (offsetY + offsetCountY4 + mPlayerHUD[i].mYPos) * dist;

                            targetHeight *= 0.75f;
                            mBoard.mGame.mRender.DrawTexture(mBoard.mGame.mInstructionTextures[4], targetPos - rightVector2 * targetWidth - camUp2 * targetHeight, targetPos - rightVector2 * targetWidth + camUp2 * targetHeight, targetPos + up - camUp2 * targetHeight, targetPos + up + camUp2 * targetHeight, fadeMult, fadeMult, targetFade, 0.0f);

                            break;
                    }
                    // Slot 0 adds nothing to the stack height, because its mYPos is a fixed −3.5.
                    if (i != 0)
                    {
                        offsetY += mPlayerHUD[i].mYPos;
                    }
                }
            }
        }

    }
}
