/*
 * Runs the whole game as one Game subclass whose Draw override, not Update, drives each frame.
 * Draw plays the logo and loading-bar sequence, settles state changes through NonThreadedUpdate
 * and PerformStateTransitions, updates lights and cameras, and hands the scene to DeferredRender;
 * it then runs MainUpdate and ProcessDraw to prepare the next frame. Game flow is a GameState
 * machine: mGameState is compared with mPrevGameState so that each state's entry setup runs once
 * per change. A background thread started in Initialize polls static flags that the main thread
 * raises to load levels and single models. Per-player state sits in parallel arrays indexed by
 * player number, and mGameBoards maps each player to either the one main GameBoard or one of up to
 * kMaxMoons moon boards.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using GameModel;
using SkinnedModel;
using SceneEditor;

using WindowsGame1.Screens;

namespace WindowsGame1

{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class MainGame : Microsoft.Xna.Framework.Game
    {
        #region Variables

        /// <summary>
        /// Five tints for the space sky box, indexed by mSystemNo in MainUpdate. Components above
        /// 1.0 brighten a channel beyond the sky texture's own colour. Any mSystemNo outside 0 to 4
        /// indexes past this array.
        /// </summary>
        public static Vector3[] mSpaceColorDefs = new Vector3[5] { new Vector3(1.0f, 1.0f, 1.0f), new Vector3(0.25f, 0.5f, 1.1f), new Vector3(0.5f, 1.25f, 0.75f), new Vector3( 1.5f, 0.25f, 0.0f), new Vector3(1.0f, 1.0f, 0.5f) }; 
        /// <summary>
        /// The tint actually applied to the sky box in DrawGame. It starts at entry 0 and
        /// MainUpdate eases it toward mSpaceColorDefs[mSystemNo], so a system change fades in
        /// rather than snapping.
        /// </summary>
        public Vector3 mSpaceBoxColor = MainGame.mSpaceColorDefs[0];

        #region Public
        /// <summary>
        /// Any value above -1 makes Draw print "ERR:" with this code and mErrorCodeType in the
        /// corner of the screen; -1 means nothing is shown.
        /// </summary>
        public static int mErrorCode = -1;
        public static int mErrorCodeType = -1;

        #endregion

        #region Private
        //number of max potential px players
        //we assume px1-4, but ptx players use an offset
        //this includes ai players, too
        public static int kMaxPlayers = 4;

        /// <summary>
        /// Size of mMoonGameBoards; mCheckPoints and the spawn arrays hold one slot for the main
        /// board plus one per moon, which is why they have four entries.
        /// </summary>
        private const int kMaxMoons = 3;
        /// <summary>
        /// Sizes the firework arrays, and LoadTexturesBE also uses it as the count of digit
        /// textures it renders (0 to 9), so it must not exceed the length of mFontNum, mFontWidth
        /// and mFontNumWhite.
        /// </summary>
        public const int kMaxFireworks = 10;
        /// <summary>
        /// Sizes the light shine, position and colour arrays.
        /// </summary>
        public const int kMaxLights = 3;

        /// <summary>
        /// Set by UnloadContent; LoadingThread checks it after each 100 ms sleep and returns,
        /// ending the thread.
        /// </summary>
        private static bool mLoadThreadExit = false;
        /// <summary>
        /// Assigned in Initialize before the loading thread starts; the static loading routines
        /// reach the ArtManager through it, so StartLoadingLevel cannot run before Initialize.
        /// </summary>
        private static MainGame mMainGame = null;
        /// <summary>
        /// Level-load request flag. The main thread raises it; the loader clears it once the level
        /// and its moons are loaded.
        /// </summary>
        private static bool mStartLoading = false;
        /// <summary>
        /// Starts true so UnloadContent does not block when no load was ever requested. It is false
        /// from a request until the loader finishes, and WaitLoadLevelEnd and UnloadContent spin on
        /// it.
        /// </summary>
        private static bool mLoadFinished = true;
        /// <summary>
        /// Level requested from the loader; -1 makes the loader skip LoadLevel and just mark the
        /// request finished, which the logo sequence uses. After a load it keeps the last level so
        /// WaitLoadLevelEnd can tell whether that level is already loaded.
        /// </summary>
        private static int mLoadLevelNo = -1;
        /// <summary>
        /// Moon count for the requested level, read from LevelTunables when the request is made so
        /// the loader does not need the level info itself.
        /// </summary>
        private static int mLoadNumMoons = 0;
        /// <summary>
        /// The loader thread, kept so LoadingThread can change its own priority during a level
        /// load.
        /// </summary>
        private static Thread mLoadThread;
     
        //load contents in a background thread
        public static bool mLoadArtAsset = false;
        /// <summary>
        /// When raised, the loader clears it and sets sAsyncFinished on its next poll; no audio is
        /// loaded on that path itself.
        /// </summary>
        public static bool mLoadAudioAsset = false;
        /// <summary>
        /// The loader thread dereferences this for single-model requests, so mLoadArtAsset must not
        /// be raised before it is assigned.
        /// </summary>
        public static MainGame sGame = null; //set in editor.cs only
        /// <summary>
        /// Single-model request and result. The requester fills the model names and raises
        /// mLoadArtAsset; the loader writes the loaded model or blended mesh back into this same
        /// static and then drops the flag, so results are ready only once mLoadArtAsset reads false
        /// again.
        /// </summary>
        public static ArtManager.ModelDefinitions mArtAssetModelDef;

        /// <summary>
        /// Pause request for whatever thread is running LoadTexturesBE; CheckAsyncStats parks while
        /// this is true.
        /// </summary>
        public static bool sAsyncLoadPause = false;
        /// <summary>
        /// True while CheckAsyncStats is parked; WaitForAsyncFinish treats it as proof that the
        /// loader has reached a point between two loads.
        /// </summary>
        public static bool sAsyncPaused = false;
        /// <summary>
        /// Set by the loader thread after an audio request; WaitForAsyncFinish stops waiting when
        /// it is true.
        /// </summary>
        public static bool sAsyncFinished = false;

        /// <summary>
        /// Milliseconds spent in LoadTextures, measured with Environment.TickCount.
        /// </summary>
        public int mLoadTimeTexturesMS = 0;
        /// <summary>
        /// Measured in FEContentLoader by subtracting two TickCount reads.
        /// </summary>
        public int mLoadTimeArtModelsMS = 0;
        /// <summary>
        /// Measured in FEContentLoader by subtracting two TickCount reads.
        /// </summary>
        public int mLoadTimeAudioMS = 0;

        /// <summary>
        /// Total loading steps: the art asset count returned by ArtManager.LoadContent plus 8 for
        /// the texture groups 0 to 7 of LoadTexturesBE. The logo progress bar divides
        /// mLoadContentIdx by this.
        /// </summary>
        public int mNumLoadContent = 0;
        /// <summary>
        /// Index of the next loading step run by LoadNextArtContent; it ends equal to
        /// mNumLoadContent.
        /// </summary>
        public int mLoadContentIdx = 0;

        /// <summary>
        /// When above zero at the start of Draw, the logo and world select are skipped and level
        /// mLevelSkip - 1 starts directly, so 3 starts level 2; Draw then sets it to -1 so this
        /// runs once.
        /// </summary>
        public int mLevelSkip;
        #endregion

        //XNA properties

        GraphicsDeviceManager graphics;
        /// <summary>
        /// Created in LoadContent, handed to RenderSys and Render, and used by
        /// DrawShadowedStringDebug.
        /// </summary>
        SpriteBatch spriteBatch;

        //our fonts
        public SpriteFont mStandardFont;
        /// <summary>
        /// Copied into mRender in LoadContent; also used for measuring digit widths and debug text.
        /// </summary>
        public SpriteFont mNormalFont;
        /// <summary>
        /// Copied into mRender in LoadContent.
        /// </summary>
        public SpriteFont mHeadingsFont;
        /// <summary>
        /// Copied into mRender in LoadContent.
        /// </summary>
        public SpriteFont xboxController;

        //our art manager
        public ArtManager mArtManager;

        //our audio manager
        public AudioManager mAudioManager;

        //our particle manager
        public ParticleSystem mParticleManager;

        //our shader
        public Effect effect;

        //particle shader
        public Effect mParticleEffect;

        //post effect
        public Effect mBlurPostEffect;
        /// <summary>
        /// Loaded in LoadTextures from the "bloom" asset.
        /// </summary>
        public Effect mBloomPostEffect;

        //our main game boards
        public GameBoard[] mGameBoards;
        /// <summary>
        /// Slot n holds the board for level mLevelNo + (n + 1) * 100. Slot 1 is the board
        /// TransportToUndergroundMoon swaps to and that allPlayersAtMoon tests. Entries are nulled
        /// when a level is left or restarted from world select.
        /// </summary>
        public GameBoard[] mMoonGameBoards = new GameBoard[kMaxMoons];

        //player skinned model animation
        public AnimationPlayer mGenericPlayerAnim;
        /// <summary>
        /// The three critter players share CritterAnimModelA but start 0, 0.25 and 0.5 seconds
        /// apart, so critters using different players do not move in step; MainUpdate advances all
        /// three each frame.
        /// </summary>
        public AnimationPlayer mCritterAnimA;
        /// <summary>
        /// Second critter animation, started 0.25 seconds in.
        /// </summary>
        public AnimationPlayer mCritterAnimB;
        /// <summary>
        /// Third critter animation, started 0.5 seconds in.
        /// </summary>
        public AnimationPlayer mCritterAnimC;
     
        /// <summary>
        /// Selects the player animation: 0 plays the ear wiggle once, 1 loops the jump. MainUpdate
        /// rebuilds mGenericPlayerAnim only when this differs from mPrevPlayerAnimNo.
        /// </summary>
        public int mPlayerAnimNo;
        /// <summary>
        /// Value of mPlayerAnimNo on the previous MainUpdate, used to detect a switch.
        /// </summary>
        public int mPrevPlayerAnimNo;

        //should we quit?
        public bool mForceExit;

        //flag that controls if keyboard support is enabled -- typically only
        //enabled for debug versions
        public bool mKeyboardSupport;
        //for our game/editor, we only use board 1
        public GameBoard mMainGameBoard;

        /// <summary>
        /// Moon board count for the current level, taken from the main board's level info. Loops
        /// over mMoonGameBoards use it as their bound, so it must not exceed kMaxMoons.
        /// </summary>
        public int mNumMoons;
        /// <summary>
        /// Recounted from scratch each MainUpdate by summing critters on the main and moon boards
        /// (not in the editor).
        /// </summary>
        public int mNumCritters;

        /// <summary>
        /// Set to 1 each frame the bonus-moon banner shows, and decays at 0.5 per second in
        /// MainUpdate.
        /// </summary>
        public float mMoonDisplayHUD;
        /// <summary>
        /// Raw frame time in seconds, before any of the 0.05 or 0.1 second clamps applied in the
        /// update code.
        /// </summary>
        public float mUnclampedTime;

        //enable fps debug prints by pressing w
        public bool mFPSDebugPrints;
        public bool mFPSButtonPressed;

        //pause menu
        public PauseMenuDialog mPauseMenuDialog;
        /// <summary>
        /// Copied from the pause dialog when it closes, and reset to None when a level starts.
        /// </summary>
        PauseMenuDialog.ExitType mPauseMenuExitType;

        //end level
        EndLevelDialog mEndLevelDialog;

        //Tutorial
        Tutorial mTutorialDialog;

        /// <summary>
        /// Created on world select entry when a finished demo has been completed. While it exists
        /// it takes over MainUpdate through UpdateDialogues, and closing it returns the game to
        /// WorldSelect.
        /// </summary>
        Finished mFinishedDialog;

        // The final boss stage, run in place of world select, and the dialog that closes it.
        BossLogic.FinalBoss mFinalBoss;
        /// <summary>
        /// Created by UpdateFinalBoss only after the Game Over banner has cleared mGameOver;
        /// closing it releases mFinalBoss too.
        /// </summary>
        Congratulations mCongratulationsDialog;

        /// <summary>
        /// Follows the teleport: true once mTeleportTransitionValue reaches 0.5, false below that.
        /// </summary>
        public bool mAudioStopped;

        /// <summary>
        /// NonThreadedUpdate compares this with graphics.IsFullScreen and applies a change through
        /// ApplyChanges.
        /// </summary>
        public bool mFullScreenEnabled;

        /// <summary>
        /// Chooses the competitive camera path on level exit, forces split-screen fades from
        /// mMultiplayerFade, and blocks the critter bonus stage at level end.
        /// </summary>
        public bool mIsCompetitive;

        //render lite
        public bool mRenderLite;

        /// <summary>
        /// Rises from 0 to 1 at 0.35 per second during WorldSelectFromLevel; mTranslation only
        /// starts to fall once it reaches 1, so the player finishes flying off before the camera
        /// pulls out.
        /// </summary>
        public float mLevelExitPlayerFly;

        //editor debug view
        public bool mRenderSafeZone;

        /// <summary>
        /// Suppresses the board HUD and overlay HUD draws in ProcessDraw and Draw.
        /// </summary>
        public bool mDisableHUDDebug;

        /// <summary>
        /// Reset to 0 at each level start.
        /// </summary>
        public float mHUDCharacterPriority;
        public float mHUDMultiplierPriority;
        public float mHUDMultiplierFlyby;

        public string mHUDMultiplierFlybyValue = "";
        public string mHUDMultiplierValue = "";

        /// <summary>
        /// Reset to 0 at each level start.
        /// </summary>
        public float mTotalTimeScore;
        public float mTotalScore;
        /// <summary>
        /// Score earned in the current combo. When the combo timer runs out or a single player
        /// respawns, it is moved into mAccumulatedScoreReduction and zeroed.
        /// </summary>
        public float mAccumulatedScore;
        public float mAccumulatedScoreReduction;
        public int mCurrentMedal;
        /// <summary>
        /// Time budget in seconds, set to 300 at level start and counted down while the timer runs.
        /// At level end it becomes mStatTotalTimeScore as (int)(t * 10) * 10, so 123.45 seconds
        /// gives 1234 * 10 = 12340.
        /// </summary>
        public float mTotalGameTime;
        /// <summary>
        /// Seconds played in the level, counted up while the timer runs; truncated into
        /// mStatTotalTimeElapsed at level end.
        /// </summary>
        public float mTotalTimeElapsed;

        /// <summary>
        /// Current combo count. It is reset to 0 when mComboTimer reaches 0, and values of 5 or
        /// more raise the combo meter and play the failure sound when lost.
        /// </summary>
        public int mComboValue;
        public int mComboMaxValue;
        /// <summary>
        /// Counts down in MainUpdate while all players are in normal play; reaching 0 with a combo
        /// running ends that combo.
        /// </summary>
        public float mComboTimer;
        /// <summary>
        /// HUD slide-in amount from 0 to 1, moving at 3 per second toward 1 while a combo of at
        /// least 1 exists.
        /// </summary>
        public float mComboSlideValue;
        /// <summary>
        /// Combo meter visibility from 0 to 1, rising at 3 per second while the combo is 5 or more.
        /// </summary>
        public float mComboMeterValue;
        /// <summary>
        /// Seconds left to show the critter HUD; while above 0, mCritterSlideValue rises toward 1.
        /// </summary>
        public float mCritterShowTimer;
        public float mCritterSlideValue;
        /// <summary>
        /// Score pop: while above 0, mScoreScale climbs toward it at 10 per second; once reached,
        /// the target is zeroed and the scale falls back at 5 per second.
        /// </summary>
        public float mScoreScaleTarget;
        public float mScoreScale;

        /// <summary>
        /// Makes the landing sound play once: set when mTranslation drops below 0.2 during
        /// GamePreTransition, cleared at each level start.
        /// </summary>
        public bool mPlayerStartFX;
        /// <summary>
        /// Raised at each level start.
        /// </summary>
        public bool mIgnoreNextFrameDraw;

        //logo screen
        public bool mLogoOn;
        /// <summary>
        /// Step of the logo sequence in Draw: 0 request, 1 fade in, 2 start loading, 3 load one
        /// step per frame, 4 hold, 5 fade out, 6 initialise and leave.
        /// </summary>
        public int mLogoState;
        /// <summary>
        /// Logo fade from 0 to 1 at 3 per second (about a third of a second); used as both the
        /// clear colour brightness and the logo alpha.
        /// </summary>
        public float mLogoTimer;
        /// <summary>
        /// True when ProcessDraw already ran after MainUpdate at the end of the last Draw, so the
        /// next Draw skips its early ProcessDraw and builds the frame's draw lists only once.
        /// </summary>
        public bool mDrawnFrame;

        public float[] mTotalScorePlayer = new float[kMaxPlayers];

        /// <summary>
        /// Lives banner countdown. Losing a life sets it to 2, entering Game sets it to 5, and
        /// ProcessDraw subtracts frame time; the banner shows only while it is between 0 and 2, so
        /// on level start it first appears 3 seconds in and stays for 2 seconds.
        /// </summary>
        public float[] mPlayerLivesDisplay = new float[kMaxPlayers];

        public float mComboMultiplier = 1.0f;

        /// <summary>
        /// Per-player height value computed in LogicUpdateCamera, from 0 on the surface up to 10000
        /// at world-select altitude.
        /// </summary>
        public float[] mPlayerHeightValue = new float[kMaxPlayers];

        /// <summary>
        /// Zeroed every MainUpdate and set to 0.8 for each initialised player during
        /// GamePreTransition.
        /// </summary>
        public float[] mMotionBlurTarget = new float[kMaxPlayers];

        /// <summary>
        /// Smoothed copy of the height value sent to the audio "Height" global; it starts at 10000.
        /// </summary>
        public float mAudioHeightValue = 10000.0f;

        public int mMusicIntensityOverride = -1;

        public int[] mMusicIntensities = new int[kMaxPlayers];

        /// <summary>
        /// Updated in NonThreadedUpdate and drawn near the end of Draw.
        /// </summary>
        public Debug mDebug = new Debug();

        /// <summary>
        /// Debug page numbers, as held in Debug.mDebugMenuOn.
        /// </summary>
        public enum DebugMenus
        {
            Audio,
            Graphics,
            Gameplay,
            AudioDuckers,
            AudioSpeeds,
        }

        /// <summary>
        /// Hurt flash strength per player; DoPhantomUpdate lowers it by one per second down to 0,
        /// and leaving a level zeroes it.
        /// </summary>
        public float[] mPlayerHurtEffect = new float[kMaxPlayers];

        /// <summary>
        /// Set for every player at level start and cleared on entering Game; BlinkPlayerUpdate does
        /// not count down blinks while it is true.
        /// </summary>
        public bool[] mPlayerFaceCaution = new bool[kMaxPlayers];
     
        /// <summary>
        /// Ring of the last 30 frame times in seconds, written at mFPSCaptureIdx.
        /// </summary>
        public float[] mFPSCapture = new float[30];

        /// <summary>
        /// Seconds left showing mPlayerFaceID; when it drops to 0 or below the face returns to ID
        /// 0.
        /// </summary>
        public float[] mPlayerFaceLeft = new float[kMaxPlayers];
        /// <summary>
        /// Face shown on the character: 0 by default, 1 while a blink lasts.
        /// </summary>
        public int[] mPlayerFaceID = new int[kMaxPlayers];

        /// <summary>
        /// Seconds until the next blink; it can go slightly negative before the new interval is
        /// added.
        /// </summary>
        public float[] mPlayerBlinkLeft = new float[kMaxPlayers];

        /// <summary>
        /// Limits quick double blinks: after one, the next blink always waits the long interval.
        /// </summary>
        public bool[] mPlayerDoubleBlinked = new bool[kMaxPlayers];

        public System.Random mGenericRandom = new System.Random();

        /// <summary>
        /// Per-firework flags.
        /// </summary>
        public bool[] mFireworksOn = new bool[MainGame.kMaxFireworks];
        /// <summary>
        /// Per-firework darkening strength; Draw darkens a player's view when the player is within
        /// 0.25 units of a firework with a positive value.
        /// </summary>
        public float[] mFireworksDarkenValue = new float[MainGame.kMaxFireworks];
        /// <summary>
        /// World positions compared with each player's position in Draw.
        /// </summary>
        public Vector3[] mFireworksPosition = new Vector3[MainGame.kMaxFireworks];

        /// <summary>
        /// Per-player view darkening, eased toward the firework target in Draw and folded into that
        /// player's fade.
        /// </summary>
        public float[] mDarkenValue = new float[kMaxPlayers];

        public float[] mLightShineLength = new float[MainGame.kMaxLights];
        public float[] mLightShineLengthInnerRatio = new float[MainGame.kMaxLights];//length

        public Vector3[] mLightPosition = new Vector3[MainGame.kMaxLights];
        public Vector3[] mLightColor = new Vector3[MainGame.kMaxLights];

        /// <summary>
        /// Eases toward 3 while the player's boost particles are on and toward 0 otherwise, at 3
        /// per second both ways.
        /// </summary>
        public float[] mPlayerLightShine = new float[kMaxPlayers];

        public Vector3 mShakePosition = new Vector3(0.0f, 0.0f,0.0f);

        /// <summary>
        /// Index 0 is cleared on level start and level exit; all five entries are zeroed on every
        /// WorldSelect frame.
        /// </summary>
        public float[] mShakeValues = new float[5];

        //number of px players
        public int mNumPlayers = 1;
        /// <summary>
        /// Number of camera views; above 1 it drives mMultiplayerFade up, and leaving a level
        /// resets it to 1.
        /// </summary>
        public int mNumPlayersCam = 1;

        //current game state
        public GameState mGameState = GameState.WorldSelect;

        /// <summary>
        /// MainUpdate moves mFEFade toward this at 1 per second.
        /// </summary>
        public float mFEFadeTarget = 1.0f;

        /// <summary>
        /// Per-player fade, 0 fully visible. When hearts run out it rises at 1 per second and the
        /// respawn runs on the frame it reaches exactly 1; the pause menu raises it to at most 0.7.
        /// </summary>
        float[] mPlayerFade = new float[kMaxPlayers];

        /// <summary>
        /// Counts down with the level timer, clamped at 0.
        /// </summary>
        public float[] mParallelTimeRemaining = new float[kMaxPlayers];

        /// <summary>
        /// Sets hearts as 6 + (2 - level) * 2, so 1 gives 8 and 2 gives 6. Lives are 5 for level 1,
        /// 3 for level 2 and -1 otherwise, and since lives are only decremented when positive and
        /// the game ends only at exactly 0, -1 means a player cannot run out.
        /// </summary>
        public int mDifficultyLevel = 1;

        //texture-based glow graphics for effects
        public Texture2D[] mGlowTexture = new Texture2D[5];
        public Texture2D[] mGlowFloorTexture = new Texture2D[5];
        public Texture2D[] mInstructionTextures = new Texture2D[5];
        public Texture2D[] mTutorialTextures = new Texture2D[4];
        public Texture2D[] mTutorialAnimTextures = new Texture2D[4];
        public Texture2D[] mPlayerPoseTextures = new Texture2D[4];
        public Texture2D[] mObjectTextures = new Texture2D[10];
        public Texture2D[] mLightTextures = new Texture2D[3];
        public Texture2D[] mEnviroTextures = new Texture2D[2];
        public Texture2D[] mMedals = new Texture2D[4];
        /// <summary>
        /// Digit textures 0 to 9 rendered in black by LoadTexturesBE group 7 at font scale 0.7.
        /// </summary>
        public Texture2D[] mFontNum = new Texture2D[10];
        /// <summary>
        /// Width of each digit string in mNormalFont at scale 0.7, measured when the digit textures
        /// are built.
        /// </summary>
        public float[] mFontWidth = new float[10];
        /// <summary>
        /// White versions of the digit textures, built in the same group.
        /// </summary>
        public Texture2D[] mFontNumWhite = new Texture2D[10];

        //Various depth stencil buffer states
        public DepthStencilState mDrawStencilAtOne = new DepthStencilState();
        /// <summary>
        /// Configured in the constructor: depth test LessEqual, and every drawn pixel replaces the
        /// stencil with the reference value. Set as the default in LoadContent and restored after
        /// special draws.
        /// </summary>
        public DepthStencilState mStencilState = new DepthStencilState();
        /// <summary>
        /// Configured in the constructor: every drawn pixel increments the stencil, so overlaps
        /// count up from 1.
        /// </summary>
        public DepthStencilState mStencilStateWrite = new DepthStencilState();
        /// <summary>
        /// Configured in the constructor: depth test always passes while the stencil is replaced;
        /// used for the logo, editor overlays and the safe-zone lines so they draw over the scene.
        /// </summary>
        public DepthStencilState mNoDepthState = new DepthStencilState();

        /// <summary>
        /// Configured in the constructor: particles test depth but do not write it, so they are
        /// hidden by solid geometry without hiding each other.
        /// </summary>
        public DepthStencilState mParticleState = new DepthStencilState();
        /// <summary>
        /// Same as mParticleState, and each drawn particle pixel also increments the stencil.
        /// </summary>
        public DepthStencilState mParticleStateStencilWrite = new DepthStencilState();

        /// <summary>
        /// Configured in the constructor: normal depth testing with the stencil off.
        /// </summary>
        public DepthStencilState mNoStencilState = new DepthStencilState();

        /// <summary>
        /// Remaining hit points per player, refilled after a respawn and after a teleport.
        /// </summary>
        public int[] mPlayerHearts = new int[kMaxPlayers];
        /// <summary>
        /// Remaining lives per player; see mDifficultyLevel for the -1 case.
        /// </summary>
        public int[] mNumPlayerLives = new int[kMaxPlayers];

        /// <summary>
        /// Zeroed at each level start.
        /// </summary>
        public int[] mRaceModeStats = new int[5];

        /// <summary>
        /// Shared transition clock running from 1 down to 0. It falls at 0.25 per second on level
        /// entry (4 seconds) and at 0.3 per second on exit once the player has flown off; reaching
        /// 0 advances the state. DrawGame zeroes it outside transition states, and the final boss
        /// banner reuses it as a rising timer.
        /// </summary>
        public float mTranslation;
        /// <summary>
        /// Grows during GameRestartTransition and is reset on level entry and in the editor.
        /// </summary>
        private float mSpinRadius = 0.0f;
        /// <summary>
        /// Seconds since the restart spin began; at 1 second the state moves to GamePreTransition.
        /// </summary>
        private float mPostTranslation;
        /// <summary>
        /// The state whose entry setup last ran. A new GameState is None, the first enum value, so
        /// the first settled frame sees WorldSelect as a change and runs its setup.
        /// </summary>
        public GameState mPrevGameState = new GameState();

        //Fade values(1 = full visibility)
        public float mFEFade;

        /// <summary>
        /// Tips panel slide from 0 to 1. During GamePreTransition it falls at 1 per second; the
        /// fly-out sound plays only while it is exactly 1.0, and the Loading text shows only at
        /// full value.
        /// </summary>
        public float mFETipsShown;

        //states
        public int mLevelNo;
        /// <summary>
        /// Level last set up; in the editor a difference from mLevelNo rebuilds the board.
        /// </summary>
        public int mPrevLevelNo;

        bool mStartHeld;

        //background music
        public AudioManager.SoundInstance mBackgroundMusic;

        //win count
        public int mP1Wins, mP2Wins;

        /// <summary>
        /// Split-screen blend from 0 to 1, rising at 0.66 per second (about 1.5 seconds) while more
        /// than one camera is active and falling at the same rate otherwise.
        /// </summary>
        float mMultiplayerFade;
        /// <summary>
        /// Level timer in seconds, taken from the current board's mTimeRemaining and counted down
        /// in Game while the first ball is not paused.
        /// </summary>
        public float mTimeRemaining;

        //finished?
        public bool mGameFinished;

        //races
        public bool mRaceMode;
        public bool mCoopMode;
        /// <summary>
        /// Reset to 0 at each level start.
        /// </summary>
        public float mRaceModeFinishTimer;

        //game over
        public bool mGameOver;

        /// <summary>
        /// Level-end step handled in MainUpdate: 0 waits one second and then computes the stats and
        /// launches the ball, 2 waits on the first moon's crystals or the timer, and 3 launches
        /// once no end-level dialog exists.
        /// </summary>
        public int mGameFinishedState;
        /// <summary>
        /// Seconds spent in the current mGameFinishedState step.
        /// </summary>
        public float mGameFinishedTimer;

        //hack
        public bool mDefaultMusicPitch;

        //debug disable timer
        public bool mDebugDisableTimer;

        //Textures
        public Texture2D mLogo;
        public Texture2D mTitle;
        public Texture2D mSubTitle;
        public Texture2D mTitleLeft;
        public Texture2D mTitleRight;
        /// <summary>
        /// 32x32 solid black texture built in LoadContent.
        /// </summary>
        public Texture2D blackTexture;
        /// <summary>
        /// 32x32 procedural gradient built in LoadContent, brighter toward the top and bottom rows.
        /// </summary>
        public Texture2D mFloorTexture;
        /// <summary>
        /// Loaded in LoadTexturesBE group 0.
        /// </summary>
        public Texture2D mGlowBaseTexture;
        public Texture2D mSkyRailTexture;
        public Texture2D checkMark;
        public Texture2D xMark;
        public Texture2D mLifeTexture;
        public Texture2D mLifeTexture2;
        public Texture2D mElectric;
        public Texture2D mGreenLineGlow;
        public Texture2D mPlanetShimmer;
        public Texture2D mCrystal;
        public Texture2D mAButtonTexture;
        public Texture2D mArrowTexture;
        public Texture2D mBoostTexture;
        public Texture2D mBoost2Texture;
        public Texture2D mGrassTexture;
        public Texture2D mGrass2Texture;
        public Texture2D mGrowItem;
        public Texture2D mBombItem;
        public Texture2D mBoomItem;
        public Texture2D mFireItem;
        public Texture2D m1UpItem;
        public Texture2D mTimerItem;
        public Texture2D mQuestion;
        public Texture2D mCrossHair;
        public Texture2D mSpeedArrow;
        public Texture2D mArrowBlock;
        public Texture2D mDisintegrateFloor;
        public Texture2D mCrackedFloor;
        public Texture2D mPlatformFloor;
        public Texture2D mSpeedLines;
        public Texture2D mLock;
        public Texture2D mFinishLine;
        public Texture2D mShootingStar;
        /// <summary>
        /// 32x1 banded colour strip built in LoadContent.
        /// </summary>
        public Texture2D mDoorGenTexture;
        public Texture2D mMoveBlockTexture;
        public Texture2D mGrassFloorTexture;
        public Texture2D mTopBlockTexture;
        public Texture2D mMoveBlockWallTexture;
        public Texture2D mBoulder;

        public Texture2D mPlayer1;
        public Texture2D mPlayer2;

        public Texture2D mDialog;
        public Texture2D mDialogSingle;
        public Texture2D mDialogLarge;
        public Texture2D mDialogSelectA;
        public Texture2D mDialogSelectB;

        public Texture2D mPauseMenu;
        public Texture2D mGetReady;
        public Texture2D mHUDP1;
        public Texture2D mHUDCritter;
        public Texture2D mHUDMeter;
        public Texture2D mRightStick;
        public Texture2D mBossSymbol;
        public Texture2D mBossEmpty;
        public Texture2D mBossFull;

        /// <summary>
        /// 32x32 procedural radial band built by the sixth pass of the glow loop in LoadContent.
        /// </summary>
        public Texture2D mSystemCircleTexture;
        public Texture2D mCritterBlue;
        public Texture2D mCritterBlueCheck;
        public Texture2D mFEDialog;

        public Texture2D mFilter;
        public Texture2D mForceField;

        public TextureCube mSkyReflection;
        public TextureCube mSpaceReflection;

        //particle textures
        public Texture2D mSparkleParticle;
        public Texture2D mSmokeParticle;
        public Texture2D mFireParticle;
        public Texture2D mGlassParticle;
        public Texture2D mMetalParticle;
        public Texture2D mElectricParticle;

        public Texture2D mElectricCurrent;

        public Texture2D mCritterGrabber;
        public Texture2D mCritterGrabberTongue;

        public Texture2D mLavaSphere;
        public Texture2D mWaterSphere;

        public Texture2D mRailLines;
        public Texture2D mRailMetal;

        public Texture2D mFlipFloor;

        public Texture2D mIceWall;

        public Texture2D mFloorPlateA;
        public Texture2D mFloorPlateB;

        public Texture2D mStompRing;
        public Texture2D mDoorLight;

        public Texture2D mDust;

        public Texture2D mPortalEffect;
        public Texture2D mPortalParticleA;
        public Texture2D mPortalParticleB;
        public Texture2D mPortalParticleC;
        public Texture2D mPortal;
        public Texture2D mPortalBox;

        public Texture2D mWallTop;
        public Texture2D mWallBottom;

        public Texture2D mCloudShadow;

        public Texture2D mTimeTexture;
        public Texture2D mBonusStageTexture;

        /// <summary>
        /// Rendered at runtime from the string "x" by CreateTexture.
        /// </summary>
        public Texture2D mFontX;
        public Texture2D mFontXWhite;

        //alternate character textures
        public Texture2D mCharacterP2Texture;
        public Texture2D mCharacterFaceSmile;
        public Texture2D mCharacterFaceBlink;
        public Texture2D mCharacterFaceCaution;

        //null state
        public BlendState mDefaultBlend = new BlendState();
        /// <summary>
        /// Standard alpha blend, source times its alpha plus destination times the inverse alpha;
        /// used while drawing the logo.
        /// </summary>
        public BlendState mInverseAlpha = new BlendState();

        //set accumulator to just src color value, so end alpha == src color alpha
        public BlendState mSetAlphaOnlyBlend = new BlendState();

        //set color only, dest alpha stays the same
        public BlendState mSetColorOnlyBlend = new BlendState();

        //level select stats
        public int mStatTotalTimeScore;
        /// <summary>
        /// Whole seconds of mTotalTimeElapsed at level end.
        /// </summary>
        public int mStatTotalTimeElapsed;
        /// <summary>
        /// Player 1's share of the crystals as a rounded percentage: 7 of 20 gives 35.
        /// </summary>
        public int mStatGemCollectedP1;
        public int mStatGemCollectedP2;
        /// <summary>
        /// Set true at each level start.
        /// </summary>
        public bool mStatNoHitBonus;
        /// <summary>
        /// Set true at each level start and cleared when any player runs out of hearts.
        /// </summary>
        public bool mStatNoLivesLostBonus;

        /// <summary>
        /// When true, DrawGame also draws the shadow-map debug view.
        /// </summary>
        public bool mShadowMapDebugEnable;

        //level editor
        public Editor mEditor = new Editor();

        //selection screen
        public WorldSelect mWorldSelect = new WorldSelect();

        //profile data
        public Profile mProfile = new Profile();

        /// <summary>
        /// Replaces the main board's scale when drawing in the editor.
        /// </summary>
        public float mEditorScale = 7.5f;

        //Note that these are control points, not ACTUAL fields on the board itself
        public GameBoard.CheckPointInfo[] mCheckPoints = new GameBoard.CheckPointInfo[4];

        /// <summary>
        /// Spawn point per board: index 0 for the main board and n + 1 for moon n. Recorded at
        /// level start and after player 0 teleports; single-player respawn uses it when that board
        /// has no checkpoint.
        /// </summary>
        public Vector3[] mPlayerSpawnPosition = new Vector3[4];
        /// <summary>
        /// Spawn rotation, indexed like mPlayerSpawnPosition.
        /// </summary>
        public Vector3[] mPlayerSpawnRotation = new Vector3[4];

        /// <summary>
        /// Built in the constructor around the content manager; fonts, effect and sprite batch are
        /// attached to it in LoadContent.
        /// </summary>
        public Render mRender;

        //interpolation state for playet teleporting between game boards
        public bool[] mTeleportTransition = new bool[kMaxPlayers];
        /// <summary>
        /// Teleport progress from 0 to 1, rising at 0.175 per second, so a teleport takes about 5.7
        /// seconds.
        /// </summary>
        public float[] mTeleportTransitionValue = new float[kMaxPlayers];
        /// <summary>
        /// Position recorded by CharacterDrawTransition; a zero vector makes it take a fresh
        /// orientation from the ball instead of from movement.
        /// </summary>
        public Vector3[] mTeleportPrevPlayerPos = new Vector3[kMaxPlayers];
        /// <summary>
        /// Up axis used for the character model during a teleport.
        /// </summary>
        public Vector3[] mTeleportPlayerUpFace = new Vector3[kMaxPlayers];
        /// <summary>
        /// Forward axis used for the character model during a teleport, re-orthogonalised against
        /// the up axis each time it changes.
        /// </summary>
        public Vector3[] mTeleportPlayerRotDir = new Vector3[kMaxPlayers];

        //designates "other world"
        public bool[] mInParallelWorld = new bool[MainGame.kMaxPlayers];

        //interpolates transitents between normal and parallel world
        public float[] mParallelWorldTransition = new float[MainGame.kMaxPlayers];
        /// <summary>
        /// Copied each MainUpdate from the current board's level info.
        /// </summary>
        public float[] mParallelWorldColorScale = new float[MainGame.kMaxPlayers];

        //teleporting between entrances
        public Vector3[] mTeleportPlayerTransition = new Vector3[kMaxPlayers];
        /// <summary>
        /// Teleport target: 0 means the main board, k above 0 means mMoonGameBoards[k - 1].
        /// </summary>
        public int[] mTeleportTransitionMoon = new int[kMaxPlayers];

        //alpha -- background skybox is still visible in moon levels
        public float[] mSkyAlphaValue = new float[kMaxPlayers];

        //boost particles
        public bool[] mBoostParticles = new bool[kMaxPlayers];
        /// <summary>
        /// Boost start position per player, relative to board centres as each caller uses it.
        /// </summary>
        public Vector3[] mBoostPlayerPosition = new Vector3[kMaxPlayers];
        /// <summary>
        /// Unit direction of the boost position, or the raw player direction during teleports and
        /// exits.
        /// </summary>
        public Vector3[] mBoostPlayerHeight = new Vector3[kMaxPlayers];
        /// <summary>
        /// Direction handed to the rocket and explosion particle systems.
        /// </summary>
        public Vector3[] mBoostDirection = new Vector3[kMaxPlayers];

        //perframe temps
        public Vector3[] mLightPlayerPosition = new Vector3[kMaxPlayers];
        /// <summary>
        /// Player world position used as the audio origin; level start parks it at height 10000
        /// until the ball positions are first taken.
        /// </summary>
        public Vector3[] mBallPosition = new Vector3[kMaxPlayers];

        /// <summary>
        /// Set by MainUpdate in Game; Draw runs UpdatePlayerBalls on every board with
        /// mUpdatePlayerPendingTime and then clears it.
        /// </summary>
        public bool mUpdatePlayerPending;
        /// <summary>
        /// Frame time MainUpdate used, kept so the deferred ball update advances by the same
        /// amount.
        /// </summary>
        public float mUpdatePlayerPendingTime;
        /// <summary>
        /// Set at the end of DrawGame; Draw then calls DrawPlayers for each player on every board
        /// and clears it.
        /// </summary>
        public bool mDrawPlayerPending;

        public bool mAnimSequence;

        //debug
        public bool mShadowsEnabled;
        /// <summary>
        /// Cleared together with mShadowsEnabled by LogicUpdateLights when a transition hides the
        /// shadow light.
        /// </summary>
        public bool mShadowsRendered;
        /// <summary>
        /// Reset to 0 on every Draw before rendering.
        /// </summary>
        public int mNumLights;

        public float mSystemLevelTransition;
        public float mSystemRotationTimer;

        /// <summary>
        /// Indexes mSpaceColorDefs, so it must stay between 0 and 4.
        /// </summary>
        public int mSystemNo;

        //split screen
        public Viewport mDefaultViewport, mLeftViewport, mRightViewport,
            mTopLeftViewport, mTopRightViewport, mBottomLeftViewport, mBottomRightViewport;

        #endregion

        /// <summary>
        /// States of the main flow: WorldSelect leads to GamePreTransition (fly in), then Game;
        /// leaving goes through WorldSelectFromLevel (fly out) and WorldSelectFromLevelDone
        /// (cleanup) back to WorldSelect. GameRestartTransition spins and then re-enters
        /// GamePreTransition.
        /// </summary>
        public enum GameState
        {
            None,
            /// <summary>
            /// Level editor: single board, no moons, drawn at mEditorScale.
            /// </summary>
            Editor,
            WorldSelect,
            /// <summary>
            /// Exit flight from a level toward world select; mTranslation reaching 0 moves on to
            /// WorldSelectFromLevelDone.
            /// </summary>
            WorldSelectFromLevel,
            /// <summary>
            /// One-frame teardown state whose entry setup switches the state straight to
            /// WorldSelect.
            /// </summary>
            WorldSelectFromLevelDone,
            /// <summary>
            /// Fly-in to a level; entry builds all boards and reaching mTranslation 0 moves on to
            /// Game.
            /// </summary>
            GamePreTransition,
            Game,
            GameRestartTransition,
            /// <summary>
            /// Drawn like the game states, but MainUpdate has no case for it.
            /// </summary>
            DbgPause,
        }

        #region Initialization

        public MainGame()
        {
            // The device manager has to exist before Content is replaced and before Render is
            // built, since Render gets both.
            graphics = new GraphicsDeviceManager(this);
            // Content is swapped for a PlaceholderContentManager before anything loads; Render,
            // ArtManager, AudioManager and ParticleSystem all receive this instance.
            Content = new PlaceholderContentManager(Services);
            Content.RootDirectory = "Content";

            mRender = new Render(Content, this);
            // Render gets the device manager here; it has no device yet, since the device only
            // exists after Initialize.
            mRender.graphics = graphics;

            mNumPlayers = 1;
            mNumPlayersCam = 1;

            // Each slot starts as its own blank board; level start later points every slot at the
            // shared main board.
            mGameBoards = new GameBoard[kMaxPlayers];

            mComboValue = 0;
            mComboMultiplier = 1.0f;
            mComboMaxValue = 0;
            mComboSlideValue = 0.0f;
            // Resets per-player effect and face state for all kMaxPlayers slots, not just the
            // active players.
            for (int n = 0; n < kMaxPlayers; n++)
            {
                mGameBoards[n] = new GameBoard();
                mPlayerFade[n] = 0.0f;

                mPlayerHurtEffect[n] = 0.0f;

                mPlayerFaceLeft[n] = 0.0f;
                mPlayerFaceID[n] = 0;
                mPlayerBlinkLeft[n] = 0.0f;

                mPlayerDoubleBlinked[n] = false;
            }

            // All four checkpoint slots (main board plus three moons) start empty, so respawns use
            // the recorded spawn points.
            for (int n = 0; n < 4; n++)
            {
                mCheckPoints[n] = null;
            }

            graphics.IsFullScreen = false;
            // 1280x720; GetMouse3DCoords assumes this size by centring on 640, 360.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            // The glow mask reads the stencil; MonoGame's default depth format has no stencil.
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

            //setup stencil state
            mStencilState.DepthBufferEnable = true;
            mStencilState.DepthBufferFunction = CompareFunction.LessEqual;
            mStencilState.StencilEnable = true;
            mStencilState.StencilFunction = CompareFunction.Always;
            mStencilState.StencilPass= StencilOperation.Replace;

            //setup stencil state
            mNoStencilState.DepthBufferEnable = true;
            mNoStencilState.DepthBufferFunction = CompareFunction.LessEqual;
            mNoStencilState.StencilEnable = false;

            //setup stencil state
            mStencilStateWrite.DepthBufferEnable = true;
            mStencilStateWrite.DepthBufferFunction = CompareFunction.LessEqual;
            mStencilStateWrite.StencilEnable = true;
            mStencilStateWrite.StencilFunction = CompareFunction.Always;
            mStencilStateWrite.StencilPass = StencilOperation.Increment;
            mStencilStateWrite.ReferenceStencil = 1;

            mDrawStencilAtOne.DepthBufferEnable = true;
            mDrawStencilAtOne.DepthBufferFunction = CompareFunction.LessEqual;
            mDrawStencilAtOne.StencilEnable = true;
            mDrawStencilAtOne.StencilFunction = CompareFunction.Equal;
            mDrawStencilAtOne.StencilPass = StencilOperation.Keep;
            mDrawStencilAtOne.ReferenceStencil = 1;

            mNoDepthState.DepthBufferEnable = true;
            mNoDepthState.DepthBufferFunction = CompareFunction.Always;
            mNoDepthState.StencilEnable = true;
            mNoDepthState.StencilFunction = CompareFunction.Always;
            mNoDepthState.StencilPass = StencilOperation.Replace;

            mParticleState.DepthBufferEnable = true;
            mParticleState.DepthBufferFunction = CompareFunction.LessEqual;
            mParticleState.DepthBufferWriteEnable = false;

            mParticleStateStencilWrite.DepthBufferEnable = true;
            mParticleStateStencilWrite.DepthBufferFunction = CompareFunction.LessEqual;
            mParticleStateStencilWrite.DepthBufferWriteEnable = false;
            mParticleStateStencilWrite.StencilEnable = true;
            mParticleStateStencilWrite.StencilFunction = CompareFunction.Always;
            mParticleStateStencilWrite.StencilPass = StencilOperation.Increment;
            mParticleStateStencilWrite.ReferenceStencil = 1;

            // ArtManager takes mRender, so Render must be built first; SetMainGame follows once
            // both managers exist.
            mArtManager = new ArtManager(Content, mRender);
            mAudioManager = new AudioManager(Content);

            // Debug gets this instance before the managers that follow are created.
            mDebug.Initialize(this);

            mParticleManager = new ParticleSystem(Content);

            mArtManager.SetMainGame(this);

            // LightManager is static; it is initialised before Draw asks it for per-player lights.
            LightManager.Initialize();

            // Fills LevelTunables.sLevelInfo, which StartLoadingLevel reads for the moon count.
            LevelTunables.SetLevelInfo();

            Localization.Initialize(this);

            //inverse alpha (for backgroudn blending purposes)

            mInverseAlpha.ColorSourceBlend = Blend.SourceAlpha;
            mInverseAlpha.ColorDestinationBlend = Blend.InverseSourceAlpha;
            mInverseAlpha.ColorBlendFunction = BlendFunction.Add;
            mInverseAlpha.AlphaSourceBlend = Blend.SourceAlpha;
            mInverseAlpha.AlphaDestinationBlend = Blend.InverseSourceAlpha;
            mInverseAlpha.AlphaBlendFunction = BlendFunction.Add;

            //set alpha only
            mSetAlphaOnlyBlend.ColorSourceBlend = Blend.Zero;
            mSetAlphaOnlyBlend.ColorDestinationBlend = Blend.One;
            mSetAlphaOnlyBlend.ColorBlendFunction = BlendFunction.Add;
            mSetAlphaOnlyBlend.AlphaSourceBlend = Blend.One;
            mSetAlphaOnlyBlend.AlphaDestinationBlend = Blend.Zero;
            mSetAlphaOnlyBlend.AlphaBlendFunction = BlendFunction.Add;

            //set color only, dest alpha stays the same
            mSetColorOnlyBlend.ColorSourceBlend = Blend.SourceAlpha;
            mSetColorOnlyBlend.ColorDestinationBlend = Blend.InverseSourceAlpha;
            mSetColorOnlyBlend.ColorBlendFunction = BlendFunction.Add;
            mSetColorOnlyBlend.AlphaSourceBlend = Blend.Zero;
            mSetColorOnlyBlend.AlphaDestinationBlend = Blend.One;
            mSetColorOnlyBlend.AlphaBlendFunction = BlendFunction.Add;

            Profiler.Initialize();

            //init input
            Input.Initialize();

            //fixed time step timing
            this.IsFixedTimeStep = true;

            //attempt to lock on to vsync
            graphics.SynchronizeWithVerticalRetrace = true;


        }

        //called by main thread to start up level load loop
        public static void StartLoadingLevel(int levelNo)
        {
            // Runs on the caller's thread: current level content is unloaded before the request is
            // raised, so the loader never mixes old and new levels.
            mMainGame.mArtManager.UnloadLevelContent();
            mLoadLevelNo = levelNo;
            // Moon count comes from row 0 of sLevelInfo; levelNo must be a valid column there.
            mLoadNumMoons = LevelTunables.sLevelInfo[0, levelNo].mNumMoons;
            // mLoadFinished is cleared before mStartLoading is raised, so a waiter can never see
            // the old finished state for this new request.
            mLoadFinished = false;
            mStartLoading = true;
        }

        //called by main thread to idle and wait for level load
        public static void WaitLoadLevelEnd(MainGame game,int levelNo)
        {
            // The % 100 strips a moon offset, so 203 requests level 3. A level already requested
            // is not reloaded; the wait just runs until its load completes.
            if (levelNo % 100 != mLoadLevelNo)
            {
                StartLoadingLevel(levelNo % 100);
            }
            // Polls every 100 ms and pumps the audio engine each time so sound keeps playing while
            // the level loads.
            while (!mLoadFinished)
            {
                game.mAudioManager.mAudioEngine.Update();
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Runs for the life of the game and polls every 100 ms. One pass can serve an audio
        /// request, a single-model request and a level request in that order; the exit flag is
        /// checked before any of them.
        /// </summary>
        private static void LoadingThread()
        {
            if (OperatingSystem.IsWindows())
                mLoadThread.SetApartmentState(System.Threading.ApartmentState.MTA);
            // Priority stays normal while idle and is raised only around level loads.
            mLoadThread.Priority = ThreadPriority.Normal;

            while (true)
            {
                Thread.Sleep(100);
                if (mLoadThreadExit)
                {
                    return;
                }

                if (mLoadAudioAsset)
                {
                    // The flag is cleared before sAsyncFinished is set, so a waiter seeing
                    // finished never sees the request still pending.
                    mLoadAudioAsset = false;
                    sAsyncFinished = true;
                }

                if (mLoadArtAsset)
                {
                    // With a blend model name set, both models are loaded and CreateBlendedMesh
                    // builds the blended vertex list and fills the index list through its out
                    // parameter; otherwise the one model goes through LoadModelContent.
                    if (mArtAssetModelDef.mModelNameBlend != null)
                    {
                        mArtAssetModelDef.mCustomModel = sGame.Content.Load<CustomModel>(mArtAssetModelDef.mModelName);
                        CustomModel model1 = sGame.Content.Load<CustomModel>(mArtAssetModelDef.mModelNameBlend);
                        mArtAssetModelDef.mBlendedVertexList = sGame.mArtManager.CreateBlendedMesh(mArtAssetModelDef.mCustomModel,
                            model1, mArtAssetModelDef.mModelName, mArtAssetModelDef.mModelNameBlend, out mArtAssetModelDef.mBlendedIndexList);
                    }
                    else
                    {
                        mArtAssetModelDef.mModel = sGame.mArtManager.LoadModelContent(mArtAssetModelDef.mModelName);
                    }
                    // Cleared only after the results are stored, so a reader that sees the flag
                    // down finds complete data.
                    mLoadArtAsset = false;
                }

                if (mStartLoading)
                {
                    // Highest priority only while the level loads, so the load finishes sooner
                    // while the main thread waits.
                    mLoadThread.Priority = ThreadPriority.Highest;

                    // A level number of -1 loads nothing but still completes the request.
                    if (mLoadLevelNo != -1)
                    {
                        mMainGame.mArtManager.LoadLevel(mLoadLevelNo);

                        for (int m = 0; m < mLoadNumMoons; m++)
                        {
                            // Moons are separate levels numbered 100 * (m + 1) above the base, so
                            // level 7 with two moons loads 7, 107 and 207.
                            mMainGame.mArtManager.LoadLevel((100 * (m + 1)) + mLoadLevelNo);
                        }
                    }
                    // mStartLoading is cleared before mLoadFinished is set, so a waiter woken by
                    // finished can issue a new request without it being wiped by this pass.
                    mStartLoading = false;
                    mLoadFinished = true;

                    mLoadThread.Priority = ThreadPriority.Normal;
                }
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        /// 
        protected override void Initialize()
        {
            // base.Initialize runs LoadContent, so all content setup finishes before the loading
            // thread below starts.
            base.Initialize();

            // Draw shows the logo and loading sequence first, starting at step 0 with the fade at
            // 0.
            mLogoOn = true;
            mLogoState = 0;
            mLogoTimer = 0.0f;

            // mMainGame must be set before the thread starts, because the loader and
            // StartLoadingLevel reach the ArtManager through it.
            mMainGame = this;
            ThreadStart loadThreadDel = new ThreadStart(LoadingThread);
            mLoadThread = new Thread(loadThreadDel);
            mLoadThread.Start();
        }

        /// <summary>
        /// Renders a short string into a new 32x32 render target and returns that target as a
        /// texture. The target is cleared to transparent, the text is drawn at pos1 and scaled by
        /// fontScale, and anything outside 32x32 is cut off; the back buffer is restored before
        /// returning.
        /// </summary>
        private Texture2D CreateTexture(string str1, Vector2 pos1, uint r, uint g, uint b, float fontScale)
        {
            Color clearColor;

            RenderTarget2D renderTarget = new RenderTarget2D(GraphicsDevice, 32, 32);

            clearColor = Color.Black;
            // A packed value of 0 is transparent black, so only the glyph pixels end up visible.
            clearColor.PackedValue = 0;
            GraphicsDevice.SetRenderTarget(renderTarget);
            GraphicsDevice.Clear(ClearOptions.Target, clearColor, 1.0f, 0);

            // Color.PackedValue stores alpha, blue, green, red from the top byte down, so this is
            // fully opaque with r in the low byte; 255, 255, 255 gives 0xFFFFFFFF, white.
            clearColor.PackedValue = 0xFF000000 | r | (g << 8) | (b << 16) ;

            mRender.DrawNormalFontOnTextureString(str1, pos1, clearColor.PackedValue, fontScale);

            // Switches back to the back buffer; without this, later draws would keep going into
            // the texture.
            GraphicsDevice.SetRenderTarget(null);

            return renderTarget;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // RenderSys is set up with the device, content and back buffer size before the sprite
            // batch exists, then initialised with the batch before it loads.
            SceneEditor.RenderSys.Setup(GraphicsDevice,
                Content,
                graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight);

            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            SceneEditor.RenderSys.Initialize(spriteBatch);

            SceneEditor.RenderSys.ResetViewport();
            SceneEditor.RenderSys.Load();

            // Empties LevelCache so levels are read fresh.
            LevelCache.ClearCache();

            mLogo = Content.Load<Texture2D>("Art/textures/logo");
            mTitle = Content.Load<Texture2D>("Art/textures/title");
            mSubTitle = Content.Load<Texture2D>("Art/FE/subTitle");
            mTitleLeft = Content.Load<Texture2D>("Art/textures/title-left");
            mTitleRight = Content.Load<Texture2D>("Art/textures/title-right");

            // The "default" effect serves the logo, the editor overlay and debug drawing.
            effect = Content.Load<Effect>("default");
            
            mStandardFont = Content.Load<SpriteFont>("Font/Standard");
            mNormalFont = Content.Load<SpriteFont>("Font/Normal");
            mHeadingsFont = Content.Load<SpriteFont>("Font/Headings");
            xboxController = Content.Load<SpriteFont>("Font/xboxControllerSpriteFont");

            // Render keeps its own references, so these copies must come after the fonts load.
            mRender.mStandardFont = mStandardFont;
            mRender.mNormalFont = mNormalFont;
            mRender.mHeadingsFont = mHeadingsFont;
            mRender.xboxController = xboxController;

            mRender.effect = effect;
            mRender.spriteBatch = spriteBatch;

            // 32 * 32 = 1024 pixels; the same colour buffer is reused by the procedural textures
            // that follow.
            blackTexture = new Texture2D(GraphicsDevice, 32, 32);
            Color[] clearColor = new Color[1024];
            
            for (int n = 0; n < 1024; n++)
            {
                clearColor[n] = Color.Black;
            }

            blackTexture.SetData<Color>(clearColor);

            // Each row m gets one colour from the eased distance to row 16: row 16 gives 0, and
            // row 0 gives GetSmoothTransition(0.5) * 200 = 100. The value is added into the red,
            // green and alpha bytes, with half of it in blue, on top of a fixed base.
            mFloorTexture = new Texture2D(GraphicsDevice, 32, 32);
            Color drawColor = Color.Black;
            for (int m = 0; m < 32; m++)
            {
                uint colorInt = (uint)(GetSmoothTransition(((float)System.Math.Abs(m - 16)) / 32.0f) * 200.0f);
                drawColor.PackedValue = 0x20800000 + (colorInt << 8) + colorInt + (colorInt << 24) + (colorInt / 2 << 16);
                for (int n = 0; n < 32; n++)
                {
                    clearColor[m * 32 + n] = drawColor;
                }
            }
            mFloorTexture.SetData<Color>(clearColor);
            
            
            // Six passes over the 32 rows build row-banded textures. Passes 0 to 4 keep the faint
            // inner colours as mGlowFloorTexture[t], and pass 5 keeps its outer colours as
            // mSystemCircleTexture.
            for (int t = 0; t < 6; t++)
            {
                Color[] drawColor2 = new Color[1024];
                for (int m = 0; m < 32; m++)
                {
                    // alpha1 peaks in the middle row: row 16 gives 200 - 0 - 100 = 100, and row 0
                    // gives 200 - 100 - 100 = 0, clamped so it is never negative.
                    uint alpha1 = (uint)Math.Max(0,200-(uint)(GetSmoothTransition(((float)System.Math.Abs(m - 16)) / 32.0f) * 200.0f)-100);

                    // alphaFloat is 1 at row 16 and falls to 0 at row 0. alpha2 eases it to 0 to
                    // 255, and alpha3 eases its square, giving a narrower peak.
                    float alphaFloat = 1.0f - ((float)System.Math.Abs(m - 16)) / 16.0f;
                    uint alpha2 = (uint)Math.Max(0, (uint)(GetSmoothTransition(alphaFloat) * 255));
                    uint alpha3 = (uint)Math.Max(0, (uint)(GetSmoothTransition(alphaFloat*alphaFloat) * 255));
                    // Each pass puts alpha2 in the alpha byte and arranges alpha1 and alpha2 over
                    // the blue, green and red bytes: pass 0 favours red, 1 green, 2 blue, 3 red
                    // and blue, 4 red and green. Pass 5 uses alpha3 in every byte. The (0xFF *
                    // alpha2) / 255 terms equal alpha2.
                    switch (t)
                    {
                        case 0:
                            drawColor.PackedValue = (alpha2 << 24) + (alpha1 << 16) + (alpha1 << 8) + (0xFF * alpha2) / 255;
                            break;

                        case 1:
                            drawColor.PackedValue = (alpha2 << 24) + (alpha1 << 16) + (alpha2 << 8) + alpha1;
                            break;

                        case 2:
                            drawColor.PackedValue = (alpha2 << 24) + (alpha2 << 16) + (alpha1 << 8) + alpha1;
                            break;

                        case 3:
                            drawColor.PackedValue = (alpha2 << 24) + (alpha2 << 16) + (alpha1 << 8) + (0xFF * alpha2) / 255;
                            break;

                        case 4:
                            drawColor.PackedValue = (alpha2 << 24) + (alpha1 << 16) + (alpha2 << 8) + ((0xFF * alpha2) / 255);
                            break;

                        case 5:
                            drawColor.PackedValue = (alpha3 << 24) + (alpha3 << 16) + (alpha3 << 8) + alpha3;
                            break;
                    }

                    Color innerColor = Color.White;
                    // The inner colour is the outer colour faded by WorldSelect.FadeColor, keeping
                    // only its colour bytes, with the alpha byte replaced by a small fixed value
                    // so the glow floor stays faint.
                    innerColor.PackedValue = WorldSelect.FadeColor(drawColor.PackedValue, 0.25f) & 0x00FFFFFF;
                    innerColor.PackedValue |=  0x04000000;

                    for (int n = 0; n < 32; n++)
                    {
                        clearColor[m * 32 + n] = drawColor;
                        drawColor2[m * 32 + n] = innerColor;
                    }
                }
                if (t == 5)
                {
                    mSystemCircleTexture = new Texture2D(GraphicsDevice, 32, 32);
                    mSystemCircleTexture.SetData<Color>(clearColor);
                }
                if (t < 5)
                {
                    mGlowFloorTexture[t] = new Texture2D(GraphicsDevice, 32, 32);
                    mGlowFloorTexture[t].SetData<Color>(drawColor2);
                }
            }
            // A 32x1 strip in four 8-pixel bands, each a fixed colour; the first two bands are
            // scaled to 66% brightness.
            clearColor = new Color[32];
            for (int m = 0; m < 32; m++)
            {
                if (m < 8)
                {
                    clearColor[m] = new Color(72,113,143);
                    clearColor[m] = new Color(clearColor[m].ToVector3() * 0.66f);
                }
                else if (m < 16)
                {
                    clearColor[m] = new Color(31, 85, 119);
                    clearColor[m] = new Color(clearColor[m].ToVector3() * 0.66f);
                }
                else if (m < 24)
                {
                    clearColor[m] = new Color(90, 141, 170);
                }
                else
                {
                    clearColor[m] = new Color(103, 138, 166);
                }
            }
            mDoorGenTexture = new Texture2D(GraphicsDevice, 32, 1);
            mDoorGenTexture.SetData<Color>(clearColor);

            // The profile is given the trial-mode flag so it can act on it.
            mProfile.Setup(this, Guide.IsTrialMode);

            // All split viewports start as copies of the full screen; level start and Draw then
            // narrow them into halves or quarters.
            mDefaultViewport = GraphicsDevice.Viewport;

            mLeftViewport = mDefaultViewport;
            mRightViewport = mDefaultViewport;
            mTopLeftViewport = mDefaultViewport;
            mTopRightViewport = mDefaultViewport;
            mBottomLeftViewport = mDefaultViewport;
            mBottomRightViewport = mDefaultViewport;

            // Render's static viewport size is taken from the device's actual viewport.
            Render.sViewPortWidth = GraphicsDevice.Viewport.Width;
            Render.sViewPortHeight = GraphicsDevice.Viewport.Height;

            mRender.InitBlurEffect(mDefaultViewport.Width, mDefaultViewport.Height);

            SceneEditor.RenderSys.mContentFolderPrefix = "Content/";

            // Default depth, stencil and blend states are set before the first draw.
            GraphicsDevice.DepthStencilState = mStencilState;
            GraphicsDevice.BlendState = mDefaultBlend;

            // The textures load before SetupTextureVertices builds vertex data from them.
            LoadTextures();
            mRender.SetupTextureVertices();
        }

        /// <summary>
        /// Loads the effects and core gameplay textures synchronously from LoadContent and records
        /// the time taken in mLoadTimeTexturesMS.
        /// </summary>
        public void LoadTextures()
        {
            int StartLogTime = System.Environment.TickCount;
            mBlurPostEffect = Content.Load<Effect>("blurPostEffect");
            mBloomPostEffect = Content.Load<Effect>("bloom");
            mParticleEffect = Content.Load<Effect>("particles");

            mSpeedLines = Content.Load<Texture2D>("Art/textures/speedLines");
            mLock = Content.Load<Texture2D>("Art/textures/lock");
            mFinishLine = Content.Load<Texture2D>("Art/textures/finishLine");

            mFEDialog = Content.Load<Texture2D>("Art/FE/fedialog");

            mMedals[0] = Content.Load<Texture2D>("Art/textures/medalBronze");
            mMedals[1] = Content.Load<Texture2D>("Art/textures/medalSilver");
            mMedals[2] = Content.Load<Texture2D>("Art/textures/medalGold");
            mMedals[3] = Content.Load<Texture2D>("Art/textures/medalPlatinum");

            mDialog = Content.Load<Texture2D>("Art/textures/dialog");
            mCrystal = Content.Load<Texture2D>("Art/procedural/crystal");
            mAButtonTexture = Content.Load<Texture2D>("Art/textures/AButton");

            mArrowTexture = Content.Load<Texture2D>("Art/FE/arrow");
            mDialogSingle = Content.Load<Texture2D>("Art/FE/single_dialog");
            mDialogLarge = Content.Load<Texture2D>("Art/FE/jumbo_dialog");
            mDialogSelectA = Content.Load<Texture2D>("Art/FE/SelectDialogA");
            mDialogSelectB = Content.Load<Texture2D>("Art/FE/SelectDialogB");
            
            mBossEmpty = Content.Load<Texture2D>("Art/textures/bossEmpty");
            mBossFull = Content.Load<Texture2D>("Art/textures/bossFull");
            mDust = Content.Load<Texture2D>("Art/procedural/dust");
            mPortalEffect = Content.Load<Texture2D>("Art/procedural/portalEffect");
            mPortalParticleA = Content.Load<Texture2D>("Art/procedural/portalParticleA");
            mPortalParticleB = Content.Load<Texture2D>("Art/procedural/portalParticleB");
            mPortalParticleC = Content.Load<Texture2D>("Art/procedural/portalParticleC");
            mPortal= Content.Load<Texture2D>("Art/procedural/portal");
            mPortalBox= Content.Load<Texture2D>("Art/procedural/portalBox");
            mLifeTexture = Content.Load<Texture2D>("Art/textures/heart");
            mLifeTexture2 = Content.Load<Texture2D>("Art/textures/heart2");

            mGrowItem = Content.Load<Texture2D>("Art/textures/itemGrow");
            mBombItem = Content.Load<Texture2D>("Art/textures/itemBomb");
            mBoomItem = Content.Load<Texture2D>("Art/textures/itemBoom");
            mFireItem = Content.Load<Texture2D>("Art/textures/itemFire");
            m1UpItem = Content.Load<Texture2D>("Art/procedural/item1Up");
            mTimerItem = Content.Load<Texture2D>("Art/procedural/itemClock");
            mQuestion = Content.Load<Texture2D>("Art/procedural/question");

            mCrossHair = Content.Load<Texture2D>("Art/textures/crosshair");
            mSpeedArrow = Content.Load<Texture2D>("Art/textures/speed_arrow");
            mBoulder = Content.Load<Texture2D>("Art/textures/boulder");
            mStompRing = Content.Load<Texture2D>("Art/textures/stompRing");

            mEnviroTextures[0] = Content.Load<Texture2D>("Art/procedural/cloud");
            mEnviroTextures[1] = Content.Load<Texture2D>("Art/procedural/cloudRed");

            mCloudShadow = Content.Load<Texture2D>("Art/procedural/cloudShadow");
            
            mArrowBlock = Content.Load<Texture2D>("Art/textures/ArrowBlock");
            mDisintegrateFloor = Content.Load<Texture2D>("Art/textures/disintegrateFloor");

            mCritterGrabber = Content.Load<Texture2D>("Art/procedural/enemyGrabber");
            mCritterGrabberTongue = Content.Load<Texture2D>("Art/procedural/enemyGrabberTongue");

            mLavaSphere = Content.Load<Texture2D>("Art/procedural/lava");
            mWaterSphere = Content.Load<Texture2D>("Art/procedural/water");
            mCrackedFloor = Content.Load<Texture2D>("Art/procedural/crackedFloor");
            mPlatformFloor = Content.Load<Texture2D>("Art/procedural/platform");
            mSparkleParticle = Content.Load<Texture2D>("Art/procedural/sparkle-particle");
            mSmokeParticle = Content.Load<Texture2D>("Art/procedural/smoke-particle");
            mFireParticle = Content.Load<Texture2D>("Art/procedural/fire-particle");
            mGlassParticle = Content.Load<Texture2D>("Art/procedural/glass-particle");
            mMetalParticle = Content.Load<Texture2D>("Art/procedural/metal-particle");
            mElectricParticle = Content.Load<Texture2D>("Art/procedural/electric-particle");

            mLightTextures[0] = Content.Load<Texture2D>("Art/procedural/lightWhiteOn");
            mLightTextures[1] = Content.Load<Texture2D>("Art/procedural/lightRedOn");
            mLightTextures[2] = Content.Load<Texture2D>("Art/procedural/lightGreenOn");

            mElectricCurrent = Content.Load<Texture2D>("Art/procedural/electricCurrent");
            mRailLines = Content.Load<Texture2D>("Art/procedural/railLines");
            mRailMetal = Content.Load<Texture2D>("Art/procedural/railMetal");
            mIceWall = Content.Load<Texture2D>("Art/procedural/iceWall");

            mFloorPlateA = Content.Load<Texture2D>("Art/procedural/plate1");
            mFloorPlateB = Content.Load<Texture2D>("Art/procedural/plate2");

            mSkyReflection = Content.Load<TextureCube>("Art/procedural/Cloud_Skybox");
            mSpaceReflection = Content.Load<TextureCube>("Art/procedural/Space_Skybox");

            mCharacterP2Texture = Content.Load<Texture2D>("Art/textures/character_main_dm_p2");
            mCharacterFaceSmile = Content.Load<Texture2D>("Art/textures/character_main_face_smile");
            mCharacterFaceCaution = Content.Load<Texture2D>("Art/textures/character_main_face_caution");
            mCharacterFaceBlink = Content.Load<Texture2D>("Art/textures/character_main_face_blink");
            mLoadTimeTexturesMS = System.Environment.TickCount - StartLogTime;

        }

        //called by main thread
        public void CheckAsyncStats()
        {
            // Safe point between two loads. If another thread has asked for a pause, this marks
            // itself parked and sleeps in 25 ms steps until the request is dropped; otherwise it
            // returns at once.
            if (sAsyncLoadPause)
            {
                sAsyncPaused = true;
                while (sAsyncLoadPause)
                {
                    Thread.Sleep(25);
                }
                sAsyncPaused = false;
            }
        }

        //called by main thread
        public void WaitForAsyncFinish()
        {
            // Asks the loading code to pause and waits until either the async work is finished or
            // the loader is parked. The pause request stays raised in both cases, so UnPauseAsync
            // must follow or the next CheckAsyncStats will park.
            if (!sAsyncFinished)
            {
                sAsyncLoadPause = true;
                while (!sAsyncFinished && !sAsyncPaused)
                {
                    Thread.Sleep(25);
                }
            }
        }

        //called by main thread
        public void UnPauseAsync()
        {
            // Releases a loader parked in CheckAsyncStats.
            sAsyncLoadPause = false;
        }


        //far less intensive texture loading
        public void LoadTexturesBE(int idx)
        {
            // Loads one of the eight texture groups 0 to 7 by index, or all of them for -1. An
            // index outside -1 to 7 loads nothing. CheckAsyncStats between loads lets another
            // thread pause the loader between any two textures.
            if (idx == -1 || idx == 0)
            {
                checkMark = Content.Load<Texture2D>("Art/checkmark");
                CheckAsyncStats();
                xMark = Content.Load<Texture2D>("Art/xmark");
                CheckAsyncStats();
                mGlowBaseTexture = Content.Load<Texture2D>("Art/procedural/glowrail0");
            }
            if (idx == -1 || idx == 1)
            {
                mSkyRailTexture = Content.Load<Texture2D>("Art/procedural/glowrail_air");
                CheckAsyncStats();
                mInstructionTextures[0] = Content.Load<Texture2D>("Art/textures/bubble");
                CheckAsyncStats();
                mInstructionTextures[1] = Content.Load<Texture2D>("Art/textures/pressA");
                CheckAsyncStats();
                mInstructionTextures[2] = Content.Load<Texture2D>("Art/textures/pressX");
                CheckAsyncStats();
                mInstructionTextures[3] = Content.Load<Texture2D>("Art/textures/thought");
                CheckAsyncStats();
                mInstructionTextures[4] = Content.Load<Texture2D>("Art/textures/arrow");
                CheckAsyncStats();
            }
            if (idx == -1 || idx == 2)
            {
                mTutorialTextures[0] = Content.Load<Texture2D>("Art/textures/tutorial1");
                CheckAsyncStats();
                mTutorialTextures[1] = Content.Load<Texture2D>("Art/textures/tutorial2");
                CheckAsyncStats();
                mTutorialTextures[2] = Content.Load<Texture2D>("Art/textures/tutorial3");
                CheckAsyncStats();
                mTutorialTextures[3] = Content.Load<Texture2D>("Art/textures/tutorial4");
                CheckAsyncStats();
                mTutorialAnimTextures[0] = Content.Load<Texture2D>("Art/textures/tutorial1B");
                CheckAsyncStats();
                mTutorialAnimTextures[1] = Content.Load<Texture2D>("Art/textures/tutorial2B");
                CheckAsyncStats();
                mTutorialAnimTextures[2] = Content.Load<Texture2D>("Art/textures/tutorial3B");
                CheckAsyncStats();
                mTutorialAnimTextures[3] = Content.Load<Texture2D>("Art/textures/tutorial4B");
                CheckAsyncStats();
            }
            if (idx == -1 || idx==3)
            {
                mBoostTexture = Content.Load<Texture2D>("Art/textures/boost");
                CheckAsyncStats();
                mBoost2Texture = Content.Load<Texture2D>("Art/textures/boost2");
                CheckAsyncStats();
                mGrassTexture = Content.Load<Texture2D>("Art/textures/grass");
                CheckAsyncStats();
                mGrass2Texture = Content.Load<Texture2D>("Art/textures/grass2");
                CheckAsyncStats();
            }
            if (idx == -1 || idx == 4)
            {
                //load key textures
                mObjectTextures[5] = Content.Load<Texture2D>("Art/textures/redKey");
                CheckAsyncStats();
                mObjectTextures[6] = Content.Load<Texture2D>("Art/textures/greenKey");
                CheckAsyncStats();
                mObjectTextures[7] = Content.Load<Texture2D>("Art/textures/blueKey");
                CheckAsyncStats();
                mObjectTextures[8] = Content.Load<Texture2D>("Art/textures/greenCircle");
                CheckAsyncStats();
                mObjectTextures[9] = Content.Load<Texture2D>("Art/textures/allKeys");
                CheckAsyncStats();
            }
            if (idx == -1 || idx == 5)
            {
                mPlayer1 = Content.Load<Texture2D>("Art/textures/player1");
                CheckAsyncStats();
                mPlayer2 = Content.Load<Texture2D>("Art/textures/player2");
                CheckAsyncStats();

                mPauseMenu = Content.Load<Texture2D>("Art/textures/pauseMenu");
                CheckAsyncStats();
                mHUDP1 = Content.Load<Texture2D>("Art/textures/HUDP1");
                CheckAsyncStats();
                mHUDCritter = Content.Load<Texture2D>("Art/textures/HUDCritter");
                CheckAsyncStats();
                mGetReady = Content.Load<Texture2D>("Art/procedural/getReady");
                CheckAsyncStats();
                mHUDMeter = Content.Load<Texture2D>("Art/textures/HUDMeter");
                CheckAsyncStats();
                mRightStick = Content.Load<Texture2D>("Art/textures/rightStick");
                CheckAsyncStats();
                mBossSymbol = Content.Load<Texture2D>("Art/textures/bossSymbol");
                CheckAsyncStats();
                mCritterBlue = Content.Load<Texture2D>("Art/textures/critterBlue");
                CheckAsyncStats();
                mCritterBlueCheck = Content.Load<Texture2D>("Art/textures/critterBlueCheck");
                CheckAsyncStats();
            }
            if (idx == -1 || idx == 6)
            {
                mFilter = Content.Load<Texture2D>("Art/textures/filter");
                CheckAsyncStats();
                mForceField = Content.Load<Texture2D>("Art/procedural/forceField");
                CheckAsyncStats();
                mFlipFloor = Content.Load<Texture2D>("Art/textures/flipFloor");
                CheckAsyncStats();
                mDoorLight = Content.Load<Texture2D>("Art/textures/doorLights");
                CheckAsyncStats();
                mPlayerPoseTextures[0] = Content.Load<Texture2D>("Art/textures/armillo_1");
                CheckAsyncStats();
                mPlayerPoseTextures[1] = Content.Load<Texture2D>("Art/textures/armillo_2");
                CheckAsyncStats();
                mPlayerPoseTextures[2] = Content.Load<Texture2D>("Art/textures/armillo_3");
                CheckAsyncStats();
                mPlayerPoseTextures[3] = Content.Load<Texture2D>("Art/textures/armillo_4");
                CheckAsyncStats();
            }
            if (idx == -1 || idx == 7)
            {
                mMoveBlockTexture = Content.Load<Texture2D>("Art/procedural/genericMetal");
                CheckAsyncStats();
                mGrassFloorTexture = Content.Load<Texture2D>("Art/procedural/grass");
                CheckAsyncStats();
                mTopBlockTexture = Content.Load<Texture2D>("Art/procedural/genericStone");
                CheckAsyncStats();
                mMoveBlockWallTexture = Content.Load<Texture2D>("Art/procedural/moveBlocksWall");
                CheckAsyncStats();

                mWallTop = Content.Load<Texture2D>("Art/procedural/wallTop");
            CheckAsyncStats();
            mWallBottom = Content.Load<Texture2D>("Art/procedural/wallBottom");
            CheckAsyncStats();

            mElectric = Content.Load<Texture2D>("Art/procedural/electric");
            CheckAsyncStats();
            mGreenLineGlow = Content.Load<Texture2D>("Art/procedural/greenLineGlow");
            CheckAsyncStats();

            mPlanetShimmer = Content.Load<Texture2D>("Art/FE/planetShimmer");
            CheckAsyncStats();

            mTimeTexture = Content.Load<Texture2D>("Art/textures/clock");
            CheckAsyncStats();
            mBonusStageTexture = Content.Load<Texture2D>("Art/textures/bonusStage");
            CheckAsyncStats();

                // Digit textures 0 to kMaxFireworks - 1 are rendered in black and white at scale
                // 0.7 with a fixed offset, and each digit's width is measured for layout.
                // CreateTexture switches the device's render target, so this group draws on the
                // graphics device.
                float fontscale = 0.7f;
                mFontX = CreateTexture("x", new Vector2(-15.0f, -3.0f), 0, 0, 0, fontscale);
                for (int n = 0; n < kMaxFireworks; n++)
                {
                    mFontNum[n] = CreateTexture(n+"", new Vector2(-15.0f, -3.0f), 0, 0, 0, fontscale);
                    mFontWidth[n] = mNormalFont.MeasureString(n + "").X * fontscale;
                }

                mFontXWhite = CreateTexture("x", new Vector2(-15.0f, -3.0f), 255 , 255, 255, fontscale);
                for (int n = 0; n < kMaxFireworks; n++)
                {
                    mFontNumWhite[n] = CreateTexture(n + "", new Vector2(-15.0f, -3.0f), 255, 255, 255, fontscale);
                }
            }
        }

        public void InitLoadArtContent()
        {
            // ArtManager.LoadContent returns its own step count; the extra 8 are the texture
            // groups run at the end of LoadNextArtContent.
            mNumLoadContent = mArtManager.LoadContent(graphics.GraphicsDevice);
            mNumLoadContent += 8;
            mLoadContentIdx = 0;
        }

        public bool LoadNextArtContent()
        {
            // The first mNumLoadContent - 8 steps load art assets and the last 8 run texture
            // groups. With 20 art steps the total is 28, so indexes 0 to 19 load assets and 20 to
            // 27 run groups 0 to 7.
            if (mLoadContentIdx >= (mNumLoadContent - 8))
            {
                LoadTexturesBE(mLoadContentIdx - (mNumLoadContent - 8));
                mLoadContentIdx++;
            }
            else
            {
                mArtManager.LoadNextArtAsset(mLoadContentIdx, mNumLoadContent);
                mLoadContentIdx++;
            }
            // True while steps remain; after step 27 of 28 it returns false.
            return (mLoadContentIdx < mNumLoadContent);
        }

        public void SetupGenericAnimations()
        {
           

            // The ear wiggle plays once and is updated by 0 seconds so the model has a valid first
            // pose before any draw.
            mGenericPlayerAnim = mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimEarWiggle);
            mArtManager.StartAnimation(mGenericPlayerAnim, "Take 001",false);
            mArtManager.UpdateAnimation(0.0f, mGenericPlayerAnim);
            mPlayerAnimNo = 0;


            // The critter animations loop and are started 0, 0.25 and 0.5 seconds in, so critters
            // using different players are out of step.
            mCritterAnimA = mArtManager.SetupAnimation(ArtManager.ModelName.CritterAnimModelA);
            mArtManager.StartAnimation(mCritterAnimA, "Take 001", true);
            mArtManager.UpdateAnimation(0.0f, mCritterAnimA);

            mCritterAnimB = mArtManager.SetupAnimation(ArtManager.ModelName.CritterAnimModelA);
            mArtManager.StartAnimation(mCritterAnimB, "Take 001", true);
            mArtManager.UpdateAnimation(0.25f, mCritterAnimB);

            mCritterAnimC = mArtManager.SetupAnimation(ArtManager.ModelName.CritterAnimModelA);
            mArtManager.StartAnimation(mCritterAnimC, "Take 001", true);
            mArtManager.UpdateAnimation(0.5f, mCritterAnimC);
        }

        /// <summary>
        /// Loads the audio content in two calls.
        /// </summary>
        public void FEContentLoader()
        {
            int StartLogTime = System.Environment.TickCount;
          
            mLoadTimeArtModelsMS = System.Environment.TickCount - StartLogTime;
            StartLogTime = System.Environment.TickCount;
            mLoadTimeAudioMS = System.Environment.TickCount - StartLogTime;

            mAudioManager.LoadContent(this);

            mAudioManager.LoadContentBE();
        }

        public void SaveProfile()
        {
            // Writes the profile through Profile.SaveGame.
            mProfile.SaveGame();
        }


        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Waits for any level load in progress to end before telling the loader to exit, so it
            // is not loading while the renderer and input are shut down. The thread leaves on its
            // next 100 ms poll and is not joined.
            while (!mLoadFinished)
            {
                Thread.Sleep(100);
            }

            mLoadThreadExit = true;
            DeferredRender.UnInitialize();
            
            Profiler.UnInitialize();
            
            Input.UnInitialize();
        }
        #endregion
        /// <summary>
        /// Converts the board's whole-second time to float without scaling.
        /// </summary>
        private float CalculateTimeRemaining(int time)
        {
            return (float)time;
        }

        /// <summary>
        /// One-shot setup on entering mGameState. NonThreadedUpdate calls it when mGameState
        /// differs from mPrevGameState and then records the state, and also when the level changes
        /// in the editor; the level-skip path in Draw calls it directly.
        /// </summary>
        public void PerformStateTransitions()
        {
            //--- Transition Info
            //WorldSelect             - Menu stuff
            //WorldSelectFromLevel    - Transition Info
            //WorldSelectFromLevelDone- PlanetSelect
            //GamePrespin             - Transition Info
            //Game                    - Prespin Complete - game levels
            //GameRestartTransition   - Restart Level
            switch (mGameState)
            {
                case GameState.WorldSelectFromLevel:
                    // The jump animation loops during the exit flight.
                    mPlayerAnimNo = 1;
                    if (mBackgroundMusic != null)
                    {
                        mAudioManager.Stop(mBackgroundMusic,false);
                        mBackgroundMusic = null;
                    }
                    // Each player's balls are disabled on their board, and unless the game is over
                    // each player blasts off with a rocket trail, an explosion, a light flash and
                    // a launch sound.
                    for (int n = 0; n < mNumPlayers; n++)
                    {
                        mPlayerHurtEffect[n] = 0.0f;
                        mGameBoards[n].mCharacterDialog = null;
                        for (int m = 0; m < mNumPlayers; m++)
                        {
                            mGameBoards[n].SetBallEnableState(m, false);
                        }

                        if (mGameOver == false)
                        {
                            mBoostParticles[n] = true;
                            // The player's direction is scaled by the board radius plus floor
                            // height, giving the launch point as an offset from the board centre.
                            mBoostPlayerPosition[n] = mGameBoards[n].GetBallAtIndex(n).mPlayerPosition *
                                (mGameBoards[n].mScale + mGameBoards[n].GetBallAtIndex(n).mFloorPosition);
                            mBoostDirection[n] = mGameBoards[n].GetBallAtIndex(n).mPlayerRotation;

                            mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PlayerRocket,
                                    mBoostPlayerPosition[n] - mGameBoards[n].mCenterPos,
                                    mBoostDirection[n],
                                    0.02f, mGameBoards[n].mCenterPos, 1.0f, n, this, -1);

                            mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion,
                                    mBoostPlayerPosition[n],
                                    mBoostDirection[n],
                                    0.02f, mGameBoards[n].mCenterPos, 1.0f, n, this, -1);

                            // Light flash of strength 2 placed 5% further out than the player.
                            LightManager.mBombPlayerLight[n] = 2.0f;
                            LightManager.mBombPlayerPos[n] = mBoostPlayerPosition[n] * 1.05f;



                            mGameBoards[n].GetBallAtIndex(n).PlaySound(AudioManager.SoundName.Rocket_Blast_Off);
                        }

                        this.mInParallelWorld[n] = false;
                    }

                    // The exit transition starts at 1; mTranslation stays there until
                    // mLevelExitPlayerFly reaches 1.
                    mTranslation = 1.0f;
                    this.mLevelExitPlayerFly = 0;

                    Vector2 lookFrom = new Vector2(mGameBoards[0].GetBallAtIndex(0).mPlayerPosition.X,
                        mGameBoards[0].GetBallAtIndex(0).mPlayerPosition.Z);

                    // The world-select rotation comes from the player's XZ position: a player at
                    // (0, y, 1) gives atan2(1, 0) = pi/2, minus pi/3 leaves pi/6. Within 0.5 of
                    // the Y axis the position gives no clear angle, so the camera rotation is used
                    // instead.
                    if (lookFrom.Length() >= 0.5f)
                    {
                        mWorldSelect.mRotation = (float)Math.Atan2((double)lookFrom.Y, (double)lookFrom.X);
                    }
                    else
                    {
                        mWorldSelect.mRotation = (float)Math.Atan2((double)mGameBoards[0].GetBallAtIndex(0).mPlayerCameraRotation.X,
                            (double)(-mGameBoards[0].GetBallAtIndex(0).mPlayerCameraRotation.Z));
                    }
                    mWorldSelect.mRotation -= MathHelper.Pi / 3.0f;

                    mWorldSelect.UpdateWorldCam();

                    mNumPlayersCam = 1;

                    // Only a player leaving from the main board, not from a moon, gets the
                    // main-world exit handling.
                    if (mGameBoards[0] == mMainGameBoard)
                        mWorldSelect.ExitFromMainWorld();

                    break;
                case GameState.WorldSelectFromLevelDone:
                    // Teardown before the map appears: board references, teleport flags,
                    // checkpoints and moon boards are dropped and the player count returns to 1.
                    LevelCache.ClearLevelSplineCache();
                    mMainGameBoard = null;
                    this.mShakeValues[0] = 0.0f;
                    mPlayerAnimNo = 0;
                    for (int n = 0; n < mNumPlayers; n++)
                    {
                        mTeleportTransition[n] = false;
                        mTeleportTransitionValue[n] = 0.0f;
                        mGameBoards[n] = null;
                    }
                    // mNumMoons + 1 slots covers the main board's checkpoint plus one per moon.
                    for (int n = 0; n < mNumMoons + 1; n++)
                    {
                        mCheckPoints[n] = null;
                    }
                    for (int n = 0; n < mNumMoons; n++)
                    {
                        mMoonGameBoards[n] = null;
                    }
                    mNumPlayers = 1;

                    // The shadow map returns to a single view for world select.
                    mRender.InitShadowMap(1, false);

                    mAudioManager.StopAll();
                    mParticleManager.ResetParticles();

                    // World select is set up for the level just left, with mGameFinished saying
                    // whether it was completed.
                    mWorldSelect.Setup(this, mLevelNo, false, mGameFinished);
                    if (Profile.mDemo && mGameFinished && mProfile.IsDemoCompleted())
                    {
                        mFinishedDialog = new Finished(this);
                        mFinishedDialog.Setup();
                    }
                    // Completing the last level of the last system starts the final boss.
                    if (mGameFinished && !Profile.mDemo && mProfile.GetSystemNo(mLevelNo) == mProfile.GetNumSystems() - 1 &&
                        mProfile.IsLastLevelOfSystem(mLevelNo))
                    {
                        // The boss replaces world select updates and draws until UpdateFinalBoss
                        // drops it.
                        mFinalBoss = new BossLogic.FinalBoss();
                        mFinalBoss.Initialize(mArtManager, this);
                    }
                    // NonThreadedUpdate also sets mPrevGameState after this returns, so the
                    // WorldSelect entry case does not run for this change.
                    mGameState = GameState.WorldSelect;
                    mPrevGameState = mGameState;
                    mPuzzleCompleted = false;
                    break;

                case GameState.WorldSelect:
                    // Plain world select entry only silences audio and clears particles.
                    mAudioManager.StopAll();
                    mParticleManager.ResetParticles();
                    mPuzzleCompleted = false;
                    break;

                // Level start: resets per-level state, builds the main board and its moons, sets
                // hearts and lives, splits viewports, and starts the 4-second fly-in.
                case GameState.GamePreTransition:
                    this.mShakeValues[0] = 0.0f;
                    this.mGameFinished = false;

                    this.mGameOver = false;
                    this.mIgnoreNextFrameDraw = true;


                    mLevelExitPlayerFly = 0.0f;
                    mGameFinishedTimer = 0.0f;
                    mGameFinishedState = 0;
                    this.mNumCritters = 0;

                    mPlayerAnimNo = 1;
                    mPauseMenuExitType = PauseMenuDialog.ExitType.None;

                    mSpinRadius = 0.0f;

                    mDefaultMusicPitch = false;
                    if (mProfile.GetData().mMusicVolume == 0)
                    {
                        mDefaultMusicPitch = true;
                    }
                    mStatNoHitBonus = true;
                    mStatNoLivesLostBonus = true;

                    for (int n = 0; n < 5; n++)
                    {
                        mRaceModeStats[n] = 0;
                    }

                    mRaceModeFinishTimer = 0.0f;

                    for (int n = 0; n < kMaxMoons; n++)
                    {
                        mMoonGameBoards[n] = null;
                    }

                    // Player and camera counts come from the world select choice.
                    this.mNumPlayers = mWorldSelect.mNumPlayers;
                    this.mNumPlayersCam = mWorldSelect.mNumPlayers;

                    this.mTotalTimeScore = 0.0f;
                    mTotalScore = 0;
                    mAccumulatedScore = 0;

                    mHUDCharacterPriority = 0.0f;
                    mHUDMultiplierPriority = 0.0f;
                    mHUDMultiplierFlyby = 0.0f;
                    mHUDMultiplierFlybyValue = "";
                    mHUDMultiplierValue = "";

                    // Pieces start fully transparent; the fly-in camera code raises their alpha as
                    // 1 - mTranslation.
                    mMainGameBoard = new GameBoard();
                    mMainGameBoard.SetupBoard(this,mLevelNo,mNumPlayers);
                    mMainGameBoard.SetPieceAlpha(0.0f);

                    // Player 0's start on the main board is kept for respawns without a
                    // checkpoint.
                    mPlayerSpawnPosition[0] = mMainGameBoard.GetBallAtIndex(0).mPlayerPosition;
                    mPlayerSpawnRotation[0] = mMainGameBoard.GetBallAtIndex(0).mPlayerRotation;

                    mWorldSelect.StartAmbiences(mMainGameBoard.mLevelInfo.mEnvironmentType,
                        mMainGameBoard.mLevelInfo.mSpecialWorld);

                    // In the editor the board is drawn at unit scale.
                    if (mMainGameBoard.IsInEditor() == true)
                    {
                        mMainGameBoard.mScale = 1.0f;
                    }

                    // Moon n loads level mLevelNo + (n + 1) * 100, so level 12 with two moons
                    // builds 112 and 212; their spawns fill slots 1 and 2.
                    mNumMoons = mMainGameBoard.mLevelInfo.mNumMoons;
                    for (int n = 0; n < mNumMoons; n++)
                    {
                        mMoonGameBoards[n] = new GameBoard();
                        mMoonGameBoards[n].SetupBoard(this, mLevelNo + ((n + 1) * 100), mNumPlayers);
                        mMoonGameBoards[n].SetPieceAlpha(0.0f);
                        mPlayerSpawnPosition[n + 1] = mMoonGameBoards[n].GetBallAtIndex(0).mPlayerPosition;
                        mPlayerSpawnRotation[n + 1] = mMoonGameBoards[n].GetBallAtIndex(0).mPlayerRotation;
                    }

                    mComboValue = 0;
                    mComboMultiplier = 1.0f;
                    mComboMaxValue = 0;
                    mComboSlideValue = 0.0f;

                    for (int n = 0; n < mNumPlayers; n++)
                    {
                        // Difficulty 1 gives 6 + 1 * 2 = 8 hearts and difficulty 2 gives 6.
                        mPlayerHearts[n] = 6 + (2 - (int)mDifficultyLevel) * 2;
                        // Stays -1 for any difficulty other than 1 or 2, which the respawn code
                        // treats as endless lives.
                        mNumPlayerLives[n] = -1;
                        mTotalScorePlayer[n] = 0;

                        mPlayerFaceCaution[n] = true;

                        switch (mDifficultyLevel)
                        {
                            case 1:
                                mNumPlayerLives[n] = 5;
                                break;

                            case 2:
                                mNumPlayerLives[n] = 3;
                                break;
                        }

                        // Parks the audio origin far above the board until Draw takes real ball
                        // positions.
                        mBallPosition[n] = new Vector3(0.0f, 10000.0f, 0.0f);

                        // Every player shares the one main board object, so a change to it affects
                        // them all.
                        mGameBoards[n] = mMainGameBoard;
                        mTeleportTransition[n] = false;
                        mTeleportTransitionValue[n] = 0;

                        // Starting fly-in position ten times the player's radial position;
                        // MainUpdate overwrites it every frame of GamePreTransition.
                        mTeleportPlayerTransition[n] = mMainGameBoard.GetBallAtIndex(n).mPlayerPosition * 10.0f;

                        mBoostParticles[n] = false;

                        // Each player's ball is disabled on every moon so only the main board has
                        // live balls.
                        for (int m = 0; m < mNumMoons; m++)
                        {
                            mMoonGameBoards[m].SetBallEnableState(n, false);
                        }
                    }

                    // Two players split the screen into left and right halves, 640 pixels each at
                    // 1280; Draw recomputes these every frame.
                    if (mNumPlayers == 2)
                    {
                        this.mLeftViewport.X = 0;
                        this.mRightViewport.X = this.mDefaultViewport.Width / 2;
                        this.mLeftViewport.Width = this.mDefaultViewport.Width / 2;
                        this.mRightViewport.Width = this.mDefaultViewport.Width / 2;
                        mMultiplayerFade = 0.0f;
                    }
                    // Three or four players get four quarter viewports, 640x360 each at 1280x720.
                    if (mNumPlayers > 2)
                    {
                        this.mTopLeftViewport.X = 0;
                        this.mTopLeftViewport.Y = 0;
                        this.mTopLeftViewport.Height = this.mDefaultViewport.Height / 2;
                        this.mTopLeftViewport.Width = this.mDefaultViewport.Width / 2;

                        this.mTopRightViewport.X = this.mDefaultViewport.Width / 2;
                        this.mTopRightViewport.Y = 0;
                        this.mTopRightViewport.Height = this.mDefaultViewport.Height / 2;
                        this.mTopRightViewport.Width = this.mDefaultViewport.Width / 2;

                        this.mBottomLeftViewport.X = 0;
                        this.mBottomLeftViewport.Y = this.mDefaultViewport.Height / 2;
                        this.mBottomLeftViewport.Height = this.mDefaultViewport.Height / 2;
                        this.mBottomLeftViewport.Width = this.mDefaultViewport.Width / 2;

                        this.mBottomRightViewport.X = this.mDefaultViewport.Width / 2;
                        this.mBottomRightViewport.Y = this.mDefaultViewport.Height / 2;
                        this.mBottomRightViewport.Height = this.mDefaultViewport.Height / 2;
                        this.mBottomRightViewport.Width = this.mDefaultViewport.Width / 2;

                        mMultiplayerFade = 0.0f;
                    }

                    // The editor is pointed at player 0's board even outside the editor.
                    this.mEditor.SetGameBoard(this, mGameBoards[0]);

                    // Both branches give the board's time as a float.
                    if (mNumPlayers > 1)
                    {
                        this.mTimeRemaining = (mGameBoards[0].mTimeRemaining);
                    }
                    else
                    {
                        this.mTimeRemaining = CalculateTimeRemaining(mGameBoards[0].mTimeRemaining);
                    }

                    // Fixed 300-second budget that the end-of-level time score is taken from.
                    this.mTotalGameTime = 300.0f;
                    this.mTotalTimeElapsed = 0.0f;
                    this.mPrevLevelNo = mLevelNo;

                    // With mTranslation at 1 and falling 0.25 per second, the fly-in lasts 4
                    // seconds.
                    this.mTranslation = 1.0f;
                    this.mPostTranslation = 0.0f;

                    this.mPlayerStartFX = false;

                    mWorldSelect.PlaySound(AudioManager.SoundName.Planet_Approaches_And_Lands);

                    break;

                case GameState.Game:
                    // Entering Game returns to the ear-wiggle animation, turns on moon ambience,
                    // ends the speed warp and starts the level music.
                    mPlayerAnimNo = 0;
                    mWorldSelect.MoonAmbienceEnable();
                    mAudioManager.SpeedWarpInactive();

                    this.mMainGameBoard.SetupMusic();

                    for (int n = 0; n < mNumPlayers; n++)
                    {
                        mPlayerFaceCaution[n] = false;
                        // 5 puts the lives banner 3 seconds away; ProcessDraw counts it down and
                        // shows the banner only below 2.
                        mPlayerLivesDisplay[n] = 5;
                    }

                    break;

                case GameState.GameRestartTransition:
                    // The pause dialog has already been handled, so the reference is just dropped.
                    if (mPauseMenuDialog != null)
                    {
                        mPauseMenuDialog = null;
                    }
                    break;

                case GameState.Editor:
                    mAudioManager.StopAll();
                    mParticleManager.ResetParticles();

                    for (int n = 0; n < kMaxMoons; n++)
                    {
                        mMoonGameBoards[n] = null;
                    }
                    for (int n = 0; n < mNumPlayers; n++)
                    {
                        mTeleportTransition[n] = false;
                        mTeleportTransitionValue[n] = 0;
                    }

                    // mNumMoons is zeroed before the checkpoint loop, so only slot 0 is cleared
                    // here.
                    mNumMoons = 0;
                    mMainGameBoard = new GameBoard();
                    // The editor always builds a one-player board for the current level.
                    mMainGameBoard.SetupBoard(this,mLevelNo,1);
                    mGameBoards[0] = mMainGameBoard;
                    for (int n = 0; n < mNumMoons + 1; n++)
                    {
                        mCheckPoints[n] = null;
                    }
                    mSpinRadius = 0.0f;

                    this.mEditor.SetGameBoard(this, mGameBoards[0]);

                    this.mPrevLevelNo = mLevelNo;

                    break;
            }
        }

        #region Update
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        /// 
        protected override void Update(GameTime gameTime)
        {
            // Logic and drawing both run from Draw; Update only lets the base class update
            // components.
            Profiler.mInUpdate = false;
            base.Update(gameTime);
            Profiler.mInUpdate = false;
        }


        /// <summary>
        /// Places each player's shadow light for this frame. Normally the light looks at a point
        /// just above the player and sits 2 units further out from the board centre. During
        /// teleports, level transitions, camera blends and floating it is blended toward the
        /// camera. With no board, or in world select, shadows are off and the light sits behind the
        /// camera.
        /// </summary>
        public void LogicUpdateLights(float time)
        {
            for (int n = 0; n < mNumPlayers; n++)
            {
                Camera camera = CameraManager.GetCamera(n);
                Light light = LightManager.GetLight(n);

                if (LightManager.DebugLightEnabled == false)
                {
                    if ((mGameBoards[n] != null)
                        && (mGameBoards[n].mInitialized == true)
                        && (mGameState != GameState.WorldSelect))
                    {
                        mShadowsEnabled = true;
                        mShadowsRendered = true;

                        // mLightPlayerPosition is filled in DrawGame, so this uses the position
                        // from the last draw.
                        Vector3 lightPos = mLightPlayerPosition[n];

                        light.Up = camera.CameraUp;
                        light.LookTarget = lightPos;

                        Vector3 center = mGameBoards[n].mCenterPos;
                        float floatHeight = mGameBoards[n].GetBallAtIndex(n).mFloorPosition;

                        // While teleporting, the board centre and floor height are blended toward
                        // the target board with eased progress, so the light moves between boards
                        // smoothly.
                        if (mTeleportTransition[n] == true)
                        {
                            GameBoard board2 = mMainGameBoard;

                            if (mTeleportTransitionMoon[n] > 0)
                            {
                                board2 = mMoonGameBoards[mTeleportTransitionMoon[n] - 1];
                            }

                            if (board2 != null)
                            {
                                float tr = GetSmoothTransition(mTeleportTransitionValue[n]);

                                center = mGameBoards[n].mCenterPos * (1 - tr) + board2.mCenterPos * tr;

                                floatHeight = mGameBoards[n].GetBallAtIndex(n).mFloorPosition * (1 - tr) +
                                    board2.GetBallAtIndex(n).mFloorPosition * tr;
                            }
                        }

                        // Pushes the light 2 units outward along the line from the board centre
                        // through the player; inverted levels use 2.5.
                        light.Position = lightPos + Vector3.Normalize(lightPos - center) * 2.0f;

                        if(mGameBoards[n].mLevelInfo.mInverted)
                            light.Position = lightPos + Vector3.Normalize(lightPos - center) * 2.5f;

                        if (mTeleportTransition[n] == true)
                        {
                            // transitionAlpha is a triangle peaking at progress 0.5, multiplied by
                            // 6 and capped at 1. It reaches 1 for progress between 1/12 and 11/12,
                            // so the light sits at the camera and shadows are off for most of the
                            // teleport.
                            float transitionAlpha = 1.0f - Math.Abs((mTeleportTransitionValue[n] - 0.5f) * 2.0f);

                            transitionAlpha = Math.Min(1.0f, transitionAlpha * 6.0f);

                            if (transitionAlpha >= 1.0f)
                            {
                                mShadowsEnabled = false;
                                mShadowsRendered = false;
                            }

                            light.Position = camera.CameraPosition * (transitionAlpha) + light.Position * (1.0f - transitionAlpha);
                            light.Up = camera.CameraUp * (transitionAlpha) + light.Up * (1.0f - transitionAlpha);
                            light.LookTarget = camera.CameraTarget * (transitionAlpha) + light.LookTarget * (1.0f - transitionAlpha);
                        }

                        if (mGameState == GameState.GamePreTransition)
                        {
                            // The double ease of min(1, 2 * mTranslation) passes 0.5 when
                            // mTranslation is 0.25. Shadows stay off until the last second of the
                            // 4-second fly-in, and the light stays fully at the camera side while
                            // mTranslation is at least 0.5.
                            float translationInvert = GetSmoothTransition(
                                GetSmoothTransition(Math.Min(1.0f, mTranslation * 2.0f)));

                            if (translationInvert >= 0.5f)
                            {
                                mShadowsEnabled = false;
                            }

                            light.LookTarget = camera.CameraTarget * (
                                translationInvert) + light.LookTarget * (1.0f - translationInvert);

                            Vector3 dupePos = camera.CameraPosition;

                            // Mirrors the camera away from its target, giving 2P - T: behind the
                            // camera at the same distance.
                            dupePos = dupePos + (dupePos - camera.CameraTarget);

                            light.Position = dupePos * (translationInvert) + light.Position * (1.0f - translationInvert);
                        }
                        else if (mGameState == GameState.WorldSelectFromLevel)
                        {
                            // On exit the blend uses (1 - mTranslation) * 2, so shadows turn off
                            // once mTranslation falls to 0.75.
                            float translationInvert = GetSmoothTransition(
                                Math.Min(1.0f, (1.0f - mTranslation) * 2.0f));

                            if (translationInvert >= 0.5f)
                            {
                                mShadowsEnabled = false;
                                mShadowsRendered = false;
                            }

                            Vector3 dupePos = camera.CameraPosition;

                            dupePos = dupePos + (dupePos - camera.CameraTarget);

                            light.LookTarget = camera.CameraTarget * (
                                translationInvert) + light.LookTarget * (1.0f - translationInvert);

                            light.Position = dupePos * (translationInvert) + light.Position * (1.0f - translationInvert);
                        }
                        else if (mGameBoards[n].mCameraBlend[n] > 0.0f)
                        {
                            // Camera blends move the light at half their rate.
                            float blend = GetSmoothTransition(mGameBoards[n].mCameraBlend[n] * 0.5f);

                            light.LookTarget = camera.CameraTarget * (blend) + light.LookTarget * (1.0f - blend);

                            light.Position = camera.CameraPosition * (blend) + light.Position * (1.0f - blend);
                        }

                        // When the ball floats more than 0.1 above the floor in Game, the light
                        // ends up looking at lightPos scaled by 1 + floatHeight and positioned 2
                        // units outward from there; a float of 0.5 puts the target at 1.5 times
                        // the player's distance.
                        if (floatHeight > 0.1f && mGameState == GameState.Game)
                        {
                            float blend = Math.Min(floatHeight * 3, 1.0f);
                            float invertBlend = GetSmoothTransition(blend);

                            light.Position.Normalize();

                            light.LookTarget = camera.CameraTarget * (invertBlend) + light.LookTarget * (1.0f - invertBlend);

                            light.Position = camera.CameraPosition * (invertBlend) + light.Position * (1.0f - invertBlend);

                            light.Position = lightPos * (1.0f + floatHeight) + Vector3.Normalize(lightPos - center) * 2.0f;
                            light.LookTarget = lightPos * (1.0f + floatHeight);
                        }
                    }
                    else
                    {
                        // No usable board or world select: no shadows, and the light sits behind
                        // the camera on the line to its target.
                        mShadowsEnabled = false;
                        mShadowsRendered = false;
                        light.Position = camera.CameraPosition;
                        light.Up = camera.CameraUp;
                        light.LookTarget = camera.CameraTarget;

                        light.Position = light.Position + (light.Position - light.LookTarget);
                    }
                }
            }

            // LightManager is updated once, after all players' lights are placed.
            LightManager.Update(time);
        }

        /// <summary>
        /// Sets each player's camera and audio listener for this frame. A zoom is picked from the
        /// board's clip setting and overrides, the board's camera is computed and blended across
        /// boards while teleporting, and the current state picks the final camera. The height value
        /// and listener vectors then go to the audio manager.
        /// </summary>
        public void LogicUpdateCamera(float time)
        {
            float audioSpeed = 0.0f;

            mAudioManager.mNumPlayers = mNumPlayers;

            for (int n = 0; n < mNumPlayers; n++)
            {

                if (mGameBoards[0] != null)
                {
                    mGameBoards[0].UpdateSpecialCamera(time);
                }

                // Later assignments win: clip setting, then inverted level 0.9, NIS sequence 0.4,
                // fly-in or a ball in the zero state of Ball.BallState 0.3, debug camera 0.2,
                // teleport 0.2, camera pan 0.1. The exit state overrides all of these further
                // down.
                float zoomCamera = 0.7f;

                if (mGameBoards[0] != null)
                {
                    switch (mGameBoards[n].mCameraClipValues[n])
                    {
                        case GameBoard.CameraClipValues.VeryNear:
                            zoomCamera = 0.2f;

                            break;
                        case GameBoard.CameraClipValues.Near:
                            zoomCamera = 0.4f;
                            break;

                        case GameBoard.CameraClipValues.SomewhatNear:
                            zoomCamera = 0.5f;
                            break;

                        case GameBoard.CameraClipValues.Normal:
                            zoomCamera = 0.6f;
                            break;

                        case GameBoard.CameraClipValues.Far:
                            zoomCamera = 1.2f;
                            break;
                    }

                    if (mGameBoards[0].mLevelInfo.mInverted == true)
                    {
                        zoomCamera = 0.9f;
                    }

                    if (mGameBoards[0].mNISPieceSequence == true)
                    {
                        zoomCamera = 0.4f;
                    }

                    if (mGameState == GameState.GamePreTransition ||
                        mGameBoards[0].GetFirstBall() != null && mGameBoards[0].GetFirstBall().mState == default(Ball.BallState))
                    {
                        zoomCamera = 0.3f;
                    }

                    if (CameraManager.bDebugCamEnabled == true)
                    {
                        zoomCamera = 0.2f;
                    }

                    if (mTeleportTransition[n] == true)
                    {
                        zoomCamera = 0.2f;
                    }

                    if (mGameBoards[0].mCameraPanValue > 0.0f)
                    {
                        zoomCamera = 0.1f;
                    }
                }

                // Only Game uses the board's zoom value; other states pass 1.
                float cameraZoom = 1.0f;

                if (mGameState == GameState.Game)
                {
                    cameraZoom = mGameBoards[n].mCameraZoomValue[n];
                }

                if (mGameState == GameState.WorldSelectFromLevel)
                {
                    if (mGameBoards[0] == mMainGameBoard)
                    {
                        zoomCamera = 0.4f;
                    }
                    else
                    {
                        zoomCamera = 0.6f;
                    }
                }

                // The zoom sent is zoomCamera * (cameraZoom - 0.5) * 2. With cameraZoom 1 it is
                // zoomCamera unchanged; Normal (0.6) with cameraZoom 0.75 gives 0.6 * 0.25 * 2 =
                // 0.3.
                CameraManager.GetCamera(n).InitBE(zoomCamera * (cameraZoom - 0.5f) * 2.0f);

                Vector3 cameraFrom = new Vector3(0.0f, 0.0f, 0.0f);
                Vector3 cameraTarget = new Vector3(0.0f, 0.0f, 0.0f);
                Vector3 cameraUp = new Vector3(0.0f, 0.0f, 0.0f);
                // Despite the name this becomes the audio listener position passed to
                // SetLookFromPosition.
                Vector3 cameraUpTeleport = Vector3.Zero;

                if (mGameBoards[n] != null)
                {
                    cameraFrom = mGameBoards[n].GetLookFromPosition(n);
                    cameraTarget = mGameBoards[n].GetLookAtPosition(n);
                    cameraUp = mGameBoards[n].GetUpVector(n);

                    if (mTeleportTransition[n] == true)
                    {
                        // Listener sits at a quarter of the player's radial position plus the
                        // ball's calculated position.
                        cameraUpTeleport = mGameBoards[n].GetBallAtIndex(n).mPlayerPosition * 0.25f;
                        cameraUpTeleport += mGameBoards[n].GetBallAtIndex(n).GetCalculatedPosition();

                        GameBoard board2 = mMainGameBoard;

                        // Going to a moon, the main board's sky fades out as 1 - progress, and is
                        // held at 0 when the player is already off the main board; returning to
                        // the main board, it fades in with progress.
                        if (mTeleportTransitionMoon[n] > 0)
                        {
                            board2 = mMoonGameBoards[mTeleportTransitionMoon[n] - 1];

                            mSkyAlphaValue[n] = 1.0f - mTeleportTransitionValue[n];

                            if (mGameBoards[n] != mMainGameBoard)
                            {
                                mSkyAlphaValue[n] = 0.0f;
                            }

                            mArtManager.SetSkyAlpha(n, mSkyAlphaValue[n]);
                        }
                        else
                        {
                            mSkyAlphaValue[n] = mTeleportTransitionValue[n];
                            mArtManager.SetSkyAlpha(n, mSkyAlphaValue[n]);
                        }

                        if (board2 != null)
                        {
                            // Both balls are disabled for the flight; the target ball's rotation
                            // is zeroed so its camera starts from a known heading.
                            board2.SetBallEnableState(n, false);
                            board2.GetBallAtIndex(n).mBallRotate = 0.0f;
                            board2.GetBallAtIndex(n).UpdateCameraRotation();

                            mGameBoards[n].SetBallEnableState(n, false);

                            // tr eases progress for the blend between the two boards' cameras;
                            // midTrans peaks at progress 0.5 and lifts the camera 5 units along
                            // the target player's direction mid-flight.
                            float tr = GetSmoothTransition(mTeleportTransitionValue[n]);
                            float midTrans = GetSmoothTransition(1.0f - Math.Abs((mTeleportTransitionValue[n] - 0.5f) * 2.0f));

                            Vector3 dir = board2.GetBallAtIndex(n).mPlayerPosition;

                            dir.Normalize();

                            cameraFrom = cameraFrom * (1 - tr) + board2.GetLookFromPosition(n) * tr +
                                dir * midTrans * 5.0f;

                            cameraTarget = cameraTarget * (1 - tr) + board2.GetLookAtPosition(n) * tr;
                            
                            // pullBackVal pulls the camera toward its target: 1 at the ends and
                            // 0.1 at progress 0.5. Before halfway a bump peaking at 0.25 is added,
                            // so at 0.25 it is 1 - 0.5 * 0.9 + 0.5 = 1.05 and the camera first
                            // backs off slightly.
                            float pullBackVal = 1.0f - GetSmoothTransition((0.5f - Math.Abs(mTeleportTransitionValue[n] - 0.5f)) * 2.0f) * 0.9f;

                            if (mTeleportTransitionValue[n] < 0.5f)
                            {
                                pullBackVal += GetSmoothTransition((0.25f - Math.Abs(mTeleportTransitionValue[n]-0.25f)) * 4.0f) * 0.5f;
                            }

                            // Interpolates from the target by pullBackVal: 1 keeps the position,
                            // 0.1 moves 90% of the way to the target.
                            cameraFrom = cameraFrom * pullBackVal + cameraTarget * (1.0f - pullBackVal);

                            // The up vector is slerped between boards, then the two cross products
                            // remove its component along the view axis; the result is not
                            // normalised.
                            cameraUp = WorldSelect.Slerp(cameraUp, board2.GetUpVector(n), tr);

                            Vector3 cameraRight = cameraFrom - cameraTarget;

                            cameraRight.Normalize();

                            cameraUp = Vector3.Cross(cameraRight, cameraUp);
                            cameraUp = Vector3.Cross(cameraUp, cameraRight);


                            Vector3 cameraUpTeleport2 = board2.GetBallAtIndex(n).mPlayerPosition * 0.25f;
                            cameraUpTeleport2 += board2.GetBallAtIndex(n).GetCalculatedPosition();

                            // The listener moves between the two players' positions with the same
                            // eased progress.
                            cameraUpTeleport = cameraUpTeleport * (1.0f - tr) + cameraUpTeleport2 * tr;
                        }
                    }
                    else if (mGameBoards[n] != null && mGameBoards[n].GetBallAtIndex(n) != null)
                    {
                        cameraUpTeleport = mGameBoards[n].GetBallAtIndex(n).mPlayerPosition * 0.25f;
                        cameraUpTeleport += mGameBoards[n].GetBallAtIndex(n).GetCalculatedPosition();
                    }
                }

                switch (mGameState)
                {
                    case GameState.WorldSelect:
                        // World select takes its camera from WorldSelect and puts the listener at
                        // the camera.
                        CameraManager.GetCamera(n).CameraPosition = mWorldSelect.GetLookFromPosition();
                        CameraManager.GetCamera(n).CameraTarget = mWorldSelect.GetLookAtPosition();
                        CameraManager.GetCamera(n).CameraUp = mWorldSelect.GetUpPosition();

                        cameraUpTeleport = CameraManager.GetCamera(n).CameraPosition;

                        break;

                    case GameState.WorldSelectFromLevel:

                        // Competitive exit keeps the level camera and pushes it out along its own
                        // position by 1 + 2 * ease(ease(1 - mTranslation)), reaching 3 times the
                        // distance when mTranslation hits 0.
                        if (mIsCompetitive == true)
                        {
                            if (mMainGameBoard != null)
                            {
                                mMainGameBoard.SetPieceAlpha(1.0f);
                                mArtManager.SetSkyAlpha(n, 1.0f);
                                float translationInvert = GetSmoothTransition(GetSmoothTransition(
                                    1.0f - mTranslation));

                                CameraManager.GetCamera(n).CameraPosition = cameraFrom * (1.0f + translationInvert * 2.0f);
                                CameraManager.GetCamera(n).CameraTarget = cameraTarget;
                                CameraManager.GetCamera(n).CameraUp = cameraUp;
                            }

                        }
                        else
                        {
                            // Otherwise the camera moves from the level camera to the world-select
                            // camera as mTranslation falls from 1 to 0; the up vector blends on
                            // the average of the fly progress and that transition.
                            Vector3 lookFrom = mWorldSelect.GetLookFromPosition();
                            Vector3 lookAt = mWorldSelect.GetLookAtPosition();
                            Vector3 lookUp = mWorldSelect.GetUpPosition();

                            float translationInvert = GetSmoothTransition(1.0f - mTranslation);

                            CameraManager.GetCamera(n).CameraPosition = lookFrom * translationInvert + cameraFrom * (1.0f - translationInvert);
                            CameraManager.GetCamera(n).CameraTarget = lookAt * translationInvert + cameraTarget * (1.0f - translationInvert);

                            float translationInvert2 = GetSmoothTransition(mLevelExitPlayerFly);

                            CameraManager.GetCamera(n).CameraUp = WorldSelect.Slerp(cameraUp, lookUp, (translationInvert2 + translationInvert)/2.0f);

                            Vector3 cameraRight = CameraManager.GetCamera(n).CameraPosition - CameraManager.GetCamera(n).CameraTarget;

                            cameraRight.Normalize();

                            CameraManager.GetCamera(n).CameraUp = Vector3.Cross(cameraRight, CameraManager.GetCamera(n).CameraUp);
                            CameraManager.GetCamera(n).CameraUp = Vector3.Cross(CameraManager.GetCamera(n).CameraUp, cameraRight);

                            // flipDir is ease(1 - (mTranslation - 0.5) * 2): 0 at mTranslation 1,
                            // 1 at 0.5, and 0 again at 0 because the ease is periodic. The camera
                            // rises up to 5 units toward the player's hemisphere at the middle of
                            // the pull-out.
                            float flipDir = GetSmoothTransition(1.0f - (mTranslation - 0.5f) * 2.0f);

                            if (mGameBoards[n].GetBallAtIndex(n).mPlayerPosition.Y > 0.0f)
                            {
                                CameraManager.GetCamera(n).CameraPosition += new Vector3(0.0f, flipDir * 5.0f, 0.0f);
                            }
                            else
                            {
                                CameraManager.GetCamera(n).CameraPosition += new Vector3(0.0f, -flipDir * 5.0f, 0.0f);
                            }

                            // pullBack grows from 0 to 1 while the player flies off, then shrinks
                            // back to 0 as mTranslation falls, so the camera follows the player
                            // out and then returns.
                            float pullBack = this.mLevelExitPlayerFly - (1.0f - mTranslation);

                            CameraManager.GetCamera(n).CameraPosition += mGameBoards[n].GetBallAtIndex(n).mPlayerPosition * pullBack * 0.75f;

                            // Board pieces and sky fade out with mTranslation as world select
                            // comes in.
                            mMainGameBoard.SetPieceAlpha(mTranslation);
                            mArtManager.SetSkyAlpha(n, mTranslation * mSkyAlphaValue[n]);

                            for (int c = 0; c < mMainGameBoard.mLevelInfo.mNumMoons; c++)
                            {
                                mMoonGameBoards[c].SetPieceAlpha(mTranslation);
                            }
                        }

                        cameraUpTeleport = CameraManager.GetCamera(n).CameraPosition;

                        break;

                    // Race mode flies in by pulling the level camera in from 3 times its distance;
                    // otherwise the camera goes from world select to the level camera as
                    // mTranslation falls, while board pieces and sky fade in as 1 - mTranslation.
                    case GameState.GamePreTransition:
                        if (mRaceMode)
                        {
                            if (mMainGameBoard != null)
                            {
                                mMainGameBoard.SetPieceAlpha(1.0f);
                                mArtManager.SetSkyAlpha(n, 1.0f);
                                float translationInvert = GetSmoothTransition(GetSmoothTransition(
                                    mTranslation));

                                CameraManager.GetCamera(n).CameraPosition = cameraFrom * (1.0f + translationInvert * 2.0f);
                                CameraManager.GetCamera(n).CameraTarget = cameraTarget;
                                CameraManager.GetCamera(n).CameraUp = cameraUp;
                            }
                        }
                        else
                        {
                            Vector3 lookFrom = mWorldSelect.GetLookFromPosition();
                            Vector3 lookAt = mWorldSelect.GetLookAtPosition();
                            Vector3 lookUp = mWorldSelect.GetUpPosition();

                            float translationInvert = GetSmoothTransition(GetSmoothTransition(mTranslation));

                            CameraManager.GetCamera(n).CameraPosition = lookFrom * translationInvert + cameraFrom * (1.0f - translationInvert);
                            CameraManager.GetCamera(n).CameraTarget = lookAt * translationInvert + cameraTarget * (1.0f - translationInvert);
                            CameraManager.GetCamera(n).CameraUp = lookUp * translationInvert + cameraUp * (1.0f - translationInvert);

                            if (mMainGameBoard != null)
                            {
                                mMainGameBoard.SetPieceAlpha(1 - mTranslation);
                                mArtManager.SetSkyAlpha(n, 1 - mTranslation);
                                mSkyAlphaValue[n] = 1.0f;

                                for (int c = 0; c < mMainGameBoard.mLevelInfo.mNumMoons; c++)
                                {
                                    if (mMoonGameBoards[c] != null)
                                    {
                                        mMoonGameBoards[c].SetPieceAlpha(1 - mTranslation);
                                    }
                                }
                            }
                        }
                        cameraUpTeleport = CameraManager.GetCamera(n).CameraPosition;

                        break;

                    case GameState.Editor:
                    case GameState.Game:
                        // While the debug camera is on, the camera is left for it to control.
                        if (CameraManager.bDebugCamEnabled == false)
                        {
                            CameraManager.GetCamera(n).CameraPosition = cameraFrom;
                            CameraManager.GetCamera(n).CameraTarget = cameraTarget;
                            CameraManager.GetCamera(n).CameraUp = cameraUp;
                        }
                        break;

                    case GameState.GameRestartTransition:
                        CameraManager.GetCamera(n).CameraPosition = cameraFrom;
                        CameraManager.GetCamera(n).CameraTarget = cameraTarget;
                        CameraManager.GetCamera(n).CameraUp = cameraUp;

                        cameraUpTeleport = CameraManager.GetCamera(n).CameraPosition;
                        break;
                }

                // World select learns the final camera even outside its own state.
                mWorldSelect.SetCameraParams(CameraManager.GetCamera(n).CameraTarget, CameraManager.GetCamera(n).CameraPosition, CameraManager.GetCamera(n).CameraUp);

                // heightMod feeds the audio "Height" global: 10000 at world-select altitude, lower
                // near a surface.
                float heightMod = 10000.0f;
                bool planetright = false;

                if (mGameBoards[n] != null)
                {
                    // A player on moon number 1 is treated as high up (5000) in Game.
                    planetright = mGameBoards[n].mMoonNo == 1;
                }

                float heightMod2 = 0.0f;

                if (this.mMainGameBoard != null)
                {
                    // Floor height times 2000, so a floor of 0.5 gives 1000.
                    heightMod2 = this.mMainGameBoard.GetBallAtIndex(n).mFloorPosition * 2000.0f;
                }

                switch (mGameState)
                {
                    case GameState.WorldSelectFromLevel:
                        if (planetright == true)
                        {
                            // On exit from moon 1 the height climbs from 5000 to 10000; elsewhere
                            // it goes from the floor value at mTranslation 1 to 10000 at 0.
                            heightMod = 5000.0f + (1.0f - mTranslation) * 5000.0f;
                        }
                        else
                        {
                            heightMod = (1.0f - mTranslation) * 10000.0f + heightMod2 * mTranslation;
                        }
                        break;

                    case GameState.GamePreTransition:

                        // On entry, mTranslation below 0.5 gives 0 to 2000 and 0.5 to 1 gives 4000
                        // to 7000, so the height descends as the fly-in proceeds.
                        if (mTranslation < 0.5f)
                        {
                            heightMod = mTranslation * 4000.0f;
                        }
                        else
                        {
                            heightMod = (mTranslation - 0.5f) * 6000.0f + 2000.0f * 2.0f;
                        }
                        break;

                    case GameState.Game:
                    case GameState.GameRestartTransition:
                        heightMod = planetright ? 5000.0f : heightMod2;
                        if (mTeleportTransition[n] == true)
                        {
                            // Teleporting to a moon blends from the floor value to 5000; returning
                            // to the main board goes from 5000 down to 0.
                            if (mTeleportTransitionMoon[n] > 0)
                                heightMod = mTeleportTransitionValue[n] * 5000.0f + heightMod2 * (1.0f - mTeleportTransitionValue[n]);
                            else
                                heightMod = (5000.0f - mTeleportTransitionValue[n] * 5000.0f);
                        }
                        break;

                    case GameState.WorldSelect:
                    case GameState.WorldSelectFromLevelDone:
                        heightMod = 10000.0f;
                        break;
                }

                mPlayerHeightValue[n] = heightMod;

                if (mGameBoards[n] != null && mGameBoards[n].GetBallAtIndex(n) != null)
                {
                    // The global ball speed is the fastest of all players.
                    audioSpeed = Math.Max(audioSpeed, mGameBoards[n].GetBallAtIndex(n).mBallSpeedAudio);
                }

                if (mGameBoards[n] != null && mGameBoards[n].GetBallAtIndex(n) != null)
                {
                    // Parallel-universe levels shift the listener and the player origin by the
                    // same 100 on X, keeping their offset from each other.
                    if (mGameBoards[n].mLevelInfo.mParallelUniverse == true)
                    {
                        cameraUpTeleport += new Vector3(100.0f, 0.0f, 0.0f);
                    }

                    mAudioManager.SetLookFromPosition(cameraUpTeleport, n);

                    mAudioManager.mPlayerOriginPos[n] = mBallPosition[n];

                    if (mGameBoards[n].mLevelInfo.mParallelUniverse == true)
                    {
                        mAudioManager.mPlayerOriginPos[n] += new Vector3(100.0f, 0.0f, 0.0f);
                    }

                    mAudioManager.mPlayerCamRotation[n] = mGameBoards[n].GetFirstBall().GetUpCameraVector();

                    mAudioManager.SetUpVector(mGameBoards[n].GetFirstBall().mPlayerPosition, n);

                    Vector3 up = mAudioManager.mPlayerCamRotation[n];
                    up.Normalize();
                    mAudioManager.SetForwardVector(up, n);

                    // Moves the smoothed height toward heightMod by time * 20 of the gap: at 1/60
                    // second that is a third per frame, and at 0.05 seconds it lands on the
                    // target.
                    mAudioHeightValue = mAudioHeightValue * (1.0f - time * 20.0f) + heightMod * time * 20.0f;

                    if (mGameState == GameState.Editor)
                    {
                        mAudioManager.SetGlobal("Height", 0.0f);
                    }
                    else
                    {
                        mAudioManager.SetGlobal("Height", Math.Min(mAudioHeightValue, 10000.0f));

                        // Above 4000, except during fly-in, the world-select main ambience is
                        // stopped.
                        if (mAudioHeightValue >= 4000 && mGameState != GameState.GamePreTransition)
                        {
                            mWorldSelect.StopMainAmbience();
                        }


                    }
                }
            }
            mAudioManager.SetGlobal("Global_Ball_Speed", audioSpeed);
            // CameraManager runs after every camera has been set.
            CameraManager.Update(time);
        }

        public void TransportToUndergroundMoon(int playerNo)
        {
            //now, to set up the underground moon...
            mGameBoards[playerNo].SetBallEnableState(playerNo, false);

            // Position, rotation and spin are read before switching boards so they carry over to
            // the new board unchanged.
            Vector3 playerPosition = mGameBoards[playerNo].GetBallAtIndex(playerNo).mPlayerPosition;
            Vector3 playerRotation = mGameBoards[playerNo].GetBallAtIndex(playerNo).mPlayerRotation;
            float playerRotate = mGameBoards[playerNo].GetBallAtIndex(playerNo).mBallRotate;

            // Toggles between the main board and moon slot 1, which must exist; the moon is marked
            // internal when entered.
            if (mGameBoards[playerNo] == mMainGameBoard)
            {
                mGameBoards[playerNo] = mMoonGameBoards[1];
                mGameBoards[playerNo].mIsInternalMoon = true;
            }
            else
            {
                mGameBoards[playerNo] = mMainGameBoard;
            }

            mGameBoards[playerNo].GetBallAtIndex(playerNo).mPlayerRotation = playerRotation;

            mGameBoards[playerNo].GetBallAtIndex(playerNo).mPlayerPosition = playerPosition;
            mGameBoards[playerNo].GetBallAtIndex(playerNo).mBallRotate = playerRotate;
            // Velocity is zeroed so the player does not carry momentum into the other board.
            mGameBoards[playerNo].GetBallAtIndex(playerNo).mBallVX = 0.0f;
            mGameBoards[playerNo].GetBallAtIndex(playerNo).mBallVY = 0.0f;

            mGameBoards[playerNo].SetBallEnableState(playerNo, true);



            // The level timer restarts from the new board's time.
            mTimeRemaining = CalculateTimeRemaining(mGameBoards[playerNo].mTimeRemaining);

            if (playerNo == 0)
            {
                // Only player 0 records a spawn, in the slot given by the new board's mMoonNo.
                mPlayerSpawnPosition[mGameBoards[playerNo].mMoonNo] = mGameBoards[playerNo].GetBallAtIndex(0).mPlayerPosition;
                mPlayerSpawnRotation[mGameBoards[playerNo].mMoonNo] = mGameBoards[playerNo].GetBallAtIndex(0).mPlayerRotation;

            }
        }

        public void OpenTutorial(Pieces.PieceType pType)
        {
            // Tutorial2, Tutorial5 and Tutorial6 map to IDs 1 to 3; any other piece type opens
            // tutorial 0. While the dialog exists, UpdateDialogues gives it the whole update.
            int tutorialID = 0;

            switch (pType)
            {
                case Pieces.PieceType.Tutorial2:
                    tutorialID = 1;
                    break;
                case Pieces.PieceType.Tutorial5:
                    tutorialID = 2;
                    break;
                case Pieces.PieceType.Tutorial6:
                    tutorialID = 3;
                    break;
            }

            mTutorialDialog = new Tutorial(this);
            mTutorialDialog.Setup(this, tutorialID);
        }

        /// <summary>
        /// Runs the final boss stage in place of world select, which waits meanwhile in
        /// WorldSelect.State.FinalBossDefeated. Destroying the eye scrolls the "Game Over" banner,
        /// then the Congratulations dialog opens; closing it gives world select its return state.
        /// </summary>
        void UpdateFinalBoss(float time)
        {
            // State 2 marks the boss as defeated. On that frame world select is told, mGameOver is
            // raised and mTranslation is reset, which starts the Game Over banner in ProcessDraw.
            if (mFinalBoss.GetBossState() != 2)
            {
                mFinalBoss.Update(time);
                if (mFinalBoss.GetBossState() == 2)
                {
                    mWorldSelect.mState = WorldSelect.State.FinalBossDefeated;
                    mGameOver = true;
                    mTranslation = 0.0f;
                }
            }
            else if (mCongratulationsDialog == null)
            {
                // ProcessDraw clears mGameOver once the banner has run 3 seconds, so the dialog
                // opens only after the banner.
                if (!mGameOver)
                {
                    mCongratulationsDialog = new Congratulations(this);
                    mCongratulationsDialog.Setup(this);
                }
            }
            else
            {
                mCongratulationsDialog.Update(time);
                if (mCongratulationsDialog.IsFinished())
                {
                    // Dropping the boss and dialog hands world select back its state from before
                    // the boss.
                    mCongratulationsDialog = null;
                    mFinalBoss = null;
                    mWorldSelect.mState = mWorldSelect.mReturnState;
                }
            }
        }

        /// <summary>
        /// Runs at most one dialog per frame, in priority order finished, tutorial, end level,
        /// pause, and returns true when one ran so MainUpdate skips the rest of its work.
        /// </summary>
        bool UpdateDialogues(float timeElapsed)
        {
            if (mFinishedDialog != null)
            {
                mFinishedDialog.Update(timeElapsed);

                if (mFinishedDialog.IsFinished() == true)
                {
                    mFinishedDialog = null;
                    mGameState = GameState.WorldSelect;
                }

                return true;
            }

            if (mTutorialDialog != null)
            {

                // Ball audio and rumble are silenced on board 0 while the tutorial is up.
                for (int n = 0; n < mNumPlayers; n++)
                {
                    mGameBoards[0].GetBallAtIndex(n).SetBallAudioAndRumbleSpeed(0.0f);
                }

                mTutorialDialog.Update(timeElapsed);

                if (mTutorialDialog.IsFinished() == true)
                {
                    mTutorialDialog = null;
                }

                return true;
            }

            if (mEndLevelDialog != null)
            {

                mEndLevelDialog.Update(timeElapsed);

                // Boards keep updating behind the end-level dialog; any ball still in Normal is
                // set to Done so play stops.
                mMainGameBoard.PhantomUpdate(timeElapsed);

                for (int n = 0; n < mNumMoons; n++)
                {
                    mMoonGameBoards[n].PhantomUpdate(timeElapsed);
                }

                for (int n = 0; n < mNumPlayers; n++)
                {
                    mGameBoards[0].GetBallAtIndex(n).SetBallAudioAndRumbleSpeed(0.0f);

                    if (mGameBoards[n].GetBallAtIndex(n).mState == Ball.BallState.Normal)
                    {
                        mGameBoards[n].GetBallAtIndex(n).mState = Ball.BallState.Done;
                    }
                }

                mMainGameBoard.Update(timeElapsed);

                for (int n = 0; n < mNumMoons; n++)
                {
                    mMoonGameBoards[n].Update(timeElapsed);
                }

                if (mEndLevelDialog.IsFinished() == true)
                {
                    mEndLevelDialog = null;
                }

                return true;
            }

            // Pause runs only while the state is settled, so it cannot open during a transition
            // frame.
            if (mPauseMenuDialog != null && mGameState == mPrevGameState)
            {
                for (int n = 0; n < mNumPlayers; n++)
                {
                    // Players dim toward 0.7 at 2 per second behind the menu.
                    mPlayerFade[n] = Math.Min(0.7f, mPlayerFade[n] + timeElapsed * 2.0f);
                }

                mPauseMenuDialog.Update(timeElapsed);
                if (mPauseMenuDialog.IsFinished() == true)
                {
                    mPauseMenuExitType = mPauseMenuDialog.GetExitType();
                    switch (mPauseMenuDialog.GetExitType())
                    {
                        case PauseMenuDialog.ExitType.Restart:
                            // Everything is stopped and then resumed so the audio paused when the
                            // menu opened is no longer held.
                            mAudioManager.StopAll();
                            mAudioManager.ResumeAll();

                            if (mBackgroundMusic != null)
                            {
                                mAudioManager.Stop(mBackgroundMusic, false);
                                mBackgroundMusic = null;
                            }

                            // Checkpoints are cleared so the restart begins from the level's spawn
                            // points.
                            for (int n = 0; n < mNumMoons + 1; n++)
                            {
                                mCheckPoints[n] = null;
                            }

                            mParticleManager.ResetParticles();
                            mGameState = GameState.GameRestartTransition;

                            for (int n = 0; n < kMaxPlayers; n++)
                            {
                                mPlayerFade[n] = 0.0f;
                            }
                            break;

                        // Leaving stops the music, clears checkpoints and starts the exit flight.
                        case PauseMenuDialog.ExitType.Exit:
                            if (mBackgroundMusic != null)
                            {
                                mAudioManager.Stop(mBackgroundMusic,false);
                                mBackgroundMusic = null;
                            }
                            for (int n = 0; n < mNumMoons + 1; n++)
                            {
                                mCheckPoints[n] = null;
                            }

                            mGameState = GameState.WorldSelectFromLevel;

                            for (int n = 0; n < kMaxPlayers; n++)
                            {
                                mPlayerFade[n] = 0.0f;
                            }
                            break;

                        default:
                            // Any other exit resumes the audio that opening the menu paused.
                            mAudioManager.ResumeAll();
                            break;
                    }
                    mPauseMenuDialog = null;
                }
                return true;
            }

            return false;
        }

        private void DoPhantomUpdate(float time)
        {
            // Lowers hurt flashes by one per second down to 0 for all kMaxPlayers slots.
            for (int n = 0; n < kMaxPlayers; n++)
            {
                mPlayerHurtEffect[n] = Math.Max(mPlayerHurtEffect[n] - time, 0.0f);
            }
        }

        /// <summary>
        /// Work done before game logic each frame: debug update, fullscreen change, profile timers,
        /// art manager update and state transitions. Draw calls it repeatedly until the state stops
        /// changing.
        /// </summary>
        public void NonThreadedUpdate(float timeElapsed)
        {

            Profiler.StartMainSection(Profiler.MainGameSection.DebugUpdate);

            mDebug.Update(timeElapsed);

            if (graphics.IsFullScreen != mFullScreenEnabled)
            {
                graphics.IsFullScreen = mFullScreenEnabled;
                graphics.ApplyChanges();
            }

            // The profile's own update only runs in world select.
            if( mGameState == GameState.WorldSelect)
                mProfile.Update(Guide.IsTrialMode,timeElapsed);

            mProfile.UpdateTimer(timeElapsed);

            // A 0.2-second hitch is treated as 0.05 for the art manager, so a slow frame does not
            // jump animations.
            if (timeElapsed > 0.05f)
            {
                timeElapsed = 0.05f;
            }

            mArtManager.Update(timeElapsed);


            Profiler.StartMainSection(Profiler.MainGameSection.StateTransitionUpdate);
            //state transition
            if (mPrevLevelNo != mLevelNo && mGameState == GameState.Editor)
            {
                PerformStateTransitions();
            }
            if (mGameState != mPrevGameState)
            {
                PerformStateTransitions();
                // Recorded after the transition so the setup does not run again next frame.
                mPrevGameState = mGameState;
            }
            Profiler.EndMainSection();


        }

        /// <summary>
        /// Runs each player's face timers. A special face counts down first and, once it expires,
        /// the blink timer runs unless the caution face is on.
        /// </summary>
        public void BlinkPlayerUpdate(float timeElapsed, bool forceAudio)
        {
            for (int n = 0; n < mNumPlayers; n++)
            {
                if (mPlayerFaceLeft[n] > 0)
                {
                    mPlayerFaceLeft[n] = mPlayerFaceLeft[n] - timeElapsed;
                    if (mPlayerFaceLeft[n] <= 0)
                    {
                        mPlayerFaceID[n] = 0;
                    }
                }
                else
                {

                    if (mPlayerFaceCaution[n] == false)
                    {
                        mPlayerBlinkLeft[n] = mPlayerBlinkLeft[n] - timeElapsed;
                        if (mPlayerBlinkLeft[n] < 0)
                        {

                            // 30% of blinks get a quick second blink 0.2 seconds later, never two
                            // in a row.
                            if ((((float)mGenericRandom.NextDouble()) < 0.3f) && mPlayerDoubleBlinked[n] == false)
                            {
                                mPlayerBlinkLeft[n] = 0.2f;
                                mPlayerDoubleBlinked[n] = true;
                            }
                            else
                            {
                               // Otherwise the next blink is 5 to 8 seconds away, added to the
                               // slightly negative leftover: -0.01 with a random 0.5 gives 6.49.
                               mPlayerBlinkLeft[n] = mPlayerBlinkLeft[n] + 5.0f + ((float)mGenericRandom.NextDouble())*3.0f;
                               mPlayerDoubleBlinked[n] = false;
                            }
                            // Each blink shows face 1 for 0.1 seconds.
                            mPlayerFaceID[n] = 1;
                            mPlayerFaceLeft[n] = 0.1f;

                            // With forceAudio the blink sound goes through world select; in play
                            // it is panned from the ball, and only while the ball's animation
                            // transition is active and it is not facing well away from the camera
                            // (dot above -0.5), or is burning.
                            if (forceAudio == true)
                            {
                                mWorldSelect.PlaySound(AudioManager.SoundName.Blink);
                            }
                            else
                            {

                                if ((mMainGameBoard != null) &&
                                    (mGameBoards[n] != null))
                                {
                                    Ball ball = mGameBoards[n].GetBallAtIndex(n);
                                    Vector3 up = ball.GetUpCameraVector();
                                    Vector3 face = ball.mFaceDirection;

                                    if (ball != null && ball.mBallAnimTransition > 0.0f)
                                    {
                                        if (Vector3.Dot(up, face) > -0.5f || ball.mBurnValue > 0.0f)
                                        {
                                            ball.PlaySoundPanned(AudioManager.SoundName.Blink);
                                        }
                                    }
                                }
                                

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances one frame of game logic: animations, fades, dialogs, boards, particles,
        /// teleports, pause, level-end sequence, transitions and the state-specific work. A dialog
        /// or the pause key returns early and skips everything after it.
        /// </summary>
        protected void MainUpdate(float timeElapsed)
        {
            float fadeTime = 3.0f;
            // Moves 3 * time of the way to the system tint each frame: at 1/60 second, 5% of the
            // gap.
            mSpaceBoxColor = mSpaceBoxColor * (1.0f - timeElapsed * fadeTime) + mSpaceColorDefs[mSystemNo] * timeElapsed * fadeTime;

            switch (mPlayerAnimNo)
            {
                case 0:
                    // The animation is rebuilt only on a switch: the ear wiggle is posed at its
                    // first frame, while the jump loops and advances every frame.
                    if (mPrevPlayerAnimNo != mPlayerAnimNo)
                    {
                        mGenericPlayerAnim = mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimEarWiggle);
                        mArtManager.StartAnimation(mGenericPlayerAnim, "Take 001", false);
                        mArtManager.UpdateAnimation(0.0f, mGenericPlayerAnim);
                    }
                    mPrevPlayerAnimNo = mPlayerAnimNo;
                    break;
                case 1:
                    if (mPrevPlayerAnimNo != mPlayerAnimNo)
                    {
                        mGenericPlayerAnim = mArtManager.SetupAnimation(ArtManager.ModelName.CharacterAnimJump);
                        mArtManager.StartAnimation(mGenericPlayerAnim, "Take 001", true);
                    }
                    mArtManager.UpdateAnimation(timeElapsed, mGenericPlayerAnim);
                    mPrevPlayerAnimNo = mPlayerAnimNo;


                    break;

            }

            // Logic below uses at most 0.1 seconds per frame; the transition code clamps again to
            // 0.05.
            if (timeElapsed > 0.1f)
            {
                timeElapsed = 0.1f;
            }

            this.mTempBlendMap += timeElapsed * 6.0f;

            Profiler.StartMainSection(Profiler.MainGameSection.MiscUpdate);
            if (this.mFEFade < this.mFEFadeTarget)
            {
                mFEFade = Math.Min(mFEFade + timeElapsed, 1.0f);
            }
            else if (this.mFEFade > this.mFEFadeTarget)
            {
                mFEFade = Math.Max(mFEFade - timeElapsed, 0.0f);
            }

            // A player is in the parallel world only while in Game on a board flagged for it; the
            // transition moves at 2 per second, taking half a second either way.
            for (int n = 0; n < mNumPlayers; n++)
            {
                if (mGameBoards[n] != null &&
                    mGameBoards[n].mLevelInfo.mParallelUniverse == true &&
                    mGameState == GameState.Game)
                {
                    mInParallelWorld[n] = true;
                }
                else
                {
                    mInParallelWorld[n] = false;
                }

                if (mGameBoards[n] != null)
                {
                    mParallelWorldColorScale[n] = mGameBoards[n].mLevelInfo.mParallelWorldColorScale;
                }

                if (mInParallelWorld[n] == true)
                {
                    mParallelWorldTransition[n] = Math.Min(mParallelWorldTransition[n] + timeElapsed * 2.0f, 1.0f);
                }
                else
                {
                    mParallelWorldTransition[n] = Math.Max(mParallelWorldTransition[n] - timeElapsed * 2.0f, 0.0f);
                }
            }

            if (mNumPlayersCam > 1)
            {
                mMultiplayerFade = Math.Min(1.0f, mMultiplayerFade + timeElapsed * 0.66f);
            }
            else
            {
                mMultiplayerFade = Math.Max(0.0f, mMultiplayerFade - timeElapsed * 0.66f);
            }

            this.mRender.mElectricMovement += timeElapsed * 0.15f;
            //update dialogue
            mAudioManager.SetDialogOn(false);

            if (this.UpdateDialogues(timeElapsed) == true)
            {
                mAudioManager.SetDialogOn(true);
                Profiler.EndMainSection();
                // With a dialog up, motion blur and vibration are turned off for every player
                // before leaving.
                for (int n = 0; n < mNumPlayers; n++)
                {
                    mMotionBlurTarget[n] = 0.0f;
                    GamePad.SetVibration((PlayerIndex)n, 0.0f, 0.0f);
                }
                return;
            }

            if (mMainGameBoard != null && mGameState!=GameState.Editor)
            {
                Profiler.StartMainSection(Profiler.MainGameSection.PhantomUpdate);
                // Critters are recounted over the main board and each moon while they
                // phantom-update.
                this.mNumCritters = 0;
                mMainGameBoard.PhantomUpdate(timeElapsed);
                mNumCritters += mMainGameBoard.GetNumCritters();

                for (int n = 0; n < mNumMoons; n++)
                {
                    mMoonGameBoards[n].PhantomUpdate(timeElapsed);
                    this.mNumCritters += mMoonGameBoards[n].GetNumCritters();
                }
                Profiler.EndMainSection();
            }

            Profiler.StartMainSection(Profiler.MainGameSection.Particles);
            mParticleManager.Update(timeElapsed);

            Profiler.StartMainSection(Profiler.MainGameSection.MiscUpdate);

            this.mMoonDisplayHUD = Math.Max(0.0f, this.mMoonDisplayHUD - timeElapsed * 0.5f);

            for (int n = 0; n < mNumPlayers; n++)
            {
                mMotionBlurTarget[n] = 0.0f;

                TimeValueInterpolation(ref mPlayerLightShine[n], (this.mBoostParticles[n] == true) ? 3.0f : 0.0f, timeElapsed * 3.0f, timeElapsed * 3.0f);

                // While teleporting: vibration off, level music stopped, moon ambience on, and
                // progress advanced by 0.175 per second.
                if (mTeleportTransition[n] == true)
                {
                    GamePad.SetVibration((PlayerIndex)n, 0.0f, 0.0f);

                    if (mBackgroundMusic != null)
                    {
                        mAudioManager.Stop(mBackgroundMusic, false);
                        mBackgroundMusic = null;
                    }

                    mWorldSelect.MoonAmbienceEnable();

                    mTeleportTransitionValue[n] = Math.Min(mTeleportTransitionValue[n] + timeElapsed * 0.175f, 1.0f);

                    if (mTeleportTransitionValue[n] >= 0.5f)
                    {
                        if (mAudioStopped == false)
                        {
                            mAudioStopped = true;
                        }
                    }
                    else
                    {
                        mAudioStopped = false;
                    }

                    // Arrival refills hearts, moves the player to the target board, enables the
                    // ball and restarts the level timer from that board.
                    if (mTeleportTransitionValue[n] >= 1.0f)
                    {
                        mPlayerHearts[n] = 6 + (2 - (int)mDifficultyLevel) * 2;
                        mGameBoards[n] = mMainGameBoard;

                        if (mTeleportTransitionMoon[n] > 0)
                        {
                            mGameBoards[n] = mMoonGameBoards[mTeleportTransitionMoon[n] - 1];
                        }

                        mGameBoards[n].SetBallEnableState(n,true);
                        mTeleportTransition[n] = false;
                        mPlayerAnimNo = 0;

                        mTimeRemaining = CalculateTimeRemaining(mGameBoards[n].mTimeRemaining);

                        // Only player 0's arrival records the spawn, in the slot given by the
                        // target moon index.
                        if (n == 0)
                        {
                            mPlayerSpawnPosition[mTeleportTransitionMoon[n]] = mGameBoards[n].GetBallAtIndex(0).mPlayerPosition;
                            mPlayerSpawnRotation[mTeleportTransitionMoon[n]] = mGameBoards[n].GetBallAtIndex(0).mPlayerRotation;
                        }
                    }
                }
            }

            // Pause opens from pad one's Start or the Escape key, only in settled Game and never
            // over the end-level dialog; audio pauses and the rest of the frame is skipped.
            if (mGameState == GameState.Game && mGameState == mPrevGameState)
            {

                GamePadState pad = GamePad.GetState(PlayerIndex.One);
                if (pad.Buttons.Start == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape))
                {
                    if (mEndLevelDialog == null)
                    {
                        mAudioManager.PauseAll();

                        mPauseMenuDialog = new PauseMenuDialog(this);
                        mPauseMenuDialog.Setup(false, this);

                        Profiler.EndMainSection();

                        return;
                    }
                }
            }
            
            if (mForceExit == true)
            {
                // Exit is requested, but the rest of this update still runs.
                this.Exit();
            }

            if (mGameFinished == true && mGameState == GameState.Game)
            {
                // Crystal counts and totals are summed over the main board and moons for the
                // end-of-level stats.
                int[] numCrystalsCollectedPlayer = new int[kMaxPlayers];
                int numCrystalsCollected = mMainGameBoard.GetNumCrystalsCollected();
                int totalCrystals = mMainGameBoard.GetTotalCrystals();

                for (int n = 0; n < mNumPlayers; n++)
                {
                    numCrystalsCollectedPlayer[n] = mMainGameBoard.GetNumCrystalsCollectedPlayer(n);
                }

                for (int n = 1; n < mNumMoons; n++)
                {
                    numCrystalsCollected += mMoonGameBoards[n].GetNumCrystalsCollected();
                    totalCrystals += mMoonGameBoards[n].GetTotalCrystals();

                    for (int m = 0; m < mNumPlayers; m++)
                    {
                        numCrystalsCollectedPlayer[m] += mMoonGameBoards[n].GetNumCrystalsCollectedPlayer(m);
                    }
                }
                switch (mGameFinishedState)
                {
                    // After a one-second pause the level stats are computed: the time score and
                    // percentage of crystals per player, where 7 of 20 gives round(35.0) = 35.
                    case 0:
                        if (mGameFinishedTimer > 1.0f)
                        {
                            mStatTotalTimeScore = (int)(mTotalGameTime * 10) * 10;
                            mStatTotalTimeElapsed = (int)(mTotalTimeElapsed);
                            mStatGemCollectedP1 = (int)System.Math.Round(((100.0f * numCrystalsCollectedPlayer[0]) / totalCrystals));
                            mStatGemCollectedP2 = (int)System.Math.Round(((100.0f * numCrystalsCollectedPlayer[1]) / totalCrystals));

                            int numCritters = 0;
                            for (int n = 0; n < mNumPlayers; n++)
                            {
                                numCritters += mGameBoards[0].GetBallAtIndex(n).GetNumCritters();
                            }

                            // A level without a critter requirement ends with no bonus. Enough
                            // critters in a non-competitive game starts the bonus launch with the
                            // timer taken from moon 0; anything else ends with no bonus.
                            if (mGameBoards[0].mLevelInfo.mCrittersToFinish == 0)
                            {
                                mGameBoards[0].GetFirstBall().mState = Ball.BallState.EndBallLaunch_NoBonus;
                            }
                            else if (numCritters >= mGameBoards[0].mLevelInfo.mCrittersToFinish && mIsCompetitive==false)
                            {
                                mGameBoards[0].GetFirstBall().mState = Ball.BallState.EndBallLaunch_Bonus_Start;
                                mGameBoards[0].GetFirstBall().mTransitionValue = 0.0f;

                                mTimeRemaining = CalculateTimeRemaining(this.mMoonGameBoards[0].mTimeRemaining);

                            }
                            else
                            {
                                mGameBoards[0].GetFirstBall().mState = Ball.BallState.EndBallLaunch_NoBonus;
                            }

                            mGameFinishedState = 2;
                            this.mGameFinishedTimer = 0.0f;
                        }
                        else
                        {
                            mGameFinishedTimer += timeElapsed;
                        }
                        break;

                    case 2:
                        // During the bonus, collecting every crystal on moon 0 ends it one second
                        // later, and the timer reaching 0 ends it at once.
                        if (mNumMoons > 0)
                        {
                            if (mMoonGameBoards[0].GetNumCrystalsCollected() == mMoonGameBoards[0].GetTotalCrystals())
                            {
                                if (mGameFinishedTimer > 1.0f)
                                {
                                    mGameBoards[0].GetFirstBall().mState = Ball.BallState.EndBallLaunch_NoBonus;

                                }
                                else
                                {
                                    mGameFinishedTimer += timeElapsed;
                                }
                            }
                            if (mTimeRemaining == 0.0f)
                            {
                                mGameBoards[0].GetFirstBall().mState = Ball.BallState.EndBallLaunch_NoBonus;
                            }
                        }
                        break;

                    case 3:
                        //if this is finished...start sequence to launch into success dialog
                        if (this.mEndLevelDialog == null)
                        {
                            mGameBoards[0].GetFirstBall().mState = Ball.BallState.EndBallLaunch_NoBonus;
                        }
                        break;
                }
            }


            // Critter animations advance even in world select, since they run before the state
            // switch.
            mArtManager.UpdateAnimation(timeElapsed, mCritterAnimA);
            mArtManager.UpdateAnimation(timeElapsed, mCritterAnimB);
            mArtManager.UpdateAnimation(timeElapsed, mCritterAnimC);

            // Transition clock. On exit the player flies for about 2.9 seconds (0.35 per second)
            // and then mTranslation falls at 0.3 per second; entry and restart fall at 0.25 per
            // second. This only runs while mTranslation is above 0.
            if (this.mTranslation > 0.0f)
            {
                if (timeElapsed > 0.05f)
                {
                    timeElapsed = 0.05f;
                }

                if (mGameState == GameState.WorldSelectFromLevel)
                {
                    mLevelExitPlayerFly = Math.Min(1.0f, mLevelExitPlayerFly + timeElapsed * 0.35f);
                    if (mLevelExitPlayerFly >= 1.0f)
                    {
                        // speed warp to round out the exit flight
                        mAudioManager.SpeedWarpActive(AudioManager.SpeedWarpType.Planet_Exit, mTranslation);

                        mTranslation -= timeElapsed * 0.3f;
                        for (int n = 0; n < mNumPlayers; n++)
                        {
                            mBoostParticles[n] = false;
                        }
                   }
                }
                else
                {
                    mTranslation -= timeElapsed * 0.25f;
                }

                // mTranslation reaching 0 advances the state: exit goes to teardown, and fly-in
                // goes to Game with each initialised ball enabled in its Start state.
                if (mTranslation <= 0.0f)
                {
                    mTranslation = 0.0f;

                    switch (mGameState)
                    {
                        case GameState.WorldSelectFromLevel:
                            mGameState = GameState.WorldSelectFromLevelDone;
                            break;
                        case GameState.GamePreTransition:
                            mGameState = GameState.Game;

                            for (int n = 0; n < mNumPlayers; n++)
                            {
                                if (mGameBoards[n].mInitialized == true)
                                {

                                    mGameBoards[n].GetBallAtIndex(n).mEnabled = true;
                                    mGameBoards[n].GetBallAtIndex(n).mState = Ball.BallState.Start;
                                }
                            }

                            break;
                    }
                }
            }

            Profiler.EndMainSection();
            switch (mGameState)
            {
                case GameState.WorldSelect:
                    Profiler.StartMainSection(Profiler.MainGameSection.WorldSelect);
                    // While the final boss exists it takes over world select updates.
                    if (mFinalBoss != null)
                        UpdateFinalBoss(timeElapsed);
                    else
                        mWorldSelect.Update(timeElapsed, true);
                    Profiler.EndMainSection();
                    for (int n = 0; n < 5; n++)
                        mShakeValues[n] = 0.0f;
                    break;
                case GameState.WorldSelectFromLevel:
                    //update particles
                    this.DoPhantomUpdate(timeElapsed);

                    //turn off vibration
                    for (int n = 0; n < mNumPlayers; n++)
                    {

                        GamePad.SetVibration((PlayerIndex)n, 0.0f, 0.0f);
                    }
                    break;

                case GameState.Editor:
                    // Editor input is handled only while the window has focus.
                    if (this.IsActive == true)
                    {
                        mEditor.Update(timeElapsed);
                    }
                    break;

                case GameState.GamePreTransition:
                    // Fades the end-level overlay at one per second.
                    mEndLevelFade = Math.Max(0.0f, mEndLevelFade - timeElapsed);

                    DoPhantomUpdate(timeElapsed);

                    // Fires only while the tips panel is exactly at 1.
                    if (mFETipsShown == 1.0f)
                    {
                        mWorldSelect.PlaySound(AudioManager.SoundName.FlyOutGeneric);
                    }

                    // The landing sound plays once, in the last 0.8 seconds of the 4-second
                    // fly-in.
                    if (mPlayerStartFX == false && mTranslation < 0.2f)
                    {
                        mWorldSelect.PlaySound(AudioManager.SoundName.Planet_Landing);
                        mPlayerStartFX = true;
                    }

                    mFETipsShown = Math.Max(0.0f, mFETipsShown - timeElapsed * 1.0f);

                    for (int n = 0; n < mNumPlayers; n++)
                    {
                        if (mGameBoards[n].mInitialized == true)
                        {

                            // The player's drawn position during fly-in: race mode brings it in
                            // along its own direction from 3 times out, otherwise it drops from an
                            // offset of (0, 5, -2.5) scaled by the eased mTranslation.
                            float val1 = GetSmoothTransition(mTranslation);

                            if (mRaceMode)
                            {
                                mTeleportPlayerTransition[n] = mGameBoards[n].GetBallAtIndex(n).mPlayerPosition * (1.0f + val1 * 2.0f);
                            }
                            else
                            {
                                mTeleportPlayerTransition[n] = new Vector3(0.0f, 5.0f, -2.5f) * val1 + mGameBoards[n].GetBallAtIndex(n).mPlayerPosition;
                            }


                            mMotionBlurTarget[n] = 0.8f;
                            mGameBoards[n].GetBallAtIndex(n).mEnabled = false;


                        }
                    }
                    break;

                case GameState.GameRestartTransition:
                    // The spin radius grows by time * p^2 * 30, which adds up to about 10 over the
                    // one-second restart; then the fly-in starts again and rebuilds the boards.
                    this.mPostTranslation += timeElapsed;
                    this.mSpinRadius += timeElapsed * this.mPostTranslation * this.mPostTranslation * 30.0f;

                    if (this.mPostTranslation >= 1.0f)
                    {
                        mGameState = GameState.GamePreTransition;
                    }
                    DoPhantomUpdate(timeElapsed);
                    break;

                case GameState.Game:
                    mEndLevelFade = Math.Max(0.0f, mEndLevelFade - timeElapsed);

                    float pushPower = 1.5f;
                    float pushPowerCurve = 1.2f;
                    float pushPowerMult = 2.0f;

                    // Timers stop while the first ball is paused or the debug flag is set.
                    if (mGameBoards[0].GetFirstBall().IsPaused() == false && !mDebugDisableTimer)
                    {
                        mTimeRemaining = Math.Max(mTimeRemaining - timeElapsed, 0.0f);
                        mTotalGameTime = Math.Max(mTotalGameTime - timeElapsed, 0.0f);
                        mTotalTimeElapsed += timeElapsed;

                        for (int n = 0; n < mNumPlayers; n++)
                        {
                            mParallelTimeRemaining[n] = Math.Max(mParallelTimeRemaining[n] - timeElapsed, 0.0f);
                        }
                    }

                    float[] triggerMod = new float[kMaxPlayers];
                    bool playerFinished = true;

                    bool allPlayersAtMoon = true;

                    for (int n = 0; n < mNumPlayers; n++)
                    {
                        // Players 0 to 3 map to the pads with the same index.
                        PlayerIndex playerIdx = (PlayerIndex)0;

                        switch (n)
                        {
                            case 1:
                                playerIdx = (PlayerIndex)1;
                                break;
                            case 2:
                                playerIdx = (PlayerIndex)2;
                                break;
                            case 3:
                                playerIdx = (PlayerIndex)3;
                                break;
                        }
                        // True only when every player is on moon slot 1.
                        if (mGameBoards[n] != mMoonGameBoards[1])
                        {
                            allPlayersAtMoon = false;
                        }

                        float triggerVal = 0.0f;
                        GamePadState gpState = GamePad.GetState(playerIdx);
                        GamePadTriggers trigger = gpState.Triggers;

                        float triggerT = trigger.Left;
                        float triggerP = GamePad.GetState(playerIdx).Triggers.Right;
                       
                        triggerP = Math.Max(triggerP, -Math.Min(triggerVal, 0.0f));
                        triggerT = Math.Max(triggerT, Math.Max(triggerVal, 0.0f));

                        // Each trigger is scaled as (2 * value)^1.2 * 1.5 * time, and the left
                        // result is subtracted from the right before halving and negating. A full
                        // right trigger at 1/60 second gives 2^1.2 * 1.5 / 60 = 0.0574, then
                        // -0.0287.
                        triggerMod[n] = (float)(Math.Pow(triggerP * pushPowerMult, pushPowerCurve)) * pushPower * timeElapsed;
                        triggerMod[n] -= (float)(Math.Pow(triggerT * pushPowerMult, pushPowerCurve)) * pushPower * timeElapsed;
                        triggerMod[n] *= -0.5f;

                        // A player out of hearts, anywhere but moon 0, loses the no-lives-lost
                        // bonus and begins to fade out.
                        if (mPlayerHearts[n] == 0 && mGameBoards[n] != mMoonGameBoards[0])
                        {
                            GamePad.SetVibration((PlayerIndex)n, 0.0f, 0.0f);
                            mStatNoLivesLostBonus = false;

                            // Lives drop only while the fade is still exactly 0, so each death
                            // costs one life.
                            if (mNumPlayerLives[n] > 0 && mPlayerFade[n] == 0.0f)
                            {
                                mNumPlayerLives[n]--;
                            }

                            // A lone player with no lives left ends the level with Game Over.
                            if (mNumPlayerLives[n] == 0 && mNumPlayers == 1)
                            {
                                mGameState = GameState.WorldSelectFromLevel;
                                this.mGameOver = true;
                            }
                            else
                            {
                                mPlayerFade[n] = Math.Min(1.0f, mPlayerFade[n] + timeElapsed);
                                mPlayerLivesDisplay[n] = 2;
                                // The respawn runs on the frame the fade, capped by Math.Min,
                                // reaches exactly 1.
                                if (mPlayerFade[n] == 1.0f)
                                {
                                    // A single player restarts the whole level in place: music and
                                    // boards are rebuilt, lost combo score is moved out, and each
                                    // board's ball is put back at its recorded spawn unless that
                                    // board has a checkpoint.
                                    if (mNumPlayers == 1)
                                    {
                                        mGameBoards[0] = mMainGameBoard;

                                        mAccumulatedScoreReduction = mAccumulatedScore;
                                        mAccumulatedScore = 0;

                                        mGameBoards[n].GetBallAtIndex(n).SetBallAudioAndRumbleSpeed(0.0f);
                                        mParticleManager.ResetParticles();
                                        mAudioManager.StopAll();

                                        mMainGameBoard.SetupBoard(this, mLevelNo, 1);
                                        mMainGameBoard.SetupMusic();
                                        mMainGameBoard.mCurrentZoomCameraType = GameBoard.CameraZoomTypes.None;

                                        if (mNumMoons > 1 && mMoonGameBoards[1].mLevelInfo.mInverted == true)
                                        {
                                            mGameBoards[0].GetBallAtIndex(n).mEnabled = false;
                                            mGameBoards[0] = mMainGameBoard;
                                            mGameBoards[0].GetBallAtIndex(n).mEnabled = true;
                                        }

                                        if (mGameBoards[0] == mMainGameBoard)
                                        {
                                            mMainGameBoard.SetBallEnableState(0, true);
                                        }
                                        else
                                        {
                                            mMainGameBoard.SetBallEnableState(0, false);
                                        }

                                        if (mCheckPoints[0] == null)
                                        {
                                            mMainGameBoard.GetBallAtIndex(0).mPlayerPosition = mPlayerSpawnPosition[0];
                                            mMainGameBoard.GetBallAtIndex(0).mPlayerRotation = mPlayerSpawnRotation[0];
                                        }


                                        for (int m = 0; m < mNumMoons; m++)
                                        {
                                            mMoonGameBoards[m].SetupBoard(this, mLevelNo + ((m+1) * 100), 1);

                                            if (mGameBoards[0] == mMoonGameBoards[m])
                                            {
                                                mMoonGameBoards[m].SetBallEnableState(0, true);
                                            }
                                            else
                                            {
                                                mMoonGameBoards[m].SetBallEnableState(0, false);
                                            }

                                            if (mCheckPoints[m + 1] == null)
                                            {
                                                mMoonGameBoards[m].GetBallAtIndex(0).mPlayerPosition = mPlayerSpawnPosition[m + 1];
                                                mMoonGameBoards[m].GetBallAtIndex(0).mPlayerRotation = mPlayerSpawnRotation[m + 1];
                                            }
                                        }

                                        // Hearts, combo and the level timer are refilled after the
                                        // rebuild.
                                        mPlayerHearts[n] = 6 + ((2 - (int)mDifficultyLevel)) * 2;
                                        mComboValue = 0;
                                        mComboMultiplier = 1.0f;

                                        mTimeRemaining = CalculateTimeRemaining(mGameBoards[0].mTimeRemaining);

                                        mGameBoards[n].SetCheckpointCamera(n);
                                    }
                                    else
                                    {
                                        // In multiplayer only that player returns, to the main
                                        // board's first checkpoint, moved along its rotation by
                                        // ball radius * (n - 0.5) * 2: player 0 one radius one
                                        // way, player 1 one radius the other.
                                        mGameBoards[n] = mMainGameBoard;
                                        if (mNumMoons > 1 && mMoonGameBoards[1].mLevelInfo.mInverted == true)
                                        {
                                            mGameBoards[n].GetBallAtIndex(n).mEnabled = false;
                                            mGameBoards[n] = mMainGameBoard;
                                            mGameBoards[n].GetBallAtIndex(n).mEnabled = true;
                                        }
                                        mGameBoards[n].GetBallAtIndex(n).mPlayerPosition =
                                            mGameBoards[n].GetCheckpointPosition(0);

                                        mGameBoards[n].GetBallAtIndex(n).mPlayerRotation =
                                            mGameBoards[n].GetCheckpointRotation(0, out mGameBoards[n].GetBallAtIndex(n).mBallRotate);
                                        mGameBoards[n].GetBallAtIndex(n).mPlayerPosition +=
                                            mGameBoards[n].GetBallAtIndex(n).mPlayerRotation * mGameBoards[n].mBallRadius * (n - 0.5f) * 2.0f;

                                        mGameBoards[n].GetBallAtIndex(n).mCameraRotate = mGameBoards[n].GetBallAtIndex(n).mBallRotate;

                                        mGameBoards[n].GetBallAtIndex(n).mState = Ball.BallState.Normal;

                                        mGameBoards[n].GetBallAtIndex(n).mBallZ = 0.0f;
                                        mGameBoards[n].GetBallAtIndex(n).mFloorPosition = 0.0f;
                                        mGameBoards[n].GetBallAtIndex(n).mFloorHeightMapPosition = 0.0f;
                                        mGameBoards[n].GetBallAtIndex(n).mReturnAreaPosition =
                                            mGameBoards[n].GetBallAtIndex(n).mPlayerPosition;
                                        // The ball's state, height, velocity and camera flags are
                                        // reset so it resumes in normal play.
                                        mGameBoards[n].GetBallAtIndex(n).mPlayerHurt = 1.5f;
                                        mGameBoards[n].GetBallAtIndex(n).mBallVX = 0.0f;
                                        mGameBoards[n].GetBallAtIndex(n).mBallVY = 0.0f;
                                        mGameBoards[n].SetCheckpointCamera(n);
                                        mGameBoards[n].mCameraBound[n] = false;
                                        mGameBoards[n].mCameraRotation[n] = false;

                                        mGameBoards[n].mCameraBlend[n] = 0.0f;

                                        mPlayerHearts[n] = 6 + ((2 - (int)mDifficultyLevel)) * 2;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A player with hearts left fades back in at one per second.
                            mPlayerFade[n] = Math.Max(0.0f, mPlayerFade[n] - timeElapsed);
                        }


                        // playerFinished ends up true only while every player's ball is enabled,
                        // in Normal state and not in an NIS sequence.
                        if (mGameBoards[n].GetBallAtIndex(n).mEnabled == false ||
                            mGameBoards[n].GetBallAtIndex(n).mState != Ball.BallState.Normal ||
                            mGameBoards[n].mNISPieceSequence == true)
                        {
                            playerFinished = false;
                        }
                    }

                    // Score pop: grows to the target at 10 per second, then the target is zeroed
                    // and the scale shrinks back at 5 per second.
                    if (mScoreScaleTarget > 0.0f)
                    {
                        mScoreScale = Math.Min(mScoreScaleTarget, mScoreScale + timeElapsed * 10.0f);
                        if (mScoreScale >= mScoreScaleTarget)
                        {
                            mScoreScaleTarget = 0.0f;
                        }
                    }
                    else if (mScoreScale > mScoreScaleTarget)
                    {
                        mScoreScale = Math.Max(mScoreScaleTarget, mScoreScale - timeElapsed * 5.0f);
                    }

                    this.BlinkPlayerUpdate(timeElapsed, false);

                    // Combo timing and HUD slides run only while everyone is in normal play, not
                    // all at moon slot 1, and no character dialog is open.
                    if ((playerFinished == true) && (allPlayersAtMoon == false) && (mGameBoards[0].mCharacterDialog == null))
                    {
                        mComboTimer = Math.Max(0.0f, mComboTimer - timeElapsed);
                        // A combo of 5 or more plays the failure sound when it lapses; any lapse
                        // moves the score out and resets the multiplier.
                        if (mComboTimer == 0.0f && mComboValue > 0)
                        {
                            if (mComboValue >= 5)
                            {
                                mGameBoards[0].GetBallAtIndex(0).PlaySound(AudioManager.SoundName.Combo_Failed);
                            }
                            mAccumulatedScoreReduction = mAccumulatedScore;
                            mAccumulatedScore = 0;
                            
                            mComboValue = 0;
                            mComboMultiplier = 1.0f;
                        }
                        if (mComboValue >= 1)
                        {
                            mComboSlideValue = Math.Min(1.0f, mComboSlideValue + timeElapsed * 3.0f);
                        }
                        else
                        {
                            mComboSlideValue = Math.Max(0.0f, mComboSlideValue - timeElapsed * 3.0f);
                        }
                        if (mComboValue >= 5)
                        {
                            mComboMeterValue = Math.Min(1.0f, mComboMeterValue + timeElapsed * 3.0f);
                        }
                        else
                        {
                            mComboMeterValue = Math.Max(0.0f, mComboMeterValue - timeElapsed * 3.0f);
                        }

                        if (mCritterShowTimer > 0.0f)
                        {
                            mCritterSlideValue = Math.Min(1.0f, mCritterSlideValue + timeElapsed * 3.0f);
                        }
                        else
                        {
                            mCritterSlideValue = Math.Max(0.0f, mCritterSlideValue - timeElapsed * 3.0f);
                        }

                        mCritterShowTimer = Math.Max(0.0f, mCritterShowTimer - timeElapsed);

                    }
                    else
                    {
                        mComboMeterValue = Math.Max(0.0f, mComboMeterValue - timeElapsed * 3.0f);
                    }

                    Profiler.StartMainSection(Profiler.MainGameSection.MainUpdate);
                    // Boards update here, but ball movement waits for Draw, which uses the pending
                    // flag and this frame's time.
                    mMainGameBoard.Update(timeElapsed);

                    for (int n = 0; n < mNumMoons; n++)
                    {
                        mMoonGameBoards[n].Update(timeElapsed);
                    }

                    mUpdatePlayerPending = true;
                    mUpdatePlayerPendingTime = timeElapsed;

                    Profiler.EndMainSection();

                    this.DoPhantomUpdate(timeElapsed);

                    break;
            }

            Profiler.EndMainSection();
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Cosine ease (1 - cos(pi * x)) / 2: 0 gives 0, 0.25 gives about 0.146, 0.5 gives 0.5 and
        /// 1 gives 1. It repeats outside 0 to 1, so 2 gives 0 again.
        /// </summary>
        public float GetSmoothTransition(float transition)
        {
            return (1.0f - (float)Math.Cos(transition * Math.PI)) * 0.5f;
        }

        /// <summary>
        /// Steps value toward the target without passing it, using separate step sizes for rising
        /// and falling.
        /// </summary>
        public void TimeValueInterpolation(ref float value, float valueTarget, float timeStepAdd, float timeStepSub)
        {
            if (valueTarget > value)
            {
                value = Math.Min(valueTarget, value + timeStepAdd);
            }
            else if (valueTarget < value)
            {
                value = Math.Max(valueTarget, value - timeStepSub);
            }
        }

        //called on level editor update only
        public void GetMouse3DCoords(ref float x, ref float y)
        {
            // Maps mouse pixels to editor units: the centre (640, 360) gives 0, 0, with 32 pixels
            // per unit across and 36 per unit down and y pointing up, so (960, 180) gives (10, 5).
            x = (Microsoft.Xna.Framework.Input.Mouse.GetState().X-640) * 1.0f / 32.0f;
            y = -(float)(Microsoft.Xna.Framework.Input.Mouse.GetState().Y - 360) / 36.0f;
        }


        /// <summary>
        /// Draws the player model with the caller's world matrix, oriented first by the ball's
        /// facing and radial up. In fly-in this only happens in race mode. Player 0 uses the
        /// ear-wiggle model and others the idle ear model, both driven by mGenericPlayerAnim.
        /// </summary>
        private void CharacterDraw(Matrix world, int playerIdx)
        {
            if (mGameBoards[playerIdx] != null && mGameState != GameState.GamePreTransition)
            {
                Ball ball = mGameBoards[playerIdx].GetBallAtIndex(playerIdx);

                world = Matrix.CreateWorld(new Vector3(0.0f, 0.0f, 0.0f), ball.mFaceDirection,
                    ball.mPlayerPosition) * world;
            }

            if (mGameState == GameState.GamePreTransition && mRaceMode == true)
            {
                Ball ball = mGameBoards[playerIdx].GetBallAtIndex(playerIdx);

                world = Matrix.CreateWorld(new Vector3(0.0f, 0.0f, 0.0f), ball.mFaceDirection,
                    ball.mPlayerPosition) * world;
            }

            mArtManager.SetWorld(world);

            if (playerIdx == 0)
            {
                mArtManager.DrawCharacter(ArtManager.ModelName.CharacterAnimEarWiggle, false, false, 
                    mGenericPlayerAnim, 0.0f);
            }
            else
            {
                mArtManager.DrawCharacter(ArtManager.ModelName.CharacterAnimIdleEarRotation, false, false, 
                    mGenericPlayerAnim, 0.0f);
            }
        }

        float mTempBlendMap = 0.0f;

        bool mGuideVisible = false;

        /// <summary>
        /// Draws the player mid-teleport. Once it has moved more than 0.01 from the stored
        /// position, the up axis follows the movement direction slerped toward the target's inward
        /// direction; from progress 0.6 it swings to the target's outward direction within 0.15 of
        /// progress. The forward axis is rebuilt from the up axis with two cross products.
        /// </summary>
        private void CharacterDrawTransition(Vector3 pos, Matrix world, int playerIdx, GameBoard board, float transition)
        {
            float moveLimit = 0.01f;

            if (mTeleportPrevPlayerPos[playerIdx] == Vector3.Zero)
            {
                mTeleportPlayerUpFace[playerIdx] = mGameBoards[playerIdx].GetBallAtIndex(playerIdx).mPlayerPosition;
                mTeleportPlayerRotDir[playerIdx] = mGameBoards[playerIdx].GetBallAtIndex(playerIdx).mFaceDirection;
                mTeleportPrevPlayerPos[playerIdx] = pos;
            }
            else
            {
                if ((mTeleportPrevPlayerPos[playerIdx] - pos).LengthSquared() > (moveLimit * moveLimit))
                {
                    mTeleportPlayerUpFace[playerIdx] = pos - mTeleportPrevPlayerPos[playerIdx];
                    mTeleportPlayerUpFace[playerIdx].Normalize();

                    float percent = 1.0f;

                    mTeleportPlayerUpFace[playerIdx] = WorldSelect.Slerp(mTeleportPlayerUpFace[playerIdx],
                        -board.GetBallAtIndex(playerIdx).mPlayerPosition, transition);
                    mTeleportPlayerUpFace[playerIdx].Normalize();
                    if (transition >= 0.6f)
                    {
                        // At progress 0.675 the swing is (0.675 - 0.6) / 0.15 = 0.5 done; it
                        // completes at 0.75.
                        percent = Math.Min(1.0f, ((transition - 0.6f) / 0.15f));
                        mTeleportPlayerUpFace[playerIdx] = WorldSelect.Slerp(mTeleportPlayerUpFace[playerIdx],
                            board.GetBallAtIndex(playerIdx).mPlayerPosition, percent);
                        mTeleportPlayerUpFace[playerIdx].Normalize();
                    }
                    mTeleportPlayerRotDir[playerIdx] = Vector3.Cross(mTeleportPlayerRotDir[playerIdx],
                        mTeleportPlayerUpFace[playerIdx]);
                    
                    mTeleportPlayerRotDir[playerIdx] = Vector3.Cross(mTeleportPlayerUpFace[playerIdx],
                            mTeleportPlayerRotDir[playerIdx]);
                }
            }

            if (mGameBoards[playerIdx] != null && mGameState != GameState.GamePreTransition)
            {
                world = Matrix.CreateWorld(new Vector3(0.0f, 0.0f, 0.0f), mTeleportPlayerRotDir[playerIdx],
                    mTeleportPlayerUpFace[playerIdx]) * world;
            }

            mArtManager.SetWorld(world);

            if(playerIdx == 0)
            {
                mArtManager.DrawCharacter(ArtManager.ModelName.CharacterAnimEarWiggle, false, false, 
                    mGenericPlayerAnim, 0.0f);
            }
            else
            {
                mArtManager.DrawCharacter(ArtManager.ModelName.CharacterAnimIdleEarRotation, false, false, 
                    mGenericPlayerAnim, 0.0f);
            }
        }

        /// <summary>
        /// Queues the level scene for one view: tinted sky box, editor grid, player models, and the
        /// main and moon boards, then particles. The players themselves are drawn later by Draw
        /// through mDrawPlayerPending.
        /// </summary>
        private void DrawGame(int playerIndex, float time)
        {
            Profiler.StartMainSection(Profiler.MainGameSection.DrawGame);
            mRender.mCameraView = true;

            // Outside the transition states both transition clocks are zeroed. World select never
            // reaches here, which is why the final boss banner can use mTranslation as a timer.
            if ((mGameState != GameState.GameRestartTransition) && (mGameState != GameState.GamePreTransition)
                && (mGameState != GameState.WorldSelectFromLevel))
            {
                this.mPostTranslation = 0.0f;
                this.mTranslation = 0.0f;
            }

            mArtManager.SetWorld(Matrix.Identity);

            mArtManager.SetWorld(Matrix.Identity);
            mArtManager.SetColor(mSpaceBoxColor);
            mArtManager.DrawSkyObject(ArtManager.ModelName.SpaceBox,0.0f);
            mArtManager.SetColor(Vector3.One);

            switch (mGameState)
            {
                case GameState.Editor:
                    mEditor.DrawGrid(mRender);
                    break;
            }

            for (int n = 0; n < mNumPlayers; n++)
            {
                // Light positions sit 0.02 above the board surface at the player.
                mLightPlayerPosition[n] = mGameBoards[n].GetBallAtIndex(n).mPlayerPosition *
                    (mGameBoards[n].mScale + 0.02f) + mGameBoards[n].mCenterPos;
            }

            // During a non-competitive fly-in the player is drawn at 0.02 scale at its flight
            // position, and the rocket trail starts once, on the first frame.
            if (mGameState == GameState.GamePreTransition && mIsCompetitive == false && this.mMainGameBoard != null)
            {
                for (int n = 0; n < mNumPlayers; n++)
                {
                    mLightPlayerPosition[n] = mTeleportPlayerTransition[n] * (mMainGameBoard.mScale + 0.02f);

                    Matrix world = Matrix.CreateScale(0.02f) *
                        Matrix.CreateTranslation(mTeleportPlayerTransition[n] * (mMainGameBoard.mScale + 0.02f));

                    CharacterDraw(world, n);

                    if (!mBoostParticles[n])
                    {
                        mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PlayerRocket,
                            mBoostPlayerPosition[n],
                            mMainGameBoard.GetBallAtIndex(n).mPlayerRotation,
                            0.02f, Vector3.Zero, 1.0f, n, this, -1);
                    }
                    mBoostParticles[n] = true;
                    mBoostPlayerPosition[n] = mTeleportPlayerTransition[n] * (mMainGameBoard.mScale + 0.02f);
                    mBoostPlayerHeight[n] = mBoostPlayerPosition[n];
                    mBoostPlayerHeight[n].Normalize();
                    mBallPosition[n] = mBoostPlayerPosition[n];
                    mBoostDirection[n] = mMainGameBoard.GetBallAtIndex(n).mPlayerRotation;
                }
            }
            else
            {

                if (mGameState == GameState.Game)
                {
                for (int n = 0; n < mNumPlayers; n++)
                {
                    if (mTeleportTransition[n] == true)
                    {
                        Vector3 v1 = mGameBoards[n].GetBallAtIndex(n).mPlayerPosition;
                        float f1 = mGameBoards[n].GetBallAtIndex(n).mFloorPosition;

                        GameBoard board2 = mMainGameBoard;

                        if (mTeleportTransitionMoon[n] > 0)
                        {
                            board2 = mMoonGameBoards[mTeleportTransitionMoon[n] - 1];
                        }

                        if (board2 != null)
                        {
                            Vector3 v2 = board2.GetBallAtIndex(n).mPlayerPosition;
                            float f2 = board2.GetBallAtIndex(n).mFloorPosition;

                            // Teleport flight path: offset = ease(clamp(1.4 * r - 0.2)), which
                            // stays 0 until r = 1/7 and reaches 1 at 6/7; r = 0.5 gives 0.5.
                            float r = mTeleportTransitionValue[n];

                            float offset = GetSmoothTransition(Math.Min(1.0f, Math.Max(0.0f, r * 1.4f - 0.2f)));

                            mBoostPlayerHeight[n] = v1 * (1.0f - offset) + v2 * offset;

                            v1 = v1 * (mGameBoards[n].mScale + 0.02f + f1) + mGameBoards[n].mCenterPos;
                            v2 = v2 * (board2.mScale + 0.02f + f2) + board2.mCenterPos;

                            Vector3 v3 = v1 * (1 - offset) + v2 * offset;

                            // The hop arcs outward from the source board and peaks at r = 0.25,
                            // then from the target board and peaks at r = 0.75, by a quarter of
                            // the player's radial position.
                            if (r < 0.5f)
                            {
                                float transitionValue3 = GetSmoothTransition(1.0f - Math.Abs(1.0f - r * 4.0f));
                                v3 += mGameBoards[n].GetBallAtIndex(n).mPlayerPosition * transitionValue3 * 0.25f;
                            }
                            else
                            {
                                float transitionValue3 = GetSmoothTransition(1.0f - Math.Abs(1.0f - (r - 0.5f) * 4.0f));
                                v3 += board2.GetBallAtIndex(n).mPlayerPosition * transitionValue3 * 0.25f;
                            }

                            mBoostPlayerPosition[n] = v3 - board2.mCenterPos;
                            mLightPlayerPosition[n] = v3;
                            mBallPosition[n] = v3;

                            Matrix world = Matrix.CreateScale(0.02f) * Matrix.CreateTranslation(v3);
                            CharacterDrawTransition(v3, world, n, board2,r);

                            // The blast-off effects run once per teleport, on the first frame.
                            if (!mBoostParticles[n])
                            {
                                mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.PlayerRocket,
                                    mBoostPlayerPosition[n] - board2.mCenterPos,
                                    mBoostDirection[n],
                                    0.02f, board2.mCenterPos, 1.0f, n, this, -1);

                                mParticleManager.CreateParticleSystem(ParticleSystem.ParticleTypes.Explosion,
                                mBallPosition[n],
                                mBoostDirection[n],
                                0.02f, mGameBoards[n].mCenterPos, 1.0f, n, this, -1);

                                LightManager.mBombPlayerLight[n] = 2.0f;
                                LightManager.mBombPlayerPos[n] = mBallPosition[n] * 1.05f;
                                mGameBoards[n].GetBallAtIndex(n).PlaySound(AudioManager.SoundName.Rocket_Blast_Off);
                            }

                            mBoostParticles[n] = true;
                            mBoostDirection[n] = board2.GetBallAtIndex(n).mPlayerRotation;
                        }
                    }
                    else
                    {
                        // Without a teleport, boost stays on only for a ball in Transport state.
                        if (mGameBoards[n].GetBallAtIndex(n).mState != Ball.BallState.Transport)
                        {
                            mBoostParticles[n] = false;
                        }
                        mBallPosition[n] = mGameBoards[n].GetBallAtIndex(n).GetCalculatedPositionWithZ();
                    }
                }
                }
                else if (mGameState == GameState.WorldSelectFromLevel)
                {
                    // The exit flight is drawn until 90% done, and not at all after Game Over.
                    if (mLevelExitPlayerFly < 0.9f && mGameOver == false)
                    {
                        for (int n = 0; n < mNumPlayers; n++)
                        {
                            // transitionTime is ease(fly / 2) * 2, so a fly of 0.5 gives
                            // ease(0.25) * 2 = 0.293. It lifts the player along its direction
                            // while transitionValue adds up to one unit of vertical rise toward
                            // its hemisphere.
                            float transitionTime = GetSmoothTransition(mLevelExitPlayerFly / 2.0f) * 2.0f;
                            float transitionValue = GetSmoothTransition(transitionTime);

                            mBoostPlayerPosition[n] = mGameBoards[n].GetBallAtIndex(n).mPlayerPosition *
                                (mGameBoards[n].GetBallAtIndex(n).mFloorPosition + mGameBoards[n].mScale + 0.02f +
                                transitionTime * 2.0f);

                            mBoostPlayerHeight[n] = mGameBoards[n].GetBallAtIndex(n).mPlayerPosition;

                            if (mGameBoards[n].GetBallAtIndex(n).mPlayerPosition.Y < 0.0f)
                            {
                                mBoostPlayerPosition[n] += new Vector3(0.0f, -transitionValue * 1.0f, 0.0f);
                            }
                            else
                            {
                                mBoostPlayerPosition[n] += new Vector3(0.0f, transitionValue * 1.0f, 0.0f);
                            }

                            mLightPlayerPosition[n] = mBoostPlayerPosition[n] + mGameBoards[n].mCenterPos;
                            mBoostParticles[n] = true;
                            Matrix world = Matrix.CreateScale(0.02f) *
                                Matrix.CreateTranslation(mBoostPlayerPosition[n] + mGameBoards[n].mCenterPos);

                            CharacterDraw(world, n);
                        }
                    }
                }
            }

            if (mMainGameBoard != null)
            {
                // The main board is drawn at its own scale, or at mEditorScale in the editor.
                float scale = mMainGameBoard.mScale;

                if (mGameState == GameState.Editor)
                {
                    scale = mEditorScale;
                }

                mArtManager.SetWorld(Matrix.CreateScale(scale));
                mArtManager.DrawLevel(graphics, playerIndex, mMainGameBoard.mLevelNo, mMainGameBoard, (mGameState == GameState.Editor));
                mMainGameBoard.Draw(playerIndex, mRender);
            }

            for (int n = 0; n < mNumMoons; n++)
            {
                // Moons are drawn at their own scale around their centres.
                mArtManager.SetWorld(Matrix.CreateScale(mMoonGameBoards[n].mScale) *
                    Matrix.CreateTranslation(mMoonGameBoards[n].mCenterPos));

                mArtManager.DrawLevel(graphics, playerIndex, mMoonGameBoards[n].mLevelNo, mMoonGameBoards[n], (mGameState == GameState.Editor));
                mMoonGameBoards[n].Draw(playerIndex,mRender);
            }
            // Player models are drawn by Draw after the ball updates.
            mDrawPlayerPending = true;

            mArtManager.SetWorld(Matrix.Identity);
            mRender.mCameraView = false;

            if (mMainGameBoard != null && mShadowMapDebugEnable==true)
            {
                mRender.ShadowMapDebugDraw();
            }

            Profiler.StartMainSection(Profiler.MainGameSection.DrawParticles);
            mParticleManager.Draw(mRender);
            Profiler.EndMainSection();
        }

        /// <summary>
        /// Queues the world or level scene plus the HUD, banners and dialogs for one frame. Draw
        /// calls it once per frame, either early or after MainUpdate, as decided by mDrawnFrame.
        /// </summary>
        private void ProcessDraw(float time)
        {
            mRender.mPlayerIdx = -1;
            mArtManager.SetAlpha(1.0f);

            mRender.mCameraView = true;
            switch (mGameState)
            {
                case GameState.WorldSelect:
                    Profiler.StartMainSection(Profiler.MainGameSection.DrawWorld);
                    this.mWorldSelect.Draw(mRender, mArtManager);
                    if (mFinalBoss != null)
                    {
                        // The stage is drawn in the world-select camera's space, under the front-end HUD.
                        mRender.mCameraView = true;
                        // The boss is drawn with camera 0's position, target and up.
                        mFinalBoss.Draw(CameraManager.GetCamera(0).CameraPosition, CameraManager.GetCamera(0).CameraTarget, CameraManager.GetCamera(0).CameraUp);
                        mRender.mCameraView = false;
                    }
                    Profiler.EndMainSection();
                    break;

                case GameState.Editor:
                case GameState.WorldSelectFromLevel:
                case GameState.GamePreTransition:
                case GameState.Game:
                case GameState.GameRestartTransition:
                case GameState.DbgPause:
                    DrawGame(0, time);
                    break;
            }

            Profiler.StartMainSection(Profiler.MainGameSection.DrawHUD);

            mParticleManager.Draw2D(mRender);

            if (mGameState == GameState.Game)
            {
                if (!mDisableHUDDebug)
                {
                    this.mGameBoards[0].DrawHUD(graphics);
                }
                // Bonus-moon banner during a teleport to moon 1. Visibility is a triangle over
                // progress 0.1 to 1 peaking at 0.55, doubled and capped: progress 0.3 gives 0.889,
                // byte 226, and the text sits 255 - 226 = 29 pixels lower than at full view.
                if (mTeleportTransition[0] && mTeleportTransitionMoon[0] == 1)
                {
                    Vector3 origin = new Vector3(0.0f, 0.1f, 0.0f);
                    Vector3 upVector = new Vector3(0.0f, 0.4f, 0.0f);
                    Vector3 rightVector = new Vector3(0.4f, 0.0f, 0.0f);

                    if (mTeleportTransitionValue[0] > 0.1f)
                    {
                        float vis = Math.Min(1.0f, (1.0f - Math.Abs((((mTeleportTransitionValue[0] - 0.1f) / 0.9f) - 0.5f) * 2.0f)) * 2.0f);
                        uint color1 = (uint)(vis * 255);
                        uint color = (color1 << 24) + (color1 << 16) + (color1 << 8) + (color1);

                        mRender.DrawTexture(mBonusStageTexture, origin - rightVector - upVector, origin - rightVector + upVector,
                                origin + rightVector - upVector, origin + rightVector + upVector, color);


                        mRender.DrawBEDialogTextureOverText(mDialogLarge, new Vector2(200.0f, 315 + (255-color1)),
                            -0.05f, -0.12f, 1.15f, 0.06f, 0.0f, 0.75f, 7.0f);
                        mRender.DrawHeadingString(Localization.GetString(Localization.CommonStrings.CollectAsManyGems), new Vector2(200.0f, 315 + (255 - color1)),
                            4292927712, 0.5f, 0.0f);

                    }
                    mMoonDisplayHUD = 1.0f;
                }

                // The lives banner shows for one player while the countdown is between 0 and 2 and
                // lives are not endless; a single life left gets its own message.
                if (mNumPlayers == 1 && mPlayerLivesDisplay[0] > 0.0f && mPlayerLivesDisplay[0] < 2.0f
                    && mNumPlayerLives[0] >= 0)
                {
                    float vel123 = (1.0f - GameMath.GetValueFromZeroToOneToZero(mPlayerLivesDisplay[0] / 2.0f, 0.15f)) * 3.0f;

                    float height = -0.87f - vel123 * 0.15f;
                    float xoff = 300;

                    float yoffText = 410 + (vel123 * 40);

                    mRender.DrawBEDialogTextureOverText(mDialogLarge, new Vector2(xoff, 200.0f),
                        0.05f, -0.2f+height, 1.0f, 0.04f+height, 0.0f, 0.75f, 3.0f);

                    if (mNumPlayerLives[0] == 1)
                    {
                        mRender.DrawHeadingString(Localization.GetString(Localization.CommonStrings.LastLife),
                            new Vector2(365.0f, yoffText), 4292927712, 1.0f, 0.0f);
                    }
                    else
                    {
                        mRender.DrawHeadingString(string.Format(Localization.GetString(Localization.CommonStrings.LivesLeft), mNumPlayerLives[0]),
                            new Vector2(365.0f, yoffText), 4292927712, 1.0f, 0.0f);
                    }
                }
                mPlayerLivesDisplay[0] -= time;
            }

            // For levels with a critter target, the requirement banner slides in during the
            // pre-game timer and, once that drops below 1 second, slides off the other way.
            if (mGameState == GameState.Game && mGameBoards[0] != null &&
                mGameBoards[0].mLevelInfo.mCrittersToFinish > 0 &&
                mGameBoards[0].mPreGameTimer > 0.0f)
            {
               
                float vel123 = GameMath.GetValueFromZeroToOneToZero(mGameBoards[0].mPreGameTimer / 2.0f, 0.25f);
                vel123 = 1.0f - this.GetSmoothTransition(vel123);
                float offVal = -vel123 * 650.0f;

                if (mGameBoards[0].mPreGameTimer < 1.0f)
                {
                    offVal = (vel123) * 1050.0f;
                }

                mRender.DrawBEDialogTextureOverText(mDialogLarge, new Vector2(275 + offVal, 300),
                    -0.1f, -0.25f, 0.9f, 0.05f, 0.0f, 0.75f, 3.0f);

                mRender.DrawHeadingString(string.Format(Localization.GetString(Localization.CommonStrings.ForBonusStage),
                    mGameBoards[0].mLevelInfo.mCrittersToFinish), new Vector2(275 + offVal, 300),
                    4293980400, 0.75f, 1.0f);
               
            }

            // During the Game Over exit the text offset is (mTranslation - fly) * 300: 300 at the
            // start, 0 once the fly ends (y = 225), then it goes negative as mTranslation falls,
            // moving the text down the screen.
            if (mGameState == GameState.WorldSelectFromLevel && mGameOver == true)
            {
                float vel123 = (1.0f - mLevelExitPlayerFly + mTranslation - 1.0f) * 300.0f;

                mRender.DrawHeadingString(Localization.GetString(Localization.CommonStrings.GameOver),
                 new Vector2(280, 225 - vel123), 4292927712, 1.0f, 1.0f);
            }

            if (mGameState == GameState.WorldSelect && this.mWorldSelect.mState == WorldSelect.State.FinalBossDefeated
                && mGameOver == true)
            {
                // The final boss banner uses mTranslation as its clock: y = 250 * t - 200, from
                // -200 at 0 to 550 at 3 seconds, after which mGameOver is cleared and the
                // Congratulations dialog can open.
                this.mTranslation += time;
                float vel123 = (mTranslation) * 250.0f - 200.0f;

                mRender.DrawHeadingString(Localization.GetString(Localization.CommonStrings.GameOver),
                 new Vector2(280, vel123), 4292927712, 1.0f, 1.0f);

                if (mTranslation > 3.0f)
                {
                    this.mGameOver = false;
                }
            }

            // The tips panel shows only when the level has a tips string; a value of 1 puts it in
            // place and 0 slides it 300 units off to the right. In world select its coordinates
            // are scaled by 16/9 * 10 and 10 for that screen's coordinate space.
            if (mFETipsShown > 0.0f && Localization.GetTipsString(mWorldSelect.mLevelNo)!="")
            {
                float translation = GetSmoothTransition(mFETipsShown)*300.0f;
                float ratio = 1.0f;
                float ratio2 = 1.0f;
                if (mGameState == GameState.WorldSelect)
                {
                    ratio = 16.0f / 9.0f * 10.0f;
                    ratio2 = 10.0f;
                }

                Vector3 origin = new Vector3((0.6f + (300.0f - translation) / 400.0f) * ratio, 0.35f * ratio2, 0.0f);
                Vector3 upVector = new Vector3(0.0f, 0.3f*ratio2, 0.0f);
                Vector3 rightVector = new Vector3(0.35f*ratio, 0.0f, 0.0f);
                mRender.DrawTexture(mDialog, origin - rightVector - upVector, origin - rightVector + upVector,
                            origin + rightVector - upVector, origin + rightVector + upVector, 0xFFFFFFFF);

                // Level 0 gets the Controls heading; other levels get Tips.
                if (mWorldSelect.mLevelNo == 0)
                {
                    mRender.DrawHeadingString(Localization.GetString(Localization.CommonStrings.Controls),
                        new Vector2(830 - translation, 100.0f), 4292927712, 0.6f, 0.25f);
                }
                else
                {
                    mRender.DrawHeadingString(Localization.GetString(Localization.CommonStrings.Tips),
                        new Vector2(830 - translation, 100.0f), 4292927712, 0.6f, 0.25f);
                }
                string str = Localization.GetTipsString(mWorldSelect.mLevelNo);

                mRender.DrawNormalString(str, 
                    new Vector2(830 - translation,
                        135), 4292927712, 0.5f, 0.25f);


                if (mFETipsShown >= 1.0f)
                {
                    mRender.DrawHeadingString(Localization.GetString(Localization.CommonStrings.Loading), new Vector2(550, 405), 
                        4292927712, 1.0f, 0.25f);
                }
            }

            if (mPauseMenuDialog != null)
            {
                mPauseMenuDialog.Draw(mRender);
            }

            if (mEndLevelDialog != null)
            {
                mEndLevelDialog.Draw(mRender);
            }

            if (mTutorialDialog != null)
            {
                mTutorialDialog.Draw(mRender);
            }

            if (mFinishedDialog != null)
            {
                mFinishedDialog.Draw(mRender);
            }

            if (mFinalBoss != null)
                mFinalBoss.DrawHUD();

            if (mCongratulationsDialog != null)
                mCongratulationsDialog.Draw(mRender);
            Profiler.EndMainSection();
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Drives the whole frame. Work done here runs once per drawn frame, however many times
            // the fixed-step loop runs Update.
            Profiler.mInDraw = true;

            // Frame time in seconds, unclamped.
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;
            mUnclampedTime = time;

            //jump straight into a level, skipping the logo and world select
            if (mLevelSkip > 0)
            {
                // Runs the logo sequence's loading and start-up in one blocking pass, then jumps
                // straight into level mLevelSkip - 1 and applies its setup.
                FEContentLoader();
                InitLoadArtContent();
                while (LoadNextArtContent())
                {
                }

                mParticleManager.Init(this, graphics.GraphicsDevice);
                RenderPieceSystem.Initialize(this);
                mRender.InitShadowMap(1, false);
                mWorldSelect.Setup(this, 0, true, false);
                mDefaultBlend = graphics.GraphicsDevice.BlendState;
                DeferredRender.Initialize(graphics.GraphicsDevice, graphics, this);
                SetupGenericAnimations();
                mLogoOn = false;

                NonThreadedUpdate(time);
                MainUpdate(time);
                mDrawnFrame = false;
                LogicUpdateCamera(time);

                mAudioManager.LoadContentBE();
                LoadTexturesBE(-1);

                mLevelNo = mLevelSkip - 1;
                mGameState = GameState.GamePreTransition;
                PerformStateTransitions();
                mLevelSkip = -1;
            }

            //logo screen while content loads
            if (mLogoOn)
            {
                // Each logo frame returns early after drawing, so no game logic runs until step 6
                // has set everything up.
                Color logoColor = Color.Black;

                switch (mLogoState)
                {
                    case 0:
                        // Step 0 sends the loader an empty request (-1), which it marks finished
                        // on its next poll.
                        mLoadFinished = false;
                        mStartLoading = true;
                        mLoadLevelNo = -1;
                        mLogoState = 1;
                        break;

                    case 1:
                        mLogoTimer = Math.Min(1.0f, mLogoTimer + time * 3.0f);
                        logoColor.R = (byte)(mLogoTimer * 255.0f);
                        logoColor.G = (byte)(mLogoTimer * 255.0f);
                        logoColor.B = (byte)(mLogoTimer * 255.0f);
                        if (mLogoTimer >= 1.0f)
                        {
                            mLogoState = 2;
                        }
                        break;

                    case 2:
                        logoColor = Color.White;
                        // Step 2 loads audio and counts the art steps; step 3 then runs one
                        // loading step per frame so the bar can redraw.
                        FEContentLoader();
                        InitLoadArtContent();
                        mLogoState = 3;
                        break;

                    case 3:
                        logoColor = Color.White;
                        if (LoadNextArtContent() == false)
                        {
                            mLogoState = 4;
                        }
                        break;

                    case 4:
                        logoColor = Color.White;
                        mLogoState = 5;
                        break;

                    case 5:
                        mLogoTimer = Math.Max(0.0f, mLogoTimer - time * 3.0f);
                        logoColor.R = (byte)(mLogoTimer * 255.0f);
                        logoColor.G = (byte)(mLogoTimer * 255.0f);
                        logoColor.B = (byte)(mLogoTimer * 255.0f);
                        if (mLogoTimer <= 0.0f)
                        {
                            mLogoState = 6;
                        }
                        break;

                    case 6:
                        // Step 6 builds the systems that need loaded content and runs one update
                        // so the first normal frame has valid cameras.
                        mParticleManager.Init(this, graphics.GraphicsDevice);
                        RenderPieceSystem.Initialize(this);
                        mRender.InitShadowMap(1, false);
                        mWorldSelect.Setup(this, 0, true, false);
                        mDefaultBlend = graphics.GraphicsDevice.BlendState;
                        DeferredRender.Initialize(graphics.GraphicsDevice, graphics, this);
                        SetupGenericAnimations();
                        mLogoOn = false;

                        NonThreadedUpdate(time);
                        MainUpdate(time);
                        mDrawnFrame = false;
                        LogicUpdateCamera(time);
                        break;
                }

                // The clear colour follows the logo fade, going from black to white and back.
                GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, logoColor, 1.0f, 0);
                GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                GraphicsDevice.BlendState = mInverseAlpha;

                effect.Parameters["ColorAmb"].SetValue(new Vector4(0.3f, 0.3f, 0.3f, 1.0f));
                effect.Parameters["ColorDiff"].SetValue(new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                effect.Parameters["ColorSpec"].SetValue(new Vector4(0.5f, 0.5f, 0.5f, 1.0f));

                mRender.DrawTextureRender(mLogo, -0.5f, -0.5f, 0.5f, 0.5f, 0.0f, mLogoTimer);

                //loading bar
                if (mNumLoadContent > 0)
                {
                    // Progress is steps done over total: 14 of 28 fills the bar from x = -0.5 to
                    // 0.0, with U running 0 to 0.5 so the fill texture is not stretched.
                    float loadProgress = (float)mLoadContentIdx / (float)mNumLoadContent;

                    mRender.DrawTextureRender(mBossEmpty, -0.5f, -0.6f, 0.5f, -0.7f, 0.0f, mLogoTimer);
                    mRender.DrawTextureRenderU(mBossFull, -0.5f, -0.6f, -0.5f + loadProgress, -0.7f, 0.0f, mLogoTimer,
                        0.0f, loadProgress);
                }

                GraphicsDevice.Viewport = mDefaultViewport;
                GraphicsDevice.DepthStencilState = mNoDepthState;

                base.Draw(gameTime);
                return;
            }

            //run state transitions until the state settles
            bool stateChanged;
            // Settles state changes before drawing: when a change is pending, NonThreadedUpdate
            // applies it and MainUpdate gives the new state a step, which can change state again
            // and loop. Each pass reuses the same frame time.
            do
            {
                stateChanged = mGameState != mPrevGameState;
                NonThreadedUpdate(time);
                if (stateChanged)
                {
                    MainUpdate(time);
                }
            } while (mGameState != mPrevGameState);

            // ProcessDraw is skipped when it already ran after MainUpdate at the end of the last
            // frame.
            if (mDrawnFrame == false)
            {
                ProcessDraw(time);
            }

            int numViews = 1;
            bool editorView = (mGameState == GameState.Editor);
            float globalFade = 0.0f;
            bool worldSelectView = false;
            float[] playerFade = new float[kMaxPlayers];

            // World select is one view faded by the front-end fade; editor and level states use
            // one view per player.
            switch (mGameState)
            {
                case GameState.WorldSelect:
                    globalFade = 1.0f - mFEFade;
                    worldSelectView = true;
                    mPlayerFade[0] = globalFade;
                    break;

                case GameState.Editor:
                case GameState.WorldSelectFromLevel:
                case GameState.GamePreTransition:
                case GameState.Game:
                case GameState.GameRestartTransition:
                case GameState.DbgPause:
                    numViews = mNumPlayers;
                    break;
            }

            Profiler.StartMainSection(Profiler.MainGameSection.MiscUpdate);

            //split screen
            if (mNumPlayers == 2)
            {
                // The right view takes the remaining width, so an odd width such as 1281 splits
                // 640 and 641.
                mLeftViewport.X = 0;
                mLeftViewport.Width = mDefaultViewport.Width / 2;

                if (mIsCompetitive)
                {
                    mPlayerFade[0] = 1.0f - mMultiplayerFade;
                    mPlayerFade[1] = 1.0f - mMultiplayerFade;
                    globalFade = 1.0f - mMultiplayerFade;
                }

                mRightViewport.X = mLeftViewport.Width;
                mRightViewport.Width = mDefaultViewport.Width - mLeftViewport.Width;
            }
            else if (mNumPlayers > 2)
            {
                // Three or four players all fade in with the split-screen blend.
                mPlayerFade[0] = 1.0f - mMultiplayerFade;
                mPlayerFade[1] = 1.0f - mMultiplayerFade;
                mPlayerFade[2] = 1.0f - mMultiplayerFade;
                mPlayerFade[3] = 1.0f - mMultiplayerFade;
                globalFade = 1.0f - mMultiplayerFade;
            }

            Vector3[] cameraDirections = new Vector3[kMaxPlayers];

            for (int n = 0; n < mNumPlayers; n++)
            {
                if (mIsCompetitive)
                {
                    mPlayerFade[n] = 1.0f - mMultiplayerFade;
                }

                // Each camera's normalised position becomes its direction from the origin.
                cameraDirections[n] = CameraManager.GetCamera(n).CameraPosition;
                cameraDirections[n].Normalize();

                playerFade[n] = mPlayerFade[n];

                if (mGameState == GameState.Game)
                {
                    Vector3 playerPos = mGameBoards[n].GetBallAtIndex(n).mPlayerPosition * mGameBoards[n].mScale +
                        mGameBoards[n].mCenterPos;

                    //darken the view around nearby fireworks
                    float darkenTarget = 0.0f;
                    // A firework within 0.25 units darkens the view by min(0.75, 1 - d / 0.25)
                    // times its strength; d = 0.1 gives 0.6 of it. A later firework in range
                    // replaces an earlier one's target.
                    for (int f = 0; f < kMaxFireworks; f++)
                    {
                        if (mFireworksDarkenValue[f] > 0.0f)
                        {
                            float dist = (mFireworksPosition[f] - playerPos).Length();
                            if (dist < 0.25f)
                            {
                                darkenTarget = Math.Min(0.75f, 1.0f - dist / 0.25f) * mFireworksDarkenValue[f];
                            }
                        }
                    }

                    // Darkening rises at 1 per second and falls at 0.5 per second.
                    TimeValueInterpolation(ref mDarkenValue[n], darkenTarget, 1.0f * time, 0.5f * time);
                }
                else if (mDarkenValue[n] > 0.0f)
                {
                    mDarkenValue[n] = Math.Max(0.0f, mDarkenValue[n] - time);
                }

                if (mDarkenValue[n] > 0.0f)
                {
                    // Darkening adds fade but never removes more than a quarter of the visible
                    // part: with fade 0, darkness 0.6 gives 1 - 1 * 0.75 = 0.25, and darkness 0.1
                    // gives 0.1.
                    playerFade[n] = 1.0f - (1.0f - playerFade[n]) * Math.Max(0.75f, 1.0f - mDarkenValue[n]);
                }
            }

            // Lights are placed after the fades are known and before the deferred transfer.
            LogicUpdateLights(time);

            mArtManager.SetCamPosition(CameraManager.GetCamera(0).CameraPosition);

            // Fixed lighting parameters for the basic effect used by overlays and debug drawing.
            Vector4 lightPosition = new Vector4(0.0f, 500.0f, 1000.0f, 0.0f);
            Vector4 cameraPosition = new Vector4(0.0f, 0.0f, 1.5f, 0.0f);

            effect.Parameters["LightPosition"].SetValue(lightPosition);
            effect.Parameters["CameraPosition"].SetValue(cameraPosition);
            effect.Parameters["SpecularExp"].SetValue(3);
            effect.Parameters["ColorAmb"].SetValue(new Vector4(0.3f, 0.3f, 0.3f, 1.0f));
            effect.Parameters["ColorDiff"].SetValue(new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
            effect.Parameters["ColorSpec"].SetValue(new Vector4(0.5f, 0.5f, 0.5f, 1.0f));

            // Ball movement that MainUpdate deferred runs here with the time it stored; with the
            // debug camera on it is skipped but the request is still cleared.
            if (mUpdatePlayerPending)
            {
                if (CameraManager.bDebugCamEnabled == false)
                {
                    if (mMainGameBoard != null)
                    {
                        mMainGameBoard.UpdatePlayerBalls(mUpdatePlayerPendingTime);
                    }

                    for (int n = 0; n < mNumMoons; n++)
                    {
                        mMoonGameBoards[n].UpdatePlayerBalls(mUpdatePlayerPendingTime);
                    }
                }
                mUpdatePlayerPending = false;
            }

            if (mDrawPlayerPending)
            {
                for (int n = 0; n < mNumPlayers; n++)
                {
                    if (mMainGameBoard != null)
                    {
                        mMainGameBoard.DrawPlayers(n, mRender);
                    }

                    for (int m = 0; m < mNumMoons; m++)
                    {
                        mMoonGameBoards[m].DrawPlayers(n, mRender);
                    }
                }
                mDrawPlayerPending = false;
            }

            // In Game the overlays and HUD are drawn per player with camera view on, and the
            // previous camera-view setting is restored afterwards.
            bool prevCameraView = mRender.mCameraView;

            if (mGameState == GameState.Game)
            {
                mRender.mCameraView = true;

                if (mNumPlayers == 1)
                {
                    mGameBoards[0].DrawOverlayTextures(GraphicsDevice, 0);
                    if (!mDisableHUDDebug)
                    {
                        mGameBoards[0].DrawOverlayHUD(GraphicsDevice, 0, 0);
                    }
                }

                if (mNumPlayers == 2)
                {
                    mRender.mPlayerIdx = 0;
                    mGameBoards[0].DrawOverlayTextures(GraphicsDevice, 0);
                    if (!mDisableHUDDebug)
                    {
                        mGameBoards[0].DrawOverlayHUD(GraphicsDevice, 0, 0);
                    }

                    mRender.mPlayerIdx = 1;
                    mGameBoards[1].DrawOverlayTextures(GraphicsDevice, 1);
                    if (!mDisableHUDDebug)
                    {
                        mGameBoards[1].DrawOverlayHUD(GraphicsDevice, 1, 0);
                    }

                    mRender.mPlayerIdx = -1;
                }
            }

            mRender.mCameraView = prevCameraView;

            // Cameras update after the ball updates, so they follow this frame's ball positions
            // before the scene is handed off.
            LogicUpdateCamera(time);

            Profiler.StartMainSection(Profiler.MainGameSection.BaseDraw);

            if (mMainGameBoard != null)
            {
                // Door models update for the main board as index 0 and each moon as n + 1.
                mArtManager.UpdateDoorModels(mMainGameBoard, 0);

                for (int n = 0; n < mNumMoons; n++)
                {
                    mArtManager.UpdateDoorModels(mMoonGameBoards[n], n + 1);
                }
            }

            DeferredRender.TransferToDeferredRenderer(time, numViews, worldSelectView, editorView, playerFade, globalFade, cameraDirections);

            if (mGameBoards[0] != null)
            {
                mGameBoards[0].UpdateHUDPreRender(GraphicsDevice);
            }

            // Level numbers for the deferred renderer, -1 meaning none: the board's level during
            // fly-in and Game, a second level while teleporting, and an at-height flag when the
            // ball is more than 0.49 above the main board's floor.
            for (int n = 0; n < mNumPlayers; n++)
            {
                DeferredRender.mAtHeight[n] = false;
                DeferredRender.mLevelNo[n] = -1;
                DeferredRender.mLevelNo2[n] = -1;

                if (mGameState == GameState.GamePreTransition)
                {
                    DeferredRender.mLevelNo[n] = mGameBoards[n].mLevelNo;
                }

                if (mGameState == GameState.Game)
                {
                    if (mGameBoards[n] == mMainGameBoard && mMainGameBoard.GetBallAtIndex(n).mFloorPosition > 0.49f)
                    {
                        DeferredRender.mAtHeight[n] = true;
                    }

                    DeferredRender.mLevelNo[n] = mGameBoards[n].mLevelNo;

                    if (mTeleportTransition[n] == true)
                    {
                        GameBoard board2 = mMainGameBoard;

                        if (mTeleportTransitionMoon[n] > 0)
                        {
                            board2 = mMoonGameBoards[mTeleportTransitionMoon[n] - 1];
                        }

                        DeferredRender.mLevelNo2[n] = board2.mLevelNo;
                    }
                }
            }

            mNumLights = 0;

            // The full-screen viewport is restored and cleared before the base class draws
            // components.
            GraphicsDevice.Viewport = mDefaultViewport;
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            GraphicsDevice.DepthStencilState = mStencilState;

            base.Draw(gameTime);

            Profiler.EndMainSection();

            mAudioManager.mAudioEngine.Update();

            // MainUpdate for the next frame runs here, after the scene has been handed off. When
            // the state is unchanged, ProcessDraw builds the next draw lists and marks the frame
            // drawn so the next Draw skips its early ProcessDraw.
            mDrawnFrame = false;
            MainUpdate(time);

            if (mGameState == mPrevGameState)
            {
                ProcessDraw(time);
                mDrawnFrame = true;
            }

            Profiler.StartMainSection(Profiler.MainGameSection.AudioUpdate);
            mAudioManager.UpdateCommit(time, this);

            Profiler.StartMainSection(Profiler.MainGameSection.WaitForGPU);
            // Submits the deferred scene; its profiler section covers waiting for the GPU.
            DeferredRender.Render(worldSelectView);
            Profiler.EndMainSection();

            Profiler.StartMainSection(Profiler.MainGameSection.DebugUpdate);

            if (mGameState == GameState.Editor)
            {
                // Editor overlay with identity view and projection; the world scale maps editor
                // units to clip space, so x = 10 becomes 0.56 and y = 5 becomes 0.5.
                Matrix view = Matrix.Identity;
                Matrix projection = Matrix.Identity;
                Matrix world = Matrix.CreateScale(new Vector3(0.056f, 0.1f, 0.0f));

                effect.Parameters["Projection"].SetValue(projection);
                effect.Parameters["World"].SetValue(world);
                effect.Parameters["View"].SetValue(view);
                effect.Parameters["WorldView"].SetValue(view * world);
                effect.Parameters["AlphaFade"].SetValue(1.0f);
                effect.Parameters["Fade"].SetValue(1.0f);

                effect.CurrentTechnique = effect.Techniques["GouraudShaderTechnique"];

                float mouseX = 0.0f;
                float mouseY = 0.0f;
                GetMouse3DCoords(ref mouseX, ref mouseY);

                GraphicsDevice.DepthStencilState = mNoDepthState;

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    mEditor.DrawObjectsAndMouse(mRender, graphics, mouseX, mouseY);
                    mEditor.DrawEditorControls(graphics);
                }

                GraphicsDevice.DepthStencilState = mStencilState;

                mRender.mShadowPlayerIdx = 0;
            }

            // Audio debug shapes use view 0's matrices; the text prints afterwards use identity.
            effect.Parameters["Projection"].SetValue(DeferredRender.mProjectionMatrix[0]);
            effect.Parameters["WorldView"].SetValue(DeferredRender.mViewMatrix[0]);

            mAudioManager.DebugDraw(this);

            effect.Parameters["Projection"].SetValue(Matrix.Identity);
            effect.Parameters["WorldView"].SetValue(Matrix.Identity);

            mAudioManager.DebugPrints(this);

            // Title-safe box for the editor debug view, in clip space.
            if (mRenderSafeZone)
            {
                // The lines sit at plus and minus 0.9 on both axes, enclosing the central 90% of
                // each axis.
                GraphicsDevice.DepthStencilState = mNoDepthState;
                mRender.DrawLineRender(-0.9f, -0.9f, 0.9f, -0.9f, 0.0f, 0xFFFFFFFF);
                mRender.DrawLineRender(0.9f, -0.9f, 0.9f, 0.9f, 0.0f, 0xFFFFFFFF);
                mRender.DrawLineRender(0.9f, 0.9f, -0.9f, 0.9f, 0.0f, 0xFFFFFFFF);
                mRender.DrawLineRender(-0.9f, 0.9f, -0.9f, -0.9f, 0.0f, 0xFFFFFFFF);
                GraphicsDevice.DepthStencilState = mStencilState;
            }

            mDebug.Draw(mRender);

            if (mGameState == GameState.Editor)
            {
                mEditor.DrawEditorHUD(graphics);
            }

            //average frame time over the last 30 frames
            mFPSCapture[mFPSCaptureIdx] = time;
            // The average is over all 30 slots, including slots still 0 at start-up: after 15
            // frames of 1/60 second it is 1/120, so 120 FPS shows.
            mFPSCaptureIdx = (mFPSCaptureIdx + 1) % 30;

            float averageTime = 0.0f;
            for (int n = 0; n < 30; n++)
            {
                averageTime += mFPSCapture[n];
            }
            averageTime /= 30.0f;

            if (mFPSDebugPrints)
            {
                // FPS is the inverse of the average frame time.
                DrawShadowedStringDebug((1.0f / averageTime) + " FPS", new Vector2(760.0f, 35.0f), Color.White);
            }

            if (mErrorCode > -1)
            {
                DrawShadowedStringDebug("ERR: " + mErrorCode + " " + mErrorCodeType, new Vector2(700.0f, 50.0f), Color.White);
            }

            Profiler.DrawProfileScreen(this);
            Profiler.EndMainSection();

            Profiler.mInDraw = false;
        }

        /// <summary>
        /// Draws debug text with a one-pixel black shadow underneath, using positions in an 850x480
        /// layout scaled to the back buffer: (760, 35) becomes about (1144, 52) at 1280x720. It
        /// opens and closes its own sprite batch.
        /// </summary>
        public void DrawShadowedStringDebug(string value, Vector2 position, Color color)
        {
            spriteBatch.Begin();

            position.X = graphics.PreferredBackBufferWidth * (position.X / 850.0f);
            position.Y = graphics.PreferredBackBufferHeight * (position.Y / 480.0f);


            spriteBatch.DrawString(mNormalFont, value, position + new Vector2(1, 1), Color.Black, 0, Vector2.Zero, 0.35f, SpriteEffects.None, 0);
            spriteBatch.DrawString(mNormalFont, value, position, color, 0, Vector2.Zero, 0.35f, SpriteEffects.None, 0);

            spriteBatch.End();
        }

        public static bool sDebugComboPressed = false;

        /// <summary>
        /// Next slot to write in mFPSCapture, wrapping at 30.
        /// </summary>
        public int mFPSCaptureIdx = 0;

        /// <summary>
        /// Cleared on entering world select from any route.
        /// </summary>
        public bool mPuzzleCompleted;

        /// <summary>
        /// Falls at one per second, down to 0, during fly-in and Game.
        /// </summary>
        public float mEndLevelFade;
        #endregion
    }
}
