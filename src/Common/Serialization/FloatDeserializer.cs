using System;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for float values (big endian IEEE 754 binary floating
    ///     point format, i.e., little endian byte ordering is *not* used).
    /// </summary>
    public sealed class FloatDeserializer : IDeserializer<float?>
    {
        /// <inheritdoc/>
        public float? Deserialize(
            string topic, ReadOnlySpan<byte> data)
        {
            // Exactly four bytes are required. Any other length, including an empty span, is
            // rejected.
            if (data.Length != 4)
            {
                throw new SerializationException("Size of data received by Deserializer is not 4");
            }

            // Four bytes, most significant first: 3F 80 00 00 yields the bit pattern of 1.0f
            // before conversion.
            int value = 0;
            foreach (byte b in data)
            {
                value <<= 8;
                value |= (b & 0xFF);
            }

            return JavaFloat.IntBitsToFloat(value);
        }
    }
}
