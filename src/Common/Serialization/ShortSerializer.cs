/*
 * Writes a nullable short as two big-endian bytes, high byte first. Null yields a null payload.
 */
using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for short values.
    /// </summary>
    public sealed class ShortSerializer : ISerializer<short?>
    {
        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(
            string topic, short? data)
        {
            if (data == null) { return null; }

            short num = (short)data;

            // For example, 258 gives 01 02 and -2 gives FF FE, which matches what
            // ShortDeserializer decodes.
            return new byte[]
            {
                (byte)(num >> 8),
                (byte)(num)
            };
        }
    }
}
