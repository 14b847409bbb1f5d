namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// An active producer on a partition: its id and epoch, last sequence and timestamp, and its
    /// open transaction if any.
    /// </summary>
    public sealed class ProducerState
    {
        private readonly long _producerId;
        private readonly int _producerEpoch;
        private readonly int _lastSequence;
        private readonly long _lastTimestamp;
        private readonly int? _coordinatorEpoch;
        private readonly long? _currentTransactionStartOffset;

        /// <summary>
        /// Creates a producer state.
        /// </summary>
        /// <param name="producerId">The producer id.</param>
        /// <param name="producerEpoch">The producer epoch.</param>
        /// <param name="lastSequence">The last sequence number written.</param>
        /// <param name="lastTimestamp">The timestamp of the last write, in milliseconds since the epoch.</param>
        /// <param name="coordinatorEpoch">The coordinator epoch, or null when not reported.</param>
        /// <param name="currentTransactionStartOffset">The first offset of the open transaction, or null when none is open.</param>
        public ProducerState(long producerId, int producerEpoch, int lastSequence, long lastTimestamp,
            int? coordinatorEpoch, long? currentTransactionStartOffset)
        {
            _producerId = producerId;
            _producerEpoch = producerEpoch;
            _lastSequence = lastSequence;
            _lastTimestamp = lastTimestamp;
            _coordinatorEpoch = coordinatorEpoch;
            _currentTransactionStartOffset = currentTransactionStartOffset;
        }

        /// <summary>
        /// Returns the producer id.
        /// </summary>
        public long ProducerId() => _producerId;

        /// <summary>
        /// Returns the producer epoch.
        /// </summary>
        public int ProducerEpoch() => _producerEpoch;

        /// <summary>
        /// Returns the last sequence number written.
        /// </summary>
        public int LastSequence() => _lastSequence;

        /// <summary>
        /// Returns the timestamp of the last write.
        /// </summary>
        public long LastTimestamp() => _lastTimestamp;

        /// <summary>
        /// Returns the coordinator epoch, or null when not reported.
        /// </summary>
        public int? CoordinatorEpoch() => _coordinatorEpoch;

        /// <summary>
        /// Returns the first offset of the open transaction, or null when none is open.
        /// </summary>
        public long? CurrentTransactionStartOffset() => _currentTransactionStartOffset;
    }
}
