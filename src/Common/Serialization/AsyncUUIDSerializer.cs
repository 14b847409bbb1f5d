/*
 * Adapts the synchronous UUID serializer to the async serializer interfaces by holding one
 * instance and delegating to it. Configure and Serialize both finish synchronously and return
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
    ///     An async <see cref="IAsyncSerializer{System.Guid}"/> implementation.
    /// </summary>
    public sealed class AsyncUUIDSerializer : IAsyncSerializerWithConfigure<Guid?>, IAsyncBuiltInSerializer<Guid?>
    {
        /// <summary>
        /// This one instance holds the configured encoding, so Configure must reach it before
        /// Serialize relies on that encoding.
        /// </summary>
        private readonly UUIDSerializer _inner = new UUIDSerializer();

        /// <summary>
        /// The explicit implementation exposes the wrapped synchronous serializer only through the
        /// built-in interface.
        /// </summary>
        ISerializer<Guid?> IAsyncBuiltInSerializer<Guid?>.Inner => _inner;

        /// <inheritdoc/>
        public ValueTask Configure(IReadOnlyDictionary<string, object> configs, bool isKey, CancellationToken cancellationToken = default)
        {
            _inner.Configure(configs, isKey);
            return default;
        }

        /// <inheritdoc/>
        public ValueTask<ReadOnlyMemory<byte>?> Serialize(string topic, Guid? data, CancellationToken cancellationToken = default)
            => new ValueTask<ReadOnlyMemory<byte>?>(_inner.Serialize(topic, data));
    }
}
