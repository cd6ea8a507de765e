/*
 * Checks the toolkit's post-processing passes, its fly-over camera, noise generation and embedded
 * resource helpers. The GL tests build small float textures with FloatTexture and run passes on
 * the GL thread through Gl.Run. Args resets the shared GL state and sizes the viewport before each
 * pass. Results come back by reading textures or window pixels, after which the numbers are
 * checked outside the GL thread.
 */
using System;
using System.IO;
using System.Linq;
using Archimedes;
using Archimedes.Materials;
using Archimedes.Math;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Socrates;
using Socrates.Passes;
using Underworld.Tests.Engine;
using Xunit;

namespace Underworld.Tests.Toolkit
{
    public class ToolkitTest
    {
        private const int Size = 32;

        /// <summary>
        /// A Size x Size float texture, black but for the given pixels.
        /// </summary>
        private static ITexture FloatTexture(Func<int, int, Vector4> pixel)
        {
            var data = new float[Size * Size * 4];
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    var p = pixel(x, y);
                    // Pixels are laid out row by row, 4 floats each, starting at (y * Size + x) *
                    // 4.
                    Array.Copy(new[] { p.X, p.Y, p.Z, p.W }, 0, data, (y * Size + x) * 4, 4);
                }
            return GpuObjectsTest.CreateTexture(new TextureArguments { Size = new Size2(Size, Size), InternalFormat = TextureFormat.RgbaFloat, DataType = IntristicType.Float, GenerateMipmaps = false }, data);
        }

        /// <summary>
        /// Reads only the red channel, one float per pixel in row-major order.
        /// </summary>
        private static float[] Red(ITexture texture)
        {
            var size = texture.Size;
            return GpuObjectsTest.Read<float>(texture, PixelFormat.Red, PixelType.Float, size.Width * size.Height);
        }

        /// <summary>
        /// Resets the GL state left by earlier draws, then limits the viewport to the texture size.
        /// </summary>
        private static DrawArgs Args(int size = Size)
        {
            Gl.ResetState();
            GL.Viewport(0, 0, size, size);
            return new DrawArgs(new CommonShaderVars(), Color4.Black, new Size2(size, size));
        }

        [Fact]
        public void BloomBlursAPointIntoItsNeighboursAndAddsTheOriginal()
        {
            var result = Gl.Run(() =>
            {
                var point = FloatTexture((x, y) => x == 16 && y == 16 ? new Vector4(1, 0, 0, 1) : Vector4.Zero);
                var original = FloatTexture((x, y) => x == 2 && y == 2 ? new Vector4(1, 0, 0, 1) : Vector4.Zero);
                // With true the pass draws into its own texture; the pass with false below draws
                // to the window.
                var toTexture = new BloomPass(original, point, 1.5f, true);
                toTexture.Render(new Scene("S"), Args());
                var blurred = Red(toTexture.ColorTexture);

                new BloomPass(original, point, 1.5f, false).Render(new Scene("S"), Args());
                var screen = Gl.ReadPixels(0, 0, Size, Size);

                var small = BloomPass.Blur(point, 2).ColorTexture.Size;
                var halved = BloomPass.Blur(FloatTexture((x, y) => Vector4.Zero), 6).ColorTexture.Size;
                var single = BloomPass.Blur(FloatTexture((x, y) => Vector4.Zero), 1000).ColorTexture.Size;
                return new object[] { blurred, screen, small, halved, single };
            });

            var texture = (float[])result[0];
            Func<int, int, float> at = (x, y) => texture[y * Size + x];
            // The blurred point falls off with distance from (16, 16) but stays above 0 three
            // pixels away.
            Assert.True(at(16, 16) > at(17, 16) && at(17, 16) > at(19, 16) && at(19, 16) > 0);
            // One pixel right and one pixel up must match, so the blur is the same in both
            // directions.
            Assert.Equal(at(17, 16), at(16, 17), 3);
            Assert.Equal(0, at(30, 30), 4);
            // The unblurred original is added at (2, 2), keeping its full 1.
            Assert.Equal(1, at(2, 2), 3);
            var screen = (byte[])result[1];
            // Byte index (16 * 32 + 17) * 4 = 2116 is the red of pixel (17, 16); the window clamps
            // it to 1 and stores it as a byte, within 1 either way.
            Assert.InRange(screen[(16 * Size + 17) * 4], (int)(Math.Min(1, at(17, 16)) * 255) - 1, (int)(Math.Min(1, at(17, 16)) * 255) + 1);
            Assert.Equal(255, screen[(2 * Size + 2) * 4]);
            // 3 sigma over 8 taps halves the image: sigma 6 on 32 gives 16 with sigma 3, then 8 with sigma 1.5.
            Assert.Equal(new Size2(Size, Size), result[2]);
            Assert.Equal(new Size2(8, 8), result[3]);
            // A sigma wider than halving can follow stops at one pixel.
            Assert.Equal(new Size2(1, 1), result[4]);
        }

        [Fact]
        public void HdrDownsamplingDotScreenAndCopyToScreenPasses()
        {
            var result = Gl.Run(() =>
            {
                // Left half (2, 1, 0, 1), length 2.45; right half (1, 1, 1, 1), length 2.
                var image = FloatTexture((x, y) => x < Size / 2 ? new Vector4(2, 1, 0, 1) : new Vector4(1, 1, 1, 1));
                var hdr = new HDRPass(image);
                hdr.Render(new Scene("S"), Args());
                var bright = GpuObjectsTest.Read<float>(hdr.ColorTexture, PixelFormat.Rgba, PixelType.Float, Size * Size * 4);

                // Each channel becomes max(c - 1.5, 0) * 2 in an 8 x 8 texture.
                var down = new DownsamplingPass(image, new Size2(8, 8), new Vector4(-1.5f), new Vector4(2));
                down.Render(new Scene("S"), Args());
                var downsampled = GpuObjectsTest.Read<float>(down.ColorTexture, PixelFormat.Rgba, PixelType.Float, 8 * 8 * 4);

                new DotScreenPass(new Vector2(Size / 2), 0.5f, 1.5f, FloatTexture((x, y) => new Vector4(0.5f, 0.5f, 0.5f, 1))).Render(new Scene("S"), Args());
                var dots = Gl.ReadPixels(0, 0, Size, Size);

                new CopyToScreenPass(FloatTexture((x, y) => new Vector4(0.25f, x < Size / 2 ? 1 : 0, 0.5f, 1))).Render(new Scene("S"), Args());
                var copy = Gl.ReadPixels(0, 0, Size, Size);
                return new object[] { bright, downsampled, dots, copy, down.ColorTexture.Size };
            });

            var bright = (float[])result[0];
            // The first left-half pixel comes through unchanged.
            Assert.Equal(new[] { 2f, 1f, 0f, 1f }, bright.Take(4));
            // The last pixel of the bottom row is in the right half and comes out black with alpha
            // 1.
            Assert.Equal(new[] { 0f, 0f, 0f, 1f }, bright.Skip((Size - 1) * 4).Take(4));

            // max(c - 1.5, 0) * 2 at 8 x 8.
            Assert.Equal(new Size2(8, 8), result[4]);
            var downsampled = (float[])result[1];
            // Red (2 - 1.5) * 2 = 1, green and blue below 1.5 become 0, and alpha 1 also drops to
            // 0.
            Assert.Equal(new[] { 1f, 0f, 0f, 0f }, downsampled.Take(4));
            Assert.Equal(new[] { 0f, 0f, 0f, 0f }, downsampled.Skip(7 * 4).Take(4));

            var dots = (byte[])result[2];
            var values = Enumerable.Range(0, Size * Size).Select(i => dots[i * 4]).ToArray();
            // A flat grey input must produce both pure white and pure black, each in more than a
            // tenth of the 1024 pixels.
            Assert.True(values.Count(v => v == 255) > Size * Size / 10 && values.Count(v => v == 0) > Size * Size / 10, "dots of black and white");

            var copy = (byte[])result[3];
            // 0.25 and 0.5 of 255 fall between bytes, so 63 and 127 are raised by one before
            // comparing to 64 and 128.
            Assert.Equal(new byte[] { 64, 255, 128, 255 }, copy.Take(4).Select(b => (byte)(b == 127 || b == 63 ? b + 1 : b)));
            // The last pixel of the bottom row is in the right half, whose green is 0.
            Assert.Equal(0, copy[(Size - 1) * 4 + 1]);
        }

        [Fact]
        public void FlyOverCameraMovesAlongItsViewTurnsAndCancelsOppositeKeys()
        {
            var camera = new FlyOverCamera(2);
            camera.OnKeyDown('W');
            // With forward held for 0.5 seconds the test expects a move of 1 along -Z.
            camera.OnUpdate(0.5);
            Assert.Equal(new Vector3(0, 0, -1), camera.Transform.Position);

            camera.Rotate(0, MathHelper.PiOver2);
            camera.OnUpdate(0.5);
            // After a quarter turn the same step moves 1 along +X, from (0, 0, -1) to (1, 0, -1).
            Assert.Equal(1, camera.Transform.Position.X, 4);
            Assert.Equal(-1, camera.Transform.Position.Z, 4);

            camera.OnKeyDown('S');
            // Both keys stay recorded as held.
            Assert.Equal(MovementDir.Forward | MovementDir.Backward, camera.MovementDirection);
            camera.OnUpdate(0.5);
            // Forward and backward together cancel, so X stays at 1.
            Assert.Equal(1, camera.Transform.Position.X, 4);

            camera.OnKeyUp('W');
            camera.OnKeyUp('S');
            Assert.Equal(MovementDir.None, camera.MovementDirection);
        }

        [Fact]
        public void NoiseIsBlurredAndFollowsItsSeed()
        {
            // Seeds 1, 1 and 2; 32 x 32 red floats are read from each result.
            var noise = Gl.Run(() => new[] { 1, 1, 2 }.Select(seed => GpuObjectsTest.Read<float>(NoiseMapGenerator.GenerateGaussianNoise(seed, new Size2(64, 64)), PixelFormat.Red, PixelType.Float, 32 * 32)).ToArray());

            // The same seed must give the same noise, a different seed different noise.
            Assert.Equal(noise[0], noise[1]);
            Assert.NotEqual(noise[0], noise[2]);
            // Uniform noise has a spread of about 0.29; blurred with sigma 4 much less.
            var mean = noise[0].Average();
            var spread = Math.Sqrt(noise[0].Select(v => (v - mean) * (v - mean)).Average());
            Assert.InRange(mean, 0.35, 0.65);
            Assert.InRange(spread, 0.001, 0.1);
        }

        [Fact]
        public void ResourceUtilityListsAndOpensTheCallersResources()
        {
            // Resources of the test assembly are listed under names that start with its namespace.
            Assert.Contains("Underworld.Tests.model.dae", EmbedResourcesUtility.GetEmbeddedResourceNames());
            using (var reader = new StreamReader(EmbedResourcesUtility.GetEmbeddedResourceStream("Underworld.Tests.model.dae")))
                Assert.Contains("COLLADA", reader.ReadToEnd());
        }
    }
}
