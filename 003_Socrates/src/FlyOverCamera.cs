/*
 * Free-flying camera driven by held keys and accumulated rotation deltas. OnKeyDown and OnKeyUp
 * set and clear bits in MovementDirection, and Rotate adds to pitch and yaw. OnUpdate turns that
 * state into the transform's rotation and a position step scaled by Speed and the frame time.
 */
using System;
using Archimedes;
using Archimedes.Scenes;
using OpenTK;

namespace Socrates
{
    public class FlyOverCamera : Camera
    {
        /// <summary>
        /// Running totals in radians, as FromAxisAngle takes them; no wrapping or limit is applied
        /// to either angle.
        /// </summary>
        private float _pitch;
        private float _yaw;

        public MovementDir MovementDirection { get; private set; }
        public float Speed { get; set; }

        public FlyOverCamera(float speed) : base("")
        {
            Speed = speed;
            MovementDirection = MovementDir.None;
        }

        /// <summary>
        /// Keys combine as flags, so holding W and D moves diagonally, and a repeated key-down for
        /// a held key changes nothing; only the uppercase letters are matched.
        /// </summary>
        public void OnKeyDown(char key)
        {
            switch (key)
            {
                case 'W':
                    MovementDirection |= MovementDir.Forward;
                    break;
                case 'S':
                    MovementDirection |= MovementDir.Backward;
                    break;
                case 'A':
                    MovementDirection |= MovementDir.Left;
                    break;
                case 'D':
                    MovementDirection |= MovementDir.Right;
                    break;
            }
        }

        public void OnKeyUp(char key)
        {
            switch (key)
            {
                case 'W':
                    MovementDirection &= ~MovementDir.Forward;
                    break;
                case 'S':
                    MovementDirection &= ~MovementDir.Backward;
                    break;
                case 'A':
                    MovementDirection &= ~MovementDir.Left;
                    break;
                case 'D':
                    MovementDirection &= ~MovementDir.Right;
                    break;
            }
        }

        /// <summary>
        /// Deltas only add up here; the rotation is rebuilt from the totals in OnUpdate.
        /// </summary>
        public void Rotate(float pitch, float yaw)
        {
            _pitch += pitch;
            _yaw += yaw;
        }

        public override void OnUpdate(double dt)
        {
            base.OnUpdate(dt);

            var qYaw = Quaternion.FromAxisAngle(new Vector3(0, 1, 0), -_yaw);
            // Pitch turns about the world X axis after it has been turned by the yaw, so tilting
            // up or down happens around the sideways axis of the current heading.
            var qPitch = Quaternion.FromAxisAngle(
                Vector3.Transform(new Vector3(1, 0, 0), qYaw).Normalized(),
                -_pitch);
            // Normalizing keeps the quaternion at unit length, guarding against drift in the
            // product.
            var q = qPitch * qYaw;
            q.Normalize();

            Transform.Rotation = q;

            // Velocity is built in camera space with -Z as forward and +X as right.
            Vector3 velocity = Vector3.Zero;

            if ((MovementDirection & MovementDir.Forward) != 0)
            {
                velocity += new Vector3(0, 0, -1);
            }
            if ((MovementDirection & MovementDir.Backward) != 0)
            {
                velocity += new Vector3(0, 0, 1);
            }
            if ((MovementDirection & MovementDir.Left) != 0)
            {
                velocity += new Vector3(-1, 0, 0);
            }
            if ((MovementDirection & MovementDir.Right) != 0)
            {
                velocity += new Vector3(1, 0, 0);
            }

            // Opposite keys cancel, e.g. W with S gives zero length and no step; the check also
            // keeps Normalize from dividing by zero.
            if (velocity.Length > 0)
            {
                // Unit length keeps diagonals from being faster: W plus D gives (1, 0, -1), length
                // about 1.41, scaled down to 1.
                velocity.Normalize();

                var dVel = Vector3.TransformNormal(velocity, Transform.Matrix);
                // The step is Speed units per second, e.g. Speed 10 at dt 0.016 moves 0.16 units.
                Transform.Position += dVel*Speed*(float) dt;
            }
        }
    }
}
