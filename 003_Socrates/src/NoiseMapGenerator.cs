/*
 * Builds a smooth random texture: a seeded generator fills four bytes per pixel in native memory,
 * the buffer is uploaded as a texture, and BloomPass.Blur at sigma 4 smooths it, so the same seed
 * gives the same noise.
 */
using System;
using System.Runtime.InteropServices;
using Archimedes.Math;
using Archimedes.Textures;
using Socrates.Passes;

namespace Socrates
{
    public static class NoiseMapGenerator
    {
        public static ITexture GenerateGaussianNoise(int seed, Size2 size)
        {
            var rnd = new Random(seed);
            
            IntPtr nativeData = Marshal.AllocHGlobal(size.Width*size.Height*4);

            for (int i = 0; i < size.Height; ++i)
            {
                for (int j = 0; j < size.Width; ++j)
                {
                    // Row-major RGBA offset, e.g. width 256, row 1, column 2 gives (256 + 2) * 4 =
                    // 1032.
                    int n = (i*size.Width + j)*4;
                    // NextDouble stays below 1, so after truncation each byte is 0 to 254.
                    Marshal.WriteByte(IntPtr.Add(nativeData, n), (byte) (rnd.NextDouble()*255));
                    Marshal.WriteByte(IntPtr.Add(nativeData, n + 1), (byte) (rnd.NextDouble()*255));
                    Marshal.WriteByte(IntPtr.Add(nativeData, n + 2), (byte) (rnd.NextDouble()*255));
                    Marshal.WriteByte(IntPtr.Add(nativeData, n + 3), (byte) (rnd.NextDouble()*255));
                }
            }

            var tex = Texture.Create(new TextureArguments {Data = nativeData, GenerateMipmaps = false, Size = size});
            Marshal.FreeHGlobal(nativeData);

            // At sigma 4 the blur halves the image once for anything above 1x1, so 256x256 noise
            // comes back as a 128x128 float texture.
            var buf = BloomPass.Blur(tex, 4);
            tex.Dispose();
            buf.Framebuffer.Dispose();

            return buf.ColorTexture;
        }
    }
}
