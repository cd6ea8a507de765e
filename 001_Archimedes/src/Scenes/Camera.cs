/*
 * Holds a perspective projection with its parameters and combines it with the inverse of the
 * camera's transform.
 */
using OpenTK;

namespace Archimedes.Scenes {
    /// <summary>
    ///     Represents a graphical camera.
    /// </summary>
    public class Camera : Entity {
        /// <summary>
        /// This is a public field, so assigning it directly leaves Fov, Aspect and the plane
        /// properties out of date.
        /// </summary>
        public Matrix4 ProjectionMatrix;
        public float Fov { get; private set; }
        public float Aspect { get; private set; }
        public float NearPlane { get; private set; }
        public float FarPlane { get; private set; }

        public Matrix4 ViewProjMatrix {
            get { return this.Transform.Matrix.Inverted() * ProjectionMatrix; } //get the Local to World Matrix and invert ->WorldToLocal
        }

        /// <summary>
        /// Fov is in radians, which is why the default converts 45 degrees.
        /// </summary>
        public Camera(string name = "")
            : this(name, MathHelper.DegreesToRadians(45), 1f, 0.01f, 1000f) {
        }

        public Camera(string name, float fov, float aspect, float nearPlane, float farPlane)
            : base(name) {
            CreatePerspective(fov, aspect, nearPlane, farPlane);
        }

        /// <summary>
        /// OpenTK's CreatePerspectiveFieldOfView throws when fov is not in (0, π], when aspect or a
        /// plane distance is not positive, or when near is not less than far.
        /// </summary>
        public void CreatePerspective(float fov, float aspect, float nearPlane, float farPlane) {
            Fov = fov;
            Aspect = aspect;
            NearPlane = nearPlane;
            FarPlane = farPlane;
            ProjectionMatrix = Matrix4.CreatePerspectiveFieldOfView(fov, aspect, nearPlane, farPlane);
        }
    }
}
