/*
 * Draws a mesh with its material as a component attached to an entity. It uploads the entity's
 * world matrix and normal matrix first, then the material applies its state, and only then does
 * the mesh issue the draw call.
 */
using Archimedes.Materials;
using Archimedes.Scenes;
using OpenTK;

using Matrix4 = OpenTK.Matrix4;
using Matrix3 = OpenTK.Matrix3;

namespace Archimedes.Mesh
{
    public class MeshRenderer : IComponent
    {
        public readonly string Name;
        public readonly Mesh Mesh;
        public int MaterialIndex { get { return this.Material.MaterialIndex; } }

        public Material Material { get; set; } // Replaceble at run-time

        public bool CanCastShadow = true;

        private int _lastTransformVersion = -1;
        private Matrix3 _cachedNormMat = Matrix3.Identity;

        public MeshRenderer(string name, Mesh mesh, Material material)
        {
            this.Name = name;
            this.Mesh = mesh;
            this.Material = material;
        }

        public void OnDraw(DrawArgs drawArgs)
        {
            // Shadow passes skip renderers whose CanCastShadow is off; ordinary passes always
            // draw.
            if (drawArgs.IsShadowPass)
            {
                if (!CanCastShadow) return;
            }

            // Update the cache for performance reasons
            Matrix4 mMat = this.Owner.GetAbsoluteTransform();
            // The normal matrix is the 3x3 part of the inverted world matrix, transposed, which
            // keeps normals perpendicular to surfaces under non-uniform scale; it is rebuilt on
            // every draw.
            this._cachedNormMat = new Matrix3(mMat.Inverted());
            this._cachedNormMat.Transpose();
            this._lastTransformVersion = this.Owner.Transform.Version;

            this.Material.ShaderProgram.SetShaderVarMatrix4("mMat", ref mMat);
            this.Material.ShaderProgram.SetShaderVarMatrix3("normMat", ref this._cachedNormMat);

            this.Material.OnDraw(drawArgs); // Apply material

            this.Mesh.Render(); // And render mesh
        }

        public void Dispose()
        {
            this.Mesh.Dispose(); // Temporary solution to make sure that the vertex batch is desposed
        }

        #region IComponent
        /// <summary>
        /// Set by the owning entity; OnDraw reads its transform, so it must be set before any draw.
        /// </summary>
        public Entity Owner { get; set; }
        public void OnEnter() { }
        public void OnUpdate(double dt) { }
        public void OnLeave()
        {
            this._lastTransformVersion = -1; // Invalidate cache
        }
        #endregion
    }
}
