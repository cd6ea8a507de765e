/*
 * Creates graphics-context objects: textures, shaders, shader programs, framebuffers, vertex
 * batches and renderbuffers, and exposes blending state. Texture.Create calls CreateTexture
 * through GraphicEngine.GraphicFactory.
 */
using Archimedes.Materials;
using Archimedes.Mesh;
using Archimedes.Rendering;
using Archimedes.Textures;

namespace Archimedes
{
    public interface IGraphicFactory
    {
        ITexture CreateTexture(TextureArguments textureArguments);

        IShader CreateShader();

        IShaderProgram CreateProgram();

        IFramebuffer CreateFramebuffer();

        IVertexBatch CreateVertexBatch();

        IRenderbuffer CreateRenderbuffer(RenderbufferArgs renderbufferArgs);

        IBlending Blending { get; }
    }
}
