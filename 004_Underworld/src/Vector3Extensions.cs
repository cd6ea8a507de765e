/*
 * Flattens OpenTK vectors and colors into float arrays in component order, X Y Z (W) or R G B A,
 * for the per-field BufferSubData uploads in ParticleRenderer.
 */
using OpenTK;
using OpenTK.Graphics;

namespace Underworld
{
    static class Vector3Extensions
    {
        public static float[] ToArray(this Vector3 a)
        {
            return new[] { a.X, a.Y, a.Z };
        }
    }

    static class Color4Extensions
    {
        public static float[] ToArray(this Color4 a)
        {
            return new[] { a.R, a.G, a.B, a.A };
        }
    }

    static class Vector4Extensions
    {
        public static float[] ToArray(this Vector4 a)
        {
            return new[] {a.X, a.Y, a.Z, a.W};
        }
    }
}
