using Archimedes;
using Archimedes.Materials;
using Archimedes.Mesh;
using Archimedes.Primitives;
using Archimedes.Scenes;
using OpenTK;
using OpenTK.Graphics.OpenGL;
namespace Underworld
{
    // When drawn it will copy the base entity's transform and child the ArrayRepeater's transform.
    // The ArrayRepeater will effectively become a child of this entity's transform, and all of the other repeated entities
    // will become children of it as well
    public class ArrayRepeaterEntity : Entity
    {
        private readonly Entity _baseEntity;
        private readonly ArrayRepeater _arrayRepeater;

        public ArrayRepeaterEntity(string name, Entity baseEntity, ArrayRepeater arrayRepeater) : base(name)
        {
            _baseEntity = baseEntity;
            _arrayRepeater = arrayRepeater;
        }

        /// <summary>
        /// The shared repeater is moved to this link's transform and drawn here, so one repeater is
        /// drawn once per link in the chain.
        /// </summary>
        public override void OnDraw(DrawArgs drawArgs)
        {
            _arrayRepeater.Transform.Matrix = GetAbsoluteTransform();
            _arrayRepeater.OnDraw(drawArgs);
            base.OnDraw(drawArgs);
        }

        /// <summary>
        /// Same rule as ArrayEntity: the first link keeps its own transform, later links apply the
        /// base entity's local matrix first.
        /// </summary>
        public override Matrix4 GetAbsoluteTransform()
        {
            var cur = base.GetAbsoluteTransform();
            if (_baseEntity == null)
            {
                return cur;
            }

            return _baseEntity.Transform.Matrix * cur;
        }

        /// <summary>
        /// Always dirty, because the base entity can change without this entity knowing.
        /// </summary>
        public override bool IsAbsoluteTransformDirty(int version)
        {
            return true;
        }
    }
}
