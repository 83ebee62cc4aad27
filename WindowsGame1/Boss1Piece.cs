/*
 * Runs the two ice-level bosses as one piece class, choosing by mPieceType: MiniBoss1 uses the
 * mini-boss record and every other type uses the large-boss record. InitCustomPiece seeds the
 * chosen record and the life bar. Each frame Update hands over to UpdateMiniBoss1 or UpdateBoss1.
 * Each of these copies its struct record into a local, turns a pending mHitByFire into lost life,
 * runs a timer-driven state machine, and writes the record back at the end. All of this is skipped
 * in the editor and once the piece has no line collisions, and drawing follows the same checks.
 */
using System;
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    /// <summary>
    /// Enemy_Boss1 and MiniBoss1 pieces; each keeps its own state record.
    /// </summary>
    public class Boss1Piece : Pieces
    {
        /// <summary>
        /// Normal cycle: WaitNIS, then Moving, IceAttackWait and IceAttack, which returns to
        /// Moving. A non-lethal hit goes to Hurt, which also returns to Moving. A lethal hit goes
        /// to Dying, then Done.
        /// </summary>
        public enum Boss1State
        {
            WaitNIS,
            Moving,
            IceAttackWait,
            IceAttack,
            Hurt,
            Dying,
            Done,
        }

        /// <summary>
        /// Normal cycle: Idle, Chase, StompUp, StompDown, StompStuck and back to Idle. A hit sends
        /// it to Chase, or to Dying on the last life, and Dying ends in Done.
        /// </summary>
        public enum MiniBoss1State
        {
            Idle,
            Chase,
            StompUp,
            StompDown,
            StompStuck,
            Dying,
            Done,
        }

        /// <summary>
        /// A value type, so UpdateBoss1 works on a copy and only the store back at its end keeps
        /// the changes. mTimer serves as the countdown for every timed state and as the intro
        /// timer.
        /// </summary>
        public struct EnemyBoss1Info
        {
            public Boss1State mState;
            /// <summary>
            /// Consumed and cleared at the start of the next UpdateBoss1, in whatever state the
            /// boss is in.
            /// </summary>
            public bool mHitByFire;
            /// <summary>
            /// Kept between 0 and 100 as mSpeed times 100 and sent as the engine sound's
            /// "Intensity"; a half-ramped mSpeed of 0.5 gives 50.
            /// </summary>
            public float mIceBossEngineSpeed;
            public float mTimer;
            public float mSpeed;
            public int mLife;
            /// <summary>
            /// Passed to GetBossTarget and raised by one at each arrival; nothing here wraps it.
            /// </summary>
            public int mTargetIdx;
            /// <summary>
            /// Frame counter raised on every UpdateBoss1; its lowest bit drives the blink while
            /// Hurt.
            /// </summary>
            public int mBossFlashing;
            public Vector3 mOrigin;
            /// <summary>
            /// Null until the first active frame starts the sound, and set back to null when the
            /// boss explodes.
            /// </summary>
            public AudioManager.SoundInstance mEngineAudio;
        }

        public struct EnemyMiniBoss1Info
        {
            public MiniBoss1State mState;
            public bool mHitByFire;
            public Vector3 mOrigin;
            public Vector3 mTarget;
            public float mTimer;
            /// <summary>
            /// Jump height above the floor in the same units as the ball radius; 0 while on the
            /// ground.
            /// </summary>
            public float mHeight;
            /// <summary>
            /// The piece height at start, used as the base that the jump height is added to.
            /// </summary>
            public float mFloorHeight;
            public int mLife;
        }

        /// <summary>
        /// Only the record that matches mPieceType is set up and read; the other keeps default
        /// values.
        /// </summary>
        public EnemyBoss1Info mEnemyBoss1Info;
        public EnemyMiniBoss1Info mEnemyMiniBoss1Info;

        public override void InitCustomPiece(int idx)
        {
            // In the editor neither record is set up; Update and DrawPiece also return early
            // there, so they never read one.
            if (mGameBoard.IsInEditor())
                return;

            if (mPieceType == PieceType.MiniBoss1)
            {
                mEnemyMiniBoss1Info = new EnemyMiniBoss1Info();
                mEnemyMiniBoss1Info.mState = MiniBoss1State.Idle;
                mEnemyMiniBoss1Info.mOrigin = mPos;
                mEnemyMiniBoss1Info.mTimer = 2.0f;
                mEnemyMiniBoss1Info.mFloorHeight = mHeight;
                mEnemyMiniBoss1Info.mLife = 3;
            }
            else
            {
                mEnemyBoss1Info = new EnemyBoss1Info();
                mEnemyBoss1Info.mState = Boss1State.WaitNIS;
                mEnemyBoss1Info.mOrigin = mPos;
                mEnemyBoss1Info.mLife = 5;
                mEnemyBoss1Info.mEngineAudio = null;
            }

            // Matches the starting life of each kind, 3 or 5, and the update methods lower
            // mLifeBarValue as life is lost.
            mLifeBarTotal = mLifeBarValue = mPieceType == PieceType.MiniBoss1 ? 3 : 5;
            mPieceStatus = 0.0f;
        }

        /// <summary>
        /// Roto has no checkpoint phases of its own; a restart from any boss trigger skips its
        /// introduction.
        /// </summary>
        public override void InitPieceFromCheckPoint(int checkpointNo)
        {
            if (mGameBoard == null || mGameBoard.IsInEditor())
                return;

            // Only a boss that is still waiting for its intro is moved on, so a boss already in
            // the fight keeps its state.
            if (mPieceType == PieceType.Enemy_Boss1 && checkpointNo > 0 && mEnemyBoss1Info.mState == Boss1State.WaitNIS)
            {
                mGameBoard.mBossNISDone = true;
                mEnemyBoss1Info.mState = Boss1State.Moving;
            }
        }

        public override void PieceCollisionCallback(Ball ballSystem, float time, float collisionVel, out float collisionBoost, CollisionType collisionType)
        {
            // The base call must come first because it assigns the out value collisionBoost, which
            // C# requires before the method returns.
            base.PieceCollisionCallback(ballSystem, time, collisionVel, out collisionBoost, collisionType);

            // Rolling into the ice boss's shell makes a thud.
            if (mPieceType == PieceType.Enemy_Boss1 && ballSystem.mIsPlayer && collisionVel > 2.0f)
                PlaySound(AudioManager.SoundName.IceBossImpactBump);
        }

        public override void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx)
        {
            if (mGameBoard.IsInEditor())
            {
                base.DrawPiece(graphics, alpha, playerNo, pieceIdx);
                return;
            }

            // With no collision lines left nothing is drawn, not even the life meter.
            if (mLineCollisions.Count == 0)
                return;

            if (mPieceType == PieceType.MiniBoss1)
            {
                base.DrawPiece(graphics, alpha, playerNo, pieceIdx);
                return;
            }

            // A hurt boss blinks: it is left out on every other frame.
            if (mEnemyBoss1Info.mState != Boss1State.Hurt || (mEnemyBoss1Info.mBossFlashing & 1) == 0)
            {
                mGame.mArtManager.SetAlpha(alpha);
                // The 3.5 scale is applied in model space, before the piece's own matrix places it
                // on the board.
                mGame.mArtManager.SetWorld(Matrix.CreateScale(3.5f) * mMatrix);
                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Boss1, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);

                // The ice sphere is drawn at half alpha, and alpha is reset afterwards so later
                // draws are not left half transparent.
                mGame.mArtManager.SetAlpha(alpha * 0.5f);
                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.IceSphere, mPos, 0, false, mGameBoard.mLevelNo, false, mHeight);
                mGame.mArtManager.SetAlpha(alpha);
            }

            // The life meter sits outside the blink test, so it stays visible while the boss
            // flashes.
            if (mLifeBarTotal > 0)
                DrawLifeMeter(playerNo);
        }

        public override void Update(float time)
        {
            if (mGameBoard.IsInEditor() || mLineCollisions.Count == 0)
                return;

            if (mPieceType == PieceType.MiniBoss1)
                UpdateMiniBoss1(time);
            else
                UpdateBoss1(time);
        }

        /// <summary>
        /// Roto glides from one BossTarget to the next, stops, charges and sweeps an ice laser;
        /// only then is it open to fire.
        /// </summary>
        void UpdateBoss1(float time)
        {
            EnemyBoss1Info info = mEnemyBoss1Info;
            float radius = mGameBoard.mBallRadius;
            // The nearest player's position is used both to aim the turn and to aim the laser.
            Vector3 playerPos = mGameBoard.GetBallAtIndex(GetClosestPlayerIdx(mPos)).mPlayerPosition;

            info.mBossFlashing++;

            // Camera, engine sound and shell height run only while the fight is on, not during the
            // intro or after Done.
            if (info.mState != Boss1State.WaitNIS && info.mState != Boss1State.Done)
            {
                UpdateBossCamera(time);

                if (info.mEngineAudio == null)
                {
                    info.mEngineAudio = PlaySound(AudioManager.SoundName.IceBossEngine);
                }
                else
                {
                    mGame.mAudioManager.UpdateSoundPos(info.mEngineAudio, GetAbsolutePosition(), mRot, mPos, mGameBoard);
                    mGame.mAudioManager.SetLocal(info.mEngineAudio, "Intensity", info.mIceBossEngineSpeed);
                }

                // Players can ride up onto the shell.
                BallHeightArea(radius, 3.0f, 3.5f, false);
            }

            // Each hit zeroes mSpeed, so Moving ramps up again from a standstill. With 5 lives,
            // the first hit leaves 4 and a 1 s Hurt. The fifth hit leaves 0 and starts a 2 s
            // Dying.
            if (info.mHitByFire)
            {
                info.mHitByFire = false;
                info.mLife--;
                // Math.Max stops the bar at 0 if more hits arrive after life reaches zero.
                mLifeBarValue = Math.Max(0, info.mLife);
                info.mSpeed = 0;
                if (info.mLife <= 0)
                {
                    PlaySound(AudioManager.SoundName.IceBossImpactShotLastTime);
                    PlaySound(AudioManager.SoundName.IceBossImpactCrashes);
                    info.mTimer = 2.0f;
                    info.mState = Boss1State.Dying;
                }
                else
                {
                    PlaySound(AudioManager.SoundName.IceBossImpactShot);
                    info.mTimer = 1.0f;
                    info.mState = Boss1State.Hurt;
                }
            }

            switch (info.mState)
            {
                case Boss1State.WaitNIS:
                    // UpdateBossNIS advances the timer through the ref and returns true once the
                    // intro is over.
                    if (UpdateBossNIS(time, ref info.mTimer))
                    {
                        info.mTimer = 0;
                        info.mState = Boss1State.Moving;
                    }
                    break;

                case Boss1State.Moving:
                    {
                        Vector3 target = GetBossTarget(info.mTargetIdx);

                        // Speeds up over two seconds to six radii a second.
                        info.mSpeed = Math.Min(1.0f, info.mSpeed + time * 0.5f);
                        // The speed is six radii times the ramp value; after one second mSpeed is
                        // 0.5, which gives 3 radii a second.
                        MoveBoss1(time, target, radius * 6.0f * info.mSpeed);
                        UpdatePieceCollision(mPos);

                        // Arrival means being within half a radius of the target, because 0.25 r²
                        // is (0.5 r)².
                        if ((target - mPos).LengthSquared() < radius * radius * 0.25f)
                        {
                            PlaySound(AudioManager.SoundName.IceBossThruster);
                            info.mSpeed = 0;
                            info.mTargetIdx++;
                            info.mTimer = 1.5f;
                            info.mState = Boss1State.IceAttackWait;
                        }
                    }
                    break;

                case Boss1State.IceAttackWait:
                    // Turns to face the nearest player while it charges.
                    FaceDirection(time, GetBossDirection(playerPos), false);
                    UpdatePieceCollision(mPos);
                    // mTimer is not reset on the way into IceAttack, so the laser runs on whatever
                    // value this call leaves.
                    if (BossTimerDone(ref info.mTimer, time, 2.0f))
                    {
                        PlaySound(AudioManager.SoundName.IceBossLaser);
                        info.mState = Boss1State.IceAttack;
                    }
                    break;

                case Boss1State.IceAttack:
                    {
                        // The laser reaches eight radii out of the front and follows the player
                        // slowly.
                        FaceDirection(time * 0.25f, GetBossDirection(playerPos), false);
                        UpdatePieceCollision(mPos);
                        // The front is across mRot, as FaceDirection leaves it.
                        Vector3 front = -Vector3.Cross(mPos, mRot);
                        Vector3 laserEnd = mPos + front * radius * 8.0f;
                        HurtPlayerLine(mPos, laserEnd, radius, radius * 2.0f, 1.0f);

                        // Draws eight glow particles, one per radius along the beam; the last one,
                        // at i = 8, sits at laserEnd.
                        for (int i = 1; i <= 8; i++)
                        {
                            Vector3 pos = mPos + front * radius * i;
                            // Lifts the point to the shell's height above the unit sphere (1 +
                            // mHeight + 1.5 radii), then scales and offsets it into board space.
                            mGameBoard.mRenderPieceSystem.AddLightParticle(pos * (1 + mHeight + radius * 1.5f) * mGameBoard.mScale + mGameBoard.mCenterPos, 0.04f);
                        }

                        if (BossTimerDone(ref info.mTimer, time))
                        {
                            info.mState = Boss1State.Moving;
                        }
                    }
                    break;

                case Boss1State.Hurt:
                    if (BossTimerDone(ref info.mTimer, time))
                    {
                        info.mState = Boss1State.Moving;
                    }
                    break;

                case Boss1State.Dying:
                    // The camera shakes for the whole 2 s Dying countdown.
                    mGameBoard.AddCameraShake(mPos, time);
                    if (BossTimerDone(ref info.mTimer, time))
                    {
                        PlaySound(AudioManager.SoundName.IceBossImpactExplodes);
                        PlaySound(AudioManager.SoundName.BossDestroyed);
                        CreateParticles(ParticleSystem.ParticleTypes.Explosion, 2.0f, 3.5f);
                        CreateParticles(ParticleSystem.ParticleTypes.MetalPieces, 2.0f, 3.0f);
                        // The engine is stopped here and never restarted, because the active block
                        // above skips the Done state.
                        mGame.mAudioManager.Stop(info.mEngineAudio, false);
                        info.mEngineAudio = null;
                        info.mIceBossEngineSpeed = 0;
                        // Clears mBossHeight on every player, so no ball keeps the raised height
                        // after the shell is gone.
                        for (int i = 0; i < mGameBoard.mNumPlayers; i++)
                        {
                            mGameBoard.GetBallAtIndex(i).mBossHeight = 0;
                        }
                        info.mState = Boss1State.Done;
                    }
                    break;

                case Boss1State.Done:
                    UpdateBossEnding(info.mOrigin);
                    break;
            }

            // Recomputed at the end of every frame, so a hit or an arrival, both of which zero
            // mSpeed, drops the engine intensity to 0 at once.
            info.mIceBossEngineSpeed = Math.Min(100.0f, info.mSpeed * 100.0f);

            mEnemyBoss1Info = info;
        }

        /// <summary>
        /// The mini boss waits, chases the nearest player without leaving its arena, jumps and
        /// stomps, and is stuck for a moment after landing; it drops the red key when beaten.
        /// </summary>
        void UpdateMiniBoss1(float time)
        {
            // A local copy of the struct record, stored back at the end of the method.
            EnemyMiniBoss1Info info = mEnemyMiniBoss1Info;
            float radius = mGameBoard.mBallRadius;

            // Shots only land while it is idle or stuck (Ball.UpdateBallFire); each one sends it
            // after the player again.
            if (info.mHitByFire)
            {
                info.mHitByFire = false;
                // With 3 lives, the third hit reaches 0 and starts the 1.5 s Dying; earlier hits
                // start a 3 s chase.
                info.mLife--;
                mLifeBarValue = Math.Max(0, info.mLife);
                PlaySound(AudioManager.SoundName.BossImpact);
                if (info.mLife <= 0)
                {
                    info.mTimer = 1.5f;
                    info.mState = MiniBoss1State.Dying;
                }
                else
                {
                    info.mTimer = 3.0f;
                    info.mState = MiniBoss1State.Chase;
                }
            }

            // The target is read after hit handling, so a boss sent back into Chase this frame
            // already follows the player.
            Vector3 playerPos = mGameBoard.GetBallAtIndex(GetClosestPlayerIdx(mPos)).mPlayerPosition;

            switch (info.mState)
            {
                case MiniBoss1State.Idle:
                    if (BossTimerDone(ref info.mTimer, time, 3.0f))
                    {
                        info.mState = MiniBoss1State.Chase;
                    }
                    break;

                case MiniBoss1State.Chase:
                    {
                        // Keeps the target within ten radii of the starting point, in the player's
                        // direction. A player 15 radii away gives a target at exactly 10 radii.
                        info.mTarget = playerPos;
                        Vector3 fromOrigin = info.mTarget - info.mOrigin;
                        if (fromOrigin.Length() > radius * 10.0f)
                            info.mTarget = info.mOrigin + Vector3.Normalize(fromOrigin) * radius * 10.0f;

                        MoveBoss1(time, info.mTarget, radius * 5.0f);

                        // The stomp starts when the chase time runs out or the player comes within
                        // 3 radii (9 r² squared).
                        if (BossTimerDone(ref info.mTimer, time) || (playerPos - mPos).LengthSquared() < radius * radius * 9.0f)
                        {
                            PlaySound(AudioManager.SoundName.IceBossThruster);
                            // mTimer is reused as jump progress from 0 to 1.
                            info.mTimer = 0;
                            info.mState = MiniBoss1State.StompUp;
                        }
                    }
                    break;

                case MiniBoss1State.StompUp:
                    // Jumps six radii high in 0.6 s and drifts over the player it was chasing.
                    info.mTimer += time / 0.6f;
                    // A sine ease: halfway through the jump, sin(π/4) × 6 ≈ 4.24 radii. The Min
                    // holds the peak at 6 radii once progress passes 1.
                    info.mHeight = (float)Math.Sin(Math.Min(1.0f, info.mTimer) * MathHelper.PiOver2) * radius * 6.0f;
                    // mTarget is set only during Chase, so the jump heads for where the player was
                    // when the stomp began.
                    MoveBoss1(time, info.mTarget, radius * 8.0f);
                    if (info.mTimer >= 1.0f)
                    {
                        info.mState = MiniBoss1State.StompDown;
                    }
                    break;

                case MiniBoss1State.StompDown:
                    // Falls at 24 radii a second, so a drop from the 6-radius peak lands in 0.25
                    // s.
                    info.mHeight = Math.Max(0.0f, info.mHeight - time * radius * 24.0f);
                    PreventBallClip(info.mHeight, 6.0f, 2.0f, true);
                    if (info.mHeight <= 0)
                    {
                        BossStompLands(3.0f, 3.0f);
                        // After landing it stays stuck for 2 s, which is when shots can land.
                        info.mTimer = 2.0f;
                        info.mState = MiniBoss1State.StompStuck;
                    }
                    break;

                case MiniBoss1State.StompStuck:
                    if (BossTimerDone(ref info.mTimer, time, 1.0f))
                    {
                        info.mState = MiniBoss1State.Idle;
                    }
                    break;

                case MiniBoss1State.Dying:
                    if (BossTimerDone(ref info.mTimer, time))
                    {
                        PlaySound(AudioManager.SoundName.IceBossImpactExplodes);
                        CreateParticles(ParticleSystem.ParticleTypes.Explosion, 1.5f, 2.0f);
                        CreateParticles(ParticleSystem.ParticleTypes.MetalPieces, 1.5f, 2.0f);
                        DropPiece(PieceType.Item_Key_Red, mPos);
                        PlaySound(AudioManager.SoundName.KeyDropped);
                        // Swapping the collision lines here decides whether the Count checks in
                        // Update, DrawPiece and just below still let the piece act.
                        mLineCollisions = sNewLineCollisions;
                        info.mState = MiniBoss1State.Done;
                    }
                    break;
            }

            // mHeight is rebuilt every frame as the floor height plus the jump height. Raised
            // collision lines are added only while it is in the air.
            if (mLineCollisions.Count > 0)
            {
                // The collision lines ride up with the jump, so a player can roll underneath.
                mHeight = info.mFloorHeight + info.mHeight;
                UpdatePieceCollision(mPos);
                if (info.mHeight > 0)
                    AddHeightToCollisions(info.mHeight);
            }

            mEnemyMiniBoss1Info = info;
        }

        /// <summary>
        /// Steps along the direction toward the target, but never by more than speed × time or by
        /// more than the remaining distance, and normalises so the piece stays on the unit sphere.
        /// At 5 radii a second and 0.02 s, that is a step of 0.1 radius unless the target is
        /// closer.
        /// </summary>
        void MoveBoss1(float time, Vector3 target, float speed)
        {
            Vector3 dir = GetBossDirection(target);
            mPos = Vector3.Normalize(mPos + dir * Math.Min(speed * time, (target - mPos).Length()));
            FaceDirection(time, dir, false);
        }
    }
}
