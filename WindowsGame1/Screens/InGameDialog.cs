using System;

namespace WindowsGame1.Screens
{
    /// <summary>
    /// Character speech bubble held in GameBoard.mCharacterDialog. While it is set the balls pause
    /// and the combo timer stops; the board updates and draws it and drops it once IsFinished.
    /// A or Start closes it.
    /// </summary>
    public class InGameDialog : Dialog
    {
        private MainGame mGame;

        public InGameDialog(MainGame game)
            : base(game)
        {
            mGame = game;
        }

        public void Setup()
        {
            SetBoxDimensions(-0.6f, -0.9f, 0.6f, -0.35f, 0f, 0x80303030);
            mGame.mAudioManager.Play(AudioManager.SoundName.TextBubbleIn);
        }

        public override void Update(float time)
        {
            int indexNo = 0;
            PressType pressType = UpdateCursor(false, 0, ref indexNo);
            if (pressType == PressType.A_Pressed || pressType == PressType.Start_Pressed)
            {
                mGame.mAudioManager.Play(AudioManager.SoundName.TextBubbleOut);
                SetClosing();
            }
            base.Update(time);
        }

        public override void Draw(Render render)
        {
            render.mDialog = true;
            // The bubble grows from its centre, in the clip space of the game HUD.
            float centreY = -0.625f;
            render.DrawTexture(render.mGame.mInstructionTextures[0], -0.6f * mTransition, centreY - 0.275f * mTransition,
                0.6f * mTransition, centreY + 0.275f * mTransition, 0f, mTransition);
            if (IsReady())
            {
                render.DrawTexture(render.mGame.mInstructionTextures[1], 0.35f, -0.85f, 0.55f, -0.72f, 0f, 1f);
            }
            render.mDialog = false;
        }
    }
}
