/*
 * Builds the native arguments for one call and records every allocation so that a single Dispose
 * releases them. Native objects are stored with their kind in creation order, UTF-8 strings are
 * kept pinned, and scalar values are written into unmanaged blocks. Compound builders are made
 * from the simple ones. For example, TopicPartitionList creates a list, then one tracked partition
 * per element, and adds each partition to the list. Pointers handed out stay valid until Dispose,
 * which destroys containers, then the other objects, then unpins strings, then frees blocks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     A call's parameters as native values: pinned strings, containers built element by element,
    ///     blocks for the scalar-carrying maps. One value owns every allocation the call made —
    ///     <see cref="Dispose"/> releases them once the call has returned: containers first, in
    ///     creation order, then everything else.
    /// </summary>
    internal sealed class NativeCallArguments : IDisposable
    {
        /// <summary>
        /// Kept in creation order, which Dispose relies on when it destroys containers.
        /// </summary>
        private readonly List<(nint handle, Kind kind)> _handles = new List<(nint, Kind)>();
        /// <summary>
        /// Created only when the first string is pinned, so calls without strings allocate no list.
        /// </summary>
        private List<Utf8Marshal.PinnedUtf8String> _pins;
        private List<nint> _blocks;

        /// <summary>
        /// The returned pointer stays valid until Dispose releases the pin.
        /// </summary>
        internal nint Utf8(string value)
        {
            var pinned = Utf8Marshal.Pin(value);
            (_pins ??= new List<Utf8Marshal.PinnedUtf8String>()).Add(pinned);
            return pinned.Pointer;
        }

        /// <summary>
        /// Null passes as a zero pointer and pins nothing.
        /// </summary>
        internal nint NullableUtf8(string value) => value != null ? Utf8(value) : IntPtr.Zero;

        internal nint TopicPartition(string topic, int partition)
        {
            nint outErr = IntPtr.Zero;
            // The topic is pinned before creation, so the pin is already recorded and released by
            // Dispose even if creation fails.
            nint handle = NativeMethods.TopicPartitionNew(Utf8(topic), partition, ref outErr);
            return Track(handle, Kind.TopicPartition, ref outErr);
        }

        internal nint SubscriptionPattern(string pattern)
        {
            nint outErr = IntPtr.Zero;
            nint handle = NativeMethods.SubscriptionPatternNew(Utf8(pattern), ref outErr);
            return Track(handle, Kind.SubscriptionPattern, ref outErr);
        }

        internal nint TopicPartitionList(IReadOnlyList<(string topic, int partition)> partitions)
        {
            // An empty input gives an empty list. Each element is tracked on its own, so Dispose
            // destroys the list in the first pass and the partitions in the second.
            nint list = List();
            for (int i = 0; i < partitions.Count; i++)
                Add(list, TopicPartition(partitions[i].topic, partitions[i].partition));
            return list;
        }

        internal nint StringList(IReadOnlyList<string> values)
        {
            nint list = List();
            // The list holds pinned string pointers, not handles. These are released after both
            // destroy passes.
            for (int i = 0; i < values.Count; i++)
                Add(list, Utf8(values[i]));
            return list;
        }

        internal nint OffsetAndMetadata(long offset, int leaderEpoch, string metadata)
        {
            nint outErr = IntPtr.Zero;
            nint handle = NativeMethods.OffsetAndMetadataWithLeaderEpochMetadata(offset, leaderEpoch, Utf8(metadata), ref outErr);
            return Track(handle, Kind.OffsetAndMetadata, ref outErr);
        }

        internal nint OffsetMap(OffsetsSnapshot snapshot)
        {
            nint map = Map();
            // Reads the snapshot's parallel arrays at the same index, from 0 up to Count.
            for (int i = 0; i < snapshot.Count; i++)
                Put(map, TopicPartition(snapshot.Topics[i], snapshot.Partitions[i]),
                    OffsetAndMetadata(snapshot.Offsets[i], snapshot.LeaderEpochs[i], snapshot.Metadata[i]));
            return map;
        }

        /// <summary>A partition map whose every value points at its own 8-byte block — sizes go native as that.</summary>
        internal nint LongMap(string[] topics, int[] partitions, long[] values, int count)
        {
            // One block holds every value, and each entry points at its own slot. For example,
            // with count 3 the block is 24 bytes and entry 2 points at block+16. count must not
            // exceed the length of any of the three arrays.
            nint map = Map();
            nint block = Values(count, sizeof(long));
            for (int i = 0; i < count; i++)
            {
                nint value = block + i * sizeof(long);
                Marshal.WriteInt64(value, values[i]);
                Put(map, TopicPartition(topics[i], partitions[i]), value);
            }
            return map;
        }

        internal nint Node(int id, string host, int port, string rack)
        {
            nint outErr = IntPtr.Zero;
            // A null rack passes as a zero pointer, and a node built this way is always unfenced.
            nint handle = NativeMethods.NodeWithRackIsFenced(id, Utf8(host), port, NullableUtf8(rack), fenced: 0, ref outErr);
            return Track(handle, Kind.Node, ref outErr);
        }

        internal nint Node(Common.Node node)
        {
            nint outErr = IntPtr.Zero;
            // The fenced flag crosses as 1 or 0.
            nint handle = NativeMethods.NodeWithRackIsFenced(node.Id(), Utf8(node.Host()), node.Port(),
                NullableUtf8(node.Rack()), fenced: node.IsFenced() ? (sbyte)1 : (sbyte)0, ref outErr);
            return Track(handle, Kind.Node, ref outErr);
        }

        internal nint NodeList(IReadOnlyList<Common.Node> nodes)
        {
            nint list = List();
            for (int i = 0; i < nodes.Count; i++)
                Add(list, Node(nodes[i]));
            return list;
        }

        /// <summary>
        /// Inner lists are created after the outer one, so the pass in Dispose destroys the outer
        /// one before them.
        /// </summary>
        internal nint StringListList(IReadOnlyList<IReadOnlyList<string>> values)
        {
            nint list = List();
            // Each inner list's strings are pins, so they outlive every list that refers to them.
            for (int i = 0; i < values.Count; i++)
                Add(list, StringList(values[i]));
            return list;
        }

        /// <summary>A map of utf-8 key/value pairs (the client's Map&lt;string,string&gt;).</summary>
        internal nint StringMap(IReadOnlyList<KeyValuePair<string, string>> entries)
        {
            nint map = Map();
            for (int i = 0; i < entries.Count; i++)
                Put(map, Utf8(entries[i].Key), Utf8(entries[i].Value));
            return map;
        }

        /// <summary>A map of utf-8 keys to pointers at their own int16 blocks.</summary>
        internal nint ShortMap(IReadOnlyList<KeyValuePair<string, short>> entries)
        {
            nint map = Map();
            // Same layout as LongMap with 2-byte slots: entry i points at block+2*i. An empty list
            // still gets a 2-byte block.
            nint block = Values(entries.Count, sizeof(short));
            for (int i = 0; i < entries.Count; i++)
            {
                nint value = block + i * sizeof(short);
                Marshal.WriteInt16(value, entries[i].Value);
                Put(map, Utf8(entries[i].Key), value);
            }
            return map;
        }

        internal nint PartitionInfo(Common.PartitionInfo info)
        {
            // Only the leader is checked for null. The three replica lists go straight to
            // NodeList, which reads Count, so they are expected to be non-null.
            nint leader = info.Leader() != null ? Node(info.Leader()) : IntPtr.Zero;
            nint replicas = NodeList(info.Replicas());
            nint inSyncReplicas = NodeList(info.InSyncReplicas());
            nint offlineReplicas = NodeList(info.OfflineReplicas());
            nint outErr = IntPtr.Zero;
            nint handle = NativeMethods.PartitionInfoWithOfflineReplicas(Utf8(info.Topic()), info.Partition(),
                leader, replicas, inSyncReplicas, offlineReplicas, ref outErr);
            return Track(handle, Kind.PartitionInfo, ref outErr);
        }

        internal nint TopicPartitionInfo(Common.TopicPartitionInfo info)
        {
            nint leader = info.Leader() != null ? Node(info.Leader()) : IntPtr.Zero;
            // Null node lists pass as zero pointers, like a missing leader.
            nint replicas = info.Replicas() != null ? NodeList(info.Replicas()) : IntPtr.Zero;
            nint isr = info.Isr() != null ? NodeList(info.Isr()) : IntPtr.Zero;
            nint outErr = IntPtr.Zero;
            // The ELR form is used only when both ELR lists are present. If just one is set, the
            // plain form is built and that list is not passed. Both ELR lists are built and
            // tracked before the native call runs.
            return info.Elr() != null && info.LastKnownElr() != null
                ? Track(NativeMethods.TopicPartitionInfoWithElrLastKnownElr(info.Partition(), leader, replicas, isr,
                      NodeList(info.Elr()), NodeList(info.LastKnownElr()), ref outErr),
                      Kind.TopicPartitionInfo, ref outErr)
                : Track(NativeMethods.TopicPartitionInfoNew(info.Partition(), leader, replicas, isr, ref outErr),
                      Kind.TopicPartitionInfo, ref outErr);
        }

        internal nint List()
        {
            nint outErr = IntPtr.Zero;
            nint handle = NativeMethods.ListNew(ref outErr);
            return Track(handle, Kind.List, ref outErr);
        }

        /// <summary>
        /// Adding does not track the element. It stays owned by whichever builder tracked or pinned
        /// it.
        /// </summary>
        internal void Add(nint list, nint element)
        {
            nint outErr = IntPtr.Zero;
            NativeMethods.ListAdd(list, element, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
        }

        public void Dispose()
        {
            // Every container, and every non-container once all of those are gone: an element freed
            // while a container still holds it would leave the container carrying a dangling pointer.
            for (int i = 0; i < _handles.Count; i++)
            {
                // First pass: lists and maps, in creation order.
                if (_handles[i].kind == Kind.List || _handles[i].kind == Kind.Map)
                    Destroy(_handles[i]);
            }
            foreach (var entry in _handles)
            {
                if (entry.kind != Kind.List && entry.kind != Kind.Map)
                    Destroy(entry);
            }
            // Clearing all three stores makes a second Dispose do nothing more.
            _handles.Clear();
            // Pins and blocks are released only after every native object is gone, since
            // containers and entries may still point into them.
            if (_pins != null)
            {
                foreach (var pin in _pins) pin.Dispose();
                _pins.Clear();
            }
            if (_blocks != null)
            {
                foreach (nint block in _blocks) Marshal.FreeHGlobal(block);
                _blocks.Clear();
            }
        }

        private static void Destroy((nint handle, Kind kind) entry)
        {
            nint outErr = IntPtr.Zero;
            switch (entry.kind)
            {
                case Kind.List: NativeMethods.ListDestroy(entry.handle, ref outErr); break;
                case Kind.Map: NativeMethods.MapDestroy(entry.handle, ref outErr); break;
                case Kind.TopicPartition: NativeMethods.TopicPartitionDestroy(entry.handle, ref outErr); break;
                case Kind.OffsetAndMetadata: NativeMethods.OffsetAndMetadataDestroy(entry.handle, ref outErr); break;
                case Kind.Node: NativeMethods.NodeDestroy(entry.handle, ref outErr); break;
                case Kind.PartitionInfo: NativeMethods.PartitionInfoDestroy(entry.handle, ref outErr); break;
                case Kind.TopicPartitionInfo: NativeMethods.TopicPartitionInfoDestroy(entry.handle, ref outErr); break;
                case Kind.SubscriptionPattern: NativeMethods.SubscriptionPatternDestroy(entry.handle, ref outErr); break;
            }
            // Destroy errors are freed and dropped so that Dispose carries on through every
            // remaining entry.
            if (outErr != IntPtr.Zero) NativeMethods.ErrorDestroy(outErr);
        }

        private nint Map()
        {
            nint outErr = IntPtr.Zero;
            nint handle = NativeMethods.MapNew(ref outErr);
            return Track(handle, Kind.Map, ref outErr);
        }

        private void Put(nint map, nint key, nint value)
        {
            nint outErr = IntPtr.Zero;
            NativeMethods.MapPut(map, key, value, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
        }

        private nint Values(int count, int elementSize)
        {
            var blocks = _blocks ??= new List<nint>();
            // Capacity grows before the memory is allocated, so the Add that follows cannot fail
            // for lack of room while the new block is still unrecorded.
            blocks.Capacity = blocks.Count + 1;
            // At least one element is allocated. For example, count 0 with elementSize 8 still
            // gives an 8-byte block.
            nint block = Marshal.AllocHGlobal(Math.Max(count, 1) * elementSize);
            blocks.Add(block);
            return block;
        }

        // A handle that escaped tracking would leak silently, so registration is the only way in.
        private nint Track(nint handle, Kind kind, ref nint outErr)
        {
            // Throws before recording, so a failed creation is never handed to Destroy.
            KafkaException.ThrowIfFfiFailed(ref outErr);
            _handles.Add((handle, kind));
            return handle;
        }

        private enum Kind
        {
            /// <summary>
            /// List and Map are the container kinds that Dispose destroys in its first pass.
            /// </summary>
            List,
            Map,
            TopicPartition,
            OffsetAndMetadata,
            Node,
            PartitionInfo,
            TopicPartitionInfo,
            SubscriptionPattern
        }
    }
}
