/*
 * Declares a disposable, context-bound framebuffer that takes textures or renderbuffers at OpenGL
 * attachment points. Use takes a view size, and Disuse ends that use.
 */
using System;
using Archimedes.Math;
using Archimedes.Textures;
using OpenTK.Graphics.OpenGL4;

namespace Archimedes.Rendering
{
	public interface IFramebuffer : IGraphicContextObject, IDisposable
	{
		void AttachTexture(ITexture texture, FramebufferAttachment framebufferAttachment);

		void AttachRenderbuffer(IRenderbuffer renderbuffer, FramebufferAttachment framebufferAttachment);

		void Use(Size2 viewSize);

		void Disuse();
	}
}
