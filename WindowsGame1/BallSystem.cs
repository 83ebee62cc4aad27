/*
 * Keeps a list of player and enemy balls and moves them in fixed 0.02-second ticks. It also passes
 * camera, drawing and HUD queries on to single balls, picked by their place in the list.
 * SetupSystem must run first because it creates the list. AddBall and AddEnemyBall append to the
 * list, so a ball's index is the order in which it was added. UpdatePlayerBalls moves the player
 * balls with controller input, while UpdateBalls moves the enemies, refreshes player HUDs and runs
 * collision between every pair of balls. Each of the two update methods keeps its own leftover
 * time between calls.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace WindowsGame1
{
    public class BallSystem
    {
        private float mBallRadius;
        private GameBoard mBoard;
        private List<Ball> mBallList;
        /// <summary>
        /// Time left over from the last UpdatePlayerBalls call, always under one 0.02-second tick,
        /// and added to the next call.
        /// </summary>
        private float mPlayerUpdateTotalTime = 0.0f;
        /// <summary>
        /// Leftover time for UpdateBalls, kept apart from the player clock so the two loops can run
        /// different numbers of ticks.
        /// </summary>
        private float mBallUpdateTotalTime = 0.0f;

        public void SetupSystem(float ballRadius, GameBoard board)
        {
            mBoard = board;
            mBallRadius = ballRadius;
            mBallList = new List<Ball>(32);
        }

        public void AddBall(int playerNo)
        {
            Ball newBall = new Ball();
            mBallList.Add(newBall);
            // SetupBall runs before mPlayerNo is assigned, so any use of the player number inside
            // SetupBall sees the earlier value.
            newBall.SetupBall(this, mBallRadius, mBoard);
            newBall.mPlayerNo = playerNo;
        }

        /// <summary>
        /// Moves the ball inside the plane spanned by its mPlayerRotation vector and the cross
        /// product of its position with that vector. For example, position (0,0,1), rotation
        /// (1,0,0), x=2 and y=3 give a cross product of (0,1,0) and a new position of (2,3,1). The
        /// return area position is then set to match.
        /// </summary>
        public void AddBallOffsets(int ballIndex, float x, float y)
        {
            Ball ball = mBallList[ballIndex];
            Vector3 stiff = ball.mPlayerPosition;
            Vector3 pos = ball.mPlayerRotation;
            Vector3 norm = Vector3.Cross(stiff, pos);
            ball.mPlayerPosition = stiff + pos * x + norm * y;
            ball.mReturnAreaPosition = ball.mPlayerPosition;
        }

        public Ball AddEnemyBall(float ballRadius, Pieces.PieceType pieceType)
        {
            Ball newBall = new Ball();
            newBall.mBallPieceType = pieceType;
            mBallList.Add(newBall);
            // Enemy balls use the radius passed in here, not the radius stored by SetupSystem.
            newBall.SetupBall(this, ballRadius, mBoard);
            newBall.mIsPlayer = false;
            return newBall;
        }

        public void DrawGooglyEyes(int playerNo)
        {
        }

        public void RemoveEnemyBall(Ball ball)
        {
            // Removes the ball by reference, so every ball after it moves down one index.
            mBallList.Remove(ball);
        }

        /// <summary>
        /// Returns true at the first non-player ball of the given type; returns false for an empty
        /// list.
        /// </summary>
        public bool IsAnyEnemyBallRemaining(Pieces.PieceType pieceType)
        {
            for (int i = 0; i < mBallList.Count; i++)
            {
                Ball ball = mBallList[i];
                if (!ball.mIsPlayer && ball.mBallPieceType == pieceType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the carried time, then runs one fixed tick per whole 0.02 s. For example, a carry
        /// of 0.005 plus 0.033 gives 0.038: one tick runs and 0.018 is carried.
        /// </summary>
        public void UpdatePlayerBalls(float totalTime)
        {
            totalTime += mPlayerUpdateTotalTime;
            while (totalTime >= 0.02f)
            {
                totalTime -= 0.02f;
                float elapsedTime = 0.02f;
                for (int i = 0; i < mBallList.Count; i++)
                {
                    Ball ball = mBallList[i];
                    if (ball.mIsPlayer)
                    {
                        // Input is fetched by the ball's list index, so a player ball's position
                        // in the list picks the input slot it reads.
                        Input.InputData input = Input.GetInput(i);
                        float boost = 0f;
                        ball.UpdateBall(elapsedTime, boost, input);
                    }
                }
            }
            mPlayerUpdateTotalTime = totalTime;
            // Input for slots 0 and 1 is reset on every call, even when no tick ran.
            Input.ResetPlayerInput(0);
            Input.ResetPlayerInput(1);
        }

        public void UpdateBalls(float totalTime)
        {
            for (int i = 0; i < mBallList.Count; i++)
            {
                // HUD positions are cached once per call, before any tick moves the balls.
                mBallList[i].CacheHUDPlayerPosition();
            }
            totalTime += mBallUpdateTotalTime;
            while (totalTime >= 0.02f)
            {
                totalTime -= 0.02f;
                float elapsedTime = 0.02f;
                for (int j = 0; j < mBallList.Count; j++)
                {
                    Ball ball = mBallList[j];
                    if (!ball.mIsPlayer)
                    {
                        // Enemy balls get zero boost and no input.
                        ball.UpdateBall(elapsedTime, 0f, null);
                    }
                    else
                    {
                        ball.UpdateHUD(elapsedTime);
                    }
                    // Every ball is tested against every other ball, so each pair is handled twice
                    // per tick, once from each side.
                    foreach (Ball other in mBallList)
                    {
                        if (ball != other)
                        {
                            ball.UpdateBallToBallCollision(elapsedTime, other);
                        }
                    }
                }
            }
            mBallUpdateTotalTime = totalTime;
        }

        public Ball GetFirstBall()
        {
            if (mBallList == null)
            {
                return null;
            }
            // Returns null only when SetupSystem has not run; on an empty list the indexer throws.
            return mBallList[0];
        }

        public Ball GetBallAtIndex(int idx)
        {
            if (mBallList == null)
            {
                return null;
            }
            return mBallList[idx];
        }

        public Vector3 GetClosestPlayerPosition(Vector3 pos)
        {
            Vector3 closest = Vector3.Zero;
            // Starting squared distance, so player balls farther than about 3162 units are never
            // chosen and Vector3.Zero is returned.
            float bestDistSq = 1E+07f;
            for (int i = 0; i < mBallList.Count; i++)
            {
                Ball ball = mBallList[i];
                if (!ball.mIsPlayer)
                {
                    continue;
                }
                Vector3 toBall = ball.mPlayerPosition - pos;
                // Only a strictly smaller distance replaces the best one, so on a tie the earlier
                // ball in the list is kept.
                if (!(toBall.LengthSquared() >= bestDistSq))
                {
                    bestDistSq = toBall.LengthSquared();
                    closest = ball.mPlayerPosition;
                }
            }
            return closest;
        }

        public int GetNumBalls()
        {
            return mBallList.Count;
        }

        /// <summary>
        /// Returns the origin both when the list is empty and when its first entry is null.
        /// </summary>
        public Vector2 GetFirstBallPosition()
        {
            if (mBallList.Count > 0)
            {
                if (mBallList[0] == null)
                {
                    return new Vector2(0f, 0f);
                }
                return mBallList[0].GetPosition();
            }
            return new Vector2(0f, 0f);
        }

        public Vector3 GetLookFromNormalVector(int ballIdx)
        {
            return mBallList[ballIdx].GetLookFromNormalVector();
        }

        public Vector3 GetUpCameraVector(int ballIdx)
        {
            return mBallList[ballIdx].GetUpCameraVector();
        }

        public Vector3 GetRotateVector(int ballIdx)
        {
            return mBallList[ballIdx].GetRotateVector();
        }

        public Vector3 GetRotateCameraVector(int ballIdx)
        {
            return mBallList[ballIdx].GetRotateCameraVector();
        }

        public void DrawBalls(int playerNo, Render render)
        {
            if (mBallList != null)
            {
                int index = 0;
                foreach (Ball ball in this.mBallList)
                {
                    // The ball's list position is passed along as its draw index.
                    ball.DrawBall(playerNo, render, index);
                    index++;
                }
            }
        }

        public void DrawCritters()
        {
            if (mBallList == null)
            {
                return;
            }
            foreach (Ball ball in this.mBallList)
            {
                if (ball.mIsPlayer)
                {
                    ball.DrawCritters();
                }
            }
        }

        public void DrawBallHUD(int playerNo, Render render)
        {
            if (mBallList == null)
            {
                return;
            }
            int index = 0;
            foreach (Ball ball in this.mBallList)
            {
                // Draws the HUD only for the ball whose list index equals playerNo, and only when
                // that index is below the board's player count.
                if (index < mBoard.mNumPlayers && index == playerNo)
                {
                    ball.DrawHUD();
                }
                index++;
            }
        }
    }
}
