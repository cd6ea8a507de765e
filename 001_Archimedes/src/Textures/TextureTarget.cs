/*
 * Lists the texture kinds a texture can report: one-dimensional, two-dimensional and cube map.
 */
namespace Archimedes.Textures
{
	public enum TextureTarget
	{
		Texture1D,

		Texture2D,

		TextureCubeMap
	}
}
