using System;
using System.Collections.Generic;
using Archimedes.Audio;
using DotRocket;

namespace Socrates
{
    /// <summary>
    /// The demo's sync clock: time and row advance with the frame time, and the sync device's
    /// track values are read at the current row.
    /// </summary>
    public static class RocketManager
    {
        private static PlayerDevice _device;
        private static AudioPlayer _audioPlayer;
        private static double _rowsPerSecond;

        /// <summary>
        /// Sync time in seconds.
        /// </summary>
        public static double Time { get; private set; }

        /// <summary>
        /// Fractional sync row, Time times the rows per second.
        /// </summary>
        public static double Row { get; private set; }

        public static bool IsPaused { get; private set; }

        /// <summary>
        /// Raised when the sync device sets a row, after Time has moved to it.
        /// </summary>
        public static event Action<int> RowIsSet;

        /// <summary>
        /// Raised when the sync device pauses (true) or resumes (false).
        /// </summary>
        public static event Action<bool> PauseChanged;

        /// <summary>
        /// Opens the tracks "trackBase_name.track" and starts the clock at 0.
        /// </summary>
        public static void Initialize(string name, string trackBase, AudioPlayer audioPlayer, double rowsPerSecond)
        {
            if (_device != null)
                _device.Dispose();

            _audioPlayer = audioPlayer;
            _rowsPerSecond = rowsPerSecond;
            Time = 0;
            Row = 0;
            IsPaused = false;

            _device = new PlayerDevice(trackBase);
            _device.OnIsPlaying += () => _audioPlayer.IsPlaying;
            _device.OnSetRow += row =>
            {
                Time = row / _rowsPerSecond;
                Row = row;
                if (RowIsSet != null)
                    RowIsSet(row);
            };
            _device.OnPause += paused =>
            {
                IsPaused = paused;
                if (PauseChanged != null)
                    PauseChanged(paused);
            };
        }

        /// <summary>
        /// The sync device, whose SetRow and Pause drive the clock.
        /// </summary>
        public static Device Device
        {
            get { return _device; }
        }

        public static void Update(double dt)
        {
            if (!IsPaused)
                Time += dt;

            Row = Time * _rowsPerSecond;
            _device.Update((int)Row);
        }

        /// <summary>
        /// The track of that name; the device loads each name once.
        /// </summary>
        public static Track GetTrack(string name)
        {
            return _device.GetTrack(name);
        }
    }
}
