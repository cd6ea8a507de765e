/*
 * Wraps an OpenGL program object: shaders are attached and linked, and uniforms are then set by
 * name. Uniform values go through ProgramUniform calls that address the program directly, so they
 * take effect whether or not the program is in use. Each uniform location is looked up once per
 * name and cached until the next link. A program name of -1 marks a disposed program, which Use
 * refuses and Dispose ignores.
 */
using Archimedes.Math;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using Archimedes.Materials;

namespace Archimedes.OpenTK
{
    internal class ShaderProgramTK : IShaderProgram
    {
        /// <summary>
        /// -1 means there is no program object; Dispose sets it back, so a second Dispose deletes
        /// nothing.
        /// </summary>
        private int _programName = -1;
        // OpenGL Performance wasters!
        private readonly Dictionary<string, int> _uniformLocations = new Dictionary<string, int>();

        public ShaderProgramTK()
        {
            _programName = GL.CreateProgram();
        }

        public void Attach(IShader shader)
        {
            ShaderTK shaderTk = shader as ShaderTK;
            // Only shaders from the OpenTK backend can be attached, because their GL shader name
            // is needed.
            if (shaderTk == null) throw new ArgumentException("Shader was not of OpenTK type.");
            GL.AttachShader(_programName, shaderTk.Name);
        }

        public void Detach(IShader shader)
        {
            ShaderTK shaderTk = shader as ShaderTK;
            if (shaderTk == null) throw new ArgumentException("Shader was not of OpenTK type.");
            GL.DetachShader(_programName, shaderTk.Name);
        }

        public void Link()
        {
            // Locations can change when a program is relinked, so cached ones are dropped first.
            _uniformLocations.Clear();

            GL.LinkProgram(_programName);

            int status_code;
            GL.GetProgram(_programName, GetProgramParameterName.LinkStatus, out status_code);
            // On failure the driver's info log is written out before throwing, so the cause is
            // visible even though the exception message is generic.
            if (status_code == (int)All.False)
            {
                // Link error!
                Logger.WriteLine(GL.GetProgramInfoLog(_programName));
                throw new ShaderErrorException("Error when linking program.");
            }
        }

        public void LinkWith(params IShader[] shaders)
        {
            // Attaches every given shader before a single link; a non-OpenTK shader throws before
            // linking starts.
            foreach (IShader shader in shaders) Attach(shader);
            Link();
        }

        private int GetUniformLocation(string name)
        {
            int value;
            // OpenGL returns -1 for unknown or unused uniform names, and that value is cached too;
            // OpenGL ignores writes to location -1, so setting such a variable does nothing.
            if (!_uniformLocations.TryGetValue(name, out value))
            {
                value = GL.GetUniformLocation(_programName, name);
                _uniformLocations.Add(name, value);
            }
            return value;
        }

        public void SetShaderVar1(string name, float a)
        {
            GL.ProgramUniform1(_programName, GetUniformLocation(name), a);
        }

        public void SetShaderVar2(string name, ref Vector2 a)
        {
            GL.ProgramUniform2(_programName, GetUniformLocation(name), a.X, a.Y);
        }

        public void SetShaderVar3(string name, ref Vector3 a)
        {
            GL.ProgramUniform3(_programName, GetUniformLocation(name), a.X, a.Y, a.Z);
        }

        public void SetShaderVar4(string name, ref Vector4 a)
        {
            GL.ProgramUniform4(_programName, GetUniformLocation(name), a.X, a.Y, a.Z, a.W);
        }

        public void SetShaderVar4(string name, ref Color4 a)
        {
            GL.ProgramUniform4(_programName, GetUniformLocation(name), a.R, a.G, a.B, a.A);
        }

        public void SetShaderVar1(string name, int a)
        {
            GL.ProgramUniform1(_programName, GetUniformLocation(name), a);
        }

        public void SetShaderVar2(string name, int a, int b)
        {
            GL.ProgramUniform2(_programName, GetUniformLocation(name), a, b);
        }

        public void SetShaderVar2(string name, ref Size2 a)
        {
            GL.ProgramUniform2(_programName, GetUniformLocation(name), a.Width, a.Height);
        }

        public void SetShaderVar3(string name, int a, int b, int c)
        {
            GL.ProgramUniform3(_programName, GetUniformLocation(name), a, b, c);
        }

        public void SetShaderVar4(string name, int a, int b, int c, int d)
        {
            GL.ProgramUniform4(_programName, GetUniformLocation(name), a, b, c, d);
        }

        public void SetShaderVar1(string name, uint a)
        {
            GL.ProgramUniform1((uint)_programName, GetUniformLocation(name), a);
        }

        public void SetShaderVar2(string name, uint a, uint b)
        {
            GL.ProgramUniform2((uint)_programName, GetUniformLocation(name), a, b);
        }

        public void SetShaderVar3(string name, uint a, uint b, uint c)
        {
            GL.ProgramUniform3((uint)_programName, GetUniformLocation(name), a, b, c);
        }

        public void SetShaderVar4(string name, uint a, uint b, uint c, uint d)
        {
            GL.ProgramUniform4((uint)_programName, GetUniformLocation(name), a, b, c, d);
        }

        public unsafe void SetShaderVarMatrix3(string name, ref Matrix3 mat)
        {
            // Pinning the first element passes the matrix's 9 contiguous floats without copying;
            // count 1 uploads one matrix, and false requests no transpose.
            fixed (float* pMat = &mat.Row0.X)
            {
                GL.ProgramUniformMatrix3(_programName, GetUniformLocation(name), 1, false, pMat);
            }
        }

        public unsafe void SetShaderVarMatrix4(string name, ref Matrix4 mat)
        {
            // Same pinning as for Matrix3, here covering 16 floats.
            fixed (float* pMat = &mat.Row0.X)
            {
                // No need to transpose, OpenGL already use column major
                GL.ProgramUniformMatrix4(_programName, GetUniformLocation(name), 1, false, pMat);
            }
        }

        public void Use()
        {
            // Fails after Dispose, when the name has been reset to -1.
            if (this._programName < 0)
            {
                throw new InvalidOperationException("Are you sure you have created a program?");
            }
            GL.UseProgram(_programName);
        }

        public void Disuse()
        {
            // Binding 0 leaves no program in use.
            GL.UseProgram(0);
        }

        public void Dispose()
        {
            if (this._programName >= 0) GL.DeleteProgram(this._programName);
            this._programName = -1;
        }

        public int Name { get { return this._programName; } }
    }
}
