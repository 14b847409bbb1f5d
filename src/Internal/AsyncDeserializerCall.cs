using System;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Header;
using Confluent.Kafka.Common.Serialization;

namespace Confluent.Kafka.Internal
{
    /// <remarks>
    /// A deserializer as the consumer calls it. A built-in wrapper exposes the synchronous deserializer it
    /// wraps, with its headers and memory sides; any other deserializer is asked for its own headers side
    /// and whether it retains.
    /// </remarks>
    internal sealed class AsyncDeserializerCall<T>
    {
        internal AsyncDeserializerCall(IAsyncDeserializer<T> deserializer)
        {
            Deserializer = deserializer;
            // A built-in wrapper sets only the inner sides and leaves WithHeaders null and Retains
            // false. Any other deserializer leaves all the inner sides null.
            if (deserializer is IAsyncBuiltInDeserializer<T> builtIn)
            {
                Inner = builtIn.Inner;
                InnerWithHeaders = Inner as IDeserializerWithHeaders<T>;
                InnerWithMemory = Inner as IDeserializerWithReadOnlyMemory<T>;
            }
            else
            {
                WithHeaders = deserializer as IAsyncDeserializerWithHeaders<T>;
                Retains = deserializer is IAsyncDeserializerWithRetention<T>;
            }
        }

        internal IAsyncDeserializer<T> Deserializer { get; }

        internal IDeserializer<T> Inner { get; }

        internal IDeserializerWithHeaders<T> InnerWithHeaders { get; }

        internal IDeserializerWithReadOnlyMemory<T> InnerWithMemory { get; }

        internal IAsyncDeserializerWithHeaders<T> WithHeaders { get; }

        internal bool Retains { get; }

        /// <remarks>
        /// Uses the headers side when there is one, and the plain call otherwise.
        /// </remarks>
        internal ValueTask<T> DeserializeAwaited(string topic, IHeaders headers,
                                                 ReadOnlyMemory<byte> data, CancellationToken cancellationToken)
        {
            // A built-in wrapper never has WithHeaders, so this goes through its plain call and
            // the headers are not passed.
            return WithHeaders != null
                ? WithHeaders.Deserialize(topic, headers, data, cancellationToken)
                : Deserializer.Deserialize(topic, data, cancellationToken);
        }
    }
}
