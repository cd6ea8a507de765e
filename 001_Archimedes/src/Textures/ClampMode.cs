namespace Archimedes.Textures
{
	/// <summary>
	/// Wrapping applied when texture coordinates fall outside the texture.
	/// </summary>
	public enum ClampMode
	{
		/// <summary>
		///     Clamps the texel positions to edge of texture, introducing edge smear.
		/// </summary>
		ClampToEdge,

		/// <summary>
		///     Cycles back through the texture.
		/// </summary>
		Repeat,

		/// <summary>
		///     Cycles through the texture, mirrored on every other repeat.
		/// </summary>
		MirrorRepeat
	}
}
