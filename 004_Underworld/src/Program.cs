using System;
using System.Runtime.CompilerServices;
using Archimedes.OpenTK;

namespace Underworld
{
    /// <summary>
    /// Starts the demo: through the launcher, or with "WIDTH HEIGHT" in a window of that size.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            WindowOpenTK window;
            if (args.Length == 2)
            {
                window = new WindowOpenTK(int.Parse(args[0]), int.Parse(args[1]), "Underworld", false);
            }
            else
            {
                window = OpenFromLauncher();
                if (window == null)
                    return;
            }

            Run(window);
        }

        /// <summary>
        /// Shows the launcher and opens the chosen mode fullscreen on its display, or null when it
        /// is closed without Start. Kept apart so the argument start never loads a WPF type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WindowOpenTK OpenFromLauncher()
        {
            var launcher = new Launcher();
            launcher.ShowDialog();
            if (!launcher.ShouldStart)
                return null;

            var resolution = launcher.SelectedScreenResolution;
            return new WindowOpenTK(resolution.Width, resolution.Height, "Underworld", true, resolution.Display);
        }

        internal static App Run(WindowOpenTK window)
        {
            var app = new App();
            app.Init(window);
            window.Render += app.Render;
            window.KeyDown += app.KeyDown;
            window.KeyUp += app.KeyUp;
            window.MouseMove += app.MouseMove;
            window.Resize += (sender, e) => app.Resize(e.Width, e.Height);
            window.Run();
            return app;
        }
    }
}
