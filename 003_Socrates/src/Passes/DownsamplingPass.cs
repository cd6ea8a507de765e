using System.IO;
using System.Text;
using Archimedes;
using Archimedes.Materials;
using Archimedes.Math;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;
using Vector4 = OpenTK.Vector4;
using GL = OpenTK.Graphics.OpenGL.GL;
using ClearBufferMask = OpenTK.Graphics.OpenGL.ClearBufferMask;

namespace Socrates.Passes
{
    public class DownsamplingPass : IPass
    {
        /// <summary>
        /// Applies the bias and the scaling to the colors
        /// </summary>
        private const string FragmentShader =
            @"#version 330
uniform sampler2D tex;
uniform vec4 scale;
uniform vec4 bias;
uniform ivec2 size;

out vec4 fragColor;

void main()
{
    vec2 uv = gl_FragCoord.xy / vec2(size); 
    fragColor = max(vec4(0), texture(tex, uv) + bias) * scale;
}
";
        #region Fields

        /// <summary>
        /// Gets the color texture containing the results of the downsampling
        /// </summary>
        public readonly ITexture ColorTexture;

        /// <summary>
        /// Gets the framebuffer used for rendering to this texture
        /// </summary>
        private readonly IFramebuffer _fbo;

        /// <summary>
        /// Gets the original texture
        /// </summary>
        private readonly ITexture _original;

        /// <summary>
        /// Gets the shader program
        /// </summary>
        private readonly IShaderProgram _program;

        /// <summary>
        /// The bias applied to the colors
        /// </summary>
        public Vector4 Bias;
        /// <summary>
        /// The scaling applied to the colors
        /// </summary>
        public Vector4 Scale;
        /// <summary>
        /// A field, not readonly, since it is passed by ref to the uniform setter.
        /// </summary>
        private Size2 _newSize;

        #endregion

        #region Constructor

        public DownsamplingPass(ITexture original, Size2 newSize, Vector4 bias, Vector4 scale)
        {
            _original = original;
            _newSize = newSize;
            Bias = bias;
            Scale = scale;

            IShader shader = ShaderProgram.CreateShader();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(FragmentShader)))
            {
                shader.LoadAndCompile(ShaderType.FragmentShader, stream);
            }

            _program = ShaderProgram.CreateProgram();
            _program.Attach(shader);
            _program.Link();

            _fbo = Framebuffer.Create();
            // Fixed at newSize with default format; unlike the HDR pass it is never resized.
            ColorTexture = Texture.Create(new TextureArguments
            {
                Size = _newSize,
                GenerateMipmaps = false
            });
            _fbo.AttachTexture(ColorTexture, FramebufferAttachment.ColorAttachment0);
        }

        #endregion

        public void Render(Scene scene, DrawArgs drawArgs)
        {
            _program.SetShaderVar1("tex", 0);
            _program.SetShaderVar4("scale", ref Scale);
            _program.SetShaderVar4("bias", ref Bias);
            _program.SetShaderVar2("size", ref _newSize);
            _program.Use();
            _original.Bind(TextureUnit.Texture0);
            _fbo.Use(_newSize);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            new Quad().Draw();
            _program.Disuse();
            _original.Unbind(TextureUnit.Texture0);
            _fbo.Disuse();
        }
    }
}
