/*
 * Plays and tracks game sound through the XNA XACT audio engine, using static tables that map each
 * SoundName to a cue name, a sound bank, a play type and 3D settings. LoadContent creates the
 * AudioEngine, the front-end sound and wave banks and the ducker slots. LoadContentBE loads the
 * remaining banks later, and a sound whose bank is not loaded yet cannot be set up. Callers get a
 * SoundInstance from SetupSound, which fetches a cue, registers it on its definition and applies
 * listener panning and distance variables. They then start it with Play, which also starts any
 * music or boss duckers tied to that sound. UpdateCommit runs once per frame to advance timers,
 * gem note sequences, category volumes, ducker envelopes and the parallel-world music fade,
 * refresh 3D on tracked cues every .05 s, and finish with AudioEngine.Update.
 */
#region Using statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

#endregion

namespace WindowsGame1
{
    public partial class AudioManager
    {
        /// <summary>
        /// Each value is the key for finding its row in mSoundDef and, cast to int, an index into
        /// the per-sound ducker arrays sized by NUM_SOUNDS. Rows are found by matching the enum, so
        /// the order here need not follow mSoundDef. A new value must go before NUM_SOUNDS so that
        /// those arrays grow with it.
        /// </summary>
        public enum SoundName
        {
            /// <summary>
            /// Its mSoundDef row has an empty cue name, so SetupSound returns null for it and Play
            /// then does nothing.
            /// </summary>
            Test_Blank,
            /// <summary>
            /// Also has an empty cue name. PerformDuckers rewrites every sound from the
            /// Gem_Collection bank to this value, so a ducker keyed on All_Gems covers all gem
            /// notes at once.
            /// </summary>
            All_Gems,
            Boost_One_Shots,
            Rocket_Blast_Off,
            FireBlast,
            WarpPortal,
            GearLV1,
            GearLV1B,
            Impact_Grass,
            EMTR_Gear_Small,
            EMTR_Gear_Large,

            FE_System_To_Planet,
            FE_Planet_To_Planet,
            FE_Planet_To_System,
            FE_System_To_System,
            FE_System_To_Title,
            FE_Title_To_System,
            Planet_Landing,
            Planet_Approaches_And_Lands,
            FE_Up,
            FE_Down,
            FE_Select,
            FE_Back,
            TimerCountdownHUD,
            TitleTextIn,
            TitleTextOut,
            WidgetsFlyIn,
            WidgetsFlyOut, 
            WidgetsLands,
            CharacterLogoIn,
            CharacterLogoOut,
            FlyInGeneric,
            FlyOutGeneric,
            FlyInEnd,
            LevelStartVFX,
            Text,
            TextBubbleIn,
            TextBubbleOut,
            MedalAcquired,

            CrittersStartToDestroyForceField,
            ForceFieldExplodes,
            NISSequence1,


            /// <summary>
            /// Gem_1_C to Gem_11_Bb are picked by GetGemSounds from mMusicKey: key 1 gives Gem_1_C
            /// and key 11 gives Gem_11_Bb.
            /// </summary>
            Gem_1_C,
            Gem_2_CS,
            Gem_3_D,
            Gem_4_DS,
            Gem_5_E,
            Gem_6_F,
            Gem_7_FS,
            Gem_8_G,
            Gem_9_GS,
            Gem_10_A,
            Gem_11_Bb,
            Combo_Start,
            Combo_Failed,
            LargeGem,

            Jump,
            Impact_Dirt,
            Door_Open,
            Door_Unlocked,
            SlimeImpactPlayer,
            BombTimer,
            BombExplodes,
            Boss_Cannon,
            Fireworks,
            GunPickUp,
            GunDrop,
            DynamitePickUp,
            MagnetClank,
            CheckPoint,
            KeyPickup,
            KeyDropped,
            Pancaked,
            Inflate,
            Deflate,
            Falling,
            GoneSwimming,
            LEDSwitchOff,
            LEDSwitchOn,
            Blink,
            EarsPopOut,
            EarsFlap,
            EarsWiggleShort,
            MegaJump,
            MegaJumpBasic,
            IdleJumpEarRotation,
            HeartAcquired,
            QuestionMarkBox,
            Warping,
            OrbsFuseExpand,
            OrbsFuseCritterPopUp,
            CrittersEndOfLevelSpinning,
            CrittersEndOfLevelSuckedIn,
            Bomb_Lands,
            SlimeDestroy,
            SlimeSparking,
            FireballFlyBy,
            Fireball_Cannons,
            SpikyBallImpact,
            MorningStarImpact,
            BossImpact,
            BossDestroyed,
            GroundPound,
            FlameThrower,
            FlameThrowerShortBurst,
            TurretTurning,
            Flamed,
            EnemySpawn,
            IceBossLaser,
            IceBossGlassImpact,
            IceBossGlassShatter,
            IceBossThruster,
            IceBossEngine,
            IceBossImpactBump,
            IceBossImpactShot,
            IceBossImpactShotLastTime,
            IceBossImpactExplodes,
            IceBossImpactCrashes,
            LightSabreArcing,
            LightSabreImpactPlayer,
            LightSabreRotating,
            EnemyFlyer,
            GrabberEmitterLooping,
            GrabberAttacks,
            EnemyTurningTires,
            EnemyRoller,
            EnemyRollerJr,
            RollerDestroyed,
            ParasiteTurning,
            BumperDestroyed,
            RollerShot,
            ParasiteDestroy,
            ParasiteImpactPlayer,
            ParasiteEngine,
            BallRolling,
            Ball_Hyper_Speed_Loop,
            RollingBallIce,
            Amb_Grassy,
            Amb_Desert,
            Amb_Island,
            Amb_Frozen,
            Amb_Moon,
            Amb_FE,
            Amb_ParallelWorld,
            Rock_Shatter_Big,
            Barrel_Break,
            RollerImpacts,
            RailImpact,
            PinballBouncer,
            RollerJrImpacts,
            PinballBell,
            MetalBoxImpact,
            Gun,
            TallyPoints,

            /// <summary>
            /// Every music track below uses the Music bank except Music_FE, which uses MusicFE;
            /// PauseAll and ResumeAll exempt only the Music bank.
            /// </summary>
            Music_Yerevan,
            Music_Positve_Notion,
            Music_Electricity,
            Music_Dark_Games,
            Music_Minds_Eye,
            Music_Alpha_Mission,
            Music_EarthBound,
            Music_Eternal_Summer,
            Music_Grindhouse,
            Music_Optimal,
            Music_VampirePlayground,
            Music_FE,

            /// <summary>
            /// Not a sound. Its value is the count of the names above and sizes the per-sound
            /// ducker tables, and GetGemSounds returns it when no gem note matches the key.
            /// </summary>
            NUM_SOUNDS
        }

        /// <summary>
        /// None marks a sound with no ducker; every other value is looked up in mDuckers by type.
        /// The Slow_ variants share the sustain and release of their plain counterparts but take
        /// two seconds to reach full duck instead of one millisecond.
        /// </summary>
        public enum DuckerType
        {
            None,
            Short,
            Medium,
            Long,
            ExtraLong,
            Slow_Short,
            Slow_Medium,
            Slow_Long,
            Slow_ExtraLong
        };

        /// <summary>
        /// Chooses how SetupSound registers instances. SingleStream stops and replaces any earlier
        /// instance of the same sound, while MultiStream and SingleShot just add to the list.
        /// SingleShot sounds are also ignored by IsInstanceAlreadyPlaying and do not remember local
        /// variables in SetLocal.
        /// </summary>
        public enum SoundPlayType
        {
            SingleShot,
            SingleStream,
            MultiStream
        };

        /// <summary>
        /// None pans only when the definition has mPanning or inner-stereo forcing applies. Left
        /// and Right replace the listener and emitter with a fixed layout that puts the sound on
        /// one side. NoDirection skips 3D positioning even when mPanning is set.
        /// </summary>
        public enum SoundDirection
        {
            None,
            Left,
            Right,
            NoDirection
        };

        /// <summary>
        /// Each value is tied to a bank file through mBankDef, and SoundDefinitions resolves its
        /// bank by this value.
        /// </summary>
        public enum SoundBankEnum
        {
            Actions,
            Ambience,
            AnimatedSequences,
            Boost,
            CameraPushes,
            EmittersCommon,
            EmittersLV1,
            Enemies,
            EnemiesRolling,
            Explosions,
            Gem_Collection,
            Hud_FE,
            Impacts,
            Music,
            MusicFE,
            NIS,
            RollingBall,
            Stats,
            Weapons
        }

        /// <summary>
        /// Only groups the globals; SetGlobal and the engine find a global by its string name, not
        /// by this value.
        /// </summary>
        public enum GlobalGroupNames
        {
            AmbienceGlobals,
            BallGlobals,
            MusicGlobals
        }

        /// <summary>
        /// SpeedWarpActive maps six of these to front-end camera-push cues. Planet_Start and
        /// Planet_Exit have no case there, so they produce no sound.
        /// </summary>
        public enum SpeedWarpType
        {
            System_To_Planet,
            Planet_To_System,
            Planet_To_Planet,
            System_To_System,
            Planet_Start,
            Planet_Exit,
            System_To_FE,
            FE_To_System
        }

        enum AudioPending
        {
            SetGlobal,
            SetListenerPosition,
            Play,
            Stop,
            Pause,
            Resume,
            SetLocal
        };

        /// <summary>
        /// One step of a gem note sequence. mNote is written to the cue's Gem_Arpeggio variable,
        /// and mPostDelay, in seconds, is added to the sequence timer before the next step plays.
        /// </summary>
        public class GemDefinition
        {
            public int mNote;
            public float mPostDelay;

            public GemDefinition(int note, float postSeconds)
            {
                mNote = note;
                mPostDelay = postSeconds;
            }
        }

        /// <summary>
        /// Envelope of a timed ducker in seconds, with mIntensity as the peak duck between 0 and 1.
        /// ActiveDucker walks through attack, sustain and release in that order.
        /// </summary>
        public class DuckerDefinition
        {
            public DuckerType mDuckerType;
            public float mIntensity;
            public float mAttack;
            public float mSustain;
            public float mRelease;

            public DuckerDefinition(DuckerType dtype, float intensity, float attack, float sustain, float release)
            {
                mDuckerType = dtype;
                mIntensity = intensity;
                mAttack = attack;
                mSustain = sustain;
                mRelease = release;
            }
        }

        /// <summary>
        /// A distance band that GetDistanceRefToValueDucker turns into a threshold on a sound's
        /// mDistanceSet; a ducker only fires when the sound plays at or inside that distance.
        /// </summary>
        public enum DuckerDistanceType
        {
            Max0,
            Max50,
            Max100,
            Max150,
            Max200,
            Max250,
            Max300,
            Max350,
            Max400,
            Max450,
            Max500,
            Max1000
        };

        /// <summary>
        /// Distance-driven duck for a looping sound. At mMinDist or closer the full mDuckingAmount
        /// percent applies, fading linearly to none at mMaxDist; UpdateSoundPos and
        /// UpdateMusicDucker evaluate it.
        /// </summary>
        public class LoopingDuckerDistanceDefinition
        {
            public SoundName mSoundName;
            public float mMinDist;
            public float mMaxDist;
            public float mDuckingAmount;

            public LoopingDuckerDistanceDefinition(SoundName soundName, float minDist, float maxDist, float duckingAmount)
            {
                mSoundName = soundName;
                mMinDist = minDist;
                mMaxDist = maxDist;
                mDuckingAmount = duckingAmount;
            }
        }

        /// <summary>
        /// With the max below, this sets the range of scaled distance over which SetupDistances
        /// fades in the orientation angle: 0 at 50, full effect at 200.
        /// </summary>
        public float kOrientationAngleFadeMinDist = 50;
        public float kOrientationAngleFadeMaxDist = 200;

        /// <summary>
        /// Eight steps that UpdateCommit plays when mGemSequenceType is 0: notes 1 to 7 rising,
        /// then 1 again, each followed by 0.1 s. That takes about 0.8 s at a time scalar of 1.
        /// PlayBigGem also reads its first note.
        /// </summary>
        public static GemDefinition[] mMediumGemSequence =
        {
            new GemDefinition( 1, .1f ),
            new GemDefinition( 2, .1f ),
            new GemDefinition( 3, .1f ),
            new GemDefinition( 4, .1f ),
            new GemDefinition( 5, .1f ),
            new GemDefinition( 6, .1f ),
            new GemDefinition( 7, .1f ),

            new GemDefinition( 1, .1f ),
        };

        /// <summary>
        /// Played instead of the medium sequence when mGemSequenceType is non-zero. Its steps equal
        /// the medium ones, so the two sequences differ only through mLargeGemTimeScalar.
        /// </summary>
        public static GemDefinition[] mLargeGemSequence =
        {
            new GemDefinition( 1, .1f ),
            new GemDefinition( 2, .1f ),
            new GemDefinition( 3, .1f ),
            new GemDefinition( 4, .1f ),
            new GemDefinition( 5, .1f ),
            new GemDefinition( 6, .1f ),
            new GemDefinition( 7, .1f ),

            new GemDefinition( 1, .1f ),
        };

        /// <summary>
        /// Pairs a music track with a key number. The keys listed in mMusicDef run from 1 to 10,
        /// inside the 1 to 12 range of the Music Key global.
        /// </summary>
        public class MusicDefinition
        {
            public SoundName mSoundName;
            public int mKey;

            public MusicDefinition(SoundName soundName, int key)
            {
                mSoundName = soundName;
                mKey = key;
            }
        }

        /// <summary>
        /// One row of a ducker table: the sound, the timed ducker it starts and the distance band
        /// it must play within. UpdateDuckerReferences reads these same three fields from the
        /// mMusicDuckers and mBoss1Duckers entries.
        /// </summary>
        public class GenericDuckers
        {
            public SoundName mSoundEnum;
            public DuckerType mDuckerType;
            public DuckerDistanceType mDistanceType;

            public GenericDuckers(SoundName soundEnum, DuckerType dtype, DuckerDistanceType distance)
            {
                mSoundEnum = soundEnum;
                mDuckerType = dtype;
                mDistanceType = distance;
            }
        }

        /// <summary>
        /// One ducker slot. A null mDuckerDef means the slot is free, and PerformDuckers and
        /// CustomPerformDucker claim the first free slot they find.
        /// </summary>
        public class ActiveDucker
        {
            public float mDuckerTimer;
            public DuckerDefinition mDuckerDef;

            /// <summary>
            /// Advances the timer by the frame time, then returns a trapezoid: a linear rise over
            /// attack, the flat intensity over sustain and a linear fall over release. With Short
            /// (intensity 1, attack .001, sustain .1, release .2), a timer of .2 lies in release
            /// and yields 1 - (.2 - .101) / .2 = .505. Every row in mDuckers has a non-zero attack
            /// and release, which these divisions need.
            /// </summary>
            public float UpdateDuckerValue(float time) // returns the duck intensity amount
            {
                mDuckerTimer += time;

                if (mDuckerTimer < mDuckerDef.mAttack)
                {
                    return (mDuckerTimer / mDuckerDef.mAttack) * mDuckerDef.mIntensity; // intensity can be 0 to 1 ex. 0 - 100%
                }
                else if (mDuckerTimer < mDuckerDef.mAttack + mDuckerDef.mSustain)
                {
                    return mDuckerDef.mIntensity; // intensity can be 0 to 1 ex. 0 - 100%
                }
                else if (mDuckerTimer < mDuckerDef.mAttack + mDuckerDef.mSustain + mDuckerDef.mRelease)
                {
                    return mDuckerDef.mIntensity - ((mDuckerTimer - (mDuckerDef.mAttack + mDuckerDef.mSustain)) / mDuckerDef.mRelease) * mDuckerDef.mIntensity;
                }

                // Past the end of release the slot frees itself here, so the caller must not touch
                // mDuckerDef after a 0 return. UpdateCommit skips null slots from the next frame
                // on.
                mDuckerDef = null;
                return 0;
            }
        }


        //Sound List Entries
        public class SoundDefinitions
        {
            public String mSoundName; // points to the cue in the XACT project
            public SoundName mSoundEnum; // enumeration name of this sound cue -- should be obvious
            /// <summary>
            /// Shared with mBankDef rather than copied, so every definition using that bank sees
            /// the SoundBank that LoadContent or LoadContentBE later stores in it.
            /// </summary>
            public BankDefinitions mBank;
            public SoundPlayType mPlayType;
            /// <summary>
            /// Instances that SetupSound registered for this sound. UpdateCommit removes finished
            /// ones, and StopAll and single-stream setup replace the whole list.
            /// </summary>
            public List<SoundInstance> mInstanceList;
            /// <summary>
            /// When set, Play and Stop leave the cue alone but still flip mPlaying, and the 3D
            /// refresh in UpdateCommit skips these instances.
            /// </summary>
            public bool mDisabled;
            /// <summary>
            /// Holds the cue that Audition started for a non-single-shot sound, so a second
            /// Audition call can stop it.
            /// </summary>
            public Cue mAuditionCue;
            /// <summary>
            /// Name of the cue variable that SetupDistances writes the scaled distance into. An
            /// empty name skips distance entirely and leaves mDistanceSet at 0, so distance-banded
            /// duckers for such a sound always pass.
            /// </summary>
            public String mDistanceName;
            /// <summary>
            /// Name of the cue variable that receives the orientation angle; an empty name skips
            /// that step in SetupDistances.
            /// </summary>
            public String mFacingDirectionName;
            /// <summary>
            /// Last value given to SetIntensity. It is kept on the definition, so all its instances
            /// share it.
            /// </summary>
            public float mLastIntensity;
            public bool mDebugToggle;
            /// <summary>
            /// StopAll stops and clears only definitions with this set. The music and ambience
            /// rows, Fireworks and Rocket_Blast_Off leave it false.
            /// </summary>
            public bool mBatchStoppable;
            /// <summary>
            /// Lets SetupListenerPositions apply 3D panning when the instance has no explicit
            /// direction.
            /// </summary>
            public bool mPanning;
            /// <summary>
            /// A lingering instance is never added to mInstanceList. StopAll, PauseAll, ResumeAll,
            /// IsInstanceAlreadyPlaying and the periodic 3D refresh never reach it, so only the
            /// caller's reference can stop it.
            /// </summary>
            public bool mLingeringEffect;
            /// <summary>
            /// Divisor in SetupDistances, floored at .01. A value of 1000 leaves the scaled
            /// distance as it is, while 300 multiplies it by about 3.33, so the sound reaches its
            /// far value sooner.
            /// </summary>
            public float mDistanceScale;
            /// <summary>
            /// Lets SetupListenerPositions force a sound hard left or right when it sits within
            /// mStereoToSurroundCircleRadius of the player.
            /// </summary>
            public bool mInnerStereo;

            /// <summary>
            /// Reads the static mBankDef, so mBankDef must be initialized before mSoundDef. Static
            /// field initializers run in textual order, and mBankDef is declared first. Moving
            /// mSoundDef above it would make this loop read a null array while the class
            /// initializes.
            /// </summary>
            public SoundDefinitions(SoundName soundEnum, float distanceScale, SoundPlayType playType, String soundName, SoundBankEnum bankEnum, String distanceName, String facingDirectionName, bool batchStoppable, bool panning, bool lingering, bool innerStereo)
            {
                mSoundName = soundName;
                mSoundEnum = soundEnum;
                mPlayType = playType;
                mDisabled = false;
                mInstanceList = new List<SoundInstance>();
                mAuditionCue = null;
                mLastIntensity = 0;

                // There is no break, so the last matching row wins. If none matches, mBank stays
                // null and SetupSound fails when it reads it.
                for (int i = 0; i < mBankDef.Length; i++)
                {
                    if (bankEnum == mBankDef[i].mBankEnum)
                    {
                        mBank = mBankDef[i];
                    }
                }

                mDistanceName = distanceName;
                mFacingDirectionName = facingDirectionName;
                mDebugToggle = false;
                mBatchStoppable = batchStoppable;
                mPanning = panning;
                mDistanceScale = distanceScale;
                mLingeringEffect = lingering;
                mInnerStereo = innerStereo;
            }
        };

        /// <summary>
        /// mGameValue is what game code last set, and mDebugValue is an override. With mGameControl
        /// false, SetGlobal only records the game value and SetGlobalControl pushes the debug value
        /// instead.
        /// </summary>
        public class GlobalDefinitions
        {
            public GlobalGroupNames mGlobalEnum;
            public String mGlobalName;
            public bool mGameControl;
            public float mGameValue;
            public float mDebugValue;
            public float mMaxValue;
            public bool mDebugToggle;

            public GlobalDefinitions(GlobalGroupNames globalEnum,String globalName,float defaultValue,float maxValue)
            {
                mGlobalEnum = globalEnum;
                mGlobalName = globalName;
                mGameValue = defaultValue;
                mDebugValue = defaultValue;
                mGameControl = true;
                mMaxValue = maxValue;
                mDebugToggle = false;
            }
        };

        /// <summary>
        /// Each name must match a global variable in the XACT project and every string passed to
        /// SetGlobal; an unlisted name makes SetGlobal throw. LoadContent pushes each default, so
        /// for example Music Key starts at 1.
        /// </summary>
        public static GlobalDefinitions[] mGlobalDef = new GlobalDefinitions[]
        {
            new GlobalDefinitions(GlobalGroupNames.AmbienceGlobals, "Height", 0, 20000),
            new GlobalDefinitions(GlobalGroupNames.AmbienceGlobals, "FE_Speed_Warp", 0, 100),
            new GlobalDefinitions(GlobalGroupNames.AmbienceGlobals, "NIS to Ducker", 0, 100),
            new GlobalDefinitions(GlobalGroupNames.BallGlobals, "Global_Ball_Speed", 0, 20000),
            new GlobalDefinitions(GlobalGroupNames.BallGlobals, "SpeedOfSound", 0, 100),
            new GlobalDefinitions(GlobalGroupNames.MusicGlobals, "Music Intensity", 0, 1000),
            new GlobalDefinitions(GlobalGroupNames.MusicGlobals, "Music Duker State", 0, 100),
            new GlobalDefinitions(GlobalGroupNames.MusicGlobals, "Music Key", 1, 12),
            new GlobalDefinitions(GlobalGroupNames.MusicGlobals, "Music Warp", 0, 100),
            new GlobalDefinitions(GlobalGroupNames.MusicGlobals, "Ice Boss Ducker", 0, 100)
        };

        /// <summary>
        /// When mFERequired is true, LoadContent loads the bank at startup; banks with false wait
        /// for LoadContentBE, and mBank stays null until then.
        /// </summary>
        public class BankDefinitions // in order to keep actual loads and operations efficient with the XACT system, the SoundBanks are used to load the SoundCues and WaveBanks
        {
            public String mBankFileName; // the file name of the XACT SoundBank
            public SoundBankEnum mBankEnum;
            public SoundBank mBank; //object - type defined by xna
            public bool mFERequired;

            public BankDefinitions(SoundBankEnum bankEnum, String bankFileName, bool FERequiredBank)
            {
                mBankFileName = bankFileName;
                mBankEnum = bankEnum;
                mFERequired = FERequiredBank;
            }
        }

        /// <summary>
        /// Loaded by LoadContent into mWaveBank slots 0 to 5.
        /// </summary>
        public static String[] mFEWaveBanks = new string[]
        {
            "HUD_FE.xwb",
            "Camera Pushes.xwb",
            "Sweetners.xwb",
            "Enemies Rolling.xwb",
            "Enemies.xwb",
            "Actions.xwb"
        };

        /// <summary>
        /// Loaded by LoadContentBE into the slots after the front-end ones, 6 to 19.
        /// </summary>
        public static String[] mBEWaveBanks = new string[]
        {
            "Animated Sequences.xwb",
            "Ball Movement.xwb",
            "Explosions.xwb",
            "Emitters.xwb",
            "Destroy.xwb",
            "Gems.xwb",
            "Impacts.xwb",
            "Impacts Metal.xwb",
            "Parallel World.xwb",
            "Pitch Based - Pinball Bells.xwb",
            "Other.xwb",
            "Mechanical.xwb",
            "Stats.xwb",
            "Weapons.xwb"
        };

        /// <summary>
        /// Opened by LoadContent as streaming wave banks in the last three slots, 20 to 22.
        /// </summary>
        public static String[] mStreamingWaveBanks = new string[]
        {
            "Ambience.xwb",
            "Music.xwb",
            "NIS.xwb",
        };

        /// <summary>
        /// Must stay above mSoundDef, whose constructors look up banks here while the class
        /// initializes.
        /// </summary>
        public static BankDefinitions[] mBankDef = new BankDefinitions[]
        {
            new BankDefinitions(SoundBankEnum.Actions, "Actions.xsb", false),
            new BankDefinitions(SoundBankEnum.Ambience, "Ambience.xsb", true),
            new BankDefinitions(SoundBankEnum.AnimatedSequences, "Animated Sequences.xsb", true),
            new BankDefinitions(SoundBankEnum.Boost, "Boost.xsb", false),
            new BankDefinitions(SoundBankEnum.CameraPushes, "Camera Pushes.xsb", true),
            new BankDefinitions(SoundBankEnum.Enemies, "Enemies.xsb", false),
            new BankDefinitions(SoundBankEnum.EnemiesRolling, "Enemies Rolling.xsb", false),
            new BankDefinitions(SoundBankEnum.Explosions, "Explosions.xsb", false),
            new BankDefinitions(SoundBankEnum.Hud_FE, "HUD_FE.xsb", true),
            new BankDefinitions(SoundBankEnum.RollingBall, "Ball Motion.xsb", false),
            new BankDefinitions(SoundBankEnum.Gem_Collection, "Gem_Collection.xsb", false),
            new BankDefinitions(SoundBankEnum.EmittersCommon, "Emitters Common.xsb", false),
            new BankDefinitions(SoundBankEnum.EmittersLV1, "Emitters_Level_1.xsb", false),
            new BankDefinitions(SoundBankEnum.Impacts, "Impacts.xsb", false),
            new BankDefinitions(SoundBankEnum.Music, "Music.xsb", true),
            new BankDefinitions(SoundBankEnum.MusicFE, "Music FE.xsb", true),
            new BankDefinitions(SoundBankEnum.NIS, "NIS.xsb", true),
            new BankDefinitions(SoundBankEnum.Stats, "Stats.xsb", true),
            new BankDefinitions(SoundBankEnum.Weapons, "Weapons.xsb", false),
        };

        /// <summary>
        /// One use of a sound, created only by SetupSound. The caller holds it to position the cue,
        /// set its variables, and play or stop it.
        /// </summary>
        public class SoundInstance
        {
            public Cue mCue; // holds the XACT cue object - created by XNA
            public SoundDefinitions mDef;
            /// <summary>
            /// Logical playing flag, set by Play and cleared by Stop. It can stay true after the
            /// cue ends on its own, so code that needs real playback state reads mCue.IsPlaying.
            /// </summary>
            public bool mPlaying;
            /// <summary>
            /// Set only by TogglePause, independently of the global pause.
            /// </summary>
            public bool mPaused;
            /// <summary>
            /// Marks the cues that PauseAll paused, so ResumeAll resumes only those.
            /// </summary>
            public bool mBeenPaused;
            /// <summary>
            /// World position used for distance and panning.
            /// </summary>
            public Vector3 mPosition;
            /// <summary>
            /// Emitter up vector. SetupDistances compares it with the listener's up and adds up to
            /// 1000 to the distance when they point apart.
            /// </summary>
            public Vector3 mUp;
            /// <summary>
            /// Emitter forward vector passed to Apply3D.
            /// </summary>
            public Vector3 mForward;
            /// <summary>
            /// Scaled distance from SetupDistances before the 999 cap; PerformDuckers and the
            /// looping duckers test against this value.
            /// </summary>
            public float mDistanceSet;
            /// <summary>
            /// Orientation angle last written to the cue, from 0 to 180.
            /// </summary>
            public float mFOVSet;
            /// <summary>
            /// Value read back from the cue's OrientationAngle variable after the facing variable
            /// is set.
            /// </summary>
            public float mOrientationAngle;
            public bool mDebugToggle;
            /// <summary>
            /// Parallel lists of local variable names and their last values. SetLocal creates them
            /// lazily, and only for non-single-shot sounds.
            /// </summary>
            public List<String> mLocalVarNames;
            public List<float> mLocalVarValues;
            /// <summary>
            /// Forward dot product last applied to the cue. SetupListenerPositions reapplies 3D
            /// only when the new one differs by more than .025.
            /// </summary>
            public float mLastVectorScalar;
            /// <summary>
            /// Panning override; see SoundDirection.
            /// </summary>
            public SoundDirection mDirection;
        };

        /// <summary>
        /// Track keys; the values here run from 1 to 10.
        /// </summary>
        public static MusicDefinition[] mMusicDef = new MusicDefinition[]
        {
            new MusicDefinition(AudioManager.SoundName.Music_Positve_Notion,9),
            new MusicDefinition(AudioManager.SoundName.Music_Electricity,10),
            new MusicDefinition(AudioManager.SoundName.Music_Minds_Eye,8),
            new MusicDefinition(AudioManager.SoundName.Music_Alpha_Mission,10),
            new MusicDefinition(AudioManager.SoundName.Music_EarthBound,6),
            new MusicDefinition(AudioManager.SoundName.Music_Eternal_Summer,1),
            new MusicDefinition(AudioManager.SoundName.Music_Grindhouse,8),
            new MusicDefinition(AudioManager.SoundName.Music_Optimal,10),
            new MusicDefinition(AudioManager.SoundName.Music_Yerevan, 1),
            new MusicDefinition(AudioManager.SoundName.Music_Dark_Games, 2),
        };

        // SoundDefinitions make up our list of sounds - these parameters are descriptions of what the sounds are
        public static SoundDefinitions[] mSoundDef = new SoundDefinitions[]
        {
            new SoundDefinitions(SoundName.Test_Blank,1000,SoundPlayType.SingleShot, "", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false),
            new SoundDefinitions(SoundName.All_Gems,1000,SoundPlayType.SingleShot, "", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Jump,1000,SoundPlayType.SingleShot, "Jump", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Impact_Dirt,1000,SoundPlayType.SingleShot, "Impact_Dirt_Generic", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Impact_Grass,1000,SoundPlayType.SingleShot, "Impact_Grass", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Door_Open,1000,SoundPlayType.SingleShot, "Door Open", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Door_Unlocked,1000,SoundPlayType.SingleShot, "Door Unlocked", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, true, false, false),
            new SoundDefinitions(SoundName.BombTimer,1000,SoundPlayType.SingleShot, "Bomb Timer", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Fireworks,1000,SoundPlayType.SingleShot, "Fireworks", SoundBankEnum.Actions, "Distance", "Field_Of_View", false, false, false, true),
            new SoundDefinitions(SoundName.GunPickUp,1000,SoundPlayType.SingleShot, "Gun Pick Up", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.GunDrop,1000,SoundPlayType.SingleShot, "Gun Drop", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.DynamitePickUp,1000,SoundPlayType.SingleShot, "Dynamite Pick Up", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.MagnetClank,1000,SoundPlayType.SingleShot, "Magnet Clank", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, true, false, true),
            new SoundDefinitions(SoundName.CheckPoint,1000,SoundPlayType.SingleShot, "Check Point", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.KeyPickup,1000,SoundPlayType.SingleShot, "Key Pickup", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.KeyDropped,1000,SoundPlayType.SingleShot, "Key Dropped", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Pancaked,1000,SoundPlayType.SingleShot, "Pancake'd", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Inflate,1000,SoundPlayType.SingleShot, "Inflate", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Deflate,1000,SoundPlayType.SingleShot, "Deflate", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Falling,1000,SoundPlayType.SingleShot, "Falling", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.GoneSwimming,1000,SoundPlayType.SingleShot, "Gone Swimming", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.LEDSwitchOff,1000,SoundPlayType.SingleShot, "LED Switch OFF", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, true, false, true),
            new SoundDefinitions(SoundName.LEDSwitchOn,1000,SoundPlayType.SingleShot, "LED Switch ON", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, true, false, true),
            new SoundDefinitions(SoundName.Blink,1000,SoundPlayType.SingleShot, "Blink", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.EarsPopOut,1000,SoundPlayType.SingleShot, "Ears Pop Out", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.EarsFlap,1000,SoundPlayType.SingleShot, "Ears Flap", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.EarsWiggleShort,1000,SoundPlayType.SingleShot, "Ear Wiggle Short", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.MegaJump,1000,SoundPlayType.SingleShot, "Mega Jump", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.MegaJumpBasic,1000,SoundPlayType.SingleShot, "Mega Jump - Basic", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.IdleJumpEarRotation,1000,SoundPlayType.SingleShot, "Idle - Jump Ears Rotation", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.HeartAcquired,1000,SoundPlayType.SingleShot, "Heart Acquired", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.QuestionMarkBox,1000,SoundPlayType.SingleShot, "Question Mark Box", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Warping,1000,SoundPlayType.SingleShot, "Warping", SoundBankEnum.Actions, "Distance", "Field_Of_View", true, false, false, true),

            new SoundDefinitions(SoundName.OrbsFuseExpand,1000,SoundPlayType.SingleShot, "Orbs Fuse - Expand - Contract", SoundBankEnum.AnimatedSequences, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.OrbsFuseCritterPopUp,1000,SoundPlayType.SingleShot, "Orbs Fuse - Critter Pops Up", SoundBankEnum.AnimatedSequences, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.CrittersEndOfLevelSpinning,1000,SoundPlayType.SingleShot, "Critters End of Level - Spinning", SoundBankEnum.AnimatedSequences, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.CrittersEndOfLevelSuckedIn,1000,SoundPlayType.SingleShot, "Critters End of Level - Sucked In", SoundBankEnum.AnimatedSequences, "Distance", "Field_Of_View", true, false, false, true),

            new SoundDefinitions(SoundName.Boost_One_Shots,1000,SoundPlayType.SingleShot, "Boost_One_Shots", SoundBankEnum.Boost, "Distance", "Field_Of_View", true, false, false, true),

            new SoundDefinitions(SoundName.Gem_1_C, 1000, SoundPlayType.SingleShot, "Gem_1_C", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Gem_2_CS, 1000, SoundPlayType.SingleShot, "Gem_2_C#", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Gem_3_D, 1000, SoundPlayType.SingleShot, "Gem_3_D", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Gem_4_DS, 1000, SoundPlayType.SingleShot, "Gem_4_D#", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Gem_5_E, 1000, SoundPlayType.SingleShot, "Gem_5_E", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true,false,false,true),
            new SoundDefinitions(SoundName.Gem_6_F, 1000, SoundPlayType.SingleShot, "Gem_6_F", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Gem_7_FS, 1000, SoundPlayType.SingleShot, "Gem_7_F#", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Gem_8_G, 1000, SoundPlayType.SingleShot, "Gem_8_G", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Gem_9_GS, 1000, SoundPlayType.SingleShot, "Gem_9_G#", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Gem_10_A, 1000, SoundPlayType.SingleShot, "Gem_10_A", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Gem_11_Bb, 1000, SoundPlayType.SingleShot, "Gem_11_Bb", SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.LargeGem, 1000, SoundPlayType.SingleShot,"Gem Large",AudioManager.SoundBankEnum.Gem_Collection, "Distance", "Field_Of_View", true, false, false, true),
        
            new SoundDefinitions(SoundName.Combo_Start, 1000, SoundPlayType.SingleShot, "Combo Start", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, true),
            new SoundDefinitions(SoundName.Combo_Failed, 1000, SoundPlayType.SingleShot, "Combo Ends", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, true),
        
            new SoundDefinitions(SoundName.BallRolling, 1000, SoundPlayType.MultiStream, "Rolling Ball", SoundBankEnum.RollingBall, "Distance", "Field_Of_View", true, false, false, false),
            new SoundDefinitions(SoundName.Ball_Hyper_Speed_Loop, 1000, SoundPlayType.MultiStream, "Ball Hyper Speed Loop", SoundBankEnum.RollingBall, "Distance", "Field_Of_View", true, false, false, false),
            new SoundDefinitions(SoundName.RollingBallIce, 1000, SoundPlayType.MultiStream, "Rolling Ball Ice", SoundBankEnum.RollingBall, "Distance", "Field_Of_View", true, false, false, false),

            new SoundDefinitions(SoundName.Gun, 1000, SoundPlayType.SingleShot, "Gun", SoundBankEnum.Weapons, "Distance", "Field_Of_View", true, false, false, true),
            
            new SoundDefinitions(SoundName.GearLV1, 680, SoundPlayType.SingleStream, "EMTR_1", SoundBankEnum.EmittersLV1, "Distance", "Field_Of_View", true, true, false, true), //cue-
            new SoundDefinitions(SoundName.GearLV1B, 300, SoundPlayType.SingleStream, "EMTR_2", SoundBankEnum.EmittersLV1, "Distance", "Field_Of_View", true, false, false, true), //cue-
            new SoundDefinitions(SoundName.EMTR_Gear_Small, 600, SoundPlayType.MultiStream, "EMTR_Gear_Small", SoundBankEnum.EmittersCommon, "Distance", "Field_Of_View", true, true, false, true), //cue-
            new SoundDefinitions(SoundName.EMTR_Gear_Large, 600, SoundPlayType.MultiStream, "EMTR_Gear_Large", SoundBankEnum.EmittersCommon, "Distance", "Field_Of_View", true, true, false, true), //cue-

            new SoundDefinitions(SoundName.MorningStarImpact, 1000, SoundPlayType.SingleShot, "Morning Star Impact", SoundBankEnum.Impacts, "Distance", "Field_Of_View", true, false, false,true), //cue-
            new SoundDefinitions(SoundName.Rock_Shatter_Big, 1000, SoundPlayType.SingleShot, "Rock_Shatter_Big", SoundBankEnum.Impacts, "Distance", "Field_Of_View", true, true, false, true), //cue-
            new SoundDefinitions(SoundName.Barrel_Break, 1000, SoundPlayType.SingleShot, "Barrel Break", SoundBankEnum.Impacts, "Distance", "Field_Of_View", true, false, false, true), //cue-
            new SoundDefinitions(SoundName.RollerImpacts, 800, SoundPlayType.SingleShot, "Roller Impacts", SoundBankEnum.Impacts, "Distance", "Field_Of_View", true, true, false, true), //cue-
            new SoundDefinitions(SoundName.RailImpact, 1000, SoundPlayType.SingleShot, "Rail Impact", SoundBankEnum.Impacts, "Distance", "Field_Of_View", true, false, false, true), //cue-
            new SoundDefinitions(SoundName.PinballBouncer, 1000, SoundPlayType.SingleShot, "Pinball Bouncer", SoundBankEnum.Impacts, "Distance", "Field_Of_View", true, true, false, true), //cue-
            new SoundDefinitions(SoundName.RollerJrImpacts, 550, SoundPlayType.SingleShot, "Roller Jr. Impacts", SoundBankEnum.Impacts, "Distance", "Field_Of_View", true, true, false, true), //cue-
            new SoundDefinitions(SoundName.PinballBell, 1000, SoundPlayType.SingleShot, "Pinball Bell", SoundBankEnum.Impacts, "Distance", "Field_Of_View", true, true, false, true), //cue-
            new SoundDefinitions(SoundName.MetalBoxImpact, 1000, SoundPlayType.SingleShot, "Metal Box Impact", SoundBankEnum.Impacts, "Distance", "Field_Of_View", true, true, false, true), //cue-
            
            new SoundDefinitions(SoundName.Amb_Grassy, 1000, SoundPlayType.SingleStream, "Amb Grassy", SoundBankEnum.Ambience, "", "", false, false, false, false), //cue-
            new SoundDefinitions(SoundName.Amb_Frozen, 1000, SoundPlayType.SingleStream, "Amb Frozen", SoundBankEnum.Ambience, "", "", false, false, false, false), //cue-
            new SoundDefinitions(SoundName.Amb_Desert, 1000, SoundPlayType.SingleStream, "Amb Desert", SoundBankEnum.Ambience, "", "", false, false, false, false), //cue-
            new SoundDefinitions(SoundName.Amb_Island, 1000, SoundPlayType.SingleStream, "Amb Island", SoundBankEnum.Ambience, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Amb_Moon, 1000, SoundPlayType.SingleStream, "Amb Moon", SoundBankEnum.Ambience, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Amb_FE, 1000, SoundPlayType.SingleStream, "Amb FE", SoundBankEnum.Ambience, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Amb_ParallelWorld, 1000, SoundPlayType.SingleStream, "Amb Parallel World", SoundBankEnum.Ambience, "", "", false, false, false, false), //cue
        
            new SoundDefinitions(SoundName.Music_Positve_Notion, 1000, SoundPlayType.SingleStream, "Positive Notion", SoundBankEnum.Music, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Music_Electricity, 1000, SoundPlayType.SingleStream, "Electricity", SoundBankEnum.Music, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Music_Yerevan, 1000, SoundPlayType.SingleStream, "Yerevan", SoundBankEnum.Music, "", "", false, false, false, false),
            new SoundDefinitions(SoundName.Music_Dark_Games, 1000, SoundPlayType.SingleStream, "Dark Games", SoundBankEnum.Music, "", "", false, false, false, false),
            new SoundDefinitions(SoundName.Music_Minds_Eye, 1000, SoundPlayType.SingleStream, "Mind's Eye", SoundBankEnum.Music, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Music_Alpha_Mission, 1000, SoundPlayType.SingleStream, "Alpha Mission", SoundBankEnum.Music, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Music_EarthBound, 1000, SoundPlayType.SingleStream, "EarthBound", SoundBankEnum.Music, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Music_Eternal_Summer, 1000, SoundPlayType.SingleStream, "Eternal Summer", SoundBankEnum.Music, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Music_Grindhouse, 1000, SoundPlayType.SingleStream, "Grindhouse", SoundBankEnum.Music, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Music_Optimal, 1000, SoundPlayType.SingleStream, "Optimal", SoundBankEnum.Music,"","",false,false,false, false), //cue
            new SoundDefinitions(SoundName.Music_VampirePlayground, 1000, SoundPlayType.SingleStream, "Vampire Playground", SoundBankEnum.Music, "", "", false, false, false, false), //cue
            new SoundDefinitions(SoundName.Music_FE, 1000, SoundPlayType.SingleStream, "FE Music", SoundBankEnum.MusicFE, "", "", false, false, false, false), //cue
        
            new SoundDefinitions(SoundName.FireBlast, 1000, SoundPlayType.SingleShot, "Chimney Fire Blast", SoundBankEnum.EmittersCommon, "Distance", "Field_Of_View", true, true, false, true),
            new SoundDefinitions(SoundName.WarpPortal, 300, SoundPlayType.SingleShot, "Warp Portal", SoundBankEnum.EmittersCommon, "Distance", "Field_Of_View", true, true, false, true),
       
            new SoundDefinitions(SoundName.BombExplodes, 1000, SoundPlayType.SingleShot, "Bomb Explodes", SoundBankEnum.Explosions, "Distance", "Field_Of_View", true, false, false, true), //cue
            new SoundDefinitions(SoundName.Rocket_Blast_Off, 1000, SoundPlayType.SingleShot, "Rocket Blast Off", SoundBankEnum.Explosions, "Distance", "Field_Of_View", false, false, false, true), //cue
            new SoundDefinitions(SoundName.Bomb_Lands, 1000, SoundPlayType.SingleShot, "Bomb Lands", SoundBankEnum.Explosions, "Distance", "Field_Of_View", true, true, true, true), //cue
        
            new SoundDefinitions(SoundName.Fireball_Cannons, 1000, SoundPlayType.SingleShot, "Fireball Cannons", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.Boss_Cannon, 1000, SoundPlayType.SingleShot, "Boss Cannon", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.SlimeDestroy, 1000, SoundPlayType.SingleShot, "Slimer Destroyed", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.SlimeImpactPlayer, 1000, SoundPlayType.SingleShot, "Slimer Impact Player", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.SlimeSparking, 500, SoundPlayType.SingleShot, "", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.FireballFlyBy, 1000, SoundPlayType.SingleShot, "Fireball Fly-By", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, false), //cue
            new SoundDefinitions(SoundName.SpikyBallImpact, 1000, SoundPlayType.SingleShot, "Spiky Character Impact", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, false, false, true), //cue
            new SoundDefinitions(SoundName.BossImpact, 1000, SoundPlayType.SingleShot, "Boss Impact", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, false, false, true), //cue
            new SoundDefinitions(SoundName.BossDestroyed, 1000, SoundPlayType.SingleShot, "Boss Destroyed", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.GroundPound, 1000, SoundPlayType.SingleShot, "Ground Pound", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.FlameThrower, 800, SoundPlayType.SingleShot, "Flame Thrower", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.FlameThrowerShortBurst, 800, SoundPlayType.SingleShot, "Flame Thrower Short Burst", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.TurretTurning, 600, SoundPlayType.SingleShot, "Turret Turning", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.Flamed, 1000, SoundPlayType.SingleShot, "Flamed", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.EnemySpawn, 1000, SoundPlayType.SingleShot, "Enemy Spawn", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossLaser, 1000, SoundPlayType.SingleShot, "Ice Boss Lazer", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossGlassImpact, 1000, SoundPlayType.SingleShot, "Ice Boss Glass Impact", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossGlassShatter, 1000, SoundPlayType.SingleShot, "Ice Boss Glass Shatter", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossThruster, 1000, SoundPlayType.SingleShot, "Ice Boss Thruster", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossEngine, 1000, SoundPlayType.SingleShot, "Ice Boss Engine", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossImpactBump, 1000, SoundPlayType.SingleShot, "Ice Boss Impact Bump", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossImpactShot, 1000, SoundPlayType.SingleShot, "Ice Boss Shot", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossImpactShotLastTime, 1000, SoundPlayType.SingleShot, "Ice Boss Shot - Last Time", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossImpactExplodes, 1000, SoundPlayType.SingleShot, "Ice Boss Explodes", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.IceBossImpactCrashes, 1000, SoundPlayType.SingleShot, "Ice Boss Crashes", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.LightSabreArcing, 500, SoundPlayType.SingleShot, "Light Sabre Arcing", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.LightSabreImpactPlayer, 1000, SoundPlayType.SingleShot, "Light Sabre Impact Player", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.LightSabreRotating, 500, SoundPlayType.SingleShot, "Light Sabre Rotating", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.EnemyFlyer, 300, SoundPlayType.SingleShot, "Enemy Flyer", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, false), //cue
            new SoundDefinitions(SoundName.GrabberEmitterLooping, 600, SoundPlayType.SingleShot, "Grabber Emitter Looping", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.GrabberAttacks, 300, SoundPlayType.SingleShot, "Grabber Attacks", SoundBankEnum.Enemies, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.EnemyTurningTires, 800, SoundPlayType.SingleShot, "Turning Tires", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.EnemyRoller, 1000, SoundPlayType.SingleShot, "Roller", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.EnemyRollerJr, 800, SoundPlayType.SingleShot, "Roller Jr.", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.RollerDestroyed, 1000, SoundPlayType.SingleShot, "Roller Destroyed", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.ParasiteTurning, 500, SoundPlayType.SingleShot, "ParasiteTurning", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.BumperDestroyed, 1000, SoundPlayType.SingleShot, "Bumper Destroyed", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.RollerShot, 1000, SoundPlayType.SingleShot, "Roller Shot", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.ParasiteDestroy, 1000, SoundPlayType.SingleShot, "Parasite Destroyed", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.ParasiteImpactPlayer, 1000, SoundPlayType.SingleShot, "Parasite Impact Player", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue
            new SoundDefinitions(SoundName.ParasiteEngine, 1000, SoundPlayType.SingleShot, "Parasite Engine", SoundBankEnum.EnemiesRolling, "Distance", "Field_Of_View", true, true, false, true), //cue

            new SoundDefinitions(SoundName.FE_System_To_Planet, 1000, SoundPlayType.SingleShot, "System to Planet", SoundBankEnum.CameraPushes, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.FE_Planet_To_Planet, 1000, SoundPlayType.SingleShot, "Planet to Planet", SoundBankEnum.CameraPushes, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.FE_Planet_To_System, 1000, SoundPlayType.SingleShot, "Planet to System", SoundBankEnum.CameraPushes, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.FE_System_To_System, 1000, SoundPlayType.SingleShot, "System to System", SoundBankEnum.CameraPushes, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.FE_System_To_Title, 1000, SoundPlayType.SingleShot, "System to Title Camera Push", SoundBankEnum.CameraPushes, "Distance", "Field_Of_View", true, false, false, false), //cue
            new SoundDefinitions(SoundName.FE_Title_To_System, 1000, SoundPlayType.SingleShot, "Title to System Camera Push", SoundBankEnum.CameraPushes, "Distance", "Field_Of_View", true, false, false, false), //cue
            new SoundDefinitions(SoundName.Planet_Landing, 1000, SoundPlayType.SingleShot, "Planet Landing", SoundBankEnum.CameraPushes, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.Planet_Approaches_And_Lands, 1000, SoundPlayType.SingleShot, "Planet Approaches and Lands", SoundBankEnum.CameraPushes, "Distance", "Field_Of_View", true, false, false,false), //cue
        
            new SoundDefinitions(SoundName.TallyPoints, 1000, SoundPlayType.SingleShot, "Tally Points", SoundBankEnum.Stats, "Distance", "Field_Of_View", true, false, false,false), //cue
        
            new SoundDefinitions(SoundName.FE_Back, 1000, SoundPlayType.SingleShot, "Back", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.FE_Select, 1000, SoundPlayType.SingleShot, "Select", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.FE_Up, 1000, SoundPlayType.SingleShot, "Up", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.FE_Down, 1000, SoundPlayType.SingleShot, "Down", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.TimerCountdownHUD, 1000, SoundPlayType.SingleShot, "Timer Countdown HUD", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.FlyInGeneric, 1000, SoundPlayType.SingleShot, "Fly IN Generic", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false), //cue
            new SoundDefinitions(SoundName.FlyOutGeneric, 1000, SoundPlayType.SingleShot, "Fly OUT Generic", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false), //cue
            new SoundDefinitions(SoundName.FlyInEnd, 1000, SoundPlayType.SingleShot, "Fly In END", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false), //cue
            new SoundDefinitions(SoundName.TitleTextIn, 1000, SoundPlayType.SingleShot, "Title Text IN", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false), //cue
            new SoundDefinitions(SoundName.TitleTextOut, 1000, SoundPlayType.SingleShot, "Title Text OUT", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false), //cue
            new SoundDefinitions(SoundName.WidgetsFlyIn, 1000, SoundPlayType.SingleShot, "Widgets Fly IN", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.WidgetsFlyOut, 1000, SoundPlayType.SingleShot, "Widgets Fly OUT", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false,false), //cue
            new SoundDefinitions(SoundName.WidgetsLands, 1000, SoundPlayType.SingleShot, "Widget Lands", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false), // cue
            new SoundDefinitions(SoundName.LevelStartVFX, 1000, SoundPlayType.SingleShot, "Level Start VFX", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false,false), //cue

            new SoundDefinitions(SoundName.Text, 1000, SoundPlayType.SingleShot, "Text", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false),
            new SoundDefinitions(SoundName.TextBubbleIn, 1000, SoundPlayType.SingleShot, "Text Bubble - In", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false),
            new SoundDefinitions(SoundName.TextBubbleOut, 1000, SoundPlayType.SingleShot, "Text Bubble - Out", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false),
            new SoundDefinitions(SoundName.MedalAcquired, 1000, SoundPlayType.SingleShot, "Medal Acquired", SoundBankEnum.Hud_FE, "Distance", "Field_Of_View", true, false, false, false),
        
            new SoundDefinitions(SoundName.CrittersStartToDestroyForceField, 1000, SoundPlayType.SingleShot, "Critters Start To Destroy Force Field", SoundBankEnum.NIS, "Distance", "Field_Of_View", true, false, false, false),
            new SoundDefinitions(SoundName.ForceFieldExplodes, 1000, SoundPlayType.SingleShot, "Force Field Explodes", SoundBankEnum.NIS, "Distance", "Field_Of_View", true, false, false, false),
            new SoundDefinitions(SoundName.NISSequence1, 1000, SoundPlayType.SingleShot, "NIS 1 - Intro", SoundBankEnum.NIS, "Distance", "Field_Of_View", true, false, false, false),
        };

        //Used by the Ducker system to turn down volume over time
        public static LoopingDuckerDistanceDefinition[] mLoopingDuckers = new LoopingDuckerDistanceDefinition[]
        {
            //sound               min  max  duck
            new LoopingDuckerDistanceDefinition(SoundName.IceBossEngine, 200, 250, 80),
            new LoopingDuckerDistanceDefinition(SoundName.EnemyFlyer, 350, 500, 60),
            new LoopingDuckerDistanceDefinition(SoundName.EMTR_Gear_Small, 200, 400, 85),
            new LoopingDuckerDistanceDefinition(SoundName.EMTR_Gear_Large, 200, 400, 85),
            new LoopingDuckerDistanceDefinition(SoundName.GearLV1,200,400,0),
            new LoopingDuckerDistanceDefinition(SoundName.GearLV1B, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.FlameThrower, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.TurretTurning, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.IceBossLaser, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.IceBossThruster, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.IceBossEngine, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.LightSabreRotating, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.EnemyFlyer, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.GrabberEmitterLooping, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.EnemyTurningTires, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.EnemyRoller, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.EnemyRollerJr, 200, 400, 0),
            new LoopingDuckerDistanceDefinition(SoundName.ParasiteEngine, 200, 400, 0),
        };

        /// <summary>
        /// One envelope per DuckerType except None. The plain ones reach full duck in a millisecond
        /// and the Slow_ ones over two seconds. Total length is attack plus sustain plus release:
        /// Long lasts .001 + .7 + .65 = 1.351 s, and ExtraLong lasts 8.001 s.
        /// </summary>
        public static DuckerDefinition[] mDuckers = new DuckerDefinition[]{
            new DuckerDefinition( DuckerType.Short, 1, .001f, .1f, .2f),
            new DuckerDefinition( DuckerType.Medium, 1, .001f, .4f, .4f),
            new DuckerDefinition( DuckerType.Long, 1, .001f, .7f, .65f),
            new DuckerDefinition( DuckerType.ExtraLong, 1, .001f, 5f, 3f),

            new DuckerDefinition( DuckerType.Slow_Short, 1, 2f, .1f, .2f),
            new DuckerDefinition( DuckerType.Slow_Medium, 1, 2f, .4f, .4f),
            new DuckerDefinition( DuckerType.Slow_Long, 1, 2f, .7f, .65f),
            new DuckerDefinition( DuckerType.Slow_ExtraLong, 1, 2f, 5f, 3f)
        };

        /// <summary>
        /// Sixteen music ducker slots, created in LoadContent. When all are busy a new duck is
        /// dropped; overlapping ducks combine by taking the largest value in UpdateCommit.
        /// </summary>
        public ActiveDucker[] mActiveMusicDuckers = new ActiveDucker[mMaxDuckers];
        /// <summary>
        /// The same kind of slots for the boss ducker, which drives the Ice Boss Ducker global.
        /// </summary>
        public ActiveDucker[] mActiveBoss1Duckers = new ActiveDucker[mMaxDuckers];

        //Private vars
        ContentManager mContent;
        public AudioEngine mAudioEngine; // created by XNA - our audio engine class, loads XACT project, creates SoundBanks and WaveBanks
        /// <summary>
        /// Holds every wave bank: front-end in 0 to 5, back-end in 6 to 19, streaming in 20 to 22.
        /// </summary>
        WaveBank[] mWaveBank; // does the actually streaming of the waves - has defintions of the waves in XACT - this object is created by XNA, not us
        /// <summary>
        /// Set by LoadContent. Methods that read profile data, game boards or the renderer need it.
        /// </summary>
        MainGame mGame;

        //Public Vars
        public bool mAudioDebugPrints;
        /// <summary>
        /// Definition whose single-shot plays are recorded in mSingleShotDebugList for drawing.
        /// </summary>
        public SoundDefinitions mAudioDebugSingleShotEntry;
        /// <summary>
        /// Flat list of pairs: a boxed Vector3 position, then a boxed float lifetime starting at 1.
        /// Play appends, UpdateCommit counts down and removes, and DebugDraw draws. Entries must
        /// stay paired so that even indexes are positions.
        /// </summary>
        public List<object> mSingleShotDebugList = new List<object>();
        /// <summary>
        /// Number of players searched for the nearest listener; with 1, every sound uses player 0.
        /// </summary>
        public int mNumPlayers = 1;
        bool mButtonPressed = false;
        public int mArpeggioValue = 0;
        public GameBoard.CrystalTypes mArpeggioCrystalValue = GameBoard.CrystalTypes.None;
        /// <summary>
        /// Key 1 to 11 chooses the gem note in GetGemSounds. UpdateCommit pushes it to the Music
        /// Key global unless default pitch is on.
        /// </summary>
        public int mMusicKey = 1;
        /// <summary>
        /// Current front-end camera-push cue. SpeedWarpActive creates it once and then only drives
        /// its global; SpeedWarpInactive forgets it.
        /// </summary>
        public SoundInstance mFESpeedWarp = null;
        /// <summary>
        /// Parallel-world music, started and stopped by UpdateCommit.
        /// </summary>
        public SoundInstance mPortalWorldAudio = null;
        /// <summary>
        /// Last Speed Warp value as an integer, kept for the debug print.
        /// </summary>
        public int mSpeedWarpVel = 0;
        /// <summary>
        /// Where DebugDraw puts a marker; the zero vector hides it.
        /// </summary>
        public Vector3 mAudioDebugPosition = Vector3.Zero;

        //Music Key
        public int mGemSequence = -1;
        /// <summary>
        /// 0 plays mMediumGemSequence in UpdateCommit; any other value plays mLargeGemSequence.
        /// </summary>
        public int mGemSequenceType = 0;
        /// <summary>
        /// Seconds until the next gem note. It counts down and gains each step's post delay.
        /// </summary>
        public float mGemSequenceTimer;
        /// <summary>
        /// Piece whose position places the gem notes; when it is null, UpdateCommit uses fixed
        /// vectors.
        /// </summary>
        Pieces mGemPiece;

        /// <summary>
        /// While true, UpdateCommit lowers the music toward half volume.
        /// </summary>
        bool mDialogOn;
        /// <summary>
        /// Music volume multiplier that UpdateCommit keeps between .5 and 1.
        /// </summary>
        float mDialogFade = 1;

        /// <summary>
        /// Set by PauseAll and cleared by ResumeAll and StopAll.
        /// </summary>
        public bool mGlobalAudioPaused; // the entire game is globally paused
        /// <summary>
        /// Countdown to the next 3D refresh pass in UpdateCommit, reset to .05 s after each pass.
        /// </summary>
        public float mAudio3DUpdateTime;
        /// <summary>
        /// A twelve-step rise and fall over notes 1 to 7; GetArpeggioGemNumber wraps a combo count
        /// around it.
        /// </summary>
        public int[] kGemArpeggio = new int[] { 1, 2, 3, 4, 5, 6, 7, 6, 5, 4, 3, 2 };

        /// <summary>
        /// These five per-player arrays are sized by MainGame.kMaxPlayers, so every playerNo passed
        /// to the setters must be below it.
        /// </summary>
        public Vector3[] mCamPos = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mUpVector = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mForwardVector = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mPlayerOriginPos = new Vector3[MainGame.kMaxPlayers];
        public Vector3[] mPlayerCamRotation = new Vector3[MainGame.kMaxPlayers];

        /// <summary>
        /// Multiplies elapsed time while a medium sequence plays; 2 plays its notes twice as fast.
        /// </summary>
        public float mMediumGemTimeScalar = 1;
        /// <summary>
        /// Same for the large sequence.
        /// </summary>
        public float mLargeGemTimeScalar = 1;
        /// <summary>
        /// Set before LoadContentBE loads anything, so repeat calls return at once.
        /// </summary>
        public bool mBEContentLoadStarted;

        //Ducker enables
        public float mLoopingMusicDuckerVal;
        /// <summary>
        /// Also the starting capacity of the local variable lists in SetLocal.
        /// </summary>
        const int mMaxDuckers = 16; //There can only ever be 16 sounds playing
        /// <summary>
        /// Per-sound lookup built by UpdateDuckerReferences and indexed by (int)SoundName: which
        /// music ducker a sound starts.
        /// </summary>
        DuckerType[] mMusicDuckerDefReference = new DuckerType[(int)SoundName.NUM_SOUNDS];
        /// <summary>
        /// Matching distance thresholds, from GetDistanceRefToValueDucker.
        /// </summary>
        float[] mMusicDuckerDistDefReference = new float[(int)SoundName.NUM_SOUNDS];
        /// <summary>
        /// The same two tables for the boss ducker.
        /// </summary>
        DuckerType[] mBoss1DuckerDefReference = new DuckerType[(int)SoundName.NUM_SOUNDS];
        float[] mBoss1DuckerDistDefReference = new float[(int)SoundName.NUM_SOUNDS];

        /// <summary>
        /// Duck amount for the NIS to Ducker global. UpdateCommit moves it each frame toward 1
        /// while mAmbientFEDucked is true and toward 0 while it is false.
        /// </summary>
        public float mAmbFEDucker = 0;
        public bool mAmbientFEDucked = false;

        /// <summary>
        /// Radius around the player origin inside which inner-stereo sounds are forced to one side;
        /// DebugDraw shows it.
        /// </summary>
        public float mStereoToSurroundCircleRadius = .3f;

        /// <summary>
        /// Fade from 0 to 1 into the parallel world, driving the Music Warp global.
        /// </summary>
        public float mDarkMatterTimer;

        /// <summary>
        /// Ambience instance waiting for a timed stop, with its seconds left below; only one can
        /// wait at a time.
        /// </summary>
        SoundInstance mAmbienceTimedStop;
        float mAmbienceTimedStopTimer;

        /// <summary>
        /// Last volumes pushed to the categories; -1 makes the first UpdateCommit push all three.
        /// </summary>
        public int mLastSFXVolume = -1;
        public int mLastMusicVolume = -1;
        public float mLastAmbienceVolume = -1;
        /// <summary>
        /// True while Music Key holds mMusicKey rather than the default 1, so UpdateCommit pushes
        /// only on changes.
        /// </summary>
        public bool mInKey = true;

        /// <summary>
        /// When on, SetupSound prints the cue name and distance of sounds set up closer than
        /// mDebugSFXDisplayMinDist.
        /// </summary>
        public bool mDebugSFXTriggeredDisplay;
        public float mDebugSFXDisplayMinDist = 1000;
        public bool mDebugMusicIntensityChangeDisplay;
        /// <summary>
        /// Holds the last GetBallVelocity result when debug prints are on.
        /// </summary>
        float mDebugVelocity = 0;

        /// <summary>
        /// Only stores the content manager and allocates 6 + 14 + 3 = 23 empty wave bank slots;
        /// nothing can play until LoadContent.
        /// </summary>
        public AudioManager(ContentManager content)
        {
            mContent = content;            
            mWaveBank = new WaveBank[mFEWaveBanks.Length + mBEWaveBanks.Length + mStreamingWaveBanks.Length];
        }

        /// <summary>
        /// GetBallVelocity subtracts the minimum, then multiplies by the scale: a speed of 1 gives
        /// (1 - .27) × 47.25 ≈ 34.5.
        /// </summary>
        public const float kBallMinVelocity = .27f;
        public const float kBallScaleBallSpeed = 47.25f;
        /// <summary>
        /// Impact counterparts. kImpactScaleBallSpeed is also the threshold
        /// GetDistanceRefToValueDucker returns for Max50.
        /// </summary>
        public const float kImpactMinVelocity = .75f;
        public const float kImpactScaleBallSpeed = 50f;  
        /// <summary>
        /// Seconds for the Music Warp fade between 0 and 100.
        /// </summary>
        public const float kTimeToDarkMatterPan = 2.0f;//For switching between paralles

        public const float kGearEmitterSpeedRatio = 25f;

        public const float kSecondsBeforeReplayFEMusicMin = 00f;
        public const float kSecondsBeforeReplayFEMusicMax = 15f;

        public const float kSecondsFromBEMusicMin = 1f;
        public const float kSecondsFromBEMusicMax = 1f;

        public const float kSecondsFromCritterExplosion = 7.0f;

        /// <summary>
        /// Ambience category multiplier when the music is silent; see UpdateCommit.
        /// </summary>
        public const float kMaxAmbienceToMusicVolumeScale = 1.4f;

        public const string kAudioFolder = "Content/Audio/";
        /// <summary>
        /// Global settings file the AudioEngine is built from.
        /// </summary>
        public const string kSettingsFile = kAudioFolder + "Spinball_XACT_Project.xgs";

        /// <summary>
        /// Category names passed to AudioEngine.GetCategory; they must match the XACT project.
        /// </summary>
        public const string kCategorySFX = "SFX";
        public const string kCategoryMusic = "Music";
        public const string kCategoryAmbience = "Ambience";

        /// <summary>
        /// Must run once before any other audio call. It builds the engine and loads only the sound
        /// banks flagged mFERequired, plus the front-end and streaming wave banks. It then pushes
        /// every default global, creates all 32 ducker slots and fills the per-sound ducker tables.
        /// </summary>
        public void LoadContent(MainGame game)
        {
            mGame = game;            
            mAudioEngine = new AudioEngine(kSettingsFile);            

            //Create SoundBanks and WaveBanks
            for (int i = 0; i < mBankDef.Length; ++i)
            {
                if (mBankDef[i].mFERequired == true)
                {
                    // Back-end banks stay null here, so their sounds cannot be set up until
                    // LoadContentBE runs.
                    mBankDef[i].mBank = new SoundBank(mAudioEngine, kAudioFolder + mBankDef[i].mBankFileName);
                }
            }

            for (int i = 0; i < mFEWaveBanks.Length; i++)
            {
                mWaveBank[i] = new WaveBank(mAudioEngine, kAudioFolder + mFEWaveBanks[i]);
            }

            for (int i = 0; i < mStreamingWaveBanks.Length; i++)
            {
                // Index 6 + 14 + i places the streaming banks after both other groups. The extra
                // arguments open the file as a streaming wave bank at offset 0 with a packet size
                // of 64.
                mWaveBank[mFEWaveBanks.Length + mBEWaveBanks.Length + i] = new WaveBank(mAudioEngine, kAudioFolder + mStreamingWaveBanks[i],0,(short)64);
            }

            //audio global variables
            foreach(GlobalDefinitions it in mGlobalDef)
            {
                // After this the engine and each mGameValue agree, and SetGlobal keeps them in
                // step.
                mAudioEngine.SetGlobalVariable(it.mGlobalName,it.mGameValue);
            }

            //setup duckers
            for (int i = 0; i < mMaxDuckers; i++)
            {
                // Slots are created once and reused; a free slot is marked by a null definition,
                // not by removal.
                mActiveMusicDuckers[i] = new ActiveDucker();
                mActiveMusicDuckers[i].mDuckerDef = null;
            }
            for (int i = 0; i < mMaxDuckers; i++)
            {
                mActiveBoss1Duckers[i] = new ActiveDucker();
                mActiveBoss1Duckers[i].mDuckerDef = null;
            }
            // Uses only mMusicDuckers, mBoss1Duckers and the enum count, so it can run again after
            // those tables change.
            UpdateDuckerReferences();
        }

        /// <summary>
        /// Loads the remaining sound banks and the back-end wave banks, calling
        /// mGame.CheckAsyncStats after each load. LoadContent must already have created the engine.
        /// </summary>
        public void LoadContentBE()
        {
            if (mBEContentLoadStarted == true)
                return;

            // The flag is set before any load, so a second call, even one made during this one,
            // does nothing.
            mBEContentLoadStarted = true;
            for (int i = 0; i < mBankDef.Length; ++i)
            {
                if (mBankDef[i].mFERequired == false)
                {
                    mBankDef[i].mBank = new SoundBank(mAudioEngine, kAudioFolder + mBankDef[i].mBankFileName);                    
                    mGame.CheckAsyncStats();
                }
            }

            for (int i = 0; i < mBEWaveBanks.Length; i++)
            {
                // Offset by the front-end count, so it fills slots 6 to 19 between the front-end
                // and streaming banks.
                mWaveBank[mFEWaveBanks.Length + i] = new WaveBank(mAudioEngine, kAudioFolder + mBEWaveBanks[i]);
                mGame.CheckAsyncStats();
            }
        }

        /// <summary>
        /// Turns a distance band into a threshold compared with mDistanceSet. Max0 returns 1000000,
        /// above any mDistanceSet the distance scales in mSoundDef can produce, so it fires at any
        /// distance. Max50 returns kImpactScaleBallSpeed, which is 50.
        /// </summary>
        public float GetDistanceRefToValueDucker(DuckerDistanceType distanceType)
        {
            switch (distanceType)
            {
                case DuckerDistanceType.Max0: return 1000000;
                case DuckerDistanceType.Max50: return AudioManager.kImpactScaleBallSpeed;
                case DuckerDistanceType.Max100: return 100;
                case DuckerDistanceType.Max150: return 150;
                case DuckerDistanceType.Max200: return 200;
                case DuckerDistanceType.Max250: return 250;
                case DuckerDistanceType.Max300: return 300;
                case DuckerDistanceType.Max350: return 350;
                case DuckerDistanceType.Max400: return 400;
                case DuckerDistanceType.Max450: return 450;
                case DuckerDistanceType.Max500: return 500;
                case DuckerDistanceType.Max1000: return 1000;
                default: return 10000;
            }
        }

        //Builds per-sound lookup tables so ducker settings don't have to be searched every time a sound plays.
        public void UpdateDuckerReferences()
        {
            // For each sound, scans both ducker tables. A sound absent from a table gets None with
            // the Max250 default, 250. There is no break, so if a sound is listed twice the last
            // row wins.
            for (int i = 0; i < (int)SoundName.NUM_SOUNDS; i++)
            {
                DuckerType value = DuckerType.None;
                DuckerDistanceType distance = DuckerDistanceType.Max250;
                for (int j = 0; j < mMusicDuckers.Length; j++)
                {
                    if ((int)(mMusicDuckers[j].mSoundEnum) == i)
                    {
                        value = mMusicDuckers[j].mDuckerType;
                        distance = mMusicDuckers[j].mDistanceType;
                    }
                }

                mMusicDuckerDefReference[i] = value;
                mMusicDuckerDistDefReference[i] = GetDistanceRefToValueDucker(distance);

                value = DuckerType.None;
                distance = DuckerDistanceType.Max250;
                for (int j = 0; j < mBoss1Duckers.Length; j++)
                {
                    if ((int)(mBoss1Duckers[j].mSoundEnum) == i)
                    {
                        value = mBoss1Duckers[j].mDuckerType;
                        distance = mBoss1Duckers[j].mDistanceType;
                    }
                }
                mBoss1DuckerDefReference[i] = value;
                mBoss1DuckerDistDefReference[i] = GetDistanceRefToValueDucker(distance);
            }
        }

        /// <summary>
        /// Chooses the gem note cue for the current key. With default music pitch on it is always
        /// Gem_1_C; otherwise mMusicKey 5 gives Gem_5_E. A key outside 1 to 11 leaves NUM_SOUNDS,
        /// for which SetupSound returns null, and UpdateCommit then skips the note but still
        /// advances the sequence.
        /// </summary>
        public void GetGemSounds(out SoundName gem)
        {
            gem = SoundName.NUM_SOUNDS;

            if (mGame.mDefaultMusicPitch == true)
            {
                gem = SoundName.Gem_1_C;
                return;
            }

            switch (mMusicKey)
            {
                default: break;
                case 1:  gem = SoundName.Gem_1_C;  break;
                case 2:  gem = SoundName.Gem_2_CS; break;
                case 3:  gem = SoundName.Gem_3_D;  break;
                case 4:  gem = SoundName.Gem_4_DS; break;
                case 5:  gem = SoundName.Gem_5_E;  break;
                case 6:  gem = SoundName.Gem_6_F;  break;
                case 7:  gem = SoundName.Gem_7_FS; break;
                case 8:  gem = SoundName.Gem_8_G;  break;
                case 9:  gem = SoundName.Gem_9_GS; break;
                case 10: gem = SoundName.Gem_10_A; break;
                case 11: gem = SoundName.Gem_11_Bb; break;
            }
        }
        
        /// <summary>
        /// Starts a gem note sequence at step 0 with the timer at 0, so the first note plays on the
        /// next UpdateCommit with a positive time. seqNum -1 plays LargeGem at the piece with note
        /// mMediumGemSequence[0].mNote and picks the large sequence for CrystalLarge pieces; on
        /// that path piece must be non-null. Any other seqNum becomes the sequence type, and
        /// LargeGem is auditioned at distance 0, without a position and without being tracked.
        /// </summary>
        public void PlayBigGem(int seqNum, Pieces piece)
        {
            mGemSequence = 0;
            mGemSequenceType = 0;
            mGemSequenceTimer = 0;
            mGemPiece = piece;

            if (seqNum == -1)
            {
                if (mGemPiece.mPieceType == Pieces.PieceType.CrystalLarge)
                {
                    mGemSequenceType = 1;
                }

                SoundInstance sample = SetupSound(AudioManager.SoundName.LargeGem, mGemPiece.mPos, mGemPiece.mRot, mGemPiece.mHeight, mGemPiece.mRayCastHeight, mGemPiece.mGameBoard);
                SetLocal(sample, "Gem_Arpeggio", mMediumGemSequence[mGemSequence].mNote);
                Play(sample);
            }
            else
            {
                mGemSequenceType = seqNum;
                Audition(SoundName.LargeGem, 0);
            }
        }

        /// <summary>
        /// Ignores pieceType. comboValue must not be negative, because C# % keeps the sign and the
        /// index would fall below 0. A combo of 13 gives 13 % 12 = 1 and note 2.
        /// </summary>
        public int GetArpeggioGemNumber(int comboValue, GameBoard.CrystalTypes pieceType)
        {
            return kGemArpeggio[comboValue % kGemArpeggio.Length];
        }

        /// <summary>
        /// Searches mSoundDef linearly on every call without stopping at the first match, so a
        /// duplicate row would resolve to the last one. Returns -1 when the name has no row.
        /// </summary>
        public int GetSoundIdx(SoundName name) // does a lookup on the sound name to get the index in the mSoundDef array
        {
            int ret = -1;
            for (int i = 0; i < mSoundDef.Length; ++i)
            {
                if (mSoundDef[i].mSoundEnum == name)
                {
                    ret = i;
                }
            }
            return ret;
        }

        public void SetUpVector(Vector3 up, int playerNo)
        {
            mUpVector[playerNo] = up;
        }

        public void SetForwardVector(Vector3 forward, int playerNo)
        {
            mForwardVector[playerNo] = forward;
        }

        /// <summary>
        /// Only SingleStream and MultiStream sounds can report true; a SingleShot sound always
        /// returns false. It reads the logical mPlaying flags of registered instances, so lingering
        /// instances are never seen.
        /// </summary>
        public bool IsInstanceAlreadyPlaying(SoundName name)
        {
            int idx = GetSoundIdx(name);
            if (idx == -1) return false;
            if (mSoundDef[idx].mPlayType != SoundPlayType.SingleShot)
            {
                foreach (SoundInstance it in mSoundDef[idx].mInstanceList)
                {
                    if (it.mPlaying)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts a board-local position to world space. The position is scaled by the board,
        /// pushed outward by height plus the ray cast height in board units, then offset by the
        /// board centre, plus 100 on X in a parallel universe. For pos (1,0,0), scale 10, height .5
        /// and raycasty 2: (10,0,0) × (1 + .5 + .2) = (17,0,0) before the offsets. The raw pos then
        /// serves as the emitter up vector and rot as its forward.
        /// </summary>
        public SoundInstance SetupSound(SoundName name, Vector3 pos, Vector3 rot, float height, float raycasty, GameBoard board)
        {
            Vector3 parallelUniverseOffsets = Vector3.Zero;
            if (board.mLevelInfo.mParallelUniverse)
            {
                parallelUniverseOffsets = new Vector3(100, 0, 0);
            }
            return SetupSound(name, (pos * board.mScale) * (1 + height + raycasty / board.mScale) + board.mCenterPos + parallelUniverseOffsets, pos, rot);
        }
        /// <summary>
        /// Same conversion, passing a forced panning direction through.
        /// </summary>
        public SoundInstance SetupSound(SoundName name, Vector3 pos, Vector3 rot, float height, float raycasty, GameBoard board, SoundDirection dir)
        {
            Vector3 parallelUniverseOffsets = Vector3.Zero;
            if (board.mLevelInfo.mParallelUniverse)
            {
                parallelUniverseOffsets = new Vector3(100, 0, 0);
            }
            return SetupSound(name, (pos * board.mScale) * (1 + height + raycasty / board.mScale) + board.mCenterPos + parallelUniverseOffsets, pos, rot, dir);
        }
        /// <summary>
        /// Moves an existing instance using the same conversion. UpdateSoundPos adds the
        /// parallel-universe offset itself, so it is applied once either way.
        /// </summary>
        public void SetupSoundPosition(SoundInstance instance, Vector3 pos, Vector3 rot, float height, float raycasty, GameBoard board)
        {
            UpdateSoundPos(instance, (pos * board.mScale) * (1 + height + raycasty / board.mScale) + board.mCenterPos, pos, rot, board);
        }

        /// <summary>
        /// Only level 0 and gear 0 make a sound: the two gear cues start at the same point, without
        /// the parallel-universe offset. Both are SingleStream, so calling again stops the previous
        /// pair first.
        /// </summary>
        public void PlayGear(Vector3 pos, Vector3 rot, float height, float raycasty, GameBoard board, int gearNo)
        {            
            if (board.mLevelNo == 0 && gearNo == 0)
            {                
                SoundInstance sampleA = SetupSound(AudioManager.SoundName.GearLV1, (pos * board.mScale) * (1 + height + raycasty / board.mScale) + board.mCenterPos, pos, rot);
                Play(sampleA);

                SoundInstance sampleB = SetupSound(AudioManager.SoundName.GearLV1B, (pos * board.mScale) * (1 + height + raycasty / board.mScale) + board.mCenterPos, pos, rot);
                Play(sampleB);               
            }
        }

        /// <summary>
        /// Defaults the direction to None, so panning depends on the definition alone.
        /// </summary>
        public SoundInstance SetupSound(SoundName name, Vector3 pos, Vector3 audioDirection, Vector3 side)
        {
            return SetupSound(name, pos, audioDirection, side, SoundDirection.None);
        }

        /// <summary>
        /// Sets up cues before they are played
        /// </summary>
        public SoundInstance SetupSound(SoundName name, Vector3 pos, Vector3 audioDirection, Vector3 side, SoundDirection dir)
        {
            // Null means nothing will play: unknown names, and empty cue names such as Test_Blank,
            // All_Gems and SlimeSparking. Play and SetLocal accept null.
            int idx = GetSoundIdx(name);
            if (idx == -1) return null;
            if (mSoundDef[idx].mSoundName == "") return null;

            SoundInstance instance = new SoundInstance();
            instance.mDef = mSoundDef[idx];
            // mBank.mBank is null for a back-end bank until LoadContentBE runs, so sounds in such
            // banks must not be set up before then.
            Cue newCue = mSoundDef[idx].mBank.mBank.GetCue(mSoundDef[idx].mSoundName);
            instance.mCue = newCue;
            instance.mPlaying = false;
            instance.mPaused = false;
            instance.mDebugToggle = false;
            instance.mBeenPaused = false;
            // Far outside the -1 to 1 range of the dot product, so the first
            // SetupListenerPositions call always applies 3D.
            instance.mLastVectorScalar = 100; //just something big out there
            instance.mDirection = dir;

            // A lingering instance skips registration, so nothing in this class stops or updates
            // it later.
            if (!instance.mDef.mLingeringEffect)
            {
                // Keeps at most one tracked instance per single-stream sound. Earlier cues stop
                // with their authored release and the list is replaced, though any SoundInstance a
                // caller still holds keeps its mPlaying flag.
                if (mSoundDef[idx].mPlayType == SoundPlayType.SingleStream) // Single stream!
                {

                    if (mSoundDef[idx].mInstanceList.Count > 0)
                    {
                        foreach (SoundInstance it in mSoundDef[idx].mInstanceList)
                        {
                            it.mCue.Stop(AudioStopOptions.AsAuthored);
                        }
                        mSoundDef[idx].mInstanceList = new List<SoundInstance>();
                    }
                    mSoundDef[idx].mInstanceList.Add(instance);
                }
                else if (mSoundDef[idx].mPlayType == SoundPlayType.MultiStream) // Multi stream...
                {
                    mSoundDef[idx].mInstanceList.Add(instance);
                }
                else if (mSoundDef[idx].mPlayType == SoundPlayType.SingleShot) // single shot!
                {
                    mSoundDef[idx].mInstanceList.Add(instance);
                }
            }

            // Created on the first SetLocal call for a non-single-shot instance.
            instance.mLocalVarNames = null; //null out
            instance.mLocalVarValues = null; //null out

            //setup 3d instances here:
            instance.mPosition = pos;
            instance.mUp = audioDirection;
            instance.mForward = side;

            // Panning and distance variables are set before Play, so the cue starts with them;
            // both read the mPosition, mUp and mForward values set just above.
            SetupListenerPositions(instance);

            SetupDistances(instance);

            // A distance at or beyond mDebugSFXDisplayMinDist is not printed.
            if (mDebugSFXTriggeredDisplay && instance.mDistanceSet < mDebugSFXDisplayMinDist)
            {
                Console.WriteLine(instance.mCue.Name+"  Dist:"+instance.mDistanceSet);
            }

            return instance;
        }

        /// <summary>
        /// Compares squared distances to each player's origin, not the camera. Ties keep the lower
        /// index, and with one player it returns 0.
        /// </summary>
        public int GetClosetPlayerIdx(Vector3 pos)
        {
            int ret = 0;
            for (int i = 1; i < mNumPlayers; i++)
            {
                Vector3 post = mPlayerOriginPos[i] - pos;
                if (post.LengthSquared() < (mPlayerOriginPos[ret] - pos).LengthSquared())
                    ret = i;
            }
            return ret;
        }

        /// <summary>
        /// Applies XNA 3D panning from the nearest player's camera. Returns early for NoDirection,
        /// or for an unpanned definition with no direction. Inner-stereo sounds near the player,
        /// and Left or Right directions, replace the camera and emitter with a fixed layout.
        /// Apply3D is called only when the emitter's angle to the listener's forward changes
        /// enough.
        /// </summary>
        public void SetupListenerPositions(SoundInstance instance)
        {            
            //No 3D applied to sound, return
            if ((instance.mDef.mPanning == false && instance.mDirection == SoundDirection.None) || 
                instance.mDirection == SoundDirection.NoDirection)
                return;

            int idx = GetClosetPlayerIdx(instance.mPosition);
            AudioListener listenerA = new AudioListener();
            AudioEmitter emitter = new AudioEmitter();

            listenerA.Forward = mForwardVector[idx];
            listenerA.Up = mUpVector[idx];
            listenerA.Position = mCamPos[idx];
            listenerA.Velocity = new Vector3(0, 0, 0);

            // Both velocities are set to zero, so motion adds no pitch shift.
            emitter.DopplerScale = 10000; //cancels out Doppler
            emitter.Forward = instance.mForward;
            emitter.Up = instance.mUp;
            emitter.Position = instance.mPosition;
            emitter.Velocity = new Vector3(0, 0, 0);
            
            //Keep emitters on vectors when applying sounds intending to be in that forward direction
            bool forceLeft = false;
            bool forceRight = false;

            // Applies only to sounds without a forced direction.
            if (instance.mDirection == SoundDirection.None && instance.mDef.mInnerStereo)
            {
                // Inside the .3 radius, the sign of the offset along Cross(forward, up), the
                // listener's right, picks the side. Negative forces left; anything else forces
                // right, including a point exactly on the axis.
                if ((emitter.Position - mPlayerOriginPos[idx]).Length() < mStereoToSurroundCircleRadius)
                {
                    Vector3 cross = Vector3.Cross(listenerA.Forward, listenerA.Up);

                    if (Vector3.Dot(cross, emitter.Position - mPlayerOriginPos[idx]) < 0)
                    {
                        forceLeft = true;
                    }
                    else
                    {
                        forceRight = true;
                    }
                }
            }

            // The listener moves to the origin facing +X, and the emitter sits at (.5, 0, -.5), 45
            // degrees off to one side, so the camera no longer matters. The Right case mirrors Z.
            if (instance.mDirection == SoundDirection.Left || forceLeft)
            {
                listenerA.Forward = new Vector3(1, 0, 0);
                listenerA.Up = new Vector3(0, 1, 0);
                listenerA.Position = new Vector3(0, 0, 0);                
                emitter.Forward = new Vector3(1, 0, 0);
                emitter.Up = new Vector3(0, 1, 0);
                emitter.Position = new Vector3(.5f, 0, -.5f);
            }
            else if (instance.mDirection == SoundDirection.Right || forceRight)
            {
                listenerA.Forward = new Vector3(1, 0, 0);
                listenerA.Up = new Vector3(0, 1, 0);
                listenerA.Position = new Vector3(0, 0, 0);                
                emitter.Forward = new Vector3(1, 0, 0);
                emitter.Up = new Vector3(0, 1, 0);
                emitter.Position = new Vector3(.5f, 0, .5f);
            }

            //Calculates Pan
            Vector3 vector = listenerA.Position - emitter.Position;
            // If the emitter sits on the listener, normalizing the zero vector gives NaN. The
            // comparison below is then false and Apply3D is skipped.
            vector.Normalize();
            float dotWithForward = Vector3.Dot(vector, listenerA.Forward);

            // Only the forward component is compared, so a change below .025, for example from .9
            // to .92, keeps the cue's previous 3D settings.
            const float panningUpdateThreshold = .025f;
            if (Math.Abs(dotWithForward - instance.mLastVectorScalar) > panningUpdateThreshold)
            {
                instance.mLastVectorScalar = dotWithForward;
                instance.mCue.Apply3D(listenerA, emitter);
            }
        }

        /// <summary>
        /// Stores a new world position and orientation but leaves the cue untouched; for tracked
        /// instances, the 3D refresh in UpdateCommit applies it within .05 s. It also works out the
        /// looping ducker from the distance measured at the last refresh.
        /// </summary>
        public void UpdateSoundPos(SoundInstance instance, Vector3 pos, Vector3 audioDirection, Vector3 side, GameBoard board)
        {
            if (board.mLevelInfo.mParallelUniverse)
            {
                pos += new Vector3(100, 0, 0);
            }

            instance.mPosition = pos;
            instance.mUp = audioDirection;
            instance.mForward = side;

            //Is a Ducker
            for (int i = 0; i < mLoopingDuckers.Length; i++)
            {
                // Each matching row within its max distance overwrites mLoopingMusicDuckerVal
                // rather than combining with it. For EMTR_Gear_Small (200, 400, 85) at distance
                // 300, the fraction is 1 - 100 / 200 = .5 and the duck is .425; at 100 the
                // fraction is capped at 1 and gives .85. UpdateCommit clears the value each frame,
                // so this must run every frame to hold a duck.
                if (instance.mDef.mSoundEnum == mLoopingDuckers[i].mSoundName)
                {
                    if (instance.mDistanceSet < mLoopingDuckers[i].mMaxDist)
                    {
                        mLoopingMusicDuckerVal = Math.Min(1, 1 - (instance.mDistanceSet - mLoopingDuckers[i].mMinDist) / (mLoopingDuckers[i].mMaxDist - mLoopingDuckers[i].mMinDist));

                        // Converts percent to a fraction, so 85 becomes .85 of a full duck.
                        mLoopingMusicDuckerVal *= mLoopingDuckers[i].mDuckingAmount / 100;
                    }
                }
            }
        }

        /// <summary>
        /// The same looping-ducker step as UpdateSoundPos, without moving the sound, for emitters
        /// that stay put but must keep ducking the music each frame.
        /// </summary>
        public void UpdateMusicDucker(SoundInstance instance)
        {
            //Is a Ducker
            for (int i = 0; i < mLoopingDuckers.Length; i++)
            {
                if (instance.mDef.mSoundEnum == mLoopingDuckers[i].mSoundName)
                {
                    if (instance.mDistanceSet < mLoopingDuckers[i].mMaxDist)
                    {
                        mLoopingMusicDuckerVal = Math.Min(1, 1 - (instance.mDistanceSet - mLoopingDuckers[i].mMinDist) / (mLoopingDuckers[i].mMaxDist - mLoopingDuckers[i].mMinDist));

                        mLoopingMusicDuckerVal *= mLoopingDuckers[i].mDuckingAmount / 100;
                    }
                }
            }
        }

        /// <summary>
        /// Takes effect at the next SetupListenerPositions, which UpdateCommit runs on its refresh
        /// pass.
        /// </summary>
        public void SetSoundDirection(SoundInstance instance, SoundDirection direction)
        {
            instance.mDirection = direction;
        }

        /// <summary>
        /// Finds the global by name and pushes the value to the engine only while game control is
        /// on, but always records it as mGameValue. An unlisted name throws, so every string used
        /// here must appear in mGlobalDef.
        /// </summary>
        public void SetGlobal(String varName, float value)
        {
            foreach (GlobalDefinitions it in mGlobalDef)
            {
                if (it.mGlobalName == varName)
                {
                    if (it.mGameControl)
                    {
                        mAudioEngine.SetGlobalVariable( varName,value);
                    }
                    it.mGameValue = value;
                    return;
                }
            }
            throw new Exception("Cannot find global");
        }

        /// <summary>
        /// Pushes the game or debug value again after mGameControl changes.
        /// </summary>
        public void SetGlobalControl(GlobalDefinitions def)
        {
            if (def.mGameControl)
            {
                mAudioEngine.SetGlobalVariable(def.mGlobalName, def.mGameValue);
            }
            else
            {
                mAudioEngine.SetGlobalVariable(def.mGlobalName, def.mDebugValue);
            }
        }

        /// <summary>
        /// Sets the cue variable at once. For non-single-shot instances it also keeps the name and
        /// latest value, updating an existing entry in place or appending a new one. A null
        /// instance does nothing.
        /// </summary>
        public void SetLocal(SoundInstance cue, String varName, float value)
        {
            if (cue != null)
            {
                cue.mCue.SetVariable(varName, value);

                if (cue.mDef.mPlayType != SoundPlayType.SingleShot)
                {
                    if (cue.mLocalVarNames == null)
                    {
                        cue.mLocalVarNames = new List<String>(mMaxDuckers);
                        cue.mLocalVarValues = new List<float>(mMaxDuckers);
                    }
                    else
                    {
                        for (int i = 0; i < cue.mLocalVarNames.Count; i++)
                        {
                            if (cue.mLocalVarNames[i] == varName)
                            {
                                cue.mLocalVarValues[i] = value;
                                return;
                            }
                        }
                    }

                    cue.mLocalVarNames.Add(varName);
                    cue.mLocalVarValues.Add(value);
                }

            }
        }

        /// <summary>
        /// Any local variable that controls the current Intensity of a music track should use this function.
        /// </summary>
        public void SetIntensity(SoundInstance cue, float intensity)
        {
            // The copy to the definition below reads cue.mDef, so unlike SetLocal this needs a
            // non-null instance.
            SetLocal(cue, "Intensity", intensity);
            cue.mDef.mLastIntensity = intensity;
        }

        /// <summary>
        /// Starts a music ducker of the given type directly, with no sound or distance check. The
        /// first mDuckers row of that type takes the first free slot; when all sixteen are busy,
        /// nothing happens. Boss duckers are not touched.
        /// </summary>
        public void CustomPerformDucker(DuckerType duckerType)
        {
            //Set music Duckers
            for (int i = 0; i < mDuckers.Length; i++)
            {
                if (mDuckers[i].mDuckerType == duckerType)
                {
                    for (int j = 0; j < mActiveMusicDuckers.Length; j++)
                    {
                        if (mActiveMusicDuckers[j].mDuckerDef == null)
                        {
                            mActiveMusicDuckers[j].mDuckerDef = mDuckers[i];
                            mActiveMusicDuckers[j].mDuckerTimer = 0;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the music and boss duckers tied to a sound, each at most once per call, when
        /// distance is within that sound's threshold. With a Max250 band, a sound at mDistanceSet
        /// 180 ducks and one at 300 does not. Each play takes its own slot, so rapid repeats stack
        /// until all sixteen are busy.
        /// </summary>
        public void PerformDuckers(SoundName soundEnum, SoundBankEnum bankEnum, float distance)
        {
            // All gem notes share the All_Gems entries in the ducker tables.
            if (bankEnum == AudioManager.SoundBankEnum.Gem_Collection)
            {
                soundEnum = SoundName.All_Gems;
            }
            //Set music Duckers
            if (mMusicDuckerDefReference[(int)soundEnum] != DuckerType.None)
            {
                if(distance <= mMusicDuckerDistDefReference[(int)soundEnum])
                {
                    for (int i = 0; i < mDuckers.Length; i++)
                    {
                        if (mDuckers[i].mDuckerType == mMusicDuckerDefReference[(int)soundEnum])
                        {
                            for (int j = 0; j < mActiveMusicDuckers.Length; j++)
                            {
                                if (mActiveMusicDuckers[j].mDuckerDef == null)
                                {
                                    mActiveMusicDuckers[j].mDuckerDef = mDuckers[i];
                                    mActiveMusicDuckers[j].mDuckerTimer = 0;
                                    break;
                                }
                            }
                            // Only the first mDuckers row of the type is tried.
                            break;
                        }
                    }
                }
            }

            //Set Boss1 Duckers
            if (mBoss1DuckerDefReference[(int)soundEnum] != DuckerType.None)
            {
                if(distance <= mBoss1DuckerDistDefReference[(int)soundEnum])
                {
                    for (int i = 0; i < mDuckers.Length; i++)
                    {
                        if (mDuckers[i].mDuckerType == mBoss1DuckerDefReference[(int)soundEnum])
                        {
                            for (int j = 0; j < mActiveBoss1Duckers.Length; j++)
                            {
                                if (mActiveBoss1Duckers[j].mDuckerDef == null)
                                {
                                    mActiveBoss1Duckers[j].mDuckerDef = mDuckers[i];
                                    mActiveBoss1Duckers[j].mDuckerTimer = 0;
                                    return;
                                }
                            }
                            return;
                        }
                    }
                }
            }
        }

        //Play a cue by actually activating the sound within it
        public void Play(SoundInstance cue)
        {
            // SetupSound returns null for sounds without a cue, so its result can be passed here
            // directly.
            if (cue == null) return;

            // Repeated calls while mPlaying is true do nothing.
            if (!cue.mPlaying)
            {
                // A disabled sound neither ducks nor sounds, yet is still marked playing below, so
                // Stop and the pause logic treat it as live.
                if (!cue.mDef.mDisabled)
                {
                    //Start any other sounds must play along with this (duckers)
                    PerformDuckers(cue.mDef.mSoundEnum, cue.mDef.mBank.mBankEnum, cue.mDistanceSet);

                    //And finally perform real activity
                    cue.mCue.Play();
                }

                cue.mPlaying = true;

                //Record positions for debugging
                if (cue.mDef.mPlayType == SoundPlayType.SingleShot && cue.mDef == mAudioDebugSingleShotEntry)
                {
                    // The marker's lifetime starts at 1.0 s and UpdateCommit counts it down.
                    mSingleShotDebugList.Add(cue.mPosition);
                    mSingleShotDebugList.Add(1.0f);
                }
            }
        }

        //This should only be called for debugging to review cues
        public void Audition(SoundName name, float distance)
        {
            // Auditions every definition with this name.
            for (int i = 0; i < mSoundDef.Length; i++)
            {
                SoundDefinitions def = mSoundDef[i];
                if (def.mSoundEnum == name)
                {
                    Audition(def, distance);
                }
            }
        }

        /// <summary>
        /// Debug playback outside the instance system. Single shots get a fresh cue that is never
        /// registered, so StopAll and PauseAll do not reach it, and their duckers fire even when
        /// the cue name is empty. Other play types toggle one cue per definition: the first call
        /// starts it and the next call stops it.
        /// </summary>
        public void Audition(SoundDefinitions def, float distance)
        {
            if (def.mPlayType == SoundPlayType.SingleShot)
            {
                // An empty cue name, such as All_Gems, plays nothing but still runs the ducker
                // step below.
                if (def.mSoundName != "")
                {
                    Cue newCue = def.mBank.mBank.GetCue(def.mSoundName);

                    if (def.mDistanceName != "")
                    {
                        newCue.SetVariable(def.mDistanceName, distance);
                    }

                    newCue.Play();
                }

                PerformDuckers(def.mSoundEnum, def.mBank.mBankEnum, distance);
                return;
            }

            if (def.mAuditionCue != null)
            {
                def.mAuditionCue.Stop(AudioStopOptions.AsAuthored);
                def.mAuditionCue = null;
                return;
            }

            def.mAuditionCue = def.mBank.mBank.GetCue(def.mSoundName);

            if (def.mDistanceName != "")
            {
                def.mAuditionCue.SetVariable(def.mDistanceName, distance);
            }

            def.mAuditionCue.Play();
        }

        /// <summary>
        /// Pausing through this method does not set mBeenPaused, so ResumeAll will not resume the
        /// cue.
        /// </summary>
        public void TogglePause(SoundInstance cue)
        {
            if (cue.mPaused)
            {
                cue.mPaused = false;
                cue.mCue.Resume();
            }
            else
            {
                cue.mPaused = true;
                cue.mCue.Pause();
            }
        }

        /// <summary>
        /// Acts only on instances marked playing, and clears the flag first, even when the sound is
        /// disabled or the cue has already ended. Immediate cuts the cue; otherwise it ends as
        /// authored in XACT. The instance stays in mInstanceList until UpdateCommit sees the cue
        /// stop.
        /// </summary>
        public void Stop(SoundInstance cue, bool immediate)
        {
            if (cue != null)
            {
                if (cue.mPlaying)
                {
                    cue.mPlaying = false;// For cues that are single shot we still mark them as stopped for tracking and removal purposes
                    if (!cue.mDef.mDisabled)
                    {
                        if (cue.mCue.IsPlaying)
                        {
                            if (immediate)
                            {
                                cue.mCue.Stop(AudioStopOptions.Immediate);
                            }
                            else
                            {
                                cue.mCue.Stop(AudioStopOptions.AsAuthored);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops and forgets every instance of definitions flagged mBatchStoppable, while music,
        /// ambience and the other non-batch rows keep playing. Instances that callers hold keep
        /// mPlaying true afterwards.
        /// </summary>
        public void StopAll()
        {
            // Also clears the global pause flag, but non-batch cues paused by PauseAll keep
            // mBeenPaused.
            mGlobalAudioPaused = false;
            foreach (SoundDefinitions it in mSoundDef)
            {
                if (it.mBatchStoppable)
                {
                    foreach (SoundInstance cueIt in it.mInstanceList)
                    {
                        if (cueIt.mPlaying)
                        {
                            cueIt.mCue.Stop(AudioStopOptions.AsAuthored);
                        }
                    }

                    it.mInstanceList = new List<SoundInstance>(); //clear out the list we don't need them any more as we've stopped
                }
            }
        }

        /// <summary>
        /// Only one ambience can wait: a second call replaces the first, which then never gets its
        /// timed stop. timer is in seconds; once it drops below 0, UpdateCommit stops the instance
        /// with its authored release.
        /// </summary>
        public void TimedStopAmbience(SoundInstance instance, float timer)
        {
            mAmbienceTimedStopTimer = timer;            
            mAmbienceTimedStop = instance;
        }

        /// <summary>
        /// Pauses every registered cue that is both marked and actually playing, except those in
        /// the Music bank, and flags them with mBeenPaused. Music_FE uses the MusicFE bank, so it
        /// is paused too.
        /// </summary>
        public void PauseAll()
        {
            foreach (SoundDefinitions it in mSoundDef)
            {
                foreach (SoundInstance cueIt in it.mInstanceList)
                {
                    if (cueIt.mPlaying && cueIt.mCue.IsPlaying && cueIt.mDef.mBank.mBankEnum != SoundBankEnum.Music)
                    {
                        cueIt.mCue.Pause();
                        cueIt.mBeenPaused = true;
                    }
                }
            }
            mGlobalAudioPaused = true;
        }

        public void SetDebugPosition(Vector3 pos)
        {
            mAudioDebugPosition = pos;
        }

        public void SetSingleShotEntry(SoundDefinitions def)
        {
            mAudioDebugSingleShotEntry = def;
        }

        /// <summary>
        /// Resumes only the cues PauseAll flagged, still skipping the Music bank.
        /// </summary>
        public void ResumeAll()
        {
            foreach (SoundDefinitions it in mSoundDef)
            {
                foreach (SoundInstance cueIt in it.mInstanceList)
                {
                    if (cueIt.mPlaying)
                    {
                        if (cueIt.mDef.mBank.mBankEnum != SoundBankEnum.Music)
                        {
                            if (cueIt.mBeenPaused)
                            {
                                cueIt.mCue.Resume();
                                cueIt.mBeenPaused = false;
                            }
                        }
                    }
                }
            }

            mGlobalAudioPaused = false;
        }

        public void SetDialogOn(bool dialog)
        {
            mDialogOn = dialog;
        }

        /// <summary>
        /// Disabling pauses each playing instance. Enabling fetches a new cue from the bank for
        /// each playing instance and calls Resume on it, replacing the paused cue.
        /// </summary>
        public void ToggleEnableState(SoundDefinitions def)
        {
            def.mDisabled = !def.mDisabled;
            if (def.mDisabled)
            {
                foreach (SoundInstance cueIt in def.mInstanceList)
                {
                    if (cueIt.mPlaying)
                    {
                        cueIt.mCue.Pause();
                    }
                }
            }
            else
            {
                foreach (SoundInstance cueIt in def.mInstanceList)
                {
                    if (cueIt.mPlaying)
                    {
                        cueIt.mCue = def.mBank.mBank.GetCue(def.mSoundName);
                        cueIt.mCue.Resume();
                    }
                }
            }
        }

        /// <summary>
        /// Listener position for that player, used for distance and panning.
        /// </summary>
        public void SetLookFromPosition(Vector3 pos, int playerNo)
        {
            mCamPos[playerNo] = pos;
        }

        /// <summary>
        /// Writes the cue's distance and orientation variables. The distance from the nearest
        /// player's camera is multiplied by 250 and clamped to 0 to 1000, so 2 units gives 500. Up
        /// to 1000 more is added when the emitter's up points away from the listener's up. The sum,
        /// capped at 1000, is scaled by 1000 / mDistanceScale and kept in mDistanceSet, and the cue
        /// gets at most 999. The angle is 0 when the player faces the emitter and 180 when it is
        /// behind, fading out near the player.
        /// </summary>
        private void SetupDistances(SoundInstance instance)
        {
            int idx = GetClosetPlayerIdx(instance.mPosition);

            float dist = (instance.mPosition - mCamPos[idx]).Length() * 250;
            dist = Math.Max(0, Math.Min(1000, dist));

            //Setup 'Distance' global
            if (instance.mDef.mDistanceName != "")
            {                
                Vector3 vector = instance.mPosition - mCamPos[idx];                
                vector.Normalize();

                // Aligned up vectors give (1 + 1) / 2 = 1 and a boost of 0; opposite ones give a
                // boost of 1, which pushes the sound 1000 farther away.
                float orientBoost = 1 - (Vector3.Dot(instance.mUp, mUpVector[idx]) + 1) / 2;
                float add = orientBoost * 1000;

                float calc = Math.Max(.01f, instance.mDef.mDistanceScale);
                // With dist 500, no boost and a scale of 300, as for WarpPortal: 500 × 1000 / 300
                // ≈ 1667 goes into mDistanceSet, while the cue receives 999.
                float setValue = (Math.Min(1000, dist + add)) * (1000 / calc);// microphone area 1 = 100
                instance.mDistanceSet = setValue;

                setValue = Math.Min(setValue, 999); // the outside distance = 1000        
                instance.mCue.SetVariable(instance.mDef.mDistanceName, (float)setValue);
            }

            //Setup 'Orietation Angle' global
            if (instance.mDef.mFacingDirectionName != "")
            {
                //Get Player Forward Angle, compare with emitter in 3d space.
                Vector3 emitterDirection = instance.mPosition - mPlayerOriginPos[idx];

                //Don't want the value to change drastically when in close proximity, just farther away
                float distScaleToLetCameraMatter = (dist - kOrientationAngleFadeMinDist) / (kOrientationAngleFadeMaxDist - kOrientationAngleFadeMinDist);
                // At distance 100, (100 - 50) / 150 ≈ .33. Anything at or below 50 gives 0, and
                // anything at or above 200 gives 1.
                distScaleToLetCameraMatter = Math.Max(0, Math.Min(1, distScaleToLetCameraMatter));

                emitterDirection.Normalize();

                //Scale Emitter direction according to orientation (0-180 degrees)
                float cosAngle = (Vector3.Dot(mPlayerCamRotation[idx], emitterDirection) + 1) / 2;

                // cosAngle maps the dot product from -1..1 to 0..1, so facing the emitter gives 0
                // degrees and facing away gives 180. With a dot of 0 at distance 100: (180 - 90) ×
                // .33 ≈ 30.
                float angle = (180 - (180 * cosAngle)) * distScaleToLetCameraMatter;

                instance.mCue.SetVariable(instance.mDef.mFacingDirectionName, (float)angle);

                instance.mFOVSet = angle;
                // Reads the cue's OrientationAngle variable back into the instance.
                instance.mOrientationAngle = instance.mCue.GetVariable("OrientationAngle");
            }
        }

        /// <summary>
        /// The per-frame audio step. Call it once per frame with elapsed seconds, after cameras,
        /// positions and looping ducks are updated, because it ends by committing everything
        /// through AudioEngine.Update. Its order is: timed ambience stop, music key, gem notes,
        /// dialog fade, category volumes, music and boss ducker globals, FE ambience duck,
        /// parallel-world music, debug markers, then the throttled 3D refresh.
        /// </summary>
        public void UpdateCommit(float time, MainGame game)
        {
            if (mAmbienceTimedStop != null)
            {
                mAmbienceTimedStopTimer -= time;
                // Stops the instance as authored, then forgets it.
                if (mAmbienceTimedStopTimer < 0)
                {
                    Stop(mAmbienceTimedStop, false);
                    mAmbienceTimedStop = null;
                }
            }

            // Any music volume above 0 turns default pitch off; nothing here turns it back on.
            if (mGame.mProfile.GetData().mMusicVolume > 0)
            {
                mGame.mDefaultMusicPitch = false;
            }

            // Pushes Music Key only when the default pitch setting changes: 1 while default pitch
            // is on, mMusicKey once it is off. A later change to mMusicKey alone is not pushed
            // here.
            if (mInKey && mGame.mDefaultMusicPitch == true)
            {
                mGame.mAudioManager.SetGlobal("Music Key", 1);
                mInKey = false;
            }
            else if (!mInKey && mGame.mDefaultMusicPitch == false)
            {
                mGame.mAudioManager.SetGlobal("Music Key", mMusicKey);
                mInKey = true;
            }
            
            //Update gem sequence
            if (mGemSequence != -1)
            {
                // Plays at most one note per frame. Starting from 0 with a frame of .016 s, the
                // timer goes to -.016, note 1 plays and .1 is added, leaving .084, so the next
                // note comes about six frames later. Leftover negative time carries over rather
                // than being lost.
                SoundName gemSoundName;
                if (mGemSequenceType == 0)
                {
                    mGemSequenceTimer -= time * mMediumGemTimeScalar;
                }
                else
                {
                    mGemSequenceTimer -= time * mLargeGemTimeScalar;
                }
                
                if (mGemSequenceTimer < 0)
                {
                    GetGemSounds(out gemSoundName);

                    SoundInstance nextMusicKeySound = null;

                    // With no piece, the notes play at fixed vectors, with Vector3.Up as the
                    // position.
                    if (mGemPiece != null)
                    {
                        nextMusicKeySound = SetupSound(gemSoundName, mGemPiece.mPos, mGemPiece.mRot, 
                                                        mGemPiece.mHeight, mGemPiece.mRayCastHeight, mGemPiece.mGameBoard);
                    }
                    else
                    {
                        nextMusicKeySound = SetupSound(gemSoundName, Vector3.Up, Vector3.Left, Vector3.Forward);
                    }

                    if (mGemSequenceType == 0)
                    {
                        if (nextMusicKeySound != null)
                        {
                            SetLocal(nextMusicKeySound, "Gem_Arpeggio", mMediumGemSequence[mGemSequence].mNote);
                            Play(nextMusicKeySound);
                        }

                        // After the eighth step the index becomes -1, which ends the sequence.
                        mGemSequenceTimer += mMediumGemSequence[mGemSequence].mPostDelay;
                        mGemSequence++;
                        if (mGemSequence == mMediumGemSequence.Length)
                        {
                            mGemSequence = -1;
                        }
                    }
                    else
                    {
                        if (nextMusicKeySound != null)
                        {
                            SetLocal(nextMusicKeySound, "Gem_Arpeggio", mLargeGemSequence[mGemSequence].mNote);
                            Play(nextMusicKeySound);
                        }

                        mGemSequenceTimer += mLargeGemSequence[mGemSequence].mPostDelay;
                        mGemSequence++;
                        if (mGemSequence == mLargeGemSequence.Length)
                        {
                            mGemSequence = -1;
                        }
                    }                    
                }
            }

            if (mDialogOn)
            {
                // At 2 per second, the music falls from full to half in .25 s and climbs back just
                // as fast.
                mDialogFade = Math.Max(.5f, mDialogFade - time * 2);
            }
            else
            {
                mDialogFade = Math.Min(1.0f, mDialogFade + time * 2); //volume down or up
            }

            //Audio Volume Changes
            if (mLastSFXVolume != game.mProfile.GetData().mSoundEffectsVolume)
            {
                // Profile volumes run from 0 to 100 and are divided by 100 for the category;
                // unchanged values are not pushed again.
                AudioCategory category = mAudioEngine.GetCategory(kCategorySFX);
                category.SetVolume(((float)game.mProfile.GetData().mSoundEffectsVolume) / 100);
                mLastSFXVolume = game.mProfile.GetData().mSoundEffectsVolume;
            }

            // Truncates: volume 75 with the dialog fade at .5 gives 37.
            int musicVol = (int)(game.mProfile.GetData().mMusicVolume * mDialogFade);

            if (mLastMusicVolume != musicVol)
            {
                AudioCategory category = mAudioEngine.GetCategory(kCategoryMusic);
                category.SetVolume(((float)musicVol) / 100);
                mLastMusicVolume = musicVol;
            }

            //Ambience gets louder as the music gets quieter
            float musicScale = musicVol / 100f;
            // Ambience is scaled by 1 at full music and by 1.4 at silent music, linearly in
            // between: ambience 80 with music 50 gives 80 × (.5 + .7) = 96, a category volume of
            // .96.
            float ambientVol = game.mProfile.GetData().mAmbienceVolume * (1f * musicScale + kMaxAmbienceToMusicVolumeScale * (1f - musicScale));

            // With float.Epsilon any change at all is pushed; the check only skips frames where
            // the value is unchanged.
            const float kAmbientUpdateThreshold = float.Epsilon;

            if (Math.Abs(mLastAmbienceVolume - ambientVol) > kAmbientUpdateThreshold)
            {
                AudioCategory category = mAudioEngine.GetCategory(kCategoryAmbience);
                category.SetVolume(((float)ambientVol) / 100);
                mLastAmbienceVolume = ambientVol;
            }

            //ducker updates
            float highestMusicDuckVal = 0;
            // Each active envelope advances here once per frame, and the loudest one wins.
            for (int i = 0; i < mMaxDuckers; i++)
            {
                if (mActiveMusicDuckers[i].mDuckerDef != null)
                {
                    highestMusicDuckVal = Math.Max(mActiveMusicDuckers[i].UpdateDuckerValue(time), highestMusicDuckVal);
                }
            }
            // The looping distance duck joins the comparison and is then cleared, so only a duck
            // refreshed during this frame counts next time.
            highestMusicDuckVal = Math.Max(mLoopingMusicDuckerVal, highestMusicDuckVal);

            // Sent as a value from 0 to 100.
            SetGlobal("Music Duker State", highestMusicDuckVal * 100);
            mLoopingMusicDuckerVal = 0;

            // The boss ducker uses timed envelopes only, with no looping part.
            float highestBoss1DuckVal = 0;
            for (int i = 0; i < mMaxDuckers; i++)
            {
                if (mActiveBoss1Duckers[i].mDuckerDef != null)
                {
                    highestBoss1DuckVal = Math.Max(mActiveBoss1Duckers[i].UpdateDuckerValue(time), highestBoss1DuckVal);
                }
            }

            SetGlobal("Ice Boss Ducker", highestBoss1DuckVal * 100);

            // While not ducked the value falls by time / 5, and while ducked it rises by the same
            // amount, so a full swing takes about five seconds. It stops changing once it passes 0
            // or 1.
            if (mAmbFEDucker > 0 && !mAmbientFEDucked)
            {
                mAmbFEDucker = Math.Min(1f, mAmbFEDucker - time / 5);
                SetGlobal("NIS to Ducker", mAmbFEDucker * 100);
            }
            else if(mAmbFEDucker < 1 && mAmbientFEDucked)
            {
                mAmbFEDucker = Math.Max(0f, mAmbFEDucker + time / 5);
                SetGlobal("NIS to Ducker", mAmbFEDucker * 100);
            }

            //Check Dark Matter World
            bool queueDarkMatterSwitch = false;

            // Counts if any player's board is in the parallel world.
            for (int i = 0; i < mGame.mNumPlayers; i++)
            {
                if (mGame.mGameBoards[i] != null && mGame.mGameBoards[i].IsInParallelWorld(i))
                {
                    queueDarkMatterSwitch = true;
                }
            }

            // Outside MainGame.GameState.Game the fade always runs back down, even in the parallel
            // world.
            if (queueDarkMatterSwitch == true && mGame.mGameState == MainGame.GameState.Game)
            {                               
                // Reaches 1 after kTimeToDarkMatterPan seconds; one second in, Music Warp is 50.
                mDarkMatterTimer = Math.Min(1.0f, mDarkMatterTimer + time / kTimeToDarkMatterPan);
                SetGlobal("Music Warp", (float)((float)mDarkMatterTimer * 100.0));

                // The portal music starts once per stay and stops as soon as the player leaves,
                // while Music Warp fades back down over two seconds.
                if (mPortalWorldAudio == null)
                {
                    mPortalWorldAudio = mGame.mAudioManager.SetupSound(AudioManager.SoundName.Music_VampirePlayground, Vector3.Up, Vector3.Up, Vector3.Up);
                    Play(mPortalWorldAudio);
                }
            }
            else
            {
                // Falls at the same rate, floored at 0.
                mDarkMatterTimer = Math.Max(0, mDarkMatterTimer - time / kTimeToDarkMatterPan);
                SetGlobal("Music Warp", (float)((float)mDarkMatterTimer * 100.0));

                if (mPortalWorldAudio != null)
                {
                    Stop(mPortalWorldAudio, false);                    
                    mPortalWorldAudio = null;
                }
            }

            //Update Single Shot Debug Countdown     
            int removeId = -1;
            // Steps over the pairs, counting each lifetime down to 0.
            for (int i = 0; i < mSingleShotDebugList.Count; i += 2)
            {
                float val = Math.Max((float)mSingleShotDebugList[i + 1] - time, 0);
                mSingleShotDebugList[i + 1] = (object)val;
                if (val == 0)
                {
                    removeId = i;
                }
            }

            // Only the last expired pair is removed each frame. The two RemoveAt calls at the same
            // index drop the position, then the lifetime that slides into its place.
            if (removeId > -1)
            {
                mSingleShotDebugList.RemoveAt(removeId);
                mSingleShotDebugList.RemoveAt(removeId);
            }

            //Recalculating every emitter is too expensive every frame, so it is done 20 times a second.
            mAudio3DUpdateTime -= time;
            if (mAudio3DUpdateTime < 0)
            {
                foreach (SoundDefinitions it in mSoundDef)
                {
                    // At most one finished instance per sound is removed each pass, so several
                    // that finish together take several passes to clear.
                    int removeIdx = -1;
                    
                    for (int i = 0; i < it.mInstanceList.Count; i++)
                    {
                        SoundInstance cueIt = it.mInstanceList[i];

                        //Remove any instances that are not needed anymore
                        if (cueIt.mCue.IsPlaying == false)
                        {
                            // A cue the engine no longer reports as playing is treated as
                            // finished, even if mPlaying is still true.
                            removeIdx = i;
                        }
                        else if (cueIt.mPlaying && !it.mDisabled)
                        {
                            if (!it.mLingeringEffect) 
                            {                                
                                SetupListenerPositions(cueIt);
                                SetupDistances(cueIt);
                            }
                        }
                    }

                    if (removeIdx > -1)
                    {
                        it.mInstanceList.RemoveAt(removeIdx);
                    }
                }

                // Resets the countdown rather than subtracting from it, so any overshoot is
                // dropped and the pass runs at most once per frame, about every .05 s. The engine
                // Update that follows commits every variable, volume and 3D change made this
                // frame.
                mAudio3DUpdateTime = 0.05f;
            }

            //Where Xact Gets Commit'd
            mAudioEngine.Update();
        }

        /// <summary>
        /// Maps a ball speed into the Global_Ball_Speed range of 0 to 20000: speeds at or below .27
        /// give 0, and 1 gives about 34.5.
        /// </summary>
        public float GetBallVelocity(float vel)
        {
            vel = (vel - AudioManager.kBallMinVelocity) * AudioManager.kBallScaleBallSpeed;
            vel = Math.Min(20000, vel);
            vel = Math.Max(0, vel);
            if (mAudioDebugPrints) mDebugVelocity = vel;
            return vel;
        }

        /// <summary>
        /// On the first call after SpeedWarpInactive, it creates and plays the camera push for
        /// warpType, with FE_Speed_Warp reset to 0. Planet_Start and Planet_Exit create nothing, so
        /// the next call tries again. Every call then drives FE_Speed_Warp from transition, a
        /// progress value from 0 to 1.
        /// </summary>
        public void SpeedWarpActive(SpeedWarpType warpType, float transition)
        {
            if (mFESpeedWarp == null)
            {
                switch (warpType)
                {
                    case SpeedWarpType.System_To_Planet:
                        mFESpeedWarp = SetupSound(AudioManager.SoundName.FE_System_To_Planet, Vector3.Zero, Vector3.Up, Vector3.Forward);
                        break;
                    case SpeedWarpType.Planet_To_Planet:
                        mFESpeedWarp = SetupSound(AudioManager.SoundName.FE_Planet_To_Planet, Vector3.Zero, Vector3.Up, Vector3.Forward);
                        break;
                    case SpeedWarpType.Planet_To_System:
                        mFESpeedWarp = SetupSound(AudioManager.SoundName.FE_Planet_To_System, Vector3.Zero, Vector3.Up, Vector3.Forward);
                        break;
                    case SpeedWarpType.System_To_System:
                        mFESpeedWarp = SetupSound(AudioManager.SoundName.FE_System_To_System, Vector3.Zero, Vector3.Up, Vector3.Forward);
                        break;
                    case SpeedWarpType.System_To_FE:
                        mFESpeedWarp = SetupSound(AudioManager.SoundName.FE_System_To_Title, Vector3.Zero, Vector3.Up, Vector3.Forward);
                        break;
                    case SpeedWarpType.FE_To_System:
                        mFESpeedWarp = SetupSound(AudioManager.SoundName.FE_Title_To_System, Vector3.Zero, Vector3.Up, Vector3.Forward);
                        break;
                }

                if (mFESpeedWarp != null)
                {
                    SetGlobal("FE_Speed_Warp", 0);
                    Play(mFESpeedWarp);
                    mSpeedWarpVel = 0;
                }
            }
            
            if (mFESpeedWarp != null && mFESpeedWarp != null)
            {
                // Compresses the second half: a transition of .5 stays .5, .75 becomes 1, and
                // anything above that is capped at 1.
                if(transition >= .5f)
                {
                    transition = Math.Min(1,(transition - .5f) * 2 + .5f);
                }
                // The sine rises from 0 at transition 0 to 100 at .5 and falls back to about 0 by
                // .75; a transition of .25 gives sin(.785) × 100 ≈ 70.7.
                float speedWarpVal = (float)Math.Sin((double)(transition * 3.1415f)) * 100;
                SetGlobal("FE_Speed_Warp", speedWarpVal);
                mSpeedWarpVel = (int)speedWarpVal;
            }
        }

        /// <summary>
        /// Plays without a position, at the origin; returns null when the sound has no cue.
        /// </summary>
        public SoundInstance Play(SoundName name)
        {
            SoundInstance ret = SetupSound(name, Vector3.Zero, Vector3.Up, Vector3.Forward);
            Play(ret);
            return ret;
        }

        /// <summary>
        /// Only drops the reference, so the next SpeedWarpActive starts a new push; the current cue
        /// is not stopped and plays out.
        /// </summary>
        public void SpeedWarpInactive()
        {
            if (mFESpeedWarp != null)
            {
                mFESpeedWarp = null;
            }
        }

        public void StartNewGame()
        {
        }

        public void DebugPrints(MainGame game)
        {
            // Shows the last integer Speed Warp value.
            if (mAudioDebugPrints)
            {
                game.DrawShadowedStringDebug("Speed Warp: " + mSpeedWarpVel, new Vector2(20, 20), Color.White);                
            }
        }

        /// <summary>
        /// Draws the debug marker, the inner-stereo radius around player 0 while the audio debug
        /// menu is on, and a sphere at each recorded single-shot position that fades with its
        /// lifetime.
        /// </summary>
        public void DebugDraw(MainGame game)
        {
            //Draw audio debug sphere
            if (mAudioDebugPosition.LengthSquared() != 0)
            {
                game.mRender.DrawFilledSphereRender(mAudioDebugPosition, .1f, 10, 0x800000FF);
            }

            //Draw stereo vs surround circle
            if (game.mDebug.mDebugMenuItem == (int)MainGame.DebugMenus.Audio && game.mDebug.mDebugMenuOn == (int)MainGame.DebugMenus.Audio)
            {
                game.mRender.DrawFilledSphereRender(mPlayerOriginPos[0], mStereoToSurroundCircleRadius, 10, 0x30003030);
            }

            //Draw Single Shot Trigger debug display
            for (int i = 0; i < mSingleShotDebugList.Count; i+=2)
            {
                uint alpha = (uint)(((float)mSingleShotDebugList[i + 1]) * 255);

                // Puts half the alpha in the top byte and the full alpha in the low byte: a
                // lifetime of 1 gives 255 and 0x7F0000FF, and a lifetime of .5 gives 127 and
                // 0x3F00007F.
                alpha = (alpha/2) << 24 | alpha;

                game.mRender.DrawFilledSphereRender((Vector3)mSingleShotDebugList[i], .1f, 10, alpha);
            }
        }
    }
}
