/*
 * WriteWav builds a mono 16-bit PCM WAV of a sine tone; ProgramTest also uses it as the demo's
 * music. The test drives AudioPlayer through load, play, pause, a spectrum read, a seek, and
 * playback to the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Archimedes.Audio;
using Xunit;

namespace Underworld.Tests.Engine
{
    public class AudioPlayerTest
    {
        /// <summary>
        /// Writes a mono 16-bit PCM WAV of a sine tone.
        /// </summary>
        internal static string WriteWav(double seconds, double frequency, int sampleRate = 44100)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            // The cast truncates, so a fractional last sample is dropped.
            int samples = (int)(seconds * sampleRate);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after its first 8 bytes: the 36 remaining header
                // bytes plus the sample data.
                writer.Write(36 + samples * 2);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(sampleRate);
                // The byte rate and the block align of 2 are both one channel times two bytes per
                // sample.
                writer.Write(sampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                    writer.Write((short)(Math.Sin(2 * Math.PI * frequency * i / sampleRate) * 16000));
            }
            return path;
        }

        [Fact]
        public void PlaysPausesAndFillsTheSpectrumAtTheTone()
        {
            // Bin 64 of a 2048-point FFT at 44.1 kHz.
            var path = WriteWav(1.0, 44100.0 * 64 / 2048);
            using (var player = new AudioPlayer())
            {
                // No spectrum is available before anything is loaded.
                Assert.Null(player.GetSpectrum());
                player.Load(path);
                player.Play();
                Thread.Sleep(400);
                Assert.True(player.IsPlaying);
                // 400 ms of sleep is required to show only 200 ms of position, which leaves room
                // for startup delay.
                Assert.True(player.Position > TimeSpan.FromMilliseconds(200));

                player.Pause();
                var paused = player.Position;
                Thread.Sleep(200);
                Assert.False(player.IsPlaying);
                Assert.Equal(paused, player.Position);

                var spectrum = player.GetSpectrum();
                // Only the first 1024 bins are searched for the peak, because bins past the middle
                // of a real signal's FFT mirror the lower ones.
                Assert.Equal(2048, spectrum.Length);
                var half = spectrum.Take(1024).ToList();
                // The tone is 44100 × 64 / 2048 = 1378.125 Hz, so the peak must land within one
                // bin of 64.
                Assert.InRange(half.IndexOf(half.Max()), 63, 65);

                // Seeking to 0.5 s leaves 0.5 s of the one-second tone, which is why the finish
                // time is expected between 0.3 and 2 seconds.
                player.Position = TimeSpan.FromSeconds(0.5);
                Assert.Equal(0.5, player.Position.TotalSeconds, 2);
                player.Play();
                var clock = Stopwatch.StartNew();
                // Polls every 20 ms and gives up after 5 seconds, so a player that never finishes
                // fails on the next assertion.
                while (!player.IsDone && clock.Elapsed < TimeSpan.FromSeconds(5))
                    Thread.Sleep(20);
                Assert.True(player.IsDone);
                Assert.InRange(clock.Elapsed.TotalSeconds, 0.3, 2);
            }
        }
    }
}
