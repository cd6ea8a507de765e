/*
 * Draws a texture across the whole current target with a full-screen quad; the vertex shader maps
 * quad positions from -1..1 to texture coordinates 0..1, so the image fills the viewport whatever
 * its resolution.
 */
using Archimedes.Materials;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;

namespace Socrates.Passes
{
    public class CopyToScreenPass : IPass
    {
        private const string VertexShader =
            @"#version 330
layout(location=0) in vec3 position;

out vec2 vertTexCoord;

void main()
{
    gl_Position = vec4(position, 1);
    vertTexCoord = (position.xy + 1) * 0.5;
}
";

        private const string FragmentShader =
            @"#version 330
uniform sampler2D tex;

in vec2 vertTexCoord;

out vec4 fragColor;

void main()
{   
    fragColor = texture(tex, vertTexCoord);
}
";
        private readonly ITexture _colorTexture;
        private IShaderProgram _shaderProgram;

        public CopyToScreenPass(ITexture colorTexture)
        {
            _colorTexture = colorTexture;
            _shaderProgram = ShaderProgram.CreateProgram();
            _shaderProgram.LinkWith(ShaderProgram.CreateShader(ShaderType.VertexShader, VertexShader), ShaderProgram.CreateShader(ShaderType.FragmentShader, FragmentShader));
        }

        /// <summary>
        /// Nothing is cleared and no framebuffer is bound here, so the output goes to whatever
        /// target the caller left bound; the texture is left bound on unit 0.
        /// </summary>
        public void Render(Scene scene, DrawArgs drawArgs)
        {
            _shaderProgram.Use();
            _colorTexture.Bind(TextureUnit.Texture0);
            _shaderProgram.SetShaderVar1("tex", 0);
            new Quad().Draw();
        }
    }
}
