using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for double values (big endian IEEE 754 binary floating
    ///     point format, i.e., little endian byte ordering is *not* used).
    /// </summary>
    public sealed class DoubleSerializer : ISerializer<double?>
    {
        private const long CanonicalNaNBits = 0x7ff8000000000000L;
        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(string topic, double? data)
        {
            if (data == null) { return null; }

            double d = (double)data;

            // Every NaN is written with the one canonical pattern, so NaN payload bits are not
            // preserved and all NaNs serialize identically.
            long bits = double.IsNaN(d)
                ? CanonicalNaNBits
                : BitConverter.DoubleToInt64Bits(d);

            // Big-endian, so 1.0 becomes 3F F0 00 00 00 00 00 00. Each cast to byte keeps only the
            // low eight bits of its shift.
            return new byte[]
            {
                (byte)(bits >> 56),
                (byte)(bits >> 48),
                (byte)(bits >> 40),
                (byte)(bits >> 32),
                (byte)(bits >> 24),
                (byte)(bits >> 16),
                (byte)(bits >> 8),
                (byte)(bits)
            };
        }
    }
}
