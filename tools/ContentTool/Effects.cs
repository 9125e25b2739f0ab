/*
 * Builds five effects in memory and writes each one as an XNB file wrapping an MGFX body. Each Fx
 * collects parameters, constant buffers, shaders and techniques through registration calls that
 * return list indices. Later items refer to earlier ones only by those indices, so a parameter
 * must be registered before any buffer or sampler that names it, and shaders must be registered
 * before the passes that use them. Mgfx serialises the four lists in that order after a hash of
 * the body. Xnb then wraps the result in a type-reader header with a patched total length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentTool
{
    // Writes the game's five custom effects as MonoGame 3.8.3 DesktopGL effect .xnb files
    // (see shared/formats/effect-xnb.md). The GLSL is a hand port of the HLSL embedded in Map3d.cs.
    static class EffectWriter
    {
        /// <summary>
        /// Creates the Effects folder when missing and writes one file per effect named after
        /// Fx.Name, overwriting any file already there. For example, MapEffect becomes
        /// Effects/MapEffect.xnb.
        /// </summary>
        public static void Write(string contentDir)
        {
            string dir = Path.Combine(contentDir, "Effects");
            Directory.CreateDirectory(dir);
            foreach (Fx fx in new[] { MapEffect(), MapEditingEffect(), MapShadow(), MapShadowQuad(), QuadEffect() })
                File.WriteAllBytes(Path.Combine(dir, fx.Name + ".xnb"), Xnb(fx.Mgfx()));
        }

        // ---- GLSL sources ----

        const string PosFixup = @"    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
";

        // XNA's p * M with M uploaded transposed: vs_uniforms_vec4[k] is column k.
        const string VsHeader = @"#version 110
uniform vec4 vs_uniforms_vec4[4];
uniform vec4 posFixup;
attribute vec4 aPosition;
vec4 Wvp(vec4 p)
{
    return vec4(dot(p, vs_uniforms_vec4[0]), dot(p, vs_uniforms_vec4[1]), dot(p, vs_uniforms_vec4[2]), dot(p, vs_uniforms_vec4[3]));
}
";

        /// <summary>
        /// The body must leave main open, because PosFixup supplies the closing brace. First it
        /// scales y by posFixup.y, shifts xy by posFixup.zw times w, and maps clip z from 0..w to
        /// -w..w, so z = 0 becomes -w and z = w stays w.
        /// </summary>
        static string Vs(string decls, string body) => VsHeader + decls + "void main()\n{\n" + body + PosFixup;

        /// <summary>
        /// Pixel shaders close main themselves and get no position fixup.
        /// </summary>
        static string Ps(string decls, string body) => "#version 110\n" + decls + "void main()\n{\n" + body + "}\n";

        /// <summary>
        /// Sends the full position through Wvp and passes the texture coordinate on unchanged in
        /// vTex, which PsTexture samples with.
        /// </summary>
        static readonly string VsTransform = Vs("attribute vec4 aTexCoord;\nvarying vec4 vTex;\n",
            "    gl_Position = Wvp(aPosition);\n    vTex = aTexCoord;\n");

        // Editing and shadow Transform flatten the polygon onto z = 0.
        static readonly string VsTransformFlat = Vs("attribute vec4 aTexCoord;\nvarying vec4 vTex;\n",
            "    gl_Position = Wvp(vec4(aPosition.x, aPosition.y, 0.0, 1.0));\n    vTex = aTexCoord;\n");

        /// <summary>
        /// The offset text is pasted straight after aPosition, so " + aNormal * 0.06" moves each
        /// vertex 0.06 along its normal. Setting w to 1.0 afterwards keeps the normal's w out of
        /// the position. No texture coordinate is declared, so these shaders pair only with
        /// constant-colour pixel shaders.
        /// </summary>
        static string VsSilhouette(string offset) => Vs("attribute vec4 aNormal;\n",
            "    vec4 v = aPosition" + offset + ";\n    v.w = 1.0;\n    gl_Position = Wvp(v);\n");

        /// <summary>
        /// The uniform is named Sampler to match the name Mgfx writes in each sampler record.
        /// </summary>
        static readonly string PsTexture = Ps("uniform sampler2D Sampler;\nvarying vec4 vTex;\n",
            "    gl_FragColor = texture2D(Sampler, vTex.xy);\n");

        /// <summary>
        /// The colour text lands inside vec4(...), so it must be four comma-separated components.
        /// </summary>
        static string PsConstant(string color) => Ps("", "    gl_FragColor = vec4(" + color + ");\n");

        /// <summary>
        /// Skips VsHeader, so there is no matrix uniform and the position expression becomes the
        /// clip-space output directly. Vertices must already be transformed, and the shader still
        /// ends with PosFixup.
        /// </summary>
        static string VsColor(string position) => @"#version 110
uniform vec4 posFixup;
attribute vec4 aPosition;
attribute vec4 aColor;
varying vec4 vColor;
void main()
{
    gl_Position = " + position + @";
    vColor = aColor;
" + PosFixup;

        // ---- the five effects ----

        static readonly Attr Position = new Attr("aPosition", Usage.Position);
        /// <summary>
        /// Each Attr pairs an attribute name declared in the GLSL above with the vertex usage that
        /// feeds it. The names must match the GLSL text exactly.
        /// </summary>
        static readonly Attr Normal = new Attr("aNormal", Usage.Normal);
        static readonly Attr TexCoord = new Attr("aTexCoord", Usage.TextureCoordinate);
        static readonly Attr Color = new Attr("aColor", Usage.Color);

        // MonoGame's EffectPass.Apply replaces the whole DepthStencilState where XNA's pass changed only
        // ZWRITEENABLE, so each pass carries the depth state Map3d sets before using it, with the pass's
        // ZWriteEnable: Default for the back (DrawElements_Back), frontDepthStencil for Face
        // (DrawElements_Front), None for the shadow (DrawElements_Shadow).
        static Depth Default(bool zwrite) => new Depth(true, CompareLessEqual, zwrite, false, int.MaxValue);
        /// <summary>
        /// The depth test stays on but always passes, so front faces draw over anything already
        /// there. Stencil is enabled with a write mask of 1.
        /// </summary>
        static Depth Front(bool zwrite) => new Depth(true, CompareAlways, zwrite, true, 1);
        /// <summary>
        /// Depth testing and depth writes are both off, so the stored compare function has no
        /// effect.
        /// </summary>
        static readonly Depth NoDepth = new Depth(false, CompareLessEqual, false, false, int.MaxValue);

        /// <summary>
        /// Registration order fixes the parameter indices: WorldViewProj is 0, tex0 1, color 2 and
        /// floorColor 3. The 64-byte vertex buffer holds the 16 floats of the matrix, matching
        /// vs_uniforms_vec4[4]. The 16-byte pixel buffer holds floorColor's one vec4, matching
        /// ps_uniforms_vec4[1]. color is tied to no buffer or sampler.
        /// </summary>
        static Fx MapEffect()
        {
            var fx = new Fx("MapEffect");
            int wvp = fx.Param(Param.Matrix("WorldViewProj", "WORLDVIEWPROJECTION"));
            int tex = fx.Param(Param.Texture("tex0"));
            fx.Param(Param.Vector("color", 0f));
            int floorColor = fx.Param(Param.Vector("floorColor", 1f));
            int vsCb = fx.CBuffer("vs_uniforms_vec4", 64, wvp);
            int psCb = fx.CBuffer("ps_uniforms_vec4", 16, floorColor);

            int transform = fx.Shader(new Shader(true, VsTransform, vsCb, Position, TexCoord));
            int sil = fx.Shader(new Shader(true, VsSilhouette(" + aNormal * 0.06"), vsCb, Position, Normal));
            // Shifts each vertex by -0.5 in z before the same 0.06 push along the normal.
            int silFaceBack = fx.Shader(new Shader(true, VsSilhouette(" + vec4(0.0, 0.0, -0.5, 0.0) + aNormal * 0.06"), vsCb, Position, Normal));
            int silFace = fx.Shader(new Shader(true, VsSilhouette(" + aNormal * 0.04"), vsCb, Position, Normal));
            // Fills every pixel with floorColor read from the pixel constant buffer.
            int floorPs = fx.Shader(new Shader(false, Ps("uniform vec4 ps_uniforms_vec4[1];\n", "    gl_FragColor = ps_uniforms_vec4[0];\n"), psCb));
            int silShade = fx.Shader(new Shader(false, PsConstant("0.0, 0.0, 0.0, 1.0"), -1));
            int basePs = fx.Shader(new Shader(false, PsTexture, -1) { SamplerParam = tex });

            // Each silhouette pass draws the enlarged copy in black without depth writes before P0
            // draws the surface with them. In Floor the silhouette culls clockwise while the
            // surface culls counter-clockwise.
            fx.Technique("Floor",
                new Pass("Silouhette", sil, silShade, Default(false), CullClockwise),
                new Pass("P0", transform, floorPs, Default(true), CullCounterClockwise));
            fx.Technique("Face_Back",
                new Pass("Silouhette", silFaceBack, silShade, Default(false), CullCounterClockwise));
            fx.Technique("Face",
                new Pass("Silouhette", silFace, silShade, Front(false), CullCounterClockwise),
                new Pass("P0", transform, basePs, Front(true), CullCounterClockwise));
            return fx;
        }

        /// <summary>
        /// Keeps the same four parameters in the same order as MapEffect, so indices agree, but
        /// floorColor starts at zeros. Only the vertex buffer exists, and the single pass flattens
        /// geometry to z = 0 and textures it.
        /// </summary>
        static Fx MapEditingEffect()
        {
            var fx = new Fx("MapEditingEffect");
            int wvp = fx.Param(Param.Matrix("WorldViewProj", "WORLDVIEWPROJECTION"));
            int tex = fx.Param(Param.Texture("tex0"));
            fx.Param(Param.Vector("color", 0f));
            fx.Param(Param.Vector("floorColor", 0f));
            int vsCb = fx.CBuffer("vs_uniforms_vec4", 64, wvp);
            int vs = fx.Shader(new Shader(true, VsTransformFlat, vsCb, Position, TexCoord));
            int ps = fx.Shader(new Shader(false, PsTexture, -1) { SamplerParam = tex });
            fx.Technique("Face", new Pass("P0", vs, ps, Front(true), CullCounterClockwise));
            return fx;
        }

        static Fx MapShadow()
        {
            // Has no floorColor parameter, so it registers only three parameters, with indices 0
            // to 2.
            var fx = new Fx("MapShadow");
            int wvp = fx.Param(Param.Matrix("WorldViewProj", "WORLDVIEWPROJECTION"));
            int tex = fx.Param(Param.Texture("tex0"));
            fx.Param(Param.Vector("color", 0f));
            int vsCb = fx.CBuffer("vs_uniforms_vec4", 64, wvp);
            int vs = fx.Shader(new Shader(true, VsTransformFlat, vsCb, Position, TexCoord));
            // The embedded pixel shader ignores tex0, but Map3d sets it, so the parameter and its sampler stay.
            string glsl = Ps("uniform sampler2D Sampler;\n", "    gl_FragColor = vec4(0.0, 0.0, 0.1, 0.3);\n");
            // The sampler record points at tex0 at index 1 even though the shader output never
            // reads it.
            int ps = fx.Shader(new Shader(false, glsl, -1) { SamplerParam = tex });
            fx.Technique("Face", new Pass("P0", vs, ps, NoDepth, CullCounterClockwise));
            return fx;
        }

        static Fx MapShadowQuad()
        {
            // Registers no parameters or constant buffers, so Mgfx writes zero counts for both
            // lists here.
            var fx = new Fx("MapShadowQuad");
            int vs = fx.Shader(new Shader(true, VsColor("aPosition"), -1, Position, Color));
            int ps = fx.Shader(new Shader(false, PsConstant("0.0, 0.0, 0.0, 0.3"), -1));
            // Never drawn by the game, so no call-site depth state to keep.
            fx.Technique("Face", new Pass("P0", vs, ps, Default(false), CullCounterClockwise));
            return fx;
        }

        static Fx QuadEffect()
        {
            var fx = new Fx("QuadEffect");
            int vs = fx.Shader(new Shader(true, VsColor("vec4(aPosition.xyz, 1.0)"), -1, Position, Color));
            int ps = fx.Shader(new Shader(false, Ps("varying vec4 vColor;\n", "    gl_FragColor = vColor;\n"), -1));
            // With null depth and cull state the pass writes neither block, so drawing keeps
            // whatever state the caller had set. Each pixel takes the colour interpolated from the
            // vertices.
            fx.Technique("Face", new Pass("P0", vs, ps, null, null));
            return fx;
        }

        // ---- MGFX / XNB serialisation ----

        const byte CompareAlways = 0, CompareLessEqual = 3;
        const byte CullClockwise = 1, CullCounterClockwise = 2;

        /// <summary>
        /// Each usage is written as one byte in the attribute records.
        /// </summary>
        enum Usage : byte { Position = 0, Color = 1, TextureCoordinate = 2, Normal = 3 }

        record Attr(string Name, Usage Usage);

        record Depth(bool Enable, byte Function, bool Write, bool Stencil, int StencilWriteMask);

        /// <summary>
        /// Vs and Ps are indices into Fx's shader list. A null Depth or Cull leaves that state
        /// block out of the file.
        /// </summary>
        record Pass(string Name, int Vs, int Ps, Depth Depth, byte? Cull);

        /// <summary>
        /// Value holds Rows × Cols floats written raw after the header fields. A matrix gets 16
        /// zeros, a vector four copies of init, and a texture has no value.
        /// </summary>
        record Param(string Name, string Semantic, byte Class, byte Type, byte Rows, byte Cols, float[] Value)
        {
            public static Param Matrix(string name, string semantic) => new Param(name, semantic, 2, 3, 4, 4, new float[16]);
            public static Param Vector(string name, float init) => new Param(name, "", 1, 3, 1, 4, new[] { init, init, init, init });
            public static Param Texture(string name) => new Param(name, "", 3, 5, 0, 0, null);
        }

        /// <summary>
        /// CBuffer is an index into Fx's buffer list, or -1 for none. SamplerParam is -1 for no
        /// sampler, otherwise the index of the texture parameter.
        /// </summary>
        class Shader
        {
            public readonly bool IsVertex;
            public readonly string Glsl;
            public readonly int CBuffer;
            public readonly Attr[] Attributes;
            public int SamplerParam = -1;

            public Shader(bool isVertex, string glsl, int cbuffer, params Attr[] attributes)
            {
                IsVertex = isVertex;
                Glsl = glsl;
                CBuffer = cbuffer;
                Attributes = attributes;
            }
        }

        /// <summary>
        /// Each registration method returns the new item's position in its list, which is the index
        /// other items use. Nothing checks that a referenced index exists.
        /// </summary>
        class Fx
        {
            public readonly string Name;
            readonly List<Param> parameters = new List<Param>();
            readonly List<(string Name, int Size, int Param)> cbuffers = new List<(string, int, int)>();
            readonly List<Shader> shaders = new List<Shader>();
            readonly List<(string Name, Pass[] Passes)> techniques = new List<(string, Pass[])>();

            public Fx(string name) { Name = name; }

            public int Param(Param p) { parameters.Add(p); return parameters.Count - 1; }
            public int CBuffer(string name, int size, int param) { cbuffers.Add((name, size, param)); return cbuffers.Count - 1; }
            public int Shader(Shader s) { shaders.Add(s); return shaders.Count - 1; }
            public void Technique(string name, params Pass[] passes) => techniques.Add((name, passes));

            /// <summary>
            /// The body goes to its own stream first so that a hash of the finished body can be
            /// placed before it in the header.
            /// </summary>
            public byte[] Mgfx()
            {
                var body = new MemoryStream();
                var w = new BinaryWriter(body);

                w.Write(cbuffers.Count);
                foreach (var cb in cbuffers)
                {
                    w.Write(cb.Name);
                    w.Write((short)cb.Size);
                    // Each buffer record lists exactly one parameter: a count of 1 followed by
                    // that parameter's index.
                    w.Write(1);
                    w.Write(cb.Param);
                    w.Write((ushort)0);
                }

                w.Write(shaders.Count);
                foreach (Shader s in shaders)
                {
                    w.Write(s.IsVertex);
                    // The GLSL is written as an int length plus raw bytes, not as a
                    // length-prefixed string. All sources here are plain ASCII, so encoding loses
                    // nothing.
                    byte[] glsl = Encoding.ASCII.GetBytes(s.Glsl);
                    w.Write(glsl.Length);
                    w.Write(glsl);
                    // A shader has at most one sampler, so the count is written as 0 or 1.
                    w.Write((byte)(s.SamplerParam < 0 ? 0 : 1));
                    if (s.SamplerParam >= 0)
                    {
                        w.Write((byte)0); // 2D
                        w.Write((byte)0); // texture slot
                        w.Write((byte)0); // sampler slot
                        w.Write(true);
                        w.Write(new byte[] { 0, 0, 0 }); // AddressU/V/W = Wrap
                        w.Write(new byte[] { 255, 255, 255, 255 }); // border colour
                        w.Write((byte)0); // TextureFilter.Linear
                        w.Write(4); // MaxAnisotropy
                        w.Write(0); // MaxMipLevel
                        w.Write(0f); // MipMapLevelOfDetailBias
                        w.Write("Sampler");
                        // The parameter index is written as one byte, so it must be below 256. The
                        // effects here use at most four parameters.
                        w.Write((byte)s.SamplerParam);
                    }
                    if (s.CBuffer < 0)
                        w.Write((byte)0);
                    else
                    {
                        w.Write((byte)1);
                        // The buffer index has the same one-byte limit.
                        w.Write((byte)s.CBuffer);
                    }
                    w.Write((byte)s.Attributes.Length);
                    foreach (Attr a in s.Attributes)
                    {
                        w.Write(a.Name);
                        w.Write((byte)a.Usage);
                        w.Write((byte)0);
                        w.Write((short)0);
                    }
                }

                // Parameters are written in registration order, so each one's position in the file
                // is the index that buffer and sampler records refer to.
                w.Write(parameters.Count);
                foreach (Param p in parameters)
                {
                    w.Write(p.Class);
                    w.Write(p.Type);
                    w.Write(p.Name);
                    w.Write(p.Semantic);
                    w.Write(0); // annotations
                    w.Write(p.Rows);
                    w.Write(p.Cols);
                    w.Write(0); // elements
                    w.Write(0); // struct members
                    // The floats written must number Rows × Cols. Texture parameters write none.
                    if (p.Value != null)
                        foreach (float f in p.Value)
                            w.Write(f);
                }

                w.Write(techniques.Count);
                foreach (var t in techniques)
                {
                    w.Write(t.Name);
                    w.Write(0);
                    w.Write(t.Passes.Length);
                    foreach (Pass p in t.Passes)
                    {
                        w.Write(p.Name);
                        w.Write(0);
                        w.Write(p.Vs);
                        w.Write(p.Ps);
                        w.Write(false); // blend state
                        // A flag byte comes before each optional state block, so a null Depth or
                        // Cull writes only false.
                        w.Write(p.Depth != null);
                        if (p.Depth != null)
                        {
                            w.Write(new byte[] { 0, 0, 0, 0 }); // CCW stencil: Keep, Keep, Always, Keep
                            w.Write(p.Depth.Enable);
                            w.Write(p.Depth.Function);
                            w.Write(p.Depth.Write);
                            w.Write(0); // ReferenceStencil
                            w.Write((byte)0); // StencilDepthBufferFail = Keep
                            w.Write(p.Depth.Stencil);
                            w.Write((byte)0); // StencilFail = Keep
                            w.Write((byte)0); // StencilFunction = Always
                            w.Write(int.MaxValue); // StencilMask
                            w.Write((byte)0); // StencilPass = Keep
                            w.Write(p.Depth.StencilWriteMask);
                            w.Write(false); // TwoSidedStencilMode
                        }
                        w.Write(p.Cull != null);
                        if (p.Cull != null)
                        {
                            w.Write(p.Cull.Value);
                            w.Write(0f); // DepthBias
                            w.Write((byte)0); // FillMode.Solid
                            w.Write(true); // MultiSampleAntiAlias
                            w.Write(false); // ScissorTestEnable
                            w.Write(0f); // SlopeScaleDepthBias
                        }
                    }
                }
                w.Flush();
                byte[] bodyBytes = body.ToArray();

                var ms = new MemoryStream();
                var o = new BinaryWriter(ms);
                o.Write(Encoding.ASCII.GetBytes("MGFX"));
                o.Write((byte)10);
                o.Write((byte)0);
                // The hash covers only the body, so two effects with identical bodies get the same
                // key.
                o.Write(Hash(bodyBytes));
                o.Write(bodyBytes);
                o.Write(Encoding.ASCII.GetBytes("MGFX"));
                o.Flush();
                return ms.ToArray();
            }
        }

        // FNV-1a; distinct bodies give distinct EffectCache keys.
        static int Hash(byte[] data)
        {
            // The multiply wraps in uint arithmetic, since C# arithmetic is unchecked by default,
            // and the final cast can give a negative value. Empty data returns 2166136261
            // reinterpreted as int, which is -2128831035.
            uint h = 2166136261;
            foreach (byte b in data)
                h = (h ^ b) * 16777619;
            return (int)h;
        }

        static byte[] Xnb(byte[] mgfx)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("XNBd"));
            w.Write((byte)5);
            w.Write((byte)0);
            // The total length is unknown until everything is written, so a zero placeholder holds
            // its place.
            w.Write(0); // size, patched below
            w.Write7BitEncodedInt(1);
            w.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework, Version=3.8.3.0, Culture=neutral, PublicKeyToken=null");
            w.Write(0);
            w.Write7BitEncodedInt(0);
            w.Write7BitEncodedInt(1);
            // The MGFX bytes are written as an int length followed by the raw bytes.
            w.Write(mgfx.Length);
            w.Write(mgfx);
            w.Flush();
            byte[] bytes = ms.ToArray();
            // Offset 6 skips the four-byte "XNBd" magic and the two single bytes after it. The
            // value written is the whole file's length, header included.
            BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 6);
            return bytes;
        }
    }
}
