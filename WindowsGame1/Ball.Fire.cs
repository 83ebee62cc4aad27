/*
 * Drives the player's projectile weapon each frame: it moves, times out and recycles the shots
 * kept in mBallFire, tests each live shot against other balls and board pieces, spawns new shots
 * from the triggers, and updates the aim direction from the sticks. Shots sit on the unit sphere:
 * their position is renormalised after every move, and their height above the surface is kept
 * separately in mHeight. Player spawns act as the ammunition slots. A spawn in FollowPlayer mode
 * is ready, firing switches it to GunFire and attaches the shot to it, and only the first five
 * spawns are promoted or searched in normal fire. Per-shot state and this ball's cooldown, aim and
 * tutorial fields carry over between calls, so the method expects to run once per frame with the
 * frame's elapsed time.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using WindowsGame1.PiecesDef;

namespace WindowsGame1
{
    public partial class Ball
    {
        /// <summary>
        /// Runs once per frame for this player's ball. time is the elapsed frame time in seconds
        /// and data is the current pad state. It works in three stages: it updates existing shots
        /// and resolves their hits, then fires a new shot if the triggers allow, then updates the
        /// aim direction used by the next shot.
        /// </summary>
        public void UpdateBallFire(PlayerIndex pidx, float time, Input.InputData data)
        {
            // While fire is enabled, the first five spawns (or fewer, if the list is shorter) are
            // kept ready. A spawn in None mode becomes FollowPlayer, while a spawn already in
            // GunFire keeps its mode. Every one of them has its follow timer reset to 1.0 on each
            // frame.
            if (mFireEnabled)
            {
                for (int i = 0; i < Math.Min(5, mPlayerSpawns.Count); i++)
                {
                    PlayerSpawn p = mPlayerSpawns[i];
                    if (p.mSpawnMode == PlayerSpawnMode.None)
                    {
                        p.mSpawnMode = PlayerSpawnMode.FollowPlayer;
                    }
                    p.mFollowPlayerTimer = 1.0f;
                    // The spawn is written back into the list so the new mode and timer are stored
                    // there.
                    mPlayerSpawns[i] = p;
                }
            }

            // Holds a spent shot whose cooldown has finished, so the normal-fire path further down
            // can reuse it instead of adding a new BallFire. If several shots qualify, the last
            // one in list order is kept.
            BallFire inactiveBallFire = null;

            

            // Each shot is updated, tested for hits and then stored back into the list. A shot
            // that is switched off during this pass still finishes the remaining collision checks
            // for this frame.
            for (int i = 0; i < mBallFire.Count; i++)
            {
                BallFire ballFire = mBallFire[i];
                // An inactive shot waits out its 0.5 s mInactiveTimer before it can be reused.
                // While it waits, it skips movement and collision entirely.
                if (!ballFire.mActive)
                {
                    if (ballFire.mInactiveTimer > 0.0f)
                    {
                        ballFire.mInactiveTimer -= time;
                    }
                    else
                    {
                        inactiveBallFire = ballFire;
                    }
                    continue;                    
                }

                // Normal shots travel across the sphere. In flamethrower mode this movement is
                // skipped, and a shot only counts down its short lifetime where the trigger
                // handler placed it.
                if (!mFlameThrower)
                {
                    // Speed is maxPlayerVel, or 45 for a burning shot, divided by (height + 1).
                    // Example: a burning shot at height 0 moves at 45, and at height 0.5 it moves
                    // at 45 / 1.5 = 30.
                    float ballVel = maxPlayerVel;
                    if (ballFire.mOnFire)
                        ballVel = 25.0f + 20.0f;
                    ballVel /= (ballFire.mHeight + 1.0f);

                    // Re-orthogonalises the shot's frame against its position. (pos × rot) × pos
                    // equals rot·|pos|² − pos·(pos·rot), which is the part of rot that is tangent
                    // to the sphere at pos. This stops drift after the position changes.
                    ballFire.mUp = Vector3.Cross(ballFire.mPos, ballFire.mRot);
                    ballFire.mRot = Vector3.Cross(ballFire.mUp, ballFire.mPos);

                    // camNorm is the sideways axis. camPos is the travel direction projected onto
                    // the tangent plane by the same triple-product identity, and it is stored back
                    // as mCamRot.
                    Vector3 camNorm = Vector3.Cross(ballFire.mPos, ballFire.mCamRot);
                    Vector3 camPos = Vector3.Cross(camNorm, ballFire.mPos);

                    ballFire.mCamRot = camPos;

                    // With mDirX = −1, as both firing paths set it, subtracting moves the shot
                    // forward along mCamRot by ballRadius × speed × time. mDirY is 0 on both
                    // paths, so the sideways term has no effect.
                    ballFire.mPos -= ballFire.mCamRot * ballFire.mDirX * mBoard.mBallRadius * ballVel * time;
                    ballFire.mPos -= camNorm * ballFire.mDirY * mBoard.mBallRadius * ballVel * time;

                    // The shot also carries the player's ball velocity captured at launch (mVelX
                    // along mRot, mVelY along mUp). Because of this, a shot fired while rolling
                    // keeps the roll's drift.
                    ballFire.mPos -= ballFire.mRot * ballFire.mVelX * time * mBoard.mBallRadius * 1.0f;
                    ballFire.mPos -= ballFire.mUp * ballFire.mVelY * time * mBoard.mBallRadius * 1.0f;

                    if (mFlameThrower)
                    {
                        ballFire.mPos += mPlayerPosition - ballFire.mPrevPlayerPos;
                        ballFire.mPrevPlayerPos = mPlayerPosition;
                    }

                    // Puts the shot back on the unit sphere after the tangent moves, which would
                    // otherwise push it slightly outward.
                    ballFire.mPos.Normalize();                    

                    // Lifetime drains at 1× time, plus another 0.5× when burning. A burning shot
                    // with mTimer 1.0 therefore expires after about 1.0 / 1.5 ≈ 0.67 s.
                    ballFire.mTimer -= time;

                    if (ballFire.mOnFire)
                    {
                        ballFire.mTimer -= time * 0.5f;
                    }

                    // When the lifetime runs out the shot becomes inactive and starts the 0.5 s
                    // cooldown before it can be reused. Every hit below follows the same
                    // deactivation pattern.
                    if (ballFire.mTimer < 0.0f)
                    {
                        ballFire.mActive = false;
                        ballFire.mInactiveTimer = 0.5f;
                    }
                }
                else
                {
                    // Flamethrower shots only age. While the trigger is held, the firing code
                    // resets their timer to 0.1 each frame, so they vanish about 0.1 s after
                    // release.
                    ballFire.mTimer -= time;

                    if (ballFire.mTimer < 0.0f)
                    {
                        ballFire.mActive = false;
                        ballFire.mInactiveTimer = 0.5f;
                    }
                }

                // Tests the shot against every ball on the board except the one at this player's
                // index. A hit means the distance is less than the target ball's own radius,
                // compared squared so no square root is needed.
                int numBalls = mBoard.mBallSystem.GetNumBalls();
                for (int i7 = 0; i7 < numBalls; i7++)
                {
                    
                    Ball ball = mBoard.GetBallAtIndex(i7);
                    if (i7 == mPlayerNo)
                        continue;
                        
                    Vector3 dif2 = ballFire.mPos - ball.mPlayerPosition;                    

                    if (dif2.LengthSquared() < ball.mBallRadius * ball.mBallRadius)
                    {
                        bool valid = false;

                        // A player ball that is hit has both velocity components zeroed. The shot
                        // is used up, but the player takes no other effect here.
                        if (ball.mIsPlayer)
                        {
                            ball.mBallVX = 0.0f;
                            ball.mBallVY = 0.0f;
                            valid = true;
                        }
                        else if (ball.mBallPieceType == Pieces.PieceType.CrazyBall ||
                            ball.mBallPieceType == Pieces.PieceType.SmallBallSpawner)
                        {
                            // Small enemy balls are stopped and destroyed. They score 150 × the
                            // combo multiplier, but only while the board-wide mRollerJrScoreNo
                            // counter is below 5, so after five scoring kills further kills still
                            // destroy the ball but add no score.
                            ball.mBallVX = 0.0f;
                            ball.mBallVY = 0.0f;
                            valid = true;
                            //burst
                            ball.mDestroyedByCollision = true;
                            ball.Destroy();
                            if (mBoard.mRollerJrScoreNo < 5)
                            {
                                mBoard.AddScore(ball.GetCalculatedPositionWithZ(), (int)(150 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Medium);
                                mBoard.mRollerJrScoreNo++;
                            }
                            PlaySound(AudioManager.SoundName.Rock_Shatter_Big);
                        }
                        else if (ball.mBallPieceType == Pieces.PieceType.BigBallSpawner)
                        {
                            // A big spawner is not harmed. It only gets a force-field effect for
                            // kPlayerHurtTime with strength 0.75, and the shot is still consumed.
                            valid = true;
                            mBoard.mRenderPieceSystem.AddForceField(null, ball, kPlayerHurtTime, 0.75f);
                        }
                        else if (ball.mBallPieceType == Pieces.PieceType.Enemy_Boss2 || ball.mBallPieceType == Pieces.PieceType.Enemy_Boss3)
                        {
                            // Boss2 is slowed by halving its velocity. Both Boss2 and Boss3 get
                            // their mHitByFire flag set, and Boss3 also records the shot's forward
                            // direction as the hit direction.
                            if (ball.mBallPieceType == Pieces.PieceType.Enemy_Boss2)
                            {
                                ball.mBallVX *= 0.5f;
                                ball.mBallVY *= 0.5f;
                            }
                            valid = true;
                            ball.mHitByFire = true;
                            if (ball.mBallPieceType == Pieces.PieceType.Enemy_Boss3)
                            {
                                Vector3 right = Vector3.Cross(ballFire.mPos, ballFire.mCamRot);
                                // The hit direction is mCamRot × mDirX + right × mDirY. For a shot
                                // fired forward (mDirX = −1, mDirY = 0) this is simply −mCamRot.
                                ball.mHitByFireDir = ballFire.mCamRot * ballFire.mDirX + right * ballFire.mDirY;
                            }
                        }
                        // Targets that matched none of the branches above leave valid false. The
                        // shot then passes through them without a spark and without being
                        // consumed.
                        if (valid)
                        {
                            // The spark is placed at the shot's unit position scaled by (1 + board
                            // ball radius + shot height), which lifts it to the drawn surface
                            // height.
                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, ballFire.mPos * (1.0f + mBoard.mBallRadius + ballFire.mHeight), ballFire.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                            ballFire.mActive = false;
                            ballFire.mInactiveTimer = 0.5f;
                        }
                    }
                }

                // Tests the shot against the board's arbitrary pieces. Most cases use mBallRadius²
                // × k², which is a hit radius of k of this ball's radii. Example: × 4.0 means
                // within 2 radii, and × 3.5 × 3.5 means within 3.5 radii.
                for (int i2 = 0; i2 < mBoard.mArbitraryObjects.Count; i2++)
                {
                    Pieces piece = mBoard.mArbitraryObjects[i2];

                    switch (piece.mPieceType)
                    {
                        case Pieces.PieceType.SuperBreakBlock:
                        case Pieces.PieceType.Enemy_Spike:
                        case Pieces.PieceType.Enemy_Rotating_Spike:
                            {
                                // A piece with an empty line-collision list is skipped. On a hit,
                                // pieces in several cases below swap their list for the shared
                                // Pieces.sNewLineCollisions.
                                if (piece.mLineCollisions.Count <= 0)
                                    break;
                                Vector3 diff = ballFire.mPos - piece.mPos;
                                if (diff.LengthSquared() < mBallRadius * mBallRadius * 4.0f)
                                {
                                    // Breakable obstacles shatter within 2 radii, burning or not.
                                    // They emit portal and metal particles and play a shatter or
                                    // break sound depending on type. Each one scores 50 × the
                                    // combo multiplier and consumes the shot.
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PortalParticles, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 0.75f, mBoard.mCenterPos, mBoard.mScale, 2, piece, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 1.75f, mBoard.mCenterPos, mBoard.mScale, 2, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                    piece.mLineCollisions = Pieces.sNewLineCollisions;
                                    if (piece.mPieceType == Pieces.PieceType.SuperBreakBlock)
                                    {
                                        var sound = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.Rock_Shatter_Big, piece.mPos, piece.mRot, piece.mHeight, piece.mRayCastHeight, mBoard);
                                        mBoard.mGame.mAudioManager.Play(sound);
                                    }
                                    else
                                    {
                                        var sound = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.Barrel_Break, piece.mPos, piece.mRot, piece.mHeight, piece.mRayCastHeight, mBoard);
                                        mBoard.mGame.mAudioManager.Play(sound);
                                    }
                                    mBoard.AddScore(piece.GetCalcPos(), (int)(50 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Small);
                                    ballFire.mActive = false;
                                    ballFire.mInactiveTimer = 0.5f;
                                }
                            }
                            break;
                        case Pieces.PieceType.Enemy_Bird:
                            {
                                if (piece.mLineCollisions.Count <= 0)
                                    break;
                                Vector3 diff = ballFire.mPos - piece.mPos;
                                if (diff.LengthSquared() < mBallRadius * mBallRadius * 4.0f)
                                {
                                    // A bird that is hit gets mPieceStatus set to 5.0 and loses
                                    // its line collisions. It then plays the destroy sound and
                                    // emits particles, and the shot is consumed, but no score is
                                    // added.
                                    piece.mPieceStatus = 5.0f;
                                    piece.mLineCollisions = Pieces.sNewLineCollisions;
                                    piece.PlaySound(AudioManager.SoundName.ParasiteDestroy);
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius * 2.0f + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 2.0f, mBoard.mCenterPos, mBoard.mScale, 2, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, piece.mPos * (1.0f + mBoard.mBallRadius * 2.0f + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 2.0f, mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                    ballFire.mActive = false;
                                    ballFire.mInactiveTimer = 0.5f;
                                }
                            }
                            break;
                        case Pieces.PieceType.Enemy_Blob:
                        case Pieces.PieceType.Enemy_LineMover:
                            {
                                if (piece.mLineCollisions.Count <= 0)
                                    break;
                                Vector3 diff = ballFire.mPos - piece.mPos;
                                if (diff.LengthSquared() < mBallRadius * mBallRadius * 4.0f)
                                {
                                    // Blobs and line movers need a burning shot to die, which
                                    // awards 100 × combo. A shot that is not burning is still
                                    // consumed, but only triggers a 2 s force field on the piece.
                                    if (ballFire.mOnFire)
                                    {
                                        piece.mLineCollisions = Pieces.sNewLineCollisions;
                                        ballFire.mActive = false;
                                        ballFire.mInactiveTimer = 0.5f;
                                        piece.PlaySound(AudioManager.SoundName.ParasiteDestroy);
                                        mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                        mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                        mBoard.AddScore(piece.GetCalcPos(), (int)(100 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Medium);
                                    }
                                    else
                                    {
                                        ballFire.mActive = false;
                                        ballFire.mInactiveTimer = 0.5f;
                                        mBoard.mRenderPieceSystem.AddForceField(piece, null, 2.0f, 0.5f);
                                    }
                                }
                            }
                            break;
                        case Pieces.PieceType.Enemy_RedBlob:
                            {
                                if (piece.mLineCollisions.Count <= 0)
                                    break;
                                Vector3 diff = ballFire.mPos - piece.mPos;
                                if (diff.LengthSquared() < mBallRadius * mBallRadius * 4.0f)
                                {
                                    // Red blobs lose their line collisions to any shot and the
                                    // shot is consumed. The destroy sound plays, but this case
                                    // creates no particles and awards no score.
                                    piece.mLineCollisions = Pieces.sNewLineCollisions;
                                    ballFire.mActive = false;
                                    ballFire.mInactiveTimer = 0.5f;
                                    piece.PlaySound(AudioManager.SoundName.ParasiteDestroy);
                                }
                            }
                            break;
                        case Pieces.PieceType.BarrelExplode:
                            {
                                if (piece.mLineCollisions.Count <= 0)
                                    break;
                                Vector3 diff = ballFire.mPos - piece.mPos;
                                if (diff.LengthSquared() < mBallRadius * mBallRadius * 4.0f)
                                {
                                    // A barrel only gets its status moved from 0 to 1, and a
                                    // barrel that is already past 0 is left alone. The shot is not
                                    // deactivated here, so it keeps flying and can hit other
                                    // targets.
                                    if (piece.mPieceStatus == 0.0f)
                                        piece.mPieceStatus = 1.0f;
                                }
                            }
                            break;
                        case Pieces.PieceType.ConversionMachine:
                            {
                                if (piece.mLineCollisions.Count <= 0)
                                    break;
                                Vector3 diff = ballFire.mPos - piece.mPos;
                                // The conversion machine has a wide 5-radius hit zone. It sets
                                // mPieceStatus to 1, consumes the shot, and plays an impact sound
                                // whose local parameters are set to one item hit and intensity
                                // 1000.
                                if (diff.LengthSquared() < mBallRadius * mBallRadius * 5.0f * 5.0f)
                                {
                                    piece.mPieceStatus = 1.0f;
                                    ballFire.mActive = false;
                                    ballFire.mInactiveTimer = 0.5f;
                                    var sound = piece.PlaySound(AudioManager.SoundName.MetalBoxImpact);
                                    mBoard.mGame.mAudioManager.SetLocal(sound, "Impact Number of Items Hit", 1.0f);
                                    mBoard.mGame.mAudioManager.SetLocal(sound, "Intensity", 1000);
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                }
                            }
                            break;
                        case Pieces.PieceType.Enemy_Boss1:
                            {
                                // Boss1 can only be hit during its ice-attack states, within 3.5
                                // radii. A burning shot sets its hit-by-fire flag. Otherwise it
                                // only gets a 5 s force field, and either way the shot is
                                // consumed.
                                Boss1Piece boss = (Boss1Piece)piece;
                                if (boss.mEnemyBoss1Info.mState == Boss1Piece.Boss1State.IceAttackWait ||
                                    boss.mEnemyBoss1Info.mState == Boss1Piece.Boss1State.IceAttack)
                                {
                                    Vector3 diff = ballFire.mPos - piece.mPos;
                                    if (diff.LengthSquared() < mBallRadius * mBallRadius * 3.5f * 3.5f)
                                    {
                                        if (ballFire.mOnFire)
                                        {
                                            boss.mEnemyBoss1Info.mHitByFire = true;
                                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                        }
                                        else
                                        {
                                            mBoard.mRenderPieceSystem.AddForceField(piece, null, 5.0f, 2.5f);
                                        }
                                        ballFire.mActive = false;
                                        ballFire.mInactiveTimer = 0.5f;
                                    }
                                }
                            }
                            break;
                        case Pieces.PieceType.Enemy_Boss2:
                            {
                                // Boss2 and Boss3 keep their state in mCustomPieces[0]. The guard
                                // avoids a null list, and the info object is written back into
                                // slot 0 after its flag is set.
                                if (piece.mCustomPieces == null)
                                    break;
                                Vector3 diff = ballFire.mPos - piece.mPos;
                                if (diff.LengthSquared() < mBallRadius * mBallRadius * 3.5f * 3.5f)
                                {
                                    Pieces.EnemyBoss2Info info = (Pieces.EnemyBoss2Info)piece.mCustomPieces[0];
                                    // Only the FinalBattleFire state accepts a hit. In other
                                    // states the shot passes through unconsumed even inside the
                                    // 3.5-radius zone.
                                    if (info.mState == Pieces.Boss2State.FinalBattleFire)
                                    {
                                        info.mHitByFire = true;
                                        mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                        piece.mCustomPieces[0] = info;
                                        ballFire.mActive = false;
                                        ballFire.mInactiveTimer = 0.5f;
                                    }
                                }
                            }
                            break;
                        case Pieces.PieceType.Enemy_Boss3:
                            {
                                if (piece.mCustomPieces == null)
                                    break;
                                Vector3 diff = ballFire.mPos - piece.mPos;
                                if (diff.LengthSquared() < mBallRadius * mBallRadius * 4.5f * 4.5f)
                                {
                                    Pieces.EnemyBoss3Info info = (Pieces.EnemyBoss3Info)piece.mCustomPieces[0];
                                    // Boss3 accepts hits within 4.5 radii, but only in its two
                                    // circle-arena states. Like the ball-hit path above, it
                                    // records the shot's forward direction so the hit can be
                                    // reacted to directionally.
                                    if (info.mState == Pieces.Boss3State.CircleArenaMove ||
                                        info.mState == Pieces.Boss3State.CircleArenaFight)
                                    {
                                        info.mHitByFire = true;
                                        Vector3 right = Vector3.Cross(ballFire.mPos, ballFire.mCamRot);
                                        info.mHitByFireDir = ballFire.mCamRot * ballFire.mDirX + right * ballFire.mDirY;
                                        mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                        piece.mCustomPieces[0] = info;
                                        ballFire.mActive = false;
                                        ballFire.mInactiveTimer = 0.5f;
                                    }
                                }
                            }
                            break;
                        case Pieces.PieceType.Enemy_Boss4:
                            {
                                if (piece.mCustomPieces == null)
                                    break;
                                Vector3 diff = ballFire.mPos - piece.mPos;
                                // Boss4 has the largest zone at 5.5 radii and accepts hits in
                                // three states. It gets its hit-by-fire flag set and the info is
                                // written back, the same way as the other bosses.
                                if (diff.LengthSquared() < mBallRadius * mBallRadius * 5.5f * 5.5f)
                                {
                                    Pieces.EnemyBoss4Info info = (Pieces.EnemyBoss4Info)piece.mCustomPieces[0];
                                    if (info.mState == Pieces.Boss4State.FireStage ||
                                        info.mState == Pieces.Boss4State.SquishStageAttack ||
                                        info.mState == Pieces.Boss4State.FinalBattleFire)
                                    {
                                        info.mHitByFire = true;
                                        mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                        piece.mCustomPieces[0] = info;
                                        ballFire.mActive = false;
                                        ballFire.mInactiveTimer = 0.5f;
                                    }
                                }
                            }
                            break;
                        case Pieces.PieceType.HeavyBallFollower:
                        case Pieces.PieceType.MiniBoss2:
                            {
                                // Both piece types are cast to HeavyBallFollower. The test uses
                                // the position of the ball the piece owns rather than the piece's
                                // own position, and it is skipped while that ball is null.
                                var info = ((WindowsGame1.PiecesDef.HeavyBallFollower)piece).mBallInfo;
                                if (info.mBall != null)
                                {
                                    // The hit radius is 2 ball radii for a follower and 3 for
                                    // MiniBoss2.
                                    float cutDist = 2.0f;
                                    if (piece.mPieceType == Pieces.PieceType.MiniBoss2)
                                        cutDist = 3.0f;

                                    Vector3 diff = ballFire.mPos - info.mBall.mPlayerPosition;
                                    if (diff.LengthSquared() < mBallRadius * mBallRadius * cutDist * cutDist)
                                    {
                                        // A burning shot sets mHitByFire with sparks and metal
                                        // debris. A shot that is not burning sets mHitByProjectile
                                        // and a 2 s force field on the owned ball. In both cases
                                        // the flag is written through the cast piece itself
                                        // instead of through the local info.
                                        if (ballFire.mOnFire)
                                        {
                                            ((WindowsGame1.PiecesDef.HeavyBallFollower)piece).mBallInfo.mHitByFire = true;
                                            
                                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, info.mBall.mPlayerPosition * (1.0f + mBoard.mBallRadius * 2.0f + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 0.5f, mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, info.mBall.mPlayerPosition * (1.0f + mBoard.mBallRadius * 2.0f + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 2.0f, mBoard.mCenterPos, mBoard.mScale, 2, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                        }
                                        else
                                        {
                                            ((WindowsGame1.PiecesDef.HeavyBallFollower)piece).mBallInfo.mHitByProjectile = true;
                                            mBoard.mRenderPieceSystem.AddForceField(null, info.mBall, 2.0f, 1.0f);
                                        }
                                        ballFire.mActive = false;
                                        ballFire.mInactiveTimer = 0.5f;
                                    }
                                }
                            }
                            break;
                        case Pieces.PieceType.MiniBoss1:
                            {
                                // MiniBoss1 can only be hit while it is Idle or StompStuck and
                                // still has line collisions, within 3.5 radii. A shot that is not
                                // burning gives it a 4 s, strength-4 force field.
                                if (piece.mLineCollisions.Count > 0)
                                {
                                    if (((Boss1Piece)piece).mEnemyMiniBoss1Info.mState == Boss1Piece.MiniBoss1State.Idle ||
                                        ((Boss1Piece)piece).mEnemyMiniBoss1Info.mState == Boss1Piece.MiniBoss1State.StompStuck)
                                    {
                                        Vector3 diff = ballFire.mPos - piece.mPos;
                                        if (diff.LengthSquared() < mBallRadius * mBallRadius * 3.5f * 3.5f)
                                        {
                                            if (ballFire.mOnFire)
                                            {
                                                ((Boss1Piece)piece).mEnemyMiniBoss1Info.mHitByFire = true;
                                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, piece.mPos * (1.0f + mBoard.mBallRadius + piece.mHeight + piece.mRayCastHeight / mBoard.mScale), piece.mRot, mBoard.mBallRadius * 0.5f, mBoard.mCenterPos, mBoard.mScale, 0, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                            }
                                            else
                                            {
                                                mBoard.mRenderPieceSystem.AddForceField(piece, null, 4.0f, 4.0f);
                                            }
                                            ballFire.mActive = false;
                                            ballFire.mInactiveTimer = 0.5f;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }

                // Only travelling shots are stopped by walls. Flamethrower shots are not
                // wall-tested.
                if (!mFlameThrower)
                    if (IsFireCollidedWithWall(ballFire.mPos))
                    {
                        ballFire.mActive = false;
                        ballFire.mInactiveTimer = 0.5f;
                    }
                // Writes the updated shot back into the list.
                mBallFire[i] = ballFire;
            }

            // Until the player has fired once on this board, idle time with fire enabled builds up
            // in mNoFireTimer. Tutorial 2 then opens at once on level 0, or after 10 s on other
            // levels, provided no tutorial is on screen and it has not been shown before.
            if (!mBoard.mFiredAlready && mFireEnabled)
            {
                mNoFireTimer += time;
                if (mBoard.mLevelNo == 0 || mNoFireTimer > 10.0f)
                {
                    if (mBoard.mTutorialDisplayPos == 0.0f && !mBoard.mTutorialShown[2])
                    {
                        mBoard.mTutorialOn = true;
                        mBoard.mTutorialShown[2] = true;
                        mBoard.mTutorialDisplayPos = 0.0f;
                        mBoard.mTutorialDisplayMove = 0.0f;
                        mBoard.mTutorialNum = 2;
                    }
                }
            }

            if (mBoard.mTutorialOn && mBoard.mTutorialNum == 2)
            {
                // Open fire tutorial: if fire becomes disabled, the tutorial closes and its shown
                // flag is cleared so it can appear again later. The first shot also closes it.
                if (!mFireEnabled)
                {
                    mBoard.mTutorialShown[2] = false;
                    mBoard.mTutorialOn = false;
                }
                if (mBoard.mFiredAlready)
                {
                    mBoard.mTutorialOn = false;
                }
                
            }

            
            Vector2 fireStick = mLastFireThumbStick;

            // A new shot needs three things: the cooldown has passed below 0, the ball rests on
            // the floor (height within 0.001), and fire is enabled. Either trigger pressed past
            // halfway then counts as firing.
            if (mBallFireTimer < 0.0f &&
                Math.Abs(mBallZ - mFloorPosition) < 0.001f &&
                mFireEnabled)
            {
                if (data.mRTButton > 0.5f || (data.mLTButton > 0.5f))
                {
                    // Flamethrower: every ready spawn in the whole list, not just the first five,
                    // is switched to GunFire and gets its own new shot. Every GunFire spawn then
                    // has its shot re-placed in front of the player and kept alive for another 0.1
                    // s.
                    if (mFlameThrower)
                    {
                        mBoard.mFiredAlready = true;

                        int j = 0;
                        foreach (var p in mPlayerSpawns)
                        {
                            if (p.mSpawnMode == PlayerSpawnMode.FollowPlayer)
                            {
                                p.mSpawnMode = PlayerSpawnMode.GunFire;
                                inactiveBallFire = new BallFire();
                                inactiveBallFire.mTimer = 0.1f;
                                mBallFire.Add(inactiveBallFire);
                                p.mAttachedBallFire = inactiveBallFire;
                                p.mInterpolate = 0.0f;
                            }

                            if (p.mSpawnMode == PlayerSpawnMode.GunFire)
                            {
                                inactiveBallFire = p.mAttachedBallFire;
                                inactiveBallFire.mTimer = 0.1f;
                                inactiveBallFire.mPos = mPlayerPosition;
                                inactiveBallFire.mRot = mPlayerRotation;
                                inactiveBallFire.mActive = true;
                                inactiveBallFire.mUp = Vector3.Cross(inactiveBallFire.mPos, inactiveBallFire.mRot);
                                inactiveBallFire.mCamRot = mFireDirection;
                                inactiveBallFire.mDirX = -1;
                                inactiveBallFire.mDirY = 0;
                                inactiveBallFire.mVelX = mBallVX;
                                inactiveBallFire.mVelY = mBallVY;
                                inactiveBallFire.mOnFire = true;

                                Vector3 camNorm = Vector3.Cross(inactiveBallFire.mPos, inactiveBallFire.mCamRot);
                                // Spreads the flames along the fire direction. With mDirX = −1,
                                // the spawn at j sits (2j + 2) ball radii ahead, so j = 0, 1, 2
                                // are placed at 2, 4 and 6 radii.
                                inactiveBallFire.mPos -= inactiveBallFire.mCamRot * inactiveBallFire.mDirX * mBoard.mBallRadius * (j * 2.0f + 2.0f);
                                inactiveBallFire.mPos -= camNorm * inactiveBallFire.mDirY * mBoard.mBallRadius * (j * 2.0f + 2.0f);
                                j++;
                            }
                        }
                    }
                    else
                    {
                        mBoard.mFiredAlready = true;

                        PlayerSpawn readySpawn = null;

                        // Normal fire uses the first ready spawn among the first five. If none is
                        // ready, nothing is fired and the cooldown is not reset.
                        for (int i = 0; i < Math.Min(5,mPlayerSpawns.Count); i++)
                        {
                            var p = mPlayerSpawns[i];
                            if (p.mSpawnMode == PlayerSpawnMode.FollowPlayer)
                            {
                                readySpawn = p;
                                break;
                            }
                        }

                        if (readySpawn!=null)
                        {                            
                            mShootSparkEffectTimer = 1.0f;              
                            readySpawn.mSpawnMode = PlayerSpawnMode.GunFire;
                            fireStick.Normalize();

                            // Reuses the recycled shot found in the update pass when one exists,
                            // and otherwise adds a new one. In both cases the shot starts from the
                            // player's position, rotation, height and current ball velocity, with
                            // a 1.0 s lifetime.
                            if (inactiveBallFire == null)
                            {
                                inactiveBallFire = new BallFire();
                                mBallFire.Add(inactiveBallFire);
                            }
                            inactiveBallFire.mActive = true;
                            inactiveBallFire.mDirX = -1;
                            inactiveBallFire.mDirY = 0;
                            inactiveBallFire.mHeight = mFloorPosition;
                            inactiveBallFire.mPos = mPlayerPosition;
                            inactiveBallFire.mRot = mPlayerRotation;
                            inactiveBallFire.mVelX = mBallVX;
                            inactiveBallFire.mVelY = mBallVY;
                            inactiveBallFire.mCamRot = mFireDirection;
                            inactiveBallFire.mUp = Vector3.Cross(inactiveBallFire.mPos, inactiveBallFire.mRot);
                            inactiveBallFire.mTimer = 1.0f;
                            inactiveBallFire.mOnFire = mFireEnabled;
                            inactiveBallFire.mPrevPlayerPos = mPlayerPosition;
                            mPressFireButton = false;

                            // Same projection as in the update loop: the aim direction becomes its
                            // tangent component at the player, and the start point is nudged one
                            // board ball radius sideways along camNorm before renormalising.
                            Vector3 camNorm = Vector3.Cross(inactiveBallFire.mPos, inactiveBallFire.mCamRot);
                            Vector3 camPos = Vector3.Cross(camNorm, inactiveBallFire.mPos);
                            inactiveBallFire.mCamRot = camPos;
                            inactiveBallFire.mPos -= camNorm * mBoard.mBallRadius * 1.0f;
                            inactiveBallFire.mPos.Normalize();

                            // Links the shot to the spawn that fired it and restarts the spawn's
                            // interpolation from 0.
                            readySpawn.mAttachedBallFire = inactiveBallFire;
                            readySpawn.mInterpolate = 0.0f;

                            int fT = mFlameThrower ? 1 : 0;
                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PlayerFire, mPlayerPosition,
                            mPlayerRotation, mBallRadius, mBoard.mCenterPos, mBoard.mScale, fT, inactiveBallFire, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                            // Sets the 0.3 s cooldown. mBallFireTimer is reduced by time every
                            // frame below, so the next shot becomes possible after about 0.3 s.
                            mBallFireTimer = 0.3f;
                            if (mFlameThrower)
                            {
                                mBallFireTimer = 0.075f;
                                inactiveBallFire.mTimer = 0.2f;
                            }

                            // Recoil on the player: the aim direction is split onto the player's
                            // down and rotation axes, and 1.25 × each part is subtracted from the
                            // ball velocity. Example: aiming exactly along mPlayerRotation gives
                            // vY = −1, vX = 0, so mBallVX increases by 1.25 and mBallVY is
                            // unchanged.
                            Vector3 mDownDir = Vector3.Cross(mPlayerRotation, mPlayerPosition);
                            float vX = Vector3.Dot(mDownDir, inactiveBallFire.mCamRot);
                            float vY = -Vector3.Dot(mPlayerRotation, inactiveBallFire.mCamRot);

                            if (!mFlameThrower)
                            {
                                mBallVX -= vY * 1.25f;
                                mBallVY -= vX * 1.25f;
                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPlayerPosition,
                                        mPlayerRotation, mBallRadius * 0.5f, mBoard.mCenterPos, mBoard.mScale, 4, inactiveBallFire, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                            }

                            // Raises the rumble to at least 0.45 without lowering a stronger one
                            // already running, and starts the fire bobble at 1.0.
                            mBallBoostRumble = Math.Max(mBallBoostRumble, 0.45f);
                            mFireBobble = 1.0f;

                            mDownVector = Vector3.Cross(mPlayerRotation, mPlayerPosition);
                            // v is the unit direction of the velocity the shot inherited. The gun
                            // sound is placed at the player's world position (scaled, lifted by
                            // the floor height, offset by the board centre) and then moved three
                            // ball radii back along v.
                            Vector3 v = (inactiveBallFire.mVelX * mPlayerRotation + inactiveBallFire.mVelY * mDownVector);
                            v.Normalize();

                            if (!mFlameThrower)
                            {
                                var sound = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.Gun, mPlayerPosition * mBoard.mScale * (1.0f + mFloorPosition) + mBoard.mCenterPos - v * mBoard.mBallRadius * 3.0f, mPlayerPosition, mPlayerRotation);
                                mBoard.mGame.mAudioManager.Play(sound);
                            }
                        }
                    }                    
                }
            }

            // Counts down every frame, whether or not anything was fired.
            mBallFireTimer -= time;

            if (mFireEnabled)
            {
                // The right stick aims when it is deflected past 0.5. Both axes are negated, and
                // the result is also saved in mLastFireThumbStick.
                fireStick = new Vector2(-data.mRStick.X, -data.mRStick.Y);
                if (fireStick.LengthSquared()>=(0.5f*0.5f))
                {
                    fireStick.Normalize();
                    mLastFireThumbStick = fireStick;

                    // Maps the stick onto the sphere: Y goes along the camera rotation and X along
                    // the camera-side axis. Crossing the result with the position gives the
                    // tangent aim vector passed to SetNewFireDirection.
                    Vector3 curx = Vector3.Cross(mPlayerCameraRotation, mPlayerPosition);
                    Vector3 ry = fireStick.Y * mPlayerCameraRotation + fireStick.X * curx;
                    SetNewFireDirection(time, Vector3.Cross(ry, mPlayerPosition));
                }
                else
                {
                    // The left stick is a fallback with a smaller 0.25 deadzone, used only while
                    // the right trigger is not held. This lets the movement stick aim when the
                    // right stick is idle.
                    fireStick = new Vector2(-data.mLStick.X, -data.mLStick.Y);
                    if (fireStick.LengthSquared() >= (0.25f * 0.25f) && (data.mRTButton < 0.5f))
                    {
                        fireStick.Normalize();
                        mLastFireThumbStick = fireStick;

                        Vector3 curx = Vector3.Cross(mPlayerCameraRotation, mPlayerPosition);
                        Vector3 ry = fireStick.Y * mPlayerCameraRotation + fireStick.X * curx;
                        SetNewFireDirection(time, Vector3.Cross(ry, mPlayerPosition));
                    }
                }
            }
            else
            {
                // With fire disabled, the aim follows the ball's facing: (pos × −face) × pos is
                // the tangent part of −mFaceDirection at the player.
                Vector3 curz = Vector3.Cross(mPlayerPosition, -mFaceDirection);
                mFireDirection = Vector3.Cross(curz, mPlayerPosition);
            }



        }
    }
}
