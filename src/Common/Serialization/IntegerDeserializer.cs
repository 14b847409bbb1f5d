/*
 * Reads a 32-bit big-endian signed integer from exactly four bytes. Any other length, including
 * zero, throws SerializationException.
 */
using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for integer values (big endian).
    /// </summary>
    public sealed class IntegerDeserializer : IDeserializer<int?>
    {
        /// <inheritdoc/>
        public int? Deserialize(string topic, ReadOnlySpan<byte> data)
        {
            if (data.Length != 4)
            {
                throw new SerializationException("Size of data received by IntegerDeserializer is not 4");
            }

            int value = 0;
            foreach (byte b in data)
            {
                value <<= 8;
                // Bytes are shifted in most significant first. For example, 00 00 01 02 gives 258,
                // and FF FF FF FF gives -1 because the last shifts set the sign bit.
                value |= (b & 0xFF);
            }

            return value;
        }
    }
}
