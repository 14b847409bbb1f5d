using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common.Header;

namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     Extension methods for <see cref="IAsyncDeserializer{T}"/>.
    /// </summary>
    public static class AsyncDeserializerExtensions
    {
        /// <summary>
        ///     Deserialize <paramref name="data" />.
        /// </summary>
        /// <remarks>
        ///     For <see cref="IAsyncDeserializerWithHeaders{T}" /> this method deserializes <paramref name="data" />
        ///     with the provided <paramref name="headers"/>. If the implementation is a
        ///     <see cref="IAsyncDeserializer{T}" />, this method just deserializes <paramref name="data"/> which does
        ///     not have <paramref name="headers"/> attached to it.
        /// </remarks>
        /// <param name="deserializer">
        ///     <see cref="IAsyncDeserializer{T}" /> instance on which to execute Deserialize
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
        public static ValueTask<T> Deserialize<T>(
            this IAsyncDeserializer<T> deserializer,
            string topic,
            IHeaders headers,
            ReadOnlyMemory<byte> data,
            CancellationToken cancellationToken = default)
        {
            // The throw happens during the call itself, not inside the returned ValueTask, so it
            // surfaces even if the result is never awaited.
            if (deserializer == null)
            {
                throw new ArgumentNullException(nameof(deserializer));
            }

            // Only the header-aware interface receives the headers. The plain overload still gets
            // topic, data and the token, but the headers are dropped.
            if (deserializer is IAsyncDeserializerWithHeaders<T> asyncDeserializerWithHeaders)
            {
                return asyncDeserializerWithHeaders.Deserialize(topic, headers, data, cancellationToken);
            }
            
            return deserializer.Deserialize(topic, data, cancellationToken);
        }

        /// <summary>
        ///     Configure a deserializer if it implements
        ///     <see cref="IAsyncDeserializerWithConfigure{T}.Configure(IReadOnlyDictionary{string, object}, bool)"/>
        /// </summary>
        /// <param name="deserializer">
        ///     <see cref="IAsyncDeserializer{T}" /> instance on which to execute Configure
        /// </param>
        /// <param name="configs">Configs.</param>
        /// <param name="isKey">IsKey.</param>
        /// <returns>
        ///     a task that completes once the deserializer is configured.
        /// </returns>
        public static ValueTask Configure<T>(
            this IAsyncDeserializer<T> deserializer,
            IReadOnlyDictionary<string, object> configs, bool isKey, CancellationToken cancellationToken = default)
        {
            // Thrown directly from the call rather than stored in the ValueTask.
            if (deserializer == null)
            {
                throw new ArgumentNullException(nameof(deserializer));
            }

            // Implementations without async configure support are skipped rather than rejected.
            if (deserializer is IAsyncDeserializerWithConfigure<T> asyncDeserializerWithConfiguration)
            {
                return asyncDeserializerWithConfiguration.Configure(configs, isKey, cancellationToken);
            }

            // A default ValueTask is already complete, so awaiting it returns at once without
            // allocating.
            return default;
        }
    }
}
