/*
 * Animation keyframe contract exposing only its time, as a double.
 */
namespace Archimedes.Animation
{
    interface IAnimationKey
    {
        double Time { get; }
    }
}
