/*
 * Maps the engine's blending settings onto OpenGL's global blend state, converting engine
 * equations and factors into their OpenGL values.
 */
using Archimedes.Rendering;
using OpenTK.Graphics.OpenGL;
using BlendingFactors = Archimedes.Rendering.BlendingFactors;

namespace Archimedes.OpenTK
{
    public class BlendingTK : IBlending
    {
        public void EnableBlending(int bufferIdx, 
            Rendering.BlendEquation blendEquationRgb, Rendering.BlendEquation blendEquationAlpha, 
            BlendingFactors srcRgb, BlendingFactors dstRgb, BlendingFactors srcAlpha, BlendingFactors dstAlpha)
        {
            GL.Enable(EnableCap.Blend);
            // Separate calls let colour and alpha combine with different equations and factors;
            // the state stays in effect until DisableBlending.
            GL.BlendEquationSeparate(blendEquationRgb.Convert(), blendEquationAlpha.Convert());
            GL.BlendFuncSeparate(srcRgb.ConvertSource(), dstRgb.ConvertDest(), srcAlpha.ConvertSource(), dstAlpha.ConvertDest());
        }

        public void DisableBlending(int bufferIdx)
        {
            GL.Disable(EnableCap.Blend);
        }
    }
}
