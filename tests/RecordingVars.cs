/*
 * Stands in for a program's uniform setters so tests can read back what was sent. Each setter
 * overwrites the entry under its name, so only the last value remains. The boxed type follows the
 * overload: one int is stored as an int and one float as a float, so a count sent as an int
 * compares equal to 1. Several ints or uints are stored as a new array of that type.
 */
using System.Collections.Generic;
using Archimedes.Materials;
using Archimedes.Math;
using OpenTK;
using OpenTK.Graphics;

namespace Underworld.Tests
{
    /// <summary>
    /// Keeps the last value set under each name, so what reaches a program can be read back.
    /// </summary>
    public class RecordingVars : Dictionary<string, object>, IShaderVarsProperties
    {
        public void SetShaderVar1(string name, float a) { this[name] = a; }
        public void SetShaderVar2(string name, ref Vector2 a) { this[name] = a; }
        public void SetShaderVar3(string name, ref Vector3 a) { this[name] = a; }
        public void SetShaderVar4(string name, ref Vector4 a) { this[name] = a; }
        public void SetShaderVar4(string name, ref Color4 a) { this[name] = a; }
        public void SetShaderVar1(string name, int a) { this[name] = a; }
        /// <summary>
        /// Two or more scalars are stored as a new int[] or uint[], so readers cast to the array
        /// type.
        /// </summary>
        public void SetShaderVar2(string name, int a, int b) { this[name] = new[] { a, b }; }
        public void SetShaderVar2(string name, ref Size2 a) { this[name] = a; }
        public void SetShaderVar3(string name, int a, int b, int c) { this[name] = new[] { a, b, c }; }
        public void SetShaderVar4(string name, int a, int b, int c, int d) { this[name] = new[] { a, b, c, d }; }
        public void SetShaderVar1(string name, uint a) { this[name] = a; }
        public void SetShaderVar2(string name, uint a, uint b) { this[name] = new[] { a, b }; }
        public void SetShaderVar3(string name, uint a, uint b, uint c) { this[name] = new[] { a, b, c }; }
        public void SetShaderVar4(string name, uint a, uint b, uint c, uint d) { this[name] = new[] { a, b, c, d }; }
        public void SetShaderVarMatrix3(string name, ref Matrix3 mat) { this[name] = mat; }
        public void SetShaderVarMatrix4(string name, ref Matrix4 mat) { this[name] = mat; }
    }
}
