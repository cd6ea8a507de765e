using System;

namespace Socrates
{
    /// <summary>
    /// Directions a FlyOverCamera moves in while their keys are held; several combine.
    /// </summary>
    [Flags]
    public enum MovementDir
    {
        None = 0,
        Forward = 1,
        Backward = 2,
        Left = 4,
        Right = 8
    }
}
