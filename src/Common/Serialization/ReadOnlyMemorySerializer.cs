using System;
using Confluent.Kafka.Common.Header;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A Serializer for <see cref="ReadOnlyMemory{byte}"/> values.
    /// </summary>
    public sealed class ReadOnlyMemorySerializer : ISerializer<ReadOnlyMemory<byte>?>
    {
        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(
            string topic, ReadOnlyMemory<byte>? data)
            => data;
    }
}
