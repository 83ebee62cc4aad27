/*
 * Static caches and thin wrappers for scene objects, textures and animation instances.
 * GetObjectInstance and GetTextureInstance scan a list and load on a miss, so repeated calls with
 * the same names share one instance until ClearList replaces both lists. The animation and draw
 * helpers pass an AnimInstance through to the Object's timeline methods, and the Read*FromArray
 * helpers decode values from a byte array while advancing a caller-held offset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SceneEditor
{
    using Elements;

    public class ObjectManager
    {
        /// <summary>
        /// Pairs a loaded texture with the name it was requested by, which is the cache key.
        /// </summary>
        public class TextureData
        {
            public string mTextureName;
            public Texture2D mTexture;
        }

        /// <summary>
        /// Static caches shared by every caller; lookups scan them in order, and entries are
        /// dropped only when ClearList replaces the whole list.
        /// </summary>
        private static List<TextureData> mTextureLoadedList = new List<TextureData>();
        private static List<Elements.Object> mObjectLoadedList = new List<Elements.Object>();

        public static bool mIsInEditorMode = false;

        /// <summary>
        /// Clears the entire list to saving memory
        /// </summary>
        public static void ClearList()
        {
            // Objects and textures returned earlier stay usable by whoever holds them, but later
            // lookups load new copies.
            mObjectLoadedList = new List<Elements.Object>();
            mTextureLoadedList = new List<TextureData>();
        }

        /// <summary>
        /// Returns a shared instance, so changes one caller makes to it are seen by every caller
        /// asking for the same names.
        /// </summary>
        public static Elements.Object GetObjectInstance(string dirName, string name)
        {
            foreach( Elements.Object obj in mObjectLoadedList )
            {
                if( obj.mObjectTypeName == dirName
                    && obj.mPrimitive.mPrimitiveName == name )
                {
                    return obj;
                }
            }

            Elements.Object ret = new Elements.Object();

            // The primitive file is name plus ".prm", and name is also passed as the third
            // argument.
            ret.Load(dirName, name + ".prm", name);

            mObjectLoadedList.Add(ret);

            return ret;
        }

        public static Texture2D GetTextureInstance(string textureName)
        {
            foreach (TextureData data in mTextureLoadedList)
            {
                if (data.mTextureName == textureName)
                {
                    return data.mTexture;
                }
            }
            // On a miss the texture is loaded through RenderSys and cached under the requested
            // string, so later calls with that exact string return the same Texture2D.
            Texture2D texture = RenderSys.LoadTexture(textureName);

            TextureData newData = new TextureData();
            newData.mTexture = texture;
            newData.mTextureName = textureName;
            mTextureLoadedList.Add(newData);

            return texture;
        }

        public static AnimInstance CreateAnimationInstance(SceneEditor.Elements.Object obj, string animName)
        {
            AnimInstance instance = obj.GenerateAnimInstanceList(obj.GetTimeline(animName), 0);
            // The helpers below read the timeline from the instance, so mTimeline must be set
            // here.
            instance.mTimeline = obj.GetTimeline(animName);
            obj.GenerateAnimInstanceList(instance.mTimeline, 0);

            return instance;
        }

        public static void SetAnimAbsoluteTime(SceneEditor.Elements.Object obj, ref AnimInstance anim, float time)
        {
            obj.UpdateAnimPose( anim.mTimeline, time, ref anim);
        }

        public static void UpdateAnim(SceneEditor.Elements.Object obj, ref AnimInstance anim, float time)
        {
            obj.SimulateAnimInstanceList(anim.mTimeline, time, ref anim);
        }
        
        /// <summary>
        /// Only sets a flag on the main progress; whatever reads mBreakLoop acts on it later.
        /// </summary>
        public static void BreakMainLoop(ref AnimInstance anim)
        {
            anim.mMainAnimProgress.mBreakLoop = true;
        }

        public static void BeginRender(float fadeValue)
        {
            RenderSys.StartDraw( fadeValue );
        }
            
        public static void DrawObject(SceneEditor.Elements.Object obj, Matrix mat, AnimInstance anim )
        {
            obj.Draw(mat, false, false, anim );
        }
        
        public static void DrawScene(SceneEditor.Elements.Object obj, AnimInstance anim )
        {
            // The camera pose at the main animation's current loop and time becomes the draw
            // matrix for the whole scene.
            Matrix curCameraMatrix = anim.mTimeline.GetCameraPose(anim.mMainAnimProgress.mLooped, anim.mMainAnimProgress.mTime);

            DrawObject(obj, curCameraMatrix, anim );
        }

        public static Matrix GetSceneCameraMatrix(AnimInstance anim)
        {
            return ( anim.mTimeline.GetCameraPose(anim.mMainAnimProgress.mLooped, anim.mMainAnimProgress.mTime));
        }

        /// <summary>
        /// Each reader returns the value at ofs and moves ofs past it; e.g. ofs 10 reads bytes 10
        /// to 13 and leaves ofs at 14.
        /// </summary>
        public static int ReadIntFromArray(byte[] array, ref int ofs)
        {
            ofs += 4;
            return BitConverter.ToInt32(array, ofs - 4);
        }
        public static bool ReadBoolFromArray(byte[] array, ref int ofs)
        {
            ofs += 1;
            return BitConverter.ToBoolean(array, ofs - 1);
        }
        public static float ReadFloatFromArray(byte[] array, ref int ofs)
        {
            ofs += 4;
            return BitConverter.ToSingle(array, ofs - 4);
        }
        /// <summary>
        /// A string is a one-byte length followed by that many bytes, each cast straight to a char,
        /// so lengths run from 0 to 255 and only single-byte characters come through; ofs ends just
        /// past the last byte.
        /// </summary>
        public static string ReadStringFromArray(byte[] array, ref int ofs)
        {
            string val = "";
            int length = array[ofs];
            ofs += 1;

            for (int i = 0; i < length; i++)
            {
                val += (char)(array[ofs]);
                ofs += 1;
            }

            return val;
        }
    }
}
