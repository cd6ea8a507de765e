using System;

namespace Archimedes.Textures
{
	/// <summary>
	/// Pixel layouts; the float variants keep values outside the 0 to 1 range.
	/// </summary>
	public enum TextureFormat
	{
		/// <summary>
		///     Red, Green, Blue, Alpha.
		/// </summary>
		Rgba,

		/// <summary>
		///     Blue, Green, Red, Alpha.
		/// </summary>
		Bgra,

		/// <summary>
		/// Depth maps.
		/// </summary>
		Depth,

		/// <summary>
		/// Red, Green, Blue, Alpha. Half floats.
		/// </summary>
		RgbaHalfFloat,

		/// <summary>
		/// Red, Green, Blue, Alpha. Floats.
		/// </summary>
		RgbaFloat
	}
}
