/*
 * A material as its shader program, the textures it binds, and its MaterialInfo.
 */
using System.Collections.Generic;
using Archimedes.Scenes;

namespace Archimedes.Materials
{
    public interface IMaterial
    {
        IShaderProgram ShaderProgram { get; }

        IEnumerable<TextureMaterial> Textures { get; }

        MaterialInfo MaterialInfo { get; }
    }
}
