using Archimedes;
using Archimedes.Materials;
using Archimedes.Mesh;
using Archimedes.Primitives;
using Archimedes.Scenes;
using OpenTK;
using OpenTK.Graphics.OpenGL;
namespace Underworld
{
    // Copies the base entity's transform and places it in front of its own transform,
    // giving the transform it owns and the base entity's transform
    public class ArrayEntity : Entity
    {
        private readonly Entity _baseEntity;

        public ArrayEntity(string name, Entity baseEntity) : base(name)
        {
            _baseEntity = baseEntity;
        }

        /// <summary>
        /// With no base entity (the first link) the own transform is returned unchanged; otherwise
        /// the base entity's local matrix is applied before it, so each link adds one more step of
        /// that transform.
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
        /// Always dirty, since the result depends on the base entity's transform, which this entity
        /// cannot track.
        /// </summary>
        public override bool IsAbsoluteTransformDirty(int version)
        {
            return true;
        }
    }
}
