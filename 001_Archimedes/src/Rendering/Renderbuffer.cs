/*
 * Renderbuffers are created through the current graphic factory, sized by RenderbufferArgs.Size.
 */
using Archimedes.Math;

namespace Archimedes.Rendering
{
    public class RenderbufferArgs
    {
        public Size2 Size;
    }
    public static class Renderbuffer
    {
        public static IRenderbuffer Create(RenderbufferArgs renderbufferArgs)
        {
            return GraphicEngine.GraphicFactory.CreateRenderbuffer(renderbufferArgs);
        }
    }
}
