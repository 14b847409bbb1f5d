/*
 * Mock producer handle whose teardown passes the class pointer to the mock producer destroyer and
 * raises any reported error through KafkaException.ThrowIfFfiFailed.
 */
using System;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop;

internal sealed class SafeMockProducerHandle : SafeProducerHandle
{
    internal SafeMockProducerHandle(nint view, nint classPointer)
        : base(view, classPointer)
    {
    }

    private protected override void DestroyClass(nint classPointer)
    {
        nint error = IntPtr.Zero;
        NativeMethods.MockProducerDestroy(classPointer, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);
    }
}
