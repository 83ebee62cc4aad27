/*
 * Turns the ball's fire direction toward a requested one at a time-scaled rate about the player
 * position axis, and picks a stereo side for its sounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    /// <summary>
    /// Ball object
    /// </summary>
    public partial class Ball
    {
        public void SetNewFireDirection(float time, Vector3 newdir)
        {
            // The sign of newdir's dot product with this normal shows which side of the fire
            // direction it lies on, choosing the turn way.
            Vector3 N = Vector3.Cross(mFireDirection, mPlayerPosition);
            if (Vector3.Dot(newdir, N) > 0)
            {
                Matrix m = Matrix.CreateFromAxisAngle(mPlayerPosition, -time * 15);
                mFireDirection = Vector3.Transform(mFireDirection, m);
                N = Vector3.Cross(mFireDirection, mPlayerPosition);
                // A flipped sign means the turn of time * 15 radians (0.24 at time 0.016) passed
                // newdir, so it snaps there.
                if (Vector3.Dot(newdir, N) < 0)
                {
                    mFireDirection = newdir;
                }
            }
            else
            {
                Matrix m = Matrix.CreateFromAxisAngle(mPlayerPosition, time * 15);
                mFireDirection = Vector3.Transform(mFireDirection, m);
                N = Vector3.Cross(mFireDirection, mPlayerPosition);
                if (Vector3.Dot(newdir, N) > 0)
                {
                    mFireDirection = newdir;
                }
            }
        }


        public AudioManager.SoundDirection GetAudioDirection()
        {
            // Only two-player games pan: player 0 left, any other right.
            if (mBoard.mNumPlayers == 2)
            {
                if (mPlayerNo == 0)
                {
                    return AudioManager.SoundDirection.Left;
                }
                else
                {
                    return AudioManager.SoundDirection.Right;
                }
            }
            return AudioManager.SoundDirection.NoDirection;
        }

    }
}
