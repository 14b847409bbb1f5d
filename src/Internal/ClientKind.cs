namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// The kind of client a configuration is for.
    /// </summary>
    internal enum ClientKind
    {
        Producer,
        Consumer,
        Admin
    }
}
