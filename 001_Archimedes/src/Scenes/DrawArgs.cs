/*
 * Carries per-draw state to components' OnDraw: shared shader variables, the clear color, the
 * client size and a shadow-pass flag.
 */
using Archimedes.Materials;
using Archimedes.Math;
using OpenTK.Graphics;

namespace Archimedes.Scenes
{
    public class DrawArgs
    {
        public readonly CommonShaderVars CommonShaderVars;
        public readonly bool IsShadowPass;
        public Color4 ClearColor;
        public Size2 ClientSize;

        /// <summary>
        /// Copies every field. The readonly shader variables and shadow flag stay fixed, while the
        /// copy's ClearColor and ClientSize can be reassigned without affecting the source.
        /// </summary>
        public DrawArgs(DrawArgs args)
        {
            CommonShaderVars = args.CommonShaderVars;
            IsShadowPass = args.IsShadowPass;
            ClearColor = args.ClearColor;
            ClientSize = args.ClientSize;
        }

        public DrawArgs(CommonShaderVars commonShaderVars, Color4 clearColor, Size2 clientSize,bool isShadowPass = false)
        {
            CommonShaderVars = commonShaderVars;
            ClearColor = clearColor;
            IsShadowPass = isShadowPass;
            ClientSize = clientSize;
        }
    }
}
