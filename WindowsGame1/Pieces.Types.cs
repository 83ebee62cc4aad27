/*
 * Declares the numbered vocabularies that piece code switches on: CollisionType, the reaction a
 * collision line or area triggers, and PieceType, the kind of each placed piece, plus two small
 * value records. Neither enum gives explicit values, so a member's number is its position counted
 * from None = 0. The trailing comments record those numbers; inserting or removing a member shifts
 * every later value and leaves those comments behind.
 */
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
        /// Values run from None = 0 to SlowDownPlayer = 71 without gaps; the trailing comments mark
        /// every fifth one.
        /// </summary>
        public enum CollisionType
        {
            None,		//0
            Wall,
            Teleport,
            Door,
            Wall_Moving,
            Bouncer,		//5
            CheckPoint,
            EndPoint,
            Crystal,
            Crystal_Floating,
            Item,		//10
            Item_Replaceable,
            ItemDisable,
            FloorOverHoleArea,
            HoleArea,
            IceArea,		//15
            SlipperyArea,
            SpawnArea,
            SpawnTriggerArea,
            /// <summary>
            /// Counting on from IceArea = 15, BossTrigger is 19.
            /// </summary>
            BossTrigger,
            HeightLine,		//20
            Step1,
            Step2,
            Step3,
            SpeedUpTrigger,
            EnemyArea,		//25
            FallReturnArea,
            Enemy,
            EnemyNoJump,
            EnemyNoJumpCollide,
            PlayerOnly,		//30
            EnemyOnly,
            DoorClose,
            CameraNextIgnore,
            CameraNextSet,
            CameraSetPosition,		//35
            CameraSetRotation,
            CameraRevert,
            ArrowHUDDisable,
            ArrowHUDEnable,
            SpawnSmallBallEnable,		//40
            SpawnSmallBallDisable,
            SpawnLargeBallEnable,
            SpawnLargeBallDisable,
            TriggerParticles,
            FadeFloors,		//45
            CameraClip,
            PlayNIS,
            /// <summary>
            /// Here Appear comes before Disappear for both objects (48 to 51), the reverse of the
            /// PieceType order (37 to 40), so one enum cannot be mapped onto the other by adding a
            /// fixed offset.
            /// </summary>
            Object1Appear,
            Object1Disappear,
            Object2Appear,		//50
            Object2Disappear,
            ActivateRotation,
            BigWall,
            Tutorial,
            MusicIntensity,		//55
            CritterNext,
            DoorOpen,
            CritterHelp,
            TriggerTutorial,
            CameraZoom,		//60
            TriggerCheckpoint,
            BoostStop,
            EnviroFX,
            SpawnFlameEnable,
            SpawnFlameDisable,		//65
            SnowTrailStatus,
            FinishLine,
            Dialog,
            SquishCheck,
            ReversePlayer,		//70
            /// <summary>
            /// The last member, 71; a new member added after it takes 72 and shifts nothing.
            /// </summary>
            SlowDownPlayer,
        };

        /// <summary>
        /// Values run from None = 0 to OneShotPlatform = 400 with no gaps. Every member is
        /// implicit, so the number beside a member is only as good as the count of members above
        /// it.
        /// </summary>
        public enum PieceType
        {
            None,		//0

            //Walls
            Wall,		//1

            /// <summary>
            /// Draft is 2, EnemyRegion 3, Hole 4 and FloorOverHole 5, following straight on from
            /// Wall = 1.
            /// </summary>
            Draft,

            //Locks
            EnemyRegion,
            Hole,
            FloorOverHole,

            IceSection,
            SlipperySection,
            FallReturnLine,

            DoorNotifyRegion,

            EnemyNoCrossLine,

            /// <summary>
            /// Door1 to Door7 take 11 to 17 and the key doors take 18 to 20.
            /// </summary>
            Door1,
            Door2,
            Door3,
            Door4,
            Door5,
            Door6,
            Door7,

            DoorForKey_Red,
            DoorForKey_Green,
            DoorForKey_Blue,

            /// <summary>
            /// Value 21. Boss 2's worm pieces steer along curved lines of this type, turning onto
            /// another one at each end they reach.
            /// </summary>
            EnemyMoveLine,

            DoorCloseLine,	//22
            HolePatcher,

            //Teleport
            TeleportHole,	//24

            //Moving Blocks
            BlockRotate,		//25
            BlockMove,

            //Moving Floors
            FloorMove,	//27

            //Moving Blocks
            BlockRotateMetal,	//28
            /// <summary>
            /// Takes the value 29, one more than the number in its name. The same holds for
            /// WReserved118 (119), WReserved158 (159), WReserved169 (170) and WReserved185 to
            /// WReserved199 (186 to 200).
            /// </summary>
            WReserved28,

            //Moving Floors
            FloorRotate,	//30
            Spline_OneDir_StepOn,//31

            //Moving Floor
            Spline_BackForward,//32
            Spline_OneDir_Respawn,
            Spline_BackForward_Pause,

            Spline_OneDir_Loop,		//35

            //Moving Block
            Spline_Crush,//36

            Object1Disappear,//37
            Object1Appear,
            Object2Disappear,
            Object2Appear,

            /// <summary>
            /// Spawn_Area1 to Spawn_Area4 are 41 to 44; the matching Spawn_Trigger_Area1 to 5 are
            /// 51 to 55.
            /// </summary>
            Spawn_Area1,////41
            Spawn_Area2,
            Spawn_Area3,
            Spawn_Area4,

            Camera_SetPosLow,	//45
            Camera_SetPos,
            Camera_RevertPos,

            Camera_SetRot,
            Camera_RotNextIgnore,
            Camera_RotNextSet,

            Spawn_Trigger_Area1,//51
            Spawn_Trigger_Area2,
            Spawn_Trigger_Area3,
            Spawn_Trigger_Area4,
            Spawn_Trigger_Area5,

            Enemy_Clear_Door_Area,	//56

            Instruction_Area,
			/// <summary>
			/// Value 58, just before ArrowIndicator_Disable at 59.
			/// </summary>
			Enemy_Target_Area,

			//Since this comes from an area that switches to a PieceType,
			//I need to enumerate areas that can effect piece specific things, like ArrowHUD.
			ArrowIndicator_Disable,//59
			ArrowIndicator_Enable,

			/// <summary>
			/// Boss_Trigger1 to Boss_Trigger3 are 61 to 63. The boss checkpoint methods take
			/// checkpoint numbers 1 to 3, which their own comments tie to these triggers.
			/// </summary>
			Boss_Trigger1,        //61
			Boss_Trigger2,
            Boss_Trigger3,

            SectionHider,			//64

            TriggerTutorial,		//65

            CritterHelpStart,		//66

            CritterEndStart,		//67

            ItemEffectDisable,		//68

            MiniBossSetOrigin,		//69

            Boss_TriggerNIS,	//70

            /// <summary>
            /// HeightLine0 to HeightLine150 are 71 to 77; the number in each name is not its value.
            /// </summary>
            HeightLine0,	//71
            HeightLine10,
            HeightLine25,
            HeightLine50,
            HeightLine75,
            HeightLine100,	//76
            HeightLine150,


            /// <summary>
            /// StepWallHeight1 to 3 are 78 to 80.
            /// </summary>
            StepWallHeight1,	//78
            StepWallHeight2,
            StepWallHeight3,

            SmallBallStartSpawn,  //81
            SmallBallEndSpawn,

            LargeBallStartSpawn,
            LargeBallEndSpawn,      //84

            FireSection,      //85

			TriggerParticlesLine,	//86
			
			FadeOutFloors,		//87,  floors fade out from this line on
			FadeInFloors,		//88,  floors fade back in from this line on

			NoCritterWall,		//89

			PlaybackNIS,		//90

            /// <summary>
            /// The five neon walls are 91 to 95, in the order red, green, blue, purple, yellow.
            /// </summary>
            NeonWall_Red,		//91
            NeonWall_Green,	    //92
            NeonWall_Blue,	    //93
            NeonWall_Purple,	//94
            NeonWall_Yellow,	//95

            /// <summary>
            /// The music triggers in this group, named 30, 60 and 10, are 96 to 98; the ones named
            /// 50, 70 and 90 sit far later, at 167 to 169.
            /// </summary>
            MusicIntTrigger30,	//96
            MusicIntTrigger60,	//97
            MusicIntTrigger10,	//98

            CritterNextTrigger,	//99

            DoorOpenTrigger,		//100		line that opens a door

            /// <summary>
            /// Zoom levels run from 101 (Normal) to 105 (High).
            /// </summary>
            Game_Zoom_Normal,		//101
            Game_Zoom_15,
            Game_Zoom_30,
            Game_Zoom_45,
            Game_Zoom_High,		//105

            TriggerCheckpoint,		//106

            Light_LineSPOnly,		//107
            Light_LineMPOnly,
            Light_Line,		

            Boost_Stop,			//110

            /// <summary>
            /// The immediate tutorial lines are 111 to 114, the waiting ones 115 to 118.
            /// </summary>
            Tut_Jump_Imm,		//111
            Tut_Boost_Imm,
            Tut_Shoot_Imm,
            Tut_Boost_Ice_Imm,

            Tut_Jump_Wait,
            Tut_Boost_Wait,
            Tut_Boost_Ice_Wait,
            Tut_Boss1_Wait,

            WReserved118,

            Tutorial_Stop,		//120

            /// <summary>
            /// EnviroFX100 down to EnviroFX0 take 121 to 126 in falling name order.
            /// </summary>
            EnviroFX100,
            EnviroFX75,
            EnviroFX50,
            EnviroFX25,
            EnviroFX15,
            EnviroFX0,			//126
 
            SnowTrailEnable,	//127
            SnowTrailDisable,	//128
            
            FlameStart,			//129
            FlameStop,			//130

			/// <summary>
			/// The fade-out sets are 131 to 135 and the fade-in sets 136 to 140, so set n fades out
			/// at 130 + n and fades in at 135 + n.
			/// </summary>
			FloorFadeOutSet1,	//131
			FloorFadeOutSet2,	
			FloorFadeOutSet3,	
			FloorFadeOutSet4,	
			FloorFadeOutSet5,	//135

			FloorFadeInSet1,	
			FloorFadeInSet2,	
			FloorFadeInSet3,	
			FloorFadeInSet4,	
			FloorFadeInSet5,	//140

			/// <summary>
			/// The camera clip distances run 141 to 145, nearest first.
			/// </summary>
			CamClipVeryNear,	//141
			CamClipNear,		
			CamClipSomewhatNear,
			CamClipNormal,		
			CamClipFar,			//145

			/// <summary>
			/// The multiplayer finish lines are 146 to 150.
			/// </summary>
			MPFinishLine1,
			MPFinishLine2,	//147
			MPFinishLine3,
			MPFinishLine4,
			MPFinishLine5,

			/// <summary>
			/// Dialog1 to Dialog8 are 151 to 158.
			/// </summary>
			Dialog1,	//151
			Dialog2,	
			Dialog3,	
			Dialog4,	
			Dialog5,
			Dialog6,	//156
			Dialog7,	
			Dialog8,	//158

			WReserved158,

			MPPreFinishLine,		//160
			SquishCheckStart,		//161
			SquishCheckEnd,			//162
			VisualPlatformConnect,	//163
			VisualElectric,			//164

			VisualMoverBar,			//165

			/// <summary>
			/// Value 166. The CollisionType member of the same name is 67, so the two enums share
			/// names but not numbers.
			/// </summary>
			FinishLine,				//166

			MusicIntTrigger50,//167
			MusicIntTrigger70,
			MusicIntTrigger90,

            WReserved169,		//170

			/// <summary>
			/// FloorWall1 is 171 and Wall1 to Wall8 are 172 to 179.
			/// </summary>
			FloorWall1,	//171
            Wall1,
            Wall2,
            Wall3,
            Wall4,
            Wall5,
            Wall6,
            Wall7,
            Wall8,
            ColoredWall1,
			ColoredWall2,
            IngameTerrain1,
            RotateableWall,
            MoveWall1,
            HeightArea1,
            WReserved185,
            WReserved186,
            WReserved187,
            WReserved188,
            WReserved189,
            WReserved190,
            WReserved191,
            WReserved192,
            WReserved193,
            WReserved194,
            WReserved195,
            WReserved196,
            WReserved197,
            WReserved198,
            WReserved199,	//200

            //Points
            CheckPoint,                   	//201
            /// <summary>
            /// Value 202. When a boss is beaten, UpdateBossEnding drops one of these as the level
            /// exit, then reruns InitCustomPiece on the last EndPoint in the board's object list.
            /// </summary>
            EndPoint,            	//202
            RotatePoint,		//203
            RotatePointFast,
            RotatePointReverse,	
            Item_1Up,			//206
            Item_Clock,
            CritterPoint,
            Item_Heart,
            Item_Bomb,

            //Crystals
            Crystal_Blue,		//211
            /// <summary>
            /// The five plain crystals are 211 to 215 and the floating ones 216 to 218.
            /// </summary>
            Crystal_Green,
            Crystal_Red,
            Crystal_Yellow,
            Crystal_Purple,

            Crystal_Blue_Float,		//216
            Crystal_Green_Float,
            Crystal_Red_Float,

            //Player
            PlayerStartPoint,

            //More Items
            Item_Grow,             //220

            /// <summary>
            /// The rotating crystals are 221 to 226.
            /// </summary>
            Crystal_Blue_Rotate,
            Crystal_Blue_Rotate_Reverse,	
            Crystal_Green_Rotate,
            Crystal_Green_Rotate_Reverse,
            Crystal_Green_Rotate_Fast,	
            Crystal_Green_Float_High,

            //More Items
            Item_Boom,		//227

            /// <summary>
            /// The keys are 228 to 230. The key doors (18 to 20) and the door locks (338 to 340)
            /// keep the same red, green, blue order, at different offsets.
            /// </summary>
            Item_Key_Red,
            Item_Key_Green,
            Item_Key_Blue,			//230

            //Bouncers
            PinballBouncer,    					//231
            
            TriggerOncePlateRed,  //232
            TriggerOncePlateGreen,
            TogglePlateRed,       //234
            TogglePlateGreen,

            DisintegrateFloor,		//236

            Blockade,		//237

            SuperBreakBlock,		
            
            SlidingIceBlock, 	//239

            FlipPlate,          //240

            BigBallSpawner,    	//241

            CrazyBall,    		//242
            
            SmallBallSpawner,
            HeavyBallFollower,    	//244
            SpikeBall,  

            Enemy_FlameThrower,
            Item_FlameThrower,	//247
            Enemy_RedBlob,  //248
            Item_Fire,  //249

            PillarBlock,    				//250
            
            Enemy_Blob,  //251

            Enemy_Laser,  //252
            Enemy_Bird,  //253

            Enemy_LineMover,  //254

            Enemy_Spike,  //255
            Enemy_Rotating_Spike,  //256
            Enemy_Sucker,  //257
            Enemy_Shooter,  //258
			Enemy_CritterGrabber,  //259
			Enemy_Bomber,  //260

			SpeedUpBlock,  //261
			ArrowBlockFloorStart,  //262
			ArrowBlockFloor,  //263
			PushPuzzleBlock,  //264
			ArrowPassageBlock,	//265
			CrystalMedium,	        
			CrystalLarge,	        

			RotateMovePoint,	//268
			RotateMoveButton,	//269

			PuzzleSlideBlock,	//270

			/// <summary>
			/// Enemy_Boss1 to 5 are 271 to 275. Bosses 2 and 3 create their hidden body balls with
			/// their own type. Bosses 3 and 4 pass their type to HurtPlayer when they crush or
			/// squash a player.
			/// </summary>
			Enemy_Boss1,	  //271
			Enemy_Boss2,	  //272
			Enemy_Boss3,	  //273
			Enemy_Boss4,	  //274
			Enemy_Boss5,	  //275

			Ally1,	  	//276
			Ally2,	  	
			Ally3,	  	//278

			MiniBlock,	//279

			/// <summary>
			/// Value 280. GetBossTarget counts the pieces of this type and cycles through them by
			/// index modulo that count; with none on the board, bosses aim at the nearest player.
			/// </summary>
			BossTarget,  //280

			Tutorial1,	 //281
			Tutorial2,
			Tutorial3,
			Tutorial4,
			Tutorial5,
			Tutorial6,	 //286
			Tutorial7,	 //287

			MiniBoss1,	//288

			CheckpointDir,	//289

			CrystalBlueSlope,	// 290

			Transition_Moon1,	// 291
			Transition_Moon2,	
			Transition_Planet,	

			CameraPoint,	//294
			CameraRotate,

			Particle_Fire,	//296
			Particle_Door_Firework,	
			Particle_Sparkle,	//298

			CritterFloor,
			Magnet,	//300

			/// <summary>
			/// Bosses pre-build inactive pieces of these two types (status -1) through
			/// CreateBossProjectiles, to use as their bombs and shots.
			/// </summary>
			Projectile_Bomb,	//301
			Projectile_AirFire,

			Floor_TimedDisappear,		//303 

			OrderPlateGray,	//304
			OrderPlateGreen,	
			OrderPlateRed,	//306

			BoostBlock,	
			BoostBlockOrb,

			/// <summary>
			/// Value 309. The Portal class gives LargePortal (319) a wider particle swirl and a
			/// quad that shrinks with piece status; every other type it handles gets the smaller
			/// settings.
			/// </summary>
			Portal,	//309

			Item_BombAudioB,	//310

			MPPlayerBlock,
			MPToggleGreen,
			MPToggleRed,
			ToggleCounter,	//314

			BarrelProtectMatch,	//315
			BarrelExplode,
			BarrelProtected,

			PortalMachine,
			LargePortal,	//319

			NISDialogDest,

			FloorSet1,		//321
			FloorSet2,		
			FloorSet3,		
			FloorSet4,		
			FloorSet5,		//325

			PlatformSmall,
			PlatformMedium,
			PlatformLarge,	

			ShooterReversal,
			ShooterSlowdown,

			ElectricSpinDest,	//331
			ElectricSpinDual,		
			ElectricSpinTri,		
			ElectricSpinSingle,		

			MiniBoss2,		//335

			ConversionMachine,	

			FinalBossCrack,		//337

			DoorLock_Red,		//338
			DoorLock_Green,		
			DoorLock_Blue,		

			/// <summary>
			/// The floor triggers are 341 to 350 and the floors they pair with by number are 351 to
			/// 360.
			/// </summary>
			MPFloorTrigger1,		//341
			MPFloorTrigger2,		
			MPFloorTrigger3,		
			MPFloorTrigger4,		
			MPFloorTrigger5,
			MPFloorTrigger6,		
			MPFloorTrigger7,		
			MPFloorTrigger8,		
			MPFloorTrigger9,
			MPFloorTrigger10,

			MPFloor1,				//351
			MPFloor2,		
			MPFloor3,		
			MPFloor4,		
			MPFloor5,
			MPFloor6,				//356
			MPFloor7,		
			MPFloor8,		
			MPFloor9,
			MPFloor10,

			/// <summary>
			/// The passage triggers are 361 to 365 and the passage blocks 366 to 370.
			/// </summary>
			MPPassageTrigger1,		//361
			MPPassageTrigger2,		
			MPPassageTrigger3,		
			MPPassageTrigger4,		
			MPPassageTrigger5,

			MPPassageBlock1,		//366
			MPPassageBlock2,		
			MPPassageBlock3,		
			MPPassageBlock4,		
			MPPassageBlock5,

			/// <summary>
			/// The trigger boxes are 371 to 374.
			/// </summary>
			Spawn_Trigger_Box1,		//371
			Spawn_Trigger_Box2,		
			Spawn_Trigger_Box3,
			Spawn_Trigger_Box4,

			Projectile_Reverse,		//375
			Projectile_SlowDown,	

			SlidingRockBlock,		

			FloorPlateEmpty,		//378
			FloorPlateFull,	

			RockBlockTarget,	

			/// <summary>
			/// The area fill starts are 381 to 385.
			/// </summary>
			AreaFillStart1,			//381
			AreaFillStart2,		
			AreaFillStart3,		
			AreaFillStart4,		
			AreaFillStart5,	//385

			MovingBall,	//386
			Floor_TriggerRotate,
			Boss_SuckLighting,
			Projectile_Friendly,
			Water,
			Item_Ice,
			Item_Shield,
			Item_Reverse,
			Item_Teleport,
			Item_Shrink,
			Item_TimeSlow,
			Item_TimeFast,
			Item_Narrow,
			Item_BreakStar,
			/// <summary>
			/// The last member, 400.
			/// </summary>
			OneShotPlatform,



        };
        /// <summary>
        /// A value type: reading one out of a list or array gives a copy, so changes must be
        /// written back to take effect. It holds two positions, two heights, the owning piece and
        /// that piece's PieceInfo.
        /// </summary>
        public struct LineCollision
        {
            public Vector3 mPos;

            public Vector3 mPos2;

            public float mHeight;
            public float mHeight2;


            public Pieces piece;

            public PieceInfo pieceInfo;
        }

        /// <summary>
        /// A private value type with the same copy rule: a changed copy must be stored back to
        /// where it came from.
        /// </summary>
        struct RedEnemyBlobInfo
        {
            public Vector3 mOriginPosition;
            public float mTimer;
            public bool mActive;
        }
    }

}
