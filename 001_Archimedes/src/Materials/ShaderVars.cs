/*
 * Records uniform assignments so they can be replayed onto a shader program later. Each setter
 * stores a delegate under the uniform's name, and the delegate repeats the same setter call on
 * whatever target CloneTo is given. Because CommonShaderVars implements the same interface, code
 * can write to it as if it were a program. A later set under the same name replaces the earlier
 * one, so only the last value per name is replayed.
 */
using System;
using System.Collections.Generic;
using Archimedes.Math;
using OpenTK;
using OpenTK.Graphics;
using Vector4 = OpenTK.Vector4;

namespace Archimedes.Materials
{
    /// <summary>
    /// Wraps one deferred setter call; its delegate already holds the name and the value.
    /// </summary>
    internal class ShaderVar
    {
        public ShaderVar(Action<IShaderVarsProperties> action)
        {
            Action = action;
        }

        public Action<IShaderVarsProperties> Action { get; private set; }
    }

    public class CommonShaderVars : IShaderVarsProperties
    {
        /// <summary>
        /// Keyed by uniform name, so each name has one pending value, whatever type it was last set
        /// with.
        /// </summary>
        private readonly Dictionary<string, ShaderVar> _shaderVars = new Dictionary<string, ShaderVar>();

        public void CloneTo(IShaderVarsProperties varsProperties)
        {
            // Nothing is removed after replay, so every call sends the same values again until
            // they are overwritten.
            foreach (var kv in _shaderVars)
            {
                var shaderVar = kv.Value;
                shaderVar.Action(varsProperties);
            }
        }

        public void SetShaderVar1(string name, float a)
        {
            // Values passed by value are captured directly by the lambda.
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar1(name, a));
        }

        public void SetShaderVar2(string name, ref Vector2 a)
        {
            // A ref parameter cannot be captured by a lambda, so it is copied into a local first;
            // later changes to the caller's vector do not affect the stored value.
            var copyA = a;
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar2(name, ref copyA));
        }

        public void SetShaderVar3(string name, ref Vector3 a)
        {
            var copyA = a;
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar3(name, ref copyA));
        }

        public void SetShaderVar4(string name, ref Vector4 a)
        {
            var copyA = a;
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar4(name, ref copyA));
        }

        public void SetShaderVar4(string name, ref Color4 a)
        {
            var copyA = a;
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar4(name, ref copyA));
        }

        public void SetShaderVar1(string name, int a)
        {
            // Shares its keys with the float overload: an int set under a name replaces a float
            // stored under that name.
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar1(name, a));
        }

        public void SetShaderVar2(string name, int a, int b)
        {
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar2(name, a, b));
        }

        public void SetShaderVar2(string name, ref Size2 a)
        {
            var copyA = a;
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar2(name, ref copyA));
        }

        public void SetShaderVar3(string name, int a, int b, int c)
        {
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar3(name, a, b, c));
        }

        public void SetShaderVar4(string name, int a, int b, int c, int d)
        {
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar4(name, a, b, c, d));
        }

        public void SetShaderVar1(string name, uint a)
        {
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar1(name, a));
        }

        public void SetShaderVar2(string name, uint a, uint b)
        {
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar2(name, a, b));
        }

        public void SetShaderVar3(string name, uint a, uint b, uint c)
        {
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar3(name, a, b, c));
        }

        public void SetShaderVar4(string name, uint a, uint b, uint c, uint d)
        {
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVar4(name, a, b, c, d));
        }

        public void SetShaderVarMatrix3(string name, ref Matrix3 mat)
        {
            var copyA = mat;
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVarMatrix3(name, ref copyA));
        }

        public void SetShaderVarMatrix4(string name, ref Matrix4 mat)
        {
            var copyA = mat;
            _shaderVars[name] = new ShaderVar(varsProperties => varsProperties.SetShaderVarMatrix4(name, ref copyA));
        }
    }
}
