/*
 * Writes a nullable int as four big-endian bytes, the layout that IntegerDeserializer reads back.
 * Null becomes a null payload.
 */
using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for integer values (big endian).
    /// </summary>
    public sealed class IntegerSerializer : ISerializer<int?>
    {
        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(
            string topic, int? data)
        {
            if (data == null) { return null; }

            int num = (int)data;

            // Right shifts keep the sign and each cast keeps the low eight bits. For example, 258
            // becomes 00 00 01 02 and -1 becomes FF FF FF FF.
            return new byte[]
            {
                (byte)(num >> 24),
                (byte)(num >> 16),
                (byte)(num >> 8),
                (byte)(num)
            };
        }
    }
}
