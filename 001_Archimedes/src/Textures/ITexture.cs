/*
 * Declares a disposable, context-bound texture with a target kind and a two-dimensional size, a
 * Resize method, and binding to and unbinding from a given texture unit.
 */
using System;
using Archimedes.Math;

namespace Archimedes.Textures
{
	public interface ITexture : IGraphicContextObject, IDisposable
	{
		TextureTarget TextureTarget
		{
			get;
		}

		Size2 Size
		{
			get;
		}

		void Resize(Size2 newSize);

		void Bind(TextureUnit textureUnit);

		void Unbind(TextureUnit textureUnit);
	}
}
