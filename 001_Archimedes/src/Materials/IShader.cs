using System;
using System.IO;

namespace Archimedes.Materials
{
    /// <summary>
    /// Stages a shader can be loaded as; each maps one-to-one to a GL shader type.
    /// </summary>
    public enum ShaderType
    {
        VertexShader,
        FragmentShader,
        GeometryShader
    }

    /// <summary>
    /// A single shader stage; it must be loaded before Compile is called.
    /// </summary>
    public interface IShader : IGraphicContextObject
    {
        /// <summary>
        /// Load shader sourcefrom the passed stream
        /// </summary>
        void Load(ShaderType type, Stream stream);
        
        /// <summary>
        /// Compile loaded shader
        /// </summary>
        void Compile();

        /// <summary>
        /// Load and compile the shader found in the stream
        /// </summary>
        void LoadAndCompile(ShaderType type, Stream stream);

        /// <summary>
        /// Load and compile the shader passed as a sting
        /// EX: " #version 420 \n void main(){ // Do somthing here... };"
        /// </summary>
        void LoadAndCompile(ShaderType type, String shaderSrc);
        
    }
}
