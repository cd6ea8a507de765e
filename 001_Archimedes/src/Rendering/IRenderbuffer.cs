/*
 * Declares a disposable, context-bound renderbuffer that can be resized to a new two-dimensional
 * size.
 */
using System;
using Archimedes.Math;

namespace Archimedes.Rendering
{
	public interface IRenderbuffer : IGraphicContextObject, IDisposable
	{
		void Resize(Size2 newSize);
	}
}
