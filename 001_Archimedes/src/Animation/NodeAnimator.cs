/*
 * Plays one node's keyframe animation by finding the scene entity whose name equals Name and
 * writing interpolated position, rotation and scale into its transform. Animate samples the pose
 * at CurrentTime, then moves CurrentTime forward by the frame's seconds times TicksPerSecond, so
 * all times are in ticks. For each channel, FindAnimationKeys picks the pair of keys around
 * CurrentTime. The fraction between them drives Lerp for vectors and Slerp for the rotation. A
 * channel with no such pair leaves that part of the transform unchanged.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using System.Linq;
using Archimedes.Scenes;

namespace Archimedes.Animation
{
    public class NodeAnimator
    {
        private readonly List<QuaternionKey> _rotationKeys = new List<QuaternionKey>();
        private readonly List<PositionKey> _positionKeys = new List<PositionKey>();
        private readonly List<ScaleKey> _scaleKeys = new List<ScaleKey>();

        public string Name;
        public bool Loop = true;

        public double CurrentTime;
        public double DurationInTicks;
        public double TicksPerSecond;

        /// <summary>
        /// The key sequences are copied into lists, so later changes to the caller's sequences do
        /// not affect playback; the bracket search needs each list in ascending time order.
        /// </summary>
        public NodeAnimator(string name, IEnumerable<QuaternionKey> rotationKeys, IEnumerable<PositionKey> positionKeys, IEnumerable<ScaleKey> scaleKeys, double durationInTicks, double ticksPerSecond)
        {
            Name = name;
            _rotationKeys = rotationKeys.ToList();
            _positionKeys = positionKeys.ToList();
            _scaleKeys = scaleKeys.ToList();
            DurationInTicks = durationInTicks;
            TicksPerSecond = ticksPerSecond;
        }

        /// <summary>
        /// Jumps to an absolute time in ticks and samples it; passing dt 0 keeps the time from
        /// advancing, so repeating the call gives the same pose.
        /// </summary>
        public void AnimateWithCurrentTime(Scene scene, double time)
        {
            CurrentTime = time;
            Animate(scene, 0);
        }

        public void Animate(Scene scene, double dt)
        {
            // Past the end, a looping animator restarts from tick 0 in this same call, while a
            // non-looping one returns without touching the entity.
            if (CurrentTime > DurationInTicks)
            {
                if (Loop) CurrentTime = 0;
                else return;
            }

            Entity entity = FindEntity(scene);
            if (entity == null) throw new InvalidOperationException("Scene does not contain a node with this name.");

            Tuple<PositionKey, PositionKey> positionKeys = FindAnimationKeys(_positionKeys);
            if (positionKeys != null)
            {
                PositionKey positionKey = positionKeys.Item1, nextPositionKey = positionKeys.Item2;
                // Interpolation factor.
                float deltaTime = (float)nextPositionKey.Time - (float)positionKey.Time;
                // Fraction of the way through the interval, e.g. keys at ticks 10 and 20 with
                // CurrentTime 12 give t = 2 / 10 = 0.2.
                float t = (float)(CurrentTime - positionKey.Time) / deltaTime;

                entity.Transform.Position = Vector3.Lerp(positionKey.Value, nextPositionKey.Value, t);
            }

            Tuple<QuaternionKey, QuaternionKey> rotationKeys = FindAnimationKeys(_rotationKeys);
            if (rotationKeys != null)
            {
                QuaternionKey rotationKey = rotationKeys.Item1, nextRotationKey = rotationKeys.Item2;
                // Interpolation factor.
                float deltaTime = (float)nextRotationKey.Time - (float)rotationKey.Time;
                float t = (float)(CurrentTime - rotationKey.Time) / deltaTime;

                entity.Transform.Rotation = Quaternion.Slerp(rotationKey.Value, nextRotationKey.Value, t);
            }

            Tuple<ScaleKey, ScaleKey> scaleKeys = FindAnimationKeys(_scaleKeys);
            if (scaleKeys != null)
            {
                ScaleKey scaleKey = scaleKeys.Item1, nextScaleKey = scaleKeys.Item2;
                // Interpolation factor.
                float deltaTime = (float)nextScaleKey.Time - (float)scaleKey.Time;
                float t = (float)(CurrentTime - scaleKey.Time) / deltaTime;

                entity.Transform.Scale = Vector3.Lerp(scaleKey.Value, nextScaleKey.Value, t);
            }

            // The step is added after sampling, so this frame shows the pose before the step; e.g.
            // dt 0.016 s at 25 ticks per second adds 0.4 ticks.
            CurrentTime += dt * TicksPerSecond;
        }

        /// <summary>
        /// Foolish depth first search to find a node who's name matches this animator's name.
        /// </summary>
        private Entity FindEntity(INode parent)
        {
            // Checks every direct child before descending, then searches each child's subtree in
            // turn and returns the first hit; null means no entity in the tree has this exact
            // name.
            Entity entity = parent.Children.OfType<Entity>().FirstOrDefault(n => n.Name == Name);
            if (entity != null) return entity;

            // Deeper
            foreach(INode child in parent.Children)
            {
                Entity maybe = FindEntity(child);
                if(maybe != null) return maybe;
            }
            return null;
        }

        /// <summary>
        /// Returns a tuple of keys that the current time is in between. Will return null if no such pair can be found. It might be that
        /// there are not enough keys, or that current time is out of bounds.
        /// </summary>
        private Tuple<T, T> FindAnimationKeys<T>(IEnumerable<T> animationKeys) where T: IAnimationKey
        {
            // The animator's own lists already implement IList<T>, so no copy is made per frame.
            IList<T> keys = (animationKeys as IList<T>) ?? animationKeys.ToList();
            for (int i = 1; i < keys.Count; i++)
            {
                // The first key at or after CurrentTime becomes next; with keys at 0, 10, 20 and
                // CurrentTime 12, index 1 is skipped and keys 10 and 20 are returned.
                if (keys[i].Time < CurrentTime) continue; // If not inside this interval.

                T previous = keys[i - 1], next = keys[i];
                return new Tuple<T, T>(previous, next);
            }

            // We did not find anything.
            return null;
        }
    }
}
