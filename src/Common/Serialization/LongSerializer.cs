/*
 * Writes a nullable long as eight big-endian bytes, the layout that LongDeserializer reads back.
 * Null becomes a null payload, not zero bytes.
 */
using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for long values (big endian).
    /// </summary>
    public sealed class LongSerializer : ISerializer<long?>
    {
        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(string topic, long? data)
        {
            if (data == null) { return null; }

            long num = (long)data;

            // Right shifts keep the sign and each cast keeps the low eight bits. For example, 42
            // becomes seven 00 bytes then 2A, and -1 becomes eight FF bytes.
            return new byte[]
            {
                (byte)(num >> 56),
                (byte)(num >> 48),
                (byte)(num >> 40),
                (byte)(num >> 32),
                (byte)(num >> 24),
                (byte)(num >> 16),
                (byte)(num >> 8),
                (byte)(num)
            };
        }
    }
}
