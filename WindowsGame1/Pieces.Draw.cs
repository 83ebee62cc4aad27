/*
 * Renders one board piece per call and chooses among three paths. In the level editor it draws
 * only the piece's collision lines. In gameplay, a piece whose model is Custom gets a hand-built
 * transform for its piece type, and other modelled pieces that still have collision lines get a
 * per-type alpha and matrix adjustment before one shared model draw. Pieces with no model draw
 * their collision lines as a list. All model drawing goes through mGame.mArtManager, whose world
 * matrix, alpha and color are set just before each draw call; the branches that tint a model set
 * the color back to (1, 1, 1) afterwards so later draws are not tinted. Timers, rotation matrices
 * and glow values are read from mGameBoard, and the SuperBreakBlock path also negates mPieceStatus
 * as it draws.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
 
 
 
 
using PadCheckFunctions;
using Color = Microsoft.Xna.Framework.Color;

namespace WindowsGame1
{
    public partial class Pieces
    {
        /// <summary>
        /// Draws this piece with the given alpha. playerNo is only passed on to DrawLifeMeter, and
        /// pieceIdx only selects one of ten orb glow and rotation slots. Most branches return as
        /// soon as they have drawn, so the order of the checks below decides which single path a
        /// piece takes.
        /// </summary>
        public virtual void DrawPiece(Render graphics, float alpha, int playerNo, int pieceIdx)
        {
            // In the editor only the collision lines are drawn, never the model, and the method
            // returns before any gameplay-only state such as life bars or piece status is read.
            if (mGameBoard.IsInEditor())
            {
                Vector3 desiredCamPos;
                // The camera at index 0 supplies the position used for culling, whatever playerNo
                // is passed.
                desiredCamPos = CameraManager.GetCamera(0).CameraPosition;

                //don't bother drawing faces away from the camera
                if (Vector3.Dot(desiredCamPos, mPos) < 0)
                {
                    // A negative dot product means mPos points away from the camera position as
                    // seen from the origin. For example, a camera at (0, 0, 10) and mPos (0, 0,
                    // -1) give -10, so the piece is skipped.
                    return;
                }


                mGame.mArtManager.SetAlpha(alpha);

                // Each line endpoint is scaled outward by this factor before being shifted to the
                // board center. With mRayCastHeight 0.5 the factor is 1.51, so a point at (0, 1,
                // 0) is drawn at (0, 1.51, 0) plus mCenterPos; the extra 0.01 puts the lines just
                // beyond the ray-cast height itself.
                float scale = 1 + mRayCastHeight + 0.01f;

                foreach (LineCollision lineCol in mLineCollisions)
                {
                    // Each line takes the packed color of the piece info attached to that
                    // collision, so one piece shows several colors if its collisions carry
                    // different infos.
                    graphics.DrawLine(lineCol.mPos * scale + mGameBoard.mCenterPos, 
                                      lineCol.mPos2 * scale + mGameBoard.mCenterPos,
                                      lineCol.pieceInfo.mColor.PackedValue);
                }

                // Returning here means nothing below, including life meters and custom models, is
                // drawn in the editor.
                return;
            }



            //This is all used only for gameplay, not the editor
            if (mPieceInfoData.mModel != ArtManager.ModelName.None)
            {
                // The life meter is drawn before any model, for every modelled piece type
                // including Custom ones, but only while the piece still has collision lines and a
                // positive life total.
                if( mLineCollisions.Count > 0
                &&  mLifeBarTotal > 0 )  //it might not have a total life bar, but have line collisions...
                    DrawLifeMeter(playerNo);

                // Custom models are drawn entirely inside this switch. Every case either returns
                // or breaks to the return after the switch, so custom pieces never reach the
                // shared rotation path, and types not listed here draw nothing beyond the life
                // meter.
                if (mPieceInfoData.mModel == ArtManager.ModelName.Custom)
                {
                    switch (mPieceType)
                    {
                        // Red and gray plates reuse the blocker-station model scaled 2x in X and
                        // Z, while the green plates further down use a flatter 0.25 Y scale. The
                        // scale is multiplied first, so it acts in the piece's local space before
                        // mMatrix places it.
                        case PieceType.TriggerOncePlateRed:
                        case PieceType.TogglePlateRed:
                        case PieceType.OrderPlateGray:
                        case PieceType.OrderPlateRed:
                            {
                                mGame.mArtManager.SetWorld(Matrix.CreateScale(2, 1, 2) * mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                return;
                            }
                        case PieceType.ToggleCounter:
                            {
                                // The counter draws one station model per count step, each resized
                                // by a factor made of a reciprocal term in the count plus 0.05 per
                                // step.
                                float rescale = 1/(mPieceStatus + 1) + mPieceStatus * 0.05f;

                                Matrix scaleMatrix = Matrix.CreateScale(2 * rescale, 1 * rescale, 2 * rescale) * mMatrix;

                                mGame.mArtManager.SetAlpha(alpha);

                                // With a status of 0 a single model is drawn at the piece center
                                // rather than on the ring layout used for higher counts.
                                if(mPieceStatus == 0)
                                {
                                    mGame.mArtManager.SetWorld(scaleMatrix);
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                    return;
                                }

                                // For a whole-number status n the loop runs n + 1 times, and the
                                // 0.001 margin still counts i = n when the status sits a hair
                                // below n. With n = 3, four copies are placed at angles 0, 1.57,
                                // 3.14 and 4.71 radians on a unit circle in the local XZ plane.
                                for (int i = 0; i <= mPieceStatus + 0.001f; i++)
                                {
                                    float angle = 6.28f * i / (mPieceStatus + 1);

                                    // The unit offset is applied before scaleMatrix, so the ring
                                    // radius shrinks or grows along with the models.
                                    Matrix offsetMatrix = Matrix.CreateTranslation((float)Math.Sin(angle) * 1, 0,
                                                                                   (float)Math.Cos(angle) * 1) * scaleMatrix;

                                    mGame.mArtManager.SetWorld(offsetMatrix);
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                }
                                return;
                            }
                        case PieceType.ArrowBlockFloor:
                            {
                                if (mLineCollisions.Count <= 0)
                                {
                                    return;
                                }
                                mGame.mArtManager.SetWorld(mMatrix);
                                // This type takes its alpha from its own mPieceStatus instead of
                                // the alpha argument.
                                mGame.mArtManager.SetAlpha(mPieceStatus);

                                bool lastBlock = false;
                                // The block counts as highlighted if it is the last arrow block of
                                // any player's ball among the first mNumPlayers. The loop does not
                                // stop at the first match, but the result is the same.
                                for (int i = 0; i < mGameBoard.mNumPlayers; i++)
                                {
                                    if (mGameBoard.GetBallAtIndex(i).mLastArrowBlock == this)
                                    {
                                        lastBlock = true;
                                    }
                                }

                                if (lastBlock)
                                {
                                    // The highlighted block is drawn with its color doubled and
                                    // through DrawLevelObject rather than DrawPieceObject, then
                                    // the color is set back to white for later draws.
                                    mGame.mArtManager.SetColor(new Vector3(2, 2, 2));
                                    mGame.mArtManager.DrawLevelObject(
                                        ArtManager.ModelName.ArrowBlock, 0);
                                    mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                                    
                                }
                                else
                                {
                                    mGame.mArtManager.DrawPieceObject(
                                        ArtManager.ModelName.ArrowBlock, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                }
                                return;
                            }
                        case PieceType.BarrelExplode:
                            {
                                // A barrel with no collision lines left is not drawn at all; the
                                // same check guards the pillar, portal machine, bomb and player
                                // block below.
                                if (mLineCollisions.Count <= 0)
                                {
                                    return;
                                }
                                mGame.mArtManager.SetWorld(mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                // The orange-red tint applies only to this draw; the reset right
                                // after it keeps the tint from carrying over to the next piece
                                // drawn.
                                mGame.mArtManager.SetColor(new Vector3(5.0f, 0.75f, 0.2f));
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.BarrelExploder, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                                return;
                            }
                        case PieceType.BarrelProtected:
                            {
                                if (mLineCollisions.Count <= 0)
                                {
                                    return;
                                }
                                mGame.mArtManager.SetWorld(mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                // Protected barrels use a black tint and matching ones a cyan tint
                                // on the same BarrelProtector model, so only the color tells them
                                // apart.
                                mGame.mArtManager.SetColor(new Vector3(0, 0, 0));
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.BarrelProtector, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                                return;
                            }
                        case PieceType.BarrelProtectMatch:
                            {
                                if (mLineCollisions.Count <= 0)
                                {
                                    return;
                                }
                                mGame.mArtManager.SetWorld(mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                mGame.mArtManager.SetColor(new Vector3(0.0f, 1.9f, 1.9f));
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.BarrelProtector, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                                return;
                            }
                        case PieceType.TriggerOncePlateGreen:
                        case PieceType.TogglePlateGreen:
                        case PieceType.OrderPlateGreen:
                            {
                                // Green plates get the same X and Z scale as the red ones but only
                                // 0.25 in Y.
                                mGame.mArtManager.SetWorld(Matrix.CreateScale(2, 0.25f, 2) * mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                return;
                            }
                        case PieceType.PillarBlock:
                            {
                                if (mLineCollisions.Count <= 0)
                                {
                                    return;
                                }
                                // The translation comes before the scale, so the 0.5 lift is
                                // stretched by the 2.5 Y scale to 1.25 local units before mMatrix
                                // places the pillar.
                                mGame.mArtManager.SetWorld(Matrix.CreateTranslation(0, 0.5f, 0) * Matrix.CreateScale(2, 2.5f, 2) * mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                // This pillar passes a negative value to SetColor, then resets to
                                // white after drawing.
                                mGame.mArtManager.SetColor(new Vector3(-0.2f,-0.2f,-0.2f));
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.PillarBlock, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                                return;
                            }
                        case PieceType.Enemy_Boss2:
                            {
                                // Bosses only get their alpha set here; their world transforms are
                                // built inside their own draw methods from mMatrix.
                                mGame.mArtManager.SetAlpha(alpha);
                                DrawEnemyBoss2(mMatrix);
                                return;
                            }
                        case PieceType.Enemy_Boss3:
                            {
                                mGame.mArtManager.SetAlpha(alpha);
                                DrawEnemyBoss3(mMatrix);
                                return;
                            }
                        case PieceType.Enemy_Boss4:
                            {
                                mGame.mArtManager.SetAlpha(alpha);
                                DrawEnemyBoss4(mMatrix);
                                return;
                            }
                        case PieceType.PortalMachine:
                            {
                                if (mLineCollisions.Count <= 0)
                                {
                                    return;
                                }
                                mGame.mArtManager.SetWorld(mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.PortalMachine, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                // DrawLifeMeter is called here as well as near the top of the
                                // method, so a portal machine with a positive life total gets both
                                // calls.
                                DrawLifeMeter(playerNo);
                                // Each column is stretched 18 times in Y with a 10 percent sine
                                // pulse driven by mGenericTimer: sin = 1 gives 19.8 and sin = -1
                                // gives 16.2. The phase offsets 0, 3, 4.5, 1 and 5.7 keep the five
                                // columns out of step.
                                mGame.mArtManager.SetWorld(Matrix.CreateScale(1, 18 * (1+(float)Math.Sin(mGameBoard.mGenericTimer)*0.1f), 1) * mMatrix);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                // The translation is applied before a scale that leaves X and Z at
                                // 1, so these four columns sit 2 local units from the center
                                // column along plus and minus Z and X.
                                mGame.mArtManager.SetWorld(Matrix.CreateTranslation(0, 0, 2) * Matrix.CreateScale(1, 18 * (1+(float)Math.Sin(mGameBoard.mGenericTimer+3)*0.1f), 1) * mMatrix);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                mGame.mArtManager.SetWorld(Matrix.CreateTranslation(0, 0, -2) * Matrix.CreateScale(1, 18 * (1+(float)Math.Sin(mGameBoard.mGenericTimer+4.5f)*0.1f), 1) * mMatrix);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                mGame.mArtManager.SetWorld(Matrix.CreateTranslation(2, 0, 0) * Matrix.CreateScale(1, 18 * (1+(float)Math.Sin(mGameBoard.mGenericTimer+1)*0.1f), 1) * mMatrix);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                mGame.mArtManager.SetWorld(Matrix.CreateTranslation(-2, 0, 0) * Matrix.CreateScale(1, 18 * (1+(float)Math.Sin(mGameBoard.mGenericTimer+5.7f)*0.1f), 1) * mMatrix);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyBlockerStation, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                return;
                            }
                        case Pieces.PieceType.DoorLock_Red:
                            {
                                // Once the status reaches 1 the lock is gone, and the break leads
                                // to the return after the switch, so nothing is drawn.
                                if (mPieceStatus >= 1)
                                {
                                    break;
                                }
                                // Read left to right, the lock shrinks by 1 - status, turns about
                                // half a turn around Y, moves up 0.6 and back 0.1, is doubled, and
                                // is then placed by mMatrix. At status 0.25 its final size is 0.75
                                // * 2 = 1.5 times the model.
                                mGame.mArtManager.SetWorld(Matrix.CreateScale(1 - mPieceStatus)
                                                           * Matrix.CreateRotationY(3.1415f)
                                                           * Matrix.CreateTranslation(0, 0.6f, -0.1f)
                                                           * Matrix.CreateScale(2, 2, 2)
                                                           * mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.RedKeyLock, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                return;
                            }
                        // The green lock follows the red lock step for step and differs only in
                        // the model drawn.
                        case Pieces.PieceType.DoorLock_Green:
                            {
                                if (mPieceStatus >= 1)
                                {
                                    break;
                                }
                                mGame.mArtManager.SetWorld(Matrix.CreateScale(1 - mPieceStatus)
                                                           * Matrix.CreateRotationY(3.1415f)
                                                           * Matrix.CreateTranslation(0, 0.6f, -0.1f)
                                                           * Matrix.CreateScale(2, 2, 2)
                                                           * mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.GreenKeyLock, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                return;
                            }

                        // The blue lock follows the same steps with the blue model.
                        case Pieces.PieceType.DoorLock_Blue:
                            {
                                if (mPieceStatus >= 1)
                                {
                                    break;
                                }
                                mGame.mArtManager.SetWorld(Matrix.CreateScale(1 - mPieceStatus)
                                                           * Matrix.CreateRotationY(3.1415f)
                                                           * Matrix.CreateTranslation(0, 0.6f, -0.1f)
                                                           * Matrix.CreateScale(2, 2, 2)
                                                           * mMatrix);
                                mGame.mArtManager.SetAlpha(alpha);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.BlueKeyLock, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                                return;
                            }
                        case Pieces.PieceType.Projectile_Bomb:
                        {
                            if (mLineCollisions.Count <= 0)
                            {
                                return;
                            }
                            mGame.mArtManager.SetWorld(mMatrix);
                            mGame.mArtManager.SetAlpha(alpha);
                            mGame.mArtManager.SetColor(new Vector3(0.5f, 0.25f, 0.25f));
                            // The bomb reuses the asteroid model with a dark reddish tint and
                            // passes one more true argument than most custom draws here.
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Asteroid, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight, true);
                            mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                            return;
                        }
                        case PieceType.FloorPlateEmpty:
                        {
                            // The empty plate sits 0.65 down in local space and is greyed to half
                            // brightness.
                            mGame.mArtManager.SetWorld(Matrix.CreateTranslation(new Vector3(0,-0.65f,0)) * mMatrix);
                            mGame.mArtManager.SetAlpha(alpha);
                            mGame.mArtManager.SetColor(new Vector3(0.5f,0.5f,0.5f));
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.FloorPlateA, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight, true);
                            mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                            return;
                        }
                        case PieceType.FloorPlateFull:
                        {
                            // The full plate sits 0.5 down with no tint, 0.15 higher than the
                            // empty plate.
                            mGame.mArtManager.SetWorld(Matrix.CreateTranslation(new Vector3(0,-0.5f,0)) * mMatrix);
                            mGame.mArtManager.SetAlpha(alpha);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.FloorPlateB, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight, true);
                            return;
                        }
                        case PieceType.PlatformMedium:
                        {
                            mGame.mArtManager.SetWorld(mMatrix);
                            mGame.mArtManager.SetAlpha(alpha);
                            // The piece number modulo 4 picks a variant: 0 gives the first model,
                            // 1 and 3 the second, and 2 the third with no tint. For example,
                            // mPieceNo 7 gives 3, which selects the second model.
                            switch (mPieceNo % 4)
                            {
                                case 0:
                                {
                                    mGame.mArtManager.SetColor(new Vector3(0.8f, 0.8f, 0.5f));
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.PlatformBlockMedium, mPos, 0, false,
                                                                      mGameBoard.mLevelNo, true, mHeight);
                                    break;
                                }
                                case 1:
                                case 3:
                                {
                                    mGame.mArtManager.SetColor(new Vector3(0.9f, 0.9f, 0.7f));
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.PlatformBlockMedium2, mPos, 0, false,
                                                                      mGameBoard.mLevelNo, true, mHeight);
                                    break;
                                }
                                case 2:
                                {
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.PlatformBlockMedium3, mPos, 0, false,
                                                                      mGameBoard.mLevelNo, true, mHeight);
                                    break;
                                }
                            }
                            // The color reset runs after every variant, including case 2, which
                            // set no tint.
                            mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                            return;
                        }
                        case PieceType.PlatformLarge:
                        {
                            mGame.mArtManager.SetWorld(mMatrix);
                            mGame.mArtManager.SetAlpha(alpha);
                            // Large platforms use the same modulo-4 mapping with their own tints
                            // and the large models.
                            switch (mPieceNo % 4)
                            {
                                case 0:
                                {
                                    mGame.mArtManager.SetColor(new Vector3(0.5f, 0.8f, 0.8f));
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.PlatformBlockLarge, mPos, 0, false,
                                                                      mGameBoard.mLevelNo, true, mHeight);
                                    break;
                                }
                                case 1:
                                case 3:
                                {
                                    mGame.mArtManager.SetColor(new Vector3(0.7f, 0.9f, 0.9f));
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.PlatformBlockLarge2, mPos, 0, false,
                                                                      mGameBoard.mLevelNo, true, mHeight);
                                    break;
                                }
                                case 2:
                                {
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.PlatformBlockLarge3, mPos, 0, false,
                                                                      mGameBoard.mLevelNo, true, mHeight);
                                    break;
                                }
                            }
                            mGame.mArtManager.SetColor(new Vector3(1, 1, 1));
                            return;
                        }
                        case PieceType.MPPlayerBlock:
                        {
                            if (mLineCollisions.Count <= 0)
                            {
                                return;
                            }
                            mGame.mArtManager.SetWorld(mMatrix);
                            mGame.mArtManager.SetAlpha(alpha);
                            // A status of exactly 0 picks the MPBlockNone model; any other value,
                            // negative included, picks MPBlockOne.
                            if (mPieceStatus == 0)
                            {
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.MPBlockNone, mPos, 0, false, mGameBoard.mLevelNo, true,
                                                                  mHeight);
                            }
                            else
                            {
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.MPBlockOne, mPos, 0, false, mGameBoard.mLevelNo, true,
                                                                  mHeight);
                            }
                            return;
                        }
                    }
                    // Types not listed above, and door locks whose status reached 1, end here with
                    // at most the life meter drawn.
                    return;
                }

                //ROTATION
                if(mLineCollisions.Count > 0)
                {
                    // Non-custom models are drawn here only while the piece has collision lines.
                    // The matrix starts as the piece's own transform, and rotating pieces get the
                    // board's shared rotation multiplied in first, in local space.
                    Matrix matrix = mMatrix;
                    // bFill is read only by the PinballBouncer check below.
                    bool bFill = false;
                    if (mRotating)
                    {
                        matrix = mGameBoard.mRotateMatrix * matrix;
                    }

                    // This switch mostly adjusts alpha and matrix for the shared draw that
                    // follows. Cases that return draw their own models instead, while Enemy_Bomber
                    // and Magnet draw extra models and then break, so the piece's own model is
                    // drawn as well.
                    switch (mPieceType)
                    {
                        case PieceType.DisintegrateFloor:
                        {
                                // The floor's alpha comes from its status and replaces the alpha
                                // argument.
                                alpha = mPieceStatus;
                                break;
                        }

                        case PieceType.Crystal_Blue_Rotate:
                        case PieceType.Crystal_Blue_Rotate_Reverse:
                        case PieceType.Crystal_Green_Rotate:
                        case PieceType.Crystal_Green_Rotate_Fast:
                        case PieceType.Crystal_Green_Rotate_Reverse:
                        case PieceType.CrystalBlueSlope:
                        case PieceType.Crystal_Blue:
                        case PieceType.Crystal_Blue_Float:
                        case PieceType.Crystal_Red:
                        case PieceType.Crystal_Red_Float:
                        case PieceType.Crystal_Green:
                        case PieceType.Crystal_Green_Float:
                        case PieceType.Crystal_Yellow:
                        case PieceType.Crystal_Purple:
                        case PieceType.Crystal_Green_Float_High:
                        {
                            // A crystal at status 0 or below keeps the caller's alpha. Above 0 it
                            // fades as 1 - status, so 0.3 gives alpha 0.7, reaching 0 at status 1.
                            if (mPieceStatus <= 0)
                            {
                                break;
                            }

                            alpha = 1 - mPieceStatus;
                            break;
                        }

                        case PieceType.CrystalMedium:
                        {
                            if (mPieceStatus <= 0)
                            {
                                break;
                            }

                            alpha = 1 - mPieceStatus;
                            // Medium and large crystals also spin with their own board matrices,
                            // but only while fading; at status 0 they get no spin beyond the
                            // mRotating rotation.
                            matrix = mGameBoard.mRotateMatrixMedium * matrix;
                            break;
                        }

                        case PieceType.CrystalLarge:
                        {
                            if (mPieceStatus <= 0)
                            {
                                break;
                            }

                            alpha = 1 - mPieceStatus;
                            matrix = mGameBoard.mRotateMatrixLarge * matrix;
                            break;
                        }

                        case PieceType.Floor_TimedDisappear:
                        {
                            if (mPieceStatus == 0)
                            {
                                return; //don't draw it
                            }

                            // A status strictly between 4 and 100 draws the floor faint at a fixed
                            // 0.25 alpha; any other non-zero status keeps the caller's alpha.
                            if (mPieceStatus < 100
                            &&  mPieceStatus > 4)
                            {
                                alpha = 0.25f;
                                break;
                            }

                            break;
                        }

                        case PieceType.ArrowPassageBlock:
                        {
                            // A status of -1 hides the block entirely.
                            if (mPieceStatus == -1)
                            {
                                return;
                            }

                            // The first custom value drives a sink-and-fade. A value of 0.5 gives
                            // scale 0.7, so the block drops 0.7 local units and alpha is
                            // multiplied by (2 - 0.7) / 2 = 0.65; a value of 1 drops it 1.4 and
                            // leaves 0.3 of the alpha.
                            float scale = (float)mCustomPieces[0] * 1.4f;

                            matrix = Matrix.CreateTranslation(new Vector3(0, -scale, 0)) * matrix;

                            alpha *= (2 - scale) / 2;
                            break;
                        }

                        // This type has an empty case and is drawn with the unchanged matrix and
                        // alpha.
                        case PieceType.Floor_TriggerRotate:
                        {
                            break;
                        }

                        case PieceType.PinballBouncer:
                        {
                            // A positive status plays a pulse driven by GetSmoothTransition. The
                            // scale grows as 1 + animSpeed / 3 up to 1.25 at animSpeed 0.75, then
                            // shrinks as 2 - animSpeed back to 1 at animSpeed 1; both formulas
                            // give 1.25 at 0.75, so the size has no jump.
                            if (mPieceStatus > 0)
                            {
                                float scale = 1;
                                float animSpeed = mGame.GetSmoothTransition(mPieceStatus);

                                if (animSpeed >= 0.75f)
                                {
                                    scale = 1 + (1 - animSpeed);
                                }
                                else
                                {
                                    scale = 1 + animSpeed / 3;
                                }

                                matrix = Matrix.CreateScale(scale) * matrix;
                                mGame.mArtManager.SetWorld(matrix);
                                // Alpha is multiplied by the pulse scale, so the light is more
                                // opaque while enlarged, 1.25 times at the peak.
                                mGame.mArtManager.SetAlpha(alpha * scale);
                                // With the board center within 0.01 of the origin and the piece at
                                // height 0.1 or less, the light is drawn with its fourth argument
                                // true; otherwise it is false. Both paths return, so the resting
                                // bumper below is skipped.
                                if (mGameBoard.mCenterPos.LengthSquared() <= 0.0001f 
                                && mHeight <= 0.1f
                                && !bFill)
                                {
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Bumper1Light, mPos, 0, true, mGameBoard.mLevelNo, false, mHeight);
                                    return;
                                }
                                else
                                {
                                    mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Bumper1Light, mPos, 0, false, mGameBoard.mLevelNo, false, mHeight);
                                    return;
                                }
                            }

                            // At rest, the plain bumper model is drawn darkened to 0.35 and the
                            // color is then reset to white.
                            mGame.mArtManager.SetWorld(matrix);
                            mGame.mArtManager.SetAlpha(alpha);
                            mGame.mArtManager.SetColor(new Vector3(0.35f, 0.35f, 0.35f));
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Bumper1, mPos, 0, false, mGameBoard.mLevelNo, false, mHeight);
                            mGame.mArtManager.SetColor(Vector3.One);
                            return;
                        }

                        case PieceType.Enemy_Bomber:
                        {
                            mGame.mArtManager.SetAlpha(alpha);
                            // The bomber is built from mMatrix rather than matrix, so any
                            // mRotating rotation is dropped. It is lifted 2, turned about half a
                            // turn, and then pushed outward along mPos by 12 ball radii in world
                            // space, since that translation is multiplied last.
                            matrix = Matrix.CreateTranslation(0, 2, 0) * Matrix.CreateRotationY(3.1415f) * mMatrix;
                            matrix *= Matrix.CreateTranslation(mPos * mGameBoard.mBallRadius * 12);
                            mGame.mArtManager.SetWorld(matrix);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyFlyerBody, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight, false, true);
                            // After the body and ring are drawn, the break leads to the shared
                            // draw, which uses this same matrix for the piece's own model.
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyFlyerRing, mPos, 0, true, mGameBoard.mLevelNo, true, mHeight, false, true);
                            break;
                        }

                        case PieceType.SlidingIceBlock:
                        {
                            // The ice block is lifted 0.25 in local space before the shared draw.
                            matrix = Matrix.CreateTranslation(0, 0.25f, 0) * matrix;
                            break;
                        }

                        case PieceType.DoorForKey_Red:
                        case PieceType.DoorForKey_Green:
                        case PieceType.DoorForKey_Blue:
                        {
                            // The door is shifted along mPos by one ball radius, multiplied last
                            // so in world space. For example, mPos (0, 1, 0) with radius 0.5 moves
                            // it 0.5 up.
                            matrix *= Matrix.CreateTranslation(mPos * mGameBoard.mBallRadius);
                            break;
                        }

                        // These types keep the matrix and alpha computed above. ToggleCounter
                        // reaches this case only when its model is not Custom.
                        case PieceType.ToggleCounter:
                        case PieceType.BoostBlock:
                        case PieceType.Boss_SuckLighting:
                        case PieceType.Portal:
                        case PieceType.BoostBlockOrb:
                        case PieceType.Projectile_Friendly:
                        case PieceType.Blockade:
                        case PieceType.PlayerStartPoint:
                        case PieceType.Water:
                        case PieceType.Item_Ice:
                        case PieceType.Item_Grow:
                        case PieceType.Item_Shield:
                        case PieceType.Item_Reverse:
                        case PieceType.Item_Teleport:
                        case PieceType.Item_Shrink:
                        case PieceType.Item_TimeSlow:
                        case PieceType.Item_TimeFast:
                        case PieceType.Item_Boom:
                        case PieceType.Item_Narrow:
                        case PieceType.Item_BombAudioB:
                        case PieceType.Item_BreakStar:
                        case PieceType.OneShotPlatform:
                        case PieceType.Item_Key_Red:
                        case PieceType.Item_Key_Green:
                        case PieceType.Item_Key_Blue:
                        case PieceType.SuperBreakBlock:
                        case PieceType.TriggerOncePlateRed:
                        case PieceType.TriggerOncePlateGreen:
                        case PieceType.TogglePlateRed:
                        case PieceType.TogglePlateGreen:
                        case PieceType.PuzzleSlideBlock:
                        {
                            break;
                        }

                        case PieceType.Magnet:
                        {
                            mGame.mArtManager.SetAlpha(alpha);
                            // The magnet's parts get the board rotation on top of matrix, which
                            // already holds it when mRotating is set. After the break, the piece's
                            // own model is drawn with matrix alone.
                            mGame.mArtManager.SetWorld(mGameBoard.mRotateMatrix * matrix);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyMagnetBody, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.EnemyMagnetHead, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                            break;
                        }
                    }

                    // Alpha and world are set again because some cases above changed them for
                    // their own extra models.
                    mGame.mArtManager.SetAlpha(alpha);
                    mGame.mArtManager.SetWorld(matrix);
                    // Orb models get two inner layers drawn first. The outer model itself is drawn
                    // by the shared call below, using the world and alpha left set at the end of
                    // this block.
                    if (mPieceInfoData.mModel == ArtManager.ModelName.SmallOrbOuter
                    || mPieceInfoData.mModel == ArtManager.ModelName.MediumOrbOuter
                    || mPieceInfoData.mModel == ArtManager.ModelName.LargeOrbOuter)
                    {
                        // mFill uses the same condition as the shared draw below: moon 0 and a
                        // level that is not inverted.
                        bool mFill = false;

                        if (mGameBoard.mMoonNo == 0 && !mGameBoard.mLevelInfo.mInverted)
                        {
                            mFill = true;
                        }

                        // pieceIdx % 10 maps orbs onto ten shared slots, so pieces 3 and 13 glow
                        // and spin together. With alpha 1 and glow 0.4, orbAlpha is 0.8 + 0.2 =
                        // 1.0 and the inner layer gets 1.0 - 1.0 * 0.4 * 0.75 = 0.7. The inner
                        // core dims as the glow rises while the other layers brighten.
                        float orbAlpha = alpha * 0.8f + alpha * 0.5f * mGameBoard.mGlowOrbInner[pieceIdx % 10];

                        mGame.mArtManager.SetAlpha(orbAlpha - orbAlpha*mGameBoard.mGlowOrbInner[pieceIdx % 10]*0.75f);

                        if (mPieceInfoData.mModel == ArtManager.ModelName.SmallOrbOuter)
                        {
                            // The small orb's inner layers are pushed along mPos by 1.5 ball radii
                            // times the board scale; the medium and large orbs use 2.5 and 3.5.
                            matrix = matrix * Matrix.CreateTranslation(mPos * mGameBoard.mBallRadius * 1.5f * mGameBoard.mScale);
                            mGame.mArtManager.SetWorld(matrix);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.SmallOrbInner, mPos, 0, mFill, mGameBoard.mLevelNo, false, mHeight);

                            // The mid layer spins with its slot's rotation matrix, multiplied
                            // first so it turns in local space, and is drawn at the full orbAlpha.
                            mGame.mArtManager.SetWorld(mGameBoard.mRotateMatrixOrbInner[pieceIdx % 10] * matrix);
                            mGame.mArtManager.SetAlpha(orbAlpha);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.SmallOrbMid, mPos, 0, mFill, mGameBoard.mLevelNo, false, mHeight);
                        }
                        else if (mPieceInfoData.mModel == ArtManager.ModelName.MediumOrbOuter)
                        {
                            matrix = matrix * Matrix.CreateTranslation(mPos * mGameBoard.mBallRadius * 2.5f * mGameBoard.mScale);
                            mGame.mArtManager.SetWorld(matrix);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.MediumOrbInner, mPos, 0, mFill, mGameBoard.mLevelNo, false, mHeight);

                            mGame.mArtManager.SetWorld(mGameBoard.mRotateMatrixOrbInner[pieceIdx % 10] * matrix);
                            mGame.mArtManager.SetAlpha(orbAlpha);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.MediumOrbMid, mPos, 0, mFill, mGameBoard.mLevelNo, false, mHeight);
                        }
                        else
                        {
                            matrix = matrix * 
                                Matrix.CreateTranslation(mPos * mGameBoard.mBallRadius * 3.5f * mGameBoard.mScale);
                            mGame.mArtManager.SetWorld(matrix);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.LargeOrbInner, mPos, 0, mFill, mGameBoard.mLevelNo, false, mHeight);

                            mGame.mArtManager.SetWorld(mGameBoard.mRotateMatrixOrbInner[pieceIdx % 10] * matrix);
                            mGame.mArtManager.SetAlpha(orbAlpha);
                            mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.LargeOrbMid, mPos, 0, mFill, mGameBoard.mLevelNo, false, mHeight);
                        }

                        // The outer shell spins with one rotation shared by all orbs and is drawn
                        // by the shared call below.
                        mGame.mArtManager.SetWorld(mGameBoard.mRotateMatrixOrbMid * matrix);
                        mGame.mArtManager.SetAlpha(orbAlpha);
                    }

                    // On moon 0 of a level that is not inverted, the model is drawn with its
                    // fourth argument true; every other case passes false.
                    if (mGameBoard.mMoonNo == 0 && !mGameBoard.mLevelInfo.mInverted)
                    {
                        mGame.mArtManager.DrawPieceObject(mPieceInfoData.mModel, mPos, 0, true, mGameBoard.mLevelNo, true, mHeight);
                        return;
                    }
                    mGame.mArtManager.DrawPieceObject(mPieceInfoData.mModel, mPos, 0, false, mGameBoard.mLevelNo, true, mHeight);
                    return;

                }

                // Modelled pieces without collision lines reach this switch. Only the two types
                // below draw anything, and all other types draw nothing.
                switch (mPieceType)
                {
                    case PieceType.ArrowPassageBlock:
                    {
                        if (mPieceStatus == -1)
                        {
                            return;
                        }

                        // This is the same sink-and-fade as in the collision path, but the
                        // translation is applied to mMatrix with no rotation, and the sixth draw
                        // argument is false.
                        float scale = (float)mCustomPieces[0]*1.4f;

                        alpha *= (2 - scale)/2;

                        mGame.mArtManager.SetWorld(Matrix.CreateTranslation(new Vector3(0, -scale, 0)) * mMatrix);
                        mGame.mArtManager.SetAlpha(alpha);
                        mGame.mArtManager.DrawPieceObject(mPieceInfoData.mModel, mPos, 0, false, mGameBoard.mLevelNo, false, mHeight);
                        return;
                    }

                    case PieceType.SuperBreakBlock:
                        {
                            // As it breaks, the barrel splits into two halves pushed apart along
                            // mRot by (1 - status) ball radii. With status 0.25 and radius 1, each
                            // half moves 0.75 in world space, since the translation is multiplied
                            // after mMatrix.
                            if (mPieceStatus > 0)
                            {
                                float breakDist = (1 - mPieceStatus) * mGameBoard.mBallRadius;

                                mGame.mArtManager.SetWorld(mMatrix * Matrix.CreateTranslation(-breakDist * mRot));
                                mGame.mArtManager.SetAlpha(alpha);
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Barrel_BreakLeft, mPos, 0, false, mGameBoard.mLevelNo,
                                                                  false, mHeight);

                                mGame.mArtManager.SetWorld(mMatrix * Matrix.CreateTranslation(breakDist * mRot));
                                mGame.mArtManager.DrawPieceObject(ArtManager.ModelName.Barrel_BreakRight, mPos, 0, false, mGameBoard.mLevelNo,
                                                                  false, mHeight);
                            }
                            // The status is negated on every call, even when nothing was drawn. A
                            // positive value draws the halves once, and the next call sees the
                            // negative value, draws nothing and flips it back, unless other code
                            // changes it in between; zero stays zero.
                            mPieceStatus = -mPieceStatus;
                            return;
                        }
                }
            }
            else
            {
                //please refrain from drawing anything in here that is
                //needed in the editor!!!

                mGame.mArtManager.SetAlpha(alpha);

                // The ray height combines the board scale, the piece height and the ray-cast
                // height plus 0.01. With scale 1, height 0 and mRayCastHeight 0.5, the lines sit
                // at 1.51.
                float scale = mGameBoard.mScale;

                Vector3 mCenterPos = mGameBoard.mCenterPos;

                float rayHeight = scale * (1 + mHeight + mRayCastHeight + 0.01f);

                // The whole list is drawn in one call relative to the board center, whereas the
                // editor path draws line by line with per-line colors.
                graphics.DrawLineCollisionList(mLineCollisions, rayHeight, mCenterPos);
                return;
            }
        }
    }
}
