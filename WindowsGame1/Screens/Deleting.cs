/*
 * A dialog that saves the game profile once it is ready, shows a two-line warning while ready, and
 * requests closing once its one-unit timer runs out.
 */
using Microsoft.Xna.Framework;

namespace WindowsGame1.Screens
{
    public class Deleting : Dialog
    {
        float mTimer;
        bool mSaved;
        MainGame mGame;

        public Deleting( MainGame game )
            : base( game )
        {

        }

        /// <summary>
        /// Call before showing the dialog: it resets the timer and saved flag so the dialog can be
        /// reused, and stores the game whose profile is saved.
        /// </summary>
        public void Setup( MainGame game )
        {
            SetBoxDimensions( -0.75f, -0.2f, 0.75f, 0.2f, 0.0f, 0xC0603020 );

            mTimer = 1.0f;
            mSaved = false;
            mGame = game;
        }

        public override void Update( float time )
        {
            if ( IsReady() )
            {
                // The flag limits saving to the first ready update.
                if ( !mSaved )
                {
                    mGame.SaveProfile();
                    mSaved = true;
                }

                // With updates of 0.25, closing is requested on the fourth ready update.
                mTimer -= time;

                // If the timer has expired, close the dialog box
                if ( mTimer <= 0.0f )
                {
                    SetClosing();
                }
            }

            base.Update( time );
        }

        public override void Draw( Render render )
        {
            base.Draw( render );

            if ( IsReady() )
            {
                render.DrawString( "Deleting...  Please do not", new Vector2( 220, 220 ), 0xFFFFFFFF );
                render.DrawString( "turn off the console.", new Vector2( 220, 250 ), 0xFFFFFFFF );
            }
        }
    }
}
