using Confluent.Kafka.Common.Serialization;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// A built-in async serializer that only wraps a synchronous one, which may be called directly.
    /// </summary>
    internal interface IAsyncBuiltInSerializer<T>
    {
        /// <summary>
        /// The wrapped synchronous serializer.
        /// </summary>
        ISerializer<T> Inner { get; }
    }
}
