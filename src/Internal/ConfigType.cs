namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// The type of a client configuration value.
    /// </summary>
    internal enum ConfigType
    {
        Boolean,
        String,
        Password,
        Int,
        Short,
        Long,
        Double,
        List,
        Class
    }
}
