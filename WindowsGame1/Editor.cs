/*
 * Runs the level editor. Update polls the keyboard, gamepad and mouse, then moves ball 0 through
 * MoveSceneEditor. It then selects, carries, places, rotates or deletes pieces in the four lists
 * GetList maps, or changes the list, the piece type, mGame.mLevelNo or mGame.mGameState, or saves.
 * Single-press actions compare each device with the state stored at the end of the previous
 * Update, because those states are replaced only as Update's last step. Save rewrites the piece
 * sections of the level file between its kept head and tail. GetButtonAt hit-tests the same
 * rectangles DrawEditorControls fills. Update, Save, DrawGrid and DrawEditorHUD read mGame or
 * mGameBoard, so SetGameBoard must run before them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
    /// <summary>
    /// In-game level editor, active while the game is in GameState.Editor. Ball 0 is the cursor
    /// that the camera follows; pieces are placed at it, picked up near it and written back to
    /// the level file in the layout GameBoard.Load reads.
    /// </summary>
    public class Editor
    {
        /// <summary>
        /// Both are set only by SetGameBoard and stay null until then.
        /// </summary>
        public MainGame mGame;
        public GameBoard mGameBoard;

        /// <summary>
        /// The list new pieces go into: 0 all modes, 1 single player, 2 multiplayer, 3 hard, in
        /// the order GameBoard.Load reads them.
        /// </summary>
        public int mListNo = 0;
        /// <summary>
        /// Index into Pieces.mPlaceInfo of the type Space places; Q and E step it with wraparound.
        /// </summary>
        public int mPlaceIdx = 0;
        /// <summary>
        /// Outside of M-carrying, Update recomputes this on every call from FindNearestPiece, so it
        /// is null whenever no piece is closer than kSelectDistance.
        /// </summary>
        public Pieces mSelected = null;
        /// <summary>
        /// Empty until Save sets it; DrawEditorHUD shows it only when non-empty.
        /// </summary>
        public string mSaveResult = "";

        /// <summary>
        /// Filled by mGame.GetMouse3DCoords on every Update, but read only on a left-click edge,
        /// for GetButtonAt.
        /// </summary>
        float mMouseX = 0.0f;
        float mMouseY = 0.0f;
        /// <summary>
        /// Before the first Update these are default structs that report every key and button as
        /// up, so a key already held on the first call counts as a press.
        /// </summary>
        KeyboardState mPrevKeys;
        GamePadState mPrevPad;
        MouseState mPrevMouse;

        // Cursor speeds in radians per second.
        const float kMoveSpeed = 0.4f;
        const float kTurnSpeed = 1.5f;
        /// <summary>
        /// Pi/8 is 22.5 degrees, so sixteen presses of R turn a piece fully around.
        /// </summary>
        const float kPieceTurn = (float)Math.PI / 8.0f;
        // Unit-sphere distance within which the piece nearest the cursor is selected.
        const float kSelectDistance = 0.05f;

        /// <summary>
        /// Indexed by mListNo and by GetListNo's result, in the same order as GetList's cases.
        /// </summary>
        static readonly string[] kListNames = { "All", "SP", "MP", "Hard" };
        // Panel buttons in overlay units: the four lists, then Save and Exit.
        static readonly string[] kButtonNames = { "All", "SP", "MP", "Hard", "Save", "Exit" };
        /// <summary>
        /// Button i spans x -17.5 to -13.5 and y from kButtonTop - 1.5i down by 1.2; Save (i = 4)
        /// runs from y 2.5 to 1.3, leaving a 0.3 gap to its neighbours.
        /// </summary>
        const float kButtonLeft = -17.5f;
        const float kButtonRight = -13.5f;
        const float kButtonTop = 8.5f;
        const float kButtonHeight = 1.2f;
        const float kButtonSpacing = 1.5f;

        /// <summary>
        /// Does nothing; the editor has no board until SetGameBoard.
        /// </summary>
        public Editor()
        {
        }

        public void SetGameBoard(MainGame game, GameBoard board)
        {
            mGame = game;
            mGameBoard = board;
            MainGame.sGame = game;
            // The level art is drawn at mEditorScale in the editor; the editor's board has scale 1.
            game.mEditorScale = board.mScale;
            // The previous selection belongs to the old board's lists, so it is dropped.
            mSelected = null;
        }

        /// <summary>
        /// Any number other than 1, 2 or 3, including GetListNo's -1, returns the all-modes list.
        /// </summary>
        public List<Pieces> GetList(int listNo)
        {
            switch (listNo)
            {
                case 1:
                    return mGameBoard.mArbitraryObjectsSPOnly;
                case 2:
                    return mGameBoard.mArbitraryObjectsMPOnly;
                case 3:
                    return mGameBoard.mArbitraryObjectsHardOnly;
                default:
                    return mGameBoard.mArbitraryObjects;
            }
        }

        /// <summary>
        /// Searches lists 0 to 3 in order with Contains and returns the first that holds the piece,
        /// or -1 if none does.
        /// </summary>
        public int GetListNo(Pieces piece)
        {
            for (int n = 0; n < 4; n++)
            {
                if (GetList(n).Contains(piece))
                {
                    return n;
                }
            }
            return -1;
        }

        /// <summary>
        /// True only on the call where the key goes down, since mPrevKeys holds the previous call's
        /// state.
        /// </summary>
        bool Pressed(KeyboardState keys, Keys key)
        {
            return keys.IsKeyDown(key) && mPrevKeys.IsKeyUp(key);
        }

        bool Pressed(GamePadState pad, Buttons button)
        {
            return pad.IsButtonDown(button) && mPrevPad.IsButtonUp(button);
        }

        /// <summary>
        /// The order matters: selection runs before placing, so a piece placed by Space becomes
        /// mSelected and can be rotated or deleted by R or Backspace in the same call.
        /// </summary>
        public void Update(float timeElapsed)
        {
            KeyboardState keys = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(PlayerIndex.One);
            MouseState mouse = Mouse.GetState();
            Ball ball = mGameBoard.GetBallAtIndex(0);

            // The cursor ball: up/down moves it towards the top/bottom of the screen and
            // left/right sideways; [ ] turn the view.
            Vector2 move = pad.ThumbSticks.Left;
            float turn = 0.0f;
            if (keys.IsKeyDown(Keys.Up))
                move.Y += 1.0f;
            if (keys.IsKeyDown(Keys.Down))
                move.Y -= 1.0f;
            if (keys.IsKeyDown(Keys.Right))
                move.X += 1.0f;
            if (keys.IsKeyDown(Keys.Left))
                move.X -= 1.0f;
            if (keys.IsKeyDown(Keys.OemOpenBrackets) || pad.IsButtonDown(Buttons.LeftShoulder))
                turn += 1.0f;
            if (keys.IsKeyDown(Keys.OemCloseBrackets) || pad.IsButtonDown(Buttons.RightShoulder))
                turn -= 1.0f;
            if (move != Vector2.Zero || turn != 0)
            {
                // Y is negated for MoveSceneEditor's second argument. At dt = 0.016, holding Up
                // passes -(1 * 0.4 * 0.016) = -0.0064.
                ball.MoveSceneEditor(move.X * kMoveSpeed * timeElapsed, -move.Y * kMoveSpeed * timeElapsed, turn * kTurnSpeed * timeElapsed);
            }

            // Overlay units, the same space as the button constants.
            mGame.GetMouse3DCoords(ref mMouseX, ref mMouseY);
            int button = -1;
            // Only the first call of a left press hit-tests the panel; otherwise button stays -1
            // and no button action fires.
            if (mouse.LeftButton == ButtonState.Pressed && mPrevMouse.LeftButton == ButtonState.Released)
            {
                button = GetButtonAt(mMouseX, mMouseY);
            }

            // Holding M carries the selected piece along with the cursor; otherwise the piece
            // nearest the cursor is selected.
            if (keys.IsKeyDown(Keys.M) && mSelected != null)
            {
                Vector3 pos = ball.mPlayerPosition;
                // Removes the component of mRot along the new position and renormalizes, so the
                // orientation stays perpendicular to the piece's position vector as it slides.
                mSelected.mRot = Vector3.Normalize(mSelected.mRot - Vector3.Dot(mSelected.mRot, pos) * pos);
                mSelected.mPos = pos;
                // Every change to mPos or mRot in this class is followed by SetupPieceCollision.
                mSelected.SetupPieceCollision();
            }
            else
            {
                // A piece placed exactly at the cursor is at distance 0, so it stays selected
                // while the cursor rests on it.
                mSelected = FindNearestPiece(ball.mPlayerPosition);
            }

            if (Pressed(keys, Keys.Tab))
            {
                // Cycles 0, 1, 2, 3, 0.
                mListNo = (mListNo + 1) % 4;
            }
            // Buttons 0 to 3 map straight to list numbers because kButtonNames starts in GetList's
            // order.
            if (button >= 0 && button < 4)
            {
                mListNo = button;
            }

            if (Pressed(keys, Keys.E) || Pressed(pad, Buttons.Y))
            {
                mPlaceIdx = (mPlaceIdx + 1) % Pieces.mPlaceInfo.Length;
            }
            if (Pressed(keys, Keys.Q))
            {
                // Adding Length - 1 keeps the value non-negative; with 10 types, index 0 steps
                // back to 9.
                mPlaceIdx = (mPlaceIdx + Pieces.mPlaceInfo.Length - 1) % Pieces.mPlaceInfo.Length;
            }

            if (Pressed(keys, Keys.Space) || Pressed(pad, Buttons.A))
            {
                // The new piece goes into list mListNo at the cursor, facing the camera rotation,
                // and becomes the selection.
                mSelected = PlacePiece(Pieces.mPlaceInfo[mPlaceIdx].mType, ball.mPlayerPosition, ball.mPlayerCameraRotation);
            }

            if (mSelected != null && Pressed(keys, Keys.R))
            {
                // Passes mPos to Ball.RotateAroundVector with kPieceTurn, and refreshes collision
                // afterwards.
                mSelected.mRot = Ball.RotateAroundVector(mSelected.mRot, mSelected.mPos, kPieceTurn);
                mSelected.SetupPieceCollision();
            }

            if (mSelected != null && (Pressed(keys, Keys.Back) || Pressed(pad, Buttons.X)))
            {
                // A piece found in no list makes GetList(-1) return the all-modes list, where
                // List.Remove just returns false.
                GetList(GetListNo(mSelected)).Remove(mSelected);
                mSelected = null;
            }

            // Button 4 is Save.
            if (Pressed(keys, Keys.F9) || button == 4)
            {
                Save();
            }

            // Level up/down: MainGame rebuilds the board when mLevelNo changes in this state.
            if (Pressed(keys, Keys.PageUp) || Pressed(pad, Buttons.DPadUp))
            {
                // Clamped to the second dimension of sLevelInfo; with the 4 by 50 table from
                // SetLevelInfo, the highest level is 49.
                mGame.mLevelNo = Math.Min(mGame.mLevelNo + 1, LevelTunables.sLevelInfo.GetLength(1) - 1);
            }
            if (Pressed(keys, Keys.PageDown) || Pressed(pad, Buttons.DPadDown))
            {
                mGame.mLevelNo = Math.Max(mGame.mLevelNo - 1, 0);
            }

            if (Pressed(keys, Keys.Escape) || Pressed(pad, Buttons.Back) || button == 5)
            {
                // Button 5 is Exit.
                mGame.mGameState = MainGame.GameState.WorldSelectFromLevelDone;
            }

            // Stored last, so the next call's Pressed checks compare with this call.
            mPrevKeys = keys;
            mPrevPad = pad;
            mPrevMouse = mouse;
        }

        /// <summary>
        /// Starts at kSelectDistance with a strict comparison, so only pieces closer than 0.05
        /// qualify. On a tie the piece found first, in list order 0 to 3, is kept.
        /// </summary>
        public Pieces FindNearestPiece(Vector3 pos)
        {
            Pieces nearest = null;
            float nearestDist = kSelectDistance;
            for (int n = 0; n < 4; n++)
            {
                foreach (Pieces piece in GetList(n))
                {
                    float dist = (piece.mPos - pos).Length();
                    if (dist < nearestDist)
                    {
                        nearest = piece;
                        nearestDist = dist;
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// Adds a piece of the given type to the current list, set up the way SetupBoard sets up
        /// the editor's pieces.
        /// </summary>
        public Pieces PlacePiece(Pieces.PieceType type, Vector3 pos, Vector3 rot)
        {
            List<Pieces> list = GetList(mListNo);
            Pieces piece = new Pieces();
            piece.mPieceType = type;
            piece.mPos = pos;
            piece.mRot = rot;
            // list.Count is read before the Add, so it is the index the piece will occupy.
            piece.Setup(mGame, mGameBoard, list.Count);
            piece.SetupPieceCollision();
            list.Add(piece);
            return piece;
        }

        int GetButtonAt(float x, float y)
        {
            for (int i = 0; i < kButtonNames.Length; i++)
            {
                float top = kButtonTop - i * kButtonSpacing;
                if (x >= kButtonLeft && x <= kButtonRight && y <= top && y >= top - kButtonHeight)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes the board's four piece lists and its render pieces into the level file. The
        /// curve records in front of them and anything after them are kept as they were; a new
        /// file gets no curves.
        /// </summary>
        public void Save()
        {
            // Level 3 gives <RootDirectory>/leveldata/gamelevel3.dat.
            string fileName = Path.Combine(mGame.Content.RootDirectory, "leveldata", "gamelevel" + mGameBoard.mLevelNo + ".dat");
            byte[] data = new byte[4];
            if (File.Exists(fileName))
            {
                data = File.ReadAllBytes(fileName);
            }

            int ofs = 0;
            int numCurves = SceneEditor.ObjectManager.ReadIntFromArray(data, ref ofs);
            // Curve records are 30 bytes each after the count; 3 curves put headerLength 90 bytes
            // past the count.
            int headerLength = ofs + numCurves * 30;
            ofs = headerLength;
            // Four piece lists and the render pieces, each a count and then 28-byte records.
            for (int i = 0; i < 5 && ofs < data.Length; i++)
            {
                // After each count, ofs moves 28 bytes per record. The loop also stops early once
                // ofs reaches the end of the data, and ofs then marks where the kept tail starts.
                int numRecords = SceneEditor.ObjectManager.ReadIntFromArray(data, ref ofs);
                ofs += numRecords * 28;
            }

            // FileMode.Create truncates the file, which is safe here only because its old bytes
            // are already held in data.
            using (BinaryWriter writer = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write)))
            {
                // The curve header is copied back unchanged.
                writer.Write(data, 0, headerLength);
                for (int n = 0; n < 4; n++)
                {
                    List<Pieces> list = GetList(n);
                    writer.Write(list.Count);
                    foreach (Pieces piece in list)
                    {
                        Vector3 pos = piece.mPos;
                        // PrepareForSave may change mPos; the position saved above is restored
                        // after writing, so the piece keeps its in-game place.
                        piece.PrepareForSave();
                        // SetLoadedPiece adds 100 to stored types below 201.
                        int type = (int)piece.mPieceType;
                        // An in-memory type of 150 is written as 50; 201 and above are written
                        // unchanged.
                        if (type < 201)
                        {
                            type -= 100;
                        }
                        // One int plus two three-float vectors makes 4 + 12 + 12 = 28 bytes, the
                        // record size skipped when reading.
                        writer.Write(type);
                        WriteVector(writer, piece.mPos);
                        WriteVector(writer, piece.mRot);
                        piece.mPos = pos;
                    }
                }
                List<RenderPieces> renderPieces = mGameBoard.mRenderPieceSystem.mRenderPieces;
                writer.Write(renderPieces.Count);
                foreach (RenderPieces piece in renderPieces)
                {
                    Vector3 pos = piece.mPos;
                    piece.PrepareForSave();
                    // Render piece types are written with no offset.
                    writer.Write((int)piece.mPieceType);
                    WriteVector(writer, piece.mPos);
                    WriteVector(writer, piece.mRot);
                    piece.mPos = pos;
                }
                // Whatever followed the five sections in the old file is appended unchanged.
                writer.Write(data, ofs, data.Length - ofs);
            }

            LevelCache.ClearCache();
            mSaveResult = "Saved " + fileName;
        }

        /// <summary>
        /// Twelve bytes: X, Y and Z as floats, in the order the records need.
        /// </summary>
        static void WriteVector(BinaryWriter writer, Vector3 v)
        {
            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
        }

        /// <summary>
        /// Meridians and parallels on the planet's surface, the half facing the camera only, and
        /// a ring round the selected piece.
        /// </summary>
        public void DrawGrid(Render render)
        {
            // Meridians lie 30 degrees apart, and each full circle is cut into 36 segments of 10
            // degrees.
            const int kNumMeridians = 12;
            const int kNumParallels = 5;
            const int kNumSteps = 36;
            // Lines are drawn 0.2% outside the surface of radius mScale, which the selection
            // ring's mPos * mScale also assumes.
            float radius = mGameBoard.mScale * 1.002f;
            Vector3 center = mGameBoard.mCenterPos;
            // Taken relative to the centre so DrawGridLine can test which side of the sphere faces
            // the camera.
            Vector3 camPos = CameraManager.GetCamera(0).CameraPosition - center;

            for (int m = 0; m < kNumMeridians; m++)
            {
                float lon = m * MathHelper.TwoPi / kNumMeridians;
                for (int s = 0; s < kNumSteps / 2; s++)
                {
                    // Each meridian takes 18 segments of two steps: s = 0 runs from latitude -pi/2
                    // to -4pi/9, and s = 17 from 4pi/9 to pi/2, pole to pole.
                    DrawGridLine(render, camPos, center, radius, lon, (s * 2 - kNumSteps / 2) * MathHelper.Pi / kNumSteps, lon, ((s + 1) * 2 - kNumSteps / 2) * MathHelper.Pi / kNumSteps);
                }
            }
            for (int p = 0; p < kNumParallels; p++)
            {
                // (p - 2) * pi/6 gives parallels at -60, -30, 0, 30 and 60 degrees; p = 2 is the
                // equator.
                float lat = (p + 1 - (kNumParallels + 1) / 2.0f) * MathHelper.Pi / (kNumParallels + 1);
                for (int s = 0; s < kNumSteps; s++)
                {
                    DrawGridLine(render, camPos, center, radius, s * MathHelper.TwoPi / kNumSteps, lat, (s + 1) * MathHelper.TwoPi / kNumSteps, lat);
                }
            }

            if (mSelected != null)
            {
                // Outer ring radius is ball radius times piece scale times board scale times 1.3;
                // the inner edge is 0.8 of that.
                float pieceRadius = mGameBoard.mBallRadius * Pieces.GetPlaceInfo(mSelected.mPieceType).mScale * mGameBoard.mScale * 1.3f;
                // Perpendicular to both the position and the facing, giving the ring its second
                // axis.
                Vector3 side = Vector3.Cross(mSelected.mPos, mSelected.mRot);
                render.DrawCircleOnSphere(mSelected.mPos * mGameBoard.mScale * 1.01f + center, mSelected.mRot, side, pieceRadius * 0.8f, pieceRadius, 12, 0xFF00FFFF);
            }
        }

        static Vector3 SpherePoint(float lon, float lat)
        {
            // Y is the polar axis: (0, 0) gives (1, 0, 0) and latitude pi/2 gives (0, 1, 0).
            return new Vector3((float)(Math.Cos(lat) * Math.Cos(lon)), (float)Math.Sin(lat), (float)(Math.Cos(lat) * Math.Sin(lon)));
        }

        static void DrawGridLine(Render render, Vector3 camPos, Vector3 center, float radius, float lon, float lat, float lon2, float lat2)
        {
            Vector3 a = SpherePoint(lon, lat);
            Vector3 b = SpherePoint(lon2, lat2);

            //don't bother drawing lines on the far side
            if (Vector3.Dot(camPos, a + b) < 0)
            {
                return;
            }
            render.DrawLine(a * radius + center, b * radius + center, 0x30FFFFFF);
        }

        /// <summary>
        /// The mouse cursor in overlay units, with a swatch of the colour of the piece type that
        /// Space places.
        /// </summary>
        public void DrawObjectsAndMouse(Render render, GraphicsDeviceManager graphics, float mouseX, float mouseY)
        {
            Color color = Pieces.GetPieceInfo(Pieces.mPlaceInfo[mPlaceIdx].mType).mColor;
            // Forces the swatch opaque whatever alpha the piece colour has.
            color.A = 255;
            // A 0.5-unit square offset 0.4 below and right of the cursor.
            DrawRect(graphics.GraphicsDevice, mouseX + 0.4f, mouseY - 0.4f, mouseX + 0.9f, mouseY - 0.9f, color);

            render.DrawCircleLineRender(mouseX, mouseY, 0.25f, 0xFFFFFFFF);
            // Two 0.8-long strokes through the cursor, drawn as a LineList of 2 primitives from 4
            // vertices.
            VertexPositionColor[] cross = new VertexPositionColor[4];
            cross[0] = new VertexPositionColor(new Vector3(mouseX - 0.4f, mouseY, 0), Color.White);
            cross[1] = new VertexPositionColor(new Vector3(mouseX + 0.4f, mouseY, 0), Color.White);
            cross[2] = new VertexPositionColor(new Vector3(mouseX, mouseY - 0.4f, 0), Color.White);
            cross[3] = new VertexPositionColor(new Vector3(mouseX, mouseY + 0.4f, 0), Color.White);
            graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, cross, 0, 2);
        }

        /// <summary>
        /// The button panel at the left edge; the current list is lit.
        /// </summary>
        public void DrawEditorControls(GraphicsDeviceManager graphics)
        {
            // Uses the same geometry as GetButtonAt, so each drawn rectangle matches its click
            // area. Save and Exit are never lit, since mListNo stays in 0 to 3.
            for (int i = 0; i < kButtonNames.Length; i++)
            {
                float top = kButtonTop - i * kButtonSpacing;
                Color color = new Color(40, 40, 40, 160);
                if (i == mListNo)
                {
                    color = new Color(160, 130, 20, 200);
                }
                DrawRect(graphics.GraphicsDevice, kButtonLeft, top, kButtonRight, top - kButtonHeight, color);
            }
        }

        /// <summary>
        /// The strip order (x,y), (x,y2), (x2,y), (x2,y2) gives two triangles covering the
        /// rectangle.
        /// </summary>
        static void DrawRect(GraphicsDevice device, float x, float y, float x2, float y2, Color color)
        {
            VertexPositionColor[] vertices = new VertexPositionColor[4];
            vertices[0] = new VertexPositionColor(new Vector3(x, y, 0), color);
            vertices[1] = new VertexPositionColor(new Vector3(x, y2, 0), color);
            vertices[2] = new VertexPositionColor(new Vector3(x2, y, 0), color);
            vertices[3] = new VertexPositionColor(new Vector3(x2, y2, 0), color);
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
        }

        /// <summary>
        /// Overlay units to the 850x480 space of DrawShadowedStringDebug (the overlay's world
        /// scale is 0.056 by 0.1).
        /// </summary>
        static Vector2 ToHUD(float x, float y)
        {
            // Button 0's label at (-17.1, 8.3) maps to ((0.056 * -17.1 + 1) * 425, (1 - 0.83) *
            // 240), about (18.0, 40.8).
            return new Vector2((0.056f * x + 1.0f) * 0.5f * 850.0f, (1.0f - 0.1f * y) * 0.5f * 480.0f);
        }

        public void DrawEditorHUD(GraphicsDeviceManager graphics)
        {
            for (int i = 0; i < kButtonNames.Length; i++)
            {
                // Labels sit 0.4 right of and 0.2 below each button's top-left corner.
                mGame.DrawShadowedStringDebug(kButtonNames[i], ToHUD(kButtonLeft + 0.4f, kButtonTop - i * kButtonSpacing - 0.2f), Color.White);
            }

            Ball ball = mGameBoard.GetBallAtIndex(0);
            Vector3 pos = ball.mPlayerPosition;
            // Each status line adds 12 pixels to y before it is drawn, so optional lines close up
            // when absent.
            float x = 150.0f;
            float y = 20.0f;
            mGame.DrawShadowedStringDebug("LEVEL EDITOR - level " + mGameBoard.mLevelNo, new Vector2(x, y), Color.Yellow);
            mGame.DrawShadowedStringDebug("Cursor " + pos.X.ToString("0.000") + " " + pos.Y.ToString("0.000") + " " + pos.Z.ToString("0.000"), new Vector2(x, y += 12), Color.White);
            mGame.DrawShadowedStringDebug("All " + GetList(0).Count + "  SP " + GetList(1).Count + "  MP " + GetList(2).Count + "  Hard " + GetList(3).Count + "  Render " + mGameBoard.mRenderPieceSystem.mRenderPieces.Count, new Vector2(x, y += 12), Color.White);
            mGame.DrawShadowedStringDebug("Place " + Pieces.mPlaceInfo[mPlaceIdx].mType + " in " + kListNames[mListNo], new Vector2(x, y += 12), Color.White);
            if (mSelected != null)
            {
                mGame.DrawShadowedStringDebug("Selected " + mSelected.mPieceType + " (" + kListNames[GetListNo(mSelected)] + ")", new Vector2(x, y += 12), Color.Yellow);
            }
            if (mSaveResult != "")
            {
                mGame.DrawShadowedStringDebug(mSaveResult, new Vector2(x, y += 12), Color.LightGreen);
            }
            mGame.DrawShadowedStringDebug("Arrows move  [ ] turn  Q/E type  Space place  Tab list  M hold to move  R rotate  Backspace delete", new Vector2(20.0f, 440.0f), Color.White);
            mGame.DrawShadowedStringDebug("F9 save  PgUp/PgDn level  Esc exit", new Vector2(20.0f, 455.0f), Color.White);
        }
    }
}
