using System;
using Confluent.Kafka.Common.Errors;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for array of byte values.
    /// </summary>
    public sealed class ByteArraySerializer : ISerializer<byte[]>
    {
        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(string topic, byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            // The caller's array is wrapped, not copied, so later changes to it show in the
            // returned bytes.
            return data;
        }
    }
}
