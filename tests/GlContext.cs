using System;
using System.Collections.Concurrent;
using System.Threading;
using Archimedes;
using Archimedes.OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Underworld.Tests
{
    /// <summary>
    /// One window and GL context for the whole run, on a thread of its own: the window runs its
    /// frame loop there and every GL step of a test is handed to it and waited for.
    /// </summary>
    public static class Gl
    {
        private static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private static readonly Lazy<WindowOpenTK> _window = new Lazy<WindowOpenTK>(Start);

        public const int Width = 256;
        public const int Height = 256;

        public static WindowOpenTK Window
        {
            get { return _window.Value; }
        }

        private static WindowOpenTK Start()
        {
            // The demo loads Underworld.wav and Assets/ by relative path from its output folder.
            Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(typeof(Gl).Assembly.Location);
            WindowOpenTK window = null;
            Exception error = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    window = new WindowOpenTK(Width, Height, "Tests", false);
                    window.Render += (s, e) =>
                    {
                        Action action;
                        while (_work.TryTake(out action, 1))
                            action();
                    };
                }
                catch (Exception e)
                {
                    error = e;
                }
                ready.Set();
                if (window != null)
                    window.Run();
            }) { IsBackground = true, Name = "GL" };
            thread.Start();
            ready.Wait();
            if (error != null)
                throw new InvalidOperationException("No GL window", error);
            return window;
        }

        /// <summary>
        /// Runs the function on the GL thread and returns its result; its exception is rethrown here.
        /// </summary>
        public static T Run<T>(Func<T> function)
        {
            var window = Window;
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            _work.Add(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            if (!done.Wait(TimeSpan.FromSeconds(120)))
                throw new TimeoutException("GL thread did not answer");
            if (error != null)
                throw new AggregateException(error);
            return result;
        }

        /// <summary>
        /// Sets the GL state a test reads, whatever the test before left: the window bound at its
        /// full size, no depth test, culling or blending, depth writes on, cleared to opaque black,
        /// and no GL error pending.
        /// </summary>
        public static void ResetState()
        {
            while (GL.GetError() != ErrorCode.NoError)
            {
            }
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            GL.Viewport(0, 0, Width, Height);
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.CullFace);
            GL.CullFace(CullFaceMode.Back);
            GL.Disable(EnableCap.Blend);
            GL.DepthMask(true);
            GL.ClearColor(0, 0, 0, 1);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        }

        /// <summary>
        /// RGBA bytes of the bound read buffer, rows from the bottom up.
        /// </summary>
        public static byte[] ReadPixels(int x, int y, int width, int height)
        {
            var pixels = new byte[width * height * 4];
            OpenTK.Graphics.OpenGL.GL.ReadPixels(x, y, width, height, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte, pixels);
            return pixels;
        }

        /// <summary>
        /// Runs xdotool on the X display, to focus windows and send keys and mouse moves.
        /// </summary>
        public static void Xdotool(string arguments)
        {
            using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
                process.WaitForExit();
        }

        public static void Run(Action action)
        {
            Run(() =>
            {
                action();
                return 0;
            });
        }
    }
}
