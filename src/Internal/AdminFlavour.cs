namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// Which future a client operation hands out: the blocking KafkaFuture or the AsyncKafkaFuture.
    /// </summary>
    internal enum AdminFlavour
    {
        /// <summary>
        /// The blocking KafkaFuture.
        /// </summary>
        Sync,

        /// <summary>
        /// The AsyncKafkaFuture.
        /// </summary>
        Async,

        /// <summary>
        /// Another name for Sync, the classic blocking flavour.
        /// </summary>
        Classic = Sync
    }
}
