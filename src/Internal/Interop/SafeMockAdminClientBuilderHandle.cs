using System;

namespace Confluent.Kafka.Internal.Interop;

// The mock admin client builder, destroyed when this handle is released.
internal sealed class SafeMockAdminClientBuilderHandle : SafeHandleZeroIsInvalid
{
    internal SafeMockAdminClientBuilderHandle(nint builder)
    {
        SetHandle(builder);
    }

    protected override bool ReleaseHandle()
    {
        nint error = IntPtr.Zero;
        // A destroy error is freed here; returning false reports the failed release.
        NativeMethods.MockAdminClientBuilderDestroy(handle, ref error);
        if (error == IntPtr.Zero)
            return true;

        NativeMethods.ErrorDestroy(error);
        return false;
    }
}
