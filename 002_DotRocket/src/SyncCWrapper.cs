/*
 * Declares the cdecl entry points of the native sync library used by the managed wrappers: create
 * a device from a base path, get a track from it by name, read a track value at a row, and destroy
 * the device.
 */
using System.Runtime.InteropServices;

internal static class SyncCWrapper {
    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the runtime's security stack walk on each call into the
    /// library.
    /// </summary>
    [DllImport("sync", CallingConvention = CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void sync_destroy_device(sync_device* device);

    [DllImport("sync", CallingConvention = CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sync_track* sync_get_track(sync_device* device, sbyte* name);

    [DllImport("sync", CallingConvention = CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sync_device* sync_create_device(sbyte* basePath);

    [DllImport("sync", CallingConvention = CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double sync_get_val(sync_track* track, double row);
}

/// <summary>
/// Opaque native types, only ever handled through pointers.
/// </summary>
internal struct sync_device { }
internal struct sync_track { }
