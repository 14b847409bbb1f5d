using System;

namespace Confluent.Kafka.Internal.Interop;

// A native consumer handle whose release destroys it; a failed destroy is not reported.
internal sealed class SafeConsumerReentrancyHandle : SafeHandleZeroIsInvalid
{
    private SafeConsumerReentrancyHandle()
    {
    }

    protected override bool ReleaseHandle()
    {
        nint error = IntPtr.Zero;
        // A destroy error is freed and dropped; the release always returns true.
        NativeMethods.ConsumerHandleDestroy(handle, ref error);

        if (error != IntPtr.Zero)
            NativeMethods.ErrorDestroy(error);
        return true;
    }
}
