/*
 * Holds one piece placed on a spherical level board as a direction (mPos), a height off the
 * surface and an orientation vector (mRot), and turns it into sound and a world matrix.
 * SetLoadedPiece splits a loaded point into unit direction plus height and PrepareForSave joins
 * them back. Setup binds the game and board, resets runtime state and starts gear sounds; RayCast,
 * which needs those references, measures terrain height and calls UpdateMatrix for the world
 * transform.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    public class RenderPieces
    {
        /// <summary>
        /// Values run consecutively from GrassBladesSmall = 0, so adding or removing an entry
        /// shifts every later value; a Reserved name's number is not its value (Reserved39 is 28).
        /// </summary>
        public enum RenderPieceType
        {
            None = -1,
            // Default 0
            GrassBladesSmall = 0, 
            // Medium
            GrassBladesMedium, 
            // Large
            GrassBladesLarge,
            GlowFly, 
            CrystalSmallest, 
            CrystalSmall, 
            CrystalMedium, 
            CrystalLarge,
            CrystalLarger, 
            // Largest
            CrystalLargest, 
            LightRed, 
            LightGreen, 
            LightBlue, 
            LightYellow,
            LightPurple,
            LightRedStrong,
            LightGreenStrong,
            LightBlueStrong,
            LightYellowStrong,
            LightPurpleStrong,
            CutSceneCharacter,
            CutSceneCharacterTalking,
            CutSceneBombTarget, 
            CutSceneEnemyTarget, 
            CutSceneCharacterSlave,
            CutSceneEnemyWatcher, 
            CutSceneCharacterSlaveP1,
            CutSceneCharacterSlaveP2, 
            Reserved39,
            Reserved40, 
            TreeProp,
            FernProp, 
            BlueFlower, 
            RedFlower, 
            YellowFlower,
            ConnectorBox, 
            ConnectorBoxHigher, 
            Reserved48, 
            Reserved49, 
            Reserved50,
            LightWhiteLarge, 
            LightWhiteMedium, 
            Reserved53, 
            Reserved54, 
            Reserved55, 
            FloorLightWhite,
            FloorLightRed, 
            FloorLightGreen, 
            FloorLightPurple, 
            Reserved60,
            CameraSystemOverhead, 
            CameraSystemFastMode, 
            CameraSystemBoss, 
            CameraSystemOverheadDirect,
            Reserved65,
            GearAudioSmall, 
            GearAudioLarge, 
            Reserved68, 
            Reserved69, 
            Reserved70,
            NISSequenceID1, 
            NISSequencePT1, 
            NISSequenceID2, 
            NISSequencePT2, 
            NISSequenceID3,
            NISSequencePT3, 
            NISSequenceID4, 
            NISSequencePT4, 
            NISSequenceID5,
            NISSequencePT5,
            BorderHiddenSize1, 
            BorderHiddenSize2, 
            BorderHiddenSize3, 
            BorderHiddenSize4, 
            BorderHiddenSize5,
            PortalNotifyRedKey,
            PortalNotifyGreenKey,
            PortalNotifyBlueKey,
            PortalNotifyPortal,
            Reserved80, 
            SyphonPump,
            BarrelMoverProp,
            Reserved93,
            Reserved94,
            Reserved95,
            Reserved96,
            Reserved97,
            Reserved98,
            Reserved99,
            Reserved100, 
            DeadParasite,
            DeadFlier,
            DeadRoto,
            DeadRoller,
            DeadWheel,
            Reserved106,
            Reserved107,
            Reserved108,
            Reserved109,
            Reserved110
        };

        public RenderPieceType mPieceType;
        public Vector3 mPos;
        public Vector3 mRot;
        /// <summary>
        /// Offset from the unit sphere; 0 means the piece rests on the surface and qualifies for
        /// the terrain ray cast.
        /// </summary>
        public float mHeight;
        public MainGame mGame;
        public GameBoard mGameBoard;
        public float mRayCastHeight;
        public Matrix mMatrix;
        public bool mDestroyed;
        public float mPieceStatus;
        public SkinnedModel.AnimationPlayer mAnim;
        public AudioManager.SoundInstance mSoundInstance;

        //Loaded definitions are normalized to have a height envelope between 0 and 1.
        // This converts the loaded data into the runtime format used by the levels.
        public void SetLoadedPiece()
        {
            Vector3 a = mPos;
            a.Normalize();
            // Height is the gap between the point and its unit direction: (0, 0, 1.5) gives
            // direction (0, 0, 1) and height 0.5, and a point of length 0.8 also gives 0.2.
            mHeight = (mPos - a).Length();
            // Near-zero offsets count as on the surface: height becomes exactly 0 and mPos stays
            // as loaded.
            if (Math.Abs(mHeight) > .0001f)
            {
                mPos = a;
            }
            else
            {
                mHeight = 0.0f;
            }
        }
        
        //The inverse of SetLoadedPiece
        public void PrepareForSave()
        {
            // Scales the direction back by 1 + height, so (0, 0, 1) with height 0.5 saves as (0,
            // 0, 1.5); zero-height pieces save mPos unchanged.
            if (Math.Abs(mHeight) > .0001f)
            {
                mPos.Normalize();
                mPos *= 1.0f + mHeight;
            }
        }

        //One-Liner audio creation
        public AudioManager.SoundInstance PlaySound(
            AudioManager.SoundName sound, Vector3 pos) 
        {
            // Uses pos as the location plus the piece's orientation and heights, starts the sound
            // and returns it so the caller can keep and tune it; mGameBoard must already be set.
            AudioManager.SoundInstance inst =
                mGameBoard.mGame.mAudioManager.SetupSound(sound,
                    pos, mRot, mHeight, mRayCastHeight, mGameBoard);
            mGameBoard.mGame.mAudioManager.Play(inst);
            return inst;
        }

        public AudioManager.SoundInstance PlaySound(
            AudioManager.SoundName sound) 
        {
            AudioManager.SoundInstance inst =
                mGameBoard.mGame.mAudioManager.SetupSound(sound,
                    mPos, mRot, mHeight, mRayCastHeight, mGameBoard);
            mGameBoard.mGame.mAudioManager.Play(inst);
            return inst;
        }

        public void SetGearSpeed(AudioManager.SoundInstance inst)
        {
            Pieces rp = mGameBoard.FindClosestPiece(mPos,
                Pieces.PieceType.RotatePoint,
                Pieces.PieceType.RotatePointReverse);
            // Speed is rotate speed scale × 25, doubled for RotatePointFast, capped at 100: scale
            // 1.5 gives 37.5, or 75 when fast; scale 3 when fast gives 150, sent as 100.
            float rpFactor = mGameBoard.mLevelInfo.mRotateSpeedScale * 25.0f;
            if (rp.mPieceType == Pieces.PieceType.RotatePointFast)
            {
                rpFactor *= 2.0f;
            }
            mGame.mAudioManager.SetLocal(inst, "EMTR_Gear_Speed",
                Math.Min(100.0f, rpFactor));
        }

        public void UpdateMusicDucker()
        {
            mGame.mAudioManager.UpdateMusicDucker(mSoundInstance);
        }

        // Setup single pieces
        public void Setup(MainGame game, GameBoard board)
        {
            // Both references come first because PlaySound and SetGearSpeed reach the audio
            // manager and level data through them.
            mGame = game;
            mGameBoard = board;
            mRayCastHeight = 0.0f;
            mDestroyed = false;
            mPieceStatus = 0.0f;
            mAnim = null;
            switch (mPieceType)
            {
                case RenderPieceType.GearAudioSmall:
                    mSoundInstance =
                        PlaySound(AudioManager.SoundName.EMTR_Gear_Small);
                    SetGearSpeed(mSoundInstance);
                    break;
                case RenderPieceType.GearAudioLarge:
                    mSoundInstance =
                        PlaySound(AudioManager.SoundName.EMTR_Gear_Large);
                    SetGearSpeed(mSoundInstance);
                    break;
                default:
                    break;
            }
        }

        //Finds the height of the surface under this piece and rebuilds its matrix.
        public void RayCast(ref Random rand)
        {
            mRayCastHeight = 0.0f;
            // Only surface pieces (height exactly 0) on boards allowing height maps are ray cast;
            // others keep 0.
            if (mHeight == 0.0f && mGameBoard.mAllowHeightMaps)
            {
                Vector3 e = mGame.mArtManager.RayCastModel(mPos);
                // The hit point's distance beyond 1 is the offset: length 1.2 gives 0.2, and
                // lengths under 0.025 clamp to -0.975.
                mRayCastHeight = Math.Max(-.975f, e.Length() - 1.0f);
            }
            // Runs even without a ray cast; rand feeds the random tree and fern scales.
            UpdateMatrix(ref rand);
        }

        //Get the cartesian coordinate of this piece.
        public Vector3 GetCalcPos()
        {
            // mPos is taken as unit length, true after UpdateMatrix: ball radius 0.05, height 0.5,
            // ray-cast height 2 and scale 10 give 1.75 times mPos plus the board centre.
            return mPos * (1.0f + mGameBoard.mBallRadius + mHeight + mRayCastHeight / 
                mGameBoard.mScale) + mGameBoard.mCenterPos;
        }

        //Make the matrix for this piece.
        public void UpdateMatrix(ref Random rand)
        {
            float scale = mGameBoard.mScale;
            Vector3 offset = mGameBoard.mCenterPos;
            // World distance from the centre: scale 10, height 0.5 and ray-cast height 0.2 give 10
            // × 1.5 + 0.2 = 15.2.
            float totalHeight = scale * (1.0f + mHeight) + mRayCastHeight;
            mPos.Normalize();
            mRot.Normalize();
            // Up is mPos and forward is mPos × mRot, so the model's Y axis points away from the
            // board centre; mRot must not be parallel to mPos or the cross product is zero.
            Vector3 cross = Vector3.Cross(mPos, mRot);
            Matrix stupidCamera = Matrix.CreateWorld(
                new Vector3(0.0f,0.0f,0.0f), cross, mPos);
            
            Vector3 cameraOffset = new Vector3(0.0f, 0.0f, 0.0f);
            float marbleScale = 1.0f;
            // XNA applies row-vector matrices left to right: orient, scale by ball radius × board
            // scale, then move out by totalHeight along mPos from the centre.
            Matrix matrix = 
                stupidCamera * 
                Matrix.CreateScale(mGameBoard.mBallRadius * marbleScale * scale) * 
                Matrix.CreateTranslation(mPos * totalHeight + cameraOffset + offset);

            mMatrix = matrix;

            // Per-type matrices go in front, so they act in model space first; a Y translation
            // placed directly before mMatrix lifts along mPos by units later multiplied by ball
            // radius × scale.
            switch (mPieceType)
            {
                case RenderPieceType.TreeProp:
                    // Random factor in [2, 3): trees scale 24 to 36 on level 8 and 30 to 45
                    // elsewhere, ferns 60 to 90; rand advances only for these, so call order
                    // decides which piece gets which size.
                    if (mGameBoard.mLevelNo == 8)
                    {
                        mMatrix = Matrix.CreateScale(12.0f *
                            (2.0f + (float) rand.NextDouble())) * mMatrix;
                    }
                    else
                    {
                        mMatrix = Matrix.CreateScale(15.0f *
                            (2.0f + (float) rand.NextDouble())) * mMatrix;
                    }
                    break;
                case RenderPieceType.FernProp:
                    mMatrix = Matrix.CreateScale(30.0f *
                        (2.0f + (float)rand.NextDouble())) * mMatrix;
                    break;
                case RenderPieceType.DeadParasite:
                    // Rotation before translation turns a dead model in place; translation before
                    // rotation swings the lifted model about Z. Angles are radians, 1.57 about a
                    // quarter turn.
                    mMatrix = Matrix.CreateRotationZ(3.0f) *
                        Matrix.CreateTranslation(0.0f, 1.0f, 0.0f) * mMatrix;
                    break;
                case RenderPieceType.DeadFlier:
                    mMatrix = Matrix.CreateTranslation(0.0f, 1.0f, 0.0f) *
                        Matrix.CreateRotationZ(.5f) * mMatrix;
                    break;
                case RenderPieceType.DeadRoto:
                    mMatrix = Matrix.CreateScale(3.5f) *
                        Matrix.CreateTranslation(0.0f, 1.5f, 0.0f) *
                        Matrix.CreateRotationZ(.5f) * mMatrix;
                    break;
                case RenderPieceType.DeadRoller:
                    mMatrix = Matrix.CreateScale(2.0f) *
                        Matrix.CreateRotationZ(1.57f) *
                        Matrix.CreateTranslation(0.0f, 2.0f, 0.0f) * mMatrix;
                    break;
                case RenderPieceType.DeadWheel:
                    mMatrix = Matrix.CreateScale(2.0f) *
                        Matrix.CreateTranslation(0.0f, 1.0f, 0.0f) *
                        Matrix.CreateRotationZ(1.57f) * mMatrix;
                    break;
                default:
                    break;
            }
        }
    }
}
