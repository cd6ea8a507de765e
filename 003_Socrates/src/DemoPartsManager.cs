using System.Collections.Generic;
using System.Linq;
using Archimedes;
using OpenTK.Graphics.OpenGL;

namespace Socrates
{
    /// <summary>
    /// Queues demo parts by the sync row they start at and runs the one whose start row was passed
    /// last.
    /// </summary>
    public class DemoPartsManager
    {
        private readonly List<KeyValuePair<double, IDemoPart>> _parts = new List<KeyValuePair<double, IDemoPart>>();
        private readonly HashSet<IDemoPart> _initialized = new HashSet<IDemoPart>();
        private IDemoPart _current;

        public void PushPart(double row, IDemoPart part)
        {
            _parts.Add(new KeyValuePair<double, IDemoPart>(row, part));
        }

        /// <summary>
        /// Clears the window's colour and depth, makes current the part with the latest start row
        /// not after row, ending the one it replaces, and runs it; before the first start row
        /// nothing runs.
        /// </summary>
        public void Run(IWindow window, double row, double time, double dt)
        {
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            var next = _parts.Where(p => p.Key <= row).OrderBy(p => p.Key).Select(p => p.Value).LastOrDefault();
            if (next != _current)
            {
                if (_current != null)
                    _current.End();

                _current = next;
                if (_current != null && _initialized.Add(_current))
                    _current.Init();
            }

            if (_current != null)
                _current.Run(window, dt, time);
        }
    }
}
