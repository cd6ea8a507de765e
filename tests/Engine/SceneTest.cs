/*
 * Tests for the engine's entity tree, components, camera and lights, and the renderer's passes.
 * Most tests build entities and scenes directly and read what reaches shaders through a
 * CommonShaderVars copied into RecordingVars. The renderer test also draws on the shared GL thread
 * through Gl.Run and reads pixels and textures back. Origin turns an absolute matrix into the
 * point it maps the local origin to, so positions can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Archimedes;
using Archimedes.Lightning;
using Archimedes.Materials;
using Archimedes.Math;
using Archimedes.Mesh;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Scenes;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace Underworld.Tests.Engine
{
    public class SceneTest
    {
        /// <summary>
        /// The world point the matrix maps the local origin to, which is the matrix's translation
        /// after any rotation above it.
        /// </summary>
        internal static Vector3 Origin(Matrix4 matrix)
        {
            return Vector3.TransformPosition(Vector3.Zero, matrix);
        }

        [Fact]
        public void AbsoluteTransformsCompoundDownTheTreeAndFollowAParentsChange()
        {
            var root = new Entity("Root");
            var child = new Entity("Child");
            var grandchild = new Entity("Grandchild");
            root.AddChild(child);
            child.AddChild(grandchild);
            root.Transform.Position = new Vector3(1, 0, 0);
            child.Transform.Rotation = Quaternion.FromAxisAngle(Vector3.UnitZ, MathHelper.PiOver2);
            grandchild.Transform.Position = new Vector3(2, 0, 0);

            // The grandchild's (2, 0, 0) is turned a quarter turn about Z by the child, giving (0,
            // 2, 0), then moved by the root's (1, 0, 0), giving (1, 2, 0).
            var position = Origin(grandchild.GetAbsoluteTransform());
            Assert.Equal(1, position.X, 4);
            Assert.Equal(2, position.Y, 4);

            // With the root at (0, 0, 3) the same chain gives (0, 2, 3), so X drops to 0 and Z
            // becomes 3.
            root.Transform.Position = new Vector3(0, 0, 3);
            position = Origin(grandchild.GetAbsoluteTransform());
            Assert.Equal(0, position.X, 4);
            Assert.Equal(3, position.Z, 4);

            // Setting the position to the value it already has must leave Version unchanged.
            var version = root.Transform.Version;
            root.Transform.Position = new Vector3(0, 0, 3);
            Assert.Equal(version, root.Transform.Version);

            // A change above shows below, whoever reads first.
            root.Transform.Position = new Vector3(2, 0, 0);
            // The child is read before the grandchild; with the root at (2, 0, 0) the grandchild
            // ends at (2, 2, 0).
            Assert.Equal(2, Origin(child.GetAbsoluteTransform()).X, 4);
            position = Origin(grandchild.GetAbsoluteTransform());
            Assert.Equal(2, position.X, 4);
            Assert.Equal(0, position.Z, 4);
            Assert.Same(grandchild, root.FindEntityByName("Grandchild"));
            // The substring match leaves out "Root" and is expected to list the child before the
            // grandchild.
            Assert.Equal(new[] { child, grandchild }, root.FindEntityThatContainsName("hild").ToArray());
        }

        /// <summary>
        /// Counts OnUpdate calls, to show the entity forwards updates to the components it holds.
        /// </summary>
        private class Counter : Component
        {
            public int Updates;

            public override void OnUpdate(double dt)
            {
                Updates++;
            }
        }

        [Fact]
        public void ComponentsAreFoundByTypeAndByInterface()
        {
            var entity = new Entity("E");
            var renderer = new MeshRenderer("R", null, null);
            entity.AddComponent(renderer);
            Assert.Same(renderer, entity.GetComponent<MeshRenderer>());
            // A lookup by interface finds the same component as a lookup by its concrete type.
            Assert.Same(renderer, entity.GetComponent<IComponent>());
            Assert.Null(entity.GetComponent<Material>());
            Assert.Same(entity, renderer.Owner);
            // A second component of a type already on the entity is rejected.
            Assert.Throws<ArgumentException>(() => entity.AddComponent(new MeshRenderer("R2", null, null)));

            // A derived component's own hooks run.
            var counter = new Counter();
            entity.AddComponent(counter);
            entity.OnUpdate(0.1);
            Assert.Equal(1, counter.Updates);
        }

        [Fact]
        public void TheLinkedCameraSetsVpMatAndCameraPosAndFollowsTheAspectRatio()
        {
            var camera = new Camera("Eye");
            var scene = new Scene("S") { Camera = camera };
            var node = new CameraTransformNode("EyeNode", camera);
            node.Transform.Position = new Vector3(0, 0, 5);
            scene.AddChild(node);
            scene.CameraTransformLink = new CameraTransformLink(camera, node);

            var vars = new CommonShaderVars();
            // A 200 x 100 draw size is expected to set the camera's aspect to 200 / 100 = 2.
            scene.OnDraw(new DrawArgs(vars, Color4.Black, new Size2(200, 100)));
            var recorded = new RecordingVars();
            // The draw's shader values are copied into RecordingVars so they can be read back by
            // name.
            vars.CloneTo(recorded);

            Assert.Equal(2f, camera.Aspect);
            Assert.Equal(new Vector3(0, 0, 5), recorded["cameraPos"]);
            // The world origin is taken to clip space; after the divide by W it must land at the
            // screen centre, 0 on X and Y.
            var clip = Vector4.Transform(new Vector4(0, 0, 0, 1), (Matrix4)recorded["vpMat"]);
            Assert.Equal(0, clip.X / clip.W, 4);
            Assert.Equal(0, clip.Y / clip.W, 4);
            Assert.Equal(camera.ViewProjMatrix, recorded["vpMat"]);

            var light = new PointLight("Lamp");
            scene.AddChild(light);
            BaseLight found;
            Assert.True(scene.TryGetLight("Lamp", out found));
            Assert.Same(light, found);
            // Light names must be unique within a scene.
            Assert.Throws<ArgumentException>(() => scene.AddChild(new PointLight("Lamp")));
        }

        [Fact]
        public void LightManagerSendsEachLightUnderItsNamesAndTakesOneDirectionalLight()
        {
            var manager = new LightManager();
            // The manager holds a single directional light; a second is refused below.
            manager.AddLight(new DirectionalLight { Direction = new Vector3(0, -1, 0), DiffuseColor = new Vector3(1, 0, 0) });
            var point = new PointLight { DiffuseColor = new Vector3(0, 1, 0) };
            point.Transform.Position = new Vector3(1, 2, 3);
            point.Attenuation.Linear = 0.5f;
            manager.AddLight(point);
            // CreateShadow is expected to be sent as the integer 1.
            var spot = new SpotLight { CreateShadow = true };
            // The test expects a cutoff of 0 to be sent as 1.
            spot.SetCutoff(0);
            // A spot light moves and turns with its parent.
            var holder = new Entity("Holder");
            holder.Transform.Position = new Vector3(0, 4, 0);
            holder.Transform.Rotation = Quaternion.FromAxisAngle(Vector3.UnitZ, MathHelper.PiOver2);
            holder.AddChild(spot);
            manager.AddLight(spot);
            // Adding a second directional light throws.
            Assert.Throws<InvalidOperationException>(() => manager.AddLight(new DirectionalLight()));

            var vars = new RecordingVars();
            manager.Use(vars);
            Assert.Equal(new Vector3(0, -1, 0), vars["directionalLight.Direction"]);
            Assert.Equal(new Vector3(1, 0, 0), vars["directionalLight.BaseLight.DiffuseColor"]);
            Assert.Equal(1, vars["numPointLights"]);
            Assert.Equal(new Vector3(1, 2, 3), vars["pointLights[0].Position"]);
            Assert.Equal(0.5f, vars["pointLights[0].Atten.Linear"]);
            Assert.Equal(1, vars["numSpotLights"]);
            Assert.Equal(1f, vars["spotLights[0].Cutoff"]);
            Assert.Equal(1, vars["spotLights[0].CreateShadow"]);
            // The spot has no position of its own, so it reports the holder's (0, 4, 0).
            Assert.Equal(new Vector3(0, 4, 0), vars["spotLights[0].BaseLight.Position"]);
            // The holder's quarter turn about Z is expected to give a direction of X -1 and Y 0.
            var direction = (Vector3)vars["spotLights[0].Direction"];
            Assert.Equal(-1, direction.X, 4);
            Assert.Equal(0, direction.Y, 4);
            Assert.Single(manager.SpotLights);
            Assert.Single(manager.PointLights);
        }

        /// <summary>
        /// Transforms each vertex by vpMat and then mMat, so with vpMat the identity a mesh is
        /// drawn straight in clip space.
        /// </summary>
        private const string VertexSource = @"#version 330
layout(location = 0) in vec3 position;
uniform mat4 vpMat;
uniform mat4 mMat;
void main()
{
    gl_Position = vpMat * mMat * vec4(position, 1);
}
";

        /// <summary>
        /// Fills every fragment with the material's diffuse colour.
        /// </summary>
        private const string FragmentSource = @"#version 330
uniform vec4 colorDiffuse;
out vec4 fragColor;
void main()
{
    fragColor = colorDiffuse;
}
";

        /// <summary>
        /// Appends its name and the scene's name to a list shared by all passes, so their call
        /// order can be checked.
        /// </summary>
        private class RecordingPass : IPass
        {
            private readonly List<string> _order;
            private readonly string _name;

            public RecordingPass(List<string> order, string name)
            {
                _order = order;
                _name = name;
            }

            public void Render(Scene scene, DrawArgs drawArgs)
            {
                _order.Add(_name + " " + scene.Name);
            }
        }

        [Fact]
        public void RendererRunsItsPassesInOrderOrADefaultPassThatDrawsMeshRenderers()
        {
            var order = new List<string>();
            var passes = new Renderer(new Scene("S"));
            passes.AddPass(new RecordingPass(order, "first"));
            passes.AddPass(new RecordingPass(order, "second"));
            passes.OnDraw(new DrawArgs(new CommonShaderVars(), Color4.Black, new Size2(1, 1)));
            // Passes run in the order they were added, each receiving the renderer's scene.
            Assert.Equal(new[] { "first S", "second S" }, order);

            // Only the lights of the scene last assigned are sent, however often it is assigned.
            var lit = new Scene("Lit");
            lit.AddChild(new DirectionalLight());
            lit.AddChild(new PointLight());
            passes.Scene = lit;
            // Assigning the same scene twice must not register its lights twice, so one point
            // light is sent.
            passes.Scene = lit;
            var lightVars = new CommonShaderVars();
            passes.OnDraw(new DrawArgs(lightVars, Color4.Black, new Size2(1, 1)));
            var sent = new RecordingVars();
            lightVars.CloneTo(sent);
            Assert.Equal(1, sent["numPointLights"]);

            var result = Gl.Run(() =>
            {
                var program = GpuObjectsTest.Program(VertexSource, FragmentSource);
                var material = new Material(program, 0, new MaterialInfo { ColorDiffuse = new Color4(0f, 0f, 1f, 1f) });
                var scene = new Scene("Ball");
                var ball = new Entity("Ball");
                ball.AddComponent(new MeshRenderer("BallRenderer", new Sphere("Sphere", 0.5f, 16, 16), material));
                scene.AddChild(ball);

                var vars = new CommonShaderVars();
                // An identity vpMat puts the radius 0.5 sphere at the centre of clip space,
                // covering the middle pixel but not the corners.
                var vpMat = Matrix4.Identity;
                vars.SetShaderVarMatrix4("vpMat", ref vpMat);
                // Red is the clear colour, so any pixel the sphere misses reads red.
                var args = new DrawArgs(vars, new Color4(1f, 0f, 0f, 1f), new Size2(Gl.Width, Gl.Height));
                // The GL state is reset first, since the previous test on the shared context may
                // have left other settings.
                Gl.ResetState();
                GL.Enable(EnableCap.DepthTest);

                // With no passes added the renderer draws the scene's mesh renderers itself.
                new Renderer(scene).OnDraw(args);
                var screen = new[] { Gl.ReadPixels(Gl.Width / 2, Gl.Height / 2, 1, 1), Gl.ReadPixels(2, 2, 1, 1) };

                // This pass draws into its own colour texture and depth buffer instead of the
                // window.
                var toTexture = new DefaultPass(true);
                toTexture.Render(scene, args);
                var color = GpuObjectsTest.Read<float>(toTexture.ColorTexture, PixelFormat.Rgba, PixelType.Float, Gl.Width * Gl.Height * 4);
                var depth = GpuObjectsTest.Read<float>(toTexture.DepthBuffer, PixelFormat.DepthComponent, PixelType.Float, Gl.Width * Gl.Height);
                // Row-major index of the middle pixel: 128 * 256 + 128 = 32896 on the 256 x 256
                // window, times 4 floats for colour.
                int centre = Gl.Height / 2 * Gl.Width + Gl.Width / 2;
                return new object[] { screen, color.Skip(centre * 4).Take(4).ToArray(), color.Take(4).ToArray(), depth[centre], depth[0] };
            });

            var pixels = (byte[][])result[0];
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, pixels[0]);
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, pixels[1]);
            Assert.Equal(new[] { 0f, 0f, 1f, 1f }, result[1]);
            Assert.Equal(new[] { 1f, 0f, 0f, 1f }, result[2]);
            // The sphere at the centre writes a depth below 0.9, while the uncovered corner keeps
            // the cleared depth of 1.
            Assert.InRange((float)result[3], 0f, 0.9f);
            Assert.Equal(1f, (float)result[4]);
        }
    }
}
