using Assimp;
using OpenTK;
using OpenTK.Graphics;

namespace Archimedes.Resources
{
    public static class AssimpToTkExtensions
    {
        /// <summary>
        /// Channels are copied as they are, with no scaling, as the importer gives them in 0 to 1.
        /// </summary>
        public static Vector3 ConvertToTk(this Color3D vector)
        {
            return new Vector3(vector.R, vector.G, vector.B);
        }
        /// <summary>
        /// Channels are copied as they are, with no scaling, like the Color3D overload.
        /// </summary>
        public static Color4 ConvertToTk(this Color4D vector)
        {
            return new Color4(vector.R, vector.G, vector.B, vector.A);
        }

        public static Vector3 ConvertToTk(this Vector3D vector)
        {
            return new Vector3(vector.X,vector.Y,vector.Z);
        }

        public static global::OpenTK.Quaternion ConvertToTk(this Assimp.Quaternion q)
        {
            // OpenTK takes X, Y, Z first and W last.
            return new global::OpenTK.Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Matrix4 ConvertToTKMatrix(this Matrix4x4 matrix)
        {
            // Each Vector4 is built from one Assimp column (A1, B1, C1, D1 and so on), so the
            // matrix is transposed into OpenTK's row-vector layout.
            return new Matrix4(new Vector4(matrix.A1, matrix.B1, matrix.C1, matrix.D1),
                new Vector4(matrix.A2, matrix.B2, matrix.C2, matrix.D2), new Vector4(matrix.A3, matrix.B3, matrix.C3, matrix.D3),
                new Vector4(matrix.A4, matrix.B4, matrix.C4, matrix.D4));
        }
    }
}
