using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A described transaction: its coordinator, state, producer, timeout, start time and the
    /// partitions it has written to.
    /// </summary>
    public sealed class TransactionDescription
    {
        private readonly int _coordinatorId;
        private readonly TransactionState _state;
        private readonly long _producerId;
        private readonly int _producerEpoch;
        private readonly long _transactionTimeoutMs;
        private readonly long? _transactionStartTimeMs;
        private readonly IReadOnlyCollection<TopicPartition> _topicPartitions;

        /// <summary>
        /// Creates a description.
        /// </summary>
        /// <param name="coordinatorId">The broker id of the transaction coordinator.</param>
        /// <param name="state">The transaction state.</param>
        /// <param name="producerId">The producer id.</param>
        /// <param name="producerEpoch">The producer epoch.</param>
        /// <param name="transactionTimeoutMs">The transaction timeout in milliseconds.</param>
        /// <param name="transactionStartTimeMs">When the current transaction started (milliseconds since the epoch), or null when none is ongoing.</param>
        /// <param name="topicPartitions">The partitions the current transaction has written to.</param>
        public TransactionDescription(int coordinatorId, TransactionState state, long producerId, int producerEpoch,
            long transactionTimeoutMs, long? transactionStartTimeMs, IReadOnlyCollection<TopicPartition> topicPartitions)
        {
            _coordinatorId = coordinatorId;
            _state = state;
            _producerId = producerId;
            _producerEpoch = producerEpoch;
            _transactionTimeoutMs = transactionTimeoutMs;
            _transactionStartTimeMs = transactionStartTimeMs;
            _topicPartitions = topicPartitions;
        }

        /// <summary>
        /// Returns the broker id of the transaction coordinator.
        /// </summary>
        public int CoordinatorId() => _coordinatorId;

        /// <summary>
        /// Returns the transaction state.
        /// </summary>
        public TransactionState State() => _state;

        /// <summary>
        /// Returns the producer id.
        /// </summary>
        public long ProducerId() => _producerId;

        /// <summary>
        /// Returns the producer epoch.
        /// </summary>
        public int ProducerEpoch() => _producerEpoch;

        /// <summary>
        /// Returns the transaction timeout in milliseconds.
        /// </summary>
        public long TransactionTimeoutMs() => _transactionTimeoutMs;

        /// <summary>
        /// Returns when the current transaction started, or null when none is ongoing.
        /// </summary>
        public long? TransactionStartTimeMs() => _transactionStartTimeMs;

        /// <summary>
        /// Returns the partitions the current transaction has written to.
        /// </summary>
        public IReadOnlyCollection<TopicPartition> TopicPartitions() => _topicPartitions;
    }
}
