namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     The metadata of one partition of a topic: its leader and its replicas.
    /// </summary>
    public class PartitionInfo
    {
        private readonly string _topic;
        private readonly int _partition;
        private readonly Node _leader;
        private readonly Node[] _replicas;
        private readonly Node[] _inSyncReplicas;
        private readonly Node[] _offlineReplicas;

        /// <param name="leader">
        ///     The leader, <c>null</c> when the partition has none.
        /// </param>
        public PartitionInfo(string topic, int partition, Node leader, Node[] replicas, Node[] inSyncReplicas, Node[] offlineReplicas)
        {
            _topic = topic;
            _partition = partition;
            _leader = leader;
            _replicas = replicas;
            _inSyncReplicas = inSyncReplicas;
            _offlineReplicas = offlineReplicas;
        }

        public string Topic() => _topic;

        public int Partition() => _partition;

        /// <summary>
        ///     The leader, or <c>null</c>.
        /// </summary>
        public Node Leader() => _leader;

        public Node[] Replicas() => _replicas;

        public Node[] InSyncReplicas() => _inSyncReplicas;

        public Node[] OfflineReplicas() => _offlineReplicas;
    }
}
