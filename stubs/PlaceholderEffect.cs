// Stand-in for the game's compiled shader effects, which do not ship. One MonoGame effect (MGFX version 10, OpenGL
// profile) is written in memory with plain GLSL and serves every effect asset: it holds every parameter the code sets,
// with the class, type and size its SetValue needs, and every technique the code selects, each with one pass. The
// shaders only transform the geometry by the effect's matrices and colour it by its texture and colour; the post
// effects are plain copies. PlaceholderContentManager hands out one instance per asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    /// <summary>
    /// Create builds the effect bytes on its first call, keeps them in sCode and makes a new Effect
    /// from them on every call. Build splits each name group in the parameter and technique tables
    /// into one entry per name. Scalar, vector and matrix parameters that no array holds and that
    /// some shader source names get slots in one vec4 uniform array, reached through #define lines.
    /// Build then writes the shaders with their attributes and samplers, then every parameter, then
    /// one single-pass technique per name, and puts a header with a hash of that body in front.
    /// </summary>
    static class PlaceholderEffect
    {
        enum Kind { Float, Vector2, Vector3, Vector4, Matrix, Texture2D, TextureCube }

        // Render's mWeightsH / mOffsetsH hold this many blur taps.
        const int kBlurTaps = 15;

        static readonly (string mNames, Kind mKind, int mCount)[] kParameters =
        {
            ("World View Projection WorldView g_mWorld g_mLightView g_mLightProj MatrixTransform LightWVP", Kind.Matrix, 0),
            ("Fade AlphaFade Alpha SwayTimer SpecularExp BlendShapeValue BlurBase BloomThreshold BloomIntensity " +
             "BaseIntensity BloomSaturation BaseSaturation Shininess SpecularPower NumLights NumVertexLights " +
             "ShakeValueLength ShakeValueWidth ShakeValueHeight ShakeValueHeightClamp ShakeValueAdd", Kind.Float, 0),
            ("g_LightPos LightColor AmbientLightColor ModelColor ShakePosition", Kind.Vector3, 0),
            // LightPosition is set as a Vector4 by MainGame and as a Vector3 by ArtManager; a float4 takes both.
            ("ColorAmb ColorDiff ColorSpec LightPosition CameraPosition CloudShadowState", Kind.Vector4, 0),
            ("weights", Kind.Float, kBlurTaps),
            ("offsets", Kind.Vector2, kBlurTaps),
            ("Bones", Kind.Matrix, SkinnedEffect.MaxBones),
            ("LightIntensityValues LightInnerIntensity", Kind.Float, MainGame.kMaxLights),
            ("LightPositionValues LightColorValues", Kind.Vector3, MainGame.kMaxLights),
            ("VertexLightIntensityValues VertexLightInnerIntensity", Kind.Float, DeferredRender.kMaxVertexLights),
            ("VertexLightPositionValues VertexLightColorValues", Kind.Vector3, DeferredRender.kMaxVertexLights),
            ("textureSample textureSampleWrap ITexture ITexture3 Texture Texture2 ShadowMap", Kind.Texture2D, 0),
            ("ReflectionMap", Kind.TextureCube, 0),
        };

        // Technique names, then the vertex and pixel shader of their pass. A pass with no vertex shader keeps
        // SpriteBatch's own, as the post effects are drawn through SpriteBatch.
        static readonly (string mNames, string mVertex, string mPixel)[] kTechniques =
        {
            ("NormalMapping NormalMappingReflection NormalMappingWater TextureMapping NormalMappingShadow " +
             "NormalMappingShadowReflection NormalMappingShadowWater TextureMappingShadow", "Model", "Model"),
            ("NormalMappingVertexColor NormalMappingWaterVertexColor NormalMappingShadowVertColor " +
             "NormalMappingShadowWaterVertexColor Procedural ProceduralDual ProceduralShadow ProceduralDualShadow", "ModelColor", "Model"),
            ("GouraudShaderTechnique", "Default", "Color"),
            ("TextureTechnique TextureTechniqueColorVertex TextureTechniqueColorVertexSway TextureDialogTechnique", "Default", "Texture"),
            ("TextureTechniqueWrap", "Default", "TextureWrap"),
            ("TextureRenderInstances", "Instances", "Texture"),
            ("ShadowMapRender ShadowMapRenderSkinned ShadowMapRenderBlendshape", "Shadow", "Depth"),
            ("ShadowMapRenderInstanced ShadowMapRenderSkinnedInstanced ShadowMapRenderBlendshapeInstanced", "ShadowInstanced", "Depth"),
            ("GaussianBlur CopyScreen BlurFullScreen MotionBlur SimpleClip", "Screen", "Sprite"),
            ("BloomExtract BloomCombine", null, "Sprite"),
        };

        // The instance stream (ArtManager.InstanceVertexDeclaration) carries a Matrix per instance, its rows as
        // BlendWeight 0..3.
        static readonly (string mName, VertexElementUsage mUsage, int mIndex)[] kAttributes =
        {
            ("aPos", VertexElementUsage.Position, 0),
            ("aNormal", VertexElementUsage.Normal, 0),
            ("aUV", VertexElementUsage.TextureCoordinate, 0),
            ("aUV1", VertexElementUsage.TextureCoordinate, 1),
            ("aColor", VertexElementUsage.Color, 0),
            ("aRow0", VertexElementUsage.BlendWeight, 0),
            ("aRow1", VertexElementUsage.BlendWeight, 1),
            ("aRow2", VertexElementUsage.BlendWeight, 2),
            ("aRow3", VertexElementUsage.BlendWeight, 3),
        };

        static readonly Dictionary<string, string> kVertexShaders = new Dictionary<string, string>
        {
            { "Default", "gl_Position = aPos * WorldView * Projection; vTexCoord0 = aUV; vFrontColor = aColor;" },
            { "Instances",
              "vec4 r = aUV.x < 0.5 ? aRow0 : aUV.x < 1.5 ? aRow1 : aUV.x < 2.5 ? aRow2 : aRow3;" +
              "gl_Position = vec4(r.xyz, 1.0) * WorldView * Projection; vTexCoord0 = aUV1;" +
              "vFrontColor = vec4(aRow0.w, aRow1.w, aRow2.w, aRow3.w);" },
            { "Screen", "gl_Position = aPos * MatrixTransform; vTexCoord0 = aUV; vFrontColor = aColor;" },
            { "Model", "gl_Position = aPos * World * View * Projection; vTexCoord0 = aUV; vFrontColor = vec4(vec3(0.8 + 0.2 * aNormal.y), 1.0);" },
            { "ModelColor", "gl_Position = aPos * World * View * Projection; vTexCoord0 = aUV; vFrontColor = aColor * vec4(vec3(0.8 + 0.2 * aNormal.y), 1.0);" },
            { "Shadow", "gl_Position = aPos * g_mWorld * g_mLightView * g_mLightProj; vTexCoord0 = gl_Position.zwzw;" },
            { "ShadowInstanced",
              "gl_Position = (aPos.x * aRow0 + aPos.y * aRow1 + aPos.z * aRow2 + aRow3) * g_mLightView * g_mLightProj;" +
              "vTexCoord0 = gl_Position.zwzw;" },
        };

        static readonly Dictionary<string, string> kPixelShaders = new Dictionary<string, string>
        {
            { "Color", "gl_FragColor = vFrontColor * vec4(vec3(Fade), AlphaFade);" },
            { "Texture", "gl_FragColor = texture2D(textureSample, vTexCoord0.xy) * vFrontColor * vec4(vec3(Fade), AlphaFade);" },
            { "TextureWrap", "gl_FragColor = texture2D(textureSampleWrap, vTexCoord0.xy) * vFrontColor * vec4(vec3(Fade), AlphaFade);" },
            { "Model", "gl_FragColor = texture2D(Texture, vTexCoord0.xy) * vFrontColor * vec4(ModelColor * Fade, Alpha);" },
            { "Depth", "gl_FragColor = vec4(vTexCoord0.x / vTexCoord0.y);" },
            { "Sprite", "gl_FragColor = texture2D(ITexture, vTexCoord0.xy) * vFrontColor;" },
        };

        static byte[] sCode;

        public static Effect Create(GraphicsDevice device)
        {
            if (sCode == null)
            {
                sCode = Build();
            }
            return new Effect(device, sCode);
        }

        static byte[] Build()
        {
            var names = new List<string>();
            var kinds = new List<Kind>();
            var counts = new List<int>();
            foreach (var group in kParameters)
            {
                foreach (string name in group.mNames.Split(' '))
                {
                    names.Add(name);
                    kinds.Add(group.mKind);
                    counts.Add(group.mCount);
                }
            }

            var sources = new List<string>(kVertexShaders.Values);
            sources.AddRange(kPixelShaders.Values);
            string allSource = string.Join("\n", sources);

            // Only the parameters a shader reads take registers in the one constant buffer both stages share; each
            // scalar or vector takes a whole register, a matrix four.
            var uniforms = new StringBuilder();
            var registers = new List<(int mParameter, int mRegister)>();
            int numRegisters = 0;
            for (int i = 0; i < names.Count; i++)
            {
                if (kinds[i] >= Kind.Texture2D || counts[i] > 0 || !Uses(allSource, names[i]))
                {
                    continue;
                }
                registers.Add((i, numRegisters));
                string value = kinds[i] == Kind.Matrix ?
                    string.Format("mat4(u[{0}], u[{1}], u[{2}], u[{3}])", numRegisters, numRegisters + 1, numRegisters + 2, numRegisters + 3) :
                    string.Format("u[{0}].{1}", numRegisters, "xyzw".Substring(0, 1 + (int)kinds[i]));
                uniforms.AppendFormat("#define {0} {1}\n", names[i], value);
                numRegisters += kinds[i] == Kind.Matrix ? 4 : 1;
            }
            string prelude = "#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n" +
                "uniform vec4 u[" + numRegisters + "];\n" + uniforms + "varying vec4 vTexCoord0;\nvarying vec4 vFrontColor;\n";

            var body = new MemoryStream();
            var writer = new BinaryWriter(body);

            writer.Write(1);
            writer.Write("u");
            writer.Write((short)(numRegisters * 16));
            writer.Write(registers.Count);
            foreach (var register in registers)
            {
                writer.Write(register.mParameter);
                writer.Write((ushort)(register.mRegister * 16));
            }

            var shaderIndex = new Dictionary<string, int>();
            writer.Write(kVertexShaders.Count + kPixelShaders.Count);
            foreach (var shader in kVertexShaders)
            {
                shaderIndex["vs" + shader.Key] = shaderIndex.Count;
                var glsl = new StringBuilder(prelude + "uniform vec4 posFixup;\n");
                var attributes = new List<int>();
                for (int a = 0; a < kAttributes.Length; a++)
                {
                    if (Uses(shader.Value, kAttributes[a].mName))
                    {
                        glsl.AppendFormat("attribute vec4 {0};\n", kAttributes[a].mName);
                        attributes.Add(a);
                    }
                }
                // The last three lines are the ones every MonoGame GLSL vertex shader ends with: flip y while a
                // render target is bound, and map D3D depth to GL.
                glsl.Append("void main()\n{\n" + shader.Value + "\ngl_Position.y = gl_Position.y * posFixup.y;\n" +
                    "gl_Position.xy += posFixup.zw * gl_Position.ww;\ngl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");
                WriteShader(writer, true, glsl.ToString(), new List<int>(), null, null);
                writer.Write((byte)attributes.Count);
                foreach (int a in attributes)
                {
                    writer.Write(kAttributes[a].mName);
                    writer.Write((byte)kAttributes[a].mUsage);
                    writer.Write((byte)kAttributes[a].mIndex);
                    writer.Write((short)0);
                }
            }
            foreach (var shader in kPixelShaders)
            {
                shaderIndex["ps" + shader.Key] = shaderIndex.Count;
                var glsl = new StringBuilder(prelude);
                var samplers = new List<int>();
                for (int i = 0; i < names.Count; i++)
                {
                    if (kinds[i] >= Kind.Texture2D && Uses(shader.Value, names[i]))
                    {
                        glsl.AppendFormat("uniform {0} {1};\n", kinds[i] == Kind.TextureCube ? "samplerCube" : "sampler2D", names[i]);
                        samplers.Add(i);
                    }
                }
                glsl.Append("void main()\n{\n" + shader.Value + "\n}\n");
                WriteShader(writer, false, glsl.ToString(), samplers, names, kinds);
                writer.Write((byte)0);
            }

            writer.Write(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                WriteParameter(writer, names[i], kinds[i], counts[i]);
            }

            int numTechniques = 0;
            foreach (var group in kTechniques)
            {
                numTechniques += group.mNames.Split(' ').Length;
            }
            writer.Write(numTechniques);
            foreach (var group in kTechniques)
            {
                foreach (string name in group.mNames.Split(' '))
                {
                    writer.Write(name);
                    writer.Write(0);
                    writer.Write(1);
                    writer.Write("P0");
                    writer.Write(0);
                    writer.Write(group.mVertex == null ? -1 : shaderIndex["vs" + group.mVertex]);
                    writer.Write(shaderIndex["ps" + group.mPixel]);
                    writer.Write(false);
                    writer.Write(false);
                    writer.Write(false);
                }
            }
            writer.Write(kSignature);
            writer.Flush();

            // The effect key is the cache key of MonoGame's effect cache; a hash of the body keeps it apart from
            // every other effect.
            byte[] bodyBytes = body.ToArray();
            int key = unchecked((int)2166136261);
            foreach (byte b in bodyBytes)
            {
                key = unchecked((key ^ b) * 16777619);
            }

            var code = new MemoryStream();
            var header = new BinaryWriter(code);
            header.Write(kSignature);
            header.Write((byte)10);
            header.Write((byte)0);
            header.Write(key);
            header.Write(bodyBytes);
            return code.ToArray();
        }

        const int kSignature = 0x5846474D;

        static bool Uses(string source, string name)
        {
            return Regex.IsMatch(source, "\\b" + name + "\\b");
        }

        static void WriteShader(BinaryWriter writer, bool vertex, string glsl, List<int> samplers, List<string> names, List<Kind> kinds)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(glsl);
            writer.Write(vertex);
            writer.Write(bytes.Length);
            writer.Write(bytes);
            writer.Write((byte)samplers.Count);
            for (int s = 0; s < samplers.Count; s++)
            {
                writer.Write((byte)(kinds[samplers[s]] == Kind.TextureCube ? 1 : 0));
                writer.Write((byte)s);
                writer.Write((byte)s);
                writer.Write(false);
                writer.Write(names[samplers[s]]);
                writer.Write((byte)samplers[s]);
            }
            writer.Write((byte)1);
            writer.Write((byte)0);
        }

        // An array is written as a parent with one unnamed element per entry; only leaves carry data, here 1 for
        // every component (identity for matrices), so colours and fades start opaque.
        static void WriteParameter(BinaryWriter writer, string name, Kind kind, int count)
        {
            bool texture = kind >= Kind.Texture2D;
            int rows = texture ? 0 : kind == Kind.Matrix ? 4 : 1;
            int columns = texture ? 0 : kind == Kind.Matrix ? 4 : kind == Kind.Float ? 1 : (int)kind + 1;
            writer.Write((byte)(texture ? EffectParameterClass.Object : kind == Kind.Matrix ? EffectParameterClass.Matrix :
                kind == Kind.Float ? EffectParameterClass.Scalar : EffectParameterClass.Vector));
            writer.Write((byte)(kind == Kind.Texture2D ? EffectParameterType.Texture2D :
                kind == Kind.TextureCube ? EffectParameterType.TextureCube : EffectParameterType.Single));
            writer.Write(name);
            writer.Write(string.Empty);
            writer.Write(0);
            writer.Write((byte)rows);
            writer.Write((byte)columns);
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                WriteParameter(writer, string.Empty, kind, 0);
            }
            writer.Write(0);
            if (count == 0 && !texture)
            {
                for (int i = 0; i < rows * columns; i++)
                {
                    writer.Write(kind != Kind.Matrix || i % 5 == 0 ? 1.0f : 0.0f);
                }
            }
        }
    }
}
