/*
 * Exercises textures, samplers, shaders, shared uniforms, framebuffers, vertex batches and
 * blending against a live OpenGL context, mostly by drawing and then reading pixels or GL state
 * back. CreateTexture pins a managed array so that Texture.Create can read it through a raw
 * pointer. Read pulls mip level 0 of a texture back with glGetTexImage. Program compiles and links
 * a shader pair. Several tests rely on GL state that earlier calls leave behind, such as the
 * active texture unit and the bound texture, and restore it where later code would otherwise see a
 * change.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Archimedes;
using Archimedes.Materials;
using Archimedes.Math;
using Archimedes.Mesh;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Textures;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;
using ClampMode = Archimedes.Textures.ClampMode;
using FramebufferAttachment = Archimedes.Rendering.FramebufferAttachment;
using ShaderType = Archimedes.Materials.ShaderType;
using TextureUnit = Archimedes.Textures.TextureUnit;

namespace Underworld.Tests.Engine
{
    /// <summary>
    /// Textures, shaders, framebuffers, vertex batches and blending on the test window's context.
    /// </summary>
    public class GpuObjectsTest
    {
        /// <summary>
        /// The pin stops the garbage collector from moving the array while Texture.Create reads
        /// from its address. The finally frees the pin even if Create throws.
        /// </summary>
        internal static ITexture CreateTexture(TextureArguments arguments, Array data)
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                arguments.Data = handle.AddrOfPinnedObject();
                var texture = Texture.Create(arguments);
                // Data is cleared before the pin is released, so the arguments hold no address of
                // memory that may later move.
                arguments.Data = IntPtr.Zero;
                return texture;
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Binds the texture to Texture2D on whatever unit is active and fills a new array of count
        /// elements. For example, a 2×2 RGBA image read as bytes needs a count of 16. The binding
        /// stays changed after the call returns.
        /// </summary>
        internal static T[] Read<T>(ITexture texture, PixelFormat format, PixelType type, int count) where T : struct
        {
            var data = new T[count];
            GL.BindTexture(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, texture.Name);
            GL.GetTexImage(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 0, format, type, data);
            return data;
        }

        /// <summary>
        /// A null vertex source yields a program with only a fragment stage. A failed compile or
        /// link throws ShaderErrorException, as the shader error test shows.
        /// </summary>
        internal static IShaderProgram Program(string vertexSource, string fragmentSource)
        {
            var program = ShaderProgram.CreateProgram();
            if (vertexSource != null)
                program.Attach(ShaderProgram.CreateShader(ShaderType.VertexShader, vertexSource));
            program.Attach(ShaderProgram.CreateShader(ShaderType.FragmentShader, fragmentSource));
            program.Link();
            return program;
        }

        /// <summary>
        /// Scales and offsets the quad's texture coordinates; with uvScale 3 and uvOffset -1,
        /// coordinates from 0 to 1 become -1 to 2.
        /// </summary>
        private const string SampleAtVertex = @"#version 330
layout(location = 0) in vec3 position;
layout(location = 4) in vec3 texCoord;
uniform float uvScale;
uniform float uvOffset;
out vec2 uv;
void main()
{
    gl_Position = vec4(position, 1);
    uv = texCoord.xy * uvScale + uvOffset;
}
";

        /// <summary>
        /// Samples the bound texture at the shifted coordinate, so the sampler's clamp mode decides
        /// what appears outside the range 0 to 1.
        /// </summary>
        private const string SampleAtFragment = @"#version 330
uniform sampler2D tex;
in vec2 uv;
out vec4 fragColor;
void main()
{
    fragColor = texture(tex, uv);
}
";

        [Fact]
        public void TexturesKeepTheirDataInEachFormatAndFollowResize()
        {
            Gl.Run(() =>
            {
                Gl.ResetState();
                // Sixteen bytes are one RGBA texel per corner of a 2×2 texture.
                var rgba = new byte[] { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150, 160 };
                var texture = CreateTexture(new TextureArguments { Size = new Size2(2, 2), GenerateMipmaps = false }, rgba);
                Assert.Equal(rgba, Read<byte>(texture, PixelFormat.Rgba, PixelType.UnsignedByte, 16));

                var bgra = CreateTexture(new TextureArguments { Size = new Size2(1, 1), Format = TextureFormat.Bgra, GenerateMipmaps = false }, new byte[] { 1, 2, 3, 4 });
                // Bytes 1, 2, 3, 4 given as BGRA read back as RGBA become 3, 2, 1, 4: the red and
                // blue channels trade places.
                Assert.Equal(new byte[] { 3, 2, 1, 4 }, Read<byte>(bgra, PixelFormat.Rgba, PixelType.UnsignedByte, 4));

                var floats = new[] { 2.5f, -1f, 0.25f, 1f };
                // The values lie outside 0 to 1 and are exactly representable in half precision,
                // so both formats must return them unchanged and unclamped.
                foreach (var format in new[] { TextureFormat.RgbaFloat, TextureFormat.RgbaHalfFloat })
                {
                    var hdr = CreateTexture(new TextureArguments { Size = new Size2(1, 1), InternalFormat = format, DataType = IntristicType.Float, GenerateMipmaps = false }, floats);
                    Assert.Equal(floats, Read<float>(hdr, PixelFormat.Rgba, PixelType.Float, 4));
                }

                var depth = CreateTexture(new TextureArguments { Size = new Size2(1, 1), InternalFormat = TextureFormat.Depth, Format = TextureFormat.Depth, DataType = IntristicType.Float, GenerateMipmaps = false }, new[] { 0.5f });
                Assert.Equal(0.5f, Read<float>(depth, PixelFormat.DepthComponent, PixelType.Float, 1)[0], 3);

                // Resize uploads from the data pointer the texture was created with.
                var pixels = Enumerable.Range(0, 64).Select(i => (byte)i).ToArray();
                // The array holds 64 bytes, enough for 4×4 RGBA, and stays pinned until after
                // Resize, because the texture is created at 2×2 from this pointer.
                var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                var resized = Texture.Create(new TextureArguments { Size = new Size2(2, 2), Data = handle.AddrOfPinnedObject(), GenerateMipmaps = false });
                resized.Resize(new Size2(4, 4));
                Assert.Equal(new Size2(4, 4), resized.Size);
                Assert.Equal(pixels, Read<byte>(resized, PixelFormat.Rgba, PixelType.UnsignedByte, 64));
                handle.Free();

                // A 4×4 texture with mipmaps has level 2 at 1 texel wide (4, then 2, then 1).
                var mipmapped = CreateTexture(new TextureArguments { Size = new Size2(4, 4) }, pixels);
                mipmapped.Bind(TextureUnit.Texture0);
                int width;
                // Bind leaves the texture on Texture2D of unit 0, which is what this query reads.
                GL.GetTexLevelParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 2, GetTextureParameter.TextureWidth, out width);
                Assert.Equal(1, width);
                // After growing from 4×4 to 8×8 without data, level 1 must be 4 wide, so the mip
                // levels follow the new size.
                var grown = Texture.Create(new TextureArguments { Size = new Size2(4, 4) });
                grown.Resize(new Size2(8, 8));
                grown.Bind(TextureUnit.Texture0);
                GL.GetTexLevelParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 1, GetTextureParameter.TextureWidth, out width);
                Assert.Equal(4, width);

                // Four samples put the texture on the multisample target. Its binding is therefore
                // checked through TextureBinding2DMultisample, not TextureBinding2D.
                var multisample = Texture.Create(new TextureArguments { Size = new Size2(4, 4), Samples = 4 });
                multisample.Resize(new Size2(8, 8));
                multisample.Bind(TextureUnit.Texture2);
                Assert.Equal(multisample.Name, GL.GetInteger(GetPName.TextureBinding2DMultisample));
                GL.GetTexLevelParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2DMultisample, 0, GetTextureParameter.TextureWidth, out width);
                Assert.Equal(8, width);
                multisample.Unbind(TextureUnit.Texture2);
                Assert.Equal(0, GL.GetInteger(GetPName.TextureBinding2DMultisample));
                // No error flag may be left pending after the binds, resizes and unbinds above.
                Assert.Equal(ErrorCode.NoError, GL.GetError());

                texture.Bind(TextureUnit.Texture3);
                // Bind also makes its unit the active one.
                Assert.Equal((int)OpenTK.Graphics.OpenGL.TextureUnit.Texture3, GL.GetInteger(GetPName.ActiveTexture));
                Assert.Equal(texture.Name, GL.GetInteger(GetPName.TextureBinding2D));
                var name = texture.Name;
                texture.Dispose();
                // Dispose deletes the GL texture name, and any later Bind throws instead of
                // binding a dead name.
                Assert.False(GL.IsTexture(name));
                Assert.Throws<InvalidOperationException>(() => texture.Bind(TextureUnit.Texture0));
                // The active unit is returned to 0, because the Bind to unit 3 above left unit 3
                // active for later GL calls.
                GL.ActiveTexture(OpenTK.Graphics.OpenGL.TextureUnit.Texture0);
            });
        }

        [Fact]
        public void ClampModesSampleOutsideTheTextureAsTheirNamesSay()
        {
            var samples = Gl.Run(() =>
            {
                // Red on the left texel, green on the right; the quad samples u from -1 to 2.
                var program = Program(SampleAtVertex, SampleAtFragment);
                program.SetShaderVar1("uvScale", 3f);
                program.SetShaderVar1("uvOffset", -1f);
                program.SetShaderVar1("tex", 0);
                Gl.ResetState();
                return new[] { ClampMode.ClampToEdge, ClampMode.Repeat, ClampMode.MirrorRepeat }.Select(mode =>
                {
                    // Every mode gets a fresh 2×1 texture, so no sampler setting carries over from
                    // the previous mode.
                    var texture = CreateTexture(new TextureArguments { Size = new Size2(2, 1), ClampMode = mode, GenerateMipmaps = false }, new byte[] { 255, 0, 0, 255, 0, 255, 0, 255 });
                    texture.Bind(TextureUnit.Texture0);
                    program.Use();
                    new Quad().Draw();
                    program.Disuse();
                    // u = -0.75, -0.25 and 1.25.
                    return string.Concat(new[] { 0.0833, 0.25, 0.75 }.Select(x => Gl.ReadPixels((int)(x * Gl.Width), Gl.Height / 2, 1, 1)[0] > 128 ? "R" : "G"));
                }).ToArray();
            });

            // Clamp to edge gives -0.75 → left, -0.25 → left, 1.25 → right. Repeat gives 0.25,
            // 0.75 and 0.25. Mirror repeat gives 0.75, 0.25 and 0.75. That makes RRG, RGR and GRG.
            Assert.Equal(new[] { "RRG", "RGR", "GRG" }, samples);
        }

        [Fact]
        public void ShaderErrorsThrowWithTheDriversLog()
        {
            var log = new MemoryStream();
            // The logger writes into memory so the driver's messages can be searched. The finally
            // restores it so that later tests do not write into this stream.
            Logger.SetLogOut(log);
            try
            {
                Gl.Run(() =>
                {
                    // The compile error is raised by CreateShader itself, before any program
                    // exists.
                    Assert.Throws<ShaderErrorException>(() => ShaderProgram.CreateShader(ShaderType.FragmentShader, "#version 330\nvoid main() { undefinedCall(); }"));
                    var program = ShaderProgram.CreateProgram();
                    // Both stages compile on their own; the link fails because the vertex stage
                    // writes v as a vec3 while the fragment stage reads it as a vec4.
                    program.Attach(ShaderProgram.CreateShader(ShaderType.VertexShader, "#version 330\nout vec3 v;\nvoid main() { v = vec3(1); gl_Position = vec4(0); }"));
                    program.Attach(ShaderProgram.CreateShader(ShaderType.FragmentShader, "#version 330\nin vec4 v;\nout vec4 c;\nvoid main() { c = v; }"));
                    Assert.Throws<ShaderErrorException>(() => program.Link());
                });
            }
            finally
            {
                Logger.SetLogOut(null);
            }

            var text = System.Text.Encoding.UTF8.GetString(log.ToArray());
            Assert.Contains("undefinedCall", text);
            // The first non-empty line after the log's first line must mention v, the variable
            // whose type differs between the stages.
            Assert.Contains("v", text.Split('\n').Skip(1).FirstOrDefault(l => l.Length > 0) ?? "");
        }

        [Fact]
        public void CommonShaderVarsReplayTheLastValueOfEachNameIntoEveryProgram()
        {
            var colors = Gl.Run(() =>
            {
                var vars = new CommonShaderVars();
                var first = new Vector4(1, 0, 0, 1);
                var last = new Vector4(0, 0, 1, 1);
                vars.SetShaderVar4("color", ref first);
                // The second value for color replaces the first; only the last one set per name is
                // replayed.
                vars.SetShaderVar4("color", ref last);
                vars.SetShaderVar1("gain", 0.5f);
                vars.SetShaderVar2("steps", 1u, 2u);

                // With the values set above, c = (0, 0, 1, 1) × 0.5 × (2 - 1) = (0, 0, 0.5, 0.5).
                var fragment = "#version 330\nuniform vec4 color;\nuniform float gain;\nuniform uvec2 steps;\nout vec4 c;\nvoid main() { c = color * gain * float(steps.y - steps.x); }";
                Gl.ResetState();
                return Enumerable.Range(0, 2).Select(i =>
                {
                    var program = Program(null, fragment);
                    // Each of the two separate programs receives the shared values through CloneTo
                    // before it is used.
                    vars.CloneTo(program);
                    program.Use();
                    new Quad().Draw();
                    program.Disuse();
                    return Gl.ReadPixels(10, 10, 1, 1);
                }).ToArray();
            });

            // 0.5 may round to 127 or 128 depending on the driver, so 127 is counted as 128 before
            // comparing.
            Assert.All(colors, c => Assert.Equal(new byte[] { 0, 0, 128, 128 }, c.Select(b => (byte)(b == 127 ? 128 : b)).ToArray()));
        }

        [Fact]
        public void FramebuffersRenderIntoTheirTexturesAtTheirOwnViewport()
        {
            Gl.Run(() =>
            {
                Gl.ResetState();
                var texture = Texture.Create(new TextureArguments { Size = new Size2(8, 4), GenerateMipmaps = false });
                var depth = Renderbuffer.Create(new RenderbufferArgs { Size = new Size2(8, 4) });
                // Lock hands out a framebuffer from the pool and keeps it from being given out
                // again until it is unlocked.
                var framebuffer = FramebufferPool.Lock();
                framebuffer.AttachTexture(texture, FramebufferAttachment.ColorAttachment0);
                framebuffer.AttachRenderbuffer(depth, FramebufferAttachment.DepthAttachment);

                // Use sets the viewport to the given size, here 8×4, instead of the window's size.
                framebuffer.Use(new Size2(8, 4));
                var viewport = new int[4];
                GL.GetInteger(GetPName.Viewport, viewport);
                Assert.Equal(new[] { 0, 0, 8, 4 }, viewport);
                GL.ClearColor(0, 1, 0, 1);
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                // Disuse binds framebuffer 0 again and restores the window's viewport, which the
                // next two assertions check.
                framebuffer.Disuse();

                GL.GetInteger(GetPName.Viewport, viewport);
                Assert.Equal(new[] { 0, 0, Gl.Width, Gl.Height }, viewport);
                Assert.Equal(0, GL.GetInteger(GetPName.FramebufferBinding));
                // 8 × 4 texels × 4 bytes = 128 bytes. Every green byte, at an index where i % 4 is
                // 1, must hold the 255 of the clear colour.
                Assert.All(Read<byte>(texture, PixelFormat.Rgba, PixelType.UnsignedByte, 8 * 4 * 4).Where((b, i) => i % 4 == 1), b => Assert.Equal(255, b));

                depth.Resize(new Size2(16, 16));
                int height;
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, depth.Name);
                // The renderbuffer is bound first so that the query reads this renderbuffer's new
                // height.
                GL.GetRenderbufferParameter(RenderbufferTarget.Renderbuffer, RenderbufferParameterName.RenderbufferHeight, out height);
                Assert.Equal(16, height);

                // An unlocked framebuffer is handed out again; a locked one is not.
                FramebufferPool.Unlock(framebuffer);
                var again = FramebufferPool.Lock();
                Assert.Same(framebuffer, again);
                // The framebuffer in again is still locked, so the next Lock must return a
                // different one.
                Assert.NotSame(again, FramebufferPool.Lock());
            });
        }

        [Fact]
        public void VertexBatchesRefuseMismatchedCountsAndDrawWithEachIndexType()
        {
            var batch = Gl.Run(() => VertexBatch.Create());
            batch.AddAttribute(0, 3, IntristicType.Float, new float[9]);
            // The first attribute gives 9 floats of 3 components each, which is 3 vertices; 6
            // floats would be only 2, so the counts disagree and the add throws.
            Assert.Throws<InvalidOperationException>(() => batch.AddAttribute(1, 3, IntristicType.Float, new float[6]));

            var mesh = Gl.Run(() => new Mesh("m", 0));
            Assert.Throws<InvalidOperationException>(() => mesh.SetIndices(new short[] { 0, 1, 2 }));

            var drawn = Gl.Run(() =>
            {
                var program = Program("#version 330\nlayout(location = 0) in vec3 position;\nvoid main() { gl_Position = vec4(position, 1); }",
                    "#version 330\nout vec4 c;\nvoid main() { c = vec4(1); }");
                // A triangle over the lower left half of the view.
                var positions = new float[] { -1, -1, 0, 1, -1, 0, -1, 1, 0, 5, 5, 0 };
                Func<IVertexBatch, bool> draw = b =>
                {
                    GL.Clear(ClearBufferMask.ColorBufferBit);
                    program.Use();
                    b.Render();
                    program.Disuse();
                    // A draw counts as correct when a pixel near the lower-left corner is lit and
                    // a pixel near the upper-right corner stays dark.
                    return Gl.ReadPixels(20, 20, 1, 1)[0] == 255 && Gl.ReadPixels(Gl.Width - 20, Gl.Height - 20, 1, 1)[0] == 0;
                };
                Gl.ResetState();
                var results = new[]
                {
                    Indexed(positions, IntristicType.UByte, new byte[] { 0, 1, 2 }),
                    Indexed(positions, IntristicType.UShort, new ushort[] { 0, 1, 2 }),
                    Indexed(positions, IntristicType.UInt, new uint[] { 0, 1, 2 }),
                    Indexed(positions.Take(9).ToArray(), IntristicType.UInt, new uint[0])
                }.Select(draw).ToArray();

                // A sphere of radius 0.5 covers the centre of the view, which is the pixel checked
                // after the batches.
                var sphere = new Sphere("s", 0.5f, 8, 8);
                GL.Clear(ClearBufferMask.ColorBufferBit);
                program.Use();
                sphere.Draw();
                program.Disuse();
                return results.Concat(new[] { Gl.ReadPixels(Gl.Width / 2, Gl.Height / 2, 1, 1)[0] == 255 }).ToArray();
            });

            Assert.All(drawn, Assert.True);
        }

        /// <summary>
        /// Indices are set only when there are any, and Upload runs after every attribute and index
        /// is in place. T must be the element type that the given IntristicType names.
        /// </summary>
        private static IVertexBatch Indexed<T>(float[] positions, IntristicType type, T[] indices)
        {
            var batch = VertexBatch.Create();
            batch.AddAttribute(0, 3, IntristicType.Float, positions);
            if (indices.Length > 0)
                batch.SetIndices(type, indices);
            batch.Upload();
            return batch;
        }

        [Fact]
        public void BlendingAddsAsSetAndRefusesFactorsASideCannotTake()
        {
            var pixel = Gl.Run(() =>
            {
                var program = Program(null, "#version 330\nuniform vec4 color;\nout vec4 c;\nvoid main() { c = color; }");
                Gl.ResetState();
                // The target is cleared to 0.25 grey so that the additive result is visible in
                // each channel.
                GL.ClearColor(0.25f, 0.25f, 0.25f, 1);
                GL.Clear(ClearBufferMask.ColorBufferBit);
                var color = new Vector4(0.5f, 0, 0, 1);
                program.SetShaderVar4("color", ref color);
                // With factors One and One, red becomes 0.5 + 0.25 = 0.75 and green stays at 0 +
                // 0.25.
                Blending.EnableBlending(0, BlendEquation.FuncAdd, BlendEquation.FuncAdd, BlendingFactors.One, BlendingFactors.One, BlendingFactors.One, BlendingFactors.Zero);
                program.Use();
                new Quad().Draw();
                program.Disuse();
                Blending.DisableBlending(0);
                // DisableBlending must switch blending off again, so the two failing calls below
                // start from a blending-off state.
                Assert.False(GL.IsEnabled(EnableCap.Blend));
                // Zero in the first factor position is refused, and so is SrcAlpha in the second.
                Assert.Throws<InvalidOperationException>(() => Blending.EnableBlending(0, BlendEquation.FuncAdd, BlendEquation.FuncAdd, BlendingFactors.Zero, BlendingFactors.One, BlendingFactors.One, BlendingFactors.Zero));
                Assert.Throws<InvalidOperationException>(() => Blending.EnableBlending(0, BlendEquation.FuncAdd, BlendEquation.FuncAdd, BlendingFactors.One, BlendingFactors.SrcAlpha, BlendingFactors.One, BlendingFactors.Zero));
                return Gl.ReadPixels(5, 5, 1, 1);
            });

            // 0.75 × 255 = 191.25 and 0.25 × 255 = 63.75; each range allows for rounding either
            // way.
            Assert.InRange(pixel[0], 190, 192);
            Assert.InRange(pixel[1], 63, 65);
        }
    }
}
