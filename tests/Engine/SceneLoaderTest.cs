using System.IO;
using System.Linq;
using Archimedes;
using Archimedes.Lightning;
using Archimedes.Mesh;
using Archimedes.Resources;
using Archimedes.Scenes;
using OpenTK;
using Xunit;

namespace Underworld.Tests.Engine
{
    public class SceneLoaderTest
    {
        private static readonly string ModelPath = Path.Combine(Path.GetDirectoryName(typeof(SceneLoaderTest).Assembly.Location), "Data", "model.dae");

        [Fact]
        public void LoadsMeshesMaterialsLightsCameraAndAnimators()
        {
            var scene = Gl.Run(() => SceneLoader.Load(new FilePath(ModelPath), null));

            Assert.Equal("model", scene.Name);
            var triangle = scene.FindEntityByName("Triangle");
            var renderer = triangle.GetComponent<MeshRenderer>();
            Assert.NotNull(renderer);
            Assert.Equal(1f, renderer.Material.MaterialInfo.ColorDiffuse.R);
            Assert.Equal(0f, renderer.Material.MaterialInfo.ColorDiffuse.G);
            Assert.Equal(10f, renderer.Material.MaterialInfo.SpecularPower);
            // The second mesh of the node is drawn by an entity below it.
            Assert.Single(triangle.FindEntityThatContainsName(""), e => e.GetComponent<MeshRenderer>() != null);
            // A node whose name is part of a light's and of the camera's is neither.
            Assert.NotNull(scene.FindEntityByName("e").GetComponent<MeshRenderer>());
            // The ambient slot's checker.png is found beside the model.
            Assert.NotNull(renderer.Material.Textures.Single().Texture);

            Assert.Single(scene.Lights.OfType<SpotLight>());
            var point = scene.Lights.OfType<PointLight>().Single(l => !(l is SpotLight));
            Assert.Equal(new Vector3(1, 2, 3), point.Transform.Position);
            Assert.Equal(0.5f, point.Attenuation.Linear);
            Assert.Equal(new Vector3(1, 0, 0), point.DiffuseColor);
            Assert.Single(scene.Lights.OfType<DirectionalLight>());

            Assert.Equal("Eye", scene.Camera.Name);
            Assert.Equal(MathHelper.DegreesToRadians(25f), scene.Camera.Fov);
            Assert.NotNull(scene.CameraTransformLink);
            Assert.Equal(new Vector3(0, 0, 5), scene.CameraTransformLink.Transform.Transform.Position);

            var animator = scene.NodeAnimators.SelectMany(a => a).Single();
            Assert.Equal("Triangle", animator.Name);
            scene.Animate(1.0 * animator.TicksPerSecond);
            Assert.Equal(2, triangle.Transform.Position.X, 3);
        }

        [Fact]
        public void LoadsAStreamByItsFormatHintWithSlotPathsFromTheSlotAloneAndPolygonsAsTriangles()
        {
            // The point comes apart as a mesh before the triangles, and is skipped.
            var obj = new MemoryStream(System.Text.Encoding.ASCII.GetBytes("v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\np 1\nf 1 2 3 4\n"));
            // OFF puts its mesh on the root node.
            var off = new MemoryStream(System.Text.Encoding.ASCII.GetBytes("OFF\n3 1 0\n0 0 0\n1 0 0\n0 1 0\n3 0 1 2\n"));

            var scenes = Gl.Run(() =>
            {
                using (var dae = File.OpenRead(ModelPath))
                    return new[] { SceneLoader.Load(dae, "streamed", "dae", null), SceneLoader.Load(obj, "quad", "obj", null), SceneLoader.Load(off, "facet", "off", null) };
            });

            // checker.png is not in the working folder, so the slot loads no texture.
            Assert.Equal("streamed", scenes[0].Name);
            Assert.Empty(scenes[0].FindEntityByName("Triangle").GetComponent<MeshRenderer>().Material.Textures);
            Assert.Single(scenes[1].FindEntityThatContainsName("").Select(e => e.GetComponent<MeshRenderer>()).Where(r => r != null));
            Assert.NotNull(scenes[2].GetComponent<MeshRenderer>());
        }
    }
}
