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
        [Fact]
        public void LoadsMeshesMaterialsLightsCameraAndAnimators()
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(SceneLoaderTest).Assembly.Location), "Data", "model.dae");

            var scene = Gl.Run(() => SceneLoader.Load(new FilePath(path), null));

            Assert.Equal("model", scene.Name);
            var triangle = scene.FindEntityByName("Triangle");
            var renderer = triangle.GetComponent<MeshRenderer>();
            Assert.NotNull(renderer);
            Assert.Equal(1f, renderer.Material.MaterialInfo.ColorDiffuse.R);
            Assert.Equal(0f, renderer.Material.MaterialInfo.ColorDiffuse.G);

            Assert.Single(scene.Lights.OfType<SpotLight>());
            var point = scene.Lights.OfType<PointLight>().Single(l => !(l is SpotLight));
            Assert.Equal(new Vector3(1, 2, 3), point.Transform.Position);
            Assert.Equal(0.5f, point.Attenuation.Linear);
            Assert.Single(scene.Lights.OfType<DirectionalLight>());

            Assert.Equal("Eye", scene.Camera.Name);
            Assert.Equal(MathHelper.DegreesToRadians(25f), scene.Camera.Fov);
            Assert.NotNull(scene.CameraTransformNode);
            Assert.Equal(new Vector3(0, 0, 5), scene.CameraTransformNode.Transform.Transform.Position);

            var animator = scene.NodeAnimators.SelectMany(a => a).Single();
            Assert.Equal("Triangle", animator.Name);
            scene.Animate(1.0 * animator.TicksPerSecond);
            Assert.Equal(2, triangle.Transform.Position.X, 3);
        }
    }
}
