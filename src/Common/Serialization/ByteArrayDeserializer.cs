using System;
using System.Linq;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for array of byte values.
    /// </summary>
    public sealed class ByteArrayDeserializer : IDeserializer<byte[]>
    {
        /// <inheritdoc/>
        public byte[] Deserialize(
            string topic, ReadOnlySpan<byte> data)
            => data.ToArray();
    }
}
