/*
 * Admin client handle that uses one native pointer as both view and class pointer; teardown runs
 * the admin destroyer and raises any reported error through ThrowIfFfiFailed.
 */
using System;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop;

internal sealed class SafeKafkaAdminClientHandle : SafeAdminClientHandle
{
    internal SafeKafkaAdminClientHandle(nint admin)
        : base(admin, admin)
    {
    }

    private protected override void DestroyClass(nint classPointer)
    {
        nint error = IntPtr.Zero;
        NativeMethods.AdminDestroy(classPointer, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);
    }
}
