/*
 * Drives the small creatures held in mPlayerSpawns, each of which is a state machine keyed by
 * mSpawnMode. The public setters (door attach, detach, ending) only switch modes and reset
 * mInterpolate; all motion happens in UpdatePlayerSpawns. UpdatePlayerSpawns takes an elapsed time
 * and, for each critter, records its trail history, pushes trail particles, applies its mode's
 * easing and bobbing, and recomputes its facing from how far it moved. DrawCritters then renders
 * from the positions, rotations, arrow flags and mCreatureAlpha that the update left behind.
 * mCreatureDisplayTimer is refilled to 3 by the setters and by busy modes, and the update counts
 * it down.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
    public partial class Ball
    {
        /// <summary>
        /// Hands one critter to a door and reports whether any was available. Active critters are
        /// tried first, in list order. The first one that is following, gun-firing, returning from
        /// fire, or past the pop-up frame of its spawn (mInterpolate &gt; 1) becomes AttachToDoor,
        /// storing the door position multiplied by the board scale. Only when none qualifies does
        /// the first idle or departing critter become AttachToDoorInActive, storing doorPosition as
        /// passed. Returns false when no critter is in any of those modes.
        /// </summary>
        public bool SetDoorCritter(Vector3 doorPosition)
        {

            // Refills the display timer to 3; UpdatePlayerSpawns subtracts the frame time from it.
            mCreatureDisplayTimer = 3;
            foreach (PlayerSpawn ps in mPlayerSpawns)
            {
                bool dothis = false;

                switch (ps.mSpawnMode)
                {
                    case PlayerSpawnMode.FollowPlayer:
                    case PlayerSpawnMode.GunFire:
                    case PlayerSpawnMode.GunFireReturn:
                        dothis = true;
                        break;

                    // A spawning critter only counts once its interpolation has passed 1, the
                    // frame on which it pops up with a particle burst and a sound.
                    case PlayerSpawnMode.InitialSpawn:
                        if(ps.mInterpolate>1)
                            dothis = true;
                        break;

                }

                if (dothis)
                {
                    ps.mSpawnMode = PlayerSpawnMode.AttachToDoor;
                    ps.mDoorPosition = doorPosition * mBoard.mScale;
                    // Restarts the door approach; the door case in UpdatePlayerSpawns raises this
                    // toward 1 at five per second.
                    ps.mInterpolate = 0;

                    if (ps.mSpawnMode == PlayerSpawnMode.GunFire)
                    {
                        ps.mAttachedBallFire.mTimer = 0;
                    }


                    // Only one critter moves per call, so several doors or repeated calls take one
                    // critter each.
                    return true;
                }

            }

            // Fallback pass over critters that are not in play. They attach in the inactive door
            // mode, which DetachAllFromDoor later sends flying away instead of back to the player.
            foreach (PlayerSpawn ps in mPlayerSpawns)
            {
                if (ps.mSpawnMode == PlayerSpawnMode.None || ps.mSpawnMode == PlayerSpawnMode.FlyingAway)
                {
                    ps.mSpawnMode = PlayerSpawnMode.AttachToDoorInActive;
                    ps.mDoorPosition = doorPosition;
                    ps.mInterpolate = 0;

                    if (ps.mSpawnMode == PlayerSpawnMode.GunFire)
                    {
                        ps.mAttachedBallFire.mTimer = 0;
                    }

                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Like SetDoorCritter, but limited to following critters and spawned ones past
        /// mInterpolate 1. Gun-fire and idle critters are not taken, and there is no inactive
        /// fallback.
        /// </summary>
        public bool SetLightDoorCritter(Vector3 doorPosition)
        {
            mCreatureDisplayTimer = 3;
            foreach (PlayerSpawn ps in mPlayerSpawns)
            {
                if (ps.mSpawnMode == PlayerSpawnMode.FollowPlayer ||
                    (ps.mSpawnMode == PlayerSpawnMode.InitialSpawn && ps.mInterpolate>1))
                {
                    ps.mSpawnMode = PlayerSpawnMode.AttachToDoor;
                    ps.mDoorPosition = doorPosition*mBoard.mScale;
                    ps.mInterpolate = 0;

                    if (ps.mSpawnMode == PlayerSpawnMode.GunFire)
                    {
                        ps.mAttachedBallFire.mTimer = 0;
                    }

                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Counts critters in either door mode whose approach has finished. The door update adds
        /// five times the frame time and clamps mInterpolate at 1, so a critter counts here about
        /// 0.2 seconds of update time after it was assigned (12 frames at 1/60 s).
        /// </summary>
        public int NumCrittersAttachedToDoor()
        {
            int count = 0;
            foreach (PlayerSpawn ps in mPlayerSpawns)
            {
                if (ps.mSpawnMode == PlayerSpawnMode.AttachToDoor ||
                    ps.mSpawnMode == PlayerSpawnMode.AttachToDoorInActive)
                {
                    if (ps.mInterpolate >= 1)
                        count++;
                }
            }
            return count;
        }


        /// <summary>
        /// Counts every critter assigned to a door, whether finished or still approaching;
        /// subtracting NumCrittersAttachedToDoor gives how many are in transit.
        /// </summary>
        public int NumCrittersLookingForDoor()
        {
            int count = 0;
            foreach (PlayerSpawn ps in mPlayerSpawns)
            {
                if (ps.mSpawnMode == PlayerSpawnMode.AttachToDoor ||
                    ps.mSpawnMode == PlayerSpawnMode.AttachToDoorInActive)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Looks up by the critter's mCritterID, not by list position. Returns the first match, or
        /// null when no critter carries that id.
        /// </summary>
        public PlayerSpawn GetSpawnAtIndex(int idx)
        {
            foreach (PlayerSpawn ps in mPlayerSpawns)
            {
                if (ps.mCritterID == idx)
                    return ps;
            }
            return null;
        }


        /// <summary>
        /// Releases door critters: active ones go back to following the player, and inactive ones
        /// fly away until the FlyingAway update returns them to None once mInterpolate passes 4.
        /// Resetting mInterpolate restarts those timings.
        /// </summary>
        public void DetachAllFromDoor()
        {
            mCreatureDisplayTimer = 3;
            foreach (PlayerSpawn ps in mPlayerSpawns)
            {
                if (ps.mSpawnMode == PlayerSpawnMode.AttachToDoor)
                {
                    ps.mSpawnMode = PlayerSpawnMode.FollowPlayer;
                    ps.mInterpolate = 0;
                }
                if (ps.mSpawnMode == PlayerSpawnMode.AttachToDoorInActive)
                {
                    ps.mSpawnMode = PlayerSpawnMode.FlyingAway;
                    ps.mInterpolate = 0;
                }
            }
        }

        /// <summary>
        /// Switches every critter except fully sucked-in ones to the ending idle mode, including
        /// those still getting sucked in or attached to doors.
        /// </summary>
        public void SetAllSpawnToEnding()
        {
            foreach (PlayerSpawn ps in mPlayerSpawns)
            {
                if (ps.mSpawnMode != PlayerSpawnMode.SuckedIn)
                    ps.mSpawnMode = PlayerSpawnMode.EndingIdle;
            }
        }

        /// <summary>
        /// Advances all critters by time seconds. Shared targets are computed first: a smoothed
        /// direction ahead of the player, a point just above the player's floor level, and the
        /// push-out radius. Then each critter's trail is recorded and its mode moves it, with
        /// offset counting the critters that take part in the following chain.
        /// </summary>
        public void UpdatePlayerSpawns(float time)
        {
            // The aim point leads the player by six times the difference of the two target
            // positions and is then smoothed with weight time*4 per call. At time 1/60, about 6.7%
            // of the new aim is mixed in each frame.
            Vector3 targetPos = mPlayerPosition + (mCritterTargetPositionB - mCritterTargetPositionA) * 6;
            mCritterTargetPositionBlend = targetPos * (float)(time * 4) +
                mCritterTargetPositionBlend * (float)(1-time * 4);
            targetPos = mCritterTargetPositionBlend;

            // With fire enabled, the smoothing is bypassed and the raw player position gives the
            // direction.
            if (mFireEnabled)
                targetPos = mPlayerPosition;

            mOverlayDisableTimer = Math.Max(0, mOverlayDisableTimer - time);
            

            // Only the direction is kept from here on. centerPos lies on it at the floor height (1
            // + mFloorPosition) in board units, and centerPosOffset sits a further 0.125 board
            // scale outward.
            targetPos.Normalize();
            Vector3 centerPos = (targetPos*(1+mFloorPosition))*mBoard.mScale+mBoard.mCenterPos;
            Vector3 centerPosOffset = centerPos + targetPos * 0.125f * mBoard.mScale;

            // Per-frame blend weight used by several modes, capped at 1: at time 1/60 it is about
            // 0.083, and at 0.2 or more it is 1.
            float off = Math.Min(1, time*5);

            // Bobbing amplitude scales with the frame time, so the bob offset added each frame
            // stays proportional to elapsed time.
            float critterSpeed = mBoard.mBallRadius*time*6;

            Vector3 playerRotation = mPlayerRotation;
            Vector3 playerUp = GetUpVector();

            Vector3 centerDist = centerPosOffset - mBoard.mCenterPos;
            // Radius of the aim point from the board center; critters that still have test2 set
            // are eased back out to this sphere at the end of the loop.
            float rad = centerDist.Length();

            int offset = 0;

            GetNumActiveCritters();

            {
                if (mCreatureDisplayTimer < 0)
                    mCreatureAlpha = Math.Max(0.5f, mCreatureAlpha - time);
                else
                    mCreatureAlpha = Math.Min(1, mCreatureAlpha + time * 3);
            }

            mCreatureAlpha = 1;
            // Counts down by frame time; the setters and the busy modes below refill it to 3.
            mCreatureDisplayTimer-=time;

            bool isLeader = true;

            bool usingArrow = false;
            // The arrow formation only forms when the overlay is on, mOverlayDisableTimer has run
            // down to 0 (the gun modes hold it at 1), and the first five critters are all idle or
            // following. With fewer than five critters, check cannot reach 5, so no arrow is
            // formed.
            if (mOverlayArrow)
            {
                if (mOverlayDisableTimer == 0)
                {
                    int check = 0;
                    for (int i = 0; i < Math.Min(5, mPlayerSpawns.Count); i++)
                    {
                        PlayerSpawn testPS = mPlayerSpawns[i];

                        if (testPS.mSpawnMode == PlayerSpawnMode.None || testPS.mSpawnMode == PlayerSpawnMode.FollowPlayer)
                        {
                            check++;
                        }
                    }

                    if (check == 5)
                    {
                        // Idle ones among the five are pulled into following, and all five get a
                        // follow timer of one second.
                        for (int i = 0; i < Math.Min(5, mPlayerSpawns.Count); i++)
                        {
                            PlayerSpawn testPS = mPlayerSpawns[i];
                            if (testPS.mSpawnMode == PlayerSpawnMode.None)
                                testPS.mSpawnMode = PlayerSpawnMode.FollowPlayer;

                            testPS.mFollowPlayerTimer = 1f;
                            mPlayerSpawns[i] = testPS;

                            if (testPS.mSpawnMode == PlayerSpawnMode.FollowPlayer)
                                check++;
                        }
                        usingArrow = true;
                    }
                }
            }


            // Minimum distance from the world origin for spawning and following critters: one
            // board scale plus two ball radii, for example 1.2 board scales when
            // mBoard.mBallRadius is 0.1.
            float minCritterOuterDist = mBoard.mScale * (1 + mBoard.mBallRadius*2);

            for (int ii = 0; ii < mPlayerSpawns.Count; ii++)
            {
                PlayerSpawn ps = mPlayerSpawns[ii];

                // Trail point 0 is the current position nudged 0.01 outward along its direction
                // from the origin.
                this.mParticlePositions[0] = ps.mPos;

                Vector3 test = mParticlePositions[0];
                test.Normalize();
                mParticlePositions[0] += test * 0.01f;

                int particleOn = 1;

                // Starts at the newest history entry, the one just before the write index, and
                // walks backward through the ring.
                int prevOn = (ps.mPrevIdx + kNumCritterPosHistory - 1) % kNumCritterPosHistory;

                float particleTime = 0;
                // Frame times are summed while walking back. Each time the sum passes another 0.1
                // seconds, that older position becomes the next trail point, so points 1 to 5 sit
                // roughly 0.1, 0.2, up to 0.5 seconds behind. At 60 frames per second that is one
                // point per six entries.
                for (int histLoop = 0; histLoop < kNumCritterPosHistory; histLoop++)
                {
                    particleTime += ps.mPrevTime[prevOn];
                    if (particleTime >= particleOn * 0.1f)
                    {
                        mParticlePositions[particleOn] = ps.mPrevPos[prevOn];
                        particleOn++;
                    }

                    prevOn = (prevOn + kNumCritterPosHistory - 1) % kNumCritterPosHistory;

                    if (particleOn >= 6)
                        break;
                }

                // If the history holds less time than the trail spans, the remaining of the six
                // points are filled with the entry at the write index, which is the oldest one
                // stored.
                for (int i = particleOn; i < 6; i++)
                {
                    mParticlePositions[particleOn] = ps.mPrevPos[ps.mPrevIdx];
                    particleOn++;
                }

                mBoard.mRenderPieceSystem.AddCritterParticle(mParticlePositions, 0.0225f);

                // The position from before this frame's move is written into the ring, and the
                // index wraps modulo kNumCritterPosHistory, overwriting the oldest entry.
                ps.mPrevPos[ps.mPrevIdx] = ps.mPos;
                ps.mPrevTime[ps.mPrevIdx] = time;
                ps.mPrevIdx = (ps.mPrevIdx + 1) % kNumCritterPosHistory;

                // Cleared every frame; only the arrow branch of FollowPlayer sets it again, and
                // DrawCritters reads it to draw at full alpha.
                ps.mIsArrow = false;
                if (ps.mBallEmotion == BallEmotion.None)
                    ps.mEmotionTimer = 0;
                else
                    UpdateEmotions(ref ps.mBallEmotion, time, ref ps.mEmotionTimer, ref ps.mEmotionTimeLeft);

                // Position before the move; the facing at the end points from the new position
                // back toward this one.
                Vector3 ballPos = ps.mPos;

                // While true, the critter is eased out of the sphere of radius rad after the
                // switch; the door, helping and gun-fire modes turn it off.
                bool test2 = true;

                switch (ps.mSpawnMode)
                {
                    // Idle critters are parked at the player's calculated position shifted along
                    // the aim direction, with a bob from mFloat that is not advanced here;
                    // DrawCritters skips this mode.
                    case PlayerSpawnMode.None:
                        {
                            ps.mPos = GetCalculatedPosition()+targetPos*1;


                            ps.mPos += ((
                                (float)Math.Sin(ps.mFloat) * playerRotation * critterSpeed +
                                (float)Math.Cos(ps.mFloat) * playerUp * critterSpeed +
                                (float)Math.Cos(ps.mFloat * 2.3f) * targetPos * critterSpeed * 0.15f) * mBoard.mScale);

                        }
                        break;

                    // Moves from mOriginalPos toward a point ahead of and beside the player using
                    // half of mInterpolate. At the handover to following (mInterpolate just over
                    // 1.1), the critter is only about 55% of the way there.
                    case PlayerSpawnMode.InitialSpawn:
                        {
                            float initInt = ps.mInterpolate/2;

                            Vector3 to = GetCalculatedPositionWithZ() + mPlayerPosition * mBoard.mBallRadius * 5 + mPlayerCameraRotation * mBoard.mBallRadius * 7;

                            ps.mPos = initInt * to + (1 - initInt) * ps.mOriginalPos;
                            ps.mInterpolate += time;
                            // True on exactly one call: the one where mInterpolate crosses 1, for
                            // example from 0.99 to 1.006, so the pop-up effect and sound fire
                            // once.
                            if (ps.mInterpolate >= 1 && ps.mInterpolate-time<1)
                            {
                                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, ps.mPos, ps.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 1, this, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
                                PlaySound(AudioManager.SoundName.OrbsFuseCritterPopUp);
                            }
                            if (ps.mInterpolate > 1.1f)
                            {
                                ps.mSpawnMode = PlayerSpawnMode.FollowPlayer;
                              
                            }

                            // Keeps the critter outside the minimum distance from the origin by
                            // projecting it onto that sphere.
                            if (ps.mPos.LengthSquared() < minCritterOuterDist * minCritterOuterDist)
                            {
                                ps.mPos.Normalize();
                                ps.mPos *= mBoard.mScale * (1 + mBoard.mBallRadius * 2);
                            }


                        }
                        break;

                    case PlayerSpawnMode.FollowPlayer:
                        {

                            // Chooses the chain head. Without fire, the first follower chases
                            // mBoard.mCritterDest; with fire, the first five follow the aim point
                            // and the sixth restarts the chain at mCritterDest.
                            if (mFireEnabled)
                            {
                                if (offset == 5)
                                    centerPosOffset = mBoard.mCritterDest;
                            }
                            else if (offset == 0)
                            {
                                centerPosOffset = mBoard.mCritterDest;
                            }


                            // In the arrow, the first five followers ease at rate time*2.5 toward
                            // their slot in mOverlayArrowPosition. ballPos is replaced so their
                            // facing follows the overlay direction rather than their motion.
                            if (usingArrow && offset < 5 && !mFireEnabled)
                            {
                                ps.mPos = mOverlayArrowPosition[offset] * time * 2.5f + ps.mPos * (1 - time * 2.5f);
                                ballPos = ps.mPos - mOverlayDirection;
                                ps.mIsArrow = true;
                            }
                            else
                            {
                                if (isLeader)
                                {
                                    // Eases toward the chain target by weight time, about 1.7% per
                                    // frame at 1/60 s.
                                    ps.mPos = centerPosOffset * time + ps.mPos * (1 - time);
                                }
                                else
                                {
                                    ps.mPos = centerPosOffset * off + ps.mPos * (1 - off);
                                }

                                // With fire enabled, the first five followers are pulled harder
                                // toward the aim point, at time*6.5 (about 11% per frame at 1/60
                                // s).
                                if (mFireEnabled && offset < 5)
                                {
                                    ps.mPos = centerPosOffset * time * 6.5f + ps.mPos * (1 - time * 6.5f);
                                }


                                ps.mFloat += time;


                                // Bob: a sine along the player's rotation vector, a cosine along
                                // up, and a faster, smaller cosine along the aim direction, all
                                // scaled by the frame-based speed.
                                ps.mPos += (
                                (float)Math.Sin(ps.mFloat) * playerRotation * critterSpeed +
                                (float)Math.Cos(ps.mFloat) * playerUp * critterSpeed +
                                (float)Math.Cos(ps.mFloat * 2.3f) * targetPos * critterSpeed * 0.15f) * mBoard.mScale;

                                // The next follower's target moves a quarter of the way to this
                                // critter, so each one trails the one before it and the group
                                // forms a chain.
                                if (!mFireEnabled || offset >= 5)
                                    centerPosOffset = (ps.mPos) * 0.25f + centerPosOffset * (1 - 0.25f);
                            }

                            if (ps.mPos.LengthSquared() < minCritterOuterDist * minCritterOuterDist)
                            {
                                ps.mPos.Normalize();
                                ps.mPos *= mBoard.mScale * (1 + mBoard.mBallRadius * 2);
                            }

                            // offset counts critters in the chain; EndingIdle and both gun modes
                            // also advance it.
                            offset++;

                        }

                        break;

                    case PlayerSpawnMode.EndingIdle:
                        {

                            float off2 = off;

                            // mSpawnSpeedBoost speeds both the bob (by 1 + 7 × boost) and the pull
                            // toward the player's floor point (blend weight times 1 + 4 × boost);
                            // with a boost of 0.5, the weight is tripled.
                            float prevSpeed = (1+mSpawnSpeedBoost*7);

                            off2 *= (1+mSpawnSpeedBoost*4);

                            Vector3 moveTo = mPlayerPosition * (1+mFloorPosition) * mBoard.mScale + mBoard.mCenterPos;
                            ps.mPos = moveTo * off2 + ps.mPos * (1 - off2);

                            ps.mFloat += time * prevSpeed;

                            // Bob amplitude grows with chain position: a critter reached with
                            // offset 30 bobs twice as far as the first.
                            float toCenter = 1+offset/30.0f;

                            ps.mPos += (
                            (float)Math.Sin(ps.mFloat) * playerRotation * critterSpeed * prevSpeed +
                            (float)Math.Cos(ps.mFloat) * playerUp * critterSpeed * prevSpeed +
                            (float)Math.Cos(ps.mFloat * 2.3f) * targetPos * critterSpeed * 0.15f) * mBoard.mScale*toCenter;

                            // Later critters in the loop see this critter's position as
                            // centerPosOffset.
                            centerPosOffset = ps.mPos;

                            offset++;

                            mCreatureDisplayTimer = 3;
                        }
                        break;

                    case PlayerSpawnMode.FlyingAway:
                        {
                            // mInterpolate acts as seconds since leaving. The extra spiral widens
                            // by 2 per second, the outward drift along the aim direction grows
                            // with it, and after 4 seconds the critter goes idle.
                            ps.mInterpolate += time;
                            ps.mFloat += time;



                            ps.mPos += (
                        (float)Math.Sin(ps.mFloat) * playerRotation * critterSpeed +
                        (float)Math.Cos(ps.mFloat) * playerUp * critterSpeed +
                        (float)Math.Cos(ps.mFloat * 2.3f) * targetPos * critterSpeed * 0.15f) * mBoard.mScale;

                            float newFloat = ps.mInterpolate * 5 + ps.mFloat;
                            float amt = ps.mInterpolate * 2;
                            float amt2 = ps.mInterpolate * mBoard.mBallRadius * 60;

                            ps.mPos += (
                                (float)Math.Sin(newFloat) * playerRotation*amt +
                                (float)Math.Cos(newFloat) * playerUp*amt +
                        amt2 * targetPos) * critterSpeed * mBoard.mScale;

                            if (ps.mInterpolate > 4)
                            {
                                ps.mSpawnMode = PlayerSpawnMode.None;
                            }
                        }
                        break;

                    case PlayerSpawnMode.AttachToDoor:
                    case PlayerSpawnMode.AttachToDoorInActive:
                        {
                            // The door approach weight is off times kPlayerHurtTime, capped at 0.2
                            // per frame. The target is 5% beyond the door position along its
                            // direction from the origin, and the bob is halved.
                            float realOff = Math.Min(0.2f, off * kPlayerHurtTime);
                            mCreatureDisplayTimer = 3;
                            test2 = false;


                            ps.mPos = ps.mDoorPosition*1.05f * realOff + ps.mPos * (1 - realOff);
                            ps.mFloat += time;

                            // Reaches 1 after 0.2 seconds of update time;
                            // NumCrittersAttachedToDoor counts the critter from then on.
                            ps.mInterpolate =Math.Min(1, ps.mInterpolate+time*5);

                            ps.mPos += ((
                                (float)Math.Sin(ps.mFloat) * playerRotation * critterSpeed +
                                (float)Math.Cos(ps.mFloat) * playerUp * critterSpeed +
                                (float)Math.Cos(ps.mFloat * 2.3f) * targetPos * critterSpeed * 0.15f) * mBoard.mScale * 0.5f);


                        }
                        break;

                    case PlayerSpawnMode.CritterHelpingActive:
                    case PlayerSpawnMode.CritterHelpingInactive:
                        {

                            mCreatureDisplayTimer = 3;

                            test2 = false;

                            // Helping critters ease onto their door point; mInterpolate climbs to
                            // 1 over about 0.57 seconds.
                            ps.mPos = ps.mDoorPosition * off + ps.mPos * (1 - off);
                            ps.mFloat += time;

                            ps.mInterpolate = Math.Min(1, ps.mInterpolate + time * 1.75f);

                            // Once the critter is within mBallRadius of the door and the object at
                            // mPieceID has no line collisions, that object's collision is set up;
                            // the check repeats each frame while that list stays empty.
                            if (mBoard.mArbitraryObjects[ps.mPieceID].mLineCollisions.Count == 0)
                            {
                                Vector3 checkDist = ps.mPos - ps.mDoorPosition;

                                if (checkDist.LengthSquared() < mBallRadius * mBallRadius)
                                {
                                    mBoard.mArbitraryObjects[ps.mPieceID].SetupPieceCollision();
                                }
                            }
                        }
                        break;

                    case PlayerSpawnMode.GettingSuckedIn:
                        {
                            // Follows a straight path from mOriginalPos to the door over one
                            // second; the position uses the interpolation from before this frame's
                            // increment.
                            ps.mPos = ps.mOriginalPos * (1-ps.mInterpolate) + ps.mDoorPosition * ps.mInterpolate;
                            ps.mInterpolate = Math.Min(1, ps.mInterpolate + time);

                            // Refreshing a short Surprised emotion each frame keeps the expression
                            // on for as long as the mode lasts.
                            ps.mEmotionTimeLeft = 0.1f;
                            ps.mBallEmotion = BallEmotion.Surprised;

                            mCreatureDisplayTimer = 3;
                        }
                        break;

                    case PlayerSpawnMode.SuckedIn:
                        {
                            // Pinned at the door; mInterpolate keeps rising to 1, and the
                            // Surprised expression is refreshed.
                            ps.mPos = ps.mDoorPosition;
                            ps.mInterpolate = Math.Min(1, ps.mInterpolate + time);

                            ps.mEmotionTimeLeft = 0.1f;
                            ps.mBallEmotion = BallEmotion.Surprised;

                            mCreatureDisplayTimer = 3;
                        }
                        break;

                    case PlayerSpawnMode.GunFire:
                        {
                            mCreatureDisplayTimer = 3;

                            // Launch speed: at 1/60 s the step is about 0.167, so mInterpolate
                            // reaches 1 in six frames; with the flamethrower the step is quartered
                            // and takes 24 frames.
                            float offsss = (float)Math.Min(1, time * 10);
                            if (mFlameThrower)
                                offsss *= 0.25f;

                            test2 = false;


                            ps.mInterpolate = Math.Min(1, ps.mInterpolate + offsss);
                            // The target rides on the attached fire: its position is pushed out by
                            // the ball radius plus the fire's height, then scaled and offset by
                            // the board center.
                            Vector3 doorPos = mBoard.mScale * ps.mAttachedBallFire.mPos * (1f + mBallRadius + ps.mAttachedBallFire.mHeight) + mBoard.mCenterPos;
                            // Blends an eased chase with the exact fire point; at mInterpolate 1
                            // the critter sits exactly on the fire.
                            ps.mPos = (doorPos * ps.mInterpolate +
                                (doorPos * offsss + ps.mPos * (1 - offsss)) * (1 - ps.mInterpolate));

                            // When the fire goes inactive, the critter starts returning, with
                            // mInterpolate restarted at 0.
                            if (!ps.mAttachedBallFire.mActive)
                            {
                                ps.mSpawnMode = PlayerSpawnMode.GunFireReturn;
                                ps.mInterpolate = 0;
                            }

                            // Holding this at 1 while any critter fires or returns blocks the
                            // arrow formation until about a second after the last one rejoins.
                            mOverlayDisableTimer = 1;
                            offset++;
                        }
                        break;

                    case PlayerSpawnMode.GunFireReturn:
                        {
                            mCreatureDisplayTimer = 3;
                            ps.mInterpolate = Math.Min(1, ps.mInterpolate + time);
                            // The pull weight ramps from 0 with mInterpolate so the return starts
                            // gently; after one second the critter rejoins the followers.
                            float off2 = off * ps.mInterpolate;
                            ps.mPos = centerPosOffset * off2 + ps.mPos * (1 - off2);

                            ps.mFloat += time;


                            ps.mPos += ((
                                (float)Math.Sin(ps.mFloat) * playerRotation * critterSpeed +
                                (float)Math.Cos(ps.mFloat) * playerUp * critterSpeed +
                                (float)Math.Cos(ps.mFloat * 2.3f) * targetPos * critterSpeed * 0.15f) * mBoard.mScale);

                            if (ps.mInterpolate >= 1)
                            {
                                ps.mSpawnMode = PlayerSpawnMode.FollowPlayer;
                            }
                            mOverlayDisableTimer = 1;
                            offset++;
                        }
                        break;
                }


                // Spawning critters skip the push-out and the facing update, so they keep the
                // rotation they had.
                if (ps.mSpawnMode != PlayerSpawnMode.InitialSpawn)
                {

                    if (test2)
                    {
                        Vector3 critterCenter = ps.mPos - mBoard.mCenterPos;
                        // Eases critters inside the aim sphere back to its surface along their
                        // direction from the board center. The ease is faster (weight 3*time) when
                        // the critter is deeper than sqrt(0.8), about 89%, of the radius, and uses
                        // weight time otherwise.
                        if (critterCenter.LengthSquared() < rad * rad)
                        {

                            Vector3 pushBack = ps.mPos - mBoard.mCenterPos;
                            pushBack.Normalize();
                            pushBack *= rad;

                            Vector3 critterCenter2 = ps.mPos - mBoard.mCenterPos;
                            if (critterCenter2.LengthSquared() < rad * rad * 0.8f)
                            {
                                float pushOff = 3 * time;
                                ps.mPos = pushBack * pushOff + (ps.mPos - mBoard.mCenterPos) * (1f - pushOff) + mBoard.mCenterPos;
                            }
                            else
                            {
                                ps.mPos = pushBack * time + (ps.mPos - mBoard.mCenterPos) * (1f - time) + mBoard.mCenterPos;
                            }
                        }
                    }

                    // Facing is updated only when the critter moved more than about 0.71 ball
                    // radius times time. This avoids normalizing a near-zero vector and keeps the
                    // old facing while the critter is almost still.
                    if ((ballPos - ps.mPos).LengthSquared() > mBoard.mBallRadius * time * mBoard.mBallRadius * time * 0.5f)
                    {
                        ps.mRot = ballPos - ps.mPos;
                        ps.mRot.Normalize();

                    }
                    
                }


            }


        }
        /// <summary>
        /// Draws each critter not in None with its mode-dependent alpha and orientation, then
        /// restores the art manager's alpha read on entry.
        /// </summary>
        public void DrawCritters()
        {
            float alpha = mBoard.mGame.mArtManager.mAlpha;

            int checkMod2 = 0;

            foreach (PlayerSpawn ps in mPlayerSpawns)
            {
                if (ps.mSpawnMode == PlayerSpawnMode.None)
                {
                    // Hidden critters still advance the counter, so each critter's model (A, B or
                    // C, from list position mod 3) does not change when others hide.
                    checkMod2++;
                    continue;
                }

                Vector3 offsetPos = ps.mPos - mBoard.mCenterPos;
                offsetPos.Normalize();

                Matrix matrix = Matrix.Identity;
                bool flatOnDoor = false;

                // Helping critters within one ball radius of their door are drawn flattened,
                // scaled 2 by 0.25 by 2, lying on the surface with forward taken across their
                // facing.
                if (ps.mSpawnMode == PlayerSpawnMode.CritterHelpingActive || ps.mSpawnMode == PlayerSpawnMode.CritterHelpingInactive)
                {
                    Vector3 checkCloseTemp = ps.mPos - ps.mDoorPosition;

                    if (checkCloseTemp.LengthSquared() < mBoard.mBallRadius * mBoard.mBallRadius)
                    {
                        Vector3 critterBasePos = ps.mPos;
                        critterBasePos.Normalize();
                        Vector3 right = Vector3.Cross(ps.mRot, critterBasePos);
                        Matrix critterBaseV = Matrix.CreateWorld(new Vector3(0, 0, 0), right, offsetPos);
                        matrix = Matrix.CreateScale(2, 0.25f, 2) * critterBaseV * Matrix.CreateScale(mBoard.mBallRadius * 0.5f * mBoard.mScale) *
                            Matrix.CreateTranslation(ps.mPos);

                        flatOnDoor = true;
                    }
                }

                if (!flatOnDoor)
                {
                    // Normal orientation: forward is mRot and up is the radial direction from the
                    // board center, scaled to half a ball radius and placed at the critter.
                    Matrix critterBase = Matrix.CreateWorld(new Vector3(0, 0, 0), ps.mRot, offsetPos);
                    matrix = critterBase * Matrix.CreateScale(mBoard.mBallRadius * 0.5f * mBoard.mScale) *
                        Matrix.CreateTranslation(ps.mPos);
                }


                mBoard.mGame.mArtManager.SetWorld(matrix);

                mBoard.mGame.mArtManager.SetAlpha(1 * mCreatureAlpha);

                // Arrow critters ignore the fade and draw fully opaque; door and flying-away
                // critters draw at 75% of the fade.
                if (ps.mIsArrow)
                    mBoard.mGame.mArtManager.SetAlpha(1);

                switch (ps.mSpawnMode)
                {
                    case PlayerSpawnMode.AttachToDoor:
                    case PlayerSpawnMode.AttachToDoorInActive:
                    case PlayerSpawnMode.FlyingAway:
                        mBoard.mGame.mArtManager.SetAlpha(0.75f * mCreatureAlpha);
                        break;
                }



                int drawingMode = checkMod2 % 3;

                // During spawning, five small orbs are drawn instead of the critter, spaced 72
                // degrees apart in a ring around it. The ring radius follows sin(mInterpolate*pi),
                // opening to its widest at 0.5 and closing at 1.
                if (ps.mSpawnMode == PlayerSpawnMode.InitialSpawn && ps.mInterpolate < 1)
                {

                    float fuseAdd = (float)Math.Sin(ps.mInterpolate * 3.1415f) * mBallRadius * 6.5f*(1+mFloorPosition);

                    for (int fuseLoop = 0; fuseLoop < 5; fuseLoop++)
                    {
                        float fuseOff = (((float)6.28f * fuseLoop) / 5);

                        Vector3 test = ps.mPos;
                        test.Normalize();
                        Vector3 right = Vector3.Cross(test, ps.mRot);


                        Vector3 fusePos = ps.mPos + (right * (float)Math.Sin(fuseOff) +
                            ps.mRot * (float)Math.Cos(fuseOff)) * fuseAdd;

                        Matrix matrix2 = Matrix.CreateScale(mBoard.mBallRadius * mBoard.mScale) *
                            Matrix.CreateTranslation(fusePos);

                        mBoard.mGame.mArtManager.SetWorld(matrix2);

                        mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.SmallOrbInner, fusePos, 0, false, -1, true, mFloorPosition);
                        // The mid and outer orb layers draw at 60% of the fade, then the alpha is
                        // put back for the next orb.
                        mBoard.mGame.mArtManager.SetAlpha(1 * mCreatureAlpha * 0.6f);
                        mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.SmallOrbMid, fusePos, 0, false, -1, true, mFloorPosition);
                        mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.SmallOrbOuter, fusePos, 0, false, -1, true, mFloorPosition);
                        mBoard.mGame.mArtManager.SetAlpha(1 * mCreatureAlpha);


                    }

                }
                else
                {
                    switch (drawingMode)
                    {
                        case 0:
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.CritterAnimModelA, ps.mPos, 0, false, -1, true, mFloorPosition, false, false, mBoard.mGame.mCritterAnimA);
                            break;

                        case 1:
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.CritterAnimModelB, ps.mPos, 0, false, -1, true, mFloorPosition, false, false, mBoard.mGame.mCritterAnimB);
                            break;

                        case 2:
                            mBoard.mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.CritterAnimModelC, ps.mPos, 0, false, -1, true, mFloorPosition, false, false, mBoard.mGame.mCritterAnimC);
                            break;


                    }
                }
                checkMod2++;
            }


            // Restores the alpha read on entry so later drawing is unaffected.
            mBoard.mGame.mArtManager.SetAlpha(alpha);
        }

        /// <summary>
        /// Returns a world matrix that scales a unit model to the ball radius in board units and
        /// places it at GetCalculatedPositionWithZ().
        /// </summary>
        public Matrix GetBallPseudoMatrix()
        {
            Matrix matrix2 = Matrix.CreateScale(mBallRadius * mBoard.mScale) *
                Matrix.CreateTranslation(GetCalculatedPositionWithZ());

            return matrix2;
        }
    }
}
