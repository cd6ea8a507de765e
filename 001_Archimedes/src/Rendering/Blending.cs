/*
 * Forwards blend settings to the current graphic factory. Blending is enabled or disabled per
 * draw-buffer index, with separate equations and factors for RGB and alpha.
 */
namespace Archimedes.Rendering
{
    public static class Blending
    {
        public static void EnableBlending(int bufferIdx, BlendEquation blendEquationRgb, BlendEquation blendEquationAlpha,
            BlendingFactors srcRgb, BlendingFactors dstRgb, BlendingFactors srcAlpha, BlendingFactors dstAlpha)
        {
            GraphicEngine.GraphicFactory.Blending.EnableBlending(bufferIdx, blendEquationRgb, blendEquationAlpha, srcRgb, dstRgb,
                srcAlpha, dstAlpha);
        }

        public static void DisableBlending(int bufferIdx)
        {
            GraphicEngine.GraphicFactory.Blending.DisableBlending(bufferIdx);
        }
    }
}
