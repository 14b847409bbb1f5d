/*
 * Decodes bytes to text with a configurable charset, then parses that text as a UUID string into a
 * Guid. Configure only records the charset name and its lookup. If the lookup returned no charset,
 * the problem appears on the next Deserialize call as a SerializationException that names the
 * encoding.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A deserializer for <see cref="System.Guid"/> values.
    /// </summary>
    public sealed class UUIDDeserializer : IDeserializerWithConfigure<Guid?>
    {
        /// <summary>
        /// This field keeps the requested encoding name so that error messages can report it.
        /// </summary>
        private string _encoding = "UTF-8";
        private JavaCharset _charset = JavaCharset.Utf8;

        /// <inheritdoc/>
        public void Configure(IReadOnlyDictionary<string, object> configs, bool isKey)
        {
            var encoding = JavaCharset.ConfiguredName(
                configs,
                isKey ? "key.deserializer.encoding" : "value.deserializer.encoding",
                "deserializer.encoding");
            if (encoding != null)
            {
                _encoding = encoding;
                // The charset looked up here may be null, which Deserialize checks for, so an
                // unusable name does not make Configure fail.
                _charset = JavaCharset.ForName(encoding);
            }
        }

        /// <inheritdoc/>
        public Guid? Deserialize(string topic, ReadOnlySpan<byte> data)
        {
            if (_charset == null)
            {
                throw new SerializationException(
                    "Error when deserializing ByteBuffer to UUID due to unsupported encoding " + _encoding,
                    new IllegalArgumentException(_encoding));
            }

            // No length check is made here, so empty input decodes to an empty string and the
            // parser decides whether it is valid.
            var uuidString = _charset.Decode(data);
            try
            {
                return JavaUuid.FromString(uuidString);
            }
            catch (IllegalArgumentException e)
            {
                // Parse failures are rethrown as SerializationException, with the original
                // exception kept as the inner one.
                throw new SerializationException("Error parsing data into UUID", e);
            }
        }
    }
}
