/*
 * Holds the process-wide graphics factory and resource manager that other types reach through
 * these static fields. Create must run before anything that uses them, and it picks the factory
 * from the mode.
 */
using System.ComponentModel;
using Archimedes.OpenTK;
using Archimedes.Resources;

namespace Archimedes
{
    public static class GraphicEngine
    {
        internal static IGraphicFactory GraphicFactory;
        internal static ResourceManager ResourceManager;

        public static void Create(GraphicEngineMode mode)
        {
            switch(mode)
            {
                case GraphicEngineMode.OpenTK:
                    GraphicFactory = new GraphicFactoryTK();
                    break;

                default:
                    // Only OpenTK is handled; any other value throws before the resource manager
                    // is created.
                    throw new InvalidEnumArgumentException("mode", (int)mode, typeof(GraphicEngineMode));
            }

            ResourceManager = new ResourceManager();
        }
    }
}
