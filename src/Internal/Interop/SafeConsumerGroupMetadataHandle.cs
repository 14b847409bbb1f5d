using System;

namespace Confluent.Kafka.Internal.Interop;

// A copy of the consumer group metadata, destroyed when this handle is released.
internal sealed class SafeConsumerGroupMetadataHandle : SafeHandleZeroIsInvalid
{
    internal SafeConsumerGroupMetadataHandle(nint metadata)
    {
        SetHandle(metadata);
    }

    /// <summary>
    /// A destroy error is freed here; returning false reports the failed release.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        nint error = IntPtr.Zero;
        NativeMethods.ConsumerGroupMetadataDestroy(handle, ref error);
        if (error == IntPtr.Zero)
            return true;

        NativeMethods.ErrorDestroy(error);
        return false;
    }
}
