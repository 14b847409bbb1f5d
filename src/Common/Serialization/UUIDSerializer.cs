/*
 * Writes a Guid as its canonical hyphenated text, encoded with a configurable charset. Configure
 * records the charset name and its lookup. A null Guid returns a null payload before the charset
 * is checked, while a non-null Guid with no charset throws SerializationException.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A serializer for <see cref="System.Guid"/> values.
    /// </summary>
    public sealed class UUIDSerializer : ISerializerWithConfigure<Guid?>
    {
        /// <summary>
        /// This field keeps the requested encoding name so the exception message can report it.
        /// </summary>
        private string _encoding = "UTF-8";
        private JavaCharset _charset = JavaCharset.Utf8;

        /// <inheritdoc/>
        public void Configure(IReadOnlyDictionary<string, object> configs, bool isKey)
        {
            var encoding = JavaCharset.ConfiguredName(
                configs,
                isKey ? "key.serializer.encoding" : "value.serializer.encoding",
                "serializer.encoding");
            if (encoding != null)
            {
                _encoding = encoding;
                // The lookup result may be null, and the check in Serialize handles that case
                // instead of Configure.
                _charset = JavaCharset.ForName(encoding);
            }
        }

        /// <inheritdoc/>
        public ReadOnlyMemory<byte>? Serialize(string topic, Guid? data)
        {
            // Because this returns first, a null Guid succeeds even when no charset was found.
            if (data == null) { return null; }

            var uuid = (Guid)data;

            if (_charset == null)
            {
                throw new SerializationException(
                    "Error when serializing UUID to byte[] due to unsupported encoding " + _encoding);
            }

            // Format "D" gives 36 characters, 32 hex digits in 8-4-4-4-12 groups joined by
            // hyphens. The invariant culture keeps the text the same whatever the thread culture
            // is.
            return _charset.Encode(
                uuid.ToString("D", CultureInfo.InvariantCulture));
        }
    }
}
