/*
 * Options dialog for editing the SFX, music and ambience volumes (0 to 100 in steps of 10) and
 * turning vibration on or off, on rows 0 to 3. The constructor takes each profile value twice,
 * once as the saved previous value and once as the working copy. Update writes the working copies
 * into the profile every frame, so changes apply while the dialog is open. HasChanged puts the
 * saved values back after a cancel with B. Start and A close the dialog and keep the changes.
 * Holding the stick left or right repeats the step every 0.1 s after a 0.5 s delay; this adds to
 * the single step that Dialog's cursor reports.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1.Screens
{
    internal class Options : Dialog
    {
        /// <summary>
        /// Separate from Dialog.mIndex. It is copied from UpdateCursor each frame and used to place
        /// the highlight.
        /// </summary>
        private int mIndex;

        private MainGame mGame;

        private int mPrevSFXVol;

        private int mNewSFXVol;

        private int mPrevMusicVol;

        private int mNewMusicVol;

        private int mPrevAmbientVol;

        private int mNewAmbientVol;

        private int mPrevVibrationOn;

        private int mNewVibrationOn;

        /// <summary>
        /// Vibration pulse strength, set to 1 when vibration is switched on and reduced over time
        /// in Update.
        /// </summary>
        private float mVibrationTimer;

        private bool mCancelled;

        /// <summary>
        /// Whether the stick was held left or right last frame. It separates the first frame of a
        /// hold from repeat frames.
        /// </summary>
        private bool mDirectionHeld;

        /// <summary>
        /// Countdown until the next auto-repeat step while the stick is held.
        /// </summary>
        private float mDirectionTimer;

        public Options(MainGame game)
            : base(game)
        {
            mGame = game;
            mPrevSFXVol = mGame.mProfile.GetData().mSoundEffectsVolume;
            mNewSFXVol = mGame.mProfile.GetData().mSoundEffectsVolume;
            mPrevMusicVol = mGame.mProfile.GetData().mMusicVolume;
            mNewMusicVol = mGame.mProfile.GetData().mMusicVolume;
            mPrevAmbientVol = mGame.mProfile.GetData().mAmbienceVolume;
            mNewAmbientVol = mGame.mProfile.GetData().mAmbienceVolume;
            mPrevVibrationOn = mGame.mProfile.GetData().mVibrationOn;
            mNewVibrationOn = mGame.mProfile.GetData().mVibrationOn;
            mVibrationTimer = 0f;
            mCancelled = false;
            mDirectionHeld = false;
        }

        public void Setup()
        {
            SetBoxDimensions(-10f, -4.75f, 10f, 6.25f, 0f, 2150641712u);
            mIndex = 0;
            // Resets the base class cursor too, so the highlight and the selection both start on
            // the first row.
            SetIndex(mIndex);
        }

        /// <summary>
        /// After a cancel, copies the saved values back into the profile and returns false;
        /// otherwise returns true. Either way it plays a sound on every call.
        /// </summary>
        public bool HasChanged()
        {
            bool result = true;
            if (mCancelled)
            {
                mGame.mProfile.GetData().mSoundEffectsVolume = mPrevSFXVol;
                mGame.mProfile.GetData().mMusicVolume = mPrevMusicVol;
                mGame.mProfile.GetData().mAmbienceVolume = mPrevAmbientVol;
                mGame.mProfile.GetData().mVibrationOn = mPrevVibrationOn;
                result = false;
                mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Back);
            }
            else
            {
                mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Select);
                if (mNewSFXVol != mPrevSFXVol || mNewMusicVol != mPrevMusicVol || mNewAmbientVol != mPrevAmbientVol || mNewVibrationOn != mPrevVibrationOn)
                {
                    result = true;
                }
            }
            return result;
        }

        public override void Update(float time)
        {
            int indexNo = 0;
            // Multiplayer is off and maxIndex is 3, so the cursor wraps over the four rows.
            PressType pressType = UpdateCursor(false, 3, ref indexNo);
            mIndex = indexNo;
            if (mVibrationTimer > 0f)
            {
                // Falls by 3 per second, so a pulse that starts at 1 lasts about a third of a
                // second on the right motor.
                mVibrationTimer = Math.Max(0f, mVibrationTimer - time * 3f);
                GamePad.SetVibration(PlayerIndex.One, 0f, mVibrationTimer);
            }
            if (pressType == PressType.B_Pressed)
            {
                SetClosing();
                mCancelled = true;
            }
            if (pressType == PressType.Start_Pressed)
            {
                SetClosing();
                mCancelled = false;
            }
            bool left = pressType == PressType.Left_Pressed;
            bool right = pressType == PressType.Right_Pressed;
            // Auto-repeat reads player one's gamepad directly rather than through Input.
            mDirectionTimer -= time;
            GamePadState state = GamePad.GetState(PlayerIndex.One);
            GamePadThumbSticks thumbSticks = state.ThumbSticks;
            // The first frame of a hold arms a 0.5 s delay. After that, each time the timer falls
            // below zero one extra step fires and the timer resets to 0.1. At 60 fps repeats begin
            // about half a second in, then come about every 0.1 s.
            if (thumbSticks.Left.X < -0.5f)
            {
                if (!mDirectionHeld)
                {
                    mDirectionTimer = 0.5f;
                }
                else if (mDirectionTimer < 0f)
                {
                    left = true;
                    mDirectionTimer = 0.1f;
                }
                mDirectionHeld = true;
            }
            else if (GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X > 0.5f)
            {
                if (!mDirectionHeld)
                {
                    mDirectionTimer = 0.5f;
                }
                else if (mDirectionTimer < 0f)
                {
                    right = true;
                    mDirectionTimer = 0.1f;
                }
                mDirectionHeld = true;
            }
            else
            {
                mDirectionHeld = false;
            }
            if (left)
            {
                switch (indexNo)
                {
                    case 0:
                        // Steps down by 10, clamped at 0. The sound plays only when the value can
                        // still fall.
                        if (mNewSFXVol > 0)
                        {
                            mNewSFXVol = Math.Max(0, mNewSFXVol - 10);
                            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Up);
                        }
                        break;
                    case 1:
                        if (mNewMusicVol > 0)
                        {
                            mNewMusicVol = Math.Max(0, mNewMusicVol - 10);
                            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Up);
                        }
                        break;
                    case 2:
                        if (mNewAmbientVol > 0)
                        {
                            mNewAmbientVol = Math.Max(0, mNewAmbientVol - 10);
                            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Up);
                        }
                        break;
                    case 3:
                        if (mNewVibrationOn > 0)
                        {
                            // Left always turns vibration fully off, whatever nonzero value it
                            // had.
                            mNewVibrationOn = 0;
                            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Up);
                        }
                        break;
                }
            }
            if (right)
            {
                switch (indexNo)
                {
                    case 0:
                        // Steps up by 10, clamped at 100. The sound plays only when the value can
                        // still rise.
                        if (mNewSFXVol < 100)
                        {
                            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Down);
                            mNewSFXVol = Math.Min(100, mNewSFXVol + 10);
                        }
                        break;
                    case 1:
                        if (mNewMusicVol < 100)
                        {
                            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Down);
                            mNewMusicVol = Math.Min(100, mNewMusicVol + 10);
                        }
                        break;
                    case 2:
                        if (mNewAmbientVol < 100)
                        {
                            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Down);
                            mNewAmbientVol = Math.Min(100, mNewAmbientVol + 10);
                        }
                        break;
                    case 3:
                        if (mNewVibrationOn == 0)
                        {
                            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FE_Down);
                            mNewVibrationOn = 1;
                            // Turning vibration on starts a short pulse so the player feels the
                            // change.
                            mVibrationTimer = 1f;
                        }
                        break;
                }
            }
            // Pushes the working values into the profile every frame. A cancel later overwrites
            // them through HasChanged.
            mGame.mProfile.GetData().mSoundEffectsVolume = mNewSFXVol;
            mGame.mProfile.GetData().mMusicVolume = mNewMusicVol;
            mGame.mProfile.GetData().mAmbienceVolume = mNewAmbientVol;
            mGame.mProfile.GetData().mVibrationOn = mNewVibrationOn;
            // A is handled after the values are written, so a step made on the same frame is kept.
            if (pressType == PressType.A_Pressed)
            {
                SetClosing();
                mCancelled = false;
            }
            // Runs the base transition last, so a close requested this frame starts shrinking at
            // once.
            base.Update(time);
        }

        public override void Draw(Render render)
        {
            render.mDialog = true;
            base.Draw(render);
            if (IsReady())
            {
                // The highlight moves down 1.25 units per row; row 0 covers y 1.5 to 2.5.
                float highlightOffset = mIndex * 1.25f;
                render.DrawRectangle(-7.5f, 1.5f - highlightOffset, 7.5f, 2.5f - highlightOffset, 0f, 2147483776u);
                render.DrawHeadingString("Options", new Vector2(220f, 130f), 4286644223u, 1f, 0f);
                render.DrawGameString("SFX Volume", new Vector2(240f, 183f), 4292927712u);
                render.DrawGameString("Music Volume", new Vector2(240f, 213f), 4292927712u);
                render.DrawGameString("Ambience Volume", new Vector2(240f, 243f), 4292927712u);
                render.DrawGameString("Controller Vibration", new Vector2(240f, 273f), 4292927712u);
                float yOffset = 0.35f;
                float barX = 0.5f;
                float barY = 2.0833333f + yOffset;
                float volume = mNewSFXVol / 100f;
                float xOffset = -2f;
                // Bar width is 5 units times the volume fraction, so a volume of 60 gives 3 units.
                // Each row's bar starts 0.5 units further right: at -1.1, -0.6 and -0.1.
                render.DrawTexture(render.mGame.mBoost2Texture, barX + 0.4f + xOffset, barY - 0.8f, barX + 0.4f + 5f * volume + xOffset, barY, 0f, 1f, volume);
                barX = 1f;
                barY = 0.8f + yOffset;
                volume = mNewMusicVol / 100f;
                render.DrawTexture(render.mGame.mBoost2Texture, barX + 0.4f + xOffset, barY - 0.8f, barX + 0.4f + 5f * volume + xOffset, barY, 0f, 1f, volume);
                barX = 1.5f;
                barY = -0.4f + yOffset;
                volume = mNewAmbientVol / 100f;
                render.DrawTexture(render.mGame.mBoost2Texture, barX + 0.4f + xOffset, barY - 0.8f, barX + 0.4f + 5f * volume + xOffset, barY, 0f, 1f, volume);
                // OFF and ON are both always drawn; the active choice gets one colour and the
                // other choice a second colour.
                if (mNewVibrationOn == 0)
                {
                    render.DrawGameString("OFF", new Vector2(420f, 273f), 4278239424u);
                }
                else
                {
                    render.DrawGameString("OFF", new Vector2(420f, 273f), 4278190272u);
                }
                if (mNewVibrationOn > 0)
                {
                    render.DrawGameString("ON", new Vector2(460f, 273f), 4278239424u);
                }
                else
                {
                    render.DrawGameString("ON", new Vector2(460f, 273f), 4278190272u);
                }
            }
            render.mDialog = false;
        }
    }
}
