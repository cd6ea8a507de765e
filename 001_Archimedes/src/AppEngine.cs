using System;

namespace Archimedes
{
    /// <summary>
    /// Only an OpenTK back end is defined.
    /// </summary>
    public enum GraphicEngineMode
    {
        OpenTK = 0x0,
    }

    public class RenderEventArgs
    {
        /// <summary>
        /// Elapsed time for the frame being rendered.
        /// </summary>
        public double FrameTime;
    }

    public class ResizeEventArgs
    {
        public int Width;
        public int Height;
    }
    public class KeyEventArgs
    {
        public char Key;
    }
    /// <summary>
    /// DeltaX and DeltaY are the movement since the previous move event; X and Y are the current
    /// location.
    /// </summary>
    public class MouseMoveArgs
    {
        public int X;
        public int Y;
        public int DeltaX;
        public int DeltaY;
    }

    /// <summary>
    /// Protocol for a wrapper around an OpenGL context.
    /// </summary>
    public interface IWindow
    {
        /// <summary>
        /// Starts processing messages.
        /// </summary>
        void Run();

        /// <summary>
        /// The Render event occurs when the context needs to be rendered.
        /// </summary>
        event EventHandler<RenderEventArgs> Render;

        /// <summary>
        /// Occurs when the user attempts to resize the context.
        /// </summary>
        event EventHandler<ResizeEventArgs> Resize;

        /// <summary>
        /// Occurs when a key is pressed.
        /// </summary>
        event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// Occurs when a key is released.
        /// </summary>
        event EventHandler<KeyEventArgs> KeyUp;

        /// <summary>
        /// Occurs when the mouse is moved.
        /// </summary>
        event EventHandler<MouseMoveArgs> MouseMove;

        /// <summary>
        /// Gets the Position of the window
        /// </summary>
        int X { get; set; }

        /// <summary>
        /// Gets the Position of the window
        /// </summary>
        int Y { get; set; }

        /// <summary>
        /// Gets the Width of the window
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Gets the Height of the window
        /// </summary>
        int Height { get; set; }

        /// <summary>
        /// Get the X location of the mouse
        /// </summary>
        int MouseX { get; }

        /// <summary>
        /// Get the Y location of the mouse
        /// </summary>
        int MouseY { get; }

        /// <summary>
        /// Swaps the front and back buffers, presenting
        /// the rendered scene to the user.
        /// </summary>
        void SwapBuffers();
    }
}
