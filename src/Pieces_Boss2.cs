using System;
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

        void InitializeBoss2()
        {
            throw new NotImplementedException("Bosses and rollers");
        }

        void UpdateBoss2(float time)
        {
            throw new NotImplementedException("Bosses and rollers");
        }

        void DrawEnemyBoss2(Matrix matrix)
        {
            throw new NotImplementedException("Bosses and rollers");
        }

        void InitBoss2FromCheckpoint(int checkpointNo)
        {
            throw new NotImplementedException("Bosses and rollers");
        }


    }

}
