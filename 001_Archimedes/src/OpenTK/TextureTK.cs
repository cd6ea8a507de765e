/*
 * Owns one GL texture name together with the TextureArguments it was created from. Create
 * generates the name, binds it, allocates storage (plain or multisample), sets wrap and filter
 * state on plain textures, then unbinds. Resize, Bind and Unbind all recompute the GL target from
 * the stored sample count. Dispose deletes the name and leaves -1 as the marker for "no texture".
 */
using System;
using Archimedes.Math;
using Archimedes.Textures;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Archimedes.OpenTK
{
    class TextureTK : ITexture
    {
        /// <summary>
        /// Stores the caller's TextureArguments object itself, not a copy, so Resize writing Size
        /// also changes that caller-held object.
        /// </summary>
        private TextureArguments _texArguments;
        /// <summary>
        /// Negative means no live GL texture: Bind throws and Dispose skips deletion.
        /// </summary>
        private int _textureName = -1;
        public TextureTK(int textureHandle, TextureArguments textureArguments)
        {
            _texArguments = textureArguments;
            _textureName = textureHandle;
        }

        public Textures.TextureTarget TextureTarget { get { return _texArguments.TextureTarget; } }

        public Size2 Size { get { return _texArguments.Size; } }

        public static TextureTK Create(TextureArguments texArguments)
        {
            global::OpenTK.Graphics.OpenGL.TextureTarget target = texArguments.TextureTarget.Convert(texArguments.Samples);
            int id = GL.GenTexture();

            PixelInternalFormat internalFormat = texArguments.InternalFormat.ConvertToInternal();
            GL.BindTexture(target, id);

            // Sets byte alignment for row packing and unpacking so rows are read without padding.
            // This is global GL state and stays set after Create returns.
            GL.PixelStore(PixelStoreParameter.PackAlignment, 1);
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);

            // A zero Data pointer still allocates storage, but leaves it without defined content.
            if (texArguments.Samples == 1)
            {
                GL.TexImage2D(target, texArguments.Level, internalFormat,
                    texArguments.Size.Width, texArguments.Size.Height, 0, texArguments.Format.Convert(),
                    texArguments.DataType.Convert(), texArguments.Data);
            }
            else
            {
                // Multisample storage takes no pixel data; the false argument selects non-fixed
                // sample locations.
                GL.TexImage2DMultisample((TextureTargetMultisample)target, texArguments.Samples, internalFormat,
                    texArguments.Size.Width, texArguments.Size.Height, false);
            }

            // ClampToEdge stays in place if ClampMode matches none of the three cases.
            int clampMode = (int)TextureWrapMode.ClampToEdge;
            switch (texArguments.ClampMode)
            {
                case ClampMode.ClampToEdge:
                    clampMode = (int)TextureWrapMode.ClampToEdge;
                    break;
                case ClampMode.Repeat:
                    clampMode = (int)TextureWrapMode.Repeat;
                    break;
                case ClampMode.MirrorRepeat:
                    clampMode = (int)TextureWrapMode.MirroredRepeat;
                    break;

            }

            // Wrap and filter parameters are applied only to single-sample textures.
            if (texArguments.Samples == 1)
            {
                GL.TexParameter(target, TextureParameterName.TextureWrapS, clampMode);
                GL.TexParameter(target, TextureParameterName.TextureWrapT, clampMode);

                // Must run while the new texture is still bound, because GenerateMipmap acts on
                // the texture currently bound to Texture2D.
                SetTexParameters(texArguments.TextureTarget, texArguments.GenerateMipmaps);
            }
            // Unbinding keeps later GL texture calls from changing this texture by accident.
            GL.BindTexture(target, 0);
            return new TextureTK(id, texArguments);
        }

        private static void SetTexParameters(Textures.TextureTarget target, bool generateMipmaps)
        {
            global::OpenTK.Graphics.OpenGL.TextureTarget convert = target.Convert(1);
            if (generateMipmaps)
            {
                // With mipmaps, minification blends between mip levels, and the chain is built
                // from level 0 uploaded just before.
                GL.TexParameter(convert, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
                GL.TexParameter(convert, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            }
            else
            {
                GL.TexParameter(convert, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                GL.TexParameter(convert, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            }
        }

        /// <summary>
        /// Changes the size of this texture. The storage of the current texture
        /// is reallocated with the new requested size.
        /// </summary>
        /// <param name="newSize">New Size for this texture</param>
        public void Resize(Size2 newSize)
        {
            // An unchanged size skips reallocation entirely, keeping the existing content.
            if (newSize == _texArguments.Size)
            {
                return;
            }
            global::OpenTK.Graphics.OpenGL.TextureTarget texTarget = TextureTarget.Convert(_texArguments.Samples);
            GL.BindTexture(texTarget, Name);

            // Always reallocates level 0 and re-uploads the original Data pointer; a null Data
            // leaves the new storage undefined. Mipmaps are rebuilt from it, so every level
            // follows the new size. Multisample storage takes no data, as in Create.
            if (_texArguments.Samples == 1)
            {
                GL.TexImage2D(texTarget, 0, _texArguments.InternalFormat.ConvertToInternal(),
                    newSize.Width, newSize.Height, 0, _texArguments.Format.Convert(),
                    _texArguments.DataType.Convert(), _texArguments.Data);
                if (_texArguments.GenerateMipmaps)
                    GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            }
            else
            {
                GL.TexImage2DMultisample((TextureTargetMultisample)texTarget, _texArguments.Samples,
                    _texArguments.InternalFormat.ConvertToInternal(), newSize.Width, newSize.Height, false);
            }

            // The stored size is updated only after reallocation, so Size reports the new
            // dimensions from now on.
            _texArguments.Size = newSize;
            GL.BindTexture(TextureTarget.Convert(_texArguments.Samples), 0);
        }

        public void Bind(Textures.TextureUnit textureUnit)
        {
            // Also reached after Dispose, because Dispose resets the name to -1.
            if (_textureName < 0)
            {
                throw new InvalidOperationException(
                    "Invalid texture name, are you sure you loaded the texture first?");
            }
            // Leaves the given unit active after return; later unit-less texture calls act on it.
            GL.ActiveTexture(textureUnit.Convert());
            GL.BindTexture(TextureTarget.Convert(_texArguments.Samples), _textureName);
        }

        public void Unbind(Textures.TextureUnit textureUnit)
        {
            GL.ActiveTexture(textureUnit.Convert());
            GL.BindTexture(TextureTarget.Convert(_texArguments.Samples), 0);
        }

        /// <summary>
        /// Safe to call twice: the second call finds -1 and only reassigns it.
        /// </summary>
        public void Dispose()
        {
            if (_textureName >= 0)
            {
                GL.DeleteTexture(_textureName);
            }
            _textureName = -1;
        }

        public int Name { get { return _textureName; } }
    }
}
