/*
 * Creates ITexture objects by decoding images with System.Drawing and passing locked 32-bit pixel
 * data to Texture.Create. Loading by path checks the ResourceManager cache first and stores each
 * newly created texture there. Loading from a stream bypasses the cache.
 */
using System.IO;
using Archimedes.Math;
using Archimedes.Textures;

namespace Archimedes.Resources
{
    using System.Drawing;
    using System.Drawing.Imaging;

    public static class TextureLoader
    {
        public static ITexture Load(Stream stream, ClampMode clampMode = ClampMode.ClampToEdge)
        {
            using (var bitmap = new Bitmap(stream))
                return CreateTextureFromBitmap(bitmap, clampMode);
        }

        public static Bitmap LoadBitmap(FilePath filePath)
        {
            return new Bitmap(filePath.FullName);
        }

        public static ITexture Load(FilePath filePath, ClampMode clampMode = ClampMode.ClampToEdge)
        {
            // The cache is keyed on the path alone. A later load of the same path with a different
            // clampMode returns the first texture.
            var resource = GraphicEngine.ResourceManager.TryFindTexture(filePath);
            if (resource != null)
                return resource;

            ITexture texture;
            using (var bitmap = new Bitmap(filePath.FullName))
                texture = CreateTextureFromBitmap(bitmap, clampMode);
            GraphicEngine.ResourceManager.AddTexture(filePath, texture);
            return texture;
        }

        private static ITexture CreateTextureFromBitmap(Bitmap bitmap, ClampMode clampMode)
        {
            // Locking as Format32bppArgb gives bytes in B, G, R, A order in memory on
            // little-endian machines, which matches TextureFormat.Bgra.
            var data = bitmap.LockBits(new Rectangle(0,0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var textureParams = new TextureArguments()
            {
                Size = new Size2(bitmap.Width, bitmap.Height),
                Format = TextureFormat.Bgra,
                Data = data.Scan0,
                ClampMode = clampMode
            };

            ITexture texture = Texture.Create(textureParams);
            // Unlocking only after Texture.Create keeps Scan0 valid while the pixels are read.
            bitmap.UnlockBits(data);
            return texture;
        }
    }
}
