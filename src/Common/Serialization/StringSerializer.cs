/*
 * Encodes strings to bytes with a charset that starts as UTF-8 and can be replaced by Configure. A
 * null string gives a null payload, while an empty string is passed to the charset to encode.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for <see cref="string"/> values.
    /// </summary>
    public sealed class StringSerializer : ISerializerWithConfigure<string>
    {
        private JavaCharset _encoding = JavaCharset.Utf8;

        /// <inheritdoc/>
        public void Configure(IReadOnlyDictionary<string, object> configs, bool isKey)
        {
            // The first key name depends on isKey, key.serializer.encoding or
            // value.serializer.encoding, and serializer.encoding is passed as a further name to
            // ConfiguredName.
            var encoding = JavaCharset.ConfiguredName(
                configs,
                isKey ? "key.serializer.encoding" : "value.serializer.encoding",
                "serializer.encoding");
            // When no name comes back, the existing charset is kept, UTF-8 unless changed earlier.
            if (encoding != null)
            {
                _encoding = JavaCharset.Configured(encoding);
            }
        }

        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(string topic, string data)
            => data == null ? (ReadOnlyMemory<byte>?)null : _encoding.Encode(data);
    }
}
