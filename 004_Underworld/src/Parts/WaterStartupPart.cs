/*
 * Sets up a water scene and draws it each frame. Init loads six skybox faces, a directional light
 * and three water textures, and registers three passes on one renderer: a default pass, then water
 * and god-ray passes that both read the default pass's color texture and depth buffer. Run needs
 * Init to have run first, since it updates and draws that renderer's scene. Each frame it fills
 * the shared shader variables from the camera and time before drawing. End does nothing.
 */
using System;
using System.Linq;
using Archimedes;
using Archimedes.Lightning;
using Archimedes.Materials;
using Archimedes.Resources;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK;
using Archimedes.Math;
using OpenTK.Graphics;
using Socrates;

namespace Underworld.Parts
{
    public class WaterStartupPart : IDemoPart
    {
        private readonly Camera _camera;
        private readonly CommonShaderVars _shaderVars = new CommonShaderVars();
        private readonly Renderer _renderer = new Renderer();

        public WaterStartupPart(Camera camera)
        {
            _camera = camera;
        }

        public void Init()
        {
            // The face order fixes which file goes to which skybox slot; each name becomes
            // "Assets/ThickCloudsWater{face}2048.png".
            var skySides = new[] {"Back", "Up", "Left", "Down", "Front", "Right"};
            var env = skySides.Select(d => TextureLoader.Load(new FilePath(string.Format("Assets/ThickCloudsWater{0}2048.png", d)), ClampMode.Repeat)).ToArray();
            var skybox = new Skybox(300, env);
            var scene = new Scene("WaterScene") {Camera = _camera};
            scene.AddChild(new DirectionalLight("DirectionalLight")
            {
                Direction = Vector3.Normalize(new Vector3(0.5f, -0.8f, 0.0f))   
            });
            scene.AddChild(skybox);
                       
            _renderer.Scene = scene;
            var defPass = new DefaultPass(true);
            // This one normal map feeds both the water surface and the god rays.
            var normal = TextureLoader.Load(new FilePath("Assets/waterNormal.jpg"), ClampMode.MirrorRepeat);
            var water = new Water(1000, normal, TextureLoader.Load(new FilePath("Assets/waterNormal2.jpg"), ClampMode.MirrorRepeat),
                TextureLoader.Load(new FilePath("Assets/flowMap.jpg"), ClampMode.MirrorRepeat), defPass.ColorTexture, defPass.DepthBuffer);
            var godRays = new WaterGodRays(defPass.ColorTexture, defPass.DepthBuffer, normal);

            _renderer.AddPass(defPass);
            _renderer.AddPass(water);
            _renderer.AddPass(godRays);
        }

        public void Run(IWindow window, double dt, double time)
        {
            _renderer.OnUpdate(dt);
            var mat = _camera.ViewProjMatrix;
            var pos = _camera.Transform.Position;
            _shaderVars.SetShaderVarMatrix4("vpMat", ref mat);
            _shaderVars.SetShaderVar1("time", (float) time);
            _shaderVars.SetShaderVar3("cameraPos", ref pos);
            // Passes black and the window's current width and height, which are read anew each
            // frame, so a resize is picked up.
            _renderer.OnDraw(new DrawArgs(_shaderVars, new Color4(0, 0, 0, 255), new Size2(window.Width, window.Height)));
        }

        public void End()
        {
        }
    }
}
