using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WindowsGame1
{
    public partial class Pieces
    {

        /// <summary>
        /// Each value's number is its position in the list, so putting a state in or taking one out
        /// moves every later number, and the numbered comments have to move with it.
        /// </summary>
        public enum Boss2State
        {
            WaitNIS,	//0
            WormComingOutInit,	//1
            WormComingOut,	//2
            WormComeOut,
            WormBreakApartInit,
            WormBreakApart,
            SlitherTransition,
            SpikyMovingStart,
            SpikyMovingWait,
            SpikyMovingNormal,
            SpikyMovingAwayTransition,
            FinalBattleStart,
            FinalBattleFlyUp,
            FinalBattleStomp,
            FinalBattleFire,
            FinalBattleDestroyMachine,	//15
            FinalBattleDone,
            Ending,//17
        };

        /// <summary>
        /// This is a value type, so changing an array element means indexing the array directly;
        /// editing a copy taken from the array leaves the stored element as it was.
        /// </summary>
        public struct Boss2Pieces
        {
            public Vector3 mPos;
            public Vector3 mRot;
            public float mHeight;
            public Vector3 mVelocity;
            public float mTimer;
            public CurvedSpheres.CurvedLine mCurvedLine;
            public CurvedSpheres.CurvedLine mPrevCurvedLine;
            public float mRatio;
            public bool mInitCurvedLine;
            public bool mIsDone;
            public Ball mBall;
            public int mLife;
            public Vector3 mDest;
            public float mTimeout;
        }

        /// <summary>
        /// This is a value type, so code that copies it into a local variable and changes that copy
        /// leaves the stored state as it was.
        /// </summary>
        public struct EnemyBoss2Info
        {
            public Boss2State mState;
            public Vector3 mOrigin;
            public Boss2Pieces[] mWormPieces;
            public Vector3 mTarget;
            public float mTransition;
            public float mTransition2;
            public float mHeight;
            public Pieces[] mBombPieces;
			public Pieces[] mProjectilePieces;
            public float mFlashTimer;
            public int mBossFlashing;
            public bool mHitByFire;
            public bool mBossNISTimeout;
            public bool mStartedSlither;
            public int mAttackLife;
            public int mIndex;
            public int mStompIndex;
            public GameBoard.AreaCollision mArea;
        }

        /// <summary>
        /// Has the same shared fields as the Boss2 record, plus a ball, a draw position and NIS
        /// timing.
        /// </summary>
        public struct EnemyBoss3Info
        {
            public Boss3State mState;

            public Vector3 mOrigin;
            public Vector3 mTarget;

            public Vector3 mOriginRot;

            public Vector3 mHitByFireDir;

            public float mTransition;
            public float mTransition2;
            public float mTransition3;

            public float mHeight;
            public Pieces[] mBombPieces;
			public Pieces[] mProjectilePieces;
            public float mFlashTimer;
            public int mBossFlashing;
            public bool mHitByFire;
            public bool mBossNISTimeout;
            public bool mStartedSlither;
            public int mAttackLife;
            public int mIndex;
            public int mStompIndex;

            public float mEnemySize;

            public GameBoard.AreaCollision mArea;

            public Ball mBall;

            public Vector3 mDrawPos;

            public int mNISTransition;
            public float mGenericTimer;
            public float mNISDelayTimer;
        }



        /// <summary>
        /// Has the same shared fields as the Boss2 record, with extra indices and a shooting angle.
        /// </summary>
        public struct EnemyBoss4Info
        {
            public Boss4State mState;

            public Vector3 mOrigin;
            public Vector3 mOriginPos;
            public Vector3 mOriginRot;
            public Vector3 mTarget;

            public float mTransition;
            public float mTransition2;

            public float mHeight;
            public Pieces[] mBombPieces;
			public Pieces[] mProjectilePieces;
            public float mFlashTimer;
            public int mBossFlashing;
            public bool mHitByFire;
            public bool mBossNISTimeout;
            public bool mStartedSlither;
            public int mAttackLife;
            public int mIndex;
            public int mIndex2;
            public int mIndex3;
            public int mStompIndex;

            public GameBoard.AreaCollision mArea;

            public int mNISTransition;
            public float mNISDelayTimer;

            public float mShootAngle;
        }

        /// <summary>
        /// The boss introduction shared by every boss. Nothing happens until the Boss_TriggerNIS
        /// line has started it; then every player's camera swings onto the boss over two seconds,
        /// holds there for two seconds and swings back. The boss code is the only owner of
        /// mBossNISTimer. Returns true once the introduction is over.
        /// </summary>
        protected bool UpdateBossNIS(float time, ref float holdTimer)
        {
            if (mGameBoard.mBossNISDone)
                return true;

            if (!mGameBoard.mBossNISActivated)
                return false;

            // The targets are world positions, like the camera captured by ActivateBossTrigger.
            // The eye keeps half of each player's own camera offset, raised above the boss.
            Vector3 bossPos = GetAbsolutePosition();
            for (int i = 0; i < mGameBoard.mNumPlayers; i++)
            {
                mGameBoard.mBossNISLookAtTarget[i] = bossPos;
                mGameBoard.mBossNISLookFromTarget[i] = bossPos + mPos * 0.3f * mGameBoard.mScale +
                    (mGameBoard.mBossNISLookFromOrigin[i] - mGameBoard.mBossNISLookAtOrigin[i]) * 0.5f;
                mGameBoard.mBossNISLookUpTarget[i] = mPos;
            }

            if (holdTimer < 2.0f)
            {
                mGameBoard.mBossNISTimer = Math.Min(1.0f, mGameBoard.mBossNISTimer + time * 0.5f);
                if (mGameBoard.mBossNISTimer >= 1.0f)
                    holdTimer += time;
            }
            else
            {
                mGameBoard.mBossNISTimer = Math.Max(0.0f, mGameBoard.mBossNISTimer - time * 0.5f);
                if (mGameBoard.mBossNISTimer <= 0.0f)
                {
                    mGameBoard.mBossNISActivated = false;
                    mGameBoard.mBossNISDone = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the boss camera (camera type 2) aimed towards the boss during the fight.
        /// </summary>
        protected void UpdateBossCamera(float time)
        {
            mGameBoard.mBossCameraEnabled = true;
            mGameBoard.mBossCameraPosition = mPos;
            mGameBoard.mBossCameraInterpolate = Math.Min(1.0f, mGameBoard.mBossCameraInterpolate + time);
        }

        /// <summary>
        /// A fire hit: one life less on the boss and its life bar, and a flash. Returns true when
        /// that was the last life.
        /// </summary>
        protected bool BossTakeHit(ref int attackLife, ref float flashTimer)
        {
            attackLife--;
            mLifeBarValue = Math.Max(0, attackLife);
            flashTimer = 1.0f;
            PlaySound(AudioManager.SoundName.BossImpact);

            return attackLife <= 0;
        }

        /// <summary>
        /// Runs down a hit boss's flash (it blinks while the timer lasts) and, while fighting, keeps
        /// the boss camera on it.
        /// </summary>
        void UpdateBossFlashAndCamera(float time, ref float flashTimer, ref int flashing, bool fighting)
        {
            if (flashTimer > 0)
            {
                flashTimer -= time;
                flashing++;
            }

            if (fighting)
                UpdateBossCamera(time);
        }

        /// <summary>
        /// Counts a boss's transition up; returns true once it has lasted length seconds.
        /// </summary>
        protected static bool BossTimePassed(ref float transition, float time, float length)
        {
            transition += time;
            return transition >= length;
        }

        /// <summary>
        /// Counts a boss's timer down; returns true once it has run out.
        /// </summary>
        protected static bool BossTimerDone(ref float timer, float time)
        {
            timer -= time;
            return timer <= 0;
        }

        /// <summary>
        /// As above; a timer that has run out starts again at next.
        /// </summary>
        protected static bool BossTimerDone(ref float timer, float time, float next)
        {
            if (!BossTimerDone(ref timer, time))
                return false;

            timer = next;
            return true;
        }

        /// <summary>
        /// The last phase of a beaten boss. The first call tells the board and drops the level's
        /// exit at exitPos; the next one lights the exit and takes the boss out of play.
        /// </summary>
        protected void UpdateBossEnding(Vector3 exitPos)
        {
            if (!mGameBoard.mBossDefeated)
            {
                mGameBoard.mBossDefeated = true;
                mGameBoard.mBossCameraEnabled = false;
                mLifeBarTotal = 0;
                DropPiece(PieceType.EndPoint, exitPos);
                return;
            }

            if (mLineCollisions.Count > 0)
            {
                // The dropped exit is the last EndPoint in the list; it gets the same beacon as a
                // loaded one.
                for (int i = mGameBoard.mArbitraryObjects.Count - 1; i >= 0; i--)
                {
                    if (mGameBoard.mArbitraryObjects[i].mPieceType == PieceType.EndPoint)
                    {
                        mGameBoard.mArbitraryObjects[i].InitCustomPiece(i);
                        break;
                    }
                }
                mLineCollisions = sNewLineCollisions;
            }
        }

        /// <summary>
        /// Hurts the players on a ring of the given radius round the piece: the shock wave of a
        /// landing.
        /// </summary>
        protected bool HurtPlayerRing(float radius)
        {
            bool hit = false;
            Vector3 side = Vector3.Cross(mPos, mRot);
            Vector3 prev = mPos + mRot * radius;
            for (int i = 1; i <= 8; i++)
            {
                float angle = i / 8.0f * MathHelper.TwoPi;
                Vector3 next = mPos + (mRot * (float)Math.Cos(angle) + side * (float)Math.Sin(angle)) * radius;
                hit |= HurtPlayerLine(prev, next, mGameBoard.mBallRadius, mGameBoard.mBallRadius * 1.5f, 1.5f);
                prev = next;
            }
            return hit;
        }

        /// <summary>
        /// Sets the boss's height above the floor and lifts its collision lines with it, so a
        /// flying boss can be passed under.
        /// </summary>
        void ApplyBossHeight(float height)
        {
            mHeight = height;
            UpdatePieceCollision(mPos);
            if (height > 0)
                AddHeightToCollisions(height);
        }

        /// <summary>
        /// Unit direction along the surface from the boss towards pos.
        /// </summary>
        protected Vector3 GetBossDirection(Vector3 pos)
        {
            Vector3 dir = pos - mPos;
            dir -= mPos * Vector3.Dot(dir, mPos);
            if (dir.LengthSquared() < 0.0000001f)
                return mRot;

            dir.Normalize();
            return dir;
        }

        /// <summary>
        /// The BossTarget piece with the given index, counted round; with no targets on the board,
        /// the nearest player.
        /// </summary>
        protected Vector3 GetBossTarget(int index)
        {
            int count = 0;
            while (GetObjectAtIndex(PieceType.BossTarget, count) != null)
                count++;
            if (count == 0)
                return mGameBoard.GetBallAtIndex(GetClosestPlayerIdx(mPos)).mPlayerPosition;

            return GetObjectAtIndex(PieceType.BossTarget, index % count).mPos;
        }

        /// <summary>
        /// Builds a boss's inactive projectiles or bombs; they live in the board's object list,
        /// where their own update moves them and hurts the players (as for the bomber and the
        /// shooter).
        /// </summary>
        Pieces[] CreateBossProjectiles(PieceType type, int count)
        {
            Pieces[] list = new Pieces[count];
            for (int i = 0; i < count; i++)
            {
                Pieces o = new Pieces();
                o.Setup(mGame, mGameBoard);
                o.mPos = mPos;
                o.mRot = mRot;
                o.mPieceType = type;
                o.mPieceStatus = -1;
                o.mLineCollisions = sNewLineCollisions;
                o.mCustomPieces = new List<Object>();
                o.mCustomPieces.Add(0f);
                o.mCustomPieces.Add(0f);
                mGameBoard.mArbitraryObjects.Add(o);

                list[i] = o;
            }
            return list;
        }

        /// <summary>
        /// A hidden enemy ball of size ball radii for a boss's body, on the boss's floor.
        /// </summary>
        Ball AddBossBall(float size, PieceType type)
        {
            Ball ball = mGameBoard.mBallSystem.AddEnemyBall(mGameBoard.mBallRadius * size, type);
            ball.mBossBall = true;
            ball.mFloorPosition = mHeight;
            ball.mFloorClampPosition = mHeight;
            ball.mPlayerPosition = mPos;
            ball.mPlayerRotation = mRot;
            ball.mEnabled = false;
            return ball;
        }

        void FireBossProjectile(Pieces[] projectiles, ref int index, Vector3 dir)
        {
            Pieces bullet = projectiles[index % projectiles.Length];
            index++;

            SetProjectile(ref bullet, dir);
            PlaySound(AudioManager.SoundName.Boss_Cannon);
        }

        /// <summary>
        /// Throws a bomb from the boss along dir; it arcs up, lands a few radii away and explodes.
        /// </summary>
        void FireBossBomb(Pieces bomb, Vector3 dir)
        {
            bomb.mPos = mPos;
            bomb.mRot = dir;
            bomb.mPieceStatus = mHeight + mGameBoard.mBallRadius * 2.0f;
            bomb.mCustomPieces[0] = 2.0f;
            bomb.mCustomPieces[1] = 0f;
            bomb.SetupPieceCollision();
            bomb.AddHeightToCollisions(bomb.mPieceStatus);
        }

        /// <summary>
        /// A stomp's landing: hurts the players on a ring of ringRadius ball radii round the boss,
        /// shakes the camera and sends out rings of ringSize.
        /// </summary>
        protected void BossStompLands(float ringRadius, float ringSize)
        {
            HurtPlayerRing(mGameBoard.mBallRadius * ringRadius);
            mGameBoard.AddCameraShake(mPos, 1.0f);
            CreateParticles(ParticleSystem.ParticleTypes.StompRings, 0.25f, ringSize);
            PlaySound(AudioManager.SoundName.Bomb_Lands);
        }

        /// <summary>
        /// Final battle: climbs to eight radii and glides over target; true after a second and a half.
        /// </summary>
        bool UpdateBossFlyUp(float time, Vector3 target, ref float height, ref float transition)
        {
            float radius = mGameBoard.mBallRadius;
            height = Math.Min(radius * 8.0f, height + time * radius * 8.0f);
            mPos = Vector3.Normalize(mPos + (target - mPos) * Math.Min(1.0f, time * 3.0f));
            FaceDirection(time, GetBossDirection(target), false);
            ApplyBossHeight(height);
            return BossTimePassed(ref transition, time, 1.5f);
        }

        /// <summary>
        /// Final battle: drops onto the floor; on landing (then it returns true) every bomb is thrown
        /// out at once, evenly round the boss.
        /// </summary>
        bool UpdateBossStomp(float time, ref float height, Pieces[] bombs, float clipWidth, float ringRadius, float ringSize)
        {
            height = Math.Max(0.0f, height - time * mGameBoard.mBallRadius * 32.0f);
            PreventBallClip(height, 8.0f, clipWidth, true);
            ApplyBossHeight(height);
            if (height > 0)
                return false;

            BossStompLands(ringRadius, ringSize);
            Vector3 side = Vector3.Cross(mPos, mRot);
            for (int i = 0; i < bombs.Length; i++)
            {
                float angle = i * MathHelper.TwoPi / bombs.Length;
                FireBossBomb(bombs[i], mRot * (float)Math.Cos(angle) + side * (float)Math.Sin(angle));
            }
            return true;
        }

        /// <summary>
        /// Final battle: fires at the nearest player every interval seconds; true after three seconds.
        /// </summary>
        bool UpdateBossFire(float time, ref float transition, ref float timer, float interval, Pieces[] projectiles, ref int index)
        {
            if (BossTimerDone(ref timer, time, interval))
            {
                Vector3 playerPos = mGameBoard.GetBallAtIndex(GetClosestPlayerIdx(mPos)).mPlayerPosition;
                FireBossProjectile(projectiles, ref index, GetBossDirection(playerPos));
            }
            return BossTimePassed(ref transition, time, 3.0f);
        }

        /// <summary>
        /// A beaten boss blows up: an explosion and a camera shake every 0.4 s; true after two and
        /// a half seconds.
        /// </summary>
        bool UpdateBossExplosions(float time, ref float transition, ref float timer, float height, float scale)
        {
            if (BossTimerDone(ref timer, time, 0.4f))
            {
                CreateParticles(ParticleSystem.ParticleTypes.Explosion, height, scale);
                mGameBoard.AddCameraShake(mPos, 0.5f);
            }
            return BossTimePassed(ref transition, time, 2.5f);
        }

        /// <summary>
        /// Steers an enemy ball towards dest the way the heavy follower does: mostly by rolling
        /// forward, with a quarter of the sideways input.
        /// </summary>
        static void SteerBall(Ball ball, Vector3 dest, float speed)
        {
            Vector3 movementVec = dest - ball.mPlayerPosition;
            if (movementVec.LengthSquared() > 0)
                movementVec.Normalize();

            Vector3 forward = Vector3.Cross(ball.mPlayerRotation, ball.mPlayerPosition);
            float x = Vector3.Dot(movementVec, ball.mPlayerRotation) * speed * 0.25f;
            float y = Vector3.Dot(movementVec, forward) * speed;

            ball.mHeldDistance = new Vector2(x, -y);
        }

        /// <summary>
        /// Where worm piece i settles when the worm breaks apart: evenly round the boss.
        /// </summary>
        Vector3 GetWormRestPos(int i)
        {
            float angle = i * MathHelper.TwoPi / NUM_WORM_PIECES;
            Vector3 side = Vector3.Cross(mPos, mRot);

            return Vector3.Normalize(mPos + (mRot * (float)Math.Cos(angle) + side * (float)Math.Sin(angle)) * mGameBoard.mBallRadius * 8.0f);
        }

        void InitializeBoss2()
        {
            EnemyBoss2Info info = new EnemyBoss2Info();
            info.mState = Boss2State.WaitNIS;
            info.mOrigin = mPos;
            info.mAttackLife = 10;
            info.mArea = GetEnemyAreaCollision();
            info.mBombPieces = CreateBossProjectiles(PieceType.Projectile_Bomb, 4);
            info.mProjectilePieces = CreateBossProjectiles(PieceType.Projectile_AirFire, 8);

            // The worm's pieces are enemy balls that stay hidden until the worm comes out.
            info.mWormPieces = new Boss2Pieces[NUM_WORM_PIECES];
            for (int i = 0; i < NUM_WORM_PIECES; i++)
            {
                info.mWormPieces[i].mPos = mPos;
                info.mWormPieces[i].mRot = mRot;
                info.mWormPieces[i].mLife = 3;
                info.mWormPieces[i].mCurvedLine = null;
                info.mWormPieces[i].mInitCurvedLine = false;

                info.mWormPieces[i].mBall = AddBossBall(1.75f, PieceType.Enemy_Boss2);
            }

            mCustomPieces = new List<Object>();
            mCustomPieces.Add(info);
        }

        void UpdateBoss2(float time)
        {
            if (mCustomPieces == null || mLineCollisions.Count == 0)
                return;

            EnemyBoss2Info info = (EnemyBoss2Info)mCustomPieces[0];
            float radius = mGameBoard.mBallRadius;

            UpdateBossFlashAndCamera(time, ref info.mFlashTimer, ref info.mBossFlashing,
                info.mState != Boss2State.WaitNIS && info.mState < Boss2State.FinalBattleDone);

            // Only the machine can be hit, and only while it fires (Ball.UpdateBallFire).
            if (info.mHitByFire)
            {
                info.mHitByFire = false;
                if (BossTakeHit(ref info.mAttackLife, ref info.mFlashTimer))
                {
                    PlaySound(AudioManager.SoundName.BossDestroyed);
                    info.mState = Boss2State.FinalBattleDestroyMachine;
                    info.mTransition = 0;
                    info.mTransition2 = 0.4f;
                }
            }

            // Shots at worm pieces only count while they slither.
            if (info.mState < Boss2State.SpikyMovingNormal)
            {
                for (int i = 0; i < NUM_WORM_PIECES; i++)
                {
                    if (info.mWormPieces[i].mBall != null)
                        info.mWormPieces[i].mBall.mHitByFire = false;
                }
            }

            switch (info.mState)
            {
                case Boss2State.WaitNIS:
                    if (UpdateBossNIS(time, ref info.mTransition))
                    {
                        info.mState = Boss2State.WormComingOutInit;
                    }
                    break;

                case Boss2State.WormComingOutInit:
                    info.mTransition = 0;
                    PlaySound(AudioManager.SoundName.Rock_Shatter_Big);
                    info.mState = Boss2State.WormComingOut;
                    break;

                case Boss2State.WormComingOut:
                    {
                        // The pieces come out of the machine one after the other along mRot, each a
                        // little more than a ball's width behind the one before.
                        info.mTransition += time * 2.0f;
                        float spacing = radius * 3.6f;
                        Vector3 start = mPos + mRot * radius * 4.5f;
                        for (int i = 0; i < NUM_WORM_PIECES; i++)
                        {
                            float distance = (info.mTransition - i) * spacing;
                            if (distance <= 0)
                                continue;

                            Ball ball = info.mWormPieces[i].mBall;
                            ball.mEnabled = true;
                            ball.mPlayerPosition = Vector3.Normalize(start + mRot * distance);
                            ball.mBallVX = 0;
                            ball.mBallVY = 0;
                            info.mWormPieces[i].mPos = ball.mPlayerPosition;
                        }

                        if (info.mTransition >= NUM_WORM_PIECES + 1)
                        {
                            info.mTransition = 0;
                            info.mState = Boss2State.WormComeOut;
                        }
                    }
                    break;

                case Boss2State.WormComeOut:
                    if (BossTimePassed(ref info.mTransition, time, 1.0f))
                    {
                        info.mState = Boss2State.WormBreakApartInit;
                    }
                    break;

                case Boss2State.WormBreakApartInit:
                    for (int i = 0; i < NUM_WORM_PIECES; i++)
                    {
                        info.mWormPieces[i].mDest = GetWormRestPos(i);
                    }
                    // The empty machine is lifted out of the way while the pieces slither.
                    UpdatePieceCollision(mPos);
                    AddHeightToCollisions(radius * 20.0f);
                    PlaySound(AudioManager.SoundName.BossImpact);
                    info.mTransition = 0;
                    info.mState = Boss2State.WormBreakApart;
                    break;

                case Boss2State.WormBreakApart:
                    info.mTransition += time;
                    for (int i = 0; i < NUM_WORM_PIECES; i++)
                    {
                        SteerBall(info.mWormPieces[i].mBall, info.mWormPieces[i].mDest, 0.8f);
                        info.mWormPieces[i].mPos = info.mWormPieces[i].mBall.mPlayerPosition;
                    }
                    if (info.mTransition >= 1.5f)
                    {
                        info.mState = Boss2State.SlitherTransition;
                    }
                    break;

                case Boss2State.SlitherTransition:
                    for (int i = 0; i < NUM_WORM_PIECES; i++)
                    {
                        info.mWormPieces[i].mCurvedLine = null;
                        info.mWormPieces[i].mPrevCurvedLine = null;
                        info.mWormPieces[i].mInitCurvedLine = false;
                        info.mWormPieces[i].mTimeout = 0;
                    }
                    info.mStartedSlither = true;
                    info.mState = Boss2State.SpikyMovingStart;
                    break;

                case Boss2State.SpikyMovingStart:
                    // Spiked pieces hurt the players they touch (Ball.UpdateBallToBallCollision).
                    for (int i = 0; i < NUM_WORM_PIECES; i++)
                    {
                        if (info.mWormPieces[i].mBall != null)
                        {
                            info.mWormPieces[i].mBall.mEnemyBallSpike = true;
                            info.mWormPieces[i].mBall.mHeldDistance = Vector2.Zero;
                        }
                    }
                    PlaySound(AudioManager.SoundName.MorningStarImpact);
                    info.mTransition = 0;
                    info.mState = Boss2State.SpikyMovingWait;
                    break;

                case Boss2State.SpikyMovingWait:
                    if (BossTimePassed(ref info.mTransition, time, 1.0f))
                    {
                        info.mState = Boss2State.SpikyMovingNormal;
                    }
                    break;

                case Boss2State.SpikyMovingNormal:
                    {
                        bool allDone = true;
                        for (int i = 0; i < NUM_WORM_PIECES; i++)
                        {
                            if (!info.mWormPieces[i].mIsDone)
                            {
                                UpdateWormPiece(ref info.mWormPieces[i], time);

                                // The machine comes back where the last piece was destroyed.
                                if (info.mWormPieces[i].mIsDone)
                                    info.mTarget = info.mWormPieces[i].mPos;
                                else
                                    allDone = false;
                            }
                        }
                        if (allDone)
                        {
                            mPos = Vector3.Normalize(info.mTarget);
                            info.mTransition = 0;
                            info.mState = Boss2State.SpikyMovingAwayTransition;
                        }
                    }
                    break;

                case Boss2State.SpikyMovingAwayTransition:
                    if (BossTimePassed(ref info.mTransition, time, 1.5f))
                    {
                        info.mState = Boss2State.FinalBattleStart;
                    }
                    break;

                case Boss2State.FinalBattleStart:
                    mLifeBarTotal = 10;
                    mLifeBarValue = Math.Max(0, info.mAttackLife);
                    info.mTarget = GetBossTarget(info.mStompIndex);
                    info.mTransition = 0;
                    ApplyBossHeight(info.mHeight);
                    info.mState = Boss2State.FinalBattleFlyUp;
                    break;

                case Boss2State.FinalBattleFlyUp:
                    if (UpdateBossFlyUp(time, info.mTarget, ref info.mHeight, ref info.mTransition))
                    {
                        info.mState = Boss2State.FinalBattleStomp;
                    }
                    break;

                case Boss2State.FinalBattleStomp:
                    if (UpdateBossStomp(time, ref info.mHeight, info.mBombPieces, 2.5f, 3.5f, 3.0f))
                    {
                        info.mTransition = 0;
                        info.mTransition2 = 0;
                        info.mState = Boss2State.FinalBattleFire;
                    }
                    break;

                case Boss2State.FinalBattleFire:
                    if (UpdateBossFire(time, ref info.mTransition, ref info.mTransition2, 0.5f, info.mProjectilePieces, ref info.mIndex))
                    {
                        info.mStompIndex++;
                        info.mState = Boss2State.FinalBattleStart;
                    }
                    break;

                case Boss2State.FinalBattleDestroyMachine:
                    info.mHeight = Math.Max(0.0f, info.mHeight - time * radius * 16.0f);
                    ApplyBossHeight(info.mHeight);
                    if (UpdateBossExplosions(time, ref info.mTransition, ref info.mTransition2, 1.5f, 2.5f))
                    {
                        info.mState = Boss2State.FinalBattleDone;
                    }
                    break;

                case Boss2State.FinalBattleDone:
                case Boss2State.Ending:
                    UpdateBossEnding(info.mOrigin);
                    info.mState = Boss2State.Ending;
                    break;
            }

            mCustomPieces[0] = info;
        }

        /// <summary>
        /// One slithering worm piece: it takes fire hits, dies at no life left (or when its ball
        /// is lost), and otherwise follows the EnemyMoveLine network, turning onto a joined line
        /// at every end it reaches.
        /// </summary>
        void UpdateWormPiece(ref Boss2Pieces piece, float time)
        {
            Ball ball = piece.mBall;
            float radius = mGameBoard.mBallRadius;

            if (ball.mHitByFire)
            {
                ball.mHitByFire = false;
                piece.mLife--;
                ball.mPlayerHurt = 1.0f;
                PlaySound(AudioManager.SoundName.RollerShot, ball.mPlayerPosition);
            }

            piece.mPos = ball.mPlayerPosition;

            if (piece.mLife <= 0 || ball.mState == Ball.BallState.Dead)
            {
                PlaySound(AudioManager.SoundName.RollerDestroyed, piece.mPos);
                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion,
                    piece.mPos * (1 + radius * 1.75f + ball.mBallZ), mRot, radius * 1.5f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                mGameBoard.mBallSystem.RemoveEnemyBall(ball);
                piece.mBall = null;
                piece.mIsDone = true;
                return;
            }

            piece.mTimeout -= time;
            if (!piece.mInitCurvedLine || piece.mTimeout <= 0 || (piece.mPos - piece.mDest).LengthSquared() < radius * radius)
            {
                SelectWormLine(ref piece);
            }

            SteerBall(ball, piece.mDest, 0.9f);
        }

        /// <summary>
        /// The next leg of a worm piece. The first leg heads for the nearest end of any
        /// EnemyMoveLine; at a reached end the piece takes a line joined there (chosen at random),
        /// or turns back along its own line. With no move lines on the board it heads for the
        /// nearest player.
        /// </summary>
        void SelectWormLine(ref Boss2Pieces piece)
        {
            float radius = mGameBoard.mBallRadius;
            CurvedSpheres.CurvedLine next = null;
            Vector3 nextDest = piece.mPos;
            float closest = 100000;
            int joined = 0;

            foreach (CurvedSpheres.CurvedLine cline in mGameBoard.mCurvedSpheres.mCurvedLines)
            {
                if (cline.mPieceType != PieceType.EnemyMoveLine || cline == piece.mCurvedLine)
                    continue;

                float fd = (cline.mFrom - piece.mPos).LengthSquared();
                float td = (cline.mTo - piece.mPos).LengthSquared();

                if (!piece.mInitCurvedLine)
                {
                    if (Math.Min(fd, td) < closest)
                    {
                        closest = Math.Min(fd, td);
                        next = cline;
                        nextDest = fd < td ? cline.mFrom : cline.mTo;
                    }
                }
                else if (Math.Min(fd, td) < radius * radius * 4.0f)
                {
                    joined++;
                    if (sRandom.Next(joined) == 0)
                    {
                        next = cline;
                        nextDest = fd < td ? cline.mTo : cline.mFrom;
                    }
                }
            }

            if (next == null && piece.mCurvedLine != null)
            {
                next = piece.mCurvedLine;
                nextDest = (piece.mDest - next.mTo).LengthSquared() < (piece.mDest - next.mFrom).LengthSquared() ? next.mFrom : next.mTo;
            }

            if (next == null)
            {
                nextDest = mGameBoard.GetBallAtIndex(GetClosestPlayerIdx(piece.mPos)).mPlayerPosition;
            }

            piece.mPrevCurvedLine = piece.mCurvedLine;
            piece.mCurvedLine = next;
            piece.mDest = nextDest;
            piece.mInitCurvedLine = true;
            piece.mTimeout = 4.0f;
        }

        /// <summary>
        /// The worm's head: it rides the first live piece while the worm is apart, and sits on the
        /// machine otherwise.
        /// </summary>
        void DrawEnemyBoss2(Matrix matrix)
        {
            if (mCustomPieces == null || mLineCollisions.Count == 0)
                return;

            EnemyBoss2Info info = (EnemyBoss2Info)mCustomPieces[0];

            // A hit boss blinks: it is left out on every other frame.
            if (info.mFlashTimer > 0 && (info.mBossFlashing & 1) == 1)
                return;

            if (info.mState >= Boss2State.WormBreakApartInit && info.mState <= Boss2State.SpikyMovingNormal)
            {
                for (int i = 0; i < NUM_WORM_PIECES; i++)
                {
                    Ball ball = info.mWormPieces[i].mBall;
                    if (ball == null)
                        continue;

                    Vector3 up = ball.mPlayerPosition;
                    Vector3 forward = Vector3.Normalize(Vector3.Cross(up, ball.mPlayerRotation));
                    matrix = Matrix.CreateWorld(Vector3.Zero, forward, up) *
                             Matrix.CreateScale(mGameBoard.mBallRadius * mGameBoard.mScale) *
                             Matrix.CreateTranslation(up * mGameBoard.mScale * (1 + ball.mBallZ + mGameBoard.mBallRadius * 1.75f) + mGameBoard.mCenterPos);
                    break;
                }
            }

            mGame.mArtManager.SetWorld(Matrix.CreateScale(3.0f) * matrix);
            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyParasiteBody, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
        }

        /// <summary>
        /// A restart at Boss_Trigger1 puts the worm straight into its slither, at Boss_Trigger2 or
        /// later into the machine fight; both skip the introduction.
        /// </summary>
        void InitBoss2FromCheckpoint(int checkpointNo)
        {
            if (mCustomPieces == null || checkpointNo <= 0)
                return;

            EnemyBoss2Info info = (EnemyBoss2Info)mCustomPieces[0];
            mGameBoard.mBossNISDone = true;

            for (int i = 0; i < NUM_WORM_PIECES; i++)
            {
                Ball ball = info.mWormPieces[i].mBall;
                if (ball == null)
                    continue;

                if (checkpointNo == 1)
                {
                    ball.mEnabled = true;
                    ball.mPlayerPosition = GetWormRestPos(i);
                    info.mWormPieces[i].mPos = ball.mPlayerPosition;
                }
                else
                {
                    mGameBoard.mBallSystem.RemoveEnemyBall(ball);
                    info.mWormPieces[i].mBall = null;
                    info.mWormPieces[i].mIsDone = true;
                }
            }

            if (checkpointNo == 1)
            {
                UpdatePieceCollision(mPos);
                AddHeightToCollisions(mGameBoard.mBallRadius * 20.0f);
                info.mState = Boss2State.SlitherTransition;
            }
            else
            {
                info.mState = Boss2State.FinalBattleStart;
            }

            mCustomPieces[0] = info;
        }

    }

}
