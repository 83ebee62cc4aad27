/*
 * Base class for popup boxes that scale open and shut around their centre and turn controller
 * input into menu cursor moves and button presses. SetBoxDimensions sets the full-size box and
 * resets the transition. Update then grows mTransition toward 1, or after SetClosing shrinks it
 * toward 0, and IsFinished reports the fully closed state. UpdateCursor does nothing until the box
 * is fully open. After that it wraps mIndex within 0..maxIndex and reports one press per hold. The
 * latch mDirectionPressed makes this work by staying set until every input is released.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1.Screens
{
    public class Dialog
    {
        private float mX;

        private float mY;

        private float mX2;

        private float mY2;

        private float mZ;

        /// <summary>
        /// Open amount: 0 is closed and 1 is fully open. It scales the box size in Draw and gates
        /// input through IsReady.
        /// </summary>
        public float mTransition;

        public bool mClosing;

        private uint mColor;

        /// <summary>
        /// Edge latch: while set, held buttons and stick directions produce no new presses.
        /// UpdateCursor clears it only when nothing is held.
        /// </summary>
        private bool mDirectionPressed;

        public int mIndex;

        private float mScroll;

        private MainGame mGame;

        public Dialog(MainGame game)
        {
            mIndex = 0;
            // The latch starts set, so a button still held from the previous screen must be
            // released before it counts.
            mDirectionPressed = true;
            mGame = game;
            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FlyInGeneric);
        }

        public void SetBoxDimensions(float x, float y, float x2, float y2, float z, uint col)
        {
            mX = x;
            mY = y;
            mX2 = x2;
            mY2 = y2;
            mZ = z;
            mTransition = 0f;
            mScroll = 0f;
            mClosing = false;
            mColor = col;
        }

        public void SetIndex(int idx)
        {
            mIndex = idx;
        }

        /// <summary>
        /// Scales the box about its centre by mTransition. For example, x=-10, x2=10 and a
        /// transition of 0.5 draw from -5 to 5; the small fixed paddings are then added around the
        /// scaled corners.
        /// </summary>
        public virtual void Draw(Render render)
        {
            float centerX = (mX + mX2) / 2f;
            float centerY = (mY + mY2) / 2f;
            float halfWidth = (mX2 - mX) / 2f;
            float halfHeight = (mY2 - mY) / 2f;
            float x = centerX - halfWidth * mTransition;
            float y = centerY - halfHeight * mTransition;
            float x2 = centerX + halfWidth * mTransition;
            float y2 = centerY + halfHeight * mTransition;
            render.DrawTextureDialog(render.mGame.mDialogLarge, x - 0.5f, y - 1f, x2 + 1f, y2 + 0.5f, 0f, mTransition * 0.6f, 3.5f);
        }

        public void SetClosing()
        {
            mClosing = true;
            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FlyOutGeneric);
        }

        public bool IsReady()
        {
            return mTransition >= 1f;
        }

        /// <summary>
        /// Input is always read from slot 0, whatever idx is. Buttons are checked in the order
        /// Start, A, B, Y, and the first one found while the latch is clear is returned. A held
        /// button still sets buttonPressed, so the latch stays closed.
        /// </summary>
        public PressType UpdatePlayer(PlayerIndex idx, ref bool buttonPressed, ref bool leftPressed, ref bool rightPressed, ref bool upPressed, ref bool downPressed, int maxIndex)
        {
            Input.InputData input = Input.GetInput(0);
            if (input.mStartButton && IsReady())
            {
                buttonPressed = true;
                if (!mDirectionPressed)
                {
                    mDirectionPressed = true;
                    return PressType.Start_Pressed;
                }
                mDirectionPressed = true;
            }
            if (input.mAButton && IsReady())
            {
                buttonPressed = true;
                if (!mDirectionPressed)
                {
                    mDirectionPressed = true;
                    return PressType.A_Pressed;
                }
                mDirectionPressed = true;
            }
            if (input.mBButton && IsReady())
            {
                buttonPressed = true;
                if (!mDirectionPressed)
                {
                    mDirectionPressed = true;
                    return PressType.B_Pressed;
                }
                mDirectionPressed = true;
            }
            if (input.mYButton && IsReady())
            {
                buttonPressed = true;
                if (!mDirectionPressed)
                {
                    mDirectionPressed = true;
                    return PressType.Y_Pressed;
                }
                mDirectionPressed = true;
            }
            // Up and down only raise flags here; the latch is set further down, when the index
            // actually moves.
            if (input.mLStick.Y < -0.5f)
            {
                downPressed = true;
            }
            if (input.mLStick.Y > 0.5f)
            {
                upPressed = true;
            }
            // Left and right report a flag only on the first frame of a hold, but they keep the
            // latch set while held.
            if (input.mLStick.X < -0.5f)
            {
                buttonPressed = true;
                if (!mDirectionPressed)
                {
                    leftPressed = true;
                }
                mDirectionPressed = true;
            }
            if (input.mLStick.X > 0.5f)
            {
                buttonPressed = true;
                if (!mDirectionPressed)
                {
                    rightPressed = true;
                }
                mDirectionPressed = true;
            }
            // Moving up from 0 wraps to maxIndex. Moving down from maxIndex wraps to 0.
            if (upPressed && !mDirectionPressed)
            {
                mDirectionPressed = true;
                mIndex--;
                if (mIndex < 0)
                {
                    mIndex = maxIndex;
                }
                mGame.mAudioManager.Play(AudioManager.SoundName.FE_Up);
            }
            if (downPressed && !mDirectionPressed)
            {
                mDirectionPressed = true;
                mIndex++;
                if (mIndex > maxIndex)
                {
                    mIndex = 0;
                }
                mGame.mAudioManager.Play(AudioManager.SoundName.FE_Down);
            }
            return PressType.None;
        }

        /// <summary>
        /// Combines one or two UpdatePlayer calls into one result. The second player's press is
        /// used only if the first reported none.
        /// </summary>
        public PressType UpdateCursor(bool multiplayer, int maxIndex, ref int indexNo)
        {
            if (!IsReady())
            {
                return PressType.None;
            }
            bool upPressed = false;
            bool buttonPressed = false;
            bool downPressed = false;
            bool leftPressed = false;
            bool rightPressed = false;
            PressType pressType = UpdatePlayer(PlayerIndex.One, ref buttonPressed, ref leftPressed, ref rightPressed, ref upPressed, ref downPressed, maxIndex);
            if (multiplayer)
            {
                PressType pressType2 = UpdatePlayer(PlayerIndex.Two, ref buttonPressed, ref leftPressed, ref rightPressed, ref upPressed, ref downPressed, maxIndex);
                if (pressType == PressType.None)
                {
                    pressType = pressType2;
                }
            }
            // The latch is released only when no direction and no button was seen across both
            // calls this frame.
            if (!downPressed && !upPressed && !leftPressed && !rightPressed && !buttonPressed)
            {
                mDirectionPressed = false;
            }
            indexNo = mIndex;
            // Left and right override any button press, and right wins over left.
            if (leftPressed)
            {
                pressType = PressType.Left_Pressed;
            }
            if (rightPressed)
            {
                pressType = PressType.Right_Pressed;
            }
            return pressType;
        }

        /// <summary>
        /// The transition moves 4 units per second, so opening or closing takes a quarter second.
        /// </summary>
        public virtual void Update(float time)
        {
            mScroll += time * 0.1f;
            if (!mClosing)
            {
                // FlyInEnd plays only on the frame the opening transition reaches 1. For example,
                // 0.95 plus 0.1×4 crosses 1, so the sound plays once.
                if (mTransition < 1f && mTransition + time * 4f >= 1f)
                {
                    mGame.mWorldSelect.PlaySound(AudioManager.SoundName.FlyInEnd);
                }
                mTransition = Math.Min(1f, mTransition + time * 4f);
            }
            else
            {
                mTransition = Math.Max(0f, mTransition - time * 4f);
            }
        }

        public bool IsFinished()
        {
            if (mClosing && mTransition <= 0f)
            {
                return true;
            }
            return false;
        }

        public enum PressType
        {
            None,
            A_Pressed,
            B_Pressed,
            Y_Pressed,
            Start_Pressed,
            Left_Pressed,
            Right_Pressed
        }
    }
}
