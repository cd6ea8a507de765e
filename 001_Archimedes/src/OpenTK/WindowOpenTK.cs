/*
 * Wraps an OpenTK game window behind IWindow. Each constructor switches the graphic engine to
 * OpenTK mode, creates the window, and calls Initialize to subscribe to the window's render,
 * resize, key and mouse-move events. Each handler converts the OpenTK arguments into the engine's
 * own event args and raises the matching public event only when it has subscribers. Run hands
 * control to the OpenTK loop, which fires those events. Position and size properties read and
 * write the window directly, while the mouse properties read the Windows Forms cursor.
 */
using System;
using System.Windows.Forms;

namespace Archimedes.OpenTK
{
    public class WindowOpenTK : IWindow
    {
        private readonly global::OpenTK.GameWindow _gameWindow;

        public WindowOpenTK(int width, int height, String title, bool fullscreen)
        {
            GraphicEngine.Create(GraphicEngineMode.OpenTK);
            // The mode asks for 32-bit color, a 16-bit depth buffer, no stencil and 16 samples;
            // fullscreen picks GameWindowFlags.Fullscreen, otherwise Default.
            _gameWindow = new global::OpenTK.GameWindow(width,height, new global::OpenTK.Graphics.GraphicsMode(32, 16, 0, 16), title, fullscreen?global::OpenTK.GameWindowFlags.Fullscreen : global::OpenTK.GameWindowFlags.Default);
            Initialize();
        }

        public WindowOpenTK(int width, int height, String title, bool fullscreen, String screenDevice)
        {
            GraphicEngine.Create(GraphicEngineMode.OpenTK);
            // Same as the first constructor, except the window opens on the display that
            // ConvertFromDisplayName picks from screenDevice.
            _gameWindow = new global::OpenTK.GameWindow(width, height, new global::OpenTK.Graphics.GraphicsMode(32, 16, 0, 16), title, fullscreen ? global::OpenTK.GameWindowFlags.Fullscreen : global::OpenTK.GameWindowFlags.Default, global::OpenTK.DisplayDevice.GetDisplay(ConvertFromDisplayName(screenDevice)));
            Initialize();
        }

        /// <summary>
        /// Tests for the digits 1 to 6 in that order, and the first match wins. "DISPLAY2" gives
        /// Second, but "DISPLAY12" and "Screen 10" both give First because they contain "1". A name
        /// with none of these digits gives Default, and a null name throws from Contains.
        /// </summary>
        private global::OpenTK.DisplayIndex ConvertFromDisplayName(string screenDevice)
        {
            if (screenDevice.Contains("1"))
                return global::OpenTK.DisplayIndex.First;
            if (screenDevice.Contains("2"))
                return global::OpenTK.DisplayIndex.Second;
            if (screenDevice.Contains("3"))
                return global::OpenTK.DisplayIndex.Third;
            if (screenDevice.Contains("4"))
                return global::OpenTK.DisplayIndex.Fourth;
            if (screenDevice.Contains("5"))
                return global::OpenTK.DisplayIndex.Fifth;
            if (screenDevice.Contains("6"))
                return global::OpenTK.DisplayIndex.Sixth;
            return global::OpenTK.DisplayIndex.Default;
        }

        /// <summary>
        /// Called once per constructor, after the window exists, so each handler is attached
        /// exactly once.
        /// </summary>
        private void Initialize()
        {
            _gameWindow.RenderFrame += OnRenderFrame;
            _gameWindow.Resize += OnResize;
            _gameWindow.KeyDown += OnKeyDown;
            _gameWindow.KeyUp += OnKeyUp;
            _gameWindow.MouseMove += OnMouseMove;
        }

        /// <summary>
        /// Passes both the movement since the last event and the current position, taken from the
        /// OpenTK arguments.
        /// </summary>
        private void OnMouseMove(object sender, global::OpenTK.Input.MouseMoveEventArgs e)
        {
            if (MouseMove != null)
            {
                MouseMove(this, new MouseMoveArgs
                {
                    DeltaX = e.XDelta,
                    DeltaY = e.YDelta,
                    X = e.X,
                    Y = e.Y
                });
            }
        }

        /// <summary>
        /// Space becomes ' '; any other key becomes the OpenTK Key enum value minus 18, cast to
        /// char, so the result depends on the enum's numbering. For example, a key whose value is
        /// 101 gives char 83, 'S'.
        /// </summary>
        private void OnKeyUp(object sender, global::OpenTK.Input.KeyboardKeyEventArgs e)
        {
            if (KeyUp != null)
            {
                KeyUp(this, new KeyEventArgs
                {
                    Key = e.Key == global::OpenTK.Input.Key.Space ? ' ' : (char) ((int) e.Key - 18)
                });
            }
        }

        /// <summary>
        /// Uses the same key-to-char mapping as OnKeyUp.
        /// </summary>
        private void OnKeyDown(object sender, global::OpenTK.Input.KeyboardKeyEventArgs e)
        {
            if (KeyDown != null)
            {
                KeyDown(this, new KeyEventArgs
                {
                    Key = e.Key == global::OpenTK.Input.Key.Space ? ' ' : (char) ((int) e.Key - 18)
                });
            }
        }

        /// <summary>
        /// Reads the new size from the window itself rather than from the event arguments.
        /// </summary>
        private void OnResize(object sender, EventArgs eventArgs)
        {
            if (Resize != null)
            {
                Resize(this, new ResizeEventArgs
                {
                    Width = _gameWindow.Width,
                    Height = _gameWindow.Height
                });
            }
        }

        /// <summary>
        /// FrameTime carries OpenTK's seconds elapsed since the previous frame.
        /// </summary>
        private void OnRenderFrame(object sender, global::OpenTK.FrameEventArgs frameEventArgs)
        {
            if (Render != null)
            {
                Render(this, new RenderEventArgs
                {
                    FrameTime = frameEventArgs.Time
                });
            }
        }

        public void Run()
        {
            // Blocks the caller until the window closes; all events are raised from inside this
            // loop.
            _gameWindow.Run();
        }

        public void SwapBuffers()
        {
            // Presents the back buffer that the Render subscribers drew into.
            _gameWindow.SwapBuffers();
        }



        //SETTINGS

        public int X
        {
            get { return _gameWindow.X; }
            set { _gameWindow.X = value; }
        }
        public int Y
        {
            get { return _gameWindow.Y; }
            set { _gameWindow.Y = value; }
        }
        public int Width
        {
            get { return _gameWindow.Width; }
            set { _gameWindow.Width = value; }
        }
        public int Height
        {
            get { return _gameWindow.Height; }
            set { _gameWindow.Height = value; }
        }

        public int MouseX
        {
            get
            {
                // Cursor.Position is in screen coordinates, not window coordinates, unlike the X
                // and Y in MouseMove events.
                return Cursor.Position.X;
            }
        }
        public int MouseY
        {
            get
            {
                return Cursor.Position.Y;

            }
        }

        /// <summary>
        /// Each event stays null until subscribed, which is why every handler checks it before
        /// raising.
        /// </summary>
        public event EventHandler<RenderEventArgs> Render;
        public event EventHandler<ResizeEventArgs> Resize;
        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<KeyEventArgs> KeyUp;
        public event EventHandler<MouseMoveArgs> MouseMove;
    }
}
