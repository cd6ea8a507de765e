/*
 * Lock hands out the first free framebuffer, or creates one when none is free, and marks it used.
 * Unlock moves it back to the free list for reuse.
 */
using System.Collections.Generic;
using System.Linq;

namespace Archimedes.Rendering
{
    public static  class FramebufferPool
    {
        private static readonly List<IFramebuffer> _freeFramebuffers = new List<IFramebuffer>();
        private static readonly List<IFramebuffer> _usedFramebuffers = new List<IFramebuffer>();

        public static IFramebuffer Lock()
        {
            IFramebuffer framebuffer = _freeFramebuffers.FirstOrDefault() ?? Framebuffer.Create();
            // For a newly created framebuffer this Remove finds nothing.
            _freeFramebuffers.Remove(framebuffer);
            _usedFramebuffers.Add(framebuffer);
            return framebuffer;
        }

        public static void Unlock(IFramebuffer framebuffer)
        {
            _usedFramebuffers.Remove(framebuffer);
            _freeFramebuffers.Add(framebuffer);
        }
    }
}
