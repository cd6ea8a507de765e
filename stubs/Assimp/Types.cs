// Stand-in for AssimpNet (not served by NuGet): the value types and scene classes that
// 001_Archimedes/src/Resources/SceneLoader.cs and AssimpToTkExtensions.cs use, filled from
// Debian's libassimp5 by AssimpContext.
using System;
using System.Collections.Generic;

namespace Assimp
{
    [Flags]
    public enum PostProcessSteps
    {
        None = 0,
        CalculateTangentSpace = 0x1,
        JoinIdenticalVertices = 0x2,
        Triangulate = 0x8,
        GenerateSmoothNormals = 0x40,
        SplitLargeMeshes = 0x80,
        /// <summary>
        /// AssimpNet's PostProcessSteps has many more steps; only these exist here.
        /// </summary>
        SortByPrimitiveType = 0x8000
    }

    [Flags]
    public enum PrimitiveType
    {
        Point = 0x1,
        Line = 0x2,
        Triangle = 0x4,
        Polygon = 0x8
    }

    public enum LightSourceType
    {
        Undefined = 0,
        Directional = 1,
        Point = 2,
        Spot = 3,
        Ambient = 4,
        Area = 5
    }

    public struct Vector3D
    {
        public float X, Y, Z;

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Color3D
    {
        public float R, G, B;

        public Color3D(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }
    }

    public struct Color4D
    {
        public float R, G, B, A;

        public Color4D(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    public struct Quaternion
    {
        public float W, X, Y, Z;

        public Quaternion(float w, float x, float y, float z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>
    /// Row-major: A1..A4 is the first row, translation in A4, B4, C4.
    /// </summary>
    public struct Matrix4x4
    {
        public float A1, A2, A3, A4;
        public float B1, B2, B3, B4;
        public float C1, C2, C3, C4;
        public float D1, D2, D3, D4;
    }

    public struct VectorKey
    {
        public double Time;
        public Vector3D Value;
    }

    public struct QuaternionKey
    {
        public double Time;
        public Quaternion Value;
    }

    public struct TextureSlot
    {
        public string FilePath;
        public int UVIndex;
    }

    public class Scene
    {
        public Node RootNode { get; internal set; }
        public List<Mesh> Meshes { get; } = new List<Mesh>();
        public List<Material> Materials { get; } = new List<Material>();
        public List<Light> Lights { get; } = new List<Light>();
        public List<Camera> Cameras { get; } = new List<Camera>();
        public List<Animation> Animations { get; } = new List<Animation>();

        public bool HasCameras
        {
            get { return Cameras.Count > 0; }
        }
    }

    /// <summary>
    /// There is no Parent here, unlike AssimpNet's Node.
    /// </summary>
    public class Node
    {
        public string Name { get; internal set; }
        public Matrix4x4 Transform { get; internal set; }
        public List<Node> Children { get; } = new List<Node>();
        public List<int> MeshIndices { get; } = new List<int>();

        public bool HasMeshes
        {
            get { return MeshIndices.Count > 0; }
        }
    }

    /// <summary>
    /// There is no Faces list, face count, bone list or vertex-colour channel here, unlike
    /// AssimpNet's Mesh. GetIndices hands back the stored array itself and gives null until
    /// SetIndices has run.
    /// </summary>
    public class Mesh
    {
        private int[] _indices;

        public string Name { get; internal set; }
        public PrimitiveType PrimitiveType { get; internal set; }
        public int MaterialIndex { get; internal set; }
        public List<Vector3D> Vertices { get; } = new List<Vector3D>();
        public List<Vector3D> Normals { get; } = new List<Vector3D>();
        public List<Vector3D> Tangents { get; } = new List<Vector3D>();
        public List<Vector3D> BiTangents { get; } = new List<Vector3D>();
        public List<List<Vector3D>> TextureCoordinateChannels { get; } = new List<List<Vector3D>>();

        public int TextureCoordinateChannelCount
        {
            get { return TextureCoordinateChannels.Count; }
        }

        public bool HasNormals
        {
            get { return Normals.Count > 0; }
        }

        public bool HasTangentBasis
        {
            get { return Tangents.Count > 0 && BiTangents.Count > 0; }
        }

        internal void SetIndices(int[] indices)
        {
            _indices = indices;
        }

        /// <summary>
        /// The faces' indices one after the other.
        /// </summary>
        public int[] GetIndices()
        {
            return _indices;
        }
    }

    /// <summary>
    /// There is no Name or HasColorDiffuse-style property here, unlike AssimpNet's Material. A
    /// colour the file lacks keeps its default value.
    /// </summary>
    public class Material
    {
        private readonly List<TextureSlot> _textures = new List<TextureSlot>();

        public Color4D ColorAmbient { get; internal set; }
        public Color4D ColorDiffuse { get; internal set; }
        public Color4D ColorSpecular { get; internal set; }
        public float Shininess { get; internal set; }

        internal void AddTexture(TextureSlot slot)
        {
            _textures.Add(slot);
        }

        public TextureSlot[] GetAllMaterialTextures()
        {
            return _textures.ToArray();
        }
    }

    public class Light
    {
        public string Name { get; internal set; }
        public LightSourceType LightType { get; internal set; }
        public Vector3D Position { get; internal set; }
        public Vector3D Direction { get; internal set; }
        public float AttenuationConstant { get; internal set; }
        public float AttenuationLinear { get; internal set; }
        public float AttenuationQuadratic { get; internal set; }
        public Color3D ColorDiffuse { get; internal set; }
        public Color3D ColorSpecular { get; internal set; }
        public Color3D ColorAmbient { get; internal set; }
        public float AngleOuterCone { get; internal set; }
    }

    public class Camera
    {
        public string Name { get; internal set; }
        public float ClipPlaneNear { get; internal set; }
        public float ClipPlaneFar { get; internal set; }
    }

    public class Animation
    {
        public double DurationInTicks { get; internal set; }
        public double TicksPerSecond { get; internal set; }
        public List<NodeAnimationChannel> NodeAnimationChannels { get; } = new List<NodeAnimationChannel>();
    }

    public class NodeAnimationChannel
    {
        public string NodeName { get; internal set; }
        public List<VectorKey> PositionKeys { get; } = new List<VectorKey>();
        public List<QuaternionKey> RotationKeys { get; } = new List<QuaternionKey>();
        public List<VectorKey> ScalingKeys { get; } = new List<VectorKey>();
    }
}
