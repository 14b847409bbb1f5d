namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// The core-error token the internal exception constructors take. It carries nothing: every
    /// caller passes default(CoreError), and the exception's text and cause come from the other
    /// arguments.
    /// </summary>
    internal struct CoreError
    {
    }
}
