/*
 * A position keyframe: a vector value at a time measured in ticks.
 */
using OpenTK;

namespace Archimedes.Animation
{
    public class PositionKey : IAnimationKey
    {
        public double Time { get; set; }
        public Vector3 Value;
    }
}
