/*
 * Release calls the native map destroyer; a reported error is freed and turned into a false
 * return, so the release counts as failed.
 */
using System;

namespace Confluent.Kafka.Internal.Interop;

// A native map, destroyed when this handle is released.
internal sealed class SafeKafkaMapHandle : SafeHandleZeroIsInvalid
{
    internal SafeKafkaMapHandle(nint map)
    {
        SetHandle(map);
    }

    protected override bool ReleaseHandle()
    {
        nint error = IntPtr.Zero;
        NativeMethods.MapDestroy(handle, ref error);
        if (error == IntPtr.Zero)
            return true;

        NativeMethods.ErrorDestroy(error);
        return false;
    }
}
