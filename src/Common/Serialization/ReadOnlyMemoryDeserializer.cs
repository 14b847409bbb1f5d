using System;
using System.Linq;
using Confluent.Kafka.Common.Header;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for <see cref="ReadOnlyMemory{byte}"/> values.
    /// </summary>
    public sealed class ReadOnlyMemoryDeserializer : IDeserializerWithReadOnlyMemory<ReadOnlyMemory<byte>?>
    {
        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Deserialize(
            string topic, ReadOnlySpan<byte> data)
            => new ReadOnlyMemory<byte>(data.ToArray());

        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Deserialize(string topic, IHeaders headers, ReadOnlyMemory<byte> data)
            => data;
    }
}
