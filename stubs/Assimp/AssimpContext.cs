// Stand-in for AssimpNet's AssimpContext (AssimpNet is not served by NuGet): imports through the
// C API of Debian's libassimp5 and copies the imported scene into the classes of Types.cs.
// The offsets are those of libassimp 5.2's structs on 64-bit machines.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Assimp
{
    public class AssimpContext : IDisposable
    {
        private const string Library = "libassimp.so.5";
        private const int StringSize = 1028;
        private const int TextureTypeCount = 22;

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr aiImportFile([MarshalAs(UnmanagedType.LPStr)] string file, uint flags);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr aiImportFileFromMemory(byte[] buffer, uint length, uint flags, [MarshalAs(UnmanagedType.LPStr)] string hint);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern void aiReleaseImport(IntPtr scene);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr aiGetErrorString();

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int aiGetMaterialColor(IntPtr material, [MarshalAs(UnmanagedType.LPStr)] string key, uint type, uint index, out Color4D color);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int aiGetMaterialFloatArray(IntPtr material, [MarshalAs(UnmanagedType.LPStr)] string key, uint type, uint index, out float value, ref uint max);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint aiGetMaterialTextureCount(IntPtr material, int type);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int aiGetMaterialTexture(IntPtr material, int type, uint index, byte[] path, IntPtr mapping, out uint uvIndex, IntPtr blend, IntPtr op, IntPtr mapMode, IntPtr flags);

        public Scene ImportFile(string file, PostProcessSteps steps)
        {
            return Copy(aiImportFile(file, (uint)steps));
        }

        public Scene ImportFileFromStream(Stream stream, PostProcessSteps steps, string formatHint)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            var data = memory.ToArray();
            return Copy(aiImportFileFromMemory(data, (uint)data.Length, (uint)steps, formatHint ?? ""));
        }

        /// <summary>
        /// Empty here. AssimpNet's Dispose frees the context's property configs and detaches its IO
        /// system. In this stub each import frees its own native scene in Copy.
        /// </summary>
        public void Dispose()
        {
        }

        private static Scene Copy(IntPtr native)
        {
            // A failed import throws InvalidOperationException here, unlike AssimpNet, which
            // throws AssimpException.
            if (native == IntPtr.Zero)
                throw new InvalidOperationException("Assimp import failed: " + Marshal.PtrToStringAnsi(aiGetErrorString()));

            try
            {
                var scene = new Scene();
                // Embedded textures are not copied, unlike AssimpNet's Scene, which fills
                // Textures.
                foreach (var mesh in Array(native, 16, 24))
                    scene.Meshes.Add(ReadMesh(mesh));
                foreach (var material in Array(native, 32, 40))
                    scene.Materials.Add(ReadMaterial(material));
                foreach (var animation in Array(native, 48, 56))
                    scene.Animations.Add(ReadAnimation(animation));
                foreach (var light in Array(native, 80, 88))
                    scene.Lights.Add(ReadLight(light));
                // Cameras get only a name and clip planes here. AssimpNet's Camera also carries
                // position, direction, up vector, field of view and aspect ratio.
                foreach (var camera in Array(native, 96, 104))
                    scene.Cameras.Add(new Camera() { Name = ReadString(camera, 0), ClipPlaneNear = Float(camera, 1068), ClipPlaneFar = Float(camera, 1072) });
                scene.RootNode = ReadNode(Marshal.ReadIntPtr(native, 8));
                return scene;
            }
            finally
            {
                aiReleaseImport(native);
            }
        }

        /// <summary>
        /// The pointers of an array of pointers whose count and address lie at the given offsets.
        /// </summary>
        private static IntPtr[] Array(IntPtr owner, int countOffset, int arrayOffset)
        {
            var result = new IntPtr[Marshal.ReadInt32(owner, countOffset)];
            var array = Marshal.ReadIntPtr(owner, arrayOffset);
            for (int i = 0; i < result.Length; i++)
                result[i] = Marshal.ReadIntPtr(array, i * IntPtr.Size);
            return result;
        }

        private static float Float(IntPtr p, int offset)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(Marshal.ReadInt32(p, offset)), 0);
        }

        private static string ReadString(IntPtr p, int offset)
        {
            int length = Marshal.ReadInt32(p, offset);
            var bytes = new byte[length];
            Marshal.Copy(p + offset + 4, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        private static Vector3D ReadVector(IntPtr p, int offset)
        {
            return new Vector3D(Float(p, offset), Float(p, offset + 4), Float(p, offset + 8));
        }

        private static Color3D ReadColor(IntPtr p, int offset)
        {
            return new Color3D(Float(p, offset), Float(p, offset + 4), Float(p, offset + 8));
        }

        private static Node ReadNode(IntPtr p)
        {
            var m = new float[16];
            Marshal.Copy(p + 1028, m, 0, 16);
            var node = new Node()
            {
                Name = ReadString(p, 0),
                Transform = new Matrix4x4()
                {
                    A1 = m[0], A2 = m[1], A3 = m[2], A4 = m[3],
                    B1 = m[4], B2 = m[5], B3 = m[6], B4 = m[7],
                    C1 = m[8], C2 = m[9], C3 = m[10], C4 = m[11],
                    D1 = m[12], D2 = m[13], D3 = m[14], D4 = m[15]
                }
            };
            foreach (var child in Array(p, 1104, 1112))
                node.Children.Add(ReadNode(child));

            var meshes = Marshal.ReadIntPtr(p, 1128);
            for (int i = 0; i < Marshal.ReadInt32(p, 1120); i++)
                node.MeshIndices.Add(Marshal.ReadInt32(meshes, i * 4));
            return node;
        }

        private static void ReadVectors(IntPtr array, int count, System.Collections.Generic.List<Vector3D> into)
        {
            if (array == IntPtr.Zero)
                return;
            for (int i = 0; i < count; i++)
                into.Add(ReadVector(array, i * 12));
        }

        /// <summary>
        /// Vertex colours and bones are skipped here, and faces are flattened into one index array.
        /// AssimpNet's Mesh keeps VertexColorChannels, Bones and a Faces list.
        /// </summary>
        private static Mesh ReadMesh(IntPtr p)
        {
            int vertexCount = Marshal.ReadInt32(p, 4);
            var mesh = new Mesh()
            {
                // The primitive kinds only: libassimp 5 adds 0x10 to mark triangulated polygons.
                PrimitiveType = (PrimitiveType)(Marshal.ReadInt32(p, 0) & 0xF),
                MaterialIndex = Marshal.ReadInt32(p, 232),
                Name = ReadString(p, 236)
            };
            ReadVectors(Marshal.ReadIntPtr(p, 16), vertexCount, mesh.Vertices);
            ReadVectors(Marshal.ReadIntPtr(p, 24), vertexCount, mesh.Normals);
            ReadVectors(Marshal.ReadIntPtr(p, 32), vertexCount, mesh.Tangents);
            ReadVectors(Marshal.ReadIntPtr(p, 40), vertexCount, mesh.BiTangents);
            for (int channel = 0; channel < 8; channel++)
            {
                var coordinates = Marshal.ReadIntPtr(p, 112 + channel * IntPtr.Size);
                if (coordinates == IntPtr.Zero)
                    break;
                var list = new System.Collections.Generic.List<Vector3D>();
                ReadVectors(coordinates, vertexCount, list);
                mesh.TextureCoordinateChannels.Add(list);
            }

            var indices = new System.Collections.Generic.List<int>();
            var faces = Marshal.ReadIntPtr(p, 208);
            for (int i = 0; i < Marshal.ReadInt32(p, 8); i++)
            {
                var face = faces + i * 16;
                var faceIndices = Marshal.ReadIntPtr(face, 8);
                for (int j = 0; j < Marshal.ReadInt32(face, 0); j++)
                    indices.Add(Marshal.ReadInt32(faceIndices, j * 4));
            }
            mesh.SetIndices(indices.ToArray());
            return mesh;
        }

        private static Material ReadMaterial(IntPtr p)
        {
            var material = new Material();
            Color4D color;
            if (aiGetMaterialColor(p, "$clr.ambient", 0, 0, out color) == 0)
                material.ColorAmbient = color;
            if (aiGetMaterialColor(p, "$clr.diffuse", 0, 0, out color) == 0)
                material.ColorDiffuse = color;
            if (aiGetMaterialColor(p, "$clr.specular", 0, 0, out color) == 0)
                material.ColorSpecular = color;

            float value;
            uint max = 1;
            if (aiGetMaterialFloatArray(p, "$mat.shininess", 0, 0, out value, ref max) == 0)
                material.Shininess = value;

            var path = new byte[StringSize];
            for (int type = 1; type < TextureTypeCount; type++)
            {
                for (uint i = 0; i < aiGetMaterialTextureCount(p, type); i++)
                {
                    uint uvIndex;
                    if (aiGetMaterialTexture(p, type, i, path, IntPtr.Zero, out uvIndex, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
                        continue;
                    // Each slot keeps only the path and UV index. AssimpNet's TextureSlot also
                    // records the texture type and index, mapping, blend factor and wrap modes.
                    material.AddTexture(new TextureSlot() { FilePath = Encoding.UTF8.GetString(path, 4, BitConverter.ToInt32(path, 0)), UVIndex = (int)uvIndex });
                }
            }
            return material;
        }

        private static Light ReadLight(IntPtr p)
        {
            // AngleInnerCone is not read, unlike AssimpNet's Light, which has it.
            return new Light()
            {
                Name = ReadString(p, 0),
                LightType = (LightSourceType)Marshal.ReadInt32(p, 1028),
                Position = ReadVector(p, 1032),
                Direction = ReadVector(p, 1044),
                AttenuationConstant = Float(p, 1068),
                AttenuationLinear = Float(p, 1072),
                AttenuationQuadratic = Float(p, 1076),
                ColorDiffuse = ReadColor(p, 1080),
                ColorSpecular = ReadColor(p, 1092),
                ColorAmbient = ReadColor(p, 1104),
                AngleOuterCone = Float(p, 1120)
            };
        }

        private static Animation ReadAnimation(IntPtr p)
        {
            var animation = new Animation()
            {
                DurationInTicks = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(p, 1032)),
                TicksPerSecond = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(p, 1040))
            };
            // Mesh animation channels are not read; AssimpNet's Animation also has
            // MeshAnimationChannels.
            foreach (var c in Array(p, 1048, 1056))
            {
                var channel = new NodeAnimationChannel() { NodeName = ReadString(c, 0) };
                ReadVectorKeys(c, 1028, 1032, channel.PositionKeys);
                ReadVectorKeys(c, 1056, 1064, channel.ScalingKeys);
                var keys = Marshal.ReadIntPtr(c, 1048);
                for (int i = 0; i < Marshal.ReadInt32(c, 1040); i++)
                {
                    var key = keys + i * 24;
                    channel.RotationKeys.Add(new QuaternionKey()
                    {
                        Time = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(key, 0)),
                        Value = new Quaternion(Float(key, 8), Float(key, 12), Float(key, 16), Float(key, 20))
                    });
                }
                animation.NodeAnimationChannels.Add(channel);
            }
            return animation;
        }

        private static void ReadVectorKeys(IntPtr channel, int countOffset, int arrayOffset, System.Collections.Generic.List<VectorKey> into)
        {
            var keys = Marshal.ReadIntPtr(channel, arrayOffset);
            for (int i = 0; i < Marshal.ReadInt32(channel, countOffset); i++)
            {
                var key = keys + i * 24;
                into.Add(new VectorKey() { Time = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(key, 0)), Value = ReadVector(key, 8) });
            }
        }
    }
}
