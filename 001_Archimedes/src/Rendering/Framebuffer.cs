/*
 * Creates framebuffers through the current graphic factory.
 */
namespace Archimedes.Rendering
{
    public static class Framebuffer
    {
        public static IFramebuffer Create()
        {
            return GraphicEngine.GraphicFactory.CreateFramebuffer();
        }
    }
}
