/*
 * Forms a picture out of a cloud of particles that fly toward it and are drawn as textured
 * squares. CreateParticles turns each non-white pixel of a bitmap into 20 target points and starts
 * a particle for each at a random spot. The constructor builds two programs: an update program
 * whose outputs are captured by transform feedback, and a render program with vertex, geometry and
 * fragment stages. It hands both, with the particles, to a ParticleRenderer child. BeforeRender
 * binds the sphere texture to unit 0 for the render program.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Archimedes.Materials;
using Archimedes.Resources;
using Archimedes.Textures;
using Archimedes.Scenes;
using OpenTK;
using OpenTK.Graphics;
using Archimedes;
using OpenTK.Graphics.OpenGL;
using Color = System.Drawing.Color;
using Archimedes.Rendering;
using System.Runtime.InteropServices;
using ShaderType = Archimedes.Materials.ShaderType;
using TextureUnit = Archimedes.Textures.TextureUnit;

namespace Underworld
{
    public sealed class TextParticles : Entity
    {
        /// <summary>
        /// Velocity is replaced each step by a speed-50 push toward finalPos, and within 1 unit the
        /// particle snaps onto finalPos. Acceleration, mass, color and finalPos pass through
        /// unchanged.
        /// </summary>
        const string UpdateVertexShader = @"#version 330
layout(location=0) in vec3 position;
layout(location=1) in vec3 velocity;
layout(location=2) in vec3 acceleration;
layout(location=3) in float mass;
layout(location=4) in vec4 color;
layout(location=5) in vec4 finalPos;

out vec3 outPosition;
out vec3 outVelocity;
out vec3 outAcceleration;
out float outMass;
out vec4 outColor;
out vec4 outFinalPos;

uniform float dt;

void main()
{
    vec3 force = normalize(finalPos.xyz - position)*50;
	if(length(finalPos.xyz - position) < 1)
	{
		outPosition = finalPos.xyz;
		outVelocity = force;
		outAcceleration = acceleration;
		outMass = mass;
		outColor = color;
		outFinalPos = finalPos;
	}
	else
	{
		outPosition = position + velocity*dt;
		outVelocity = force;
		outAcceleration = acceleration;
		outMass = mass;
		outColor = color;
		outFinalPos = finalPos;
	}
}";

        const string RenderVertexShader = @"#version 330
layout(location=0) in vec3 position;

uniform mat4 vMat;

void main()
{
    gl_Position = vMat * vec4(position, 1);
    gl_PointSize = 1;
}

";

        /// <summary>
        /// A point size of 1 gives a radius of 0.5, so each point becomes a unit square around it,
        /// built after vMat and before pMat is applied. The swizzles yy, xy, yx and xx give corners
        /// (-0.5,-0.5), (0.5,-0.5), (-0.5,0.5) and (0.5,0.5) with matching texture coordinates. The
        /// strip joins them into two triangles.
        /// </summary>
        const string RenderGeomShader = @"#version 330
layout (points) in;
layout (triangle_strip, max_vertices = 4) out;

uniform mat4 pMat;

out vec2 fragTexCoord;
out vec3 vertPos;
void main()
{    
    float radius = gl_in[0].gl_PointSize / 2;
    vec2 offset = vec2(radius, -radius);

    fragTexCoord = vec2(0,0);
    gl_Position = pMat * vec4(gl_in[0].gl_Position.xy + offset.yy, gl_in[0].gl_Position.z, 1);	
	vertPos = gl_Position.xyz;
    EmitVertex();

    fragTexCoord = vec2(1,0);
    gl_Position = pMat * vec4(gl_in[0].gl_Position.xy + offset.xy, gl_in[0].gl_Position.z, 1);
	vertPos = gl_Position.xyz;
    EmitVertex();

    fragTexCoord = vec2(0,1);
    gl_Position = pMat * vec4(gl_in[0].gl_Position.xy + offset.yx, gl_in[0].gl_Position.z, 1);
	vertPos = gl_Position.xyz;
    EmitVertex();

    fragTexCoord = vec2(1,1);
    gl_Position = pMat * vec4(gl_in[0].gl_Position.xy + offset.xx, gl_in[0].gl_Position.z, 1);
	vertPos = gl_Position.xyz;
    EmitVertex();

    EndPrimitive();
}
";

        /// <summary>
        /// Texels with alpha under 0.01 are discarded, so only the texture's drawn shape shows, and
        /// it shows fully opaque.
        /// </summary>
        const string RenderFragmentShader = @"#version 330
in vec2 fragTexCoord;
in vec3 vertPos;

uniform sampler2D sphereNormal;

out vec4 fragColor;

void main()
{
	vec4 tex = texture(sphereNormal, fragTexCoord);
	if(tex.w < 0.01)
		discard;

    fragColor = vec4(tex.xyz, 1);
}
";
      
        private readonly ITexture _sphereNormal;
        ParticleRenderer _particleRenderer;
        IShaderProgram _updateProgram;
        IShaderProgram _renderProgram;

        public TextParticles(ITexture sphereNormal) : base("")
        {
            _sphereNormal = sphereNormal;
            var vs = ShaderProgram.CreateShader();
            vs.LoadAndCompile(ShaderType.VertexShader, UpdateVertexShader);

            _updateProgram = ShaderProgram.CreateProgram();
            _updateProgram.Attach(vs);

            // The names follow the shader's output order, which fixes the interleaved layout
            // recorded for each particle.
            var vars = new[]
            {
                Marshal.StringToHGlobalAnsi("outPosition"), 
                Marshal.StringToHGlobalAnsi("outVelocity"),
                Marshal.StringToHGlobalAnsi("outAcceleration"),
                Marshal.StringToHGlobalAnsi("outMass"),
                Marshal.StringToHGlobalAnsi("outColor"),
                Marshal.StringToHGlobalAnsi("outFinalPos")
            };

            // OpenGL applies feedback varyings only when the program is linked, so this call must
            // come before Link.
            ParticleRenderer.TransformFeedbackVaryings(_updateProgram.Name, vars.Length, vars, TransformFeedbackMode.InterleavedAttribs);

            _updateProgram.Link();

            foreach (var str in vars)
            {
                // The unmanaged name strings are needed only until linking and are freed here.
                Marshal.FreeHGlobal(str);
            }

            var vertexShader = ShaderProgram.CreateShader();
            vertexShader.LoadAndCompile(ShaderType.VertexShader, RenderVertexShader);

            var fragShader = ShaderProgram.CreateShader();
            fragShader.LoadAndCompile(ShaderType.FragmentShader, RenderFragmentShader);

            var geomShader = ShaderProgram.CreateShader();
            geomShader.LoadAndCompile(ShaderType.GeometryShader, RenderGeomShader);

            _renderProgram = ShaderProgram.CreateProgram();
            _renderProgram.Attach(vertexShader);
            _renderProgram.Attach(geomShader);
            _renderProgram.Attach(fragShader);
            _renderProgram.Link();

            _particleRenderer = new ParticleRenderer(CreateParticles(), _updateProgram, _renderProgram, BeforeRender, AfterRender);

            AddChild(_particleRenderer);
        }

        private void AfterRender()
        {
        }

        private void BeforeRender()
        {
            _sphereNormal.Bind(TextureUnit.Texture0);
            // Points the sampler at unit 0, where the texture was just bound.
            _renderProgram.SetShaderVar1("sphereNormal", 0);
        }

        private IEnumerable<Particle> CreateParticles()
        {
            var bmp = TextureLoader.LoadBitmap(new FilePath("Assets/name.png"));
            var rnd = new Random(1337);
            var particles = new List<Particle>();
            var points = new List<Vector2>();
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    var p = bmp.GetPixel(x, y);
                    // A pixel counts only when all three channels are below white, so (255,0,0) is
                    // skipped while (254,254,254) is kept.
                    if (p.R < Color.White.R && p.G < Color.White.G && p.B < Color.White.B)
                    {
                        // Centres the image on the origin and flips y to point up; in a 200×100
                        // bitmap, pixel (0,0) maps to (-100, 50).
                        points.Add(new Vector2((x - bmp.Width * 0.5f), (bmp.Height - y - bmp.Height * 0.5f)));
                    }
                }
            }

            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                for (int j = 0; j < 20; j++)
                {
                    // Start positions fall in the cube from -500 to 500 on each axis, and the
                    // fixed seed repeats them on every run.
                    var pos = new Vector3(((float)rnd.NextDouble() - 0.5f)*1000, ((float)rnd.NextDouble() - 0.5f) * 1000, ((float)rnd.NextDouble() - 0.5f) * 1000);
                    // Using z = j stacks the 20 copies of a pixel at depths 0 to 19, giving the
                    // shape thickness.
                    var finalPos = new Vector4(p.X, p.Y, j, 0);
                    particles.Add(new Particle(pos, Vector3.Zero, Vector3.Zero, 1, Color4.White, finalPos));
                }
            }

            // The bitmap is released after scanning; only the particle list is returned.
            bmp.Dispose();
            return particles;
        }
    }
}
