using Archimedes.Materials;
using Archimedes.Primitives;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using ShaderType = Archimedes.Materials.ShaderType;
using TextureUnit = Archimedes.Textures.TextureUnit;

namespace Socrates
{
    /// <summary>
    /// A textured cube of the given edge length centred on the camera, one texture a face in the
    /// order Back, Up, Left, Down, Front, Right, the top of each picture up. It writes no depth, so
    /// it stays behind everything.
    /// </summary>
    public class Skybox : Entity
    {
        private const string VertShaderSrc = @"#version 330
layout(location = 0) in vec3 position;
layout(location = 4) in vec3 texCoord;

uniform mat4 vpMat;
uniform mat4 mMat;
uniform vec3 cameraPos;

out vec2 outTexCoord;

void main()
{
    vec4 pos = mMat * vec4(position, 1);
    gl_Position = vpMat * vec4(pos.xyz + cameraPos, 1);
    outTexCoord = vec2(texCoord.x, 1 - texCoord.y);
}
";

        private const string FragShaderSrc = @"#version 330
uniform sampler2D sideTexture;

in vec2 outTexCoord;

out vec4 fragColor;

void main()
{
    fragColor = texture(sideTexture, outTexCoord);
}
";

        private readonly ITexture[] _sides;
        private readonly Matrix4[] _sideMatrices;
        private readonly IShaderProgram _shaderProgram;

        public Skybox(float size, ITexture[] sides) : base("Skybox")
        {
            _sides = sides;

            // The quad faces +Z; each side is turned to face the centre, then pushed out by half
            // the edge length.
            var half = Matrix4.CreateScale(size / 2);
            _sideMatrices = new[]
            {
                Matrix4.CreateRotationY(MathHelper.Pi) * Matrix4.CreateTranslation(0, 0, 1) * half,
                Matrix4.CreateRotationX(MathHelper.PiOver2) * Matrix4.CreateTranslation(0, 1, 0) * half,
                Matrix4.CreateRotationY(MathHelper.PiOver2) * Matrix4.CreateTranslation(-1, 0, 0) * half,
                Matrix4.CreateRotationX(-MathHelper.PiOver2) * Matrix4.CreateTranslation(0, -1, 0) * half,
                Matrix4.CreateTranslation(0, 0, -1) * half,
                Matrix4.CreateRotationY(-MathHelper.PiOver2) * Matrix4.CreateTranslation(1, 0, 0) * half
            };

            _shaderProgram = ShaderProgram.CreateProgram();
            _shaderProgram.Attach(ShaderProgram.CreateShader(ShaderType.VertexShader, VertShaderSrc));
            _shaderProgram.Attach(ShaderProgram.CreateShader(ShaderType.FragmentShader, FragShaderSrc));
            _shaderProgram.Link();
        }

        public override void OnDraw(DrawArgs drawArgs)
        {
            drawArgs.CommonShaderVars.CloneTo(_shaderProgram);
            _shaderProgram.Use();
            _shaderProgram.SetShaderVar1("sideTexture", 0);

            GL.DepthMask(false);
            var quad = new Quad();
            for (int i = 0; i < _sides.Length; i++)
            {
                _sides[i].Bind(TextureUnit.Texture0);
                _shaderProgram.SetShaderVarMatrix4("mMat", ref _sideMatrices[i]);
                quad.Draw();
            }
            GL.DepthMask(true);
            _shaderProgram.Disuse();

            base.OnDraw(drawArgs);
        }
    }
}
