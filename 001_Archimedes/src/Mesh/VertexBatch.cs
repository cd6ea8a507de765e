/*
 * Creates vertex batches through whichever graphics factory GraphicEngine currently holds.
 */
namespace Archimedes.Mesh
{
    public static class VertexBatch
    {
        public static IVertexBatch Create()
        {
            return GraphicEngine.GraphicFactory.CreateVertexBatch();
        }
    }
}
