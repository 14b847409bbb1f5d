using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Identifies the hanging transaction to abort on one partition: the partition, the producer
    /// id and epoch, and the coordinator epoch.
    /// </summary>
    public sealed class AbortTransactionSpec
    {
        private readonly TopicPartition _topicPartition;
        private readonly long _producerId;
        private readonly short _producerEpoch;
        private readonly int _coordinatorEpoch;

        /// <summary>
        /// Creates a spec.
        /// </summary>
        public AbortTransactionSpec(TopicPartition topicPartition, long producerId, short producerEpoch, int coordinatorEpoch)
        {
            _topicPartition = topicPartition;
            _producerId = producerId;
            _producerEpoch = producerEpoch;
            _coordinatorEpoch = coordinatorEpoch;
        }

        /// <summary>
        /// Returns the partition.
        /// </summary>
        public TopicPartition TopicPartition() => _topicPartition;

        /// <summary>
        /// Returns the producer id.
        /// </summary>
        public long ProducerId() => _producerId;

        /// <summary>
        /// Returns the producer epoch.
        /// </summary>
        public short ProducerEpoch() => _producerEpoch;

        /// <summary>
        /// Returns the coordinator epoch.
        /// </summary>
        public int CoordinatorEpoch() => _coordinatorEpoch;
    }
}
