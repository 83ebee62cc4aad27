/*
 * Shared game settings; MaxPlayers is a writable static field, not a const.
 */
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    static class GameConstants
    {
        public static int MaxPlayers = 4;
    }

}
