/*
 * Setup stores the game and the tutorial ID and zeroes the timer. Update adds the elapsed time and
 * closes the box on a button, and Draw reads the timer to pick which of the two pictures to show.
 * Setup has to come before the first Update, because the constructor does not store the game and
 * Update plays its sound through mGame.
 */
using System;

namespace WindowsGame1.Screens
{
    /// <summary>
    /// Picture tutorial opened by MainGame.OpenTutorial. The picture flips between the two frames
    /// loaded for it; A, Start or B closes it.
    /// </summary>
    public class Tutorial : Dialog
    {
        private MainGame mGame;

        /// <summary>
        /// Indexes both mTutorialTextures and mTutorialAnimTextures.
        /// </summary>
        private int mTutorialID;

        /// <summary>
        /// Seconds since Setup, in the same units that Update receives.
        /// </summary>
        private float mAnimTimer;

        public Tutorial(MainGame game)
            : base(game)
        {
        }

        public void Setup(MainGame game, int tutorialID)
        {
            SetBoxDimensions(-0.55f, -0.6f, 0.55f, 0.6f, 0f, 0x80303030);
            mGame = game;
            mTutorialID = tutorialID;
            mAnimTimer = 0f;
        }

        public override void Update(float time)
        {
            // The timer counts from Setup, so it is already running while the box opens.
            mAnimTimer += time;
            int indexNo = 0;
            // With no rows to move through, indexNo stays 0 and is not read.
            PressType pressType = UpdateCursor(false, 0, ref indexNo);
            if (pressType == PressType.A_Pressed || pressType == PressType.Start_Pressed || pressType == PressType.B_Pressed)
            {
                mGame.mAudioManager.Play(AudioManager.SoundName.FE_Select);
                SetClosing();
            }
            base.Update(time);
        }

        public override void Draw(Render render)
        {
            render.mDialog = true;
            // The box grows with mTransition from the centre, e.g. at 0.5 it spans x ±0.275 and y
            // ±0.3.
            render.DrawTextureDialog(render.mGame.mDialogLarge, -0.55f * mTransition, -0.6f * mTransition,
                0.55f * mTransition, 0.6f * mTransition, 0f, mTransition * 0.6f, 3.5f);
            if (IsReady())
            {
                // Each frame shows for half a second.
                if ((int)(mAnimTimer * 2f) % 2 == 0)
                {
                    render.DrawTexture(render.mGame.mTutorialTextures[mTutorialID], -0.45f, -0.4f, 0.45f, 0.5f, 0f, 1f);
                }
                else
                {
                    // Odd half-seconds show this frame, e.g. a timer of 0.7 gives (int)1.4 = 1,
                    // while 1.2 gives 2 and the first frame.
                    render.DrawTexture(render.mGame.mTutorialAnimTextures[mTutorialID], -0.45f, -0.4f, 0.45f, 0.5f, 0f, 1f);
                }
                // This is the same instruction texture, index 1, that InGameDialog draws once it
                // is ready, placed here in the lower right of the box.
                render.DrawTexture(render.mGame.mInstructionTextures[1], 0.25f, -0.55f, 0.45f, -0.42f, 0f, 1f);
            }
            render.mDialog = false;
        }
    }
}
