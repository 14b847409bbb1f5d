/*
 * Mock admin client handle with separate view and class pointers; teardown passes the class
 * pointer to the mock admin destroyer and raises any reported error.
 */
using System;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop;

internal sealed class SafeMockAdminClientHandle : SafeAdminClientHandle
{
    internal SafeMockAdminClientHandle(nint view, nint mock)
        : base(view, mock)
    {
    }

    private protected override void DestroyClass(nint classPointer)
    {
        nint error = IntPtr.Zero;
        NativeMethods.MockAdminClientDestroy(classPointer, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);
    }
}
