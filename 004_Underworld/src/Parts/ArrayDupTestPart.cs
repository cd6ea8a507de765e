/*
 * Builds a lit scene of spheres once, on the first Init. Ten sphere renderers share one mesh and
 * one material, and an ArrayRepeater joins them with a step entity. That chain goes into a second
 * ArrayRepeater with a count of six. Run rewrites both step transforms from the sync time each
 * frame, then updates and draws through the Renderer, so the arrangement moves while the scene
 * graph stays fixed.
 */
using System;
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
using Socrates;

namespace Underworld.Parts
{
    /// <summary>
    /// Demo part that tests the array entities: a chain of spheres whose base transform compounds
    /// link by link, and a repeater of that chain, both turning with time.
    /// </summary>
    public class ArrayDupTestPart : IDemoPart
    {
        /// <summary>
        /// Positions each vertex by the model and view-projection matrices and turns its normal by
        /// normMat for the fragment stage's lighting.
        /// </summary>
        private const string VertShaderSrc = @"#version 330
layout(location = 0) in vec3 position;
layout(location = 1) in vec3 normal;

uniform mat4 vpMat;
uniform mat4 mMat;
uniform mat3 normMat;

out vec3 outNormal;

void main()
{
    gl_Position = vpMat * mMat * vec4(position, 1);
    outNormal = normMat * normal;
}
";

        /// <summary>
        /// Lambert lighting from one directional light: ambient plus diffuse times the cosine
        /// between the normal and the reversed light direction, clamped at 0, with no specular term
        /// and alpha fixed at 1. Example: a normal facing the light gives diffuse 1, so the light
        /// is 0.2 + 0.8 = 1 and the sphere shows its full orange.
        /// </summary>
        private const string FragShaderSrc = @"#version 330
struct BaseLight
{
    vec3 AmbientColor;
    vec3 DiffuseColor;
    vec3 SpecularColor;
};

struct DirectionalLight
{
    vec3 Direction;
    BaseLight BaseLight;
};

uniform DirectionalLight directionalLight;
uniform vec4 colorDiffuse;

in vec3 outNormal;

out vec4 fragColor;

void main()
{
    float diffuse = max(dot(normalize(outNormal), -normalize(directionalLight.Direction)), 0);
    vec3 light = directionalLight.BaseLight.AmbientColor + directionalLight.BaseLight.DiffuseColor * diffuse;
    fragColor = vec4(colorDiffuse.rgb * light, 1);
}
";

        /// <summary>
        /// Ten sphere renderers are created per chain.
        /// </summary>
        private const int ChainLength = 10;
        /// <summary>
        /// Also sets the base angle of the repeat step: 2π / 6 ≈ 1.047 rad, a sixth of a turn.
        /// </summary>
        private const int RepeatCount = 6;

        /// <summary>
        /// Called once in Init; the camera it returns is moved to z = 30 and placed in the scene.
        /// </summary>
        private readonly Func<Camera> _camera;
        /// <summary>
        /// Reused every frame; Run overwrites its values before each draw.
        /// </summary>
        private readonly CommonShaderVars _shaderVars = new CommonShaderVars();
        /// <summary>
        /// Not added to the scene; Init hands both step entities to the repeaters, and Run sets
        /// their transforms each frame.
        /// </summary>
        private readonly Entity _chainStep = new Entity("ChainStep");
        private readonly Entity _repeatStep = new Entity("RepeatStep");
        /// <summary>
        /// Null until Init, so Run must not come first; DemoPartsManager calls Init before the
        /// first Run.
        /// </summary>
        private Renderer _renderer;

        public ArrayDupTestPart(Func<Camera> camera)
        {
            _camera = camera;
        }

        public void Init()
        {
            var program = ShaderProgram.CreateProgram();
            program.Attach(ShaderProgram.CreateShader(ShaderType.VertexShader, VertShaderSrc));
            program.Attach(ShaderProgram.CreateShader(ShaderType.FragmentShader, FragShaderSrc));
            program.Link();
            var material = new Material(program, 0, new MaterialInfo { ColorDiffuse = new Color4(1f, 0.6f, 0.2f, 1f) });
            var sphere = new Sphere("Sphere", 0.5f, 12, 16);

            var chain = new ArrayRepeater("Chain", _chainStep,
                Enumerable.Range(0, ChainLength).Select(i => new MeshRenderer("Sphere" + i, sphere, material)).ToArray());
            var repeats = new ArrayRepeater("Repeats", _repeatStep, chain, RepeatCount);

            var camera = _camera();
            camera.Transform.Position = new Vector3(0, 0, 30);
            var scene = new Scene("ArrayDupTest") { Camera = camera };
            scene.AddChild(new DirectionalLight("DirectionalLight")
            {
                Direction = Vector3.Normalize(new Vector3(-0.5f, -0.5f, -1f)),
                AmbientColor = new Vector3(0.2f),
                DiffuseColor = new Vector3(0.8f)
            });
            scene.AddChild(repeats);
            _renderer = new Renderer(scene);
        }

        public void Run(IWindow window, double dt, double time)
        {
            // Each link of the chain moves and turns by this step once more than the link before.
            _chainStep.Transform.Position = new Vector3(1.2f, 0, 0);
            _chainStep.Transform.Rotation = Quaternion.FromAxisAngle(Vector3.UnitZ, (float)System.Math.Sin(time) * 0.4f);
            // The sin term bends the chain back and forth between −0.4 and 0.4 rad. Example: at
            // time = π/2 the bend is 0.4 rad, the most it reaches. At time 0 the repeat step is
            // exactly a sixth of a turn, and it then gains 0.2 rad per second.
            _repeatStep.Transform.Rotation = Quaternion.FromAxisAngle(Vector3.UnitZ, MathHelper.TwoPi / RepeatCount + (float)time * 0.2f);

            _renderer.OnUpdate(dt);
            var camera = _renderer.Scene.Camera;
            // The aspect ratio is recomputed each frame, so a resize takes effect at once.
            // Example: 1920 / 1080 ≈ 1.778; without the float cast, integer division would give 1.
            camera.CreatePerspective(camera.Fov, (float)window.Width / window.Height, camera.NearPlane, camera.FarPlane);
            var mat = camera.ViewProjMatrix;
            var pos = camera.Transform.Position;
            // Read after CreatePerspective, so this frame's aspect is in vpMat.
            _shaderVars.SetShaderVarMatrix4("vpMat", ref mat);
            _shaderVars.SetShaderVar1("time", (float)time);
            _shaderVars.SetShaderVar3("cameraPos", ref pos);
            _renderer.OnDraw(new DrawArgs(_shaderVars, new Color4(0, 0, 0, 255), new Size2(window.Width, window.Height)));
        }

        /// <summary>
        /// Leaves the renderer and scene in place. Init runs only once per part, so a later return
        /// to this part reuses them.
        /// </summary>
        public void End()
        {
        }
    }
}
