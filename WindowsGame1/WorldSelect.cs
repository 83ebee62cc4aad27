/*
 * Drives the front end as a state machine held in mState: Update runs the current state's input
 * and transitions, and Draw picks what to show from that same state. While mDialog is set, only
 * the dialog updates, and DialogFinished chooses the next state once it closes. Cut scenes and the
 * final-boss wait go back to mReturnState when they end. SetState resets the state timer and the
 * input latch on every change, so a button held across a change is ignored. Setup runs first:
 * firstTime is true at launch, and false on return from a level, when it records results and saves
 * the profile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using WindowsGame1.Screens;

namespace WindowsGame1
{
    /// <summary>
    /// Front end: title, save slots, cut scenes and the world select, plus the world-select camera and ambiences.
    /// </summary>
    public class WorldSelect
    {
        public enum State
        {
            PressStart,
            StorageSelection,
            ProfileSlotSelect,
            /// <summary>
            /// Waits on the Deleting dialog, then goes back to slot select.
            /// </summary>
            ProfileSlotSelectWait,
            /// <summary>
            /// Waits on the new-profile dialog that sets the difficulty.
            /// </summary>
            ProfileSelectScreenWait,
            PlanetSelect,
            OptionsWait,
            CongratulationsWait,
            /// <summary>
            /// Lasts one frame before the game moves on to loading the level.
            /// </summary>
            LevelStart,
            CutScene,
            /// <summary>
            /// Holds until mGame.mGameOver is false, then goes back to mReturnState.
            /// </summary>
            FinalBossDefeated,
        }

        /// <summary>
        /// Slot navigation wraps modulo this count.
        /// </summary>
        const int kNumSlots = 3;

        /// <summary>
        /// Name of the container opened on the chosen storage device.
        /// </summary>
        const string kContainerName = "SaveData";

        /// <summary>
        /// Indexed by a slot's mDifficulty, 0 to 2. An empty slot has -1, and DrawSlots only
        /// indexes when the value is 0 or more.
        /// </summary>
        static string[] sDifficultyNames = { "Casual", "Normal", "Hard" };

        public State mState;

        /// <summary>
        /// The state restored after a cut scene or the final-boss wait.
        /// </summary>
        public State mReturnState;

        public CutScene mCutScene = new CutScene();

        /// <summary>
        /// The highlighted level; UpdateWorldCam, the preview and the level strip all read it.
        /// </summary>
        public int mLevelNo;

        /// <summary>
        /// Becomes 2 once a second player joins in planet select, and is set back to 1 only by a
        /// first-time Setup.
        /// </summary>
        public int mNumPlayers = 1;

        /// <summary>
        /// Orbit angle in radians for the world-select camera.
        /// </summary>
        public float mRotation;

        /// <summary>
        /// Once this is set, StorageSelection skips the device selector on later visits.
        /// </summary>
        public StorageContainer mStorageContainer;

        /// <summary>
        /// The orbit camera built by UpdateWorldCam and read through the getters below.
        /// </summary>
        private Vector3 mLookFrom;

        private Vector3 mLookAt;

        private Vector3 mUp = Vector3.Up;

        private Vector3 mCamTarget;

        private Vector3 mCamPosition;

        private Vector3 mCamUp;

        private MainGame mGame;

        private Dialog mDialog;

        /// <summary>
        /// The highlighted slot, from 0 to kNumSlots - 1.
        /// </summary>
        private int mSlotIndex;

        /// <summary>
        /// The current system; SelectSystem copies it into mGame.mSystemNo.
        /// </summary>
        private int mSystemIndex;

        /// <summary>
        /// Race if true and co-op if false; only Y with two players toggles it.
        /// </summary>
        private bool mRaceSelected;

        /// <summary>
        /// Passed by ref to LevelCache.LoadLevelData. It starts at -1, which DrawPlanetSelect
        /// treats as having no preview.
        /// </summary>
        private int mPreviewIdx = -1;

        /// <summary>
        /// Seconds since the last SetState; the title pulse uses it.
        /// </summary>
        private float mStateTimer;

        /// <summary>
        /// Counts down to replaying the front-end music, and only while mFEMusic is null.
        /// </summary>
        private float mFEMusicTimer;

        private Random mRandom = new Random();

        /// <summary>
        /// The running instances are kept so they can be stopped later; null means none is held.
        /// </summary>
        private AudioManager.SoundInstance mMainAmbience;

        private AudioManager.SoundInstance mMoonAmbience;

        private AudioManager.SoundInstance mFEAmbience;

        private AudioManager.SoundInstance mFEMusic;

        // Latched like Dialog.mDirectionPressed: a press counts only after everything was let go.
        private bool mInputLatch = true;

        /// <summary>
        /// This frame's filtered presses, written by ReadInput. The movement fields are -1, 0 or 1,
        /// taken from the left stick with a 0.5 threshold.
        /// </summary>
        private bool mPressA;

        private bool mPressB;

        private bool mPressX;

        private bool mPressY;

        private int mMoveX;

        private int mMoveY;

        public void Setup(MainGame game, int levelNo, bool firstTime, bool levelCompleted)
        {
            mGame = game;
            mLevelNo = levelNo;
            mDialog = null;
            // Tips stay off until StartLevel sets this to 1.
            mGame.mFETipsShown = 0.0f;

            if (firstTime)
            {
                mNumPlayers = 1;
                mGame.mSystemNo = 0;
                SetState(State.PressStart);
                // The camera is placed from mLevelNo's level info before the first draw.
                UpdateWorldCam();
                StartFEAudio();
                return;
            }

            // Back from a level: whatever level or moon ambience is left gives way to the front end's.
            StopMainAmbience();
            if (mMoonAmbience != null)
            {
                mGame.mAudioManager.Stop(mMoonAmbience, false);
                mMoonAmbience = null;
            }
            StartFEAudio();

            Profile profile = mGame.mProfile;
            // Planet select comes next unless the checks below choose otherwise.
            State nextState = State.PlanetSelect;

            // Results are not recorded in race mode.
            if (levelCompleted && !mGame.mRaceMode)
            {
                // Updates the stored best results before the next level is chosen and the profile
                // is saved.
                RecordLevelResult(levelNo);

                if (profile.CanGoToNextLevel(levelNo))
                {
                    // Moves the highlight on; if there is no next level, the finished level stays
                    // highlighted.
                    mLevelNo = profile.GetNextLevel(levelNo);
                }

                // The first time every level is done, New Game+ opens.
                if (!Profile.mDemo && profile.mNewGamePlusUnlocked == 0 && profile.IsGameCompleted())
                {
                    profile.mNewGamePlusUnlocked = 1;
                    nextState = State.CongratulationsWait;
                }

                // Saves once, after both the results and any unlock.
                profile.SaveGame();
            }

            // Selects the system of the possibly advanced level, so the camera and mGame.mSystemNo
            // follow it.
            SelectSystem(profile.GetSystemNo(mLevelNo), mLevelNo);
            SetState(nextState);

            // Runs only after the first system's boss and only once per slot. It comes after
            // SetState, so the cut scene takes over and then returns to nextState.
            if (levelCompleted && profile.IsBossLevel(levelNo) && profile.GetSystemNo(levelNo) == 0 &&
                profile.GetData().mWatchedCutscene[(int)CutScene.CutSceneType.AfterBoss1Fight] == 0)
            {
                StartCutScene(CutScene.CutSceneType.AfterBoss1Fight, nextState);
            }

            // The last level of the game: wait for the game-over scroll, if any, before going on.
            if (!profile.CanGoToNextLevel(levelNo))
            {
                // mReturnState takes whatever state is current, so that state resumes when the
                // wait ends.
                mReturnState = mState;
                SetState(State.FinalBossDefeated);
            }
        }

        public void Update(float time, bool allowInput)
        {
            mStateTimer += time;
            // Music replay runs in every state, including while a dialog is open.
            UpdateFEMusic(time);

            // An open dialog takes all input, and the state logic waits until it finishes.
            if (mDialog != null)
            {
                mDialog.Update(time);
                if (mDialog.IsFinished())
                {
                    DialogFinished();
                }
                return;
            }

            Profile profile = mGame.mProfile;

            switch (mState)
            {
                case State.PressStart:
                    {
                        Input.WaitStartInput(0);
                        // Esc or the pad's Back button count as B, but only on the title.
                        bool quit = Keyboard.GetState().IsKeyDown(Keys.Escape) ||
                            GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed;
                        ReadInput(allowInput, quit);

                        if (mPressA)
                        {
                            // If Enter is held at the moment of the press, the game switches its
                            // help strings to keyboard ones.
                            mGame.mKeyboardSupport = Keyboard.GetState().IsKeyDown(Keys.Enter);
                            PlaySound(AudioManager.SoundName.FE_Select);
                            PlaySound(AudioManager.SoundName.TitleTextOut);
                            SetState(State.StorageSelection);
                        }
                        else if (mPressB)
                        {
                            // Saves before the game is flagged to exit.
                            profile.SaveGame();
                            mGame.mForceExit = true;
                        }
                        break;
                    }

                case State.StorageSelection:
                    {
                        if (mStorageContainer == null)
                        {
                            // Each End call waits for its Begin, so this frame blocks until a
                            // device is chosen and the container is open.
                            StorageDevice device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null));
                            mStorageContainer = device.EndOpenContainer(device.BeginOpenContainer(kContainerName, null, null));
                        }
                        // Loads the profile on every pass through this state, and moves on in the
                        // same frame.
                        profile.LoadGame();
                        mSlotIndex = profile.mCurrentSlot;
                        SetState(State.ProfileSlotSelect);
                        break;
                    }

                case State.ProfileSlotSelect:
                    {
                        ReadInput(allowInput, false);

                        if (mMoveY != 0)
                        {
                            // Up (mMoveY 1) moves one slot up and wraps, e.g. from slot 0, (0 - 1
                            // + 3) % 3 = 2.
                            mSlotIndex = (mSlotIndex - mMoveY + kNumSlots) % kNumSlots;
                            PlaySound(mMoveY > 0 ? AudioManager.SoundName.FE_Up : AudioManager.SoundName.FE_Down);
                        }

                        // A difficulty of -1 marks an empty slot.
                        bool empty = profile.GetDataAtSlot(mSlotIndex).mDifficulty == -1;

                        // A works on any slot. X starts New Game+ only on an empty slot, and only
                        // once New Game+ is unlocked.
                        if (mPressA || (mPressX && empty && profile.mNewGamePlusUnlocked > 0))
                        {
                            PlaySound(AudioManager.SoundName.FE_Select);
                            // The slot is chosen before any GetData call below.
                            profile.mCurrentSlot = mSlotIndex;
                            if (empty)
                            {
                                // ProfileSelect reads the New Game+ flag in Setup to hide Casual.
                                profile.GetData().mIsNewGamePlus = mPressX ? 1 : 0;
                                ProfileSelect select = new ProfileSelect(mGame);
                                select.Setup(true, mGame, 0.0f, -1);
                                mDialog = select;
                                SetState(State.ProfileSelectScreenWait);
                            }
                            else
                            {
                                Profile.SlotData data = profile.GetData();
                                // An existing slot carries its own difficulty into the game.
                                mGame.mDifficultyLevel = data.mDifficulty;
                                // A slot saved by the full game may name a system the trial keeps locked.
                                int system = profile.IsSystemLocked(data.mLastWorldPlayed) ? 0 : data.mLastWorldPlayed;
                                // Resumes the last level played on that system; SelectSystem falls
                                // back to the system's first level if that level is not on the
                                // list.
                                SelectSystem(system, data.mLastLevelPlayed[system]);
                                profile.SaveGame();
                                SetState(State.PlanetSelect);
                                // The intro plays once per slot and then returns to planet select.
                                if (data.mReadIntro == 0)
                                {
                                    StartCutScene(CutScene.CutSceneType.Intro, State.PlanetSelect);
                                }
                            }
                        }
                        else if (mPressY && !empty)
                        {
                            // NewStats is called when Y is pressed, before the Deleting dialog
                            // opens, not when it closes.
                            profile.NewStats(mSlotIndex);
                            Deleting deleting = new Deleting(mGame);
                            deleting.Setup(mGame);
                            mDialog = deleting;
                            SetState(State.ProfileSlotSelectWait);
                        }
                        else if (mPressB)
                        {
                            PlaySound(AudioManager.SoundName.FE_Back);
                            SetState(State.PressStart);
                        }
                        break;
                    }

                case State.PlanetSelect:
                    {
                        ReadInput(allowInput, false);

                        // A second player joins with A or Start on a device of their own.
                        Input.WaitStartInput(1);
                        // Only the first join counts; mNumPlayers never drops back to 1 here.
                        if (mNumPlayers == 1 && Input.IsPlayerTwoAlreadyConnected())
                        {
                            mNumPlayers = 2;
                            PlaySound(AudioManager.SoundName.FE_Select);
                        }

                        // Checked every frame, so the barrier falls as soon as the system's
                        // critter count reaches its target.
                        if (!profile.IsBossUnlockedOnSystem(mSystemIndex) &&
                            profile.GetNumCritters(mSystemIndex) >= profile.GetBossUnlockCritterTarget(mSystemIndex))
                        {
                            profile.GetData().mBossBarrierDefeated[mSystemIndex] = 1;
                            PlaySound(AudioManager.SoundName.ForceFieldExplodes);
                            profile.SaveGame();
                        }

                        int[] systemList = profile.GetSystemList(mSystemIndex);
                        // Left and right step by position in the system's list, not by level
                        // number. E.g. at index 0, right gives 1, while left gives -1, which is
                        // rejected and plays nothing.
                        int index = profile.GetLevelIndex(mLevelNo) + mMoveX;
                        if (mMoveX != 0 && index >= 0 && index < systemList.Length)
                        {
                            mLevelNo = systemList[index];
                            PlaySound(mMoveX < 0 ? AudioManager.SoundName.FE_Up : AudioManager.SoundName.FE_Down);
                        }

                        if (mMoveY != 0)
                        {
                            // Up lowers the system index. A step past either end or onto a locked
                            // system plays the back sound instead.
                            int system = mSystemIndex - mMoveY;
                            if (system >= 0 && system < profile.GetNumSystems() && !profile.IsSystemLocked(system))
                            {
                                // Each system resumes at its own last level played.
                                SelectSystem(system, profile.GetData().mLastLevelPlayed[system]);
                                PlaySound(AudioManager.SoundName.FE_Select);
                            }
                            else
                            {
                                PlaySound(AudioManager.SoundName.FE_Back);
                            }
                        }

                        if (mPressA)
                        {
                            // A locked level refuses with the back sound and stays in planet
                            // select.
                            if (profile.IsLevelLocked(mLevelNo))
                            {
                                PlaySound(AudioManager.SoundName.FE_Back);
                            }
                            else
                            {
                                StartLevel();
                            }
                        }
                        else if (mPressX)
                        {
                            Options options = new Options(mGame);
                            options.Setup();
                            mDialog = options;
                            // The options dialog now takes input until DialogFinished returns to
                            // planet select.
                            SetState(State.OptionsWait);
                        }
                        else if (mPressY && mNumPlayers > 1)
                        {
                            // Only works with two players; with one player, Y does nothing here.
                            mRaceSelected = !mRaceSelected;
                            PlaySound(AudioManager.SoundName.FE_Select);
                        }
                        else if (mPressB)
                        {
                            PlaySound(AudioManager.SoundName.FE_Back);
                            // Saves before going back to slot select.
                            profile.SaveGame();
                            SetState(State.ProfileSlotSelect);
                        }

                        // At 0.1 rad per second, one orbit takes about 63 seconds.
                        mRotation += time * 0.1f;
                        UpdateWorldCam();
                        break;
                    }

                case State.CongratulationsWait:
                    {
                        // Opens the dialog on the first frame; after that Update returns early
                        // until DialogFinished changes the state.
                        Congratulations congratulations = new Congratulations(mGame);
                        congratulations.Setup(mGame);
                        mDialog = congratulations;
                        break;
                    }

                case State.LevelStart:
                    {
                        // One frame late, so the tips and "Loading..." are on screen before the level loads.
                        mGame.mGameState = MainGame.GameState.GamePreTransition;
                        break;
                    }

                case State.CutScene:
                    {
                        mCutScene.Update(time);
                        if (mCutScene.IsFinished())
                        {
                            // Marks this scene as watched, and the intro also sets mReadIntro, so
                            // the checks in Setup and in slot select skip it next time.
                            Profile.SlotData data = profile.GetData();
                            data.mWatchedCutscene[(int)mCutScene.GetCutSceneType()] = 1;
                            if (mCutScene.GetCutSceneType() == CutScene.CutSceneType.Intro)
                            {
                                data.mReadIntro = 1;
                            }
                            profile.SaveGame();
                            // Goes back to the state saved by StartCutScene.
                            SetState(mReturnState);
                        }
                        break;
                    }

                case State.FinalBossDefeated:
                    {
                        // Leaves on the first frame that mGameOver is false.
                        if (!mGame.mGameOver)
                        {
                            SetState(mReturnState);
                        }
                        break;
                    }
            }
        }

        public void Draw(Render render, ArtManager art)
        {
            art.SetWorld(Matrix.Identity);
            // The space box is tinted with mSpaceBoxColor, then the tint is reset to white for
            // everything drawn after it.
            art.SetColor(mGame.mSpaceBoxColor);
            art.DrawSkyObject(ArtManager.ModelName.SpaceBox, 0.0f);
            art.SetColor(Vector3.One);

            // While the final boss runs and its game-over banner scrolls, only the space box is drawn.
            bool planetView = mState == State.PlanetSelect || mState == State.OptionsWait || mState == State.CongratulationsWait ||
                mState == State.LevelStart;

            if (planetView)
            {
                // Uses row 0 of sLevelInfo, the same row UpdateWorldCam uses.
                LevelTunables.LevelInfo info = LevelTunables.sLevelInfo[0, mLevelNo];
                // The unit direction from the look-at point to the camera, passed to the preview.
                Vector3 cam = mLookFrom - mLookAt;
                cam.Normalize();
                byte[] data = LevelCache.LoadLevelData(mLevelNo, ref mPreviewIdx, mGame);
                // Scaling by 0.02 / ball radius matches UpdateWorldCam, e.g. a ball radius of 0.01
                // gives 2x, and the translation then moves the world to the level centre.
                LevelCache.DrawPreviewWorld(data, Matrix.CreateScale(0.02f / info.mBallRadius) * Matrix.CreateTranslation(info.mCenter),
                    mGame, mLevelNo, mPreviewIdx, cam);
            }

            // Everything below is front-end space: quads within x ±17.8 / y ±10, strings in 850x480.
            render.mCameraView = false;

            switch (mState)
            {
                case State.PressStart:
                case State.StorageSelection:
                    DrawTitle(render);
                    break;

                case State.ProfileSlotSelect:
                case State.ProfileSlotSelectWait:
                case State.ProfileSelectScreenWait:
                    DrawSlots(render);
                    break;

                case State.CutScene:
                    mCutScene.Draw(render);
                    break;
            }

            // LevelStart keeps the planet on screen but hides the menu.
            if (planetView && mState != State.LevelStart)
            {
                DrawPlanetSelect(render);
            }

            if (mDialog != null)
            {
                // Dialogs draw last, over everything else.
                mDialog.Draw(render);
            }
        }

        public void UpdateWorldCam()
        {
            LevelTunables.LevelInfo info = LevelTunables.sLevelInfo[0, mLevelNo];
            // Orbit distance is 8 of these units, e.g. a ball radius of 0.01 gives 2, so the
            // camera sits 16 from the centre.
            float radius = 0.02f / info.mBallRadius;

            mLookAt = info.mCenter;
            // The direction (cos, 0.5, sin) is normalised, so the camera stays about 26.6 degrees
            // above the horizontal at any rotation.
            mLookFrom = info.mCenter + Vector3.Normalize(new Vector3((float)Math.Cos(mRotation), 0.5f, (float)Math.Sin(mRotation))) * radius * 8.0f;
            mUp = Vector3.Up;
        }

        public Vector3 GetLookFromPosition()
        {
            return mLookFrom;
        }

        public Vector3 GetLookAtPosition()
        {
            return mLookAt;
        }

        public Vector3 GetUpPosition()
        {
            return mUp;
        }

        public void SetCameraParams(Vector3 target, Vector3 position, Vector3 up)
        {
            mCamTarget = target;
            mCamPosition = position;
            mCamUp = up;
        }

        public AudioManager.SoundInstance PlaySound(AudioManager.SoundName name)
        {
            return mGame.mAudioManager.Play(name);
        }

        public void StartAmbiences(LevelTunables.EnvironmentType environment, LevelTunables.ProceduralWorldType specialWorld)
        {
            // Stops any previous main ambience first, so only one is held at a time.
            StopMainAmbience();

            // Grassy is the default; water and lava worlds take priority over the snow check.
            AudioManager.SoundName ambience = AudioManager.SoundName.Amb_Grassy;
            if (specialWorld == LevelTunables.ProceduralWorldType.WaterWorld)
            {
                ambience = AudioManager.SoundName.Amb_Island;
            }
            else if (specialWorld == LevelTunables.ProceduralWorldType.LavaWorld)
            {
                ambience = AudioManager.SoundName.Amb_Desert;
            }
            else if (environment == LevelTunables.EnvironmentType.SnowFall)
            {
                ambience = AudioManager.SoundName.Amb_Frozen;
            }

            mMainAmbience = PlaySound(ambience);
        }

        public void StopMainAmbience()
        {
            if (mMainAmbience != null)
            {
                mGame.mAudioManager.Stop(mMainAmbience, false);
                mMainAmbience = null;
            }
        }

        public void PlayParallelWorldAmbience()
        {
            // Stored as the main ambience, so StopMainAmbience ends it.
            mMainAmbience = PlaySound(AudioManager.SoundName.Amb_ParallelWorld);
        }

        public void MoonAmbienceEnable()
        {
            // Needs at least one moon and no Amb_Moon instance already playing, so repeated calls
            // start at most one.
            if (mGame.mNumMoons > 0 && !mGame.mAudioManager.IsInstanceAlreadyPlaying(AudioManager.SoundName.Amb_Moon))
            {
                mMoonAmbience = PlaySound(AudioManager.SoundName.Amb_Moon);
            }
        }

        public void ExitFromMainWorld()
        {
            // Fades the moon ambience over 2 seconds instead of cutting it, and starts the
            // front-end ambience only if none is held.
            mGame.mAudioManager.TimedStopAmbience(mMoonAmbience, 2.0f);
            mMoonAmbience = null;
            if (mFEAmbience == null)
            {
                mFEAmbience = PlaySound(AudioManager.SoundName.Amb_FE);
            }
        }

        /// <summary>
        /// Scales every byte, alpha included, e.g. 0xFFF0F0F0 at 0.5 gives 0x7F787878.
        /// </summary>
        public static uint FadeColor(uint color, float fade)
        {
            // The clamp keeps each scaled byte within 0 to 255, so no byte spills into its
            // neighbour.
            fade = MathHelper.Clamp(fade, 0.0f, 1.0f);

            uint result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                // Each byte is cast after scaling, so fractions are truncated.
                result |= (uint)(((color >> shift) & 0xFF) * fade) << shift;
            }
            return result;
        }

        /// <summary>
        /// Turns the direction at an even angular rate while the length is lerped on its own, e.g.
        /// unit x to twice unit y at t 0.5 gives 1.5 × (0.707, 0.707, 0).
        /// </summary>
        public static Vector3 Slerp(Vector3 from, Vector3 to, float t)
        {
            float length = MathHelper.Lerp(from.Length(), to.Length(), t);
            Vector3 a = Vector3.Normalize(from);
            Vector3 b = Vector3.Normalize(to);
            // The clamp keeps Acos in its domain when rounding pushes the dot product just past
            // ±1.
            float dot = MathHelper.Clamp(Vector3.Dot(a, b), -1.0f, 1.0f);

            Vector3 result;
            if (dot > 0.9995f)
            {
                // Nearly parallel: lerps and normalises instead of dividing by a tiny sin(theta).
                result = Vector3.Normalize(Vector3.Lerp(a, b, t));
            }
            else if (dot < -0.9995f)
            {
                // Opposite directions: turn through any perpendicular.
                Vector3 axis = Vector3.Normalize(GameMath.GetPerpendicularVector(a));
                // A half turn through the perpendicular, so t 0.5 gives the axis itself.
                result = a * (float)Math.Cos(t * MathHelper.Pi) + axis * (float)Math.Sin(t * MathHelper.Pi);
            }
            else
            {
                float theta = (float)Math.Acos(dot);
                // The standard slerp weights, e.g. at t 0 they reduce to a.
                result = (a * (float)Math.Sin((1.0f - t) * theta) + b * (float)Math.Sin(t * theta)) / (float)Math.Sin(theta);
            }
            return result * length;
        }

        private void SetState(State state)
        {
            mState = state;
            mStateTimer = 0.0f;
            // Input still held from before the change is ignored until it is released.
            mInputLatch = true;
        }

        private void ReadInput(bool allowInput, bool back)
        {
            Input.InputData input = Input.GetInput(0);

            // Start counts as A, and the back flag counts as B.
            mPressA = allowInput && (input.mAButton || input.mStartButton);
            mPressB = allowInput && (input.mBButton || back);
            mPressX = allowInput && input.mXButton;
            mPressY = allowInput && input.mYButton;
            mMoveX = !allowInput ? 0 : (input.mLStick.X > 0.5f ? 1 : (input.mLStick.X < -0.5f ? -1 : 0));
            mMoveY = !allowInput ? 0 : (input.mLStick.Y > 0.5f ? 1 : (input.mLStick.Y < -0.5f ? -1 : 0));

            bool anyPressed = mPressA || mPressB || mPressX || mPressY || mMoveX != 0 || mMoveY != 0;
            // While latched, every output is cleared, and the latch stays set for as long as
            // anything is held. The first frame with everything released clears it, and the next
            // press then counts once and latches again, so holding A over three frames gives a
            // single press.
            if (mInputLatch)
            {
                mInputLatch = anyPressed;
                mPressA = mPressB = mPressX = mPressY = false;
                mMoveX = mMoveY = 0;
            }
            else
            {
                mInputLatch = anyPressed;
            }
        }

        private void DialogFinished()
        {
            Profile profile = mGame.mProfile;

            switch (mState)
            {
                case State.ProfileSlotSelectWait:
                    SetState(State.ProfileSlotSelect);
                    break;

                case State.ProfileSelectScreenWait:
                    {
                        // The cast matches the dialog that was opened for this state.
                        ProfileSelect select = (ProfileSelect)mDialog;
                        if (select.mCanceled)
                        {
                            // Cancelling undoes the New Game+ flag set when the slot was chosen.
                            profile.GetData().mIsNewGamePlus = 0;
                            SetState(State.ProfileSlotSelect);
                        }
                        else
                        {
                            // mIndexSet is the chosen difficulty, which later also indexes
                            // sDifficultyNames.
                            profile.GetData().mDifficulty = select.mIndexSet;
                            mGame.mDifficultyLevel = select.mIndexSet;
                            // A new profile starts on the first level of system 0, then plays the
                            // intro.
                            SelectSystem(0, profile.GetSystemList(0)[0]);
                            profile.SaveGame();
                            SetState(State.PlanetSelect);
                            StartCutScene(CutScene.CutSceneType.Intro, State.PlanetSelect);
                        }
                        break;
                    }

                case State.OptionsWait:
                    // Saves only if an option changed.
                    if (((Options)mDialog).HasChanged())
                    {
                        profile.SaveGame();
                    }
                    SetState(State.PlanetSelect);
                    break;

                // Leaving this state here stops Update from opening another Congratulations
                // dialog.
                case State.CongratulationsWait:
                    SetState(State.PlanetSelect);
                    break;
            }

            // Cleared after any state change; a state with no case here only loses its dialog.
            mDialog = null;
        }

        private void StartCutScene(CutScene.CutSceneType type, State returnState)
        {
            mCutScene.StartCutScene(type, mGame);
            // The return state is saved before SetState switches to CutScene.
            mReturnState = returnState;
            SetState(State.CutScene);
        }

        /// <summary>
        /// Highlights levelNo on the given system, or the system's first level when levelNo is not on it.
        /// </summary>
        private void SelectSystem(int system, int levelNo)
        {
            mSystemIndex = system;
            mGame.mSystemNo = system;
            mLevelNo = levelNo;
            // E.g. a level that belongs to another system is replaced by this system's first
            // level.
            if (Array.IndexOf(mGame.mProfile.GetSystemList(system), levelNo) < 0)
            {
                mLevelNo = mGame.mProfile.GetSystemList(system)[0];
            }
            UpdateWorldCam();
        }

        private void StartLevel()
        {
            Profile.SlotData data = mGame.mProfile.GetData();
            // Stored and saved so that choosing the slot later resumes here.
            data.mLastWorldPlayed = mSystemIndex;
            data.mLastLevelPlayed[mSystemIndex] = mLevelNo;
            mGame.mProfile.SaveGame();

            // Two players means co-op unless race was chosen, and only race counts as competitive.
            mGame.mCoopMode = mNumPlayers > 1 && !mRaceSelected;
            mGame.mRaceMode = mNumPlayers > 1 && mRaceSelected;
            mGame.mIsCompetitive = mGame.mRaceMode;

            PlaySound(AudioManager.SoundName.FE_Select);
            // The front-end sounds are stopped and nulled so StartFEAudio restarts them on return;
            // the zero timer keeps UpdateFEMusic from replaying them during the level.
            mGame.mAudioManager.Stop(mFEMusic, false);
            mGame.mAudioManager.Stop(mFEAmbience, false);
            mFEMusic = null;
            mFEAmbience = null;
            mFEMusicTimer = 0.0f;

            mGame.mLevelNo = mLevelNo;
            // Set before LevelStart so the tips are already shown on the frame before loading.
            mGame.mFETipsShown = 1.0f;
            SetState(State.LevelStart);
        }

        private void RecordLevelResult(int levelNo)
        {
            Profile.LevelInfo info = mGame.mProfile.GetLevelInfo(levelNo);
            // The medal is read before the update and compared with the medal read afterwards.
            int medal = mGame.mProfile.GetMedalType(levelNo);

            // The first completion always sets the time; later ones set it only if faster.
            if (info.mLevelCompleted == 0 || mGame.mStatTotalTimeElapsed < info.mTimeCompleted)
            {
                info.mTimeCompleted = mGame.mStatTotalTimeElapsed;
            }
            info.mLevelCompleted = 1;
            // Each best is kept on its own, so a run can raise the score without lowering the
            // gems.
            info.mMaxScore = Math.Max(info.mMaxScore, (int)mGame.mTotalScore);
            info.mNumCrittersSaved = Math.Max(info.mNumCrittersSaved, mGame.mNumCritters);
            info.mPercGems = Math.Max(info.mPercGems, mGame.mStatGemCollectedP1);
            info.mMaxCombo = Math.Max(info.mMaxCombo, mGame.mComboMaxValue);

            // The sound plays only when GetMedalType returns a larger value than it did before the
            // update.
            if (mGame.mProfile.GetMedalType(levelNo) > medal)
            {
                PlaySound(AudioManager.SoundName.MedalAcquired);
            }
        }

        private void StartFEAudio()
        {
            // Starts only what is not already held, so repeated calls never start a second copy.
            if (mFEAmbience == null)
            {
                mFEAmbience = PlaySound(AudioManager.SoundName.Amb_FE);
            }
            if (mFEMusic == null)
            {
                mFEMusic = PlaySound(AudioManager.SoundName.Music_FE);
            }
        }

        /// <summary>
        /// The front-end music comes back after a random pause once it has played through.
        /// </summary>
        private void UpdateFEMusic(float time)
        {
            // When the cue stops, the instance is dropped and a random wait is drawn between the
            // minimum and maximum.
            if (mFEMusic != null && !mFEMusic.mCue.IsPlaying)
            {
                mFEMusic = null;
                mFEMusicTimer = MathHelper.Lerp(AudioManager.kSecondsBeforeReplayFEMusicMin, AudioManager.kSecondsBeforeReplayFEMusicMax, (float)mRandom.NextDouble());
            }
            else if (mFEMusic == null && mFEMusicTimer > 0.0f)
            {
                // Music restarts once the wait reaches zero; a zero timer means no replay is
                // pending.
                mFEMusicTimer -= time;
                if (mFEMusicTimer <= 0.0f)
                {
                    mFEMusic = PlaySound(AudioManager.SoundName.Music_FE);
                }
            }
        }

        private string GetHelpString(string pad, string keyboard)
        {
            return mGame.mKeyboardSupport ? keyboard : pad;
        }

        private void DrawTitle(Render render)
        {
            render.DrawTexture(mGame.mTitle, -10.0f, 0.5f, 10.0f, 7.5f, 0.0f, 1.0f);
            render.DrawTexture(mGame.mSubTitle, -7.0f, -1.5f, 7.0f, 0.5f, 0.0f, 1.0f);
            render.DrawTexture(mGame.mTitleLeft, -17.0f, -9.0f, -10.0f, 3.0f, 0.0f, 1.0f);
            render.DrawTexture(mGame.mTitleRight, 10.0f, -9.0f, 17.0f, 3.0f, 0.0f, 1.0f);

            // Pulses between 0.2 and 1.0 over about 1.57 seconds, and FadeColor fades the alpha
            // with it.
            float pulse = 0.6f + 0.4f * (float)Math.Sin(mStateTimer * 4.0f);
            render.DrawHeadingString("Press Start / Enter", new Vector2(310.0f, 320.0f), FadeColor(0xFFF0F0F0, pulse), 0.8f, 0.5f);
            render.DrawNormalString("[Back] / Esc  Quit", new Vector2(340.0f, 410.0f), 0xFFD0D0D0, 0.5f, 0.35f);
        }

        private void DrawSlots(Render render)
        {
            Profile profile = mGame.mProfile;

            render.DrawHeadingString("Select Profile", new Vector2(300.0f, 40.0f), 0xFFF0F0F0, 0.8f, 0.0f);

            for (int i = 0; i < kNumSlots; i++)
            {
                // Slots sit 4 units apart, going down from 4.5: 4.5, 0.5 and -3.5.
                float center = 4.5f - i * 4.0f;
                if (i == mSlotIndex)
                {
                    render.DrawTexture(mGame.mDialogSelectB, -10.0f, center - 1.6f, 10.0f, center + 1.6f, 0.0f, 1.0f);
                }
                else
                {
                    render.DrawTexture(mGame.mDialogSelectA, -10.0f, center - 1.6f, 10.0f, center + 1.6f, 0.0f, 0.3f);
                }

                // Converts quad y to string y, where 10 units cover 240 pixels from a centre at
                // 240, e.g. 4.5 gives (1 - 0.45) × 240 - 24 = 108.
                float textY = (1.0f - center / 10.0f) * 240.0f - 24.0f;
                Profile.SlotData data = profile.GetDataAtSlot(i);
                render.DrawHeadingString("Profile " + (i + 1), new Vector2(240.0f, textY), 0xFFF0F0F0, 0.6f, 0.0f);

                string details = "Empty";
                if (data.mDifficulty >= 0)
                {
                    int completed = 0;
                    // Counts the completed levels of this slot.
                    for (int j = 0; j < Profile.mNumLevels; j++)
                    {
                        if (data.mLevelInfo[j].mLevelCompleted > 0)
                        {
                            completed++;
                        }
                    }
                    // Hours are printed as a total, so a profile over a day shows e.g. 25:03:07.
                    TimeSpan played = TimeSpan.FromSeconds(data.mTimeElapsed);
                    details = sDifficultyNames[data.mDifficulty] + (data.mIsNewGamePlus > 0 ? " (New Game+)" : "") +
                        "   Levels: " + completed + "   Time: " + (int)played.TotalHours + played.ToString("\\:mm\\:ss");
                }
                else if (profile.mNewGamePlusUnlocked > 0)
                {
                    // An empty slot shows the New Game+ hint only once New Game+ is unlocked.
                    details = GetHelpString("Empty   [X] New Game+", "Empty   R-Shift: New Game+");
                }
                render.DrawNormalString(details, new Vector2(240.0f, textY + 28.0f), 0xFFE0E0E0, 0.5f, 0.35f);
            }

            render.DrawNormalString(GetHelpString("[A] Select   [Y] Delete   [B] Back", "Enter: Select   Delete: Delete   Esc: Back"),
                new Vector2(230.0f, 440.0f), 0xFFD0D0D0, 0.5f, 0.35f);
        }

        private void DrawPlanetSelect(Render render)
        {
            Profile profile = mGame.mProfile;
            int[] systemList = profile.GetSystemList(mSystemIndex);
            int levelIndex = profile.GetLevelIndex(mLevelNo);

            string levelName = Localization.GetWorldString(mLevelNo + 1);
            if (mNumPlayers > 1)
            {
                // Two-player names are looked up by the level's position in the system's list, not
                // by its number.
                levelName = mRaceSelected ? Localization.GetMPRaceString(levelIndex) : Localization.GetMPCoopString(levelIndex);
            }

            render.DrawHeadingString(Localization.GetSystemString(mSystemIndex), new Vector2(40.0f, 20.0f), 0xFFF0F0F0, 0.8f, 0.0f);
            render.DrawHeadingString(levelName, new Vector2(40.0f, 60.0f), 0xFFE0E0E0, 0.6f, 0.0f);

            // The level strip along the bottom.
            for (int i = 0; i < systemList.Length; i++)
            {
                int level = systemList[i];
                // Centres the strip, e.g. with five levels x runs -6, -3, 0, 3 and 6.
                float x = (i - (systemList.Length - 1) * 0.5f) * 3.0f;
                float y = -7.5f;
                render.DrawTexture(i == levelIndex ? mGame.mDialogSelectB : mGame.mDialogSelectA, x - 1.2f, y - 1.2f, x + 1.2f, y + 1.2f, 0.0f,
                    i == levelIndex ? 1.0f : 0.3f);
                if (profile.IsBossLevel(level))
                {
                    render.DrawTexture(mGame.mBossSymbol, x - 0.8f, y - 0.8f, x + 0.8f, y + 0.8f, 0.0f, 1.0f);
                }
                if (profile.IsLevelLocked(level))
                {
                    render.DrawTexture(mGame.mLock, x - 0.6f, y - 0.6f, x + 0.6f, y + 0.6f, 0.0f, 1.0f);
                }
                int levelMedal = profile.GetMedalType(level);
                if (levelMedal > 0)
                {
                    // Medal types start at 1, so mMedals uses type - 1, and 0 means no medal.
                    render.DrawTexture(mGame.mMedals[levelMedal - 1], x + 0.3f, y + 0.3f, x + 1.1f, y + 1.1f, 0.0f, 1.0f);
                }
            }

            // The highlighted level's results.
            render.DrawTextureDialog(mGame.mDialogLarge, 8.0f, -4.5f, 17.0f, 7.5f, 0.0f, 0.6f, 3.5f);
            Profile.LevelInfo info = profile.GetLevelInfo(mLevelNo);
            if (profile.IsLevelLocked(mLevelNo))
            {
                render.DrawTexture(mGame.mLock, 9.0f, 3.5f, 11.5f, 6.5f, 0.0f, 1.0f);
                render.DrawHeadingString("Locked", new Vector2(645.0f, 95.0f), 0xFFF0F0F0, 0.6f, 0.0f);
            }
            else
            {
                int medal = profile.GetMedalType(mLevelNo);
                if (medal > 0)
                {
                    render.DrawTexture(mGame.mMedals[medal - 1], 9.0f, 3.5f, 11.5f, 6.5f, 0.0f, 1.0f);
                }
                render.DrawNormalString("Best: " + info.mMaxScore, new Vector2(645.0f, 100.0f), 0xFFE0E0E0, 0.5f, 0.35f);
            }

            string critters = info.mNumCrittersSaved.ToString();
            // The total is shown only once a preview is loaded and gives a count that is not
            // negative.
            if (mPreviewIdx >= 0 && LevelCache.GetNumCritters(mPreviewIdx) >= 0)
            {
                critters += " / " + LevelCache.GetNumCritters(mPreviewIdx);
            }
            render.DrawTexture(mGame.mCritterBlue, 9.0f, 0.0f, 11.0f, 2.0f, 0.0f, 1.0f);
            render.DrawNormalString(critters, new Vector2(645.0f, 165.0f), 0xFFE0E0E0, 0.5f, 0.35f);

            render.DrawTexture(mGame.mBossSymbol, 9.0f, -3.5f, 11.0f, -1.5f, 0.0f, 1.0f);
            // Shows Open once the boss is unlocked, and otherwise the critters saved against the
            // target.
            render.DrawNormalString(profile.IsBossUnlockedOnSystem(mSystemIndex) ? "Open" :
                profile.GetNumCritters(mSystemIndex) + " / " + profile.GetBossUnlockCritterTarget(mSystemIndex),
                new Vector2(645.0f, 245.0f), 0xFFE0E0E0, 0.5f, 0.35f);

            if (mNumPlayers > 1)
            {
                render.DrawNormalString(GetHelpString(mRaceSelected ? "2 Players: Race   [Y] Co-op" : "2 Players: Co-op   [Y] Race",
                    mRaceSelected ? "2 Players: Race   Delete: Co-op" : "2 Players: Co-op   Delete: Race"),
                    new Vector2(40.0f, 100.0f), 0xFFD0D0D0, 0.5f, 0.35f);
            }

            render.DrawNormalString(GetHelpString("[A] Play   [X] Options   [B] Back", "Enter: Play   Arrows: Level / System   R-Shift: Options   Esc: Back"),
                new Vector2(40.0f, 450.0f), 0xFFD0D0D0, 0.5f, 0.35f);
        }
    }
}
