/*
 * Sixteen color attachments followed by depth and stencil. The color members must stay first and
 * consecutive from 0, because TKExtensions converts them by adding their value to GL's
 * ColorAttachment0.
 */
namespace Archimedes.Rendering
{
    public enum FramebufferAttachment
    {
        ColorAttachment0,
        ColorAttachment1,
        ColorAttachment2,
        ColorAttachment3,
        ColorAttachment4,
        ColorAttachment5,
        ColorAttachment6,
        ColorAttachment7,
        ColorAttachment8,
        ColorAttachment9,
        ColorAttachment10,
        ColorAttachment11,
        ColorAttachment12,
        ColorAttachment13,
        ColorAttachment14,
        ColorAttachment15,
        DepthAttachment,
        StencilAttachment
    }
}
