/*
 * Runs the per-frame behaviour of every board piece: an optional scripted rotation first, then a
 * switch on mPieceType that advances timers, triggers effects and reacts to the players and to
 * other pieces. mPieceStatus is one float whose meaning changes by type (countdown, on/off flag,
 * height, bit mask, puzzle slot), and mCustomPieces is an object array whose slots each type casts
 * to its own layout. A piece leaves play by having its mLineCollisions swapped for the shared
 * sNewLineCollisions list, returns through SetupPieceCollision, and has its collision geometry
 * moved with UpdatePieceCollision after it moves. Pieces affect each other only through
 * mGameBoard: the ball list, mArbitraryObjects and the shuffle puzzle arrays.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AnimLibrary;
using Microsoft.Xna.Framework.GamerServices;

namespace WindowsGame1
{
    public partial class Pieces 
    {

        // Update operations
        // ----------------------------------------------------------------------------------------
        // ----------------------------------------------------------------------------------------

        public virtual void Update(float time)
        {
            // Update movement if it has one
            if (mUpdateDetails != null && mLineCollisions.Count > 0)
            {
                // Only pieces that have movement details and still collide get here, so a removed
                // piece stops moving. The timer advances for every update type, but only Rotation
                // reads it below.
                mUpdateDetails.mGenericTimer += time;

                UpdateType updateType = mUpdateDetails.mType;
                if (updateType == UpdateType.Rotation)
                {
                    // The angle is timer times speed, and the position is rebuilt from the fixed
                    // mOriginalPos each frame rather than stepped from the last frame, so
                    // per-frame rounding never accumulates. Example: speed 0.5 after 4 seconds of
                    // updates gives an angle of 2 units, wherever the piece was before.
                    Vector3 newPos = Ball.RotateAroundVector(mUpdateDetails.mOriginalPos, mUpdateDetails.mOrigin, mUpdateDetails.mGenericTimer * mUpdateDetails.mSpeed);
                    mPos = newPos;
                    // The same angle is stored in mRotation so that other code can read how far
                    // the piece has turned.
                    mUpdateDetails.mRotation = mUpdateDetails.mGenericTimer * mUpdateDetails.mSpeed;
                    // The collision lines must follow the new position, or players would collide
                    // with the piece's old spot.
                    UpdatePieceCollision(newPos);
                }
            }

            // Piece types with no case here, and the empty cases below, get no per-type behaviour
            // from this method.
            switch (mPieceType)
            {
                    // Update collected item position
                case PieceType.Crystal_Blue:
                case PieceType.Crystal_Green:
                case PieceType.Crystal_Red:
                case PieceType.Crystal_Yellow:
                case PieceType.Crystal_Purple:
                case PieceType.Crystal_Blue_Float:
                case PieceType.Crystal_Green_Float:
                case PieceType.Crystal_Red_Float:
                case PieceType.Crystal_Blue_Rotate:
                case PieceType.Crystal_Blue_Rotate_Reverse:
                case PieceType.Crystal_Green_Rotate:
                case PieceType.Crystal_Green_Rotate_Reverse:
                case PieceType.Crystal_Green_Rotate_Fast:
                case PieceType.Crystal_Green_Float_High:
                case PieceType.CrystalMedium:
                case PieceType.CrystalLarge:
                case PieceType.CrystalBlueSlope:
                    {
                        // A positive status is a short countdown started elsewhere; at 6 units per
                        // second a status of 1 runs out in about 0.17 seconds.
                        if (mPieceStatus > 0f)
                        {
                            mPieceStatus -= time * 6f;
                       
                            if (mPieceStatus <= 0f)
                            {
                                // Swapping in the shared sNewLineCollisions list is how this file
                                // removes a piece; later checks treat a Count of 0 as gone. The
                                // list is shared by reference among every piece given it, so
                                // changing it through one piece would change it for all of them.
                                mLineCollisions = sNewLineCollisions;
                            }
                        }

                        break;
                    }

                    // Update door lock keys
                case PieceType.Item_Key_Red:
                case PieceType.Item_Key_Green:
                case PieceType.Item_Key_Blue:
                    {
                        // The key drops at 0.5 height units per second while its status is
                        // positive, clamped at 0. Because mHeight must still be above 0 to enter,
                        // the landing sound below plays on one frame only.
                        if (mHeight > 0f && mPieceStatus > 0f)
                        {
                            mHeight = Math.Max(0f, mHeight - (time * 0.5f));
                            if (mHeight <= 0f)
                            {
                                PlaySound(AudioManager.SoundName.Impact_Dirt);
                            }

                            // The draw matrix is rebuilt from the new height on every frame of the
                            // fall.
                            UpdateMatrix();
                        }

                        break;
                    }

                    // Update door locks
                case PieceType.DoorLock_Red:
                case PieceType.DoorLock_Green:
                case PieceType.DoorLock_Blue:
                    {
                        // Status 0 and 1 are resting states; anything strictly between them climbs
                        // at 2 per second and clamps at 1. Example: a status of 0.01 reaches 1
                        // after about half a second.
                        if (mPieceStatus > 0f && mPieceStatus < 1f)
                        {
                            mPieceStatus = Math.Min(1f, mPieceStatus + (time * 2f));
                        }

                        break;
                    }

                    // Update toggle plate
                case PieceType.TogglePlateRed:
                case PieceType.TogglePlateGreen:
                    {
                        if (mPieceStatus > 0f)
                        {
                            // The plate's status falls back to 0 at 1 per second, clamped so it
                            // never goes negative.
                            mPieceStatus = Math.Max(0f, mPieceStatus - time);
                        }

                        break;
                    }

                    // Update multiplayer toggle
                case PieceType.MPToggleGreen:
                    {
                        if (mPieceStatus > 0f)
                        {
                            // After the countdown hits exactly 0 (the clamp makes that exact), the
                            // piece turns itself into MPToggleRed, so this case never runs for it
                            // again.
                            mPieceStatus = Math.Max(0f, mPieceStatus - time);
                            if (mPieceStatus == 0f)
                            {
                                mPieceType = PieceType.MPToggleRed;
                                // The board is told about the switch at this position before the
                                // collision lines are rebuilt to match the new type.
                                mGameBoard.SetRedSwitch(mPos);
                                UpdatePieceCollision(mPos);
                            }
                        }

                        break;
                    }

                    // Update item rotate
                case PieceType.RotatePoint:
                case PieceType.RotatePointFast:
                case PieceType.RotatePointReverse:
                    {
                        // Rotate points carry no per-frame logic here.
                        break;
                    }

                    // Update pinball bouncers
                case PieceType.PinballBouncer:
                    {
                        if (mPieceStatus > 0f)
                        {
                            // The bounce highlight fades at 4 per second, so a status of 1 clears
                            // in a quarter second.
                            mPieceStatus = Math.Max(0f, mPieceStatus - (time * 4f));
                        }

                        break;
                    }

                    // Update flame thrower item
                    // Check if all players have flame thrower WMP
                case PieceType.Item_FlameThrower:
                case PieceType.Item_Fire:
                    {
                        // An empty collision list means the item has been picked up; the reappear
                        // check runs every frame while it stays hidden.
                        if (mLineCollisions.Count == 0)
                        {
                            bool allHaveFlameThrower = true;
                            // Every player is checked; one player without mFireEnabled is enough
                            // to make the item come back.
                            for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                            {
                                if (!mGameBoard.GetBallAtIndex(i).mFireEnabled)
                                {
                                    allHaveFlameThrower = false;
                                }
                            }

                            // Reappear if not everyone has a flame thrower
                            if (!allHaveFlameThrower)
                            {
                                // Restoring collisions makes the Count non-zero, so this block
                                // runs just once per reappearance.
                                SetupPieceCollision();

                                // The emit point is mPos scaled by 1 + ball radius + height +
                                // ray-cast height over board scale, which pushes it outward from
                                // the origin above the piece. Example: radius 0.02, height 0 and
                                // ray-cast height 0 give mPos times 1.02.
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                // The extra item sparkle uses style 3 for the flame thrower only;
                                // the fire item gets just the appear effect.
                                if(mPieceType == PieceType.Item_FlameThrower)
                                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 3, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                mCollected = false;
                            }
                            
                        }

                        break;
                    }

                    // Update item disappear and appear logic
                case PieceType.Item_Grow:
                case PieceType.Item_Bomb:
                case PieceType.Item_BombAudioB:
                    {
                        // Here a positive status is a respawn countdown in seconds; the clamp
                        // makes it land on exactly 0, so the reappear branch runs one time.
                        if (mPieceStatus > 0)
                        {
                            mPieceStatus = Math.Max(mPieceStatus - time, 0f);
                            if (mPieceStatus == 0f)
                            {
                                SetupPieceCollision();
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                // The item effect style is 1 for the grow item and 2 for both bomb
                                // types.
                                if (mPieceType == PieceType.Item_Grow)
                                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 1, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                else
                                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Item, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                mCollected = false;
                            }
                        }

                        break;
                    }

                    // Update protected barrel
                case PieceType.BarrelProtected:
                    {
                        // While the barrel still collides its status drains at 2 per second with
                        // no lower bound; the removal check below does not read it.
                        if (mLineCollisions.Count > 0)
                        {
                            mPieceStatus -= time * 2f;
                            // Slot 0 holds the protecting piece; once that piece has no collision
                            // lines, the barrel is removed with portal and metal effects, and
                            // since its own list is then empty this block does not run again.
                            if (mCustomPieces != null && ((Pieces)mCustomPieces[0]).mLineCollisions.Count == 0)
                            {
                                mLineCollisions = sNewLineCollisions;
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PortalParticles, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 1f, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 1.75f, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                            }
                        }

                        break;
                    }

                    // Update fire particle trigger
                case PieceType.Particle_Fire:
                    {
                        // A status of 0 arms the trigger; it is set to 1 on firing and nothing in
                        // this case resets it, so each fire piece bursts just once.
                        if (mPieceStatus == 0f)
                        {
                            float triggerRange = 6.5f;
                            // Distances are compared squared to avoid a square root. Example:
                            // radius 0.02 gives a range of 0.13 and a squared range of 0.0169.
                            float triggerRangeSq = mGameBoard.mBallRadius * triggerRange * (mGameBoard.mBallRadius * triggerRange);
                            if (mGameBoard.DistanceSqToClosest(mPos) < triggerRangeSq)
                            {
                                float fireScale = 1.5f;
                                // Level number 2 uses a taller fire lift of 2 radii instead of
                                // 1.5.
                                if (mGameBoard.mLevelNo == 2)
                                {
                                    fireScale = 2f;
                                }

                                // The lift is the larger of the scaled ball radius and the
                                // ray-cast height, so tall pieces emit from their top.
                                float fireHeight = Math.Max(mGameBoard.mBallRadius * fireScale, mRayCastHeight);
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Torch_Explosion, mPos * (1f + fireHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                PlaySound(AudioManager.SoundName.FireBlast);
                                mPieceStatus = 1f;
                            }
                        }

                        break;
                    }

                    // Update sparkle particle trigger
                case PieceType.Particle_Sparkle:
                    {
                        // Unlike fire, sparkles re-arm: firing sets a 10 second cooldown that the
                        // else branch drains at 1 per second back to 0.
                        if (mPieceStatus == 0f)
                        {
                            float triggerRange = 9f;
                            // The trigger range is 9 ball radii, compared squared against the
                            // distance to the closest player.
                            float triggerRangeSq = mGameBoard.mBallRadius * triggerRange * (mGameBoard.mBallRadius * triggerRange);
                            if (mGameBoard.DistanceSqToClosest(mPos) < triggerRangeSq)
                            {
                                float sparkHeight = Math.Max(mGameBoard.mBallRadius * 1.5f, mRayCastHeight);
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Sparks, mPos * (1f + sparkHeight / mGameBoard.mScale), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, null, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                mPieceStatus = 10f;
                            }
                        }
                        else
                        {
                            mPieceStatus = Math.Max(0f, mPieceStatus - time);
                        }

                        break;
                    }

                    // Update bomber enemy
                case PieceType.Enemy_Bomber:
                    {
                        // Bomber Logic
                        float bomberSpeed = 1f / (mHeight + 1f);

                        // bomberSpeed is 1/(mHeight+1), so height 0 gives full ranges and speeds
                        // while height 1 halves them. Only the closest player is tracked, and slot
                        // 2 holds the bomber's home point that all ranges are measured from.
                        int playerId = GetClosestPlayerIdx(mPos);
                        // The wander radius is 75 radii scaled by bomberSpeed; it is compared
                        // against the player's squared distance from the home point.
                        float checkDistance = (mGameBoard.mBallRadius * 75f) * bomberSpeed;
                        Vector3 playerPos = mGameBoard.GetBallAtIndex(playerId).mPlayerPosition;
                        // This squared distance is measured from the home point in slot 2, not
                        // from the bomber itself.
                        float playerHitTargetDist = (((Vector3)mCustomPieces[2]) - playerPos).LengthSquared();

                        // The player is within the general wander radius
                        if (Math.Abs(mGameBoard.GetBallAtIndex(playerId).mFloorPosition - mHeight) < 0.6f && playerHitTargetDist < checkDistance * checkDistance)
                        {
                            // These flags and radii decide whether the bomber aims at the player
                            // and may fire, or drifts back toward its home point.
                            bool playerInBulletRadius = true;
                            float bomberTargetRadius = mGameBoard.mBallRadius * 25f * bomberSpeed;
                            // Locking on needs the player within 25 radii of home, but the lock
                            // holds until 45 radii; the gap stops the lock from flickering at the
                            // edge.
                            float bomberpostTargetPlayerRange = mGameBoard.mBallRadius * 45f * bomberSpeed;

                            // Check if there is already a player targeted
                            if (!mGameBoard.GetBallAtIndex(playerId).mTargeted)
                            {
                                // An untargeted player is ignored: the bomber aims at its home
                                // point and does not fire.
                                playerPos = (((Vector3)mCustomPieces[2]));
                                playerInBulletRadius = false;
                            }

                            // If a new target is needed to be aquired
                            if (((int)mCustomPieces[3]) == 0)
                            {
                                // If the player is a close enough range, let the bomber fire
                                if (playerHitTargetDist < bomberTargetRadius * bomberTargetRadius)
                                {
                                    // Slot 3 is an int lock flag; 0 is searching and 1 is locked.
                                    // On the frame the lock is gained the bomber still aims home;
                                    // it turns to the player from the next frame.
                                    mCustomPieces[3] = 1;
                                }

                                // While searching, the aim point is the home point whatever the
                                // player's status.
                                playerPos = (((Vector3)mCustomPieces[2]));
                                playerInBulletRadius = false;

                            }

                            // If we are stuck on a target, check if the distance has gotten too wide
                            else
                            {
                                // If the distance between bomber & player is large. Lose interest
                                if (playerHitTargetDist > bomberpostTargetPlayerRange * bomberpostTargetPlayerRange)
                                {
                                    // Dropping the lock returns the flag to 0, but this frame
                                    // still uses the aim point chosen above.
                                    mCustomPieces[3] = 0;
                                }
                            }

                             

                            // This direction is normalized only in the moving branch, where it is
                            // used.
                            Vector3 targetDir = (playerPos - mPos);
                            // If bomb is in use
                            if (mPieceStatus >= 1)
                            {
                                // A status of 1 or more is a hide countdown, clamped at 1 so the
                                // reappear step runs once; an out-of-range hide sets it to 2,
                                // giving one second of hiding in range.
                                mPieceStatus = Math.Max(1, mPieceStatus - time);
                                if (mPieceStatus == 1)
                                {
                                    // The bomber reappears beside its home point, offset along
                                    // mRot plus the cross of position and facing, scaled by one
                                    // radius times bomberSpeed.
                                    mPos = (((Vector3)mCustomPieces[2]) + (mRot + Vector3.Cross(mPos, mRot)) * mGameBoard.mBallRadius * bomberSpeed);
                                    SetupPieceCollision();
                                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                    mPieceStatus = 0;
                                    // Slot 0 is set to 1.5 and slot 1 (the movement factor read
                                    // below) to 0, so the bomber starts its run from rest.
                                    mCustomPieces[0] = 1.5f;
                                    mCustomPieces[1] = 0f;
                                }
                            }
                            else
                            {
                                // Slot 1 is a movement factor kept between 0 and 1; the bomber
                                // moves along -Cross(mRot, mPos) at 12 radii per second times that
                                // factor times bomberSpeed.
                                float pound = (float)mCustomPieces[1];
                                Vector3 rightAngle = Vector3.Cross(mRot, mPos);
                                mPos -= rightAngle * time * mGameBoard.mBallRadius * 12f * pound * bomberSpeed;

                                targetDir.Normalize();
                                // The factor rises when the aim direction agrees with the movement
                                // direction and falls when it opposes it, at up to 0.5 per second,
                                // then is clamped to 0..1.
                                float newPowder = Math.Max(0f, Math.Min(1f, pound + (Vector3.Dot(targetDir, -rightAngle) * time * 0.5f)));

                                mCustomPieces[1] = (newPowder);

                                // Turning toward -targetDir happens at a rate of 0.15 times the
                                // frame time.
                                FaceDirection(time * 0.15f, -targetDir);

                                UpdatePieceCollision(mPos);

                                if (playerInBulletRadius)
                                {
                                    // Slot 5 is the shot countdown; a shot fires on the frame it
                                    // drops below 0.
                                    float spawnTime = ((float)mCustomPieces[5]);
                                    if (spawnTime < 0)
                                    {
                                        // Adding 3.5 rather than setting it keeps the leftover
                                        // fraction, so shots stay about 3.5 seconds apart.
                                        spawnTime += 3.5f;

                                        // Spawn a fireball
                                        Pieces bullet = (Pieces)mCustomPieces[4];
                                        bullet.mPos = mPos;
                                        // The bullet's status is set to 12 radii, and the same
                                        // value is added to its collision height.
                                        bullet.mPieceStatus = mGameBoard.mBallRadius * 12f;
                                        bullet.mCustomPieces[0] = 2.0f;
                                        bullet.SetupPieceCollision();
                                        bullet.AddHeightToCollisions(bullet.mPieceStatus);

                                        PlaySound(AudioManager.SoundName.Boss_Cannon);

                                        Vector3 playerPosition = mGameBoard.GetBallAtIndex(playerId).mPlayerPosition;
                                        Vector3 newPos = mPos;
                                        // Both positions are normalized before they are
                                        // subtracted, so the heading is the chord between their
                                        // directions from the origin; it is normalized only when
                                        // not zero, which avoids dividing by zero when the two
                                        // coincide.
                                        playerPosition.Normalize();
                                        newPos.Normalize();
                                        bullet.mRot = playerPosition - newPos;
                                        if (bullet.mRot.Length() > 0)
                                            bullet.mRot.Normalize();
                                    }

                                    // The countdown is stored minus this frame's time, including
                                    // on the frame a shot was fired.
                                    mCustomPieces[5] = spawnTime - time;
                                }
                                else
                                {
                                    // Without a locked player the shot timer resets to 1.5, so the
                                    // first shot comes 1.5 seconds after a lock.
                                    mCustomPieces[5] = (float)1.5f;

                                }
                            }
                        }

                        // Player out of range
                        else
                        {
                            // Only a visible bomber (status 0) is hidden: its collisions go, its
                            // status becomes 2 for the countdown above, and its lock is cleared.
                            if (mPieceStatus == 0)
                            {
                                mLineCollisions = sNewLineCollisions;
                                mPieceStatus = 2f;
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                mCustomPieces[3] = (int)0;
                            }
                        }

                        break;
                    }

                    // Update sucker enemy   
                case PieceType.Enemy_Sucker:
                    {

                        // The range is squared once so every player test below compares squared
                        // lengths.
                        float pullRadius = 20f * mGameBoard.mBallRadius;
                        pullRadius *= pullRadius;
                        for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                        {
                            Vector3 playerPos = mGameBoard.mBallSystem.GetBallAtIndex(i).mPlayerPosition;
                            Vector3 diff = (mPos - playerPos);
                            float mag = diff.LengthSquared();
                            // Players closer than about 0.32 radii (the square root of 0.1) are
                            // skipped, which avoids normalizing a near-zero vector.
                            if (mag < pullRadius && mag > mGameBoard.mBallRadius * mGameBoard.mBallRadius * 0.1f)
                            {
                                Vector3 pullDir = (mPos - playerPos);
                                pullDir.Normalize();
                                diff = (mPos - playerPos);
                                // Distance is in ball radii, and the pull is (20 - distance) * 1.5
                                // toward the sucker. Example: 5 radii away gives 22.5, and at the
                                // 20 radius edge it falls to 0.
                                float distance = diff.Length() * (1f / mGameBoard.mBallRadius);
                                mGameBoard.mBallSystem.GetBallAtIndex(i).AddPull(pullDir, (20f - distance) * 1.5f);
                            }
                        }

                        break;
                    }

                    // Update red guy enemy   
                case PieceType.Enemy_RedBlob:
                    {
                        // A red blob with no custom data is skipped entirely.
                        if (mCustomPieces == null)
                            break;

                        // Slot 0 holds the blob's state: whether it is active, its timer and its
                        // spawn point.
                        RedEnemyBlobInfo blobInfo = (RedEnemyBlobInfo)mCustomPieces[0];

                        bool fireAreaActive = false;
                        bool playersInRange = false;
                        float closeRadius = mGameBoard.mBallRadius * 30f;
                        float playerSafeRadius = mGameBoard.mBallRadius * 12f;
                        // fireAreaActive is set if any player is in a fire area; playersInRange is
                        // set only by such a player who is within 30 radii but farther than 12
                        // radii away.
                        for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                        {
                            if (mGameBoard.mBallSystem.GetBallAtIndex(i).mIsInFireArea)
                            {
                                Vector3 playerToPosDif = mGameBoard.mBallSystem.GetBallAtIndex(i).mPlayerPosition - mPos;
                                if (playerToPosDif.LengthSquared() < closeRadius * closeRadius)
                                {
                                    playerToPosDif = mGameBoard.mBallSystem.GetBallAtIndex(i).mPlayerPosition - mPos;
                                    if (playerToPosDif.LengthSquared() > playerSafeRadius * playerSafeRadius)
                                        playersInRange = true;
                                }
                                fireAreaActive = true;
                            }
                        }

                        // A defeated boss clears both flags, so active blobs retire and inactive
                        // ones never respawn.
                        if (mGameBoard.mBossDefeated)
                        {
                            fireAreaActive = false;
                            playersInRange = false;
                        }

                        if (blobInfo.mActive)
                        {
                            // The blob retires when no player is in a fire area or when it has
                            // lost its collisions. Leaving the area gives a timer of 0, so it can
                            // respawn at once; being destroyed sets 3 seconds first.
                            if (!fireAreaActive || mLineCollisions.Count == 0)
                            {
                                blobInfo.mTimer = 0;
                                // Only continue if it is deactivated from a fire area
                                if(mLineCollisions.Count == 0)
                                    blobInfo.mTimer = 3.0f;
                                mLineCollisions = sNewLineCollisions;
                                blobInfo.mActive = false;
                            }
                            else
                            {
                                // The chase speed pulses with |sin(5t)| and its peak grows by t/2
                                // up to 20 extra. Example: at t = 10 the peak is 12.5 radii per
                                // second.
                                blobInfo.mTimer += time;
                                int closestPlayerIdx = GetClosestPlayerIdx(mPos);
                                Vector3 moveDir = mGameBoard.mBallSystem.GetBallAtIndex(closestPlayerIdx).mPlayerPosition - mPos;
                                moveDir.Normalize();
                                float pulsateSpeed = Math.Min(20f, blobInfo.mTimer / 2f);
                                mPos += moveDir * time * mGameBoard.mBallRadius * Math.Abs((float)Math.Sin(blobInfo.mTimer * 5f) * (7.5f + pulsateSpeed));
                                UpdatePieceCollision(mPos);
                            }
                        }
                        else
                        {
                            // While inactive the timer counts down; respawn at the origin point
                            // also needs a player in range and the door not ready to open.
                            blobInfo.mTimer -= time;
                            if (playersInRange && blobInfo.mTimer < 0 && !mGameBoard.mDoorReadyToOpen)
                            {
                                mPos = blobInfo.mOriginPosition;
                                mCollected = false;
                                SetupPieceCollision();
                                blobInfo.mActive = true;
                                blobInfo.mTimer = 0;
                            }
                        }

                        // Storing the info back keeps the changes whether RedEnemyBlobInfo is a
                        // class or a struct.
                        mCustomPieces[0] = blobInfo;
                        
                        break;
                    }

                    // Update arrow passage way
                case PieceType.ArrowPassageBlock:
                    {
                        // A status of -1 switches the passage off completely, including the easing
                        // of slot 0 below.
                        if (mPieceStatus == -1f)
                        {
                            break;
                        }

                        bool playerInRange = false;
                        // The detailed side checks run only while some player is within 10 radii.
                        float range = mGameBoard.mBallRadius * 10f;
                        for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                        {
                            Ball player = mGameBoard.GetBallAtIndex(i);
                            Vector3 playerToPosDif = player.mPlayerPosition - mPos;
                            if (playerToPosDif.LengthSquared() < range * range)
                            {
                                playerInRange = true;
                            }
                        }

                        if (playerInRange)
                        {
                            bool playerSteped = false;
                            int countOutside = 0;
                            for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                            {
                                Ball player = mGameBoard.GetBallAtIndex(i);
                                Vector3 diffPlayer = player.mPlayerPosition - mPos;
                                // The side vector is Cross(mRot, mPos); a dot product above 0.5
                                // means the player is on that side of the block.
                                Vector3 rightAngle = Vector3.Cross(mRot, mPos);

                                Vector3 diffPlayerNormalized = Vector3.Normalize(diffPlayer);
                                // Despite its name, this value is the plain distance, and it is
                                // compared with plain multiples of the radius.
                                float distSquared = diffPlayer.Length();

                                if (mPieceStatus == 0f)
                                {
                                    // While closed (status 0), one player on the trigger side
                                    // within 3 radii is enough to open the block.
                                    if (Vector3.Dot(rightAngle, diffPlayerNormalized) > 0.5f && distSquared < mGameBoard.mBallRadius * 3f)
                                    {
                                        playerSteped = true;
                                    }
                                }
                                else
                                {
                                    // While open, a player counts as outside when off the trigger
                                    // side and beyond 2 radii, or beyond 3 radii on any side.
                                    if ((Vector3.Dot(rightAngle, diffPlayerNormalized) < 0.5f && distSquared > mGameBoard.mBallRadius * 2f) || distSquared > mGameBoard.mBallRadius * 3f)
                                    {
                                        countOutside++;
                                    }
                                }
                            }

                            // Opening removes collisions; closing needs every player outside and
                            // then rebuilds them.
                            if (mPieceStatus == 0f && playerSteped != false)
                            {
                                mPieceStatus = 1;
                                mLineCollisions = sNewLineCollisions;
                            }
                            else if (mPieceStatus == 1f && countOutside == mGameBoard.mNumPlayers)
                            {
                                mPieceStatus = 0;
                                SetupPieceCollision();
                            }
                        }

                        if (mCustomPieces != null)
                        {
                            float pound = (float)mCustomPieces[0];
                            // Slot 0 is eased toward the status value with two rates scaled by
                            // time, giving a smooth animated value for the two states.
                            mGame.TimeValueInterpolation(ref pound, mPieceStatus, (10f * time), (3f * time));
                            mCustomPieces[0] = pound;
                        }

                        break;
                    }

                // Status 1 is solid and idle; the value is pushed below 1 elsewhere to start a
                // flicker.
                case PieceType.DisintegrateFloor:
                    {
                        // Open up the floor
                        if (mPieceStatus > 1)
                        {
                            // Above 1 is the closed-over wait: from 3.5 it takes about 3.3 seconds
                            // at 0.75 per second before collisions return and the status snaps to
                            // 1.
                            mPieceStatus -= time * 0.75f;
                            if (mPieceStatus <= 1f)
                            {
                                SetupPieceCollision();
                                mPieceStatus = 1f;
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * .7f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                            }
                        }
                        // Flicker the floor before disappearing to fall in water
                        else if (mPieceStatus < 1f)
                        {
                            // Below 1 the floor flickers for up to 0.8 seconds at 1.25 per second,
                            // then loses its collisions and starts the 3.5 wait.
                            mPieceStatus -= time * 1.25f;

                            if (mPieceStatus < 0f)
                            {
                                mLineCollisions = sNewLineCollisions;
                                mPieceStatus = 3.5f;
                            }
                        }
                        break;
                    }

                    // Update shuffle puzzle blocks
                case PieceType.PuzzleSlideBlock:
                    {
                        // Removed puzzle blocks do nothing further.
                        if (mLineCollisions.Count == 0)
                            break;

                        if (mGameBoard.IsShufflePuzzleComplete())
                        {
                            // Slot 5 accumulates time once the puzzle is solved; each block
                            // vanishes more than a second later and sets the puzzle flags and boss
                            // trigger on its own frame.
                            float completeTimer = (float)mCustomPieces[5];
                            mCustomPieces[5] = completeTimer + time;
                            if (completeTimer > 1f)
                            {
                                mLineCollisions = sNewLineCollisions;
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 1f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                mGame.mPuzzleCompleted = true;
                                mGameBoard.ActivateBossTrigger(PieceType.Boss_TriggerNIS, 0);
                                mGameBoard.mBossDefeated = false;
                            }

                            break;
                        }

                        float slideAmount = (float)mCustomPieces[0];
                        // The status holds this block's fixed slot index, and slot 0 holds the
                        // slide progress. A value of exactly 1 is a shuffle request, 0 is idle,
                        // and values in between are a slide in progress.
                        int slotIdx = (int)mPieceStatus;
                        if (slideAmount == 1f)
                        {
                            // Only shuffle when no other block is still moving
                            bool othersIdle = true;
                            // A shuffle starts only if no other block has a positive slide value;
                            // a pending request in another block counts as busy too.
                            for (int i = 0; i < mGameBoard.mNumPuzzleShuffles; ++i)
                            {
                                if ((float)mGameBoard.mPuzzleShufflePieces[i].mCustomPieces[0] > 0f && mGameBoard.mPuzzleShufflePieces[i] != this)
                                {
                                    othersIdle = false;
                                }
                            }

                            if (othersIdle)
                            {
                                // Rotate the row of three blocks
                                int rowStart = slotIdx / 3 * 3;
                                // rowStart rounds the slot down to a multiple of 3. Example: slot
                                // 4 gives row 3..5, and the next indices become 3→4, 4→5, 5→3, so
                                // the row rotates by one.
                                for (int i = rowStart; i < rowStart + 3; ++i)
                                {
                                    int nextIdx = rowStart + (i + 1) % 3;
                                    mGameBoard.mPuzzleShufflePieces[i].mCustomPieces[1] = nextIdx;
                                    // The value 0.9999 starts the slide just below 1, so it is not
                                    // read as a new request on the next frame.
                                    mGameBoard.mPuzzleShufflePieces[i].mCustomPieces[0] = 0.9999f;
                                    // Each destination block records which piece id will arrive,
                                    // taken from the current shuffle index table.
                                    mGameBoard.mPuzzleShufflePieces[nextIdx].mCustomPieces[4] = mGameBoard.mPuzzleShufflePieceIdx[i];
                                }
                            }
                            else
                            {
                                // A blocked request is dropped rather than queued.
                                mCustomPieces[0] = 0f;
                            }
                        }

                        slideAmount = (float)mCustomPieces[0];
                        if (slideAmount > 0f)
                        {
                            // Slot 1 is the destination slot; the blocks never change mPos. Slots
                            // 2 and 3 hold the drawn position and rotation, and they move from
                            // this block's spot toward the destination's.
                            Vector3 targetPos = mGameBoard.mPuzzleShufflePieces[(int)mCustomPieces[1]].mPos;
                            Vector3 targetRot = mGameBoard.mPuzzleShufflePieces[(int)mCustomPieces[1]].mRot;
                            // At 5 per second a slide from 0.9999 finishes in about 0.2 seconds.
                            slideAmount = Math.Max(0f, slideAmount - time * 5f);
                            if (slideAmount == 0f)
                            {
                                // On finishing, the drawn position snaps back to this block and
                                // the index table takes the arrived piece id, so the shuffle shows
                                // through the index table rather than by moving blocks.
                                mCustomPieces[2] = mPos;
                                mCustomPieces[3] = mRot;
                                mGameBoard.mPuzzleShufflePieceIdx[slotIdx] = (int)mCustomPieces[4];
                            }
                            else
                            {
                                mCustomPieces[2] = targetPos * (1f - slideAmount) + mPos * slideAmount;
                                mCustomPieces[3] = targetRot * (1f - slideAmount) + mRot * slideAmount;
                            }

                            mCustomPieces[0] = slideAmount;
                        }

                        break;
                    }

                    // Update breakable block
                case PieceType.SuperBreakBlock:
                    {
                        // A broken block's status eases back to 0 at 4 per second from either
                        // sign.
                        if (mLineCollisions.Count == 0)
                        {
                            if (mPieceStatus > 0f)
                            {
                                mPieceStatus = Math.Max(0f, mPieceStatus - (time * 4f));
                            }

                            if (mPieceStatus < 0f)
                            {
                                mPieceStatus = Math.Min(0f, mPieceStatus + (time * 4f));
                            }
                        }

                        break;
                    }

                    // Update barrel items
                case PieceType.BarrelExplode:
                    {
                        // A positive status means the barrel is exploding; the barrel itself must
                        // still be present.
                        if (mPieceStatus > 0 && mLineCollisions.Count > 0)
                        {
                            // Exactly 1 is the value set by triggers, so the burst effects and
                            // sound play on the first frame only.
                            if (mPieceStatus == 1)
                            {
                                CreateParticles(ParticleSystem.ParticleTypes.Explosion, 0.5f, 1);
                                CreateParticles(ParticleSystem.ParticleTypes.MetalPieces, 0.5f, 1);
                                PlaySound(AudioManager.SoundName.Bomb_Lands);
                            }

                            // At 5 per second the blast lasts 0.2 seconds, and it lights the bomb
                            // light for that whole time.
                            mPieceStatus -= time * 5f;
                            LightManager.mBombEnemyLight = 0.5f;
                            LightManager.mBombEnemyPos = mPos * 1.05f;


                            // The radius grows from 0 to 4.5 radii as the status falls, divided by
                            // 1 + height. Example: status 0.5 at height 0 gives 2.25 radii.
                            float explosionSize = (mGameBoard.mBallRadius * 4.5f) * (1f - mPieceStatus);
                            explosionSize /= (1f + mHeight) / (1f);
                            float sizeSquared = explosionSize * explosionSize;

                            // Check player hurt
                            for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                            {
                                Vector3 diff = mGameBoard.GetBallAtIndex(i).mPlayerPosition - mPos;
                                // A player is hurt when within the radius and with mBallZ below
                                // the radius plus the barrel height.
                                if (diff.LengthSquared() < sizeSquared && mGameBoard.GetBallAtIndex(i).mBallZ < (explosionSize + mHeight))
                                {
                                    mGameBoard.GetBallAtIndex(i).HurtPlayer(2, PieceType.Projectile_Bomb);
                                }
                            }

                            // Explode other barrels
                            foreach (Pieces cObject in mGameBoard.mArbitraryObjects)
                            {
                                switch (cObject.mPieceType)
                                {
                                    case PieceType.SuperBreakBlock:
                                        {
                                            Vector3 diff = cObject.mPos - mPos;
                                            // Intact break blocks within the radius shatter; the
                                            // barrel never hits itself.
                                            if (diff.LengthSquared() < sizeSquared && cObject.mLineCollisions.Count > 0 && cObject != this)
                                            {
                                                cObject.CreateParticles(ParticleSystem.ParticleTypes.MetalPieces, 0.5f, 1);
                                                cObject.mLineCollisions = sNewLineCollisions;
                                            }

                                            break;
                                        }

                                    case PieceType.BarrelExplode:
                                        {
                                            Vector3 diff = cObject.mPos - mPos;
                                            // Only idle barrels (status 0 or below) are set off,
                                            // so a chain reaction never restarts a barrel that is
                                            // already exploding.
                                            if (diff.LengthSquared() < sizeSquared && cObject.mLineCollisions.Count > 0 && cObject != this && cObject.mPieceStatus <= 0f)
                                            {
                                                cObject.mPieceStatus = 1f;
                                            }
                                            break;
                                        }
                                }
                            }

                            

                            // Collisions are removed only once the blast ends, which keeps this
                            // branch running for its full duration.
                            if (mPieceStatus <= 0)
                            {
                                mLineCollisions = sNewLineCollisions;
                            }
                        }

                        break;
                    }

                    // Update box
                case PieceType.BoostBlock:
                    {
                        break;
                    }
                   

                    // Portal Machine
                case PieceType.PortalMachine:
                    {
                        if (mLineCollisions.Count > 0)
                        {
                            // A status of exactly 1.0 is the hit signal; because the status drains
                            // every frame below, each hit costs exactly one life point.
                            if (mPieceStatus == 1.0f)
                            {
                                --mLifeBarValue;
                                if (mLifeBarValue == 0)
                                {
                                    mLineCollisions = sNewLineCollisions;
                                    PlaySound(AudioManager.SoundName.RollerDestroyed, mPos);
                                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius * 3.5f + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 2.5f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion, mPos * (1f + mGameBoard.mBallRadius * 3.5f + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 2.25f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                    // At zero life the closest large portal on this board and on
                                    // the main board both get a small status value, and a new
                                    // Portal piece is added at the machine's position and facing.
                                    Pieces shutdown = mGameBoard.FindClosestPiece(mPos, PieceType.LargePortal, PieceType.LargePortal);
                                    shutdown.mPieceStatus = .01f;
                                    shutdown = mGame.mMainGameBoard.FindClosestPiece(mPos, PieceType.LargePortal, PieceType.LargePortal);
                                    shutdown.mPieceStatus = .01f;
                                    // The new portal is built fully, with setup, collision, custom
                                    // data and a height of 2 radii, before it joins
                                    // mArbitraryObjects.
                                    Pieces portal = new PiecesDef.Portal();
                                    portal.Setup(mGame, mGameBoard);
                                    portal.mPos = mPos;
                                    portal.mRot = mRot;
                                    portal.mPieceType = PieceType.Portal;
                                    portal.SetupPieceCollision();
                                    portal.InitCustomPiece(0);
                                    portal.mHeight = mGameBoard.mBallRadius * 2f;
                                    mGameBoard.mArbitraryObjects.Add(portal);

                                }
                            }
                        }

                        // The drain runs every frame, whether the machine is alive or destroyed.
                        mPieceStatus = Math.Max(0, mPieceStatus - time);
                        break;
                    }

                    // Update boat point
                case PieceType.RotateMovePoint:
                    {
                        break;
                    }

                    // Update boss spawner   
                case PieceType.Spawn_Trigger_Box1:
                case PieceType.Spawn_Trigger_Box2:
                case PieceType.Spawn_Trigger_Box3:
                case PieceType.Spawn_Trigger_Box4:
                    {
                        // The spin is applied on top of the existing matrix, so it accumulates, at
                        // 0.372 radians of X and 1 radian of Y per unit of time.
                        mMatrix = Matrix.CreateRotationX(time * 0.372f) * Matrix.CreateRotationY(time) * mMatrix;
                        break;
                    }

                    // Update timed disappearing floor
                case PieceType.Floor_TimedDisappear:
                    {
                        // Slot 0 is a repeating 5 second timer: it counts down, and adding 5 on
                        // wrap keeps the leftover fraction.
                        float timer = (float)mCustomPieces[0];
                        timer -= time;
                        if (timer < 0f)
                        {
                            timer += 5f;
                        }

                        // Send to temporary value to customPiece
                        mCustomPieces[0] = timer;

                        // Below 2 the floor is gone; 2 to 3 is one second of flicker; above 3 it
                        // is solid. From 5 that gives 2 seconds solid, 1 flickering and 2 gone.
                        if (timer < 2f)
                        {
                            mPieceStatus = 0;
                            if (mLineCollisions.Count > 0)
                            {
                                mLineCollisions = sNewLineCollisions;
                            }
                        }
                        else if (timer < 3f)
                        {
                            // The flicker steps through 1 to 5 each frame. Example: from 100 it
                            // goes 2, 4, 1, 3, 5, 2.
                            mPieceStatus = (((int)mPieceStatus + 1) % 5) + 1;
                        }
                        else
                        {
                            // Collisions are rebuilt only if missing, so the solid phase does not
                            // redo setup every frame.
                            if (mLineCollisions.Count == 0)
                            {
                                SetupPieceCollision();
                            }
                            mPieceStatus = 100;
                        }
                        break;
                    }

                // Update multiplayer floors
                case PieceType.MPPlayerBlock:
                    {
                        // The status holds a mask of players who have stood on the block.
                        if (mLineCollisions.Count == 0)
                            break;

                        int playersOn = (int)mPieceStatus;
                        float range = mGameBoard.mBallRadius * 7f;
                        for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                        {
                            Vector3 diff = mGameBoard.GetBallAtIndex(i).mPlayerPosition - mPos;
                            // A player counts when within 7 radii, at this floor height within
                            // 0.1, and not already in the mask; the appear effect plays once per
                            // player.
                            if (diff.LengthSquared() < range * range && Math.Abs(mGameBoard.GetBallAtIndex(i).mFloorPosition - mHeight) < 0.1f && (playersOn & (i + 1)) == 0)
                            {
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                // Player 0 adds 1 and player 1 adds 2, so a value of 3 means both
                                // have stood on the block.
                                playersOn |= i + 1;
                                mPieceStatus = playersOn;
                            }
                        }

                        // Once both are recorded, the block disappears with one more effect.
                        if (playersOn == 3)
                        {
                            mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                            mLineCollisions = sNewLineCollisions;
                        }

                        break;
                    }

                // Update sliding blocks
                case PieceType.SlidingIceBlock:
                case PieceType.SlidingRockBlock:
                    {
                        // The block may be removed, for example when an ice block hits a barrel or
                        // blockade.
                        if (mLineCollisions.Count == 0)
                            break;

                        // A status of 1 is a push request; slot 0 holds the position the push came
                        // from.
                        if (mPieceStatus == 1)
                        {
                            // Find the longest move line aligned with the push direction
                            bool active = false;
                            // Among move lines with an end within one radius of the block, the
                            // longest one aligned with the push wins.
                            float longestDist = 0f;
                            foreach(var line in mGameBoard.mCurvedSpheres.mCurvedLines)
                            {
                                if (line.mPieceType == PieceType.EnemyMoveLine)
                                {
                                    if ((line.mFrom - mPos).LengthSquared() < mGameBoard.mBallRadius * mGameBoard.mBallRadius)
                                    {
                                        // toEnd points from the far end through the near end. A
                                        // dot above 0.75 with the direction toward the pusher
                                        // means the pusher is behind the block, so the block
                                        // slides from the near end to the far end.
                                        Vector3 toEnd = line.mFrom - line.mTo;
                                        toEnd.Normalize();
                                        Vector3 comingDirection = ((Vector3)mCustomPieces[0]) - line.mFrom;
                                        comingDirection.Normalize();
                                        float alignedness = Vector3.Dot(toEnd, comingDirection);
                                        float dist = (line.mFrom - line.mTo).Length();
                                        if (alignedness > 0.75f && dist > longestDist)
                                        {
                                            // The status is lowered for each accepted line, which
                                            // leaves it below 1 so the slide branch runs from the
                                            // next frame.
                                            mPieceStatus -= time;
                                            // Slot 1 is the start, slot 2 the end and slot 3 the
                                            // length used for speed.
                                            mCustomPieces[1] = line.mFrom;
                                            mCustomPieces[2] = line.mTo;
                                            mCustomPieces[3] = dist;
                                            active = true;
                                            longestDist = dist;
                                        }
                                    }
                                    // The same test is repeated with the line reversed, so either
                                    // end can be the start.
                                    if ((line.mTo - mPos).LengthSquared() < mGameBoard.mBallRadius * mGameBoard.mBallRadius)
                                    {
                                        Vector3 toEnd = line.mTo - line.mFrom;
                                        toEnd.Normalize();
                                        Vector3 comingDirection = ((Vector3)mCustomPieces[0]) - line.mTo;
                                        comingDirection.Normalize();
                                        float alignedness = Vector3.Dot(toEnd, comingDirection);
                                        float dist = (line.mFrom - line.mTo).Length();
                                        if (alignedness > 0.75f && dist > longestDist)
                                        {
                                            mPieceStatus -= time;
                                            mCustomPieces[1] = line.mTo;
                                            mCustomPieces[2] = line.mFrom;
                                            mCustomPieces[3] = dist;
                                            active = true;
                                            longestDist = dist;
                                        }
                                    }
                                }
                            }
                           // With no aligned line the push is cancelled and the block stays put.
                           if(!active)
                                mPieceStatus = 0f;
                            else
                            {
                                CreateParticles(ParticleSystem.ParticleTypes.ObjectAppear, 0f, 0.5f);
                                PlaySound(AudioManager.SoundName.Rock_Shatter_Big);
                            }
                        }
                        else if (mPieceStatus > 0)
                        {
                            // The status goes from 1 toward 0 at 20 radii per second divided by
                            // the line length, so the speed is constant. Example: a 10 radius line
                            // takes about 0.5 seconds.
                            mPieceStatus = Math.Max(0, mPieceStatus - ((20f * mGameBoard.mBallRadius) * time / ((float)mCustomPieces[3])));
                            // The position is a straight blend: status 1 is the start and status 0
                            // is the end.
                            mPos = ((Vector3)mCustomPieces[1]) * mPieceStatus + ((Vector3)mCustomPieces[2]) * (1f - mPieceStatus);
                            UpdatePieceCollision(mPos);

                            if (mPieceType == PieceType.SlidingIceBlock)
                            {
                                bool foundExplode = false;
                                // Check for barrel to splode
                                foreach (Pieces cObject in mGameBoard.mArbitraryObjects)
                                {
                                    if (cObject.mPieceType == PieceType.BarrelExplode)
                                    {
                                        Vector3 diff = cObject.mPos - mPos;
                                        // A barrel within 1.5 radii is set to exploding, and the
                                        // ice block is then destroyed.
                                        if (diff.LengthSquared() < mGameBoard.mBallRadius * mGameBoard.mBallRadius * 1.5f * 1.5f)
                                        {
                                            foundExplode = true;
                                            cObject.mPieceStatus = 1;
                                        }
                                    }
                                }

                                if (foundExplode)
                                {
                                    mLineCollisions = sNewLineCollisions;
                                    CreateParticles(ParticleSystem.ParticleTypes.ObjectAppear, 2f, 2f);
                                    CreateParticles(ParticleSystem.ParticleTypes.Boulders, 2f, 2f);
                                }
                            }
                            
                            if (mPieceType == PieceType.SlidingRockBlock)
                            {
                                // Check if all are hovering targets
                                bool allTargets = true;
                                // The rock block puzzle is solved when every rock block has some
                                // target within one radius.
                                foreach (Pieces cObject in mGameBoard.mArbitraryObjects)
                                {
                                    if (cObject.mPieceType == PieceType.SlidingRockBlock)
                                    {
                                        bool hasTarget = false;
                                        foreach (Pieces cObject2 in mGameBoard.mArbitraryObjects)
                                        {
                                            if (cObject2.mPieceType == PieceType.RockBlockTarget)
                                            {
                                                Vector3 diff = cObject2.mPos - cObject.mPos;
                                                if (diff.LengthSquared() < mGameBoard.mBallRadius * mGameBoard.mBallRadius)
                                                {
                                                    hasTarget = true;
                                                }
                                            }

                                        }
                                        if (!hasTarget)
                                        {
                                            allTargets = false;
                                        }
                                    }
                                }

                                if (allTargets)
                                {
                                    // When solved, the area 4 spawn is triggered and all rock
                                    // blocks are removed with effects.
                                    mGameBoard.ActivateObjectSpawn(PieceType.Spawn_Trigger_Area4);
                                    PlaySound(AudioManager.SoundName.QuestionMarkBox);
                                    foreach (Pieces cObject in mGameBoard.mArbitraryObjects)
                                    {
                                        if (cObject.mPieceType == PieceType.SlidingRockBlock)
                                        {
                                            cObject.CreateParticles(ParticleSystem.ParticleTypes.ObjectAppear, 2f, 2f);
                                            cObject.CreateParticles(ParticleSystem.ParticleTypes.Boulders, 2f, 2f);
                                            cObject.mLineCollisions = sNewLineCollisions;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // If in a blockade, delete it
                                foreach (Pieces cObject in mGameBoard.mArbitraryObjects)
                                {
                                    // Ice blocks break blockades within 3 radii, removing both
                                    // pieces.
                                    if (cObject.mPieceType == PieceType.Blockade)
                                    {
                                        Vector3 diff = cObject.mPos - mPos;
                                        if (diff.LengthSquared() < mGameBoard.mBallRadius * mGameBoard.mBallRadius * 3f * 3f)
                                        {
                                            mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, cObject.mPos * (1f + mGameBoard.mBallRadius * 2f + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 2f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                            mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPos * (1f + mGameBoard.mBallRadius * 2f + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 2f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);

                                            mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Boulders, cObject.mPos * (1f + mGameBoard.mBallRadius * 2f + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 2f, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                            cObject.mLineCollisions = sNewLineCollisions;
                                            mLineCollisions = sNewLineCollisions;
                                            // The score is 500 times the combo multiplier, shown
                                            // at medium size.
                                            mGameBoard.AddScore(GetCalcPos(), (int)((float)500f * mGameBoard.mGame.mComboMultiplier), -1, GameBoard.ScoreSize.Medium);
                                            PlaySound(AudioManager.SoundName.Bomb_Lands);
                                        } 
                                    }
                                }
                            }
                        }

                        break;
                    }

                // Speed up arrow block
                case PieceType.ArrowBlockFloorStart:
                    {
                        // The start arrow block has no per-frame logic here.
                        break;
                    }
                // Speed up arrow block
                case PieceType.ArrowBlockFloor:
                    {
                        if (mCustomPieces != null)
                        {
                            // Slot 0 is a flag for players having arrived at the end of the arrow
                            // run.
                            bool playersArrived = (bool)mCustomPieces[0];
                            if (playersArrived && mLineCollisions.Count > 0)
                            {
                                // While the block still collides both subtractions below apply, so
                                // the status drops at 6 per second. Once it falls below 0 the
                                // collisions go, and it keeps dropping at 3 per second.
                                mPieceStatus -= time * 3f;
                                if (mPieceStatus < 0f)
                                {
                                    mLineCollisions = sNewLineCollisions;
                                }
                            }
                            // Being deactivated by moved at the end
                            if (playersArrived)
                            {
                                mPieceStatus -= time * 3f;
                            }
                        }
                        break;
                    }

                // Push puzzle block
                case PieceType.PushPuzzleBlock:
                    {
                        // Push puzzle blocks have no per-frame logic here.
                        break;
                    }

                    // Update boss logic
                case PieceType.Enemy_Boss1:
                    {
                        // The first boss has no update here.
                        break;

                    }

                case PieceType.Enemy_Boss2:
                    {
                        // The other bosses run their own update methods.
                        UpdateBoss2(time);
                        break;
                    }

                case PieceType.Enemy_Boss3:
                    {
                        UpdateBoss3(time);
                        break;
                    }

                case PieceType.Enemy_Boss4:
                    {
                        UpdateBoss4(time);
                        break;
                    }

                // Update air prejectile logic
                case PieceType.Projectile_AirFire:
                    {
                        // The projectile acts only while it collides and has custom data.
                        if (mLineCollisions.Count > 0 && mCustomPieces != null)
                        {
                            // Speed up during new game plus
                            if (mGame.mProfile.IsNewGamePlus())
                            {
                                // Only this local copy of the frame time is scaled, so in new game
                                // plus the projectile moves and ages 25 percent faster.
                                time *= 1.25f;
                            }

                            float fireTime = (float)mCustomPieces[0];

                            // The height offset shrinks by (1 - t) cubed each frame. Example: at t
                            // = 1/60 the factor is about 0.951.
                            mPieceStatus = mPieceStatus * (1f - time) * (1f - time) * (1f - time);
                            mHeight = mPieceStatus + mGameBoard.mBallRadius;

                            // The projectile moves 14 radii per second along its heading, and
                            // normalizing puts it back on the unit sphere.
                            mPos += mRot * time * mGameBoard.mBallRadius * 14f;
                            mPos.Normalize();
                            // The double cross product removes the radial part of the heading,
                            // keeping it tangent to the sphere at the new position.
                            Vector3 right = Vector3.Cross(mPos, mRot);
                            mRot = Vector3.Cross(right, mPos);
                            
                            UpdatePieceCollision(mPos);
                            AddHeightToCollisions(mPieceStatus);
                            
                            fireTime -= time;
                            mCustomPieces[0] = fireTime;
                            if (fireTime < 0f)
                            {
                                mLineCollisions = sNewLineCollisions;
                            }

                            // Targets must be within 0.03 position units (the square root of
                            // 0.0009); each hit also removes the projectile.
                            foreach (Pieces cObject in mGameBoard.mArbitraryObjects)
                            {
                                switch (cObject.mPieceType)
                                {
                                    case PieceType.SuperBreakBlock:
                                        {

                                            if (cObject.mLineCollisions.Count > 0)
                                            {
                                                Vector3 distDif = mPos - cObject.mPos;
                                                if (distDif.LengthSquared() < 0.0009f)
                                                {
                                                    cObject.mPieceStatus = 1.0f;
                                                    cObject.mLineCollisions = sNewLineCollisions;
                                                    // Barrel powder effects
                                                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PortalParticles, cObject.mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 1f, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                                    mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.MetalPieces, cObject.mPos * (1f + mGameBoard.mBallRadius + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius * 1.75f, mGameBoard.mCenterPos, mGameBoard.mScale, 2, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                                    PlaySound(AudioManager.SoundName.Barrel_Break);
                                                    mLineCollisions = sNewLineCollisions;
                                                }
                                            }

                                            break;
                                        }

                                    case PieceType.BarrelExplode:
                                        {
                                            // Only intact, idle barrels are set off.
                                            if (cObject.mLineCollisions.Count > 0 && cObject.mPieceStatus == 0f)
                                            {
                                                Vector3 distDif = mPos - cObject.mPos;
                                                if (distDif.LengthSquared() < 0.0009f)
                                                {
                                                    cObject.mPieceStatus = 1f;
                                                    mLineCollisions = sNewLineCollisions;
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                        }

                        break;
                    }

                // Update bombs
                case PieceType.Projectile_Bomb:
                    {
                        // Bombs without custom data are skipped.
                        if (mCustomPieces == null)
                            break;

                        if (mPieceStatus > 0 && mLineCollisions.Count > 0)
                        {
                            // Slot 0 is the vertical speed; the height changes by that speed times
                            // the radius, is clamped at 0, and the speed falls by 25 per second.
                            float bombFallingSpeed = (float)mCustomPieces[0];

                            // Update bomb lift off
                            mPieceStatus = Math.Max(0, mPieceStatus + (bombFallingSpeed * time * mGameBoard.mBallRadius));
                            mHeight = mPieceStatus;

                            bombFallingSpeed -= time * 25f;
                            // The sideways drift is 0.175 per second and is not scaled by the ball
                            // radius.
                            mPos += mRot * time * 0.175f;
                            mPos.Normalize();
                            
                            UpdatePieceCollision(mPos);
                            AddHeightToCollisions(mPieceStatus);
                            mCustomPieces[0] = bombFallingSpeed;

                            // When Bomb is lands, start explosion
                            if (mPieceStatus <= 0)
                            {
                                // On landing, slot 1 is set to one radius and the collisions are
                                // removed; the explosion branch then runs from the next frame.
                                mCustomPieces[1] = mGameBoard.mBallRadius;
                                mLineCollisions = sNewLineCollisions;
                            }

                        }
                        // Explosion logic
                        else if (mPieceStatus == 0f)
                        {
                            // Explode once per bomb
                            if ((float)mCustomPieces[1] <= mGameBoard.mBallRadius)
                            {
                                // Slot 1 equals one radius only on the first explosion frame, so
                                // the effects, sound and light fire once.
                                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion, mPos * (1f + (mGameBoard.mBallRadius * 0.5f) + mHeight + (mRayCastHeight / mGameBoard.mScale)), mRot, mGameBoard.mBallRadius, mGameBoard.mCenterPos, mGameBoard.mScale, 0, this, mGameBoard.mLevelNo, mGameBoard.mLevelInfo.mInverted);
                                PlaySound(AudioManager.SoundName.Bomb_Lands);
                                LightManager.mBombEnemyLight = 0.5f;
                                LightManager.mBombEnemyPos = mPos * 1.05f;
                            }

                            float explosionSize = (float)mCustomPieces[1];
                            // The blast grows 12 radii per second from 1 to 4.5 radii, which takes
                            // about 0.29 seconds.
                            explosionSize += mGameBoard.mBallRadius * 12f * time; // increase size of explosion
                            mCustomPieces[1] = explosionSize;

                            // End point of explosion size
                            if (explosionSize > (mGameBoard.mBallRadius * 4.5f))
                            {
                                // Ending sets the status to -1, so neither branch runs again; this
                                // frame still checks damage with the final size.
                                mCustomPieces[1] = 0f;
                                mPieceStatus = -1;
                            }

                            // Check player hurt
                            for (int i = 0; i < mGameBoard.mNumPlayers; ++i)
                            {
                                Vector3 diff = mGameBoard.GetBallAtIndex(i).mPlayerPosition - mPos;
                                // The hurt test uses the true distance and requires mBallZ below
                                // the blast size.
                                if (diff.Length() < explosionSize && mGameBoard.GetBallAtIndex(i).mBallZ < explosionSize)
                                {
                                    mGameBoard.GetBallAtIndex(i).HurtPlayer(2, PieceType.Projectile_Bomb);
                                }
                            }

                        }

                        break;
                    }
                    // Update reverse     
                case PieceType.Projectile_Reverse:
                case PieceType.Projectile_SlowDown:
                    {
                        // This works like the air fire projectile, with 18 radii per second and
                        // homing.
                        if (mLineCollisions.Count > 0 && mCustomPieces != null)
                        {
                            float timeAlive = (float)mCustomPieces[0];

                            // The height offset decays by (1 - t) cubed each frame.
                            mPieceStatus = mPieceStatus * (1f - time) * (1f - time) * (1f - time);
                            mHeight = mPieceStatus + mGameBoard.mBallRadius;
                            mPos += mRot * time * mGameBoard.mBallRadius * 18f;
                            mPos.Normalize();
                            int playerIdx = GetClosestPlayerIdx(mPos);
                            Vector3 playerToSpikeDif = mGameBoard.GetBallAtIndex(playerIdx).mPlayerPosition - mPos;
                            if (playerToSpikeDif.LengthSquared() > 0)
                            {
                                playerToSpikeDif.Normalize();
                                float strength = (6f);
                                // The heading blends toward the closest player by 6 times the
                                // frame time. Example: at t = 1/60 that is 10 percent per frame.
                                mRot = (mRot * (1f - time * strength) + playerToSpikeDif * time * strength);

                            }
                            // The heading is made tangent again after the blend, as for the air
                            // fire projectile.
                            Vector3 right = Vector3.Cross(mPos, mRot);
                            mRot = Vector3.Cross(right, mPos);

                            UpdatePieceCollision(mPos);
                            AddHeightToCollisions(mPieceStatus);
                            // Slot 0 is the lifetime; the projectile is removed when it goes
                            // negative.
                            timeAlive -= time;
                            mCustomPieces[0] = timeAlive;
                            if (timeAlive < 0f)
                            {
                                mLineCollisions = sNewLineCollisions;
                            }
                        }

                        break;
                    }

                    // Update portal
                case PieceType.Portal:
                    {
                        // The portal's status is a running clock that only grows.
                        mPieceStatus += time;
                        break;
                    }
            }
        }
      
    }
}
