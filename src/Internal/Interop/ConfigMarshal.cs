/*
 * Turns a list of string key/value pairs into a native client config, then into a native producer,
 * consumer or admin client. Validate first rejects keys and values containing NUL characters.
 * ValidatedConfig then pins each string, fills a native map and builds the kind-specific config,
 * which CreateClient uses; Dispose tears down config, map and pins in that order. NewClient runs
 * this synchronously, while CreateClientAwaited runs creation on the thread pool and coordinates
 * serde disposal. TextOf reads a setting back out of the managed list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
namespace Confluent.Kafka.Internal.Interop
{
    internal static class ConfigMarshal
    {
        /// <summary>
        /// The ValidatedConfig is disposed once the client pointer is returned or creation throws;
        /// the caller owns the client pointer.
        /// </summary>
        internal static IntPtr NewClient(IReadOnlyList<KeyValuePair<string, string>> configs, ClientKind client)
        {
            using var config = Validate(configs, client);
            return config.CreateClient();
        }

        /// <summary>
        /// The awaited form of client creation shared by the consumer and the producer. It owns
        /// validated and disposes it on every path, before the client is started. The client is
        /// created on the thread pool, off the caller. A cancel is honoured until the client
        /// exists; after that started is called on it and its result returned.
        /// </summary>
        internal static async Task<T> CreateClientAwaited<T>(
            ValidatedConfig validated,
            ConfiguredSerdes serdes,
            string constructionFailedMessage,
            Func<IntPtr, SerdeDisposal, T> started,
            CancellationToken cancellationToken)
        {
            IntPtr classPointer;
            SerdeDisposal disposal;
            using (validated)
            {
                // As in the clients' Create: a construction failure disposes the built serdes once,
                // and any other failure, a cancel included, hands disposal back to the configured
                // serdes.
                disposal = serdes != null
                    ? await serdes.BuildAwaited(cancellationToken).ConfigureAwait(false)
                    : null;
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The token is checked first and is also given to Task.Run, so a cancel before
                    // the delegate starts skips creation. Once CreateClient is running, it
                    // finishes.
                    classPointer = await Task.Run(() => validated.CreateClient(), cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (KafkaException ex) when (ex.Message == constructionFailedMessage)
                {
                    if (disposal != null) await disposal.DisposeOnceAsync().ConfigureAwait(false);
                    throw;
                }
                catch
                {
                    if (serdes != null) await serdes.DisposeBuiltAwaited().ConfigureAwait(false);
                    throw;
                }
            }

            // By this point validated is already disposed, so started receives only the client
            // pointer and the disposal. If started throws, the disposal runs once before the
            // exception is rethrown.
            try
            {
                return started(classPointer, disposal);
            }
            catch
            {
                if (disposal != null) await disposal.DisposeOnceAsync().ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Every key and value is checked before anything native is allocated, so a NUL character
        /// fails with nothing to free. The parameter name passed to the check is "conf" for the
        /// admin client and "configs" otherwise. If Read throws, the partly built config is
        /// disposed before rethrowing.
        /// </summary>
        internal static ValidatedConfig Validate(IReadOnlyList<KeyValuePair<string, string>> configs, ClientKind client)
        {
            string parameter = client == ClientKind.Admin ? "conf" : "configs";
            foreach (KeyValuePair<string, string> entry in configs)
            {
                NativeStrings.Validate(
                    entry.Key,
                    "A configuration key must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    parameter);
                NativeStrings.Validate(
                    entry.Value,
                    "A configuration value must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    parameter);
            }

            var result = new ValidatedConfig(client, configs.Count);
            try
            {
                result.Read(configs);
                return result;
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, the last match wins, and null means no
        /// match. For example, with [("a","1"),("a","2")] and key "a", the result is "2".
        /// </summary>
        internal static string? TextOf(IReadOnlyList<KeyValuePair<string, string>> configs, string key)
        {
            string? result = null;
            foreach (KeyValuePair<string, string> entry in configs)
            {
                if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                    result = entry.Value;
            }
            return result;
        }

        /// <summary>
        /// This dispatcher, like CreateClient and DestroyConfig below, throws
        /// ArgumentOutOfRangeException for a ClientKind other than producer, consumer or admin.
        /// </summary>
        private static IntPtr NewConfig(ClientKind client, IntPtr map, ref IntPtr outErr)
            => client switch
            {
                ClientKind.Producer => NativeMethods.ProducerConfigNew(map, ref outErr),
                ClientKind.Consumer => NativeMethods.ConsumerConfigNew(map, ref outErr),
                ClientKind.Admin => NativeMethods.AdminClientConfigNew(map, ref outErr),
                _ => throw new ArgumentOutOfRangeException(nameof(client), client, null)
            };

        private static IntPtr CreateClient(ClientKind client, IntPtr clientConfig, ref IntPtr outErr)
            => client switch
            {
                ClientKind.Producer => NativeMethods.KafkaProducerNew(clientConfig, IntPtr.Zero, IntPtr.Zero, ref outErr),
                ClientKind.Consumer => NativeMethods.KafkaConsumerNew(clientConfig, IntPtr.Zero, IntPtr.Zero, ref outErr),
                ClientKind.Admin => NativeMethods.AdminClientCreate(clientConfig, ref outErr),
                _ => throw new ArgumentOutOfRangeException(nameof(client), client, null)
            };

        private static void DestroyConfig(ClientKind client, IntPtr clientConfig, ref IntPtr outErr)
        {
            switch (client)
            {
                case ClientKind.Producer: NativeMethods.ProducerConfigDestroy(clientConfig, ref outErr); break;
                case ClientKind.Consumer: NativeMethods.ConsumerConfigDestroy(clientConfig, ref outErr); break;
                case ClientKind.Admin: NativeMethods.AdminClientConfigDestroy(clientConfig, ref outErr); break;
                default: throw new ArgumentOutOfRangeException(nameof(client), client, null);
            }
        }

        /// <summary>
        /// Resetting to zero lets Dispose reuse one outErr across its successive destroy calls.
        /// </summary>
        private static void FreeError(ref IntPtr error)
        {
            if (error != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(error);
                error = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Owns the pins, native map and client config produced by Read; Read is called before
        /// CreateClient.
        /// </summary>
        internal sealed class ValidatedConfig : IDisposable
        {
            private readonly ClientKind _client;
            private readonly List<Utf8Marshal.PinnedUtf8String> _pins;
            private IntPtr _map;
            private IntPtr _clientConfig;
            /// <summary>
            /// Set through Interlocked.Exchange, so only the first Dispose call, even among
            /// concurrent ones, releases anything.
            /// </summary>
            private int _disposed;

            internal ValidatedConfig(ClientKind client, int count)
            {
                _client = client;
                _pins = new List<Utf8Marshal.PinnedUtf8String>(count * 2);
            }

            /// <summary>
            /// Each pin is kept in _pins for the object's lifetime, because the map holds only
            /// pointers to their bytes. If a step throws, _map and _clientConfig keep whatever was
            /// already built, and Dispose frees only the nonzero ones.
            /// </summary>
            internal void Read(IReadOnlyList<KeyValuePair<string, string>> configs)
            {
                IntPtr outErr = IntPtr.Zero;
                _map = NativeMethods.MapNew(ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                foreach (KeyValuePair<string, string> entry in configs)
                {
                    Utf8Marshal.PinnedUtf8String key = Utf8Marshal.Pin(entry.Key);
                    _pins.Add(key);
                    Utf8Marshal.PinnedUtf8String value = Utf8Marshal.Pin(entry.Value);
                    _pins.Add(value);
                    NativeMethods.MapPut(_map, key.Pointer, value.Pointer, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                }
                _clientConfig = ConfigMarshal.NewConfig(_client, _map, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
            }

            /// <summary>
            /// The config stays owned by this object after the client is created, and Dispose
            /// destroys it later.
            /// </summary>
            internal IntPtr CreateClient()
            {
                IntPtr outErr = IntPtr.Zero;
                IntPtr result = ConfigMarshal.CreateClient(_client, _clientConfig, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                return result;
            }

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _disposed, 1) != 0)
                    return;
                IntPtr outErr = IntPtr.Zero;
                // The client config is destroyed first, then the map the config was built from,
                // then the pins that back the map's strings.
                if (_clientConfig != IntPtr.Zero)
                {
                    ConfigMarshal.DestroyConfig(_client, _clientConfig, ref outErr);
                    FreeError(ref outErr);
                }
                if (_map != IntPtr.Zero)
                {
                    NativeMethods.MapDestroy(_map, ref outErr);
                    FreeError(ref outErr);
                }
                foreach (Utf8Marshal.PinnedUtf8String pin in _pins)
                    pin.Dispose();
            }
        }
    }
}
