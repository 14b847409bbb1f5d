using System;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for float values (big endian IEEE 754 binary floating
    ///     point format, i.e., little endian byte ordering is *not* used).
    /// </summary>
    public sealed class FloatSerializer : ISerializer<float?>
    {
        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(string topic, float? data)
        {
            if (data == null) { return null; }

            float f = (float)data;

            int bits = JavaFloat.FloatToRawIntBits(f);

            // Big-endian, matching FloatDeserializer, so 1.0f becomes 3F 80 00 00. Unlike
            // DoubleSerializer, NaN bits are not canonicalized here.
            return new byte[]
            {
                (byte)(bits >> 24),
                (byte)(bits >> 16),
                (byte)(bits >> 8),
                (byte)(bits)
            };
        }
    }
}
