// Stand-in for the game's built content (.xnb textures, fonts, effects and models), which does not ship. MainGame
// installs it as its Content. Load returns the real asset when its .xnb exists; otherwise it makes a placeholder in
// code: a small blank light grey texture or cube texture, a sprite font from a small built-in bitmap font (ASCII 32 to
// 126), the placeholder effect (PlaceholderEffect), or a small ball model (a planet of radius 1 for a level's
// terrain, a large ball for the sky) whose vertices use ArtManager's NormalMapTextureFormat and whose parts carry the
// placeholder effect. It also writes the missing XACT audio files (PlaceholderAudio) before AudioManager opens them.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using GameModel;

namespace WindowsGame1
{
    public class PlaceholderContentManager : ContentManager
    {
        // 7 x 12 glyphs for the characters 32 to 126, one byte per row, bit 0 the leftmost pixel (rasterised from
        // DejaVu Sans Mono).
        const string kGlyphs =
            "AAAAAAAAAAAAAAAAAAgICAgICAAIAAAAABQUFAAAAAAAAAAAACgkfhQUPxIKAAAAAAg8CgocKCgeCAgAAAcFJxgEOyg4AAAAABwEBAxa" +
            "UiJ8AAAAAAgICAAAAAAAAAAACAQEBAQEBAQECAAABAQICAgICAgEBAAAAAgqHBwqCAAAAAAAAAAACAg+CAgAAAAAAAAAAAAAAAgIBAAA" +
            "AAAAAAAcAAAAAAAAAAAAAAAAAAgIAAAAACAQEAgICAQEAgAAADxmQlJCQmY8AAAAAA4ICAgICAg+AAAAADxCQGAwGAR+AAAAADxCQDxg" +
            "QEI8AAAAADAwKCQmfiAgAAAAAD4CAj5gQEA+AAAAAHgEAjpGQkI8AAAAAH4gIBAQCAgEAAAAADxCQjxCQkI8AAAAADxCQkJ8QCAeAAAA" +
            "AAAACAgAAAgIAAAAAAAACAgAAAgIBAAAAAAAQDgGHGAAAAAAAAAAAD8APwAAAAAAAAAAAhxgOAYAAAAAABwgMBgICAAIAAAAADhkQnJK" +
            "SnIGBDgAABgYGCQkPEJCAAAAAD5CQj5CQkI+AAAAADhEAgICAkQ4AAAAAB4iQkJCQiIeAAAAAH4CAn4CAgJ+AAAAAH4CAn4CAgICAAAA" +
            "ADhEAgJiQkQ4AAAAAEJCQn5CQkJCAAAAAD4ICAgICAg+AAAAADggICAgICIcAAAAACISCgYKEiJCAAAAAAICAgICAgJ+AAAAAEJmZlpa" +
            "QkJCAAAAAEJGSkpSUmJCAAAAADxmQkJCQmY8AAAAAD5CQkI+AgICAAAAADxmQkJCQmY8YAAAAD5CQkI+IkICAAAAADxCAh5gQEI8AAAA" +
            "AH8ICAgICAgIAAAAAEJCQkJCQkI8AAAAAEJCJCQkGBgYAAAAAEFJSVU2NiIiAAAAAEIkJBgYJCRCAAAAAGMiFBwICAgIAAAAAH4gIBAI" +
            "DAR+AAAADAQEBAQEBAQEDAAAAAIEBAgICBAQIAAADAgICAgICAgIDAAAAAwSIQAAAAAAAAAAAAAAAAAAAAAAAAB/CBAAAAAAAAAAAAAA" +
            "AAAAHiA8IiI8AAAAAgICHiIiIiIeAAAAAAAAPAYCAgY8AAAAICAgPCIiIiI8AAAAAAAAHCI+AgI8AAAAMAgIPggICAgIAAAAAAAAPCIi" +
            "IiI8IBwAAgICGiYiIiIiAAAACAAADggICAg+AAAACAAADggICAgICAYAAgICEgoGChIiAAAABwQEBAQEBAQYAAAAAAAAPioqKioqAAAA" +
            "AAAAGiYiIiIiAAAAAAAAHCIiIiIcAAAAAAAAHiIiIiIeAgIAAAAAPCIiIiI8ICAAAAAAPCQEBAQEAAAAAAAAPAIOMCAeAAAAAAQEHwQE" +
            "BAQcAAAAAAAAIiIiIiI8AAAAAAAAIiIUFBQIAAAAAAAAQUEqKhQUAAAAAAAANhQICBQ2AAAAAAAAIhIUFAwIBAYAAAAAPhAYDAQ+AAAA" +
            "OAgICAYICAgIOAAACAgICAgICAgICAgADggICDAICAgIDgAAAAAAAAAOcAAAAAAA";

        const int kGlyphWidth = 7;
        const int kGlyphHeight = 12;
        const int kFontScale = 2;

        readonly Dictionary<string, object> mPlaceholders = new Dictionary<string, object>();

        public PlaceholderContentManager(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            PlaceholderAudio.WriteMissing();
        }

        public override T Load<T>(string assetName)
        {
            if (File.Exists(Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName + ".xnb")))
            {
                return base.Load<T>(assetName);
            }

            object asset;
            lock (mPlaceholders)
            {
                if (mPlaceholders.TryGetValue(assetName, out asset))
                {
                    return (T)asset;
                }
            }

            // Made outside the lock: on the loading thread, making GPU resources waits for the main thread.
            asset = Make(typeof(T), assetName);
            if (asset == null)
            {
                return base.Load<T>(assetName);
            }
            lock (mPlaceholders)
            {
                if (!mPlaceholders.ContainsKey(assetName))
                {
                    mPlaceholders[assetName] = asset;
                }
                return (T)mPlaceholders[assetName];
            }
        }

        object Make(Type type, string assetName)
        {
            GraphicsDevice device = ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            if (type == typeof(Texture2D))
            {
                return MakeTexture(device);
            }
            if (type == typeof(TextureCube))
            {
                TextureCube cube = new TextureCube(device, 4, false, SurfaceFormat.Color);
                foreach (CubeMapFace face in Enum.GetValues(typeof(CubeMapFace)))
                {
                    cube.SetData(face, Grey(16));
                }
                return cube;
            }
            if (type == typeof(SpriteFont))
            {
                return MakeFont(device);
            }
            if (type == typeof(Effect))
            {
                return PlaceholderEffect.Create(device);
            }
            if (type == typeof(Model))
            {
                // A level's terrain is a planet of radius 1, the surface at height 0. The sky, drawn round the camera
                // at its own size, has to clear every near plane the cameras use. Other models are small balls.
                if (assetName.StartsWith(ArtManager.kLevelArtName))
                {
                    return MakeModel(device, 1.0f, 64);
                }
                return MakeModel(device, assetName.EndsWith(ArtManager.ModelName.SpaceBox.ToString()) ? 50.0f : 0.5f, 16);
            }
            if (type == typeof(CustomModel))
            {
                VertexBuffer vertices;
                IndexBuffer indices;
                MakeBall(device, 0.5f, 16, out vertices, out indices);
                CustomModel model = new CustomModel();
                model.modelParts.Add(new CustomModel.ModelPart { VertexCount = vertices.VertexCount, VertexBuffer = vertices, IndexBuffer = indices, Effect = MakeModelEffect(device) });
                return model;
            }
            return null;
        }

        static Color[] Grey(int count)
        {
            Color[] pixels = new Color[count];
            for (int i = 0; i < count; i++)
            {
                pixels[i] = Color.LightGray;
            }
            return pixels;
        }

        static Texture2D MakeTexture(GraphicsDevice device)
        {
            Texture2D texture = new Texture2D(device, 16, 16);
            texture.SetData(Grey(16 * 16));
            return texture;
        }

        static SpriteFont MakeFont(GraphicsDevice device)
        {
            byte[] rows = Convert.FromBase64String(kGlyphs);
            int cellWidth = kGlyphWidth * kFontScale;
            int cellHeight = kGlyphHeight * kFontScale;
            int numGlyphs = rows.Length / kGlyphHeight;
            // Cells are a texel apart, so that scaled text does not filter in its neighbours.
            Texture2D texture = new Texture2D(device, 16 * (cellWidth + 1), (numGlyphs + 15) / 16 * (cellHeight + 1));
            Color[] pixels = new Color[texture.Width * texture.Height];

            var bounds = new List<Rectangle>();
            var cropping = new List<Rectangle>();
            var characters = new List<char>();
            var kerning = new List<Vector3>();
            for (int c = 0; c < numGlyphs; c++)
            {
                Rectangle cell = new Rectangle(c % 16 * (cellWidth + 1), c / 16 * (cellHeight + 1), cellWidth, cellHeight);
                for (int y = 0; y < cellHeight; y++)
                {
                    for (int x = 0; x < cellWidth; x++)
                    {
                        if ((rows[c * kGlyphHeight + y / kFontScale] >> (x / kFontScale) & 1) != 0)
                        {
                            pixels[(cell.Y + y) * texture.Width + cell.X + x] = Color.White;
                        }
                    }
                }
                bounds.Add(cell);
                cropping.Add(new Rectangle(0, 0, cellWidth, cellHeight));
                characters.Add((char)(' ' + c));
                kerning.Add(new Vector3(0, cellWidth, 0));
            }
            texture.SetData(pixels);
            return new SpriteFont(texture, bounds, cropping, characters, cellHeight + kFontScale, 0, kerning, '?');
        }

        static Effect MakeModelEffect(GraphicsDevice device)
        {
            // A model's effect comes with its own diffuse texture bound.
            Effect effect = PlaceholderEffect.Create(device);
            effect.Parameters["Texture"].SetValue(MakeTexture(device));
            return effect;
        }

        static Model MakeModel(GraphicsDevice device, float radius, int segments)
        {
            VertexBuffer vertices;
            IndexBuffer indices;
            MakeBall(device, radius, segments, out vertices, out indices);
#pragma warning disable CS0618
            ModelMeshPart part = new ModelMeshPart();
#pragma warning restore CS0618
            part.VertexBuffer = vertices;
            part.IndexBuffer = indices;
            part.NumVertices = vertices.VertexCount;
            part.PrimitiveCount = indices.IndexCount / 3;

            // The part takes its effect once it belongs to a mesh.
            ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part });
            mesh.BoundingSphere = new BoundingSphere(Vector3.Zero, radius);
            part.Effect = MakeModelEffect(device);

            ModelBone root = new ModelBone();
            root.Index = 0;
            root.Transform = Matrix.Identity;
            root.AddMesh(mesh);
            mesh.ParentBone = root;

            Model model = new Model(device, new List<ModelBone> { root }, new List<ModelMesh> { mesh });
            model.Root = root;
            // Animated models read a one-bone skeleton with the clip "Take 001"; the others ignore the tag.
            List<Keyframe> keyframes = new List<Keyframe> { new Keyframe(0, TimeSpan.Zero, Matrix.Identity) };
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip> { { "Take 001", new AnimationClip(TimeSpan.FromSeconds(1), keyframes) } };
            model.Tag = new SkinningData(clips, new List<Matrix> { Matrix.Identity }, new List<Matrix> { Matrix.Identity }, new List<int> { -1 });
            return model;
        }

        // A ball around the origin, a latitude-longitude grid whose tangents follow the longitude and whose
        // triangles wind clockwise seen from outside. BufferUsage.None keeps the buffers readable.
        static void MakeBall(GraphicsDevice device, float radius, int segments, out VertexBuffer vertices, out IndexBuffer indices)
        {
            int rings = segments / 2;
            var verts = new ArtManager.NormalMapTextureFormat[(rings + 1) * (segments + 1)];
            var index = new short[rings * segments * 6];
            for (int r = 0; r <= rings; r++)
            {
                for (int c = 0; c <= segments; c++)
                {
                    float theta = MathHelper.Pi * r / rings;
                    float phi = MathHelper.TwoPi * c / segments;
                    Vector3 n = new Vector3((float)(Math.Sin(theta) * Math.Cos(phi)), (float)Math.Cos(theta), (float)(Math.Sin(theta) * Math.Sin(phi)));
                    Vector3 t = new Vector3(-(float)Math.Sin(phi), 0, (float)Math.Cos(phi));
                    int v = r * (segments + 1) + c;
                    verts[v].mPosition = n * radius;
                    verts[v].mNormal = n;
                    verts[v].mTextCoord = new Vector2((float)c / segments, (float)r / rings);
                    verts[v].mTangent = t;
                    verts[v].mBinormal = Vector3.Cross(n, t);
                }
            }
            int i = 0;
            for (int r = 0; r < rings; r++)
            {
                for (int c = 0; c < segments; c++)
                {
                    short a = (short)(r * (segments + 1) + c);
                    short b = (short)(a + segments + 1);
                    index[i++] = a;
                    index[i++] = b;
                    index[i++] = (short)(a + 1);
                    index[i++] = (short)(a + 1);
                    index[i++] = b;
                    index[i++] = (short)(b + 1);
                }
            }
            vertices = new VertexBuffer(device, ArtManager.NormalMapTextureFormat.VertexDeclaration, verts.Length, BufferUsage.None);
            vertices.SetData(verts);
            indices = new IndexBuffer(device, IndexElementSize.SixteenBits, index.Length, BufferUsage.None);
            indices.SetData(index);
        }
    }
}
