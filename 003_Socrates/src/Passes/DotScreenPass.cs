/*
 * Halftone-style screen effect: the fragment shader turns each pixel grey, stretches its contrast
 * and adds a rotated sine grid, giving dot-like shading. The constructor compiles both shaders and
 * sets angle, center and scale once; Render sets only the texture size per frame and draws a
 * full-screen quad into the bound target after clearing it.
 */
using System.IO;
using System.Text;
using Archimedes.Materials;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK;
using GL = OpenTK.Graphics.OpenGL.GL;
using ClearBufferMask = OpenTK.Graphics.OpenGL.ClearBufferMask;

namespace Socrates.Passes
{
    public class DotScreenPass : IPass
    {
        #region Constants

        /// <summary>
        /// Texture coordinates come from attribute location 4 rather than from the position, so the
        /// quad has to supply them there.
        /// </summary>
        private const string VertexShaderSrc =
            @"#version 330

layout(location = 0) in vec3 position;
layout(location = 4) in vec3 texCoord;

out vec2 outTexCoord;

void main()
{
    gl_Position = vec4(position, 1);
    outTexCoord = texCoord.xy;
}
";
        /// <summary>
        /// The grey value avg * 10 - 5 is 0 at an average of 0.5, -1 at 0.4 and 1 at 0.6; pattern()
        /// adds something in -4..4, so mid-greys swing between dark and light across the grid,
        /// while an average of 0 always stays at or below -1 and an average of 1 at or above 1.
        /// </summary>
        private const string FragmentShaderSrc =
            @"#version 330

uniform sampler2D tex0;
uniform ivec2 tSize;
uniform vec2 center;
uniform float angle;
uniform float scale;

in vec2 outTexCoord;
out vec4 fragColor;

float pattern()
{
    float s = sin(angle);
    float c = cos(angle);

    vec2 tex = outTexCoord*vec2(tSize) - center;
    vec2 point = vec2(c*tex.x - s*tex.y, s*tex.x + c*tex.y) * scale;

    return sin(point.x) * sin(point.y) * 4.0;
}

void main()
{
    vec4 color = texture(tex0, outTexCoord);
    float avg = (color.r + color.g + color.b) / 3.0;

    fragColor = vec4(vec3(avg*10.0 - 5.0 + pattern()), color.a);
}
";
        #endregion

        #region Fields

        /// <summary>
        /// Gets the original texture
        /// </summary>
        private readonly ITexture _colorTexture;

        /// <summary>
        /// Gets the shader program
        /// </summary>
        private readonly IShaderProgram _shaderProgram;

        #endregion

        #region Constructor

        /// <summary>
        /// center is in pixels because the shader scales texture coordinates by tSize before
        /// subtracting it; angle is in radians, and one grid period spans 2π / scale pixels, e.g.
        /// scale 1.57 gives about 4.
        /// </summary>
        public DotScreenPass(Vector2 center, float angle, float scale, ITexture colorTexture)
        {
            _colorTexture = colorTexture;
            _shaderProgram = ShaderProgram.CreateProgram();
            IShader vertexShader = ShaderProgram.CreateShader();
            IShader fragmentShader = ShaderProgram.CreateShader();
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(VertexShaderSrc)))
            {
                vertexShader.LoadAndCompile(ShaderType.VertexShader, ms);
            }
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(FragmentShaderSrc)))
            {
                fragmentShader.LoadAndCompile(ShaderType.FragmentShader, ms);
            }
            _shaderProgram.Attach(vertexShader);
            _shaderProgram.Attach(fragmentShader);
            _shaderProgram.Link();

            // These uniforms are set only here and keep their values in the linked program, so
            // changing them later takes a new pass.
            _shaderProgram.SetShaderVar1("angle", angle);
            _shaderProgram.SetShaderVar2("center", ref center);
            _shaderProgram.SetShaderVar1("scale", scale);
        }

        #endregion

        #region Render

        public void Render(Scene scene, DrawArgs drawArgs)
        {
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            _shaderProgram.Use();
            // tSize is the client size, so center and grid spacing are measured in screen pixels.
            _shaderProgram.SetShaderVar2("tSize", ref drawArgs.ClientSize);
            _colorTexture.Bind(TextureUnit.Texture0);
            new Quad().Draw();
            _colorTexture.Unbind(TextureUnit.Texture0);
        }

        #endregion
    }
}
