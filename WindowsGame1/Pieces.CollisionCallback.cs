/*
 * Applies what happens when a player's ball touches a board piece, as the partial Pieces class's
 * collision callback. It first measures how high the ball is above its floor. Calls that come too
 * high return early, except for the high floating green crystal. A switch on mPieceType then
 * changes the ball, the game, the board or this piece for each kind of piece, and spawns
 * particles, plays sounds and adds score along the way. Crystal cases only record a type and
 * value, and CollectCrystal runs after the switch. The collected flag decides at the end whether
 * the piece swaps to the shared sNewLineCollisions list and whether mCollected stops later calls.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    /// <summary>
    /// Pieces are all the objects that are represented on the game board.
    /// They have a position, a rotation (to compute their orientation) and care capable of handling collisions against themselves.
    /// </summary>
    public partial class Pieces
    {
        /// <summary>
        /// Handles a collision of the ball player against this peice.
        /// </summary>
        /// <param name="ballSystem">The ball which is colliding with this object.</param>
        /// <param name="time">The current game time.</param>
        /// <param name="collisionVel">The velocity determined from both the ball and this object's velocity.</param>
        /// <param name="collisionBoost">A boost in the appropriate direction if needed.</param>
        /// <param name="collisionType">The type of collision with this object.</param>
        public virtual void PieceCollisionCallback(Ball ballSystem, float time, float collisionVel,
            out float collisionBoost,
            CollisionType collisionType)
        {

            // The out parameter has to be assigned before the first return. It stays 0 for every
            // piece type except PinballBouncer, which sets it to 25.
            collisionBoost = 0;

            // if the collision has already been collected, there is nothing left to do.
            if (mCollected)
            {
                // mCollected is already true here and stays true. A collected piece therefore
                // ignores every later contact without re-running any case below.
                return;
            }

            // has this object been collected or used?  if so, we can note that down for later.
            Boolean collected = false;

            // is this a jumping collision?
            Boolean jumping = false;

            // which crystal type is being collected?
            GameBoard.CrystalTypes crystalType = GameBoard.CrystalTypes.Red;
            // This is the ball's height above its floor. With mBallRadius 1, a height of 2 counts
            // as jumping because it is above 1.5, while a height of 1 does not. Only the Float
            // crystal cases read the jumping flag.
            if (ballSystem.mBallZ - ballSystem.mFloorPosition > mGameBoard.mBallRadius * 1.5f)
            {
                jumping = true;
            }
            // Contacts higher than four radii are ignored and mCollected is left unchanged.
            // Crystal_Green_Float_High is exempt, so its case can still see heights between 10 and
            // 12.5 radii. For the other Float crystals, jumping and passing this test together
            // leave a window of 1.5 to 4 radii.
            if (ballSystem.mBallZ - ballSystem.mFloorPosition > mGameBoard.mBallRadius * 4f &&
                mPieceType != PieceType.Crystal_Green_Float_High)
            {
                return;
            }

            // collectCrystal and crystalValue carry a crystal pickup out of the switch to the
            // CollectCrystal call at the end. crystalValue stays 1 unless CrystalMedium or
            // CrystalLarge raises it. The Red default of crystalType is only read when
            // collectCrystal is true, and every case that sets collectCrystal also sets
            // crystalType.
            Boolean collectCrystal = false;
            int crystalValue = 1;

            switch (mPieceType)
            {
                case PieceType.CheckPoint:
                    // In multiplayer the checkpoint fires on every contact. It passes the piece's
                    // current mPieceStatus to SetMPCheckpoint before setting it to 1. It also
                    // moves this ball's return area to the piece.
                    if (mGame.mNumPlayers > 1)
                    {
                        mLineCollisions = sNewLineCollisions;
                        mGameBoard.SetMPCheckpoint(this, ballSystem.mPlayerNo, ballSystem.mPlayerRotation,
                            ballSystem.GetCameraRotationDestination(), mPieceStatus);
                        ballSystem.mReturnAreaPosition = mPos;
                        mPieceStatus = 1f;
                        collected = true;

                        PlaySound(AudioManager.SoundName.CheckPoint);
                    }
                    else
                    {
                        // In single player the checkpoint only fires while this piece still has
                        // line collisions, and firing swaps them for the shared sNewLineCollisions
                        // list. Whether it can fire again therefore depends on that shared list's
                        // count.
                        if (mLineCollisions.Count > 0)
                        {
                            mLineCollisions = sNewLineCollisions;
                            collected = true;
                            mGameBoard.SetCheckpoint(this, ballSystem.mPlayerNo);

                            PlaySound(AudioManager.SoundName.CheckPoint);
                        }
                    }
                    break;
                case PieceType.RotatePoint:
                    break;
                case PieceType.RotatePointFast:
                    break;
                case PieceType.RotatePointReverse:
                    break;
                case PieceType.EndPoint:
                    // Reaching the end point switches the ball into its EndStart state and aims
                    // the camera using this piece's mRot. The piece is not marked collected, so
                    // further contacts repeat these assignments.
                    ballSystem.mState = Ball.BallState.EndStart;
                    ballSystem.mEndPosition = mPos;
                    ballSystem.SetCameraAutoRotation(mRot);
                    break;
                case PieceType.Item_1Up:
                    // Lives are capped at 9. A player on 8 goes to 9, while a player already on 9
                    // gains nothing. The piece is still collected, with particles and sound, in
                    // both cases.
                    if (mGame.mNumPlayerLives[ballSystem.mPlayerNo] < 9)
                    {
                        mGame.mNumPlayerLives[ballSystem.mPlayerNo]++;
                        mGame.mPlayerLivesDisplay[ballSystem.mPlayerNo] = 2;
                    }

                    // Each effect position scales mPos by one plus the ball radius, the piece
                    // height and the ray-cast height divided by board scale. This places the
                    // effect further out along mPos's direction than the piece itself.
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Heart,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    collected = true;

                    PlaySoundPanned(AudioManager.SoundName.HeartAcquired, ballSystem.mPlayerNo);
                    break;
                case PieceType.Item_Clock:
                    // The pickup sets this player's parallel time to 30 and does not add to any
                    // time already remaining. It reuses the blue crystal particles and the heart
                    // sound.
                    mGame.mParallelTimeRemaining[ballSystem.mPlayerNo] = 30;
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    collected = true;

                    PlaySoundPanned(AudioManager.SoundName.HeartAcquired, ballSystem.mPlayerNo);
                    break;
                case PieceType.Item_Heart:
                    // Hearts are reset to a value that drops as mDifficultyLevel rises. Difficulty
                    // 0 gives 6 + 2*2 = 10, difficulty 1 gives 8 and difficulty 2 gives 6.
                    mGame.mPlayerHearts[ballSystem.mPlayerNo] = 6 + (2 - mGame.mDifficultyLevel)*2;
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Heart,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    collected = true;

                    PlaySoundPanned(AudioManager.SoundName.HeartAcquired, ballSystem.mPlayerNo);
                    break;
                case PieceType.Item_BombAudioB:
                case PieceType.Item_Bomb:
                    // Both bomb types share this path and differ only in the audio cue type
                    // written to the ball: 1 for Item_BombAudioB and 0 otherwise. The cue is reset
                    // to 0 first, so a value left from an earlier pickup never carries over.
                    PlaySoundPanned(AudioManager.SoundName.DynamitePickUp, ballSystem.mPlayerNo);
                    collected = true;
                    mPieceStatus = 3;
                    ballSystem.mAudioCueType = 0;
                    if (mPieceType == PieceType.Item_BombAudioB) { ballSystem.mAudioCueType = 1; }
                    ballSystem.mState = Ball.BallState.BombStart;
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;
                case PieceType.Item_Boom:
                    // The boom only starts when the ball is in its Normal state and within half a
                    // radius of its floor. Because collected is never set, the piece stays live
                    // and can start another boom after the ball returns to Normal.
                    if (ballSystem.mState != Ball.BallState.Normal ||
                        ballSystem.mBallZ - ballSystem.mFloorPosition >= mGameBoard.mBallRadius*.5f)
                    {
                        break;
                    }
                    ballSystem.mAudioCueType = 0;
                    ballSystem.mState = Ball.BallState.BoomStart;
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    break;
                case PieceType.Item_Grow:
                    // Picking this up sets the ball's grow timer to 7.5 and its target growth to
                    // 1.5. The sound plays through the ball's own panned PlaySoundPanned rather
                    // than this piece's.
                    collected = true;
                    mPieceStatus = 9;
                    ballSystem.mBallGrowTimer = 7.5f;
                    ballSystem.mBallTargetGrowth = 1.5f;
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    ballSystem.PlaySoundPanned(AudioManager.SoundName.Inflate);
                    break;

                case PieceType.Item_FlameThrower:
                case PieceType.Item_Fire:
                    // A ball that already has fire enabled gets nothing. A ball without fire
                    // receives plain fire, or the flame-thrower variant, facing its current
                    // direction. mFireMagnet is always cleared on pickup.
                    if (ballSystem.mFireEnabled)
                    {
                        break;
                    }
                    ballSystem.mFireEnabled = true;
                    ballSystem.mFireMagnet = false;
                    ballSystem.mFlameThrower = false;
                    ballSystem.mFireDirection = ballSystem.mFaceDirection;
                    if (mPieceType == PieceType.Item_FlameThrower)
                    {
                        ballSystem.mFlameThrower = true;
                    }
                    ballSystem.mPressFireButton = true;
                    PlaySoundPanned(AudioManager.SoundName.GunPickUp, ballSystem.mPlayerNo);

                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    // The piece is only consumed once every ball on the board has fire enabled, so
                    // in multiplayer it stays for the others. With two players, the first pickup
                    // leaves it in place and the second marks it collected.
                    var allplayers = true;
                    for (int i = 0; i < mGameBoard.mNumPlayers; i++)
                    {
                        if (!mGameBoard.GetBallAtIndex(i).mFireEnabled)
                        {
                            allplayers = false;
                        }
                    }
                    if (!allplayers)
                    {
                        break;
                    }

                    collected = true;
                    break;

                case PieceType.Crystal_Blue:
                case PieceType.Crystal_Blue_Rotate:
                case PieceType.Crystal_Blue_Rotate_Reverse:
                case PieceType.CrystalBlueSlope:
                    // Ground crystals need mPieceStatus 0 and the ball within half a radius of its
                    // floor. Setting the status to 1 afterwards stops any repeat count, because
                    // these cases never set collected or mCollected.
                    if (mPieceStatus != 0 || ballSystem.mBallZ - ballSystem.mFloorPosition >= mGameBoard.mBallRadius*.5f)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Blue;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Blue, ballSystem.mPlayerNo, GetCalcPos());
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;

                case PieceType.Crystal_Green:
                case PieceType.Crystal_Green_Rotate:
                case PieceType.Crystal_Green_Rotate_Reverse:
                case PieceType.Crystal_Green_Rotate_Fast:
                    if (mPieceStatus != 0 || ballSystem.mBallZ - ballSystem.mFloorPosition >= mGameBoard.mBallRadius*.5f)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Green;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Green, ballSystem.mPlayerNo, GetCalcPos());
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;

                case PieceType.Crystal_Red:
                    if (mPieceStatus != 0 || ballSystem.mBallZ - ballSystem.mFloorPosition >= mGameBoard.mBallRadius*.5f)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Red;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Red, ballSystem.mPlayerNo, GetCalcPos());
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;

                case PieceType.Crystal_Yellow:
                    if (mPieceStatus != 0 || ballSystem.mBallZ - ballSystem.mFloorPosition >= mGameBoard.mBallRadius*.5f)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Yellow;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Yellow, ballSystem.mPlayerNo,
                        GetCalcPos());
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;

                // The medium crystal skips the height check and counts as 5 green. The value 5
                // goes both to IncrementCrystalCollected and, through crystalValue, to
                // CollectCrystal. Its particles use the green type at twice the ball radius.
                case PieceType.CrystalMedium:
                    if (mPieceStatus != 0)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Green;
                    crystalValue = 5;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Green, ballSystem.mPlayerNo, GetCalcPos(),
                        5);
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Green,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius*2f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;

                // The large crystal also skips the height check and counts as 20 red, passed to
                // both counters. Its particles use the red type at four times the ball radius.
                case PieceType.CrystalLarge:
                    if (mPieceStatus != 0)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Red;
                    crystalValue = 20;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Red, ballSystem.mPlayerNo, GetCalcPos(),
                        20);
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Red,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius*4f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;

                case PieceType.Crystal_Purple:
                    if (mPieceStatus != 0 || ballSystem.mBallZ - ballSystem.mFloorPosition >= mGameBoard.mBallRadius*.5f)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Purple;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Purple, ballSystem.mPlayerNo, GetCalcPos());
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;

                case PieceType.Crystal_Blue_Float:
                    // Floating crystals need the jumping flag, so the ball must be more than 1.5
                    // radii up, and the early return caps it at 4 radii. Their particles are
                    // placed with four radii instead of one, so the effect appears higher.
                    if (!jumping || mPieceStatus != 0)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Blue;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Blue, ballSystem.mPlayerNo, GetCalcPos());
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                        mPos*(1f + mGameBoard.mBallRadius*4f + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;

                case PieceType.Crystal_Green_Float_High:
                    // This is the only case that can see a ball above four radii. It collects only
                    // when the height lies strictly between 10 and 12.5 radii. With radius 1, a
                    // height of 11 collects and a height of 10 does not.
                    if (ballSystem.mBallZ - ballSystem.mFloorPosition > mGameBoard.mBallRadius*10 &&
                        ballSystem.mBallZ - ballSystem.mFloorPosition < mGameBoard.mBallRadius*12.5f && mPieceStatus == 0
                        )
                    {
                        collectCrystal = true;
                        crystalType = GameBoard.CrystalTypes.Green;
                        mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Green, ballSystem.mPlayerNo,
                            GetCalcPos());
                        mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                            mPos*(1f + mGameBoard.mBallRadius*4f + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                            mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                            mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                        mPieceStatus = 1;
                    }
                    break;
                case PieceType.Crystal_Green_Float:
                    if (!jumping || mPieceStatus != 0)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Green;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Green, ballSystem.mPlayerNo, GetCalcPos());
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                        mPos*(1f + mGameBoard.mBallRadius*4f + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;
                case PieceType.Crystal_Red_Float:
                    if (!jumping || mPieceStatus != 0)
                    {
                        break;
                    }
                    collectCrystal = true;
                    crystalType = GameBoard.CrystalTypes.Red;
                    mGameBoard.IncrementCrystalCollected(GameBoard.CrystalTypes.Red, ballSystem.mPlayerNo, GetCalcPos());
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Crystal_Blue,
                        mPos*(1f + mGameBoard.mBallRadius*4f + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                    mPieceStatus = 1;
                    break;
                case PieceType.SuperBreakBlock:
                case PieceType.BarrelProtectMatch:
                    // Breaking this block sets mAvoidDeath on the ball and spawns portal and
                    // metal-piece particles, both with mode 2 and tied to this piece. The piece is
                    // marked collected.
                    ballSystem.mAvoidDeath = true;
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PortalParticles,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius*1f, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo,
                        mGameBoard.mLevelInfo.mInverted);
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius*1.75f, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    collected = true;
                    PlaySound(AudioManager.SoundName.Barrel_Break);
                    // The rotation becomes the cross product of the unit direction from the piece
                    // to the player with the piece position. The result is perpendicular to both
                    // vectors. UpdateMatrix must follow so that the piece's matrix uses the new
                    // mRot.
                    mRot = ballSystem.mPlayerPosition - mPos;
                    mRot.Normalize();
                    mRot = Vector3.Cross(mRot, mPos);
                    UpdateMatrix();
                    mPieceStatus = 1;
                    // Score is 50 times the combo multiplier, truncated to an int. A multiplier of
                    // 1.5 gives 75, and 1.3 gives 65.
                    mGameBoard.AddScore(GetCalcPos(), (int) (50*mGameBoard.mGame.mComboMultiplier), ballSystem.mPlayerNo,
                        GameBoard.ScoreSize.Small);
                    break;
                case PieceType.SlidingRockBlock:
                case PieceType.SlidingIceBlock:
                    // A sliding block only reacts on its first contact. It records the player
                    // position in mCustomPieces[0] and sets its status to 1. Later contacts are
                    // ignored while the status is non-zero.
                    if (mPieceStatus != 0)
                    {
                        break;
                    }
                    mPieceStatus = 1;
                    mCustomPieces[0] = ballSystem.mPlayerPosition;
                    break;

                case PieceType.OrderPlateRed:
                    // Only a ball within half a radius of its floor presses an order plate. The
                    // first loop turns every gray plate red. It also marks this piece as the
                    // failing press if any other red plate comes before it in mArbitraryObjects
                    // order.
                    if (ballSystem.mBallZ - ballSystem.mFloorPosition < mGameBoard.mBallRadius*.5f)
                    {
                        // wasMatching stays true only when the first red plate in list order is
                        // this one. noGreen becomes true at the first red plate met. Example with
                        // plates A, B and C in list order: A green, B red and C red. Pressing B
                        // succeeds, but pressing C fails because B comes first.
                        var wasMatching = true;
                        var noGreen = false;
                        foreach (var p in mGameBoard.mArbitraryObjects)
                        {
                            if (p.mPieceType == PieceType.OrderPlateGray)
                            {
                                p.mPieceType = PieceType.OrderPlateRed;
                                p.UpdatePieceCollision(p.mPos);
                                mGameBoard.SetRedSwitch(mPos);
                            }
                            if (p.mPieceType == PieceType.OrderPlateRed)
                            {
                                if (!noGreen && p != this)
                                {
                                    wasMatching = false;
                                }
                                noGreen = true;
                            }
                        }
                        // A wrong press resets the whole sequence. The first green or red plate in
                        // list order becomes red and every later one becomes gray. In the example
                        // above, pressing C leaves A red, B gray and C gray.
                        if (!wasMatching)
                        {
                            Pieces closeEnemy = null;
                            var found = false;
                            var first = true;
                            // The same pass also finds the Enemy_Shooter closest to this plate by
                            // squared distance. The first shooter seen is kept until a strictly
                            // closer one appears.
                            foreach (var p in mGameBoard.mArbitraryObjects)
                            {
                                if (p.mPieceType == PieceType.Enemy_Shooter)
                                {
                                    if (closeEnemy == null ||
                                        (mPos - closeEnemy.mPos).LengthSquared() > (mPos - p.mPos).LengthSquared())
                                    {
                                        closeEnemy = p;
                                    }
                                }

                                if (p.mPieceType == PieceType.OrderPlateGreen || p.mPieceType == PieceType.OrderPlateRed)
                                {
                                    if (first)
                                    {
                                        p.mPieceType = PieceType.OrderPlateRed;
                                        mGameBoard.SetRedSwitch(p.mPos);
                                        first = false;
                                    }
                                    else
                                    {
                                        p.mPieceType = PieceType.OrderPlateGray;
                                        mGameBoard.SetRedSwitch(p.mPos);
                                    }
                                    p.UpdatePieceCollision(p.mPos);
                                    found = true;
                                }
                            }
                            PlaySound(AudioManager.SoundName.LEDSwitchOff);
                            // The closest shooter has its status set to 1 only when a shooter
                            // exists and at least one plate was reset. The switch-off sound plays
                            // on every wrong press.
                            if (closeEnemy != null && found)
                            {
                                closeEnemy.mPieceStatus = 1;
                            }
                        }
                        else
                        {
                            // A correct press turns this plate green. UpdatePieceCollision has to
                            // run after the type change so the piece's collision matches its new
                            // type.
                            mPieceType = PieceType.OrderPlateGreen;
                            mGameBoard.SetGreenSwitch(mPos);
                            UpdatePieceCollision(mPos);

                            PlaySound(AudioManager.SoundName.LEDSwitchOn);
                        }
                    }
                    break;

            
                case PieceType.MPToggleRed:
                    // The multiplayer toggle only turns red to green, and only when its status is
                    // 0. Every grounded contact resets the status to 0.15, so continued contact
                    // holds it there. MPToggleGreen only refreshes that status and never turns
                    // back to red in this callback.
                    if (ballSystem.mBallZ - ballSystem.mFloorPosition < mGameBoard.mBallRadius*.5f)
                    {
                        if (mPieceStatus == 0)
                        {
                            mPieceType = PieceType.MPToggleGreen;
                            UpdatePieceCollision(mPos);
                            mGameBoard.SetGreenSwitch(mPos);
                            
                            PlaySound(AudioManager.SoundName.LEDSwitchOn);
                        }
                        mPieceStatus = .15f;
                    }
                    break;
                case PieceType.MPToggleGreen:
                    if (ballSystem.mBallZ - ballSystem.mFloorPosition < mGameBoard.mBallRadius*.5f)
                    {
                        mPieceStatus = .15f;
                    }
                    break;
        #region New Pieces
                case PieceType.PinballBouncer:
                    // The bouncer is the only case that writes a non-zero boost, 25, through the
                    // out parameter. It also sets mNoHyperSpeed to 1 and mAvoidDeath on the ball.
                    // The piece is never collected.
                    collisionBoost = 25;
                    mPieceStatus = 1;
                    ballSystem.mNoHyperSpeed = 1;
                    ballSystem.mAvoidDeath = true;
                    break;
                case PieceType.Enemy_Blob:
                    // The enemy is destroyed only when the ball's current radius is at least 1.05
                    // times its original radius. With an original radius of 1, a radius of 1.05
                    // destroys it and 1.04 does not. The ball's planar velocity is zeroed on a
                    // kill.
                    if (ballSystem.mBallRadius >= ballSystem.mOriginalBallRadius*1.05f)
                    {
                        ballSystem.mBallVX = 0;
                        ballSystem.mBallVY = 0;

                        collected = true;
                        mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                            mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                            mGameBoard.mBallRadius*.75f, mGameBoard.mCenterPos, mGameBoard.mScale, 3, this,
                            mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                        if (mPieceType == PieceType.Enemy_Blob)
                        {
                            PlaySound(AudioManager.SoundName.ParasiteDestroy);
                        }
                        else
                        {
                            mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Boulders,
                                mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                                mGameBoard.mBallRadius*.75f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                                mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                            PlaySound(AudioManager.SoundName.Barrel_Break);
                        }
                        // A kill scores 100 times the combo multiplier, truncated. A multiplier of
                        // 2.5 gives 250.
                        mGameBoard.AddScore(GetCalcPos(), (int) (100*mGameBoard.mGame.mComboMultiplier), ballSystem.mPlayerNo,
                            GameBoard.ScoreSize.Medium);
                    }
                    break;
                // Contact with these types changes nothing in this callback and leaves mCollected
                // false.
                case PieceType.BoostBlock:
                    break;
                case PieceType.BoostBlockOrb:
                    break;
                case PieceType.MiniBoss1:
                    break;
                case PieceType.Portal:
                    break;
                case PieceType.CheckpointDir:
                    break;
                case PieceType.BarrelExplode:
                    // The explode barrel is only armed, moving its status from 0 to 1. Any other
                    // status is left as it is, and the barrel is not collected.
                    if (mPieceStatus == 0)
                    {
                        mPieceStatus = 1;
                    }
                    break;
                case PieceType.BarrelProtected:
                    // A status of zero or below means the barrel can react again. It then sets its
                    // status to 1 and plays a positioned metal impact. The impact's two local
                    // sound parameters are set before Play, so they apply to that playback.
                    if (mPieceStatus <= 0)
                    {
                        mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PortalParticles,
                            mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                            mGameBoard.mBallRadius*1f, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this,
                            mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                        mPieceStatus = 1;

                        var impactSound = mGame.mAudioManager.SetupSound(AudioManager.SoundName.MetalBoxImpact, mPos,
                            mRot, mHeight, mRayCastHeight, mGameBoard);
                        mGame.mAudioManager.SetLocal(impactSound, "Impact Number of Items Hit", 1f);
                        mGame.mAudioManager.SetLocal(impactSound, "Intensity", 200f);
                        mGame.mAudioManager.Play(impactSound);
                    }
                    break;
                case PieceType.Spawn_Trigger_Box1:
                case PieceType.Spawn_Trigger_Box2:
                case PieceType.Spawn_Trigger_Box3:
                case PieceType.Spawn_Trigger_Box4:
                    // Every spawn box is consumed on first touch.
                    collected = true;
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                       mPos * (1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight / mGameBoard.mScale), mRot,
                       mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                       mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    ballSystem.PlaySoundPanned(AudioManager.SoundName.QuestionMarkBox);
                    // This maps Box1 to Box4 onto consecutive spawn trigger types starting at
                    // Spawn_Trigger_Area1. The PieceType enum must keep both groups contiguous and
                    // in the same order.
                    mGameBoard.ActivateObjectSpawn((PieceType)((int)PieceType.Spawn_Trigger_Area1 + (mPieceType - PieceType.Spawn_Trigger_Box1)));
                    break;
                case PieceType.MPPlayerBlock:
                    break;

                case PieceType.ToggleCounter:
                    break;

                case PieceType.Projectile_Reverse:
                    break;
                case PieceType.Projectile_SlowDown:
                    break;

                case PieceType.Transition_Moon1:
                    // Each moon transition puts the ball into Teleport at this piece, aims the
                    // camera by mRot and resets this player's transition value to 0. Moon1 passes
                    // 0 to SetTransition and stores 2, while Moon2 passes 1 and stores 3.
                    mGameBoard.SetTransition(0);
                    ballSystem.mState = Ball.BallState.Teleport;
                    ballSystem.mEndPosition = mPos;
                    ballSystem.SetCameraAutoRotation(mRot);
                    mGame.mTeleportTransition[ballSystem.mPlayerNo] = true;
                    mGame.mTeleportTransitionValue[ballSystem.mPlayerNo] = 0;
                    mGame.mTeleportTransitionMoon[ballSystem.mPlayerNo] = 2;
                    break;
                case PieceType.Transition_Moon2:
                    mGameBoard.SetTransition(1);
                    ballSystem.mState = Ball.BallState.Teleport;
                    ballSystem.mEndPosition = mPos;
                    ballSystem.SetCameraAutoRotation(mRot);
                    mGame.mTeleportTransition[ballSystem.mPlayerNo] = true;
                    mGame.mTeleportTransitionValue[ballSystem.mPlayerNo] = 0;
                    mGame.mTeleportTransitionMoon[ballSystem.mPlayerNo] = 3;
                    break;
                case PieceType.Transition_Planet:
                    // On a board whose mMoonNo is non-zero, the planet piece starts a teleport
                    // with SetTransition(2) and a stored moon value of 0. When mMoonNo is 0 it
                    // transports the ball to a paired planet piece instead.
                    if (mGameBoard.mMoonNo != 0)
                    {
                        mGameBoard.SetTransition(2);
                        ballSystem.mState = Ball.BallState.Teleport;
                        ballSystem.mEndPosition = mPos;
                        ballSystem.SetCameraAutoRotation(mRot);
                        mGame.mTeleportTransition[ballSystem.mPlayerNo] = true;
                        mGame.mTeleportTransitionValue[ballSystem.mPlayerNo] = 0;
                        mGame.mTeleportTransitionMoon[ballSystem.mPlayerNo] = 0;
                    }
                    else
                    {
                        // A transport only starts while this player has no recorded end position,
                        // and Vector3.Zero means none. The end position is recorded below, so
                        // later contacts skip this block until that entry is set back to zero.
                        if (mGameBoard.mTransportEndPosition[ballSystem.mPlayerNo] == Vector3.Zero)
                        {
                            ballSystem.mState = Ball.BallState.TransportStart;
                            ballSystem.mPlayerOrigin = ballSystem.mPlayerPosition;
                            var nextMin = false;
                            Pieces lastPiece = null;
                            var pos = 0;

                            ballSystem.mEndPosition = mPos;
                            // Transition_Planet pieces pair up in list order as (0,1), (2,3) and
                            // so on. With four such pieces, touching the third (index 2, even)
                            // sends the ball to the fourth, and touching the second (index 1, odd)
                            // sends it to the first. An even-indexed piece with no later partner
                            // leaves mEndPosition at this piece.
                            for (var i = 0; i < mGameBoard.mArbitraryObjects.Count; i++)
                            {
                                if (mGameBoard.mArbitraryObjects[i].mPieceType == PieceType.Transition_Planet)
                                {
                                    if (nextMin)
                                    {
                                        ballSystem.mEndPosition = mGameBoard.mArbitraryObjects[i].mPos;
                                        nextMin = false;
                                    }
                                    // The piece is matched by position within float.Epsilon
                                    // squared distance, not by reference. Two planet pieces at the
                                    // same spot would both match.
                                    if ((mGameBoard.mArbitraryObjects[i].mPos - mPos).LengthSquared() < float.Epsilon)
                                    {
                                        if (pos%2 == 1)
                                        {
                                            ballSystem.mEndPosition = lastPiece.mPos;
                                        }
                                        else
                                        {
                                            nextMin = true;
                                        }
                                    }
                                    lastPiece = mGameBoard.mArbitraryObjects[i];
                                    pos++;
                                }
                            }
                            // The chosen destination is stored per player. This blocks a second
                            // transport for that player while the entry is non-zero.
                            mGameBoard.mTransportEndPosition[ballSystem.mPlayerNo] = ballSystem.mEndPosition;
                        }
                    }
                    break;

                case PieceType.DisintegrateFloor:
                    break;
                case PieceType.Blockade:
                    break;
                case PieceType.FlipPlate:
                    break;
                case PieceType.BigBallSpawner:
                    break;
                case PieceType.CrazyBall:
                    break;
                case PieceType.SmallBallSpawner:
                    break;
                case PieceType.HeavyBallFollower:
                    break;
                case PieceType.Enemy_FlameThrower:
                    break;
                case PieceType.Enemy_RedBlob:
                    // The red blob is consumed only while the player's mPlayerHurt is above zero.
                    // Otherwise the contact leaves it in place.
                    if (ballSystem.mPlayerHurt > 0)
                    {
                        collected = true;
                        PlaySound(AudioManager.SoundName.ParasiteImpactPlayer);
                    }
                    break;
                case PieceType.PillarBlock:
                    break;
                case PieceType.Enemy_Laser:
                    break;
                case PieceType.Enemy_Bird:
                    break;
                case PieceType.Enemy_LineMover:
                    break;
                case PieceType.Enemy_Spike:
                    // The spike follows the same rule as the blob: it dies only to a ball at least
                    // 5% larger than its original radius. It then zeroes the ball's planar
                    // velocity and scores 100 times the combo multiplier.
                    if (ballSystem.mBallRadius >= ballSystem.mOriginalBallRadius*1.05f)
                    {
                        ballSystem.mBallVX = 0;
                        ballSystem.mBallVY = 0;
                        collected = true;
                        mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                            mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                            mGameBoard.mBallRadius*.75f, mGameBoard.mCenterPos, mGameBoard.mScale, 3, this,
                            mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                        if (mPieceType == PieceType.Enemy_Blob)
                        {
                            PlaySound(AudioManager.SoundName.ParasiteDestroy);
                        }
                        else
                        {
                            mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Boulders,
                                mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                                mGameBoard.mBallRadius*.75f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                                mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                            PlaySound(AudioManager.SoundName.Barrel_Break);
                        }
                        mGameBoard.AddScore(GetCalcPos(), (int) (100*mGameBoard.mGame.mComboMultiplier), ballSystem.mPlayerNo,
                            GameBoard.ScoreSize.Medium);
                    }
                    break;
                case PieceType.Enemy_Rotating_Spike:
                    break;
                case PieceType.Enemy_Sucker:
                    break;
                case PieceType.Enemy_Shooter:
                    break;
                case PieceType.Enemy_CritterGrabber:
                    break;
                case PieceType.Enemy_Bomber:
                    break;
                case PieceType.SpeedUpBlock:
                    break;
                case PieceType.ArrowBlockFloorStart:
                    break;
                case PieceType.ArrowBlockFloor:
                    break;
                case PieceType.PushPuzzleBlock:
                    break;
                case PieceType.ArrowPassageBlock:
                    break;
                case PieceType.CritterPoint:
                    break;
                case PieceType.Tutorial1:
                    break;
                case PieceType.Tutorial2:
                    break;
                case PieceType.Tutorial3:
                    break;
                case PieceType.Tutorial4:
                    break;
                case PieceType.Tutorial5:
                    break;
                case PieceType.Tutorial6:
                    break;
                case PieceType.Tutorial7:
                    break;
                    #endregion
                #region Shared Items
                // Green order and trigger-once plates ignore contact, so a plate that has switched
                // on stays on.
                case PieceType.OrderPlateGreen:
                    // don't do much
                    break;
                case PieceType.TriggerOncePlateGreen:
                    // don't do much
                    break;
                case PieceType.TriggerOncePlateRed:
                    // A grounded press turns the plate green permanently. Nothing in this callback
                    // turns TriggerOncePlateGreen back to red.
                    if (ballSystem.mBallZ - ballSystem.mFloorPosition < mGameBoard.mBallRadius*.5f)
                    {
                        mPieceType = PieceType.TriggerOncePlateGreen;
                        UpdatePieceCollision(mPos);
                        mGameBoard.SetGreenSwitch(mPos);
                        PlaySound(AudioManager.SoundName.LEDSwitchOn);
                    }
                    break;
                case PieceType.TogglePlateRed:
                    // The plate flips only when its status is 0, and each grounded contact resets
                    // the status to 0.25. The status must return to 0 before another flip, so
                    // holding the ball on the plate does not make it flicker between red and
                    // green.
                    if (ballSystem.mBallZ - ballSystem.mFloorPosition < mGameBoard.mBallRadius*.5f)
                    {
                        if (mPieceStatus == 0)
                        {
                            mPieceType = PieceType.TogglePlateGreen;
                            UpdatePieceCollision(mPos);
                            mGameBoard.SetGreenSwitch(mPos);
                            PlaySound(AudioManager.SoundName.LEDSwitchOn);
                        }
                        mPieceStatus = .25f;
                    }
                    break;
                // This is the mirror of the red case: it flips green to red with the switch-off
                // sound, under the same 0.25 status hold.
                case PieceType.TogglePlateGreen:
                    if (ballSystem.mBallZ - ballSystem.mFloorPosition < mGameBoard.mBallRadius*.5f)
                    {
                        if (mPieceStatus == 0)
                        {
                            mPieceType = PieceType.TogglePlateRed;
                            UpdatePieceCollision(mPos);
                            mGameBoard.SetRedSwitch(mPos);

                            PlaySound(AudioManager.SoundName.LEDSwitchOff);
                        }
                        mPieceStatus = .25f;
                    }
                    break;
                case PieceType.Item_Key_Red:
                case PieceType.Item_Key_Green:
                case PieceType.Item_Key_Blue:
                    // Keys are always consumed. They report their own piece type to the board's
                    // ItemCollected.
                    collected = true;
                    mGameBoard.ItemCollected(mPieceType);
                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                        mPos*(1f + mGameBoard.mBallRadius + mHeight + mRayCastHeight/mGameBoard.mScale), mRot,
                        mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this,
                        mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                    PlaySound(AudioManager.SoundName.KeyPickup);


                    // Key score is 500 times the combo multiplier. It is credited with player
                    // number -1 rather than this ball's mPlayerNo.
                    mGameBoard.AddScore(GetCalcPos(), (int) (500*mGameBoard.mGame.mComboMultiplier), -1, GameBoard.ScoreSize.Medium);
                    break;
                #endregion
                default:
                    break;
            }
            // Crystal counting runs after the switch so that all crystal cases share one call,
            // with the type and value chosen above.
            if (collectCrystal)
            {
                CollectCrystal(ballSystem, crystalValue, crystalType);
            }

            if (collected)
            {
                // A collected piece swaps to the shared static list, replacing its own line
                // collisions.
                mLineCollisions = sNewLineCollisions;
            }
            // This overwrites mCollected on every call that gets past the early returns. Pieces
            // whose case never sets collected, such as crystals, toggles and bouncers, stay live
            // and can run their case again on the next contact.
            mCollected = collected;
        }
    }
}
