/*
 * Translates the engine's own enums into the OpenTK OpenGL enums that the GL calls in this
 * namespace take. Each conversion is an extension method built on a switch, or on an offset for
 * ranges that are consecutive in both enums. Values with no mapping throw, usually
 * InvalidEnumArgumentException and InvalidOperationException for blend factors, so an unsupported
 * setting fails when it is converted, before any GL call is made with it. Texture code uses these
 * conversions to choose targets, formats and units.
 */
using Archimedes.Materials;
using Archimedes.Rendering;
using Archimedes.Textures;
using System.ComponentModel;
using OpenTK.Graphics.OpenGL;

namespace Archimedes.OpenTK
{
    static class TKExtensions
    {

        /// <summary>
        /// Only Texture2D is mapped, and the sample count picks the GL target: 0 or 1 gives
        /// Texture2D, 4 gives Texture2DMultisample. Any other engine target throws.
        /// </summary>
        public static global::OpenTK.Graphics.OpenGL.TextureTarget Convert(this Textures.TextureTarget textureTarget, int numSamples)
        {
            switch (textureTarget)
            {
                case Textures.TextureTarget.Texture2D:
                    return (numSamples <= 1) ? global::OpenTK.Graphics.OpenGL.TextureTarget.Texture2D : global::OpenTK.Graphics.OpenGL.TextureTarget.Texture2DMultisample;
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Internal storage format for TexImage2D. RgbaFloat maps to 32-bit float channels and
        /// RgbaHalfFloat to 16-bit ones. Bgra has no case here and throws.
        /// </summary>
        public static PixelInternalFormat ConvertToInternal(this TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Rgba:
                    return PixelInternalFormat.Rgba;
                case TextureFormat.Depth:
                    return PixelInternalFormat.DepthComponent;
                case TextureFormat.RgbaFloat:
                    return PixelInternalFormat.Rgba32f;
                case TextureFormat.RgbaHalfFloat:
                    return PixelInternalFormat.Rgba16f;
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Layout of the client pixel data. RgbaFloat and RgbaHalfFloat throw here, so a float
        /// texture must pair its float InternalFormat with Format Rgba.
        /// </summary>
        public static PixelFormat Convert(this TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Rgba:
                    return PixelFormat.Rgba;
                case TextureFormat.Bgra:
                    return PixelFormat.Bgra;
                case TextureFormat.Depth:
                    return PixelFormat.DepthComponent;
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Pixel data type for texture uploads. Only UByte and Float map; the other integer and
        /// double types throw.
        /// </summary>
        public static PixelType Convert(this IntristicType type)
        {
            switch (type)
            {
                case IntristicType.UByte:
                    return PixelType.UnsignedByte;
                case IntristicType.Float:
                    return PixelType.Float;
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Covers all eight element types for vertex attribute pointers, unlike the pixel-type
        /// conversion above.
        /// </summary>
        public static VertexAttribPointerType ConvertToVertexAttrib(this IntristicType type)
        {
            switch (type)
            {
                case IntristicType.UByte:
                    return VertexAttribPointerType.UnsignedByte;
                case IntristicType.Byte:
                    return VertexAttribPointerType.Byte;
                case IntristicType.UShort:
                    return VertexAttribPointerType.UnsignedShort;
                case IntristicType.Short:
                    return VertexAttribPointerType.Short;
                case IntristicType.UInt:
                    return VertexAttribPointerType.UnsignedInt;
                case IntristicType.Int:
                    return VertexAttribPointerType.Int;
                case IntristicType.Float:
                    return VertexAttribPointerType.Float;
                case IntristicType.Double:
                    return VertexAttribPointerType.Double;
                default:
                    throw new InvalidEnumArgumentException();

            }
        }

        public static global::OpenTK.Graphics.OpenGL.ShaderType Convert(this Materials.ShaderType shaderType)
        {
            switch (shaderType)
            {
                case Materials.ShaderType.VertexShader:
                    return global::OpenTK.Graphics.OpenGL.ShaderType.VertexShader;
                case Materials.ShaderType.FragmentShader:
                    return global::OpenTK.Graphics.OpenGL.ShaderType.FragmentShader;
                case Materials.ShaderType.GeometryShader:
                    return global::OpenTK.Graphics.OpenGL.ShaderType.GeometryShader;
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// GL texture unit enums are consecutive from GL_TEXTURE0, so unit 3 becomes Texture0 + 3,
        /// which is Texture3.
        /// </summary>
        public static global::OpenTK.Graphics.OpenGL.TextureUnit Convert(this Textures.TextureUnit textureUnit)
        {
            return global::OpenTK.Graphics.OpenGL.TextureUnit.Texture0 + (int)textureUnit;
        }

        public static global::OpenTK.Graphics.OpenGL.FramebufferAttachment Convert(this Rendering.FramebufferAttachment framebufferAttachment)
        {
            // ColorAttachment0 is the enum's first member, with value 0, so the member's value is
            // the offset from GL's consecutive color attachments. For example, ColorAttachment5
            // (5) becomes GL ColorAttachment0 + 5.
            if (framebufferAttachment >= Rendering.FramebufferAttachment.ColorAttachment0 && framebufferAttachment <= Rendering.FramebufferAttachment.ColorAttachment15)
            {
                return global::OpenTK.Graphics.OpenGL.FramebufferAttachment.ColorAttachment0 + (int)framebufferAttachment;
            }

            switch (framebufferAttachment)
            {
                case Rendering.FramebufferAttachment.DepthAttachment:
                    return global::OpenTK.Graphics.OpenGL.FramebufferAttachment.DepthAttachment;
                case Rendering.FramebufferAttachment.StencilAttachment:
                    return global::OpenTK.Graphics.OpenGL.FramebufferAttachment.StencilAttachment;
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// FuncSub maps to FuncSubtract and FuncReverseSub to FuncReverseSubtract.
        /// </summary>
        public static BlendEquationMode Convert(this BlendEquation blendEquation)
        {
            switch (blendEquation)
            {
                case BlendEquation.FuncAdd:
                    return BlendEquationMode.FuncAdd;
                case BlendEquation.FuncReverseSub:
                    return BlendEquationMode.FuncReverseSubtract;
                case BlendEquation.FuncSub:
                    return BlendEquationMode.FuncSubtract;
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Source factors: Zero, SrcColor, OneMinusSrcColor and OneMinusDstColor have no case here
        /// and throw InvalidOperationException.
        /// </summary>
        public static BlendingFactorSrc ConvertSource(this BlendingFactors blendingFactors)
        {
            switch (blendingFactors)
            {
                case BlendingFactors.DstAlpha:
                    return BlendingFactorSrc.DstAlpha;
                case BlendingFactors.DstColor:
                    return BlendingFactorSrc.DstColor;
                case BlendingFactors.SrcAlpha:
                    return BlendingFactorSrc.SrcAlpha;
                case BlendingFactors.One:
                    return BlendingFactorSrc.One;
                case BlendingFactors.OneMinusDstAlpha:
                    return BlendingFactorSrc.OneMinusDstAlpha;
                case BlendingFactors.OneMinusSrcAlpha:
                    return BlendingFactorSrc.OneMinusSrcAlpha;
                default:
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Destination factors: the mapped set differs from the source one. Zero is accepted here,
        /// while SrcAlpha, SrcColor, OneMinusSrcColor and OneMinusDstColor throw.
        /// </summary>
        public static BlendingFactorDest ConvertDest(this BlendingFactors blendingFactors)
        {
            switch (blendingFactors)
            {
                case BlendingFactors.DstAlpha:
                    return BlendingFactorDest.DstAlpha;
                case BlendingFactors.DstColor:
                    return BlendingFactorDest.DstColor;
                case BlendingFactors.One:
                    return BlendingFactorDest.One;
                case BlendingFactors.OneMinusDstAlpha:
                    return BlendingFactorDest.OneMinusDstAlpha;
                case BlendingFactors.OneMinusSrcAlpha:
                    return BlendingFactorDest.OneMinusSrcAlpha;
                case BlendingFactors.Zero:
                    return BlendingFactorDest.Zero;
                default:
                    throw new System.InvalidOperationException();
            }
        }
    }
}
