/*
 * Two GL tests of effects. TextParticles are drawn for 1000 cleared frames, and lit pixels are
 * counted inside the picture at the first and last frame and outside it at the last.
 * MetaballHackPass reads a 4 x 4 normal texture whose alpha marks covered texels, and its output
 * texture is read back to check the shaded and the passed colours.
 */
using System;
using System.Linq;
using Archimedes.Materials;
using Archimedes.Math;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Underworld.Tests.Engine;
using Xunit;

namespace Underworld.Tests.Demo
{
    public class EffectsTest
    {
        [Fact]
        public void TextParticlesFlyFromTheirScatterToThePicture()
        {
            var frames = Gl.Run(() =>
            {
                // A white texture, so every lit pixel has its first byte at 255 and the threshold
                // of 128 below separates lit from unlit.
                var particles = new TextParticles(PartsDrawingTest.SolidTexture(255, 255, 255));
                var vars = new CommonShaderVars();
                // Assets/name.png is 16 x 8 pixels, centred on the origin; the view spans 40 x 40 units.
                var vMat = Matrix4.CreateTranslation(0, 0, -50);
                var pMat = Matrix4.CreateOrthographic(40, 40, 1, 200);
                vars.SetShaderVarMatrix4("vMat", ref vMat);
                vars.SetShaderVarMatrix4("pMat", ref pMat);
                // A step of 50 units a second times dt stays under the 1 unit at which a particle lands.
                vars.SetShaderVar1("dt", 0.019f);
                var args = new DrawArgs(vars, Color4.Black, new Size2(Gl.Width, Gl.Height));
                Gl.ResetState();

                var result = new byte[2][];
                // The screen is cleared before every frame, so each read shows only where the
                // particles are at that frame; only the first and the last frame are kept.
                for (int frame = 0; frame < 1000; frame++)
                {
                    GL.Clear(ClearBufferMask.ColorBufferBit);
                    particles.OnDraw(args);
                    if (frame == 0)
                        result[0] = Gl.ReadPixels(0, 0, Gl.Width, Gl.Height);
                }
                result[1] = Gl.ReadPixels(0, 0, Gl.Width, Gl.Height);
                return result;
            });

            // The picture covers x from -8 to 8 and y from -3 to 5 units: pixels 77 to 179 and 108 to 160.
            Func<byte[], int, int, bool> lit = (p, x, y) => p[(y * Gl.Width + x) * 4] > 128;
            // The pixel numbers follow from 6.4 pixels a unit on a 256-pixel view: x = (-8 + 20) *
            // 6.4 = 76.8, and y = (5 + 20) * 6.4 = 160.
            int insideAtStart = 0, insideAtEnd = 0, outsideAtEnd = 0;
            for (int y = 0; y < Gl.Height; y++)
            {
                for (int x = 0; x < Gl.Width; x++)
                {
                    // The inner box lies a few pixels inside the picture and the outer one about
                    // ten outside it, so the soft pixels at its edge are counted by neither.
                    bool inside = x > 80 && x < 176 && y > 111 && y < 157;
                    bool outside = x < 70 || x > 186 || y < 100 || y > 168;
                    if (inside && lit(frames[0], x, y)) insideAtStart++;
                    if (inside && lit(frames[1], x, y)) insideAtEnd++;
                    if (outside && lit(frames[1], x, y)) outsideAtEnd++;
                }
            }

            // At the first frame the particles are still scattered, so fewer than 500 lit pixels
            // fall in the picture.
            Assert.True(insideAtStart < 500, "lit in the picture at start: " + insideAtStart);
            // The inner box holds 95 x 45 = 4275 pixels, and at least nine tenths of them, 3847,
            // must be lit.
            Assert.True(insideAtEnd > 95 * 45 * 9 / 10, "lit in the picture at the end: " + insideAtEnd);
            // Not one lit pixel may remain outside at the end: every particle must have reached
            // the picture.
            Assert.Equal(0, outsideAtEnd);
        }

        [Fact]
        public void MetaballHackPassShadesCoveredPixelsMagentaAndPassesTheRest()
        {
            var pixels = Gl.Run(() =>
            {
                Gl.ResetState();
                // Left half: a normal facing the light with alpha 1; right half: grey with alpha 0.
                var data = new byte[4 * 4 * 4];
                for (int i = 0; i < 16; i++)
                {
                    // Columns 0 and 1 of each row hold the normal (77, 128, 179), about 0.3, 0.5
                    // and 0.7 of 255, with full alpha; columns 2 and 3 hold a grey with alpha 0.
                    var texel = i % 4 < 2 ? new byte[] { 77, 128, 179, 255 } : new byte[] { 100, 150, 200, 0 };
                    texel.CopyTo(data, i * 4);
                }
                var normals = GpuObjectsTest.CreateTexture(new TextureArguments { Size = new Size2(4, 4), Format = TextureFormat.Rgba, GenerateMipmaps = false }, data);

                var pass = new MetaballHackPass(normals);
                // An empty scene is passed; the expected output depends only on the normals
                // texture.
                pass.Render(new Scene("Empty"), new DrawArgs(new CommonShaderVars(), Color4.Black, new Size2(4, 4)));
                var output = new byte[4 * 4 * 4];
                pass.OutputTexture.Bind(Archimedes.Textures.TextureUnit.Texture0);
                // Reads level 0 of the pass's output as four bytes a texel, so texel 3, the right
                // end of the first row, is bytes 12 to 15.
                GL.GetTexImage(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 0, PixelFormat.Rgba, PixelType.UnsignedByte, output);
                return output;
            });

            // normalize(0.3, 0.5, 0.7) against itself gives 1: full magenta.
            Assert.InRange(pixels[0], 252, 255);
            // Green is 0 and blue equals red, so the shade is magenta scaled by the same factor in
            // both channels.
            Assert.Equal(0, pixels[1]);
            Assert.Equal(pixels[0], pixels[2]);
            // An uncovered texel keeps its colour, and its alpha of 0 becomes 255.
            Assert.Equal(new byte[] { 100, 150, 200, 255 }, pixels.Skip(12).Take(4).ToArray());
        }
    }
}
