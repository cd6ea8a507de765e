/*
 * Creates and resizes an OpenGL renderbuffer that holds depth values at the size given in its
 * arguments, leaving no renderbuffer bound after each change.
 */
using Archimedes.Math;
using Archimedes.Rendering;
using OpenTK.Graphics.OpenGL;

namespace Archimedes.OpenTK
{
    class RenderbufferTK : IRenderbuffer
    {
        private readonly RenderbufferArgs _renderbufferArgs;

        public int Name { get; private set; }

        public RenderbufferTK(RenderbufferArgs renderbufferArgs)
        {
            _renderbufferArgs = renderbufferArgs;
            Name = GL.GenRenderbuffer();
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, Name);
            // Storage is always a depth component format, whatever else the arguments carry.
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent, renderbufferArgs.Size.Width, renderbufferArgs.Size.Height);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);
        }

        public void Resize(Size2 newSize)
        {
            // Reallocation is skipped when the size is unchanged; after a real resize the previous
            // contents are not kept.
            if (_renderbufferArgs.Size == newSize) return;

            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, Name);
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent, newSize.Width, newSize.Height);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);

            // The field refers to the caller's arguments object, so its Size changes as well.
            _renderbufferArgs.Size = newSize;
        }

        public void Dispose()
        {
            GL.DeleteRenderbuffer(Name);
        }
    }
}
