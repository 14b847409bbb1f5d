using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common.Header;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     Extension methods for <see cref="IAsyncSerializer{T}"/>.
    /// </summary>
    public static class AsyncSerializerExtensions
    {
        /// <summary>
        ///     Serializes <paramref name="data" /> to a <see cref="ReadOnlyMemory{byte}" />.
        /// </summary>
        /// <remarks>
        ///     For <see cref="IAsyncSerializerWithHeaders{T}" /> this method serializes <paramref name="data" />
        ///     with the provided <paramref name="headers"/> with the payload. For a normal <see cref="IAsyncSerializer{T}" />
        ///     this method serializes just the <paramref name="data" />.
        /// </remarks>
        /// <param name="serializer">
        ///     <see cref="IAsyncSerializer{T}" /> instance on which to execute Serialize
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
        public static ValueTask<ReadOnlyMemory<byte>?> Serialize<T>(
            this IAsyncSerializer<T> serializer,
            string topic,
            IHeaders headers,
            T data,
            CancellationToken cancellationToken = default)
        {
            // Thrown synchronously by the call, not through the returned ValueTask, so it escapes
            // even if the caller never awaits.
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Headers reach only the header-aware interface. Plain async serializers get topic,
            // data and the token, and the headers are dropped.
            if (serializer is IAsyncSerializerWithHeaders<T> asyncSerializerWithHeaders)
            {
                return asyncSerializerWithHeaders.Serialize(topic, headers, data, cancellationToken);
            }
            
            return serializer.Serialize(topic, data, cancellationToken);
        }

        /// <summary>
        ///     Configure a serializer using configuration parameters.
        /// </summary>
        /// <param name="serializer">
        ///     <see cref="IAsyncSerializer{T}" /> instance on which to execute the Configure method.
        /// </param>
        /// <param name="configs">
        ///     The configuration parameters.
        /// </param>
        /// <param name="isKey">IsKey.</param>
        /// <returns>
        ///     a task that completes once the serializer is configured.
        /// </returns>
        public static ValueTask Configure<T>(
            this IAsyncSerializer<T> serializer,
            IReadOnlyDictionary<string, object> configs, bool isKey, CancellationToken cancellationToken = default)
        {
            // Raised during the call, before any ValueTask exists.
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Serializers lacking the async configure interface are left as they are, with no
            // error.
            if (serializer is IAsyncSerializerWithConfigure<T> asyncSerializerWithConfiguration)
            {
                return asyncSerializerWithConfiguration.Configure(configs, isKey, cancellationToken);
            }

            // The default ValueTask is already completed, so awaiting it finishes immediately and
            // allocates nothing.
            return default;
        }
    }
}
