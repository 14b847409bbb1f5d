/*
 * Each Check overload throws through DefaultMethodGuard.NeverCalled when a serde declares a member
 * that the client would never call, because the serde lacks the interface that member belongs to.
 * The evolved-member checks run first: a headered Serialize or Deserialize without the matching
 * headered interface. After that, and only when disposes is true, the close checks run.
 * Synchronous serdes go through CheckClose, which asks for IDisposable, and asynchronous serdes go
 * through CheckAsyncClose, which asks for IAsyncDisposable.
 */
using System;
using System.Threading;
using Confluent.Kafka.Common.Header;
using Confluent.Kafka.Common.Serialization;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    ///     Rejects a serde that declares an evolved member without implementing the interface
    ///     through which the client would call it, and a serde the client disposes that declares a
    ///     close member the client would never call.
    /// </summary>
    internal static class SerdeGuard
    {
        /// <summary>
        ///     Checks an implementation's headered synchronous member; where it is destined for a
        ///     client that disposes, also whether it declares a close member that would never run.
        ///     <paramref name="disposes"/> is true only on the owning paths.
        /// </summary>
        internal static void Check<T>(ISerializer<T> serializer, string client, bool disposes)
        {
            // Example: a class that implements only ISerializer<int> but also declares
            // Serialize(string, IHeaders, int) is rejected, because without
            // ISerializerWithHeaders<int> the record path calls only Serialize(topic, data).
            if (!(serializer is ISerializerWithHeaders<T>) && DefaultMethodGuard.Declares(serializer, nameof(ISerializer<T>.Serialize), typeof(string), typeof(IHeaders), typeof(T)))
            {
                string type = DefaultMethodGuard.TypeText(typeof(T));
                throw DefaultMethodGuard.NeverCalled(
                    serializer, $"{nameof(ISerializer<T>.Serialize)}(string, IHeaders, {type})", $"{nameof(ISerializerWithHeaders<T>)}<{type}>", client);
            }
            CheckClose(serializer, client, disposes);
        }

        internal static void Check<T>(IDeserializer<T> deserializer, string client, bool disposes)
        {
            // The span and memory headered overloads belong to different interfaces, so each is
            // checked against its own. A deserializer that declares both without either interface
            // is reported for the span overload, since that one is tested first.
            if (!(deserializer is IDeserializerWithHeaders<T>) && DefaultMethodGuard.Declares(deserializer, nameof(IDeserializer<T>.Deserialize), typeof(string), typeof(IHeaders), typeof(System.ReadOnlySpan<byte>)))
            {
                string type = DefaultMethodGuard.TypeText(typeof(T));
                throw DefaultMethodGuard.NeverCalled(
                    deserializer, $"{nameof(IDeserializer<T>.Deserialize)}(string, IHeaders, ReadOnlySpan<byte>)", $"{nameof(IDeserializerWithHeaders<T>)}<{type}>", client);
            }
            // Implementing IDeserializerWithHeaders does not cover this overload; only
            // IDeserializerWithReadOnlyMemory does.
            if (!(deserializer is IDeserializerWithReadOnlyMemory<T>) && DefaultMethodGuard.Declares(deserializer, nameof(IDeserializer<T>.Deserialize), typeof(string), typeof(IHeaders), typeof(System.ReadOnlyMemory<byte>)))
            {
                string type = DefaultMethodGuard.TypeText(typeof(T));
                throw DefaultMethodGuard.NeverCalled(
                    deserializer, $"{nameof(IDeserializer<T>.Deserialize)}(string, IHeaders, ReadOnlyMemory<byte>)", $"{nameof(IDeserializerWithReadOnlyMemory<T>)}<{type}>", client);
            }
            CheckClose(deserializer, client, disposes);
        }

        internal static void Check<T>(IAsyncSerializer<T> serializer, string client, bool disposes)
        {
            // The CancellationToken is part of the signature being looked for, so a headered
            // overload without it does not match here.
            if (!(serializer is IAsyncSerializerWithHeaders<T>) && DefaultMethodGuard.Declares(serializer, nameof(IAsyncSerializer<T>.Serialize), typeof(string), typeof(IHeaders), typeof(T), typeof(CancellationToken)))
            {
                string type = DefaultMethodGuard.TypeText(typeof(T));
                throw DefaultMethodGuard.NeverCalled(
                    serializer, $"{nameof(IAsyncSerializer<T>.Serialize)}(string, IHeaders, {type}, CancellationToken)", $"{nameof(IAsyncSerializerWithHeaders<T>)}<{type}>", client);
            }
            CheckAsyncClose(serializer, client, disposes);
        }

        internal static void Check<T>(IAsyncDeserializer<T> deserializer, string client, bool disposes)
        {
            // As with the serializer, the headered overload is recognised only with the
            // ReadOnlyMemory payload and a trailing CancellationToken.
            if (!(deserializer is IAsyncDeserializerWithHeaders<T>) && DefaultMethodGuard.Declares(deserializer, nameof(IAsyncDeserializer<T>.Deserialize), typeof(string), typeof(IHeaders), typeof(System.ReadOnlyMemory<byte>), typeof(CancellationToken)))
            {
                throw DefaultMethodGuard.NeverCalled(
                    deserializer, $"{nameof(IAsyncDeserializer<T>.Deserialize)}(string, IHeaders, ReadOnlyMemory<byte>, CancellationToken)", $"{nameof(IAsyncDeserializerWithHeaders<T>)}<{DefaultMethodGuard.TypeText(typeof(T))}>", client);
            }
            CheckAsyncClose(deserializer, client, disposes);
        }

        private static void CheckAsyncClose(object serde, string client, bool disposes)
        {
            // An IAsyncDisposable serde passes whatever else it declares, and so does any serde on
            // a path where the client does not dispose.
            if (!disposes || serde is IAsyncDisposable) { return; }

            // The order decides which message appears: a declared DisposeAsync first, then
            // IDisposable without IAsyncDisposable, then a declared Dispose, then Close. Each
            // message names IAsyncDisposable as the interface needed.
            if (DefaultMethodGuard.Declares(serde, nameof(IAsyncDisposable.DisposeAsync))) { throw DefaultMethodGuard.NeverCalled(serde, $"{nameof(IAsyncDisposable.DisposeAsync)}()", nameof(IAsyncDisposable), client); }
            // An async serde that implements only IDisposable fails even if it declares nothing
            // else, which matches SerdeDisposal, whose asynchronous path disposes only through
            // IAsyncDisposable.
            if (serde is IDisposable) { throw NeverDisposed(serde, client); }
            if (DefaultMethodGuard.Declares(serde, nameof(IDisposable.Dispose))) { throw DefaultMethodGuard.NeverCalled(serde, $"{nameof(IDisposable.Dispose)}()", nameof(IAsyncDisposable), client); }
            if (DefaultMethodGuard.Declares(serde, "Close")) { throw DefaultMethodGuard.NeverCalled(serde, "Close()", nameof(IAsyncDisposable), client); }
        }

        private static IllegalArgumentException NeverDisposed(object serde, string client)
            => new IllegalArgumentException(
                $"{DefaultMethodGuard.TypeText(serde.GetType())} implements {nameof(System.IDisposable)} but does not implement " +
                $"{nameof(IAsyncDisposable)}, so the {client} would never dispose it.");

        /// <summary>
        ///     A serde that a disposing client owns and that is not <see cref="IDisposable"/> must not
        ///     declare a Close member, which the client would never call.
        /// </summary>
        private static void CheckClose(object serde, string client, bool disposes)
        {
            // Serdes that implement IDisposable pass. A disposing client's synchronous serde that
            // declares Close without IDisposable is rejected. DisposeAsync is not looked for on
            // this path.
            if (!disposes || serde is IDisposable) { return; }

            if (DefaultMethodGuard.Declares(serde, "Close"))
            {
                throw DefaultMethodGuard.NeverCalled(serde, "Close()", nameof(IDisposable), client);
            }
        }
    }
}
