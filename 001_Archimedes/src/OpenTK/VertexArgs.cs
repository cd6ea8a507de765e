/*
 * Raw byte buffers tagged with element type; vertex data adds components per vertex.
 */
namespace Archimedes.OpenTK
{
    struct VertexArgs
    {
        public byte[] Data;
        public IntristicType Type;
        public int NumComponents;
    }

    struct IndexArgs
    {
        public byte[] Data;
        public IntristicType Type;
    }
}
