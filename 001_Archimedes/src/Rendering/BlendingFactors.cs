/*
 * Blend weights mirroring GL factors; TKExtensions maps different subsets for source and
 * destination.
 */
using OpenTK.Graphics.OpenGL;

namespace Archimedes.Rendering
{
    public enum BlendingFactors
    {
        Zero,
        One,
        SrcColor,
        OneMinusSrcColor,
        DstColor,
        OneMinusDstColor,
        SrcAlpha,
        OneMinusSrcAlpha,
        DstAlpha,
        OneMinusDstAlpha
    }
}
