using Confluent.Kafka.Common.Serialization;

namespace Confluent.Kafka.Internal
{
    /// <remarks>
    /// A serializer as the producer calls it. A built-in wrapper exposes the synchronous serializer it wraps,
    /// with its headers side; any other serializer is asked for its own headers side.
    /// </remarks>
    internal sealed class AsyncSerializerCall<T>
    {
        internal AsyncSerializerCall(IAsyncSerializer<T> serializer)
        {
            Serializer = serializer;
            // A built-in wrapper leaves WithHeaders null, and any other serializer leaves Inner
            // and InnerWithHeaders null.
            if (serializer is IAsyncBuiltInSerializer<T> builtIn)
            {
                Inner = builtIn.Inner;
                InnerWithHeaders = Inner as ISerializerWithHeaders<T>;
            }
            else
            {
                WithHeaders = serializer as IAsyncSerializerWithHeaders<T>;
            }
        }

        internal IAsyncSerializer<T> Serializer { get; }

        internal ISerializer<T> Inner { get; }

        internal ISerializerWithHeaders<T> InnerWithHeaders { get; }

        internal IAsyncSerializerWithHeaders<T> WithHeaders { get; }
    }
}
