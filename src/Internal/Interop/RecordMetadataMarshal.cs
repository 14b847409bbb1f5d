/*
 * Copies a native record metadata's offset, partition, topic, timestamp and serialized key and
 * value sizes into a managed RecordMetadata. The shared error slot is checked after each read, so
 * the first failing read throws and the later reads never run.
 */
using System;
using System.Buffers;
using Confluent.Kafka.Common;
using Confluent.Kafka.Producer;
using static Confluent.Kafka.Internal.Interop.Utf8Marshal;

namespace Confluent.Kafka.Internal.Interop;

internal static class RecordMetadataMarshal
{
    internal static RecordMetadata CopyOut(nint metadata)
    {
        nint error = IntPtr.Zero;
        long offset = NativeMethods.RecordMetadataOffset(metadata, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);

        int partition = NativeMethods.RecordMetadataPartition(metadata, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);

        nint topic = NativeMethods.RecordMetadataTopic(metadata, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);

        long timestamp = NativeMethods.RecordMetadataTimestamp(metadata, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);

        int serializedKeySize = NativeMethods.RecordMetadataSerializedKeySize(metadata, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);

        int serializedValueSize = NativeMethods.RecordMetadataSerializedValueSize(metadata, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);

        // A null topic pointer becomes an empty string.
        return new RecordMetadata(PtrToString(topic) ?? string.Empty, partition, offset, timestamp, serializedKeySize, serializedValueSize);
    }
}
