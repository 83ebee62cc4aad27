/*
 * Holds the per-ball state of one ball on a GameBoard: a position, a velocity, jump and floor
 * heights, hurt timers, audio cues and effect flags. SetupBall resets that state for a new ball.
 * It reads mPlayerPosition and mPlayerRotation, so those must be set before it runs.
 * mPlayerPosition is treated as a direction from the board centre, and the position helpers turn
 * it into a world point using the floor or jump offset, the board scale and the centre. HurtPlayer
 * applies a hit with a cooldown kept in mPlayerHurt. SetReturnArea picks the nearest fall-return
 * line once. NaNCheck repairs NaN vectors and reports the first one it finds.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;

namespace WindowsGame1
{
    public partial class Ball
    {
        /// <summary>
        /// Cooldown length that HurtPlayer writes into mPlayerHurt and into the game's HUD
        /// character priority. A hit is only fully applied when mPlayerHurt is exactly zero.
        /// </summary>
        public const float kPlayerHurtTime = 1.5f;
        const int kNumCollisionStores = 20;
        private const float maxPlayerVel = 30f;
        private const float maxPlayerIceVel = 20f;
        private const float maxEnemyVel = 25f;
        /// <summary>
        /// Number of string position, target and velocity slots that SetupBall resets, so those
        /// arrays must hold at least this many entries.
        /// </summary>
        private const int mNumStrings = 6;
        private const int kNumCritterPosHistory = 30;

        /// <summary>
        /// Checks the position, velocity, rotation and camera rotation for NaN. The caller passes
        /// idx to identify the call site, and it is stored as MainGame.mErrorCode. mErrorCodeType
        /// records which check fired: 0 for position, 3 for velocity, 1 for rotation and 2 for
        /// camera. The NaN vectors are replaced with fixed unit values; the velocity fields are
        /// only reported.
        /// </summary>
        private void NaNCheck(int idx)
        {
            if (float.IsNaN(mPlayerPosition.X) || float.IsNaN(mPlayerPosition.Y) || float.IsNaN(mPlayerPosition.Z))
            {
                // NANDone latches, so only the first NaN seen by this ball is printed and
                // recorded. Later NaNs are still repaired but not reported again.
                if (!NANDone)
                {
                    NANDone = true;
                    System.Console.WriteLine("PLAYER NAN " + idx);
                    MainGame.mErrorCode = idx;
                    MainGame.mErrorCodeType = 0;
                }
                // Resets to a unit vector pointing up, which keeps the position usable as a
                // direction from the board centre.
                mPlayerPosition = new Vector3(0f, 1f, 0f);
            }
            if (float.IsNaN(mBallVX) || float.IsNaN(mBallVY))
            {
                if (!NANDone)
                {
                    NANDone = true;
                    System.Console.WriteLine("VEL NAN " + idx);
                    MainGame.mErrorCode = idx;
                    MainGame.mErrorCodeType = 3;
                }
            }
            if (float.IsNaN(mPlayerRotation.X) || float.IsNaN(mPlayerRotation.Y) || float.IsNaN(mPlayerRotation.Z))
            {
                if (!NANDone)
                {
                    NANDone = true;
                    System.Console.WriteLine("ROT NAN " + idx);
                    MainGame.mErrorCode = idx;
                    MainGame.mErrorCodeType = 1;
                }
                // Resets to the unit X axis so that later code multiplying by this rotation gets a
                // finite, non-zero vector.
                mPlayerRotation = new Vector3(1f, 0f, 0f);
            }
            if (float.IsNaN(mPlayerCameraRotation.X) || float.IsNaN(mPlayerCameraRotation.Y) || float.IsNaN(mPlayerCameraRotation.Z))
            {
                if (!NANDone)
                {
                    NANDone = true;
                    System.Console.WriteLine("CAM NAN " + idx);
                    MainGame.mErrorCode = idx;
                    MainGame.mErrorCodeType = 2;
                }
                mPlayerCameraRotation = new Vector3(1f, 0f, 0f);
            }
        }

        /// <summary>
        /// Resets every per-ball field to its starting value and stores the board, the ball system
        /// and the radius. mOriginalBallRadius keeps the starting radius so that later growth can
        /// be measured against it, as HurtPlayer does with its 1.05 factor.
        /// </summary>
        public void SetupBall(BallSystem ballSystem, float ballRadius, GameBoard board)
        {
            mBallSystem = ballSystem;

            mEnemyBallSpike = false;
            mEnemyFollower = false;
            mEnemyLights = false;
            mEnemyLightMove = 1f;
            mPlayerStringsSet = false;
            mBoard = board;
            mBallRadius = ballRadius;
            mBallDisplayRadius = ballRadius;
            mBallGrowTimer = 0;

            mOriginalBallRadius = ballRadius;

            mBallX = 0;
            mBallY = 0;
            mBallVX = 0;
            mBallVY = 0;
            mBallVXAdd = 0;
            mBallVYAdd = 0;
            mBallRotate = 0;
            mOnStepPosition = 0;
            mCameraRotate = 0;

            mJumpVel = 0;
            mBallZ = 0;

            mBallDivisor = 40;

            mNumDied = 0;
            mBallAnimTransition = 1.0f;

            // The return area starts at the current position. SetReturnArea replaces it only if a
            // FallReturnLine is close enough.
            mReturnAreaPosition = mPlayerPosition;

            mBallInSlipperySection = false;
            mBallInIceSection = false;
            mBallRollCue = null;
            mBossHeight = 0;
            mBallHyperSpeedCue = null;

            mRotationMatrix = mOriginRotationMatrix = Matrix.Identity;


            mCreatedParticles = false;
            mBallCollisionTimer = 0.0f;

            mPlayerNo = 0;

            mEnabled = true;
            mDestroyedByCollision = false;

            mBallAnimScaleUp = 0;

            mFloorPosition = mLastFloorPosition = mFloorClampPosition = 0.0f;
            mSlopeAddTarget = 0.0f;
            mSlopeAdd = 0.0f;
            mAccPullX = mAccPullY = 0;

            mCameraPan = 0;
            mCameraDestination = 0;

            mSpawnSpeedBoost = mRaceSpeedBoost = 0;

            mTargeted = false;
            // Random.Next(3) gives 0, 1 or 2, so the first blink comes after a whole value from 1
            // to 3.
            mBlinkTimer = 1 + ParticleSystem.sRandom.Next(3);



            mBallSoundType = 0;

            mSnowTrailEnabled = false;

            mBallAnimation = BallAnimation.None;
            mBallCurrentAnimation = BallAnimation.None;
            mAnimIdleTimer = 0f;

            // Both toggles start at -1, outside any index the toggles might later hold.
            mMPFloorToggle = mMPWallToggle = -1;

            mAnimSound = null;

            mCritterTargetPositionA = mPlayerPosition;
            mCritterTargetPositionBlend = mPlayerPosition;
            // Second critter target, placed one ball radius ahead along the facing rotation.
            // Target A and the blend start at the ball itself.
            mCritterTargetPositionB = mPlayerPosition + mPlayerRotation * mBallRadius;

            mHeldDistance = mHeldDistanceTarget = Vector2.Zero;
            mHeldDistanceDelay = 0;





            // On height-mapped boards, the floor height is the ray-cast hit distance minus the
            // unit radius. For example, a hit at length 1.1 gives 0.1. A hit at 0.95 gives -0.05,
            // which is clamped to -0.02. The floor, the last floor and the jump height all start
            // there, so the ball begins resting on the surface.
            if (mBoard.mAllowHeightMaps)
            {
                float i = System.Math.Max(-0.02f, mBoard.mGame.mArtManager.RayCastModel(mPlayerPosition).Length() - 1.0f);
                mFloorPosition = i;
                mLastFloorPosition = i;
                mBallZ = i;
            }
            mFloorCameraPosition = 0;

            // Every string slot starts pointing straight up with no velocity, so the string
            // simulation begins at rest.
            for (int j = 0; j < mNumStrings; j++)
            {
                mStringPositions[j] = Vector3.Up;
                mStringTargetPositions[j] = Vector3.Up;
                mStringVelocities[j] = Vector3.Zero;
            }

            // Clears the five HUD slots held for this ball.
            for (int k = 0; k < 5; k++)
            {
                mPlayerHUD[k] = null;
            }
            
        }

        ~Ball()
        {
        }

        /// <summary>
        /// Projects c onto the segment from line1 to line2 and returns the nearest point on it. t
        /// is the fraction along the segment, clamped to 0..1. Example: line1=(0,0), line2=(10,0),
        /// c=(4,3) gives dot=40, lenSqr=100, t=0.4 and the result (4,0). For c=(-2,5), t=-0.2 is
        /// clamped to 0 and the result is line1. If line1 equals line2, t is 0/0 = NaN, which
        /// passes both clamps, so the result is NaN.
        /// </summary>
        public Vector2 GetClosestPoint(Vector2 line1, Vector2 line2, Vector2 c, ref float t)
        {
            //calculate vectors from line segment points to point to find

            Vector2 v = c - line1;
            Vector2 u = line2 - line1;

            float lenSqr = u.X * u.X + u.Y * u.Y;
            float dot = (v.X * u.X) + (v.Y * u.Y);
            t = dot / lenSqr;

            if (t < 0)
                t = 0;

            if (t > 1)
                t = 1;

            return line1 + (u * t);
        }

        /// <summary>
        /// Returns the ball's planar board coordinates, not its 3D world position.
        /// </summary>
        public Vector2 GetPosition()
        {
            return new Vector2(mBallX, mBallY);
        }

        /// <summary>
        /// World position on the floor. The direction is scaled by (1 + floor height) and the board
        /// scale, then offset by the board centre. Example: floor 0.1 and scale 2 give
        /// mPlayerPosition * 2.2 + centre.
        /// </summary>
        public Vector3 GetCalculatedPosition()
        {
            return (mPlayerPosition * (1f + mFloorPosition) * this.mBoard.mScale) + this.mBoard.mCenterPos;
        }

        /// <summary>
        /// Same as GetCalculatedPosition, but it uses mBallZ, so the result includes the height of
        /// a jump above the floor.
        /// </summary>
        public Vector3 GetCalculatedPositionWithZ()
        {
            return (mPlayerPosition * (1f + mBallZ) * this.mBoard.mScale) + this.mBoard.mCenterPos;
        }

        public void GetVelocity(ref float x, ref float y)
        {
            x = mBallVX;
            y = mBallVY;
        }

        public void SetVelocity(float x, float y)
        {
            mBallVX = x;
            mBallVY = y;
        }

        /// <summary>
        /// Applies a hit of numHearts from the given piece type. Co-op mode resets the combo timer
        /// and race mode drops the speed boost, even for hits that are later ignored.
        /// </summary>
        public void HurtPlayer(int numHearts, Pieces.PieceType pieceType)
        {
            if (this.mBoard.mGame.mCoopMode)
            {
                this.mBoard.mGame.mComboTimer = 0f;
            }
            if (this.mBoard.mGame.mRaceMode)
            {
                this.mRaceSpeedBoost = 0f;
            }
            // A ball in the bomb ticker state stops its timer sound, returns to Normal and has its
            // cooldown cleared. This forces the full-hit branch below.
            if (this.mState == BallState.BombTicker)
            {
                if (this.mBombTimerCue != null)
                {
                    this.mBoard.mGame.mAudioManager.Stop(this.mBombTimerCue, false);
                }
                this.mPlayerHurt = 0f;
                this.mState = BallState.Normal;
            }
            // A full hit happens only when no cooldown is running. Otherwise the else branch just
            // keeps at least 0.2 of cooldown left.
            if (this.mPlayerHurt == 0.0f)
            {
                // These two values are set before the piece check, so they change even when a
                // grown ball ignores the hit just below.
                this.mBoard.mGame.mHUDCharacterPriority = kPlayerHurtTime;
                this.mBoard.mGame.mStatNoHitBonus = false;
                switch (pieceType)
                {
                    
                    case Pieces.PieceType.Enemy_Blob:
                    case Pieces.PieceType.Enemy_LineMover:
                        // A ball grown to at least 5% above its starting radius ignores blob and
                        // line-mover hits. For example, a radius of 1.05 against 1.0 returns here
                        // with no sound, no heart loss and no cooldown.
                        if (this.mBallRadius >= this.mOriginalBallRadius * 1.05f)
                        {
                            return;
                        }
                        PlaySound(AudioManager.SoundName.ParasiteImpactPlayer);
                        this.mBallHitRumble = 1f;
                        break;
                    case Pieces.PieceType.SpikeBall:
                    case Pieces.PieceType.Enemy_Spike:
                    case Pieces.PieceType.Enemy_Rotating_Spike:
                        if (this.mBallRadius >= this.mOriginalBallRadius * 1.05f)
                        {
                            return;
                        }
                        PlaySound(AudioManager.SoundName.MorningStarImpact);
                        this.mBallHitRumble = 1f;
                        break;
                    // Flame hits set a small burn value and reset the player's face and blink
                    // timers, in addition to the sound, particles and rumble.
                    case Pieces.PieceType.Enemy_FlameThrower:
                        PlaySound(AudioManager.SoundName.Flamed);
                        this.mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, this.mPlayerPosition * (1f + this.mBoard.mBallRadius + this.mFloorPosition), this.mPlayerRotation, this.mBoard.mBallRadius * 0.75f, this.mBoard.mCenterPos, this.mBoard.mScale, 0, null, -1, this.mBoard.mLevelInfo.mInverted);
                        this.mBallHitRumble = 1f;
                        this.mBurnValue = 0.01f;
                        this.mBoard.mGame.mPlayerFaceLeft[this.mPlayerNo] = 0f;
                        this.mBoard.mGame.mPlayerBlinkLeft[this.mPlayerNo] = 0.4f;
                        break;
                    case Pieces.PieceType.Enemy_Bird:
                    // Bird and air-fire hits also set mStopFlybySounds. Apart from that they match
                    // the flame-thrower case.
                    case Pieces.PieceType.Projectile_AirFire:
                        PlaySound(AudioManager.SoundName.Flamed);
                        this.mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, this.mPlayerPosition * (1f + this.mBoard.mBallRadius + this.mFloorPosition), this.mPlayerRotation, this.mBoard.mBallRadius * 0.75f, this.mBoard.mCenterPos, this.mBoard.mScale, 0, null, -1, this.mBoard.mLevelInfo.mInverted);
                        this.mBallHitRumble = 1f;
                        this.mStopFlybySounds = true;
                        this.mBurnValue = 0.01f;
                        this.mBoard.mGame.mPlayerFaceLeft[this.mPlayerNo] = 0f;
                        this.mBoard.mGame.mPlayerBlinkLeft[this.mPlayerNo] = 0.4f;
                        break;
                    case Pieces.PieceType.Enemy_Laser:
                        PlaySound(AudioManager.SoundName.Flamed);
                        this.mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, this.mPlayerPosition * (1f + this.mBoard.mBallRadius + this.mFloorPosition), this.mPlayerRotation, this.mBoard.mBallRadius * 0.75f, this.mBoard.mCenterPos, this.mBoard.mScale, 0, null, -1, this.mBoard.mLevelInfo.mInverted);
                        this.mBallHitRumble = 1f;
                        break;
                    // Electric spinner hits only play a sound, with no rumble or particles.
                    case Pieces.PieceType.ElectricSpinSingle:
                    case Pieces.PieceType.ElectricSpinDual:
                    case Pieces.PieceType.ElectricSpinTri:
                        PlaySound(AudioManager.SoundName.LightSabreImpactPlayer);
                        break;
                    
                }
                // The cooldown starts, the hit is counted in mNumDied, and the board removes
                // numHearts from this player's lives.
                this.mPlayerHurt = kPlayerHurtTime;
                this.mNumDied++;
                this.mBoard.PlayerLivesDecrease(this.mPlayerNo, numHearts);
                this.mBoard.mGame.mPlayerHurtEffect[this.mPlayerNo] = 1f;
                // When the hearts reach zero, two extra, larger particle bursts (1.2 times the
                // radius) mark the loss.
                if (this.mBoard.mGame.mPlayerHearts[this.mPlayerNo] == 0)
                {
                    this.mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, this.mPlayerPosition * (1f + this.mBoard.mBallRadius + this.mFloorPosition), this.mPlayerRotation, this.mBoard.mBallRadius * 1.2f, this.mBoard.mCenterPos, this.mBoard.mScale, 0, null, -1, this.mBoard.mLevelInfo.mInverted);
                    this.mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, this.mPlayerPosition * (1f + this.mBoard.mBallRadius + this.mFloorPosition), this.mPlayerRotation, this.mBoard.mBallRadius * 1.2f, this.mBoard.mCenterPos, this.mBoard.mScale, 0, null, -1, this.mBoard.mLevelInfo.mInverted);
                }
                // The ball counts as grounded when mBallZ is within 1e-5 of the floor. Only then
                // does the hit launch a jump of 15 times the radius; an airborne ball keeps its
                // current jump.
                if (Math.Abs(this.mBallZ - this.mFloorPosition) < 1E-005f)
                {
                    this.mJumpVel = 15f * this.mBallRadius;
                    this.mJumpHeld = true;
                }
                // Planar velocity is zeroed, so the ball stops dead on a full hit.
                this.mBallVX = 0f;
                this.mBallVY = 0f;
            }
            else
            {
                this.mPlayerHurt = System.Math.Max(0.2f, this.mPlayerHurt);
            }
        }

        /// <summary>
        /// Finds the FallReturnLine nearest to the ball and stores the normalised midpoint of that
        /// line as the return position. mReturnAreaProcessed makes this run only once until the
        /// flag is cleared. SetupBall does not clear it.
        /// </summary>
        private void SetReturnArea()
        {
            if (this.mReturnAreaProcessed)
            {
                return;
            }
            this.mReturnAreaProcessed = true;
            // The starting best distance of 1e6 squared units means that lines farther than 1000
            // units away are never chosen.
            float bestDistSq = 1000000f;
            float offset = 0f;
            CurvedSpheres.CurvedLine curvedLine = null;
            foreach (CurvedSpheres.CurvedLine current in this.mBoard.mCurvedSpheres.mCurvedLines)
            {
                if (current.mPieceType == Pieces.PieceType.FallReturnLine)
                {
                    Vector3 closestPoint = CurvedSpheres.GetClosestPoint(current.mFrom, current.mTo, this.mPlayerPosition, ref offset);
                    float distSq = (closestPoint - this.mPlayerPosition).LengthSquared();
                    if (distSq < bestDistSq)
                    {
                        bestDistSq = distSq;
                        curvedLine = current;
                    }
                }
            }
            if (curvedLine != null)
            {
                if (this.mBoard.mNumPlayers > 1)
                {

                    Vector3 value = curvedLine.mFrom - curvedLine.mTo;
                    value.Normalize();
                    value *= (this.mBallRadius / 2f);
                    if (this.mPlayerNo > 0)
                    {
                        value = -value;
                    }
                    this.mReturnAreaPosition = (curvedLine.mFrom + curvedLine.mTo) / 2f;
                    this.mReturnAreaPosition.Normalize();
                }
                else
                {
                    // Averaging the endpoints and normalising gives a unit direction in the same
                    // form as mPlayerPosition. For example, the ends (1,0,0) and (0,1,0) give
                    // (0.707,0.707,0).
                    this.mReturnAreaPosition = (curvedLine.mFrom + curvedLine.mTo) / 2f;
                    this.mReturnAreaPosition.Normalize();
                }
            }
        }



        /// <summary>
        /// Current collision radius. HurtPlayer compares it with mOriginalBallRadius to decide
        /// whether a grown ball ignores blob, line-mover and spike hits.
        /// </summary>
        public float mBallRadius;
        public float mBallDisplayRadius;

        public float mBombRadius;

        public float mBallRotate;
        public float mCameraRotate;
        public float mOriginalBallRadius;
        public float mRaceSpeedBoost;

        BallSystem mBallSystem;

        public GameBoard mBoard;

        /// <summary>
        /// Planar board coordinates returned by GetPosition. They are separate from the 3D
        /// direction in mPlayerPosition.
        /// </summary>
        float mBallX;
        float mBallY;
        /// <summary>
        /// Planar velocity read and written by GetVelocity and SetVelocity, zeroed by HurtPlayer
        /// and checked by NaNCheck.
        /// </summary>
        public float mBallVX;
        public float mBallVY;

        public float mBallVXAdd;
        public float mBallVYAdd;

        /// <summary>
        /// Upward jump speed. HurtPlayer sets it to 15 times the radius when a grounded ball is
        /// hit.
        /// </summary>
        float mJumpVel;
        /// <summary>
        /// Height offset used by GetCalculatedPositionWithZ. The ball is treated as grounded when
        /// it equals mFloorPosition within 1e-5.
        /// </summary>
        public float mBallZ;

        public bool mJumpHeld;

        float mBallDivisor;

        float mMinCollisionRadius;

        float mOnStepPosition;
        float mAnimIdleTimer;

        /// <summary>
        /// Hurt cooldown. It is set to kPlayerHurtTime on a full hit, and while it is non-zero
        /// further hits only keep it at 0.2 or above.
        /// </summary>
        public float mPlayerHurt;
        int mPlayerHurtToggle;

        public Vector3 mEndPosition;

        Matrix mRotationMatrix;
        Matrix mOriginRotationMatrix;

        public float mBoostTimer;

        float mBallCollisionTimer;
        bool mCreatedParticles;
        public bool mEnabled;
        public bool mTargeted;
        public bool mSquishDead;
        public bool mImmediateSquish;

        public bool mDestroyedByCollision;

        public float mBallAnimScaleUp;

        public float mBallBoostRumble;
        public float mBallBoostEffectTimer;
        float mBallHitRumble;
        float mBallSpeedRumble;
        public bool mAvoidDeath;

        /// <summary>
        /// Set by SetReturnArea on its first run so that later calls return at once.
        /// </summary>
        public bool mReturnAreaProcessed;

        public bool mEnemyBallSpike;
        public bool mBossBall;
        public bool mEnemyFollower;
        public bool mEnemyLights;
        public bool mSlowdown;
        public bool mReversed;
        public float mSlowdownEffectTimer;
        public float mReversedEffectTimer;
        public float mShootSparkEffectTimer;
        public float mPlayerBreakShake;

        public Pieces.PieceType mBallPieceType;
        public bool mOverlayArrow;
        public float mOverlayDisableTimer;

        public float mCameraSpinRadius;

        /// <summary>
        /// Set to 0.01 by fire, bird, air-fire and flame-thrower hits.
        /// </summary>
        public float mBurnValue;
        public bool mStopFlybySounds;
        public float mBossHeight;

        public BallAnimation mBallAnimation;
        public BallAnimation mBallCurrentAnimation;

        public int mAudioCueType;

        public bool mEnableWallSquish;
        public float mLastBoostTimer;
        public float mLastJumpTimer;
        public int mNumCollisions;
        public int mBallSoundType;

        public bool mWallCollision;
        public bool mMovingCollision;

        public int mNumPieceCollision;
        public int mCurPieceNo;
        public int mLastPieceNo;
        public int mCurCollisionType;

        public float mFloorClampOriginal;

        public float mFloorCameraPosition;
        public float mFloorCameraTransition;
        public float mBallGrowTimer;


        /// <summary>
        /// Floor height above the unit radius. GetCalculatedPosition uses it, and SetupBall seeds
        /// it from the ray cast on height-mapped boards.
        /// </summary>
        public float mFloorPosition;
        public float mLastFloorPosition;
        public float mFloorHeightMapPosition;
        public float mFloorClampPosition;

        public float mSlopeAddTarget;
        public float mSlopeAdd;

        public float mSpawnSpeedBoost;
        public bool mHitByFire;

        public Vector3 mPlayerOrigin;
        public float mTransitionValue;

        public int mPlayerNo;

        public bool mFireEnabled;
        public bool mFireMagnet;
        public float mFireMagnetInterpolate;
        public Pieces mFireMagnetPiece;

        public bool mDoorOpenCollisionLine;

        public bool mFlameThrower;

        public bool mIsInFireArea;
        public bool mPressFireButton;
        public float mFireBobble;

        public float mWallTouched;

        public bool mPlayerStringsSet;

        public bool mDoorNotify;

        public Vector2 mHeldDistance;
        public Vector2 mHeldDistanceTarget;
        public float mHeldDistanceDelay;

        SkinnedModel.AnimationPlayer mPlayerAnim;
        SkinnedModel.AnimationPlayer mPlayerFlatAnim;

        public float mFaceRotation;
        public float mFaceRotationInterpolate;
        public Vector3 mFireDirection;
        public bool mInvalidateSnowParticles;
        public bool mSnowTrailEnabled;
        public int mNumDied;

        public float mSurfaceXNorm;
        public float mSurfaceYNorm;

        public float mBallZSquish;
        public float mBallZSquishTimer;
        public float mBallAnimTransition;

        public bool mBallInSlipperySection;
        public bool mBallInIceSection;

        public float mSlipperyBallVX;
        public float mSlipperyBallVY;

        public float mNoHyperSpeed;

        public float mCameraDestination;
        public float mCameraPan;

        public float mBallSpeedAudio;

        public AudioManager.SoundInstance mBombTimerCue;
        public AudioManager.SoundInstance mAnimSound;

        float mSquishyValue;
        float mSquishyScale;

        float mNoFireTimer;

        AudioManager.SoundInstance mBallRollCue;
        AudioManager.SoundInstance mBallHyperSpeedCue;
        float mHyperSpeedMorph;

        float mBallSpeedMorph;

        public BallEmotion mBallEmotion;
        public float mEmotionTimeLeft;


        public float mEmotionTimer;
        public Pieces mFlipPlatePiece;
        public float mCameraZoomScale;

        float mRollOffset;
        public float mRollAngle;

        /// <summary>
        /// Latch for NaNCheck, so that the first NaN for this ball is the only one printed and
        /// stored as the error code.
        /// </summary>
        bool NANDone;
        public Pieces mLastArrowBlock;
        public Pieces mLastLastArrowBlock;

        Vector3 mDownVector;
        Vector3 mPlayXVel;
        Vector3 mPlayYVel;

        Vector3 mPlayerPosBack;

        float mXVelBack;
        float mYVelBack;

        bool mEdgeDetectFound;
        bool mNonEdgeDetectFound;

        bool mRotateCollision;
        bool mMovingWallCollision;
        Vector3 mRotateCenterPoint;
        Vector3 mWallVelocity;
        float mRotateSpeed;



        public bool mBallInHole;

        bool mIgnoreRayCast;
        float mHoleCollisionRadius;
        Vector2 mHoleCollisionVector;

        float mStepCollisionRadius;
        public int mStepCollisionHeight;
        Vector2 mStepCollisionVector;

        /// <summary>
        /// Unit direction filled by SetReturnArea, or left at the starting position if no return
        /// line is found.
        /// </summary>
        public Vector3 mReturnAreaPosition;

        float mBombTimer;
        bool mSpeedUpActivated;
        float mSpeedUpXVel;
        float mSpeedUpYVel;
        float mSpeedUpAmount;

        float mAccPullX;
        float mAccPullY;

        /// <summary>
        /// Critter target points. SetupBall starts A and the blend at the ball and places B one
        /// radius ahead along mPlayerRotation.
        /// </summary>
        public Vector3 mCritterTargetPositionA;
        public Vector3 mCritterTargetPositionB;
        public Vector3 mCritterTargetPositionBlend;

        float mBallFireTimer;
        float mTempMove;
        public int mFoodCollected;
        public float mFoodCollectedBurst;
        public int mCritterID;
    }
}
