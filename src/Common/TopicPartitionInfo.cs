using System.Collections.Generic;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     A partition of a topic as a topic description reports it: its leader, replicas, in-sync
    ///     replicas and, where known, its eligible leader replicas.
    /// </summary>
    public class TopicPartitionInfo
    {
        private readonly int _partition;
        private readonly Node _leader;
        private readonly IReadOnlyList<Node> _replicas;
        private readonly IReadOnlyList<Node> _isr;
        private readonly IReadOnlyList<Node> _elr;
        private readonly IReadOnlyList<Node> _lastKnownElr;

        /// <param name="leader">
        ///     The leader, <c>null</c> when the partition has none.
        /// </param>
        public TopicPartitionInfo(int partition, Node leader, IReadOnlyList<Node> replicas, IReadOnlyList<Node> isr)
            : this(partition, leader, replicas, isr, null, null)
        {
        }

        /// <param name="elr">
        ///     The eligible leader replicas, <c>null</c> when unknown.
        /// </param>
        /// <param name="lastKnownElr">
        ///     The last known eligible leader replicas, <c>null</c> when unknown.
        /// </param>
        public TopicPartitionInfo(int partition, Node leader, IReadOnlyList<Node> replicas, IReadOnlyList<Node> isr,
            IReadOnlyList<Node> elr, IReadOnlyList<Node> lastKnownElr)
        {
            _partition = partition;
            _leader = leader;
            _replicas = replicas;
            _isr = isr;
            _elr = elr;
            _lastKnownElr = lastKnownElr;
        }

        public int Partition() => _partition;

        /// <summary>
        ///     The leader, or <c>null</c>.
        /// </summary>
        public Node Leader() => _leader;

        public IReadOnlyList<Node> Replicas() => _replicas;

        public IReadOnlyList<Node> Isr() => _isr;

        /// <summary>
        ///     The eligible leader replicas, or <c>null</c> when unknown.
        /// </summary>
        public IReadOnlyList<Node> Elr() => _elr;

        /// <summary>
        ///     The last known eligible leader replicas, or <c>null</c> when unknown.
        /// </summary>
        public IReadOnlyList<Node> LastKnownElr() => _lastKnownElr;
    }
}
