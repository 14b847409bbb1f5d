using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Producer
{
    /// <summary>
    ///     A producer that publishes records to the cluster.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public interface IProducer<TKey, TValue> : IDisposable
    {
        /// <summary>
        ///     Sends a record; the returned future completes with the record's metadata once it is acknowledged.
        /// </summary>
        KafkaFuture<RecordMetadata> Send(ProducerRecord<TKey, TValue> record);

        /// <summary>
        ///     Sends a record and runs <paramref name="callback"/> once its outcome is known.
        /// </summary>
        KafkaFuture<RecordMetadata> Send(ProducerRecord<TKey, TValue> record, ICallback callback);

        /// <summary>
        ///     Prepares the producer for transactions; needs a configured transactional id.
        /// </summary>
        void InitTransactions();

        /// <summary>
        ///     Starts a new transaction.
        /// </summary>
        void BeginTransaction();

        /// <summary>
        ///     Adds the consumed offsets of a consumer group to the current transaction.
        /// </summary>
        void SendOffsetsToTransaction(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
            IConsumerGroupMetadata groupMetadata);

        /// <summary>
        ///     Commits the current transaction, after every record sent in it has been delivered.
        /// </summary>
        void CommitTransaction();

        /// <summary>
        ///     Aborts the current transaction.
        /// </summary>
        void AbortTransaction();

        /// <summary>
        ///     Waits until every record sent so far has completed.
        /// </summary>
        void Flush();

        /// <summary>
        ///     Returns the partitions of a topic.
        /// </summary>
        IReadOnlyList<PartitionInfo> PartitionsFor(string topic);

        /// <summary>
        ///     Returns the producer's metrics.
        /// </summary>
        IReadOnlyDictionary<MetricName, IMetric> Metrics();

        /// <summary>
        ///     Closes the producer, waiting until every record it has accepted has completed.
        /// </summary>
        void Close();

        /// <summary>
        ///     Closes the producer, waiting at most <paramref name="timeout"/> for the records it has accepted.
        /// </summary>
        void Close(TimeSpan timeout);
    }
}
