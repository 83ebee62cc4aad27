#region File Description
//-----------------------------------------------------------------------------
// $Id$
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion
namespace WindowsGame1
{
    /// <summary>
    /// The input class handles the input for both two players
    /// </summary>
    public class Input
    {
        #region Data members
        /// <summary>
        /// Two reused per-player buffers, so only players 0 and 1 exist; Initialize must run before
        /// any polling because the slots start null, and GetInput hands back the same object each
        /// time, so a caller's reference changes on the next poll.
        /// </summary>
        static private InputData[] sInputData = new InputData[2];
        /// <summary>
        /// Device bound to each player; stays None, which reads as all controls idle, until
        /// WaitStartInput binds one.
        /// </summary>
        static private InputTypes mInputTypeP1 = InputTypes.None;
        static private InputTypes mInputTypeP2 = InputTypes.None;
        #endregion

        #region Input Data definitions
        /// <summary>
        /// Snapshot of one player's controls: sticks are clamped to unit length, triggers range 0
        /// to 1 from a gamepad and are exactly 0 or 1 from the keyboard.
        /// </summary>
        public class InputData
        {
            public Vector2 mLStick;
            public Vector2 mRStick;
            public bool mXButton;
            public bool mStartButton;
            public bool mYButton;
            public bool mAButton;
            public bool mBButton;
            public float mRTButton;
            public float mLTButton;
            public bool mRBButton;
            public bool mLBButton;
        };

        /// <summary>
        /// None is -1, so Keyboard is 0 and Controller1 to Controller4 are 1 to 4; WaitStartInput
        /// loops over 0 to 4 by casting ints and GetInputData subtracts one to get a PlayerIndex.
        /// </summary>
        public enum InputTypes
        {
            None = -1,
            Keyboard,
            Controller1,
            Controller2,
            Controller3,
            Controller4
        };
        #endregion

        #region Interface
        static public void Initialize()
        {
            sInputData[0] = new InputData();
            sInputData[1] = new InputData();
        }

        static public void UnInitialize()
        {
        }

        static public bool IsPlayerTwoAlreadyConnected()
        {
            return (mInputTypeP2 != InputTypes.None);
        }

        static public InputData GetInput(int playerNo)
        {

            // Each call polls the bound device and overwrites that player's buffer before
            // returning it; playerNo must be 0 or 1, as the buffer array has only two slots.
            switch (playerNo)
            {
                case 0:
                    GetInputData(mInputTypeP1, playerNo);
                    break;

                case 1:
                    GetInputData(mInputTypeP2, playerNo);
                    break;
            }

            return sInputData[playerNo];

        }

        static public void WaitStartInput(int playerNo)
        {
            // Scans Keyboard then Controller1 to Controller4, skipping None; each poll writes into
            // this player's buffer, so afterwards it holds Controller4's state, and when several
            // devices press A or Start the last one scanned wins, e.g. keyboard Enter plus
            // Controller2 A binds Controller2.
            for (int i = 0; i < (int)InputTypes.Controller4 + 1; ++i)
            {

                InputData input = GetInputData((InputTypes)(i), playerNo);
                if (input.mAButton || input.mStartButton)
                {
                    switch(playerNo)
                    {
                        case 0:
                            mInputTypeP1 = (InputTypes)(i);
                            break;

                        case 1:
                            // Player two may not take the device player one is bound to; while
                            // player one is still None, any device can bind.
                            if (mInputTypeP1 != (InputTypes)(i))
                            {
                                mInputTypeP2 = (InputTypes)(i);
                            }
                            break;
                    }
                }
            }
        }

        public static void ResetPlayerInput(int playerNo)
        {

        }

        #endregion

        #region Implement
        static private InputData GetInputData(InputTypes iType, int playerNo)
        {
            // Results are written into the shared buffer and the same object is returned, so no
            // allocation happens per poll.
            InputData inputData = sInputData[playerNo];

            PlayerIndex playerIndex;

            switch (iType)
            {
                // None
                case InputTypes.None:
                        // An unbound player gets every control cleared so callers see no input.
                        inputData.mAButton = false;
                        inputData.mBButton = false;
                        inputData.mXButton = false;
                        inputData.mYButton = false;
                        inputData.mLBButton = false;
                        inputData.mRBButton = false;
                        inputData.mStartButton = false;
                        inputData.mLTButton = 0.0f;
                        inputData.mRTButton = 0.0f;
                        inputData.mLStick = Vector2.Zero;
                        inputData.mRStick = Vector2.Zero;
                    break;

                // KeyboardInput
                case InputTypes.Keyboard:
                    {
                        // Cleared first because the key checks below only set values for keys that
                        // are held.
                        inputData.mAButton = false;
                        inputData.mBButton = false;
                        inputData.mXButton = false;
                        inputData.mYButton = false;
                        inputData.mLBButton = false;
                        inputData.mRBButton = false;
                        inputData.mStartButton = false;
                        inputData.mLTButton = 0.0f;
                        inputData.mRTButton = 0.0f;
                        inputData.mLStick = Vector2.Zero;
                        inputData.mRStick = Vector2.Zero;


                        // When opposite keys are held the later check wins, so Right beats Left
                        // and Down beats Up; Enter sets both A and Start, and no key drives the
                        // left trigger or the right stick.
                        if (Keyboard.GetState().IsKeyDown(Keys.Left))
                        {
                            inputData.mLStick.X = -1.0f;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.Right))
                        {
                            inputData.mLStick.X = 1.0f;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.Up))
                        {
                            inputData.mLStick.Y = 1.0f;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.Down))
                        {
                            inputData.mLStick.Y = -1.0f;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.Enter))
                        {
                            inputData.mAButton = true;
                            inputData.mStartButton = true;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                        {
                            inputData.mBButton = true;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.RightShift))
                        {
                            inputData.mXButton = true;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.Space))
                        {
                            // Space acts as a fully pulled right trigger.
                            inputData.mRTButton = 1.0f;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.OemCloseBrackets))
                        {
                            inputData.mRBButton = true;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.OemOpenBrackets))
                        {
                            inputData.mLBButton = true;
                        }

                        if (Keyboard.GetState().IsKeyDown(Keys.Delete))
                        {
                            inputData.mYButton = true;
                        }
                    }
                    break;

                // Controller1
                case InputTypes.Controller1:
                case InputTypes.Controller2:
                case InputTypes.Controller3:
                case InputTypes.Controller4:
                    {
                        // Controller1 is 1, so subtracting one gives 0, PlayerIndex.One, and
                        // Controller4 maps to PlayerIndex.Four; every field below calls
                        // GamePad.GetState again, so each value comes from its own read.
                        playerIndex = (PlayerIndex)(int)(iType - 1);
                        inputData.mAButton = (GamePad.GetState(playerIndex).Buttons.A == ButtonState.Pressed);
                        inputData.mBButton = (GamePad.GetState(playerIndex).Buttons.B == ButtonState.Pressed);
                        inputData.mXButton = (GamePad.GetState(playerIndex).Buttons.X == ButtonState.Pressed);
                        inputData.mYButton = (GamePad.GetState(playerIndex).Buttons.Y == ButtonState.Pressed);
                        inputData.mLBButton = (GamePad.GetState(playerIndex).Buttons.LeftShoulder == ButtonState.Pressed);
                        inputData.mRBButton = (GamePad.GetState(playerIndex).Buttons.RightShoulder == ButtonState.Pressed);
                        inputData.mStartButton = (GamePad.GetState(playerIndex).Buttons.Start == ButtonState.Pressed);
                        inputData.mLTButton = GamePad.GetState(playerIndex).Triggers.Left;
                        inputData.mRTButton = GamePad.GetState(playerIndex).Triggers.Right;
                        inputData.mLStick = GamePad.GetState(playerIndex).ThumbSticks.Left;
                        inputData.mRStick = GamePad.GetState(playerIndex).ThumbSticks.Right;

                        // A pressed D-pad direction overrides that axis of the left stick, e.g.
                        // stick (0.3, 0.8) with Left held becomes (-1, 0.8), which is then scaled
                        // down below.
                        if (GamePad.GetState(playerIndex).DPad.Left == ButtonState.Pressed)
                        {
                            inputData.mLStick.X = -1.0f;
                        }

                        if (GamePad.GetState(playerIndex).DPad.Right == ButtonState.Pressed)
                        {
                            inputData.mLStick.X = 1.0f;
                        }

                        if (GamePad.GetState(playerIndex).DPad.Up == ButtonState.Pressed)
                        {
                            inputData.mLStick.Y = 1.0f;
                        }

                        if (GamePad.GetState(playerIndex).DPad.Down == ButtonState.Pressed)
                        {
                            inputData.mLStick.Y = -1.0f;
                        }
                    }
                    break;
            }

            {
                // Stick vectors longer than 1 are scaled to unit length while shorter ones keep
                // their analog size; keyboard diagonal (1, 1) has squared length 2 and becomes
                // about (0.707, 0.707), and (-1, 0.8) becomes about (-0.781, 0.625).
                if (inputData.mLStick.LengthSquared() > 1.0f)
                {
                    inputData.mLStick.Normalize();
                }

                if (inputData.mRStick.LengthSquared() > 1.0f)
                {
                    inputData.mRStick.Normalize();
                }
            }

            return inputData;
        }
        #endregion
    }
}
