using Microsoft.Xna.Framework;
namespace WindowsGame1
{
    public static class LevelTunables
    {
        public class LevelInfo
        {
        }
    }
}
