/*
 * Shows a closing thank-you dialog. On A or Start it asks the operating system shell to open a web
 * page and then closes, and on B it only closes. Setup sizes and colours the box. Update and Draw
 * respond to input and draw text only once the base dialog reports IsReady.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;

namespace WindowsGame1.Screens
{
    class Finished : Dialog
    {
        public Finished(MainGame game)
            : base(game)
        {
        }

        public void Setup()
        {
            // Sets the box from corner (-9, -8) to corner (9, 8), with the given packed colour.
            SetBoxDimensions(-9.0f, -8.0f, 9.0f, 8.0f, 0.0f, 0xA0151040);
        }
        public override void Update(float time)
        {


            if (IsReady())
            {
                int which = 0;
                // The cursor is updated with no selectable items, so only the returned press type
                // is used.
                Dialog.PressType e = base.UpdateCursor(false, 0, ref which);
                if (e == Dialog.PressType.Start_Pressed || e == Dialog.PressType.B_Pressed || e == Dialog.PressType.A_Pressed)
                {
                    if (e == Dialog.PressType.A_Pressed || e == Dialog.PressType.Start_Pressed)
                    {
                        try
                        {
                            // UseShellExecute hands the address to the system's default handler
                            // instead of launching it as a program.
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://indiedb.com/games/armillo-the-parallel-universe-mystery") { UseShellExecute = true });
                        }
                        catch (System.ComponentModel.Win32Exception)
                        {
                            // No program to open it with (xdg-open off Windows): the dialog just closes.
                        }
                    }
                    // Reached for all three accepted presses, including after a failed launch.
                    SetClosing();
                }
            }
            // Runs every frame, whether or not the dialog is ready.
            base.Update(time);
        }

        public override void Draw(Render render)
        {
            // mDialog is raised only around this dialog's own drawing and lowered again before
            // returning.
            render.mDialog = true;
            base.Draw(render);
            if (IsReady())
            {
                render.DrawHeadingString("Thanks for playing!", new Vector2(210f, 90f), 4294967295u, 0.8f, 0f);
                render.DrawNormalString("If you kinda like what you saw or are\n curious to see how we can make\n  this game better, or chat with the devs,\n   follow us at:\n\n indiedb.com/games/\n  armillo-the-parallel-universe-mystery\n\n  Once again, thanks for giving us a whirl!", new Vector2(230f, 150f), 4286644223u, 0.5f, 0f);
                render.DrawNormalString("[A] Go to URL  [B] Continue", new Vector2(240f, 353f), 4291875024u, 0.6f, 0.35f);
            }
            render.mDialog = false;
        }
    }
}
