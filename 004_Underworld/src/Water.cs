/*
 * Renders a water plane at Y = 0 as a render pass, working from the scene color and depth textures
 * the caller supplies, which must already hold the frame's scene before Render runs. Render first
 * copies that color texture to the current target. It then draws the scene again into an offscreen
 * framebuffer with the camera mirrored through Y = 0, giving a reflection image. Finally it
 * chooses by camera height: from above it draws the reflecting surface, and from below it draws a
 * depth fog overlay and then the distorted underside of the plane. The reflection texture and its
 * depth renderbuffer are resized to the client size every frame.
 */
using Archimedes.Materials;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Socrates;
using Vector3 = OpenTK.Vector3;
using TextureUnit = Archimedes.Textures.TextureUnit;
using ShaderType = Archimedes.Materials.ShaderType;
using FramebufferAttachment = Archimedes.Rendering.FramebufferAttachment;

namespace Underworld
{
    public class Water : IPass
    {
        /// <summary>
        /// Transforms the plane by the model matrix and then the view-projection matrix. It passes
        /// the world position on for the view vector, and passes clip z and w so the fragment stage
        /// can compute the plane's own window depth.
        /// </summary>
        private const string AboveWaterVertShaderSrc = @"#version 330
layout(location = 0) in vec3 position;
layout(location = 4) in vec3 texCoord;

uniform mat4 vpMat;
uniform mat4 mMat;

out vec3 outVertPos;
out vec2 outDepthPos;
out vec2 outTexCoord;

void main()
{
    vec4 pos = mMat * vec4(position, 1);
    gl_Position = vpMat * pos;
    outTexCoord = texCoord.xy;
    outDepthPos = gl_Position.zw;
    outVertPos = pos.xyz;
}
";

        /// <summary>
        /// Discards a fragment when the scene depth at that pixel is nearer than the plane's depth,
        /// which is z/w mapped from [-1,1] to [0,1]. Two normal maps scroll along the flow map with
        /// phases half a cycle apart, and flowLerp weights toward whichever one is mid-cycle. At
        /// time 2.5, t is 0.5, so phase one is 0.5 and flowLerp is 0: only normal0 shows, while
        /// normal1 resets its phase at 0. The reflection is sampled in screen space, shifted by the
        /// normal's tilt times 0.05 and scaled by the diffuse term. A blue base and a yellowish
        /// specular with exponent 3 are added.
        /// </summary>
        private const string AboveWaterFragShaderSrc = @"#version 330

struct BaseLight
{
	vec3 AmbientColor;
	vec3 DiffuseColor;
	vec3 SpecularColor;
};

struct DirectionalLight
{
    vec3 Direction;
};

uniform sampler2D reflTex;
uniform sampler2D normalMap;
uniform sampler2D normalMapDetail;
uniform sampler2D flowMap;
uniform sampler2D depthTex;
uniform float time;
uniform ivec2 size;
uniform vec3 cameraPos;
uniform DirectionalLight directionalLight;

in vec3 outVertPos;
in vec2 outDepthPos;
in vec2 outTexCoord;

out vec4 fragColor;

vec3 lightDir = vec3(-0.33, -0.33, 0);

void main()
{
    vec2 uv = gl_FragCoord.xy / size;

    float depth = texture(depthTex, uv).x;
    if(depth < ((outDepthPos.x / outDepthPos.y) * 0.5 + 0.5))
        discard;
    
    vec2 newTexCoord = outTexCoord*10;    

    float t = time * 0.2;
    float flowOffsetOne = t - floor(t);
    
    t += 0.5;
    float flowOffsetTwo = t - floor(t);

    vec2 flowVel = texture(flowMap, outTexCoord).xy*2.0 - 1.0;
    vec3 normal0 = normalize(texture(normalMap, newTexCoord + flowVel*flowOffsetOne).xzy*2.0 - 1.0);
    vec3 normal1 = normalize(texture(normalMapDetail, newTexCoord + flowVel*flowOffsetTwo).xzy*2.0 - 1.0);
    
    float flowLerp = abs(0.5-flowOffsetOne) / 0.5;
    vec3 lightDir = directionalLight.Direction;    
    vec3 normal = mix(normal0, normal1, flowLerp);
    float diffFactor = dot(normal, -normalize(lightDir));

    vec3 flatNormal = normal - dot(normal, vec3(0,0,1)) * vec3(0,0,1);
    vec2 refOffset = normalize(normal.xy)*length(flatNormal)*0.05;

    vec3 viewDir = normalize(outVertPos.xyz - cameraPos);
    vec3 refDir = normalize(reflect(viewDir, -normal));
    float specFactor = dot(refDir, -normalize(lightDir));
    float spec = pow(max(0, specFactor), 3);

    fragColor = vec4(vec3(0.1, 0.2, 0.5) + diffFactor*(texture(reflTex, uv + refOffset).xyz) + spec*vec3(1,1,0.8), 1);
}
";

        /// <summary>
        /// Full-screen pass: positions are used directly as clip coordinates, with no matrices
        /// applied.
        /// </summary>
        private const string UnderwaterVertShader =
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
        /// f reaches 1 at depth 0.9 and 0 at depth 1, so only the last tenth of the depth range
        /// fades into fog. Depths below 0.9 are clamped to f = 1 and show no fog.
        /// </summary>
        private const string UnderwaterFragShader =
@"#version 330
uniform sampler2D depthTexture;
uniform sampler2D colorTexture;

uniform vec3 underwaterFogColor;

in vec2 outTexCoord;

out vec4 fragColor;
void main()
{
    float depth = texture(depthTexture, outTexCoord).x;
    float f = clamp((1 - depth) / (1 - 0.9), 0, 1);
    fragColor = vec4((1 - f)*underwaterFogColor + f*texture(colorTexture, outTexCoord).xyz, 1);
}
";

        /// <summary>
        /// Copies a texture pixel for pixel by dividing window coordinates by size. The program
        /// built from it attaches no vertex shader of its own.
        /// </summary>
        private const string BlitFragShaderSrc = @"#version 330
uniform ivec2 size;
uniform sampler2D colorTexture;

out vec4 fragColor;
void main()
{
    vec2 uv = gl_FragCoord.xy / size;
    fragColor = texture(colorTexture, uv);
}
";

        /// <summary>
        /// Same transform as the surface vertex shader, but without a world position, since the
        /// underside is not lit.
        /// </summary>
        private const string UnderwaterPlaneVertSrc = @"#version 330
layout(location = 0) in vec3 position;
layout(location = 4) in vec3 texCoord;

uniform mat4 vpMat;
uniform mat4 mMat;

out vec2 outDepthPos;
out vec2 outTexCoord;

void main()
{
    vec4 worldPos = mMat * vec4(position, 1);
    gl_Position = vpMat * worldPos;
    outDepthPos = gl_Position.zw;
    outTexCoord = texCoord.xy;
}
";

        /// <summary>
        /// Uses the same depth test and flowing normal blend as the surface shader. Instead of the
        /// reflection it samples the scene color, with the offset direction negated, giving a
        /// distorted view of the scene.
        /// </summary>
        private const string UnderwaterPlaneFragSrc = @"#version 330
in vec2 outDepthPos;
in vec2 outTexCoord;

uniform sampler2D depthTex;
uniform sampler2D colorTex;
uniform sampler2D normalMap;
uniform sampler2D normalMapDetail;
uniform sampler2D flowMap;
uniform float time;

uniform ivec2 size;

out vec4 fragColor;

void main()
{
    vec2 uv = gl_FragCoord.xy / size;
    vec2 newTexCoord = outTexCoord*10; 

    float depth = texture(depthTex, uv).x;
    if(depth < ((outDepthPos.x / outDepthPos.y) * 0.5 + 0.5))
        discard;

    float t = time * 0.2;
    float flowOffsetOne = t - floor(t);
    
    t += 0.5;
    float flowOffsetTwo = t - floor(t);

    vec2 flowVel = texture(flowMap, outTexCoord).xy*2.0 - 1.0;
    vec3 normal0 = normalize(texture(normalMap, newTexCoord + flowVel*flowOffsetOne).xzy*2.0 - 1.0);
    vec3 normal1 = normalize(texture(normalMapDetail, newTexCoord + flowVel*flowOffsetTwo).xzy*2.0 - 1.0);
    
    float flowLerp = abs(0.5-flowOffsetOne) / 0.5;
    vec3 normal = mix(normal0, normal1, flowLerp);

    vec3 flatNormal = normal - dot(normal, vec3(0,0,1)) * vec3(0,0,1);
    vec2 refOffset = normalize(-normal.xy)*length(flatNormal)*0.05;

    fragColor = texture(colorTex, uv + refOffset);
}

";

        /// <summary>
        /// Built once from _scale. In the draw methods it is multiplied before a rotation about X,
        /// so with OpenTK's row-vector order the scale is applied first.
        /// </summary>
        private readonly Matrix4 _scaleMat;
        private readonly float _scale;
        private readonly ITexture _normalMap;
        private readonly ITexture _normalMapDetail;
        private readonly ITexture _flowMap;
        /// <summary>
        /// Scene color and depth produced before this pass. Every stage reads them, and their sizes
        /// drive the screen-space uv in the shaders.
        /// </summary>
        private readonly ITexture _colorTexture;
        private readonly ITexture _depthTexture;
        /// <summary>
        /// Offscreen target for the mirrored scene. _refTexture is its color attachment and
        /// _depthRenderbuffer its depth attachment.
        /// </summary>
        private readonly IFramebuffer _refFramebuffer;
        private readonly IRenderbuffer _depthRenderbuffer;
        private readonly ITexture _refTexture;
        private readonly IShaderProgram _shaderProgram;
        private readonly IShaderProgram _underwaterProgram;
        private readonly IShaderProgram _blitShaderProgram;
        private readonly IShaderProgram _underwaterPlaneProgram;
        /// <summary>
        /// Read each time the underwater pass runs and converted to a Vector3 for the fog uniform,
        /// so changes to it take effect on the next frame.
        /// </summary>
        private readonly RocketPropertyVector3 _underwaterFogColor = new RocketPropertyVector3("uwFogC");

        /// <summary>
        /// Stores the textures, builds the reflection framebuffer and compiles the four shader
        /// programs. The scale matrix is computed last, from the stored scale.
        /// </summary>
        public Water(float scale, ITexture normalMap, ITexture normalMapDetail, ITexture flowMap, ITexture colorTexture, ITexture depthTexture)
        {
            _scale = scale;
            _normalMap = normalMap;
            _normalMapDetail = normalMapDetail;
            _flowMap = flowMap;
            _colorTexture = colorTexture;
            _depthTexture = depthTexture;

            // Render target for the scene as reflected in the water plane.
            _refFramebuffer = Framebuffer.Create();
            // Created at 1x1 with no mipmaps. Render resizes it to the client size before each
            // reflection draw.
            _refTexture = Texture.Create(new TextureArguments { GenerateMipmaps = false, Size = new Archimedes.Math.Size2(1,1)});
            var args = new RenderbufferArgs();
            args.Size = new Archimedes.Math.Size2();
            _depthRenderbuffer = Renderbuffer.Create(args);

            _refFramebuffer.AttachTexture(_refTexture, FramebufferAttachment.ColorAttachment0);
            _refFramebuffer.AttachRenderbuffer(_depthRenderbuffer, FramebufferAttachment.DepthAttachment);

            IShader vertShader = ShaderProgram.CreateShader();
            vertShader.LoadAndCompile(ShaderType.VertexShader, AboveWaterVertShaderSrc);
            IShader fragShader = ShaderProgram.CreateShader();
            fragShader.LoadAndCompile(ShaderType.FragmentShader, AboveWaterFragShaderSrc);
            _shaderProgram = ShaderProgram.CreateProgram();
            _shaderProgram.Attach(vertShader);
            _shaderProgram.Attach(fragShader);
            _shaderProgram.Link();

            vertShader = ShaderProgram.CreateShader();
            vertShader.LoadAndCompile(ShaderType.VertexShader, UnderwaterVertShader);
            fragShader = ShaderProgram.CreateShader();
            fragShader.LoadAndCompile(ShaderType.FragmentShader, UnderwaterFragShader);
            _underwaterProgram = ShaderProgram.CreateProgram();
            _underwaterProgram.Attach(vertShader);
            _underwaterProgram.Attach(fragShader);
            _underwaterProgram.Link();

            // Only a fragment shader is attached, since the blit works from gl_FragCoord alone.
            fragShader = ShaderProgram.CreateShader();
            fragShader.LoadAndCompile(ShaderType.FragmentShader, BlitFragShaderSrc);
            _blitShaderProgram = ShaderProgram.CreateProgram();
            _blitShaderProgram.Attach(fragShader);
            _blitShaderProgram.Link();

            vertShader = ShaderProgram.CreateShader();
            vertShader.LoadAndCompile(ShaderType.VertexShader, UnderwaterPlaneVertSrc);
            fragShader = ShaderProgram.CreateShader();
            fragShader.LoadAndCompile(ShaderType.FragmentShader, UnderwaterPlaneFragSrc);
            _underwaterPlaneProgram = ShaderProgram.CreateProgram();
            _underwaterPlaneProgram.Attach(vertShader);
            _underwaterPlaneProgram.Attach(fragShader);
            _underwaterPlaneProgram.Link();

            // z is scaled by 0, so any depth in the quad's vertices is flattened before the
            // rotation.
            _scaleMat = Matrix4.CreateScale(_scale, _scale, 0);
        }

        public void Render(Archimedes.Scenes.Scene scene, DrawArgs drawArgs)
        {
            // Done before the shared vpMat is replaced with the mirrored one below.
            drawArgs.CommonShaderVars.CloneTo(_shaderProgram);
            drawArgs.CommonShaderVars.CloneTo(_underwaterProgram);
            drawArgs.CommonShaderVars.CloneTo(_underwaterPlaneProgram);

            // Render color as normal
            RenderNormal();

            // Flip camera, reflection pass
            var camMat = scene.Camera.Transform.Matrix * Matrix4.CreateScale(1,-1,1);
            // Scaling by Y = -1 after the camera transform mirrors the camera through the plane Y
            // = 0. Inverting that gives the view matrix, and multiplying by the projection gives
            // the view-projection in OpenTK's order.
            var camVPMat = camMat.Inverted() * scene.Camera.ProjectionMatrix;
            drawArgs.CommonShaderVars.SetShaderVarMatrix4("vpMat", ref camVPMat);
            drawArgs.CommonShaderVars.SetShaderVar1("isWaterPass", 1);

            // Matched to the client size so that the surface shader's gl_FragCoord / size lands on
            // the same pixel of the reflection.
            _refTexture.Resize(drawArgs.ClientSize);
            _depthRenderbuffer.Resize(drawArgs.ClientSize);
            _refFramebuffer.Use(drawArgs.ClientSize);
            
            // Mirroring reverses triangle winding, so front faces are culled during this draw to
            // keep the surfaces that face the mirrored camera.
            GL.CullFace(CullFaceMode.Front);

            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            // The scene draws itself into the reflection framebuffer using the mirrored matrix and
            // the flag set above.
            scene.OnDraw(drawArgs);

            _refFramebuffer.Disuse();
            // Restores back-face culling and clears the flag before the water draws.
            GL.CullFace(CullFaceMode.Back);
            drawArgs.CommonShaderVars.SetShaderVar1("isWaterPass", 0);

            // A camera exactly at Y = 0 counts as above the surface.
            if(scene.Camera.Transform.Position.Y >= 0)
                RenderWater();
            else
                RenderUnderwater();
        }

        /// <summary>
        /// Draws a full-screen quad with the blit program so the scene color appears on the current
        /// target.
        /// </summary>
        private void RenderNormal()
        {
            _blitShaderProgram.Use();
            _colorTexture.Bind(TextureUnit.Texture0);
            _blitShaderProgram.SetShaderVar1("colorTexture", 0);

            var size = _colorTexture.Size;
            _blitShaderProgram.SetShaderVar2("size", ref size);

            // Depth writes are off so the full-screen quad leaves the depth buffer untouched for
            // the passes that follow.
            GL.DepthMask(false);
            new Quad().Draw();
            GL.DepthMask(true);
        }

        /// <summary>
        /// First fogs the whole screen from scene depth with depth writes off, then draws the plane
        /// from below with the refraction shader.
        /// </summary>
        private void RenderUnderwater()
        {
            _underwaterProgram.Use();
            _underwaterProgram.SetShaderVar1("depthTexture", 0);
            _depthTexture.Bind(TextureUnit.Texture0);
            _underwaterProgram.SetShaderVar1("colorTexture", 1);
            _colorTexture.Bind(TextureUnit.Texture1);

            Vector3 uwFogColor = _underwaterFogColor;
            _underwaterProgram.SetShaderVar3("underwaterFogColor", ref uwFogColor); 

            GL.DepthMask(false);
            new Quad().Draw();
            GL.DepthMask(true);

            _underwaterPlaneProgram.Use();
            _underwaterPlaneProgram.SetShaderVar1("depthTex", 0);
            _depthTexture.Bind(TextureUnit.Texture0);
            _underwaterPlaneProgram.SetShaderVar1("colorTex", 1);
            _colorTexture.Bind(TextureUnit.Texture1);
            _underwaterPlaneProgram.SetShaderVar1("flowMap", 2);
            _flowMap.Bind(TextureUnit.Texture2);
            _underwaterPlaneProgram.SetShaderVar1("normalMap", 3);
            _normalMap.Bind(TextureUnit.Texture3);
            _underwaterPlaneProgram.SetShaderVar1("normalMapDetail", 4);
            _normalMapDetail.Bind(TextureUnit.Texture4);

            // Taken from the depth texture, so screen-space uv assumes it matches the target's
            // size.
            var size = _depthTexture.Size;
            _underwaterPlaneProgram.SetShaderVar2("size", ref size);

            // Rotated the opposite way from RenderWater, so the quad's winding faces the other
            // side. With back-face culling on, each plane is kept only when seen from its own
            // side.
            var objMat = _scaleMat * Matrix4.CreateRotationX(MathHelper.DegreesToRadians(90));
            _underwaterPlaneProgram.SetShaderVarMatrix4("mMat", ref objMat);
            new Quad().Draw();
        }

        /// <summary>
        /// Draws the plane from above with the reflection texture, normal maps, flow map and scene
        /// depth bound.
        /// </summary>
        private void RenderWater()
        {
            _shaderProgram.Use();
            // reflTex is not assigned here, so it uses the sampler's default unit 0, where the
            // reflection is bound.
            _refTexture.Bind(TextureUnit.Texture0);
            _normalMap.Bind(TextureUnit.Texture1);
            _shaderProgram.SetShaderVar1("normalMap", 1);
            _flowMap.Bind(TextureUnit.Texture2);
            _shaderProgram.SetShaderVar1("flowMap", 2);
            _normalMapDetail.Bind(TextureUnit.Texture3);
            _shaderProgram.SetShaderVar1("normalMapDetail", 3);
            _depthTexture.Bind(TextureUnit.Texture4);
            _shaderProgram.SetShaderVar1("depthTex", 4);

            // Taken from the reflection texture, which Render has just resized to the client size.
            var size = _refTexture.Size;
            _shaderProgram.SetShaderVar2("size", ref size);

            var objMat = _scaleMat * Matrix4.CreateRotationX(MathHelper.DegreesToRadians(-90));
            _shaderProgram.SetShaderVarMatrix4("mMat", ref objMat);
            new Quad().Draw();
            // Unbinds the program after the draw.
            _shaderProgram.Disuse();
        }
    }
}
