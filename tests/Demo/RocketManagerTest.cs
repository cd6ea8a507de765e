/*
 * Drives RocketManager through three tracks written to a temp folder and checks Time, Row and the
 * vector the fog property reads. Frame times passed to Update accumulate into Time unless the
 * device is paused. Row follows Time at four rows per second. SetRow raises RowIsSet and moves
 * Time back onto the row. The expected vectors follow from linear blending from a key whose third
 * value is 1 toward the next key, and from a track holding its last value past its final key.
 */
using System;
using System.IO;
using Archimedes.Audio;
using OpenTK;
using Socrates;
using Underworld.Tests.Sync;
using Xunit;

namespace Underworld.Tests.Demo
{
    public class RocketManagerTest
    {
        [Fact]
        public void TimeAndRowFollowTheFrameTimeUnlessPausedAndPropertiesReadTheTracks()
        {
            var basePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            PlayerDeviceTest.WriteTrack(basePath, "fog.x", (0, 0f, 1), (10, 1f, 0));
            PlayerDeviceTest.WriteTrack(basePath, "fog.y", (0, 2f, 0));
            PlayerDeviceTest.WriteTrack(basePath, "fog.z", (0, 10f, 1), (20, 0f, 0));
            var fog = new RocketPropertyVector3("fog");

            using (var audio = new AudioPlayer())
            {
                // The 4 acts as rows per second in every assertion below: Time 1.25 gives Row 5,
                // and row 16 gives Time 4.
                RocketManager.Initialize("test", basePath, audio, 4);
                int? rowSet = null;
                Action<int> onRow = row => rowSet = row;
                RocketManager.RowIsSet += onRow;
                try
                {
                    // The two updates add up to 0.5 + 0.75 = 1.25 seconds.
                    RocketManager.Update(0.5);
                    RocketManager.Update(0.75);
                    Assert.Equal(1.25, RocketManager.Time, 6);
                    Assert.Equal(5, RocketManager.Row, 6);
                    // At row 5, x is halfway from 0 to 1, y is the constant 2, and z is 10 - 5 ×
                    // 0.5 = 7.5.
                    Assert.Equal(new Vector3(0.5f, 2f, 7.5f), (Vector3)fog);

                    RocketManager.Device.Pause(true);
                    // While paused, the one-second update leaves Time unchanged.
                    RocketManager.Update(1);
                    Assert.Equal(1.25, RocketManager.Time, 6);

                    RocketManager.Device.Pause(false);
                    // SetRow fires RowIsSet with 16 and sets Time to 16 / 4 = 4.
                    RocketManager.Device.SetRow(16);
                    Assert.Equal(16, rowSet);
                    Assert.Equal(4, RocketManager.Time, 6);
                    RocketManager.Update(0.25);
                    Assert.Equal(17, RocketManager.Row, 6);
                    // Row 17 is past x's last key at 10, so x holds 1, and z is 10 - 17 × 0.5 =
                    // 1.5.
                    Assert.Equal(new Vector3(1f, 2f, 1.5f), (Vector3)fog);
                }
                finally
                {
                    // The handler is removed in finally because the event is static and would
                    // otherwise outlive the test.
                    RocketManager.RowIsSet -= onRow;
                }
            }
        }
    }
}
