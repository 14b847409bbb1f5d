/*
 * Deserialize throws IllegalArgumentException for every input span, empty ones included, and never
 * returns a value.
 */
using System;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for null values.
    /// </summary>
    public sealed class VoidDeserializer : IDeserializer<object>
    {
        /// <inheritdoc/>
        public object Deserialize(
            string topic, ReadOnlySpan<byte> data)
        {
            throw new IllegalArgumentException("Data should be null for a VoidDeserializer.");
        }
    }
}
