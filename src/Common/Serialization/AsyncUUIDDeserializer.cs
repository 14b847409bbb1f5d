/*
 * Adapts the synchronous UUID deserializer to the async deserializer interfaces by holding one
 * instance and delegating to it. Configure and Deserialize both finish synchronously and return
 * already-completed value tasks, and neither reads the cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     An async <see cref="IAsyncDeserializer{System.Guid}"/> implementation.
    /// </summary>
    public sealed class AsyncUUIDDeserializer : IAsyncDeserializerWithConfigure<Guid?>, IAsyncBuiltInDeserializer<Guid?>
    {
        /// <summary>
        /// This one instance holds the configured encoding, so Configure must reach it before
        /// Deserialize relies on that encoding.
        /// </summary>
        private readonly UUIDDeserializer _inner = new UUIDDeserializer();

        /// <summary>
        /// The explicit implementation exposes the wrapped synchronous deserializer only through
        /// the built-in interface.
        /// </summary>
        IDeserializer<Guid?> IAsyncBuiltInDeserializer<Guid?>.Inner => _inner;

        /// <inheritdoc/>
        public ValueTask Configure(IReadOnlyDictionary<string, object> configs, bool isKey, CancellationToken cancellationToken = default)
        {
            _inner.Configure(configs, isKey);
            return default;
        }

        /// <inheritdoc/>
        public ValueTask<Guid?> Deserialize(string topic, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
            => new ValueTask<Guid?>(_inner.Deserialize(topic, data.Span));
    }
}
