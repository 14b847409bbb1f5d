/*
 * Declares delegate shapes for native admin calls, and turns a native future whose result is a map
 * of integer keys to inner futures into a dictionary of managed transaction-listing futures, one
 * per key. BrokerListings.Create gives Build and Issue to a NativeFutureSource over the outer
 * handle. Build converts the map once and caches the result under a lock. Issue builds and then
 * starts each inner source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal;

internal sealed partial class NativeAdminClient : IDisposable
{
    private delegate nint RpcWithOptions(SafeAdminClientHandle admin, nint options, out nint outErr);

    private delegate nint GroupIdsRpc(SafeAdminClientHandle admin, nint groupIds, nint options, out nint outErr);
    /// <summary>
    /// Unlike the RPC delegates, the error slot here is ref, so callers must initialise it before
    /// the call.
    /// </summary>
    private delegate void SeedOffsetsFunction(nint mock, nint newOffsets, ref nint outErr);

    internal delegate nint ResultFuture(nint result, out nint outErr);

    internal delegate nint KeyedResultFuture(nint result, nint key, out nint outErr);

    private delegate void ListSetter(nint native, nint list, ref nint outErr);

    private delegate void PrincipalListSetter(nint native, nint principals, ref nint outErr);

    internal sealed class BrokerListings
    {
        private readonly SafeKafkaFutureHandle _outer;
        private readonly AdminFlavour _flavour;

        private readonly object _lock = new object();
        /// <summary>
        /// Both stay null until the first successful Build and are then assigned together, so a
        /// non-null _futures implies _sources is set.
        /// </summary>
        private Dictionary<int, NativeFutureSource<IReadOnlyCollection<TransactionListing>>>? _sources;
        private IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>? _futures;

        private BrokerListings(SafeKafkaFutureHandle outer, AdminFlavour flavour)
        {
            _outer = outer;
            _flavour = flavour;
        }

        internal static NativeFutureSource<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>> Create(SafeKafkaFutureHandle outer, AdminFlavour flavour)
        {
            var listings = new BrokerListings(outer, flavour);
            return NativeFutureSource<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>>.Create(
                outer, listings.Build, flavour, listings.Issue);
        }

        private IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>> Build(nint map)
        {
            lock (_lock)
            {
                // Repeat calls, such as Build followed by Issue, return the cached dictionary, so
                // each map entry gets only one source.
                if (_futures != null) return _futures;

                var sources = new Dictionary<int, NativeFutureSource<IReadOnlyCollection<TransactionListing>>>();
                var borrows = new List<SafeKafkaFutureHandle>();
                try
                {
                    // One error slot serves every native call, and it is checked after each call,
                    // so a failure stops the loop at that entry.
                    nint err = IntPtr.Zero;
                    int size = NativeMethods.MapSize(map, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                    for (int i = 0; i < size; ++i)
                    {
                        nint keyPtr = NativeMethods.MapKey(map, i, ref err);
                        KafkaException.ThrowIfFfiFailed(ref err);
                        nint innerPtr = NativeMethods.MapValue(map, i, ref err);
                        KafkaException.ThrowIfFfiFailed(ref err);
                        // Each inner pointer is wrapped as borrowed against _outer and recorded,
                        // so it can be disposed if a later entry fails.
                        var borrow = SafeKafkaFutureHandle.Borrowed(innerPtr, _outer);
                        borrows.Add(borrow);
                        // The key is read as a 32-bit int through the key pointer. A repeated key
                        // makes Add throw, and that exception goes through the catch below.
                        sources.Add(Marshal.ReadInt32(keyPtr),
                            NativeFutureSource<IReadOnlyCollection<TransactionListing>>.Create(
                                borrow, s_copyOutTransactionListings, _flavour));
                    }
                }
                catch
                {
                    // Every borrow made so far is disposed before rethrowing. Nothing is cached,
                    // so a later call retries the whole map.
                    foreach (var b in borrows) b.Dispose();
                    throw;
                }

                // Only each source's Future is exposed. An empty map gives an empty dictionary.
                var dict = new Dictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>(sources.Count);
                foreach (var kvp in sources) dict.Add(kvp.Key, kvp.Value.Future);
                _sources = sources;
                _futures = dict;
                return dict;
            }
        }

        private void Issue(nint map)
        {
            Build(map);
            foreach (var source in _sources!.Values)
            {
                // If one source fails to start, only that source's future completes with the
                // error, and the remaining keys are still issued.
                try { source.Issue(); }
                catch (Exception e) { source.Future.CompleteWithError(e); }
            }
        }
    }
}
