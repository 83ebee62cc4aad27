/*
 * Describes one texture slot for the scene editor and round-trips it through a binary format. A
 * TextureDef is either a fractal map, stored as value and color-point tables, or a named image
 * with a UV rectangle. Save writes the two flags and then only the fields for that kind; Load
 * reads them back in the same order through ObjectManager helpers, and Resolve then turns the name
 * into a Texture2D. GetUVCoord and SetBounds share mTextureUVStart and mTextureUVScale to map
 * positions into texture coordinates.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SceneEditor.Elements
{
    public class Textures
    {
        public Textures()
        {
        }

        public enum TextureDrawMode
        {   
            NoTextures,
            SingleTexture,
            SingleNormalMap,
            DualTextureBlend,
            DualTextureAdd,
            DualTextureNeutAdd,
            DualTextureSubtract,
            TextureAndNormalMap
        };

        public class TextureDef
        {
            public class FractalPoints
            {
                public float mValue;
                public Color mColor;
            };

            public bool mIsFractalMap;
            public bool mIsNormalMap;
            public string mTextureName;
            public Vector2 mTextureUVStart;
            public Vector2 mTextureUVScale;
            public int mFractalRandSeed;
            public float[] mFractalMapValues;
            public FractalPoints[] mFractalPoints;
            public Texture2D mTexture;

            /// <summary>
            /// Copies only the name, the UV rectangle and the two flags. The fractal seed, both
            /// fractal arrays and mTexture keep their type defaults (0 and null), so call Resolve
            /// on the copy to get a texture.
            /// </summary>
            public TextureDef(TextureDef def)
            {
                mTextureName = def.mTextureName;
                mTextureUVScale = def.mTextureUVScale;
                mTextureUVStart = def.mTextureUVStart;       
                mIsFractalMap = def.mIsFractalMap;
                mIsNormalMap = def.mIsNormalMap;
            }

            /// <summary>
            /// A new def starts as an unnamed image with a unit UV rectangle; mFractalPoints gets
            /// five slots that stay null until points are assigned.
            /// </summary>
            public TextureDef()
            {
                mTextureName = "";
                mTextureUVScale = new Vector2(1, 1);
                mTextureUVStart = new Vector2(0, 0);
                mTexture = null;
                mIsFractalMap = false;
                mIsNormalMap = false;

                mFractalRandSeed = 1000;
                mFractalMapValues = new float[10];
                mFractalPoints = new FractalPoints[5];
            }

            /// <summary>
            /// Layout: two bools come first. A fractal map then writes an int count followed by
            /// that many floats, and another int count followed by, for each point, a float and its
            /// R, G, B and A channels, each as a 32-bit int. Otherwise it writes the name string
            /// and four floats. Load must read in exactly this order.
            /// </summary>
            public void Save(ref FileStream fs, ref BinaryWriter w)
            {
                w.Write(mIsFractalMap);
                w.Write(mIsNormalMap);
                if (mIsFractalMap)
                {
                    w.Write(mFractalMapValues.Length);
                    for (int a = 0; a < mFractalMapValues.Length; a++)
                        w.Write(mFractalMapValues[a]);
                    w.Write(mFractalPoints.Length);
                    for (int a = 0; a < mFractalPoints.Length; a++)
                    {
                        w.Write(mFractalPoints[a].mValue);
                        w.Write((Int32)mFractalPoints[a].mColor.R);
                        w.Write((Int32)mFractalPoints[a].mColor.G);
                        w.Write((Int32)mFractalPoints[a].mColor.B);
                        w.Write((Int32)mFractalPoints[a].mColor.A);
                    }
                }
                else
                {
                    w.Write(mTextureName);
                    w.Write(mTextureUVStart.X);
                    w.Write(mTextureUVStart.Y);
                    w.Write(mTextureUVScale.X);
                    w.Write(mTextureUVScale.Y);
                }
            }

            /// <summary>
            /// Advances ofs past each value it reads, so on return ofs points at the next record.
            /// The branch taken on the fractal flag just read matches the one Save took. Color
            /// channels come back as ints and are cast to byte, so 255 round-trips to 255.
            /// </summary>
            public void Load(byte[] data, ref int ofs, int versionNo)
            {
                mIsFractalMap = ObjectManager.ReadBoolFromArray(data, ref ofs);
                mIsNormalMap = ObjectManager.ReadBoolFromArray(data, ref ofs);
                if (mIsFractalMap)
                {
                    int count = ObjectManager.ReadIntFromArray(data, ref ofs);
                    mFractalMapValues = new float[count];
                    for (int a = 0; a < count; a++)
                        mFractalMapValues[a] = ObjectManager.ReadFloatFromArray(data, ref ofs);
                    count = ObjectManager.ReadIntFromArray(data, ref ofs);
                    mFractalPoints = new FractalPoints[count];
                    for (int a = 0; a < count; a++)
                    {
                        FractalPoints pnt = new FractalPoints();
                        pnt.mValue = ObjectManager.ReadFloatFromArray(data, ref ofs);
                        pnt.mColor.R = (byte)ObjectManager.ReadIntFromArray(data, ref ofs);
                        pnt.mColor.G = (byte)ObjectManager.ReadIntFromArray(data, ref ofs);
                        pnt.mColor.B = (byte)ObjectManager.ReadIntFromArray(data, ref ofs);
                        pnt.mColor.A = (byte)ObjectManager.ReadIntFromArray(data, ref ofs);
                        mFractalPoints[a] = pnt;
                    }
                }
                else
                {
                    mTextureName = ObjectManager.ReadStringFromArray(data, ref ofs);
                    mTextureUVStart.X = ObjectManager.ReadFloatFromArray(data, ref ofs);
                    mTextureUVStart.Y = ObjectManager.ReadFloatFromArray(data, ref ofs);
                    mTextureUVScale.X = ObjectManager.ReadFloatFromArray(data, ref ofs);
                    mTextureUVScale.Y = ObjectManager.ReadFloatFromArray(data, ref ofs);
                }
            }

            public void Resolve()
            {
                // Cleared first so that a fractal map or an empty name ends with mTexture null,
                // instead of keeping a texture left over from an earlier Resolve.
                mTexture = null;
                if (mIsFractalMap == false)
                {
                    if (mTextureName != "")
                        mTexture = ObjectManager.GetTextureInstance(mTextureName);
                }
            }

            /// <summary>
            /// Divides component by component. With start (0,1) and scale (2,-1), pos (1,0.5) gives
            /// ((1-0)/2, (0.5-1)/-1) = (0.5,0.5). A zero scale component produces infinity or NaN
            /// instead of an exception.
            /// </summary>
            public Vector2 GetUVCoord(Vector2 pos)
            {
                return (pos - mTextureUVStart) / mTextureUVScale;
            }

            /// <summary>
            /// Takes the x range and a y pair, with y2 as the V origin. SetBounds(0,0,2,1) gives
            /// start (0,1) and scale (2,-1), so GetUVCoord then maps (0,1) to (0,0) and (2,0) to
            /// (1,1).
            /// </summary>
            public void SetBounds(float x, float y, float x2, float y2)
            {
                mTextureUVStart = new Vector2(x, y2);
                mTextureUVScale = new Vector2(x2 - x, y - y2);
            }
        };

    };
}
