/*
 * Runs the whole App on the GL thread and checks that picture, music and sync time stay together.
 * The private AudioPlayer is pulled out by reflection so the test can watch the same instance the
 * app drives. Two frames start playback and show the sphere part; seeking the sync device to row
 * 64 moves both the sync time and the audio position and switches the drawing to the water part.
 * Pausing the device then pauses the audio, and resuming restarts it.
 */
using System;
using System.Linq;
using System.Reflection;
using Archimedes;
using Archimedes.Audio;
using OpenTK.Graphics.OpenGL;
using Socrates;
using Xunit;

namespace Underworld.Tests.Demo
{
    public class AppTest
    {
        /// <summary>
        /// Counts pixels whose first byte is above 60 and more than twice the third; each pixel
        /// takes four bytes, so the loop steps by 4. Example: bytes (200, 0, 90) count, (200, 0,
        /// 110) do not, and neither does (50, 0, 0).
        /// </summary>
        internal static int Orange(byte[] pixels)
        {
            int count = 0;
            for (int i = 0; i < pixels.Length; i += 4)
                if (pixels[i] > 60 && pixels[i] > pixels[i + 2] * 2)
                    count++;
            return count;
        }

        private static byte[] Shown()
        {
            // Mesa's software swap copies the back buffer out and leaves it as it was.
            return Gl.ReadPixels(0, 0, Gl.Width, Gl.Height);
        }

        [Fact]
        public void PlaysTheMusicAndDrawsThePartOfTheSyncRowWhichTheSyncDeviceMoves()
        {
            var app = new App();
            // The player is a private field of App, so it is read by reflection; a new AudioPlayer
            // would not reflect what the app does.
            var audio = (AudioPlayer)typeof(App).GetField("_audioPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
            try
            {
                var first = Gl.Run(() =>
                {
                    Gl.ResetState();
                    app.Init(Gl.Window);
                    // Two frames of 0.25 s each give the sync time of 0.5 checked just below.
                    app.Render(Gl.Window, new RenderEventArgs { FrameTime = 0.25 });
                    app.Render(Gl.Window, new RenderEventArgs { FrameTime = 0.25 });
                    return Shown();
                });
                Assert.Equal(0.5, RocketManager.Time, 6);
                Assert.True(audio.IsPlaying);
                Assert.True(RocketManager.Device.IsPlaying());
                Assert.True(Orange(first) > 200, "the spheres of ArrayDupTestPart");

                // Seeking by row: the expected time is the row divided by 4.266666, so row 64
                // gives about 15.0 s.
                RocketManager.Device.SetRow(64);
                Assert.Equal(64 / 4.266666, RocketManager.Time, 6);
                // The audio position only has to match the sync time to one decimal place after
                // the seek.
                Assert.Equal(RocketManager.Time, audio.Position.TotalSeconds, 1);

                var water = Gl.Run(() =>
                {
                    app.Render(Gl.Window, new RenderEventArgs { FrameTime = 0.02 });
                    return Shown();
                });
                // After the seek, a frame advances the time from the new point by its own frame
                // time, 0.02 s.
                Assert.Equal(64 / 4.266666 + 0.02, RocketManager.Time, 6);
                Assert.Equal(0, Orange(water));
                // Counts the third byte of each pixel: more than half the screen must have it
                // above 200.
                Assert.True(water.Where((v, i) => i % 4 == 2).Count(v => v > 200) > Gl.Width * Gl.Height / 2, "the sky and water of WaterStartupPart");

                // The pause reaches the audio through the frame that follows, so IsPlaying is
                // checked only after a Render.
                RocketManager.Device.Pause(true);
                Gl.Run(() => app.Render(Gl.Window, new RenderEventArgs { FrameTime = 0.02 }));
                Assert.False(audio.IsPlaying);
                RocketManager.Device.Pause(false);
                Assert.True(audio.IsPlaying);
            }
            finally
            {
                // Pauses the audio even when an assertion fails, so playback does not carry on
                // after the test.
                audio.Pause();
            }
        }
    }
}
