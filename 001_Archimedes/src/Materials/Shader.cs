/*
 * Creates shaders and shader programs through the factory chosen by GraphicEngine.Create, which
 * must have run first. It also defines an exception type that carries a message.
 */
using System;

namespace Archimedes.Materials
{
    public class ShaderErrorException : Exception
    {
        public ShaderErrorException(string message) : base(message)
        {
        }
    }

    public static class ShaderProgram
    {
        public static IShader CreateShader()
        {
            return GraphicEngine.GraphicFactory.CreateShader();
        }

        /// <summary>
        /// Compiles the source right away; the overload without arguments returns a shader the
        /// caller must load and compile itself.
        /// </summary>
        public static IShader CreateShader(ShaderType shaderType, string shaderSrc)
        {
            var shader = GraphicEngine.GraphicFactory.CreateShader();
            shader.LoadAndCompile(shaderType, shaderSrc);
            return shader;
        }

        public static IShaderProgram CreateProgram()
        {
            return GraphicEngine.GraphicFactory.CreateProgram();
        }
    }
}
