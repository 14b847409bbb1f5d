namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A transaction as listed: its transactional id, producer id and state.
    /// </summary>
    public sealed class TransactionListing
    {
        private readonly string _transactionalId;
        private readonly long _producerId;
        private readonly TransactionState _state;

        /// <summary>
        /// Creates a listing.
        /// </summary>
        public TransactionListing(string transactionalId, long producerId, TransactionState state)
        {
            _transactionalId = transactionalId;
            _producerId = producerId;
            _state = state;
        }

        /// <summary>
        /// Returns the transactional id.
        /// </summary>
        public string TransactionalId() => _transactionalId;

        /// <summary>
        /// Returns the producer id.
        /// </summary>
        public long ProducerId() => _producerId;

        /// <summary>
        /// Returns the transaction state.
        /// </summary>
        public TransactionState State() => _state;
    }
}
