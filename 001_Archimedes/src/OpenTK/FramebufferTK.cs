/*
 * Wraps an OpenGL framebuffer object for rendering into textures and renderbuffers. Attachments
 * are made while the framebuffer is briefly bound, and the default framebuffer is rebound
 * afterwards. Use redirects drawing here and sets the viewport to the target size after saving the
 * old one. Disuse restores both, so each Use needs a matching Disuse.
 */
using Archimedes.Math;
using Archimedes.Rendering;
using Archimedes.Textures;
using OpenTK.Graphics.OpenGL;
using FramebufferAttachment = Archimedes.Rendering.FramebufferAttachment;

namespace Archimedes.OpenTK
{
    internal class FramebufferTK : IFramebuffer
    {
        private readonly int _framebufferName;

        public FramebufferTK()
        {
            _framebufferName = GL.GenFramebuffer();
        }

        public void AttachTexture(ITexture texture, FramebufferAttachment framebufferAttachment)
        {
            // Throws InvalidCastException for textures not created by the OpenTK backend; mip
            // level 0 is the one attached.
            TextureTK tex2dTK = (TextureTK)texture;

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _framebufferName);
            GL.FramebufferTexture(FramebufferTarget.Framebuffer, framebufferAttachment.Convert(), tex2dTK.Name, 0);
            // Because this rebinds framebuffer 0, attaching between Use and Disuse sends later
            // drawing to the default framebuffer.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        public void AttachRenderbuffer(IRenderbuffer renderbuffer, FramebufferAttachment framebufferAttachment)
        {
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _framebufferName);
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, framebufferAttachment.Convert(), RenderbufferTarget.Renderbuffer, renderbuffer.Name);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        public void Use(Size2 viewSize)
        {
            // Enable render to texture
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _framebufferName);

            // Push current view 
            GL.PushAttrib(AttribMask.ViewportBit);

            // Set viewport where we render at.
            GL.Viewport(0, 0, viewSize.Width, viewSize.Height);
        }

        public void Disuse()
        {
            // Render back onto default frame buffer.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);

            // Restores the viewport that Use pushed onto the attribute stack.
            GL.PopAttrib();
        }

        public void Dispose()
        {
            GL.DeleteFramebuffer(_framebufferName);
        }

        public int Name { get { return _framebufferName; } }
    }
}
