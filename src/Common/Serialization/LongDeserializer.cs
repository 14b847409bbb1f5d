/*
 * Reads a 64-bit big-endian signed integer from exactly eight bytes. Any other length, including
 * zero, throws SerializationException.
 */
using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for long values (big endian).
    /// </summary>
    public sealed class LongDeserializer : IDeserializer<long?>
    {
        /// <inheritdoc/>
        public long? Deserialize(string topic, ReadOnlySpan<byte> data)
        {
            if (data.Length != 8)
            {
                throw new SerializationException("Size of data received by LongDeserializer is not 8");
            }

            long value = 0;
            foreach (byte b in data)
            {
                value <<= 8;
                // Bytes are shifted in most significant first. For example, seven zero bytes then
                // 0x2A give 42, and eight 0xFF bytes give -1 once the sign bit is reached.
                value |= (b & 0xFF);
            }

            return value;
        }
    }
}
