/*
 * Maps numeric ids and enum values to fixed English display text for the game. It covers world
 * names for single-player, co-op and race modes, system names, cutscene narration lines, common
 * interface labels and per-level tips. Each lookup is a switch over its input with a default
 * result when no case matches, so unknown ids give back a string rather than an exception.
 * Initialize must run before tips for level 0 are requested, since that path reads a keyboard flag
 * through the stored game reference; the other lookups need no setup.
 */
using System;

namespace WindowsGame1
{
    public class Localization
    {
        /// <summary>
        /// Tips is pinned to zero and the rest follow in order, so the values run 0 to 7; GetString
        /// matches by member, so reordering keeps its text, but any stored numeric values would
        /// shift.
        /// </summary>
        public enum CommonStrings
        {
            Tips = 0,
            Controls,
            ForBonusStage,
            Loading,
            LastLife,
            LivesLeft,
            CollectAsManyGems,
            GameOver
        }

        /// <summary>
        /// Shared static reference set by Initialize; it stays null until then, and only the level
        /// 0 branch of GetTipsString dereferences it.
        /// </summary>
        static MainGame mGame;

        public static void Initialize(MainGame game)
        {
            mGame = game;
        }

        public static string GetWorldString(int worldNo)
        {
            // Unlisted numbers keep this fallback built from the number, for example 14 returns
            // "World 14" because no case covers it; 20 and 22 to 25 are also gaps.
            string result = "World " + worldNo;
            // Numbering here starts at 1, unlike the two multiplayer lookups, and case order has
            // no effect, so 19 sitting between 12 and 13 still matches only 19.
            switch (worldNo)
            {
                case 1: result = "Armillo's World"; break;
                case 2: result = "Rocky Formations"; break;
                case 3: result = "Desert Coaster"; break;
                case 4: result = "Roto's Lair"; break;
                case 5: result = "Central Zone"; break;
                case 6: result = "Castles and Mazes"; break;
                case 7: result = "Around and Around!"; break;
                case 8: result = "Crawler's Lair"; break;
                case 9: result = "Slippery Conditions"; break;
                case 10: result = "Inside and Out"; break;
                case 11: result = "Grogo's Lair"; break;
                case 12: result = "The big battle!"; break;
                case 19: result = "Final Showdown!"; break;
                case 13: result = "Hot Hot Hot"; break;
                case 15: result = "Painful Obstacles"; break;
                case 16: result = "Trogo's Lair"; break;
                case 17: result = "Don't fall off!"; break;
                case 18: result = "Jump, jump, jump!"; break;
                case 21: result = "The Machine"; break;
                case 26: result = "Crazy Obstacles"; break;
                case 27: result = "There and Back"; break;
                case 28: result = "Island Hopping"; break;
                case 29: result = "Shoot, Shoot, Run!"; break;
                case 30: result = "Tricky Platforms!"; break;
            }
            return result;
        }

        public static string GetMPCoopString(int worldNo)
        {
            string result = "World " + worldNo;
            // Co-op ids are zero-based with 0 to 3 named; anything else, such as 4, keeps the
            // "World 4" fallback.
            switch (worldNo)
            {
                case 0: result = "Armillo's World"; break;
                case 1: result = "Working Together"; break;
                case 2: result = "Desert Coaster"; break;
                case 3: result = "Watch Your Step!"; break;
            }
            return result;
        }

        public static string GetMPRaceString(int worldNo)
        {
            string result = "World " + worldNo;
            // Race ids 0 to 7 are named; any other number, including negatives, keeps the "World
            // N" fallback.
            switch (worldNo)
            {
                case 0: result = "Armillo Racing"; break;
                case 1: result = "Getting Confused"; break;
                case 2: result = "Castle Race"; break;
                case 3: result = "Knock Off Battle!"; break;
                case 4: result = "Rocky Battle!"; break;
                case 5: result = "Platform Battle!"; break;
                case 6: result = "The Lair Battle!"; break;
                case 7: result = "Random Race"; break;
            }
            return result;
        }

        public static string GetSystemString(int systemNo)
        {
            string result = "";
            // Each case returns directly, and an unmatched id falls through to the empty string
            // instead of a numbered fallback.
            switch (systemNo)
            {
                case 0: return "Mystery";
                case 1: return "The Machine";
                case 2: return "Revenge";
                case 3: return "Final Encounter";
                case 4: return "Special";
            }
            return result;
        }

        public static string GetNISString(CutScene.CutSceneType cutSceneType, int idx)
        {
            string result = "";
            // Text is chosen first by cutscene type and then by index; an unknown type or index
            // leaves the empty string.
            switch (cutSceneType)
            {
                case CutScene.CutSceneType.Intro:
                    {
                        // Intro narration covers indices 0 to 9.
                        switch (idx)
                        {
                            case 0: result = "All was peaceful, and it was just before night. But enemies were nearing, with  Critters in their sight."; break;
                            case 1: result = "Armillo and his friends were worried, and sensed something a miss."; break;
                            case 2: result = "As the Darkbots were closing in to ruin their bliss."; break;
                            case 3: result = "Without warning there was a flash in the sky"; break;
                            case 4: result = "Kidnapped were the Critters as the Darkbots flew by."; break;
                            case 5: result = "Armillo was strong, and had no time to wallow. Identifying their Leader's trail, he quickly did follow"; break;
                            case 6: result = "The Darkbots escaped behind a ginormous force-field. When Armillo caught up a secret  base would be revealed. "; break;
                            case 7: result = "Dropping Orbs in perfect formation, the Darkbots were destroying Armillo's home, and his whole constellation!"; break;
                            case 8: result = "Can Armillo defeat the Darkbots? Well that depends. "; break;
                            case 9: result = "One thing he is sure of. He can't do it without his friends"; break;
                        }
                    }; break;
                case CutScene.CutSceneType.AfterBoss1Fight:
                    {
                        switch (idx)
                        {
                            case 0: result = "Good bye Roto!  It sure was nice defeating you!"; break;
                            case 1: result = "And we're hoping that this will be the last we see of the Darkbots."; break;
                            case 2: result = "But if not, we'll be ready for them!"; break;
                            // Index 3 is explicitly empty, so an empty result alone cannot tell
                            // this entry apart from an index past the end.
                            case 3: result = ""; break;
                        }
                    }; break;
            }
            return result;
        }

        public static string GetString(CommonStrings str)
        {
            // ForBonusStage and LivesLeft carry a {0} placeholder for string.Format, so formatting
            // LivesLeft with 3 gives "3 Lives Left"; the other entries are plain labels.
            switch (str)
            {
                case CommonStrings.Controls: return "Controls:";
                case CommonStrings.Tips: return "Tips:";
                case CommonStrings.ForBonusStage: return "Get {0} critters\nfor Bonus Stage!";
                case CommonStrings.Loading: return "Loading...";
                case CommonStrings.LastLife: return "Last Life";
                case CommonStrings.LivesLeft: return "{0} Lives Left";
                case CommonStrings.CollectAsManyGems: return "Collect as many orbs as possible!";
                case CommonStrings.GameOver: return "Game Over";
            }
            // Reached only for values outside the named members, such as an integer cast to
            // CommonStrings.
            return "";
        }
        
        public static string GetTipsString(int levelNo)
        {
            string result = "";
            // Only levels 0, 2 and 5 have tips; every other level gets the empty string.
            switch (levelNo)
            {
                case 0: result = "Press [X] to boost.\nPress [A] to jump.\nUse [RB] / [LB] to\nmove the camera.";
                    // The gamepad text is assigned first and replaced when keyboard support is on;
                    // mGame must already be set by Initialize here, otherwise this line throws
                    // NullReferenceException.
                    if( mGame.mKeyboardSupport ) 
                    {
                        result = "Press R-Shift to boost.\nPress Enter to jump.\nUse bracket keys to\nmove the camera.";
                    }
                    break;
                case 2: result = "Those enemy fliers\ncan be easily avoided\nthe slower you go."; break;
                case 5: result = "Playing a harder difficulty\nlevel will get you more points\nin the end, making it easier\nto unlock more levels."; break;
            }
            return result;
        }
    }
}
