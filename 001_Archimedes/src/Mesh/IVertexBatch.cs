using System;

namespace Archimedes.Mesh
{
    /// <summary>
    /// Vertex attributes and indices held on the CPU, then sent to the GPU by Upload before Render.
    /// </summary>
    public interface IVertexBatch : IGraphicContextObject
    {
        /// <summary>
        /// Adds vertex attributes to the current instance.
        /// </summary>
        /// <typeparam name="T">Type of the underlying data</typeparam>
        /// <param name="location">Location of the attribute (0, 1, 2, ...)</param>
        /// <param name="numComponents">Number of components per vertex EX: Position has 3 components (X,Y,Z)</param>
        /// <param name="type">Type of the underlying data</param>
        /// <param name="data">Actual data as a primitive array</param>
        void AddAttribute<T>(int location, int numComponents, IntristicType type, T[] data);

        /// <summary>
        /// Query the VertexAttribs to get the attribute
        /// </summary>
        /// <typeparam name="T">Type of the data to be extracted</typeparam>
        /// <param name="location">The attribute location of this attribute</param>
        T[] GetAttribute<T>(int location);

        /// <summary>
        /// Sets the vertice indices
        /// </summary>
        /// <typeparam name="T">Type of the underlying data</typeparam>
        /// <param name="type">Type of the underlying data</param>
        /// <param name="data">Actual data as a primitive array</param>
        void SetIndices<T>(IntristicType type, T[] data);
        
        /// <summary>
        /// Upload the vertex data
        /// </summary>
        void Upload();
        
        /// <summary>
        /// Render the VBO
        /// </summary>
        void Render();
    }
}
