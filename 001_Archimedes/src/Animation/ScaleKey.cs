/*
 * A scale keyframe: per-axis scale factors at a time in ticks.
 */
using OpenTK;

namespace Archimedes.Animation
{
    public class ScaleKey: IAnimationKey
    {
        public double Time { get; set; }
        public Vector3 Value;
    }
}
