// Stand-in for CSCore's sound output (CSCore is not served by NuGet, and these machines have no
// sound device): WasapiOut pulls the initialized source on a background thread at the source's
// own byte rate and drops the bytes, so positions advance and reads are reported in real time.
using System;
using System.Diagnostics;
using System.Threading;

namespace CSCore.SoundOut
{
    public enum PlaybackState
    {
        Stopped,
        Playing,
        Paused
    }

    /// <summary>
    /// CSCore's ISoundOut also declares Stop, Resume, Volume, WaveSource and a Stopped event; this
    /// one has only PlaybackState, Initialize, Play and Pause, and WasapiOut raises no event when
    /// its source runs out.
    /// </summary>
    public interface ISoundOut : IDisposable
    {
        PlaybackState PlaybackState { get; }

        void Initialize(IWaveSource source);

        void Play();

        void Pause();
    }

    public class WasapiOut : ISoundOut
    {
        private IWaveSource _source;
        private Thread _thread;
        private volatile PlaybackState _playbackState = PlaybackState.Stopped;

        public PlaybackState PlaybackState
        {
            get { return _playbackState; }
        }

        public void Initialize(IWaveSource source)
        {
            Stop();
            _source = source;
        }

        public void Play()
        {
            if (_source == null || _playbackState == PlaybackState.Playing)
                return;

            _playbackState = PlaybackState.Playing;
            _thread = new Thread(Pull) { IsBackground = true, Name = "WasapiOut stand-in" };
            _thread.Start();
        }

        public void Pause()
        {
            if (_playbackState != PlaybackState.Playing)
                return;

            _playbackState = PlaybackState.Paused;
            Join();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Stop()
        {
            _playbackState = PlaybackState.Stopped;
            Join();
        }

        private void Join()
        {
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join();
            _thread = null;
        }

        private void Pull()
        {
            var format = _source.WaveFormat;
            var buffer = new byte[format.BytesPerSecond];
            var clock = Stopwatch.StartNew();
            long played = 0;

            while (_playbackState == PlaybackState.Playing)
            {
                long due = (long)(clock.Elapsed.TotalSeconds * format.BytesPerSecond) - played;
                due -= due % format.BlockAlign;
                if (due > 0)
                {
                    int count = (int)System.Math.Min(due, buffer.Length);
                    int read = _source.Read(buffer, 0, count);
                    played += count;
                    if (read == 0)
                    {
                        _playbackState = PlaybackState.Stopped;
                        return;
                    }
                }

                Thread.Sleep(5);
            }
        }
    }
}
