/*
 * Decodes bytes to a string with a charset that starts as UTF-8 and can be replaced by Configure.
 * Deserialize uses whichever charset the last Configure call left in the field.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for <see cref="string"/> values.
    /// </summary>
    public sealed class StringDeserializer : IDeserializerWithConfigure<string>
    {
        private JavaCharset _encoding = JavaCharset.Utf8;

        /// <inheritdoc/>
        public void Configure(IReadOnlyDictionary<string, object> configs, bool isKey)
        {
            // The first key name depends on isKey, key.deserializer.encoding or
            // value.deserializer.encoding, and deserializer.encoding is passed as a further name
            // to ConfiguredName.
            var encoding = JavaCharset.ConfiguredName(
                configs,
                isKey ? "key.deserializer.encoding" : "value.deserializer.encoding",
                "deserializer.encoding");
            // When no name comes back, the current charset stays as it is, UTF-8 unless changed
            // earlier.
            if (encoding != null)
            {
                _encoding = JavaCharset.Configured(encoding);
            }
        }

        /// <inheritdoc/>
        public string Deserialize(string topic, ReadOnlySpan<byte> data)
            => _encoding.Decode(data);
    }
}
