/*
 * Full-screen pass that reads a normal texture and writes a shaded image into its own texture,
 * OutputTexture. Pixels whose alpha is above zero get a diffuse term against a fixed light
 * direction, tinted magenta. Other pixels pass their RGB through with alpha set to 1.
 */
using Archimedes;
using Archimedes.Materials;
using Archimedes.Mesh;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Primitives;
using Archimedes.Textures;
using Archimedes.Math;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Underworld
{
    internal class MetaballHackPass : IPass
    {
        readonly IShaderProgram _shaderProgram;
        const string FragmentShader = @"#version 330
uniform sampler2D normalTex;
uniform ivec2 size;

out vec4 fragColor;

void main()
{
    vec2 uv = gl_FragCoord.xy / size;
    vec4 color = texture(normalTex, uv);

    if(color.w > 0)
    {
        vec3 normal = normalize(color.xyz);
        fragColor = vec4(max(dot(normal, normalize(vec3(0.3, 0.5, 0.7))), 0) * vec3(1,0,1), 1);
    }
    else
    {
        fragColor = vec4(color.xyz, 1);
    }
}
";
        readonly ITexture _normalTexture;
        readonly IFramebuffer _framebuffer;
        public readonly ITexture OutputTexture;

        public MetaballHackPass(ITexture normalTexture)
        {
            _normalTexture = normalTexture;

            var fragShader = ShaderProgram.CreateShader();
            fragShader.LoadAndCompile(Archimedes.Materials.ShaderType.FragmentShader, FragmentShader);

            _shaderProgram = ShaderProgram.CreateProgram();
            _shaderProgram.Attach(fragShader);
            _shaderProgram.Link();

            _framebuffer = Framebuffer.Create();
            // Starts at 1x1; Render resizes it to the client size before each draw.
            OutputTexture = Texture.Create(new TextureArguments
            {
                Size = new Size2(1, 1),
                GenerateMipmaps = false,
                InternalFormat = TextureFormat.Rgba,
                DataType = IntristicType.Float
            });
            _framebuffer.AttachTexture(OutputTexture, Archimedes.Rendering.FramebufferAttachment.ColorAttachment0);
        }

        public void Render(Scene scene, DrawArgs drawArgs)
        {
            OutputTexture.Resize(drawArgs.ClientSize);

            _framebuffer.Use(drawArgs.ClientSize);

            GL.Clear(ClearBufferMask.ColorBufferBit);

            // Depth test and depth writes are turned off so the quad covers every pixel regardless
            // of depth. Both are turned back on unconditionally afterwards.
            GL.Disable(EnableCap.DepthTest);
            GL.DepthMask(false);

            Size2 size = drawArgs.ClientSize;
            _shaderProgram.Use();
            // The shader divides gl_FragCoord by this size to get a 0 to 1 texture coordinate;
            // pixel (960, 540) at 1920x1080 samples uv (0.5, 0.5).
            _shaderProgram.SetShaderVar2("size", ref size);
            // Sampler index 0 matches the Texture0 unit the normal texture is bound to below.
            _shaderProgram.SetShaderVar1("normalTex", 0);
            _normalTexture.Bind(Archimedes.Textures.TextureUnit.Texture0);
            new Quad().Draw();

            GL.DepthMask(true);
            GL.Enable(EnableCap.DepthTest);

            _framebuffer.Disuse();
        }
    }
}
