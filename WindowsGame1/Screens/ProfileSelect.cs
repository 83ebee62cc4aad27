/*
 * Lets the player pick a difficulty in a dialog. Setup sizes the box and preselects an entry,
 * Update waits out a delay then moves the cursor and records a choice or a cancel, and Draw shows
 * the rows with life icons. When the profile's new-game-plus value is above zero, the Casual row
 * is hidden. The cursor index then runs one below the difficulty, and the code shifts it by one
 * both when presetting and when reporting. The result is left in mIndexSet and mCanceled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1.Screens
{
    class ProfileSelect : Dialog
    {
        /// <summary>
        /// mIndex is the cursor position, which with new-game-plus is one less than the difficulty.
        /// </summary>
        public int mIndex;
        /// <summary>
        /// mIndexSet holds the chosen difficulty, shifted back from the cursor index.
        /// </summary>
        public int mIndexSet;
        public bool mCanceled;
        bool mCanCancel;

        MainGame mGame;       

        float mTimerDelay;

        public ProfileSelect(MainGame game) : base(game)
        {
            mIndex = 1;
        }

        public void Setup(bool canCancel, MainGame game, float delay, int difficulty)
        {            
            SetBoxDimensions(-10.0f, -5.25f, 10.0f, 5.5f, 0.0f, 0x80303030);
            mCanCancel = canCancel;
            mGame = game;

            // A difficulty of -1 falls back to 1 (Normal).
            if (difficulty == -1) difficulty = 1;

            // With new-game-plus, difficulty 2 becomes cursor index 1, because the Casual row is
            // absent.
            if (mGame.mProfile.GetData().mIsNewGamePlus > 0)
            {
                difficulty--;
            }

            SetIndex(difficulty);

            mTimerDelay = delay;
        }

        public override void Update(float time)
        {
            // Until the delay runs out, even the base dialog update is skipped, so no input is
            // read.
            mTimerDelay -= time;
            if (mTimerDelay > 0.0f)
            {
                return;
            }

            base.Update(time);

            int idx = 0;
            // Passes 2 normally and 1 with new-game-plus, matching the one fewer row drawn.
            int startDifficulty = 2;
            if (mGame.mProfile.GetData().mIsNewGamePlus > 0)
            {
                startDifficulty = 1;
            }
            Dialog.PressType press = UpdateCursor(true, startDifficulty, ref idx);
            mIndex = idx;
            switch (press)
            {
                case Dialog.PressType.A_Pressed:
                case Dialog.PressType.Start_Pressed:
                    mGame.mAudioManager.Play(AudioManager.SoundName.FE_Select);
                    SetClosing();
                    mCanceled = false;
                    // This undoes the shift from Setup: with new-game-plus, cursor 0 gives
                    // difficulty 1.
                    if (mGame.mProfile.GetData().mIsNewGamePlus > 0)
                    {
                        mIndexSet = mIndex + 1;
                    }
                    else
                    {
                        mIndexSet = mIndex;
                    }
                    break;
                case Dialog.PressType.B_Pressed:
                    // B does nothing unless Setup allowed cancelling.
                    if (mCanCancel)
                    {
                        mGame.mAudioManager.Play(AudioManager.SoundName.FE_Back);
                        SetClosing();
                        mCanceled = true;
                    }
                    break;
            }
        }

        public override void Draw(Render render)
        {
            // The dialog flag is set around the whole draw and cleared at the end.
            render.mDialog = true;
            base.Draw(render);

            if (IsReady())
            {
                render.DrawHeadingString("Select Difficulty",
                    new Vector2(240.0f, 135.0f), 0xfff0f0f0, 0.8f, 1.0f);

                float height = 0.0f;
                float lineSpace = 2.0f;
                int index = 0;
                // adjustedIdx is the difficulty, so the row loop can start at 1 and skip Casual.
                int adjustedIdx = mIndex;
                if (mGame.mProfile.GetData().mIsNewGamePlus > 0)
                {
                    index = 1;
                    adjustedIdx++;
                }

                for (int i = index; i < 3; i++)
                {
                    // Rows step down 2 units per difficulty: height 5.4, 3.4 and 1.4 for rows 0 to
                    // 2.
                    height = (2.7f - i) * lineSpace;
                    float select_pad = 0.02f;
                    // The selected row uses the highlight texture at full alpha, and the others
                    // are drawn at 0.3.
                    if (adjustedIdx == i)
                    {
                        render.DrawTexture(mGame.mDialogSelectB,
                            -8.5f + select_pad, -4.7f + height - select_pad,
                            8.5f + select_pad, -2.8f + height - select_pad,
                            0.0f, 1.0f);
                    }
                    else
                    {
                        render.DrawTexture(mGame.mDialogSelectA,
                            -8.5f + select_pad, -4.7f + height - select_pad,
                            8.5f + select_pad, -2.8f + height - select_pad,
                            0.0f, 0.3f);
                    }
                }


                // Headings land at y = 156 + height·240, that is 192, 240 and 288 for the three
                // rows.
                height = 0.15f;
                float subselect = 0.5f;
                float plife = 1.2f;

                // casual
                if (mGame.mProfile.GetData().mIsNewGamePlus == 0)
                {
                    render.DrawHeadingString("Casual",
                        new Vector2(230.0f, 156.0f + height * 240.0f), 0x7fb0b0ff, 0.6f, 0.5f);

                    // The selected row's icons draw at full alpha, and the rest at 0.5.
                    if (adjustedIdx == 0) subselect = 1.0f;

                    // The Casual row shows five life icons in a row.
                    for (int i = 0; i < 5; i++)
                    {
                        render.DrawTexture(mGame.mLifeTexture,
                            -2.0f + i * plife + 2.0f, 1.1f,
                            -0.75f + i * plife + 2.0f, 2.0f,
                            0.0f, subselect);
                    }
                }


                // normal
                height = 0.35f;
                subselect = 0.5f;
                if (adjustedIdx == 1) subselect = 1.0f;
                render.DrawHeadingString("Normal",
                    new Vector2(230.0f, 156.0f + height * 240.0f), 0x7fc0ffff, 0.6f, 0.5f);

                // Normal shows a player icon, "x 5", and four life icons.
                render.DrawTexture(mGame.mPlayer1,
                    -2.0f, -0.9f,
                    -0.75f, 0.3f,
                    0.0f, subselect);

                render.DrawNormalString("x 5",
                    new Vector2(400.0f, 158.0f + height * 240.0f), 0xffffffff, 0.5f, 0.5f);

                for (int i = 0; i < 4; i++)
                {
                    render.DrawTexture(mGame.mLifeTexture,
                        -2.0f + i * plife + 4.0f, -0.9f,
                        -0.75f + i * plife + 4.0f, 0.0f,
                        0.0f, subselect);
                }


                // hard
                height = 0.55f;
                subselect = 0.5f;
                if (adjustedIdx == 2) subselect = 1.0f;
                render.DrawHeadingString("Hard",
                    new Vector2(230.0f, 156.0f + height * 240.0f), 0x7f4040ff, 0.6f, 0.5f);

                // Hard shows a player icon, "x 3", and three life icons.
                render.DrawTexture(mGame.mPlayer1,
                    -2.0f, -3.0f,
                    -0.75f, -1.75f,
                    0.0f, subselect);

                render.DrawNormalString("x 3",
                    new Vector2(400.0f, 158.0f + height * 240.0f), 0xffffffff, 0.5f, 0.5f);

                for (int i = 0; i < 3; i++)
                {
                    render.DrawTexture(mGame.mLifeTexture,
                        -2.0f + i * plife + 4.0f, -2.9f,
                        -0.75f + i * plife + 4.0f, -2.0f,
                        0.0f, subselect);
                }
            }
            render.mDialog = false;
        }
    }
}
