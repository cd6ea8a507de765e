/*
 * Collects vertex attribute arrays and optional indices as raw bytes in memory. Upload copies them
 * into one vertex buffer and an optional index buffer, both recorded in a vertex array object.
 * Attributes sit one after another in the buffer rather than interleaved, each at its own offset.
 * Render draws triangles from the indices when any were set, otherwise from the shared vertex
 * count. Everything must be added before Upload, and Upload must come before Render.
 */
using Archimedes.Mesh;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Archimedes.OpenTK
{
    public class VertexBatchTK : IVertexBatch
    {
        private readonly Dictionary<int, VertexArgs> _attributes = new Dictionary<int, VertexArgs>();
        private IndexArgs _indices;
        /// <summary>
        /// -1 until the first attribute fixes the vertex count that every later attribute must
        /// match.
        /// </summary>
        private int _vertexCount = -1;
        /// <summary>
        /// Total attribute bytes, used to size the vertex buffer in Upload.
        /// </summary>
        private int _size;

        private int _vaoName = -1;
        private int _vboName = -1;
        private int _iboName = -1;
        private int _indicesCount;

        #region DataContainer
        public int Name { get { return this._vaoName; } }

        private bool GotIndices
        {
            get { return _indicesCount > 0; }
        }

        public void AddAttribute<T>(int location, int numComponents, IntristicType type, T[] data)
        {
            // The byte size comes from the engine type's size rather than from T, so the two must
            // agree; BlockCopy throws for arrays of non-primitive types.
            int size = data.Length * type.Size();
            var converted = new byte[size];
            Buffer.BlockCopy(data, 0, converted, 0, converted.Length);

            // Example: 12 floats with 3 components give 4 vertices and 48 bytes.
            int count = data.Length / numComponents;
            if (_vertexCount < 0) _vertexCount = count;
            else if (count != _vertexCount)
            {
                throw new InvalidOperationException("Can't add attribute array that does not have the same vertex count has already added.");
            }

            _size += size;

            // Adding a second array at the same location throws.
            _attributes.Add(location, new VertexArgs(){ Data = converted, Type = type, NumComponents = numComponents});
        }

        public T[] GetAttribute<T>(int location)
        {
            byte[] arr = _attributes[location].Data;
            // The element count comes from the marshalled size of T; e.g. 48 bytes read back as
            // float give 12 values.
            var retValue = new T[arr.Length / Marshal.SizeOf(typeof(T))];

            Buffer.BlockCopy(arr, 0, retValue, 0, arr.Length);
            return retValue;
        }

        public void SetIndices<T>(IntristicType type, T[] data)
        {
            // A non-empty index array switches Render to indexed drawing.
            _indicesCount = data.Length;
            int size = data.Length*type.Size();
            _indices.Data = new byte[size];
            _indices.Type = type;

            Buffer.BlockCopy(data, 0, _indices.Data, 0, size);
        }
        #endregion

        public void Upload()
        {
            _vaoName = GL.GenVertexArray();
            GL.BindVertexArray(_vaoName);

            // Create vertex buffer

            _vboName = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vboName);
            // Allocates the whole buffer first without data; each attribute is then written into
            // its own region.
            GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(_size), IntPtr.Zero, BufferUsageHint.StaticDraw);

            IntPtr offset = new IntPtr(0);
            foreach (var kvp in _attributes)
            {
                byte[] data = kvp.Value.Data;
                IntristicType type = kvp.Value.Type;
                int numComponents = kvp.Value.NumComponents;

                GL.BufferSubData(BufferTarget.ArrayBuffer, offset, new IntPtr(data.Length), data);

                // Stride 0 means tightly packed values, and the offset is a byte position in the
                // bound vertex buffer; e.g. 48 bytes of positions at 0 put the next attribute at
                // 48.
                GL.VertexAttribPointer(kvp.Key, numComponents, type.ConvertToVertexAttrib(), false, 0, offset);
                GL.EnableVertexAttribArray(kvp.Key);

                offset = new IntPtr(offset.ToInt32() + data.Length);
            }

            if (GotIndices)
            {
                // Upload indices
                _iboName = GL.GenBuffer();
                // Binding the index buffer while the vertex array is bound stores it in that
                // vertex array, so Render only has to bind the vertex array.
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, _iboName);
                GL.BufferData(BufferTarget.ElementArrayBuffer, new IntPtr(_indices.Data.Length), _indices.Data, BufferUsageHint.StaticDraw);
            }
            GL.BindVertexArray(0);
        }

        public void Render()
        {
            GL.BindVertexArray(_vaoName);
            if (GotIndices)
            {
                DrawElementsType type;
                switch (_indices.Type)
                {
                    case IntristicType.UByte: type = DrawElementsType.UnsignedByte; break;
                    case IntristicType.UShort: type = DrawElementsType.UnsignedShort; break;
                    case IntristicType.UInt: type = DrawElementsType.UnsignedInt; break;
                    default:
                        throw new System.ComponentModel.InvalidEnumArgumentException(
                            "Invalid intristic type for indices. It can only be unsigned byte, unsigned short or unsigned int.");
                }
                // Offset zero reads indices from the start of the index buffer held by the vertex
                // array.
                GL.DrawElements(PrimitiveType.Triangles, _indicesCount, type, IntPtr.Zero);
            }
            else if(_vertexCount >= 0)
            {
                GL.DrawArrays(PrimitiveType.Triangles, 0, _vertexCount);
            }
            else
            {
                throw new InvalidOperationException("Tried to draw an empty vertex batch.");
            }

            GL.BindVertexArray(0);
        }

        public void Dispose()
        {
            // Names become -1 after deletion, so disposing twice deletes nothing again.
            if (_vaoName >= 0) GL.DeleteVertexArray(_vaoName);
            if (_vboName >= 0) GL.DeleteBuffer(_vboName);
			if (_iboName >= 0) GL.DeleteBuffer(_iboName);
            _vaoName = _vboName = _iboName = -1;
        }
    }
}
