/*
 * Holds an admin result together with the delegate that destroys it.
 */
using System;

namespace Confluent.Kafka.Internal.Interop;

// One admin result, released through the destroy function it was created with.
internal sealed class SafeAdminResultHandle : SafeHandleZeroIsInvalid
{
    private readonly Destroy _destroy;

    internal SafeAdminResultHandle(nint result, Destroy destroy)
    {
        _destroy = destroy;
        SetHandle(result);
    }

    protected override bool ReleaseHandle()
    {
        nint error = IntPtr.Zero;
        // A destroy error is freed, and returning false marks the release as failed to the
        // runtime.
        _destroy(handle, ref error);
        if (error == IntPtr.Zero)
            return true;

        NativeMethods.ErrorDestroy(error);
        return false;
    }

    internal delegate void Destroy(nint result, ref nint outErr);
}
