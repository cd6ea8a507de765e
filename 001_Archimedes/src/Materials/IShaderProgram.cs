using Archimedes.Math;
using OpenTK;
using OpenTK.Graphics;

namespace Archimedes.Materials
{
    /// <summary>
    /// A shader Program associates multiple shaders to form a final product
    /// </summary>
    public interface IShaderProgram : IGraphicContextObject, IShaderVarsProperties
    {
        /// <summary>
        /// Attach the given shader to this program
        /// </summary>
        /// <param name="shader">Shader</param>
        void Attach(IShader shader);
        /// <summary>
        /// Detach the given shader from this program
        /// </summary>
        /// <param name="shader"></param>
        void Detach(IShader shader);

        /// <summary>
        /// Link the shaders that have been attached previously
        /// </summary>
        void Link();
        /// <summary>
        /// Link the given shaders
        /// </summary>
        void LinkWith(params IShader[] shaders);

        /// <summary>
        /// Activate the usage of this ShaderProgram instance. this ShaderProgram will replace
        /// any ShaderProgram previously active on the same context.
        /// </summary>
        void Use();

        /// <summary>
        /// Disable the usage of this ShaderProgram instance if it was in use
        /// </summary>
        void Disuse();
    }

    /// <summary>
    /// Setters for shader uniforms by name; despite the summaries they write values, they do not
    /// return them.
    /// </summary>
    public interface IShaderVarsProperties
    {
        /// <summary>
        /// Returns a float within the shader
        /// </summary>
        void SetShaderVar1(string name, float a);

        /// <summary>
        /// Returns a vector2 within the shader
        /// </summary>
        void SetShaderVar2(string name, ref Vector2 a);

        /// <summary>
        /// Returns a Vector3 within the shader
        /// </summary>
        void SetShaderVar3(string name, ref Vector3 a);

        /// <summary>
        /// Returns a Vector4 within the shader
        /// </summary>
        void SetShaderVar4(string name, ref Vector4 a);


        /// <summary>
        /// Returns a Color4 within the shader
        /// </summary>
        void SetShaderVar4(string name, ref Color4 a);

        /// <summary>
        /// Returns an int within the shader
        /// </summary>
        void SetShaderVar1(string name, int a);

        /// <summary>
        /// Returns an 2 components Vector within the shader
        /// </summary>
        void SetShaderVar2(string name, int a, int b);

        /// <summary>
        /// Returns an Size2 withtin the shader
        /// </summary>
        void SetShaderVar2(string name, ref Size2 a);

        /// <summary>
        /// Returns a 3 components Vector withing the shader
        /// </summary>
        void SetShaderVar3(string name, int a, int b, int c);

        /// <summary>
        /// Returns a 4 components Vector within the shader
        /// </summary>
        void SetShaderVar4(string name, int a, int b, int c, int d);

        /// <summary>
        /// Returns an unsigned int within the shader
        /// </summary>
        void SetShaderVar1(string name, uint a);

        /// <summary>
        /// Returns a 2 components Vector withing the shader
        /// </summary>
        void SetShaderVar2(string name, uint a, uint b);

        /// <summary>
        /// Returns a 3 components Vector withing the shader
        /// </summary>
        void SetShaderVar3(string name, uint a, uint b, uint c);

        /// <summary>
        /// Returns a 4 components Vector within the shader
        /// </summary>
        void SetShaderVar4(string name, uint a, uint b, uint c, uint d);

        /// <summary>
        /// Returns a 3 dimentions matrix withing the shader
        /// </summary>
        void SetShaderVarMatrix3(string name, ref Matrix3 mat);

        /// <summary>
        /// Returns a 4 dimentions matrix withing the shader
        /// </summary>
        void SetShaderVarMatrix4(string name, ref Matrix4 mat);
    }
}
