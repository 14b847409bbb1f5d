/*
 * Carries the outcome of copying a consumed batch: the native batch handle, the copied records or
 * the deserialization error, and partition-offset pairs in Rewind, which starts as an empty array
 * rather than null.
 */
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Internal.Interop;
internal sealed class AsyncCopyOut<TKey, TValue>
{
    internal SafeConsumerRecordsHandle? Batch { get; set; }

    internal ConsumerRecords<TKey, TValue>? Records { get; set; }

    internal RecordDeserializationException? Error { get; set; }

    internal IReadOnlyList<KeyValuePair<TopicPartition, long>> Rewind { get; set; } =
        System.Array.Empty<KeyValuePair<TopicPartition, long>>();
}
