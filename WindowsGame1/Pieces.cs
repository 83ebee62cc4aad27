/*
 * Manages one piece on a spherical game board. Its position is kept as a unit direction, with a
 * separate height above the unit sphere. SetLoadedPiece splits a loaded position into direction
 * and height, and PrepareForSave joins them again. Setup must run first because it stores the game
 * and board that later calls use, and it works out ray-cast height offsets. SetupPieceCollision
 * then builds flat line segments on the unit sphere from the piece's shape, looks for a rotation
 * point and builds the world matrix. UpdatePieceCollision rewrites those segments in place for a
 * new position, and DrawLifeMeter draws a camera-facing health bar above the piece.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
    public partial class Pieces
    {
        const float mBlockHeight = 0.4f;

        /// <summary>
        /// World transform built by UpdateMatrix from mPos, mRot, the heights and the board's scale
        /// and center.
        /// </summary>
        public Matrix mMatrix = Matrix.Identity;
        public PieceType mPieceType = 0;
        public List<LineCollision> mLineCollisions;
        public PlaceInfo mPlaceInfoData;
        public PieceInfo mPieceInfoData;
        
        /// <summary>
        /// Direction from the board center. CreateMatrix renormalizes it, so after a matrix build
        /// it is unit length even if it was loaded scaled.
        /// </summary>
        public Vector3 mPos;
        /// <summary>
        /// Facing direction that lies tangent to the sphere at mPos. It gives the local forward
        /// axis for collision outlines and matrices.
        /// </summary>
        public Vector3 mRot;
        public Vector3 mVelocity;

        /// <summary>
        /// Height above the unit sphere, as a fraction of the sphere's radius. SetLoadedPiece
        /// splits it out of a scaled mPos, and PrepareForSave folds it back in.
        /// </summary>
        public float mHeight = 0;
        /// <summary>
        /// Small offset added to the drawn height so the model sits on the terrain. Setup derives
        /// it from a ray cast, and it is zero in the editor.
        /// </summary>
        public float mRayCastHeight = 0;
       
        public GameBoard mGameBoard;
        public MainGame mGame;

        /// <summary>
        /// Searches the whole table and keeps the last entry whose mType matches. When nothing
        /// matches, the entry at index 1 is returned rather than null.
        /// </summary>
        public static PieceInfo GetPieceInfo(PieceType type)
        {
            PieceInfo info = mPieceInfo[1];
            for (int t = 0; t < mPieceInfo.Length; t++)
            {
                if (mPieceInfo[t].mType == type)
                {
                    info = mPieceInfo[t];
                }
            }
            return info;
        }

        /// <summary>
        /// Works the same way as GetPieceInfo, but over the placement table: the last match wins,
        /// and index 1 is the fallback.
        /// </summary>
        public static PlaceInfo GetPlaceInfo(PieceType type)
        {
            PlaceInfo info = mPlaceInfo[1];
            for (int t = 0; t < mPlaceInfo.Length; t++)
            {
                if (mPlaceInfo[t].mType == type)
                {
                    info = mPlaceInfo[t];
                }
            }
            return info;
        }
        public float mPieceStatus = 0;
        private bool mCollected = false;
        public int mLifeBarTotal;
        public int mLifeBarValue;
        public int mPieceNo;

        private UpdateDetails mUpdateDetails = null;

        private const int NUM_WORM_PIECES = 5;  
        bool mRotating = false;

        public List<object> mCustomPieces;
        public CustomPieceData mCustomData;

        public void SetLoadedPiece()
        {
            // Types below 201 are moved up by 100. Types at 201 or above are left as they are.
            if ((int)mPieceType < 201)
            {
                mPieceType += 100;
            }

            // A saved position holds direction and height together. For example, a position of
            // length 1.25 becomes a unit vector and mHeight 0.25, since the distance from the
            // position to its own unit direction is 0.25.
            Vector3 newPos = Vector3.Normalize(mPos);

            mHeight = (mPos - newPos).Length();

            // Positions already on the unit sphere, within 0.0001, keep their stored vector, and
            // their height is forced to exactly zero.
            if (Math.Abs(mHeight) > 0.0001f)
            {
                mPos = newPos;
            }
            else
            {
                mHeight = 0;
            }
        }

        /// <summary>
        /// Reverses SetLoadedPiece. A unit position with mHeight 0.25 is scaled back to length
        /// 1.25, so saving and reloading give the same split.
        /// </summary>
        public void PrepareForSave()
        {
            if (Math.Abs(mHeight) > 0.0001f)
            {
                mPos = Vector3.Normalize(mPos);
                mPos *= (1 + mHeight);
            }
        }

        /// <summary>
        /// Records the piece number, which UpdateMatrix uses to pick a quarter-turn for floor and
        /// platform models, and then runs the main Setup.
        /// </summary>
        public void Setup(MainGame game, GameBoard board, int pieceNo)
        {
            mPieceNo = pieceNo;
            Setup(game, board);
        }

        /// <summary>
        /// Stores the game and board that all later methods depend on, and clears the collected
        /// flag. Ray-cast heights are only worked out for pieces with no height of their own when
        /// the board allows height maps.
        /// </summary>
        public void Setup(MainGame game, GameBoard board)
        {
            mGame = game;
            mGameBoard = board;
            mCollected = false;
            mRayCastHeight = 0;

            if (mHeight == 0 && mGameBoard.mAllowHeightMaps)
            {
                switch (mPieceType)
                {
                    case PieceType.DisintegrateFloor:
                    case PieceType.ArrowBlockFloor:
                    case PieceType.Floor_TimedDisappear:
                    case PieceType.PlatformSmall:
                    case PieceType.PlatformMedium:
                    case PieceType.PlatformLarge:
                        // On special worlds, floor-like pieces get a fixed small sink. Otherwise
                        // the highest model hit along mPos, as a length beyond the unit sphere
                        // plus 0.01, is used, clamped so the piece sinks no more than 0.03.
                        if (mGameBoard.mLevelInfo.mSpecialWorld != LevelTunables.ProceduralWorldType.None)
                        {
                            mRayCastHeight = -0.015f;
                        }
                        else
                        {
                            mRayCastHeight = Math.Max( -0.03f, mGame.mArtManager.RayCastModelHighest(mPos).Length() - 1 + 0.01f);
                        }
                        break;
                    case PieceType.Enemy_Spike:
                        // Spikes follow the terrain, but they may sink by up to 0.2 below the
                        // sphere.
                        mRayCastHeight = Math.Max(-0.2f, mGame.mArtManager.RayCastModelHighest(mPos).Length() - 1);
                        break;
                    case PieceType.CrystalBlueSlope:
                        {
                            // Slopes take a real height instead of a ray-cast offset. The
                            // squared-distance test skips whole collections whose area cannot
                            // reach this position before any curve test is run.
                            foreach (GameBoard.HeightChangeAreaCollection collection in mGameBoard.mHeightAreaList)
                            {
                                float tempSquared = (collection.mAreaCenter - mPos).LengthSquared();

                                if (tempSquared <= collection.mAreaDistanceSquared)
                                {
                                    foreach (GameBoard.HeightChangeArea area in collection.mHeightAreas)
                                    {
                                        if (mGameBoard.mCurvedSpheres.IsPointInCollisionList(mPos, mRot, area.mCurveList) == true)
                                        {
                                            // mHeight is passed by ref into GetClosestPoint, so it
                                            // is reset before the calls and overwritten after them
                                            // with the blended height.
                                            mHeight = 0;
                                            Vector3 point1 = CurvedSpheres.GetClosestPoint(area.mPoint1A, area.mPoint1B, mPos, ref mHeight);
                                            Vector3 point2 = CurvedSpheres.GetClosestPoint(area.mPoint2A, area.mPoint2B, mPos, ref mHeight);

                                            float backVector = (point1 - mPos).Length();
                                            float forVector = (point2 - mPos).Length();

                                            // Blends the two edge heights by how far the piece is
                                            // from each edge. For example, a distance of 1 to edge
                                            // 1 and 3 to edge 2 gives perc 0.25, so the height is
                                            // 0.75 of edge 1's height plus 0.25 of edge 2's.
                                            float perc = backVector / (backVector + forVector);

                                            mHeight = area.mPoint1Height * (1 - perc) + area.mPoint2Height * perc;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        // All other pieces follow the highest model surface, but sink no more than
                        // 0.04 below the sphere.
                        mRayCastHeight = Math.Max(-0.04f, mGame.mArtManager.RayCastModelHighest(mPos).Length() - 1);
                        break;
                }
            }

            // In the editor the ray-cast offset is always dropped, whatever was worked out above.
            if (mGameBoard.IsInEditor())
            {
                mRayCastHeight = 0;
            }
        }


        /// <summary>
        /// Builds one segment in the piece's tangent frame: x runs along mRot and y along right.
        /// Offsets are in ball radii times the shape scale. The division by 1 + mHeight shrinks
        /// them on raised pieces so the outline keeps its size after the height scaling. Both
        /// endpoints are pushed back onto the unit sphere.
        /// </summary>
        private void AddLineCollision(float x, float y, float x2, float y2, float scale)
        {
            float ballRadius = mGameBoard.mBallRadius * scale * (1.0f / (1 + mHeight));
            Vector3 right = -Vector3.Cross(mRot, mPos);

            Vector3 temp = mPos + right * y * ballRadius + mRot * x * ballRadius;
            Vector3 temp1 = mPos + right * y2 * ballRadius + mRot * x2 * ballRadius;

            temp.Normalize();
            temp1.Normalize();
            LineCollision col = new LineCollision();
            col.mPos = temp;
            col.mPos2 = temp1;
            col.mHeight = 0;
            col.piece = this;
            col.pieceInfo = GetPieceInfo(mPieceType);

            mLineCollisions.Add(col);
        }

        /// <summary>
        /// Same as the overload above, except the segment reports the info of the given piece type.
        /// This lets one piece carry segments that behave like another type.
        /// </summary>
        private void AddLineCollision(float x, float y, float x2, float y2, float scale, PieceType pieceType)
        {
            float ballRadius = mGameBoard.mBallRadius * scale * (1.0f / (1 + mHeight));
            Vector3 right = -Vector3.Cross(mRot, mPos);

            Vector3 temp = mPos + right * y * ballRadius + mRot * x * ballRadius;
            Vector3 temp1 = mPos + right * y2 * ballRadius + mRot * x2 * ballRadius;

            temp.Normalize();
            temp1.Normalize();
            LineCollision col = new LineCollision();
            col.mPos = temp;
            col.mPos2 = temp1;
            col.mHeight = 0;
            col.piece = this;
            col.pieceInfo = GetPieceInfo(pieceType);

            mLineCollisions.Add(col);
        }

        /// <summary>
        /// Rebuilds all collision data from scratch. It also clears any rotation details and caches
        /// the placement and piece info that CreateMatrix reads.
        /// </summary>
        public void SetupPieceCollision()
        {
            mUpdateDetails = null;
            mLineCollisions = new List<LineCollision>(16);

            PlaceInfo info = GetPlaceInfo(mPieceType);
            mPlaceInfoData = info;
            mPieceInfoData = GetPieceInfo(mPieceType);

            switch (info.mShapeType)
            {
                case ShapeType.Circle:
                    // Twelve chords approximate the circle. Each angle is widened by 0.001 at both
                    // ends so neighbouring chords overlap and leave no gap at the joints.
                    const int numPoints = 12;

                    for (int t = 0; t < numPoints; t++)
                    {
                        float angle = t / (float)numPoints * (float)Math.PI * 2 - 0.001f;
                        float angle2 = (t + 1) / (float)numPoints * (float)Math.PI * 2 + 0.001f;

                        AddLineCollision((float)Math.Sin(angle), (float)Math.Cos(angle), (float)Math.Sin(angle2), (float)Math.Cos(angle2), info.mScale);
                    }
                    break;
                case ShapeType.Boss1:
                    {
                        // Boss outline: an outer ring that reports itself as a step wall, plus an
                        // inner ring at half the radius shifted by -0.2 along y. The two rings are
                        // added in turn, so index 2t is outer and 2t+1 is inner;
                        // UpdatePieceCollision depends on this order.
                        for (int t = 0; t < 12; t++)
                        {
                            float angle = t / 12.0f * (float)Math.PI * 2 - 0.001f;
                            float angle2 = (t + 1) / 12.0f * (float)Math.PI * 2 + 0.001f;

                            AddLineCollision((float)Math.Sin(angle), (float)Math.Cos(angle), (float)Math.Sin(angle2), (float)Math.Cos(angle2), info.mScale, PieceType.StepWallHeight1);
                            AddLineCollision((float)Math.Sin(angle) * 0.5f, (float)Math.Cos(angle) * 0.5f - 0.2f, (float)Math.Sin(angle2) * 0.5f, (float)Math.Cos(angle2) * 0.5f - 0.2f, info.mScale);
                        }
                    }
                    break;
                case ShapeType.Hexagon:
                    {
                        for (int t = 0; t < 6; t++)
                        {
                            float angle = t / 6.0f * (float)Math.PI * 2;
                            float angle2 = (t + 1) / 6.0f * (float)Math.PI * 2;

                            AddLineCollision((float)Math.Sin(angle), (float)Math.Cos(angle), (float)Math.Sin(angle2), (float)Math.Cos(angle2), info.mScale);
                        }
                    }
                    break;
                case ShapeType.Diamond:
                case ShapeType.Diamond_Floating:

                    // Four edges joining the points one radius out along each local axis.
                    AddLineCollision(0, -1, 1, 0, info.mScale);
                    AddLineCollision(1, 0, 0, 1, info.mScale);
                    AddLineCollision(0, 1, -1, 0, info.mScale);
                    AddLineCollision(-1, 0, 0, -1, info.mScale);
                    break;
                case ShapeType.Square:

                    AddLineCollision(-1, -1, 1, -1, info.mScale);
                    AddLineCollision(1, -1, 1, 1, info.mScale);
                    AddLineCollision(1, 1, -1, 1, info.mScale);
                    AddLineCollision(-1, 1, -1, -1, info.mScale);
                    break;
                case ShapeType.SpeedUp:

                    // Three segments: two slanted edges and a flat base along x, forming a
                    // triangle with its tip at y = 1.
                    AddLineCollision(0, 1, 1, 0, info.mScale);
                    AddLineCollision(1, 0, -1, 0, info.mScale);
                    AddLineCollision(-1, 0, 0, 1, info.mScale);
                    break;
                case ShapeType.SquareArrowFloor:
                    {
                        // A square border followed by seven segments that trace an arrow: the head
                        // from (0, 0.75), the shoulders at ±0.75, and a shaft ±0.25 wide down to y
                        // = -0.75.
                        AddLineCollision(-1, -1, 1, -1, info.mScale);
                        AddLineCollision(1, -1, 1, 1, info.mScale);
                        AddLineCollision(1, 1, -1, 1, info.mScale);
                        AddLineCollision(-1, 1, -1, -1, info.mScale);

                        AddLineCollision(0, 0.75f, 0.75f, 0, info.mScale);
                        AddLineCollision(-0.75f, 0, 0, 0.75f, info.mScale);

                        AddLineCollision( 0.75f, 0, 0.25f, 0, info.mScale);
                        AddLineCollision( -0.25f, 0, -0.75f, 0, info.mScale);

                        AddLineCollision(-0.25f, 0, -0.25f, -0.75f, info.mScale);
                        AddLineCollision(0.25f, 0, 0.25f, -0.75f, info.mScale);

                        AddLineCollision(-0.25f, -0.75f, 0.25f, -0.75f, info.mScale);
                    }
                    break;
            }

            // Rotation details come before the matrix, because CreateMatrix reads mUpdateDetails
            // for rotating spikes.
            SetupRotationDetails();
            UpdateMatrix();
        }

  

        /// <summary>
        /// Recomputes one existing segment with the same math as AddLineCollision, but around
        /// newPos. The entry is read, changed and stored back at index i, so i must match the order
        /// the segments were created in. Its pieceInfo is not touched.
        /// </summary>
        private void UpdateLineCollision(int i, float x, float y, float x2, float y2, float scale, Vector3 newPos)
        {
            float ballRadius = mGameBoard.mBallRadius * scale * (1.0f / (1 + mHeight));
            Vector3 right = -Vector3.Cross(mRot, newPos);

            Vector3 temp = newPos + right * y * ballRadius + mRot * x * ballRadius;
            Vector3 temp1 = newPos + right * y2 * ballRadius + mRot * x2 * ballRadius;

            temp.Normalize();
            temp1.Normalize();

            LineCollision col = mLineCollisions[i];
            col.mPos = temp;
            col.mPos2 = temp1;
            col.mHeight = 0;
            col.piece = this;
            mLineCollisions[i] = col;
        }

        /// <summary>
        /// Moves the segments of an already set-up piece to newPos without reallocating them. Only
        /// the shapes listed here are refreshed; other shapes keep the segments they already have.
        /// mPos itself is not changed, so the matrix is still built from the stored position.
        /// </summary>
        public void UpdatePieceCollision(Vector3 newPos)
        {
            PlaceInfo info = GetPlaceInfo(mPieceType);

            mPlaceInfoData = info;

            switch (info.mShapeType)
            {

                case ShapeType.Circle:
                    const int numPoints = 12;


                    for (int t = 0; t < numPoints; t++)
                    {
                        float angle = t / (float)numPoints * (float)Math.PI * 2 - 0.001f;
                        float angle2 = (t + 1) / (float)numPoints * (float)Math.PI * 2 + 0.001f;

                        UpdateLineCollision(t, (float)Math.Sin(angle), (float)Math.Cos(angle), (float)Math.Sin(angle2), (float)Math.Cos(angle2), info.mScale, newPos);
                    }
                    break;
                case ShapeType.Boss1:
                    {
                        for (int t = 0; t < 12; t++)
                        {
                            float angle = t / 12.0f * (float)Math.PI * 2 - 0.001f;
                            float angle2 = (t + 1) / 12.0f * (float)Math.PI * 2 + 0.001f;

                            // Even and odd indices mirror the order used in SetupPieceCollision:
                            // even for the outer ring, odd for the inner one.
                            UpdateLineCollision(t * 2, (float)Math.Sin(angle), (float)Math.Cos(angle), (float)Math.Sin(angle2), (float)Math.Cos(angle2), info.mScale, newPos);
                            UpdateLineCollision(t * 2 + 1, (float)Math.Sin(angle) * 0.5f, (float)Math.Cos(angle) * 0.5f - 0.2f, (float)Math.Sin(angle2) * 0.5f, (float)Math.Cos(angle2) * 0.5f - 0.2f, info.mScale, newPos);
                        }
                    }
                    break;
                case ShapeType.Hexagon:
                    {
                        for (int t = 0; t < 6; t++)
                        {
                            float angle = t / 6.0f * (float)Math.PI * 2;
                            float angle2 = (t + 1) / 6.0f * (float)Math.PI * 2;

                            UpdateLineCollision(t, (float)Math.Sin(angle), (float)Math.Cos(angle), (float)Math.Sin(angle2), (float)Math.Cos(angle2), info.mScale, newPos);
                        }
                    }
                    break;
                case ShapeType.Diamond:
                case ShapeType.Diamond_Floating:

                    UpdateLineCollision(0, 0, -1, 1, 0, info.mScale, newPos);
                    UpdateLineCollision(1, 1, 0, 0, 1, info.mScale, newPos);
                    UpdateLineCollision(2, 0, 1, -1, 0, info.mScale, newPos);
                    UpdateLineCollision(3, -1, 0, 0, -1, info.mScale, newPos);
                    break;
                case ShapeType.Square:

                    UpdateLineCollision(0, -1, -1, 1, -1, info.mScale, newPos);
                    UpdateLineCollision(1, 1, -1, 1, 1, info.mScale, newPos);
                    UpdateLineCollision(2, 1, 1, -1, 1, info.mScale, newPos);
                    UpdateLineCollision(3, -1, 1, -1, -1, info.mScale, newPos);
                    break;


            }

            UpdateMatrix();
        }

        /// <summary>
        /// The forward axis passed in is the tangent perpendicular to both mPos and mRot. The
        /// type-specific rotation or translation is applied first, in model space, before the world
        /// transform.
        /// </summary>
        public void UpdateMatrix()
        {
            mMatrix = CreateMatrix(Vector3.Cross(mPos, mRot));

            switch (mPieceType)
            {
                case PieceType.DisintegrateFloor:
                case PieceType.Floor_TimedDisappear:   
                case PieceType.PlatformSmall:
                case PieceType.PlatformMedium:
                case PieceType.PlatformLarge:
                    // Floor tiles and platforms are turned by a quarter-turn chosen by piece
                    // number. For example, piece 6 gives 6 % 4 = 2, a half turn.
                    mMatrix = Matrix.CreateRotationY((mPieceNo % 4) * 3.141592f / 2f) * mMatrix;
                    break;
                case PieceType.SlidingRockBlock:
                    // Raises the block by half a unit in model space, which the later scale turns
                    // into half a scaled ball radius.
                    mMatrix = Matrix.CreateTranslation(0, 0.5f, 0) * mMatrix;
                    break;
            }
        }

        /// <summary>
        /// Builds the world transform and also normalizes mPos and mRot in place. The distance from
        /// the center is the board scale times 1 + mHeight, plus the ray-cast offset. For example,
        /// a scale of 10, mHeight 0.2 and an offset of 0.01 give 12.01.
        /// </summary>
        public Matrix CreateMatrix(Vector3 forward)
        {
            float scale = mGameBoard.mScale;

            Vector3 center = mGameBoard.mCenterPos;

            float height = scale * (1 + mHeight) + mRayCastHeight;

            mPos = Vector3.Normalize(mPos);
            mRot = Vector3.Normalize(mRot);
            Matrix matrix = Matrix.CreateWorld(new Vector3(), forward, mPos);

            // On inverted boards the model's up axis points to the center. The ray-cast offset is
            // subtracted, and 1.5 ball radii are removed from the height.
            if (mGameBoard.mLevelInfo.mInverted)
            {
                matrix = Matrix.CreateWorld(new Vector3(), forward, -mPos);
                height = scale * (1 + mHeight) - mRayCastHeight - mGameBoard.mBallRadius * 1.5f;
            }

            Vector3 posOffset = new Vector3();

            float scaleAdjust = 1.0f;

            // Floating crystals are lifted along mPos by 3 ball radii, or by 12 for the high
            // variant, times the board scale.
            if (mPlaceInfoData.mShapeType == ShapeType.Diamond_Floating)
            {
                if (mPieceType == PieceType.Crystal_Green_Float_High)
                {
                    posOffset = mPos * mGameBoard.mBallRadius * 12 * mGameBoard.mScale;
                }
                else
                {
                    posOffset = mPos * mGameBoard.mBallRadius * 3 * mGameBoard.mScale;
                }
            }

            if (mPieceInfoData.mType == PieceType.PinballBouncer)
            {
                scaleAdjust = 2.5f;
            }

            // These types are lifted by one scaled ball radius. Spikes get a new random yaw from
            // the board's generator each time the matrix is rebuilt. The other types in the list,
            // except the break block, turn by the rotation held in mUpdateDetails when it exists.
            if (mPieceInfoData.mType == PieceType.Enemy_Rotating_Spike ||
                mPieceInfoData.mType == PieceType.Enemy_Spike || 
                mPieceInfoData.mType == PieceType.SuperBreakBlock ||
                mPieceInfoData.mType == PieceType.BarrelExplode ||
                mPieceInfoData.mType == PieceType.BarrelProtected ||
                mPieceInfoData.mType == PieceType.BarrelProtectMatch)
            {
                posOffset = mPos * mGameBoard.mBallRadius * mGameBoard.mScale;

                if (mPieceInfoData.mType != PieceType.SuperBreakBlock)
                {
                    if (mPieceInfoData.mType == PieceType.Enemy_Spike)
                    {
                        matrix = Matrix.CreateRotationY((float)mGameBoard.mBoardRandom.NextDouble() * 6.28f) * matrix;
                    }
                    else if (mUpdateDetails != null)
                    {
                        matrix = Matrix.CreateRotationY(mUpdateDetails.mRotation) * matrix;
                    }
                }
            }

            // Mirrors the lift for inverted boards. Only offsets set above this point are
            // mirrored; those set below are not.
            if (mGameBoard.mLevelInfo.mInverted)
            {
                posOffset = -posOffset;
            }
      
            if (mPieceInfoData.mType == PieceType.Item_Fire || 
                mPieceInfoData.mType == PieceType.Spawn_Trigger_Box1 || 
                mPieceInfoData.mType == PieceType.Spawn_Trigger_Box2 || 
                mPieceInfoData.mType == PieceType.Spawn_Trigger_Box3 ||
                mPieceInfoData.mType == PieceType.Spawn_Trigger_Box4)
            {
                posOffset = mPos * mGameBoard.mBallRadius * 1.5f * mGameBoard.mScale;
            }

            if (mPieceInfoData.mType == PieceType.Item_Key_Blue ||
                mPieceInfoData.mType == PieceType.Item_Key_Green ||
                mPieceInfoData.mType == PieceType.Item_Key_Red)
            {
                posOffset = mPos * mGameBoard.mBallRadius * 2.5f * mGameBoard.mScale;
            }

            // Rotate first, then scale by the ball radius (times 2.5 for bouncers) and the board
            // scale, and finally place the model at its height along mPos, plus the offset and the
            // board center.
            Matrix matrix1 = matrix * Matrix.CreateScale(mGameBoard.mBallRadius * scaleAdjust * scale) * Matrix.CreateTranslation(mPos * height + posOffset + center);
            mRotating = false;
     
            // The flag is cleared on every build and set again only for keys, fire items and
            // tutorial pieces.
            if (mPieceInfoData.mType == PieceType.Item_Key_Blue ||
                mPieceInfoData.mType == PieceType.Item_Key_Green ||
                mPieceInfoData.mType == PieceType.Item_Key_Red || 
                mPieceInfoData.mCollisionType == CollisionType.Tutorial ||
                mPieceInfoData.mType == PieceType.Item_Fire)
            {
                mRotating = true;
            }
   
            return matrix1;
        }

        /// <summary>
        /// Moves every segment outward along mPos by the given amount, so the endpoints leave the
        /// unit sphere. The stored segment height field is left as it was.
        /// </summary>
        public void AddHeightToCollisions(float height)
        {
            Vector3 temp = mPos * height;

            for (int t = 0; t < mLineCollisions.Count; t++)
            {
                LineCollision col = mLineCollisions[t];

                col.mPos += temp;
                col.mPos2 += temp;

                mLineCollisions[t] = col;
            }
        }

        /// <summary>
        /// Projects mRot onto the plane tangent at mPos, which keeps the facing perpendicular to
        /// the up direction. A helper axis is crossed with mPos to get a tangent; the X axis is
        /// used unless mPos lies within the 0.9 dot range of it, in which case Y is used to avoid a
        /// near-zero cross product.
        /// </summary>
        protected void CorrectRotationVector()
        {
            Vector3 right = new Vector3();

            if (Vector3.Dot(new Vector3(1, 0, 0), mPos) < 0.9f && Vector3.Dot(new Vector3(1, 0, 0), mPos) > -0.9f)
            {
                right = Vector3.Cross(mPos, new Vector3(1, 0, 0));
            }
            else
            {
                right = Vector3.Cross(mPos, new Vector3(0, 1, 0));
            }

            Vector3 forward1 = Vector3.Cross(mPos, right);

            // When mPos is unit length, right and forward1 have the same length. The projection is
            // then only scaled evenly, and Normalize removes that scale.
            mRot = Vector3.Dot(mRot, right) * right + Vector3.Dot(mRot, forward1) * forward1;
            mRot.Normalize();
        }

        /// <summary>
        /// Gives rotating crystal and spike types a signed base speed, with negative values for
        /// reverse types. Other types leave mUpdateDetails null.
        /// </summary>
        private void SetupRotationDetails()
        {
            bool moving = false;
            float speed = 0;

            switch (mPieceType)
            {
                case PieceType.Crystal_Blue_Rotate:
                    moving = true;
                    speed = 1.0f;
                    break;
                case PieceType.Crystal_Blue_Rotate_Reverse:
                    moving = true;
                    speed = -1.0f;
                    break;
                case PieceType.Crystal_Green_Rotate:
                    moving = true;
                    speed = 1.0f;
                    break;
                case PieceType.Crystal_Green_Rotate_Reverse:
                    moving = true;
                    speed = -1.0f;
                    break;
                case PieceType.Crystal_Green_Rotate_Fast:
                    moving = true;
                    speed = 2.0f;
                    break;
                case PieceType.Enemy_Rotating_Spike:
                    moving = true;
                    speed = 2.0f;
                    break;
            }

            if (moving == true)
            {
                float dummy = 0;
                // The board returns the nearest rotation piece and fills dummy through ref; that
                // value then scales the base speed. If no piece is found, no rotation details are
                // created.
                Pieces rotPiece = mGameBoard.GetNearestRotationPoint(mPos, ref dummy);

                if (rotPiece != null)
                {
                    mUpdateDetails = new UpdateDetails();
                    mUpdateDetails.mOrigin = rotPiece.mPos;
                    mUpdateDetails.mOriginalPos = mPos;
                    mUpdateDetails.mSpeed = speed * dummy;
                    mUpdateDetails.mType = UpdateType.Rotation;
                    mUpdateDetails.mGenericTimer = 0;
                }
            }
        }


        /// <summary>
        /// Draws a health bar that faces the camera of the given player. The bar is 6 by 2 in
        /// scaled ball radii and sits above the piece.
        /// </summary>
        public void DrawLifeMeter(int playerNo)
        {
            Vector3 lookVector = mGameBoard.GetLookAtPosition(playerNo) - mGameBoard.GetLookFromPosition(playerNo);
            lookVector.Normalize();

            Vector3 up = mGameBoard.GetUpVector(playerNo);
            up.Normalize();

            float extraHeight = 0.0f;

            Vector3 center = mPos;
            float scale = mGameBoard.mScale * mGameBoard.mBallRadius;

            // Large pieces push the bar further out along mPos. The conversion machine also shifts
            // it 7 ball radii sideways, along the cross of mRot and mPos.
            switch (mPieceType)
            {
                case PieceType.Enemy_Boss1:
                    extraHeight = mGameBoard.mBallRadius * 8;
                    break;
                case PieceType.MiniBoss1:
                    extraHeight = mGameBoard.mBallRadius * 8;
                    break;
                case PieceType.PortalMachine:
                    extraHeight = mGameBoard.mBallRadius * 10;
                    break;
                case PieceType.ConversionMachine:
                    extraHeight = mGameBoard.mBallRadius * 5;
                    center += Vector3.Cross(mRot, mPos) * mGameBoard.mBallRadius * 7;
                    break;
            }

            // Turns the unit position into world space using the extra height, then lifts the bar
            // two scaled radii along the camera's up.
            center = center * (1 + mHeight + extraHeight) * mGameBoard.mScale + mGameBoard.mCenterPos;
            center += up * 2 * scale;

            Vector3 right = Vector3.Cross(lookVector, up);

            right = right * 3.0f;


            // Fraction of health left. For example, 30 of 40 gives 0.75, so the full bar covers
            // three quarters of the width from the left edge.
            float mod = (float)mLifeBarValue / (float)mLifeBarTotal;

            // The empty bar is drawn across the whole width first, so the full bar can be drawn
            // over it.
            mGame.mRender.DrawTexture(mGame.mBossEmpty, center - right * scale - up * scale, center - right * scale + up * scale, center + right * scale - up * scale, center + right * scale + up * scale, 0xffffffff);

            // Moves the filled bar slightly toward the camera so it draws in front of the empty
            // one instead of fighting it for depth.
            center -= lookVector * 0.0001f;

            // Right-hand edge of the filled part: the left edge plus the full width times mod, so
            // mod 0.5 puts it at the bar's center.
            Vector3 leftTemp = center - right * scale + right * scale * 2 * mod;

            mGame.mRender.DrawTexture(mGame.mBossFull, center - right * scale - up * scale, center - right * scale + up * scale, leftTemp - up * scale, leftTemp + up * scale, 0xffffffff, 0xffffffff, mod , 0.0f);
        }

    
    }
}
