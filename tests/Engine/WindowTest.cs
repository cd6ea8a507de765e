/*
 * Checks that the shared test window raises render, resize, key and mouse-move events from its
 * frame loop. WaitFor subscribes a handler, runs an action that should cause the event, waits for
 * the first matching one and unsubscribes. Window properties are read and changed through Gl.Run
 * on the GL thread, and input is sent with xdotool.
 */
using System;
using System.Threading;
using Archimedes;
using Xunit;

namespace Underworld.Tests.Engine
{
    /// <summary>
    /// The test window's own events, raised from its frame loop; keys and the mouse come through
    /// the X server by xdotool.
    /// </summary>
    public class WindowTest
    {
        /// <summary>
        /// Returns the first event that passes match after cause runs, failing the test when none
        /// arrives within 10 seconds; the handler is removed even when the wait fails.
        /// </summary>
        private static T WaitFor<T>(Action<EventHandler<T>> add, Action<EventHandler<T>> remove, Func<T, bool> match, Action cause)
        {
            T found = default(T);
            var seen = new ManualResetEventSlim();
            EventHandler<T> handler = (sender, e) =>
            {
                // Only the first match is kept; later events are ignored once the flag is set.
                if (!seen.IsSet && match(e))
                {
                    found = e;
                    seen.Set();
                }
            };
            add(handler);
            try
            {
                cause();
                Assert.True(seen.Wait(10000), "no " + typeof(T).Name);
                return found;
            }
            finally
            {
                remove(handler);
            }
        }

        [Fact]
        public void RaisesRenderResizeKeysAndMouseMoves()
        {
            var window = Gl.Window;
            // No cause is needed because the frame loop raises Render on its own.
            var frame = WaitFor<RenderEventArgs>(h => window.Render += h, h => window.Render -= h, e => e.FrameTime > 0, () => { });
            Assert.InRange(frame.FrameTime, 0.0001, 1);

            var resize = WaitFor<ResizeEventArgs>(h => window.Resize += h, h => window.Resize -= h, e => e.Width == 300, () => Gl.Run(() => window.Width = 300));
            Assert.Equal(300, resize.Width);
            Assert.Equal(Gl.Height, resize.Height);
            // Restores the width so later tests find the window at its usual size.
            Gl.Run(() => window.Width = Gl.Width);

            // Focuses the window titled "Tests" so the keys below reach it.
            Gl.Xdotool("search --sync --name ^Tests$ windowfocus --sync");
            var down = WaitFor<KeyEventArgs>(h => window.KeyDown += h, h => window.KeyDown -= h, e => true, () => Gl.Xdotool("keydown w"));
            var up = WaitFor<KeyEventArgs>(h => window.KeyUp += h, h => window.KeyUp -= h, e => true, () => Gl.Xdotool("keyup w"));
            Assert.Equal('W', down.Key);
            Assert.Equal('W', up.Key);

            var x = Gl.Run(() => window.X);
            var y = Gl.Run(() => window.Y);
            // A first move sets a known start, so the next move's deltas are 40 - 10 = 30 and 30 -
            // 10 = 20.
            Gl.Xdotool("mousemove " + (x + 10) + " " + (y + 10));
            var move = WaitFor<MouseMoveArgs>(h => window.MouseMove += h, h => window.MouseMove -= h, e => e.X == 40, () => Gl.Xdotool("mousemove " + (x + 40) + " " + (y + 30)));
            Assert.Equal(30, move.Y);
            Assert.Equal(30, move.DeltaX);
            Assert.Equal(20, move.DeltaY);
            Assert.Equal(x + 40, window.MouseX);
            Assert.Equal(y + 30, window.MouseY);
        }
    }
}
