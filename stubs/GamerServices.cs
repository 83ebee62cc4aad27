// Stand-in for Microsoft.Xna.Framework.GamerServices (the Xbox LIVE marketplace and sign-in service), which MonoGame
// does not have. Only Guide.IsTrialMode is called. A billing stand-in answers unpaid: the game runs as its own trial.
// Only a test's own call may change it (the internal setter, reached through InternalsVisibleTo).
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool sIsTrialMode = true;

        public static bool IsTrialMode
        {
            get { return sIsTrialMode; }
            internal set { sIsTrialMode = value; }
        }
    }
}
