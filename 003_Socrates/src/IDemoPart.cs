using Archimedes;

namespace Socrates
{
    /// <summary>
    /// One part of the demo, made current by the DemoPartsManager from its start row on.
    /// </summary>
    public interface IDemoPart
    {
        /// <summary>
        /// Called once, the first time the part becomes current.
        /// </summary>
        void Init();

        /// <summary>
        /// Draws one frame; dt is the frame time and time the sync time, both in seconds.
        /// </summary>
        void Run(IWindow window, double dt, double time);

        /// <summary>
        /// Called when another part, or none, becomes current.
        /// </summary>
        void End();
    }
}
