/*
 * Checks the steps SphParticleSystem applies to one particle, and then its update and draw loop on
 * a real context. The steps are weights over neighbours, density as the mass-weighted sum of those
 * weights, and an acceleration away from the neighbours scaled by how far the density exceeds a
 * target. The loop counts bright red pixels in an RGBA readback and compares two frames taken one
 * update apart.
 */
using System.Collections.Generic;
using Archimedes.Materials;
using Archimedes.Math;
using Archimedes.Scenes;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Underworld.SPH;
using Xunit;

namespace Underworld.Tests.Demo
{
    public class SphParticleSystemTest
    {
        [Fact]
        public void NearNeighboursWeighMoreAndPushApartAboveTheTargetDensity()
        {
            // The 0.1 is the density the expected acceleration subtracts, and the final 2 matches
            // the factor applied to both neighbour terms below.
            var system = Gl.Run(() => new SphParticleSystem(0, 1, 1, 0.1f, 2));
            var particle = new SphParticle { Position = Vector3.Zero };
            var near = new SphParticle { Position = new Vector3(0.5f, 0, 0), Mass = 2 };
            var far = new SphParticle { Position = new Vector3(0, 1.5f, 0) };
            var neighbors = new List<SphParticle> { near, far };

            // The near neighbour is 0.5 away and the far one 1.5 away, so the first weight must be
            // the larger.
            var weights = system.CalcGaussionWeightForNeighbors(particle, neighbors);
            Assert.True(weights[0] > weights[1]);

            system.CalcDensityFor(particle, weights, neighbors);
            // The far term has a coefficient of 1 while its Mass is left unset; the near term is
            // doubled by its Mass of 2.
            Assert.Equal(2 * weights[0] + weights[1], particle.Density, 5);

            system.CalcGradientAcceleration(particle, weights, neighbors);
            // Each term points from the neighbour toward the particle, -x for near and -y for far,
            // and is scaled by that weight, by 2, and by the density's excess over 0.1.
            var expected = new Vector3(-1, 0, 0) * weights[0] * 2 * (particle.Density - 0.1f) + new Vector3(0, -1, 0) * weights[1] * 2 * (particle.Density - 0.1f);
            Assert.Equal(expected.X, particle.Acceleration.X, 5);
            Assert.Equal(expected.Y, particle.Acceleration.Y, 5);
            // Above the target density the particle is pushed away from its near neighbour, which
            // sits at positive x.
            Assert.True(particle.Acceleration.X < 0);
        }

        /// <summary>
        /// Steps four bytes per pixel from offset from and counts pixels whose first byte is above
        /// 200 and whose second is below 50. Blue and alpha are ignored.
        /// </summary>
        private static int RedPixels(byte[] pixels, int from = 0)
        {
            int count = 0;
            for (int i = from; i < pixels.Length; i += 4)
                if (pixels[i] > 200 && pixels[i + 1] < 50)
                    count++;
            return count;
        }

        [Fact]
        public void UpdateMovesTheParticlesAndTheyDrawAsRedPoints()
        {
            var frames = Gl.Run(() =>
            {
                var system = new SphParticleSystem(300, 1, 5, 0.001f, 5000);
                var vars = new CommonShaderVars();
                // Maps x and y from 0 to 100 onto the viewport, with depth from -200 to 200.
                var vpMat = Matrix4.CreateOrthographicOffCenter(0, 100, 0, 100, -200, 200);
                vars.SetShaderVarMatrix4("vpMat", ref vpMat);
                var args = new DrawArgs(vars, Color4.Black, new Size2(Gl.Width, Gl.Height));
                Gl.ResetState();

                GL.Clear(ClearBufferMask.ColorBufferBit);
                system.OnUpdate(0.5);
                system.OnDraw(args);
                var before = Gl.ReadPixels(0, 0, Gl.Width, Gl.Height);
                // The second update runs before the clear, and the second frame is read only after
                // drawing the new state.
                system.OnUpdate(0.5);
                GL.Clear(ClearBufferMask.ColorBufferBit);
                system.OnDraw(args);
                return new[] { before, Gl.ReadPixels(0, 0, Gl.Width, Gl.Height) };
            });

            Assert.True(RedPixels(frames[0]) > 50);
            // The whole byte arrays are compared, so any moved particle makes the two frames
            // differ.
            Assert.NotEqual(frames[0], frames[1]);
        }
    }
}
