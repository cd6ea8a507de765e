/*
 * Declares turning blending on or off per buffer index, with separate RGB and alpha equations and
 * separate source and destination factors.
 */
using OpenTK.Graphics.OpenGL4;

namespace Archimedes.Rendering
{
	public interface IBlending
	{
		void EnableBlending(int bufferIdx, BlendEquation blendEquationRgb, BlendEquation blendEquationAlpha, BlendingFactors srcRgb, BlendingFactors dstRgb, BlendingFactors srcAlpha, BlendingFactors dstAlpha);

		void DisableBlending(int bufferIdx);
	}
}
