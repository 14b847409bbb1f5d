/*
 * Consumer client handle whose teardown passes the class pointer to the consumer destroyer and
 * raises any reported error through KafkaException.ThrowIfFfiFailed.
 */
using System;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop;

internal sealed class SafeKafkaConsumerHandle : SafeConsumerHandle
{
    internal SafeKafkaConsumerHandle(nint view, nint classPointer)
        : base(view, classPointer)
    {
    }

    private protected override void DestroyClass(nint classPointer)
    {
        nint error = IntPtr.Zero;
        NativeMethods.KafkaConsumerDestroy(classPointer, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);
    }
}
