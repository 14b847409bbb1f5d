/*
 * Decodes exactly one byte into a boolean, accepting only 0x01 as true and 0x00 as false. Any
 * other length or byte value raises SerializationException rather than being coerced.
 */
using System;
using System.Globalization;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for bool values (one byte).
    /// </summary>
    public sealed class BooleanDeserializer : IDeserializer<bool?>
    {
        private const byte True = 0x01;
        private const byte False = 0x00;

        /// <inheritdoc/>
        public bool? Deserialize(
            string topic, ReadOnlySpan<byte> data)
        {
            // An empty span also fails here, so a missing payload is never returned as null.
            if (data.Length != 1)
            {
                throw new SerializationException("Size of data received by BooleanDeserializer is not 1");
            }

            var value = data[0];
            if (value == True)
            {
                return true;
            }
            else if (value == False)
            {
                return false;
            }
            else
            {
                // The byte is cast to signed for the message, so 0xFF is reported as -1 and 0x02
                // as 2.
                throw new SerializationException($"Unexpected byte received by BooleanDeserializer: {((sbyte)value).ToString(CultureInfo.InvariantCulture)}");
            }
        }
    }

}
