/*
 * Checks the player device that reads keyed value tracks from files and raises control events.
 * WriteTrack writes a track file in the layout the device reads, next to a base path. The first
 * test traces values between keys of each interpolation type and outside the keys; the second
 * checks that pause, row and playing calls go through the device's events.
 */
using System;
using System.IO;
using DotRocket;
using Xunit;

namespace Underworld.Tests.Sync
{
    public class PlayerDeviceTest
    {
        /// <summary>
        /// Writes "base_name.track": key count, then row, value and interpolation of each key.
        /// </summary>
        internal static void WriteTrack(string basePath, string name, params (int row, float value, byte type)[] keys)
        {
            // The file name joins the base path, an underscore, the track name and ".track".
            using (var writer = new BinaryWriter(File.Create(basePath + "_" + name + ".track")))
            {
                // BinaryWriter writes the count as a 4-byte int, then each key as an int row, a
                // 4-byte float and one byte.
                writer.Write(keys.Length);
                foreach (var key in keys)
                {
                    writer.Write(key.row);
                    writer.Write(key.value);
                    writer.Write(key.type);
                }
            }
        }

        [Fact]
        public void TracksInterpolateEachWayAndHoldOutsideTheirKeys()
        {
            var basePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            WriteTrack(basePath, "a", (2, 1f, 0), (4, 3f, 1), (8, 5f, 2), (12, 1f, 3), (16, 2f, 0));
            using (var device = new PlayerDevice(basePath))
            {
                var track = device.GetTrack("a");
                // The same name returns the same track object.
                Assert.Same(track, device.GetTrack("a"));
                Assert.Equal(1, track.GetValue(0), 5);
                Assert.Equal(1, track.GetValue(3.5), 5);
                // Row 6 is halfway between rows 4 and 8 with type 1: 3 + 0.5 * (5 - 3) = 4.
                Assert.Equal(4, track.GetValue(6), 5);
                // Row 9 is a quarter of the way from row 8 to 12 with type 2; 3t² - 2t³ at t =
                // 0.25 is 0.15625, giving 5 - 4 * 0.15625.
                Assert.Equal(5 - 4 * 0.15625, track.GetValue(9), 5);
                // Row 14 is halfway from row 12 to 16 with type 3: 1 + 0.5² * (2 - 1) = 1.25.
                Assert.Equal(1.25, track.GetValue(14), 5);
                Assert.Equal(2, track.GetValue(100), 5);
                // A track with no file is expected to read 0.
                Assert.Equal(0, device.GetTrack("missing").GetValue(3), 5);
                // Disposed here and again by the using block.
                device.Dispose();
            }
        }

        [Fact]
        public void ControlCallsRaiseTheDeviceEvents()
        {
            using (var device = new PlayerDevice(Path.Combine(Path.GetTempPath(), "none")))
            {
                Assert.False(device.IsPlaying());
                bool? paused = null;
                int row = -1;
                device.OnPause += flag => paused = flag;
                device.OnSetRow += r => row = r;
                // IsPlaying returns the handler's answer, false before one is attached.
                device.OnIsPlaying += () => true;
                device.Pause(true);
                device.SetRow(7);
                Assert.True(paused);
                Assert.Equal(7, row);
                Assert.True(device.IsPlaying());
            }
        }
    }
}
