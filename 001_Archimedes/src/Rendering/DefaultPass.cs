/*
 * Clears color and depth, then draws the scene. With renderToTexture it draws into a framebuffer
 * whose half-float RGBA color texture and depth texture are exposed as ColorTexture and
 * DepthBuffer.
 */
using Archimedes.Math;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK.Graphics.OpenGL;

namespace Archimedes.Rendering
{
    public class DefaultPass : IPass
    {
        private readonly bool _renderToTexture;
        /// <summary>
        /// Starts at 1×1 only so the textures can be created; Render replaces it with the client
        /// size.
        /// </summary>
        private Size2 _frameBufferSize = new Size2(1, 1);
        public ITexture ColorTexture;
        public ITexture DepthBuffer;
        private IFramebuffer _framebuffer;
        public DefaultPass(bool renderToTexture = false)
        {
            _renderToTexture = renderToTexture;
            InitFramebuffer();
        }

        private void InitFramebuffer()
        {
            // Without render-to-texture, ColorTexture, DepthBuffer and the framebuffer stay null.
            if (!_renderToTexture) return;
            ColorTexture = Texture.Create(new TextureArguments
            {
                Size = _frameBufferSize,
                GenerateMipmaps =  false,
                InternalFormat = TextureFormat.RgbaHalfFloat,
                DataType = IntristicType.Float
            });
            _framebuffer = Framebuffer.Create();
            DepthBuffer = Texture.Create(new TextureArguments()
            {
                Size = _frameBufferSize,
                GenerateMipmaps = false,
                InternalFormat = TextureFormat.Depth,
                Format = TextureFormat.Depth,
                DataType = IntristicType.Float
            });
            _framebuffer.AttachTexture(ColorTexture, FramebufferAttachment.ColorAttachment0);
            _framebuffer.AttachTexture(DepthBuffer, FramebufferAttachment.DepthAttachment);
        }

        public void Render(Scene scene, DrawArgs drawArgs)
        {
            if (_renderToTexture)
            {
                // Resizes both textures to the client size on every frame before binding, so the
                // output follows window resizes.
                _frameBufferSize = drawArgs.ClientSize;
                ColorTexture.Resize(_frameBufferSize);
                DepthBuffer.Resize(_frameBufferSize);
                _framebuffer.Use(_frameBufferSize);
            }

            GL.ClearColor(drawArgs.ClearColor);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            scene.OnDraw(drawArgs);
            if (_renderToTexture)
            {
                // Unbinds after the scene is drawn, leaving the finished frame in ColorTexture.
                _framebuffer.Disuse();
            }
        }
    }
}
