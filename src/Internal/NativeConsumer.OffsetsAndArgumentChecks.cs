/*
 * Validates and snapshots the arguments of the consumer's partition, position, commit,
 * offset-lookup and metadata calls. Each call then either goes through Route to a handle when
 * RoutesToTheHandle is set, or runs against the native client. Most checks run inside CheckInAUse,
 * which brackets them with EnterUse and ExitUse. IsMock changes both which checks run and their
 * order. GroupIdMissing is never true on a mock, and it lets a missing group id outrank argument
 * errors on several commit paths. Because several checks can fail at once, the order of steps in
 * each method decides which exception a caller sees.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    internal sealed partial class NativeConsumer : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// The partitions are snapshotted through CheckAfterAcquire, which on a real consumer first
        /// refuses a call made from inside a callback. Unlike the other partition calls, Assign
        /// passes no routed delegate.
        /// </summary>
        internal void Assign(IReadOnlyCollection<TopicPartition> partitions)
            => RunPartitionsSync(
                CheckAfterAcquire(() => SnapshotAssignPartitions(partitions)),
                NativeMethods.ConsumerAssign,
                null);

        /// <summary>
        /// Snapshotting happens within a use. Resume below uses the same snapshot helper, so Pause
        /// and Resume accept and refuse the same inputs.
        /// </summary>
        internal void Pause(IReadOnlyCollection<TopicPartition> partitions)
            => RunPartitionsSync(
                CheckInAUse(() => SnapshotPausePartitions(partitions)),
                NativeMethods.ConsumerPause,
                (handle, snapshot) => handle.Pause(snapshot));

        /// <summary>
        /// Mirrors Pause and differs only in the native function and the handle method given to
        /// RunPartitionsSync.
        /// </summary>
        internal void Resume(IReadOnlyCollection<TopicPartition> partitions)
            => RunPartitionsSync(
                CheckInAUse(() => SnapshotPausePartitions(partitions)),
                NativeMethods.ConsumerResume,
                (handle, snapshot) => handle.Resume(snapshot));

        /// <summary>
        /// The partitions are snapshotted without entering a use, unlike Pause and Resume;
        /// SeekToEnd below takes the same path.
        /// </summary>
        internal void SeekToBeginning(IReadOnlyCollection<TopicPartition> partitions)
            => RunPartitionsSync(
                SnapshotSeekPartitions(partitions),
                NativeMethods.ConsumerSeekToBeginning,
                (handle, snapshot) => handle.SeekToBeginning(snapshot));

        internal void SeekToEnd(IReadOnlyCollection<TopicPartition> partitions)
            => RunPartitionsSync(
                SnapshotSeekPartitions(partitions),
                NativeMethods.ConsumerSeekToEnd,
                (handle, snapshot) => handle.SeekToEnd(snapshot));

        /// <summary>
        /// The partition is validated within a use, then the query runs with a null timeout, which
        /// selects the native position call that takes no timeout.
        /// </summary>
        internal long Position(TopicPartition partition)
        {
            CheckInAUse(() => RequirePositionPartition(partition));
            return Position(partition, null);
        }

        // The partition is checked before the timeout:
        internal long Position(TopicPartition partition, TimeSpan timeout)
            => Position(partition, PositionTimeoutMs(partition, timeout));

        /// <summary>
        /// Routes to the handle when RoutesToTheHandle is set; otherwise it commits through the
        /// overload that takes a nullable timeout, passing null.
        /// </summary>
        internal void CommitSync()
        {
            if (RoutesToTheHandle)
            {
                Route(handle => handle.CommitSync(null));
                return;
            }
            CommitSync(null);
        }

        /// <summary>
        /// The timeout is converted, and a missing group id checked, before a path is chosen, so
        /// routed and native commits fail alike on bad arguments.
        /// </summary>
        internal void CommitSync(TimeSpan timeout)
        {
            var timeoutMs = CommitTimeoutMs(timeout);
            if (RoutesToTheHandle)
            {
                Route(handle => handle.CommitSync(timeoutMs));
                return;
            }
            CommitSync(timeoutMs);
        }

        /// <summary>
        /// The offsets are snapshotted before the path is chosen, so the handle and the native
        /// overload both receive the snapshot built here.
        /// </summary>
        internal void CommitSyncOffsets(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets)
        {
            var snapshot = SnapshotCommitOffsetsWhenOpen(offsets);
            if (RoutesToTheHandle)
            {
                Route(handle => handle.CommitSync(snapshot, null));
                return;
            }
            CommitSyncOffsets(snapshot, null);
        }

        /// <summary>
        /// CommitArguments fixes the order of checks: the open state first, then a negative timeout
        /// with a missing group id, then timeout conversion, then problems found in the offsets.
        /// </summary>
        internal void CommitSyncOffsets(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
            TimeSpan timeout)
        {
            (var snapshot, var timeoutMs) = CommitArguments(offsets, timeout);
            if (RoutesToTheHandle)
            {
                Route(handle => handle.CommitSync(snapshot, timeoutMs));
                return;
            }
            CommitSyncOffsets(snapshot, timeoutMs);
        }

        /// <summary>
        /// A null partitions collection on a consumer without a group id throws
        /// InvalidGroupIdException before any snapshot is built; see CommittedPartitions.
        /// </summary>
        internal IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed(
            IReadOnlyCollection<TopicPartition> partitions)
        {
            var snapshot = CheckInAUse(() => CommittedPartitions(partitions));
            return RoutesToTheHandle
                ? Route(handle => handle.Committed(snapshot, null))
                : Committed(snapshot, null);
        }

        /// <summary>
        /// Unlike the overload without a timeout, a negative timeout on a consumer without a group
        /// id fails before the timeout is converted or the partitions are inspected.
        /// </summary>
        internal IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed(
            IReadOnlyCollection<TopicPartition> partitions,
            TimeSpan timeout)
        {
            (var snapshot, var timeoutMs) = CommittedArguments(partitions, timeout);
            return RoutesToTheHandle
                ? Route(handle => handle.Committed(snapshot, timeoutMs))
                : Committed(snapshot, timeoutMs);
        }

        /// <summary>
        /// Beginning and end lookups share LookUpOffsets. The flag picks the handle method, the
        /// ListOffsets mode and the wording of the mock error.
        /// </summary>
        internal IReadOnlyDictionary<TopicPartition, long> BeginningOffsets(
            IReadOnlyCollection<TopicPartition> partitions)
            => LookUpOffsets(partitions, null, beginning: true);

        internal IReadOnlyDictionary<TopicPartition, long> BeginningOffsets(
            IReadOnlyCollection<TopicPartition> partitions,
            TimeSpan timeout)
            => LookUpOffsets(partitions, timeout, beginning: true);

        internal IReadOnlyDictionary<TopicPartition, long> EndOffsets(
            IReadOnlyCollection<TopicPartition> partitions)
            => LookUpOffsets(partitions, null, beginning: false);

        internal IReadOnlyDictionary<TopicPartition, long> EndOffsets(
            IReadOnlyCollection<TopicPartition> partitions,
            TimeSpan timeout)
            => LookUpOffsets(partitions, timeout, beginning: false);

        /// <summary>
        /// On a mock, SnapshotSearch can yield null. The call then fails with
        /// UnsupportedOperationException after the use has already been released.
        /// </summary>
        internal IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> OffsetsForTimes(
            IReadOnlyDictionary<TopicPartition, long> timestampsToSearch)
        {
            var snapshot = CheckInAUse(() => SnapshotSearch(timestampsToSearch));
            if (snapshot is null) throw NotImplementedOnMock();
            return RoutesToTheHandle
                ? Route(handle => handle.OffsetsForTimes(snapshot.Value, null))
                : OffsetsForTimes(snapshot.Value, null);
        }

        /// <summary>
        /// The timestamps are snapshotted before the timeout is converted, so bad timestamps are
        /// reported ahead of a bad timeout.
        /// </summary>
        internal IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> OffsetsForTimes(
            IReadOnlyDictionary<TopicPartition, long> timestampsToSearch,
            TimeSpan timeout)
        {
            (var snapshot, var timeoutMs) = CheckInAUse(() => (
                SnapshotSearch(timestampsToSearch), TimeoutMs(timeout)));
            if (snapshot is null) throw NotImplementedOnMock();
            return RoutesToTheHandle
                ? Route(handle => handle.OffsetsForTimes(snapshot.Value, timeoutMs))
                : OffsetsForTimes(snapshot.Value, timeoutMs);
        }

        /// <summary>
        /// With no timeout, null is passed as timeoutMs, so a null topic here always ends in
        /// ArgumentNullException.
        /// </summary>
        internal IReadOnlyList<PartitionInfo> PartitionsFor(string topic)
        {
            CheckInAUse(() => RequirePartitionsForTopic(topic, null));
            return RoutesToTheHandle
                ? Route(handle => handle.PartitionsFor(topic, null))
                : PartitionsFor(topic, null);
        }

        /// <summary>
        /// PartitionsForTimeoutMs converts the timeout before it checks the topic, because on a
        /// real consumer a null topic with a zero timeout is reported as TimeoutException instead
        /// of ArgumentNullException.
        /// </summary>
        internal IReadOnlyList<PartitionInfo> PartitionsFor(string topic, TimeSpan timeout)
        {
            var timeoutMs = PartitionsForTimeoutMs(topic, timeout);
            return RoutesToTheHandle
                ? Route(handle => handle.PartitionsFor(topic, timeoutMs))
                : PartitionsFor(topic, timeoutMs);
        }

        /// <summary>
        /// There is nothing to check, so the call goes straight to the routed or native path
        /// without entering a use.
        /// </summary>
        internal IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics()
            => RoutesToTheHandle
                ? Route(handle => handle.ListTopics(null))
                : ListTopics(null);

        internal IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics(TimeSpan timeout)
        {
            var timeoutMs = CheckInAUse(() => TimeoutMs(timeout));
            return RoutesToTheHandle
                ? Route(handle => handle.ListTopics(timeoutMs))
                : ListTopics(timeoutMs);
        }

        /// <summary>
        /// The partitions are snapshotted and the optional timeout converted in one use, partitions
        /// first. A mock can get a null snapshot, which becomes IllegalStateException with
        /// beginning or end wording. Otherwise the handle or ListOffsets receives the same snapshot
        /// and timeout.
        /// </summary>
        private IReadOnlyDictionary<TopicPartition, long> LookUpOffsets(
            IReadOnlyCollection<TopicPartition> partitions,
            TimeSpan? timeout,
            bool beginning)
        {
            (var snapshot, var timeoutMs) = CheckInAUse(() => (
                SnapshotOffsetPartitions(partitions), OptionalTimeoutMs(timeout)));
            if (snapshot is null) throw NoOffsetOnMock(beginning);
            return RoutesToTheHandle
                ? Route(handle =>
                    beginning
                        ? handle.BeginningOffsets(snapshot, timeoutMs)
                        : handle.EndOffsets(snapshot, timeoutMs))
                : ListOffsets(snapshot, timeoutMs, beginning);
        }

        /// <summary>
        /// Runs the checks between EnterUse and ExitUse. The finally hands back the owner that
        /// EnterUse returned, so ExitUse runs whether or not a check throws. The kind defaults to
        /// Owned.
        /// </summary>
        private void CheckInAUse(Action checks, UseKind kind = UseKind.Owned)
        {
            var owner = EnterUse(kind);
            try { checks(); } finally { ExitUse(owner); }
        }

        /// <summary>
        /// Uses the same bracketing and returns the result of the checks, so callers can validate
        /// and convert values in a single use.
        /// </summary>
        private T CheckInAUse<T>(Func<T> checks, UseKind kind = UseKind.Owned)
        {
            var owner = EnterUse(kind);
            try { return checks(); } finally { ExitUse(owner); }
        }

        /// <summary>
        /// Uses TimerTimeoutMs, as the commit paths do, rather than the TimeoutMs used by the
        /// lookup and metadata calls.
        /// </summary>
        private long PositionTimeoutMs(TopicPartition partition, TimeSpan timeout)
            => CheckInAUse(() =>
            {
                RequirePositionPartition(partition);
                return TimerTimeoutMs(timeout);
            });

        // A negative timeout lets a missing group id decide before the timeout is converted:
        private long CommitTimeoutMs(TimeSpan timeout)
            => CheckInAUse(() =>
            {
                ThrowIfNoGroupIdBefore(timeout);
                return TimerTimeoutMs(timeout);
            });

        /// <summary>
        /// The order is group id for a negative timeout, then timeout conversion, then the
        /// partitions snapshot, so a timeout error is reported ahead of a partitions error.
        /// </summary>
        private (ValueTuple<string, int>[], long) CommittedArguments(
            IReadOnlyCollection<TopicPartition> partitions,
            TimeSpan timeout)
            => CheckInAUse(() =>
            {
                ThrowIfNoGroupIdBefore(timeout);
                var timeoutMs = TimeoutMs(timeout);
                return (CommittedPartitions(partitions), timeoutMs);
            });

        private long PartitionsForTimeoutMs(string topic, TimeSpan timeout)
            => CheckInAUse(() =>
            {
                var timeoutMs = TimeoutMs(timeout);
                RequirePartitionsForTopic(topic, timeoutMs);
                return timeoutMs;
            });

        /// <summary>
        /// The snapshot is attempted before the use; on a real consumer that attempt checks the
        /// consumer is open. Its errors are raised only inside the use, after the group id and
        /// timeout checks. When nothing is thrown the snapshot is present, so GetValueOrDefault
        /// returns its real value.
        /// </summary>
        private (OffsetsSnapshot Snapshot, long TimeoutMs) CommitArguments(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
            TimeSpan timeout)
        {
            var snapshot = TrySnapshotCommitOffsetsWhenOpen(offsets);
            var timeoutMs = CheckInAUse(() =>
            {
                ThrowIfNoGroupIdBefore(timeout);
                var ms = TimerTimeoutMs(timeout);
                if (CommitOffsetsError(snapshot) is { } error) throw error;
                return ms;
            });
            return (snapshot.GetValueOrDefault(), timeoutMs);
        }

        /// <summary>
        /// A snapshot error is thrown only from within CheckInAUse, so it comes after EnterUse and
        /// ExitUse still runs. With no error, the snapshot is known to be present.
        /// </summary>
        private OffsetsSnapshot SnapshotCommitOffsetsWhenOpen(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets)
        {
            var snapshot = TrySnapshotCommitOffsetsWhenOpen(offsets);
            if (CommitOffsetsError(snapshot) is not { } error) return snapshot.GetValueOrDefault();
            return CheckInAUse<OffsetsSnapshot>(() => throw error);
        }

        /// <summary>
        /// Maps a snapshot attempt to the exception to throw, or to null when the snapshot is
        /// usable. A snapshot carrying a NUL message reports the NUL string unless the group id is
        /// missing. A null snapshot stands for a null key and goes to NullCommitKey. So a real
        /// consumer without a group id turns both kinds of bad input into InvalidGroupIdException.
        /// </summary>
        private Exception CommitOffsetsError(OffsetsSnapshot? snapshot)
        {
            if (snapshot is not null) return snapshot.Value.NulMessage is not { } nulMessage ? null
                : GroupIdMissing ? GroupIdNotDefined() : OffsetsSnapshot.NulString(nulMessage);
            return NullCommitKey();
        }

        /// <summary>
        /// A mock builds the snapshot with Of inside a use. A real consumer checks it is open and
        /// calls TryOf outside any use; CommitOffsetsError later reads a null result as a null key.
        /// </summary>
        private OffsetsSnapshot? TrySnapshotCommitOffsetsWhenOpen(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets)
        {
            if (IsMock) return CheckInAUse(() => OffsetsSnapshot.Of(offsets));
            ThrowIfClosed();
            return OffsetsSnapshot.TryOf(offsets);
        }

        private Exception NullCommitKey()
            => GroupIdMissing ? GroupIdNotDefined() : OffsetsSnapshot.NullKey();

        /// <summary>
        /// On a mock the checks run within a use. On a real consumer the closed check comes first
        /// and the checks then run with no use entered.
        /// </summary>
        private void CheckWhenOpen(Action checks)
        {
            if (IsMock)
            {
                CheckInAUse(checks);
                return;
            }
            ThrowIfClosed();
            checks();
        }

        /// <summary>
        /// Both modes run the checks within a use; only a real consumer first refuses a call made
        /// from inside a callback.
        /// </summary>
        private T CheckAfterAcquire<T>(Func<T> checks)
        {
            if (IsMock) return CheckInAUse(checks);
            RefuseInsideACallback();
            return CheckInAUse(checks);
        }

        /// <summary>
        /// A real consumer runs the checks with no use and no callback check, so their exceptions
        /// come before any use-related failure. A mock treats them as CheckAfterAcquire does.
        /// </summary>
        private T CheckBeforeAcquire<T>(Func<T> checks)
            => IsMock ? CheckAfterAcquire(checks) : checks();

        private T CheckWhenOpen<T>(Func<T> checks)
        {
            if (IsMock) return CheckInAUse(checks);
            ThrowIfClosed();
            return checks();
        }

        /// <summary>
        /// A real consumer validates the offset before entering a use and checks the partition
        /// assignment inside one. A mock checks only the assignment, so the offset is not validated
        /// here.
        /// </summary>
        private void CheckSeekArguments(TopicPartition partition, long offset)
        {
            if (IsMock)
            {
                CheckInAUse(() => RequireAssignedPartition(partition));
                return;
            }
            RequireSeekOffset(offset);
            CheckInAUse(() => RequireAssignedPartition(partition));
        }

        /// <summary>
        /// On a real consumer the null check on offsetAndMetadata runs before the use; on a mock it
        /// runs inside one. Then, within a use, a real consumer given a null partition and an
        /// offset with a leader epoch throws KafkaException wrapping ArgumentNullException. Any
        /// other null partition is left to RequireAssignedPartition.
        /// </summary>
        private void CheckSeekArguments(TopicPartition partition, OffsetAndMetadata offsetAndMetadata)
        {
            CheckBeforeAcquire(() =>
            {
                if (offsetAndMetadata is null) throw new ArgumentNullException(nameof(offsetAndMetadata));
                return true;
            });
            CheckInAUse(() =>
            {
                if (partition is null && !IsMock && offsetAndMetadata.LeaderEpoch() is not null)
                    throw new KafkaException(new ArgumentNullException(nameof(partition)));
                RequireAssignedPartition(partition);
            });
        }

        /// <summary>
        /// The parameter name reported is always the literal callback, whatever the caller's
        /// argument is named.
        /// </summary>
        private static void RequireCallback(object callback)
        {
            if (callback is null) throw new ArgumentNullException("callback");
        }

        /// <summary>
        /// On a real consumer without a group id, a null collection first fails with
        /// InvalidGroupIdException. A mock skips null elements and refuses NUL topics. A real
        /// consumer without a group id keeps NUL topics while snapshotting, and a null snapshot or
        /// a NUL topic becomes InvalidGroupIdException. With a group id, null elements and NUL
        /// topics are both refused.
        /// </summary>
        private (string Topic, int Partition)[] CommittedPartitions(
            IReadOnlyCollection<TopicPartition> partitions)
        {
            if (partitions is null && GroupIdMissing) throw GroupIdNotDefined();
            if (IsMock) return SnapshotPartitions(
                partitions, false, nameof(partitions), NullElement.Skipped, NulTopic.Refused);
            if (GroupIdMissing)
            {
                var snapshot = TrySnapshotPartitions(partitions, nameof(partitions), NulTopic.Kept);
                return snapshot is not null && !HasNulTopic(snapshot) ? snapshot : throw GroupIdNotDefined();
            }
            return SnapshotPartitions(
                partitions, false, nameof(partitions), NullElement.Refused, NulTopic.Refused);
        }

        /// <summary>
        /// A mock can get back a null snapshot, which LookUpOffsets turns into
        /// IllegalStateException. A real consumer refuses null elements and NUL topics.
        /// </summary>
        private (string Topic, int Partition)[] SnapshotOffsetPartitions(
            IReadOnlyCollection<TopicPartition> partitions)
            => IsMock
                ? TrySnapshotPartitions(partitions, nameof(partitions), NulTopic.Refused)
                : SnapshotPartitions(
                    partitions, false, nameof(partitions), NullElement.Refused, NulTopic.Refused);

        private static IllegalStateException NoOffsetOnMock(bool beginning)
            => new(beginning
                ? "The partition null does not have a beginning offset."
                : "The partition null does not have an end offset.");

        /// <summary>
        /// Only a mock uses the Try variant; OffsetsForTimes reports its null result as
        /// UnsupportedOperationException.
        /// </summary>
        private TimestampsSnapshot? SnapshotSearch(
            IReadOnlyDictionary<TopicPartition, long> timestampsToSearch)
            => IsMock ? TrySnapshotTimestamps(timestampsToSearch) : SnapshotTimestamps(timestampsToSearch);

        private static UnsupportedOperationException NotImplementedOnMock()
            => new("Not implemented yet.");

        /// <summary>
        /// A non-null topic is checked only for NUL characters. A null topic throws
        /// ArgumentNullException, except on a real consumer when timeoutMs is exactly zero, where
        /// TimeoutException is thrown. A null timeoutMs never equals zero.
        /// </summary>
        private void RequirePartitionsForTopic(string topic, long? timeoutMs)
        {
            if (topic is not null)
            {
                NativeStrings.Validate(topic, "A topic must not contain a NUL character: such a "
                    + "string cannot be passed to the native client unchanged.", nameof(topic));
                return;
            }
            if (timeoutMs == 0 && !IsMock) throw new Confluent.Kafka.Common.Errors.TimeoutException(string.Empty);
            throw new ArgumentNullException(nameof(topic));
        }

        /// <summary>
        /// Acts only on a negative timeout; a zero or positive one leaves the group id question to
        /// later steps.
        /// </summary>
        private void ThrowIfNoGroupIdBefore(TimeSpan timeout)
        {
            if (timeout < TimeSpan.Zero && GroupIdMissing) throw GroupIdNotDefined();
        }

        /// <summary>
        /// Always false on a mock, so on a mock these checks never raise InvalidGroupIdException.
        /// </summary>
        private bool GroupIdMissing => !IsMock && !_groupIdDefined;

        private static InvalidGroupIdException GroupIdNotDefined() => new(GroupIdNotDefinedMessage);

        /// <summary>
        /// A missing timeout passes through as null instead of being converted, so the lookups
        /// without a timeout reach the handle and ListOffsets with null.
        /// </summary>
        private static long? OptionalTimeoutMs(TimeSpan? timeout)
            => timeout is { } value ? TimeoutMs(value) : null;

        /// <summary>
        /// Without routing, the query runs through QuerySync. Whether timeoutMs has a value picks
        /// the native call with or without a timeout, and the topic and partition number go through
        /// the arguments helper.
        /// </summary>
        private long Position(TopicPartition partition, long? timeoutMs)
        {
            if (!RoutesToTheHandle)
            {
                return QuerySync(arguments =>
                {
                    // The native call fills error by reference. ThrowIfWaitingCallFailed
                    // reads it afterwards to decide whether the wait failed.
                    var error = IntPtr.Zero;
                    var result = timeoutMs is { } ms
                        ? NativeMethods.ConsumerPositionWithTimeout(
                            _handle, arguments.TopicPartition(partition.Topic(), partition.Partition()), ms, ref error)
                        : NativeMethods.ConsumerPosition(
                            _handle, arguments.TopicPartition(partition.Topic(), partition.Partition()), ref error);
                    ThrowIfWaitingCallFailed(ref error);
                    return result;
                });
            }
            // The routed path gives the handle the topic, the partition number and the same
            // nullable timeout.
            return Route(handle => handle.Position(partition.Topic(), partition.Partition(), timeoutMs));
        }

    }
}
