/*
 * Draws Skybox and two demo parts with the GL helpers and checks the pixels read back.
 * SolidTexture makes plain textures that the other test files also use. The skybox is seen from
 * three camera rotations, the sphere part must give orange pixels, and the water part, with fog
 * tracks written to a temporary folder, must show red fog only when the camera is below the water.
 */
using System;
using System.IO;
using System.Linq;
using Archimedes.Materials;
using Archimedes.Math;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Socrates;
using Underworld.Parts;
using Underworld.Tests.Engine;
using Underworld.Tests.Sync;
using Xunit;

namespace Underworld.Tests.Demo
{
    public class PartsDrawingTest
    {
        /// <summary>
        /// Builds size x size texels of the same four bytes with no mipmaps; the default is 4 x 4
        /// opaque.
        /// </summary>
        public static ITexture SolidTexture(byte r, byte g, byte b, byte a = 255, int size = 4)
        {
            var data = Enumerable.Range(0, size * size).SelectMany(i => new[] { r, g, b, a }).ToArray();
            return GpuObjectsTest.CreateTexture(new TextureArguments { Size = new Size2(size, size), Format = TextureFormat.Rgba, GenerateMipmaps = false }, data);
        }

        private static byte[] Centre()
        {
            // One pixel, four bytes, at the middle of the view.
            return Gl.ReadPixels(Gl.Width / 2, Gl.Height / 2, 1, 1);
        }

        [Fact]
        public void SkyboxDrawsTheFaceTheCameraLooksAt()
        {
            var pixels = Gl.Run(() =>
            {
                // Back, Up, Left, Down, Front, Right; the first half of the rows of Front, the top
                // of its picture, are white.
                var front = Enumerable.Range(0, 256).SelectMany(i => i < 128 ? new byte[] { 255, 255, 255, 255 } : new byte[] { 0, 255, 255, 255 }).ToArray();
                // 16 x 16 = 256 texels: the first 128, the first eight rows, are white and the
                // rest are cyan, so the orientation of the picture can be seen.
                var frontTexture = GpuObjectsTest.CreateTexture(new TextureArguments { Size = new Size2(16, 16), Format = TextureFormat.Rgba, GenerateMipmaps = false }, front);
                // In the order of the comment above: Back red, Up green, Left blue, Down yellow,
                // Front patterned, Right magenta.
                var sides = new[] { SolidTexture(255, 0, 0), SolidTexture(0, 255, 0), SolidTexture(0, 0, 255), SolidTexture(255, 255, 0), frontTexture, SolidTexture(255, 0, 255) };
                var camera = new Camera("Eye");
                // The camera is away from the origin, so the checks also show that the face seen
                // depends only on the rotation.
                camera.Transform.Position = new Vector3(3, 4, 5);
                var scene = new Scene("Sky") { Camera = camera };
                scene.AddChild(new Skybox(100, sides));
                var renderer = new Renderer(scene);
                var vars = new CommonShaderVars();
                Gl.ResetState();
                // With culling on, faces wound to face away from the camera are not drawn and
                // would leave the black clear colour.
                GL.Enable(EnableCap.CullFace);

                var result = new byte[4][];
                // Identity looks down -Z, a half turn about Y looks down +Z and a quarter turn
                // about X looks up, as the assertions below expect.
                var rotations = new[] { Quaternion.Identity, Quaternion.FromAxisAngle(Vector3.UnitY, MathHelper.Pi), Quaternion.FromAxisAngle(Vector3.UnitX, MathHelper.PiOver2) };
                for (int i = 0; i < rotations.Length; i++)
                {
                    camera.Transform.Rotation = rotations[i];
                    var vpMat = camera.ViewProjMatrix;
                    var pos = camera.Transform.Position;
                    vars.SetShaderVarMatrix4("vpMat", ref vpMat);
                    vars.SetShaderVar3("cameraPos", ref pos);
                    renderer.OnDraw(new DrawArgs(vars, Color4.Black, new Size2(Gl.Width, Gl.Height)));
                    // For the first view, one pixel in the upper half and, in result[3], one in
                    // the lower half are read instead of the centre; GL counts rows from the
                    // bottom, so Height * 3 / 4 is the upper one.
                    result[i] = i == 0 ? Gl.ReadPixels(Gl.Width / 2, Gl.Height * 3 / 4, 1, 1) : Centre();
                    if (i == 0)
                        result[3] = Gl.ReadPixels(Gl.Width / 2, Gl.Height / 4, 1, 1);
                }
                return result;
            });

            // Looking down -Z sees Front with the top of its picture up, down +Z Back, and up Up.
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, pixels[0]);
            Assert.Equal(new byte[] { 0, 255, 255, 255 }, pixels[3]);
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, pixels[1]);
            Assert.Equal(new byte[] { 0, 255, 0, 255 }, pixels[2]);
        }

        [Fact]
        public void ArrayDupTestPartDrawsLitSpheres()
        {
            var pixels = Gl.Run(() =>
            {
                var camera = new Camera("MainCam");
                // The part is given a function that returns the camera, not the camera itself.
                var part = new ArrayDupTestPart(() => camera);
                part.Init();
                Gl.ResetState();
                GL.Enable(EnableCap.DepthTest);
                part.Run(Gl.Window, 0.016, 1.0);
                return Gl.ReadPixels(0, 0, Gl.Width, Gl.Height);
            });

            // The same measure and threshold as in AppTest, where this part is the first one
            // drawn.
            var orange = AppTest.Orange(pixels);
            Assert.True(orange > 200, "orange pixels: " + orange);
        }

        [Fact]
        public void WaterStartupPartKeepsItsSurfaceAndShowsTheFogColourOnlyBelowTheWater()
        {
            var pixels = Gl.Run(() =>
            {
                // A pure red fog from the uwFogC tracks.
                var basePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                // Only the x track of uwFogC is written, in a folder named by a new GUID so that
                // no other test's tracks are read.
                PlayerDeviceTest.WriteTrack(basePath, "uwFogC.x", (0, 1f, 0));
                RocketManager.Initialize("test", basePath, new Archimedes.Audio.AudioPlayer(), 4);

                var camera = new Camera("MainCam");
                var manager = new DemoPartsManager();
                // The part starts at row 64, and every frame below passes row 64, so it is the
                // current part from the first frame.
                manager.PushPart(64d, new WaterStartupPart(camera));
                Gl.ResetState();
                GL.Enable(EnableCap.DepthTest);
                GL.Enable(EnableCap.CullFace);

                // Above the water looking down, then below it looking up; the third frame of each is kept.
                var result = new byte[2][];
                // At 5 the rotation about X is -0.3 radians, tilting the view down; at -5 it is
                // 0.3, tilting it up.
                var heights = new[] { 5f, -5f };
                for (int i = 0; i < heights.Length; i++)
                {
                    camera.Transform.Position = new Vector3(0, heights[i], 0);
                    camera.Transform.Rotation = Quaternion.FromAxisAngle(Vector3.UnitX, -0.06f * heights[i]);
                    for (int frame = 0; frame < 3; frame++)
                        manager.Run(Gl.Window, 64, 15, 0.016);
                    result[i] = Gl.ReadPixels(0, 0, Gl.Width, Gl.Height);
                }
                return result;
            });

            // Counts pixels whose first byte is more than 40 above both the second and the third.
            Func<byte[], int> reddish = p => Enumerable.Range(0, p.Length / 4).Count(i => p[i * 4] > p[i * 4 + 1] + 40 && p[i * 4] > p[i * 4 + 2] + 40);
            // Despite its name, it gives only the four bytes of the leftmost pixel of row y, not
            // the whole row.
            Func<byte[], int, byte[]> row = (p, y) => p.Skip(y * Gl.Width * 4).Take(4).ToArray();
            Assert.True(reddish(pixels[0]) == 0, "red above water: " + reddish(pixels[0]));
            // Below the water more than a sixteenth of the screen must be fog red.
            Assert.True(reddish(pixels[1]) > Gl.Width * Gl.Height / 16, "red below water: " + reddish(pixels[1]));
            // Above water the surface (bottom rows) differs from the sky (top rows); below it the
            // surface (top rows) is not fog.
            Assert.NotEqual(row(pixels[0], 1), row(pixels[0], Gl.Height - 2));
            // The sun's highlight whitens the near water.
            Assert.Equal(new byte[] { 255, 255, 255 }, row(pixels[0], 1).Take(3).ToArray());
            // Below the water the leftmost pixel of the bottom rows is fog; reddish counts that
            // single pixel, so 1 means it is red.
            Assert.Equal(1, reddish(row(pixels[1], 1)));
            Assert.Equal(0, reddish(row(pixels[1], Gl.Height - 2)));
        }
    }
}
