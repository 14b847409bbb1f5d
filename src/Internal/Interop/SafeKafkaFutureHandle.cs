using System;
using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal.Interop;

// One pending operation's future: a heap handle the caller owns and destroys, or a view into
// another future whose owner is kept alive for exactly this handle's lifetime.
internal sealed class SafeKafkaFutureHandle : SafeHandleZeroIsInvalid
{
    private readonly SafeHandle? _owner;

    private SafeKafkaFutureHandle(nint future, SafeHandle? owner)
    {
        _owner = owner;
        SetHandle(future);
    }

    /// <summary>
    /// An owned future is destroyed on release.
    /// </summary>
    internal static SafeKafkaFutureHandle Owned(nint future)
        => new(future, null);

    internal static SafeKafkaFutureHandle Borrowed(nint future, SafeHandle owner)
    {
        // Held before the view is handed out, so the owner's release cannot beat this reference.
        bool addRef = false;
        // If the owner is already closed, this throws and no borrowed handle is created.
        owner.DangerousAddRef(ref addRef);
        return new SafeKafkaFutureHandle(future, owner);
    }

    protected override bool ReleaseHandle()
    {
        // A borrowed view is never destroyed; releasing it only drops the reference on its owner.
        if (_owner is not null)
        {
            _owner.DangerousRelease();
            return true;
        }

        nint error = IntPtr.Zero;
        NativeMethods.KafkaFutureDestroy(handle, ref error);
        if (error == IntPtr.Zero)
            return true;

        // A destroy error is freed here; returning false reports the failed release.
        NativeMethods.ErrorDestroy(error);
        return false;
    }
}
