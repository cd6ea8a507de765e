using System;
using System.Collections.Generic;
using Archimedes;
using Socrates;
using Archimedes.Audio;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Archimedes.Materials;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Textures;
using Archimedes.Scenes;
using Archimedes.Math;
using Camera = Archimedes.Scenes.Camera;

namespace Underworld
{
    /// <summary>
    /// Owns the audio player and sync track and drives one frame per Render call: update the sync
    /// time, draw the current part, swap, then keep the music playing while the sync track runs.
    /// </summary>
    class App
    {
        Camera _camera = new Camera("MainCam");

        readonly DemoPartsManager _demoPartsManager = new DemoPartsManager();
        readonly AudioPlayer _audioPlayer = new AudioPlayer();

        public void Init(IWindow window)
        {
            Logger.SetLogOut(System.Console.OpenStandardOutput());

            // Load music
            _audioPlayer.Load("Underworld.wav");

            // Load sync track
            RocketManager.Initialize("underworld", "Assets/underworld_last", _audioPlayer, 4.266666);
            // When the sync editor jumps to a row, the audio is moved to the matching time so
            // music and sync stay aligned.
            RocketManager.RowIsSet += row =>
            {
                // Sync audio to rocket
                _audioPlayer.Position = TimeSpan.FromSeconds(RocketManager.Time);
            };
            // Pausing the sync track pauses the music too; unpausing resumes it.
            RocketManager.PauseChanged += paused =>
            {
                if (paused)
                {
                    _audioPlayer.Pause();
                }
                else
                {
                    _audioPlayer.Play();
                }
            };
            
            // Culling and depth test are set once here; passes that turn depth off must turn it
            // back on.
            GL.Enable(EnableCap.CullFace);
            GL.Enable(EnableCap.DepthTest);

            // Queue the demo parts
            _demoPartsManager.PushPart(0d, new Parts.ArrayDupTestPart(() => _camera));
            _demoPartsManager.PushPart(64d, new Parts.WaterStartupPart(_camera));
        }

        public void Resize(int width, int height)
        {
        }

        private float _oldX;
        private float _oldY;

        public void KeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // The space key quits the demo at once.
            if (keyEventArgs.Key == ' ')
            {
                Environment.Exit(0);
            }
        }

        public void KeyUp(object sender, KeyEventArgs keyEventArgs)
        {
        }

        public void MouseMove(object sender, MouseMoveArgs e)
        {
        }

        public void Render(object sender, RenderEventArgs renderEventArgs)
        {
            var window = (IWindow)sender;
            // Update runs first so the part is chosen from this frame's sync row and time.
            Update(window, renderEventArgs.FrameTime);
            
            // Come drawtime this method will check the current part that has been queued up, make it current and draw it
            _demoPartsManager.Run(window, RocketManager.Row, RocketManager.Time, renderEventArgs.FrameTime);
            
            window.SwapBuffers();

            // Make sure music is playing, unless the sync track is paused
            if (!_audioPlayer.IsPlaying && !RocketManager.IsPaused)
            {
                _audioPlayer.Play();
            }
        }

        public void Update(IWindow window, double dt)
        {
            // The demo exits when the music finishes, before the sync track is advanced.
            if (_audioPlayer.IsDone)
            {
                Environment.Exit(0);
            }

            RocketManager.Update(dt);
        }
    }
}
