using Confluent.Kafka.Common.Serialization;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// A built-in async deserializer that only wraps a synchronous one, which may be called
    /// directly.
    /// </summary>
    internal interface IAsyncBuiltInDeserializer<T>
    {
        /// <summary>
        /// The wrapped synchronous deserializer.
        /// </summary>
        IDeserializer<T> Inner { get; }
    }
}
