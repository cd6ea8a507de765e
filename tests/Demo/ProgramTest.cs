/*
 * Launches the built demo with 320 and 240 as arguments, from a fresh copy of the test assembly's
 * folder in which Underworld.wav is replaced by a generated 440 Hz tone, and then checks how the
 * process ends. With two seconds of music it must exit by itself with code 0, and no sooner than
 * two seconds after launch. With thirty seconds of music it must still be running after five
 * seconds, and must quit with code 0 once Space is sent to its window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Underworld.Tests.Engine;
using Xunit;

namespace Underworld.Tests.Demo
{
    /// <summary>
    /// Starts Underworld.exe under Mono the README's way, from a copy of its output folder.
    /// </summary>
    public class ProgramTest
    {
        /// <summary>
        /// Each call uses a new GUID-named temp folder, so runs never share files. Only top-level
        /// files and the files directly in Assets are copied.
        /// </summary>
        private static string CopyOutput(double musicSeconds)
        {
            var source = Path.GetDirectoryName(typeof(ProgramTest).Assembly.Location);
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(target, "Assets"));
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (var file in Directory.GetFiles(Path.Combine(source, "Assets")))
                File.Copy(file, Path.Combine(target, "Assets", Path.GetFileName(file)));
            // The overwrite flag is needed when the first loop has already copied an
            // Underworld.wav from the output folder.
            File.Copy(AudioPlayerTest.WriteWav(musicSeconds, 440), Path.Combine(target, "Underworld.wav"), true);
            return target;
        }

        private static Process Start(string folder)
        {
            // The working directory is the copied folder, so the process runs against that copy
            // rather than the build output.
            return Process.Start(new ProcessStartInfo("mono", "Underworld.exe 320 240") { WorkingDirectory = folder, UseShellExecute = false });
        }

        [Fact]
        public void WidthAndHeightOpenAWindowThatPlaysUntilTheMusicEnds()
        {
            // The clock starts before launch, so the elapsed time includes startup as well as
            // playback.
            var clock = Stopwatch.StartNew();
            using (var process = Start(CopyOutput(2)))
            {
                // The 60-second bound turns a demo that never ends into a failure instead of a
                // hung test run.
                Assert.True(process.WaitForExit(60000), "the demo did not end");
                Assert.Equal(0, process.ExitCode);
            }
            Assert.True(clock.Elapsed.TotalSeconds > 2, "ended before the music");
        }

        [Fact]
        public void SpaceQuitsAtOnce()
        {
            using (var process = Start(CopyOutput(30)))
            {
                // The thirty-second tone keeps the demo alive well past this five-second wait.
                Thread.Sleep(5000);
                Assert.False(process.HasExited);
                // Waits until a window titled exactly Underworld exists and has focus, so that the
                // key press reaches it.
                Gl.Xdotool("search --sync --name ^Underworld$ windowfocus --sync");
                Gl.Xdotool("key space");
                // Ten seconds is well short of the roughly 25 seconds of music left, so an exit
                // within it comes from the key.
                Assert.True(process.WaitForExit(10000), "Space did not quit");
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
