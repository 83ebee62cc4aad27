/*
 * Declares the shared art data and procedural mesh helpers of the partial ArtManager class:
 * per-world lighting presets, colour tables, model load batches and asset-name tables, plus vertex
 * formats and small holder types. Procedural geometry is built in two steps. First the quad,
 * triangle and door builders append vertices and indices to caller-owned lists while advancing a
 * shared lastIdx counter, optionally moving each point into board space with a GameBoard's scale
 * and centre. Then ConvertToArray uploads those lists to GPU buffers on the static mGraphics
 * device, wrapped in a CustomGenerateObject with a bounding sphere. AddProceduralHalfBox runs that
 * sequence from start to finish, and the static name tables list their worlds in a common order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using AnimLibrary;
using Microsoft.Xna.Framework.Storage;

namespace WindowsGame1
{
    public partial class ArtManager
    {
        public const int kMaxFloorLevels = 5;
        const int kNumLevelsPerWorld = 4;
        const int kSmallTriangleSubDivide = 25;
        /// <summary>
        /// Content path prefix that ends in the bare word level, with no trailing slash or digit.
        /// </summary>
        public const string kLevelArtName = "Art/levels/level";

        #region privates

        /// <summary>
        /// Each VertexBuffer in this group is paired with the IndexBuffer declared on the next
        /// line; an indexed mesh needs both buffers to be drawn.
        /// </summary>
        VertexBuffer mSmallSphereVertices;
        IndexBuffer mSmallSphereIndex;

        VertexBuffer mSmallSphereSideVertices;
        IndexBuffer mSmallSphereSideIndex;

        VertexBuffer mLargeSphereVertices;
        IndexBuffer mLargeSphereIndex;

        VertexBuffer mCylinderVertices;
        IndexBuffer mCylinderIndex;

        VertexBuffer mSkySphereVertices;
        IndexBuffer mSkySphereIndex;

        bool mLastAdded;
        Matrix mWorld;
        Matrix mWorldRender;

        Render mRender;

        Vector3 mCamPosition;

        MainGame mGame;

        /// <summary>
        /// ConvertToArray copies this reference into every object it builds, so it must be loaded
        /// before any procedural geometry is generated; objects built while it is still null keep a
        /// null effect.
        /// </summary>
        Effect mNormalMapEffect;

        /// <summary>
        /// Public editor flags, both off by default.
        /// </summary>
        public bool mEditorMoonDebug = false;

        public bool mEditorTransparencyDebug = false;

        #region LightingDefinitions

        /// <summary>
        /// Starts at (1,1,1,1). As a static field it is shared by every ArtManager, so a change
        /// made through one instance affects all of them.
        /// </summary>
        public static Vector4 mGlobalLightScale = new Vector4(1.0f,1.0f,1.0f,1.0f);
        /// <summary>
        /// One preset per world in the order the trailing comments give, 14 in all: seven main
        /// worlds, four seasons, then OFFICETEST, LIGHTING and GUI. Each passes a light direction,
        /// a white directional colour, an ambient colour, a white specular colour and a specular
        /// shininess, which ranges from 0.1 (space, winter) to 0.6 (toy, jungle). Through the
        /// LightingDefinition constructor and field defaults, every preset gets LightType Generic
        /// and specular power 16.
        /// </summary>
        public static LightingDefinition[] mLightingDefinitions = new LightingDefinition[]
        {
            new LightingDefinition(new Vector3(-0.6f, -0.8f, 0.5f), Color.White.ToVector3(), new Vector3(.7f, .58f, .43f), Color.White.ToVector3(), 0.3f), //overworld
            new LightingDefinition(new Vector3(-0.6f, -0.8f, 0.5f), Color.White.ToVector3(), new Vector3(.7f, .58f, .43f), Color.White.ToVector3(), 0.6f), //toy
            new LightingDefinition(new Vector3(-0.6f, -0.8f, 0.5f), Color.White.ToVector3(), new Vector3(.7f, .58f, .43f), Color.White.ToVector3(), 0.3f), //sea
            new LightingDefinition(new Vector3(-0.6f, -0.8f, 0.5f), Color.White.ToVector3(), new Vector3(.7f, .58f, .43f), Color.White.ToVector3(), 0.2f), //theater
            new LightingDefinition(new Vector3(-0.6f, -0.8f, 0.5f), Color.White.ToVector3(), new Vector3(.7f, .58f, .43f), Color.White.ToVector3(), 0.1f), //space
            new LightingDefinition(new Vector3(0f, -1.0f, 0f), Color.White.ToVector3(), new Vector3(.6f, .48f, .6f), Color.White.ToVector3(), 0.3f), //circus
            new LightingDefinition(new Vector3(-0.25f, -.85f, 0.5f), Color.White.ToVector3(), new Vector3(.8f, .73f, .52f), Color.White.ToVector3(), 0.6f), //jungle

            new LightingDefinition(new Vector3(-0.5f, -0.75f, 0.5f), Color.White.ToVector3(), new Vector3(.8f, .78f, .72f), Color.White.ToVector3(), 0.2f), //spring
            new LightingDefinition(new Vector3(-0.6f, -0.8f, 0.5f), Color.White.ToVector3(), new Vector3(.7f, .58f, .43f), Color.White.ToVector3(), 0.1f), //winter
            new LightingDefinition(new Vector3(-0.5f, -0.75f, 0.5f), Color.White.ToVector3(), new Vector3(.8f, .78f, .72f), Color.White.ToVector3(), 0.4f), //fall
            new LightingDefinition(new Vector3(1f, -0.25f, 0f), Color.White.ToVector3(), new Vector3(.25f, .58f, .78f), Color.White.ToVector3(), 0.5f), //summer

            new LightingDefinition(new Vector3(-0.4f, -0.5f, 1f), Color.White.ToVector3(), new Vector3(0.4f, 0.45f, 0.42f), Color.White.ToVector3(), 0.5f), //OFFICETEST
            new LightingDefinition(new Vector3(0f, -1.0f, 0f), Color.White.ToVector3(), new Vector3(.6f, .48f, .6f), Color.White.ToVector3(), 0.3f), //LIGHTING
            new LightingDefinition(new Vector3(-0.4f, -0.5f, 1f), Color.White.ToVector3(), new Vector3(0.4f, 0.45f, 0.42f), Color.White.ToVector3(), 0.5f), //GUI


        };
        #endregion
        LightingDefinition mProceduralDef;
        LightingDefinition mProceduralGlowDef;

        #endregion


        #region lists

        #region static colors

        /// <summary>
        /// Twelve RGBA colours in three groups of four: opaque red, opaque half-intensity green,
        /// and blue with alpha 0.95.
        /// </summary>
        public static Vector4[] mRailColorDefinitions = new Vector4[]{
            new Vector4(1, 0, 0, 1),
            new Vector4(1, 0, 0, 1),
            new Vector4(1, 0, 0, 1),
            new Vector4(1, 0, 0, 1),
            new Vector4(0, 0.5f, 0, 1),
            new Vector4(0, 0.5f, 0, 1),
            new Vector4(0, 0.5f, 0, 1),
            new Vector4(0, 0.5f, 0, 1),
            new Vector4(0,0,1,.95f),
            new Vector4(0,0,1,.95f),
            new Vector4(0,0,1,.95f),
            new Vector4(0,0,1,.95f),

        };
        /// <summary>
        /// Colours are given as 0-255 bytes and converted to 0-1 floats. For example, 235,144,27
        /// becomes about (0.92, 0.56, 0.11, 1), because the three-argument Color constructor sets
        /// alpha to full.
        /// </summary>
        public static Vector4[] mSpecialColorDefinitions = new Vector4[]{
            new Color( 235,144,27).ToVector4(),//goldenGorilla
            new Color(213,80,230).ToVector4(),
            new Color(100,180,180).ToVector4(),
    };
        #endregion


        #region model list
        /// <summary>
        /// Two load batches. Entry 0 has an empty name list and MODEL_MISSING as its fail name.
        /// Entry 1 loads the basic models from the Models folder with ASSET_FINITO_MESH as its fail
        /// name. Names, flip flags and renames are stored as separate parallel arrays; the flag
        /// array's trailing comments follow the name list entry for entry, so keep both in step
        /// when adding a model.
        /// </summary>
        public static ModelDefinitions[] mModelDef = new ModelDefinitions[]
        {
            #region DEFAULT
            new ModelDefinitions(
             "Models", //models path
             GlobalConstants.MODEL_MISSING, //fail string to check once finsihed loading models
             new string[] //list of models to load
             { 

             },
             new bool[]//list of flipped models to load
             {
                 false,
             },
             new string[]//renamed models
             {

             }),
            #endregion
            #region basic
            new ModelDefinitions(
            "Models", //models path
            GlobalConstants.ASSET_FINITO_MESH, //fail string to check once finsihed loading models
            new string[] //list of models to load
            { 
            GlobalConstants.ASSET_BACK_BIG_MADARRAY,
            GlobalConstants.ASSET_BACK_BIG01_8BIT_MESH,
            GlobalConstants.ASSET_BACK_BIG02_8BIT_MESH,
            GlobalConstants.ASSET_BACK_BIG03_8BIT_MESH,
            GlobalConstants.ASSET_BACK_BIG_PRETTY_MESH,
			GlobalConstants.ASSET_BACK_SMALL01_8BIT_MESH,
            GlobalConstants.ASSET_BACK_SMALL02_8BIT_MESH,
            GlobalConstants.ASSET_BACK_SMALL03_8BIT_MESH,
            GlobalConstants.ASSET_BACK_SMALL_PRETTY_MESH,   
            GlobalConstants.ASSET_FINITO_MESH,
            GlobalConstants.ASSET_JUNE_MESH,
            GlobalConstants.ASSET_SHOP_MESH,
            GlobalConstants.ASSET_TITLE_MESH, 
                GlobalConstants.ASSET_BACK_MOON_MESH,
                GlobalConstants.ASSET_BACK_MOON_MESH_TOP,
                GlobalConstants.ASSET_BACK_MOON_MESH_BOTTOM,
               GlobalConstants.ASSET_CHARACTERCARD_GORILLA_ACTION,
              "characterCardJungle1Action",
              "characterCardJungle2Action",
              "characterCardJungle3Action",
              "characterCardJungle4Action",
                "characterCardJungle5Action",

                GlobalConstants.ASSET_BONUS_CARD_MP,
              GlobalConstants.ASSET_CHARACTERCARD_FROGGIE,
              GlobalConstants.ASSET_CHARACTERCARD_HIPPO,
              GlobalConstants.ASSET_CHARACTERCARD_MONKEY,
              GlobalConstants.ASSET_CHARACTERCARD_TEMP,
              
              GlobalConstants.ASSET_COG_MESH,
               GlobalConstants.ASSET_WORM_SWITCH_MESH,
               GlobalConstants.ASSET_WORM_MESH,
               
              GlobalConstants.ASSET_DOOR_SCORE_BLOCKER_MESH,
              GlobalConstants.ASSET_DOOR_BONUS_1_5_MESH,
              GlobalConstants.ASSET_DOOR_BONUS_2_6_MESH,
              GlobalConstants.ASSET_DOOR_BONUS_3_7_MESH,
              GlobalConstants.ASSET_DOOR_BONUS_4_8_MESH,
               GlobalConstants.ASSET_CAMERABUTTON_FANCY_MESH,

              GlobalConstants.ASSET_1STBOX_MESH,
              GlobalConstants.ASSET_CANNONGREEN_MESH,
              GlobalConstants.ASSET_CANNONRED_MESH,
              GlobalConstants.ASSET_CANNONBROWN_MESH,
              GlobalConstants.ASSET_CANNONBLUE_MESH,
              GlobalConstants.ASSET_CANNONYELLOW_MESH,
              GlobalConstants.ASSET_CANNONPURPLE_MESH,
              GlobalConstants.ASSET_LAUNCHPAD_REDARROW_MESH,
              GlobalConstants.ASSET_LIFT_RAIL_5TILES_MESH,
               GlobalConstants.ASSET_BAD_PENALTY_BANANA_MESH,
              GlobalConstants.ASSET_GIFT_BONUS, 
              GlobalConstants.ASSET_GIFT_EXTRAPOINT,
                GlobalConstants.ASSET_COIN_MESH,
              GlobalConstants.ASSET_GOOD_GEMBLUE_MESH,
              GlobalConstants.ASSET_GOOD_GEMGREEN_MESH,
              GlobalConstants.ASSET_GOOD_GEMORANGE_MESH,
              GlobalConstants.ASSET_GOOD_GEMPINK_MESH,
              GlobalConstants.ASSET_GOOD_GEMPURPLE_MESH,
              GlobalConstants.ASSET_GOOD_GEMYELLOW_MESH,
              GlobalConstants.ASSET_BOMB_MESH,
              GlobalConstants.ASSET_POWERBOMB_MESH,
              GlobalConstants.ASSET_MEGABOMB_MESH,
              GlobalConstants.ASSET_UNIVERSALBOMB_MESH,
              GlobalConstants.ASSET_SCORE_MULT_MESH,
              GlobalConstants.ASSET_SCORE_MULT_LIVES_MESH,
            
              GlobalConstants.ASSET_MOVEBLOCK_L_RED_MESH,
              GlobalConstants.ASSET_MOVEBLOCK_L_BLUE_MESH,
              GlobalConstants.ASSET_MOVEBLOCK_L_GREEN_MESH,
              GlobalConstants.ASSET_MOVEBLOCK_L_BROWN_MESH,
              GlobalConstants.ASSET_MOVEBLOCK_L_YELLOW_MESH,
              GlobalConstants.ASSET_MOVEBLOCK_L_GREY_MESH,
              GlobalConstants.ASSET_MOVEBLOCK_XL_DARK_MESH,
              GlobalConstants.ASSET_MOVEBLOCK_XL_PURPLE_MESH,
              GlobalConstants.ASSET_LAND_MINE_MESH,

               GlobalConstants.ASSET_SHOP_ENTRANCE_MESH,
              GlobalConstants.ASSET_SWITCH_UPRIGHT_MESH,
              GlobalConstants.ASSET_SWITCH_SIDEWAYS_MESH,
              GlobalConstants.ASSET_SPINNER_BAR,
              GlobalConstants.ASSET_ICE_TRAP_MESH,
              GlobalConstants.ASSET_LION_MESH_ACTION,
              GlobalConstants.ASSET_MAGICAL_POOF_MESH,
              GlobalConstants.ASSET_GLOVES_BLACK_MESH,
              GlobalConstants.ASSET_GLOVES_BLUE_MESH,
              GlobalConstants.ASSET_GLOVES_YELLOW_MESH,
              GlobalConstants.ASSET_GLOVES_RED_MESH,
              GlobalConstants.ASSET_PLAYER_ARROW_MESH,
              GlobalConstants.ASSET_LION_BALL_MESH,
              GlobalConstants.ASSET_MINIJUNE_MESH,

              GlobalConstants.ASSET_1x2_TORUS_MESH, 
                GlobalConstants.ASSET_FAIR_WHEEL_BLUE,
                GlobalConstants.ASSET_FAIR_WHEEL_PINK,
                GlobalConstants.ASSET_FAIR_WHEEL_RED,
               GlobalConstants.ASSET_TEMPLE_SMALL_MESH,
                GlobalConstants.ASSET_TEMPLE_LARGE_MESH,

                //non frog models
                GlobalConstants.ASSET_TREE_PALM1_MESH,
                GlobalConstants.ASSET_TREE_PALM2_MESH,
                GlobalConstants.ASSET_TREE_PALM_SHORT_MESH,
                GlobalConstants.ASSET_TREE_BIG_MESH,
                GlobalConstants.ASSET_FLOWER_1_MESH,
                GlobalConstants.ASSET_FLOWER_2_MESH,
                GlobalConstants.ASSET_FLOWER_3_MESH,
                GlobalConstants.ASSET_FLOWER_4_MESH,
                GlobalConstants.ASSET_GRASS_1_MESH,
                GlobalConstants.ASSET_GRASS_2_MESH,
                GlobalConstants.ASSET_GRASS_3_MESH,
                GlobalConstants.ASSET_GRASS_4_MESH,
                GlobalConstants.ASSET_BUSH_MESH, 
                GlobalConstants.ASSET_ROCK_MESH,
                GlobalConstants.ASSET_TEMPLE_WALL_MESH,
                GlobalConstants.ASSET_ARCHWAY_MESH,
                GlobalConstants.ASSET_TEMPLE_ORB_BALL_MESH,
                GlobalConstants.ASSET_TEMPLE_ORB_TRIANGLE_MESH,
                GlobalConstants.ASSET_TEMPLE_COG_MESH,
                GlobalConstants.ASSET_TEMPLE_LARGE_TRIANGLE_MESH,
                GlobalConstants.ASSET_TEMPLE_LARGE_TRI_SLOPE_MESH,
                GlobalConstants.ASSET_TEMPLE_RAIL360_MESH,
                GlobalConstants.ASSET_TEMPLE_TUNNEL_180_MESH,
                GlobalConstants.ASSET_TEMPLE_TUNNEL_360_MESH,
                GlobalConstants.ASSET_TEMPLE_RAIL_TURN_180_MESH,


                //helpers 

                GlobalConstants.ASSET_PROCEDURALMARKER,
                GlobalConstants.ASSET_SPHERE,
                GlobalConstants.ASSET_TRIPLE_BOX_MESH,
                GlobalConstants.ASSET_BOX_MESH,
                GlobalConstants.ASSET_RAIL360_MESH,
                GlobalConstants.ASSET_RAMP24_MESH,
                GlobalConstants.ASSET_RAIL180TURN_MESH,
                GlobalConstants.ASSET_SLOPE15_MESH,
                GlobalConstants.ASSET_SLOPE30_MESH,
                GlobalConstants.ASSET_SLOPE45_MESH,
                GlobalConstants.ASSET_ARCH25_MESH,
                GlobalConstants.ASSET_CAMERABUTTON_MESH,
                GlobalConstants.ASSET_FAN_BLADES_MESH,
                GlobalConstants.ASSET_FAN_PADDLE_MESH,
                GlobalConstants.ASSET_SPRING1_MESH,
                GlobalConstants.ASSET_SPRING2_MESH,
                GlobalConstants.ASSET_SPRING3_MESH,
                GlobalConstants.ASSET_SPRING4_MESH,
                GlobalConstants.ASSET_GINDA_GLOW_MESH,
                GlobalConstants.ASSET_GINDA_MESH,
                GlobalConstants.ASSET_TEMPLE_LARGE_ARCH_MESH,
            
                GlobalConstants.ASSET_TORUS_MESH,
                GlobalConstants.ASSET_TEMPLE_ORB, 
                GlobalConstants.ASSET_BRIDGE_ROPETIP_MESH,
                GlobalConstants.ASSET_MOON_HALF_ORES_MESH,
            },

            new bool[]//list of flipped models to load
            {
                false, //back big
                false, 
                false, 
                false, 
                false, 
                false, 
                false,
                false,
                false, 
                false, //fin
                false, //june
                false, //shop
                false, //title
                false,//moon
                false, 
                false,
                false, //character card action
                false,
                false, 
                false,
                false, 
                false,
                false,

                

                false,//bonus card mp
                false,//frog card
                false, //hippo card
                false, //monkey
                false,//temp card
                false,//cog
                false,//worm switch
                 false,//wormf
                false,//scoreblooker
                false,//bonus door
                false,//bonusdor
                false,//bonusdoor
                false,//bonusdoor
                false,//cammerrabuttonfancy

                false,//1boxblock
                false,//gcann
                false,//rcann
                false,//browncan
                false,//bluecan
                false,//ycann
                false,//pcann
                false,//lpad
                false,//lift
                false,//bad
                false,//g
                false,//p2
                false,//coin
                false,//gem b
                false,//gemg
                false,//gemo
                false,//gemp
                false,//gemp
                false,//gemy
                false,//bomb
                false,//pBomb
                false,//mbomb
                false,//unibomb
                false,//mult
                false,//multlive

                //movables

                false,//mblockr
                false,//mblockb
                false,//mblockg
                false,//mblockbr
                false,//mblocky
                false,//mblockgr
                false,//mblockdrk
                false,//mblockpurp
                false,//mine

              
                false,//shop entr
                false,//upswitch
                false,//sideswitch
                false,//slinky
                false,//icetrap
                false,//lionaction
                false,//poof
                false,//blackgloves
                false,//blue
                false,//y
                false,//r
                false,//arrow
                false,//cannonball
                false,//runningjune
                false,//1x2ob
                false,//ferrisblue
                false,//pink
                false,//red
                false,//templesmall
                false,//templelarge
                false,//nonfrogtree

                false,//nonfrogtree
                false,//nonfrogtree
                false,//nonfrogbigtree
                false,//nonfrogroPink
                false,//nonfrogro
                false,//nonfrogroPurp
                false,//nonfrogroyellow
                false,//grass1
                false,//grass2
                false,//grass3
                false,//grass4
                false,//nonfrogbushrock4
                false,//nonfrogbushbig
                false,//nonfrogbushbig1
                false,//nonfrogbushbig2
                false,//nonfrogbushbig3
                false,//nonfrogbushbig4
                false,//nonfrogbushbig5
                false,//nonfrogbushbig6
                false,//nonfrogbushbig7
                false,//nonfrogbushbig8
                false,//nonfrogbushbig9
                false,//nonfrogbushbig10
                false,//nonfrogbushbig11
                false,//nonfrogbushbig12
                false,//nonfrogblakey
                false,//temple wall
                false,//archway
                false, //orb and cog puzzle
                false,
                false,
                false,//larger cog in ocean
                false,//large wheels
                false,//large s curve
                
                // pipe
                false,//temple rail 180
                false,//temple tunneltemple tunnel
                false,//temple tunnel 180
                false,//temple rail turn
                false,//marker
                
                false, //borders
                false, 
                false, 
                false,//rail
                false, //slope
                false, 
                false,  
                false,  
                false,  
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,//largearch
                false,
                // spinny com
                false,false,
                false,

               
            },
            new string[]
            {

            })
            #endregion
        };
        #endregion

        #region level names

        /// <summary>
        /// Three name sets. Set 0 holds full map names ending in _map or _Map, twelve entries:
        /// seven worlds, four seasons and office_map. Set 1 holds the matching prefixes ending in
        /// an underscore, spelled as they stand (junleworldLev_). Set 2 holds only the seven worlds
        /// plus office.
        /// </summary>
        public static LevelDefinitions[] mLevelModelNames = new LevelDefinitions[]
            {
                new LevelDefinitions(
                    new string[] { "overworld_map","toyworld_map","underwaterworld_map","theaterworld_map","spaceworld_map", "circusworld_map", "jungleworld_map",
                        "spring_Map","winter_Map","fall_Map","summer_Map"
			                 ,"office_map"
                            }
                    ),
                new LevelDefinitions(
                    new string[] { "overworldLev_","toyworldLev_","underwaterworldLev_","theaterworldLev_","spaceworldLev_", "circusworldLev_", "junleworldLev_",
                    "spring_","winter_","fall_","summer_"

			                 ,"office_"
                        }
                    ),

                   new LevelDefinitions(
                    new string[] { "overworld_map","toyworld_map","underwaterworld_map","theaterworld_map","spaceworld_map", "circusworld_map", "jungleworld_map"
			                 ,"office"
                            }
                    ),
            };
            /// <summary>
            /// World-select variants with eight names each, the seven worlds and office, without
            /// the season entries.
            /// </summary>
            public static LevelDefinitions[] mWorldSelectLevelModelNames = new LevelDefinitions[]
            {
                new LevelDefinitions(
                    new string[] { "overworld_map","toyworld_map","underwaterworld_map","theaterworld_map","spaceworld_map", "circusworld_map", "jungleworld_map"
			                 ,"office"
                            }
                    ),
                new LevelDefinitions(
                    new string[] { "overworldLev_","toyworldLev_","underwaterworldLev_","theaterworldLev_","spaceworldLev_", "circusworldLev_"
			                 ,"junleworldLev_","office_"
                        }
                    ),
            };



        #endregion

        #region header definitions

        #region rotation definitions

        /// <summary>
        /// A single set of twelve rotation prefixes in the same world order as the level names. The
        /// season entries reuse the bare season prefixes (spring_ and the rest) that also appear in
        /// the level, tilt and door tables.
        /// </summary>
        public static MoveDefinitions[] mRotationModelNames = new MoveDefinitions[]
        {
            new MoveDefinitions(new string[] {"overworldLevRot_","toyworldLevRot_","underwaterworldLevRot_","theaterworldLevRot_","spaceworldLevRot_",
            "circusworldLevRot_","junleworldLevRot_" ,"spring_","winter_","fall_","summer_", "officeRot_"})//floor list rotation

        };
        #endregion
        #region move definitions

        /// <summary>
        /// Tilt prefixes for walls, in that same twelve-entry world order.
        /// </summary>
        public static MoveDefinitions[] mMoveWallModelNames = new MoveDefinitions[]
        {
            new MoveDefinitions(new string[] { 
            "overworldLevTilt_",
            "toyworldLevTilt_",
            "underwaterworldLevTilt_",
            "theaterworldLevTilt_",
            "spaceworldLevTilt_",
            "circusworldLevTilt_",
            "junleworldLevTilt_",
            "spring_",
            "winter_",
            "fall_",
            "summer_",
            "officeTilt_",

            }),//wall list move


        };



        #endregion

        #region door definitions

        /// <summary>
        /// One DoorDefinitions whose jagged array has six rows, in the order single, dual,
        /// teleporter, selector, slot and dual slot. Each row repeats the twelve-world order, so
        /// mNames[row][world] selects a prefix. The season columns hold the same prefix in every
        /// row.
        /// </summary>
        public static DoorDefinitions[] mDoorModelNames = new DoorDefinitions[]
        {
            new DoorDefinitions(
                new string[][]
                    {
                        new string[] { 
                            "overworldLevDoor_",
                            "toyworldLevDoor_",
                            "underwaterworldLevDoor_",
                            "theaterworldLevDoor_",
                            "spaceworldLevDoor_",
                            "circusworldLevDoor_",
                            "junleworldLevDoor_",
                            "spring_",
                            "winter_",
                            "fall_",
                            "summer_"
			                ,"officeDoor_"
                        },//single

                        new string[] { 
                             "overworldLevDoorDual_",
                            "toyworldLevDoorDual_",
                            "underwaterworldLevDoorDual_",
                            "theaterworldLevDoorDual_",
                            "spaceworldLevDoorDual_",
                            "circusworldLevDoorDual_",
                            "junleworldLevDoorDual_",
                            "spring_",
                            "winter_",
                            "fall_",
                            "summer_"
			                ,"officeDoorDual_"
                        },//dual

                        new string[] {
                            "overworldLevDoorTeleporter_",
                            "toyworldLevDoorTeleporter_",
                            "underwaterworldLevDoorTeleporter_",
                            "theaterworldLevDoorTeleporter_",
                            "spaceworldLevDoorTeleporter_",
                            "circusworldLevDoorTeleporter_",
                            "junleworldLevDoorTeleporter_",
                            "spring_",
                            "winter_",
                            "fall_",
                            "summer_"
			                ,"officeDoorTeleporter_"
                        },//teleporter

                        new string[] { 
                            "overworldLevDoorSelector_",
                            "toyworldLevDoorSelector_",
                            "underwaterworldLevDoorSelector_",
                            "theaterworldLevDoorSelector_",
                            "spaceworldLevDoorSelector_",
                            "circusworldLevDoorSelector_",
                            "junleworldLevDoorSelector_",
                            "spring_",
                            "winter_",
                            "fall_",
                            "summer_"
			                ,"officeDoorSelector_"
                        },//selector

                        new string[]{
                            "overworldLevDoorSlot_",
                            "toyworldLevDoorSlot_",
                            "underwaterworldLevDoorSlot_",
                            "theaterworldLevDoorSlot_",
                            "spaceworldLevDoorSlot_",
                            "circusworldLevDoorSlot_",
                            "junleworldLevDoorSlot_",
                            "spring_",
                            "winter_",
                            "fall_",
                            "summer_"
			                ,"officeDoorSlot_"
                            },//slots

                        new string[]{
                            "overworldLevDoorSlotDual_",
                            "toyworldLevDoorSlotDual_",
                            "underwaterworldLevDoorSlotDual_",
                            "theaterworldLevDoorSlotDual_",
                            "spaceworldLevDoorSlotDual_",
                            "circusworldLevDoorSlotDual_",
                            "junleworldLevDoorSlotDual_",
                            "spring_",
                            "winter_",
                            "fall_",
                            "summer_"
			                ,"officeDoorSlotDual_"
                            },//dualslots
                            
                }
                ),
        };

        #endregion

        #endregion


        #endregion

        #region Properties

        ContentManager mContent;

        public Matrix mProjection;
        public Matrix mView;

        /// <summary>
        /// Static, so every ArtManager and every ConvertToArray call creates buffers on this one
        /// device. It must be set before any procedural geometry is built.
        /// </summary>
        public static GraphicsDevice mGraphics;

        /// <summary>
        /// mBlendValue starts at 0 explicitly; mFade and mWaterAnimValue have no initializer and
        /// start at 0 as class fields do.
        /// </summary>
        public float mBlendValue = 0;
        public float mFade;
        public float mCharacterWave = 0;
        public bool mDrawGlowMask = false;
        public float mWaterAnimValue;
        #endregion

        #region static lists for procedural mesh generation

        /// <summary>
        /// Triangle position lists kept apart from the UV lists declared below them. None is
        /// initialized here, so each stays null until assigned.
        /// </summary>
        List<Vector3> mLargeTriangleList;
        List<Vector3> mPoleYAtZeroTriangleList;
        List<Vector3> mPoleYAtOneTriangleList;

        List<Vector2> mLargeTriangleListUV;
        List<Vector2> mPoleYAtZeroTriangleListUV;
        List<Vector2> mPoleYAtOneTriangleListUV;

        #endregion


        /// <summary>
        /// Four Vector4 elements at offsets 0, 16, 32 and 48, all with BlendWeight usage and
        /// indices 0 to 3. That gives 64 bytes per element, the size of sixteen floats or one 4x4
        /// Matrix.
        /// </summary>
        public static VertexDeclaration InstanceVertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
            new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
            new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
            new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3));
        /// <summary>
        /// Shorthand that builds the object with the WorldProcedural lighting preset.
        /// </summary>
        CustomGenerateObject ConvertToArray(List<Int32> intList, List<ProceduralMapTextureFormat> vertList, Texture2D texture)
        {
            return ConvertToArray(intList, vertList, texture, LightType.WorldProcedural);
        }
        /// <summary>
        /// Turns caller-built index and vertex lists into write-only GPU buffers on mGraphics. It
        /// packs them, the texture, mNormalMapEffect and a lighting preset into a new
        /// CustomGenerateObject. An empty index list yields null instead of an object, so a caller
        /// that adds the result to a list adds null in that case.
        /// </summary>
        CustomGenerateObject ConvertToArray(List<Int32> intList, List<ProceduralMapTextureFormat> vertList, Texture2D texture, LightType lightType)
        {
            if (intList.Count <= 0)
            {
                return null;
            }

            CustomGenerateObject obj = new CustomGenerateObject();



            // Both lists are copied to arrays because SetData takes arrays. The index count stored
            // on the object is that array's length, a count of indices rather than bytes.
            int[] intArray = intList.ToArray();
            ProceduralMapTextureFormat[] verts = vertList.ToArray();

            obj.mIndexDataSize = intArray.Length;
            obj.mTexture = texture;
            obj.mEffect = mNormalMapEffect;

            // 32-bit indices allow more than 65535 vertices per object. WriteOnly declares that
            // the CPU will not read these buffers back after this fill.
            obj.mVertBuffer = new VertexBuffer(mGraphics, typeof(ProceduralMapTextureFormat), vertList.Count, BufferUsage.WriteOnly);
            obj.mIndexBuffer = new IndexBuffer(mGraphics, Microsoft.Xna.Framework.Graphics.IndexElementSize.ThirtyTwoBits, intList.Count, BufferUsage.WriteOnly);
            obj.mVertBuffer.SetData<ProceduralMapTextureFormat>(verts);
            obj.mIndexBuffer.SetData<Int32>(intArray);

            // The preset comes from GetLightingDef for the given light type.
            obj.mLightDefinition = GetLightingDef(lightType);
            // The centre is the plain average of all vertex positions, not the midpoint of the
            // extents. Corners shared by several quads are stored once per quad and so counted
            // once per copy. For example, positions (0,0,0), (2,0,0) and (4,0,0) give a centre of
            // (2,0,0).
            Vector3 totalVec = Vector3.Zero;

            for (int i = 0; i < vertList.Count; i++)
            {
                totalVec += vertList[i].mPosition;
            }
            totalVec /= (float)vertList.Count;

            obj.mCenter = totalVec;
            // The radius is the distance from the centre to the farthest vertex. Squared lengths
            // are compared and a single square root is taken at the end, so the example above
            // gives sqrt(4) = 2.
            float max = 0;
            for (int i = 0; i < vertList.Count; i++)
            {
                max = Math.Max(max, (vertList[i].mPosition - totalVec).LengthSquared());
            }
            obj.mRadius = (float)Math.Sqrt(max);

            return obj;
        }
        /// <summary>
        /// Same steps as the single-texture version, but for the dual-texture vertex format, and it
        /// also stores texture2 in mTexture2. This format has no overload that omits the light
        /// type.
        /// </summary>
        CustomGenerateObject ConvertToArray(List<Int32> intList, List<ProceduralMapDualTextureFormat> vertList, Texture2D texture, Texture2D texture2, LightType lightType)
        {
            if (intList.Count <= 0)
            {
                return null;
            }

            CustomGenerateObject obj = new CustomGenerateObject();


            int[] intArray = intList.ToArray();
            ProceduralMapDualTextureFormat[] verts = vertList.ToArray();

            obj.mIndexDataSize = intArray.Length;
            obj.mTexture = texture;
            obj.mTexture2 = texture2;
            obj.mEffect = mNormalMapEffect;

            obj.mVertBuffer = new VertexBuffer(mGraphics, typeof(ProceduralMapDualTextureFormat), vertList.Count, BufferUsage.WriteOnly);
            obj.mIndexBuffer = new IndexBuffer(mGraphics, Microsoft.Xna.Framework.Graphics.IndexElementSize.ThirtyTwoBits, intList.Count, BufferUsage.WriteOnly);
            obj.mVertBuffer.SetData<ProceduralMapDualTextureFormat>(verts);
            obj.mIndexBuffer.SetData<Int32>(intArray);

            obj.mLightDefinition = GetLightingDef(lightType);

            Vector3 totalVec = Vector3.Zero;

            for (int i = 0; i < vertList.Count; i++)
            {
                totalVec += vertList[i].mPosition;
            }
            totalVec /= (float)vertList.Count;

            obj.mCenter = totalVec;
            float max = 0;
            for (int i = 0; i < vertList.Count; i++)
            {
                max = Math.Max(max, (vertList[i].mPosition - totalVec).LengthSquared());
            }
            obj.mRadius = (float)Math.Sqrt(max);


            return obj;
        }

        /// <summary>
        /// Appends one quad as four new vertices and six indices. Corners v1 and v2 form one edge
        /// and v3 and v4 the opposite edge, so v1 and v4 are diagonal, and the two triangles are
        /// (v1,v2,v3) and (v4,v3,v2). Normal n1 goes to v1 and v2, n2 goes to v3 and v4, and every
        /// corner gets the same colour.
        /// </summary>
        void AddProceduralPoly(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4,
                   Vector3 n1, Vector3 n2,
                  Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4,
                 Color col, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapTextureFormat> verts, GameBoard board)
        {
            ProceduralMapTextureFormat vp1 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp2 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp3 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp4 = new ProceduralMapTextureFormat();

            // Without a board, positions are stored as given. With a board, each position is
            // scaled by board.mScale and then offset by board.mCenterPos, turning local
            // coordinates into board coordinates.
            if (board == null)
            {
                vp1.mPosition = v1;
                vp2.mPosition = v2;
                vp3.mPosition = v3;
                vp4.mPosition = v4;
            }
            else
            {

                vp1.mPosition = v1 * board.mScale + board.mCenterPos;
                vp2.mPosition = v2 * board.mScale + board.mCenterPos;
                vp3.mPosition = v3 * board.mScale + board.mCenterPos;
                vp4.mPosition = v4 * board.mScale + board.mCenterPos;
            }

            // The vertex stores colour as a Vector4, so the Color is converted to 0-1 floats for
            // each corner.
            vp1.mColor = col.ToVector4();
            vp2.mColor = col.ToVector4();
            vp3.mColor = col.ToVector4();
            vp4.mColor = col.ToVector4();

            vp1.mNormal = n1;
            vp2.mNormal = n1;
            vp3.mNormal = n2;
            vp4.mNormal = n2;

            vp1.mTextCoord = uv1;
            vp2.mTextCoord = uv2;
            vp3.mTextCoord = uv3;
            vp4.mTextCoord = uv4;

            verts.Add(vp1);
            verts.Add(vp2);
            verts.Add(vp3);
            verts.Add(vp4);

            // Indices count from the start of the current vertex list. With lastIdx 8, this adds
            // 8,9,10 and 11,10,9 and leaves lastIdx at 12. The second triangle runs the shared
            // edge backwards, so for a flat square both triangles wind the same way.
            idx.Add(lastIdx);
            idx.Add(lastIdx + 1);
            idx.Add(lastIdx + 2);


            idx.Add(lastIdx + 3);
            idx.Add(lastIdx + 2);
            idx.Add(lastIdx + 1);

            // Every builder that writes into the same pair of lists must receive the same lastIdx,
            // which then always equals the number of vertices already in those lists.
            lastIdx += 4;
        }
        /// <summary>
        /// Identical to the quad builder above except for colour. col goes to v1 and v3 and col2 to
        /// v2 and v4, so the colour changes along the v1-to-v2 direction and is interpolated across
        /// the quad.
        /// </summary>
        void AddProceduralPolyDualColor(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4,
                  Vector3 n1, Vector3 n2,
                 Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4,
                Color col, Color col2, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapTextureFormat> verts, GameBoard board)
        {
            ProceduralMapTextureFormat vp1 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp2 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp3 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp4 = new ProceduralMapTextureFormat();

            if (board == null)
            {
                vp1.mPosition = v1;
                vp2.mPosition = v2;
                vp3.mPosition = v3;
                vp4.mPosition = v4;
            }
            else
            {

                vp1.mPosition = v1 * board.mScale + board.mCenterPos;
                vp2.mPosition = v2 * board.mScale + board.mCenterPos;
                vp3.mPosition = v3 * board.mScale + board.mCenterPos;
                vp4.mPosition = v4 * board.mScale + board.mCenterPos;
            }

            vp1.mColor = col.ToVector4();
            vp2.mColor = col2.ToVector4();
            vp3.mColor = col.ToVector4();
            vp4.mColor = col2.ToVector4();

            vp1.mNormal = n1;
            vp2.mNormal = n1;
            vp3.mNormal = n2;
            vp4.mNormal = n2;

            vp1.mTextCoord = uv1;
            vp2.mTextCoord = uv2;
            vp3.mTextCoord = uv3;
            vp4.mTextCoord = uv4;

            verts.Add(vp1);
            verts.Add(vp2);
            verts.Add(vp3);
            verts.Add(vp4);

            idx.Add(lastIdx);
            idx.Add(lastIdx + 1);
            idx.Add(lastIdx + 2);


            idx.Add(lastIdx + 3);
            idx.Add(lastIdx + 2);
            idx.Add(lastIdx + 1);

            lastIdx += 4;
        }


        /// <summary>
        /// Triangle variant: three new vertices sharing one normal and one colour, three indices in
        /// the given order, and lastIdx advances by 3 rather than 4.
        /// </summary>
        void AddProceduralPoly(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 n1,
                  Vector2 uv1, Vector2 uv2, Vector2 uv3,
                 Color col, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapTextureFormat> verts, GameBoard board)
        {
            ProceduralMapTextureFormat vp1 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp2 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp3 = new ProceduralMapTextureFormat();

            if (board == null)
            {
                vp1.mPosition = v1;
                vp2.mPosition = v2;
                vp3.mPosition = v3;
            }
            else
            {

                vp1.mPosition = v1 * board.mScale + board.mCenterPos;
                vp2.mPosition = v2 * board.mScale + board.mCenterPos;
                vp3.mPosition = v3 * board.mScale + board.mCenterPos;
            }

            vp1.mColor = col.ToVector4();
            vp2.mColor = col.ToVector4();
            vp3.mColor = col.ToVector4();

            vp1.mNormal = n1;
            vp2.mNormal = n1;
            vp3.mNormal = n1;

            vp1.mTextCoord = uv1;
            vp2.mTextCoord = uv2;
            vp3.mTextCoord = uv3;

            verts.Add(vp1);
            verts.Add(vp2);
            verts.Add(vp3);


            idx.Add(lastIdx);
            idx.Add(lastIdx + 1);
            idx.Add(lastIdx + 2);

            lastIdx += 3;
        }

        /// <summary>
        /// Dual-texture quad with the same corner order and index pattern as the other quads. col
        /// goes to v1 and v2 and col2 to v3 and v4, and each corner also carries a second texture
        /// coordinate.
        /// </summary>
        void AddProceduralPoly(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4,
                 Vector3 n1, Vector3 n2,
                 Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4,
                 Vector2 uv1b, Vector2 uv2b, Vector2 uv3b, Vector2 uv4b,
                 Color col, Color col2, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapDualTextureFormat> verts, GameBoard board)
        {
            ProceduralMapDualTextureFormat vp1 = new ProceduralMapDualTextureFormat();
            ProceduralMapDualTextureFormat vp2 = new ProceduralMapDualTextureFormat();
            ProceduralMapDualTextureFormat vp3 = new ProceduralMapDualTextureFormat();
            ProceduralMapDualTextureFormat vp4 = new ProceduralMapDualTextureFormat();

            if (board == null)
            {
                vp1.mPosition = v1;
                vp2.mPosition = v2;
                vp3.mPosition = v3;
                vp4.mPosition = v4;
            }
            else
            {

                vp1.mPosition = v1 * board.mScale + board.mCenterPos;
                vp2.mPosition = v2 * board.mScale + board.mCenterPos;
                vp3.mPosition = v3 * board.mScale + board.mCenterPos;
                vp4.mPosition = v4 * board.mScale + board.mCenterPos;
            }

            vp1.mColor = col.ToVector4();
            vp2.mColor = col.ToVector4();
            vp3.mColor = col2.ToVector4();
            vp4.mColor = col2.ToVector4();

            vp1.mNormal = n1;
            vp2.mNormal = n1;
            vp3.mNormal = n2;
            vp4.mNormal = n2;

            vp1.mTextCoord = uv1;
            vp2.mTextCoord = uv2;
            vp3.mTextCoord = uv3;
            vp4.mTextCoord = uv4;

            vp1.mTextCoord2 = uv1b;
            vp2.mTextCoord2 = uv2b;
            vp3.mTextCoord2 = uv3b;
            vp4.mTextCoord2 = uv4b;

            verts.Add(vp1);
            verts.Add(vp2);
            verts.Add(vp3);
            verts.Add(vp4);

            idx.Add(lastIdx);
            idx.Add(lastIdx + 1);
            idx.Add(lastIdx + 2);


            idx.Add(lastIdx + 3);
            idx.Add(lastIdx + 2);
            idx.Add(lastIdx + 1);

            lastIdx += 4;

        }

        /// <summary>
        /// Builds a framed panel of nine dual-texture quads on the quad v1..v4, using the same
        /// corner layout as the quad builders. It adds four body strips from the outer edge to an
        /// inset rectangle, four border walls stepping back along -nDoor, and a recessed face. That
        /// is 36 vertices and 54 indices, so lastIdx grows by 36.
        /// </summary>
        void AddDoorPoly(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, Vector3 nDoor
            , Vector3 nHoriz, Vector3 nVert, float width, float height
            , ref int lastIdx, ref List<int> idx, ref List<ProceduralMapDualTextureFormat> verts, GameBoard board)
        {

            // Inset corners: each corner moves by width along nHoriz and by height along nVert,
            // with the signs chosen per corner. The rectangle shrinks only if nHoriz points from
            // the v1/v2 side toward v3/v4 and nVert points from the v1/v3 side toward v2/v4.
            Vector3 va1 = v1 + nHoriz * width + nVert * height;
            Vector3 va2 = v2 + nHoriz * width - nVert * height;
            Vector3 va3 = v3 - nHoriz * width + nVert * height;
            Vector3 va4 = v4 - nHoriz * width - nVert * height;

            // The back rectangle is the inset moved along -nDoor by half the width, so one value
            // sets both inset and depth. For example, width 0.2 insets by 0.2 along nHoriz and
            // recesses by 0.1.
            Vector3 vb1 = va1 - nDoor * width / 2f;
            Vector3 vb2 = va2 - nDoor * width / 2f;
            Vector3 vb3 = va3 - nDoor * width / 2f;
            Vector3 vb4 = va4 - nDoor * width / 2f;

            //body
            Vector2 bodyTexturePos = new Vector2(.3f, 0f);

            // Each part passes one constant first texture coordinate for all four corners, so it
            // samples a single point of the first texture: u 0.3 for the body, 0.6 for the borders
            // and 0.9 for the face. The second coordinates span 0 to 1 over each quad.
            AddProceduralPoly(v1, v2, va1, va2,
                     nDoor, nDoor,
                   bodyTexturePos, bodyTexturePos, bodyTexturePos, bodyTexturePos,
                   new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                  Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);

            AddProceduralPoly(v1, v3, va1, va3,
                    nDoor, nDoor,
                bodyTexturePos, bodyTexturePos, bodyTexturePos, bodyTexturePos,
                  new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                 Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);

            AddProceduralPoly(v2, v4, va2, va4,
                   nDoor, nDoor,
                bodyTexturePos, bodyTexturePos, bodyTexturePos, bodyTexturePos,
                  new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                 Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);

            AddProceduralPoly(v3, v4, va3, va4,
                   nDoor, nDoor,
                bodyTexturePos, bodyTexturePos, bodyTexturePos, bodyTexturePos,
                  new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                 Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);

            Vector2 borderTexturePos = new Vector2(.6f, 0f);
            //borders
            AddProceduralPoly(va1, va2, vb1, vb2,
                    nHoriz, nHoriz,
                borderTexturePos, borderTexturePos, borderTexturePos, borderTexturePos,
                  new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                 Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);
            AddProceduralPoly(va1, va3, vb1, vb3,
                  nVert, nVert,
                borderTexturePos, borderTexturePos, borderTexturePos, borderTexturePos,
                  new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                 Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);
            // The first two border walls take nHoriz and nVert and these last two take their
            // negatives, giving one outward normal per side of the recess.
            AddProceduralPoly(va2, va4, vb2, vb4,
                    -nHoriz, -nHoriz,
                 borderTexturePos, borderTexturePos, borderTexturePos, borderTexturePos,
                  new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                 Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);

            AddProceduralPoly(va3, va4, vb3, vb4,
                   -nVert, -nVert,
                borderTexturePos, borderTexturePos, borderTexturePos, borderTexturePos,
                  new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                 Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);

            //face

            Vector2 faceTexturePos = new Vector2(.9f, 0f);

            // The face closes the recess at the back rectangle and keeps the panel normal nDoor.
            AddProceduralPoly(vb1, vb2, vb3, vb4,
                 nDoor, nDoor,
               faceTexturePos, faceTexturePos, faceTexturePos, faceTexturePos,
                 new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                Color.White, Color.White, ref lastIdx, ref idx, ref verts, board);



        }
        /// <summary>
        /// Quad variant with a separate normal per corner, so lighting can vary smoothly across
        /// curved pieces. Corner order, single colour and index pattern match the first quad
        /// builder.
        /// </summary>
        void AddProceduralPoly(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4,
                   Vector3 n1, Vector3 n2, Vector3 n3, Vector3 n4,
                  Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4,
                 Color col, ref int lastIdx, ref List<int> idx, ref List<ProceduralMapTextureFormat> verts, GameBoard board)
        {
            ProceduralMapTextureFormat vp1 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp2 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp3 = new ProceduralMapTextureFormat();
            ProceduralMapTextureFormat vp4 = new ProceduralMapTextureFormat();

            if (board == null)
            {
                vp1.mPosition = v1;
                vp2.mPosition = v2;
                vp3.mPosition = v3;
                vp4.mPosition = v4;
            }
            else
            {

                vp1.mPosition = v1 * board.mScale + board.mCenterPos;
                vp2.mPosition = v2 * board.mScale + board.mCenterPos;
                vp3.mPosition = v3 * board.mScale + board.mCenterPos;
                vp4.mPosition = v4 * board.mScale + board.mCenterPos;

            }

            vp1.mColor = col.ToVector4();
            vp2.mColor = col.ToVector4();
            vp3.mColor = col.ToVector4();
            vp4.mColor = col.ToVector4();

            vp1.mNormal = n1;
            vp2.mNormal = n2;
            vp3.mNormal = n3;
            vp4.mNormal = n4;


            vp1.mTextCoord = uv1;
            vp2.mTextCoord = uv2;
            vp3.mTextCoord = uv3;
            vp4.mTextCoord = uv4;

            verts.Add(vp1);
            verts.Add(vp2);
            verts.Add(vp3);
            verts.Add(vp4);

            idx.Add(lastIdx);
            idx.Add(lastIdx + 1);
            idx.Add(lastIdx + 2);


            idx.Add(lastIdx + 3);
            idx.Add(lastIdx + 2);
            idx.Add(lastIdx + 1);

            lastIdx += 4;
        }

        /// <summary>
        /// Builds an open-bottomed box of half-size len in x and z, running from y 0 up to height,
        /// as two objects appended to def.mProceduralList. The top comes first with texture top,
        /// then the four sides together with texture side. For example, len 1 and height 0.5 give a
        /// 2 by 2 footprint half a unit tall. No bottom face is generated.
        /// </summary>
        void AddProceduralHalfBox(float len, float height, ref ModelDefinitions def, GameBoard board, Texture2D top, Texture2D side)
        {
            List<int> idx = new List<int>();
            List<ProceduralMapTextureFormat> verts = new List<ProceduralMapTextureFormat>();
            int lastIdx = 0;
            //top quad
            AddProceduralPoly(
                new Vector3(-len, height, -len),
                new Vector3(len, height, -len),
                new Vector3(-len, height, len),
                new Vector3(len, height, len),
                new Vector3(0f, 1, 0f), new Vector3(0f, 1, 0f),

                new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                Color.White, ref lastIdx, ref idx, ref verts, board);
            // The top is finished as its own object before the sides are started, which lets it
            // carry its own texture.
            CustomGenerateObject topCustom = ConvertToArray(idx, verts, top);
            def.mProceduralList.Add(topCustom);

            // The lists and lastIdx restart because the sides go into their own buffers, whose
            // indices must count from zero.
            idx = new List<int>();
            verts = new List<ProceduralMapTextureFormat>();
            lastIdx = 0;

            // Side walls at x = -len, x = +len, z = -len and z = +len, each with its outward axis
            // normal and its top edge given first.
            AddProceduralPoly(
               new Vector3(-len, height, -len),
               new Vector3(-len, 0f, -len),
               new Vector3(-len, height, len),
               new Vector3(-len, 0f, len),
               new Vector3(-1, 0, 0), new Vector3(-1, 0, 0),
               new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                Color.White, ref lastIdx, ref idx, ref verts, board);

            AddProceduralPoly(
            new Vector3(len, height, -len),
            new Vector3(len, 0f, -len),
            new Vector3(len, height, len),
            new Vector3(len, 0f, len),
            new Vector3(1, 0, 0), new Vector3(1, 0, 0),

            new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                Color.White, ref lastIdx, ref idx, ref verts, board);

            AddProceduralPoly(
                      new Vector3(len, height, -len),
                      new Vector3(len, 0, -len),
                      new Vector3(-len, height, -len),
                      new Vector3(-len, 0, -len),
                      new Vector3(0, 0, -1), new Vector3(0, 0, -1),

                      new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                Color.White, ref lastIdx, ref idx, ref verts, board);

            AddProceduralPoly(
                      new Vector3(len, height, len),
                      new Vector3(len, 0f, len),
                      new Vector3(-len, height, len),
                      new Vector3(-len, 0, len),
                      new Vector3(0, 0, 1), new Vector3(0, 0, 1),

                      new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
                Color.White, ref lastIdx, ref idx, ref verts, board);

            // All four sides share one object and the side texture.
            CustomGenerateObject obj = ConvertToArray(idx, verts, side);

            def.mProceduralList.Add(obj);
        }

        #region types

        /// <summary>
        /// None comes first and so has the value 0, the default for an unassigned ModelName field.
        /// </summary>
        public enum ModelName
        {
            None, Custom, ArrowBlock, Asteroid, Asteroid2, Asteroid3, Barrel, BarrelExploder, BarrelProtector, Barrel_BreakLeft,
            Barrel_BreakRight, BlockadeBlock, BlockadeMiniBlock, BlueKey, BlueKeyLock, Boss1, Boulder1, Bumper1, Bumper1Light,
            Character, CharacterAnimEarWiggle, CharacterAnimFlat, CharacterAnimIdleEarRotation, CharacterAnimJump,
            CharacterAnimSlippery, CharacterRed, CritterAnimModelA, CritterAnimModelB, CritterAnimModelC, CritterFace,
            CritterGrabber, CritterSensor, CritterStand, CrumbleBlock, DirectionBlock, EnemyBarrelMover, EnemyBlockerHead,
            EnemyBlockerStation, EnemyFlyerBody, EnemyFlyerRing, EnemyFollower, EnemyFollowerFur, EnemyMagnetBase,
            EnemyMagnetBody, EnemyMagnetHead, EnemyParasite2Body, EnemyParasiteBody, EnemyParasiteWheel, EnemyRollerHead,
            EnemyRollerWheel, EnemySyphon, EnemyTurretFireballBody, EnemyTurretFireballMouth, EnemyTurretFlameBase,
            FlipFloorBlock, FloorPlateA, FloorPlateB, FlowerBlueModel, FlowerRedModel, FlowerYellowModel, GreenKey,
            GreenKeyLock, Gun1, IceSphere, IceWallBlock, LargeCrumbleBlock, LargeOrbInner, LargeOrbMid, LargeOrbOuter,
            MPBlockNone, MPBlockOne, MediumOrbInner, MediumOrbMid, MediumOrbOuter, MoonSphere, MoveBlock, PillarBlock,
            PlatformBlockLarge, PlatformBlockLarge2, PlatformBlockLarge3, PlatformBlockMedium, PlatformBlockMedium2,
            PlatformBlockMedium3, PlatformBlockSmall, PortalMachine, QuestionBlock, RedKey, RedKeyLock, RockWallBlock,
            SmallOrbInner, SmallOrbMid, SmallOrbOuter, SpaceBox, Spike1, SunSphere, TreeModel,
        }

        /// <summary>
        /// Generic is 0, so the later values run from 1 to 6. The short ConvertToArray overload
        /// uses WorldProcedural.
        /// </summary>
        public enum LightType
        {
            Generic = 0,
            WorldGeneric,
            WorldProcedural,
            Door,
            Flower,
            WaterSky,
            WaterSpace,
        }

        /// <summary>
        /// ModelDefinitions turns off mVisibilityCheck only for Skinned.
        /// </summary>
        public enum ModelDrawType
        {
            NormalMap,
            NormalMapReflection,
            Skinned,
            Procedural,
        }

        public enum RenderPass
        {
            RENDERPASS_NORMAL,
            RENDERPASS_SHADOW,
            RENDERPASS_SHADOWMAP,
        }

        /// <summary>
        /// The constructor always sets mLightType to Generic. mSpecularPower is not a constructor
        /// parameter and stays 16 unless it is assigned afterwards.
        /// </summary>
        public class LightingDefinition
        {
            public LightType mLightType;
            public Vector3 mLightDirection;
            public Vector3 mDirectionalColor;
            public Vector3 mAmbientColor;
            public Vector3 mSpecularColor;
            public float mSpecularShininess;
            public float mSpecularPower = 16.0f;

            public LightingDefinition(Vector3 lightDirection, Vector3 directionalColor, Vector3 ambientColor, Vector3 specularColor, float specularShininess)
            {
                mLightType = LightType.Generic;
                mLightDirection = lightDirection;
                mDirectionalColor = directionalColor;
                mAmbientColor = ambientColor;
                mSpecularColor = specularColor;
                mSpecularShininess = specularShininess;
            }
        }

        /// <summary>
        /// Used in two shapes. One is a load batch with a path, a fail name and parallel name, flag
        /// and rename arrays. The other is a single model with an enum, a name, a draw type and
        /// lighting. Each constructor leaves the other shape's fields at their defaults.
        /// </summary>
        public class ModelDefinitions
        {
            public string mModelPath;
            public string mFailModelName;
            public string[] mModelNames;
            public bool[] mModelFlipped;
            public string[] mModelRenames;

            public ModelName mModelEnum;
            public string mModelName;
            public string mModelNameBlend;
            public Model mModel;
            public GameModel.CustomModel mCustomModel;
            public VertexBuffer[] mBlendedVertexList;
            public IndexBuffer[] mBlendedIndexList;
            public LightingDefinition mLightDef;
            public ModelDrawType mModelDrawType;
            /// <summary>
            /// mScale defaults to 1 and culling to on for both constructor forms.
            /// </summary>
            public float mScale = 1.0f;
            public bool mGlow;
            public bool mCullingEnabled = true;
            public bool mVisibilityCheck;
            /// <summary>
            /// Created per instance, so procedural pieces can be added straight away, as
            /// AddProceduralHalfBox does.
            /// </summary>
            public List<CustomGenerateObject> mProceduralList = new List<CustomGenerateObject>();

            public ModelDefinitions(string modelPath, string failModelName, string[] modelNames, bool[] flipped, string[] renamed)
            {
                mModelPath = modelPath;
                mFailModelName = failModelName;
                mModelNames = modelNames;
                mModelFlipped = flipped;
                mModelRenames = renamed;
            }

            public ModelDefinitions(ModelName modelEnum, string modelName, ModelDrawType drawType, LightType lightType)
            {
                mModelEnum = modelEnum;
                mModelName = modelName;
                mModelDrawType = drawType;
                // GetLightingDef is called here without an ArtManager instance, so it has to be a
                // static member of the outer class.
                mLightDef = GetLightingDef(lightType);
                // Every draw type except Skinned gets a visibility check.
                mVisibilityCheck = (drawType != ModelDrawType.Skinned);
            }
        }

        /// <summary>
        /// Pairs a loaded Model with the name it was loaded under.
        /// </summary>
        public class ModelOrganizer
        {
            public Model mModel;
            public string mModelLoadName;
        }

        /// <summary>
        /// Only wraps a name array; MoveDefinitions derives from it without adding anything.
        /// </summary>
        public class LevelDefinitions
        {
            public string[] mNames;

            public LevelDefinitions(string[] names)
            {
                mNames = names;
            }
        }

        public class MoveDefinitions : LevelDefinitions
        {
            public MoveDefinitions(string[] names) : base(names)
            {
            }
        }

        /// <summary>
        /// Names are indexed first by door kind and then by world.
        /// </summary>
        public class DoorDefinitions
        {
            public string[][] mNames;

            public DoorDefinitions(string[][] names)
            {
                mNames = names;
            }
        }

        /// <summary>
        /// Filled by ConvertToArray. mIndexDataSize is an index count, and mTexture2 stays null
        /// unless the dual-texture overload built the object. mCenter and mRadius form a bounding
        /// sphere around the positions as stored in the buffer, which already include any board
        /// scale and offset.
        /// </summary>
        public class CustomGenerateObject
        {
            public VertexBuffer mVertBuffer;
            public IndexBuffer mIndexBuffer;
            public int mIndexDataSize;
            public Effect mEffect;
            public Texture2D mTexture;
            public Texture2D mTexture2;
            public LightingDefinition mLightDefinition;
            public Vector3 mCenter;
            public float mRadius;
        }

        public class DoorAreaInfo
        {
            public Vector3 from;
            public Vector3 to;
            public Vector3 avgPos;
            public float lineLen;
        }

        /// <summary>
        /// Holds the generated pieces for one level. Array sizes are fixed here at 10 door slots
        /// and 5 neon and slope slots. The rotate and move arrays start empty and must be replaced
        /// with new arrays before anything can be stored in them.
        /// </summary>
        public class LevelGenerate
        {
            public CustomGenerateObject mLowerWallGenerates;
            public CustomGenerateObject mSideWallGenerates;
            public CustomGenerateObject mCrystalGenerates;
            public CustomGenerateObject mFloatWall;
            public CustomGenerateObject mFloatTop;
            public CustomGenerateObject mStepGeneratesWall;
            public CustomGenerateObject mStepGeneratesTop;
            public CustomGenerateObject mLavaData;
            public CustomGenerateObject mOverLavaData;
            public CustomGenerateObject[] mDoorGenerates = new CustomGenerateObject[10];
            public List<DoorAreaInfo>[] mDoorAreaInfo = new List<DoorAreaInfo>[10];
            public CustomGenerateObject[] mNeonWallGenerates = new CustomGenerateObject[5];
            public CustomGenerateObject[] mNeonWall2Generates = new CustomGenerateObject[5];
            public CustomGenerateObject[] mSlopeGenerates = new CustomGenerateObject[5];
            public CustomGenerateObject[] mRotateWallGenerates = new CustomGenerateObject[0];
            public CustomGenerateObject[] mRotateTopGenerates = new CustomGenerateObject[0];
            public CustomGenerateObject[] mMoveWallGenerates = new CustomGenerateObject[0];
            public CustomGenerateObject[] mMoveTopGenerates = new CustomGenerateObject[0];

            public LevelGenerate()
            {
                // Only the door-area lists are created up front, so callers can add to them
                // directly; the CustomGenerateObject slots stay null until filled.
                for (int i = 0; i < mDoorAreaInfo.Length; i++)
                {
                    mDoorAreaInfo[i] = new List<DoorAreaInfo>();
                }
            }
        }

        /// <summary>
        /// One recorded model draw, handed to DeferredRender and played back per view and pass.
        /// </summary>
        public class ModelRenderInfo
        {
            public ModelDefinitions mModelDef;
            public Matrix mWorld;
            public float mAlpha;
            public Vector3 mColor;
            public float mBlendValue;
            public bool mGlow;
            public bool mCastShadow;
            public bool mCharacter;
            public bool mRenderFur;
            public bool mSky;
            public bool mBackground;
            public int mLevelNo;
            public Vector3 mPos;
            public float mHeight;
            public SkinnedModel.AnimationPlayer mAnim;
            public DeferredRender.DrawState mDrawState;
        }

        /// <summary>
        /// Field order must match the declared offsets: position at 0, normal at 12, texture
        /// coordinate at 24, tangent at 32 and binormal at 44, for a 56-byte vertex.
        /// </summary>
        public struct NormalMapTextureFormat : IVertexType
        {
            public Vector3 mPosition;
            public Vector3 mNormal;
            public Vector2 mTextCoord;
            public Vector3 mTangent;
            public Vector3 mBinormal;

            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(32, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
                new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0));

            /// <summary>
            /// Returns the static declaration above, which is how the graphics API reads the layout
            /// through IVertexType.
            /// </summary>
            VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
        }

        /// <summary>
        /// The packed Color takes 4 bytes at offset 32, so tangent starts at 36 and binormal at 48,
        /// for a 60-byte vertex.
        /// </summary>
        public struct NormalMapColorTextureFormat : IVertexType
        {
            public Vector3 mPosition;
            public Vector3 mNormal;
            public Vector2 mTextCoord;
            public Color mColor;
            public Vector3 mTangent;
            public Vector3 mBinormal;

            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(32, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                new VertexElement(36, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
                new VertexElement(48, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0));

            VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
        }

        /// <summary>
        /// Holds two full vertex sets in one struct. The second set starts at offset 56 with usage
        /// index 1 for each element, giving 112 bytes per vertex.
        /// </summary>
        public struct NormalMapBlendTextureFormat : IVertexType
        {
            public Vector3 mPosition;
            public Vector3 mNormal;
            public Vector2 mTextCoord;
            public Vector3 mTangent;
            public Vector3 mBinormal;
            public Vector3 mPosition2;
            public Vector3 mNormal2;
            public Vector2 mTextCoord2;
            public Vector3 mTangent2;
            public Vector3 mBinormal2;

            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(32, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
                new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0),
                new VertexElement(56, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
                new VertexElement(68, VertexElementFormat.Vector3, VertexElementUsage.Normal, 1),
                new VertexElement(80, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1),
                new VertexElement(88, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 1),
                new VertexElement(100, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 1));

            VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
        }

        /// <summary>
        /// Colour is a full 16-byte Vector4 rather than a packed Color, so normal starts at 28 and
        /// the texture coordinate at 40, for a 48-byte vertex. The quad builders fill it from
        /// Color.ToVector4, giving components from 0 to 1.
        /// </summary>
        public struct ProceduralMapTextureFormat : IVertexType
        {
            public Vector3 mPosition;
            public Vector4 mColor;
            public Vector3 mNormal;
            public Vector2 mTextCoord;

            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
                new VertexElement(28, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                new VertexElement(40, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));

            VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
        }

        /// <summary>
        /// Adds a second texture coordinate at offset 48 with usage index 1, for a 56-byte vertex;
        /// AddDoorPoly and the dual-texture quad builder fill it.
        /// </summary>
        public struct ProceduralMapDualTextureFormat : IVertexType
        {
            public Vector3 mPosition;
            public Vector4 mColor;
            public Vector3 mNormal;
            public Vector2 mTextCoord;
            public Vector2 mTextCoord2;

            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
                new VertexElement(28, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                new VertexElement(40, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(48, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1));

            VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
        }

        /// <summary>
        /// Plain position and texture-coordinate pair; unlike the structs above it declares no
        /// VertexDeclaration.
        /// </summary>
        public struct VertList
        {
            public Vector3 mPosition;
            public Vector2 mTextCoord;
        }

        #endregion
    }
}
