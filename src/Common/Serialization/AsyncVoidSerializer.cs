/*
 * Async wrapper over VoidSerializer. The inner instance returns null for any input, so every call
 * yields a completed value task holding a null payload.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     An async serializer for Null values.
    /// </summary>
    public sealed class AsyncVoidSerializer : IAsyncSerializer<object>, IAsyncBuiltInSerializer<object>
    {
        /// <summary>
        /// The inner serializer keeps no state, so one instance serves every call.
        /// </summary>
        private readonly VoidSerializer _inner = new VoidSerializer();

        ISerializer<object> IAsyncBuiltInSerializer<object>.Inner => _inner;

        /// <inheritdoc/>
        public ValueTask<ReadOnlyMemory<byte>?> Serialize(
            string topic, object data,
            CancellationToken cancellationToken = default)
            => new ValueTask<ReadOnlyMemory<byte>?>(_inner.Serialize(topic, data));
    }
}
