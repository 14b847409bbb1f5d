using System;
using System.Collections.Generic;
using Confluent.Kafka.Common.Header;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     Extension methods for <see cref="ISerializer{T}"/>.
    /// </summary>
    public static class SerializerExtensions
    {
        /// <summary>
        ///     Serializes <paramref name="data" /> to a <see cref="ReadOnlyMemory{byte}" />.
        /// </summary>
        /// <remarks>
        ///     For <see cref="ISerializerWithHeaders{T}" /> this method serializes <paramref name="data" />
        ///     with the provided <paramref name="headers"/> with the payload. For a normal <see cref="ISerializer{T}" />
        ///     this method serializes just the <paramref name="data" />.
        /// </remarks>
        /// <param name="serializer">
        ///     <see cref="ISerializer{T}" /> instance on which to execute Serialize
        /// </param>
        /// <param name="topic">
        ///     The topic associated with the data (ignored by built-in serializers,
        ///     but relevant to some custom implementations - e.g. if using a schema
        ///     registry).
        /// </param>
        /// <param name="headers">
        ///     headers to attached with the data.
        /// </param>
        /// <param name="data">
        ///     The data to serialize.
        /// </param>
        /// <returns>
        ///     The serialized value.
        /// </returns>
        public static ReadOnlyMemory<byte>? Serialize<T>(
            this ISerializer<T> serializer,
            string topic,
            IHeaders headers,
            T data)
        {
            // Checked first, so a null serializer gives a named argument error rather than a null
            // reference on the fallback call.
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // The header-aware interface is preferred, and plain serializers never see the
            // headers. Headers are forwarded without a null check. A null result means the value
            // has no bytes.
            if (serializer is ISerializerWithHeaders<T> serializerWithHeaders)
            {
                return serializerWithHeaders.Serialize(topic, headers, data);
            }
            
            return serializer.Serialize(topic, data);
        }

        /// <summary>
        ///     Configure a serializer if it implements
        ///     <see cref="ISerializerWithConfigure{T}.Configure(IReadOnlyDictionary{string, object}, bool)"/>
        /// </summary>
        /// <param name="serializer">
        ///     <see cref="ISerializer{T}" /> instance on which to execute Configure
        /// </param>
        /// <param name="configs">Configs.</param>
        /// <param name="isKey">IsKey.</param>
        public static void Configure<T>(
            this ISerializer<T> serializer,
            IReadOnlyDictionary<string, object> configs, bool isKey)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Serializers without the configure interface are skipped without error. Configs,
            // including null, are forwarded unchecked.
            if (serializer is ISerializerWithConfigure<T> serializerWithConfiguration)
            {
                serializerWithConfiguration.Configure(configs, isKey);
            }
        }
    }
}
