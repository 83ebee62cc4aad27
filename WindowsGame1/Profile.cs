/*
 * Holds the save state for three profile slots and derives progress rules from it. Setup builds
 * default slots with NewStats, and LoadGame and SaveGame move all slots to and from one fixed-size
 * savedata.dat in the storage container held by mGame.mWorldSelect, with a weighted checksum in
 * its first four bytes. Most queries read the slot at mCurrentSlot through GetData and map level
 * numbers to systems through the LevelTunables order arrays, which collapse to the demo list while
 * mDemo is set. Medals, large orbs, boss barriers and completion flags feed the lock checks for
 * levels and systems.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SceneEditor.Elements;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace WindowsGame1
{
    public class Profile
    {
        /// <summary>
        /// Per-slot save record. Yes/no values are kept as ints, and the ones tested here count as
        /// set when greater than zero. The LevelInfo entries of a new record stay null until
        /// NewStats creates them.
        /// </summary>
        public class SlotData
        {
            public int[] mWatchedCutscene = new int[mNumCutscenes];
            public int mIsNewGamePlus;
            public int mLastWorldPlayed;
            public int mVibrationOn;
            public int mCameraInvert;
            public int mSoundEffectsVolume;
            public int mMusicVolume;
            public int mAmbienceVolume;
            public int mDifficulty;
            public int mReadIntro;
            public float mTimeElapsed;
            /// <summary>
            /// Indexed by level number, not by position within a system list.
            /// </summary>
            public LevelInfo[] mLevelInfo = new LevelInfo[mNumLevels];
            public int[] mLastLevelPlayed = new int[mNumWorlds];
            public int[] mBossBarrierDefeated = new int[mNumWorlds];
            public int[] mMPCoopScore = new int[mNumMPLevels];
            public int[] mMPRaceP1Wins = new int[mNumMPLevels];
            public int[] mMPRaceP2Wins = new int[mNumMPLevels];
        }

        /// <summary>
        /// Seven ints per level, saved as 28 bytes in a fixed order. mLevelCompleted and mLargeOrb
        /// count as set when greater than zero; mMaxScore is compared with the level's score
        /// targets to pick a medal.
        /// </summary>
        public class LevelInfo
        {
            public int mMaxCombo;
            public int mTimeCompleted;
            public int mLevelCompleted;
            public int mMaxScore;
            public int mNumCrittersSaved;
            public int mPercGems;
            public int mLargeOrb;
        }

        /// <summary>
        /// These sizes set both the array lengths and the save layout; changing any of the ones
        /// GetProfileSize or the save loops use changes the file size, and a file of the old size
        /// then fails the length check in LoadGame.
        /// </summary>
        const int mNumCutscenes = 10;
        const int mNumSystems = 15;
        public const int mNumLevels = 50;
        const int mNumWorlds = 15;
        const int mNumGlobals = 10;
        const int mNumMPLevels = 10;
        const int NUM_SLOTS = 3;

        MainGame mGame;
        public static bool mDemo;

        /// <summary>
        /// Index into mSlotData used by GetData and every query built on it; it must stay within 0
        /// to NUM_SLOTS - 1.
        /// </summary>
        public int mCurrentSlot;
        public int mNewGamePlusUnlocked;
        /// <summary>
        /// One record per slot; Setup fills all of them, and LoadGame overwrites their fields in
        /// place.
        /// </summary>
        SlotData[] mSlotData = new SlotData[NUM_SLOTS];

        public Profile()
        {

        }

        public void Setup(MainGame game, bool isTrial)
        {
            mGame = game;
            mDemo = false;
            // mDemo leaves Setup as true, so GetSystemList and the lock checks start in demo mode
            // until Update clears it.
            mDemo = true;
            for (int i = 0; i < NUM_SLOTS; i++)
            {
                NewStats(i);
            }
        }

        public void Update(bool isTrial, float time)
        {
            // Once cleared, mDemo stays false: a later isTrial of true cannot set it back.
            mDemo = mDemo && isTrial;
        }

        /// <summary>
        /// Adds frame time to the current slot's play time, except while the world select screen is
        /// on one of the title, storage or profile-selection states listed below.
        /// </summary>
        public void UpdateTimer(float time)
        {
            switch (mGame.mWorldSelect.mState)
            {
                case WorldSelect.State.PressStart:
                case WorldSelect.State.StorageSelection:
                case WorldSelect.State.ProfileSlotSelect:
                case WorldSelect.State.ProfileSlotSelectWait:
                case WorldSelect.State.ProfileSelectScreenWait:
                    {
                        // Ignore Pause Here...
                        break;
                    }
                default:
                    {
                        mSlotData[mCurrentSlot].mTimeElapsed += time;
                        break;
                    }
            }
        }

        /// <summary>
        /// Rebuilds one slot from scratch: vibration on, all volumes 100, difficulty -1 and a fresh
        /// LevelInfo per level. mIsNewGamePlus and the multiplayer arrays are not set here and keep
        /// the zeros of the new record.
        /// </summary>
        public void NewStats(int slotNo)
        {
            int currentHall = slotNo;

            mSlotData[currentHall] = new SlotData();

            mSlotData[currentHall].mLastWorldPlayed = 0;
            mSlotData[currentHall].mVibrationOn = 1;
            mSlotData[currentHall].mCameraInvert = 0;
            mSlotData[currentHall].mSoundEffectsVolume = 100;
            mSlotData[currentHall].mMusicVolume = 100;
            mSlotData[currentHall].mAmbienceVolume = 100;
            mSlotData[currentHall].mDifficulty = -1;
            mSlotData[currentHall].mReadIntro = 0;
            mSlotData[currentHall].mTimeElapsed = 0;

            for (int i = 0; i < mNumWorlds; i++)
            {
                mSlotData[currentHall].mLastLevelPlayed[i] = 0;
            }

            for (int i = 0; i < mNumCutscenes; i++)
            {
                mSlotData[currentHall].mWatchedCutscene[i] = 0;
            }

            for (int i = 0; i < mNumWorlds; i++)
            {
                mSlotData[currentHall].mBossBarrierDefeated[i] = 0;
            }

            // This loop is what creates the LevelInfo objects; LoadGame and GetLevelInfo assume
            // they exist.
            for (int i = 0; i < mNumLevels; i++)
            {
                mSlotData[currentHall].mLevelInfo[i] = new LevelInfo();
                mSlotData[currentHall].mLevelInfo[i].mMaxCombo = 0;
                mSlotData[currentHall].mLevelInfo[i].mTimeCompleted = 0;
                mSlotData[currentHall].mLevelInfo[i].mLevelCompleted = 0;
                mSlotData[currentHall].mLevelInfo[i].mMaxScore = 0;
                mSlotData[currentHall].mLevelInfo[i].mNumCrittersSaved = 0;
                mSlotData[currentHall].mLevelInfo[i].mPercGems = 0;
                mSlotData[currentHall].mLevelInfo[i].mLargeOrb = 0;
            }
        }

        /// <summary>
        /// Returns the exact byte length of savedata.dat, which must match the write order in
        /// SaveGame and the read order in LoadGame.
        /// </summary>
        public int GetProfileSize()
        {
            // per level size
            int profileSize = 200;

            // The starting 200 is 50 ints per slot: ten settings values plus 15 + 10 + 15 world
            // and cutscene entries. Each level then adds seven ints, 28 bytes, so 1400 for 50
            // levels.
            int levelSize = 7 * 4;
            profileSize += levelSize * mNumLevels; // 50 levels.

            // Three multiplayer arrays of 10 ints each make 120 bytes; one slot is then 200 + 1400
            // + 120 = 1720 bytes, and three slots 5160.
            profileSize += 120;
            profileSize *= NUM_SLOTS;

            // Header & Check
            profileSize += 4 + 4 + 4;

            // With the 12 header bytes the total is 5172.
            return profileSize;
        }

        /// <summary>
        /// Returns quietly, leaving the slot data as it was, when there is no container, the device
        /// is disconnected, the file is missing, its length is wrong or its checksum fails. On
        /// success every slot's fields are overwritten in place, so Setup must have run first.
        /// </summary>
        public void LoadGame()
        {
            if (mGame.mWorldSelect.mStorageContainer == null)
            {
                return;
            }

            if (!mGame.mWorldSelect.mStorageContainer.StorageDevice.IsConnected)
            {
                return;
            }
            
            if (!mGame.mWorldSelect.mStorageContainer.FileExists("savedata.dat"))
            {
                return;
            }

            Stream file = mGame.mWorldSelect.mStorageContainer.OpenFile("savedata.dat", FileMode.Open, FileAccess.Read);

            // Any length other than GetProfileSize counts as corrupt, so every change to the
            // layout makes existing files unreadable here.
            if (file.Length != GetProfileSize())
            {
                file.Close();
                System.Console.WriteLine("Corrupt File!");
                return;
            }


            byte[] data = new byte[GetProfileSize()];
            file.Read(data, 0, data.Length);

            int ofs = 0;

            int val = 0;
            // Same weighted sum as SaveGame, over every byte after the stored checksum; byte i is
            // weighted by i + 1, so a zero byte at index 4 adds 5 * 5 = 25. The int sum can wrap
            // in unchecked arithmetic, and it wraps the same way in both methods.
            for (int i = 4; i < data.Length; i++)
            {
                val += (data[i] + 5) * (i + 1);
            }

            int check = BitConverter.ToInt32(data, 0);
            if (check != val)
            {
                file.Close();
                System.Console.WriteLine("Corrupt File CS!");
                return;
            }

            // ofs is pre-incremented, so the first read lands at byte 4, just past the checksum;
            // the fields follow in exactly the order SaveGame writes them.
            mCurrentSlot = BitConverter.ToInt32(data, ofs += 4);
            mNewGamePlusUnlocked = BitConverter.ToInt32(data, ofs += 4);
            // Each slot takes 1720 bytes: slot 0 starts at byte 12, slot 1 at 1732 and slot 2 at
            // 3452.
            for (int i = 0; i < NUM_SLOTS; i++)
            {
                int currentHall = i;

                mSlotData[currentHall].mLastWorldPlayed = BitConverter.ToInt32(data, ofs += 4);
                mSlotData[currentHall].mVibrationOn = BitConverter.ToInt32(data, ofs += 4);
                mSlotData[currentHall].mCameraInvert = BitConverter.ToInt32(data, ofs += 4);
                mSlotData[currentHall].mSoundEffectsVolume = BitConverter.ToInt32(data, ofs += 4);
                mSlotData[currentHall].mMusicVolume = BitConverter.ToInt32(data, ofs += 4);
                mSlotData[currentHall].mAmbienceVolume = BitConverter.ToInt32(data, ofs += 4);
                mSlotData[currentHall].mDifficulty = BitConverter.ToInt32(data, ofs += 4);
                mSlotData[currentHall].mReadIntro = BitConverter.ToInt32(data, ofs += 4);
                // Play time is the only float in the record and takes the same four bytes as the
                // ints.
                mSlotData[currentHall].mTimeElapsed = BitConverter.ToSingle(data, ofs += 4);
                mSlotData[currentHall].mIsNewGamePlus = BitConverter.ToInt32(data, ofs += 4);

                for (int j = 0; j < mNumWorlds; j++)
                {
                    mSlotData[currentHall].mLastLevelPlayed[j] = BitConverter.ToInt32(data, ofs += 4);
                }

                for (int j = 0; j < mNumCutscenes; j++)
                {
                    mSlotData[currentHall].mWatchedCutscene[j] = BitConverter.ToInt32(data, ofs += 4);
                }

                for (int j = 0; j < mNumWorlds; j++)
                {
                    mSlotData[currentHall].mBossBarrierDefeated[j] = BitConverter.ToInt32(data, ofs += 4);
                }

                for (int j = 0; j < mNumLevels; j++)
                {
                    mSlotData[currentHall].mLevelInfo[j].mMaxCombo = BitConverter.ToInt32(data, ofs += 4);
                    mSlotData[currentHall].mLevelInfo[j].mTimeCompleted = BitConverter.ToInt32(data, ofs += 4);
                    mSlotData[currentHall].mLevelInfo[j].mLevelCompleted = BitConverter.ToInt32(data, ofs += 4);
                    mSlotData[currentHall].mLevelInfo[j].mMaxScore = BitConverter.ToInt32(data, ofs += 4);
                    mSlotData[currentHall].mLevelInfo[j].mNumCrittersSaved = BitConverter.ToInt32(data, ofs += 4);
                    mSlotData[currentHall].mLevelInfo[j].mPercGems = BitConverter.ToInt32(data, ofs += 4);
                    mSlotData[currentHall].mLevelInfo[j].mLargeOrb = BitConverter.ToInt32(data, ofs += 4);
                }

                for (int j = 0; j < mNumMPLevels; j++)
                {
                    mSlotData[currentHall].mMPCoopScore[j] = BitConverter.ToInt32(data, ofs += 4);
                    mSlotData[currentHall].mMPRaceP1Wins[j] = BitConverter.ToInt32(data, ofs += 4);
                    mSlotData[currentHall].mMPRaceP2Wins[j] = BitConverter.ToInt32(data, ofs += 4);
                }
            }

            file.Close();
        }

        /// <summary>
        /// Writes all three slots into one buffer and replaces savedata.dat; without a connected
        /// storage container it does nothing.
        /// </summary>
        public void SaveGame()
        {
            if (mGame.mWorldSelect.mStorageContainer == null)
            {
                return;
            }

            if (!mGame.mWorldSelect.mStorageContainer.StorageDevice.IsConnected)
            {
                return;
            }

            byte[] data = new byte[GetProfileSize()];

            int ofs = 0;

            // Pre-incrementing ofs leaves bytes 0 to 3 free for the checksum, which is filled in
            // last.
            BitConverter.GetBytes(mCurrentSlot).CopyTo(data, ofs += 4);
            BitConverter.GetBytes(mNewGamePlusUnlocked).CopyTo(data, ofs += 4);
            for (int i = 0; i < NUM_SLOTS; i++)
            {
                int currentHall = i;

                BitConverter.GetBytes(mSlotData[currentHall].mLastWorldPlayed).CopyTo(data, ofs += 4);
                BitConverter.GetBytes(mSlotData[currentHall].mVibrationOn).CopyTo(data, ofs += 4);
                BitConverter.GetBytes(mSlotData[currentHall].mCameraInvert).CopyTo(data, ofs += 4);
                BitConverter.GetBytes(mSlotData[currentHall].mSoundEffectsVolume).CopyTo(data, ofs += 4);
                BitConverter.GetBytes(mSlotData[currentHall].mMusicVolume).CopyTo(data, ofs += 4);
                BitConverter.GetBytes(mSlotData[currentHall].mAmbienceVolume).CopyTo(data, ofs += 4);
                BitConverter.GetBytes(mSlotData[currentHall].mDifficulty).CopyTo(data, ofs += 4);
                BitConverter.GetBytes(mSlotData[currentHall].mReadIntro).CopyTo(data, ofs += 4);
                BitConverter.GetBytes(mSlotData[currentHall].mTimeElapsed).CopyTo(data, ofs += 4);
                BitConverter.GetBytes(mSlotData[currentHall].mIsNewGamePlus).CopyTo(data, ofs += 4);

                for (int j = 0; j < mNumWorlds; j++)
                {
                    BitConverter.GetBytes(mSlotData[currentHall].mLastLevelPlayed[j]).CopyTo(data, ofs += 4);
                }

                for (int j = 0; j < mNumCutscenes; j++)
                {
                    BitConverter.GetBytes(mSlotData[currentHall].mWatchedCutscene[j]).CopyTo(data, ofs += 4);
                }

                for (int j = 0; j < mNumWorlds; j++)
                {
                    BitConverter.GetBytes(mSlotData[currentHall].mBossBarrierDefeated[j]).CopyTo(data, ofs += 4);
                }

                for (int j = 0; j < mNumLevels; j++)
                {
                    BitConverter.GetBytes(mSlotData[currentHall].mLevelInfo[j].mMaxCombo).CopyTo(data, ofs += 4);
                    BitConverter.GetBytes(mSlotData[currentHall].mLevelInfo[j].mTimeCompleted).CopyTo(data, ofs += 4);
                    BitConverter.GetBytes(mSlotData[currentHall].mLevelInfo[j].mLevelCompleted).CopyTo(data, ofs += 4);
                    BitConverter.GetBytes(mSlotData[currentHall].mLevelInfo[j].mMaxScore).CopyTo(data, ofs += 4);
                    BitConverter.GetBytes(mSlotData[currentHall].mLevelInfo[j].mNumCrittersSaved).CopyTo(data, ofs += 4);
                    BitConverter.GetBytes(mSlotData[currentHall].mLevelInfo[j].mPercGems).CopyTo(data, ofs += 4);
                    BitConverter.GetBytes(mSlotData[currentHall].mLevelInfo[j].mLargeOrb).CopyTo(data, ofs += 4);
                }

                for (int j = 0; j < mNumMPLevels; j++)
                {
                    BitConverter.GetBytes(mSlotData[currentHall].mMPCoopScore[j]).CopyTo(data, ofs += 4);
                    BitConverter.GetBytes(mSlotData[currentHall].mMPRaceP1Wins[j]).CopyTo(data, ofs += 4);
                    BitConverter.GetBytes(mSlotData[currentHall].mMPRaceP2Wins[j]).CopyTo(data, ofs += 4);
                }
            }

            Stream file = mGame.mWorldSelect.mStorageContainer.CreateFile("savedata.dat");

            // The checksum is computed only after every field is in the buffer, because it covers
            // bytes 4 onward.
            int val = 0;
            for (int i = 4; i < data.Length; i++)
            {
                val += (data[i] + 5) * (i + 1);
            }

            // Storing the sum in bytes 0 to 3 does not change it, since the sum starts at index 4.
            BitConverter.GetBytes(val).CopyTo(data, 0);

            file.Write(data, 0, data.Length);
            file.Close();
        }

        /// <summary>
        /// Returns the live record, a reference and not a copy; changes made through it are what
        /// SaveGame writes.
        /// </summary>
        public SlotData GetData()
        {
            return mSlotData[mCurrentSlot];
        }

        public SlotData GetDataAtSlot(int slot)
        {
            return mSlotData[slot];
        }

        /// <summary>
        /// levelNo indexes the current slot's 50-entry array directly.
        /// </summary>
        public LevelInfo GetLevelInfo(int levelNo)
        {
            LevelInfo[] info = GetData().mLevelInfo;

            return info[levelNo];
        }

        public bool IsNewGamePlus()
        {
            return GetData().mIsNewGamePlus > 0;
        }

        /// <summary>
        /// Returns the target of the medal already earned, not of the next one: with targets 100,
        /// 200, 300, 400 and a best score of 250 the medal is 2, so the result is mScoreTargets[1],
        /// 200. No medal gives 0. Targets always come from row 0 of sLevelInfo.
        /// </summary>
        public int GetMedalScore(int levelNo)
        {
            LevelTunables.LevelInfo levelInfo = LevelTunables.sLevelInfo[0, levelNo];

            int medalType = GetMedalType(levelNo);

            if (medalType == 0)
            {
                return 0;
            }

            return levelInfo.mScoreTargets[medalType - 1];
        }

        /// <summary>
        /// Tiers are checked in ascending order and each passing check overwrites the last, so the
        /// highest target reached wins; an uncompleted level gets 0 whatever its mMaxScore.
        /// </summary>
        public int GetMedal(LevelInfo info, int levelNo)
        {
            int medalType = 0;

            LevelTunables.LevelInfo levelInfo = LevelTunables.sLevelInfo[0, levelNo];

            if (info.mLevelCompleted > 0)
            {
                if (info.mMaxScore >= levelInfo.mScoreTargets[0])
                {
                    medalType = 1; // Bronze
                }

                if (info.mMaxScore >= levelInfo.mScoreTargets[1])
                {
                    medalType = 2; // Silver
                }

                if (info.mMaxScore >= levelInfo.mScoreTargets[2])
                {
                    medalType = 3; // Gold
                }

                if (info.mMaxScore >= levelInfo.mScoreTargets[3])
                {
                    medalType = 4; // Platinum
                }
            }

            return medalType;
        }

        public int GetMedalType(int levelNo)
        {
            LevelInfo[] info = GetData().mLevelInfo;

            return GetMedal(info[levelNo], levelNo);
        }

        /// <summary>
        /// Boss levels stay locked until their barrier is defeated, even in demo mode; in demo mode
        /// every other level is open.
        /// </summary>
        public bool IsLevelLocked(int levelNo)
        {
            if (levelNo == 25 && !IsBossUnlocked(levelNo))
            {
                return true;
            }

            if (levelNo == 20 && !IsBossUnlocked(levelNo))
            {
                return true;
            }

            if (levelNo == 26 && !IsBossUnlocked(levelNo))
            {
                return true;
            }

            if (levelNo == 3 && !IsBossUnlocked(levelNo))
            {
                return true;
            }

            if (mDemo)
            {
                return false;
            }

            // Every level but the first four of the fourth system returns here, so the medal and
            // orb rules below are reached only for those four.
            if (Array.IndexOf(LevelTunables.sSystemRetailOrder4, levelNo, 0, 4) < 0)
            {
                return false;
            }

            LevelInfo[] info = GetData().mLevelInfo;

            // Each of these four levels has its own gate of 12 levels, counted over systems 0 to
            // 3: silver or better, gold or better, a large orb, or platinum or better.
            if( levelNo == LevelTunables.sSystemRetailOrder4[0] )
            {
                if( GetNumMedals( 2 ) >= 12 )
                {
                    return false;
                }
            }
            else if( levelNo == LevelTunables.sSystemRetailOrder4[1] )
            {
                if (GetNumMedals(3) >= 12)
                {
                    return false;
                }
            }
            else if (levelNo == LevelTunables.sSystemRetailOrder4[2])
            {
                if (GetNumLargeOrbs() >= 12)
                {
                    return false;
                }
            }
            else if (levelNo == LevelTunables.sSystemRetailOrder4[3])
            {
                if (GetNumMedals(4) >= 12)
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Counts levels whose medal is at least medalNo, so GetNumMedals(2) also counts gold and
        /// platinum levels.
        /// </summary>
        public int GetNumMedals( int medalNo )
        {
            int count = 0;

            for( int i = 0; i < 4; i++ )
            {
                int[] systemList = GetSystemList( i );

                for( int j = 0; j < systemList.Length; j++ )
                {
                    if( GetMedalType( systemList[j] ) >= medalNo )
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Counts levels in systems 0 to 3 whose large orb flag is set in the current slot.
        /// </summary>
        public int GetNumLargeOrbs()
        {
            int count = 0;

            for (int i = 0; i < 4; i++)
            {
                int[] systemList = GetSystemList(i);

                for (int j = 0; j < systemList.Length; j++)
                {
                    if (GetLevelInfo(systemList[j]).mLargeOrb > 0 )
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// A system after the first opens once the last level in the previous system's list is
        /// completed; e.g. system 2 checks the final entry of sSystemRetailOrder2. In demo mode
        /// every system after 0 is locked.
        /// </summary>
        public bool IsSystemLocked(int systemNo)
        {
            if (systemNo == 0)
            {
                // System 1 always unlocked.
                return false;
            }

            if (mDemo)
            {
                return true;
            }

            int[] systemList = GetSystemList(systemNo - 1);

            LevelInfo[] info = GetData().mLevelInfo;

            if (info[systemList[systemList.Length - 1]].mLevelCompleted == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches only the systems GetNumSystems reports, so sSystemRetailOrder5 is never
        /// searched. A level in no list gives 0, the same as a level of the first system.
        /// </summary>
        public int GetSystemNo(int levelNo)
        {
            for (int j = 0; j < GetNumSystems(); j++)
            {
                int[] systemList = GetSystemList(j);
                for (int i = 0; i < systemList.Length; i++)
                {
                    if (systemList[i] == levelNo)
                    {
                        return j;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Levels in systems 0 to 2 may always advance; in system 3 only a level that is not last
        /// in its list may. In demo mode GetSystemNo gives 0, so this is always true.
        /// </summary>
        public bool CanGoToNextLevel(int levelNo)
        {
            int systemNo = GetSystemNo(levelNo);

            if (systemNo < 3)
            {
                return true;
            }

            int index = GetLevelIndex(levelNo);

            if (GetSystemList(systemNo).Length > index + 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// From the last level of a system, the next level is the first of the following system.
        /// While mDemo is set every system number yields the demo list, so the last demo level
        /// leads back to the first. A level not found gives 0.
        /// </summary>
        public int GetNextLevel(int levelNo)
        {
            int systemNo = GetSystemNo(levelNo);

            int[] systemList = GetSystemList(systemNo);
            for (int i = 0; i < systemList.Length; i++)
            {
                if (systemList[i] == levelNo)
                {
                    if (i == systemList.Length - 1)
                    {
                        systemList = GetSystemList(systemNo + 1);
                        return systemList[0];
                    }

                    return systemList[i + 1];
                }
            }

            return 0;
        }

        /// <summary>
        /// The first level of a system returns itself instead of stepping back into the previous
        /// system.
        /// </summary>
        public int GetPrevLevel(int levelNo)
        {
            int systemNo = GetSystemNo(levelNo);

            int[] systemList = GetSystemList(systemNo);
            for (int i = 0; i < systemList.Length; i++)
            {
                if (systemList[i] == levelNo)
                {
                    if (i == 0)
                    {
                        return systemList[0];
                    }

                    return systemList[i - 1];
                }
            }

            return 0;
        }

        /// <summary>
        /// Position within the level's own system list; a level not found also gives 0, like a
        /// first level.
        /// </summary>
        public int GetLevelIndex(int levelNo)
        {
            int systemNo = GetSystemNo(levelNo);

            int[] systemList = GetSystemList(systemNo);
            for (int i = 0; i < systemList.Length; i++)
            {
                if (systemList[i] == levelNo)
                {
                    return i;
                }
            }

            return 0;
        }

        public bool IsFirstLevelOfSystem(int levelNo)
        {
            int systemNo = GetSystemNo(levelNo);

            int[] systemList = GetSystemList(systemNo);
            return ( systemList[0] == levelNo );
        }

        public bool IsLastLevelOfSystem(int levelNo)
        {
            int systemNo = GetSystemNo(levelNo);

            int[] systemList = GetSystemList(systemNo);
            return (systemList[systemList.Length - 1] == levelNo);
        }

        /// <summary>
        /// 4 covers systems 0 to 3; the fifth list in GetSystemList is reached only by direct
        /// index, as in GetNextLevel and IsGameCompleted.
        /// </summary>
        public int GetNumSystems()
        {
            if (mDemo)
            {
                return 1;
            }

            return 4;
        }

        /// <summary>
        /// In demo mode the system number is ignored. Numbers outside 0 to 4 fall back to the first
        /// retail list.
        /// </summary>
        public int[] GetSystemList(int systemNo)
        {
            if( mDemo )
            {
                return LevelTunables.sSystemDemoOrder;
            }

            switch (systemNo)
            {
                case 0:
                    {
                        return LevelTunables.sSystemRetailOrder1;
                    }
                case 1:
                    {
                        return LevelTunables.sSystemRetailOrder2;
                    }
                case 2:
                    {
                        return LevelTunables.sSystemRetailOrder3;
                    }
                case 3:
                    {
                        if (GetLevelInfo(LevelTunables.sSystemRetailOrder4[LevelTunables.sSystemRetailOrder4.Length - 1]).mLevelCompleted > 0)
                        {
                            // Completed the extended course
                            return LevelTunables.sSystemRetailOrder4;
                        }
                        else
                        {
                            return LevelTunables.sSystemRetailOrder4;
                        }
                    }
                case 4:
                    {
                        return LevelTunables.sSystemRetailOrder5;
                    }
            }

            return LevelTunables.sSystemRetailOrder1;
        }

        /// <summary>
        /// Covers all five retail lists, including the one GetNumSystems leaves out; any
        /// uncompleted level makes the result false.
        /// </summary>
        public bool IsGameCompleted()
        {
            for (int i = 0; i < 5; i++)
            {
                int[] systemList = GetSystemList(i);
                for (int j = 0; j < systemList.Length; j++)
                {
                    if (GetData().mLevelInfo[systemList[j]].mLevelCompleted == 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// System 0 is the demo list while mDemo is set and the first retail list otherwise.
        /// </summary>
        public bool IsDemoCompleted()
        {
            int[] systemList = GetSystemList(0);
            for (int j = 0; j < systemList.Length; j++)
            {
                if (GetData().mLevelInfo[systemList[j]].mLevelCompleted == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps boss levels to barrier slots: 3 uses barrier 0, 20 uses 1, 26 uses 2, and 25 uses
        /// 3. Any other level returns false.
        /// </summary>
        public bool IsBossUnlocked(int levelNo)
        {
            if (levelNo == 25)
            {
                return (GetData().mBossBarrierDefeated[3] > 0);
            }
            else if (levelNo == 26)
            {
                return (GetData().mBossBarrierDefeated[2] > 0);
            }
            else if (levelNo == 20)
            {
                return (GetData().mBossBarrierDefeated[1] > 0);
            }
            else if (levelNo == 3)
            {
                return (GetData().mBossBarrierDefeated[0] > 0);
            }

            return false;
        }

        /// <summary>
        /// Sets all 15 barrier entries and every completion flag of the current slot; scores stay
        /// as they were, so medals do not change, and nothing is stored until SaveGame runs.
        /// </summary>
        public void CheatHack()
        {
            SlotData curSlot = GetData();

            for (int i = 0; i < mNumWorlds; i++)
            {
                curSlot.mBossBarrierDefeated[i] = 1;
            }

            for (int i = 0; i < mNumLevels; i++)
            {
                curSlot.mLevelInfo[i].mLevelCompleted = 1;
            }
        }

        /// <summary>
        /// Indexes barriers by system number, while IsBossUnlocked maps boss level numbers to
        /// barrier slots 0 to 3.
        /// </summary>
        public bool IsBossUnlockedOnSystem(int systemNo)
        {
            return GetData().mBossBarrierDefeated[systemNo] > 0;
        }

        /// <summary>
        /// Demo mode uses one target for every system.
        /// </summary>
        public int GetBossUnlockCritterTarget(int systemNo)
        {
            if (mDemo)
            {
                return LevelTunables.sDemoLevelCritterTarget;
            }
            return LevelTunables.sBossLevelCritterTarget[systemNo];
        }

        public int GetNumLevelCritters(int levelNo)
        {
            // Reads through mGame.mProfile rather than this instance, so it reflects whichever
            // Profile the game holds.
            return mGame.mProfile.GetLevelInfo( levelNo ).mNumCrittersSaved;
        }

        /// <summary>
        /// Total critters saved over every level in the system's list, read from the game's current
        /// profile slot.
        /// </summary>
        public int GetNumCritters(int systemNo)
        {
            int[] systemList = GetSystemList(systemNo);
            int value = 0;
            for (int i = 0; i < systemList.Length; i++)
            {
                Profile.LevelInfo curInfo = mGame.mProfile.GetLevelInfo(systemList[i]);
                value += curInfo.mNumCrittersSaved;
            }
            return value;
        }

        /// <summary>
        /// The same four levels that IsBossUnlocked and IsLevelLocked treat as boss levels.
        /// </summary>
        public bool IsBossLevel(int levelNo)
        {
            switch (levelNo)
            {
                case 3:
                case 26:
                case 20:
                case 25:
                    {
                        return true;
                    }
                default:
                    {
                        break;
                    }
            }


            return false;
        }

    }
}
