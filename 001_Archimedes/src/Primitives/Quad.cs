/*
 * Draws a square from -1 to 1 in X and Y at Z 0 as two triangles with matching texture
 * coordinates. One vertex batch is shared by every Quad and is built on the first Draw.
 */
using Archimedes.Mesh;

namespace Archimedes.Primitives
{
    public class Quad : IPrimitive
    {
        private static readonly float[] QuadVertices = new float[]
        {
            -1, -1, 0,
            1, -1, 0,
            1, 1, 0,
            1, 1, 0,
            -1, 1, 0,
            -1, -1, 0,
        };

        /// <summary>
        /// Each texture coordinate has a third component of 0, so it fits the same 3-component
        /// layout as the positions.
        /// </summary>
        private static readonly float[] QuadTexCoords = new float[]
        {
            0, 0, 0,
            1, 0, 0,
            1, 1, 0,
            1, 1, 0,
            0, 1, 0,
            0, 0, 0,
        };

        private static IVertexBatch _vertexBatch;

        /// <summary>
        /// The static field makes the upload happen once; later calls return at once and reuse the
        /// batch.
        /// </summary>
        private static void CreateMeshIfNotCreated()
        {
            if (_vertexBatch != null)
                return;

            _vertexBatch = VertexBatch.Create();
            _vertexBatch.AddAttribute<float>((int)AttributeLocation.VertexPosition, 3, IntristicType.Float, QuadVertices);
            _vertexBatch.AddAttribute<float>((int)AttributeLocation.TexCoord0, 3, IntristicType.Float, QuadTexCoords);
            _vertexBatch.Upload();
        }

        public void Draw()
        {
            CreateMeshIfNotCreated();
            _vertexBatch.Render();
        }
    }
}
