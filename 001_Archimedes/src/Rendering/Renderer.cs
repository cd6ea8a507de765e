/*
 * Drives a scene per frame. OnUpdate forwards elapsed time to the scene. OnDraw first loads the
 * light manager into the common shader variables, then renders the scene with each added pass in
 * insertion order, or with a DefaultPass if none were added.
 */
using System.Collections.Generic;
using Archimedes.Lightning;
using Archimedes.Scenes;

namespace Archimedes.Rendering
{

    public class Renderer
    {
        private Scene _scene;
        public Scene Scene
        {
            get { return _scene; }
            // Each assigned scene gets a new light manager holding only its own lights.
            set
            {
                _scene = value;
                // Lights come only from the scene at assignment time; lights added to the scene
                // later are not registered here unless Scene is reassigned.
                _lightManager = new LightManager();
                AddLights();
            }
        }
        private readonly List<IPass> _passes = new List<IPass>();

        private LightManager _lightManager;

        public Renderer()
        {
            Scene = new Scene("DefaultScene");
        }

        public Renderer(Scene scene)
        {
            Scene = scene;
        }

        #region initialization

        private void AddLights()
        {
            foreach (BaseLight light in Scene.Lights)
            {
                _lightManager.AddLight(light);
            }
        }
        #endregion


        public void AddPass(IPass pass)
        {
            _passes.Add(pass);
        }

        public void RemovePass(IPass pass)
        {
            _passes.Remove(pass);
        }

        public void OnUpdate(double dt)
        {
            Scene.OnUpdate(dt);
        }

        public void OnDraw(DrawArgs drawArgs)
        {
            // Lights are loaded before any pass runs, so every pass sees the same light variables.
            _lightManager.Use(drawArgs.CommonShaderVars);

            if (_passes.Count > 0)
            {
                foreach (IPass pass in _passes)
                {
                    pass.Render(Scene, drawArgs);
                }
            }
            else
            {
                // A new DefaultPass is created for every frame that has no passes.
                new DefaultPass(false).Render(Scene, drawArgs);
            }
        }

        public void Dispose()
        {

        }
    }
}
