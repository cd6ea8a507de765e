/*
 * A graphics-context resource with an integer Name, released through Dispose.
 */
using System;

namespace Archimedes
{
    public interface IGraphicContextObject : IDisposable
    {
        int Name { get; }
    }
}
