/*
 * An entity that SceneLoader creates for a camera's scene node. It holds that camera and composes
 * its own transform with its ancestors' transforms.
 */
using System.Linq;
using OpenTK;

namespace Archimedes.Scenes
{
    public class CameraTransformNode : Entity
    {
        private readonly Camera _camera;

        public CameraTransformNode(string name, Camera camera)
            : base(name)
        {
            _camera = camera;
        }

        public Matrix4 GetTransform()
        {
            var entity = Parent as Entity;
            if (entity != null)
            {
                // The local matrix is multiplied by the parent's absolute transform, which gives
                // the node's world transform in OpenTK's row-vector order.
                return Transform.Matrix * entity.GetAbsoluteTransform();
            }
            return Transform.Matrix;
        }

        private Matrix4 GetTransformChild(Matrix4 curMat)
        {
            var mat = Transform.Matrix * curMat;
            var child = Children.First() as CameraTransformNode;
            if (child == null)
                return mat;

            return child.GetTransformChild(mat);
        }
    }
}
