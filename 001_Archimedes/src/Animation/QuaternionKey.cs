/*
 * Pairs a time with a quaternion rotation, as one animation key.
 */
using OpenTK;

namespace Archimedes.Animation
{
    public class QuaternionKey : IAnimationKey
    {
        public double Time { get; set; }

        public Quaternion Value;
    }
}
