namespace Archimedes.Mesh
{
    /// <summary>
    /// OpenGL reserved attributes indices
    /// </summary>
    public enum AttributeLocation
    {
        /// <summary>
        /// Vertex attribute, indice=0
        /// </summary>
        VertexPosition   = 0,
        /// <summary>
        /// Normals attribute, indice=1
        /// </summary>
        Normal           = 1,
        /// <summary>
        /// Tangents attribute, indice=2
        /// </summary>
        Tangent          = 2,
        /// <summary>
        /// Bi-Tangents attribute, indice=3
        /// </summary>
        BiTangent        = 3,
        /// <summary>
        /// Texture coordinate attribute, indice=0
        /// </summary>
        TexCoord0        = 4,
        /// <summary>
        /// Texture coordinate attribute, indice=1
        /// </summary>
        TexCoord1        = 5,
        /// <summary>
        /// Texture coordinate attribute, indice=2
        /// </summary>
        TexCoord2        = 6,
        /// <summary>
        /// Texture coordinate attribute, indice=3
        /// </summary>
        TexCoord3        = 7,
        /// <summary>
        /// Texture coordinate attribute, indice=4
        /// </summary>
        TexCoord4        = 8,
        /// <summary>
        /// Texture coordinate attribute, indice=5
        /// </summary>
        TexCoord5        = 9,
        /// <summary>
        /// Texture coordinate attribute, indice=6
        /// </summary>
        TexCoord6        = 10,
        /// <summary>
        /// Texture coordinate attribute, indice=7
        /// </summary>
        TexCoord7        = 11,
        /// <summary>
        /// Texture coordinate attribute, indice=8
        /// </summary>
        TexCoord8        = 12,
        /// <summary>
        /// Texture coordinate attribute, indice=9
        /// </summary>
        TexCoord9        = 13,
        /// <summary>
        /// Texture coordinate attribute, indice=10
        /// </summary>
        TexCoord10       = 14,
    }
}
