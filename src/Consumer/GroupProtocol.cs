namespace Confluent.Kafka.Consumer
{
    /// <summary>
    /// Values are implicit, with CLASSIC as 0 and CONSUMER as 1, so reordering members changes
    /// them. An unset value reads as CLASSIC.
    /// </summary>
    public enum GroupProtocol
    {
        /// <summary>
        ///     Uses the Classic Consumer Group protocol.
        /// </summary>
        CLASSIC,
        /// <summary>
        ///     Uses the KIP-848 Consumer Group protocol.
        /// </summary>
        CONSUMER,
    }
}
