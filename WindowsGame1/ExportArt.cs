/*
 * Writes line segments and mesh data out to files. SaveArtData turns each segment into a thin
 * Wavefront OBJ polygon. SaveImageMap draws segments into a 4096x2048 PNG laid out in the model's
 * texture space. ExportModelData writes a textured triangle mesh and its material file.
 * SaveArtData and CommitCurve share mPolyList and mPolyIdx, so CommitCurve only works after
 * SaveArtData has reset them.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WindowsGame1
{
    public class ExportArt
    {
        public struct LineSegment
        {
            public Vector3 mPointB;
            public Vector3 mPointA;
            public Color mColor;
        }

        /// <summary>
        /// Face lines built by CommitCurve, held back so they can be written after every vertex
        /// line.
        /// </summary>
        List<object> mPolyList;
        /// <summary>
        /// Next OBJ vertex index. OBJ indices start at 1, so SaveArtData sets this to 1 before any
        /// curve is committed.
        /// </summary>
        int mPolyIdx = 0;
        /// <summary>
        /// Writes two vertices per point and appends both indices to one face line. Example: with
        /// mPolyIdx at 1 and two points, vertices 1 to 4 are written in the order A, scaled A, B,
        /// scaled B, the face becomes "f 1 2 3 4", and mPolyIdx ends at 5.
        /// </summary>
        void CommitCurve(System.IO.StreamWriter file, List<object> curveList)
        {          
            string idxList = "f";
            for (int i = 0; i < curveList.Count; i++)
            {
                Vector3 top = (Vector3)curveList[i];
                // A copy 1% nearer the origin gives the polygon a small width.
                Vector3 bottom = ((Vector3)curveList[i])*0.99f;
                file.WriteLine("v " + top.X.ToString(CultureInfo.InvariantCulture) + " " + top.Y.ToString(CultureInfo.InvariantCulture) + " " + top.Z.ToString(CultureInfo.InvariantCulture));
                file.WriteLine("v " + bottom.X.ToString(CultureInfo.InvariantCulture) + " " + bottom.Y.ToString(CultureInfo.InvariantCulture) + " " + bottom.Z.ToString(CultureInfo.InvariantCulture));
                idxList = idxList + " " + mPolyIdx + " " + (mPolyIdx+1);                
                mPolyIdx+=2;
            }
            file.WriteLine();
            
            mPolyList.Add(idxList);
        }

        /// <summary>
        /// Each segment becomes a two-point curve, so every segment adds four vertices and one
        /// four-index face.
        /// </summary>
        public void SaveArtData(string fileName, List<LineSegment> lineList, float ballRadius)
        {

            System.IO.FileInfo f = new System.IO.FileInfo(fileName);
            System.IO.StreamWriter file = f.CreateText();

            List<object> list = new List<object>();

            mPolyList = new List<object>();
            mPolyIdx = 1;
            
            for (int i = 0; i < lineList.Count; i++)
            {
                LineSegment l = lineList[i];
                list=new List<object>();
                list.Add(l.mPointA);
                list.Add(l.mPointB);
                CommitCurve(file, list);
            }
                        
            // Faces come after all vertex lines, so every index they use is already defined.
            foreach(string polyLine in mPolyList)
                file.WriteLine(polyLine);


            file.Close();
            
            
        }

        /// <summary>
        /// Endpoints are mapped to texture coordinates by ray casting, then drawn as white lines on
        /// a black target that is saved as PNG.
        /// </summary>
        public void SaveImageMap(MainGame game, string fileName, List<LineSegment> lineList, float ballRadius)
        {
            RenderTarget2D meshMap = new RenderTarget2D(game.GraphicsDevice, 4096, 2048 );
            game.GraphicsDevice.SetRenderTarget(meshMap);
            game.GraphicsDevice.Clear( ClearOptions.Target, Color.Black, 1.0f, 0 );

            
            for (int i = 0; i < lineList.Count; i++)
            {
                LineSegment l = lineList[i];
                // Segments with a NaN X on either end are not drawn.
                if (!float.IsNaN(l.mPointA.X) && !float.IsNaN(l.mPointB.X))
                {
                    Vector2 from = game.mArtManager.RayCastModelUV(l.mPointA);
                    Vector2 to = game.mArtManager.RayCastModelUV(l.mPointB);

                    // Segments whose texture-space endpoints are 0.2 or more apart are not drawn.
                    if ((from - to).Length() < 0.2f)                
                    {
                        // Maps 0..1 texture coordinates to -1..1. With Y negated in the call,
                        // texture point (0.75, 0.25) is drawn at (0.5, 0.5).
                        from = ( from - new Vector2( 0.5f, 0.5f) ) * 2;
                        to   = ( to - new Vector2( 0.5f, 0.5f) ) * 2;
                        
                        game.mRender.DrawLineRender(from.X, -from.Y, to.X, -to.Y, 0.0f, 0xffffffff);
                    }
                }
            }

            // Unbinds the target so drawing returns to the back buffer before its pixels are
            // saved.
            game.GraphicsDevice.SetRenderTarget(null);
            System.IO.FileStream frameFile;
            frameFile = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
            meshMap.SaveAsPng(frameFile, 4096, 2048);
            frameFile.Close();
            meshMap.Dispose();
        }

        /// <summary>
        /// Keeps only position and texture coordinate from each vertex.
        /// </summary>
        public static void ExportModelData(Render.TextureVertexColorSwayFormat[] verts, int[] indices)
        {
            List<ModelVertexData> mvd = new List<ModelVertexData>();
            for (int i = 0; i < verts.Length; i++)
            {
                ModelVertexData data = new ModelVertexData();
                data.pos = verts[i].mPosition;
                data.uv = verts[i].mTextCoord;
                mvd.Add(data);
            }

            ExportModelData(mvd, indices);
        }
        public struct ModelVertexData
        {
            public Vector3 pos;
            public Vector2 uv;
        }
        /// <summary>
        /// Writes grass.obj and textures.mtl in the working directory. A position and its UV share
        /// one index.
        /// </summary>
        public static void ExportModelData(List<ModelVertexData> vertData, int[] indices)
        {
            
            System.IO.FileInfo f = new System.IO.FileInfo("grass.obj");
            System.IO.StreamWriter file = f.CreateText();


            file.WriteLine("mtllib textures.mtl");
            file.WriteLine("usemtl GrassTexture");
            

            for (int i = 0; i < vertData.Count; i++)
            {                
                file.WriteLine("v " + vertData[i].pos.X.ToString(CultureInfo.InvariantCulture) + " " + vertData[i].pos.Y.ToString(CultureInfo.InvariantCulture) + " " + vertData[i].pos.Z.ToString(CultureInfo.InvariantCulture) );
            }
            for (int i = 0; i < vertData.Count; i++)
            {
                file.WriteLine("vt " + vertData[i].uv.X.ToString(CultureInfo.InvariantCulture) + " " + vertData[i].uv.Y.ToString(CultureInfo.InvariantCulture) );
            }


            // Adds 1 to each index in the caller's array, so calling twice shifts the indices by
            // 2. Example: triangle 0, 1, 2 becomes "f 1/1 2/2 3/3". The length must be a multiple
            // of 3.
            for (int i = 0; i < indices.Length; i += 3)
            {
                indices[i]+=1;
                indices[i+1]+=1;
                indices[i+2]+=1;
                file.WriteLine("f " + (indices[i]) + "/" + (indices[i]  ) + " " + (indices[i + 1] ) + "/" + (indices[i+1]  ) + " " + (indices[i + 2] ) + "/" + (indices[i + 2]  ));

            }
            
            
            
            file.Close();


            // Defines the GrassTexture material named in the OBJ header, using grass2.png for its
            // ambient and diffuse maps.
            f = new System.IO.FileInfo("textures.mtl");
            file = f.CreateText();
            file.WriteLine(" newmtl GrassTexture");
            file.WriteLine("   Ka 1.000 1.000 1.000");
            file.WriteLine("   Kd 1.000 1.000 1.000");
            file.WriteLine("   map_Ka grass2.png");
            file.WriteLine("   map_Kd grass2.png");            
            file.Close();
        }
    }
}
