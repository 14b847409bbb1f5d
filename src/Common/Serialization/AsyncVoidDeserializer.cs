/*
 * Async wrapper over VoidDeserializer. The span is forwarded to the inner instance, and its result
 * is wrapped in a completed value task, so any exception is thrown by the call itself rather than
 * on await.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     An async deserializer for Null values.
    /// </summary>
    public sealed class AsyncVoidDeserializer : IAsyncDeserializer<object>, IAsyncBuiltInDeserializer<object>
    {
        /// <summary>
        /// The inner deserializer keeps no state, so one instance serves every call.
        /// </summary>
        private readonly VoidDeserializer _inner = new VoidDeserializer();

        IDeserializer<object> IAsyncBuiltInDeserializer<object>.Inner => _inner;

        /// <inheritdoc/>
        public ValueTask<object> Deserialize(
            string topic, ReadOnlyMemory<byte> data,
            CancellationToken cancellationToken = default)
            => new ValueTask<object>(_inner.Deserialize(topic, data.Span));
    }
}
