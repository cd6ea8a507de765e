/*
 * Holds one particle's starting state, which ParticleRenderer reads when it fills its GPU buffers.
 * The private setters leave it fixed after construction.
 */
using OpenTK;
using OpenTK.Graphics;

namespace Underworld
{
    public class Particle
    {
        public Particle()
        {
            Mass = 1f;
            Velocity = Vector3.Zero;
            Position = Vector3.Zero;
            Acceleration = Vector3.Zero;
            Color = Color4.White;
            ExtraData = Vector4.Zero;
        }

        /// <summary>
        /// Unlike the parameterless constructor, an omitted color here is default(Color4), with all
        /// components zero, not white.
        /// </summary>
        public Particle(Vector3 position, Vector3 velocity, Vector3 acceleration, float mass, Color4 color = default(Color4), Vector4 extraData = default(Vector4))
        {
            Mass = mass;
            Velocity = velocity;
            Position = position;
            Acceleration = acceleration;
            Color = color;
            ExtraData = extraData;
        }

        public Vector3 Position { get; private set; }

        public Vector3 Velocity { get; private set; }

        public Vector3 Acceleration { get; private set; }

        public float Mass { get; private set; }

        public Color4 Color { get; private set; }

        public Vector4 ExtraData { get; private set; }
    }
}
