#region File Description
//-----------------------------------------------------------------------------
// Driver.cs
//-----------------------------------------------------------------------------
#endregion

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace WindowsGame1
{
    /// <summary>
    /// Debug-menu controller: each Update call rebuilds one of five pages (mDebugMenuOn 0 to 4, or
    /// -1 when closed) as three parallel lists, applying that call's key input to the highlighted
    /// row while the rows are appended, and Draw renders those lists afterwards. Rows are known
    /// only by their position in mStringList, so the order of Add calls in Update defines what
    /// mDebugMenuItem points at. Audio debug flags persist between runs through LoadDebugAssets and
    /// SaveDebugAssets.
    /// </summary>
    public class Debug
    {
        /// <summary>
        /// Latch shared by every KeyCheck call: once one KeyCheck accepts a press it stays true, so
        /// no other KeyCheck-gated action fires until an Update in which no KeyCheck call saw a
        /// held input clears it. Starting true means the first press is ignored until such an
        /// Update has run.
        /// </summary>
        private bool mKeyDown = true;
        /// <summary>
        /// Set by KeyCheck whenever it is passed a held input during the current Update; cleared at
        /// the start of Update and read at its end to decide whether mKeyDown may clear.
        /// </summary>
        private bool mKeyDownCheck = true;
        private MainGame mGame;
        /// <summary>
        /// Open page: -1 while closed, otherwise the menuID that CheckMenuKey stored, 0 to 4 for F1
        /// to F5.
        /// </summary>
        public int mDebugMenuOn;
        /// <summary>
        /// Index of the highlighted row in mStringList; Update clamps it to the list on page 0,
        /// while the other pages bound it through their up/down checks.
        /// </summary>
        public int mDebugMenuItem;
        /// <summary>
        /// Index of the highlighted column within the highlighted row's column list; every change
        /// of row resets it to 0.
        /// </summary>
        public int mDebugMenuSubItem;
        /// <summary>
        /// Row labels for the current page, rebuilt from scratch by Update; Draw reads
        /// mSubStringList and mToggleList with the same row index.
        /// </summary>
        private List<string> mStringList = new List<string>();
        /// <summary>
        /// Per-row extra columns drawn to the right of the label; null means the row has none, and
        /// left/right then leave mDebugMenuSubItem unchanged.
        /// </summary>
        private List<List<string>> mSubStringList = new List<List<string>>();
        /// <summary>
        /// Per-row flag: on page 0 it tints rows in Draw, and while the menu is closed with audio
        /// debug prints on, Draw shows only rows whose flag is set.
        /// </summary>
        private List<bool> mToggleList = new List<bool>();
        /// <summary>
        /// Distance handed to Audition by the ducker page's audition column; tuned on page 3
        /// between 0 and 1000 in steps of 50.
        /// </summary>
        private float mAuditionDistance = 0;
        /// <summary>
        /// Static flag flipped by the graphics page's Character Enlarge row; being static it can be
        /// read without a Debug instance.
        /// </summary>
        public static bool mCharacterBlowUp = false;
        /// <summary>
        /// Toggle slots for rows built by the ten-argument ProcessGlobalVar, chosen by its idx
        /// argument; the calls here use slots 0 and 1, and the camera and bloom rows all share slot
        /// 0.
        /// </summary>
        private bool[] mGlobalAudioToggle = new bool[20];

        /// <summary>
        /// Open/closed state of each collapsible section; ProcessExpand updates each one while its
        /// header row is highlighted.
        /// </summary>
        bool mAudioGlobalExpanded = false;
        bool mAudioGlobalCodeExpanded = false;
        bool mMusicIntensitiesExpanded = false;
        bool mCameraTuningExpanded = false;
        bool mBloomTuningExpanded = false;
        bool mAudioBallSpeedDebugExpand = false;
        bool mAudioLoopingDuckerExpand = false;
       
        /// <summary>
        /// One expanded flag per sound bank, indexed like AudioManager.mBankDef.
        /// </summary>
        bool[] mAudioExpand;
        /// <summary>
        /// One expanded flag per GlobalGroupNames value, in the order Enum.GetValues returns them,
        /// which is also the order page 0 walks the groups.
        /// </summary>
        bool[] mAudioGlobalExpand;
        /// <summary>
        /// Expanded flags for the two ducker lists on page 3: index 0 is the music duckers, index 1
        /// the Boss1 duckers.
        /// </summary>
        bool[] mAudioDuckerExpand;


        /// <summary>
        /// Must run before Update or Draw: it stores the game and sizes the expand arrays from
        /// AudioManager's tables, so those tables must already be filled. The menu starts closed
        /// (-1), and loading the saved file last restores the debug toggles page 0 shows.
        /// </summary>
        public void Initialize(MainGame game)
        {
            mGame = game;
            mDebugMenuOn = -1;

            mAudioExpand = new bool[AudioManager.mBankDef.Length];
            for (int i = 0; i < AudioManager.mBankDef.Length; i++)
            {
                mAudioExpand[i] = false;
            }

            // Counts the enum members so mAudioGlobalExpand has one slot per group that page 0
            // iterates.
            int l = Enum.GetValues(typeof(AudioManager.GlobalGroupNames)).Length;
            mAudioGlobalExpand = new bool[l];
            for (int n = 0; n < l; n++)
            {
                mAudioGlobalExpand[n] = false;
            }

            // Two slots match the two ducker arrays the page-3 loop switches between.
            mAudioDuckerExpand = new bool[2];

            LoadDebugAssets();
        }

        /// <summary>
        /// Restores the mDebugToggle flags written by SaveDebugAssets. The file is a sequence of
        /// records, each an Int32 tag (0 for a global, 1 for a sound) followed by a BinaryWriter
        /// length-prefixed name; names are matched against enum ToString output, so a record whose
        /// enum name no longer exists sets nothing.
        /// </summary>
        public void LoadDebugAssets()
        {
            FileStream s = null;

            try
            {
                // The path is relative to the working directory; a missing file throws here and
                // lands in the empty catch, leaving every toggle as it was.
                s = new FileStream("../audiodebug.dat", FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(s);

                // There is no record count: the loop ends when ReadInt32 runs past the end of the
                // stream and throws EndOfStreamException, which the empty catch swallows. The same
                // catch absorbs any other read error, keeping the records applied before it.
                while (true)
                {
                    int type = r.ReadInt32();
                    switch (type)
                    {
                        case 0: //global
                            {
                                string name = r.ReadString();

                                for (int i = 0; i < AudioManager.mGlobalDef.Length; i++)
                                {
                                    // Every global whose enum name matches is flagged, not only
                                    // the first.
                                    if (AudioManager.mGlobalDef[i].mGlobalEnum.ToString() == name)
                                    {
                                        AudioManager.mGlobalDef[i].mDebugToggle = true;
                                    }
                                }
                            }
                            break;
                        case 1: //sound
                            {
                                string name = r.ReadString();

                                for (int i = 0; i < AudioManager.mSoundDef.Length; i++)
                                {
                                    AudioManager.SoundDefinitions sound = AudioManager.mSoundDef[i];

                                    // Same rule for sounds: each entry whose enum name matches
                                    // gets the flag.
                                    if (name == sound.mSoundEnum.ToString())
                                    {
                                        // SoundDefinitions is a class, so this sets the flag on
                                        // the entry in mSoundDef[i] itself.
                                        sound.mDebugToggle = true;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch
            {

            }

            // The while loop can only be left through an exception, so closing happens after the
            // catch; s is still null only when opening the file failed.
            if (s != null)
            {
                s.Close();
            }
        }


        /// <summary>
        /// Rewrites the whole file from the current flags (FileMode.Create truncates it), globals
        /// first and sounds second, in the record format LoadDebugAssets reads. Page 0 calls it
        /// right after each toggle on a global or sound row, so the file follows those changes as
        /// they are made.
        /// </summary>
        public void SaveDebugAssets()
        {
            FileStream s = new FileStream("../audiodebug.dat", FileMode.Create);
            BinaryWriter w = new BinaryWriter(s);

            //let's save off the XACT variables
            for (int i = 0; i < AudioManager.mGlobalDef.Length; i++)
            {
                if (AudioManager.mGlobalDef[i].mDebugToggle)
                {
                    // Tag 0 marks a global record; the name follows with BinaryWriter's length
                    // prefix.
                    w.Write(0);
                    w.Write(AudioManager.mGlobalDef[i].mGlobalEnum.ToString());
                }
            }

            //let's save off the specific sounds
            for (int i = 0; i < AudioManager.mSoundDef.Length; i++)
            {
                AudioManager.SoundDefinitions sound = AudioManager.mSoundDef[i];

                if (sound.mDebugToggle)
                {
                    // Tag 1 marks a sound record.
                    w.Write(1);
                    w.Write(sound.mSoundEnum.ToString());
                }
            }
            // Closing the FileStream writes out its buffer; the BinaryWriter is not closed
            // separately.
            s.Close();
        }

        /// <summary>
        /// Opens page menuID on row 0 when the menu is closed; if any page is open the key closes
        /// it instead, so moving from one page to another takes two presses. The press goes through
        /// KeyCheck, so holding the key does not toggle the menu on every Update. mDebugMenuSubItem
        /// is left as it was.
        /// </summary>
        public void CheckMenuKey(bool pressed, int menuID)
        {
            if (KeyCheck(pressed))
            {
                if (mDebugMenuOn == -1)
                {
                    mDebugMenuOn = menuID;
                    mDebugMenuItem = 0;
                }
                else
                {
                    mDebugMenuOn = -1;
                }
            }
        }

        /// <summary>
        /// Update-level press gate shared by all callers. A held val marks mKeyDownCheck; it
        /// returns true only while mKeyDown is clear and then sets it, so at most one KeyCheck call
        /// returns true per Update, and the next can succeed only after an Update in which no
        /// KeyCheck saw a held input. Example on page 1: Enter and Right going down together give
        /// enter true and right false, because enter is checked first.
        /// </summary>
        public bool KeyCheck(bool val)
        {
            if (val)
            {
                mKeyDownCheck = true;
            }

            if (!mKeyDown && val)
            {
                mKeyDown = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes the next open state of the collapsible header about to be appended; that
        /// header's row index is mStringList.Count at call time, so the call must come right before
        /// the header is added. Enter flips the state, Right only opens and Left only closes; with
        /// no matching key or another row highlighted it returns cValue. Example: a closed header
        /// at row 5 with mDebugMenuItem 5 and Right pressed returns true.
        /// </summary>
        bool ProcessExpand(bool enter, bool right, bool left, bool cValue)
        {
            if (enter)
            {
                if (mDebugMenuItem == mStringList.Count)
                {
                    return !cValue;                    
                }
            }

            if (right)
            {
                if (mDebugMenuItem == mStringList.Count)
                {
                    if (!cValue)
                    {
                        return !cValue;
                    }
                }
            }

            if (left)
            {
                if (mDebugMenuItem == mStringList.Count)
                {
                    if (cValue)
                    {
                        return !cValue;
                    }
                }
            }

            return cValue;
        }

        /// <summary>
        /// Appends one tunable float row whose single column shows the value from before this
        /// call's change. While the row is highlighted, toggle flips mGlobalAudioToggle[idx], and
        /// with column 0 selected end and home step by 1% of maxVal and pagedown and pageup by 10%,
        /// clamped to minVal..maxVal. The step follows maxVal, not the range: with minVal -10 and
        /// maxVal 10 one end press moves 0.1. Example: var 500, maxVal 1000, pageup gives 600 and a
        /// later home 610.
        /// </summary>
        void ProcessGlobalVar(String name, ref float var, float minVal, float maxVal,
            bool end, bool home, bool pagedown, bool pageup, bool toggle, int idx)
        {
            mStringList.Add("     " + name);

            List<string> st = new List<string>();
            st.Add(var.ToString());

            // Checked after the Add, so Count - 1 is this row's own index.
            if (mDebugMenuItem == mStringList.Count - 1)
            {
                if (toggle)
                {
                    mGlobalAudioToggle[idx] = !mGlobalAudioToggle[idx];
                }

                if (mDebugMenuSubItem == 0)
                {
                    if (end)
                    {
                        var = Math.Max(minVal, var - maxVal * 0.01f);
                    }
                }

                if (mDebugMenuSubItem == 0)
                {
                    if (home)
                    {
                        var = Math.Min(maxVal, var + maxVal * 0.01f);
                    }
                }

                if (mDebugMenuSubItem == 0)
                {
                    if (pagedown)
                    {
                        var = Math.Max(minVal, var - maxVal * 0.1f);
                    }
                }

                if (mDebugMenuSubItem == 0)
                {
                    if (pageup)
                    {
                        var = Math.Min(maxVal, var + maxVal * 0.1f);
                    }
                }
            }

            mSubStringList.Add(st);
            // The row's flag is the shared slot idx, not something stored with the variable.
            mToggleList.Add(mGlobalAudioToggle[idx]);
        }

        /// <summary>
        /// Adjusts value in place without adding a row, clamped to 0..maxValue: end and home step
        /// by 1% of maxValue, pagedown and pageup by 10%, applied in that order when several are
        /// set. Example with maxValue 1000 and value 5: end gives max(0, -5) = 0.
        /// </summary>
        void ProcessVar(bool end, bool home, bool pagedown, bool pageup, ref float value, float maxValue)
        {
            if (end)
            {
                value = Math.Max(0, value - maxValue * 0.01f);
            }

            if (home)
            {
                value = Math.Min(maxValue, value + maxValue * 0.01f);
            }

            if (pagedown)
            {
                value = Math.Max(0, value - maxValue * 0.1f);
            }

            if (pageup)
            {
                value = Math.Min(maxValue, value + maxValue * 0.1f);
            }
        }

        /// <summary>
        /// Fixed-step variant without a toggle: appends the row and, while it is highlighted, end
        /// subtracts valJump (floor 0) and home adds it (ceiling maxValue); its flag is always
        /// false. Example: 980 with valJump 50 and maxValue 1000 becomes min(1000, 1030) = 1000.
        /// </summary>
        void ProcessGlobalVar(String name, ref float var, bool end, bool home, float maxValue, float valJump)
        {
            mStringList.Add("     " + name);
            List<string> st = new List<string>();
            st.Add(var.ToString());

            if (mDebugMenuItem == mStringList.Count - 1)
            {
                if (end)
                {
                    var = Math.Max(0, var - valJump);
                }

                if (home)
                {
                    var = Math.Min(maxValue, var + valJump);
                }
            }

            mSubStringList.Add(st);
            mToggleList.Add(false);
        }

        /// <summary>
        /// Writes keyName to the console when key is held, once per call.
        /// </summary>
        public void KeyOutput(bool key, string keyName)
        {
            if (key)
            {
                Console.WriteLine(keyName);
            }
        }

        /// <summary>
        /// Per-key rising-edge filter: returns true only on the first call where pressed is true
        /// after a call where it was false, using pressHelper as that key's memory. A key held for
        /// three Updates yields true, false, false; releasing clears pressHelper so the next press
        /// counts again.
        /// </summary>
        public bool KeyTestCheck(bool pressed, ref bool pressHelper)
        {
            if (pressed)
            {

                if (!pressHelper)
                {
                    pressHelper = true;
                    return true;
                }
            }
            else
            {
                pressHelper = false;
            }

            return false;
        }

        /// <summary>
        /// One memory flag per key for KeyTestCheck; each must serve a single key, or the edges of
        /// two keys would mix.
        /// </summary>
        private bool mHelperEnterPressed = false;
        private bool mHelperTogglePressed = false;
        private bool mHelperRightPressed = false;
        private bool mHelperLeftPressed = false;
        private bool mHelperUpPressed = false;
        private bool mHelperDownPressed = false;
        private bool mHelperInsertPressed = false;
        private bool mHelperDeletePressed = false;
        private bool mHelperHomePressed = false;
        private bool mHelperEndPressed = false;

        /// <summary>
        /// Vertical offset added to every drawn row; Draw changes it by 8 per call to bring the
        /// highlighted row back into the 300 to 400 band, and only adds to it while it is below 0.
        /// </summary>
        float mScroll = 0;

        /// <summary>
        /// Reads the keys, turns them into rising edges, then builds whichever page is open,
        /// applying input to the highlighted row as each row is appended. The menu keys go through
        /// KeyCheck first, so opening or closing a menu takes that Update's single KeyCheck press.
        /// The last block re-arms KeyCheck only when no KeyCheck call saw a held input.
        /// </summary>
        public void Update(float time)
        {
            // Cleared before any KeyCheck call so it records only this Update's held inputs.
            mKeyDownCheck = false;

            // Page 0 also opens from the Back button of the second controller.
            CheckMenuKey(Keyboard.GetState().IsKeyDown(Keys.F1) || GamePad.GetState(PlayerIndex.Two).Buttons.Back == ButtonState.Pressed, 0);
            CheckMenuKey(Keyboard.GetState().IsKeyDown(Keys.F2), 1);
            CheckMenuKey(Keyboard.GetState().IsKeyDown(Keys.F3), 2);
            CheckMenuKey(Keyboard.GetState().IsKeyDown(Keys.F4), 3);
            CheckMenuKey(Keyboard.GetState().IsKeyDown(Keys.F5), 4);

            // Raw held states; numpad 8, 2, 7 and 1 mirror Insert, Delete, Home and End.
            bool enterPressed = Keyboard.GetState().IsKeyDown(Keys.Enter);
            bool togglePressed = Keyboard.GetState().IsKeyDown(Keys.RightShift);
            bool rightPressed = Keyboard.GetState().IsKeyDown(Keys.Right);
            bool leftPressed = Keyboard.GetState().IsKeyDown(Keys.Left);
            bool upPressed = Keyboard.GetState().IsKeyDown(Keys.Up);
            bool downPressed = Keyboard.GetState().IsKeyDown(Keys.Down);
            bool insertPressed = Keyboard.GetState().IsKeyDown(Keys.Insert) || Keyboard.GetState().IsKeyDown(Keys.NumPad8);
            bool deletePressed = Keyboard.GetState().IsKeyDown(Keys.Delete) || Keyboard.GetState().IsKeyDown(Keys.NumPad2);
            bool homePressed = Keyboard.GetState().IsKeyDown(Keys.Home) || Keyboard.GetState().IsKeyDown(Keys.NumPad7);
            bool endPressed = Keyboard.GetState().IsKeyDown(Keys.End) || Keyboard.GetState().IsKeyDown(Keys.NumPad1);

            // From here each flag is true only on the Update its key went down. Pages 1 to 4 also
            // pass most of them through KeyCheck, which further limits those pages to one accepted
            // press per Update.
            enterPressed = KeyTestCheck(enterPressed, ref mHelperEnterPressed);
            togglePressed = KeyTestCheck(togglePressed, ref mHelperTogglePressed);
            rightPressed = KeyTestCheck(rightPressed, ref mHelperRightPressed);
            leftPressed = KeyTestCheck(leftPressed, ref mHelperLeftPressed);
            upPressed = KeyTestCheck(upPressed, ref mHelperUpPressed);
            downPressed = KeyTestCheck(downPressed, ref mHelperDownPressed);
            insertPressed = KeyTestCheck(insertPressed, ref mHelperInsertPressed);
            deletePressed = KeyTestCheck(deletePressed, ref mHelperDeletePressed);
            homePressed = KeyTestCheck(homePressed, ref mHelperHomePressed);
            endPressed = KeyTestCheck(endPressed, ref mHelperEndPressed);

            // Page 0 is also built while the menu is closed if audio debug prints are on; then
            // disable is true, every section is built expanded, and Draw shows only flagged rows,
            // giving an overlay of the flagged globals, sounds and instances.
            if (mDebugMenuOn == 0 || mGame.mAudioManager.mAudioDebugPrints)
            {
                bool disable = mDebugMenuOn == -1 && mGame.mAudioManager.mAudioDebugPrints;

                bool enter = false;
                bool right = false;
                bool toggle = false;
                bool left = false;
                bool insert = false;
                bool delete = false;
                bool home = false;
                bool end = false;

                // Input reaches page 0 only while it is open, so nothing can be changed or
                // navigated in the closed-menu overlay.
                if (mDebugMenuOn == 0)
                {
                    enter = enterPressed;
                    right = rightPressed;
                    toggle = togglePressed;
                    left = leftPressed;
                    insert = insertPressed;
                    delete = deletePressed;
                    home = homePressed;
                    end = endPressed;
                }
              
                // Fresh lists each Update; each row below adds one entry to all three so they stay
                // index-aligned for Draw. A check against mStringList.Count before an Add, or
                // Count - 1 after it, both mean that the row being built is highlighted.
                mStringList = new List<string>();
                mSubStringList = new List<List<string>>();
                mToggleList = new List<bool>();

                // Both are cleared each Update and set again below only while a playing instance
                // row or a single-shot sound row is highlighted, so they follow the selection.
                mGame.mAudioManager.SetDebugPosition(Vector3.Zero);
                mGame.mAudioManager.SetSingleShotEntry(null);

                // Checked before any row is added, so Count is 0, the Enable All row's index.
                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        //enable all the sounds
                        foreach (AudioManager.SoundDefinitions s in AudioManager.mSoundDef)
                        {                            
                            // ToggleEnableState is called only on disabled sounds, so each ends up
                            // enabled.
                            if (s.mDisabled)
                            {
                                mGame.mAudioManager.ToggleEnableState(s);
                            }
                        }
                    }
                }

                mStringList.Add("Enable All");
                mSubStringList.Add(null);
                mToggleList.Add(false);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        //disable all the sounds
                        foreach (AudioManager.SoundDefinitions s in AudioManager.mSoundDef)
                        {
                            // Mirror of Enable All: only enabled sounds are toggled, so each ends
                            // up disabled.
                            if (!s.mDisabled)
                            {
                                mGame.mAudioManager.ToggleEnableState(s);
                            }
                        }
                    }
                }

                mStringList.Add("Disable All");
                mSubStringList.Add(null);
                mToggleList.Add(false);

                if (mDebugMenuItem == mStringList.Count)
                {
                    if (enter)
                    {
                        mGame.mAudioManager.mDebugSFXTriggeredDisplay = !mGame.mAudioManager.mDebugSFXTriggeredDisplay;
                    }
                }

                mStringList.Add("Sound Debug Prints: " + mGame.mAudioManager.mDebugSFXTriggeredDisplay);
                mSubStringList.Add(null);
                mToggleList.Add(false);

                // Left and Right step the distance by 10 (1% of 1000) within 0..1000; the row has
                // no columns, so they do not move the column cursor here.
                if (mDebugMenuItem == mStringList.Count)
                {
                    ProcessVar(left, right, false, false, ref mGame.mAudioManager.mDebugSFXDisplayMinDist, 1000);
                }

                mStringList.Add("Sound Max Distance Prints: " + mGame.mAudioManager.mDebugSFXDisplayMinDist);
                mSubStringList.Add(null);
                mToggleList.Add(false);

                if (mDebugMenuItem == mStringList.Count)
                {
                    if (enter)
                    {
                        mGame.mAudioManager.mDebugMusicIntensityChangeDisplay = !mGame.mAudioManager.mDebugMusicIntensityChangeDisplay;
                    }
                }

                mStringList.Add("Music Intensity Change Debug Prints: " + mGame.mAudioManager.mDebugMusicIntensityChangeDisplay);
                mSubStringList.Add(null);
                mToggleList.Add(false);

                // The section header is the next row appended, whichever of "[-]" or "[+]" is
                // chosen.
                mAudioGlobalExpanded = ProcessExpand(enter, right, left, mAudioGlobalExpanded);

                // disable forces the section open in the overlay without changing
                // mAudioGlobalExpanded.
                if (mAudioGlobalExpanded || disable)
                {
                    mStringList.Add("[-] Global XACT Vars");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);

                    int l = 0;
                    foreach (AudioManager.GlobalGroupNames group in Enum.GetValues(typeof(AudioManager.GlobalGroupNames)))
                    {

                        // Uses the counter l, not the enum value, as the slot, matching the order
                        // Initialize counted.
                        mAudioGlobalExpand[l] = ProcessExpand(enter, right, left, mAudioGlobalExpand[l]);

                        if (mAudioGlobalExpand[l] || disable)
                        {
                            mStringList.Add("    [-] " + group.ToString());
                            mSubStringList.Add(null);
                            mToggleList.Add(false);

                            for (int i = 0; i < AudioManager.mGlobalDef.Length; i++)
                            {
                                // Lists each global of this group; a global whose enum matches no
                                // group never appears.
                                if (AudioManager.mGlobalDef[i].mGlobalEnum == group)
                                {
                                    mStringList.Add("        " + AudioManager.mGlobalDef[i].mGlobalName);

                                    List<string> st = new List<string>();

                                    if (mDebugMenuItem == mStringList.Count - 1)
                                    {
                                        if (mDebugMenuSubItem == 0)
                                        {
                                            // Enter on column 0 swaps between game and debug
                                            // control; copying the game value into mDebugValue
                                            // first makes the switch to debug start from the
                                            // current value. SetGlobalControl then applies the new
                                            // state.
                                            if (enter)
                                            {
                                                AudioManager.mGlobalDef[i].mGameControl = !AudioManager.mGlobalDef[i].mGameControl;
                                                AudioManager.mGlobalDef[i].mDebugValue = AudioManager.mGlobalDef[i].mGameValue;
                                                mGame.mAudioManager.SetGlobalControl(AudioManager.mGlobalDef[i]);
                                            }
                                        }

                                        // Toggle flips the global's persistent flag and saves the
                                        // file at once.
                                        if (toggle)
                                        {
                                            AudioManager.mGlobalDef[i].mDebugToggle = !AudioManager.mGlobalDef[i].mDebugToggle;
                                            SaveDebugAssets();
                                        }
                                    }

                                    // Columns are the owner label and the value that owner
                                    // supplies; column 1 is editable only under debug control.
                                    if (AudioManager.mGlobalDef[i].mGameControl)
                                    {
                                        st.Add("GAME");
                                        st.Add(AudioManager.mGlobalDef[i].mGameValue.ToString());
                                    }
                                    else
                                    {
                                        st.Add("DBUG");
                                        st.Add(AudioManager.mGlobalDef[i].mDebugValue.ToString());

                                        // With column 1 selected, End and Home step mDebugValue by
                                        // 1% of mMaxValue and Delete and Insert by 10%, clamped to
                                        // 0..mMaxValue, each change pushed through
                                        // SetGlobalControl. Example: mMaxValue 100 and value 95,
                                        // Insert gives 100, not 105.
                                        if (mDebugMenuItem == mStringList.Count - 1)
                                        {
                                            if (mDebugMenuSubItem == 1)
                                            {
                                                if (end)
                                                {
                                                    AudioManager.mGlobalDef[i].mDebugValue = Math.Max(0, AudioManager.mGlobalDef[i].mDebugValue - AudioManager.mGlobalDef[i].mMaxValue * 0.01f);
                                                    mGame.mAudioManager.SetGlobalControl(AudioManager.mGlobalDef[i]);
                                                }
                                            }

                                            if (mDebugMenuSubItem == 1)
                                            {
                                                if (home)
                                                {
                                                    AudioManager.mGlobalDef[i].mDebugValue = Math.Min(AudioManager.mGlobalDef[i].mMaxValue, AudioManager.mGlobalDef[i].mDebugValue + AudioManager.mGlobalDef[i].mMaxValue * 0.01f);
                                                    mGame.mAudioManager.SetGlobalControl(AudioManager.mGlobalDef[i]);
                                                }
                                            }

                                            if (mDebugMenuSubItem == 1)
                                            {
                                                if (delete)
                                                {
                                                    AudioManager.mGlobalDef[i].mDebugValue = Math.Max(0, AudioManager.mGlobalDef[i].mDebugValue - AudioManager.mGlobalDef[i].mMaxValue * 0.1f);
                                                    mGame.mAudioManager.SetGlobalControl(AudioManager.mGlobalDef[i]);
                                                }
                                            }

                                            if (mDebugMenuSubItem == 1)
                                            {
                                                if (insert)
                                                {
                                                    AudioManager.mGlobalDef[i].mDebugValue = Math.Min(AudioManager.mGlobalDef[i].mMaxValue, AudioManager.mGlobalDef[i].mDebugValue + AudioManager.mGlobalDef[i].mMaxValue * 0.1f);
                                                    mGame.mAudioManager.SetGlobalControl(AudioManager.mGlobalDef[i]);
                                                }
                                            }
                                        }
                                    }

                                    mSubStringList.Add(st);
                                    mToggleList.Add(AudioManager.mGlobalDef[i].mDebugToggle);
                                }
                            }
                        }
                        else
                        {
                            mStringList.Add("    [+] " + group.ToString());
                            mSubStringList.Add(null);
                            mToggleList.Add(false);
                        }

                        l++;
                    }
                }
                else
                {
                    mStringList.Add("[+] Global XACT Vars");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);
                }

                mAudioGlobalCodeExpanded = ProcessExpand(enter, right, left, mAudioGlobalCodeExpanded);

                if (mAudioGlobalCodeExpanded || disable)
                {
                    mStringList.Add("[-] Global Code Vars");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);

                    // Delete and Insert arrive as pagedown and pageup, so here they step by 10% of
                    // 1000, that is 100, while End and Home step by 10. The two rows use toggle
                    // slots 0 and 1.
                    ProcessGlobalVar("kOrientationAngleFadeMinDist", ref mGame.mAudioManager.kOrientationAngleFadeMinDist, 0, 1000, end, home, delete, insert, toggle, 0);
                    ProcessGlobalVar("kOrientationAngleFadeMaxDist", ref mGame.mAudioManager.kOrientationAngleFadeMaxDist, 0, 1000, end, home, delete, insert, toggle, 1);
                }
                else
                {
                    mStringList.Add("[+] Global Code Vars");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);
                }

                mMusicIntensitiesExpanded = ProcessExpand(enter, right, left, mMusicIntensitiesExpanded);

                if (mMusicIntensitiesExpanded || disable)
                {
                    mStringList.Add("[-] Music Intensity");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);
                    
                    // Preset overrides, one row each; -1 is listed as "In-Game Intensity".
                    int[] intensities = new int[]{ -1, 0, 15, 30, 50, 60, 70, 90, 100  };

                    for (int i = 0; i < intensities.Length; i++)
                    {
                        // Enter on a preset row stores its value in mMusicIntensityOverride.
                        if (enter)
                        {
                            if (mDebugMenuItem == mStringList.Count)
                            {
                                mGame.mMusicIntensityOverride = intensities[i];
                            }
                        }

                        if (intensities[i] == -1)
                        {
                            mStringList.Add("    In-Game Intensity");
                        }
                        else
                        {
                            mStringList.Add("    Intensity Override " + intensities[i]);
                        }

                        mSubStringList.Add(null);

                        // The flag marks the preset equal to the current override, so page 0 tints
                        // the active one.
                        if (mGame.mMusicIntensityOverride == intensities[i])
                        {
                            mToggleList.Add(true);
                        }
                        else
                        {
                            mToggleList.Add(false);
                        }
                    }
                }
                else
                {
                    mStringList.Add("[+] Music Intensity");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);
                }

                // Listed outside the Music Intensity section, so it is reachable whether or not
                // that section is open.
                mStringList.Add("    Music Key: " + mGame.mAudioManager.mMusicKey);
                mSubStringList.Add(null);
                mToggleList.Add(false);

                if (enter)
                {
                    // Compared after the Add, so Count - 1 is this row. Enter cycles the key
                    // through 1..12 and sends it to the "Music Key" global. Example: 12 becomes 13
                    // and is reset to 1.
                    if (mDebugMenuItem == mStringList.Count - 1)
                    {
                        mGame.mAudioManager.mMusicKey = mGame.mAudioManager.mMusicKey + 1;
                        if (mGame.mAudioManager.mMusicKey > 12)
                        {
                            mGame.mAudioManager.mMusicKey = 1;
                        }
                        mGame.mAudioManager.SetGlobal("Music Key", mGame.mAudioManager.mMusicKey);
                    }
                }



                // One collapsible section per sound bank, listing the sounds whose bank enum
                // matches.
                for (int b = 0; b < AudioManager.mBankDef.Length; b++)
                {
                    mAudioExpand[b] = ProcessExpand(enter, right, left, mAudioExpand[b]);

                    if (mAudioExpand[b] || disable)
                    {
                        mStringList.Add("[-] " + AudioManager.mBankDef[b].mBankFileName);
                        mSubStringList.Add(null);
                        mToggleList.Add(false);

                        //grab all the sounds in the bank
                        for (int j = 0; j < AudioManager.mSoundDef.Length; j++)
                        {
                            AudioManager.SoundDefinitions sound = AudioManager.mSoundDef[j];

                            if (sound.mBank.mBankEnum == AudioManager.mBankDef[b].mBankEnum)
                            {
                                // A highlighted single-shot sound is handed to SetSingleShotEntry;
                                // the check runs before its row is added, so Count is that row's
                                // index.
                                if (sound.mPlayType == AudioManager.SoundPlayType.SingleShot)
                                {
                                    if (mDebugMenuItem == mStringList.Count)
                                    {
                                        mGame.mAudioManager.SetSingleShotEntry(sound);
                                    }
                                }

                                mStringList.Add("    " + sound.mSoundName);

                                List<string> st = new List<string>();

                                // Column 0 shows En or Ds for enabled or disabled; column 1 shows
                                // Stp while an audition cue exists, otherwise Aud.
                                if (sound.mDisabled)
                                {
                                    st.Add("Ds");
                                }
                                else
                                {
                                    st.Add("En");
                                }

                                if (sound.mAuditionCue != null)
                                {
                                    st.Add("Stp");
                                }
                                else
                                {
                                    st.Add("Aud");
                                }

                                if (mDebugMenuItem == mStringList.Count - 1)
                                {
                                    // Enter on column 0 toggles enabled; on column 1 it auditions
                                    // the sound at distance 0.
                                    if (enter)
                                    {
                                        if (mDebugMenuSubItem == 0)
                                        {
                                            mGame.mAudioManager.ToggleEnableState(sound);
                                        }

                                        if (mDebugMenuSubItem == 1)
                                        {
                                            mGame.mAudioManager.Audition(sound, 0);
                                        }
                                    }

                                    // Column 2 edits mDistanceScale within 0..1000: End and Home
                                    // by 10, Delete and Insert by 100. The DSC column is read
                                    // after the edit, so it shows the new value.
                                    if (mDebugMenuSubItem == 2)
                                    {
                                        ProcessVar(end, home, delete, insert, ref sound.mDistanceScale, 1000);
                                    }

                                    // Toggle flips the sound's persistent flag and saves at once.
                                    if (toggle)
                                    {
                                        sound.mDebugToggle = !sound.mDebugToggle;
                                        AudioManager.mSoundDef[j] = sound;
                                        SaveDebugAssets();
                                    }
                                }

                                st.Add("DSC: "+sound.mDistanceScale);

                                // The intensity column appears only when the last intensity is
                                // positive, so a sound row has three or four columns.
                                if(sound.mLastIntensity > 0)
                                {
                                    st.Add("INT: "+sound.mLastIntensity);
                                }

                                mSubStringList.Add(st);
                                mToggleList.Add(sound.mDebugToggle);

                                // Sounds that are not single-shot get one extra row per playing
                                // instance, under the sound's row.
                                if (sound.mPlayType != AudioManager.SoundPlayType.SingleShot)
                                {
                                    for (int i = 0; i < sound.mInstanceList.Count; i++)
                                    {
                                        AudioManager.SoundInstance inst = sound.mInstanceList[i];

                                        if (inst.mPlaying)
                                        {
                                            // Checked before the instance row is added, so this
                                            // fires while that instance is highlighted; its
                                            // position becomes the debug position. Toggle here
                                            // flips the owning sound's flag without saving.
                                            if (mDebugMenuItem == mStringList.Count)
                                            {
                                                mGame.mAudioManager.SetDebugPosition(inst.mPosition);

                                                if (toggle)
                                                {
                                                    sound.mDebugToggle = !sound.mDebugToggle;
                                                    sound.mInstanceList[i] = inst;
                                                }
                                            }

                                            // In the overlay the section headers are hidden, and
                                            // this label names the sound instead of the indented
                                            // "Instance".
                                            if (disable)
                                            {
                                                mStringList.Add(sound.mSoundName + " Inst ");
                                            }
                                            else
                                            {
                                                mStringList.Add("        Instance");
                                            }

                                            st = new List<string>();

                                            // The Pause/Resume column exists only while the menu
                                            // is open, so only then is column 0 the pause control.
                                            if (!disable)
                                            {
                                                if (inst.mPaused)
                                                {
                                                    st.Add("Resume");
                                                }
                                                else
                                                {
                                                    st.Add("Pause");
                                                }
                                            }

                                            // Distance and field of view are truncated to int for
                                            // display; local variables follow as name/value pairs
                                            // read by the same index from both lists.
                                            st.Add("Dist: " + (int)inst.mDistanceSet);
                                            st.Add("FOV: " + (int)inst.mFOVSet);

                                            if (inst.mLocalVarNames != null)
                                            {
                                                for (int l = 0; l < inst.mLocalVarNames.Count; l++)
                                                {
                                                    st.Add(inst.mLocalVarNames[l] + " " + inst.mLocalVarValues[l]);
                                                }
                                            }

                                            mSubStringList.Add(st);
                                            // Instance rows reuse the sound's flag, so they show
                                            // in the overlay together with their sound.
                                            mToggleList.Add(sound.mDebugToggle);

                                            // Enter on column 0 toggles pause on this instance.
                                            if (mDebugMenuItem == mStringList.Count - 1)
                                            {
                                                if (enter)
                                                {
                                                    if (mDebugMenuSubItem == 0)
                                                    {
                                                        mGame.mAudioManager.TogglePause(inst);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        mStringList.Add("[+] " + AudioManager.mBankDef[b].mBankFileName);
                        mSubStringList.Add(null);
                        mToggleList.Add(false);
                    }
                }

                // Collapsing a section can shrink the list below the old selection; this pulls the
                // selection back to the last row.
                if (mDebugMenuOn == 0)
                {
                    mDebugMenuItem = Math.Min(mDebugMenuItem, mStringList.Count - 1);
                }

                // Left and Right move the column cursor within the highlighted row's columns,
                // stopping at 0 and at the last column.
                if (left)
                {
                    if (mSubStringList[mDebugMenuItem] != null)
                    {
                        if (mDebugMenuSubItem > 0)
                        {
                            mDebugMenuSubItem--;
                        }
                    }
                }

                if (right)
                {
                    if (mSubStringList[mDebugMenuItem] != null)
                    {
                        if (mDebugMenuSubItem < mSubStringList[mDebugMenuItem].Count - 1)
                        {
                            mDebugMenuSubItem++;
                        }
                    }
                }

                // Up and Down go through KeyCheck, so they are accepted only when no other
                // KeyCheck press was taken this Update; moving the row resets the column to 0.
                if (mDebugMenuOn == 0 && KeyCheck(upPressed))
                {
                    if (mDebugMenuItem > 0)
                    {
                        mDebugMenuItem--;
                        mDebugMenuSubItem = 0;
                    }
                }

                if (mDebugMenuOn == 0 && KeyCheck(downPressed))
                {
                    if (mDebugMenuItem < mStringList.Count - 1)
                    {
                        mDebugMenuItem++;
                        mDebugMenuSubItem = 0;
                    }
                }

                // Insert and Delete jump 10 rows, clamped to the first and last row.
                if (mDebugMenuOn == 0 && KeyCheck(insertPressed))
                {
                    mDebugMenuItem = Math.Max(0, mDebugMenuItem - 10);
                    mDebugMenuSubItem = 0;
                }

                if (mDebugMenuOn == 0 && KeyCheck(deletePressed))
                {
                    mDebugMenuItem = Math.Min(mStringList.Count - 1, mDebugMenuItem + 10);
                    mDebugMenuSubItem = 0;
                }
            }


            // Graphics page: enter, right and left pass through KeyCheck in that order, so at most
            // one of them is true per Update.
            if (mDebugMenuOn == 1)
            {
                bool enter = KeyCheck(enterPressed);
                bool right = KeyCheck(rightPressed);
                bool left = KeyCheck(leftPressed);
                
                mStringList = new List<string>();
                mSubStringList = new List<List<string>>();

                // Same pattern as page 0: each check before an Add compares with the index the
                // next row will take.
                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        mGame.mRenderLite = !mGame.mRenderLite;
                    }
                }

                // The label names the action Enter will take, not the current state.
                if (!mGame.mRenderLite)
                {
                    mStringList.Add("Enable Render Lite Mode");
                }
                else
                {
                    mStringList.Add("Disable Render Lite Mode");
                }
                mSubStringList.Add(null);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        mGame.mRenderSafeZone = !mGame.mRenderSafeZone;
                    }
                }

                if (!mGame.mRenderSafeZone)
                {
                    mStringList.Add("Enable Safe Zone Draw");
                }
                else
                {
                    mStringList.Add("Disable Safe Zone Draw");
                }
                mSubStringList.Add(null);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        mGame.mRender.mDebugForceAllHeadingFont = !mGame.mRender.mDebugForceAllHeadingFont;
                    }
                }

                if (!mGame.mRender.mDebugForceAllHeadingFont)
                {
                    mStringList.Add("Force Spaceman Font on All");
                }
                else
                {
                    mStringList.Add("Normal Font Draw");
                }
                mSubStringList.Add(null);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        mGame.mDisableHUDDebug = !mGame.mDisableHUDDebug;
                    }
                }

                if (!mGame.mDisableHUDDebug)
                {
                    mStringList.Add("Disable HUD for Captures");
                }
                else
                {
                    mStringList.Add("Enable HUD");
                }
                mSubStringList.Add(null);

                    // Right turns the depth texture view on and Left turns it off; Enter does
                    // nothing on this row.
                    if (right)
                    {
                        if (mDebugMenuItem == mStringList.Count)
                        {
                            mGame.mShadowMapDebugEnable = true;
                        }
                    }
                    else
                    {
                        if (left)
                        {
                            if (mDebugMenuItem == mStringList.Count)
                            {
                                mGame.mShadowMapDebugEnable = false;
                            }
                        }
                    }
                    mStringList.Add("Depth Texture");
                    mSubStringList.Add(null);

                    if (right)
                    {
                        if (mDebugMenuItem == mStringList.Count)
                        {
                            // The debug light is allowed only from the Game state, which it swaps
                            // for DbgPause. Left returns to Game and turns the debug light off.
                            if (mGame.mGameState == MainGame.GameState.Game)
                            {
                                mGame.mGameState = MainGame.GameState.DbgPause;
                                LightManager.EnableDebugLight(true);
                            }
                        }
                    }
                    else
                    {
                        if (left)
                        {
                            if (mDebugMenuItem == mStringList.Count)
                            {
                                mGame.mGameState = MainGame.GameState.Game;
                                LightManager.EnableDebugLight(false);
                            }
                        }
                    }
                    mStringList.Add("Debug Light");
                    mSubStringList.Add(null);

                    // Right enables the debug camera only from the Game state and leaves the state
                    // unchanged; Left forces the state back to Game and disables it.
                    if (right)
                    {
                        if (mDebugMenuItem == mStringList.Count)
                        {
                            if (mGame.mGameState == MainGame.GameState.Game)
                            {
                                CameraManager.EnableDebugCam(true);
                            }
                        }
                    }
                    else
                    {
                        if (left)
                        {
                            if (mDebugMenuItem == mStringList.Count)
                            {
                                mGame.mGameState = MainGame.GameState.Game;
                                CameraManager.EnableDebugCam(false);
                            }
                        }
                    }
                    mStringList.Add("Debug Camera");
                    mSubStringList.Add(null);

                    if (enter)
                    {
                        if (mDebugMenuItem == mStringList.Count)
                        {
                            // Only the flag changes here.
                            mGame.mFullScreenEnabled = !mGame.mFullScreenEnabled;
                        }
                    }
                    mStringList.Add("Full Screen");
                    mSubStringList.Add(null);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        // Flips the static flag declared with the fields.
                        mCharacterBlowUp = !mCharacterBlowUp;
                    }
                }
                mStringList.Add("Character Enlarge");
                mSubStringList.Add(null);


                // Enter toggles, Right opens and Left closes the Camera Tuning header appended
                // next.
                mCameraTuningExpanded = ProcessExpand(enter,right,left, mCameraTuningExpanded);

                if (mCameraTuningExpanded)
                {
                    mStringList.Add("[-] Camera Tuning");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);

                    // Only the Insert and Delete edges are used; home and end stay false. The
                    // calls below pass pageup and pagedown into the end and home parameters.
                    bool toggle = false;
                    bool end = false;
                    bool home = false;
                    bool pagedown = false;
                    bool pageup = false;
                    toggle = togglePressed;
                    end = false;
                    home = false;
                    pagedown = insertPressed;
                    pageup = deletePressed;



                    // Through that argument order, Delete or NumPad2 lowers the highlighted value
                    // by 1% of its maximum and Insert or NumPad8 raises it by 1%. Example:
                    // mCamFastAtUpScale with maximum 10 moves by 0.1, down to -10. All four rows
                    // share toggle slot 0.
                    ProcessGlobalVar("mCamFastAtUpScale", ref GameBoard.mCamFastAtUpScale, -10.0f, 10.0f, pageup, pagedown, home, end, toggle, 0);
                    ProcessGlobalVar("mCamFastFromPosScale", ref GameBoard.mCamFastFromPosScale, 0.0f, 10.0f, pageup, pagedown, home, end, toggle, 0);
                    ProcessGlobalVar("mCamFastFromScalePost", ref GameBoard.mCamFastFromScalePost, 0.0f, 10.0f, pageup, pagedown, home, end, toggle, 0);
                    ProcessGlobalVar("mCamFastFromUpScale", ref GameBoard.mCamFastFromUpScale, 0.0f, 10.0f, pageup, pagedown, home, end, toggle, 0);


                }
                else
                {
                    mStringList.Add("[+] Camera Tuning");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);
                }

                mBloomTuningExpanded = ProcessExpand(enter, right, left, mBloomTuningExpanded);

                if (mBloomTuningExpanded)
                {
                    mStringList.Add("[-] Bloom Tuning");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);

                    bool toggle = false;
                    bool end = false;
                    bool home = false;
                    bool pagedown = false;
                    bool pageup = false;
                    toggle = togglePressed;
                    end = false;
                    home = false;
                    pagedown = insertPressed;
                    pageup = deletePressed;


                    // Same mapping as the camera rows: Delete lowers and Insert raises by 1% of
                    // the maximum, 0.01 for BloomThreshold and 0.1 for BlurAmount.
                    ProcessGlobalVar("BloomThreshold", ref mGame.mRender.BloomThreshold, 0, 1, pageup, pagedown, home, end, toggle, 0);
                    ProcessGlobalVar("BlurAmount", ref mGame.mRender.BlurAmount, 0, 10, pageup, pagedown, home, end, toggle, 0);
                    ProcessGlobalVar("BloomIntensity", ref mGame.mRender.BloomIntensity, 0, 2, pageup, pagedown, home, end, toggle, 0);
                    ProcessGlobalVar("BaseIntensity", ref mGame.mRender.BaseIntensity, 0, 2, pageup, pagedown, home, end, toggle, 0);
                    ProcessGlobalVar("BloomSaturation", ref mGame.mRender.BloomSaturation, 0, 2, pageup, pagedown, home, end, toggle, 0);
                    ProcessGlobalVar("BaseSaturation", ref mGame.mRender.BaseSaturation, 0, 2, pageup, pagedown, home, end, toggle, 0);

                }
                else
                {
                    mStringList.Add("[+] Bloom Tuning");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);
                }


                // This page has no column movement or 10-row jumps; only Up and Down move the
                // selection.
                if (KeyCheck(upPressed))
                {
                    if (mDebugMenuItem > 0)
                    {
                        mDebugMenuItem--;
                        mDebugMenuSubItem = 0;
                    }
                }

                if (KeyCheck(downPressed))
                {
                    if (mDebugMenuItem < mStringList.Count - 1)
                    {
                        mDebugMenuItem++;
                        mDebugMenuSubItem = 0;
                    }
                }

            }
            

            // Gameplay page; each Enter check runs before its row is added, comparing with the
            // index that row will take.
            if (mDebugMenuOn == 2)
            {
                bool enter = KeyCheck(enterPressed);
                bool right = KeyCheck(rightPressed);
                bool left = KeyCheck(leftPressed);

                mStringList = new List<string>();
                mSubStringList = new List<List<string>>();
                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                         // Sets all three key flags on the first game board.
                         mGame.mGameBoards[0].mBlueKeyGet = true;
                         mGame.mGameBoards[0].mRedKeyGet = true;
                         mGame.mGameBoards[0].mGreenKeyGet = true;
                    }
                }
                mStringList.Add("Gimme All!");
                mSubStringList.Add(null);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        // Sets the hearts of this player slot to zero.
                        mGame.mPlayerHearts[0] = 0;
                    }
                }
                mStringList.Add("Kill Player 1");
                mSubStringList.Add(null);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                         mGame.mPlayerHearts[1] = 0;
                    }
                }
                mStringList.Add("Kill Player 2");
                mSubStringList.Add(null);


                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        // Cycles 0, 1, 2 and back to 0. Each label names what the next Enter
                        // selects: from 0 it reaches 1 ("Normal"), from 1 it reaches 2 ("Hard"),
                        // and from 2 it returns to 0 ("Easy").
                        mGame.mDifficultyLevel++;
                        if (mGame.mDifficultyLevel == 3)
                        {
                            mGame.mDifficultyLevel = 0;
                        }
                    }
                }
                if (mGame.mDifficultyLevel == 1)
                {
                    mStringList.Add("Set Difficulty to Hard");
                }
                else if (mGame.mDifficultyLevel == 2)
                {
                    mStringList.Add("Set Difficulty to Easy");
                }
                else
                {
                    mStringList.Add("Set Difficulty to Normal");
                }
                mSubStringList.Add(null);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        mGame.mDebugDisableTimer = !mGame.mDebugDisableTimer;
                    }
                }
                if (mGame.mDebugDisableTimer)
                {
                    mStringList.Add("Enable Game Timer");
                }
                else
                {
                    mStringList.Add("Disable Game Timer");
                }
                mSubStringList.Add(null);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        // Clears the first boss barrier entry and sets the first level's
                        // saved-critter count to 500 in the profile data.
                        mGame.mProfile.GetData().mBossBarrierDefeated[0] = 0;
                        mGame.mProfile.GetData().mLevelInfo[0].mNumCrittersSaved = 500;
                    }
                }
                mStringList.Add("Trigger Critter NIS Lv4");
                mSubStringList.Add(null);

                
                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        mGame.mProfile.CheatHack();
                    }
                }
                mStringList.Add("Profile Unlock All Levels");
                mSubStringList.Add(null);


                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        // The world select's current state is stored as its return state before it
                        // switches to CutScene.
                        mGame.mWorldSelect.mCutScene.StartCutScene(CutScene.CutSceneType.Intro, mGame);
                        mGame.mWorldSelect.mReturnState = mGame.mWorldSelect.mState;
                        mGame.mWorldSelect.mState = WorldSelect.State.CutScene;
                    }
                }
                mStringList.Add("Watch Intro Cutscene");
                mSubStringList.Add(null);



                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        mGame.mWorldSelect.mCutScene.StartCutScene(CutScene.CutSceneType.AfterBoss1Fight, mGame);
                        mGame.mWorldSelect.mReturnState = mGame.mWorldSelect.mState;
                        mGame.mWorldSelect.mState = WorldSelect.State.CutScene;
                    }
                }
                mStringList.Add("Watch Boss Cutscene1");
                mSubStringList.Add(null);

                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count)
                    {
                        // Opens the level highlighted in the world select. MainGame's Editor
                        // transition builds the board.
                        mGame.mLevelNo = mGame.mWorldSelect.mLevelNo;
                        mGame.mGameState = MainGame.GameState.Editor;
                        // The page closes so the arrows move only the editor's cursor.
                        mDebugMenuOn = -1;
                    }
                }
                mStringList.Add("Level Editor");
                mSubStringList.Add(null);


                if (KeyCheck(upPressed))
                {
                    if (mDebugMenuItem > 0)
                    {
                        mDebugMenuItem--;
                        mDebugMenuSubItem = 0;
                    }
                }

                if (KeyCheck(downPressed))
                {
                    if (mDebugMenuItem < mStringList.Count - 1)
                    {
                        mDebugMenuItem++;
                        mDebugMenuSubItem = 0;
                    }
                }
            }
            


            // Ducker page: left and right both adjust the value on a highlighted tuning row and
            // move the column cursor, while Enter toggles headers or cycles ducker settings.
            if (mDebugMenuOn == 3)
            {
                bool enter = KeyCheck(enterPressed);

                mStringList = new List<string>();
                mSubStringList = new List<List<string>>();
                bool left = false;
                bool right = false;
                // KeyCheck order is enter, left, right, so only one of the three is accepted per
                // Update.
                left = KeyCheck(leftPressed);
                right = KeyCheck(rightPressed);

                // AuditionDistance runs 0..1000 in steps of 50 and feeds the Aud column below.
                ProcessGlobalVar("AuditionDistance", ref mAuditionDistance, left, right, 1000, 50);
                ProcessGlobalVar("MediumGemTimeScalar", ref mGame.mAudioManager.mMediumGemTimeScalar, left, right, 3.0F, 0.05F);

                // Checked after the Add, so Enter on the MediumGemTimeScalar row plays big gem 0
                // to hear the current value.
                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count - 1)
                    {
                        mGame.mAudioManager.PlayBigGem(0,null);
                    }
                }

                ProcessGlobalVar("LargeGemTimeScalar", ref mGame.mAudioManager.mLargeGemTimeScalar, left, right, 3.0F, 0.05F);

                // Likewise Enter on the LargeGemTimeScalar row plays big gem 1.
                if (enter)
                {
                    if (mDebugMenuItem == mStringList.Count - 1)
                    {
                        mGame.mAudioManager.PlayBigGem(1,null);
                    }
                }

                ProcessGlobalVar("StereoToSurroundCircleRadius", ref mGame.mAudioManager.mStereoToSurroundCircleRadius, left, right, 4.0F, 0.025F);

                // Builds two collapsible lists from the same code: i 0 is the music duckers,
                // written to AudioGenerated, and i 1 the Boss1 duckers, written to
                // AudioGenerated-Boss1. The header is the next row appended after ProcessExpand.
                for (int i = 0; i < mAudioDuckerExpand.Length; i++)
                {
                    mAudioDuckerExpand[i] = ProcessExpand(enter, right, left, mAudioDuckerExpand[i]);

                    String expandName = "Music";
                    String fileName = "AudioGenerated";
                    String arrayName = "mMusicDuckers";
                    // duckers refers to the static array itself, so edits below change
                    // AudioManager's entries in place.
                    AudioManager.GenericDuckers[] duckers = AudioManager.mMusicDuckers;

                    if (i == 1)
                    {
                        expandName = "Boss1";
                        fileName = "AudioGenerated-Boss1";
                        arrayName = "mBoss1Duckers";
                        duckers = AudioManager.mBoss1Duckers;
                    }

                    if (mAudioDuckerExpand[i])
                    {
                        bool change = false;

                        mStringList.Add("    [-] "+expandName);
                        mSubStringList.Add(null);

                        for (int j = 0; j < duckers.Length; j++)
                        {
                            List<string> st = new List<string>();

                            if (enter)
                            {
                                if (mDebugMenuItem == mStringList.Count)
                                {
                                    // Column 0 cycles the ducker type, wrapping from Long to None;
                                    // column 1 cycles the distance type, wrapping from Max1000 to
                                    // Max0; column 2 auditions every sound definition with this
                                    // enum at mAuditionDistance. Only the first two mark a change.
                                    // ++ steps the underlying integer, so these cycles assume
                                    // consecutive enum values between the wrap points.
                                    switch (mDebugMenuSubItem)
                                    {
                                        case 0:
                                            if (duckers[j].mDuckerType != AudioManager.DuckerType.Long)
                                            {
                                                duckers[j].mDuckerType++;
                                            }
                                            else
                                            {
                                                duckers[j].mDuckerType = AudioManager.DuckerType.None;
                                            }
                                            change = true;
                                            break;
                                        case 1:
                                            if (duckers[j].mDistanceType == AudioManager.DuckerDistanceType.Max1000)
                                            {
                                                duckers[j].mDistanceType = AudioManager.DuckerDistanceType.Max0;
                                            }
                                            else
                                            {
                                                duckers[j].mDistanceType++;
                                            }
                                            change = true;
                                            break;
                                        case 2:
                                            for (int k = 0; k < AudioManager.mSoundDef.Length; k++)
                                            {
                                                AudioManager.SoundDefinitions sound = AudioManager.mSoundDef[k];
                                                if (sound.mSoundEnum == duckers[j].mSoundEnum)
                                                {
                                                    mGame.mAudioManager.Audition(sound, mAuditionDistance);
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                            mStringList.Add("        " + duckers[j].mSoundEnum);
                            st.Add(duckers[j].mDuckerType.ToString());
                            st.Add(duckers[j].mDistanceType.ToString());
                            st.Add("Aud");
                            mSubStringList.Add(st);
                        }

                        // On a change the ducker references are refreshed and the whole array is
                        // written out as a C# source file declaring a partial AudioManager with a
                        // static array named arrayName, at a path relative to the working
                        // directory.
                        if (change)
                        {
                            mGame.mAudioManager.UpdateDuckerReferences();

                            StreamWriter sw = new StreamWriter("../../../../WindowsGame1/"+fileName+".cs");
                            sw.WriteLine("using System;");
                            sw.WriteLine("using System.Collections.Generic;");
                            sw.WriteLine("using System.Linq;");
                            sw.WriteLine("using System.Text;");
                            sw.WriteLine("");
                            sw.WriteLine("namespace WindowsGame1");
                            sw.WriteLine("{");
                            sw.WriteLine("    public partial class AudioManager");
                            sw.WriteLine("    {");
                            sw.WriteLine("        public static GenericDuckers[] "+ arrayName +" = new GenericDuckers[]{");

                            List<String> mEnums = new List<string>();
                            List<String> mLines = new List<string>();

                            // Walks the SoundName values 0 through 165 by integer; each value kept
                            // yields exactly one line.
                            for (int i2 = 0; i2 < 166; i2++)
                            {
                                bool use = true;
                                //make sure this isn't a physics rolling sound, those are global
                                for (int j = 0; j < AudioManager.mSoundDef.Length; j++)
                                {
                                    AudioManager.SoundDefinitions def = AudioManager.mSoundDef[j];

                                    if ((int)def.mSoundEnum == i2)
                                    {
                                        if (def.mPlayType != AudioManager.SoundPlayType.SingleShot)
                                        {
                                            use = false;
                                        }
                                    }                                    
                                }

                                // Names containing "Gem" are left out of the generated list.
                                if (((AudioManager.SoundName)i2).ToString().Contains("Gem"))
                                {
                                    use = false;
                                }

                                if (use)
                                {
                                    bool found = false;

                                    //ok it exists
                                    for (int j = 0; j < duckers.Length; j++)
                                    {
                                        // Only the first ducker with this enum is written, so
                                        // duplicate entries collapse to one line.
                                        if ((int)duckers[j].mSoundEnum == i2)
                                        {
                                            if (!found)
                                            {
                                                mEnums.Add(duckers[j].mSoundEnum.ToString());
                                                mLines.Add("            new GenericDuckers(SoundName." + duckers[j].mSoundEnum + ", DuckerType." + duckers[j].mDuckerType + ", DuckerDistanceType." + duckers[j].mDistanceType + "),");
                                                found = true;
                                            }
                                        }
                                    }

                                    // Sounds with no ducker entry are written with DuckerType.None
                                    // and DuckerDistanceType.Max250, so the generated array lists
                                    // every kept sound.
                                    if (!found)
                                    {           
                                        mEnums.Add(((AudioManager.SoundName)i2).ToString());
                                        mLines.Add("            new GenericDuckers(SoundName." + ((AudioManager.SoundName)i2) + ", DuckerType.None, DuckerDistanceType.Max250),");
                                    }
                                }
                            }

                            // Bubble sort by enum name with string.CompareTo, swapping mLines in
                            // step with mEnums; mChange stays true only when a full pass made no
                            // swap, which ends the loop. Example: ["B","A"] swaps once, and the
                            // second pass finds no swap.
                            bool mChange = false;
                            while (!mChange)
                            {
                                mChange = true;
                                for (int j = 0; j < mEnums.Count - 1; j++)
                                {
                                    if (mEnums[j].CompareTo(mEnums[j + 1]) > 0)
                                    {
                                        string swap = mEnums[j];
                                        mEnums[j] = mEnums[j + 1];
                                        mEnums[j + 1] = swap;

                                        swap = mLines[j];
                                        mLines[j] = mLines[j + 1];
                                        mLines[j + 1] = swap;

                                        mChange = false;
                                    }
                                }
                            }

                            for (int j = 0; j < mLines.Count; j++)
                            {
                                sw.WriteLine(mLines[j]);
                            }
                            
                            // Closes the initializer, class and namespace opened above; closing
                            // the writer flushes the file.
                            sw.WriteLine("        };");
                            sw.WriteLine("    }");
                            sw.WriteLine("}");
                            sw.Close();
                        }
                    }
                    else
                    {
                        mStringList.Add("    [+] " + expandName);
                        mSubStringList.Add(null);
                    }
                }

                // The looping ducker header is appended next.
                mAudioLoopingDuckerExpand = ProcessExpand(enter, right, left, mAudioLoopingDuckerExpand);

                if (mAudioLoopingDuckerExpand)
                {
                    // Home and End are read through KeyCheck only while this section is open,
                    // after enter, left and right.
                    bool home = KeyCheck(homePressed);
                    bool end = KeyCheck(endPressed);

                    mStringList.Add("    [-] Looping Music Duckers (home / end to change values)");
                    mSubStringList.Add(null);

                    for (int i = 0; i < AudioManager.mLoopingDuckers.Length; i++)
                    {
                        List<String> st = new List<string>();

                        // The highlighted column picks the field: 0 minimum and 1 maximum distance
                        // step by 10 within 0..1000, 2 ducking amount steps by 1 within 0..100;
                        // End lowers and Home raises. The edit comes before the columns are read,
                        // so they show the new value.
                        if (mDebugMenuItem == mStringList.Count)
                        {
                            switch (mDebugMenuSubItem)
                            {
                                case 0:
                                    ProcessVar(end,home,false,false,ref AudioManager.mLoopingDuckers[i].mMinDist,1000);
                                    break;
                                case 1:
                                    ProcessVar(end, home, false, false, ref AudioManager.mLoopingDuckers[i].mMaxDist, 1000);
                                    break;
                                case 2:
                                    ProcessVar(end, home, false, false, ref AudioManager.mLoopingDuckers[i].mDuckingAmount, 100);
                                    break;
                            }
                        }

                        mStringList.Add("        " + AudioManager.mLoopingDuckers[i].mSoundName);
                        st.Add("DistMin: " + AudioManager.mLoopingDuckers[i].mMinDist);
                        st.Add("DistMax: " + AudioManager.mLoopingDuckers[i].mMaxDist);
                        st.Add("Ducking Amount: " + AudioManager.mLoopingDuckers[i].mDuckingAmount);
                        mSubStringList.Add(st);
                    }
                }
                else
                {
                    mStringList.Add("    [+] Looping Music Duckers (home / end to change values)");
                    mSubStringList.Add(null);
                }

                // Left and Right move the column cursor within the highlighted row's columns,
                // stopping at both ends.
                if (left)
                {
                    if (mSubStringList[mDebugMenuItem] != null)
                    {
                        if (mDebugMenuSubItem > 0)
                        {
                            mDebugMenuSubItem--;
                        }
                    }
                }

                if (right)
                {
                    if (mSubStringList[mDebugMenuItem] != null)
                    {
                        if (mDebugMenuSubItem < mSubStringList[mDebugMenuItem].Count - 1)
                        {
                            mDebugMenuSubItem++;
                        }
                    }
                }

                if (KeyCheck(upPressed))
                {
                    if (mDebugMenuItem > 0)
                    {
                        mDebugMenuItem--;
                        mDebugMenuSubItem = 0;
                    }
                }

                if (KeyCheck(downPressed))
                {
                    if (mDebugMenuItem < mStringList.Count - 1)
                    {
                        mDebugMenuItem++;
                        mDebugMenuSubItem = 0;
                    }
                }

                // Insert and Delete jump 10 rows, clamped at both ends.
                if (KeyCheck(insertPressed))
                {
                    mDebugMenuItem = Math.Max(0, mDebugMenuItem - 10);
                    mDebugMenuSubItem = 0;
                }

                if (KeyCheck(deletePressed))
                {
                    mDebugMenuItem = Math.Min(mStringList.Count - 1, mDebugMenuItem + 10);
                    mDebugMenuSubItem = 0;
                }
            }


            // Audio speed readout. ProcessExpand receives toggle and end in its right and left
            // positions. With no up/down handling here, mDebugMenuItem stays at the 0 set when the
            // page opened, which is the header's index, so Enter toggles it.
            if (mDebugMenuOn == 4)
            {
                bool enter = KeyCheck(enterPressed);

                mStringList = new List<string>();
                mSubStringList = new List<List<string>>();
                bool left = KeyCheck(leftPressed);
                bool right = KeyCheck(rightPressed);

                bool toggle = false;
                toggle = KeyCheck(rightPressed);

                bool end = false;
                end = KeyCheck(leftPressed);


                mAudioBallSpeedDebugExpand = ProcessExpand(enter, toggle, end, mAudioBallSpeedDebugExpand);

                if (mAudioBallSpeedDebugExpand)
                {
                    mStringList.Add("[-] Audio Speeds");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);

                    // Adds one line per supported piece on the main board, with speeds truncated
                    // to int; other piece types add no row.
                    if (mGame.mMainGameBoard != null)
                    {
                        for (int i = 0; i < mGame.mMainGameBoard.mArbitraryObjects.Count; i++)
                        {
                            Pieces p = mGame.mMainGameBoard.mArbitraryObjects[i];

                            switch(p.mPieceType)
                            {
                                case Pieces.PieceType.BigBallSpawner:
                                    {
                                        // The piece type decides the cast, so each case expects
                                        // pieces of that type to be instances of the cast class.
                                        PiecesDef.LargeRoller cb = (PiecesDef.LargeRoller)p;
                                        mStringList.Add("    Big Rollers  Speed: " + (int)cb.mAudioSpeed);
                                        mSubStringList.Add(null);
                                        mToggleList.Add(false);
                                    }
                                    break;

                                case Pieces.PieceType.SmallBallSpawner:
                                    {
                                        PiecesDef.SmallRoller cb = (PiecesDef.SmallRoller)p;
                                        mStringList.Add("    Roller Jr.  Speed: " + (int)cb.mAudioSpeed);
                                        mSubStringList.Add(null);
                                        mToggleList.Add(false);
                                    }
                                    break;

                                case Pieces.PieceType.HeavyBallFollower:
                                    {
                                        PiecesDef.HeavyBallFollower cb = (PiecesDef.HeavyBallFollower)p;
                                        mStringList.Add("    Bumper Speed: " + (int)cb.mAudioSpeed);
                                        mSubStringList.Add(null);
                                        mToggleList.Add(false);
                                    }
                                    break;
                                case Pieces.PieceType.Enemy_Boss1:
                                    {
                                        Boss1Piece.EnemyBoss1Info cb = ((Boss1Piece)p).mEnemyBoss1Info;
                                        mStringList.Add("    Ice Boss Engine Speed: " + (int)cb.mIceBossEngineSpeed);
                                        mSubStringList.Add(null);
                                        mToggleList.Add(false);
                                    }
                                    break;
                            }




                         }
                    }
                }
                else
                {
                    mStringList.Add("[+] Ball Rolling SPeeds");
                    mSubStringList.Add(null);
                    mToggleList.Add(false);
                }
            }
            


            // Re-arms KeyCheck only when no KeyCheck call during this Update saw a held input;
            // holding any gated key keeps every KeyCheck-gated action locked.
            if (!mKeyDownCheck)
            {
                mKeyDown = false;
            }
        }

        /// <summary>
        /// Renders the lists from the last Update, so Update must run first. Rows go at x 100 and y
        /// 100 plus 15 per visible row plus mScroll; columns start at x 350, 70 apart. A
        /// highlighted row is yellow when it has columns, with its selected column in
        /// PaleVioletRed, and PaleVioletRed when it has none.
        /// </summary>
        public void Draw(Render render)
        {
            // Matches the condition under which Update builds page 0, so the overlay draws while
            // the menu is closed.
            if (mDebugMenuOn >= 0 || mGame.mAudioManager.mAudioDebugPrints)
            {
                // Page 2 has no heading.
                switch (mDebugMenuOn)
                {
                    case 0:
                        mGame.DrawShadowedStringDebug("Audio Menu", new Vector2(50, 80 + mScroll), Color.White);
                        break;
                    case 1:
                        mGame.DrawShadowedStringDebug("Graphics Menu", new Vector2(50, 80 + mScroll), Color.White);
                        break;
                    case 3:
                        mGame.DrawShadowedStringDebug("Audio Ducker Menu (Enter = Toggle)", new Vector2(50, 80 + mScroll), Color.White);
                        break;
                    case 4:
                        mGame.DrawShadowedStringDebug("Audio Debug Menu", new Vector2(50, 80 + mScroll), Color.White);
                        break;
                }


                int i = 0;
                int j = 0;
                foreach (string s in mStringList)
                {
                    // Screen y of this row, used only to decide scrolling.
                    float cPos = 100 + j * 15 + mScroll;

                    Color color = Color.White;

                    bool show = true;
                    int offset = 0;

                    // On page 0, flagged rows are tinted.
                    if (mDebugMenuOn == 0)
                    {
                        if (mToggleList[i])
                        {
                              color = Color.Bisque;
                        }
                    }

                    // In the overlay unflagged rows are skipped and j does not advance, so the
                    // shown rows pack together.
                    if (mToggleList.Count > 0)
                    {
                        if (mDebugMenuOn == -1)
                        {
                            if (!mToggleList[i])
                            {
                                show = false;
                                offset = -150;
                            }
                        }
                    }

                    if (mSubStringList[i] != null)
                    {
                        if (show != false)
                        {
                            int z = 0;

                            foreach (string h in mSubStringList[i])
                            {
                                if (mDebugMenuSubItem == z && mDebugMenuItem == i)
                                {
                                    mGame.DrawShadowedStringDebug(h, new Vector2(350 + offset + z * 70, 100 + j * 15 + mScroll), Color.PaleVioletRed);
                                }
                                else
                                {
                                    mGame.DrawShadowedStringDebug(h, new Vector2(350 + offset + z * 70, 100 + j * 15 + mScroll), Color.White);
                                }

                                z++;
                            }

                            // If the highlighted row sits above y 300 while the list is scrolled,
                            // it scrolls back by 8; if below y 400 it scrolls up by 8, once per
                            // Draw. Example: highlighted row 30 with mScroll 0 sits at 550, and
                            // after 19 draws mScroll is -152 and the row is at 398.
                            if (mDebugMenuItem == i)
                            {
                                if (cPos < 300)
                                {
                                    if (mScroll < 0)
                                    {
                                        mScroll += 8;
                                    }
                                }

                                if (cPos > 400)
                                {
                                    mScroll -= 8;
                                }

                                // A highlighted flagged row on page 0 gets its own colour instead
                                // of yellow.
                                if (mDebugMenuOn == 0 && mToggleList[i])
                                {
                                    color = Color.RosyBrown;
                                }
                                else
                                {
                                    color = Color.Yellow;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same scrolling for rows without columns.
                        if (mDebugMenuItem == i)
                        {
                            if (cPos < 300)
                            {
                                if (mScroll < 0)
                                {
                                    mScroll += 8;
                                }
                            }

                            if (cPos > 400)
                            {
                                mScroll -= 8;
                            }

                            color = Color.PaleVioletRed;
                        }
                    }

                    // Hidden rows take no line, since j advances only here.
                    if (show)
                    {
                        mGame.DrawShadowedStringDebug(s, new Vector2(100 + offset, 100 + j * 15 + mScroll), color);
                        j++;
                    }

                    i++;
                }
            }
        }
    }
}
