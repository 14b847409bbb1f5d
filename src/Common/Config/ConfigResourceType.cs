namespace Confluent.Kafka.Common.Config
{
    /// <summary>
    ///     Defines the different types of config resources.
    /// </summary>
    public enum ConfigResourceType
    {
        /// <summary>
        /// Values are non-consecutive powers of two, so casting 1 or 3 gives an unnamed value. An
        /// unset value reads as UNKNOWN.
        /// </summary>
        GROUP = 32,
        
        CLIENT_METRICS = 16,
        /// <summary>
        ///     Broker logger.
        /// </summary>
        BROKER_LOGGER = 8,

        /// <summary>
        ///     Broker.
        /// </summary>
        BROKER = 4,

        /// <summary>
        ///     Topic.
        /// </summary>
        TOPIC = 2,

        /// <summary>
        ///     Unknown.
        /// </summary>
        UNKNOWN = 0
    }
}
