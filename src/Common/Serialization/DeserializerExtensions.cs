using System;
using System.Collections.Generic;
using Confluent.Kafka.Common.Header;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     Extension methods for <see cref="IDeserializer{T}"/>.
    /// </summary>
    public static class DeserializerExtensions
    {
        /// <summary>
        ///     Deserializes <paramref name="data" />.
        /// </summary>
        /// <remarks>
        ///     For <see cref="IDeserializerWithHeaders{T}" /> this method deserializes <paramref name="data" />
        ///     with the provided <paramref name="headers"/> with the payload. For a normal <see cref="IDeserializer{T}" />
        ///     this method deserializes just the <paramref name="data" />.
        /// </remarks>
        /// <param name="deserializer">
        ///     <see cref="IDeserializer{T}" /> instance on which to execute Deserialize
        /// </param>
        /// <param name="topic">
        ///     The topic associated with the data (ignored by built-in deserializers,
        ///     but relevant to some custom implementations - e.g. if using a schema
        ///     registry).
        /// </param>
        /// <param name="headers">
        ///     headers to attached with the data.
        /// </param>
        /// <param name="data">
        ///     The data to deserialize.
        /// </param>
        /// <returns>
        ///     The deserialized value.
        /// </returns>
        public static T Deserialize<T>(
            this IDeserializer<T> deserializer,
            string topic,
            IHeaders headers,
            ReadOnlySpan<byte> data)
        {
            // Checked before the type test, so a null deserializer fails with a named argument
            // instead of reaching the plain call and throwing a null reference.
            if (deserializer == null)
            {
                throw new ArgumentNullException(nameof(deserializer));
            }

            // The header-aware interface wins when present. Otherwise the headers are dropped and
            // only topic and data reach the deserializer. Headers are passed on without a null
            // check.
            if (deserializer is IDeserializerWithHeaders<T> withHeaders)
            {
                return withHeaders.Deserialize(topic, headers, data);
            }
            else
            {
                return deserializer.Deserialize(topic, data);
            }
        }

        /// <summary>
        ///     Configure a deserializer if it implements
        ///     <see cref="IDeserializerWithConfigure{T}.Configure(IReadOnlyDictionary{string, object}, bool)"/>
        /// </summary>
        /// <param name="deserializer">
        ///     <see cref="IDeserializer{T}" /> instance on which to execute Configure
        /// </param>
        /// <param name="configs">Configs.</param>
        /// <param name="isKey">IsKey.</param>
        public static void Configure<T>(
            this IDeserializer<T> deserializer,
            IReadOnlyDictionary<string, object> configs, bool isKey)
        {
            // Fails before the type test, so a null deserializer is reported even when it has no
            // configure support.
            if (deserializer == null)
            {
                throw new ArgumentNullException(nameof(deserializer));
            }

            // Deserializers without the configure interface are left as they are, with no error.
            // Configs are passed on unchecked, so null reaches the implementation.
            if (deserializer is IDeserializerWithConfigure<T> deserializerWithConfiguration)
            {
                deserializerWithConfiguration.Configure(configs, isKey);
            }
        }
    }
}
