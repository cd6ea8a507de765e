/*
 * Imports a model through Assimp, from a file path or a stream, and rebuilds it as an Archimedes
 * Scene with materials, meshes, lights, node animators, a camera and an entity tree. Both Load
 * overloads apply the same post-processing (triangulation, smooth normals, tangent space, joined
 * vertices, split large meshes, sorting by primitive type) and pass the result to Parse. Parse
 * runs the loaders in a fixed order. Materials and meshes become arrays indexed as Assimp numbers
 * them. Lights and the camera are placed on the scene before ParseTree, which picks out light and
 * camera nodes by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Archimedes.Animation;
using Archimedes.Lightning;
using Archimedes.Materials;
using Archimedes.Mesh;
using Archimedes.Scenes;
using Archimedes.Textures;
using Assimp;
using OpenTK;
using Scene = Archimedes.Scenes.Scene;
using Camera = Archimedes.Scenes.Camera;
using Material = Archimedes.Materials.Material;
using Node = Assimp.Node;

namespace Archimedes.Resources
{
    public static class SceneLoader
    {
        /// <summary>
        /// A stream has no file extension, so formatHint tells Assimp which importer to use.
        /// </summary>
        public static Scene Load(Stream stream, string name, string formatHint, IShaderProgram materialProgram)
        {
            using (var importer = new AssimpContext())
            {
                var sceneModel = importer.ImportFileFromStream(stream, PostProcessSteps.CalculateTangentSpace |
                                                                       PostProcessSteps.JoinIdenticalVertices |
                                                                       PostProcessSteps.Triangulate |
                                                                       PostProcessSteps.GenerateSmoothNormals |
                                                                       PostProcessSteps.SplitLargeMeshes |
                                                                       PostProcessSteps.SortByPrimitiveType,
                    formatHint);

                return Parse(sceneModel, name, new FilePath(""), materialProgram);
            }
        }

        public static Scene Load(FilePath filePath, IShaderProgram materialProgram)
        {
            using (var importer = new AssimpContext())
            {
                var sceneModel = importer.ImportFile(filePath.FullName, PostProcessSteps.CalculateTangentSpace |
                                                                        PostProcessSteps.JoinIdenticalVertices |
                                                                        PostProcessSteps.Triangulate |
                                                                        PostProcessSteps.GenerateSmoothNormals |
                                                                        PostProcessSteps.SplitLargeMeshes |
                                                                        PostProcessSteps.SortByPrimitiveType);

                // The scene is named after the file without its extension, and the path is passed
                // along so material textures are resolved relative to the scene file.
                return Parse(sceneModel, filePath.NameWithoutExtension, filePath, materialProgram);
            }
        }

        private static Scene Parse(Assimp.Scene sceneModel, string name, FilePath resourceFilePath, IShaderProgram materialProgram)
        {
            var scene = new Scene(name);
            // ToArray runs the lazy iterator once, so each material is built a single time, and
            // materials[i] is Assimp material i, which mesh MaterialIdx values point at.
            var materials = LoadMaterials(sceneModel, scene, resourceFilePath, materialProgram).ToArray();
            // Each mesh is uploaded while this array is built. Skipped meshes keep their slot as
            // null, so node mesh indices still line up.
            var meshes = LoadMeshes(sceneModel, scene).ToArray();
            // These must run before ParseTree, because ParseTree finds light and camera nodes by
            // looking up their names on the scene.
            LoadLights(sceneModel, scene);
            LoadAnimators(sceneModel, scene);
            LoadCameras(sceneModel, scene);
            ParseTree(scene, meshes, materials, scene, sceneModel.RootNode);
            // The root node's own meshes go on the scene, since ParseTree attaches only those of
            // the children.
            foreach (var meshIdx in sceneModel.RootNode.MeshIndices)
                AddMeshRenderer(scene, meshes[meshIdx], materials);
            // ParseTree applies only child-node transforms, so the root node's transform is put on
            // the scene itself.
            scene.Transform.Matrix = sceneModel.RootNode.Transform.ConvertToTKMatrix(); //Store transforms in scene
            return scene;
        }

        private static void LoadCameras(Assimp.Scene sceneModel, Scene scene)
        {
            if (!sceneModel.HasCameras)
                return;

            var cameraInfo = sceneModel.Cameras.First(); //use only the first camera as the main camera
            // Only the clip planes come from the imported camera. The field of view is fixed at 25
            // degrees and the aspect at 1.
            scene.Camera = new Camera(cameraInfo.Name, MathHelper.DegreesToRadians(25f), 1, cameraInfo.ClipPlaneNear,
                cameraInfo.ClipPlaneFar);
        }

        private static IEnumerable<Material> LoadMaterials(Assimp.Scene sceneModel, Scene model, FilePath toSceneFile, IShaderProgram materialProgram)
        {
            // The loop index becomes the material's index, matching the position it takes in the
            // array built by Parse.
            for (int materialIdx = 0; materialIdx < sceneModel.Materials.Count; materialIdx++)
            {
                Assimp.Material material = sceneModel.Materials[materialIdx];
                var materialInfo = new MaterialInfo()
                {
                    ColorAmbient = material.ColorAmbient.ConvertToTk(),
                    ColorDiffuse = material.ColorDiffuse.ConvertToTk(),
                    ColorSpecular = material.ColorSpecular.ConvertToTk(),
                    SpecularPower = material.Shininess
                };

                yield return  new Material(materialProgram, materialIdx, materialInfo, LoadTexturesFromMaterial(material, materialIdx, toSceneFile));
            }
        }

        private static IEnumerable<TextureMaterial> LoadTexturesFromMaterial(Assimp.Material material, int materialIdx, FilePath filePath)
        {
            var textureSlots = material.GetAllMaterialTextures();
            foreach (TextureSlot textureSlot in textureSlots)
            {
                // The slot path is joined by plain string concatenation onto the scene file's
                // RelativePathDirectory, so it is read as relative to the scene file.
                var texturePath = new FilePath(filePath.RelativePathDirectory + textureSlot.FilePath);

                ITexture texture = null;
                // A texture that fails to load is logged and left out. The material then just
                // lacks that slot, and the import still succeeds.
                try
                {
                    texture = TextureLoader.Load(texturePath, ClampMode.ClampToEdge);
                }
                catch (Exception)
                {
                    Logger.WriteLine("Couldn't load texture: " + texturePath.FullName);
                }


                if (texture != null)
                    yield return new TextureMaterial(materialIdx, texture, textureSlot.UVIndex);
            }
        }

        /// <summary>
        /// Walks the children of node depth first and attaches what it builds under entity. A child
        /// named like a scene light only folds its transform into that light, which stays on the
        /// scene. A camera node gets a CameraTransformNode. Any other node becomes an Entity that
        /// carries its meshes. The meshes of light nodes and camera nodes are not attached.
        /// </summary>
        private static void ParseTree(Scene scene, Mesh.Mesh[] meshes, Material[] materials, Entity entity, Node node)
        {
            foreach (var childNode in node.Children)
            {
                BaseLight light;
                if (scene.TryGetLight(childNode.Name, out light)) //node is a light node, transform light with current matrix 
                {
                    // The node transform is combined with the light's existing matrix rather than
                    // replacing it. For point lights, that matrix already holds the position set
                    // in LoadLights.
                    light.Transform.Matrix = childNode.Transform.ConvertToTKMatrix() * light.Transform.Matrix;
                    // Recursing with the same entity attaches the light node's children to the
                    // current parent, not under the light.
                    ParseTree(scene, meshes, materials, entity, childNode);
                }
                else if (scene.Camera != null && childNode.Name.Contains(scene.Camera.Name)) //node is a camera node
                {
                    // The post-rotation helper gets no CameraTransformNode of its own, and its
                    // children attach to the current entity.
                    if (childNode.Name.Contains("_$AssimpFbx$_PostRotation"))
                    {
                        ParseTree(scene, meshes, materials, entity, childNode);
                    }
                    else
                    {
                        var transformNode = new CameraTransformNode(childNode.Name, scene.Camera);
                        transformNode.Transform.Matrix = childNode.Transform.ConvertToTKMatrix();
                        entity.AddChild(transformNode);

                        // Only the first camera node found is linked to the camera. Later helper
                        // nodes nest below it because the recursion passes transformNode as their
                        // parent.
                        if (scene.CameraTransformLink == null)
                            scene.CameraTransformLink = new CameraTransformLink(scene.Camera, transformNode);

                        ParseTree(scene, meshes, materials, transformNode, childNode);
                    }

                }
                else //no special node, create entity and add meshes
                {
                    var child = new Entity(childNode.Name);
                    if (childNode.HasMeshes)
                    {
                        // A null entry from a skipped non-triangle mesh is ignored by
                        // AddMeshRenderer.
                        foreach (var meshIdx in childNode.MeshIndices)
                        {
                            Mesh.Mesh mesh = meshes[meshIdx];
                            AddMeshRenderer(child, mesh, materials);
                        }
                    }


                    // Assimp node transforms are relative to the parent node, so this is the local
                    // matrix under entity.
                    child.Transform.Matrix = childNode.Transform.ConvertToTKMatrix();
                    entity.AddChild(child);
                    ParseTree(scene, meshes, materials, child, childNode);

                }
            }
        }

        /// <summary>
        /// An entity holds one MeshRenderer, so each further mesh of a node gets an entity of its
        /// own below it. A mesh's index lines up with its Assimp index; the non-triangle meshes
        /// that LoadMeshes skips hold their places as null and get nothing.
        /// </summary>
        private static void AddMeshRenderer(Entity entity, Mesh.Mesh mesh, Material[] materials)
        {
            if (mesh == null)
                return;
            if (entity.GetComponent<MeshRenderer>() != null)
                entity.AddChild(entity = new Entity(mesh.Name));
            // Indexing materials by mesh.MaterialIdx relies on the material array keeping Assimp's
            // material order.
            entity.AddComponent(new MeshRenderer(mesh.Name + "Renderer", mesh, materials[mesh.MaterialIdx]));
        }

        private static void LoadLights(Assimp.Scene extScene, Scene scene)
        {
            // Light types other than spot, point and directional are skipped. No light of that
            // name is then added, so ParseTree treats such a node as an ordinary entity.
            foreach (var light in extScene.Lights)
            {
                if (light.LightType == LightSourceType.Spot)
                {
                    var spotLight = new SpotLight(light.Name);
                    // Only the outer cone angle sets the cutoff. No position or direction is set
                    // for spot lights here, so their placement comes from their node in ParseTree.
                    spotLight.SetCutoff(light.AngleOuterCone);
                    spotLight.AmbientColor = light.ColorAmbient.ConvertToTk();
                    spotLight.DiffuseColor = light.ColorDiffuse.ConvertToTk();
                    spotLight.SpecularColor = light.ColorSpecular.ConvertToTk();
                    spotLight.Attenuation.Constant = light.AttenuationConstant;
                    spotLight.Attenuation.Linear = light.AttenuationLinear;
                    // Assimp's quadratic attenuation term is stored as Exp.
                    spotLight.Attenuation.Exp = light.AttenuationQuadratic;
                    scene.AddChild(spotLight);
                }
                else if (light.LightType == LightSourceType.Point)
                {
                    var pointLight = new PointLight(light.Name);
                    // Point lights take Assimp's position here, and ParseTree later combines it
                    // with the node transform.
                    pointLight.Transform.Position = light.Position.ConvertToTk();
                    pointLight.AmbientColor = light.ColorAmbient.ConvertToTk();
                    pointLight.DiffuseColor = light.ColorDiffuse.ConvertToTk();
                    pointLight.SpecularColor = light.ColorSpecular.ConvertToTk();
                    pointLight.Attenuation.Linear = light.AttenuationLinear;
                    pointLight.Attenuation.Exp = light.AttenuationQuadratic;
                    pointLight.Attenuation.Constant = light.AttenuationConstant;
                    scene.AddChild(pointLight);
                }
                else if (light.LightType == LightSourceType.Directional)
                {
                    var directionalLight = new DirectionalLight(light.Name);
                    directionalLight.AmbientColor = light.ColorAmbient.ConvertToTk();
                    directionalLight.DiffuseColor = light.ColorDiffuse.ConvertToTk();
                    directionalLight.SpecularColor = light.ColorSpecular.ConvertToTk();
                    directionalLight.Direction = light.Direction.ConvertToTk();
                    scene.AddChild(directionalLight);
                }
            }
        }

        private static void LoadAnimators(Assimp.Scene extScene, Scene scene)
        {
            foreach (var animation in extScene.Animations)
            {
                foreach (var nodeAnimationChannel in animation.NodeAnimationChannels)
                {
                    // The key sequences are passed as lazy Select queries and are converted only
                    // when enumerated. Each channel of each animation becomes its own animator,
                    // with that animation's duration and tick rate.
                    var nodeAnimator = new NodeAnimator(nodeAnimationChannel.NodeName,
                        nodeAnimationChannel.RotationKeys.Select(r => new Animation.QuaternionKey() { Time = r.Time, Value = r.Value.ConvertToTk() }),
                        nodeAnimationChannel.PositionKeys.Select(p => new Animation.PositionKey() { Time = p.Time, Value = p.Value.ConvertToTk() }),
                        nodeAnimationChannel.ScalingKeys.Select(s => new Animation.ScaleKey() { Time = s.Time, Value = s.Value.ConvertToTk() }),
                        animation.DurationInTicks, animation.TicksPerSecond);

                    scene.AddNodeAnimator(nodeAnimator);
                }
            }
        }

        private static IEnumerable<Mesh.Mesh> LoadMeshes(Assimp.Scene extScene, Scene scene)
        {
            foreach (var extMesh in extScene.Meshes)
            {
                // Non-triangle meshes yield null instead of being dropped, which keeps the
                // sequence aligned with Assimp mesh indices. After Triangulate and
                // SortByPrimitiveType, these are point and line meshes.
                if (extMesh.PrimitiveType != PrimitiveType.Triangle)
                {
                    yield return null;
                    continue;
                }

                var mesh = new Mesh.Mesh(extMesh.Name, extMesh.MaterialIndex);
                mesh.SetIndices(extMesh.GetIndices());
                mesh.SetVertexData(AttributeLocation.VertexPosition, ConvertVector3DsToFloats(extMesh.Vertices));
                // Texture coordinate channel i goes to TexCoord0 + i, so the enum values for
                // these attributes must be consecutive. All three components are copied, including
                // W for 2D coordinates.
                for (var i = 0; i < extMesh.TextureCoordinateChannelCount; i++)
                    mesh.SetVertexData((AttributeLocation)((int)AttributeLocation.TexCoord0 + i),
                        ConvertVector3DsToFloats(extMesh.TextureCoordinateChannels[i]));

                if (extMesh.HasNormals)
                    mesh.SetVertexData(AttributeLocation.Normal, ConvertVector3DsToFloats(extMesh.Normals));

                // Assimp fills the tangent basis only when CalculateTangentSpace could compute it,
                // which needs normals and texture coordinates.
                if (extMesh.HasTangentBasis)
                {
                    mesh.SetVertexData(AttributeLocation.Tangent, ConvertVector3DsToFloats(extMesh.Tangents));
                    mesh.SetVertexData(AttributeLocation.BiTangent, ConvertVector3DsToFloats(extMesh.BiTangents));
                }

                // Upload comes after the indices and every attribute are set.
                mesh.Upload();
                yield return mesh;
            }
        }

        /// <summary>
        /// Flattens the vectors into consecutive X, Y, Z triples. For example, two vectors give six
        /// floats [x0, y0, z0, x1, y1, z1], and an empty list gives an empty array.
        /// </summary>
        private static float[] ConvertVector3DsToFloats(IReadOnlyList<Vector3D> vectors)
        {
            var floats = new float[(vectors.Count) * 3];

            for (int i = 0; i < vectors.Count; i++)
            {
                floats[i * 3] = vectors[i].X;
                floats[i * 3 + 1] = vectors[i].Y;
                floats[i * 3 + 2] = vectors[i].Z;
            }

            return floats;
        }
    }
}
