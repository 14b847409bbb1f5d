/*
 * Encodes a nullable boolean as one byte, 0x01 or 0x00, the format that BooleanDeserializer
 * accepts.
 */
using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for bool values (one byte).
    /// </summary>
    public sealed class BooleanSerializer : ISerializer<bool?>
    {
        private const byte True = 0x01;
        private const byte False = 0x00;

        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(
            string topic, bool? data)
        {
            // Null maps to a null payload, not to an empty array.
            if (data == null) { return null; }

            // Here data is known to be non-null, so the test selects True exactly when the value
            // is true.
            return new byte[]{data != false ? True : False};
        }
    }
}
