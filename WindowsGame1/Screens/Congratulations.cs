/*
 * Shows a dialog telling the player they have finished every level and that a new game plus option
 * now exists, then closes when A or Start is pressed. Setup must run before Update, because Update
 * plays its sound through the game reference that Setup stores. Both input and text wait until the
 * base dialog reports ready.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AnimLib;

namespace WindowsGame1.Screens
{
    class Congratulations : Dialog
    {
        MainGame mGame;

        int mPageNo;

        public Congratulations(MainGame game) : base(game)
        {
        }

        public void Setup(MainGame game)
        {
            SetBoxDimensions(-9.0f, -8.0f, 9.0f, 8.0f, 0.0f, (uint)0xA0151040);

            // Kept so Update can reach the audio manager.
            mGame = game;

            mPageNo = 0;
        }

        public override void Update(float time)
        {
            base.Update(time);

            if (IsReady())
            {
                int selected = 0;
                // The selected value only fills the ref parameter; nothing here reads it.
                Dialog.PressType press = UpdateCursor(false, 0, ref selected);
                if (press == Dialog.PressType.Start_Pressed || press == Dialog.PressType.A_Pressed)
                {
                    mGame.mAudioManager.Play(AudioManager.SoundName.FE_Select);
                    SetClosing();
                }
            }
        }

        public override void Draw(Render render)
        {
            // The flag covers only the drawing between here and the reset at the end, so later
            // draws are not treated as dialog drawing.
            render.mDialog = true;

            base.Draw(render);

            // This is the same IsReady gate that Update uses for input.
            if (IsReady())
            {
                render.DrawHeadingString("Congratulations!", new Vector2(230, 90), 0xFFFFFFFF, 0.8f, 0.0f);
                
                render.DrawNormalString("You've finshed all of the levels in this game.\nA new game plus option has been added\nwhen you create a new profile,\nfeaturing a more difficult game experience\nwith more enemies, obstacles, and\nstronger bosses.  Give it a try!", new Vector2(230, 140), 0xFF80FFFF, 0.5f, 0.0f);
                
                render.DrawNormalString("[A] Select", new Vector2(500, 353), 0xFFD0D0D0, 0.6f, 0.35f);
            }

            render.mDialog = false;
        }
    }
}
