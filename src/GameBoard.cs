using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using AnimLibrary;
using WindowsGame1.Screens;

namespace WindowsGame1
{
    public partial class GameBoard
    {
        #region Constants
        const float mSpaceSize = 0.15f;
        const float kMPMinTimerSkip = 120.0f; //update time if it's more than this
        const int kMaxFloatingNumbers = 20;
        const float kDoorOpenTimingDelay = 0.5f; //time it takes to open.
        const int kMaxInGameDialog = 8;
        const int kNumSections = 100;
        const float kOpenTimerStart = 0.1f;
        const int kRotateSmoothNum = 2;
        const int kMaxBubbleStrings = 22;
        #endregion

        #region Camera Systems

        public enum CameraZoomTypes
        {
            None,
            OnPlayerStart,
            OnObject,
            OnObjectCloseup,
            OnFirstCritter,
            OnExit,
            OnFireworks,
            OnObjectFar,
        }

        public float mCameraShakeValue;
        public CameraZoomTypes mCurrentZoomCameraType;
        CameraZoomTypes mSetZoomCameraType;
        float mCameraTimerValue;
        public float mCameraPanValue;
        public Vector3 mCameraObjectPos,mCameraObjectDir;

        public void UpdateSpecialCamera(float time)
        {
            if (mCurrentZoomCameraType == CameraZoomTypes.None)
            {
                // With no zoom type active the pan winds back over one second; the timer only
                // resets once the camera has fully returned.
                mCameraPanValue = Math.Max(0, mCameraPanValue - time);
                if (mCameraPanValue == 0)
                {
                    mCameraTimerValue = 0;
                }
            }
            else
            {
                float panSpeed = time;
                // The last type is kept so the look-at and look-from code can still blend back to
                // the player after the type is set to None.
                mSetZoomCameraType = mCurrentZoomCameraType;
                switch (mCurrentZoomCameraType)
                {
                    case CameraZoomTypes.OnPlayerStart:
                        if (mCameraTimerValue > 4.25f)
                        {
                            mCurrentZoomCameraType = CameraZoomTypes.None;
                        }
                        // The player start shot pans in at half speed, taking two seconds to reach
                        // full.
                        panSpeed /= 2;
                        break;
                    case CameraZoomTypes.OnObjectFar:
                    case CameraZoomTypes.OnObject:
                    case CameraZoomTypes.OnObjectCloseup:
                        // The zoom target is found only on the first frame, so the shot stays
                        // fixed while panning.
                        if (mCameraTimerValue == 0)
                        {
                            Pieces dest = FindClosestPiece(0, Pieces.PieceType.NISDialogDest, Pieces.PieceType.NISDialogDest);
                            if (dest != null)
                            {
                                mCameraObjectPos = dest.GetCalcPos();
                                mCameraObjectDir = dest.mPos;
                            }
                        }
                        break;
                    case CameraZoomTypes.OnExit:
                    case CameraZoomTypes.OnFireworks:
                        if (mCameraTimerValue > 2)
                        {
                            mCurrentZoomCameraType = CameraZoomTypes.None;
                        }
                        break;
                }
                // The pan value is capped at 1, the fully zoomed shot, and the timer counts time
                // spent in this shot.
                mCameraPanValue = Math.Min(1, mCameraPanValue + panSpeed);
                mCameraTimerValue += time;
            }
        }

        public Vector3 GetSpecialCamLookAt(Vector3 lookat)
        {
            Vector3 target = Vector3.Zero;
            // A pan of 0 skips the switch, so the last zoom type has no effect once the camera is
            // back.
            if (mCameraPanValue == 0)
            {
                return lookat;
            }
            switch (mSetZoomCameraType)
            {
                case CameraZoomTypes.OnPlayerStart:
                    target = mGame.mBoostPlayerPosition[0];
                    break;
                case CameraZoomTypes.OnFirstCritter:
                    target = GetFirstBall().GetSpawnAtIndex(0).mPos * 0.7f + lookat * 0.3f + GetUpVector(0) * 0.025f;
                    break;
                case CameraZoomTypes.OnObjectFar:
                    target = mCameraObjectPos + GetUpVector(0) * 0.025f;
                    break;
                case CameraZoomTypes.OnObject:
                case CameraZoomTypes.OnObjectCloseup:
                    target = mCameraObjectPos * 0.7f + lookat * 0.3f + GetUpVector(0) * 0.025f + GetUpVector(0) * 0.025f;
                    break;
                case CameraZoomTypes.OnExit:
                    target = mBallSystem.GetBallAtIndex(0).GetCalculatedPositionWithZ();
                    break;
            }
            // The pan is eased before use so the camera starts and stops smoothly.
            float pan = mGame.GetSmoothTransition(mCameraPanValue);
            return lookat * (1 - pan) + target * pan;
        }

        public Vector3 GetSpecialCamUp(Vector3 up)
        {
            return up;
        }

        public Vector3 GetSpecialCamLookFrom(Vector3 lookfrom)
        {
            Vector3 target = Vector3.Zero;
            if (mCameraPanValue == 0)
            {
                return lookfrom;
            }
            switch (mSetZoomCameraType)
            {
                case CameraZoomTypes.OnPlayerStart:
                    // After two seconds the start shot swings over one second from the boost
                    // position to behind the first ball.
                    float startBlend = Math.Min(1, Math.Max(0, (mCameraTimerValue - 2) / 1));
                    target = (lookfrom * 0.4f + mGame.mBoostPlayerPosition[0] * 0.6f) * (1 - startBlend)
                        + (mBallSystem.GetBallAtIndex(0).GetCalculatedPositionWithZ() + mBallSystem.GetBallAtIndex(0).mPlayerPosition * 0.5f - GetUpVector(0) * 0.05f) * startBlend;
                    break;
                case CameraZoomTypes.OnFirstCritter:
                    target = lookfrom * 0.8f + GetFirstBall().GetSpawnAtIndex(0).mPos * 0.2f;
                    break;
                case CameraZoomTypes.OnObject:
                    target = lookfrom * 0.2f + mCameraObjectPos * 0.8f + mCameraObjectDir * 0.75f - GetUpVector(0) * 0.25f;
                    break;
                case CameraZoomTypes.OnObjectCloseup:
                    target = lookfrom * 0.2f + mCameraObjectPos * 0.8f + mCameraObjectDir * 0.3f;
                    break;
                case CameraZoomTypes.OnObjectFar:
                    target = lookfrom * 0.2f + mCameraObjectPos * 0.8f + mCameraObjectDir * 1.2f - GetUpVector(0) * 0.35f;
                    break;
                case CameraZoomTypes.OnExit:
                    target = mBallSystem.GetBallAtIndex(0).GetCalculatedPositionWithZ() + mBallSystem.GetBallAtIndex(0).mPlayerPosition * 0.75f - GetUpVector(0) * 0.3f;
                    break;
                case CameraZoomTypes.OnFireworks:
                    break;
            }
            float pan = mGame.GetSmoothTransition(mCameraPanValue);
            return lookfrom * (1 - pan) + target * pan;
        }
        #endregion

        #region Cutscene Systems

        public bool mNISPieceSequence;
        public float mNISTimerSlowdown;
        float mNISSequenceTimer;
        int mNISID;
        bool mNISLastSequence;
        
        public void StartPlayingNIS(Vector3 pos)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void StartPlayingDialog(int dialogNo)
        {
            // Each character dialog plays at most once per level; SetupBoard clears the flags.
            if (mCharacterDialogPlayed[dialogNo])
            {
                return;
            }
            mCharacterDialogPlayed[dialogNo] = true;
            mCharacterDialog = new InGameDialog(mGame);
            mCharacterDialog.Setup();
        }

        public void TriggerTutorialDialog(Vector3 pos, int playerNo, Pieces.PieceType pieceType)
        {
            int tutorialNum = -1;
            switch (pieceType)
            {
                case Pieces.PieceType.TriggerTutorial:
                    {
                        // The line opens the picture tutorial of the nearest tutorial piece, once per
                        // level; the ids are those of MainGame.OpenTutorial.
                        Pieces tutorial = FindClosestPiece(pos, Pieces.PieceType.Tutorial1, Pieces.PieceType.Tutorial7);
                        if (tutorial != null)
                        {
                            int tutorialID = 0;
                            switch (tutorial.mPieceType)
                            {
                                case Pieces.PieceType.Tutorial2: tutorialID = 1; break;
                                case Pieces.PieceType.Tutorial5: tutorialID = 2; break;
                                case Pieces.PieceType.Tutorial6: tutorialID = 3; break;
                            }
                            if (!mTutorialShown[tutorialID])
                            {
                                mTutorialShown[tutorialID] = true;
                                mGame.OpenTutorial(tutorial.mPieceType);
                            }
                        }
                    }
                    return;
                // The card numbers are the ones the ball closes: 1 on a boost, 2 on firing, 3 on a
                // jump.
                case Pieces.PieceType.Tut_Boost_Ice_Imm:
                case Pieces.PieceType.Tut_Boost_Ice_Wait:
                    tutorialNum = 0;
                    break;
                case Pieces.PieceType.Tut_Boost_Imm:
                case Pieces.PieceType.Tut_Boost_Wait:
                    tutorialNum = 1;
                    break;
                case Pieces.PieceType.Tut_Shoot_Imm:
                    tutorialNum = 2;
                    break;
                case Pieces.PieceType.Tut_Jump_Imm:
                case Pieces.PieceType.Tut_Jump_Wait:
                    tutorialNum = 3;
                    break;
                case Pieces.PieceType.Tutorial_Stop:
                    mTutorialOn = false;
                    break;
            }
            mGameInstruction[playerNo] = pieceType;
            mGameInstructionPosition[playerNo] = pos;
            // A card slides in once per level, and only when no other card is showing.
            if (tutorialNum >= 0 && mTutorialDisplayPos == 0.0f && !mTutorialShown[tutorialNum])
            {
                mTutorialOn = true;
                mTutorialShown[tutorialNum] = true;
                mTutorialDisplayPos = 0.0f;
                mTutorialDisplayMove = 0.0f;
                mTutorialNum = tutorialNum;
            }
        }

        #endregion

        #region Level Management

        public int mLevelNo;
        public int mMoonNo;
        public int mNumJewels; //jewels in a game
        public float mGenericTimer;
        public bool mTimerSet;

        public MainGame mGame;

        public bool mOpenAllDoors;
        public bool mPlayerDead;

        public bool mIsMultiplayer;
        public bool mUsedBrakes;
        public bool mHideBall;

        public int mNumPlayers;

        public int mNextKeyListIdx;
        
        public bool mAllowHeightMaps;
        Vector3 mStartingPos,mStartingRot;
        bool mRestoredCheckPoint;

        public bool mDoorReadyToOpen; //for animating the doors.
        public bool mRedKeyGet;
        public bool mGreenKeyGet;
        public bool mBlueKeyGet;

        public bool mInitialized;

        public bool mIsInternalMoon;

        public bool mBossDefeated;
        public bool mActivateRotation;
        public float mActivatedRotationSpeed;

        public bool mBossNISActivated;
        public bool mBossNISDone;
        public float mBossNISTimer;

        //tutorial
        public bool mTutorialOn;
        public float mTutorialDelay;
        public float mTutorialDisplayPos;
        public float mTutorialDisplayMove;
        public int mTutorialNum;

        public bool mFiredAlready;

        public float mEnemyFlameThowerTimer;
        public float mFloorDisappearTimer;
        public int mCritterCongregateNo;
        public Vector3 mCritterDest;
        public bool mFinishLine;
        public Vector3 mFinishLineFrom, mFinishLineTo;

        public float mComboAudioDelay;
        public float mRaceModeDisplay;
        public float mRaceGoDisplay;

        public bool mBossCameraEnabled;
        private float mCrystalFlashTimeLeft;
        private float mFireWorksFireOffTimer;

        public Vector3 mBossCameraPosition;
        public float mBossCameraInterpolate;

        public bool IsInEditor()
        {
            return mGame != null && mGame.mGameState == MainGame.GameState.Editor;
        }

        public bool IsInParallelWorld(int playerNo)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void SetPieceAlpha(float alpha)
        {
            mPieceAlpha = alpha;
        }

        #endregion

        public List<Pieces> mArbitraryObjects = new List<Pieces>(); //simple ungrouped items. Used for objects that impact game but don't interact with physics or space.
        public List<Pieces> mArbitraryObjectsSPOnly = new List<Pieces>(); //Used for objects that impact game but don't interact with physics or space.  For single player only
        public List<Pieces> mArbitraryObjectsMPOnly = new List<Pieces>(); //Used for objects that impact game but don't interact with physics or space.  For multiplayer only
        public List<Pieces> mArbitraryObjectsHardOnly = new List<Pieces>(); //Used for objects that impact game but don't interact with physics or space.  For hard mode only

        public List<AreaCollision> mAreaCollisions = new List<AreaCollision>(); //List of all walls in objectArea
        public List<RotationList> mRotationalWallCollisionList = new List<RotationList>();
        public List<MoveWallList> mMoveWallCollisionList = new List<MoveWallList>();
        public List<HeightChangeAreaCollection> mHeightAreaList = new List<HeightChangeAreaCollection>();
        public CurvedSpheres mCurvedSpheres = new CurvedSpheres();

        public LevelTunables.LevelInfo mLevelInfo;

        public List<SplineList> mSplineList = new List<SplineList>();

        //Display stats
        public Pieces mArrowPiece;

        #region BOARD MANAGEMENT
        public int mCheckPointNo;
        public float mCheckPointFade;
        public float mCheckPointValue;
        public Vector3 mCheckPointPosition;
        public float mTimerWarningTimer;
        public int mWarningTime; //friendly display value
        public float mHurtTimer;
        public int mRollerJrScoreNo;
        public int mRollerSrScoreNo;

        float mBubbleStringArrowBounce;
        float mCheckMarkBlend;

        public float mCritterTargetReached;
        public float mBossTargetReached;
        public float mScale;
        public float mPieceRotation;
        public float mArrowSteppedLast;
        public Matrix mRotateMatrix,mRotateMatrixMedium,mRotateMatrixLarge,mRotateMatrixOrbMid;
        public int mDoorTouched;
        public float mPreGameTimer;
        public float mCritterTargetTimer;

        public List<Pieces>[] mEnemyPieceClearList;
        public List<Ball>[] mEnemyBallClearList;
        public Random mBoardRandom;
        public Random mParticleRandom;
        public bool mLevelFloating;
        public int mNumPuzzleShuffles;
        public int mNumPuzzleSides;
        public InGameDialog mCharacterDialog;
        public bool heldButton;

        public void ActivateBossTrigger(Pieces.PieceType ptype, int playerNo)
        {
            switch (ptype)
            {
                case Pieces.PieceType.Boss_Trigger1: mLastBossTrigger[playerNo] = 1;break;
                case Pieces.PieceType.Boss_Trigger2: mLastBossTrigger[playerNo] = 2;break;
                case Pieces.PieceType.Boss_Trigger3: mLastBossTrigger[playerNo] = 3;break;
                case Pieces.PieceType.Boss_TriggerNIS:
                    // The boss cutscene only starts once; the current camera becomes the start,
                    // target and origin, so it holds still until targets are set.
                    if (!mBossNISDone && !mBossNISActivated)
                    {
                        mBossNISTimer = 0;
                        for(int i=0;i<mNumPlayers;i++)
                        {
                            mBossNISLookFrom[i] = GetLookFromPosition(i);
                            mBossNISLookAt[i] = GetLookAtPosition(i);
                            mBossNISLookUp[i] = GetLookAtPosition(i);

                            mBossNISLookFromTarget[i] = mBossNISLookFrom[i];
                            mBossNISLookAtTarget[i] = mBossNISLookAt[i];
                            mBossNISLookUpTarget[i] = mBossNISLookUp[i];

                            mBossNISLookFromOrigin[i] = mBossNISLookFrom[i];
                            mBossNISLookAtOrigin[i] = mBossNISLookAt[i];
                            mBossNISLookUpOrigin[i] = mBossNISLookUp[i];
                        }
                        mBossNISActivated = true;
                    }
                    break;
                case Pieces.PieceType.MiniBossSetOrigin:
                    //set origin to some nearby object...?
                    for(int i=0;i<mArbitraryObjects.Count;i++)
                    {
                        Pieces p = mArbitraryObjects[i];
                        if (p.mPieceType == Pieces.PieceType.MiniBoss1)
                        {
                            Pieces closest = FindClosestPiece(playerNo, Pieces.PieceType.BossTarget, Pieces.PieceType.BossTarget);
                            if (closest != null)
                            {
                                // The info is a value copied out, changed, and written back, so
                                // the origin change reaches the piece.
                                Boss1Piece.EnemyMiniBoss1Info info = ((Boss1Piece)p).mEnemyMiniBoss1Info;
                                
                                info.mOrigin = closest.mPos;

                                ((Boss1Piece)p).mEnemyMiniBoss1Info = info;
                            }
                        }
                    }

                    break;
            }
        }

        public void SetCameraZoom(Pieces.PieceType pieceType, int playerNo)
        {
            switch (pieceType)
            {
                case Pieces.PieceType.Game_Zoom_High:
                    // Values above 1 pull the camera out, below 1 pull it in; the numbers in the
                    // names go with the step size of 0.075.
                    mCameraZoom[playerNo] = 1.25f;
                    break;
                case Pieces.PieceType.Game_Zoom_Normal:
                    mCameraZoom[playerNo] = 1.0f;
                    break;
                case Pieces.PieceType.Game_Zoom_15:
                    mCameraZoom[playerNo] = 0.925f;
                    break;
                case Pieces.PieceType.Game_Zoom_30:
                    mCameraZoom[playerNo] = 0.85f;
                    break;
                case Pieces.PieceType.Game_Zoom_45:
                    mCameraZoom[playerNo] = 0.775f;
                    break;
            }
        }
    
        public void AddCameraShake(Vector3 pos,float speedScale)
        {
            for (int i = 0; i < mNumPlayers; i++)
            {
                //These won't die so keep these distances small!

                float distance = 0.39999998f;
                Vector3 playerpos = mBallSystem.GetBallAtIndex(i).mPlayerPosition;
                Vector3 from = playerpos - pos;
                // Only players within 0.4 units feel the shake; the squared comparison avoids a
                // square root for far players.
                if (from.LengthSquared() < distance * distance)
                {
                    // Shake grows linearly from 0 at the edge of the radius to speedScale at the
                    // source, and adds up across calls.
                    mCameraShake[i]+= (1-(playerpos-pos).Length()/distance)*speedScale;
                }
            }
        }

        public void PhantomUpdate(float time)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void Update(float time)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void UpdatePlayerBalls(float time)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void Draw(int playerIndex, Render render)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void DrawPlayers(int playerNo, Render render)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public Ball GetBallAtIndex(int ballIdx)
        {
            return mBallSystem.GetBallAtIndex(ballIdx);
        }

        public Ball GetFirstBall()
        {
            return mBallSystem.GetFirstBall();
        }

        public void SetBallEnableState(int ballIdx, bool enabled)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void PlayerLivesDecrease(int playerNo, int numHearts)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public bool IsAllPlayersFinished()
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public bool IsPlayerWaitingForFinish()
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void SetCheckpoint(Pieces checkpoint, int playerNo)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void SetMPCheckpoint(Pieces checkpoint, int playerNo, Vector3 playerRotation, float cameraRotation, float prevStatus)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void RestoreCheckpoint()
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public Vector3 GetCheckpointPosition(int slot)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public Vector3 GetCheckpointRotation(int slot, out float cameraRotation)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void ActivateObjectSpawn(Pieces.PieceType trigger)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void SetEnviroEffect(int playerNo, Pieces.PieceType pieceType)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void ArrowIndicatorDisable(int playerNo)
        {
            mArrowHUDIndicator[playerNo] = false;
        }

        public void ArrowIndicatorEnable(int playerNo)
        {
            mArrowHUDIndicator[playerNo] = true;
        }

        public void TriggerFinishLine(Pieces.PieceType pieceType, int playerNo)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void SetTransition(int transitionType)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void ItemCollected(Pieces.PieceType pieceType)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void SetRedSwitch(Vector3 pos)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void SetGreenSwitch(Vector3 pos)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void CreateEndParticleEffects()
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void DrawHUD(GraphicsDeviceManager graphics)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void DrawOverlayHUD(GraphicsDevice device, int playerNo, int pass)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void DrawOverlayTextures(GraphicsDevice device, int playerNo)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void UpdateHUDPreRender(GraphicsDevice device)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void DrawNumber(int playerNo, int value, Vector3 pos, float size, int minDigits, uint color)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        #region Camera

        void UpdateCamera(float time,int playerNo)
        {
            if (mCameraBound[playerNo])
            {
                // Bound camera fades in over two seconds but fades out over one second when
                // released.
                mCameraBlend[playerNo] = Math.Min(1, mCameraBlend[playerNo] + time/2);

                if (mCameraTransitionBlend[playerNo] > 0)
                {
                    mCameraTransitionBlend[playerNo] = Math.Min(1, mCameraTransitionBlend[playerNo] + time/2);

                    // Transition blend goes back to 0 when complete, since a value above 0 means a
                    // transition is in progress.
                    if (mCameraTransitionBlend[playerNo] == 1)
                    {
                        mCameraTransitionBlend[playerNo] = 0;
                    }
                }
            }
            else
            {
                if (mCameraBlend[playerNo] > 0)
                    mCameraBlend[playerNo] = Math.Max(0, mCameraBlend[playerNo] - time/1);
            }

            if (mCameraRotation[playerNo])
            {
                mCameraRotationBlend[playerNo] = Math.Min(1, mCameraRotationBlend[playerNo] + time/2.5f);
    
                // Rotation is a one-shot ease over 2.5 seconds and turns itself off when done.
                if (mCameraRotationBlend[playerNo] >= 1)
                {
                    mCameraRotation[playerNo] = false;
                }
            }

            //If we're in fast mode or above then we want the up vector to go away.
            if (mCameraType[playerNo] == 3 && mCameraBlend[playerNo] > 0)
            {
                mCameraUpBlend[playerNo] = Math.Max(0, mCameraUpBlend[playerNo] - time);
            }
            else
            {
                mCameraUpBlend[playerNo] = Math.Min(1,mCameraUpBlend[playerNo] + time);
            }
            // Zoom only picks a new target when the current transition has finished, so a target
            // is never changed partway through.
            if (Math.Abs(mCameraZoomTarget[playerNo] - mCameraZoomOrigin[playerNo]) < float.Epsilon)
            {
                //No work left to do, do we have a controller zoom target instead?
                float newZoom = mCameraZoom[playerNo];

                // Once the ball animation has finished the zoom waits two seconds, then pulls in
                // to 0.85; leaving the animation resets the delay.
                if (GetBallAtIndex(playerNo).mBallAnimTransition >= 1)
                {
                    mCameraZoomCharacterDelay[playerNo] -= time; //small delay after entering orb, longer (2) for entering character 
                    if (mCameraZoomCharacterDelay[playerNo] < 0)
                    {
                        newZoom = 0.85f;
                    }
                }
                else
                {
                    mCameraZoomCharacterDelay[playerNo] = 2;
                }

                //set zoom value
                if (Math.Abs(mCameraZoomTarget[playerNo] - newZoom) > float.Epsilon)
                {
                    mCameraZoomTarget[playerNo] = newZoom;
                    mCameraZoomTransition[playerNo] = 0;
                }
            }
            else
            {
                float time2 = 0.66f;
                if (GetBallAtIndex(playerNo).mBallAnimTransition >= 1)
                {
                    time2 = 1/2f;
                }
                mCameraZoomTransition[playerNo] = Math.Min(1, mCameraZoomTransition[playerNo] + time * time2);
                if (mCameraZoomTransition[playerNo] >= 1)
                {
                    // Origin takes the target at the end so the next zoom starts from the current
                    // value.
                    mCameraZoomOrigin[playerNo] = mCameraZoomTarget[playerNo];
                }
            }
            float t = mGame.GetSmoothTransition(mCameraZoomTransition[playerNo]);
            // Zoom value eases from origin to target along the smoothed transition curve.
            mCameraZoomValue[playerNo] = mCameraZoomTarget[playerNo] * t + mCameraZoomOrigin[playerNo] * (1 - t);
        }
        public void SetCameraRotation(int playerNo)
        {
            // Only the first rotation trigger after the flag is cleared applies; the flag then
            // blocks repeats until it is reset.
            if (mCameraNextIgnore[playerNo] == false)
            {
                Pieces closest = FindClosestPiece(playerNo, Pieces.PieceType.CameraRotate, Pieces.PieceType.CameraRotate);
                if (closest != null)
                {
                    mBallSystem.GetBallAtIndex(playerNo).SetCameraAutoRotation(closest.mRot);
                }
                mCameraNextIgnore[playerNo] = true;
            }
        }
        public void SetCheckpointCamera(int playerNo)
        {
            //get rotation from first switch in display order at right distance away?
            Pieces closest = FindClosestPiece(playerNo, Pieces.PieceType.CameraRotate, Pieces.PieceType.CameraRotate);
            if (closest != null)
            {
                // Checkpoint rotation only applies if a rotate piece lies within six ball radii of
                // the player.
                if ((closest.mPos - GetBallAtIndex(playerNo).mPlayerPosition).Length() < mBallRadius*6)
                {
                    mBallSystem.GetBallAtIndex(playerNo).mCameraRotate = 0;
                    mBallSystem.GetBallAtIndex(playerNo).mBallRotate = 0;
                    mBallSystem.GetBallAtIndex(playerNo).SetCameraAutoRotation(closest.mRot);
                    mBallSystem.GetBallAtIndex(playerNo).mCameraPan = 0.1f;
                    mBallSystem.GetBallAtIndex(playerNo).mBallRotate = 0;

                    mCameraNextIgnore[playerNo] = true;
                }
            }
        }
        public void SetCameraPosition(int playerNo,Pieces.PieceType ptype,Vector3 pos)
        {
            //find closest camera system to this one and set it
            float bestDist = 100000;
            RenderPieces closest = null;
            foreach (RenderPieces rp in mRenderPieceSystem.mRenderPieces)
            {
                switch (rp.mPieceType)
                {
                    case RenderPieces.RenderPieceType.CameraSystemOverhead:
                    case RenderPieces.RenderPieceType.CameraSystemOverheadDirect:
                    case RenderPieces.RenderPieceType.CameraSystemFastMode:
                    case RenderPieces.RenderPieceType.CameraSystemBoss:
                        // bestDist holds a squared distance; the first candidate under 100000
                        // squared units is taken.
                        if ((pos - rp.mPos).LengthSquared() < bestDist)
                        {
                            closest = rp;
                            bestDist = (pos - rp.mPos).LengthSquared();
                        }
                        break;
                }
            }
            int old = mCameraType[playerNo];
            bool isBound = mCameraBound[playerNo];

            mCameraBound[playerNo] = true;
            mCameraType[playerNo] = 0;
            if (closest != null)
            {
                // Camera type comes from the render piece enum value minus 50, so those four enum
                // entries must stay in sequence from 50.
                mCameraType[playerNo] = (int)closest.mPieceType - 50;
            }

            // A cross-fade only starts when the camera was already bound and its type changed; a
            // fresh bind uses the normal blend-in.
            if (isBound && old != mCameraType[playerNo])
            {
                mCameraTransitionPrevType[playerNo] = old;
                // Starting at a small nonzero value marks the transition as active, since
                // UpdateCamera only advances it while it is above 0.
                mCameraTransitionBlend[playerNo] = 0.01f;//start it outg
            }
        }
        public void SetCameraRevert(int playerNo)
        {
            mCameraBound[playerNo] = false;
        }
        public void SetCameraIgnoreState(int playerNo, bool ignoreState)
        {
            mCameraNextIgnore[playerNo] = ignoreState;
        }

        public Vector3 GetLookFromNormalVector(int ballIdx)
        {
            if (!mInitialized)
            {
                return new Vector3(0, 1, 0);
            }
            return mBallSystem.GetLookFromNormalVector(ballIdx);
        }

        public Vector3 GetUpVector(int ballIdx)
        {
            if (!mInitialized)
            {
                // Before setup the up vector is the cross product of Y and X, which is -Z.
                return Vector3.Cross(new Vector3(0, 1, 0), new Vector3(1, 0, 0));
            }
            if (mBossNISActivated)
            {
                // While the boss cutscene runs, up comes from the captured vectors rather than the
                // ball.
                float nisBlend = mGame.GetSmoothTransition(mBossNISTimer);
                return mBossNISLookUp[ballIdx] * (1 - nisBlend) + mBossNISLookUpTarget[ballIdx] * nisBlend;
            }
            Vector3 up = mBallSystem.GetUpCameraVector(ballIdx);
            return GetSpecialCamUp(up);
        }

        public Vector3 GetLookAtPosition(int ballIdx)
        {
            if (!mInitialized)
            {
                return new Vector3(0, 0, 0);
            }
            if (mBossNISActivated)
            {
                float nisBlend = mGame.GetSmoothTransition(mBossNISTimer);
                return GetSpecialCamLookAt(mBossNISLookAt[ballIdx] * (1 - nisBlend) + mBossNISLookAtTarget[ballIdx] * nisBlend);
            }
            if (mNISPieceSequence)
            {
                // The cutscene timer is clamped to 1 so the shot holds on the target once the move
                // is over.
                float sequenceBlend = mGame.GetSmoothTransition(Math.Min(1, mNISSequenceTimer));
                return GetSpecialCamLookAt(mNISLookAtPrev[ballIdx] * (1 - sequenceBlend) + mNISLookAtTarget[ballIdx] * sequenceBlend);
            }

            var ball = mBallSystem.GetBallAtIndex(ballIdx);
            Vector3 up = GetUpVector(ballIdx);
            float upOffset = 0.05f;
            // Later checks override earlier ones, so the small-ball and large moon-0 offsets win
            // over the interior moon and player count values.
            if (mIsInternalMoon || mMoonNo == 1)
            {
                upOffset = -0.11f;
            }
            if (mNumPlayers >= 3)
            {
                upOffset = 0;
            }
            if (mBallRadius < 0.0175f)
            {
                upOffset = 0.1f;
            }
            if (mMoonNo == 0 && mBallRadius >= 0.03f)
            {
                upOffset = -0.2f;
            }
            float zoom = mCameraZoomValue[ballIdx];
            // Zooming in (zoom below 1) raises the look-at point; e.g. zoom 0.85 adds 0.0375.
            upOffset += (1 - zoom) * 0.25f;
            // In fast mode the up blend falls to 0, removing the vertical offset so the camera
            // aims straight at the ball.
            upOffset *= mCameraUpBlend[ballIdx];

            Vector3 lookAt = up * upOffset + ball.mPlayerPosition;

            if (mCameraBlend[ballIdx] > 0)
            {
                float blend = mGame.GetSmoothTransition(mCameraBlend[ballIdx]);
                Vector3 boundLookAt = Vector3.Zero;
                if (mCameraType[ballIdx] == 2)
                {
                    // Boss mode aims a quarter of the way toward the interpolated boss camera
                    // position, so the ball stays mostly in view.
                    boundLookAt = (lookAt * (1 - mBossCameraInterpolate) + mBossCameraPosition * mBossCameraInterpolate) * 0.25f + lookAt * 0.75f;
                }
                else
                {
                    Vector3 overheadLookAt = ball.mPlayerPosition + up * upOffset * 0.4f;
                    Vector3 fastLookAt = ball.mPlayerPosition + up * upOffset * mCamFastAtUpScale;
                    boundLookAt = overheadLookAt;
                    if (mCameraType[ballIdx] == 1)
                    {
                        boundLookAt = fastLookAt;
                    }
                    if (mCameraTransitionBlend[ballIdx] > 0)
                    {
                        Vector3 prevLookAt = overheadLookAt;
                        if (mCameraTransitionPrevType[ballIdx] == 1)
                        {
                            prevLookAt = fastLookAt;
                        }
                        float transition = mGame.GetSmoothTransition(mCameraTransitionBlend[ballIdx]);
                        boundLookAt = prevLookAt * (1 - transition) + boundLookAt * transition;
                    }
                }
                lookAt = lookAt * (1 - blend) + boundLookAt * blend;
            }

            // Normalizing the look-at position gives the outward direction from the planet center,
            // used to raise it by the floor height.
            Vector3 floorDir = lookAt;
            floorDir.Normalize();
            lookAt += ball.mFloorCameraPosition * floorDir * mScale;
            if (ball.mState == Ball.BallState.BombExploding || ball.mState == Ball.BallState.BoomExploding || ball.mState == Ball.BallState.Transport)
            {
                lookAt += (ball.mBallZ - ball.mFloorPosition) * floorDir * mScale;
            }

            // Shake uses three sine waves at different rates on different axes so the motion does
            // not look periodic; strength is capped at 1 and scaled to 0.001.
            if (mCameraShakeCurrent[ballIdx] > 0)
            {
                float shakeSize = 0.001f;
                Vector3 rotation = ball.mPlayerRotation;
                float shake = Math.Min(1, mCameraShakeCurrent[ballIdx]);
                lookAt += (float)Math.Sin(mCameraShakeValue * 100) * rotation * shake * shakeSize;
                lookAt += (float)Math.Cos(mCameraShakeValue * 150) * up * shake * shakeSize;
                lookAt += (float)Math.Cos(mCameraShakeValue * 200) * ball.mPlayerPosition * shake * shakeSize;
            }

            // Inverted levels aim just above the ball itself, skipping the offsets above.
            if (mLevelInfo.mInverted && !IsInEditor())
            {
                lookAt = ball.mPlayerPosition * mScale;
                lookAt += up * 0.1f;
            }
            return GetSpecialCamLookAt(lookAt + mCenterPos);
        }

        public Vector3 GetLookFromPosition(int ballIdx)
        {
            if (!mInitialized)
            {
                return new Vector3(0, 0, 2);
            }
            if (mBossNISActivated)
            {
                float nisBlend = mGame.GetSmoothTransition(mBossNISTimer);
                // The boss cutscene overrides every other camera mode: eye position blends from
                // the captured start to the target by the cutscene timer, then still passes
                // through the special zoom camera.
                return GetSpecialCamLookFrom(mBossNISLookFrom[ballIdx] * (1 - nisBlend) + mBossNISLookFromTarget[ballIdx] * nisBlend);
            }
            if (mNISPieceSequence)
            {
                // Length and direction are blended separately so the eye swings around the planet
                // at a steady radius instead of cutting through it; e.g. prev length 2 and target
                // length 3 at half blend gives length 2.5 along the averaged direction.
                float sequenceBlend = mGame.GetSmoothTransition(Math.Min(1, mNISSequenceTimer));
                float sequenceLength = mNISLookFromPrev[ballIdx].Length() * (1 - sequenceBlend) + mNISLookFromTarget[ballIdx].Length() * sequenceBlend;
                Vector3 sequenceDir = mNISLookFromPrev[ballIdx] * (1 - sequenceBlend) + mNISLookFromTarget[ballIdx] * sequenceBlend;
                // Normalize would give NaN if prev and target point in exactly opposite directions
                // and the blend reaches the midpoint, since the averaged direction is then zero.
                sequenceDir.Normalize();
                return GetSpecialCamLookFrom(sequenceDir * sequenceLength);
            }

            var ball = mBallSystem.GetBallAtIndex(ballIdx);
            Vector3 up = GetUpVector(ballIdx);
            float height = 0.515f;
            float distance = 2.15f;
            if (mNumPlayers >= 2)
            {
                if (mLevelNo >= 40 && mLevelNo < 50)
                {
                    distance = 2.75f;
                }
                else
                {
                    distance = 2.5f;
                }
            }
            if (mIsInternalMoon || mMoonNo == 1)
            {
                height = 0.4f;
                distance = 2.2f;
            }
            if (mBallRadius < 0.0175f)
            {
                distance = 2.85f;
                height = 0.2f;
            }
            if (mMoonNo == 0 && mBallRadius >= 0.03f)
            {
                distance = 2;
                height = 0.8f;
            }
            distance *= 0.85f;
            height *= 0.95f;
            float baseDistance = distance;
            float zoom = mCameraZoomValue[ballIdx];
            distance *= zoom;
            height *= zoom;

            // The base eye direction is the ball's look-from normal pulled back against the up
            // vector; it is normalized below, so only its direction matters here.
            Vector3 lookFrom = GetLookFromNormalVector(ballIdx) - up * height * mScale;
            // Height is damped by the up blend only after the default eye is built, so just the
            // bound camera offsets below lose their height in fast mode.
            height *= mCameraUpBlend[ballIdx];

            // Boss camera (type 2) leaves the eye position alone and only changes the look-at
            // point.
            if (mCameraBlend[ballIdx] > 0 && mCameraType[ballIdx] != 2)
            {
                float blend = mGame.GetSmoothTransition(mCameraBlend[ballIdx]);
                Vector3 overheadFrom = GetLookFromNormalVector(ballIdx) * 1.25f - up * height * 0.4f;
                // Overhead pulls back further as the bound blend grows, up to 0.25 beyond the base
                // distance.
                float overheadDistance = baseDistance + blend * 0.25f;
                Vector3 fastFrom = GetLookFromNormalVector(ballIdx) * mCamFastFromPosScale - up * height * mCamFastFromUpScale;
                float fastDistance = baseDistance - blend * mCamFastFromScalePost;

                Vector3 boundFrom = overheadFrom;
                distance = overheadDistance;
                if (mCameraType[ballIdx] == 1)
                {
                    boundFrom = fastFrom;
                    distance = fastDistance;
                }
                if (mCameraTransitionBlend[ballIdx] > 0)
                {
                    Vector3 prevFrom = overheadFrom;
                    float prevDistance = overheadDistance;
                    if (mCameraTransitionPrevType[ballIdx] == 1)
                    {
                        prevFrom = fastFrom;
                        prevDistance = fastDistance;
                    }
                    float transition = mGame.GetSmoothTransition(mCameraTransitionBlend[ballIdx]);
                    boundFrom = prevFrom * (1 - transition) + boundFrom * transition;
                    // Distance is blended along with position so switching between overhead and
                    // fast modes does not jump in range.
                    distance = prevDistance * (1 - transition) + distance * transition;
                }
                // Zoom is applied again because distance was replaced with an unzoomed bound value
                // above.
                distance *= zoom;
                lookFrom = lookFrom * (1 - blend) + boundFrom * blend;
            }

            // Direction and range are set separately: the eye ends up at distance times the
            // level's camera scale from the center.
            lookFrom.Normalize();
            lookFrom *= distance * mLevelInfo.mCameraScale;
            if (mNumPlayers == 2)
            {
                // Two-player split views sit 5% further out; three or more players are pulled in
                // to 55% of the range.
                lookFrom *= 1.05f;
            }
            if (mNumPlayers >= 3)
            {
                lookFrom *= 0.55f;
            }

            Vector3 floorDir = lookFrom;
            floorDir.Normalize();
            // Offsetting along the outward direction keeps the camera above the floor height under
            // the ball.
            lookFrom += ball.mFloorCameraPosition * floorDir * mScale;
            if (ball.mState == Ball.BallState.BombExploding || ball.mState == Ball.BallState.BoomExploding || ball.mState == Ball.BallState.Transport)
            {
                lookFrom += (ball.mBallZ - ball.mFloorPosition) * floorDir * mScale;
            }

            // Inverted levels ignore all previous work and place the eye on the opposite side of
            // the planet from the ball, looking back through it, outside the editor only.
            if (mLevelInfo.mInverted && !IsInEditor())
            {
                lookFrom = ball.mPlayerPosition * mScale;
                lookFrom /= 1.75f;
                lookFrom = -lookFrom * 2.7f;
                lookFrom -= up * 0.4f;
            }

            // Zoom scale moves the eye toward the look-at point; at 1 the two coincide, which
            // gives a zero-length view direction.
            if (ball.mCameraZoomScale > 0)
            {
                float zoomScale = ball.mCameraZoomScale;
                // The look-at is taken relative to the center so it blends in the same space as
                // lookFrom before the center is added back.
                Vector3 lookAt = GetLookAtPosition(ballIdx) - mCenterPos;
                lookFrom = lookFrom * (1 - zoomScale) + lookAt * zoomScale;
            }
            return GetSpecialCamLookFrom(lookFrom + mCenterPos);
        }

        #endregion

        public List<Pieces.LineCollision>[, ,] mCollisionOptimizer;

        #endregion

        #region Timing + Score

        private float mPreTransitionDirMove, mPreTransitionUpMove, mPreTransitionAcrossMove;

        public void AddScore(Vector3 pos, int score, int playerNo, ScoreSize size)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public void IncrementCrystalCollected(CrystalTypes crystalType, int playerNo, Vector3 pos, int amount = 1)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public int GetNumCrystalsCollected()
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public int GetNumCrystalsCollectedPlayer(int playerNo)
        {
            return mNumCrystalsCollectedPlayer[playerNo];
        }

        public int GetTotalCrystals()
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public int GetCurrentMedalNo()
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }
        #endregion

        #region Collision interface (Area Detection)

        Vector2 mCheckPointHUDPosition;

        public Pieces FindClosestPiece(int playerNo, Pieces.PieceType from, Pieces.PieceType to)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public Pieces FindClosestPiece(Vector3 pos, Pieces.PieceType from, Pieces.PieceType to)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public RenderPieces FindClosestRenderPiece(Vector3 pos, RenderPieces.RenderPieceType from, RenderPieces.RenderPieceType to)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public Pieces GetNearestRotationPoint(Vector3 pos, ref float speedScale)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        public float DistanceSqToClosest(Vector3 pos)
        {
            throw new NotImplementedException("GameBoard: the level's frame, HUD and rules");
        }

        #endregion
    }
}
