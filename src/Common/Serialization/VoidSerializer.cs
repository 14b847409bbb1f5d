using System;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for null values.
    /// </summary>
    public sealed class VoidSerializer : ISerializer<object>
    {
        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(string topic, object data) => null;
    }
}
