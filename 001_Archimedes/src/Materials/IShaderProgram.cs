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
    /// Setters for shader uniforms by name.
    /// </summary>
    public interface IShaderVarsProperties
    {
        /// <summary>
        /// Sets a float within the shader
        /// </summary>
        void SetShaderVar1(string name, float a);

        /// <summary>
        /// Sets a vector2 within the shader
        /// </summary>
        void SetShaderVar2(string name, ref Vector2 a);

        /// <summary>
        /// Sets a Vector3 within the shader
        /// </summary>
        void SetShaderVar3(string name, ref Vector3 a);

        /// <summary>
        /// Sets a Vector4 within the shader
        /// </summary>
        void SetShaderVar4(string name, ref Vector4 a);


        /// <summary>
        /// Sets a Color4 within the shader
        /// </summary>
        void SetShaderVar4(string name, ref Color4 a);

        /// <summary>
        /// Sets an int within the shader
        /// </summary>
        void SetShaderVar1(string name, int a);

        /// <summary>
        /// Sets a 2 components Vector within the shader
        /// </summary>
        void SetShaderVar2(string name, int a, int b);

        /// <summary>
        /// Sets a Size2 within the shader
        /// </summary>
        void SetShaderVar2(string name, ref Size2 a);

        /// <summary>
        /// Sets a 3 components Vector within the shader
        /// </summary>
        void SetShaderVar3(string name, int a, int b, int c);

        /// <summary>
        /// Sets a 4 components Vector within the shader
        /// </summary>
        void SetShaderVar4(string name, int a, int b, int c, int d);

        /// <summary>
        /// Sets an unsigned int within the shader
        /// </summary>
        void SetShaderVar1(string name, uint a);

        /// <summary>
        /// Sets a 2 components Vector within the shader
        /// </summary>
        void SetShaderVar2(string name, uint a, uint b);

        /// <summary>
        /// Sets a 3 components Vector within the shader
        /// </summary>
        void SetShaderVar3(string name, uint a, uint b, uint c);

        /// <summary>
        /// Sets a 4 components Vector within the shader
        /// </summary>
        void SetShaderVar4(string name, uint a, uint b, uint c, uint d);

        /// <summary>
        /// Sets a 3 dimensions matrix within the shader
        /// </summary>
        void SetShaderVarMatrix3(string name, ref Matrix3 mat);

        /// <summary>
        /// Sets a 4 dimensions matrix within the shader
        /// </summary>
        void SetShaderVarMatrix4(string name, ref Matrix4 mat);
    }
}
