namespace Archimedes.Textures
{
	/// <summary>
	/// Texture units numbered from 0; converted to GL by adding GL_TEXTURE0.
	/// </summary>
	public enum TextureUnit
	{
		Texture0,
		Texture1,
		Texture2,
		Texture3,
		Texture4,
		Texture5,
		Texture6,
		Texture7
	}
}
