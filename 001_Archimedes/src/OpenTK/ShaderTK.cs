/*
 * Builds an OpenGL shader object from source text or a stream and compiles it. Load must come
 * before Compile, and loading again replaces the shader object. A compile failure logs the
 * driver's info log and throws ShaderErrorException.
 */
using Archimedes.Materials;
using OpenTK.Graphics.OpenGL;
using System.IO;
using ShaderType = Archimedes.Materials.ShaderType;

namespace Archimedes.OpenTK
{
    internal class ShaderTK : IShader
    {
        private int _shaderName = -1;
        private ShaderType _shaderType;

        public void LoadAndCompile(ShaderType type, Stream stream)
        {
            Load(type, stream);
            Compile();
        }

        public void LoadAndCompile(ShaderType type, string shaderSrc)
        {
            Load(type, shaderSrc);
            Compile();
        }

        public void Load(ShaderType type, Stream stream)
        {
            // The reader is not disposed, so the caller's stream stays open.
            var reader = new StreamReader(stream);
            Load(type, reader.ReadToEnd());
            // Rewinding lets the caller read the stream again; a stream that cannot seek throws
            // NotSupportedException here, after the source has already been loaded.
            stream.Seek(0, SeekOrigin.Begin);
        }

        public void Load(ShaderType type, string shaderSrc)
        {
            _shaderType = type;
            // Each load creates a new shader object and deletes the earlier one.
            if (_shaderName >= 0) GL.DeleteShader(_shaderName);
            _shaderName = GL.CreateShader(type.Convert());
            GL.ShaderSource(_shaderName, shaderSrc);
        }

        public void Compile()
        {
            // -1 means Load has not run or the shader has been disposed.
            if (_shaderName < 0)
            {
                throw new System.InvalidOperationException("Invalid shader name, are you sure you loaded the shader first?");
            }

            GL.CompileShader(_shaderName);

            int status_code;
            GL.GetShader(_shaderName, ShaderParameter.CompileStatus, out status_code);
            if (status_code == (int)All.False)
            {
                // Compile error!
                Logger.WriteLine(GL.GetShaderInfoLog(_shaderName));
                throw new ShaderErrorException("Error when compiling shader.");
            }
        }

        public void Dispose()
        {
            // Resetting to -1 makes a second Dispose do nothing and makes Compile throw until Load
            // runs again.
            if (this._shaderName >= 0) GL.DeleteShader(this._shaderName);
            this._shaderName = -1;
        }

        public int Name { get { return this._shaderName; } }
    }
}
