/*
 * Resolves contacts between a ball and the line segments attached to a board piece, for player and
 * non-player balls alike. ProcessPieceCollision walks a piece's segment list and hands each
 * segment to ProcessLineCollision. For push-puzzle blocks it first flags a moving-wall contact and
 * stores the block's velocity. ProcessLineCollision decides whether each segment is solid for this
 * ball at its current height. It then either pushes the ball out and reflects its velocity, or
 * fires the trigger behaviour tied to the collision type. Results go into shared Ball fields (edge
 * flags, nearest step and hole contacts, collision stores), so successive calls in one pass build
 * on each other's state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WindowsGame1
{
    public partial class Ball
    {
                        /// <summary>
                        /// Tests one segment of a piece against the ball and applies the response.
                        /// The segment is solid for this ball when collide ends up false; the ball
                        /// is then pushed out and bounced. When collide stays true, the segment
                        /// acts only as a trigger or pass-through area. The time argument is passed
                        /// on to piece callbacks. info supplies the collision type that drives the
                        /// solidity rules and the piece type used to pick sounds and trigger
                        /// targets.
                        /// </summary>
                        private void ProcessLineCollision(Pieces.LineCollision line, float time, ref Pieces piece, ref float ax, ref float ay, Pieces.PieceInfo info)
        {
                // Amount taken off the speed component along the contact normal on each solid hit
                // before reflection; the sliding component is not touched by it.
                float coefficient_of_friction = 2.5f;

                float offset;
                // Working radius for this segment only; mBallRadius itself is never changed here.
                float myBallRadius = mBallRadius;
                // Starts as true, meaning not solid; the type switch below sets it to false in the
                // cases where the segment should block this ball.
                bool collide = true;

                // Big walls reach 30 percent further, so they catch the ball sooner than an
                // ordinary wall; a radius of 0.5 becomes 0.65 for this segment.
                if (info.mCollisionType == Pieces.CollisionType.BigWall)
                {
                    myBallRadius *= 1.3f;
                }

                // dist and dist2 are the ball's offsets from each endpoint; they are projected
                // into the ball's local frame further down.
                Vector3 dist = mPlayerPosition - line.mPos;
                Vector3 dist2 = mPlayerPosition - line.mPos2;
                Vector3 dirVec = line.mPos - line.mPos2;
                float len = dirVec.Length();
                // Broad-phase range of segment length plus ball diameter. If any point of the
                // segment touches the ball, both endpoints lie within length plus radius of it, so
                // this bound never drops a real contact. It is squared to compare with
                // LengthSquared without a square root: length 2 and radius 0.5 give 3, squared to
                // 9.
                float maxLen = len + myBallRadius * 2;
                maxLen *= maxLen;

                // Skips segments whose first endpoint points away from the ball's position; for
                // unit-length vectors a dot product above 0.5 means the angle between them is
                // under 60 degrees.
                if (Vector3.Dot(mPlayerPosition, line.mPos) > (0.5))
                {
                    if (dist.LengthSquared() < maxLen || dist2.LengthSquared() < maxLen)
                    {
                        // Decides solidity from the collision type and the ball height mBallZ
                        // relative to mFloorPosition. Types not listed keep collide true and are
                        // handled only as triggers further down.
                        switch (info.mCollisionType)
                        {
                            case Pieces.CollisionType.Wall:
                            case Pieces.CollisionType.Door:
                            case Pieces.CollisionType.Wall_Moving:
                            case Pieces.CollisionType.Bouncer:
                                // Walls, doors, moving walls and bouncers block the ball unless it
                                // has dropped more than one radius below the floor position, where
                                // it passes beneath them.
                                collide = false;
                                if (mBallZ < -mBallRadius + mFloorPosition)
                                {
                                    collide = true;
                                }
                                break;
                            case Pieces.CollisionType.HoleArea:
                                // A hole's own segments turn solid once the ball has sunk more
                                // than one radius below the floor, holding a fallen ball inside;
                                // other hole-area piece types stay non-solid at any height.
                                if (info.mType == Pieces.PieceType.Hole && mBallZ < -mBallRadius + mFloorPosition)
                                {
                                    collide = false;
                                }
                                break;
                            case Pieces.CollisionType.FloorOverHoleArea:
                                // The reverse of a wall: this segment is only a trigger while the
                                // ball is on top, and becomes solid once the ball has dropped more
                                // than one radius below the floor.
                                if (mBallZ < -mBallRadius + mFloorPosition)
                                {
                                    collide = false;
                                }
                                break;
                            // Step edges block while the ball is lower than one, two or three
                            // board ball radii for Step1 to Step3, compared with mBallZ directly;
                            // above that height the ball rolls over them.
                            case Pieces.CollisionType.Step1:
                                if (mBallZ < mBoard.mBallRadius * 1)
                                {
                                    collide = false;
                                }
                                break;
                            case Pieces.CollisionType.Step2:
                                if (mBallZ < mBoard.mBallRadius * 2)
                                {
                                    collide = false;
                                }
                                break;
                            case Pieces.CollisionType.Step3:
                                if (mBallZ < mBoard.mBallRadius * 3)
                                {
                                    collide = false;
                                }
                                break;
                            case Pieces.CollisionType.BigWall:
                            // Same height rule as ordinary walls, with the wider reach set above
                            // for BigWall.
                            case Pieces.CollisionType.EnemyNoJumpCollide:
                                collide = false;
                                if (mBallZ < -mBallRadius + mFloorPosition)
                                {
                                    collide = true;
                                }
                                break;
                            // PlayerOnly segments block only the player ball, and EnemyOnly
                            // segments block only non-player balls.
                            case Pieces.CollisionType.PlayerOnly:
                                if (mIsPlayer)
                                {
                                    collide = false;
                                }
                                break;
                            case Pieces.CollisionType.EnemyOnly:
                                if (!mIsPlayer)
                                {
                                    collide = false;
                                }
                                break;
                            // Slow-down and reverse take effect as soon as the ball is in
                            // broad-phase range, before the exact distance test below, and for any
                            // ball, not only the player. The piece status is capped at 0.25, so
                            // this only ever lowers it.
                            case Pieces.CollisionType.SlowDownPlayer:
                                {
                                    mSlowdown = true;
                                    mSlowdownEffectTimer = 5.0f;
                                    piece.mPieceStatus = Math.Min(piece.mPieceStatus, .25f);
                                }
                                break;
                            case Pieces.CollisionType.ReversePlayer:
                                {
                                    mReversed = true;
                                    mReversedEffectTimer = 8.0f;
                                    piece.mPieceStatus = Math.Min(piece.mPieceStatus, .25f);
                                }
                                break;
                        }

                        // Builds a 2D frame from the ball's heading and up vector; all the contact
                        // math below works in this plane and maps results back through the same
                        // two axes.
                        Vector3 normDir = mPlayerRotation;
                        Vector3 normUp = GetUpVector();
                        normDir.Normalize();
                        normUp.Normalize();

                        // Both endpoints expressed in that frame as ball minus endpoint, so the
                        // origin of this plane corresponds to the ball lying exactly on the line.
                        Vector2 p1 = new Vector2(Vector3.Dot(dist, normDir), Vector3.Dot(dist, normUp));
                        Vector2 p2 = new Vector2(Vector3.Dot(dist2, normDir), Vector3.Dot(dist2, normUp));

                        offset = 0;
                        // GetClosestPoint gives the point of segment p1-p2 nearest the origin and
                        // sets offset. The code then uses offset as the fraction from mPos toward
                        // mPos2, and treats exactly 0 or 1 as an endpoint contact.
                        Vector2 intersection = GetClosestPoint(p1, p2, new Vector2(0, 0), ref offset);
                        // conv is the negated closest point, so normConv is the unit direction
                        // from that point to the plane's origin. It serves as the contact normal
                        // for pushing out, reflecting, and the step and hole records.
                        Vector2 conv = new Vector2(0,0) - intersection;
                        Vector2 normConv = conv;
                        normConv.Normalize();

                        // Rebuilds the contact in world space from offset, so dist3 is the true 3D
                        // distance while the projected values only supply direction; offset 0.25
                        // gives the point a quarter of the way from mPos to mPos2.
                        Vector3 worldIntersection = line.mPos + (line.mPos2 - line.mPos) * offset;
                        float dist3 = (mPlayerPosition - worldIntersection).Length();

                        // Narrow-phase test: only a segment within the (possibly enlarged) radius
                        // produces any response below.
                        if (dist3 <= myBallRadius)
                        {
                            {

                                // Endpoint and interior contacts on solid segments are ranked
                                // through two flags kept across calls. Once an interior contact
                                // has been seen, a later endpoint contact returns at once,
                                // skipping the callback, records and bounce for that segment. This
                                // stops a corner from overriding a flat wall.
                                if (offset == 0 || offset == 1)
                                {
                                    if (collide == false)
                                    {
                                        if (mNonEdgeDetectFound == true)
                                        {
                                            return;
                                        }
                                        else
                                        {
                                            mEdgeDetectFound = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (collide == false)
                                    {
                                        // An interior contact that arrives after only endpoint
                                        // contacts restores the backed-up position and velocity.
                                        // The interior hit is then resolved from that state
                                        // instead of from one already moved by corner responses.
                                        if (mEdgeDetectFound == true && mNonEdgeDetectFound == false)
                                        {
                                            mPlayerPosition = mPlayerPosBack;
                                            NaNCheck(kNumCollisionStores);
                                            mBallVX = mXVelBack;
                                            mBallVY = mYVelBack;
                                        }

                                        mNonEdgeDetectFound = true;
                                    }
                                }
                                // Surface velocity of a rotating or moving piece in the 2D frame;
                                // it stays zero for non-solid segments, so the removal at the end
                                // changes nothing for them.
                                float rotVX = 0;
                                float rotVY = 0;

                                // For a rotating piece, the surface velocity at the ball is added
                                // to the ball's velocity so the bounce is computed against the
                                // moving surface; it is taken back out at the end of this contact.
                                if (mRotateCollision == true && collide == false)
                                {
                                    Vector3 vec = mPlayerPosition - mRotateCenterPoint;
                                    // The 2 and Pi over TwoPi cancel, leaving mBallDivisor times
                                    // mRotateSpeed times the distance from the rotation centre; a
                                    // distance of 0.2 with speed 3 and divisor 1 gives 0.6.
                                    float dist2Center = mBallDivisor * mRotateSpeed * (2f * vec.Length() * MathHelper.Pi) / MathHelper.TwoPi;
                                    vec.Normalize();
                                    // Crossing the unit radial direction with the position gives a
                                    // direction at right angles to both, which is then scaled and
                                    // projected onto the heading and up axes.
                                    vec = Vector3.Cross(vec, mPlayerPosition);

                                    rotVX = -Vector3.Dot(mPlayerRotation, vec) * dist2Center;
                                    rotVY = -Vector3.Dot(GetUpVector(), vec) * dist2Center;

                                    mBallVX += rotVX;
                                    mBallVY += rotVY;
                                }
                                // ProcessPieceCollision sets mMovingWallCollision for push-puzzle
                                // blocks; their velocity is projected into the ball's frame and
                                // added the same way as the rotation velocity.
                                if (mMovingWallCollision == true && collide == false)
                                {
                                    rotVX = Vector3.Dot(mPlayerRotation, mWallVelocity);
                                    rotVY = Vector3.Dot(GetUpVector(), mWallVelocity);

                                    mBallVX += rotVX;
                                    mBallVY += rotVY;
                                }

                                // Unit travel direction used to test whether the ball is heading
                                // into the surface. With zero velocity this is zero over zero,
                                // normX and normY become NaN, and the intersect < 0 test below is
                                // false, so a still ball gets no push-out or bounce.
                                float len2 = (float)Math.Sqrt(mBallVX * mBallVX + mBallVY * mBallVY);
                                float normX = mBallVX / len2;
                                float normY = mBallVY / len2;

                                float intersect;

                                {
                                    float intersectX = normConv.X;
                                    float intersectY = normConv.Y;

                                    // Cosine between the travel direction and normConv; its sign
                                    // decides below whether the solid response runs.
                                    intersect = normX * intersectX + normY * intersectY;
                                }
                                // Written for every contact within the radius, solid or not, so
                                // the last segment touched in a pass sets these values.
                                mSurfaceXNorm = normConv.X;
                                mSurfaceYNorm = normConv.Y;

                                // Extra push returned by the piece callback. It stays 0 when no
                                // callback runs, and is later added along normConv and used as a
                                // sound trigger.
                                float value = 0;

                                if (piece != null)
                                {
                                    // Pieces are notified only while the ball is no more than 2.5
                                    // board ball radii below the floor. The speed passed is the
                                    // absolute velocity component along normConv.
                                    if (mBallZ >= mFloorPosition - (mBoard.mBallRadius) * 2.5f)
                                    {
                                        float speed = (mBallVX * normConv.X + mBallVY * normConv.Y);
                                        piece.PieceCollisionCallback(this, time, Math.Abs(speed), out value, info.mCollisionType);
                                    }
                                }

                                // For step contacts only the nearest one in a pass is kept: a
                                // closer hit replaces the stored distance and normal, solid or
                                // not.
                                if (info.mCollisionType == Pieces.CollisionType.Step1 ||
                                    info.mCollisionType == Pieces.CollisionType.Step2 ||
                                    info.mCollisionType == Pieces.CollisionType.Step3)
                                {
                                    if (dist3 < mStepCollisionRadius)
                                    {
                                        mStepCollisionRadius = dist3;
                                        mStepCollisionVector = normConv;

                                        // Height only rises. A Step2 hit at 0.3 followed by a
                                        // nearer Step1 hit at 0.2 leaves radius 0.2 and Step1's
                                        // normal, but height stays 2.
                                        switch (info.mCollisionType)
                                        {
                                            case Pieces.CollisionType.Step1:
                                                mStepCollisionHeight = Math.Max(mStepCollisionHeight, ( 1));
                                                break;
                                            case Pieces.CollisionType.Step2:
                                                mStepCollisionHeight = Math.Max(mStepCollisionHeight, ( 2));
                                                break;
                                            case Pieces.CollisionType.Step3:
                                                mStepCollisionHeight = Math.Max(mStepCollisionHeight, ( 3));
                                                break;
                                        }
                                    }
                                }

                                // Non-solid branch for triggers and pass-through areas. Nothing
                                // here moves the ball; it only sets state on the ball, the board
                                // or the game.
                                if (collide == true)
                                {
                                    // Holes keep their nearest contact in mHoleCollisionRadius and
                                    // mHoleCollisionVector, the same way steps do above.
                                    if (info.mType == Pieces.PieceType.Hole || info.mCollisionType == Pieces.CollisionType.FloorOverHoleArea)
                                    {
                                        mInvalidateSnowParticles = true;

                                        if (dist3 < mHoleCollisionRadius)
                                        {
                                            mHoleCollisionRadius = dist3;
                                            mHoleCollisionVector = normConv;
                                        }
                                    }

                                    // Boost pads fire only while the ball is at most half a board
                                    // ball radius above the floor. The boost direction is the
                                    // cross product of the piece's rotation and position,
                                    // projected onto the ball's up and heading axes, with a fixed
                                    // amount of 120.
                                    if (info.mCollisionType == Pieces.CollisionType.SpeedUpTrigger && mBallZ <= mFloorPosition + mBoard.mBallRadius * 0.5f)
                                    {
                                        mSpeedUpActivated = true;
                                        Vector3 normal = Vector3.Cross(piece.mRot, piece.mPos);
                                        mSpeedUpYVel = Vector3.Dot(normal, GetUpVector());
                                        mSpeedUpXVel = Vector3.Dot(normal, mPlayerRotation);
                                        mSpeedUpAmount = 120;
                                    }

                                    // BoostStop cancels any active boost and its amount.
                                    if (info.mCollisionType == Pieces.CollisionType.BoostStop)
                                    {
                                        mSpeedUpActivated = false;
                                        mSpeedUpAmount = 0;
                                    }

                                    // Everything in this block applies to the player ball only.
                                    // Like the piece callback, it requires the ball to be no more
                                    // than 2.5 board ball radii below the floor.
                                    if (mIsPlayer)
                                    {
                                        if (mBallZ >= mFloorPosition - (mBoard.mBallRadius) * 2.5f)
                                        {
                                            // Most trigger types forward the piece type and player
                                            // number to board methods, so the specific effect of
                                            // each piece type is chosen there rather than here.
                                            switch (info.mCollisionType)
                                            {
                                                case Pieces.CollisionType.SpawnTriggerArea:
                                                    mBoard.ActivateObjectSpawn(info.mType);
                                                    break;
                                                case Pieces.CollisionType.BossTrigger:
                                                    mBoard.ActivateBossTrigger(info.mType, mPlayerNo);
                                                    break;
                                                case Pieces.CollisionType.SlipperyArea:
                                                    mInvalidateSnowParticles = true;
                                                    break;
                                                case Pieces.CollisionType.SnowTrailStatus:
                                                    switch (info.mType)
                                                    {
                                                        case Pieces.PieceType.SnowTrailDisable:
                                                            mSnowTrailEnabled = false;
                                                            break;
                                                        case Pieces.PieceType.SnowTrailEnable:
                                                            mSnowTrailEnabled = true;
                                                            break;
                                                    }
                                                    break;
                                                case Pieces.CollisionType.FadeFloors:
                                                    {
                                                        // Fade-out target shared by every FloorFadeOut set;
                                                        // fade-in sets the target back to 1. The first index
                                                        // of mFloorFadeTarget is the zero-based floor set
                                                        // and the second is the player.
                                                        float floorTransparency = .15f;
                                                        switch (info.mType)
                                                        {
                                                            case Pieces.PieceType.FloorFadeInSet1:
                                                                mBoard.mFloorFadeTarget[0, mPlayerNo] = 1;
                                                                break;
                                                            case Pieces.PieceType.FloorFadeOutSet1:
                                                                mBoard.mFloorFadeTarget[0, mPlayerNo] = floorTransparency;
                                                                break;
                                                            case Pieces.PieceType.FloorFadeInSet2:
                                                                mBoard.mFloorFadeTarget[1, mPlayerNo] = 1;
                                                                break;
                                                            case Pieces.PieceType.FloorFadeOutSet2:
                                                                mBoard.mFloorFadeTarget[1, mPlayerNo] = floorTransparency;
                                                                break;
                                                            case Pieces.PieceType.FloorFadeInSet3:
                                                                mBoard.mFloorFadeTarget[2, mPlayerNo] = 1;
                                                                break;
                                                            case Pieces.PieceType.FloorFadeOutSet3:
                                                                mBoard.mFloorFadeTarget[2, mPlayerNo] = floorTransparency;
                                                                break;
                                                            case Pieces.PieceType.FloorFadeInSet4:
                                                                mBoard.mFloorFadeTarget[3, mPlayerNo] = 1;
                                                                break;
                                                            case Pieces.PieceType.FloorFadeOutSet4:
                                                                mBoard.mFloorFadeTarget[3, mPlayerNo] = floorTransparency;
                                                                break;
                                                            case Pieces.PieceType.FloorFadeInSet5:
                                                                mBoard.mFloorFadeTarget[4, mPlayerNo] = 1;
                                                                break;
                                                            case Pieces.PieceType.FloorFadeOutSet5:
                                                                mBoard.mFloorFadeTarget[4, mPlayerNo] = floorTransparency;
                                                                break;
                                                        }
                                                    }
                                                    break;
                                                case Pieces.CollisionType.CameraClip:
                                                    {
                                                        // Each clip piece type maps to one clip setting,
                                                        // stored for this player only.
                                                        switch (info.mType)
                                                        {
                                                            case Pieces.PieceType.CamClipNear:
                                                                mBoard.mCameraClipValues[mPlayerNo] = GameBoard.CameraClipValues.Near;
                                                                break;
                                                            case Pieces.PieceType.CamClipFar:
                                                                mBoard.mCameraClipValues[mPlayerNo] = GameBoard.CameraClipValues.Far;
                                                                break;
                                                            case Pieces.PieceType.CamClipNormal:
                                                                mBoard.mCameraClipValues[mPlayerNo] = GameBoard.CameraClipValues.Normal;
                                                                break;
                                                            case Pieces.PieceType.CamClipSomewhatNear:
                                                                mBoard.mCameraClipValues[mPlayerNo] = GameBoard.CameraClipValues.SomewhatNear;
                                                                break;
                                                            case Pieces.PieceType.CamClipVeryNear:
                                                                mBoard.mCameraClipValues[mPlayerNo] = GameBoard.CameraClipValues.VeryNear;
                                                                break;
                                                        }

                                                    }
                                                    break;
                                                case Pieces.CollisionType.PlayNIS:
                                                    mBoard.StartPlayingNIS(mPlayerPosition);
                                                    break;
                                                case Pieces.CollisionType.Dialog:
                                                    // The dialog index depends on the dialog piece types
                                                    // being declared in a contiguous order starting at
                                                    // Dialog1.
                                                    mBoard.StartPlayingDialog(info.mType - Pieces.PieceType.Dialog1);
                                                    break;
                                                case Pieces.CollisionType.TriggerParticles:
                                                    {
                                                        // Fire objects within 15 board ball radii are lit.
                                                        // The radius is squared to match LengthSquared, so a
                                                        // board ball radius of 0.02 gives 0.3 and then 0.09.
                                                        float radius = (mBoard.mBallRadius) * 15;
                                                        radius *= radius;

                                                        foreach (Pieces obj in mBoard.mArbitraryObjects)
                                                        {
                                                            if (obj.mPieceType == Pieces.PieceType.Particle_Fire)
                                                            {
                                                                Vector3 vec = mPlayerPosition - obj.mPos;
                                                                // Status 0 marks an unlit fire. Setting it to 1
                                                                // after the explosion means each fire triggers only
                                                                // once while its status stays at 1.
                                                                if (vec.LengthSquared() < radius && obj.mPieceStatus == 0)
                                                                {
                                                                    // The explosion is placed at the object's position
                                                                    // lengthened by 1 plus its ray-cast height over the
                                                                    // board scale.
                                                                    mBoard.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Torch_Explosion, obj.mPos * (1 + obj.mRayCastHeight / mBoard.mScale), obj.mRot, mBoard.mBallRadius, mBoard.mCenterPos, mBoard.mScale, 0, null, mBoard.mLevelNo, mBoard.mLevelInfo.mInverted);

                                                                    obj.PlaySound( AudioManager.SoundName.FireBlast);
                                                                    obj.mPieceStatus = 1.0f;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;
                                                case Pieces.CollisionType.FallReturnArea:
                                                    SetReturnArea();
                                                    break;
                                                case Pieces.CollisionType.SpawnSmallBallDisable:
                                                    // The spawn flags below are per player, indexed by
                                                    // mPlayerNo like the other board arrays in this
                                                    // switch.
                                                    mBoard.mSmallBallSpawn[mPlayerNo] = false;
                                                    break;
                                                case Pieces.CollisionType.SpawnSmallBallEnable:
                                                    mBoard.mSmallBallSpawn[mPlayerNo] = true;
                                                    break;
                                                case Pieces.CollisionType.SpawnLargeBallDisable:
                                                    mBoard.mLargeBallSpawn[mPlayerNo] = false;
                                                    break;
                                                case Pieces.CollisionType.SpawnLargeBallEnable:
                                                    mBoard.mLargeBallSpawn[mPlayerNo] = true;
                                                    break;
                                                case Pieces.CollisionType.SpawnFlameDisable:
                                                    mBoard.mFlameSpawn[mPlayerNo] = false;
                                                    break;
                                                case Pieces.CollisionType.SpawnFlameEnable:
                                                    mBoard.mFlameSpawn[mPlayerNo] = true;
                                                    break;
                                                case Pieces.CollisionType.SquishCheck:
                                                    {
                                                        switch (info.mType)
                                                        {
                                                            // SquishCheckStart and SquishCheckEnd bracket a
                                                            // region in which mEnableWallSquish is on.
                                                            case Pieces.PieceType.SquishCheckStart:
                                                                mEnableWallSquish = true;
                                                                break;
                                                            case Pieces.PieceType.SquishCheckEnd:
                                                                mEnableWallSquish = false;
                                                                break;
                                                        }
                                                    }
                                                    break;
                                                // Camera pieces change only this player's camera
                                                // state on the board.
                                                case Pieces.CollisionType.CameraSetPosition:
                                                    mBoard.SetCameraPosition(mPlayerNo, info.mType, mPlayerPosition);
                                                    break;
                                                case Pieces.CollisionType.CameraSetRotation:
                                                    mBoard.SetCameraRotation(mPlayerNo);
                                                    break;
                                                case Pieces.CollisionType.CameraRevert:
                                                    mBoard.SetCameraRevert(mPlayerNo);
                                                    break;
                                                case Pieces.CollisionType.CameraNextIgnore:
                                                    mBoard.SetCameraIgnoreState(mPlayerNo, true);
                                                    break;
                                                case Pieces.CollisionType.CameraNextSet:
                                                    mBoard.SetCameraIgnoreState(mPlayerNo, false);
                                                    break;
                                                case Pieces.CollisionType.ArrowHUDDisable:
                                                    mBoard.ArrowIndicatorDisable(mPlayerNo);
                                                    break;
                                                case Pieces.CollisionType.ArrowHUDEnable:
                                                    mBoard.ArrowIndicatorEnable(mPlayerNo);
                                                    break;
                                                // Each Disappear and Appear pair sets and clears one
                                                // per-player visibility flag; the two objects are
                                                // tracked independently.
                                                case Pieces.CollisionType.Object1Disappear:
                                                    {
                                                        mBoard.mModel1Disappear[mPlayerNo] = true;
                                                    }
                                                    break;
                                                case Pieces.CollisionType.Object1Appear:
                                                    {
                                                        mBoard.mModel1Disappear[mPlayerNo] = false;
                                                    }
                                                    break;
                                                case Pieces.CollisionType.Object2Disappear:
                                                    {
                                                        mBoard.mModel2Disappear[mPlayerNo] = true;
                                                    }
                                                    break;
                                                case Pieces.CollisionType.Object2Appear:
                                                    {
                                                        mBoard.mModel2Disappear[mPlayerNo] = false;
                                                    }
                                                    break;
                                                case Pieces.CollisionType.ActivateRotation:
                                                    {
                                                        // mActivateRotation is a single board-wide flag,
                                                        // unlike the per-player arrays around it.
                                                        mBoard.mActivateRotation = true;
                                                    }
                                                    break;
                                                case Pieces.CollisionType.CritterNext:
                                                    {
                                                        mBoard.SetCritterPoint(mPlayerPosition);
                                                    }
                                                    break;
                                                case Pieces.CollisionType.MusicIntensity:
                                                    {
                                                        switch (info.mType)
                                                        {
                                                            // Each music trigger piece type sets this player's
                                                            // music intensity to a fixed level.
                                                            case Pieces.PieceType.MusicIntTrigger10:
                                                                mBoard.mGame.mMusicIntensities[mPlayerNo] = 10;
                                                                break;
                                                            case Pieces.PieceType.MusicIntTrigger30:
                                                                mBoard.mGame.mMusicIntensities[mPlayerNo] = kNumCritterPosHistory;
                                                                break;
                                                            case Pieces.PieceType.MusicIntTrigger60:
                                                                mBoard.mGame.mMusicIntensities[mPlayerNo] = 60;
                                                                break;
                                                            case Pieces.PieceType.MusicIntTrigger50:
                                                                mBoard.mGame.mMusicIntensities[mPlayerNo] = 50;
                                                                break;
                                                            case Pieces.PieceType.MusicIntTrigger70:
                                                                mBoard.mGame.mMusicIntensities[mPlayerNo] = 70;
                                                                break;
                                                            case Pieces.PieceType.MusicIntTrigger90:
                                                                mBoard.mGame.mMusicIntensities[mPlayerNo] = 90;
                                                                break;
                                                        }
                                                    }
                                                    break;
                                                case Pieces.CollisionType.TriggerCheckpoint:
                                                    {
                                                        // Finds the nearest checkpoint piece and triggers it
                                                        // as if the ball had hit it, with zero speed; a
                                                        // checkpoint with an empty segment list is skipped.
                                                        Pieces checkpoint = mBoard.FindClosestPiece(mPlayerPosition, Pieces.PieceType.CheckPoint, Pieces.PieceType.CheckPoint);
                                                        if (checkpoint.mLineCollisions.Count > 0)
                                                        {
                                                            checkpoint.PieceCollisionCallback(this, time, 0, out value, Pieces.CollisionType.CheckPoint);
                                                        }
                                                    }
                                                    break;
                                                case Pieces.CollisionType.CritterHelp:
                                                    {
                                                        // Any CritterHelp piece type other than
                                                        // CritterHelpStart ends the floor help.
                                                        if (info.mType == Pieces.PieceType.CritterHelpStart)
                                                        {
                                                            StartCritterFloorHelp();
                                                        }
                                                        else
                                                        {
                                                            EndCritterFloorHelp();
                                                        }

                                                    }
                                                    break;
                                                case Pieces.CollisionType.EnviroFX:
                                                    {
                                                        mBoard.SetEnviroEffect(mPlayerNo, info.mType);
                                                    }
                                                    break;
                                                case Pieces.CollisionType.TriggerTutorial:
                                                    {

                                                        mBoard.TriggerTutorialDialog(mPlayerPosition, mPlayerNo, info.mType);
                                                    }
                                                    break;
                                                // Only sets a flag on the ball; this method never
                                                // clears it.
                                                case Pieces.CollisionType.DoorOpen:
                                                    {
                                                        mDoorOpenCollisionLine = true;
                                                    }
                                                    break;
                                                case Pieces.CollisionType.FinishLine:
                                                    {
                                                        mBoard.TriggerFinishLine(info.mType, mPlayerNo);
                                                    }
                                                    break;
                                                case Pieces.CollisionType.ItemDisable:
                                                    {
                                                        // Cancels a ticking bomb: its timer sound is stopped
                                                        // if one exists, mPlayerHurt is cleared and the ball
                                                        // returns to the Normal state.
                                                        if (mState == BallState.BombTicker)
                                                        {
                                                            if (mBombTimerCue != null)
                                                            {
                                                                mBoard.mGame.mAudioManager.Stop(mBombTimerCue, false);
                                                            }
                                                            mPlayerHurt = 0;
                                                            mState = BallState.Normal;
                                                        }
                                                        // A fire item held at this point is sent to the
                                                        // nearest magnet piece. The interpolation restarts
                                                        // at 0 and the destination is 5 percent further out
                                                        // along the magnet's position vector; with no magnet
                                                        // the destination is the zero vector.
                                                        if (mFireEnabled)
                                                        {
                                                            mFireMagnet = true;

                                                            Pieces magnet = mBoard.FindClosestPiece(mPlayerPosition, Pieces.PieceType.Magnet, Pieces.PieceType.Magnet);
                                                            if (magnet != null)
                                                            {
                                                                magnet.PlaySound(AudioManager.SoundName.GunDrop);
                                                            }
                                                            mFireMagnetPiece = magnet;
                                                            if (magnet != null)
                                                            {
                                                                mFireMagnetInterpolate = 0;
                                                                mFireMagnetDest = magnet.mPos * 1.05f;
                                                            }
                                                            else
                                                            {
                                                                mFireMagnetInterpolate = 0;
                                                                mFireMagnetDest = Vector3.Zero;
                                                            }
                                                        }

                                                        // These reset on every ItemDisable hit, whether or
                                                        // not a bomb or fire item was held.
                                                        mFireEnabled = false;
                                                        mPressFireButton = false;
                                                        mBallGrowTimer = 0;
                                                    }
                                                    break;
                                                case Pieces.CollisionType.CameraZoom:
                                                    mBoard.SetCameraZoom(info.mType, mPlayerNo);
                                                    break;
                                            }
                                            // Because && binds tighter than ||, Enemy hurts only
                                            // while the ball is at most half its radius above the
                                            // floor, while EnemyNoJump hurts at any height. Damage
                                            // is skipped whenever mBallRadius is not below
                                            // mOriginalBallRadius times kPlayerHurtTime.
                                            if (info.mCollisionType == Pieces.CollisionType.Enemy && mBallZ <= mFloorPosition + mBallRadius * .5f ||
                                                info.mCollisionType == Pieces.CollisionType.EnemyNoJump )
                                            {
                                                if (mBallRadius < mOriginalBallRadius * kPlayerHurtTime)
                                                {
                                                    HurtPlayer(2, info.mType);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Solid branch. EnemyNoJumpCollide hurts the player under the
                                    // same radius rule as above. Touching a door stores its
                                    // zero-based index counted from Door1, which relies on the
                                    // door piece types being declared in order.
                                    if (mIsPlayer)
                                    {
                                        if (mBallZ >= mFloorPosition - (mBoard.mBallRadius) * 2.5f)
                                        {
                                            if (info.mCollisionType == Pieces.CollisionType.EnemyNoJumpCollide)
                                            {
                                                if (mBallRadius < mOriginalBallRadius * kPlayerHurtTime)
                                                {
                                                    HurtPlayer(2, info.mType);
                                                }
                                            }
                                            if (info.mCollisionType == Pieces.CollisionType.Door)
                                            {
                                                mBoard.mDoorTouched = (int)info.mType - (int)Pieces.PieceType.Door1;
                                            }
                                        }
                                    }

                                    // Nearest solid contact distance seen so far across calls.
                                    mMinCollisionRadius = Math.Min(mMinCollisionRadius, dist3);

                                    // The push-out and bounce run only when intersect is negative.
                                    // Other solid contacts still update the flags and minimum
                                    // distance above but leave position and velocity alone.
                                    if (intersect < 0)
                                    {
                                        // Target position: the contact point moved one radius back
                                        // against normConv along the heading and up axes, then
                                        // normalized to unit length.
                                        Vector3 posCollision = worldIntersection - normConv.X * mPlayerRotation * myBallRadius - normConv.Y * GetUpVector() * myBallRadius;
                                        NaNCheck(21);
                                        posCollision.Normalize();

                                        Vector3 diff = posCollision - mPlayerPosition;
                                        float myMaxDiff = .1f;

                                        // Limits each correction to a tenth of the radius so the
                                        // ball moves out gradually; with radius 0.05 the step is
                                        // at most 0.005. Moving walls and push-puzzle blocks skip
                                        // the limit so they can shove the ball the full distance
                                        // at once. Squared lengths are compared to avoid a square
                                        // root.
                                        if (diff.LengthSquared() > myBallRadius * myMaxDiff * (myBallRadius * myMaxDiff) && info.mCollisionType != Pieces.CollisionType.Wall_Moving && info.mType != Pieces.PieceType.PushPuzzleBlock)
                                        {
                                            diff.Normalize();
                                            diff *= myBallRadius * myMaxDiff;
                                        }

                                        mPlayerPosition += diff;
                                        NaNCheck(22);

                                        // Push-puzzle block contacts set mWallTouched to 0.5.
                                        if (mMovingWallCollision == true)
                                        {
                                            mWallTouched = .5f;
                                        }
                                        // mCurCollisionType selects which record this solid hit
                                        // updates. 0 sets the wall flag and 2 sets the
                                        // moving-object flag. 1 counts push-puzzle block contacts.
                                        switch (mCurCollisionType)
                                        {
                                            case 0:
                                                mWallCollision = true;
                                                break;
                                            case 1:
                                                // Counting only when mCurPieceNo differs from
                                                // mLastPieceNo keeps several segments of one block,
                                                // hit in a row, from being counted more than once.
                                                if (mCurPieceNo != mLastPieceNo)
                                                {
                                                    mLastPieceNo = mCurPieceNo;
                                                    if (piece.mPieceType == Pieces.PieceType.PushPuzzleBlock)
                                                    {
                                                        mNumPieceCollision++;
                                                    }
                                                }
                                                break;
                                            case 2:
                                                mMovingCollision = true;
                                                break;
                                        }

                                        // Splits velocity into the part along normConv (dot) and
                                        // the remainder (vrX, vrY), which is kept unchanged as the
                                        // sliding part.
                                        float dot = mBallVX * normConv.X + mBallVY * normConv.Y;
                                        float vrX = mBallVX - dot * normConv.X;
                                        float vrY = mBallVY - dot * normConv.Y;
                                        float reflectionVal = .3f;

                                        float coef = coefficient_of_friction;
                                        // Impact strength ignores the first 0.75 of normal speed,
                                        // so gentle touches make no sound or rumble.
                                        float intensity = Math.Abs(dot);
                                        intensity = Math.Max(intensity - .75f, 0);

                                        Vector2 ballDir = new Vector2(mBallVX, mBallVY);
                                        ballDir.Normalize();
                                        Vector2 surf = new Vector2(normConv.X, normConv.Y);
                                        // dot2 near 1 in magnitude means a head-on hit; 0.85
                                        // corresponds to about 32 degrees from the normal.
                                        float dot2 = Vector2.Dot(ballDir, surf);

                                        // Sound and rumble need either a strong, near head-on hit
                                        // or a callback push above 10.
                                        if ((intensity > 5 && Math.Abs(dot2) > .85f) || value > 10)
                                        {
                                            // Maps strength into a 0 to 1000 range. A normal speed
                                            // of 10 gives 9.25 above, then (9.25 - 0.27) * 47.25,
                                            // about 424, and later a rumble of about 0.42.
                                            intensity = (intensity - .270f) * 47.25f;
                                            intensity = Math.Min(1000f, intensity);
                                            intensity = Math.Max(0, intensity);
                                            if (mIsPlayer)
                                            {
                                                // Default impact sound for the player, overridden by
                                                // piece type below. special marks cases that already
                                                // played their own sound or should stay silent.
                                                AudioManager.SoundName cue = AudioManager.SoundName.Impact_Grass;
                                                bool special = false;
                                                switch (info.mType)
                                                {
                                                    case Pieces.PieceType.NeonWall_Red:
                                                    case Pieces.PieceType.NeonWall_Green:
                                                    case Pieces.PieceType.NeonWall_Blue:
                                                    case Pieces.PieceType.NeonWall_Purple:
                                                    case Pieces.PieceType.NeonWall_Yellow:
                                                        cue = AudioManager.SoundName.RailImpact;
                                                        break;
                                                    case Pieces.PieceType.PinballBouncer:
                                                        {
                                                            // More than four radii above the floor the bouncer
                                                            // stays silent for the player; lower down it plays a
                                                            // bell here and the bouncer sound in the shared call
                                                            // below.
                                                            if (mBallZ >  mFloorPosition + mBallRadius * 4)
                                                            {
                                                                special = true;
                                                            }
                                                            else
                                                            {
                                                                cue = AudioManager.SoundName.PinballBouncer;
                                                                AudioManager.SoundInstance cue2 = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.PinballBell, mPlayerPosition, mPlayerRotation, mFloorPosition, 0, mBoard, GetAudioDirection());
                                                                mBoard.mGame.mAudioManager.SetIntensity     (cue2, intensity);
                                                                mBoard.mGame.mAudioManager.Play(cue2);
                                                            }
                                                        break;
                                                        }
                                                    case Pieces.PieceType.Enemy_FlameThrower:
                                                    case Pieces.PieceType.Enemy_Shooter:
                                                        {
                                                            // Shooter and flame-thrower enemies play a metal
                                                            // impact with its own parameters instead of the
                                                            // intensity call, so the shared play below is
                                                            // skipped.
                                                            AudioManager.SoundInstance snd = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.MetalBoxImpact, mPlayerPosition, mPlayerRotation, mFloorPosition, 0, mBoard, GetAudioDirection());
                                                            mBoard.mGame.mAudioManager.SetLocal(snd, "Impact Number of Items Hit", 1.0f); 
                                                            mBoard.mGame.mAudioManager.SetLocal(snd, "Intensity", intensity);
                                                            mBoard.mGame.mAudioManager.Play(snd);
                                                            special = true;
                                                            break;
                                                        }
                                                }
                                                if (!special)
                                                {
                                                    AudioManager.SoundInstance cue2 = mBoard.mGame.mAudioManager.SetupSound(cue, mPlayerPosition, mPlayerRotation, mFloorPosition, 0, mBoard, GetAudioDirection());
                                                    mBoard.mGame.mAudioManager.SetIntensity(cue2, intensity);
                                                    mBoard.mGame.mAudioManager.Play(cue2);
                                                }
                                            }
                                            else
                                            {
                                                // Non-player balls make sound only on pinball
                                                // bouncers, playing bell and bouncer without the
                                                // direction argument used for the player; other
                                                // piece types stay silent.
                                                AudioManager.SoundName cue = AudioManager.SoundName.Impact_Grass;
                                                switch (info.mType)
                                                {
                                                    case Pieces.PieceType.PinballBouncer:
                                                        {
                                                            cue = AudioManager.SoundName.PinballBouncer;
                                                            AudioManager.SoundInstance cue2 = mBoard.mGame.mAudioManager.SetupSound(AudioManager.SoundName.PinballBell, mPlayerPosition, mPlayerRotation, mFloorPosition, 0, mBoard);
                                                            mBoard.mGame.mAudioManager.SetIntensity(cue2, intensity);
                                                            mBoard.mGame.mAudioManager.Play(cue2);
                                                            AudioManager.SoundInstance cue3 = mBoard.mGame.mAudioManager.SetupSound(cue, mPlayerPosition, mPlayerRotation, mFloorPosition, 0, mBoard);
                                                            mBoard.mGame.mAudioManager.SetIntensity(cue3, intensity);
                                                            mBoard.mGame.mAudioManager.Play(cue3);
                                                            break;
                                                        }
                                                }
                                                
                                            }
                                            // Rumble is the same intensity scaled to 0 to 1, set
                                            // for player and non-player balls alike.
                                            mBallHitRumble = intensity / 1000f;
                                        }

                                        // The normal speed moves toward zero by coef and stops
                                        // there. With coef 2.5, a dot of -4 becomes -1.5, and a
                                        // dot of -2 becomes 0, leaving only the sliding part.
                                        if (dot > 0)
                                        {
                                            dot = Math.Max(0, dot - coef);
                                        }
                                        else if (dot < 0)
                                        {
                                            dot = Math.Min(0, dot + coef);
                                        }
                                        // Reflects the damped normal part and adds back the
                                        // sliding part. On slippery ground 75 percent bounces back
                                        // instead of 30 percent. Continuing the example, -1.5
                                        // becomes 0.45 along normConv off slippery ground.
                                        if (mBallInSlipperySection)
                                        {
                                            mBallVX = (dot * (-normConv.X * .75f) + vrX);
                                            mBallVY = (dot * (-normConv.Y * .75f) + vrY);
                                        }
                                        else
                                        {
                                            mBallVX = (dot * (-normConv.X * reflectionVal) + vrX);
                                            mBallVY = (dot * (-normConv.Y * reflectionVal) + vrY);
                                        }
                                        
                                        // The callback's push is added along normConv after
                                        // reflection, so it applies in full however slowly the
                                        // ball arrived.
                                        mBallVX += value * normConv.X;
                                        mBallVY += value * normConv.Y;

                                        // Speed cap by ball kind: non-player balls use
                                        // maxEnemyVel; the player uses maxPlayerIceVel on slippery
                                        // ground and maxPlayerVel otherwise.
                                        float maxSpeed = maxPlayerVel;

                                        if (!mIsPlayer)
                                        {
                                            maxSpeed = maxEnemyVel;
                                        }
                                        else if( mBallInSlipperySection )
                                        {
                                            maxSpeed = maxPlayerIceVel;
                                        }

                                        float len3 = (float)Math.Sqrt(mBallVX * mBallVX + mBallVY * mBallVY);

                                        // Scales velocity down to the cap while keeping its
                                        // direction: (6, 8) with a cap of 5 becomes (3, 4).
                                        if( len3 >= maxSpeed )
                                        {
                                            mBallVX = mBallVX/len3 * maxSpeed;
                                            mBallVY = mBallVY/len3 * maxSpeed;
                                        }

                                        // Only the first kNumCollisionStores contacts are recorded
                                        // each frame. Any later ones still bounce but are not
                                        // stored.
                                        if (mNumCollisions < kNumCollisionStores)
                                        {
                                            mNumCollsionStores[mNumCollisions].mCollisionPos = worldIntersection;

                                            // The stored dot is the damped normal speed, not the
                                            // incoming one.
                                            mNumCollsionStores[mNumCollisions].mDotProduct = dot;

                                            mNumCollsionStores[mNumCollisions].mReflectionVal = reflectionVal;
                                            mNumCollsionStores[mNumCollisions].mVXRot = 0;
                                            mNumCollsionStores[mNumCollisions].mVYRot = 0;
                                            mNumCollsionStores[mNumCollisions].mVrX = vrX;
                                            mNumCollsionStores[mNumCollisions].mVrY = vrY;
                                            mNumCollsionStores[mNumCollisions].mNormX = normConv.X;
                                            mNumCollsionStores[mNumCollisions].mNormY = normConv.Y;

                                            // Keeps the stored factor in line with the 0.75 used
                                            // for the bounce on slippery ground.
                                            if (mBallInSlipperySection)
                                            {
                                                mNumCollsionStores[mNumCollisions].mReflectionVal = .75f;
                                            }

                                            // Surface velocity is stored only when a rotating or
                                            // moving piece is involved; otherwise the zeros
                                            // written above remain.
                                            if (mRotateCollision || mMovingWallCollision)
                                            {
                                                mNumCollsionStores[mNumCollisions].mVXRot = rotVX;
                                                mNumCollsionStores[mNumCollisions].mVYRot = rotVY;
                                            }

                                            mNumCollisions++;
                                        }
                                    }
                                }

                                // Removes the surface velocity added earlier, so it only shaped
                                // the bounce and is not kept as the ball's own speed. For
                                // non-solid segments rotVX and rotVY are still zero here.
                                if (mRotateCollision || mMovingWallCollision)
                                {
                                    mBallVX -= rotVX;
                                    mBallVY -= rotVY;
                                }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Runs every segment of one piece through ProcessLineCollision, giving each its own
        /// pieceInfo; a piece with no segment list is skipped. For push-puzzle blocks,
        /// mMovingWallCollision and mWallVelocity are set before the segments are processed, so
        /// each bounce includes the block's velocity.
        /// </summary>
        private void ProcessPieceCollision(float time, ref Pieces piece, ref float ax, ref float ay)
        {
            if (piece.mPieceType == Pieces.PieceType.PushPuzzleBlock)
            {
                mMovingWallCollision = true;
                mWallVelocity = piece.mVelocity;
                if (piece.mLineCollisions != null)
                {
                    for (int i = 0; i < piece.mLineCollisions.Count; i++)
                    {
                        Pieces.LineCollision line = piece.mLineCollisions[i];

                        ProcessLineCollision(line, time, ref piece, ref ax, ref ay, line.pieceInfo);
                    }
                }
                // Cleared right after the loop. ProcessLineCollision reads this flag for every
                // segment, and leaving it set would add mWallVelocity to contacts with later
                // pieces.
                mMovingWallCollision = false;
            }
            else
            {
                if (piece.mLineCollisions != null)
                {
                    for (int i = 0; i < piece.mLineCollisions.Count; i++)
                    {
                        Pieces.LineCollision line = piece.mLineCollisions[i];

                        ProcessLineCollision(line, time, ref piece, ref ax, ref ay, line.pieceInfo);
                    }
                }
            }
        }
    }
}
