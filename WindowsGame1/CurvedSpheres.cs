/*
 * Builds the board's collision data from level line pieces whose end points lie on the unit
 * sphere, and answers point-in-outline queries. Clear empties the lines, Setup attaches the board
 * and prepares each line, and GenerateCollisionData must come after Setup because it writes into
 * mBoard. That pass cuts each line into short chords, then groups lines that share end points into
 * splines, rotating and moving walls, areas and slope height areas. The area and height-area lists
 * are replaced, but the spline, rotating-wall and moving-wall lists are appended to. The point
 * tests count how many times a ray from the point crosses the outline, working in the tangent
 * plane at the point.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace WindowsGame1
{
    /// <summary>
    /// The level's line pieces on the unit sphere, their collision data and the point-in-area tests.
    /// </summary>
    public class CurvedSpheres
    {
        /// <summary>
        /// An end point pair on the sphere; the chords built from it are normalised, but the raw
        /// ends are used as stored.
        /// </summary>
        public class CurvedLine
        {
            public Vector3 mFrom;
            public Vector3 mTo;
            public Pieces.PieceType mPieceType;
            public List<Pieces.LineCollision> mCollisionList;
            /// <summary>
            /// Indices into mHeightMapping for each end; 0 means floor level.
            /// </summary>
            public int mHeightValueFrom;
            public int mHeightValueTo;
            /// <summary>
            /// Set by Setup to the end of the line with zero height.
            /// </summary>
            public Vector3 mConnectFrom;
            public int tagged;
            public bool isSpecialType;
        }

        /// <summary>
        /// The level's lines in load order; component grouping and mesh indices depend on this
        /// order.
        /// </summary>
        public List<CurvedLine> mCurvedLines = new List<CurvedLine>();

        /// Heights of the HeightLine kinds as fractions of the radius, indexed by mHeightValueFrom/To.
        public static float[] mHeightMapping = { 0.0f, 0.1f, 0.25f, 0.5f, 0.75f, 1.0f, 1.5f };

        // End points closer than 0.001 (squared 0.000001) are the same point, as in LevelCache.
        const float kConnectEpsilon = 0.000001f;

        /// <summary>
        /// Null after Clear until Setup runs; GenerateCollisionData reads it without checking.
        /// </summary>
        GameBoard mBoard;
        int mLevelNo;

        public void Clear(int levelNo)
        {
            mCurvedLines = new List<CurvedLine>();
            mLevelNo = levelNo;
            mBoard = null;
        }

        public void Setup(GameBoard board)
        {
            mBoard = board;
            foreach (CurvedLine line in mCurvedLines)
            {
                line.tagged = 0;
                // A slope is walked from its zero-height end, so a line that falls to zero at
                // mTo connects from mTo.
                line.mConnectFrom = line.mFrom;
                // Only a line that falls from a raised height to zero switches ends; flat or
                // rising lines keep mFrom.
                if (line.mHeightValueTo == 0 && line.mHeightValueFrom > 0)
                {
                    line.mConnectFrom = line.mTo;
                }
            }
        }

        public void GenerateCollisionData()
        {
            // These two lists are rebuilt on each call, while the spline, rotating-wall and
            // moving-wall lists below are added to.
            mBoard.mAreaCollisions = new List<GameBoard.AreaCollision>();
            mBoard.mHeightAreaList = new List<GameBoard.HeightChangeAreaCollection>();

            // Each line is cut into chords no longer than one ball diameter, so every chord stays
            // inside one collision grid cell and a 3x3x3 scan around the ball finds it.
            foreach (CurvedLine line in mCurvedLines)
            {
                Pieces.PieceInfo info = Pieces.GetPieceInfo(line.mPieceType);
                Vector3 from = Vector3.Normalize(line.mFrom);
                Vector3 to = Vector3.Normalize(line.mTo);
                // The angle between the unit end points, in radians. The clamp keeps Acos from
                // returning NaN when rounding pushes the dot product slightly past ±1.
                float angle = (float)Math.Acos(MathHelper.Clamp(Vector3.Dot(from, to), -1.0f, 1.0f));
                // On the unit sphere the arc length equals the angle, so ball radius shares those
                // units. For example, an angle of 0.1 with a radius of 0.02 gives 0.1 / 0.04 =
                // 2.5, which rounds up to 3 chords. Lines of zero length still get one chord.
                int numSegments = Math.Max(1, (int)Math.Ceiling(angle / (mBoard.mBallRadius * 2.0f)));
                float heightFrom = GetMappedHeight(line.mHeightValueFrom);
                float heightTo = GetMappedHeight(line.mHeightValueTo);

                line.mCollisionList = new List<Pieces.LineCollision>(numSegments);
                for (int i = 0; i < numSegments; i++)
                {
                    float t1 = i / (float)numSegments;
                    float t2 = (i + 1) / (float)numSegments;
                    Pieces.LineCollision col = new Pieces.LineCollision();
                    // Lerping and then normalising puts each chord end back on the sphere.
                    col.mPos = Vector3.Normalize(Vector3.Lerp(from, to, t1));
                    col.mPos2 = Vector3.Normalize(Vector3.Lerp(from, to, t2));
                    // Heights are lerped at the same fractions as the chord ends, so a slope rises
                    // evenly from chord to chord.
                    col.mHeight = MathHelper.Lerp(heightFrom, heightTo, t1);
                    col.mHeight2 = MathHelper.Lerp(heightFrom, heightTo, t2);
                    col.piece = null;
                    col.pieceInfo = info;
                    line.mCollisionList.Add(col);
                }

                // Flagged as well when the piece type has no collision at all.
                line.isSpecialType = IsSpecialType(line.mPieceType) || info.mCollisionType == Pieces.CollisionType.None;
            }

            // Components are found in mCurvedLines order, so the rotating and moving wall lists
            // keep the same indices that the art manager builds its meshes with.
            bool[] used = new bool[mCurvedLines.Count];
            List<GameBoard.SplineList> splines = new List<GameBoard.SplineList>();
            List<Vector3> splineStarts = new List<Vector3>();
            for (int i = 0; i < mCurvedLines.Count; i++)
            {
                Pieces.PieceType type = mCurvedLines[i].mPieceType;
                if (used[i] || !IsSplineType(type))
                {
                    continue;
                }
                Vector3 start;
                // Marks every line of the chain as used, so later lines of the same spline are not
                // started again.
                List<CurvedLine> chain = OrderChain(GetConnectedLines(i, used), out start);

                GameBoard.SplineList spline = new GameBoard.SplineList();
                // Holds only the first line of the ordered chain; the full order is in
                // mCurveDetails.
                spline.mCurvedLineList = chain[0];
                spline.mPieceType = type;
                spline.mNumCurves = chain.Count;
                spline.mVelocity = mBoard.mBallRadius * 2.0f;
                spline.mTotalLen = 0;
                spline.mCurveDetails = new List<GameBoard.SplineCurveDetails>();
                foreach (CurvedLine line in chain)
                {
                    GameBoard.SplineCurveDetails details = new GameBoard.SplineCurveDetails();
                    details.mNumLineSegments = line.mCollisionList.Count;
                    details.mCurveLine = line;
                    spline.mCurveDetails.Add(details);
                    // Sums straight distances between end points rather than arc lengths.
                    spline.mTotalLen += (line.mTo - line.mFrom).Length();
                }
                mBoard.mSplineList.Add(spline);
                splines.Add(spline);
                splineStarts.Add(start);
            }

            // A fresh used array, so this pass only marks the components it builds itself.
            used = new bool[mCurvedLines.Count];
            for (int i = 0; i < mCurvedLines.Count; i++)
            {
                Pieces.PieceType type = mCurvedLines[i].mPieceType;
                // A FloorRotate group is both a rotating list and an area, and a FloorMove group
                // is both a moving wall and an area.
                bool isRotation = type == Pieces.PieceType.BlockRotate || type == Pieces.PieceType.BlockRotateMetal || type == Pieces.PieceType.FloorRotate;
                bool isMove = type == Pieces.PieceType.BlockMove || type == Pieces.PieceType.FloorMove;
                if (used[i] || !(isRotation || isMove || IsAreaType(type)))
                {
                    continue;
                }
                List<CurvedLine> component = GetConnectedLines(i, used);
                float distanceSquared;
                Vector3 center = GetCenter(component, out distanceSquared);

                GameBoard.RotationList rotationList = null;
                if (isRotation)
                {
                    float speed = 0;
                    // Fills in speed through the ref. With no rotation point found, the group
                    // turns about its own centre.
                    Pieces rotPiece = mBoard.GetNearestRotationPoint(center, ref speed);
                    rotationList = new GameBoard.RotationList();
                    rotationList.mCenterPoint = (rotPiece != null) ? rotPiece.mPos : center;
                    rotationList.mSpeed = speed;
                    rotationList.mCurvedLineList = component;
                    rotationList.mPieceType = type;
                    rotationList.mRotateValue = 0;
                    mBoard.mRotationalWallCollisionList.Add(rotationList);
                }

                if (isMove)
                {
                    // The splines built above are passed in so the wall can attach to the nearest
                    // one.
                    mBoard.mMoveWallCollisionList.Add(CreateMoveWall(component, center, splines, splineStarts));
                }

                if (IsAreaType(type))
                {
                    GameBoard.AreaCollision area = new GameBoard.AreaCollision();
                    area.mCurveList = component;
                    area.mAreaCenter = center;
                    area.mAreaDistanceSquared = distanceSquared;
                    area.mPieceType = type;
                    area.mCollsionType = Pieces.GetPieceInfo(type).mCollisionType;
                    // Only FloorRotate areas keep their rotation list, which makes IsPointInArea
                    // skip its distance check.
                    area.mRotationList = (type == Pieces.PieceType.FloorRotate) ? rotationList : null;
                    mBoard.mAreaCollisions.Add(area);
                }
            }

            GenerateHeightAreas();
        }

        /// <summary>
        /// A slope is a closed outline of HeightLine edges and raised side lines. Its height runs
        /// from the first HeightLine edge to an edge of another height.
        /// </summary>
        void GenerateHeightAreas()
        {
            bool[] used = new bool[mCurvedLines.Count];
            for (int i = 0; i < mCurvedLines.Count; i++)
            {
                if (used[i] || !IsHeightLine(mCurvedLines[i].mPieceType))
                {
                    continue;
                }
                List<CurvedLine> component = new List<CurvedLine>();
                // Floods outward from a HeightLine. Unlike GetConnectedLines, lines of any type
                // may join, as long as they are HeightLines or have a nonzero height at an end.
                used[i] = true;
                component.Add(mCurvedLines[i]);
                for (int c = 0; c < component.Count; c++)
                {
                    for (int j = 0; j < mCurvedLines.Count; j++)
                    {
                        CurvedLine other = mCurvedLines[j];
                        bool raised = IsHeightLine(other.mPieceType) || other.mHeightValueFrom > 0 || other.mHeightValueTo > 0;
                        if (!used[j] && raised && SharesEndPoint(component[c], other))
                        {
                            used[j] = true;
                            component.Add(other);
                        }
                    }
                }

                // The seed line, which is always a HeightLine; edge2 is the first HeightLine in
                // component order whose height differs from it.
                CurvedLine edge1 = component[0];
                CurvedLine edge2 = null;
                foreach (CurvedLine line in component)
                {
                    if (IsHeightLine(line.mPieceType) && GetHeightLineValue(line) != GetHeightLineValue(edge1))
                    {
                        edge2 = line;
                        break;
                    }
                }
                // A group whose HeightLines all share one height makes no slope.
                if (edge2 == null)
                {
                    continue;
                }

                GameBoard.HeightChangeArea area = new GameBoard.HeightChangeArea();
                area.mCurveList = new List<Pieces.LineCollision>();
                foreach (CurvedLine line in component)
                {
                    // The chords of every line in the group make up the outline that point tests
                    // run against.
                    area.mCurveList.AddRange(line.mCollisionList);
                }
                area.mPoint1A = edge1.mFrom;
                area.mPoint1B = edge1.mTo;
                area.mPoint1Height = GetHeightLineValue(edge1);
                area.mPoint2A = edge2.mFrom;
                area.mPoint2B = edge2.mTo;
                area.mPoint2Height = GetHeightLineValue(edge2);
                // The higher of the two edge heights; for edges at 0.25 and 0.5 it is 0.5.
                area.mFloorClampValue = Math.Max(area.mPoint1Height, area.mPoint2Height);

                GameBoard.HeightChangeAreaCollection collection = new GameBoard.HeightChangeAreaCollection();
                // Each collection gets its own bounding centre and radius and holds exactly one
                // area.
                collection.mAreaCenter = GetCenter(component, out collection.mAreaDistanceSquared);
                collection.mHeightAreas = new List<GameBoard.HeightChangeArea>();
                collection.mHeightAreas.Add(area);
                mBoard.mHeightAreaList.Add(collection);
            }
        }

        /// <summary>
        /// The wall's chords are stored as 2-D offsets from its mean point, in the tangent frame
        /// of mRotateVector (x) and mAvgPoint x mRotateVector (y), so they can be placed again
        /// around a moved point.
        /// </summary>
        GameBoard.MoveWallList CreateMoveWall(List<CurvedLine> component, Vector3 center, List<GameBoard.SplineList> splines, List<Vector3> splineStarts)
        {
            GameBoard.MoveWallList wall = new GameBoard.MoveWallList();
            wall.mAvgPoint = center;
            wall.mInitPoint = center;
            wall.mSpline = null;
            // Picks the spline whose start is nearest the wall's centre. With no splines, mSpline
            // stays null and the wall starts at its own centre.
            float best = float.MaxValue;
            for (int s = 0; s < splines.Count; s++)
            {
                float dist = (splineStarts[s] - center).LengthSquared();
                if (dist < best)
                {
                    best = dist;
                    wall.mSpline = splines[s];
                    wall.mInitPoint = splineStarts[s];
                }
            }
            // Starts at the initial point, on the first line and its first segment, heading
            // forward.
            wall.mMovePoint = wall.mInitPoint;
            wall.mVelocity = Vector3.Zero;
            wall.mCurvedLineIndex = 0;
            wall.mLineSegmentIndex = 0;
            wall.mRatio = 0;
            wall.mDirection = true;
            wall.mPieceInfo = Pieces.GetPieceInfo(component[0].mPieceType);
            wall.mCurvedLineList = component;

            Vector3 forward = Vector3.Zero;
            if (wall.mSpline != null)
            {
                forward = wall.mSpline.mCurvedLineList.mTo - wall.mSpline.mCurvedLineList.mFrom;
            }
            // Removes the radial part of the direction so it lies in the tangent plane at center,
            // which GetCenter returns as a unit vector.
            forward -= center * Vector3.Dot(forward, center);
            // Without a spline, or with a direction that is purely radial, any tangent will do; X
            // is crossed with the centre unless the centre lies close to the X axis, in which case
            // Y is used.
            if (forward.LengthSquared() < kConnectEpsilon)
            {
                forward = Vector3.Cross(center, Math.Abs(center.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY);
            }
            forward.Normalize();
            wall.mRotateVector = forward;
            Vector3 side = Vector3.Cross(center, forward);

            wall.mVertexData = new List<GameBoard.MoveVertexData>();
            foreach (CurvedLine line in component)
            {
                foreach (Pieces.LineCollision col in line.mCollisionList)
                {
                    GameBoard.MoveVertexData vertex = new GameBoard.MoveVertexData();
                    vertex.mPosition1 = col.mPos;
                    vertex.mPosition2 = col.mPos2;
                    // A chord end 0.01 along forward and 0.02 against side from the centre is
                    // stored as (0.01, -0.02).
                    vertex.mDisplacePoint1 = new Vector2(Vector3.Dot(col.mPos - center, forward), Vector3.Dot(col.mPos - center, side));
                    vertex.mDisplacePoint2 = new Vector2(Vector3.Dot(col.mPos2 - center, forward), Vector3.Dot(col.mPos2 - center, side));
                    wall.mVertexData.Add(vertex);
                }
            }
            return wall;
        }

        /// <summary>
        /// Collects the lines of the same type joined to line start through shared end points,
        /// in mCurvedLines order, and marks them used.
        /// </summary>
        List<CurvedLine> GetConnectedLines(int start, bool[] used)
        {
            Pieces.PieceType type = mCurvedLines[start].mPieceType;
            // Kept apart from used so the flood can tell lines of this group from lines taken by
            // earlier groups.
            bool[] inComponent = new bool[mCurvedLines.Count];
            List<CurvedLine> found = new List<CurvedLine>();
            inComponent[start] = true;
            found.Add(mCurvedLines[start]);
            // found grows while it is walked, so every newly added line is searched in turn,
            // breadth first.
            for (int c = 0; c < found.Count; c++)
            {
                for (int j = 0; j < mCurvedLines.Count; j++)
                {
                    if (!inComponent[j] && !used[j] && mCurvedLines[j].mPieceType == type && SharesEndPoint(found[c], mCurvedLines[j]))
                    {
                        inComponent[j] = true;
                        found.Add(mCurvedLines[j]);
                    }
                }
            }
            // found is in discovery order; this loop rebuilds the list in mCurvedLines order and
            // marks the lines used.
            List<CurvedLine> component = new List<CurvedLine>(found.Count);
            for (int j = 0; j < mCurvedLines.Count; j++)
            {
                if (inComponent[j])
                {
                    used[j] = true;
                    component.Add(mCurvedLines[j]);
                }
            }
            return component;
        }

        /// <summary>
        /// Puts a chain of lines in path order, starting at a free end, preferably the start of a
        /// line, or at the first line of a loop. start is the point the path begins at.
        /// </summary>
        static List<CurvedLine> OrderChain(List<CurvedLine> lines, out Vector3 start)
        {
            CurvedLine first = null;
            // lines must not be empty. The first pass looks for an mFrom that no other line
            // shares, and only when none is found does the second pass try mTo ends.
            start = lines[0].mFrom;
            foreach (CurvedLine line in lines)
            {
                if (first == null && !IsPointShared(line.mFrom, line, lines))
                {
                    first = line;
                    start = line.mFrom;
                }
            }
            foreach (CurvedLine line in lines)
            {
                if (first == null && !IsPointShared(line.mTo, line, lines))
                {
                    first = line;
                    start = line.mTo;
                }
            }
            // Every end is shared, as in a closed loop, so the walk starts from the first line's
            // mFrom.
            if (first == null)
            {
                first = lines[0];
            }

            List<CurvedLine> ordered = new List<CurvedLine>(lines.Count);
            ordered.Add(first);
            Vector3 end = IsSamePoint(start, first.mFrom) ? first.mTo : first.mFrom;
            bool found = true;
            // Each step takes an unplaced line that touches the current end and moves to its other
            // end. For A (p→q) and B (r→q), the walk starts at p, reaches q, then reaches r
            // through B. The walk stops when no line touches, so unreached lines are left out of
            // the result.
            while (found && ordered.Count < lines.Count)
            {
                found = false;
                foreach (CurvedLine line in lines)
                {
                    if (!ordered.Contains(line) && (IsSamePoint(line.mFrom, end) || IsSamePoint(line.mTo, end)))
                    {
                        end = IsSamePoint(line.mFrom, end) ? line.mTo : line.mFrom;
                        ordered.Add(line);
                        found = true;
                        break;
                    }
                }
            }
            return ordered;
        }

        /// <summary>
        /// The centre is the normalised mean of the end points. The radius reaches the farthest
        /// end point plus one ball radius, which covers the arcs bulging out between the ends.
        /// </summary>
        Vector3 GetCenter(List<CurvedLine> lines, out float distanceSquared)
        {
            Vector3 center = Vector3.Zero;
            foreach (CurvedLine line in lines)
            {
                // Each line adds both of its ends, so a joint shared by two lines counts twice in
                // the mean.
                center += line.mFrom + line.mTo;
            }
            center.Normalize();
            float maxDistance = 0;
            foreach (CurvedLine line in lines)
            {
                maxDistance = Math.Max(maxDistance, (line.mFrom - center).Length());
                maxDistance = Math.Max(maxDistance, (line.mTo - center).Length());
            }
            // For example, a farthest end 0.05 away with a radius of 0.02 gives 0.07, stored
            // squared as 0.0049.
            maxDistance += mBoard.mBallRadius;
            distanceSquared = maxDistance * maxDistance;
            return center;
        }

        static float GetMappedHeight(int heightValue)
        {
            // Indices from 0 to 6 read the table; negative values give 0; higher values are
            // outside the array.
            return (heightValue >= 0) ? mHeightMapping[heightValue] : 0.0f;
        }

        static float GetHeightLineValue(CurvedLine line)
        {
            // A HeightLine kind n places after HeightLine0 reads entry n, so these enum members
            // must stay in the same order as the table.
            return mHeightMapping[line.mPieceType - Pieces.PieceType.HeightLine0];
        }

        static bool IsSamePoint(Vector3 a, Vector3 b)
        {
            // Compares squared distance against the squared epsilon, which avoids a square root.
            return (a - b).LengthSquared() < kConnectEpsilon;
        }

        static bool SharesEndPoint(CurvedLine a, CurvedLine b)
        {
            return IsSamePoint(a.mFrom, b.mFrom) || IsSamePoint(a.mFrom, b.mTo) || IsSamePoint(a.mTo, b.mFrom) || IsSamePoint(a.mTo, b.mTo);
        }

        /// <summary>
        /// True when any line other than owner has an end at point; an end with no other line at it
        /// is a free end of the chain.
        /// </summary>
        static bool IsPointShared(Vector3 point, CurvedLine owner, List<CurvedLine> lines)
        {
            foreach (CurvedLine line in lines)
            {
                if (line != owner && (IsSamePoint(point, line.mFrom) || IsSamePoint(point, line.mTo)))
                {
                    return true;
                }
            }
            return false;
        }

        static bool IsHeightLine(Pieces.PieceType type)
        {
            // A range test over the enum, so every HeightLine kind must lie between these two
            // members.
            return type >= Pieces.PieceType.HeightLine0 && type <= Pieces.PieceType.HeightLine150;
        }

        static bool IsSplineType(Pieces.PieceType type)
        {
            return type >= Pieces.PieceType.Spline_OneDir_StepOn && type <= Pieces.PieceType.Spline_Crush;
        }

        /// <summary>
        /// Lines whose collision moves, or that only describe paths, heights or visuals, stay out
        /// of the static collision grid.
        /// </summary>
        static bool IsSpecialType(Pieces.PieceType type)
        {
            switch (type)
            {
                case Pieces.PieceType.BlockRotate:
                case Pieces.PieceType.BlockRotateMetal:
                case Pieces.PieceType.FloorRotate:
                case Pieces.PieceType.BlockMove:
                case Pieces.PieceType.FloorMove:
                case Pieces.PieceType.EnemyMoveLine:
                case Pieces.PieceType.VisualPlatformConnect:
                case Pieces.PieceType.VisualElectric:
                case Pieces.PieceType.VisualMoverBar:
                    return true;
            }
            return IsSplineType(type) || IsHeightLine(type);
        }

        static bool IsAreaType(Pieces.PieceType type)
        {
            switch (type)
            {
                case Pieces.PieceType.Hole:
                case Pieces.PieceType.FloorOverHole:
                case Pieces.PieceType.IceSection:
                case Pieces.PieceType.SlipperySection:
                case Pieces.PieceType.DoorNotifyRegion:
                case Pieces.PieceType.EnemyRegion:
                case Pieces.PieceType.TeleportHole:
                case Pieces.PieceType.FireSection:
                case Pieces.PieceType.Instruction_Area:
                case Pieces.PieceType.Enemy_Target_Area:
                case Pieces.PieceType.Enemy_Clear_Door_Area:
                case Pieces.PieceType.Spawn_Area1:
                case Pieces.PieceType.Spawn_Area2:
                case Pieces.PieceType.Spawn_Area3:
                case Pieces.PieceType.Spawn_Area4:
                case Pieces.PieceType.StepWallHeight1:
                case Pieces.PieceType.StepWallHeight2:
                case Pieces.PieceType.StepWallHeight3:
                case Pieces.PieceType.FloorRotate:
                case Pieces.PieceType.FloorMove:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rotating areas skip the distance check, because their lines move away from the stored
        /// centre.
        /// </summary>
        public bool IsPointInArea(Vector3 pos, Vector3 rot, GameBoard.AreaCollision area)
        {
            // A quick bounding-circle rejection before the full crossing test.
            if (area.mRotationList == null && (area.mAreaCenter - pos).LengthSquared() > area.mAreaDistanceSquared)
            {
                return false;
            }
            return IsPointInList(pos, rot, area.mCurveList);
        }

        /// <summary>
        /// An odd number of crossings means the point is inside. This version tests the straight
        /// ends of each line, while the overloads below test chords.
        /// </summary>
        public bool IsPointInList(Vector3 pos, Vector3 rot, List<CurvedLine> list)
        {
            Vector3 right, forward;
            GetTangentFrame(pos, rot, out right, out forward);
            int crossings = 0;
            foreach (CurvedLine line in list)
            {
                crossings += CrossesEdge(pos, right, forward, line.mFrom, line.mTo);
            }
            return (crossings & 1) == 1;
        }

        public bool IsPointInList(Vector3 pos, Vector3 rot, GameBoard.MoveWallList wallList)
        {
            Vector3 right, forward;
            GetTangentFrame(pos, rot, out right, out forward);
            int crossings = 0;
            foreach (GameBoard.MoveVertexData vertex in wallList.mVertexData)
            {
                crossings += CrossesEdge(pos, right, forward, vertex.mPosition1, vertex.mPosition2);
            }
            return (crossings & 1) == 1;
        }

        public bool IsPointInCollisionList(Vector3 pos, Vector3 rot, List<Pieces.LineCollision> list)
        {
            Vector3 right, forward;
            GetTangentFrame(pos, rot, out right, out forward);
            int crossings = 0;
            foreach (Pieces.LineCollision col in list)
            {
                crossings += CrossesEdge(pos, right, forward, col.mPos, col.mPos2);
            }
            return (crossings & 1) == 1;
        }

        /// <summary>
        /// rot sets the direction of the test ray. When rot is parallel to pos a fixed axis is used
        /// instead, and the inside or outside result of a closed outline does not depend on which
        /// way the ray points.
        /// </summary>
        static void GetTangentFrame(Vector3 pos, Vector3 rot, out Vector3 right, out Vector3 forward)
        {
            right = Vector3.Cross(pos, rot);
            if (right.LengthSquared() < kConnectEpsilon)
            {
                right = Vector3.Cross(pos, Math.Abs(pos.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY);
            }
            right.Normalize();
            forward = Vector3.Normalize(Vector3.Cross(right, pos));
        }

        /// <summary>
        /// One step of a crossing-number test. The edge is projected from the sphere's centre onto
        /// the tangent plane at pos, which keeps great-circle edges straight, and it counts when it
        /// crosses the ray from pos along forward. Edges with an end on the far side of the sphere
        /// are skipped.
        /// </summary>
        static int CrossesEdge(Vector3 pos, Vector3 right, Vector3 forward, Vector3 a, Vector3 b)
        {
            // For unit vectors these are the cosines of the angles to pos; dividing by them
            // projects each point from the centre onto the tangent plane.
            float da = Vector3.Dot(a, pos);
            float db = Vector3.Dot(b, pos);
            if (da <= 0 || db <= 0)
            {
                return 0;
            }
            float ax = Vector3.Dot(a, right) / da;
            float ay = Vector3.Dot(a, forward) / da;
            float bx = Vector3.Dot(b, right) / db;
            float by = Vector3.Dot(b, forward) / db;
            // Both ends on the same side of the ray's line cannot cross it. When the signs differ,
            // bx - ax cannot be zero, so the division below is safe.
            if ((ax > 0) == (bx > 0))
            {
                return 0;
            }
            // The forward coordinate where the edge meets x = 0. For ends (-1, 2) and (1, 4) it is
            // 2 + 2 × 1 / 2 = 3, which is positive, so the edge counts.
            float crossY = ay + (by - ay) * (0 - ax) / (bx - ax);
            return (crossY > 0) ? 1 : 0;
        }

        /// <summary>
        /// offset receives the clamped parameter along the segment, 0 at from and 1 at to; a
        /// zero-length segment gives 0.
        /// </summary>
        public static Vector3 GetClosestPoint(Vector3 from, Vector3 to, Vector3 point, ref float offset)
        {
            Vector3 dir = to - from;
            float lenSquared = dir.LengthSquared();
            // For example, from (0,0,0) to (2,0,0) with the point at (3,1,0), the offset is 1.5,
            // which is clamped to 1, and the result is (2,0,0).
            offset = (lenSquared > 0) ? Vector3.Dot(point - from, dir) / lenSquared : 0;
            offset = MathHelper.Clamp(offset, 0, 1);
            return from + dir * offset;
        }
    }
}
