/*
 * Handles a ball's contact with other balls and with the critters that follow it.
 * UpdateBallToBallCollision projects the other ball into this ball's local tangent frame on the
 * board sphere and pushes an overlapping pair apart. It then either crushes the smaller ball or
 * swaps and shifts velocities, plays an impact sound, and lets a boosted ball shatter roller
 * spawners for score. Food pickups feed a counter that turns every fifth item into a new critter
 * through AddCritters, which appends PlayerSpawn entries to mPlayerSpawns. Each critter's
 * behaviour is its mSpawnMode, which the flying-away, floor-help, counting and closest-critter
 * methods read or switch, with IsCritterActive defining which modes count as active.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


using System.IO.IsolatedStorage;

using Color = Microsoft.Xna.Framework.Color;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Microsoft.Win32;



#endregion

namespace WindowsGame1
{
    public partial class Ball
    {
        /// <summary>
        /// Puts the ball into the Restart state with an appear effect at its current height and
        /// flashes the hurt effect for its player slot. It zeroes both the base and the added
        /// velocity so the ball restarts at rest, and resets mTransitionValue to 0 so the restart
        /// transition runs from its start.
        /// </summary>
        public void RestartPlayer()
        {
            mState = BallState.Restart;

            // The unit surface direction is scaled by 1 plus floor offset plus ball height, so the
            // effect sits at the ball's current height above the sphere.
            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, mPlayerPosition * (1 + mFloorPosition + mBallZ),
                mPlayerRotation, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 0, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

            mBoard.mGame.mPlayerHurtEffect[mPlayerNo] = 1;

            mSpeedUpActivated = false;
            mBallVX = 0;
            mBallVY = 0;
            mBallVXAdd = 0;
            mBallVYAdd = 0;

            mTransitionValue = 0;


        }

        /// <summary>
        /// Spawns an appear effect and a boulder burst, both at floor height and sized by the board
        /// ball radius times kPlayerHurtTime, then marks the ball Dead. The current state is not
        /// checked, so a second call spawns the effects again.
        /// </summary>
        public void Destroy()
        {            
            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear, 
                mPlayerPosition * (1 + mFloorPosition),
                mPlayerRotation, mBoard.mBallRadius * kPlayerHurtTime, mBoard.mCenterPos, mBoard.mScale, 2, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Boulders,
                mPlayerPosition * (1 + mFloorPosition),
                mPlayerRotation, mBoard.mBallRadius * kPlayerHurtTime, mBoard.mCenterPos, mBoard.mScale, 0, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);


            mState = BallState.Dead;
        }

        /// <summary>
        /// Accumulates a pull by projecting dir onto this ball's rotation and up axes and
        /// subtracting acc times each projection. Calls add up, so several pulls in one frame
        /// combine. Example: dir equal to a unit mPlayerRotation with acc 2 lowers mAccPullX by 2
        /// and leaves mAccPullY as is if the axes are perpendicular.
        /// </summary>
        public void AddPull(Vector3 dir, float acc)
        {
            mAccPullX -= Vector3.Dot(dir, mPlayerRotation) * acc;
            mAccPullY -= Vector3.Dot(dir, GetUpVector()) * acc;
        }

        /// <summary>
        /// World velocity is built from the two stored axis vectors, with the X part subtracted.
        /// </summary>
        public Vector3 GetPlayerVel()
        {
            return mPlayYVel - mPlayXVel;
        }

        /// <summary>
        /// Moves the ball over the unit sphere by rotating its position. y turns it around the
        /// camera rotation vector, x turns it around the axis perpendicular to both position and
        /// camera vector, and rot adds to mBallRotate. Each turn is followed by a renormalize, so
        /// the position stays a unit direction.
        /// </summary>
        public void MoveSceneEditor(float x, float y, float rot)
        {
            if (y != 0)
            {
                mPlayerPosition = RotateAroundVector(mPlayerPosition, mPlayerCameraRotation, y);
                NaNCheck(12);
                mPlayerPosition.Normalize();
                NaNCheck(13);
            }

        

            if (x != 0)
            {
                mPlayerPosition = RotateAroundVector(mPlayerPosition, Vector3.Cross(mPlayerPosition, mPlayerCameraRotation), x);
                NaNCheck(14);
                mPlayerPosition.Normalize();
                NaNCheck(15);
            }

            if (rot != 0)
            {
                mBallRotate += rot;
            }

            // The camera vector is rebuilt on every call, even with all inputs zero, so it always
            // matches mBallRotate around the new position.
            CorrectRotationVector();
            mPlayerCameraRotation = RotateAroundVector(mPlayerRotation, mPlayerPosition, mBallRotate);
            NaNCheck(14);
            mPlayerCameraRotation.Normalize();
            NaNCheck(15);


        }

        /// <summary>
        /// Stores pos as given without normalizing, so the stored value keeps whatever length pos
        /// has.
        /// </summary>
        public void SetPosition(Vector3 pos)
        {
            mPlayerPosition = pos;
            NaNCheck(16);
        }

        /// <summary>
        /// Starts an automatic camera pan toward the given direction, but only when no pan is
        /// running (mCameraPan is 0).
        /// </summary>
        public void SetCameraAutoRotation(Vector3 rotation)
        {
            if (mCameraPan == 0)
            {
                // Rebuilds the camera vector from mCameraRotate before measuring the target, so
                // the angle is taken relative to the current camera orientation.
                mPlayerCameraRotation = RotateAroundVector(mPlayerRotation, mPlayerPosition, mCameraRotate);
                NaNCheck(20);
                mPlayerCameraRotation.Normalize();
                NaNCheck(21);

                Vector3 upCameraVector = GetUpCameraVector();
                // Projects rotation onto the camera's forward and up axes. Atan2 of that pair
                // gives a target angle in radians from -pi to pi. Example: rotation along the up
                // axis gives (0, 1) and a destination of pi/2.
                Vector2 vDiff = new Vector2(Vector3.Dot(rotation, mPlayerCameraRotation), (Vector3.Dot(rotation, upCameraVector)));
                vDiff.Normalize();

                // Setting the pan to 1 stops later calls from retargeting until mCameraPan is back
                // at 0.
                mCameraPan = 1.0f;
                mCameraDestination = (float)Math.Atan2(vDiff.Y, vDiff.X);
            }

        }

        /// <summary>
        /// Does the same rebuild as the end of MoveSceneEditor, without the NaN checks: it corrects
        /// the rotation vector, then turns it about the position by mBallRotate.
        /// </summary>
        public void UpdateCameraRotation()
        {
            CorrectRotationVector();
            mPlayerCameraRotation = RotateAroundVector(mPlayerRotation, mPlayerPosition, mBallRotate);
            mPlayerCameraRotation.Normalize();
        }

        /// <summary>
        /// Squishes only a ball in the Normal state, recording where it was and restarting the
        /// transition. Unlike the squish applied in UpdateBallToBallCollision, it leaves firing and
        /// the grow timer untouched.
        /// </summary>
        public void SquishPlayer()
        {
            if (mState == BallState.Normal)
            {
                mState = BallState.Squish;
                mPlayerOrigin = mPlayerPosition;
                mTransitionValue = 0;
                mBoard.mGame.mHUDCharacterPriority = kPlayerHurtTime;
            }
        }

        /// <summary>
        /// Resolves one pair of balls for this frame and may change both of them. Naming is
        /// crossed: ball1Radius and the ball1 locals belong to the ball argument, while ball2Radius
        /// and mBallX/mBallY belong to this ball. The early returns drop pairs that cannot touch:
        /// either ball not hurtable or disabled, or floors more than 0.1 apart.
        /// </summary>
        public void UpdateBallToBallCollision(float time, Ball ball)
        {
            NaNCheck(17);
            if (!mPlayerHurtable || !ball.mPlayerHurtable)
            {
                return;
            }

            //If they aren't on the same 'floor' then they cannot hit each other.
            if (Math.Abs(ball.mFloorPosition - mFloorPosition) > 0.1f)
            {
                return;
            }

            if (!mEnabled || !ball.mEnabled)
            {
                return;
            }


            // Skips the pair when either ball sits more than the board ball radius times
            // kPlayerHurtTime below its own floor.
            if (ball.mBallZ - ball.mFloorPosition < -mBoard.mBallRadius * kPlayerHurtTime ||
                mBallZ - mFloorPosition < -mBoard.mBallRadius * kPlayerHurtTime)
            {
                return;
            }


            float ball1Radius = ball.mBallRadius;
            float ball2Radius = mBallRadius;

            //If the center line between the balls isn't close enough to any character, then
            //we know there is no collision.
            if (Math.Abs(ball.mBallZ - mBallZ) > (ball1Radius + ball2Radius))
            {
                return;
            }

            // A ball more than twice the other's radius collides with two thirds of its radius,
            // which lets the pair get closer before they count as touching. Example: radii 3 and 1
            // give 3 > 2, so 3 becomes 1.98. Only the locals change; mBallRadius stays as is.
            if (ball2Radius > ball1Radius * 2.0f)
            {
                ball2Radius *= 0.66f;
            }
            if (ball1Radius > ball2Radius * 2.0f)
            {
                ball1Radius *= 0.66f;
            }



            //Convert the balls positions to the local ball area.
            mBallX = 0;
            mBallY = 0;

            // Positions are directions on the sphere, so this dot product is the cosine between
            // them. A negative value means the other ball is on the far hemisphere, where the
            // projection below would fold it onto this side, so the pair is skipped.
            float ball1X = Vector3.Dot(ball.mPlayerPosition, mPlayerPosition);
            if (ball1X < 0)
            {
                return;
            }

            Vector3 ball1Up = GetUpVector();
            // Other ball's coordinates in this ball's frame.
            float ball1Y = Vector3.Dot(ball.mPlayerPosition, mPlayerRotation);
            float ball1Z = Vector3.Dot(ball.mPlayerPosition, ball1Up);

            // The other ball's velocity is rebuilt in world space from its own axes, then
            // projected onto this ball's axes as (x1, y1).
            Vector3 playerRelative1 = ball.mPlayerRotation * ball.mBallVX + ball.GetUpVector() * ball.mBallVY;
            float x1 = Vector3.Dot(playerRelative1, mPlayerRotation);
            float y1 = Vector3.Dot(playerRelative1, ball1Up);

            // Vector from the other ball to this one in the local frame. A zero length (both at
            // the same spot) is skipped because it cannot be normalized.
            Vector2 collisionDir = new Vector2(mBallX - ball1Y, mBallY - ball1Z);

            //We now have all of our balls within the local context, we can do the collision detection.
            

            //See if the balls are colliding
            if (collisionDir.LengthSquared() > 0 && collisionDir.Length() < ball2Radius + ball1Radius)
            {
                // On overlap, both balls move to the midpoint plus or minus collisionDir times
                // this ball's (possibly shrunk) radius, so their local centres end up twice that
                // radius apart. Example: other at (1, 0), both radii 1: midpoint (0.5, 0), dir
                // (-1, 0), this ball goes to (-0.5, 0) and the other to (1.5, 0).
                Vector2 midpoint = new Vector2((mBallX + ball1Y) / 2, (mBallY + ball1Z) / 2);
                collisionDir.Normalize();
                Vector2 walkAmount = collisionDir;
                walkAmount *= ball2Radius;

                mBallX = midpoint.X + walkAmount.X;
                mBallY = midpoint.Y + walkAmount.Y;

                ball1Y = midpoint.X - walkAmount.X;
                ball1Z = midpoint.Y - walkAmount.Y;

                // The new local coordinates, turned back into a world vector, are added to the
                // other ball's position as its push. The push is capped at its radius times time
                // times 2, so a large separation is spread over frames. Example: radius 0.1 and
                // time 0.016 cap the push at 0.0032.
                Vector3 calcWalk = ball1Y * mPlayerRotation + ball1Z * ball1Up;

                float wM1 = ball1Radius * time * 2;
                if (calcWalk.LengthSquared() > wM1 * wM1)
                {
                    calcWalk.Normalize();
                    calcWalk *= wM1;
                }

                

                ball.mPlayerPosition = ball.mPlayerPosition + calcWalk;
                NaNCheck(18);

                // Applies the same capped push to this ball, using its own radius.
                calcWalk = mBallX * mPlayerRotation + mBallY * ball1Up;

                float wM2 = ball2Radius * time * 2;
                if (calcWalk.LengthSquared() > wM2 * wM2)
                {
                    calcWalk.Normalize();
                    calcWalk *= wM2;
                }

                mPlayerPosition = mPlayerPosition + calcWalk;
                NaNCheck(19);


                Vector2 playerRelative2 = new Vector2(mBallVX, mBallVY);
                Vector2 playerRelative12 = new Vector2(x1, y1);

                Vector2 vel2 = Vector2.Dot(collisionDir, playerRelative2) * collisionDir;
                Vector2 vel12 = Vector2.Dot(collisionDir, playerRelative12) * collisionDir;

                Vector3 playerRelativeWorld1 = ball.mBallVX * ball.mPlayerRotation + ball.mBallVY * ball.GetUpVector();
                Vector3 playerRelativeWorld2 = mBallVX * mPlayerRotation + mBallVY * GetUpVector();

                // These are the relative velocity direction and the separation direction in world
                // space, both taken after the push.
                Vector3 worldCollisionDir = playerRelativeWorld1 - playerRelativeWorld2;
                worldCollisionDir.Normalize();

                Vector3 worldCollisionDir2 = ball.mPlayerPosition - mPlayerPosition;
                worldCollisionDir2.Normalize();

                // A positive dot means the balls already move apart along the line between them.
                // In that case only the positional push is kept, with no bounce, squish or sound.
                if (Vector3.Dot(worldCollisionDir, worldCollisionDir2) > 0)
                {
                    return;
                }

                // Impact strength is the absolute difference of the two speeds along the
                // separation direction. It is passed only to the impact sound calls below.
                float impactValue = Math.Abs(Vector3.Dot(playerRelativeWorld1, worldCollisionDir2) -
                    Vector3.Dot(playerRelativeWorld2, worldCollisionDir2));

                // Size ratio needed to crush: 2 normally, 1.4 when both balls are players.
                // Example: with two players and the other at radius 1, this ball needs a radius
                // above 1.4.
                float mul = 2.0f;
                if (mIsPlayer && ball.mIsPlayer)
                {
                    mul = 1.4f;
                }

                // A much larger ball whose squared planar speed is above maxEnemyVel crushes the
                // other ball, provided that ball is less than a board ball radius above its floor.
                // A crushed player is squished once and loses firing and grow progress; a crushed
                // non-player dies. The return skips the bounce for this pair.
                if ((mBallRadius > ball.mBallRadius * mul))
                {
                    if (new Vector2(mBallVX, mBallVY).LengthSquared() > maxEnemyVel &&
                        ball.mBallZ - ball.mFloorPosition < mBoard.mBallRadius)
                    {
                        if (ball.mIsPlayer)
                        {
                            if (ball.mState != BallState.Squish)
                            {
                                PlaySoundPanned(AudioManager.SoundName.Pancaked);
                                ball.mState = BallState.Squish;
                                ball.mPlayerOrigin = ball.mPlayerPosition;
                                ball.mTransitionValue = 0;
                                ball.mFireEnabled = false;
                                ball.mPressFireButton = false;
                                ball.mBallGrowTimer = 0;                                
                            }
                        }
                        else
                        {
                            ball.mState = BallState.Dead;
                        }

                        return;
                    }

                }

                // Mirror case with the roles swapped: the other ball is the large, fast one and
                // this ball is crushed.
                if ((mBallRadius * mul < ball.mBallRadius))
                {
                    if (new Vector2(ball.mBallVX, ball.mBallVY).LengthSquared() > maxEnemyVel &&
                        mBallZ - mFloorPosition < mBoard.mBallRadius)
                    {
                        if (mIsPlayer)
                        {
                            if (mState != BallState.Squish)
                            {
                                PlaySoundPanned(AudioManager.SoundName.Pancaked);
                                mState = BallState.Squish;
                                mPlayerOrigin = mPlayerPosition;
                                mTransitionValue = 0;
                                mFireEnabled = false;
                                mPressFireButton = false;
                                mBallGrowTimer = 0;                                
                            }
                        }
                        else
                        {
                            mState = BallState.Dead;
                        }

                        return;
                    }
                }

                // Mass ratio of this ball to the other, taken from the shrunk radii. Example:
                // radii 2 and 1 give 2.
                float mass1 = ball2Radius / ball1Radius;

                // World line from this ball to the other, normalized only when it is non-zero.
                Vector3 collisionNormal = ball.mPlayerPosition - mPlayerPosition;

                if (collisionNormal.LengthSquared() > 0)
                {
                    collisionNormal.Normalize();
                }

                Vector3 origVel1 = playerRelativeWorld1;
                float len1 = Math.Max(origVel1.Length(), mBoard.mBallRadius * 0.05f);

                // This ball takes the other ball's world velocity plus a shift along the normal of
                // bounceFactor / mass1. bounceFactor is 5 normally, or kPlayerHurtTime when both
                // are players or either is a MovingBall. Example: 5 with mass1 2 shifts by 2.5,
                // and the result is then divided by mass1 again when projected onto this ball's
                // axes.
                float bounceFactor = 5.0f;

                if ((ball.mIsPlayer && mIsPlayer) ||
                    (mBallPieceType == Pieces.PieceType.MovingBall || ball.mBallPieceType == Pieces.PieceType.MovingBall))
                {
                    bounceFactor = kPlayerHurtTime;
                }

                bounceFactor /= mass1;

                origVel1 += (bounceFactor) * collisionNormal;

                //Resolve ball 1
                mBallVX = Vector3.Dot(origVel1, mPlayerRotation) / mass1;
                mBallVY = Vector3.Dot(origVel1, GetUpVector()) / mass1;

                // Slippery motion keeps its own velocity copy, so that copy is overwritten too and
                // carries the bounce as well.
                if (mBallInSlipperySection)
                {
                    mSlipperyBallVX = mBallVX;
                    mSlipperyBallVY = mBallVY;
                }

                // The other ball takes this ball's world velocity minus a shift of 2 (1 for two
                // players) times mass1 along the normal, and the projected result is multiplied by
                // mass1. Example: mass1 2 shifts by 4 and doubles the projected speed.
                Vector3 origVel2 = playerRelativeWorld2;

                bounceFactor = 2.0f;

                if (ball.mIsPlayer && mIsPlayer)
                {
                    bounceFactor = 1.0f;
                }


                bounceFactor *= mass1;
                //Resolver ball 2
                origVel2 -= (bounceFactor) * collisionNormal;
                ball.mBallVX = Vector3.Dot(origVel2, ball.mPlayerRotation) * mass1;
                ball.mBallVY = Vector3.Dot(origVel2, ball.GetUpVector()) * mass1;

                if (ball.mBallInSlipperySection)
                {
                    ball.mSlipperyBallVX = ball.mBallVX;
                    ball.mSlipperyBallVY = ball.mBallVY;
                }

                ball.mBallCollisionTimer = 1.0f;
                mBallCollisionTimer = 1.0f;



                // A spiked enemy hurts the player it hits. Because of the else chain, a spike hit
                // plays no impact sound, and impact sounds need at least one non-player.
                if (ball.mIsPlayer && mEnemyBallSpike)
                {
                    ball.HurtPlayer(2, Pieces.PieceType.SpikeBall);                    
                }
                else if (mIsPlayer && ball.mEnemyBallSpike)
                {
                    HurtPlayer(2, Pieces.PieceType.SpikeBall);
                }
                else if (!ball.mIsPlayer || !mIsPlayer)
                {
                    // The sound is chosen by this ball's piece type, or by the other's if this one
                    // has none. Enemy-on-enemy impacts are panned, while impacts involving a
                    // player use the unpanned calls, and only those include the MovingBall sound.
                    // CrazyBall and any unlisted type play nothing.
                    Pieces.PieceType t = mBallPieceType;

                    if (t == Pieces.PieceType.None)
                        t = ball.mBallPieceType;

                    if (!ball.mIsPlayer && !mIsPlayer)
                    {
                        switch (t)
                        {
                            case Pieces.PieceType.CrazyBall:
                                break;
                            case Pieces.PieceType.SmallBallSpawner:
                                PlaySoundImpact(AudioManager.SoundName.RollerJrImpacts, impactValue);
                                break;
                            case Pieces.PieceType.BigBallSpawner:
                            case Pieces.PieceType.HeavyBallFollower:
                            case Pieces.PieceType.MiniBoss2:
                                PlaySoundImpact(AudioManager.SoundName.RollerImpacts, impactValue);
                                break;
                        }
                    }
                    else
                    {
                        switch (t)
                        {
                            case Pieces.PieceType.CrazyBall:
                                break;
                            case Pieces.PieceType.MovingBall:
                                PlaySoundImpactNoPan(AudioManager.SoundName.Barrel_Break, impactValue);
                                break;
                            case Pieces.PieceType.SmallBallSpawner:
                                PlaySoundImpactNoPan(AudioManager.SoundName.RollerJrImpacts, impactValue);
                                break;
                            case Pieces.PieceType.BigBallSpawner:
                            case Pieces.PieceType.HeavyBallFollower:
                            case Pieces.PieceType.MiniBoss2:
                                PlaySoundImpactNoPan(AudioManager.SoundName.RollerImpacts, impactValue);
                                break;
                        }
                    }
                }

                // A ball with an active boost timer shatters a small roller spawner, or a big one
                // if the boosted ball's radius is at least 1.25 board ball radii. The spawner is
                // destroyed, the boost is used up, and the score goes to the boosting ball's
                // player number. Score is scaled by the combo multiplier and paid for at most five
                // kills per spawner kind, counted on the board in mRollerJrScoreNo and
                // mRollerSrScoreNo.
                if (ball.mBallBoostEffectTimer > 0)
                {
                    if (mBallPieceType == Pieces.PieceType.SmallBallSpawner ||
                        (mBallPieceType == Pieces.PieceType.BigBallSpawner && //Is the big roller!
                        ball.mBallRadius >= mBoard.mBallRadius * 1.25f))
                    {
                        mDestroyedByCollision = true;
                        Destroy();
                        ball.mBallBoostEffectTimer = 0;
                        if (mBallPieceType == Pieces.PieceType.SmallBallSpawner)
                        {
                            PlaySound(AudioManager.SoundName.Rock_Shatter_Big);
                            if (mBoard.mRollerJrScoreNo < 5)
                            {
                                // Example: a combo multiplier of 1.5 scores (int)(150 * 1.5) =
                                // 225.
                                mBoard.AddScore(GetCalculatedPositionWithZ(), (int)(150 * mBoard.mGame.mComboMultiplier), ball.mPlayerNo, GameBoard.ScoreSize.Medium);
                                mBoard.mRollerJrScoreNo++;
                            }
                        }
                        if (mBallPieceType == Pieces.PieceType.BigBallSpawner)
                        {
                            PlaySound(AudioManager.SoundName.BumperDestroyed);
                            // The explosion sits one board ball radius above the spawner's floor
                            // height.
                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion,
                                    mPlayerPosition * (1 + mBoard.mBallRadius + mFloorPosition),
                                    mPlayerRotation, mBoard.mBallRadius * 1.0f, mBoard.mCenterPos, mBoard.mScale, 0, null, -1, mBoard.mLevelInfo.mInverted);

                            if (mBoard.mRollerSrScoreNo < 5)
                            {
                                mBoard.AddScore(GetCalculatedPositionWithZ(), (int)(300 * mBoard.mGame.mComboMultiplier), ball.mPlayerNo, GameBoard.ScoreSize.Medium);
                                mBoard.mRollerSrScoreNo++;
                            }
                        }
                    }
                }
                // Mirror case: this ball is the boosted one and the other ball is the spawner,
                // with the score credited to this ball's player number.
                if (mBallBoostEffectTimer > 0)
                {
                    if (ball.mBallPieceType == Pieces.PieceType.SmallBallSpawner ||
                        (ball.mBallPieceType == Pieces.PieceType.BigBallSpawner &&
                        mBallRadius >= mBoard.mBallRadius * 1.25f))
                    {
                        ball.mDestroyedByCollision = true;
                        ball.Destroy();
                        mBallBoostEffectTimer = 0;
                        if (ball.mBallPieceType == Pieces.PieceType.SmallBallSpawner)
                        {
                            PlaySound(AudioManager.SoundName.Rock_Shatter_Big);
                            if (mBoard.mRollerJrScoreNo < 5)
                            {
                                mBoard.AddScore(ball.GetCalculatedPositionWithZ(), (int)(150 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Medium);
                                mBoard.mRollerJrScoreNo++;
                            }
                        }
                        if (ball.mBallPieceType == Pieces.PieceType.BigBallSpawner)
                        {
                            PlaySound(AudioManager.SoundName.BumperDestroyed);
                            mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion,
                                    ball.mPlayerPosition * (1 + mBoard.mBallRadius + ball.mFloorPosition),
                                    ball.mPlayerRotation, mBoard.mBallRadius * 1.0f, mBoard.mCenterPos, mBoard.mScale, 0, null, -1, mBoard.mLevelInfo.mInverted);

                            if (mBoard.mRollerSrScoreNo < 5)
                            {
                                mBoard.AddScore(ball.GetCalculatedPositionWithZ(), (int)(300 * mBoard.mGame.mComboMultiplier), mPlayerNo, GameBoard.ScoreSize.Medium);
                                mBoard.mRollerSrScoreNo++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts emotionTimeLeft down by time, clamped at 0, and clears the emotion when it
        /// reaches 0. emotionTimer keeps running while an emotion is set, including the frame it
        /// ends; with no emotion, nothing changes. Example: 0.3 left and time 0.5 gives 0 and
        /// clears the emotion.
        /// </summary>
        private void UpdateEmotions(ref BallEmotion emotion, float time, ref float emotionTimer, ref float emotionTimeLeft)
        {
            if (emotion != BallEmotion.None)
            {
                emotionTimeLeft = Math.Max(0, emotionTimeLeft - time);
                if (emotionTimeLeft == 0)
                {
                    emotion = BallEmotion.None;
                }

                emotionTimer += time;
            }

        }

        /// <summary>
        /// Counts one food pickup toward a critter and does nothing when mBoard.mMoonNo is 1. In
        /// race mode the pickup still raises mFoodCollected but only adds 0.2 to mRaceSpeedBoost,
        /// capped at kPlayerHurtTime. It creates no critters there and does not count toward
        /// mFoodCollectedBurst. Otherwise every fifth pickup resets the counter and adds one
        /// starter critter.
        /// </summary>
        public void FoodCollection()
        {
            if (mBoard.mMoonNo == 1)
                return;

            mFoodCollected++;

            if (mBoard.mGame.mRaceMode)
            {
                mRaceSpeedBoost = Math.Min(kPlayerHurtTime, mRaceSpeedBoost + 0.2f);
                return;
            }


            if (mFoodCollected >= 5)
            {
                mFoodCollected = 0;

                AddCritters(1, true);
                mBoard.mGame.mCritterShowTimer = 2.0f;

                // AddCritters has just set the display timer to 3, so this keeps whichever is
                // larger, 3 or kPlayerHurtTime.
                mCreatureDisplayTimer = Math.Max(mCreatureDisplayTimer, kPlayerHurtTime);

                // Targets use exact equality, so each flag is set only by the pickup that brings
                // the total exactly to the target, not by later ones.
                if (mBoard.GetTotalCritters() == mBoard.mLevelInfo.mCrittersToFinish)
                {
                    mBoard.mCritterTargetReached = 0.001f;
                }

                if (mBoard.GetTotalCritters() == mBoard.GetCrittersToBossUnlock())
                {
                    mBoard.mBossTargetReached = 0.001f;                    
                }


            }


            // Counted for every non-race pickup, not just the fifth.
            mFoodCollectedBurst++;
        }

        /// <summary>
        /// Works like FoodCollection, except the critter is added as a follower rather than a
        /// starter, so it skips the initial spawn interpolation and the spawn sound.
        /// </summary>
        public void FoodCollectionLargeGem()
        {
            if (mBoard.mMoonNo == 1)
                return;
            mFoodCollected++;

            if (mBoard.mGame.mRaceMode)
            {
                mRaceSpeedBoost = Math.Min(kPlayerHurtTime, mRaceSpeedBoost + 0.2f);
                return;
            }


            if (mFoodCollected >= 5)
            {
                mFoodCollected = 0;

                AddCritters(1, false);
                mBoard.mGame.mCritterShowTimer = 2.0f;

                mCreatureDisplayTimer = Math.Max(mCreatureDisplayTimer, kPlayerHurtTime);

                if (mBoard.GetTotalCritters() == mBoard.mLevelInfo.mCrittersToFinish)
                {
                    mBoard.mCritterTargetReached = 0.001f;
                }

                if (mBoard.GetTotalCritters() == mBoard.GetCrittersToBossUnlock())
                {
                    mBoard.mBossTargetReached = 0.001f;
                }

            }

            mFoodCollectedBurst++;
        }

        /// <summary>
        /// Appends numCritters new critters. Each is placed two board ball radii outward from the
        /// ball along its position direction and given a random float phase from 0 to about 2 pi.
        /// Starters begin in InitialSpawn with interpolation 0, their start position recorded and
        /// one sound each; the others follow the player at once. Each critter takes the next
        /// mCritterID, and the display timer is set to 3 even when numCritters is 0.
        /// </summary>
        public void AddCritters(int numCritters, bool starter)
        {

            for (int i = 0; i < numCritters; i++)
            {
                PlayerSpawn spawn = new PlayerSpawn();
                spawn.mPos = GetCalculatedPositionWithZ() + mPlayerPosition * mBoard.mBallRadius * 2;
                spawn.mRot = mPlayerRotation;
                spawn.mFloat = (float)mBoard.mParticleRandom.NextDouble() * 6.28f;
                if (starter)
                {
                    spawn.mSpawnMode = PlayerSpawnMode.InitialSpawn;
                    spawn.mInterpolate = 0;

                    spawn.mOriginalPos = spawn.mPos;
                    PlaySound(AudioManager.SoundName.OrbsFuseExpand);
                    
                }
                else
                {
                    spawn.mSpawnMode = PlayerSpawnMode.FollowPlayer;
                }
                spawn.mFollowPlayerTimer = 1;
                spawn.mPlayerNo = this.mPlayerNo;

                spawn.mBallEmotion = BallEmotion.None;
                spawn.mEmotionTimer = 0;
                spawn.mEmotionTimeLeft = 0;

                spawn.mCritterID = mCritterID++;


                spawn.mPrevIdx = 0;
                // Every history slot starts at the spawn point with time 0, instead of at the
                // origin.
                for (int j = 0; j < kNumCritterPosHistory; j++)
                {
                    spawn.mPrevPos[j] = spawn.mPos;
                    spawn.mPrevTime[j] = 0;
                }

                mPlayerSpawns.Add(spawn);
            }

            mCreatureDisplayTimer = 3;
        }


        /// <summary>
        /// Sends at most one critter away per call: the last active entry in mPlayerSpawns, and
        /// only when more than maxSpawn critters are active. Example: maxSpawn 3 with 5 active
        /// sends one away, leaving 4, so reaching 3 takes another call.
        /// </summary>
        public void FlyCritterAway(int maxSpawn, bool surprised)
        {
            int numActive = 0;
            int idx = -1;
            for (int i = 0; i < mPlayerSpawns.Count; i++)
            {
                if (IsCritterActive(mPlayerSpawns[i]))
                {
                    idx = i;
                    numActive++;
                }         
            }



            if (numActive > maxSpawn)
            {                
                mCreatureDisplayTimer = 2.0f;              
                // idx is valid whenever numActive > maxSpawn. maxSpawn must be at least -1,
                // otherwise numActive = 0 would pass with idx = -1.
                mPlayerSpawns[idx].mSpawnMode = PlayerSpawnMode.FlyingAway;
                // A surprised critter gets the Surprised emotion with 1.0 of emotion time left and
                // its emotion timer restarted.
                if (surprised)
                {
                    mPlayerSpawns[idx].mBallEmotion = BallEmotion.Surprised;
                    mPlayerSpawns[idx].mEmotionTimer = 0;
                    mPlayerSpawns[idx].mEmotionTimeLeft = 1.0f;
                }
            }
        }

        /// <summary>
        /// Assigns one helper critter to each CritterFloor piece that has none yet. mPieceID stores
        /// the piece's index in mBoard.mArbitraryObjects, so that list must keep its order until
        /// EndCritterFloorHelp reads the index back.
        /// </summary>
        public void StartCritterFloorHelp()
        {
            for (int i = 0; i < mBoard.mArbitraryObjects.Count; i++)
            {
                Pieces critterFloor = mBoard.mArbitraryObjects[i];
                if (critterFloor.mPieceType == Pieces.PieceType.CritterFloor)
                {
                    //Make sure we don't already have a person working on this door.
                    bool hasSpawn = false;
                    for (int j = 0; j < mPlayerSpawns.Count; j++)
                    {
                        PlayerSpawn spawn = mPlayerSpawns[j];
                        if (spawn.mSpawnMode == PlayerSpawnMode.CritterHelpingActive || spawn.mSpawnMode == PlayerSpawnMode.CritterHelpingInactive)
                        {
                            if (spawn.mPieceID == i)
                            {
                                hasSpawn = true;
                                break;
                            }
                        }
                    }

                    if (!hasSpawn)
                    {                        
                        // Picks the first critter that is neither sucked in nor already helping.
                        // An active critter becomes an active helper and an inactive one an
                        // inactive helper; if none qualifies, the floor gets no helper on this
                        // call.
                        for (int j = 0; j < mPlayerSpawns.Count; j++)
                        {
                            PlayerSpawn spawn = mPlayerSpawns[j];
                            if (spawn.mSpawnMode != PlayerSpawnMode.SuckedIn &&
                                spawn.mSpawnMode != PlayerSpawnMode.CritterHelpingActive &&
                                spawn.mSpawnMode != PlayerSpawnMode.CritterHelpingInactive)
                            {
                                if (IsCritterActive(spawn))
                                {
                                    spawn.mSpawnMode = PlayerSpawnMode.CritterHelpingActive;
                                }
                                else
                                {
                                    spawn.mSpawnMode = PlayerSpawnMode.CritterHelpingInactive;
                                }
                                spawn.mPieceID = i;

                                // The target point is the piece position scaled by 1 plus its ray
                                // cast height.
                                spawn.mDoorPosition = mBoard.mArbitraryObjects[spawn.mPieceID].mPos * (1 + mBoard.mArbitraryObjects[spawn.mPieceID].mRayCastHeight);

                            
                                break;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Releases every helper: active helpers go back to following the player, inactive ones fly
        /// away. The helped piece's line collisions are replaced by the static
        /// Pieces.sNewLineCollisions when it has any, which relies on mPieceID still indexing the
        /// same piece.
        /// </summary>
        public void EndCritterFloorHelp()
        {
            for (int i = 0; i < mPlayerSpawns.Count; i++)
            {
                PlayerSpawn spawn = mPlayerSpawns[i];
                if (spawn.mSpawnMode == PlayerSpawnMode.CritterHelpingActive)
                {
                    spawn.mSpawnMode = PlayerSpawnMode.FollowPlayer;                    
                    if (mBoard.mArbitraryObjects[spawn.mPieceID].mLineCollisions.Count > 0)
                    {
                        mBoard.mArbitraryObjects[spawn.mPieceID].mLineCollisions = Pieces.sNewLineCollisions;
                    }
                }

                if (spawn.mSpawnMode == PlayerSpawnMode.CritterHelpingInactive)
                {
                    spawn.mSpawnMode = PlayerSpawnMode.FlyingAway;                    
                    if (mBoard.mArbitraryObjects[spawn.mPieceID].mLineCollisions.Count > 0)
                    {
                        mBoard.mArbitraryObjects[spawn.mPieceID].mLineCollisions = Pieces.sNewLineCollisions;
                    }
                }

            }
        }

        /// <summary>
        /// Adds follower critters placed exactly at the ball's position, with no outward offset and
        /// no spawn sound, and attaches a critter particle system to each. They all take the
        /// current mCritterID without advancing it, so they share that ID with each other and with
        /// the next critter AddCritters creates.
        /// </summary>
        public void AddEmptyCritters(int numCritters)
        {

            for (int i = 0; i < numCritters; i++)
            {
                PlayerSpawn spawn = new PlayerSpawn();
                spawn.mPos = GetCalculatedPositionWithZ();
                spawn.mRot = mPlayerRotation;
                spawn.mFloat = (float)mBoard.mParticleRandom.NextDouble() * 6.28f;

                spawn.mSpawnMode = PlayerSpawnMode.FollowPlayer;
                
                spawn.mPlayerNo = this.mPlayerNo;

                spawn.mBallEmotion = BallEmotion.None;
                spawn.mEmotionTimer = 0;
                spawn.mEmotionTimeLeft = 0;
                spawn.mCritterID = mCritterID;

                spawn.mPrevIdx = 0;
                for (int j = 0; j < kNumCritterPosHistory; j++)
                {
                    spawn.mPrevPos[j] = spawn.mPos;
                    spawn.mPrevTime[j] = 0;
                }

                mPlayerSpawns.Add(spawn);
                mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.CritterParticles, spawn.mPos, spawn.mRot,
                mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 1, spawn, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);
            }

        }

        /// <summary>
        /// Counts every critter except those fully sucked in.
        /// </summary>
        public int GetNumCritters()
        {
            int count = 0;
            foreach (PlayerSpawn spawn in mPlayerSpawns)
            {
                if (spawn.mSpawnMode != PlayerSpawnMode.SuckedIn)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Works like GetNumCritters, but a starter still in InitialSpawn is counted only once its
        /// interpolation has passed 1.
        /// </summary>
        public int GetNumCrittersSpawned()
        {
            int count = 0;
            foreach (PlayerSpawn spawn in mPlayerSpawns)
            {
                if (spawn.mSpawnMode != PlayerSpawnMode.SuckedIn)
                {
                    if (spawn.mSpawnMode != PlayerSpawnMode.InitialSpawn ||
                        spawn.mInterpolate > 1.0f)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Excludes sucked-in critters and those attached to a door, whether active or inactive.
        /// </summary>
        public int GetNumNonDoorOpenCritters()
        {
            int count = 0;
            foreach (PlayerSpawn spawn in mPlayerSpawns)
            {
                if (spawn.mSpawnMode != PlayerSpawnMode.SuckedIn && 
                    spawn.mSpawnMode != PlayerSpawnMode.AttachToDoor && 
                    spawn.mSpawnMode != PlayerSpawnMode.AttachToDoorInActive)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts the same modes that IsCritterActive treats as active; the excluded modes fall
        /// into the empty branch.
        /// </summary>
        public int GetNumActiveCritters()
        {
            int count = 0;
            foreach (PlayerSpawn spawn in mPlayerSpawns)
            {
                if (spawn.mSpawnMode == PlayerSpawnMode.None ||
                    spawn.mSpawnMode == PlayerSpawnMode.FlyingAway ||
                    spawn.mSpawnMode == PlayerSpawnMode.GettingSuckedIn ||
                    spawn.mSpawnMode == PlayerSpawnMode.SuckedIn ||
                    spawn.mSpawnMode == PlayerSpawnMode.AttachToDoorInActive ||
                    spawn.mSpawnMode == PlayerSpawnMode.CritterHelpingInactive)
                {


                }
                else
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// InitialSpawn starters, followers and active helpers count as active. Inactive door or
        /// helper modes and the leaving modes do not.
        /// </summary>
        public bool IsCritterActive(PlayerSpawn spawn)
        {
            return !(spawn.mSpawnMode == PlayerSpawnMode.None ||
                    spawn.mSpawnMode == PlayerSpawnMode.FlyingAway ||
                    spawn.mSpawnMode == PlayerSpawnMode.GettingSuckedIn ||
                    spawn.mSpawnMode == PlayerSpawnMode.SuckedIn ||
                    spawn.mSpawnMode == PlayerSpawnMode.AttachToDoorInActive ||
                    spawn.mSpawnMode == PlayerSpawnMode.CritterHelpingInactive);
        }

        /// <summary>
        /// Returns the active critter nearest to pos by squared distance, or null if there is none.
        /// The starting bound of 1000000 is a squared distance, so critters 1000 or more units away
        /// are never returned.
        /// </summary>
        public PlayerSpawn GetClosestCritter(Vector3 pos)
        {
            PlayerSpawn spawn = null;
            float closest = 1000000;
            foreach (PlayerSpawn s in mPlayerSpawns)
            {
                if (s.mSpawnMode == PlayerSpawnMode.None ||
                    s.mSpawnMode == PlayerSpawnMode.FlyingAway ||
                    s.mSpawnMode == PlayerSpawnMode.GettingSuckedIn ||
                    s.mSpawnMode == PlayerSpawnMode.SuckedIn ||
                    s.mSpawnMode == PlayerSpawnMode.AttachToDoorInActive ||
                    s.mSpawnMode == PlayerSpawnMode.CritterHelpingInactive)
                {
                    continue;
                }

                float dist = (s.mPos - pos).LengthSquared();


                if (dist < closest)
                {
                    spawn = s;
                    closest = dist;
                }
            }

            return spawn;
        }
    }
}
