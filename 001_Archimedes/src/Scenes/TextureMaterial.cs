/*
 * Immutable record tying a texture to a material index and the UV set index it samples.
 */
using Archimedes.Textures;

namespace Archimedes.Scenes
{
    public class TextureMaterial
    {
        public int MaterialIdx { get; private set; }
        public ITexture Texture { get; private set; }
        public int UVIdx { get; private set; }
        public TextureMaterial(int materialIdx, ITexture texture, int UVidx)
        {
            MaterialIdx = materialIdx;
            Texture = texture;
            UVIdx = UVidx;
        }
    }
}
