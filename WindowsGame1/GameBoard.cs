/*
 * Runs one play board's per-frame state apart from its physics: the special and cut-scene cameras,
 * doors, keys, checkpoints, timers, score and combo counting, and the HUD drawn over the world.
 * Update drives a fixed order each frame: player cameras and shake, cut-scene timers and dialog,
 * moving walls, pieces, enemy balls, then timers, doors and the level clock. The camera getters
 * (GetLookAtPosition, GetLookFromPosition, GetUpVector) read the blend values that Update and
 * UpdateCamera advance. Many arrays are indexed per player, while MainGame holds the score, clock,
 * hearts and checkpoint records that several boards share. Update, PhantomUpdate, Draw, the HUD
 * passes and the camera getters do nothing, or return fixed values, until mInitialized is set.
 */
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
        /// <summary>
        /// Size of the floating score-number pool. AddScore takes the first free slot; when all are
        /// busy the score still counts but no number shows.
        /// </summary>
        const int kMaxFloatingNumbers = 20;
        const float kDoorOpenTimingDelay = 0.5f; //time it takes to open.
        const int kMaxInGameDialog = 8;
        /// <summary>
        /// GetCurrentMedalNo takes the level number modulo this, so level 142 asks the profile for
        /// medal slot 42.
        /// </summary>
        const int kNumSections = 100;
        const float kOpenTimerStart = 0.1f;
        const int kRotateSmoothNum = 2;
        const int kMaxBubbleStrings = 22;
        const float kComboTime = 3.0f; //seconds a crystal combo stays alive
        const int kComboStep = 5; //crystals per combo multiplier step
        /// <summary>
        /// Cap for the combo multiplier; with kComboStep at 5 it is reached at 25 crystals in one
        /// combo (1 + 25 / 5 = 6).
        /// </summary>
        const float kMaxComboMultiplier = 6.0f;
        /// <summary>
        /// Base points per crystal before the combo multiplier; one crystal at multiplier 3 scores
        /// 30.
        /// </summary>
        const int kCrystalScore = 10;
        const float kDoorRange = 6.0f; //ball radii from a door's middle that count as at the door
        /// <summary>
        /// Below this many seconds the clock text turns red and ticks once per whole second
        /// (UpdateLevelTimer, DrawHUD).
        /// </summary>
        const float kTimerWarning = 10.0f;
        #endregion

        #region Camera Systems

        /// <summary>
        /// Shots the special camera can fly to. UpdateSpecialCamera decides when each one ends, and
        /// the GetSpecialCam methods give each one its target.
        /// </summary>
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

        /// <summary>
        /// Running clock for the shake's sine phases; it only grows, so the shake in
        /// GetLookAtPosition changes every frame.
        /// </summary>
        public float mCameraShakeValue;
        /// <summary>
        /// Shot requested right now; None starts the pan back to the player's normal view.
        /// </summary>
        public CameraZoomTypes mCurrentZoomCameraType;
        /// <summary>
        /// Last shot that was not None. It is kept after mCurrentZoomCameraType drops to None, so
        /// the pan-back frames still aim from the same target.
        /// </summary>
        CameraZoomTypes mSetZoomCameraType;
        /// <summary>
        /// Seconds since the current shot began; cleared only once the pan has fully returned to
        /// zero.
        /// </summary>
        float mCameraTimerValue;
        /// <summary>
        /// 0 means the normal camera and 1 the full special shot; it moves by about one unit per
        /// second (half that while the start shot pans in).
        /// </summary>
        public float mCameraPanValue;
        /// <summary>
        /// Position and direction of the NISDialogDest piece that an object shot frames, captured
        /// on the shot's first frame.
        /// </summary>
        public Vector3 mCameraObjectPos,mCameraObjectDir;

        /// <summary>
        /// Advances the special camera once per frame. While a shot is requested, the pan climbs
        /// toward 1 and the timer runs. Start, exit and fireworks shots end themselves after their
        /// time. Object and critter shots stay until the type is set back to None; Update does this
        /// when a character dialog ends.
        /// </summary>
        public void UpdateSpecialCamera(float time)
        {
            if (mCurrentZoomCameraType == CameraZoomTypes.None)
            {
                // Pans back at one unit per second, so from full pan the view returns in one
                // second.
                mCameraPanValue = Math.Max(0, mCameraPanValue - time);
                if (mCameraPanValue == 0)
                {
                    // The timer only resets once the pan is back at zero. An object shot requested
                    // again mid-pan therefore keeps its old target instead of looking up the
                    // nearest destination again.
                    mCameraTimerValue = 0;
                }
            }
            else
            {
                float panSpeed = time;
                // Remembered so that the pan-back frames after this shot ends still use its
                // targets.
                mSetZoomCameraType = mCurrentZoomCameraType;
                switch (mCurrentZoomCameraType)
                {
                    case CameraZoomTypes.OnPlayerStart:
                        // The start shot lasts 4.25 seconds; at half pan speed it takes two
                        // seconds to reach full pan.
                        if (mCameraTimerValue > 4.25f)
                        {
                            mCurrentZoomCameraType = CameraZoomTypes.None;
                        }
                        panSpeed /= 2;
                        break;
                    case CameraZoomTypes.OnObjectFar:
                    case CameraZoomTypes.OnObject:
                    case CameraZoomTypes.OnObjectCloseup:
                        // Only on the shot's first frame. The destination is the NISDialogDest
                        // piece nearest player 0's ball.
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
                        // Exit and fireworks shots end after two seconds.
                        if (mCameraTimerValue > 2)
                        {
                            mCurrentZoomCameraType = CameraZoomTypes.None;
                        }
                        break;
                }
                // The pan is clamped to 0..1, and the timer still advances on the frame the shot
                // ends.
                mCameraPanValue = Math.Min(1, mCameraPanValue + panSpeed);
                mCameraTimerValue += time;
            }
        }

        /// <summary>
        /// Blends the given look-at point toward the current shot's target by the smoothed pan
        /// value. With the pan at zero, the point is returned unchanged.
        /// </summary>
        public Vector3 GetSpecialCamLookAt(Vector3 lookat)
        {
            Vector3 target = Vector3.Zero;
            if (mCameraPanValue == 0)
            {
                return lookat;
            }
            switch (mSetZoomCameraType)
            {
                case CameraZoomTypes.OnPlayerStart:
                    // The start shot looks at player 0's boost start position, which MainGame
                    // holds.
                    target = mGame.mBoostPlayerPosition[0];
                    break;
                case CameraZoomTypes.OnFirstCritter:
                    // Seventy percent of the way toward the first ball's first spawned critter,
                    // lifted slightly along the camera's up vector.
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
                    // The exit shot looks at player 0's ball, including its height above the
                    // floor.
                    target = mBallSystem.GetBallAtIndex(0).GetCalculatedPositionWithZ();
                    break;
            }
            // GetSmoothTransition shapes the linear pan before blending: pan 0 gives lookat and
            // pan 1 gives the target.
            float pan = mGame.GetSmoothTransition(mCameraPanValue);
            return lookat * (1 - pan) + target * pan;
        }

        /// <summary>
        /// Special shots leave the camera's up vector as it is.
        /// </summary>
        public Vector3 GetSpecialCamUp(Vector3 up)
        {
            return up;
        }

        /// <summary>
        /// Counterpart of GetSpecialCamLookAt for the eye position. Each shot places the eye
        /// relative to its subject, and the smoothed pan blends from the normal eye position to
        /// that point.
        /// </summary>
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
                    // This is 0 until the shot is two seconds old, then rises to 1 over the next
                    // second. At 2.5 seconds the eye is halfway between the boost-start view and
                    // the view behind the ball.
                    float startBlend = Math.Min(1, Math.Max(0, (mCameraTimerValue - 2) / 1));
                    target = (lookfrom * 0.4f + mGame.mBoostPlayerPosition[0] * 0.6f) * (1 - startBlend)
                        + (mBallSystem.GetBallAtIndex(0).GetCalculatedPositionWithZ() + mBallSystem.GetBallAtIndex(0).mPlayerPosition * 0.5f - GetUpVector(0) * 0.05f) * startBlend;
                    break;
                case CameraZoomTypes.OnFirstCritter:
                    // Stays near the normal view, moving only a fifth of the way toward the
                    // critter.
                    target = lookfrom * 0.8f + GetFirstBall().GetSpawnAtIndex(0).mPos * 0.2f;
                    break;
                // The three object shots differ in how far along the destination piece's direction
                // the eye stands: 0.3 for closeup, 0.75 for normal and 1.2 for far. The normal and
                // far shots are also dropped along the up vector.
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
                    // Out from the ball along its position vector, and shifted by -0.3 along the
                    // up vector.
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

        /// <summary>
        /// True while a cut-scene placed by NIS render pieces plays; the camera getters then follow
        /// the mNISLook arrays.
        /// </summary>
        public bool mNISPieceSequence;
        /// <summary>
        /// 0 in normal play; Update moves it toward 1 while a cut-scene or character dialog holds
        /// the balls.
        /// </summary>
        public float mNISTimerSlowdown;
        /// <summary>
        /// Advances at half the frame time, so one unit is two real seconds.
        /// </summary>
        float mNISSequenceTimer;
        /// <summary>
        /// Pair index of the sequence now playing.
        /// </summary>
        int mNISID;
        /// <summary>
        /// False during the flight to the shot, true during the flight back to the player.
        /// </summary>
        bool mNISLastSequence;
        
        /// <summary>
        /// Starts the cut-scene whose NIS pieces lie nearest pos, once per level for each sequence.
        /// The camera targets are the nearest ID piece of that pair (the eye) and the nearest PT
        /// piece (the look-at point). Each player's current view is both the start of the flight
        /// and the origin the camera returns to.
        /// </summary>
        public void StartPlayingNIS(Vector3 pos)
        {
            // Any piece from the first ID to the last PT can trigger, and the nearest one of
            // either kind picks the sequence. For example, the PT piece of the third pair (offset
            // 5 from NISSequenceID1) gives id 2.
            RenderPieces trigger = FindClosestRenderPiece(pos, RenderPieces.RenderPieceType.NISSequenceID1, RenderPieces.RenderPieceType.NISSequencePT5);
            if (trigger == null)
            {
                return;
            }
            // Each sequence is an ID piece (where the camera goes) followed by a PT piece (what it
            // looks at).
            int id = ((int)trigger.mPieceType - (int)RenderPieces.RenderPieceType.NISSequenceID1) / 2;
            if (mNISSequencePlayed[id])
            {
                return;
            }
            // Goes back from the pair index to its ID type; the PT type is the next enum value,
            // idType + 1.
            RenderPieces.RenderPieceType idType = (RenderPieces.RenderPieceType)((int)RenderPieces.RenderPieceType.NISSequenceID1 + id * 2);
            RenderPieces from = FindClosestRenderPiece(pos, idType, idType);
            RenderPieces at = FindClosestRenderPiece(pos, idType + 1, idType + 1);
            // If either piece of the pair is not found, the sequence is not marked as played and
            // can be tried again.
            if (from == null || at == null)
            {
                return;
            }
            // The played flag is set only once both pieces exist.
            mNISSequencePlayed[id] = true;
            mNISPieceSequence = true;
            mNISLastSequence = false;
            mNISSequenceTimer = 0;
            mNISID = id;
            mNISPieceType = idType;
            for (int i = 0; i < mNumPlayers; i++)
            {
                // Prev is where the current flight starts; Origin is kept for the return leg that
                // Update begins.
                mNISLookFromOrigin[i] = mNISLookFromPrev[i] = GetLookFromPosition(i);
                mNISLookAtOrigin[i] = mNISLookAtPrev[i] = GetLookAtPosition(i);
                mNISLookFromTarget[i] = from.GetCalcPos();
                mNISLookAtTarget[i] = at.GetCalcPos();
            }
        }

        /// <summary>
        /// dialogNo only selects the played flag. A new InGameDialog replaces any dialog already
        /// showing, and Update drops it and ends the camera shot once IsFinished returns true.
        /// </summary>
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

        /// <summary>
        /// Handles a ball entering a tutorial area. TriggerTutorial opens a picture tutorial and
        /// returns. The other types pick a slide-in card number, switch the cards off, or only
        /// record the instruction and its position for this player.
        /// </summary>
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
                            // Picture tutorials 2, 5 and 6 have their own shown flags. Every other
                            // type in the range shares flag 0, so only the first of those opens in
                            // a level.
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
                    // Stop hides the card and leaves tutorialNum at -1, so no new card slides in.
                    mTutorialOn = false;
                    break;
            }
            // Recorded for every type that gets this far, including Stop and types with no card.
            mGameInstruction[playerNo] = pieceType;
            mGameInstructionPosition[playerNo] = pos;
            // A card slides in once per level, and only when no other card is showing.
            if (tutorialNum >= 0 && mTutorialDisplayPos == 0.0f && !mTutorialShown[tutorialNum])
            {
                mTutorialOn = true;
                mTutorialShown[tutorialNum] = true;
                // The slide starts from zero; UpdateTimers then moves mTutorialDisplayPos toward 1
                // while mTutorialOn stays true.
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
        /// <summary>
        /// Clock advanced by PhantomUpdate; it drives the inner-orb glow and the cloud sway.
        /// </summary>
        public float mGenericTimer;
        public bool mTimerSet;

        public MainGame mGame;

        /// <summary>
        /// Opens every unopened door as soon as the critters have settled (UpdateDoors).
        /// </summary>
        public bool mOpenAllDoors;
        public bool mPlayerDead;

        public bool mIsMultiplayer;
        public bool mUsedBrakes;
        public bool mHideBall;

        public int mNumPlayers;

        public int mNextKeyListIdx;
        
        public bool mAllowHeightMaps;
        /// <summary>
        /// Fallback spawn position and heading while no checkpoint is held (GetCheckpointPosition,
        /// GetCheckpointRotation).
        /// </summary>
        Vector3 mStartingPos,mStartingRot;
        /// <summary>
        /// Set when RestoreCheckpoint has applied a saved checkpoint to this board.
        /// </summary>
        bool mRestoredCheckPoint;

        public bool mDoorReadyToOpen; //for animating the doors.
        /// <summary>
        /// Keys picked up this level. They let key doors 7, 8 and above open, and they are saved
        /// with checkpoints.
        /// </summary>
        public bool mRedKeyGet;
        public bool mGreenKeyGet;
        public bool mBlueKeyGet;

        public bool mInitialized;

        /// <summary>
        /// Changes the camera's height and distance in the same way as moon 1.
        /// </summary>
        public bool mIsInternalMoon;

        public bool mBossDefeated;
        public bool mActivateRotation;
        /// <summary>
        /// Eased toward the level's rotate speed scale once mActivateRotation is set.
        /// </summary>
        public float mActivatedRotationSpeed;

        /// <summary>
        /// Boss cut-scene state: started by Boss_TriggerNIS and blended by mBossNISTimer in the
        /// camera getters.
        /// </summary>
        public bool mBossNISActivated;
        public bool mBossNISDone;
        public float mBossNISTimer;

        //tutorial
        public bool mTutorialOn;
        public float mTutorialDelay;
        /// <summary>
        /// 0 hidden, 1 fully slid in; UpdateTimers eases it toward mTutorialOn.
        /// </summary>
        public float mTutorialDisplayPos;
        public float mTutorialDisplayMove;
        /// <summary>
        /// Index into MainGame's tutorial textures: 0 ice boost, 1 boost, 2 shoot, 3 jump.
        /// </summary>
        public int mTutorialNum;

        public bool mFiredAlready;

        public float mEnemyFlameThowerTimer;
        public float mFloorDisappearTimer;
        public int mCritterCongregateNo;
        public Vector3 mCritterDest;
        public bool mFinishLine;
        public Vector3 mFinishLineFrom, mFinishLineTo;

        /// <summary>
        /// Counts down to the delayed combo-start sound.
        /// </summary>
        public float mComboAudioDelay;
        public float mRaceModeDisplay;
        public float mRaceGoDisplay;

        public bool mBossCameraEnabled;
        /// <summary>
        /// Crystal count flash: 1 after a pickup, and gone half a second later.
        /// </summary>
        private float mCrystalFlashTimeLeft;
        /// <summary>
        /// Seconds of follow-up fireworks left; a burst fires at each half-second boundary.
        /// </summary>
        private float mFireWorksFireOffTimer;
        /// <summary>
        /// Finishing place per player, 0 while still racing; DrawHUD reads it.
        /// </summary>
        private int[] mRacePlace = new int[MainGame.kMaxPlayers];

        public Vector3 mBossCameraPosition;
        /// <summary>
        /// Share of the boss camera point in the boss camera's look-at (camera type 2).
        /// </summary>
        public float mBossCameraInterpolate;

        public bool IsInEditor()
        {
            return mGame != null && mGame.mGameState == MainGame.GameState.Editor;
        }

        public bool IsInParallelWorld(int playerNo)
        {
            return mInitialized && mLevelInfo.mParallelUniverse;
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
        /// <summary>
        /// Number of single-player checkpoints touched; it picks the time each checkpoint adds.
        /// </summary>
        public int mCheckPointNo;
        /// <summary>
        /// Checkpoint mark fade: 1 on touch, gone after two seconds.
        /// </summary>
        public float mCheckPointFade;
        public float mCheckPointValue;
        public Vector3 mCheckPointPosition;
        /// <summary>
        /// Pulse of the clock text: 1 on each warning tick, falling to 0 over one second.
        /// </summary>
        public float mTimerWarningTimer;
        public int mWarningTime; //friendly display value
        public float mHurtTimer;
        public int mRollerJrScoreNo;
        public int mRollerSrScoreNo;

        float mBubbleStringArrowBounce;
        /// <summary>
        /// Eases toward 1 once the critter goal is met; it scales and fades the HUD check mark.
        /// </summary>
        float mCheckMarkBlend;

        /// <summary>
        /// Banner progress: 0 when off, otherwise rising to 1 over two seconds.
        /// </summary>
        public float mCritterTargetReached;
        public float mBossTargetReached;
        public float mScale;
        public float mPieceRotation;
        public float mArrowSteppedLast;
        /// <summary>
        /// Shared spin matrices, rebuilt every frame by PhantomUpdate for rotating pieces.
        /// </summary>
        public Matrix mRotateMatrix,mRotateMatrixMedium,mRotateMatrixLarge,mRotateMatrixOrbMid;
        /// <summary>
        /// Door index touched this frame, or -1. UpdateDoors treats the balls as at that door, then
        /// clears it.
        /// </summary>
        public int mDoorTouched;
        /// <summary>
        /// Seconds since the start shot ended, capped at 2.
        /// </summary>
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

        /// <summary>
        /// Handles boss trigger pieces for one player. The numbered triggers record progress, which
        /// is saved with checkpoints and passed to pieces on restore. The NIS trigger freezes every
        /// player's camera as the start, target and origin of the boss cut-scene. MiniBossSetOrigin
        /// moves the origin of each MiniBoss1 piece.
        /// </summary>
        public void ActivateBossTrigger(Pieces.PieceType ptype, int playerNo)
        {
            switch (ptype)
            {
                case Pieces.PieceType.Boss_Trigger1: mLastBossTrigger[playerNo] = 1;break;
                case Pieces.PieceType.Boss_Trigger2: mLastBossTrigger[playerNo] = 2;break;
                case Pieces.PieceType.Boss_Trigger3: mLastBossTrigger[playerNo] = 3;break;
                case Pieces.PieceType.Boss_TriggerNIS:
                    // One boss cut-scene only: further NIS triggers are ignored while it runs and
                    // after it is done.
                    if (!mBossNISDone && !mBossNISActivated)
                    {
                        mBossNISTimer = 0;
                        for(int i=0;i<mNumPlayers;i++)
                        {
                            mBossNISLookFrom[i] = GetLookFromPosition(i);
                            mBossNISLookAt[i] = GetLookAtPosition(i);
                            mBossNISLookUp[i] = GetUpVector(i);

                            // With the target equal to the start, the blend in the camera getters
                            // leaves the view where it is until the targets are changed.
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
                            // The origin is the BossTarget piece nearest this player's ball, not
                            // the one nearest the mini-boss.
                            Pieces closest = FindClosestPiece(playerNo, Pieces.PieceType.BossTarget, Pieces.PieceType.BossTarget);
                            if (closest != null)
                            {
                                // The info is read into a local, changed, and written back to the
                                // piece's field as a whole.
                                Boss1Piece.EnemyMiniBoss1Info info = ((Boss1Piece)p).mEnemyMiniBoss1Info;
                                
                                info.mOrigin = closest.mPos;

                                ((Boss1Piece)p).mEnemyMiniBoss1Info = info;
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Sets the player's zoom goal from a zoom piece; UpdateCamera eases toward it whenever no
        /// other zoom change is running. Smaller values bring the camera closer: the 15, 30 and 45
        /// pieces step down by 0.075 each. Unknown types leave the zoom as it is.
        /// </summary>
        public void SetCameraZoom(Pieces.PieceType pieceType, int playerNo)
        {
            switch (pieceType)
            {
                case Pieces.PieceType.Game_Zoom_High:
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
    
        /// <summary>
        /// Adds shake to every player whose ball is within 0.4 units of pos, strongest at the point
        /// itself. At 0.1 units the added amount is (1 - 0.1 / 0.4) * speedScale = 0.75 *
        /// speedScale. Several calls in one frame add up, and Update turns the sum into a shake
        /// that decays.
        /// </summary>
        public void AddCameraShake(Vector3 pos,float speedScale)
        {
            for (int i = 0; i < mNumPlayers; i++)
            {
                //These won't die so keep these distances small!

                float distance = 0.39999998f;
                Vector3 playerpos = mBallSystem.GetBallAtIndex(i).mPlayerPosition;
                Vector3 from = playerpos - pos;
                // Comparing squared lengths avoids a square root in the range test.
                if (from.LengthSquared() < distance * distance)
                {
                    mCameraShake[i]+= (1-(playerpos-pos).Length()/distance)*speedScale;
                }
            }
        }

        /// <summary>
        /// Advances the purely visual clocks: the shared spin matrices, the inner orbs' turning and
        /// glow, and each player's critter spawns.
        /// </summary>
        public void PhantomUpdate(float time)
        {
            if (!mInitialized)
            {
                return;
            }
            mGenericTimer += time;

            // Pieces spin about their local up axis (Y); the medium and large crystals turn slower.
            mPieceRotation += time * 2.0f;
            // At 2 radians per second, the small rotation turns once in about 3.1 seconds. Medium
            // turns at half that rate, large at a quarter, and the orb middle about X at three
            // quarters.
            mRotateMatrix = Matrix.CreateRotationY(mPieceRotation);
            mRotateMatrixMedium = Matrix.CreateRotationY(mPieceRotation * 0.5f);
            mRotateMatrixLarge = Matrix.CreateRotationY(mPieceRotation * 0.25f);
            mRotateMatrixOrbMid = Matrix.CreateRotationX(mPieceRotation * 0.75f);
            for (int i = 0; i < mRotateMatrixOrbInner.Length; i++)
            {
                // Each inner orb has its own phase, so neighbouring orbs do not turn or glow in step.
                mRotateMatrixOrbInner[i] = Matrix.CreateFromYawPitchRoll(mPieceRotation * 1.5f + i, mPieceRotation + i * 0.7f, 0);
                // The glow runs from 0 to 1, one cycle about every 2.1 seconds (2π / 3).
                mGlowOrbInner[i] = 0.5f + 0.5f * (float)Math.Sin(mGenericTimer * 3.0f + i);
            }

            // Critters keep moving in every state, including the end of level and transitions.
            for (int i = 0; i < mNumPlayers; i++)
            {
                mBallSystem.GetBallAtIndex(i).UpdatePlayerSpawns(time);
            }
        }

        /// <summary>
        /// One frame of board play. The order matters: cameras and shake, then cut-scenes and
        /// dialog (which set the slowdown the balls read), moving walls, pieces, enemy balls,
        /// render-piece sound ducking, timers, doors, the level clock and, on the main board only,
        /// the music intensity.
        /// </summary>
        public void Update(float time)
        {
            if (!mInitialized)
            {
                return;
            }

            for (int i = 0; i < mNumPlayers; i++)
            {
                UpdateCamera(time, i);
                // Shake from this frame's AddCameraShake calls replaces the current shake only if
                // it is stronger; otherwise the current shake falls by one unit per second. The
                // accumulator is then cleared for the next frame.
                mCameraShakeCurrent[i] = Math.Max(mCameraShakeCurrent[i] - time, mCameraShake[i]);
                mCameraShake[i] = 0;
            }
            mCameraShakeValue += time;

            // Cut-scenes run before anything moves, because the balls read the slowdown.
            if (mNISPieceSequence)
            {
                // One timer unit is two real seconds, so the flight reaches the shot at 1 and the
                // return starts at 2.
                mNISSequenceTimer += time * 0.5f;
                // Two seconds to the shot, two seconds held, then the camera returns to the player.
                if (!mNISLastSequence && mNISSequenceTimer >= 2)
                {
                    for (int i = 0; i < mNumPlayers; i++)
                    {
                        // The return leg starts from the shot and aims at the view saved when the
                        // sequence began.
                        mNISLookFromPrev[i] = mNISLookFromTarget[i];
                        mNISLookAtPrev[i] = mNISLookAtTarget[i];
                        mNISLookFromTarget[i] = mNISLookFromOrigin[i];
                        mNISLookAtTarget[i] = mNISLookAtOrigin[i];
                    }
                    mNISSequenceTimer = 0;
                    mNISLastSequence = true;
                }
                else if (mNISLastSequence && mNISSequenceTimer >= 1)
                {
                    // The return takes one timer unit; after it, the normal camera takes over.
                    mNISPieceSequence = false;
                }
            }
            if (mCharacterDialog != null)
            {
                mCharacterDialog.Update(time);
                if (mCharacterDialog.IsFinished())
                {
                    mCharacterDialog = null;
                    // Ending a dialog also sends the special camera back to the player.
                    mCurrentZoomCameraType = CameraZoomTypes.None;
                }
            }
            bool holdBalls = mBossNISActivated || mNISPieceSequence || mCharacterDialog != null;
            // While a cut-scene or dialog runs, the slowdown is eased toward 1; otherwise it is
            // eased back toward 0.
            mGame.TimeValueInterpolation(ref mNISTimerSlowdown, holdBalls ? 1.0f : 0.0f, time * 2.0f, time * 2.0f);

            if (mActivateRotation)
            {
                // Eased at half rate toward the level's rotate speed scale.
                mGame.TimeValueInterpolation(ref mActivatedRotationSpeed, mLevelInfo.mRotateSpeedScale, time * 0.5f, time * 0.5f);
            }

            // Walls are moved before anything collides with them this frame.
            UpdateMovingWalls(time);

            // Pieces can add pieces while they update (drops, shots, portals), so this is indexed.
            for (int i = 0; i < mArbitraryObjects.Count; i++)
            {
                mArbitraryObjects[i].Update(time);
            }

            // Enemy balls come after the pieces, because spawners add and remove them.
            mBallSystem.UpdateBalls(time);

            // Only render pieces that hold a sound instance update their music ducking.
            foreach (RenderPieces renderPiece in mRenderPieceSystem.mRenderPieces)
            {
                if (renderPiece.mSoundInstance != null)
                {
                    renderPiece.UpdateMusicDucker();
                }
            }

            UpdateTimers(time);
            UpdateDoors(time);
            UpdateLevelTimer(time);

            if (this == mGame.mMainGameBoard && mGame.mBackgroundMusic != null)
            {
                // Uses player 0's intensity unless MainGame's override (0 or above) replaces it.
                // The audio manager is only told when the value changes.
                int intensity = mGame.mMusicIntensities[0];
                if (mGame.mMusicIntensityOverride >= 0)
                {
                    intensity = mGame.mMusicIntensityOverride;
                }
                if (intensity != mPrevMusicIntensity)
                {
                    mGame.mAudioManager.SetIntensity(mGame.mBackgroundMusic, intensity);
                    mPrevMusicIntensity = intensity;
                }
            }
        }

        /// <summary>
        /// Counts down or eases every HUD and effect timer for the frame, and starts play once the
        /// start shot is over: from then on, balls still in Start become Normal.
        /// </summary>
        void UpdateTimers(float time)
        {
            // Rates: the checkpoint mark fades in two seconds, the crystal flash in half a second,
            // and the heart flash in one second.
            mCheckPointFade = Math.Max(0, mCheckPointFade - time * 0.5f);
            mCrystalFlashTimeLeft = Math.Max(0, mCrystalFlashTimeLeft - time * 2.0f);
            for (int i = 0; i < mNumPlayers; i++)
            {
                mHeartFlash[i] = Math.Max(0, mHeartFlash[i] - time);
                if (mPortalHUDOn[i])
                {
                    mPortalHUDTimer[i] = Math.Max(0, mPortalHUDTimer[i] - time);
                    // The portal hint switches itself off when its timer reaches zero.
                    if (mPortalHUDTimer[i] == 0)
                    {
                        mPortalHUDOn[i] = false;
                    }
                }
                // Five floor layers per player, each easing toward its own target.
                for (int j = 0; j < 5; j++)
                {
                    mGame.TimeValueInterpolation(ref mFloorFadeValue[j, i], mFloorFadeTarget[j, i], time, time);
                }
                mGame.TimeValueInterpolation(ref mEnviroEffectValue[i], mEnviroEffectTarget[i], time * 0.5f, time * 0.5f);
                mGame.TimeValueInterpolation(ref mModel1DisappearValue[i], mModel1Disappear[i] ? 1.0f : 0.0f, time, time);
                mGame.TimeValueInterpolation(ref mModel2DisappearValue[i], mModel2Disappear[i] ? 1.0f : 0.0f, time, time);
            }
            // World numbers last one second; their flight across the screen lasts half a second.
            for (int i = 0; i < kMaxFloatingNumbers; i++)
            {
                mFloatingNumberTimer[i] = Math.Max(0, mFloatingNumberTimer[i] - time);
                mFloatingNumberScreenTimer[i] = Math.Max(0, mFloatingNumberScreenTimer[i] - time * 2.0f);
            }
            mGame.TimeValueInterpolation(ref mTutorialDisplayPos, mTutorialOn ? 1.0f : 0.0f, time * 3.0f, time * 3.0f);

            // The target banners run for two seconds from the 0.001 that marks "just reached".
            if (mCritterTargetReached > 0)
            {
                mCritterTargetReached = mCritterTargetReached + time * 0.5f >= 1 ? 0 : mCritterTargetReached + time * 0.5f;
            }
            if (mBossTargetReached > 0)
            {
                mBossTargetReached = mBossTargetReached + time * 0.5f >= 1 ? 0 : mBossTargetReached + time * 0.5f;
            }
            // The check mark shows only on levels with a critter goal, and only while the count
            // meets that goal.
            bool critterTarget = mLevelInfo.mCrittersToFinish > 0 && mGame.mNumCritters >= mLevelInfo.mCrittersToFinish;
            mGame.TimeValueInterpolation(ref mCheckMarkBlend, critterTarget ? 1.0f : 0.0f, time * 2.0f, time * 2.0f);

            // The bonus banner (MainGame) slides through while this runs from 0 to 2, once the
            // start shot has finished.
            if (mCurrentZoomCameraType != CameraZoomTypes.OnPlayerStart)
            {
                // Stays where it is while the start shot runs.
                mPreGameTimer = Math.Min(2, mPreGameTimer + time);
                // The landing leaves the balls in Start; play (and the clock) begins here.
                for (int i = 0; i < mNumPlayers; i++)
                {
                    if (GetBallAtIndex(i).mState == Ball.BallState.Start)
                    {
                        GetBallAtIndex(i).mState = Ball.BallState.Normal;
                    }
                }
            }

            // Counts down the delay set when a combo reaches kComboStep; the sound plays on the
            // frame the delay crosses zero.
            if (mComboAudioDelay > 0)
            {
                mComboAudioDelay -= time;
                if (mComboAudioDelay <= 0)
                {
                    GetFirstBall().PlaySound(AudioManager.SoundName.Combo_Start);
                }
            }

            if (mFireWorksFireOffTimer > 0)
            {
                // One more burst each half second until the timer runs out.
                float prev = mFireWorksFireOffTimer;
                mFireWorksFireOffTimer = Math.Max(0, mFireWorksFireOffTimer - time);
                // A burst fires each time the value crosses a half-second boundary. From 2, bursts
                // fire as it drops below 2, 1.5, 1 and 0.5; reaching exactly 0 fires none.
                if ((int)(prev * 2) != (int)(mFireWorksFireOffTimer * 2))
                {
                    LaunchFirework();
                }
            }
        }

        /// <summary>
        /// DoorN takes N critters; a key door opens for its key. A player at the door with enough
        /// critters sends them over one at a time, and the door opens once they have all arrived.
        /// </summary>
        void UpdateDoors(float time)
        {
            // Door indices 0..6 are critter doors that need index + 1 critters. Index 7 is red, 8
            // green, and any higher index blue. Doors with no display points, or already open, are
            // skipped.
            for (int d = 0; d < mDoorDisplayValues.Length; d++)
            {
                if (mDoorDisplayValues[d].mNumPoints == 0 || mDoorsOpened[d])
                {
                    continue;
                }
                Vector3 doorPos = mDoorDisplayValues[d].mAvgPos;
                int need = d + 1;
                // openable only feeds the art state. It is true if all doors are forced open, a
                // key door's key is held, or some ball has enough free critters.
                bool openable = mOpenAllDoors;
                for (int i = 0; i < mNumPlayers; i++)
                {
                    Ball ball = GetBallAtIndex(i);
                    if (!ball.mEnabled)
                    {
                        continue;
                    }
                    // A ball counts as at the door if the door was touched this frame or the ball
                    // is within six ball radii of the door's middle.
                    bool atDoor = mDoorTouched == d || (ball.mPlayerPosition - doorPos).LengthSquared() < (mBallRadius * kDoorRange) * (mBallRadius * kDoorRange);
                    if (d >= 7)
                    {
                        bool hasKey = (d == 7) ? mRedKeyGet : (d == 8) ? mGreenKeyGet : mBlueKeyGet;
                        openable |= hasKey;
                        if (hasKey && atDoor)
                        {
                            // Key doors need no critters: holding the key and reaching the door
                            // marks it as processed.
                            mDoorsProcessed[d] = true;
                        }
                    }
                    else if (!mDoorsProcessed[d])
                    {
                        // Example: door 2 needs 3 critters. With one already sent, 2 are left, and
                        // a ball with 2 or more free critters can send them.
                        mDoorNumLeft[d] = need - mDoorRequestCritters[d];
                        bool enough = ball.GetNumNonDoorOpenCritters() >= mDoorNumLeft[d];
                        openable |= enough;
                        if (atDoor && enough)
                        {
                            // One critter leaves every quarter second while the ball stays; the
                            // timer only runs down while the ball is at the door.
                            mDoorsDelayTimer[d] -= time;
                            // The critter is aimed at a point lifted out from the door by two ball
                            // radii. If SetDoorCritter returns false, nothing is sent and the
                            // timer is not reset, so it is retried next frame.
                            if (mDoorsDelayTimer[d] <= 0 && ball.SetDoorCritter(doorPos * (1 + mBallRadius * 2)))
                            {
                                mDoorRequestCritters[d]++;
                                mDoorsDelayTimer[d] = 0.25f;
                                // The door is processed once the sent count reaches its number.
                                mDoorsProcessed[d] = mDoorRequestCritters[d] >= need;
                            }
                        }
                    }
                }
                if (mDoorsProcessed[d] || mOpenAllDoors)
                {
                    // The door waits until, for every ball, the critters attached to doors equal
                    // those still heading for one.
                    bool settled = true;
                    for (int i = 0; i < mNumPlayers; i++)
                    {
                        Ball ball = GetBallAtIndex(i);
                        if (ball.NumCrittersAttachedToDoor() != ball.NumCrittersLookingForDoor())
                        {
                            settled = false;
                        }
                    }
                    if (settled)
                    {
                        OpenDoor(d);
                    }
                }
                // Runs each frame for every door not skipped above, including one that opened this
                // frame.
                mGame.mArtManager.SetDoorState(mMoonNo, d, openable, mDoorsOpened[d]);
            }
            // A door touch lasts only one frame.
            mDoorTouched = -1;
        }

        /// <summary>
        /// Opens door doorIdx for good. It marks the door open, lets the door animation start,
        /// removes the door's collision from its curved lines and from every grid cell, and tells
        /// each matching piece to open. The piece type is Door1 plus the index, so door 0 is Door1.
        /// </summary>
        void OpenDoor(int doorIdx)
        {
            mDoorsOpened[doorIdx] = true;
            mDoorReadyToOpen = true;
            Pieces.PieceType doorType = (Pieces.PieceType)((int)Pieces.PieceType.Door1 + doorIdx);
            // The door lines get a fresh empty list; the level cache keeps the original lists for
            // the next setup.
            foreach (CurvedSpheres.CurvedLine line in mCurvedSpheres.mCurvedLines)
            {
                if (line.mPieceType == doorType)
                {
                    line.mCollisionList = new List<Pieces.LineCollision>();
                }
            }
            // Every cell of the 3D grid is scanned; null cells hold no lines.
            foreach (List<Pieces.LineCollision> cell in mCollisionOptimizer)
            {
                if (cell != null)
                {
                    cell.RemoveAll(line => line.pieceInfo.mType == doorType);
                }
            }
            foreach (Pieces piece in mArbitraryObjects)
            {
                if (piece.mPieceType == doorType)
                {
                    piece.DoorOpen();
                }
            }
        }

        /// <summary>
        /// When the clock runs out, a player still rolling on this board loses every heart, which
        /// MainGame turns into a lost life. The first moon's clock ends the bonus stage instead.
        /// </summary>
        void UpdateLevelTimer(float time)
        {
            // The clock's display and ticks belong to the board whose HUD is shown.
            if (this == mGame.mGameBoards[0])
            {
                // Ticks when the rounded-up seconds change below ten seconds. Going from 10.2
                // (shows 11) to 9.9 (shows 10), a tick plays and the text pulses.
                int seconds = (int)Math.Ceiling(mGame.mTimeRemaining);
                if (seconds != mWarningTime && mGame.mTimeRemaining < kTimerWarning && mGame.mTimeRemaining > 0)
                {
                    mTimerWarningTimer = 1;
                    mGame.mAudioManager.Play(AudioManager.SoundName.TimerCountdownHUD);
                }
                mWarningTime = seconds;
                mTimerWarningTimer = Math.Max(0, mTimerWarningTimer - time);
            }
            // Nothing is lost while time remains or outside the Game state.
            if (mMoonNo == 1 || mGame.mTimeRemaining > 0 || mGame.mGameState != MainGame.GameState.Game)
            {
                return;
            }
            for (int i = 0; i < mNumPlayers; i++)
            {
                // Only players on this board who are still rolling normally and have hearts left;
                // all their hearts go at once.
                if (mGame.mGameBoards[i] == this && GetBallAtIndex(i).mState == Ball.BallState.Normal && mGame.mPlayerHearts[i] > 0)
                {
                    PlayerLivesDecrease(i, mGame.mPlayerHearts[i]);
                }
            }
        }

        public void UpdatePlayerBalls(float time)
        {
            mBallSystem.UpdatePlayerBalls(time);
        }

        /// <summary>
        /// Outside the editor, only mArbitraryObjects is drawn.
        /// </summary>
        public void Draw(int playerIndex, Render render)
        {
            if (!mInitialized)
            {
                return;
            }
            DrawPieces(mArbitraryObjects, playerIndex, render);
            // The editor keeps the mode lists apart, so each is drawn on its own.
            if (IsInEditor())
            {
                DrawPieces(mArbitraryObjectsSPOnly, playerIndex, render);
                DrawPieces(mArbitraryObjectsMPOnly, playerIndex, render);
                DrawPieces(mArbitraryObjectsHardOnly, playerIndex, render);
            }
        }

        void DrawPieces(List<Pieces> pieces, int playerIndex, Render render)
        {
            for (int i = 0; i < pieces.Count; i++)
            {
                // Each piece also receives its index in the list.
                pieces[i].DrawPiece(render, mPieceAlpha, playerIndex, i);
            }
        }

        /// <summary>
        /// The ball HUD and googly eyes are drawn in every player's view.
        /// </summary>
        public void DrawPlayers(int playerNo, Render render)
        {
            // DrawBalls draws every ball, so it only runs once, with the first player.
            if (playerNo == 0)
            {
                mBallSystem.DrawBalls(playerNo, render);
                mBallSystem.DrawCritters();
            }
            mBallSystem.DrawBallHUD(playerNo, render);
            mBallSystem.DrawGooglyEyes(playerNo);
        }

        public Ball GetBallAtIndex(int ballIdx)
        {
            return mBallSystem.GetBallAtIndex(ballIdx);
        }

        public Ball GetFirstBall()
        {
            return mBallSystem.GetFirstBall();
        }

        /// <summary>
        /// Disabling a ball also stops its sounds; UpdateDoors skips disabled balls.
        /// </summary>
        public void SetBallEnableState(int ballIdx, bool enabled)
        {
            Ball ball = GetBallAtIndex(ballIdx);
            ball.mEnabled = enabled;
            if (!enabled)
            {
                ball.StopBallSounds();
            }
        }

        /// <summary>
        /// Hearts never drop below zero, and the heart display flashes for one second.
        /// </summary>
        public void PlayerLivesDecrease(int playerNo, int numHearts)
        {
            mGame.mPlayerHearts[playerNo] = Math.Max(0, mGame.mPlayerHearts[playerNo] - numHearts);
            mHeartFlash[playerNo] = 1;
        }

        /// <summary>
        /// States that count as finished: the ending states, plus the whole EndBallLaunch range
        /// from Bonus_Start to Stop.
        /// </summary>
        static bool IsFinishState(Ball.BallState state)
        {
            return state == Ball.BallState.EndStart || state == Ball.BallState.EndWaitForOtherPlayer ||
                state == Ball.BallState.Ending || state == Ball.BallState.Done ||
                (state >= Ball.BallState.EndBallLaunch_Bonus_Start && state <= Ball.BallState.EndBallLaunch_Stop);
        }

        /// <summary>
        /// Checks player i's ball on player i's board. Returns true only when every player is in a
        /// finishing state, and also when there are no players.
        /// </summary>
        public bool IsAllPlayersFinished()
        {
            for (int i = 0; i < mGame.mNumPlayers; i++)
            {
                if (!IsFinishState(mGame.mGameBoards[i].GetBallAtIndex(i).mState))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True if any player's ball is waiting for the others.
        /// </summary>
        public bool IsPlayerWaitingForFinish()
        {
            for (int i = 0; i < mGame.mNumPlayers; i++)
            {
                if (mGame.mGameBoards[i].GetBallAtIndex(i).mState == Ball.BallState.EndWaitForOtherPlayer)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Single player: remembers where and how the player stood, adds the checkpoint's time and
        /// saves the board state that a respawn restores (RestoreCheckpoint).
        /// </summary>
        public void SetCheckpoint(Pieces checkpoint, int playerNo)
        {
            Ball ball = GetBallAtIndex(playerNo);
            mCheckpoint[playerNo] = checkpoint;
            mCheckpointRot[playerNo] = ball.mPlayerRotation;
            mCheckpointCamRot[playerNo] = ball.GetCameraRotationDestination();
            // Incremented before the time lookup, so this checkpoint uses the new count.
            mCheckPointNo++;
            AddCheckpointTime(checkpoint, mLevelInfo.mCheckPointTimes, mCheckPointNo);

            // The snapshot is stored in MainGame per moon and replaces the previous one;
            // RestoreCheckpoint uses it only on the same level.
            CheckPointInfo info = new CheckPointInfo();
            info.mLevelNo = mLevelNo;
            info.mCheckpointPiece = checkpoint;
            info.mArrowIndicator = mArrowHUDIndicator[playerNo];
            info.mPlayerRotation = mCheckpointRot[playerNo];
            info.mCamRotation = mCheckpointCamRot[playerNo];
            info.mRedKeyGet = mRedKeyGet;
            info.mGreenKeyGet = mGreenKeyGet;
            info.mBlueKeyGet = mBlueKeyGet;
            info.mSmallBallSpawn = mSmallBallSpawn[playerNo];
            info.mLargeBallSpawn = mLargeBallSpawn[playerNo];
            info.mFlameSpawn = mFlameSpawn[playerNo];
            info.mLastBossTrigger = mLastBossTrigger[playerNo];
            info.mTotalScore = mGame.mTotalScore;
            // Both players' scores are stored.
            info.mScoreP1 = mGame.mTotalScorePlayer[0];
            info.mScoreP2 = mGame.mTotalScorePlayer[1];
            for (int j = 0; j < 5; j++)
            {
                info.mFloorFadeTarget[j] = mFloorFadeTarget[j, playerNo];
            }
            // Clone gives the checkpoint its own copy of the counts.
            info.mCrystalsCollected = (int[])mNumCrystalsCollectedPlayer.Clone();
            // Critters still popping in are kept apart, so the total survives a respawn.
            info.mNumCritters = new int[MainGame.kMaxPlayers];
            info.mNumEmptyCritters = new int[MainGame.kMaxPlayers];
            info.mNumFoodCollected = new int[MainGame.kMaxPlayers];
            info.mPlayerFire = new bool[MainGame.kMaxPlayers];
            // Only slot 0 of the critter, food and fire arrays is filled, from this player's ball.
            info.mNumCritters[0] = ball.GetNumCrittersSpawned();
            info.mNumEmptyCritters[0] = ball.GetNumCritters() - info.mNumCritters[0];
            info.mNumFoodCollected[0] = ball.mFoodCollected;
            info.mPlayerFire[0] = ball.mFireEnabled;
            // These copies need info.mNISSequencePlayed and info.mCharacterDialogPlayed to exist
            // already and to be at least this long.
            Array.Copy(mNISSequencePlayed, info.mNISSequencePlayed, mNISSequencePlayed.Length);
            Array.Copy(mCharacterDialogPlayed, info.mCharacterDialogPlayed, mCharacterDialogPlayed.Length);
            info.mDoorsProcessed = (bool[])mDoorsProcessed.Clone();
            // A spawn bucket is emptied when it is triggered.
            info.mSpawnObjects = new bool[mArbitrarySpawnObjects.Length];
            for (int j = 0; j < mArbitrarySpawnObjects.Length; j++)
            {
                // True marks a bucket that has already spawned; RestoreCheckpoint spawns it again.
                info.mSpawnObjects[j] = mArbitrarySpawnObjects[j].Count == 0;
            }
            info.mCameraZoom = mCameraZoom[playerNo];
            info.mEnviroFXTarget = mEnviroEffectTarget[playerNo];
            info.mSnowTrailEnable = ball.mSnowTrailEnabled;
            info.mCameraClip = mCameraClipValues[playerNo];
            info.mCritterCongregateNo = mCritterCongregateNo;
            info.mRollerJrScoreNo = mRollerJrScoreNo;
            info.mRollerSrScoreNo = mRollerSrScoreNo;
            // Collected and removed pieces are the ones left without collision lines.
            info.mPieceTypes = new List<Pieces.PieceType>(mArbitraryObjects.Count);
            info.mPieceCollsionsA = new List<int>();
            for (int j = 0; j < mArbitraryObjects.Count; j++)
            {
                info.mPieceTypes.Add(mArbitraryObjects[j].mPieceType);
                // Each index is stored together with every piece type, so that restore can check
                // the list still lines up.
                if (mArbitraryObjects[j].mLineCollisions.Count == 0)
                {
                    info.mPieceCollsionsA.Add(j);
                }
            }
            mGame.mCheckPoints[mMoonNo] = info;
        }

        /// <summary>
        /// Multiplayer respawns every player from slot 0, so that slot holds the last checkpoint
        /// anyone touched.
        /// </summary>
        public void SetMPCheckpoint(Pieces checkpoint, int playerNo, Vector3 playerRotation, float cameraRotation, float prevStatus)
        {
            mCheckpoint[0] = checkpoint;
            mCheckpointRot[0] = playerRotation;
            mCheckpointCamRot[0] = cameraRotation;
            mCheckpointMPNo[playerNo]++;
            mCheckpointMPTimer[playerNo] = 0;
            if (prevStatus == 0)
            {
                AddCheckpointTime(checkpoint, mLevelInfo.mMPCheckPointTimes, mCheckpointMPNo[playerNo]);
            }
        }

        /// <summary>
        /// Shows the checkpoint mark and adds the count-th checkpoint's time; past the end of the
        /// table every checkpoint adds the last time.
        /// </summary>
        void AddCheckpointTime(Pieces checkpoint, int[] times, int count)
        {
            mCheckPointFade = 1;
            mCheckPointPosition = checkpoint.mPos;
            mGame.mTimeRemaining += times[Math.Min(count, times.Length - 1)];
        }

        /// <summary>
        /// Puts player 0 and the board back as SetCheckpoint saved them. SetupBoard calls this
        /// after the pieces are set up and before the collision grid is built.
        /// </summary>
        public void RestoreCheckpoint()
        {
            CheckPointInfo info = mGame.mCheckPoints[mMoonNo];
            // Nothing is restored for a moon without a saved checkpoint, or when the saved one
            // belongs to another level.
            if (info == null || info.mLevelNo != mLevelNo)
            {
                return;
            }
            mRestoredCheckPoint = true;
            Ball ball = GetBallAtIndex(0);
            // The ball starts on the checkpoint piece, which also becomes its return-area
            // position.
            ball.mPlayerPosition = info.mCheckpointPiece.mPos;
            ball.mReturnAreaPosition = ball.mPlayerPosition;
            ball.mPlayerRotation = info.mPlayerRotation;
            ball.mPlayerCameraRotation = info.mPlayerRotation;
            ball.mBallRotate = ball.mCameraRotate = info.mCamRotation;
            mCheckpoint[0] = info.mCheckpointPiece;
            mCheckpointRot[0] = info.mPlayerRotation;
            mCheckpointCamRot[0] = info.mCamRotation;

            mRedKeyGet = info.mRedKeyGet;
            mGreenKeyGet = info.mGreenKeyGet;
            mBlueKeyGet = info.mBlueKeyGet;
            mSmallBallSpawn[0] = info.mSmallBallSpawn;
            mLargeBallSpawn[0] = info.mLargeBallSpawn;
            mFlameSpawn[0] = info.mFlameSpawn;
            mLastBossTrigger[0] = info.mLastBossTrigger;
            mArrowHUDIndicator[0] = info.mArrowIndicator;
            for (int j = 0; j < 5; j++)
            {
                // Value and target are both set, so the floors appear in their saved state without
                // fading.
                mFloorFadeTarget[j, 0] = mFloorFadeValue[j, 0] = info.mFloorFadeTarget[j];
            }
            Array.Copy(info.mNISSequencePlayed, mNISSequencePlayed, mNISSequencePlayed.Length);
            Array.Copy(info.mCharacterDialogPlayed, mCharacterDialogPlayed, mCharacterDialogPlayed.Length);
            Array.Copy(info.mDoorsProcessed, mDoorsProcessed, mDoorsProcessed.Length);
            mCameraZoom[0] = info.mCameraZoom;
            // Also set directly, so the cloud overlay does not fade in.
            mEnviroEffectTarget[0] = mEnviroEffectValue[0] = info.mEnviroFXTarget;
            mCameraClipValues[0] = info.mCameraClip;
            mCritterCongregateNo = info.mCritterCongregateNo;
            // The critter destination is recomputed from the restored congregate number.
            UpdateCritterDestination();
            mRollerJrScoreNo = info.mRollerJrScoreNo;
            mRollerSrScoreNo = info.mRollerSrScoreNo;
            Array.Copy(info.mCrystalsCollected, mNumCrystalsCollectedPlayer, mNumCrystalsCollectedPlayer.Length);

            mGame.mTotalScore = info.mTotalScore;
            mGame.mTotalScorePlayer[0] = info.mScoreP1;
            mGame.mTotalScorePlayer[1] = info.mScoreP2;
            ball.mFireEnabled = info.mPlayerFire[0];
            ball.mSnowTrailEnabled = info.mSnowTrailEnable;
            ball.mFoodCollected = info.mNumFoodCollected[0];
            // Critters come back as spawned plus empty ones, matching how SetCheckpoint split the
            // count.
            ball.AddCritters(info.mNumCritters[0], false);
            ball.AddEmptyCritters(info.mNumEmptyCritters[0]);

            // The critters that opened doors go back to them, and those doors open again.
            for (int d = 0; d < 7; d++)
            {
                // Critter doors 0..6 only: door d gets d + 1 critters sent again and a full
                // request count, and UpdateDoors opens it once they have settled.
                if (mDoorsProcessed[d])
                {
                    for (int j = 0; j < d + 1; j++)
                    {
                        ball.SetDoorCritter(mDoorDisplayValues[d].mAvgPos * (1 + mBallRadius * 2));
                    }
                    mDoorRequestCritters[d] = d + 1;
                }
            }

            for (int j = 0; j < info.mSpawnObjects.Length; j++)
            {
                // Buckets spawned before the checkpoint spawn again; ActivateObjectSpawn appends
                // their pieces to the end of mArbitraryObjects.
                if (info.mSpawnObjects[j])
                {
                    ActivateObjectSpawn((Pieces.PieceType)((int)Pieces.PieceType.Spawn_Trigger_Area1 + j));
                }
            }
            foreach (int idx in info.mPieceCollsionsA)
            {
                // A stored index is used only if it still exists and holds the same piece type.
                // Such pieces get Pieces.sNewLineCollisions as their line list.
                if (idx < mArbitraryObjects.Count && mArbitraryObjects[idx].mPieceType == info.mPieceTypes[idx])
                {
                    mArbitraryObjects[idx].mLineCollisions = Pieces.sNewLineCollisions;
                }
            }
            foreach (Pieces piece in mArbitraryObjects)
            {
                // Each piece receives the last boss trigger to set itself up from.
                piece.InitPieceFromCheckPoint(info.mLastBossTrigger);
            }
        }

        /// <summary>
        /// Slot 0 in multiplayer; falls back to the level start.
        /// </summary>
        public Vector3 GetCheckpointPosition(int slot)
        {
            if (mCheckpoint[slot] != null)
            {
                return mCheckpoint[slot].mPos;
            }
            return mStartingPos;
        }

        /// <summary>
        /// Camera rotation is 0 at the level start.
        /// </summary>
        public Vector3 GetCheckpointRotation(int slot, out float cameraRotation)
        {
            if (mCheckpoint[slot] != null)
            {
                cameraRotation = mCheckpointCamRot[slot];
                return mCheckpointRot[slot];
            }
            cameraRotation = 0;
            return mStartingRot;
        }

        /// <summary>
        /// Brings in the pieces of a spawn area (Spawn_Trigger_Area1..5 = buckets 0..4). They were
        /// taken out before the board's setup loop, so they are set up here as SetupBoard would.
        /// </summary>
        public void ActivateObjectSpawn(Pieces.PieceType trigger)
        {
            // The bucket index is the trigger's offset from Spawn_Trigger_Area1, so
            // Spawn_Trigger_Area3 reads bucket 2.
            List<Pieces> spawn = mArbitrarySpawnObjects[(int)trigger - (int)Pieces.PieceType.Spawn_Trigger_Area1];
            // An already spawned bucket is empty, so a second trigger does nothing.
            if (spawn.Count == 0)
            {
                return;
            }
            int first = mArbitraryObjects.Count;
            foreach (Pieces piece in spawn)
            {
                // Each piece is set up with the index it will have in the list.
                piece.Setup(mGame, this, mArbitraryObjects.Count);
                piece.SetupPieceCollision();
                mArbitraryObjects.Add(piece);
            }
            spawn.Clear();
            // Models are loaded after all new pieces are in the list, and before their custom
            // init.
            mGame.mArtManager.LoadPieceModels(this);
            for (int i = first; i < mArbitraryObjects.Count; i++)
            {
                Pieces piece = mArbitraryObjects[i];
                piece.InitCustomPiece(i);
                // The appear effect sits above the piece: it is pushed out along the piece's
                // position by one ball radius plus the piece's height and its ray-cast height
                // divided by the board scale.
                mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.ObjectAppear,
                    piece.mPos * (1 + mBallRadius + piece.mHeight + piece.mRayCastHeight / mScale), piece.mRot,
                    mBallRadius, mCenterPos, mScale, 0, piece, mLevelNo, mLevelInfo.mInverted);
            }
        }

        /// <summary>
        /// Sets the player's cloud overlay strength goal; DrawOverlayTextures uses the eased value.
        /// Other piece types leave it unchanged.
        /// </summary>
        public void SetEnviroEffect(int playerNo, Pieces.PieceType pieceType)
        {
            switch (pieceType)
            {
                case Pieces.PieceType.EnviroFX100: mEnviroEffectTarget[playerNo] = 1.0f; break;
                case Pieces.PieceType.EnviroFX75: mEnviroEffectTarget[playerNo] = 0.75f; break;
                case Pieces.PieceType.EnviroFX50: mEnviroEffectTarget[playerNo] = 0.5f; break;
                case Pieces.PieceType.EnviroFX25: mEnviroEffectTarget[playerNo] = 0.25f; break;
                case Pieces.PieceType.EnviroFX15: mEnviroEffectTarget[playerNo] = 0.15f; break;
                case Pieces.PieceType.EnviroFX0: mEnviroEffectTarget[playerNo] = 0.0f; break;
            }
        }

        public void ArrowIndicatorDisable(int playerNo)
        {
            mArrowHUDIndicator[playerNo] = false;
        }

        public void ArrowIndicatorEnable(int playerNo)
        {
            mArrowHUDIndicator[playerNo] = true;
        }

        /// <summary>
        /// A race finishes on a finish line crossed after the line before it.
        /// </summary>
        public void TriggerFinishLine(Pieces.PieceType pieceType, int playerNo)
        {
            if (pieceType == Pieces.PieceType.MPPreFinishLine)
            {
                mRaceModePreLineHit[playerNo] = true;
                return;
            }
            if (!mRaceModePreLineHit[playerNo])
            {
                return;
            }
            // The pre-line flag is used up, so the next finish needs the pre-line again.
            mRaceModePreLineHit[playerNo] = false;
            Ball ball = GetBallAtIndex(playerNo);
            ball.mEndPosition = ball.mPlayerPosition;
            ball.mState = Ball.BallState.EndStart;
            // Place is one more than the number of players already placed: with one finished, this
            // player is 2nd.
            int place = 1;
            for (int i = 0; i < mRacePlace.Length; i++)
            {
                if (mRacePlace[i] > 0)
                {
                    place++;
                }
            }
            mRacePlace[playerNo] = place;
        }

        public void SetTransition(int transitionType)
        {
            mGame.mAudioManager.Play(AudioManager.SoundName.Warping);
        }

        /// <summary>
        /// A key starts the unlock animation of its locks; its door opens when the player reaches
        /// it (UpdateDoors).
        /// </summary>
        public void ItemCollected(Pieces.PieceType pieceType)
        {
            Pieces.PieceType lockType = Pieces.PieceType.None;
            switch (pieceType)
            {
                case Pieces.PieceType.Item_Key_Red:
                    mRedKeyGet = true;
                    lockType = Pieces.PieceType.DoorLock_Red;
                    break;
                case Pieces.PieceType.Item_Key_Green:
                    mGreenKeyGet = true;
                    lockType = Pieces.PieceType.DoorLock_Green;
                    break;
                case Pieces.PieceType.Item_Key_Blue:
                    mBlueKeyGet = true;
                    lockType = Pieces.PieceType.DoorLock_Blue;
                    break;
            }
            foreach (Pieces piece in mArbitraryObjects)
            {
                // Only locks still at status 0 start moving; 0.01 begins the unlock animation, and
                // locks already moving are left alone.
                if (piece.mPieceType == lockType && piece.mPieceStatus == 0)
                {
                    piece.mPieceStatus = 0.01f;
                }
            }
        }

        /// <summary>
        /// A red plate turns nearby green floor lights red; SetGreenSwitch does the reverse.
        /// </summary>
        public void SetRedSwitch(Vector3 pos)
        {
            SetFloorLights(pos, RenderPieces.RenderPieceType.FloorLightGreen, RenderPieces.RenderPieceType.FloorLightRed);
        }

        public void SetGreenSwitch(Vector3 pos)
        {
            SetFloorLights(pos, RenderPieces.RenderPieceType.FloorLightRed, RenderPieces.RenderPieceType.FloorLightGreen);
        }

        /// <summary>
        /// Floor lights within three ball radii of a switched plate take the plate's colour.
        /// </summary>
        void SetFloorLights(Vector3 pos, RenderPieces.RenderPieceType from, RenderPieces.RenderPieceType to)
        {
            float range = mBallRadius * 3;
            foreach (RenderPieces renderPiece in mRenderPieceSystem.mRenderPieces)
            {
                if (renderPiece.mPieceType == from && (renderPiece.mPos - pos).LengthSquared() < range * range)
                {
                    renderPiece.mPieceType = to;
                }
            }
        }

        /// <summary>
        /// Launches one burst now and queues two seconds of follow-ups. UpdateTimers fires four
        /// more, at 2, 1.5, 1 and 0.5, for five in all.
        /// </summary>
        public void CreateEndParticleEffects()
        {
            mFireWorksFireOffTimer = 2;
            LaunchFirework();
            mGame.mAudioManager.Play(AudioManager.SoundName.Fireworks);
        }

        /// <summary>
        /// Places a burst around the first ball. It sits six to ten ball radii out along the ball's
        /// position, and up to four radii to either side along its heading and the sideways axis.
        /// </summary>
        void LaunchFirework()
        {
            Ball ball = GetFirstBall();
            // The cross product of position and heading gives the direction across the ball's
            // path.
            Vector3 side = Vector3.Cross(ball.mPlayerPosition, ball.mPlayerRotation);
            Vector3 pos = ball.mPlayerPosition * (1 + mBallRadius * (6 + 4 * (float)mParticleRandom.NextDouble())) +
                (ball.mPlayerRotation * ((float)mParticleRandom.NextDouble() - 0.5f) + side * ((float)mParticleRandom.NextDouble() - 0.5f)) * mBallRadius * 8;
            mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Sparks, pos, ball.mPlayerRotation, mBallRadius, mCenterPos, mScale, 0, null, mLevelNo, mLevelInfo.mInverted);
            mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion, pos, ball.mPlayerRotation, mBallRadius * 0.5f, mCenterPos, mScale, 0, null, mLevelNo, mLevelInfo.mInverted);
        }

        /// <summary>
        /// Packs a 0..1 value into all four bytes of a colour. 0.5 gives 127 (0x7F) in each byte,
        /// so 0x7F7F7F7F; values outside 0..1 are clamped.
        /// </summary>
        static uint AlphaColor(float alpha)
        {
            uint value = (uint)(Math.Min(1, Math.Max(0, alpha)) * 255);
            return value << 24 | value << 16 | value << 8 | value;
        }

        /// <summary>
        /// A quad in the HUD's clip space (-1..1), centred on x, y.
        /// </summary>
        void DrawHUDTexture(Texture2D texture, float x, float y, float halfWidth, float halfHeight, uint color)
        {
            // Corners in the order (-w,-h), (-w,+h), (+w,-h), (+w,+h), the same order
            // DrawFacingTexture uses.
            mGame.mRender.DrawTexture(texture, new Vector3(x - halfWidth, y - halfHeight, 0), new Vector3(x - halfWidth, y + halfHeight, 0),
                new Vector3(x + halfWidth, y - halfHeight, 0), new Vector3(x + halfWidth, y + halfHeight, 0), color);
        }

        /// <summary>
        /// Draws the shared HUD once per frame: score, crystals, critters, clock, combo, keys, the
        /// timed marks and banners, then the score numbers in flight and any character dialog.
        /// Strings use pixel positions, and textures use the -1..1 clip space.
        /// </summary>
        public void DrawHUD(GraphicsDeviceManager graphics)
        {
            if (!mInitialized)
            {
                return;
            }
            Render render = mGame.mRender;
            Vector2 scorePos = new Vector2(20, 8);

            // The score text grows by half of MainGame's score scale; at scale 1 it is 50% bigger.
            render.DrawHeadingString(((int)mGame.mTotalScore).ToString(), scorePos, 0xFFFFFFFF, 0.6f * (1 + mGame.mScoreScale * 0.5f), 0);

            // The crystal count flashes yellow for a moment after each pickup.
            DrawHUDTexture(mGame.mCrystal, -0.9f, 0.8f, 0.03f, 0.05f, 0xFFFFFFFF);
            render.DrawNormalString(GetNumCrystalsCollected() + "/" + GetTotalCrystals(), new Vector2(40, 38),
                mCrystalFlashTimeLeft > 0 ? 0xFF00FFFF : 0xFFFFFFFF, 0.6f, 0);

            // The critter counter slides in while critters are being shown.
            float critterSlide = (1 - mGame.GetSmoothTransition(mGame.mCritterSlideValue)) * 0.3f;
            DrawHUDTexture(mGame.mHUDCritter, -0.9f - critterSlide, 0.66f, 0.03f, 0.05f, 0xFFFFFFFF);
            string critters = mGame.mNumCritters.ToString();
            if (mLevelInfo.mCrittersToFinish > 0)
            {
                critters += "/" + mLevelInfo.mCrittersToFinish;
            }
            render.DrawNormalString(critters, new Vector2(40 - critterSlide * 400, 72), 0xFFFFFFFF, 0.6f, 0);
            if (mCheckMarkBlend > 0)
            {
                // The check mark grows and fades in with mCheckMarkBlend.
                DrawHUDTexture(mGame.checkMark, -0.7f - critterSlide, 0.66f, 0.025f * mCheckMarkBlend, 0.045f * mCheckMarkBlend, AlphaColor(mCheckMarkBlend));
            }

            // The clock turns red and pulses through the last seconds.
            DrawHUDTexture(mGame.mTimeTexture, -0.06f, 0.92f, 0.03f, 0.05f, 0xFFFFFFFF);
            uint timeColor = mGame.mTimeRemaining < kTimerWarning ? 0xFF0000FF : 0xFFFFFFFF;
            // mWarningTime holds the rounded-up seconds from UpdateLevelTimer; the text swells by
            // up to 30% on each tick.
            render.DrawHeadingString(mWarningTime.ToString(), new Vector2(405, 8), timeColor, 0.6f * (1 + mTimerWarningTimer * 0.3f), 0);

            if (mGame.mComboSlideValue > 0)
            {
                // Slides in from 150 pixels to the right as the combo slide value reaches 1.
                float comboSlide = (1 - mGame.GetSmoothTransition(mGame.mComboSlideValue)) * 150;
                render.DrawHeadingString("x" + (int)mGame.mComboMultiplier, new Vector2(740 + comboSlide, 8), 0xFF00FFFF, 0.6f, 0);
                render.DrawNormalString(mGame.mComboValue.ToString(), new Vector2(740 + comboSlide, 40), 0xFFFFFFFF, 0.5f, 0);
                if (mGame.mComboMeterValue > 0)
                {
                    // Fill is the share of combo time left: 1.5 of 3 seconds fills half of the
                    // 0.25-wide bar.
                    float fill = Math.Min(1, mGame.mComboTimer / kComboTime) * mGame.mComboMeterValue;
                    mGame.mRender.DrawTexture(mGame.mHUDMeter, new Vector3(0.7f, 0.7f, 0), new Vector3(0.7f, 0.74f, 0),
                        new Vector3(0.7f + 0.25f * fill, 0.7f, 0), new Vector3(0.7f + 0.25f * fill, 0.74f, 0), AlphaColor(mGame.mComboMeterValue));
                }
            }

            bool[] keys = new bool[] { mRedKeyGet, mGreenKeyGet, mBlueKeyGet };
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i])
                {
                    // Key icons are object textures 5, 6 and 7, placed 0.08 apart.
                    DrawHUDTexture(mGame.mObjectTextures[5 + i], 0.4f + i * 0.08f, 0.9f, 0.03f, 0.05f, 0xFFFFFFFF);
                }
            }

            if (mCheckPointFade > 0)
            {
                DrawHUDTexture(mGame.checkMark, 0, 0.5f, 0.06f, 0.1f, AlphaColor(mCheckPointFade));
            }
            if (mCritterTargetReached > 0)
            {
                // Size and alpha both follow GameMath.GetValueFromZeroToOneToZero of the banner
                // progress.
                float size = GameMath.GetValueFromZeroToOneToZero(mCritterTargetReached, 0.2f);
                DrawHUDTexture(mGame.mCritterBlueCheck, 0, 0.3f, 0.12f * size, 0.2f * size, AlphaColor(size));
            }
            if (mBossTargetReached > 0)
            {
                float size = GameMath.GetValueFromZeroToOneToZero(mBossTargetReached, 0.2f);
                DrawHUDTexture(mGame.mBossSymbol, 0, 0.3f, 0.12f * size, 0.2f * size, AlphaColor(size));
            }
            if (mPortalHUDOn[0])
            {
                // The key hints use the key icons; the portal hint the portal texture.
                Texture2D hint = mPortalHUDNo[0] < 3 ? mGame.mObjectTextures[5 + mPortalHUDNo[0]] : mGame.mPortal;
                // The hint fades out during its last second.
                DrawHUDTexture(hint, 0, -0.6f, 0.06f, 0.1f, AlphaColor(Math.Min(1, mPortalHUDTimer[0])));
            }
            for (int i = 0; i < mNumPlayers; i++)
            {
                if (mRacePlace[i] > 0)
                {
                    // Place strings and colours are indexed by place - 1; each player's place sits
                    // 425 pixels further right.
                    render.DrawHeadingString(mPlaceStr[mRacePlace[i] - 1], new Vector2(180 + 425 * i, 200), mPlaceCol[mRacePlace[i] - 1], 1.0f, 0);
                }
            }
            if (mTutorialDisplayPos > 0)
            {
                // Slides in from 1.2 units to the right as mTutorialDisplayPos reaches 1.
                float slide = (1 - mGame.GetSmoothTransition(mTutorialDisplayPos)) * 1.2f;
                DrawHUDTexture(mGame.mTutorialTextures[mTutorialNum], 0.6f + slide, -0.5f, 0.35f, 0.3f, 0xFFFFFFFF);
            }

            // Scores that have left the world fly up into the score counter.
            for (int i = 0; i < kMaxFloatingNumbers; i++)
            {
                if (mFloatingNumberScreenTimer[i] > 0)
                {
                    // Moves from where the number left the world to the score counter. Alpha is
                    // full for the first quarter of the flight, then fades to a quarter.
                    float t = mGame.GetSmoothTransition(1 - mFloatingNumberScreenTimer[i]);
                    render.DrawNormalString(mFloatingNumberScreenValue[i].ToString(), mFloatingNumberScreenPosition[i] * (1 - t) + scorePos * t,
                        AlphaColor(mFloatingNumberScreenTimer[i] + 0.25f), 0.5f, 0);
                }
            }

            if (mCharacterDialog != null)
            {
                mCharacterDialog.Draw(render);
            }
        }

        /// <summary>
        /// Per-player world overlays drawn as camera-facing quads: rising score numbers and the
        /// instruction bubble over the ball.
        /// </summary>
        public void DrawOverlayHUD(GraphicsDevice device, int playerNo, int pass)
        {
            if (!mInitialized)
            {
                return;
            }
            // Score numbers rise off the surface as they fade.
            for (int i = 0; i < kMaxFloatingNumbers; i++)
            {
                // Numbers with player -1 show in every view.
                if (mFloatingNumberTimer[i] > 0 && (mFloatingNumberPlayerNo[i] == playerNo || mFloatingNumberPlayerNo[i] == -1))
                {
                    Vector3 up = mFloatingNumberPosition[i] - mCenterPos;
                    up.Normalize();
                    // Over its second, the number rises three scaled ball radii outward from the
                    // board centre. Alpha is full for the first half second, then fades.
                    Vector3 pos = mFloatingNumberPosition[i] + up * mBallRadius * mScale * 3 * (1 - mFloatingNumberTimer[i]);
                    DrawNumber(playerNo, mFloatingNumberValue[i], pos, mFloatingNumberSize[i], 0, AlphaColor(mFloatingNumberTimer[i] * 2));
                }
            }

            // Inside an instruction area a "press A" bubble floats over the ball.
            if (mInstructionsOn[playerNo])
            {
                Vector3 right, camUp;
                GetCameraAxes(playerNo, out right, out camUp);
                float size = mBallRadius * mScale * 1.5f;
                Vector3 pos = GetBallAtIndex(playerNo).GetCalculatedPositionWithZ() + camUp * size * 2.5f;
                // Two layers, each 0.6 times the size of the one before.
                for (int i = 0; i < 2; i++)
                {
                    DrawFacingTexture(mGame.mInstructionTextures[i], pos, right, camUp, size, 0xFFFFFFFF);
                    size *= 0.6f;
                }
                // Cleared after drawing, so the bubble shows only on frames where mInstructionsOn
                // is set again.
                mInstructionsOn[playerNo] = false;
            }
        }

        /// <summary>
        /// A drifting cloud layer between the camera and the ball, as strong as the player's
        /// environment effect (EnviroFX lines); the red clouds belong to the parallel world.
        /// </summary>
        public void DrawOverlayTextures(GraphicsDevice device, int playerNo)
        {
            if (!mInitialized || mEnviroEffectValue[playerNo] <= 0)
            {
                return;
            }
            // Builds the camera axes here in the same way GetCameraAxes does, but keeps the
            // distance for sizing.
            Camera cam = CameraManager.GetCamera(playerNo);
            Vector3 toBall = cam.CameraTarget - cam.CameraPosition;
            float dist = toBall.Length();
            toBall /= dist;
            Vector3 camUp = cam.CameraUp;
            camUp.Normalize();
            Vector3 right = Vector3.Cross(toBall, camUp);
            float size = dist * 0.75f;
            // Halfway to the target, swaying sideways by a quarter of its size on a slow sine (one
            // cycle about every 126 seconds).
            Vector3 pos = cam.CameraPosition + toBall * dist * 0.5f + right * (float)Math.Sin(mGenericTimer * 0.05f) * size * 0.25f;
            // Texture 1 in the parallel world, otherwise texture 0; alpha is 30% of the eased
            // effect.
            Texture2D cloud = mGame.mInParallelWorld[playerNo] ? mGame.mEnviroTextures[1] : mGame.mEnviroTextures[0];
            DrawFacingTexture(cloud, pos, right, camUp, size, AlphaColor(mEnviroEffectValue[playerNo] * 0.3f));
        }

        /// <summary>
        /// Runs after the camera is built: score numbers whose time in the world is over are moved
        /// to the screen, where DrawHUD flies them to the counter.
        /// </summary>
        public void UpdateHUDPreRender(GraphicsDevice device)
        {
            if (!mInitialized)
            {
                return;
            }
            // Projects with player 0's camera, whichever view the number belongs to.
            Camera cam = CameraManager.GetCamera(0);
            Viewport viewport = device.Viewport;
            Matrix projection = cam.GetProjectionMatrix(mGame.mRender.graphics, viewport);
            Matrix view = cam.GetViewMatrix();
            for (int i = 0; i < kMaxFloatingNumbers; i++)
            {
                // Each number transfers once: the world value is zeroed, so a score of zero never
                // flies to the counter.
                if (mFloatingNumberTimer[i] <= 0 && mFloatingNumberValue[i] != 0)
                {
                    Vector3 screen = viewport.Project(mFloatingNumberPosition[i], projection, view, Matrix.Identity);
                    mFloatingNumberScreenPosition[i] = mGame.mRender.ConvertFromScreenToCoord(new Vector2(screen.X, screen.Y));
                    mFloatingNumberScreenValue[i] = mFloatingNumberValue[i];
                    mFloatingNumberScreenTimer[i] = 1;
                    mFloatingNumberValue[i] = 0;
                }
            }
        }

        /// <summary>
        /// Draws value as camera-facing digits centred on pos, at least minDigits long.
        /// </summary>
        public void DrawNumber(int playerNo, int value, Vector3 pos, float size, int minDigits, uint color)
        {
            Vector3 right, camUp;
            GetCameraAxes(playerNo, out right, out camUp);
            float halfSize = mBallRadius * mScale * size * 0.5f;
            // Negative values show as 0; the value 7 with minDigits 2 becomes 07.
            string digits = Math.Max(0, value).ToString().PadLeft(minDigits, '0');
            // Digits are spaced 2.4 half-sizes apart, so starting 1.2 half-sizes to the left per
            // extra digit centres them on pos.
            Vector3 start = pos - right * halfSize * 1.2f * (digits.Length - 1);
            for (int i = 0; i < digits.Length; i++)
            {
                // Each digit character minus '0' picks its texture from mFontNumWhite.
                DrawFacingTexture(mGame.mFontNumWhite[digits[i] - '0'], start + right * halfSize * 2.4f * i, right, camUp, halfSize, color);
            }
        }

        /// <summary>
        /// The screen's right and up directions in the player's view.
        /// </summary>
        static void GetCameraAxes(int playerNo, out Vector3 right, out Vector3 up)
        {
            Camera cam = CameraManager.GetCamera(playerNo);
            Vector3 toTarget = cam.CameraTarget - cam.CameraPosition;
            toTarget.Normalize();
            up = cam.CameraUp;
            up.Normalize();
            // Right is forward × up, with both normalised first.
            right = Vector3.Cross(toTarget, up);
        }

        /// <summary>
        /// A square facing the camera (right and up from GetCameraAxes), halfSize from pos to each side.
        /// </summary>
        void DrawFacingTexture(Texture2D texture, Vector3 pos, Vector3 right, Vector3 up, float halfSize, uint color)
        {
            // Corners (-r,-u), (-r,+u), (+r,-u), (+r,+u) about pos, the same order as
            // DrawHUDTexture.
            mGame.mRender.DrawTexture(texture, pos - right * halfSize - up * halfSize, pos - right * halfSize + up * halfSize,
                pos + right * halfSize - up * halfSize, pos + right * halfSize + up * halfSize, color);
        }

        #region Camera

        /// <summary>
        /// Advances the per-player camera blends. The bound camera fades in over two seconds and
        /// out over one, and a type change cross-fades over about two seconds. An auto-rotation
        /// blend runs for 2.5 seconds, the up offset fades out in camera type 3, and the zoom eases
        /// from origin to target.
        /// </summary>
        void UpdateCamera(float time,int playerNo)
        {
            if (mCameraBound[playerNo])
            {
                mCameraBlend[playerNo] = Math.Min(1, mCameraBlend[playerNo] + time/2);

                if (mCameraTransitionBlend[playerNo] > 0)
                {
                    // The transition starts at 0.01 (SetCameraPosition) and resets to 0 when it
                    // reaches 1, which ends the cross-fade.
                    mCameraTransitionBlend[playerNo] = Math.Min(1, mCameraTransitionBlend[playerNo] + time/2);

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
    
                // The rotation request clears itself once its blend completes.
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
            // Idle zoom: origin and target agree, so a new goal may be picked.
            if (Math.Abs(mCameraZoomTarget[playerNo] - mCameraZoomOrigin[playerNo]) < float.Epsilon)
            {
                //No work left to do, do we have a controller zoom target instead?
                float newZoom = mCameraZoom[playerNo];

                // Once a ball animation transition has completed and its delay has run out, the
                // goal becomes 0.85; otherwise it is the piece zoom from SetCameraZoom.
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
                    // A new goal restarts the transition from 0, while origin keeps the old zoom.
                    mCameraZoomTarget[playerNo] = newZoom;
                    mCameraZoomTransition[playerNo] = 0;
                }
            }
            else
            {
                // The zoom takes about 1.5 seconds normally, and two seconds once the ball
                // animation transition is complete.
                float time2 = 0.66f;
                if (GetBallAtIndex(playerNo).mBallAnimTransition >= 1)
                {
                    time2 = 1/2f;
                }
                mCameraZoomTransition[playerNo] = Math.Min(1, mCameraZoomTransition[playerNo] + time * time2);
                if (mCameraZoomTransition[playerNo] >= 1)
                {
                    // At the end, origin catches up with target, which returns to the idle branch.
                    mCameraZoomOrigin[playerNo] = mCameraZoomTarget[playerNo];
                }
            }
            float t = mGame.GetSmoothTransition(mCameraZoomTransition[playerNo]);
            // At transition 0 this is the origin and at 1 the target, shaped by
            // GetSmoothTransition.
            mCameraZoomValue[playerNo] = mCameraZoomTarget[playerNo] * t + mCameraZoomOrigin[playerNo] * (1 - t);
        }
        /// <summary>
        /// Starts an auto-rotation toward the nearest CameraRotate piece once. Later calls do
        /// nothing until SetCameraIgnoreState clears the flag, which is set even when no piece is
        /// found.
        /// </summary>
        public void SetCameraRotation(int playerNo)
        {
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
        /// <summary>
        /// Only a CameraRotate piece within six ball radii of the ball counts. The ball's rotations
        /// are zeroed before the auto-rotation, and the flag then blocks SetCameraRotation.
        /// </summary>
        public void SetCheckpointCamera(int playerNo)
        {
            //get rotation from first switch in display order at right distance away?
            Pieces closest = FindClosestPiece(playerNo, Pieces.PieceType.CameraRotate, Pieces.PieceType.CameraRotate);
            if (closest != null)
            {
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
        /// <summary>
        /// Binds the player to the nearest camera-system render piece. The camera type is that
        /// piece's enum value minus 50, or 0 if none is found. Types 1 and 2 pick the fast and boss
        /// cases in the camera getters; any other type picks the overhead case, and type 3 also
        /// fades the up offset in UpdateCamera.
        /// </summary>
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
                mCameraType[playerNo] = (int)closest.mPieceType - 50;
            }

            // A cross-fade runs only when the camera was already bound and the type changes; a
            // fresh binding fades in through mCameraBlend instead.
            if (isBound && old != mCameraType[playerNo])
            {
                mCameraTransitionPrevType[playerNo] = old;
                mCameraTransitionBlend[playerNo] = 0.01f;//start it outg
            }
        }
        public void SetCameraRevert(int playerNo)
        {
            // Unbinding lets mCameraBlend fall back to the free camera over one second.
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

        /// <summary>
        /// The boss cut-scene up vector blends between its start and its target; otherwise it is
        /// the ball system's camera up. Before setup this returns the cross of Y and X, which is
        /// (0, 0, -1).
        /// </summary>
        public Vector3 GetUpVector(int ballIdx)
        {
            if (!mInitialized)
            {
                return Vector3.Cross(new Vector3(0, 1, 0), new Vector3(1, 0, 0));
            }
            if (mBossNISActivated)
            {
                float nisBlend = mGame.GetSmoothTransition(mBossNISTimer);
                return mBossNISLookUp[ballIdx] * (1 - nisBlend) + mBossNISLookUpTarget[ballIdx] * nisBlend;
            }
            Vector3 up = mBallSystem.GetUpCameraVector(ballIdx);
            return GetSpecialCamUp(up);
        }

        /// <summary>
        /// The point that player ballIdx's camera looks at. The boss cut-scene takes priority, then
        /// a piece cut-scene. Otherwise it is the ball position lifted along up, blended into the
        /// bound camera, offset for floor height, shaken, replaced on inverted levels, and finally
        /// passed through the special camera.
        /// </summary>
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
                // Clamped to 1, so during the hold (timer 1 to 2) the camera rests on the target.
                float sequenceBlend = mGame.GetSmoothTransition(Math.Min(1, mNISSequenceTimer));
                return GetSpecialCamLookAt(mNISLookAtPrev[ballIdx] * (1 - sequenceBlend) + mNISLookAtTarget[ballIdx] * sequenceBlend);
            }

            var ball = mBallSystem.GetBallAtIndex(ballIdx);
            Vector3 up = GetUpVector(ballIdx);
            float upOffset = 0.05f;
            // Later cases override earlier ones: a moon 0 board with a ball radius of 0.03 or more
            // always gets -0.2.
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
            // Zooming in raises the offset: zoom 0.85 adds 0.0375, so the default 0.05 becomes
            // 0.0875 before the up blend scales it.
            upOffset += (1 - zoom) * 0.25f;
            upOffset *= mCameraUpBlend[ballIdx];

            Vector3 lookAt = up * upOffset + ball.mPlayerPosition;

            if (mCameraBlend[ballIdx] > 0)
            {
                float blend = mGame.GetSmoothTransition(mCameraBlend[ballIdx]);
                Vector3 boundLookAt = Vector3.Zero;
                if (mCameraType[ballIdx] == 2)
                {
                    // Boss camera: a quarter of the way toward a point that is itself
                    // mBossCameraInterpolate of the way to the boss camera position.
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

            // Floor height shifts the point along its own outward direction, scaled by the board
            // scale.
            Vector3 floorDir = lookAt;
            floorDir.Normalize();
            lookAt += ball.mFloorCameraPosition * floorDir * mScale;
            // In these states, the ball's height above the floor is added as well.
            if (ball.mState == Ball.BallState.BombExploding || ball.mState == Ball.BallState.BoomExploding || ball.mState == Ball.BallState.Transport)
            {
                lookAt += (ball.mBallZ - ball.mFloorPosition) * floorDir * mScale;
            }

            if (mCameraShakeCurrent[ballIdx] > 0)
            {
                // The shake moves the point by at most 0.001 along heading, up and outward, at
                // three different frequencies.
                float shakeSize = 0.001f;
                Vector3 rotation = ball.mPlayerRotation;
                float shake = Math.Min(1, mCameraShakeCurrent[ballIdx]);
                lookAt += (float)Math.Sin(mCameraShakeValue * 100) * rotation * shake * shakeSize;
                lookAt += (float)Math.Cos(mCameraShakeValue * 150) * up * shake * shakeSize;
                lookAt += (float)Math.Cos(mCameraShakeValue * 200) * ball.mPlayerPosition * shake * shakeSize;
            }

            // Inverted levels outside the editor keep none of the above except the up vector.
            if (mLevelInfo.mInverted && !IsInEditor())
            {
                lookAt = ball.mPlayerPosition * mScale;
                lookAt += up * 0.1f;
            }
            // mCenterPos is added last; every term above in this path is relative to the board
            // centre.
            return GetSpecialCamLookAt(lookAt + mCenterPos);
        }

        /// <summary>
        /// Camera position for player ballIdx, built like GetLookAtPosition. Cut-scenes take
        /// priority. Otherwise a direction from the ball system's look-from normal is pulled down
        /// the up vector and scaled to a distance chosen by board and player count. Floor,
        /// inverted-level and ball-zoom adjustments follow, then the special camera.
        /// </summary>
        public Vector3 GetLookFromPosition(int ballIdx)
        {
            if (!mInitialized)
            {
                return new Vector3(0, 0, 2);
            }
            if (mBossNISActivated)
            {
                float nisBlend = mGame.GetSmoothTransition(mBossNISTimer);
                return GetSpecialCamLookFrom(mBossNISLookFrom[ballIdx] * (1 - nisBlend) + mBossNISLookFromTarget[ballIdx] * nisBlend);
            }
            if (mNISPieceSequence)
            {
                float sequenceBlend = mGame.GetSmoothTransition(Math.Min(1, mNISSequenceTimer));
                // Direction and length blend separately, so the camera's distance from the origin
                // moves evenly between the two ends instead of dipping as a straight-line blend
                // would.
                float sequenceLength = mNISLookFromPrev[ballIdx].Length() * (1 - sequenceBlend) + mNISLookFromTarget[ballIdx].Length() * sequenceBlend;
                Vector3 sequenceDir = mNISLookFromPrev[ballIdx] * (1 - sequenceBlend) + mNISLookFromTarget[ballIdx] * sequenceBlend;
                sequenceDir.Normalize();
                return GetSpecialCamLookFrom(sequenceDir * sequenceLength);
            }

            var ball = mBallSystem.GetBallAtIndex(ballIdx);
            Vector3 up = GetUpVector(ballIdx);
            float height = 0.515f;
            float distance = 2.15f;
            // Distances and heights depend on the board; later cases override earlier ones.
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
            // Default trace: 2.15 × 0.85 = 1.8275 distance and 0.515 × 0.95 ≈ 0.489 height, both
            // then scaled by zoom.
            distance *= 0.85f;
            height *= 0.95f;
            float baseDistance = distance;
            float zoom = mCameraZoomValue[ballIdx];
            distance *= zoom;
            height *= zoom;

            // Only the direction of this vector matters, since it is normalised below. The up
            // blend is applied after this line, so it only affects the bound camera's offsets.
            Vector3 lookFrom = GetLookFromNormalVector(ballIdx) - up * height * mScale;
            height *= mCameraUpBlend[ballIdx];

            // The boss camera (type 2) keeps the free camera's position.
            if (mCameraBlend[ballIdx] > 0 && mCameraType[ballIdx] != 2)
            {
                float blend = mGame.GetSmoothTransition(mCameraBlend[ballIdx]);
                Vector3 overheadFrom = GetLookFromNormalVector(ballIdx) * 1.25f - up * height * 0.4f;
                // Overhead pulls back by up to 0.25, while fast pulls in by mCamFastFromScalePost.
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
                    distance = prevDistance * (1 - transition) + distance * transition;
                }
                // Bound distances come from the unzoomed base, so the zoom is applied again here.
                distance *= zoom;
                lookFrom = lookFrom * (1 - blend) + boundFrom * blend;
            }

            lookFrom.Normalize();
            lookFrom *= distance * mLevelInfo.mCameraScale;
            // Two players sit 5% further back; three or more at 55% of the distance.
            if (mNumPlayers == 2)
            {
                lookFrom *= 1.05f;
            }
            if (mNumPlayers >= 3)
            {
                lookFrom *= 0.55f;
            }

            Vector3 floorDir = lookFrom;
            floorDir.Normalize();
            lookFrom += ball.mFloorCameraPosition * floorDir * mScale;
            if (ball.mState == Ball.BallState.BombExploding || ball.mState == Ball.BallState.BoomExploding || ball.mState == Ball.BallState.Transport)
            {
                lookFrom += (ball.mBallZ - ball.mFloorPosition) * floorDir * mScale;
            }

            // Inverted levels put the camera on the far side at 2.7 / 1.75 of the ball position,
            // negated, then dropped 0.4 along up.
            if (mLevelInfo.mInverted && !IsInEditor())
            {
                lookFrom = ball.mPlayerPosition * mScale;
                lookFrom /= 1.75f;
                lookFrom = -lookFrom * 2.7f;
                lookFrom -= up * 0.4f;
            }

            // A positive ball zoom scale slides the camera toward its look-at point; at 1 the two
            // coincide.
            if (ball.mCameraZoomScale > 0)
            {
                float zoomScale = ball.mCameraZoomScale;
                Vector3 lookAt = GetLookAtPosition(ballIdx) - mCenterPos;
                lookFrom = lookFrom * (1 - zoomScale) + lookAt * zoomScale;
            }
            return GetSpecialCamLookFrom(lookFrom + mCenterPos);
        }

        #endregion

        /// <summary>
        /// 3D grid of collision-line lists, where cells can be null; OpenDoor removes door lines
        /// from every cell.
        /// </summary>
        public List<Pieces.LineCollision>[, ,] mCollisionOptimizer;

        #endregion

        #region Timing + Score

        private float mPreTransitionDirMove, mPreTransitionUpMove, mPreTransitionAcrossMove;

        /// <summary>
        /// Adds score to the total, to the player's total when playerNo is 0 or more, and to the
        /// accumulated score. It also pops the score counter and starts a floating number at pos.
        /// With playerNo -1, the number shows in every view.
        /// </summary>
        public void AddScore(Vector3 pos, int score, int playerNo, ScoreSize size)
        {
            mGame.mTotalScore += score;
            if (playerNo >= 0)
            {
                mGame.mTotalScorePlayer[playerNo] += score;
            }
            mGame.mAccumulatedScore += score;

            // The score counter pops by the size of the award; MainGame eases it back.
            float pop = 0.25f;
            if (size == ScoreSize.Medium)
            {
                pop = 0.5f;
            }
            if (size == ScoreSize.Large)
            {
                pop = 1.0f;
            }
            // The largest pending pop wins, so a small award does not cut a large one short.
            mGame.mScoreScaleTarget = Math.Max(mGame.mScoreScaleTarget, pop);

            for (int i = 0; i < kMaxFloatingNumbers; i++)
            {
                if (mFloatingNumberTimer[i] <= 0)
                {
                    mFloatingNumberTimer[i] = 1;
                    mFloatingNumberValue[i] = score;
                    mFloatingNumberPosition[i] = pos;
                    mFloatingNumberPlayerNo[i] = playerNo;
                    // Number size follows the pop: small 1.25, medium 1.5, large 2.
                    mFloatingNumberSize[i] = 1 + pop;
                    break;
                }
            }
        }

        /// <summary>
        /// Counts a crystal pickup for playerNo, keeps the combo alive for kComboTime, and scores
        /// kCrystalScore per crystal times the multiplier.
        /// </summary>
        public void IncrementCrystalCollected(CrystalTypes crystalType, int playerNo, Vector3 pos, int amount = 1)
        {
            mNumCrystalsCollectedPlayer[playerNo] += amount;
            mCrystalFlashTimeLeft = 1;

            // Every pickup keeps the combo alive; each kComboStep pickups raise the multiplier.
            mGame.mComboValue++;
            mGame.mComboMaxValue = Math.Max(mGame.mComboMaxValue, mGame.mComboValue);
            mGame.mComboTimer = kComboTime;
            // Integer division: combo 4 gives ×1, 5 gives ×2, 12 gives ×3, and 25 or more gives
            // ×6.
            mGame.mComboMultiplier = Math.Min(kMaxComboMultiplier, 1 + mGame.mComboValue / kComboStep);
            // The sound is queued only when the combo reaches exactly kComboStep, the first step
            // up.
            if (mGame.mComboValue == kComboStep)
            {
                mComboAudioDelay = 0.5f;
            }

            // Pickups of more than one crystal score with the large pop.
            AddScore(pos, (int)(kCrystalScore * amount * mGame.mComboMultiplier), playerNo, amount > 1 ? ScoreSize.Large : ScoreSize.Small);
        }

        /// <summary>
        /// Sums the per-player counts over active players only.
        /// </summary>
        public int GetNumCrystalsCollected()
        {
            int count = 0;
            for (int i = 0; i < mNumPlayers; i++)
            {
                count += mNumCrystalsCollectedPlayer[i];
            }
            return count;
        }

        public int GetNumCrystalsCollectedPlayer(int playerNo)
        {
            return mNumCrystalsCollectedPlayer[playerNo];
        }

        /// <summary>
        /// Sums the level's crystal totals over every entry.
        /// </summary>
        public int GetTotalCrystals()
        {
            int count = 0;
            for (int i = 0; i < mTotalNumCrystals.Length; i++)
            {
                count += mTotalNumCrystals[i];
            }
            return count;
        }

        /// <summary>
        /// 0 before setup.
        /// </summary>
        public int GetCurrentMedalNo()
        {
            return mInitialized ? mGame.mProfile.GetMedalType(mLevelNo % kNumSections) : 0;
        }
        #endregion

        #region Collision interface (Area Detection)

        Vector2 mCheckPointHUDPosition;

        public Pieces FindClosestPiece(int playerNo, Pieces.PieceType from, Pieces.PieceType to)
        {
            return FindClosestPiece(GetBallAtIndex(playerNo).mPlayerPosition, from, to);
        }

        /// <summary>
        /// Nearest piece whose type lies in the inclusive range from..to, collected or not, or null.
        /// </summary>
        public Pieces FindClosestPiece(Vector3 pos, Pieces.PieceType from, Pieces.PieceType to)
        {
            // The player overload above measures from that player's ball.
            return FindClosest(mArbitraryObjects, pos, (int)from, (int)to, piece => (int)piece.mPieceType, piece => piece.mPos);
        }

        public RenderPieces FindClosestRenderPiece(Vector3 pos, RenderPieces.RenderPieceType from, RenderPieces.RenderPieceType to)
        {
            return FindClosest(mRenderPieceSystem.mRenderPieces, pos, (int)from, (int)to, piece => (int)piece.mPieceType, piece => piece.mPos);
        }

        /// <summary>
        /// Linear scan that keeps the item with the smallest squared distance whose type number
        /// lies in from..to inclusive. On ties the first item in list order stays, and an empty
        /// list or no match gives null.
        /// </summary>
        static T FindClosest<T>(List<T> items, Vector3 pos, int from, int to, Func<T, int> type, Func<T, Vector3> position) where T : class
        {
            T closest = null;
            float bestDist = float.MaxValue;
            foreach (T item in items)
            {
                int itemType = type(item);
                if (itemType >= from && itemType <= to)
                {
                    float dist = (position(item) - pos).LengthSquared();
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        closest = item;
                    }
                }
            }
            return closest;
        }

        /// <summary>
        /// Fast points turn twice as fast and reverse points the other way, as the gear sounds do.
        /// </summary>
        public Pieces GetNearestRotationPoint(Vector3 pos, ref float speedScale)
        {
            // Normal, fast and reverse points are the types from RotatePoint to
            // RotatePointReverse; speedScale is left unchanged when none exists.
            Pieces closest = FindClosestPiece(pos, Pieces.PieceType.RotatePoint, Pieces.PieceType.RotatePointReverse);
            if (closest != null)
            {
                speedScale = mLevelInfo.mRotateSpeedScale;
                if (closest.mPieceType == Pieces.PieceType.RotatePointFast)
                {
                    speedScale *= 2.0f;
                }
                if (closest.mPieceType == Pieces.PieceType.RotatePointReverse)
                {
                    speedScale = -speedScale;
                }
            }
            return closest;
        }

        /// <summary>
        /// Squared distance from pos to the nearest player position.
        /// </summary>
        public float DistanceSqToClosest(Vector3 pos)
        {
            return (mBallSystem.GetClosestPlayerPosition(pos) - pos).LengthSquared();
        }

        #endregion
    }
}
