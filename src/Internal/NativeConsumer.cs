/*
 * Turns each consumer operation into a job that runs against a native consumer handle. Public
 * methods first check and snapshot their arguments on the caller's thread. They then pass Submit a
 * closure that marshals those arguments and calls a native function with a completion callback and
 * an opaque token, and Finish turns that completion into a Task. Calls made from inside one of the
 * consumer's callbacks are refused through RefuseInsideACallback or, where RoutesToTheHandle holds
 * and a routed form exists, sent to a NativeConsumerHandle through RouteAsync. Listener and
 * commit-callback registrations are created inside the job, and a settle delegate releases, keeps
 * or parks them according to the native error pointer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal;

// The consumer core behind the native consumer ABI. It owns the native handle and submits each
// operation as a job whose completion is delivered through a native callback.
internal sealed partial class NativeConsumer : IDisposable, IAsyncDisposable
{
    internal const string PumpThreadName = "confluent-kafka-consumer-pump";

    private readonly CompletionThread _pump;

    private object? _subscribeInFlight;

    private const string GroupIdConfig = "group.id";

    internal const string ConstructionFailedMessage = "Failed to construct kafka consumer";

    internal const string DefaultOffsetResetStrategy = "latest";

    private const string ByDurationStrategyPrefix = "by_duration:";

    private const string UnparsableDurationMessage =
        "Unable to parse duration string in by_duration offset reset strategy.";
    private const string DurationParseFailureMessage = "Text cannot be parsed to a Duration";

    private const int LocalConcurrentModification = -2;

    private const int WakeupCode = -18;

    private const string CloseNegativeTimeoutMessage = "The timeout cannot be negative.";

    private const string ConcurrentAccessMessage = "KafkaConsumer is not safe for multi-threaded access.";
    private const string ClosedMessage = "This consumer has already been closed.";
    private const string NullSubscribeTopicsMessage = "Topic collection to subscribe to cannot be null";

    private const string NullSubscribeTopicMessage =
        "Topic collection to subscribe to cannot contain null or empty topic";

    private const string NullListenerMessage = "RebalanceListener cannot be null";
    private const string OnPartitionsLostMethod = "OnPartitionsLost(IReadOnlyCollection<TopicPartition>)";

    private const string NullSubscribePatternMessage = "Topic pattern to subscribe to cannot be null";
    private const string NullMockPatternMessage = "Topic pattern cannot be null";
    private const string EmptyMockPatternMessage = "Topic pattern cannot be empty";

    private const string NullPatternTextMessage = "SubscriptionPattern.pattern must not be null.";

    private const string NullAssignPartitionsMessage = "Topic partitions collection to assign to cannot be null";
    private const string NullAssignTopicMessage = "Topic partitions to assign to cannot have null or empty topic";

    // close() lifecycle phase: 0 Open, 1 Closing, 2 ClosePending.
    private const int Open = 0;
    private const int Closing = 1;
    private const int ClosePending = 2;

    private const string GroupIdNotDefinedMessage =
        "To use the group management or offset commit APIs, you must provide a valid group.id " +
        "in the consumer configuration.";

    private readonly SafeConsumerHandle _handle;
    private readonly bool _groupIdDefined;
    private readonly SerdeDisposal _serdes;
    /// <summary>
    /// Marked volatile so that a write on one thread is seen by reads on other threads without
    /// being cached.
    /// </summary>
    private volatile bool _destroyed;
    private int _recordsHeld;
    private bool _deserializersHandedOver;
    private bool _recordBytesReleasable;

    private int _recordsRetained;
    private Action? _releaseRetainedRecords;
    private int _closed;
    private int _calls;
    private int _ownerThread;
    private int _ownerUses;
    private int _closingThread;

    /// <summary>
    /// ThreadStatic gives every thread its own copy of this number, which starts at zero on each
    /// new thread, while s_lastThreadNumber below is shared by all threads.
    /// </summary>
    [ThreadStatic] private static int s_threadNumber;
    private static int s_lastThreadNumber;
    private int _refusingUses;

    private readonly ConsumerCallbackReporter _reporter;
    private ListenerRegistration? _listenerRegistration;
    private bool _listenerRegistrationsReleased;
    private bool _parkedCommitCallbacksReleased;
    private CommitCallbackRegistration? _commitCallbackRegistration;

    private long _userWakeups;
    private bool _ownWakeLeft;

    private bool _disposeWaking;

    private NativeConsumerHandle? _callbackHandle;
    private bool _closeEnded;

    private Action? _onTornDown;

    internal const string PositionNotAssigned =
        "You can only check the position for partitions assigned to this consumer.";

    private const string AddRecordNotAssignedMessage =
        "Cannot add records for a partition that is not assigned to the consumer";

    // A wakeable op is one that `wakeup` can interrupt.
    internal static bool IsWakeable(AsyncOperation operation) => operation is AsyncOperation.Poll
        or AsyncOperation.Commit or AsyncOperation.Position or AsyncOperation.Committed
        or AsyncOperation.PartitionsFor or AsyncOperation.ListTopics;

    /// <summary>
    /// The topics are snapshotted inside CheckAfterAcquire before the in-callback refusal, so an
    /// invalid topic list is reported before a call made from a callback is refused. No listener is
    /// involved, so the settle step passes a null registration.
    /// </summary>
    internal Task SubscribeWithCallback(IReadOnlyCollection<string> topics, CancellationToken cancellationToken = default)
    {
        var snapshot = CheckAfterAcquire(() => SnapshotTopics(topics));
        RefuseInsideACallback();
        // The closure runs when the job is executed: it uses arguments to build the native string
        // list and hands over opaque so the native completion can find this job.
        return Finish(Submit<bool>(cancellationToken, s_void, (arguments, opaque) =>
        {
            NativeMethods.ConsumerSubscribeWithTopicsCb(_handle, arguments.StringList(snapshot), ConsumerCompletion.Void, opaque);
        },
        error => SettleListener(null, error == IntPtr.Zero, Unsubscribes(snapshot)),
        UseKind.Owned, false, false, true),
            AsyncOperation.Subscribe, cancellationToken);
    }

    /// <summary>
    /// RequireListener checks the listener before any snapshot. Only a factory for the root
    /// registration is passed on, so the registration is not created until the queued job runs.
    /// </summary>
    internal Task SubscribeWithCallback(IReadOnlyCollection<string> topics, IConsumerRebalanceListener listener, CancellationToken cancellationToken = default)
    {
        RequireListener(listener);
        return SubscribeWithRegistration(topics, () => ListenerRegistration.Root(listener, _reporter), cancellationToken);
    }

    internal Task SubscribeWithCallback(IReadOnlyCollection<string> topics, IAsyncConsumerRebalanceListener listener, CancellationToken cancellationToken = default)
    {
        RequireListener(listener);
        return SubscribeWithRegistration(topics, () => ListenerRegistration.Root(listener, _reporter), cancellationToken);
    }

    /// <summary>
    /// Unlike the topic overloads, the pattern is snapshotted without CheckAfterAcquire. The settle
    /// step always passes false for unsubscribes, so a pattern subscription is never handled as an
    /// unsubscribe.
    /// </summary>
    internal Task SubscribeWithCallback(SubscriptionPattern pattern, CancellationToken cancellationToken = default)
    {
        var patternText = SnapshotPattern(pattern);

        RefuseInsideACallback();
        return Finish(Submit<bool>(cancellationToken, s_void, (arguments, opaque) =>
        {
            NativeMethods.ConsumerSubscribeWithPatternCb(_handle, arguments.SubscriptionPattern(patternText), ConsumerCompletion.Void, opaque);
        },
            error => SettleListener(null, error == IntPtr.Zero, false),
            UseKind.Owned, false, false, true),
            AsyncOperation.Subscribe, cancellationToken);
    }

    internal Task SubscribeWithCallback(SubscriptionPattern pattern, IConsumerRebalanceListener listener, CancellationToken cancellationToken = default)
    {
        RequireListener(listener);
        return SubscribeWithRegistration(pattern, () => ListenerRegistration.Root(listener, _reporter), cancellationToken);
    }

    internal Task SubscribeWithCallback(SubscriptionPattern pattern, IAsyncConsumerRebalanceListener listener, CancellationToken cancellationToken = default)
    {
        RequireListener(listener);
        return SubscribeWithRegistration(pattern, () => ListenerRegistration.Root(listener, _reporter), cancellationToken);
    }

    /// <summary>
    /// Null elements and topics containing NUL are both refused while snapshotting. No
    /// lost-partition set is passed, so DiscardIfTheCoreDid gets null for it.
    /// </summary>
    internal Task RebalanceWithCallback<TKey, TValue>(
        IReadOnlyCollection<TopicPartition> newAssignment, MockRecordSlots<TKey, TValue> slots,
        CancellationToken cancellationToken = default) =>
        RunMockPartitions(
            SnapshotPartitions(newAssignment, false, nameof(newAssignment), NullElement.Refused, NulTopic.Refused),
            NativeMethods.MockConsumerRebalanceCb, AsyncOperation.Rebalance, slots, null, cancellationToken);

    internal Task LosePartitionsWithCallback<TKey, TValue>(
        IReadOnlyCollection<TopicPartition> partitionsLost, MockRecordSlots<TKey, TValue> slots,
        CancellationToken cancellationToken = default)
    {
        // A null snapshot here does not throw on the caller's thread. It becomes a faulted Task
        // built from NotAssignedToLose.
        var snapshot = TrySnapshotPartitions(
            partitionsLost, nameof(partitionsLost), NulTopic.Refused);
        if (snapshot == null)
        {
            return Task.FromException(NotAssignedToLose(partitionsLost));
        }
        // The lost set is built from the snapshot, so duplicate topic-partition pairs collapse
        // into one entry before DiscardIfTheCoreDid uses it.
        return RunMockPartitions(
            snapshot, NativeMethods.MockConsumerLosePartitionsCb, AsyncOperation.LosePartitions,
            slots, new HashSet<(string Topic, int Partition)>(snapshot),
            cancellationToken);
    }

    private Task SubscribeWithRegistration(IReadOnlyCollection<string> topics, Func<ListenerRegistration> root,
        CancellationToken cancellationToken)
    {
        var snapshot = CheckAfterAcquire(() => SnapshotTopics(topics));
        // Works out unsubscribes from the snapshot here; the shared overload below receives only
        // the flag and the list builder.
        return SubscribeWithRegistration(
            arguments => arguments.StringList(snapshot), NativeMethods.ConsumerSubscribeWithTopicsListenerCb, root,
            unsubscribes: Unsubscribes(snapshot), cancellationToken);
    }

    private Task SubscribeWithRegistration(SubscriptionPattern pattern, Func<ListenerRegistration> root,
        CancellationToken cancellationToken)
    {
        var patternText = SnapshotPattern(pattern);
        return SubscribeWithRegistration(arguments => arguments.SubscriptionPattern(patternText),
            NativeMethods.ConsumerSubscribeWithPatternListenerCb, root, unsubscribes: false, cancellationToken);
    }

    // The registration and its handle are minted inside the queued operation; a synchronous failure
    // releases the registration that was stored.
    private Task SubscribeWithRegistration(Func<NativeCallArguments, nint> subscription, NativeSubscribeWithListenerCb subscribe,
        Func<ListenerRegistration> root, bool unsubscribes, CancellationToken cancellationToken)
    {
        RefuseInsideACallback();

        // Both the job closure and the settle delegate capture this variable. It stays null until
        // the job actually runs root().
        ListenerRegistration? registration = null;
        ConsumerCompletion<bool> completion;
        try
        {
            completion = Submit<bool>(cancellationToken, s_void, (arguments, opaque) =>
            {
                var topics = subscription(arguments);
                // The registration is created only at execution time, so a job that is cancelled
                // or never run leaves nothing registered to release.
                registration = root();
                var handle = registration.NewHandle();
                try
                {
                    // _handle is the consumer's SafeConsumerHandle; handle is only the per-call
                    // listener handle minted just above.
                    subscribe(_handle, topics, handle, ConsumerCompletion.Void, opaque);
                }
                finally
                {
                    // The per-call handle is destroyed once the native call returns or throws. The
                    // registration itself lives on and is settled when the completion arrives.
                    ListenerRegistration.DestroyHandle(handle);
                }
            },
            error => SettleListener(registration, error == IntPtr.Zero,
                unsubscribes || KafkaException.RefusedBeforeRegistering(error)),
            UseKind.Owned, false, false, true);
        }
        catch
        {
            // If Submit throws after the closure has already run, the stored registration is
            // released here. If the closure never ran, registration is still null and nothing is
            // released.
            registration?.Release();
            throw;
        }
        return Finish(completion, AsyncOperation.Subscribe, cancellationToken);
    }

    // Mock rebalance and lose-partitions: snapshots the slots held in the core, then calls the native
    // function with the handle pinned for the duration of the call.
    private Task RunMockPartitions<TKey, TValue>((string Topic, int Partition)[] snapshot,
        NativeMockPartitionsCb call, AsyncOperation operation, MockRecordSlots<TKey, TValue> slots,
        HashSet<(string Topic, int Partition)>? lost, CancellationToken cancellationToken)
    {
        // Starts empty, so the settle step sees an empty array if the job never reached the
        // snapshot.
        MockRecordSlots<TKey, TValue>.InCore[] inCore = [];
        return Finish(Submit<bool>(cancellationToken, s_void, (arguments, opaque) =>
        {
            var list = arguments.TopicPartitionList(snapshot);
            // Slots are snapshotted right before the native call, so DiscardIfTheCoreDid compares
            // against the state that was handed to the core.
            inCore = slots.SnapshotInCore();
            var pinned = false;
            try
            {
                // pinned becomes true only once a reference is taken, so the finally releases only
                // a reference that was actually added, even when the call throws.
                call(_handle.DangerousAddRefClass(ref pinned), list, ConsumerCompletion.Void, opaque);
            }
            finally
            {
                if (pinned)
                {
                    _handle.DangerousRelease();
                }
            }
        },
        error => DiscardIfTheCoreDid(error, slots, inCore, lost),
        UseKind.Owned, true, false, false), operation, cancellationToken);
    }

    // The async twin of RunPartitionsSync: routed to the handle when the caller is in one of the
    // consumer's callbacks and a routed form is given, and submitted natively otherwise.
    private Task RunPartitions((string Topic, int Partition)[] snapshot, NativePartitionsCb call,
        AsyncOperation operation, CancellationToken cancellationToken,
        Action<NativeConsumerHandle, (string, int)[]>? apply)
    {
        if (RoutesToTheHandle)
        {
            // With no routed form, a call made inside a callback is refused instead of being
            // submitted.
            if (apply == null)
            {
                RefuseInsideACallback();
            }
            else
            {
                // A routed call returns the routed Task directly; nothing is submitted natively.
                return RouteAsync(cancellationToken, handle => apply(handle, snapshot));
            }
        }

        return Finish(Submit<bool>(cancellationToken, s_void, (arguments, opaque) =>
        {
            call(_handle, arguments.TopicPartitionList(snapshot), ConsumerCompletion.Void, opaque);
        }, null, UseKind.Owned, false, false, false), operation, cancellationToken);
    }

    internal Task UnsubscribeWithCallback(CancellationToken cancellationToken = default)
    {
        RefuseInsideACallback();
        return Finish(Submit<bool>(cancellationToken, s_void, (_, opaque) =>
        {
            NativeMethods.ConsumerUnsubscribeCb(_handle, ConsumerCompletion.Void, opaque);
        }, null, UseKind.Owned, false, false, false), AsyncOperation.Unsubscribe, cancellationToken);
    }

    /// <summary>
    /// With apply null, Assign has no routed form and is refused inside a callback. Its snapshot is
    /// checked with CheckAfterAcquire, not CheckInAUse as in Pause and Resume.
    /// </summary>
    internal Task AssignWithCallback(IReadOnlyCollection<TopicPartition> partitions,
        CancellationToken cancellationToken = default)
        => RunPartitions(
            CheckAfterAcquire(() => SnapshotAssignPartitions(partitions)),
            NativeMethods.ConsumerAssignCb, AsyncOperation.Assign, cancellationToken,
            apply: null);

    /// <summary>
    /// The snapshot is taken inside an owned use. Inside a callback the partitions are passed to
    /// the handle's Pause instead of the native pause function.
    /// </summary>
    internal Task PauseWithCallback(IReadOnlyCollection<TopicPartition> partitions,
        CancellationToken cancellationToken = default)
        => RunPartitions(CheckInAUse(
            () => SnapshotPausePartitions(partitions), UseKind.Owned),
            NativeMethods.ConsumerPauseCb, AsyncOperation.Pause, cancellationToken,
            apply: (handle, snapshot) => handle.Pause(snapshot));

    internal Task ResumeWithCallback(IReadOnlyCollection<TopicPartition> partitions,
        CancellationToken cancellationToken = default)
        => RunPartitions(CheckInAUse(
            () => SnapshotPausePartitions(partitions), UseKind.Owned),
            NativeMethods.ConsumerResumeCb, AsyncOperation.Resume, cancellationToken,
            apply: (handle, snapshot) => handle.Resume(snapshot));

    /// <summary>
    /// Seek-to-beginning and seek-to-end snapshot their partitions without a use wrapper and route
    /// to the handle when called from a callback.
    /// </summary>
    internal Task SeekToBeginningWithCallback(IReadOnlyCollection<TopicPartition> partitions,
        CancellationToken cancellationToken = default)
        => RunPartitions(SnapshotSeekPartitions(partitions),
            NativeMethods.ConsumerSeekToBeginningCb, AsyncOperation.SeekToBeginning, cancellationToken,
            apply: (handle, snapshot) => handle.SeekToBeginning(snapshot));

    internal Task SeekToEndWithCallback(IReadOnlyCollection<TopicPartition> partitions,
        CancellationToken cancellationToken = default)
        => RunPartitions(SnapshotSeekPartitions(partitions),
            NativeMethods.ConsumerSeekToEndCb, AsyncOperation.SeekToEnd, cancellationToken,
            apply: (handle, snapshot) => handle.SeekToEnd(snapshot));

    internal Task SeekWithCallback(TopicPartition partition, long offset, CancellationToken cancellationToken = default)
    {
        // Arguments are checked before the routing decision, so the routed path and the native
        // path refuse the same bad input.
        CheckSeekArguments(partition, offset);
        if (RoutesToTheHandle)
        {
            return RouteAsync(cancellationToken, handle => handle.Seek(partition.Topic(), partition.Partition(), offset));
        }
        return Finish(Submit<bool>(cancellationToken, s_void, (arguments, opaque) =>
        {
            NativeMethods.ConsumerSeekWithOffsetCb(
                _handle, arguments.TopicPartition(partition.Topic(), partition.Partition()), offset, ConsumerCompletion.Void, opaque);
        }, null, UseKind.Owned, false, false, false), AsyncOperation.Seek, cancellationToken);
    }

    internal Task SeekWithCallback(TopicPartition partition, OffsetAndMetadata offsetAndMetadata, CancellationToken cancellationToken = default)
    {
        CheckSeekArguments(partition, offsetAndMetadata);
        if (RoutesToTheHandle)
        {
            // The routed form receives the whole OffsetAndMetadata; only the native path below
            // splits it into fields.
            return RouteAsync(cancellationToken, handle => handle.SeekWithMetadata(partition.Topic(), partition.Partition(), offsetAndMetadata));
        }
        return Finish(Submit<bool>(cancellationToken, s_void, (arguments, opaque) =>
        {
            NativeMethods.ConsumerSeekWithOffsetAndMetadataCb(
                _handle, arguments.TopicPartition(partition.Topic(), partition.Partition()),
                arguments.OffsetAndMetadata(offsetAndMetadata.Offset(), offsetAndMetadata.LeaderEpoch() ?? -1, offsetAndMetadata.Metadata()),
                ConsumerCompletion.Void, opaque);
        }, null, UseKind.Owned, false, false, false), AsyncOperation.Seek, cancellationToken);
    }

    internal Task<long?> CurrentLagWithCallback(TopicPartition partition, CancellationToken cancellationToken = default)
    {
        // When LagOfAnUnknownPartition returns true, no native call is made. The result is a
        // completed lag of 0, but a token that is already cancelled still throws synchronously
        // first.
        if (CheckInAUse(() => LagOfAnUnknownPartition(partition), UseKind.UnownedOnMock))
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult<long?>(0);
        }
        if (RoutesToTheHandle)
        {
            return RouteAsync(cancellationToken, handle => handle.CurrentLag(partition.Topic(), partition.Partition()));
        }
        // Uses the s_lag descriptor and the OptionalScalar completion, so the Task's long? can
        // come back empty. The use is UnownedOnMock instead of Owned, as in the check above.
        return Finish(Submit<long?>(cancellationToken, s_lag, (arguments, opaque) =>
        {
            NativeMethods.ConsumerCurrentLagCb(
                _handle, arguments.TopicPartition(partition.Topic(), partition.Partition()),
                ConsumerCompletion.OptionalScalar, opaque);
        }, null, UseKind.UnownedOnMock, false, false, false),
            AsyncOperation.CurrentLag, cancellationToken);
    }

    internal Task CommitAsyncWithCallback(CancellationToken cancellationToken = default)
    {
        // Outside a callback the commit is submitted natively; inside one it is routed to the
        // handle's CommitAsync.
        if (!RoutesToTheHandle)
        {
            return Finish(Submit<bool>(cancellationToken, s_void, (_, opaque) =>
            {
                NativeMethods.ConsumerCommitAsyncCb(_handle, ConsumerCompletion.Void, opaque);
            }, null, UseKind.Owned, false, false, false), AsyncOperation.CommitAsync, cancellationToken);
        }
        return RouteAsync(cancellationToken, handle => handle.CommitAsync());
    }

    internal Task CommitAsyncWithCallback(IOffsetCommitCallback callback, CancellationToken cancellationToken = default)
    {
        // A missing callback is reported inside an owned use before the routing decision, so both
        // paths refuse it the same way.
        CheckInAUse(() => RequireCallback(callback), UseKind.Owned);
        if (RoutesToTheHandle)
        {
            return RouteAsync(cancellationToken, handle => handle.CommitAsync(callback));
        }

        // A null snapshot selects the commit-current-offsets native call in
        // SubmitCommitWithRegistration.
        return SubmitCommitWithRegistration(emptyOffsets => RootCommitCallback(callback, emptyOffsets),
            null, cancellationToken);
    }

    internal Task CommitAsyncWithCallback(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
        IOffsetCommitCallback callback, CancellationToken cancellationToken = default)
    {
        // The offsets are snapshotted before routing, so the routed call and the submitted job get
        // the same snapshot.
        var snapshot = SnapshotCommitOffsetsWhenOpen(offsets);
        if (RoutesToTheHandle)
        {
            return RouteAsync(cancellationToken, handle => handle.CommitAsync(snapshot, callback));
        }

        return SubmitCommitWithRegistration(emptyOffsets => RootCommitCallback(callback, emptyOffsets),
            snapshot, cancellationToken);
    }

    internal Task CommitAsyncWithCallback(IAsyncOffsetCommitCallback callback, CancellationToken cancellationToken = default)
    {
        CheckInAUse(() => RequireCallback(callback), UseKind.Owned);

        if (RoutesToTheHandle)
        {
            return RouteAsync(cancellationToken, handle => handle.CommitAsync(callback));
        }

        return SubmitCommitWithRegistration(emptyOffsets => RootCommitCallback(callback, emptyOffsets),
            null, cancellationToken);
    }

    internal Task CommitAsyncWithCallback(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
        IAsyncOffsetCommitCallback callback, CancellationToken cancellationToken = default)
    {
        // Searching the offsets happens outside the use; inside it, a missing callback is reported
        // before any offsets error that CommitOffsetsError finds in the search result.
        var search = TrySnapshotCommitOffsetsWhenOpen(offsets);
        var snapshot = CheckInAUse(() =>
        {
            RequireCallback(callback);
            var error = CommitOffsetsError(search);
            if (error != null)
            {
                throw error;
            }
            // Reached only when CommitOffsetsError found nothing, so the value taken from the
            // nullable search result is the snapshot to commit.
            return search.GetValueOrDefault();
        }, UseKind.Owned);

        if (RoutesToTheHandle)
        {
            return RouteAsync(cancellationToken, handle => handle.CommitAsync(snapshot, callback));
        }

        return SubmitCommitWithRegistration(emptyOffsets => RootCommitCallback(callback, emptyOffsets),
            snapshot, cancellationToken);
    }

    // The callback registration is parked when the native side reports a failure; once accepted,
    // the callback's own completion releases it.
    private Task SubmitCommitWithRegistration(Func<bool, CommitCallbackRegistration> root, OffsetsSnapshot? snapshot,
        CancellationToken cancellationToken)
    {
        // Set inside the job and read by both the settle delegate and the catch below, as with
        // listener registrations.
        CommitCallbackRegistration? registration = null;
        ConsumerCompletion<bool> completion;
        try
        {
            completion = Submit<bool>(cancellationToken, s_void, (arguments, opaque) =>
            {
                // With no snapshot there is no offset map, and IntPtr.Zero is kept but unused,
                // because the branch below picks the native call that takes no offsets.
                var encoded = snapshot.HasValue ? arguments.OffsetMap(snapshot.GetValueOrDefault()) : IntPtr.Zero;
                // root gets true only for an existing but empty snapshot. An empty dictionary
                // gives true, while a null snapshot (commit current offsets) gives false.
                registration = root(snapshot is { Count: 0 });
                var callbackHandle = registration.NewHandle();
                try
                {
                    if (snapshot is null)
                    {
                        NativeMethods.ConsumerCommitAsyncWithCallbackCb(_handle, callbackHandle,
                            ConsumerCompletion.Void, opaque);
                    }
                    else
                    {
                        NativeMethods.ConsumerCommitAsyncWithOffsetsCallbackCb(_handle, encoded,
                            callbackHandle, ConsumerCompletion.Void, opaque);
                    }
                }
                finally
                {
                    // Only the per-call handle is destroyed here; the registration stays alive for
                    // the callback's completion.
                    CommitCallbackRegistration.DestroyHandle(callbackHandle);
                }
            },
            error => { if (error != IntPtr.Zero) { ParkCommitCallback(registration); } },
            UseKind.Owned, false, false, false);
        }
        catch
        {
            // Covers a throw from Submit after the closure ran; a registration that was never
            // created is null and is skipped.
            registration?.Release();
            throw;
        }
        return Finish(completion, AsyncOperation.CommitAsync, cancellationToken);
    }

    internal Task<ConsumerRecords<TKey, TValue>?> PollWithCallback<TKey, TValue>(TimeSpan timeout, AsyncDeserializerCall<TKey> key, AsyncDeserializerCall<TValue> value, CancellationToken cancellationToken = default)
    {
        // The timeout is converted before the in-callback refusal, so an invalid timeout is
        // reported first.
        var timeoutMs = TimerTimeoutMs(timeout);
        RefuseInsideACallback();
        // Poll completes with a native pointer through the Pointer completion and the s_records
        // descriptor. CompletePoll then turns it into records using the key and value deserializer
        // calls.
        var completion = Submit<nint>(cancellationToken, s_records, (_, opaque) =>
        {
            NativeMethods.ConsumerPollCb(_handle, timeoutMs, ConsumerCompletion.Pointer, opaque);
        }, null, UseKind.Owned, false, true, false);
        return CompletePoll(completion, key, value, null, cancellationToken);
    }
}
