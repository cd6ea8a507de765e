using OpenTK;

namespace Archimedes.Animation
{
    /// <summary>
    /// Keyframe holding a rotation at a time measured in ticks.
    /// </summary>
    public class QuaternionKey : IAnimationKey
    {
        public double Time { get; set; }
        public Quaternion Value;
    }
}
