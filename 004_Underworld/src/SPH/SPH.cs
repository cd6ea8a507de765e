/*
 * Runs a small smoothed-particle simulation on the CPU and draws its particles as red points. Each
 * update visits particles in list order. For each one it finds neighbors by a brute-force distance
 * test, turns distances into Gaussian weights, and sums them into a density. It then derives an
 * acceleration from how far that density is from TargetDensity. Particles change in place, so a
 * particle later in the list sees the already moved positions of earlier ones. After each particle
 * moves, its position is written into its slot of one vertex buffer, which OnDraw renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Archimedes.Materials;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Archimedes.Scenes;
using ShaderType = Archimedes.Materials.ShaderType;

namespace Underworld.SPH
{
    class SphParticle
    {
        public Vector3 Position = Vector3.Zero;
        public Vector3 Velocity = Vector3.Zero;
        public Vector3 Acceleration = Vector3.Zero;
        public float Mass = 1.000f;
        public float Density;
        public Color4 Color = Color4.Black;
    }

    class SphParticleSystem : Entity
    {
        public float ParticleInfluenceRadius
        {
            // Neighbors are particles closer than twice Sigma; for Sigma 5 that means a squared
            // distance under 100.
            get { return 2*Sigma; }
        }

        readonly List<SphParticle> _sphParticles = new List<SphParticle>();
        public float Sigma, TargetDensity, Stiffness;

        #region Effect
        readonly int _vbo, _vao;
        readonly IShaderProgram _program;

        string VertShader = @"#version 330
layout(location=0) in vec3 position;

uniform mat4 vpMat;

void main()
{
    gl_Position = vpMat * vec4(position, 1);
}
";

        string FragShader = @"#version 330
out vec4 fragColor;

void main()
{
    fragColor = vec4(1,0,0,1);
}
";
        #endregion

        public SphParticleSystem(int numParticles, float mass, float sigma, float targetDensity, float stiffness) : base("")
        {
            Sigma = sigma;
            TargetDensity = targetDensity;
            Stiffness = stiffness;
            // The fixed seed gives the same start layout inside the 0..100 cube on every run.
            var rnd = new Random(1338);
            for (int i = 0; i < numParticles; i++)
            {
                _sphParticles.Add(new SphParticle { Position = new Vector3((float)rnd.NextDouble() * 100, (float)rnd.NextDouble() * 100, (float)rnd.NextDouble() * 100), Velocity = new Vector3(0, 0, 0), Mass = mass, Color = Color4.Red });
            }

            _vao = GL.GenVertexArray();
            GL.BindVertexArray(_vao);
            _vbo = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vbo);
            // Reserves room for three floats per particle, left unfilled until the first OnUpdate
            // writes each slot.
            GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(numParticles * 3 * sizeof(float)), IntPtr.Zero, BufferUsageHint.DynamicDraw);
            // Attribute 0 reads tightly packed xyz floats, matching location 0 in the vertex
            // shader.
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 0, IntPtr.Zero);
            GL.EnableVertexAttribArray(0);

            _program = ShaderProgram.CreateProgram();

            var vs = ShaderProgram.CreateShader();
            vs.LoadAndCompile(ShaderType.VertexShader, VertShader);

            var fs = ShaderProgram.CreateShader();
            fs.LoadAndCompile(ShaderType.FragmentShader, FragShader);

            _program.Attach(vs);
            _program.Attach(fs);
            _program.Link();
        }

        public override void OnUpdate(double dt)
        {
            for (int i = 0; i < _sphParticles.Count; i++)
            {
                SphParticle p = _sphParticles[i];
                var neighbors = NeighborsFor(p);
                var weights = CalcGaussionWeightForNeighbors(p, neighbors);

                CalcDensityFor(p, weights, neighbors);
                CalcGradientAcceleration(p, weights, neighbors);

                // Position moves with the old velocity before the velocity takes on the new
                // acceleration.
                p.Position = p.Position + p.Velocity * (float)dt;
                p.Velocity = p.Velocity + p.Acceleration * (float)dt;

                GL.BindBuffer(BufferTarget.ArrayBuffer, _vbo);
                // Slot i starts at byte i*12, so particle 3 lands at offset 36.
                GL.BufferSubData(BufferTarget.ArrayBuffer, new IntPtr(i * 3 * sizeof(float)), new IntPtr(3 * sizeof(float)), p.Position.ToArray());
            }



            base.OnUpdate(dt);
        }

        public override void OnDraw(DrawArgs drawArgs)
        {
            // Copies the shared variables, including vpMat, into this program before it is used.
            drawArgs.CommonShaderVars.CloneTo(_program);
            GL.PointSize(10);
            _program.Use();
            GL.BindVertexArray(_vao);
            GL.DrawArrays(PrimitiveType.Points, 0, _sphParticles.Count);
            base.OnDraw(drawArgs);
        }

        #region SPH Simulation
        public List<float> CalcGaussionWeightForNeighbors(SphParticle particle, List<SphParticle> neighbors)
        {
            var weights = new List<float>();
            var sig2 = Sigma * Sigma;
            // alpha = 1/sqrt(2π·Sigma³), and each weight is alpha·exp(-r²/Sigma²), so a neighbor
            // at distance Sigma gets about 0.37·alpha.
            var alpha = 1.0f / (float)Math.Sqrt(2.0 * Math.PI * Sigma * sig2);
            foreach (var p in neighbors)
            {
                var r2 = (p.Position - particle.Position).LengthSquared;
                weights.Add(alpha * (float)Math.Exp(-r2 / sig2));
            }
            return weights;
        }

        public void CalcDensityFor(SphParticle particle, List<float> weights, List<SphParticle> neighbors)
        {
            // The particle itself is never among its neighbors, so with none nearby the density
            // stays 0.
            particle.Density = 0.0f;
            for (int i = 0; i < weights.Count; i++)
            {
                var p = neighbors[i];
                particle.Density += p.Mass * weights[i];
            }
        }

        public void CalcGradientAcceleration(SphParticle particle, List<float> weights, List<SphParticle> neighbors)
        {
            particle.Acceleration = Vector3.Zero;
            for (int i = 0; i < neighbors.Count; i++)
            {
                var p = neighbors[i];
                var weight = weights[i];
                var diff = particle.Position - p.Position;
                var r2 = diff.LengthSquared;
                // A near-zero vector has no direction to normalize; nudging it diagonally gives
                // coincident particles a fixed push direction.
                if (r2 < 1e-4f)
                {
                    diff += new Vector3(0.5f, 0.5f, 0.5f);
                }
                var norm = Vector3.Normalize(diff);
                // diff points from the neighbor to this particle, so density above TargetDensity
                // pushes away and density below it pulls in, scaled by the weight and Stiffness.
                var scale = weight * Stiffness * (particle.Density - TargetDensity);
                var acc = scale * norm;
                particle.Acceleration += acc;
            }
        }

        public List<SphParticle> NeighborsFor(SphParticle particle)
        {
            // Every other particle is tested, so one full update costs n² distance checks.
            return _sphParticles.Where(p => p != particle && (p.Position - particle.Position).LengthSquared < ParticleInfluenceRadius * ParticleInfluenceRadius).ToList();
        }
        #endregion
    }
}
