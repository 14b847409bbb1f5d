/*
 * Reads a 16-bit big-endian signed value from exactly two bytes. Any other length throws
 * SerializationException.
 */
using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for short values (big endian).
    /// </summary>
    public sealed class ShortDeserializer : IDeserializer<short?>
    {
        /// <inheritdoc/>
        public short? Deserialize(string topic, ReadOnlySpan<byte> data)
        {
            if (data.Length != 2)
            {
                throw new SerializationException("Size of data received by ShortDeserializer is not 2");
            }

            // The bytes combine into an int and the cast keeps the low 16 bits, so 01 02 gives 258
            // and FF FE gives -2.
            return (short)((data[0] << 8) | data[1]);
        }
    }
}
