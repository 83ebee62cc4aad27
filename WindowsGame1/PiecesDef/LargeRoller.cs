/*
 * Runs a station that keeps at most one enemy ball. While no ball exists, it waits until any
 * player's spawn flag is set, counts down the idle time, shows an appear effect and creates the
 * ball at the piece's position. While the ball lives, each Update moves its rolling sound with it
 * and sets the sound's speed parameter from its speed. When the ball dies, it is removed and the
 * idle wait starts again, and the next Update stops the sound. Subclasses change only the sizes,
 * the sound, the wait and the spawn flags through the virtual properties.
 */
using System;
using Microsoft.Xna.Framework;

namespace WindowsGame1.PiecesDef
{
    /// <summary>
    /// Station that keeps one big roller ball alive.
    /// </summary>
    class LargeRoller : Pieces
    {
        /// <summary>
        /// mBallInfo is a field, so assignments to its members change the stored struct itself.
        /// </summary>
        public struct RollerInfo
        {
            public Ball mBall;
            /// <summary>
            /// Seconds left before the next ball. It counts down only while spawning is enabled.
            /// </summary>
            public float mIdleTimeLeft;
            public AudioManager.SoundInstance mRollingAudio;
        };

        public RollerInfo mBallInfo = new RollerInfo();
        /// <summary>
        /// The last value sent to the "Roller Speed" sound parameter; 0 when no sound is playing.
        /// </summary>
        public float mAudioSpeed;

        // The small roller (SmallRoller) differs from this one only in these.
        protected virtual float IdleTime { get { return 2.0f; } }
        protected virtual float StationSize { get { return 3.0f; } }
        protected virtual float BallSize { get { return 2.5f; } }
        protected virtual AudioManager.SoundName RollSound { get { return AudioManager.SoundName.EnemyRoller; } }
        protected virtual bool[] SpawnFlags { get { return mGameBoard.mLargeBallSpawn; } }

        /// <summary>
        /// Starts each play with no ball and a full idle wait; in the editor nothing is set up.
        /// </summary>
        public override void InitCustomPiece(int idx)
        {
            if (mGameBoard.IsInEditor())
                return;

            mBallInfo.mBall = null;
            mBallInfo.mRollingAudio = null;
            mBallInfo.mIdleTimeLeft = IdleTime;
            mAudioSpeed = 0;

            mPieceStatus = 0.0f;
        }

        public override void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx)
        {
            if (mGameBoard.IsInEditor())
            {
                base.DrawPiece(graphics, alpha, playerNo, pieceIdx);

                return;
            }

            // The ball draws itself; the piece is the station it rolls out of.
            mGame.mArtManager.SetAlpha(alpha);
            // Draws the station flattened to half height on Y and StationSize wide on X and Z,
            // placed by the piece's matrix.
            mGame.mArtManager.SetWorld(Matrix.CreateScale(StationSize, 0.5f, StationSize) * mMatrix);
            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
        }

        public override void Update(float time)
        {
            if (mBallInfo.mBall != null)
            {
                // Boosts, fire and crashes destroy a roller (Ball.UpdateBallFire,
                // Ball.UpdateBallToBallCollision); a lost ball is cleared and another one follows.
                if (mBallInfo.mBall.mState == Ball.BallState.Dead)
                {
                    mGameBoard.mBallSystem.RemoveEnemyBall(mBallInfo.mBall);
                    mBallInfo.mBall = null;
                    mBallInfo.mIdleTimeLeft = IdleTime;

                    // Returning here delays the sound stop and the spawn checks until the next
                    // frame, and the reset timer makes the next ball wait a full IdleTime.
                    return;
                }

                if (mBallInfo.mRollingAudio == null)
                {
                    mBallInfo.mRollingAudio = PlaySound(RollSound);
                    mGame.mAudioManager.SetLocal(mBallInfo.mRollingAudio, "Roller Speed", 0.0f);
                    mAudioSpeed = 0;
                }
                else
                {
                    // The sound's world position is the ball's board position scaled by the board
                    // scale and by 1 plus its floor height, then offset by the board centre.
                    mGame.mAudioManager.UpdateSoundPos(mBallInfo.mRollingAudio, mBallInfo.mBall.mPlayerPosition * mGameBoard.mScale * (1 + mBallInfo.mBall.mFloorPosition) + mGameBoard.mCenterPos,
                                                        mBallInfo.mBall.mPlayerRotation, mBallInfo.mBall.mPlayerPosition, mGameBoard);

                    // The same speed to sound mapping as the heavy follower.
                    float rollSpeed = mBallInfo.mBall.mBallVY;

                    // The mapping is continuous at 3. A speed of 2 becomes 4 and then 20; 5
                    // becomes 8 and then 40; a speed of 17 or more reaches the cap of 100. A
                    // negative speed is doubled and then made positive by Abs, so -4 gives 40.
                    if (rollSpeed < 3.0f)
                        rollSpeed *= 2.0f;
                    else
                        rollSpeed = (rollSpeed - 3.0f) + 3.0f + 3.0f;

                    rollSpeed = (float)Math.Min(Math.Abs(rollSpeed * 5.0f), 100);
                    mAudioSpeed = rollSpeed;
                    mGame.mAudioManager.SetLocal(mBallInfo.mRollingAudio, "Roller Speed", rollSpeed);
                }

                // A roller only ever rolls straight on.
                mBallInfo.mBall.mHeldDistance = new Vector2(0, -0.6f);
                mBallInfo.mBall.mEnemyLights = true;
                return;
            }

            if (mBallInfo.mRollingAudio != null)
            {
                mGame.mAudioManager.Stop(mBallInfo.mRollingAudio, false);
                mBallInfo.mRollingAudio = null;
                mAudioSpeed = 0;
            }

            // Rollers come out only while a player is inside the lines that enable them
            // (Ball.ProcessLineCollision).
            bool spawn = false;
            // One player standing in the enabling lines is enough to allow a spawn.
            for (int i = 0; i < mGameBoard.mNumPlayers; i++)
            {
                if (SpawnFlags[i])
                    spawn = true;
            }
            if (!spawn)
                return;

            // The ball appears on the first frame after the timer has dropped to zero or below.
            if (mBallInfo.mIdleTimeLeft > 0)
            {
                mBallInfo.mIdleTimeLeft -= time;

                return;
            }

            CreateParticles(ParticleSystem.ParticleTypes.ObjectAppear, 0.5f, StationSize);

            // The ball's radius is the board's ball radius times BallSize. It starts at the
            // station's position, rotation and floor height.
            mBallInfo.mBall = mGameBoard.mBallSystem.AddEnemyBall(mGameBoard.mBallRadius * BallSize, mPieceType);
            mBallInfo.mBall.mFloorPosition = mHeight;
            mBallInfo.mBall.mFloorClampPosition = mHeight;
            mBallInfo.mBall.mPlayerPosition = mPos;
            mBallInfo.mBall.mPlayerRotation = mRot;
            mBallInfo.mBall.mHeldDistance = new Vector2(0, -0.6f);
        }
    }
}
