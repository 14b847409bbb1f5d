namespace Confluent.Kafka.Internal;

using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;

using TopicPartitionList = System.Collections.Generic.IReadOnlyCollection<Confluent.Kafka.Common.TopicPartition>;
using OffsetsForTimes = System.Collections.Generic.IReadOnlyDictionary<Confluent.Kafka.Common.TopicPartition, Confluent.Kafka.Consumer.OffsetAndTimestamp>;
using PartitionOffsets = System.Collections.Generic.IReadOnlyDictionary<Confluent.Kafka.Common.TopicPartition, long>;

/// <summary>
///   One reentrancy handle over a consumer's rebalance-callback scope, force-closed
///   by its owner before the enclosing native object is destroyed.
/// </summary>
/// <remarks>
///   Every native consumer call that dispatches application code wraps its call in
///   a reentrancy handle: the rebalance callbacks may re-enter
///   the consumer while the outermost call is still running. At most one thread
///   drives a consumer at a time, so at most one call per consumer runs at any
///   moment and a single consumer-owned handle serves them all for its whole life.
///   This wrapper exists only for consumer paths that block on asynchronous work,
///   owns the wake-handoff bookkeeping (an interruption by its own wake-up is a wake handoff
///   and is retried out) and is itself only ever owned by its <see cref="NativeConsumer"/>.
/// </remarks>
internal sealed class NativeConsumerHandle : IDisposable
{
    /// <summary>
    /// Recognises this consumer's own wake-ups, which every blocking loop below asks it about,
    /// and supplies the commit scope, the commit-callback registrations and the committed-map copy.
    /// </summary>
    private readonly NativeConsumer _owner;
    private readonly SafeConsumerReentrancyHandle _handle;

    private NativeConsumerHandle(NativeConsumer owner, SafeConsumerReentrancyHandle handle)
    {
        _owner = owner;
        _handle = handle;
    }

    /// <summary>Creates the consumer's single handle over the consumer's own scope.</summary>
    internal static NativeConsumerHandle Create(NativeConsumer owner)
        => Create(owner, owner.Handle);

    /// <summary>Creates a handle over <paramref name="consumer"/>'s rebalance-callback scope.</summary>
    internal static NativeConsumerHandle Create(NativeConsumer owner, SafeConsumerHandle consumer)
    {
        // Reset before the call so any non-zero value after it comes from this call alone.
        IntPtr err = IntPtr.Zero;
        var handle = NativeMethods.ConsumerGetHandle(consumer, ref err);
        if (err != IntPtr.Zero || handle.IsInvalid)
        {
            // A null handle with a null error should not happen — report it the
            // same way rather than hand out a wrapper that cannot work.
            handle.Dispose();
            KafkaException.ThrowIfFfiFailed(ref err);
            // Reached when the native side gave no error but the handle is still invalid.
            throw new InvalidOperationException("The consumer did not return a reentrancy handle.");
        }

        return new NativeConsumerHandle(owner, handle);
    }

    /// <summary>Forces the consumer's next or ongoing blocking loop call to return once, safely.</summary>
    internal void Wakeup()
    {
        // Counted before the native wake-up is signalled, so a call woken by it already sees the
        // count raised. The count stays raised even if signalling then fails.
        _owner.CountUserWakeup();
        IntPtr err = IntPtr.Zero;
        NativeMethods.ConsumerHandleWakeup(_handle, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
    }

    /// <summary>The partitions currently assigned to this consumer.</summary>
    internal TopicPartitionList Assignment()
    {
        IntPtr err = IntPtr.Zero;
        var list = NativeMethods.ConsumerHandleAssignment(_handle, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        // The copy takes over the native list, so the list must not be used after this line.
        return TopicPartitionListMarshal.CopyOutAndDestroy(list);
    }

    /// <summary>The paused partitions.</summary>
    internal TopicPartitionList Paused()
    {
        IntPtr err = IntPtr.Zero;
        var list = NativeMethods.ConsumerHandlePaused(_handle, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        return TopicPartitionListMarshal.CopyOutAndDestroy(list);
    }

    internal void Pause((string, int)[] partitions)
        => RunPartitions(partitions, NativeMethods.ConsumerHandlePause);

    internal void Resume((string, int)[] partitions)
        => RunPartitions(partitions, NativeMethods.ConsumerHandleResume);

    internal void SeekToBeginning((string, int)[] partitions)
        => RunPartitions(partitions, NativeMethods.ConsumerHandleSeekToBeginning);

    internal void SeekToEnd((string, int)[] partitions)
        => RunPartitions(partitions, NativeMethods.ConsumerHandleSeekToEnd);

    /// <summary>Seeks a single partition to an explicit offset.</summary>
    internal void Seek(string topic, int partition, long offset)
    {
        // The pointers built by args stay valid until the end of the method, so they outlive the
        // native call.
        using var args = new NativeCallArguments();
        IntPtr err = IntPtr.Zero;
        NativeMethods.ConsumerHandleSeekWithOffset(_handle, args.TopicPartition(topic, partition), offset, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
    }

    /// <summary>Seeks a single partition to an explicit offset and leader-epoch metadata.</summary>
    internal void SeekWithMetadata(string topic, int partition, OffsetAndMetadata offsetAndMetadata)
    {
        using var args = new NativeCallArguments();
        IntPtr err = IntPtr.Zero;
        NativeMethods.ConsumerHandleSeekWithOffsetAndMetadata(
            _handle,
            args.TopicPartition(topic, partition),
            args.OffsetAndMetadata(
                offsetAndMetadata.Offset(),
                offsetAndMetadata.LeaderEpoch() ?? -1,
                offsetAndMetadata.Metadata()),
            ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
    }

    /// <summary>
    ///   The next offset fetch will return for a partition. Waits on the broker and
    ///   is wake-handoff-retried like every other blocking consumer call.
    /// </summary>
    internal long Position(string topic, int partition, long? timeoutMs)
    {
        using var args = new NativeCallArguments();
        // Built once and reused on every retry; it stays valid until args is disposed.
        IntPtr tp = args.TopicPartition(topic, partition);
        IntPtr err;
        long offset;
        do
        {
            // Cleared on each pass so the loop condition only sees this attempt's error.
            err = IntPtr.Zero;
            offset = timeoutMs is long timeout
                ? NativeMethods.ConsumerHandlePositionWithTimeout(_handle, tp, timeout, ref err)
                : NativeMethods.ConsumerHandlePosition(_handle, tp, ref err);
        }
        while (_owner.OwnWakeRaised(ref err));

        KafkaException.ThrowIfFfiFailed(ref err);
        return offset;
    }

    /// <summary>The lag of a partition's current position, or <see langword="null"/> when unknown.</summary>
    internal long? CurrentLag(string topic, int partition)
    {
        using var args = new NativeCallArguments();
        IntPtr err = IntPtr.Zero;
        var status = NativeMethods.ConsumerHandleCurrentLag(_handle, args.TopicPartition(topic, partition), out long lag, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        // A zero status means the lag is unknown, so the value in lag is ignored.
        return status == 0 ? null : lag;
    }

    /// <summary>The committed offsets of the given partitions, waiting for them like the async API.</summary>
    internal IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed((string, int)[] partitions, long? timeoutMs)
    {
        using var args = new NativeCallArguments();
        IntPtr list = args.TopicPartitionList(partitions);
        IntPtr err;
        IntPtr map;
        do
        {
            err = IntPtr.Zero;
            map = timeoutMs is long timeout
                ? NativeMethods.ConsumerHandleCommittedWithTimeout(_handle, list, timeout, ref err)
                : NativeMethods.ConsumerHandleCommitted(_handle, list, ref err);
        }
        while (_owner.OwnWakeRaised(ref err));

        KafkaException.ThrowIfFfiFailed(ref err);
        // The requested partitions go with the native map so the copy can be matched to what was
        // asked.
        return _owner.CopyCommitted(map, partitions);
    }

    /// <summary>The earliest offset of each partition, waiting for any leader lookups.</summary>
    internal PartitionOffsets BeginningOffsets((string, int)[] partitions, long? timeoutMs)
    {
        using var args = new NativeCallArguments();
        IntPtr list = args.TopicPartitionList(partitions);
        IntPtr err;
        IntPtr map;
        do
        {
            err = IntPtr.Zero;
            map = timeoutMs is long timeout
                ? NativeMethods.ConsumerHandleBeginningOffsetsWithTimeout(_handle, list, timeout, ref err)
                : NativeMethods.ConsumerHandleBeginningOffsets(_handle, list, ref err);
        }
        while (_owner.OwnWakeRaised(ref err));

        KafkaException.ThrowIfFfiFailed(ref err);
        return LongOffsetMapMarshal.CopyOutAndDestroy(map);
    }

    /// <summary>The end (next) offset of each partition, waiting for any leader lookups.</summary>
    internal PartitionOffsets EndOffsets((string, int)[] partitions, long? timeoutMs)
    {
        using var args = new NativeCallArguments();
        IntPtr list = args.TopicPartitionList(partitions);
        IntPtr err;
        IntPtr map;
        do
        {
            err = IntPtr.Zero;
            map = timeoutMs is long timeout
                ? NativeMethods.ConsumerHandleEndOffsetsWithTimeout(_handle, list, timeout, ref err)
                : NativeMethods.ConsumerHandleEndOffsets(_handle, list, ref err);
        }
        while (_owner.OwnWakeRaised(ref err));

        KafkaException.ThrowIfFfiFailed(ref err);
        return LongOffsetMapMarshal.CopyOutAndDestroy(map);
    }

    /// <summary>
    /// The snapshot's Topics, Partitions and Timestamps are read by shared index for Count entries.
    /// The same snapshot is passed back when copying so results line up with the request.
    /// </summary>
    internal OffsetsForTimes OffsetsForTimes(
        NativeConsumer.TimestampsSnapshot timestampsToSearch,
        long? timeoutMs)
    {
        using var args = new NativeCallArguments();
        IntPtr map = args.LongMap(
            timestampsToSearch.Topics,
            timestampsToSearch.Partitions,
            timestampsToSearch.Timestamps,
            timestampsToSearch.Count);
        IntPtr err;
        IntPtr found;
        do
        {
            err = IntPtr.Zero;
            found = timeoutMs is long timeout
                ? NativeMethods.ConsumerHandleOffsetsForTimesWithTimeout(_handle, map, timeout, ref err)
                : NativeMethods.ConsumerHandleOffsetsForTimes(_handle, map, ref err);
        }
        while (_owner.OwnWakeRaised(ref err));

        KafkaException.ThrowIfFfiFailed(ref err);
        return NativeConsumer.CopyOffsetsForTimes(found, timestampsToSearch);
    }

    /// <summary>The partitions of <paramref name="topic"/>, waiting for its metadata if needed.</summary>
    internal IReadOnlyList<PartitionInfo> PartitionsFor(string topic, long? timeoutMs)
    {
        using var args = new NativeCallArguments();
        IntPtr t = args.Utf8(topic);
        IntPtr err;
        IntPtr list;
        do
        {
            err = IntPtr.Zero;
            list = timeoutMs is long timeout
                ? NativeMethods.ConsumerHandlePartitionsForWithTimeout(_handle, t, timeout, ref err)
                : NativeMethods.ConsumerHandlePartitionsFor(_handle, t, ref err);
        }
        while (_owner.OwnWakeRaised(ref err));

        KafkaException.ThrowIfFfiFailed(ref err);
        return PartitionInfoListMarshal.CopyOutAndDestroy(list);
    }

    /// <summary>Every visible topic's partitions, waiting for authorized topics' metadata when needed.</summary>
    internal IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics(long? timeoutMs)
    {
        IntPtr err;
        IntPtr map;
        do
        {
            err = IntPtr.Zero;
            map = timeoutMs is long timeout
                ? NativeMethods.ConsumerHandleListTopicsWithTimeout(_handle, timeout, ref err)
                : NativeMethods.ConsumerHandleListTopics(_handle, ref err);
        }
        while (_owner.OwnWakeRaised(ref err));

        KafkaException.ThrowIfFfiFailed(ref err);
        return TopicPartitionInfoMapMarshal.CopyOutAndDestroy(map);
    }

    internal ConsumerGroupMetadataImpl GroupMetadata()
    {
        IntPtr err = IntPtr.Zero;
        var metadata = NativeMethods.ConsumerHandleGroupMetadata(_handle, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        return ConsumerGroupMetadataMarshal.CopyOutAndKeep(metadata);
    }

    internal void CommitSync(long? timeoutMs)
    {
        // Held across every retry and the final error check; it is released only when the method
        // returns or throws.
        using var commitScope = _owner.EnterHandleCommit();
        IntPtr err;
        do
        {
            err = IntPtr.Zero;
            if (timeoutMs is long timeout)
            {
                NativeMethods.ConsumerHandleCommitSyncWithTimeout(_handle, timeout, ref err);
            }
            else
            {
                NativeMethods.ConsumerHandleCommitSync(_handle, ref err);
            }
        }
        while (_owner.OwnWakeRaised(ref err));

        // Commit errors use the consumer's own waiting-call check, not the plain FFI check.
        NativeConsumer.ThrowIfWaitingCallFailed(ref err);
    }

    internal void CommitSync(OffsetsSnapshot offsets, long? timeoutMs)
    {
        // Declared before the commit scope, so the commit scope is disposed first and the map
        // stays valid through every retry.
        using var args = new NativeCallArguments();
        IntPtr map = args.OffsetMap(offsets);
        using var commitScope = _owner.EnterHandleCommit();

        IntPtr err;
        do
        {
            err = IntPtr.Zero;
            if (timeoutMs is long timeout)
            {
                NativeMethods.ConsumerHandleCommitSyncWithOffsetsTimeout(_handle, map, timeout, ref err);
            }
            else
            {
                NativeMethods.ConsumerHandleCommitSyncWithOffsets(_handle, map, ref err);
            }
        }
        while (_owner.OwnWakeRaised(ref err));

        NativeConsumer.ThrowIfWaitingCallFailed(ref err);
    }

    internal void CommitAsync()
    {
        using var commitScope = _owner.EnterHandleCommit();
        IntPtr err = IntPtr.Zero;
        NativeMethods.ConsumerHandleCommitAsync(_handle, ref err);
        NativeConsumer.ThrowIfWaitingCallFailed(ref err);
    }

    internal void CommitAsync(IOffsetCommitCallback callback)
    {
        // Only the overloads with offsets can commit an empty offsets set; this one never does.
        _owner.CommitWithRegistration(callback, emptyOffsets: false, callbackHandle =>
        {
            using var commitScope = _owner.EnterHandleCommit();
            IntPtr err = IntPtr.Zero;
            NativeMethods.ConsumerHandleCommitAsyncWithCallback(_handle, callbackHandle, ref err);
            return err;
        });
    }

    internal void CommitAsync(OffsetsSnapshot offsets, IOffsetCommitCallback callback)
    {
        IntPtr map;
        // The lambda reads map, so CommitWithRegistration must invoke it before returning. Once
        // this block ends, args frees the map.
        using (var args = new NativeCallArguments())
        {
            map = args.OffsetMap(offsets);

            _owner.CommitWithRegistration(
                callback,
                emptyOffsets: offsets.Count == 0,
                callbackHandle =>
                {
                    // The commit scope covers only the native call, not the callback registration
                    // around it.
                    using var commitScope = _owner.EnterHandleCommit();
                    IntPtr err = IntPtr.Zero;
                    NativeMethods.ConsumerHandleCommitAsyncWithOffsetsCallback(_handle, map, callbackHandle, ref err);
                    return err;
                });
        }
    }

    internal void CommitAsync(IAsyncOffsetCommitCallback callback)
    {
        _owner.CommitWithRegistration(callback, emptyOffsets: false, callbackHandle =>
        {
            using var commitScope = _owner.EnterHandleCommit();
            IntPtr err = IntPtr.Zero;
            NativeMethods.ConsumerHandleCommitAsyncWithCallback(_handle, callbackHandle, ref err);
            return err;
        });
    }

    internal void CommitAsync(OffsetsSnapshot offsets, IAsyncOffsetCommitCallback callback)
    {
        IntPtr map;
        using (var args = new NativeCallArguments())
        {
            map = args.OffsetMap(offsets);

            _owner.CommitWithRegistration(
                callback,
                emptyOffsets: offsets.Count == 0,
                callbackHandle =>
                {
                    using var commitScope = _owner.EnterHandleCommit();
                    IntPtr err = IntPtr.Zero;
                    NativeMethods.ConsumerHandleCommitAsyncWithOffsetsCallback(_handle, map, callbackHandle, ref err);
                    return err;
                });
        }
    }

    /// <summary>
    /// Releases only the native reentrancy handle; the owner is left alone.
    /// </summary>
    public void Dispose()
        => _handle.Dispose();

    /// <summary>
    /// Matches the shared shape of the native pause, resume and seek-to-edge calls, so
    /// RunPartitions can run any of them.
    /// </summary>
    private delegate void PartitionsCall(SafeConsumerReentrancyHandle handle, IntPtr partitions, ref IntPtr outErr);

    private void RunPartitions((string, int)[] partitions, PartitionsCall call)
    {
        using var args = new NativeCallArguments();
        IntPtr list = args.TopicPartitionList(partitions);
        IntPtr err = IntPtr.Zero;
        call(_handle, list, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
    }
}
