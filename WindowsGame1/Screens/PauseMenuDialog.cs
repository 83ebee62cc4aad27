using System;
using Microsoft.Xna.Framework;

namespace WindowsGame1.Screens
{
    /// <summary>
    /// In-level pause menu. The rows are Resume, Restart Level and Exit, in the order of ExitType,
    /// so the chosen row is the exit type; MainGame acts on it once the box has closed.
    /// </summary>
    public class PauseMenuDialog : Dialog
    {
        public enum ExitType
        {
            None,
            Restart,
            Exit,
        }

        private ExitType mExitType;

        private bool mMultiplayer;

        private MainGame mGame;

        public PauseMenuDialog(MainGame game)
            : base(game)
        {
        }

        public void Setup(bool multiplayer, MainGame game)
        {
            // The game HUD is drawn in clip space, so the box is given in -1 to 1 units.
            SetBoxDimensions(-0.42f, -0.45f, 0.42f, 0.5f, 0f, 0x80303030);
            mMultiplayer = multiplayer;
            mGame = game;
            mExitType = ExitType.None;
            SetIndex(0);
        }

        public override void Update(float time)
        {
            int indexNo = 0;
            PressType pressType = UpdateCursor(mMultiplayer, 2, ref indexNo);
            switch (pressType)
            {
                case PressType.A_Pressed:
                case PressType.Start_Pressed:
                    mGame.mAudioManager.Play(AudioManager.SoundName.FE_Select);
                    mExitType = (ExitType)indexNo;
                    SetClosing();
                    break;
                case PressType.B_Pressed:
                    // B always resumes, whichever row is highlighted.
                    mGame.mAudioManager.Play(AudioManager.SoundName.FE_Back);
                    mExitType = ExitType.None;
                    SetClosing();
                    break;
            }
            base.Update(time);
        }

        public override void Draw(Render render)
        {
            render.mDialog = true;
            // The box grows from its centre as mTransition goes from 0 to 1.
            float centreY = 0.025f;
            render.DrawTextureDialog(render.mGame.mDialogLarge, -0.42f * mTransition, centreY - 0.475f * mTransition,
                0.42f * mTransition, centreY + 0.475f * mTransition, 0f, mTransition * 0.6f, 3.5f);
            if (IsReady())
            {
                render.DrawTexture(render.mGame.mPauseMenu, -0.25f, 0.25f, 0.25f, 0.45f, 0f, 1f);
                // Rows are 45 units apart in the 850x480 string space; the highlight bar covers the
                // same band in clip space, where y = 1 - row / 240.
                float row = 195f + mIndex * 45f;
                render.DrawRectangle(-0.35f, 1f - (row + 32f) / 240f, 0.35f, 1f - (row - 6f) / 240f, 0f, 2147483776u);
                render.DrawGameString("Resume", new Vector2(345f, 195f), 4292927712u);
                render.DrawGameString("Restart Level", new Vector2(345f, 240f), 4292927712u);
                render.DrawGameString("Exit to World Select", new Vector2(345f, 285f), 4292927712u);
            }
            render.mDialog = false;
        }

        public ExitType GetExitType()
        {
            return mExitType;
        }
    }
}
