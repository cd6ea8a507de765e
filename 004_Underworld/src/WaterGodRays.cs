/*
 * Draws a full-screen quad that brightens pixels where the light direction, refracted through a
 * water normal map sampled in screen space, stays close to its original direction. Render copies
 * the shared shader variables, binds the color and normal textures, and draws with blending
 * enabled on buffer 0. Blending is disabled again afterwards.
 */
using Archimedes.Materials;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK.Graphics.OpenGL;
using TextureUnit = Archimedes.Textures.TextureUnit;
using ShaderType = Archimedes.Materials.ShaderType;

namespace Underworld
{
    public class WaterGodRays : IPass
    {
        /// <summary>
        /// alignment is the dot product of the refracted and original light directions, using ratio
        /// 0.8. The output is clamp(alignment - 0.5, 0, 1) * 2, so alignment 1 gives 1, 0.75 gives
        /// 0.5, and 0.5 or less gives 0. Alpha is fixed at 0.5.
        /// </summary>
        private const string FragmentShader = @"#version 330
out vec4 fragColor;

struct DirLight
{
    vec3 Direction;
};

uniform ivec2 size;
uniform sampler2D colorTexture;
uniform sampler2D depthTexture;
uniform sampler2D waterNormal;
uniform DirLight directionalLight;

void main()
{
    vec2 uv = gl_FragCoord.xy / size;
    vec3 color = texture(colorTexture, uv).xyz;
    //float depth = texture(depthTexture, uv).x;
    
    vec2 fo = vec2((gl_FragCoord.x - size.x *.5) / size.y, 
                   (gl_FragCoord.y - size.y *.5) / size.y);
    //vec3 rayP = vec3(fo, -depth); 
    vec3 rayD = directionalLight.Direction; 
    vec3 normal = normalize(texture(waterNormal, uv).xzy);    
    vec3 refr = normalize(refract(rayD, normal, 0.8));

    float alignment = dot(refr, rayD);    

    fragColor = vec4(clamp(alignment-vec3(0.5), vec3(0), vec3(1))*2,0.5);
}
";

        private readonly IFramebuffer _fbo;
        private readonly IShaderProgram _program;
        private readonly ITexture _colorTexture;
        private readonly ITexture _waterNormalMap;
        private readonly ITexture _depthTexture;
        
        /// <summary>
        /// Links only a fragment shader, which works from gl_FragCoord.
        /// </summary>
        public WaterGodRays(ITexture colorTexture, ITexture depthTexture, ITexture waterNormalMap)
        {
            _colorTexture = colorTexture;
            _waterNormalMap = waterNormalMap;
            _depthTexture = depthTexture;

            var fragShader = ShaderProgram.CreateShader();
            fragShader.LoadAndCompile(ShaderType.FragmentShader, FragmentShader);
            _program = ShaderProgram.CreateProgram();
            _program.Attach(fragShader);
            _program.Link();
        }

        public void Render(Archimedes.Scenes.Scene scene, DrawArgs drawArgs)
        {
            // Supplies directionalLight and the other shared variables before the program is used.
            drawArgs.CommonShaderVars.CloneTo(_program);
            _program.Use();

            // Taken from the client size, so uv spans the normal map over the whole window.
            var size = drawArgs.ClientSize;
            _program.SetShaderVar2("size", ref size);

            _colorTexture.Bind(TextureUnit.Texture0);
            _program.SetShaderVar1("colorTexture", 0);

            _waterNormalMap.Bind(TextureUnit.Texture1);
            _program.SetShaderVar1("waterNormal", 1);

            // The blend factors include DstColor, so the result depends on what is already in the
            // target.
            Blending.EnableBlending(0, BlendEquation.FuncAdd, BlendEquation.FuncAdd,
                BlendingFactors.DstColor, BlendingFactors.DstAlpha, BlendingFactors.One, BlendingFactors.Zero);
            new Quad().Draw();
            _program.Disuse();

            Blending.DisableBlending(0);
        }
    }
}
