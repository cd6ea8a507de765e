/*
 * Supplies the OpenTK implementations of the engine's graphics interfaces. Code that creates
 * resources through the factory therefore receives OpenGL-backed textures, shaders, programs,
 * framebuffers, vertex batches and renderbuffers.
 */
using Archimedes.Materials;
using Archimedes.Mesh;
using Archimedes.Rendering;
using Archimedes.Textures;

namespace Archimedes.OpenTK
{
    class GraphicFactoryTK : IGraphicFactory
    {
        public ITexture CreateTexture(TextureArguments textureArguments)
        {
            return TextureTK.Create(textureArguments);
        }

        public IShader CreateShader()
        {
            return new ShaderTK();
        }

        public IShaderProgram CreateProgram()
        {
            return new ShaderProgramTK();
        }

        public IFramebuffer CreateFramebuffer()
        {
            return new FramebufferTK();
        }

        public IVertexBatch CreateVertexBatch()
        {
            return new VertexBatchTK();
        }

        public IRenderbuffer CreateRenderbuffer(RenderbufferArgs renderbufferArgs)
        {
            return new RenderbufferTK(renderbufferArgs);
        }

        /// <summary>
        /// Each read builds a new BlendingTK; it holds no state, so instances are interchangeable.
        /// </summary>
        public IBlending Blending { get { return new BlendingTK(); } }
    }
}
