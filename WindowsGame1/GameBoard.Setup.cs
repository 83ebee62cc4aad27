/*
 * Builds a GameBoard for one level and answers the level-wide questions asked of it during play.
 * SetupBoard resets all per-level state, selects the level's tunables by moon and section, and
 * creates one ball per player. It reads the level file through Load, then merges or sorts pieces
 * by game mode and spawn area and sets them up. It goes on to build or restore the spline
 * collision data, compute door markers, critter destinations and clear-area lists, and generate
 * the art. The helpers below share mArbitraryObjects: critter points are counted by their order in
 * that list. mCritterCongregateNo selects the current critter target, and mBoardRandom drives the
 * shuffle-puzzle scramble.
 */
namespace WindowsGame1
{
    public partial class GameBoard
    {
        /// <summary>
        /// levelNo packs moon and section: the moon is levelNo / kNumSections and the section is
        /// levelNo % kNumSections. Load reads this.mLevelNo, so it must be assigned before Load
        /// runs, and the piece lists must already exist for Load to fill.
        /// </summary>
        public void SetupBoard(MainGame game, int levelNo, int numPlayers)
        {
            // The audio engine is serviced on both sides of a blocking full collection, which also
            // waits for the previous level's pending finalizers before the new level allocates.
            game.mAudioManager.mAudioEngine.Update();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            game.mAudioManager.mAudioEngine.Update();
            // Only levels below kNumSections are moon 0, and only they start with the camera
            // zoomed on the player start.
            if (levelNo < GameBoard.kNumSections)
            {
                this.mCurrentZoomCameraType = GameBoard.CameraZoomTypes.OnPlayerStart;
            }
            // A fixed seed makes mBoardRandom give the same sequence on every setup, so the
            // SetupShufflePuzzle scramble repeats when its calls come in the same order.
            // mParticleRandom is seeded from the clock and is used only for effect timers such as
            // the slime spark.
            this.mBoardRandom = new System.Random(828);
            this.mParticleRandom = new System.Random();
            // GetTotalCritters and GetCrittersToBossUnlock return 0 until this flag is set.
            this.mInitialized = true;
            this.mGame = game;
            // These four lists are the ones Load fills, in this order: all modes, single player,
            // multiplayer and hard. The numbers are starting capacities, not limits.
            this.mArbitraryObjects = new System.Collections.Generic.List<Pieces>(512);
            this.mArbitraryObjectsSPOnly = new System.Collections.Generic.List<Pieces>(64);
            this.mArbitraryObjectsMPOnly = new System.Collections.Generic.List<Pieces>(64);
            this.mArbitraryObjectsHardOnly = new System.Collections.Generic.List<Pieces>(64);
            this.mFireWorksFireOffTimer = 0f;
            this.mLevelFloating = false;
            this.mCritterCongregateNo = 0;
            this.mRollerJrScoreNo = 0;
            this.mRollerSrScoreNo = 0;
            this.mCritterTargetReached = 0f;
            this.mBossTargetReached = 0f;
            this.mGame.mCritterShowTimer = 2f;
            this.mGame.mComboTimer = 0f;
            this.mRaceModeDisplay = 0f;
            this.mRaceGoDisplay = 1f;
            this.mCritterDialogTimer = 1f;
            this.mCurvedSpheres = new CurvedSpheres();
            this.mSplineList = new System.Collections.Generic.List<GameBoard.SplineList>(32);
            // The curve list is cleared here so that Load starts adding curved lines to an empty
            // list.
            this.mCurvedSpheres.Clear(levelNo);
            this.mGame.mAudioManager.SetGlobal("SpeedOfSound", 0f);
            // One slot per door type, in the same order as doorsForDisplay further down. The
            // door-marker pass indexes this array by a door's position in that table.
            this.mDoorDisplayValues = new GameBoard.DoorDisplay[10];
            this.mArrowPiece = null;
            this.mNumPlayers = numPlayers;
            this.mArrowSteppedLast = 0f;
            this.mNextKeyListIdx = 0;
            this.mCheckMarkBlend = 0f;
            this.mCheckPointNo = 0;
            this.mCheckPointFade = 0f;
            this.mCheckPointValue = 0f;
            this.mCheckPointPosition = Microsoft.Xna.Framework.Vector3.Zero;
            this.mTimerWarningTimer = 0f;
            this.mWarningTime = 0;
            this.mHurtTimer = 0f;
            this.mRestoredCheckPoint = false;
            this.mPreGameTimer = 0f;
            this.mCritterTargetTimer = 0f;
            this.mCrystalFlashTimeLeft = 0f;
            this.mBossNISActivated = false;
            this.mBossNISDone = false;
            this.mBossNISTimer = 0f;
            this.mDoorReadyToOpen = false;
            // NextDouble is in [0,1), so the first spark waits between 1 and 3 seconds.
            this.mSlimeSparkTimer = (float)this.mParticleRandom.NextDouble() * 2f + 1f;
            this.mEnemyFlameThowerTimer = 0f;
            this.mFloorDisappearTimer = 0f;
            this.mNumPuzzleShuffles = 0;
            this.mNumPuzzleSides = 0;
            this.mBossCameraPosition = Microsoft.Xna.Framework.Vector3.Zero;
            this.mBossCameraInterpolate = 0f;
            this.mBossCameraEnabled = false;
            this.mNISPieceSequence = false;
            this.mNISSequenceTimer = 0f;
            this.mNISPieceType = RenderPieces.RenderPieceType.NISSequenceID1;
            this.mNISID = 0;
            this.mNISPosOrigin = Microsoft.Xna.Framework.Vector3.Zero;
            this.mNISCurrentPos = Microsoft.Xna.Framework.Vector3.Zero;
            for (int i = 0; i < 5; i++)
            {
                this.mNISSequencePlayed[i] = false;
            }
            for (int i = 0; i < 8; i++)
            {
                this.mCharacterDialogPlayed[i] = false;
            }
            this.mNISTimerSlowdown = 0f;
            for (int i = 0; i < GameBoard.kMaxFloatingNumbers; i++)
            {
                this.mFloatingNumberTimer[i] = 0f;
                this.mFloatingNumberScreenTimer[i] = 0f;
                this.mFloatingNumberValue[i] = 0;
                this.mFloatingNumberPlayerNo[i] = 0;
                this.mFloatingNumberPosition[i] = Microsoft.Xna.Framework.Vector3.Zero;
            }
            this.mRedKeyGet = false;
            this.mGreenKeyGet = false;
            this.mBlueKeyGet = false;
            this.mIsInternalMoon = false;
            this.mAllowHeightMaps = false;
            this.mBossDefeated = false;
            this.mActivateRotation = false;
            this.mActivatedRotationSpeed = 0f;
            this.mGame.mPlayerFaceLeft[0] = 0f;
            // Both player slots are reset even in a one-player game. Each blink timer starts
            // between 1 and 2 seconds so the two faces do not blink in step.
            this.mGame.mPlayerBlinkLeft[0] = 1f + (float)this.mGame.mGenericRandom.NextDouble();
            this.mGame.mPlayerFaceID[0] = 0;
            this.mGame.mPlayerFaceLeft[1] = 0f;
            this.mGame.mPlayerBlinkLeft[1] = 1f + (float)this.mGame.mGenericRandom.NextDouble();
            this.mGame.mPlayerFaceID[1] = 0;
            // mLevelNo still holds the previous level's number during this call, because it is
            // assigned only on the next line.
            MainGame.WaitLoadLevelEnd(this.mGame, levelNo);
            this.mLevelNo = levelNo;
            this.mOpenAllDoors = false;
            this.mPlayerDead = false;
            this.mIsMultiplayer = false;
            this.mUsedBrakes = false;
            this.mHideBall = false;
            if (this.mNumPlayers > 1)
            {
                this.mIsMultiplayer = true;
            }
            // The row of the table is the moon and the column is the section. A section past the
            // table's second dimension falls back to entry [0,0]. For example, levelNo =
            // 2*kNumSections + 1 reads sLevelInfo[2,1].
            if (levelNo % GameBoard.kNumSections >= LevelTunables.sLevelInfo.GetLength(1))
            {
                this.mLevelInfo = LevelTunables.sLevelInfo[0, 0];
            }
            else
            {
                this.mLevelInfo = LevelTunables.sLevelInfo[levelNo / GameBoard.kNumSections, levelNo % GameBoard.kNumSections];
            }
            this.mCenterPos = this.mLevelInfo.mCenter;
            // Competitive boards are centred on the origin and ignore the level's own centre.
            if (this.mGame.mIsCompetitive)
            {
                this.mCenterPos = new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f);
            }
            if (this.mLevelInfo.mSpecialWorld != LevelTunables.ProceduralWorldType.None)
            {
                this.mLevelFloating = true;
            }
            // The level is scaled so that the ball is always drawn with radius 0.02. A ball radius
            // of 0.01 gives a scale of 2, and a radius of 0.04 gives 0.5. mBallRadius must
            // therefore be non-zero.
            this.mScale = 0.02f / this.mLevelInfo.mBallRadius;
            // The editor works in raw level coordinates, with no centring and no scaling.
            if (IsInEditor())
            {
                this.mCenterPos = new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f);
                this.mScale = 1f;
            }
            this.mMoonNo = levelNo / GameBoard.kNumSections;
            // Height maps are allowed only outside competitive play, and then only on moon 0 or in
            // a parallel-universe level.
            if (!game.mIsCompetitive)
            {
                if (this.mMoonNo == 0 || this.mLevelInfo.mParallelUniverse)
                {
                    this.mAllowHeightMaps = true;
                }
            }
            this.mBallRadius = this.mLevelInfo.mBallRadius;
            // The ball system must learn the radius before balls are added. Ball i below
            // corresponds to player index i.
            this.mBallSystem.SetupSystem(this.mBallRadius, this);
            // Only slots below numPlayers are reset. Higher player slots keep whatever an earlier
            // level left in them.
            for (int i = 0; i < numPlayers; i++)
            {
                this.mBallSystem.AddBall(i);
                this.mInstructionsOn[i] = false;
                this.mParallelTimerWarningTimer[i] = 0f;
                this.mParallelWarningTime[i] = 0;
                this.mGameInstruction[i] = Pieces.PieceType.None;
                this.mCameraBound[i] = false;
                this.mCameraRotation[i] = false;
                this.mCameraBlend[i] = 0f;
                this.mCameraType[i] = 0;
                this.mCameraRotationBlend[i] = 0f;
                this.mSmallBallSpawn[i] = false;
                this.mLargeBallSpawn[i] = false;
                this.mFlameSpawn[i] = false;
                this.mModel1Disappear[i] = false;
                this.mModel2Disappear[i] = false;
                this.mModel1DisappearValue[i] = 0f;
                this.mModel2DisappearValue[i] = 0f;
                this.mCameraClipValues[i] = GameBoard.CameraClipValues.Normal;
                for (int j = 0; j < 5; j++)
                {
                    this.mFloorFadeTarget[j, i] = 1f;
                    this.mFloorFadeValue[j, i] = 1f;
                }
                this.mEnviroEffectTarget[i] = 0.45f;
                this.mEnviroEffectValue[i] = 0.45f;
                for (int k = 0; k < GameBoard.kMaxBubbleStrings; k++)
                {
                    this.mBubbleStringsOn[k, i] = false;
                    this.mBubbleStringFade[k, i] = 0f;
                }
                this.mCameraShake[i] = 0f;
                this.mHeartFlash[i] = 0f;
                this.mCameraShakeCurrent[i] = 0f;
                this.mCameraShakeValue = 0f;
                this.mDrawOverlayArrow[i] = 0f;
                this.mDrawOverlayArrowIdx[i] = new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f);
                this.mNumCrystalsCollectedPlayer[i] = 0;
                this.mArrowHUDIndicator[i] = true;
                this.mRaceModePreLineHit[i] = false;
                this.mCheckPointArrowTimer[i] = 0f;
                this.mCheckpoint[i] = null;
                this.mCheckpointRot[i] = Microsoft.Xna.Framework.Vector3.Zero;
                this.mCheckpointCamRot[i] = 0f;
                this.mLastBossTrigger[i] = 0;
                this.mCheckpointMPNo[i] = 0;
                this.mCheckpointMPTimer[i] = 0f;
                this.mTransportEndPosition[i] = Microsoft.Xna.Framework.Vector3.Zero;
                this.mCameraZoom[i] = 1f;
                this.mCameraZoomTarget[i] = 1f;
                this.mCameraZoomOrigin[i] = 1f;
                this.mCameraZoomTransition[i] = 0f;
                this.mCameraZoomValue[i] = 1f;
                this.mCameraZoomCharacterDelay[i] = 2f;
                this.mCameraUpBlend[i] = 1f;
                this.mPortalHUDOn[i] = false;
                this.mPortalHUDTimer[i] = 0f;
                this.mPortalHUDNo[i] = 0;
            }
            this.mTutorialOn = false;
            this.mFiredAlready = false;
            this.mTutorialDisplayPos = 0f;
            this.mTutorialDisplayMove = 0f;
            this.mTutorialNum = 0;
            for (int i = 0; i < 4; i++)
            {
                this.mTutorialShown[i] = false;
            }
            this.mRenderPieceSystem.SetGameBoard(this);
            // The collision grid has mCollisionSubDivide cells on each axis. That is 10^3 = 1000
            // cells normally, and 20^3 = 8000 when the ball radius is 0.02 or less. Every cell
            // starts as a null list.
            this.mCollisionSubDivide = 10;
            if (this.mBallRadius <= 0.02f)
            {
                this.mCollisionSubDivide = 20;
            }
            this.mCollisionOptimizer = new System.Collections.Generic.List<Pieces.LineCollision>[this.mCollisionSubDivide, this.mCollisionSubDivide, this.mCollisionSubDivide];
            // Any exception from Load is swallowed. Setup then continues with whatever curves and
            // pieces were read before the failure, which can be none.
            try
            {
                this.Load();
            }
            catch
            {
            }
            game.mAudioManager.mAudioEngine.Update();
            // In play, exactly one mode list joins the main list: multiplayer when there is more
            // than one player, otherwise single player. The hard list is added as well in New Game
            // Plus.
            if (!IsInEditor())
            {
                if (this.mNumPlayers > 1)
                {
                    this.mArbitraryObjects.AddRange(this.mArbitraryObjectsMPOnly);
                }
                else
                {
                    this.mArbitraryObjects.AddRange(this.mArbitraryObjectsSPOnly);
                }
                if (this.mGame.mProfile.IsNewGamePlus())
                {
                    this.mArbitraryObjects.AddRange(this.mArbitraryObjectsHardOnly);
                }
            }
            else
            {
                // In the editor the mode lists are not merged. Instead every piece in them is set
                // up, and rotIdx keeps counting across all three lists so that no two pieces share
                // an index.
                int rotIdx = 0;
                foreach (Pieces it in this.mArbitraryObjectsSPOnly)
                {
                    it.Setup(this.mGame, this, rotIdx++);
                    it.SetupPieceCollision();
                }
                foreach (Pieces it in this.mArbitraryObjectsMPOnly)
                {
                    it.Setup(this.mGame, this, rotIdx++);
                    it.SetupPieceCollision();
                }
                foreach (Pieces it in this.mArbitraryObjectsHardOnly)
                {
                    it.Setup(this.mGame, this, rotIdx++);
                    it.SetupPieceCollision();
                }
            }
            // Render pieces come from Load and are set up before the art data is generated near
            // the end of this method.
            foreach (RenderPieces it in this.mRenderPieceSystem.mRenderPieces)
            {
                it.Setup(this.mGame, this);
            }
            // The starting clock is 1.5 times the first checkpoint time, truncated by the cast.
            // For example, 45 becomes 67 and 60 becomes 90. Multiplayer uses the multiplayer table
            // instead.
            this.mTimeRemaining = (int)((float)this.mLevelInfo.mCheckPointTimes[0] * 1.5f);
            if (this.mNumPlayers > 1)
            {
                this.mTimeRemaining = (int)((float)this.mLevelInfo.mMPCheckPointTimes[0] * 1.5f);
            }
            this.mTimerSet = true;
            this.mCurvedSpheres.Setup(this);
            this.mRotationalWallCollisionList = new System.Collections.Generic.List<GameBoard.RotationList>();
            this.mMoveWallCollisionList = new System.Collections.Generic.List<GameBoard.MoveWallList>();
            bool splineCached = false;
            // Cache entries are keyed by section and moon. When an entry exists, its stored
            // collision data is restored instead of generated. splineCached also decides later
            // whether rotating-wall positions are recorded or written back.
            if (LevelCache.IsLevelSplineCached(this.mLevelNo % GameBoard.kNumSections, this.mMoonNo))
            {
                LevelCache.RestoreSplineCache(this, this.mMoonNo);
                splineCached = true;
            }
            else
            {
                this.mCurvedSpheres.GenerateCollisionData();
                LevelCache.SetSplineCache(this, this.mMoonNo, this.mLevelNo % GameBoard.kNumSections);
            }
            this.mNumJewels = 0;
            // Spawn pieces are sorted only in play. In the editor all pieces stay in the main
            // list.
            if (!IsInEditor())
            {
                for (int i = 0; i < 5; i++)
                {
                    // Five bins are created, but only bins 0 to 3 are filled, one per Spawn_Area
                    // type.
                    this.mArbitrarySpawnObjects[i] = new System.Collections.Generic.List<Pieces>();
                }
                foreach (GameBoard.AreaCollision areaCollision in this.mAreaCollisions)
                {
                    // For each spawn area, every piece whose position lies inside it goes into
                    // that area's bin. A piece inside two areas lands in both bins.
                    if (areaCollision.mCollsionType == Pieces.CollisionType.SpawnArea)
                    {
                        for (int j = 0; j < this.mArbitraryObjects.Count; j++)
                        {
                            Pieces dataPiece = this.mArbitraryObjects[j];
                            if (this.mCurvedSpheres.IsPointInArea(dataPiece.mPos, dataPiece.mRot, areaCollision))
                            {
                                switch (areaCollision.mPieceType)
                                {
                                    case Pieces.PieceType.Spawn_Area1:
                                        this.mArbitrarySpawnObjects[0].Add(dataPiece);
                                        break;
                                    case Pieces.PieceType.Spawn_Area2:
                                        this.mArbitrarySpawnObjects[1].Add(dataPiece);
                                        break;
                                    case Pieces.PieceType.Spawn_Area3:
                                        this.mArbitrarySpawnObjects[2].Add(dataPiece);
                                        break;
                                    case Pieces.PieceType.Spawn_Area4:
                                        this.mArbitrarySpawnObjects[3].Add(dataPiece);
                                        break;
                                }
                            }
                        }
                    }
                }
                // Binned pieces are taken out of the main list, so the setup and counting loops
                // below skip them. Their crystals are therefore not included in mTotalNumCrystals.
                for (int i = 0; i < 5; i++)
                {
                    foreach (Pieces it in this.mArbitrarySpawnObjects[i])
                    {
                        this.mArbitraryObjects.Remove(it);
                    }
                }
            }
            // The rotate history and the debug checkpoint index are reset for every possible
            // player, not only for the players in this level.
            for (int pNo = 0; pNo < MainGame.kMaxPlayers; pNo++)
            {
                for (int eNo1 = 0; eNo1 < 2; eNo1++)
                {
                    this.mRotateHistory[eNo1, pNo] = 0f;
                }
                this.mDebugCheckPointIndex[pNo] = 0;
            }
            int rotateCounter = 0;
            // Each piece receives its index in the main list after spawn pieces are removed. That
            // index is the same i that InitCustomPiece receives in the next loop.
            for (int i = 0; i < this.mArbitraryObjects.Count; i++)
            {
                Pieces dataPiece = this.mArbitraryObjects[i];
                dataPiece.Setup(this.mGame, this, i);
                dataPiece.SetupPieceCollision();
            }
            // Models are loaded only after every piece has been set up.
            this.mGame.mArtManager.LoadPieceModels(this);
            // The gear sound for each rotate point gets a running number counted across all three
            // rotate types: 0 for the first one met in list order, 1 for the next, and so on.
            for (int i = 0; i < this.mArbitraryObjects.Count; i++)
            {
                Pieces piece = this.mArbitraryObjects[i];
                piece.InitCustomPiece(i);
                switch (piece.mPieceType)
                {
                    case Pieces.PieceType.RotatePoint:
                    case Pieces.PieceType.RotatePointFast:
                    case Pieces.PieceType.RotatePointReverse:
                        this.mGame.mAudioManager.PlayGear(piece.mPos, piece.mRot, piece.mHeight, piece.mRayCastHeight, this, rotateCounter);
                        ++rotateCounter;
                        break;
                }
            }
            // mTotalNumCrystals is zeroed before counting so that repeated setups do not
            // accumulate.
            for (int i = 0; i < this.mTotalNumCrystals.Length; i++)
            {
                this.mTotalNumCrystals[i] = 0;
            }
            for (int i = 0; i < this.mArbitraryObjects.Count; i++)
            {
                Pieces piece = this.mArbitraryObjects[i];
                switch (piece.mPieceType)
                {
                    case Pieces.PieceType.Crystal_Blue:
                    case Pieces.PieceType.Crystal_Blue_Float:
                    case Pieces.PieceType.Crystal_Blue_Rotate:
                    case Pieces.PieceType.Crystal_Blue_Rotate_Reverse:
                    case Pieces.PieceType.CrystalBlueSlope:
                    case Pieces.PieceType.BoostBlockOrb:
                        // Crystal slots: 0 is blue (including boost orbs), 1 is green, 2 is red, 3
                        // is yellow and 4 is purple.
                        ++this.mTotalNumCrystals[0];
                        break;
                    case Pieces.PieceType.CrystalMedium:
                        // Medium and large crystals add to the green total with weights of 5 and
                        // 20. So 3 plain green crystals, one medium and one large give slot 1 a
                        // total of 3 + 5 + 20 = 28.
                        this.mTotalNumCrystals[1] += 5;
                        break;
                    case Pieces.PieceType.CrystalLarge:
                        this.mTotalNumCrystals[1] += 20;
                        break;
                    case Pieces.PieceType.Crystal_Green:
                    case Pieces.PieceType.Crystal_Green_Float:
                    case Pieces.PieceType.Crystal_Green_Rotate:
                    case Pieces.PieceType.Crystal_Green_Rotate_Reverse:
                    case Pieces.PieceType.Crystal_Green_Rotate_Fast:
                    case Pieces.PieceType.Crystal_Green_Float_High:
                        ++this.mTotalNumCrystals[1];
                        break;
                    case Pieces.PieceType.Crystal_Red:
                    case Pieces.PieceType.Crystal_Red_Float:
                        ++this.mTotalNumCrystals[2];
                        break;
                    case Pieces.PieceType.Crystal_Yellow:
                        ++this.mTotalNumCrystals[3];
                        break;
                    case Pieces.PieceType.Crystal_Purple:
                        ++this.mTotalNumCrystals[4];
                        break;
                    // All balls are put on the start point. If the list holds more than one start
                    // point, the last one wins.
                    case Pieces.PieceType.PlayerStartPoint:
                        for (int eNo1 = 0; eNo1 < this.mNumPlayers; eNo1++)
                        {
                            this.mBallSystem.GetBallAtIndex(eNo1).mPlayerPosition = piece.mPos;
                            this.mBallSystem.GetBallAtIndex(eNo1).mReturnAreaPosition = piece.mPos;
                            this.mBallSystem.GetBallAtIndex(eNo1).mPlayerRotation = piece.mRot;
                            this.mBallSystem.GetBallAtIndex(eNo1).mPlayerCameraRotation = piece.mRot;
                        }
                        break;
                    case Pieces.PieceType.Item_Grow:
                        break;
                }
            }
            // The door state is reset for every door slot. Each open timer starts at
            // kOpenTimerStart, and each delay timer starts at half a second.
            for (int i = 0; i < this.mDoorsOpened.Length; i++)
            {
                this.mDoorsOpened[i] = false;
                this.mDoorsProcessed[i] = false;
                this.mDoorNumLeft[i] = 0;
                this.mDoorRequestCritters[i] = 0;
                this.mDoorOpenedTimer[i] = GameBoard.kOpenTimerStart;
                this.mDoorsDelayTimer[i] = 0.5f;
            }
            // The start position is read from the first ball after the start points have been
            // applied, but before the two-player offsets are applied below.
            this.mStartingPos = this.mBallSystem.GetFirstBall().mPlayerPosition;
            this.mStartingRot = this.mBallSystem.GetFirstBall().mPlayerRotation;
            // mCritterCongregateNo was reset to 0 above, so the destination becomes the first
            // CritterPoint, or the EndPoint if there is no CritterPoint.
            this.UpdateCritterDestination();
            // The sums are cleared here because the door loop below adds to them.
            for (int i = 0; i < this.mDoorDisplayValues.Length; i++)
            {
                this.mDoorDisplayValues[i].mNumPoints = 0;
                this.mDoorDisplayValues[i].mAvgPos = new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f);
            }
            for (int i = 0; i < GameBoard.kNumSections; i++)
            {
                this.mLevelSectionHidersDisplayMode[i] = 0;
                this.mLevelSectionHidersDisplayModeTransition[i] = 0f;
                this.mSectionHiderVertBuffer[i] = null;
                this.mSectionHiderIndexBuffer[i] = null;
                this.mSectionHiderVertBufferB[i] = null;
                this.mSectionHiderIndexBufferB[i] = null;
            }
            this.mFinishLine = false;
            this.mDoorTouched = -1;
            Pieces.PieceType[] doorsForDisplay = new Pieces.PieceType[10]
            {
                Pieces.PieceType.Door1,
                Pieces.PieceType.Door2,
                Pieces.PieceType.Door3,
                Pieces.PieceType.Door4,
                Pieces.PieceType.Door5,
                Pieces.PieceType.Door6,
                Pieces.PieceType.Door7,
                Pieces.PieceType.DoorForKey_Red,
                Pieces.PieceType.DoorForKey_Green,
                Pieces.PieceType.DoorForKey_Blue
            };
            foreach (CurvedSpheres.CurvedLine splineIt in this.mCurvedSpheres.mCurvedLines)
            {
                switch (splineIt.mPieceType)
                {
                    case Pieces.PieceType.Door1:
                    case Pieces.PieceType.Door2:
                    case Pieces.PieceType.Door3:
                    case Pieces.PieceType.Door4:
                    case Pieces.PieceType.Door5:
                    case Pieces.PieceType.Door6:
                    case Pieces.PieceType.Door7:
                    case Pieces.PieceType.DoorForKey_Red:
                    case Pieces.PieceType.DoorForKey_Green:
                    case Pieces.PieceType.DoorForKey_Blue:
                        // Each door line adds both of its end points to its door's sum and counts
                        // 2 points.
                        for (int j = 0; j < doorsForDisplay.Length; j++)
                        {
                            if (splineIt.mPieceType == doorsForDisplay[j])
                            {
                                this.mDoorDisplayValues[j].mAvgPos = this.mDoorDisplayValues[j].mAvgPos + splineIt.mFrom;
                                this.mDoorDisplayValues[j].mAvgPos = this.mDoorDisplayValues[j].mAvgPos + splineIt.mTo;
                                this.mDoorDisplayValues[j].mNumPoints += 2;
                            }
                        }
                        break;
                }
                // A level is treated as having a finish line if any curve is one. If several are,
                // the last one in the list sets the end points.
                if (splineIt.mPieceType == Pieces.PieceType.FinishLine)
                {
                    this.mFinishLine = true;
                    this.mFinishLineFrom = splineIt.mFrom;
                    this.mFinishLineTo = splineIt.mTo;
                }
            }
            // Each used slot becomes the unit direction from the origin to the average of its
            // door's end points. For example, one line from (0,0,2) to (0,2,0) sums to (0,2,2)
            // over 2 points, averages to (0,1,1) and normalizes to about (0,0.707,0.707). Slots
            // with no points keep the zero vector.
            for (int i = 0; i < this.mDoorDisplayValues.Length; i++)
            {
                if (this.mDoorDisplayValues[i].mNumPoints > 0)
                {
                    this.mDoorDisplayValues[i].mAvgPos = this.mDoorDisplayValues[i].mAvgPos / (float)this.mDoorDisplayValues[i].mNumPoints;
                    this.mDoorDisplayValues[i].mAvgPos.Normalize();
                }
            }
            // Checkpoint restore runs only in play, after the start point and doors are set and
            // before the collision optimization.
            if (!IsInEditor())
            {
                RestoreCheckpoint();
            }
            this.OptimizeCollisions();
            this.ComposeSectionHiders();
            // On a fresh build, each rotating wall records its lines' original points in a fixed
            // order: pos and pos2 for each collision entry, then the line's from and to points.
            if (!splineCached)
            {
                foreach (GameBoard.RotationList rotIt in this.mRotationalWallCollisionList)
                {
                    rotIt.mOriginalLineCollisionList = new System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3>();
                    for (int i = 0; i < rotIt.mCurvedLineList.Count; i++)
                    {
                        CurvedSpheres.CurvedLine curveLine = rotIt.mCurvedLineList[i];
                        for (int j = 0; j < curveLine.mCollisionList.Count; j++)
                        {
                            Pieces.LineCollision lineCol = curveLine.mCollisionList[j];
                            rotIt.mOriginalLineCollisionList.Add(lineCol.mPos);
                            rotIt.mOriginalLineCollisionList.Add(lineCol.mPos2);
                        }
                        rotIt.mOriginalLineCollisionList.Add(curveLine.mFrom);
                        rotIt.mOriginalLineCollisionList.Add(curveLine.mTo);
                    }
                }
            }
            else
            {
                // On a cached build, the recorded points are written back in exactly the order
                // used when recording, so the index lands on the same value. Each line uses 2
                // slots per collision entry plus 2 for its ends.
                foreach (GameBoard.RotationList rotIt in this.mRotationalWallCollisionList)
                {
                    int index = 0;
                    for (int i = 0; i < rotIt.mCurvedLineList.Count; i++)
                    {
                        CurvedSpheres.CurvedLine curveLine = rotIt.mCurvedLineList[i];
                        for (int j = 0; j < curveLine.mCollisionList.Count; j++)
                        {
                            Pieces.LineCollision lineCol = curveLine.mCollisionList[j];
                            lineCol.mPos = rotIt.mOriginalLineCollisionList[index++];
                            lineCol.mPos2 = rotIt.mOriginalLineCollisionList[index++];
                            curveLine.mCollisionList[j] = lineCol;
                        }
                        curveLine.mFrom = rotIt.mOriginalLineCollisionList[index++];
                        curveLine.mTo = rotIt.mOriginalLineCollisionList[index++];
                    }
                }
            }
            // Two players start side by side, offset by 2.25 ball radii in opposite directions.
            // With radius 0.02 the offsets are -0.045 and +0.045. A short ball update then applies
            // the offsets.
            if (numPlayers == 2)
            {
                this.mBallSystem.AddBallOffsets(0, (0f - this.mBallRadius) * 2.25f, 0f);
                this.mBallSystem.AddBallOffsets(1, this.mBallRadius * 2.25f, 0f);
                this.mBallSystem.UpdateBalls(0.01f);
            }
            // The first pass only counts the Enemy_Clear_Door_Area areas, so that both arrays can
            // be sized exactly.
            int count = 0;
            for (int i = 0; i < this.mAreaCollisions.Count; i++)
            {
                GameBoard.AreaCollision areaCol = this.mAreaCollisions[i];
                if (areaCol.mPieceType == Pieces.PieceType.Enemy_Clear_Door_Area)
                {
                    ++count;
                }
            }
            this.mEnemyPieceClearList = new System.Collections.Generic.List<Pieces>[count];
            this.mEnemyBallClearList = new System.Collections.Generic.List<Ball>[count];
            count = 0;
            // The second pass fills slot count for each such area, in area order. A slot lists the
            // balls that start inside the area and the enemy pieces of the four listed types
            // inside it. Ball positions here already include checkpoint restore and the two-player
            // offsets.
            for (int i = 0; i < this.mAreaCollisions.Count; i++)
            {
                GameBoard.AreaCollision areaCol = this.mAreaCollisions[i];
                if (areaCol.mPieceType == Pieces.PieceType.Enemy_Clear_Door_Area)
                {
                    this.mEnemyPieceClearList[count] = new System.Collections.Generic.List<Pieces>();
                    this.mEnemyBallClearList[count] = new System.Collections.Generic.List<Ball>();
                    for (int j = 0; j < this.mBallSystem.GetNumBalls(); j++)
                    {
                        Ball testBall = this.mBallSystem.GetBallAtIndex(j);
                        if (this.mCurvedSpheres.IsPointInArea(testBall.mPlayerPosition, testBall.mPlayerRotation, areaCol))
                        {
                            this.mEnemyBallClearList[count].Add(testBall);
                        }
                    }
                    for (int j = 0; j < this.mArbitraryObjects.Count; j++)
                    {
                        Pieces piece = this.mArbitraryObjects[j];
                        switch (piece.mPieceType)
                        {
                            case Pieces.PieceType.Enemy_Blob:
                            case Pieces.PieceType.Enemy_Bird:
                            case Pieces.PieceType.Enemy_LineMover:
                            case Pieces.PieceType.Enemy_Spike:
                                if (this.mCurvedSpheres.IsPointInArea(piece.mPos, piece.mRot, areaCol))
                                {
                                    this.mEnemyPieceClearList[count].Add(piece);
                                }
                                break;
                        }
                    }
                    ++count;
                }
            }
            // The conditional operator binds more loosely than ||. The flag is therefore true for
            // every level outside moon 0, and on moon 0 it equals mDebugLines.
            this.mProceduralArt = this.mGame.mArtManager.GenerateProceduralLevelData(this.mCurvedSpheres, !(this.mLevelNo < GameBoard.kNumSections) ? true : false || this.mLevelInfo.mDebugLines, this);
            this.mRenderPieceSystem.GenerateDrawData(this.mLevelNo);
            if (this.mLevelInfo.mEnvironmentType == LevelTunables.EnvironmentType.SnowFall)
            {
                // Snow is added only for snowfall environments, and the special-world particles
                // only for HighUpWorld levels. Both are sized at three quarters of the ball
                // radius.
                this.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.SnowFlakes, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero, this.mBallRadius * 0.75f, this.mCenterPos, this.mScale, 0, this, -2);
            }
            if (this.mLevelInfo.mSpecialWorld == LevelTunables.ProceduralWorldType.HighUpWorld)
            {
                this.mGame.mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.SpecialWorld, new Microsoft.Xna.Framework.Vector3(0f, 1f, 0f), new Microsoft.Xna.Framework.Vector3(1f, 0f, 0f), this.mBallRadius * 0.75f, this.mCenterPos, this.mScale, this.mLevelNo, this, -2);
            }
            this.mGame.mCurrentMedal = this.GetCurrentMedalNo();
            // A second full collection frees the temporary data created while loading.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// CritterPoints are numbered 0, 1, 2 in list order, and the one numbered
        /// mCritterCongregateNo becomes the target. If there are fewer points than that, the last
        /// EndPoint in the list is used, and with neither the target is the zero vector.
        /// </summary>
        public void UpdateCritterDestination()
        {
            int numNow = 0;
            Pieces endPoint = null;
            foreach (Pieces it in this.mArbitraryObjects)
            {
                if (it.mPieceType == Pieces.PieceType.CritterPoint)
                {
                    if (this.mCritterCongregateNo == numNow)
                    {
                        // The point is pushed out by (1 + mHeight + mRayCastHeight), then scaled
                        // and centred like the board. For example, pos (0,1,0) with heights 0.1
                        // and 0.05 gives (0,1.15,0) * mScale + mCenterPos.
                        this.mCritterDest = ((it.mPos * (1f + it.mHeight + it.mRayCastHeight)) * this.mScale) + this.mCenterPos;
                        return;
                    }
                    ++numNow;
                }
                if (it.mPieceType == Pieces.PieceType.EndPoint)
                {
                    endPoint = it;
                }
            }
            if (endPoint != null)
            {
                this.mCritterDest = ((endPoint.mPos * (1f + endPoint.mHeight + endPoint.mRayCastHeight)) * this.mScale) + this.mCenterPos;
            }
            else
            {
                this.mCritterDest = Microsoft.Xna.Framework.Vector3.Zero;
            }
        }

        /// <summary>
        /// Gives the piece's 0-based rank among the CritterPoints in list order, matching by
        /// reference. A piece that is not a listed CritterPoint also yields 0, the same result as
        /// the first point.
        /// </summary>
        public int GetCritterPieceNo(Pieces critterPiece)
        {
            int numNow = 0;
            foreach (Pieces it in this.mArbitraryObjects)
            {
                if (it.mPieceType == Pieces.PieceType.CritterPoint)
                {
                    if ((object)it == (object)critterPiece)
                    {
                        return numNow;
                    }
                    ++numNow;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads the level file: the curve records, the four piece lists (all modes, single
        /// player, multiplayer, hard) and the render pieces. Everything else is set up by
        /// SetupBoard afterwards.
        /// </summary>
        public void Load()
        {
            // idx is passed by reference to the loader but is not used afterwards here.
            int idx = 0;
            byte[] data = LevelCache.LoadLevelData(this.mLevelNo, ref idx, this.mGame);
            int ofs = 0;
            // A curve record is 30 bytes: two end points, one height index per end and the type.
            int numCurves = SceneEditor.ObjectManager.ReadIntFromArray(data, ref ofs);
            for (int i = 0; i < numCurves; i++)
            {
                CurvedSpheres.CurvedLine line = new CurvedSpheres.CurvedLine();
                line.mFrom = LevelCache.GetVec3(data, ref ofs);
                line.mTo = LevelCache.GetVec3(data, ref ofs);
                // The height indices are read as signed bytes, so the stored byte 0xFF becomes -1,
                // and the range is -128 to 127.
                line.mHeightValueFrom = (sbyte)data[ofs++];
                line.mHeightValueTo = (sbyte)data[ofs++];
                line.mPieceType = (Pieces.PieceType)SceneEditor.ObjectManager.ReadIntFromArray(data, ref ofs);
                this.mCurvedSpheres.mCurvedLines.Add(line);
            }
            // Piece sections appear in the file in this list order. Each section is a count,
            // followed by records holding an int type, a position and a rotation.
            System.Collections.Generic.List<Pieces>[] pieceLists = new System.Collections.Generic.List<Pieces>[4]
            {
                this.mArbitraryObjects,
                this.mArbitraryObjectsSPOnly,
                this.mArbitraryObjectsMPOnly,
                this.mArbitraryObjectsHardOnly
            };
            foreach (System.Collections.Generic.List<Pieces> pieceList in pieceLists)
            {
                int numPieces = SceneEditor.ObjectManager.ReadIntFromArray(data, ref ofs);
                for (int i = 0; i < numPieces; i++)
                {
                    int type = SceneEditor.ObjectManager.ReadIntFromArray(data, ref ofs);
                    // The class is picked by the type SetLoadedPiece will give the piece, so old
                    // point numbers below 201 are moved up by 100 first.
                    Pieces.PieceType loadedType = (Pieces.PieceType)(type < 201 ? type + 100 : type);
                    // As an example of the shift: a stored type of 150 picks the class for type
                    // 250. mPieceType still gets the raw 150 before SetLoadedPiece runs.
                    Pieces piece;
                    switch (loadedType)
                    {
                        case Pieces.PieceType.Enemy_Blob:
                            piece = new PiecesDef.EnemyBlob();
                            break;
                        case Pieces.PieceType.Enemy_LineMover:
                            piece = new PiecesDef.EnemyLineMoverBlob();
                            break;
                        case Pieces.PieceType.Enemy_Shooter:
                        case Pieces.PieceType.ShooterReversal:
                        case Pieces.PieceType.ShooterSlowdown:
                            piece = new PiecesDef.EnemyShooter();
                            break;
                        case Pieces.PieceType.HeavyBallFollower:
                        case Pieces.PieceType.MiniBoss2:
                            piece = new PiecesDef.HeavyBallFollower();
                            break;
                        case Pieces.PieceType.MovingBall:
                            piece = new PiecesDef.MovingBall();
                            break;
                        case Pieces.PieceType.Portal:
                        case Pieces.PieceType.LargePortal:
                            piece = new PiecesDef.Portal();
                            break;
                        case Pieces.PieceType.Enemy_Boss1:
                        case Pieces.PieceType.MiniBoss1:
                            piece = new Boss1Piece();
                            break;
                        case Pieces.PieceType.BigBallSpawner:
                            piece = new PiecesDef.LargeRoller();
                            break;
                        case Pieces.PieceType.SmallBallSpawner:
                            piece = new PiecesDef.SmallRoller();
                            break;
                        default:
                            // MPFloorTrigger1..10 and MPFloor1..10 are one contiguous block.
                            if (loadedType >= Pieces.PieceType.MPFloorTrigger1 && loadedType <= Pieces.PieceType.MPFloor10)
                            {
                                piece = new PiecesDef.MPFloor();
                            }
                            else
                            {
                                piece = new Pieces();
                            }
                            break;
                    }
                    // The raw stored type is kept here, not loadedType. Only the choice of class
                    // uses the shifted value.
                    piece.mPieceType = (Pieces.PieceType)type;
                    piece.mPos = LevelCache.GetVec3(data, ref ofs);
                    piece.mRot = LevelCache.GetVec3(data, ref ofs);
                    piece.SetLoadedPiece();
                    pieceList.Add(piece);
                }
            }
            // A fresh list, because a respawn sets up this same board again.
            this.mRenderPieceSystem.mRenderPieces = new System.Collections.Generic.List<RenderPieces>();
            // Render pieces come last in the file, as a count followed by records of type,
            // position and rotation.
            int numRenderPieces = SceneEditor.ObjectManager.ReadIntFromArray(data, ref ofs);
            for (int i = 0; i < numRenderPieces; i++)
            {
                RenderPieces renderPiece = new RenderPieces();
                renderPiece.mPieceType = (RenderPieces.RenderPieceType)SceneEditor.ObjectManager.ReadIntFromArray(data, ref ofs);
                renderPiece.mPos = LevelCache.GetVec3(data, ref ofs);
                renderPiece.mRot = LevelCache.GetVec3(data, ref ofs);
                renderPiece.SetLoadedPiece();
                this.mRenderPieceSystem.mRenderPieces.Add(renderPiece);
            }
        }

        /// <summary>
        /// Records each SectionHider line (from, to, kind) in its hider slot.
        /// </summary>
        private void ComposeSectionHiders()
        {
            // Hiders fill slots in curve order. Any SectionHider beyond the slot array's length is
            // ignored.
            int count = 0;
            foreach (CurvedSpheres.CurvedLine line in this.mCurvedSpheres.mCurvedLines)
            {
                // Because only SectionHider lines pass this test, the recorded piece type is
                // always SectionHider.
                if (line.mPieceType == Pieces.PieceType.SectionHider && count < this.mSectionHiderPos0.Length)
                {
                    this.mSectionHiderPos0[count] = line.mFrom;
                    this.mSectionHiderPos1[count] = line.mTo;
                    this.mSectionHiderPieceType[count] = line.mPieceType;
                    this.mLevelSectionHidersB[count] = new System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3>();
                    this.mLevelSectionHidersB[count].Add(line.mFrom);
                    this.mLevelSectionHidersB[count].Add(line.mTo);
                    ++count;
                }
            }
        }

        /// <summary>
        /// Starts the level's track; levels take the tracks in turn.
        /// </summary>
        public void SetupMusic()
        {
            // For example, with 7 tracks level 9 plays track 2.
            AudioManager.MusicDefinition music = AudioManager.mMusicDef[this.mLevelNo % AudioManager.mMusicDef.Length];
            this.mGame.mAudioManager.mMusicKey = music.mKey;
            this.mGame.mBackgroundMusic = this.mGame.mAudioManager.Play(music.mSoundName);
            this.mPrevMusicIntensity = -1;
        }

        /// <summary>
        /// Numbers the slide blocks in list order (mPieceStatus is a block's slot) and scrambles
        /// them. The player can only turn a row of three, so each row is turned by one or two
        /// places, which keeps the puzzle solvable.
        /// </summary>
        public void SetupShufflePuzzle()
        {
            // mPieceStatus and the slot index both start equal to the block's list order among
            // PuzzleSlideBlocks, so an unscrambled board counts as complete. Blocks beyond the
            // array length are left out.
            this.mNumPuzzleShuffles = 0;
            this.mNumPuzzleSides = 3;
            foreach (Pieces it in this.mArbitraryObjects)
            {
                if (it.mPieceType == Pieces.PieceType.PuzzleSlideBlock && this.mNumPuzzleShuffles < this.mPuzzleShufflePieces.Length)
                {
                    it.mPieceStatus = this.mNumPuzzleShuffles;
                    this.mPuzzleShufflePieces[this.mNumPuzzleShuffles] = it;
                    this.mPuzzleShufflePieceIdx[this.mNumPuzzleShuffles] = this.mNumPuzzleShuffles;
                    ++this.mNumPuzzleShuffles;
                }
            }
            // Slots are grouped three at a time. A final group with fewer than three slots (for
            // example slot 6 when there are 7 blocks) is never scrambled.
            for (int rowStart = 0; rowStart + this.mNumPuzzleSides <= this.mNumPuzzleShuffles; rowStart += this.mNumPuzzleSides)
            {
                // Next(2) returns 0 or 1, so each row turns by 1 or 2 places and never by 0. Any
                // board with at least one full row therefore starts unsolved.
                int turns = 1 + this.mBoardRandom.Next(this.mNumPuzzleSides - 1);
                for (int t = 0; t < turns; t++)
                {
                    // One turn moves every entry right and wraps the last to the front, so [0,1,2]
                    // becomes [2,0,1], and a second turn gives [1,2,0].
                    int last = this.mPuzzleShufflePieceIdx[rowStart + this.mNumPuzzleSides - 1];
                    for (int i = rowStart + this.mNumPuzzleSides - 1; i > rowStart; i--)
                    {
                        this.mPuzzleShufflePieceIdx[i] = this.mPuzzleShufflePieceIdx[i - 1];
                    }
                    this.mPuzzleShufflePieceIdx[rowStart] = last;
                }
            }
        }

        /// <summary>
        /// An empty puzzle never counts as complete. Otherwise the puzzle is complete only when
        /// every slot i holds index i.
        /// </summary>
        public bool IsShufflePuzzleComplete()
        {
            if (this.mNumPuzzleShuffles == 0)
            {
                return false;
            }
            for (int i = 0; i < this.mNumPuzzleShuffles; i++)
            {
                if (this.mPuzzleShufflePieceIdx[i] != i)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The critters move on to the CritterPoint after the one nearest pos.
        /// </summary>
        public void SetCritterPoint(Microsoft.Xna.Framework.Vector3 pos)
        {
            // After the nearest point, mCritterCongregateNo points to the next one. When the
            // nearest point is the last CritterPoint, UpdateCritterDestination falls through to
            // the EndPoint.
            Pieces point = this.FindClosestPiece(pos, Pieces.PieceType.CritterPoint, Pieces.PieceType.CritterPoint);
            if (point != null)
            {
                this.mCritterCongregateNo = this.GetCritterPieceNo(point) + 1;
                this.UpdateCritterDestination();
            }
        }

        /// <summary>
        /// Sums the critters carried by every player's ball on this board.
        /// </summary>
        public int GetNumCritters()
        {
            int count = 0;
            for (int i = 0; i < this.mNumPlayers; i++)
            {
                count += this.mBallSystem.GetBallAtIndex(i).GetNumCritters();
            }
            return count;
        }

        /// <summary>
        /// Counted afresh over the main board and its moons; MainGame's own total is a frame old.
        /// </summary>
        public int GetTotalCritters()
        {
            // Returns 0 until this board has been set up. After that it adds this board's own
            // count to the counts of the main board and the first mNumMoons moon boards.
            if (!this.mInitialized)
            {
                return 0;
            }
            int count = this.mGame.mMainGameBoard.GetNumCritters();
            for (int i = 0; i < this.mGame.mNumMoons; i++)
            {
                count += this.mGame.mMoonGameBoards[i].GetNumCritters();
            }
            return count;
        }

        /// <summary>
        /// The critters this level must still free to unlock the system's boss.
        /// </summary>
        public int GetCrittersToBossUnlock()
        {
            if (!this.mInitialized)
            {
                return 0;
            }
            Profile profile = this.mGame.mProfile;
            // The system's target minus the system's banked count, plus this level's banked count.
            // For example, a target of 30 with 22 banked in the system and 5 from this level gives
            // 30 - 22 + 5 = 13.
            return profile.GetBossUnlockCritterTarget(this.mGame.mSystemNo) - profile.GetNumCritters(this.mGame.mSystemNo)
                + profile.GetNumLevelCritters(this.mLevelNo % GameBoard.kNumSections);
        }
    }
}
