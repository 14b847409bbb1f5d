using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Producer
{
    /// <summary>
    ///     The task-based form of <see cref="IProducer{TKey, TValue}"/>.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public interface IAsyncProducer<TKey, TValue>
    {
        /// <summary>
        ///     Sends a record; the returned future completes with the record's metadata once it is acknowledged.
        /// </summary>
        ValueTask<AsyncKafkaFuture<RecordMetadata>> Send(ProducerRecord<TKey, TValue> record, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends a record and runs <paramref name="callback"/> once its outcome is known.
        /// </summary>
        ValueTask<AsyncKafkaFuture<RecordMetadata>> Send(ProducerRecord<TKey, TValue> record, ICallback callback, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends a record and runs <paramref name="callback"/> once its outcome is known.
        /// </summary>
        ValueTask<AsyncKafkaFuture<RecordMetadata>> Send(ProducerRecord<TKey, TValue> record, IAsyncCallback callback, CancellationToken cancellationToken = default);

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.InitTransactions"/>.
        /// </summary>
        Task InitTransactions(CancellationToken cancellationToken = default);

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.BeginTransaction"/>.
        /// </summary>
        Task BeginTransaction(CancellationToken cancellationToken = default);

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.SendOffsetsToTransaction"/>.
        /// </summary>
        Task SendOffsetsToTransaction(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
            IConsumerGroupMetadata groupMetadata,
            CancellationToken cancellationToken = default);

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.CommitTransaction"/>.
        /// </summary>
        Task CommitTransaction(CancellationToken cancellationToken = default);

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.AbortTransaction"/>.
        /// </summary>
        Task AbortTransaction(CancellationToken cancellationToken = default);

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.Flush"/>.
        /// </summary>
        Task Flush(CancellationToken cancellationToken = default);

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.PartitionsFor"/>.
        /// </summary>
        Task<IReadOnlyList<PartitionInfo>> PartitionsFor(string topic, CancellationToken cancellationToken = default);

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.Metrics"/>.
        /// </summary>
        IReadOnlyDictionary<MetricName, IMetric> Metrics();

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.Close()"/>.
        /// </summary>
        Task Close(CancellationToken cancellationToken = default);

        /// <summary>
        ///     See <see cref="IProducer{TKey, TValue}.Close(TimeSpan)"/>.
        /// </summary>
        Task Close(TimeSpan timeout, CancellationToken cancellationToken = default);
    }
}
