/*
 * TextureArguments gathers texture creation parameters with defaults: Texture2D, no initial data,
 * mipmaps on, one sample. Texture.Create forwards them to the graphics factory.
 */
using Archimedes.Math;

namespace Archimedes.Textures
{
    public class TextureArguments
    {
        public Size2 Size;
        public TextureTarget TextureTarget = TextureTarget.Texture2D;
        public int Level;
        public TextureFormat Format;
        public TextureFormat InternalFormat;
        public IntristicType DataType;
        public ClampMode ClampMode;
        /// <summary>
        /// IntPtr.Zero uploads no pixels; storage is still allocated.
        /// </summary>
        public System.IntPtr Data = System.IntPtr.Zero;
        public bool GenerateMipmaps = true;

        /// <summary>
        /// Values above 1 select multisample storage and skip wrap, filter and mipmap setup.
        /// </summary>
        public int Samples = 1;
    }

    public static class Texture
    {
        #region Public Methods


        /// <summary>
        /// Creates a new texture instance given the provided textureArguments.
        /// </summary>
        /// <param name="textureArguments">Texture arguments</param>
        public static ITexture Create(TextureArguments textureArguments)
        {
            return GraphicEngine.GraphicFactory.CreateTexture(textureArguments);
        }

        #endregion
    }
}
