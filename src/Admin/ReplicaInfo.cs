namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A replica in a log directory: its size, how far it lags, and whether it is a future
    /// replica (one being moved into this directory).
    /// </summary>
    public sealed class ReplicaInfo
    {
        private readonly long _size;
        private readonly long _offsetLag;
        private readonly bool _isFuture;

        /// <summary>
        /// Creates replica information.
        /// </summary>
        public ReplicaInfo(long size, long offsetLag, bool isFuture)
        {
            _size = size;
            _offsetLag = offsetLag;
            _isFuture = isFuture;
        }

        /// <summary>
        /// Returns the size of the replica's log in bytes.
        /// </summary>
        public long Size() => _size;

        /// <summary>
        /// Returns how many offsets the replica lags behind its target.
        /// </summary>
        public long OffsetLag() => _offsetLag;

        /// <summary>
        /// Returns whether this is a future replica.
        /// </summary>
        public bool IsFuture() => _isFuture;
    }
}
