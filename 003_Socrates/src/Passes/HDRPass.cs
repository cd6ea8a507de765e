/*
 * Keeps only bright pixels: the shader passes a source pixel through unchanged when the length of
 * its RGBA vector exceeds 2 and writes opaque black otherwise. Output goes to a float texture that
 * Render resizes to the client size every frame, exposed as ColorTexture for later passes to read.
 */
using System.IO;
using System.Text;
using Archimedes;
using Archimedes.Materials;
using Archimedes.Math;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;
using GL = OpenTK.Graphics.OpenGL.GL;
using ClearBufferMask = OpenTK.Graphics.OpenGL.ClearBufferMask;

namespace Socrates.Passes
{
    public class HDRPass : IPass
    {
        /// <summary>
        /// Performs the conversion from HDR to LDR
        /// </summary>
        private const string HDRShader =
            @"#version 330
uniform sampler2D tex;
uniform ivec2 size;

out vec4 fragColor;

void main()
{
    vec2 uv = gl_FragCoord.xy / vec2(size);
    vec4 color = texture(tex, uv);
    if(length(color) <= 2)
        fragColor = vec4(0,0,0,1);
    else
        fragColor = color;
}
";
        #region Fields

        /// <summary>
        /// Gets the original texture
        /// </summary>
        private readonly ITexture _original;

        /// <summary>
        /// Gets the color texture containing the results of the hdr
        /// </summary>
        public readonly ITexture ColorTexture;

        /// <summary>
        /// Gets the framebuffer used for rendering to this texture
        /// </summary>
        private readonly IFramebuffer _fbo;

        /// <summary>
        /// Gets the shader program
        /// </summary>
        private readonly IShaderProgram _hdrProgram;

        #endregion

        #region Constructor

        /// <summary>
        /// ColorTexture starts at 1x1 and is resized by Render; float RGBA keeps channel values
        /// above 1, which the threshold depends on.
        /// </summary>
        public HDRPass(ITexture original)
        {
            _original = original;

            ColorTexture = Texture.Create(new TextureArguments
            {
                Size = new Size2(1, 1),
                GenerateMipmaps = false,
                InternalFormat = TextureFormat.RgbaFloat,
                DataType = IntristicType.Float
            });
            _fbo = Framebuffer.Create();
            _fbo.AttachTexture(ColorTexture, FramebufferAttachment.ColorAttachment0);

            IShader shader = ShaderProgram.CreateShader();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(HDRShader)))
            {
                shader.LoadAndCompile(ShaderType.FragmentShader, stream);
            }

            _hdrProgram = ShaderProgram.CreateProgram();
            _hdrProgram.Attach(shader);
            _hdrProgram.Link();
        }

        #endregion

        /// <summary>
        /// The length counts alpha too: (1, 1, 1, 1) has length exactly 2 and turns black, while
        /// (1.5, 1, 1, 1) has length about 2.29 and passes through.
        /// </summary>
        public void Render(Scene scene, DrawArgs drawArgs)
        {
            _hdrProgram.SetShaderVar1("tex", 0);
            _hdrProgram.SetShaderVar2("size", ref drawArgs.ClientSize);

            // Resizing before binding keeps ColorTexture equal to the client area, the same size
            // the shader divides gl_FragCoord by.
            ColorTexture.Resize(drawArgs.ClientSize);
            _fbo.Use(drawArgs.ClientSize);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            _hdrProgram.Use();
            _original.Bind(TextureUnit.Texture0);
            new Quad().Draw();
            _fbo.Disuse();
        }
    }
}
