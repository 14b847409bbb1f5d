using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for double values (big endian IEEE 754 binary floating
    ///     point format, i.e., little endian byte ordering is *not* used).
    /// </summary>
    public sealed class DoubleDeserializer : IDeserializer<double?>
    {
        /// <inheritdoc/>
        public double? Deserialize(
            string topic, ReadOnlySpan<byte> data)
        {
            // Any other length is rejected, including an empty span.
            if (data.Length != 8)
            {
                throw new SerializationException("Size of data received by DoubleDeserializer is not 8");
            }

            // Bits are built most significant byte first, so 3F F0 00 00 00 00 00 00 becomes 1.0.
            long value = 0;
            foreach (byte b in data)
            {
                value <<= 8;
                value |= (b & 0xFF);
            }

            return BitConverter.Int64BitsToDouble(value);
        }
    }
}
