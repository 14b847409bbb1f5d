namespace Confluent.Kafka.Common.Record
{
    /// <summary>
    ///     Defines a timestamp type.
    /// </summary>
    public enum TimestampType
    {
        /// <summary>
        ///     Timestamp not available.
        /// </summary>
        NO_TIMESTAMP_TYPE = -1,

        /// <summary>
        ///     Message creation time.
        /// </summary>
        /// <remarks>
        ///    This time is client provided, and not necesserily wall-clock time.
        /// </remarks>
        CREATE_TIME = 0,

        /// <summary>
        ///     Timestamp assigned by the broker.
        /// </summary>
        /// <remarks>
        ///     This time is wall-clock time as provided by the broker.
        /// </remarks>
        LOG_APPEND_TIME = 1
    }
}
