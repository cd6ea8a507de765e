/*
 * Wraps a vertex batch taken from the graphics factory, so GraphicEngine.Create must have run
 * before a Mesh is built. Callers set attributes and indices, then call Upload and Render, which
 * pass straight through to the batch; Dispose releases it.
 */
using System;

namespace Archimedes.Mesh
{
    public class Mesh : IDisposable
    {
        private readonly IVertexBatch _vertexBatch;

        public int MaterialIdx { get; set; }
        public string Name { get; private set; }

        public Mesh(string name, int materialIdx)
        {
            MaterialIdx = materialIdx;
            Name = name;

            _vertexBatch = GraphicEngine.GraphicFactory.CreateVertexBatch();
        }

        public void SetVertexData<T>(AttributeLocation attributeLocation, T[] data)
        {
            // Every attribute is declared with 3 components, whatever T is; only the component
            // type is looked up from T.
            _vertexBatch.AddAttribute((int)attributeLocation, 3, IntristicTypeHelper.FindIntristicType(typeof(T)), data);
        }

        public void SetIndices<T>(T[] indices)
        {
            if (typeof(T) != typeof(uint) && typeof(T) != typeof(int))
                throw new InvalidOperationException("Trying to set indices of Invalid type.");

            // int arrays pass the check too, but they are declared to the batch as UInt, just like
            // uint arrays.
            _vertexBatch.SetIndices(IntristicType.UInt, indices);
        }

        public void Upload()
        {
            _vertexBatch.Upload();
        }

        public void Render()
        {
            _vertexBatch.Render();
        }

        public void Dispose()
        {
            _vertexBatch.Dispose();
        }
    }
}
