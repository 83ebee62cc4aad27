/*
 * Keeps the scene editor's rendering state in static fields. Setup stores the device, content
 * manager and screen size, and Initialize stores the sprite batch. Setup has to run before
 * ResetViewport, StartDraw and LoadTexture, because each of them uses the stored device.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SceneEditor
{
    public class RenderSys
    {
        public static string mContentFolderPrefix = "";

        private static GraphicsDevice sDevice;
        private static ContentManager sContent;
        private static SpriteBatch sSpriteBatch;
        private static int sWidth;
        private static int sHeight;

        public static void Setup(GraphicsDevice device, ContentManager content, int width, int height)
        {
            sDevice = device;
            sContent = content;
            sWidth = width;
            sHeight = height;
        }

        public static void Initialize(SpriteBatch spriteBatch)
        {
            sSpriteBatch = spriteBatch;
        }

        public static void ResetViewport()
        {
            // Covers the full size given to Setup, e.g. 1280 by 720 gives a viewport from (0, 0)
            // that is 1280 wide and 720 high.
            sDevice.Viewport = new Viewport(0, 0, sWidth, sHeight);
        }

        public static void Load()
        {
        }

        /// <summary>
        /// Scene textures are plain image files under mContentFolderPrefix.
        /// </summary>
        public static Texture2D LoadTexture(string textureName)
        {
            // The prefix is joined to the name with no separator added, so it has to end with one
            // of its own. The using block closes the file once the texture is built.
            using (FileStream stream = File.OpenRead(mContentFolderPrefix + textureName))
            {
                return Texture2D.FromStream(sDevice, stream);
            }
        }

        public static void StartDraw(float fadeValue)
        {
            // Each draw pass begins from the full-size viewport.
            ResetViewport();
        }
    }
}
