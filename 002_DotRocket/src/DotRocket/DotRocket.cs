/*
 * Wraps a native sync device for playback. PlayerDevice creates the native device from a base path
 * and hands out tracks by name, caching each one. Each track reads its values from the native
 * library through SyncCWrapper. Device routes pause, row and playing-state requests to subscribed
 * handlers; with no subscriber these calls do nothing and IsPlaying reports false.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace DotRocket {
    #region DotRocket - Rocket sync device entities

    /// <summary>
    /// U1 marshals the bool as a single byte, so these signatures match a one-byte bool when
    /// crossing into unmanaged code.
    /// </summary>
    public delegate void PauseEventHandler([MarshalAs(UnmanagedType.U1)] bool flag);
    public delegate void SetRowEventHandler(int row);
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool IsPlayingEventHandler();
    public abstract class Device {
        /// <summary>
        /// Base behavior: Update does nothing and reports success.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Update(int row) { return true; }
        /// <summary>
        /// PlayerDevice does not override Connect, so calling it on a PlayerDevice throws.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Connect(string host, ushort port) { throw new Exception("Connect() not valid on this type of DotRocket.Device"); }

        public abstract Track GetTrack(string name);

        public event PauseEventHandler OnPause;
        protected void raise_OnPause([MarshalAs(UnmanagedType.U1)] bool value) {
            if (OnPause != null) OnPause(value);
        }
        public event SetRowEventHandler OnSetRow;
        protected void raise_OnSetRow(int value) {
            if (OnSetRow != null) OnSetRow(value);
        }
        public event IsPlayingEventHandler OnIsPlaying;
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_OnIsPlaying() {
            if (OnIsPlaying != null) return OnIsPlaying();
            return false;
        }

        /// <summary>
        /// These fire the same events as the protected raise_ methods, so code outside the class
        /// can trigger the handlers.
        /// </summary>
        public void Pause([MarshalAs(UnmanagedType.U1)] bool flag) {
            if (OnPause != null) OnPause(flag);
        }
        public void SetRow(int row) {
            if (OnSetRow != null) OnSetRow(row);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsPlaying() {
            if (OnIsPlaying != null) return OnIsPlaying();
            return false;
        }
    }

    public class PlayerDevice : Device, IDisposable {
        private unsafe sync_device* device;
        private Dictionary<string, Track> tracks;

        /// <summary>
        /// Opens the track files named "<paramref name="basePath"/>_&lt;track&gt;.track".
        /// </summary>
        public unsafe PlayerDevice(string basePath) {
            // The path is copied into unmanaged ANSI memory for the native call and freed as soon
            // as that call returns.
            sbyte* tmp = (sbyte*)Marshal.StringToHGlobalAnsi(basePath);
            device = SyncCWrapper.sync_create_device(tmp);
            Marshal.FreeHGlobal((IntPtr)tmp);
            tracks = new Dictionary<string, Track>();
        }

        private unsafe void destroy() {
            SyncCWrapper.sync_destroy_device(device);
        }

        private unsafe void free() {
            SyncCWrapper.sync_destroy_device(device);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose(bool disposing) {
            // The pointer is cleared once destroyed, so a second call does nothing.
            if (device == null)
                return;
            if (disposing)
                SyncCWrapper.sync_destroy_device(device);
            else {
                free();
            }
            device = null;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The first request for a name wraps the native track pointer in a PlayerTrack; later
        /// requests return that same object, so Add never meets a duplicate key. A null name throws
        /// from TryGetValue.
        /// </summary>
        public override unsafe Track GetTrack(string name) {
            Track track = null;
            if (!tracks.TryGetValue(name, out track)) {
                sbyte* tmp = (sbyte*)Marshal.StringToHGlobalAnsi(name);
                track = new PlayerTrack(SyncCWrapper.sync_get_track(device, tmp));
                Marshal.FreeHGlobal((IntPtr)tmp);
                tracks.Add(name, track);
            }
            return track;
        }
    };

    public abstract class Track {
        public abstract double GetValue(double time);
    }
    #endregion

}

internal partial class PlayerTrack : DotRocket.Track {
    private unsafe sync_track* track;
    public unsafe PlayerTrack(sync_track* track) { this.track = track; }
    /// <summary>
    /// The time is passed to the native call as its row argument.
    /// </summary>
    public override unsafe double GetValue(double time) { return SyncCWrapper.sync_get_val(track, time); }
};
