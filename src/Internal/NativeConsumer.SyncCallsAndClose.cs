/*
 * Holds the consumer's synchronous native calls and its close. Each query or command runs through
 * QuerySync or CallSync. These claim a use of the handle, run pending callbacks unless a pump does
 * that, and open a disposable NativeCallArguments for the marshalled inputs. Each lambda then
 * calls a native function with a ref error slot, checks that slot, and copies any native result
 * into .NET collections through a marshal that also destroys it. Calls made inside a consumer
 * callback are routed to a lazily created callback handle or refused. Close is serialized by
 * _closeGate and may reopen on a refusal; mock-only helpers validate and enqueue records and
 * partition metadata.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Confluent.Kafka;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    // A consumer whose client is the native client. This owner deals in plain .NET collections
    // and, behind them, in marshalled native values, and folds every native failure into the
    // typed exceptions the surface promises.
    internal sealed partial class NativeConsumer : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// A null timeout selects the native overload that takes no timeout argument; any value
        /// selects the WithTimeout form with that millisecond count.
        /// </summary>
        private IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed(
            (string, int)[] snapshot, long? timeoutMs)
        {
            return QuerySync(arguments =>
            {
                nint error = IntPtr.Zero;
                // The list is built through the call's arguments, whose using scope in QuerySync
                // ends only after this lambda has returned, so the list outlives the native call.
                nint list = arguments.TopicPartitionList(snapshot);
                nint map = timeoutMs.HasValue
                    ? NativeMethods.ConsumerCommittedWithTimeout(_handle, list, timeoutMs.Value, ref error)
                    : NativeMethods.ConsumerCommitted(_handle, list, ref error);
                // Checked before the map is touched, so the copy below only ever runs after the
                // native call reported no error.
                ThrowIfWaitingCallFailed(ref error);

                return CopyCommitted(map, snapshot);
            });
        }

        // Copies the committed map out of the client and frees it.
        internal IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> CopyCommitted(
            nint map, (string, int)[] requested)
        {
            // On a mock the requested pairs are passed as null; on a real handle the snapshot goes
            // along with the map.
            return OffsetMapMarshal.CopyOutAndDestroy(map, IsMock ? null : requested);
        }

        /// <summary>
        /// Two flags choose among four native calls. For example, beginning false with timeoutMs
        /// 500 selects ConsumerEndOffsetsWithTimeout with 500.
        /// </summary>
        private IReadOnlyDictionary<TopicPartition, long> ListOffsets(
            (string, int)[] snapshot, long? timeoutMs, bool beginning)
        {
            return QuerySync(arguments =>
            {
                nint error = IntPtr.Zero;
                nint list = arguments.TopicPartitionList(snapshot);

                nint map = timeoutMs.HasValue
                    ? beginning
                        ? NativeMethods.ConsumerBeginningOffsetsWithTimeout(_handle, list, timeoutMs.Value, ref error)
                        : NativeMethods.ConsumerEndOffsetsWithTimeout(_handle, list, timeoutMs.Value, ref error)
                    : beginning
                        ? NativeMethods.ConsumerBeginningOffsets(_handle, list, ref error)
                        : NativeMethods.ConsumerEndOffsets(_handle, list, ref error);
                ThrowIfWaitingCallFailed(ref error);

                return LongOffsetMapMarshal.CopyOutAndDestroy(map);
            });
        }

        /// <summary>
        /// The snapshot carries parallel arrays of topics, partitions and timestamps plus a Count;
        /// LongMap packages them into one native map for the lookup.
        /// </summary>
        private IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> OffsetsForTimes(
            TimestampsSnapshot snapshot, long? timeoutMs)
        {
            return QuerySync(arguments =>
            {
                nint error = IntPtr.Zero;
                nint list = arguments.LongMap(
                    snapshot.Topics, snapshot.Partitions, snapshot.Timestamps, snapshot.Count);

                nint map = timeoutMs.HasValue
                    ? NativeMethods.ConsumerOffsetsForTimesWithTimeout(
                          _handle, list, timeoutMs.Value, ref error)
                    : NativeMethods.ConsumerOffsetsForTimes(_handle, list, ref error);
                ThrowIfWaitingCallFailed(ref error);

                // The same snapshot is handed to the copy, so it receives the topics, partitions
                // and count that were asked for.
                return CopyOffsetsForTimes(map, snapshot);
            });
        }

        // Copies the lookup's result out of the client and frees it.
        internal static IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> CopyOffsetsForTimes(
            nint map, TimestampsSnapshot requested)
        {
            return OffsetAndTimestampMapMarshal.CopyOutAndDestroy(
                map, requested.Topics, requested.Partitions, requested.Count);
        }

        /// <summary>
        /// The topic crosses as a UTF-8 string built through the call's arguments.
        /// </summary>
        private IReadOnlyList<PartitionInfo> PartitionsFor(string topic, long? timeoutMs)
        {
            return QuerySync(arguments =>
            {
                nint error = IntPtr.Zero;
                nint name = arguments.Utf8(topic);
                nint list = timeoutMs.HasValue
                    ? NativeMethods.ConsumerPartitionsForWithTimeout(_handle, name, timeoutMs.Value, ref error)
                    : NativeMethods.ConsumerPartitionsFor(_handle, name, ref error);
                ThrowIfWaitingCallFailed(ref error);

                return PartitionInfoListMarshal.CopyOutAndDestroy(list);
            });
        }

        /// <summary>
        /// Nothing needs marshalling in, so the arguments are ignored, but QuerySync still claims
        /// the use and runs pending callbacks first.
        /// </summary>
        private IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics(long? timeoutMs)
        {
            return QuerySync(_ =>
            {
                nint error = IntPtr.Zero;
                nint map = timeoutMs.HasValue
                    ? NativeMethods.ConsumerListTopicsWithTimeout(_handle, timeoutMs.Value, ref error)
                    : NativeMethods.ConsumerListTopics(_handle, ref error);
                ThrowIfWaitingCallFailed(ref error);

                return TopicPartitionInfoMapMarshal.CopyOutAndDestroy(map);
            });
        }

        /// <summary>
        /// Commits with no offsets argument; CallSync is used because nothing is returned.
        /// </summary>
        private void CommitSync(long? timeoutMs)
        {
            CallSync(_ =>
            {
                nint error = IntPtr.Zero;
                if (timeoutMs.HasValue)
                    NativeMethods.ConsumerCommitSyncWithTimeout(_handle, timeoutMs.Value, ref error);
                else
                    NativeMethods.ConsumerCommitSync(_handle, ref error);

                ThrowIfWaitingCallFailed(ref error);
            });
        }

        /// <summary>
        /// The explicit offsets cross as one native map packaged from the snapshot.
        /// </summary>
        private void CommitSyncOffsets(OffsetsSnapshot snapshot, long? timeoutMs)
        {
            CallSync(arguments =>
            {
                nint error = IntPtr.Zero;
                nint map = arguments.OffsetMap(snapshot);
                if (timeoutMs.HasValue)
                    NativeMethods.ConsumerCommitSyncWithOffsetsTimeout(_handle, map, timeoutMs.Value, ref error);
                else
                    NativeMethods.ConsumerCommitSyncWithOffsets(_handle, map, ref error);

                ThrowIfWaitingCallFailed(ref error);
            });
        }

        // Runs one of the synchronous partition operations: routed to the handle when the
        // caller is in one of the consumer's callbacks and a routed form is given, and run
        // directly otherwise.
        private void RunPartitionsSync(
            (string, int)[] snapshot,
            NativePartitionsCall call,
            Action<NativeConsumerHandle, (string, int)[]> routed = null)
        {
            // RoutesToTheHandle reads the same InCallback flag. With no routed form,
            // RefuseInsideACallback sees that flag still set and throws, so the direct path below
            // is reached only outside a callback.
            if (RoutesToTheHandle)
            {
                if (routed == null) RefuseInsideACallback();
                else
                {
                    // The routed form runs under Route's use claim with the shared callback
                    // handle, and the direct native call is skipped.
                    Route(target => routed(target, snapshot));
                    return;
                }
            }

            // Direct path: the native call receives the packaged list and the error slot.
            CallSync(arguments =>
            {
                nint error = IntPtr.Zero;
                call(_handle, arguments.TopicPartitionList(snapshot), ref error);
                ThrowIfWaitingCallFailed(ref error);
            });
        }

        // Whether a consumer-thread call routes to the handle: inside one of the consumer's
        // callbacks.
        private bool RoutesToTheHandle => _reporter.InCallback;

        /// <summary>
        /// Holds an Owned use claim for the whole call; the finally releases it even when the call
        /// throws.
        /// </summary>
        private void Route(Action<NativeConsumerHandle> call)
        {
            int claim = EnterUse(UseKind.Owned);
            try
            {
                call(CallbackHandle());
            }
            finally
            {
                ExitUse(claim);
            }
        }

        /// <summary>
        /// The same claim-and-release as the void form, returning the call's result.
        /// </summary>
        private T Route<T>(Func<NativeConsumerHandle, T> call)
        {
            int claim = EnterUse(UseKind.Owned);
            try
            {
                return call(CallbackHandle());
            }
            finally
            {
                ExitUse(claim);
            }
        }

        /// <summary>
        /// Created at most once. The ??= sits inside the lock so concurrent first callers share one
        /// handle; AfterDestroy disposes it under the same lock.
        /// </summary>
        private NativeConsumerHandle CallbackHandle()
        {
            lock (_callbackHandleGate)
            {
                return _callbackHandle ??= NativeConsumerHandle.Create(this, _handle);
            }
        }

        /// <summary>
        /// Does nothing outside a callback. Inside one it always throws: IllegalStateException when
        /// closed, ConcurrentModificationException otherwise.
        /// </summary>
        private void RefuseInsideACallback()
        {
            if (!_reporter.InCallback) return;

            if (IsClosed()) throw new IllegalStateException(ClosedMessage);
            throw new ConcurrentModificationException(ConcurrentAccessMessage);
        }

        /// <summary>
        /// Outside a callback any state other than Open counts as closed, including Closing.
        /// </summary>
        private bool IsClosed()
        {
            if (!_reporter.InCallback) return Volatile.Read(ref _closed) != Open;

            // Inside a callback only a finished close counts, so a callback running while close is
            // still in progress does not see the consumer as closed.
            return Volatile.Read(ref _closeEnded);
        }

        /// <summary>
        /// Order matters: the use is claimed, then pending callbacks run, then fresh arguments are
        /// built for the call and disposed after it; the claim is released in the finally.
        /// </summary>
        private void CallSync(Action<NativeCallArguments> call, UseKind kind = UseKind.Owned)
        {
            int claim = EnterUse(kind);
            try
            {
                ExecuteCallbacks();

                using var arguments = new NativeCallArguments();
                call(arguments);
            }
            finally
            {
                ExitUse(claim);
            }
        }

        /// <summary>
        /// The result must be fully copied inside the lambda, because the arguments are disposed as
        /// soon as it returns.
        /// </summary>
        private T QuerySync<T>(Func<NativeCallArguments, T> call, UseKind kind = UseKind.Owned)
        {
            int claim = EnterUse(kind);
            try
            {
                ExecuteCallbacks();
                using var arguments = new NativeCallArguments();

                return call(arguments);
            }
            finally
            {
                ExitUse(claim);
            }
        }

        private void ExecuteCallbacks()
        {
            // With the pump running, the pump calls ExecuteCallbacks; a direct call from a
            // caller thread would run callbacks concurrently with the pump, and a reentrant one
            // (for example a rebalance callback being pumped while Commit waits) would deadlock.
            if (_pump != null) return;

            // A failure while executing callbacks goes through ThrowIfFfiFailed rather than the
            // waiting-call check.
            nint error = IntPtr.Zero;
            NativeMethods.ConsumerExecuteCallbacks(_handle, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
        }

        /// <summary>
        /// Negative spans are refused. The cast truncates toward zero, so 1.9 ms becomes 1 and 0.4
        /// ms becomes 0.
        /// </summary>
        private static long TimeoutMs(TimeSpan timeout)
        {
            if (timeout < TimeSpan.Zero)
            {
                throw new IllegalArgumentException("Timeout must not be negative");
            }

            return (long)timeout.TotalMilliseconds;
        }

        // Truncates rather than rounds.
        internal static long TimerTimeoutMs(TimeSpan timeout)
        {
            // The message floors the negative value: -0.5 ms reports -1 and -1.5 ms reports -2,
            // while the returned value for non-negative spans truncates.
            if (timeout < TimeSpan.Zero)
            {
                throw new IllegalArgumentException(
                    "Invalid negative timeout "
                    + ((long)Math.Floor(timeout.TotalMilliseconds)).ToString(
                        System.Globalization.CultureInfo.InvariantCulture));
            }

            return (long)timeout.TotalMilliseconds;
        }

        /// <summary>
        /// Judged from the partition's shape alone: null, a null topic, or a NUL in the topic.
        /// </summary>
        internal static void RequireAssignedPartition(TopicPartition partition)
        {
            if (IsNeverAssigned(partition))
            {
                throw new IllegalStateException(NoCurrentAssignment(partition));
            }
        }

        private static bool IsNeverAssigned(TopicPartition partition) =>
            partition == null || partition.Topic() == null
                || NativeStrings.ContainsNul(partition.Topic());

        /// <summary>
        /// Returns true only for a never-assigned partition on a mock. The same input on a real
        /// handle throws from RequireAssignedPartition, and anything else returns false.
        /// </summary>
        private bool LagOfAnUnknownPartition(TopicPartition partition)
        {
            if (IsNeverAssigned(partition) && IsMock)
            {
                return true;
            }

            RequireAssignedPartition(partition);
            return false;
        }

        // The wording is 'No current assignment for partition <partition>' on a mock and on a
        // real handle alike.
        internal static string NoCurrentAssignment(TopicPartition partition) =>
            "No current assignment for partition " + JavaText.ValueOf(partition);

        private void RequirePositionPartition(TopicPartition partition)
        {
            // What position throws for a partition it was never assigned:
            // IllegalStateException on a real consumer and IllegalArgumentException on the mock,
            // both with PositionNotAssigned and neither with the no-current-assignment wording.
            if (IsNeverAssigned(partition))
            {
                throw IsMock
                    ? new IllegalArgumentException(PositionNotAssigned)
                    : new IllegalStateException(PositionNotAssigned);
            }
        }

        // Each close entry point runs one of two native calls: the no-option close, or one with
        // an options block allocated per call.
        internal void CloseSync() => CloseSync(IntPtr.Zero);

        /// <summary>
        /// Options are validated before anything is allocated. The finally destroys the options
        /// block whether the close succeeds or throws.
        /// </summary>
        internal void CloseSync(Consumer.CloseOptions option)
        {
            RequireCloseOptions(option);
            nint options = NewCloseOptions(option);
            try
            {
                CloseSync(options);
            }
            finally
            {
                DestroyCloseOptions(options);
            }
        }

        // Checked here rather than at the native call; the mock does not refuse a negative
        // timeout.
        private void RequireCloseOptions(Consumer.CloseOptions? option)
        {
            if (option == null)
                throw new ArgumentNullException(nameof(option));

            // Only a requested negative timeout on a real handle is refused. A null timeout
            // passes, and on a mock a negative value reaches the native timeout call.
            if (option.Timeout() is { } requested && requested < TimeSpan.Zero && !IsMock)
                throw new IllegalArgumentException(CloseNegativeTimeoutMessage);
        }

        /// <summary>
        /// The operation value is obtained first and the options block is built from it; a timeout
        /// is set only when one was requested.
        /// </summary>
        private static nint NewCloseOptions(Consumer.CloseOptions option)
        {
            nint error = IntPtr.Zero;
            nint operation = Operation(option.GroupMembershipOperation());
            nint options = NativeMethods.CloseOptionsWithOperation(operation, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // The allocation is not leaked when setting the timeout fails.
            if (option.Timeout() is { } requested)
            {
                try
                {
                    // The cast truncates: 2.5 s becomes 2500 and 1.7 ms becomes 1.
                    NativeMethods.CloseOptionsWithTimeout(options, (long)requested.TotalMilliseconds, ref error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                }
                catch
                {
                    DestroyCloseOptions(options);
                    throw;
                }
            }

            return options;
        }

        /// <summary>
        /// A zero pointer is a no-op. A destroy error is freed rather than thrown, so this finally
        /// cannot replace the close's own exception.
        /// </summary>
        private static void DestroyCloseOptions(nint options)
        {
            if (options == IntPtr.Zero)
            {
                return;
            }

            nint error = IntPtr.Zero;
            NativeMethods.CloseOptionsDestroy(options, ref error);
            FreeError(ref error);
        }

        /// <summary>
        /// LEAVE_GROUP and REMAIN_IN_GROUP map to their native values; every other value falls to
        /// the native default.
        /// </summary>
        private static nint Operation(Consumer.GroupMembershipOperation operation)
        {
            nint error = IntPtr.Zero;
            nint value = operation switch
            {
                Consumer.GroupMembershipOperation.LEAVE_GROUP => NativeMethods.CloseOptionsLeaveGroup(ref error),
                Consumer.GroupMembershipOperation.REMAIN_IN_GROUP => NativeMethods.CloseOptionsRemainInGroup(ref error),
                _ => NativeMethods.CloseOptionsDefault(ref error),
            };
            KafkaException.ThrowIfFfiFailed(ref error);

            return value;
        }

        private void CloseSync(nint options)
        {
            // The native client is already gone after a completed close or Destroy; re-closing
            // is a no-op.
            if (_destroyed)
                return;

            // A close from inside a callback never runs the native close here; it returns after
            // ThrowUnlessClosing, which may throw.
            if (_reporter.InCallback)
            {
                ThrowUnlessClosing();
                return;
            }

            // Pending callbacks run before the close only when a use can be claimed; otherwise the
            // close proceeds without them.
            if (TryEnterUse(out int useClaim))
            {
                try
                {
                    ExecuteCallbacks();
                }
                finally
                {
                    ExitUse(useClaim);
                }
            }

            // The gate serializes closes and waits without a timeout. destroyedBefore is read
            // after the gate is held so the finally can tell whether this passage destroyed the
            // consumer.
            _closeGate.Wait();
            bool destroyedBefore = _destroyed;
            try
            {
                // Another passage may have ended the close while this one waited: it owns the
                // rest, and this one has nothing left to apply.
                if (!TryBeginExplicitClose(CurrentThreadNumber()))
                    return;

                try
                {
                    nint error = IntPtr.Zero;
                    // A zero options pointer selects the plain native close.
                    if (options == IntPtr.Zero)
                        NativeMethods.ConsumerClose(_handle, ref error);
                    else
                        NativeMethods.ConsumerCloseWithOptions(_handle, options, ref error);

                    // A refusal is handled first: ReopenIfRefused then throws with the consumer
                    // open, and teardown never runs. Any other outcome marks the consumer Closing
                    // before TearDownThenThrow.
                    ReopenIfRefused(ref error);
                    TearDownThenThrow(ref error);
                }
                finally
                {
                    // Runs whether the native close or the teardown threw.
                    EndExplicitClose();
                }
            }
            finally
            {
                // Always releases the gate, even when an early return or an exception leaves the
                // close.
                ReleaseTheGateThenDisposeTheDeserializers(destroyedBefore);
            }
        }

        // A refusal with code -2 leaves the consumer open, so the close may run again.
        // Anything else closed it.
        private void ReopenIfRefused(ref nint error)
        {
            // The reset to Open and the cleared closing thread are done together under the owner's
            // lock. When ThrowIfFfiFailed throws for the refusal, the Closing write below is
            // skipped.
            if (error != IntPtr.Zero && NativeMethods.Code(error) == LocalConcurrentModification)
            {
                lock (_owner)
                {
                    Volatile.Write(ref _closed, Open);
                    _closingThread = 0;
                }

                KafkaException.ThrowIfFfiFailed(ref error);
            }

            Volatile.Write(ref _closed, Closing);
        }

        /// <summary>
        /// If TearDown throws, the native error is freed and TearDown's exception propagates.
        /// Otherwise a kept exception, wrapped by WrapAtClose, wins, and only without one is the
        /// native status thrown.
        /// </summary>
        private void TearDownThenThrow(ref nint error, Exception? kept = null)
        {
            try
            {
                TearDown();
            }
            catch
            {
                FreeError(ref error);
                throw;
            }

            // A kept exception wins over the native status.
            if (kept != null)
            {
                FreeError(ref error);
                throw KafkaException.WrapAtClose(kept);
            }

            KafkaException.ThrowIfFfiFailed(ref error);
        }

        // Updates a mock consumer's partition metadata for the given topic.
        internal void UpdatePartitions(string topic, IReadOnlyList<PartitionInfo> partitions)
        {
            CallMock((mock, arguments) =>
            {
                // These null checks run inside the lambda, after CallMock has begun the call.
                if (topic == null)
                {
                    throw new ArgumentNullException(nameof(topic));
                }

                if (partitions == null)
                {
                    throw new ArgumentNullException(nameof(partitions));
                }

                NativeStrings.Validate(
                    topic,
                    "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    nameof(topic));

                // Validated before any element is packaged, so a refused element leaves the list unchanged.
                PartitionInfo[] snapshot = new PartitionInfo[partitions.Count];
                for (int i = 0; i < snapshot.Length; i++)
                {
                    snapshot[i] = ValidatedPartition(partitions[i]);
                }

                // The native list is created and filled only after every element has passed
                // validation.
                nint list = arguments.List();
                foreach (PartitionInfo info in snapshot)
                {
                    arguments.Add(list, arguments.PartitionInfo(info));
                }

                nint error = IntPtr.Zero;
                // The topic crosses as UTF-8 together with the filled list.
                NativeMethods.MockConsumerUpdatePartitions(mock, arguments.Utf8(topic), list, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        // The checks per element before crossing in: a null element, a null topic, a NUL in
        // the topic, or a NUL in a node's host or rack.
        private static PartitionInfo ValidatedPartition(PartitionInfo info)
        {
            // Checks run in order: null element, null topic, NUL in topic, leader, replicas,
            // in-sync replicas, then offline replicas. The same instance is returned.
            if (info == null)
            {
                throw new ArgumentNullException("partitions", "partitions must not contain null");
            }

            if (info.Topic() == null)
            {
                throw new ArgumentNullException(
                    "partitions", "partitions must not contain a PartitionInfo with a null topic");
            }

            NativeStrings.Validate(
                info.Topic(),
                "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                "partitions");

            // A null leader is allowed, unlike a null replica array.
            Node leader = info.Leader();
            if (leader != null)
            {
                ValidateNode(leader, "partitions");
            }

            ValidateNodes(info.Replicas(), "replicas");
            ValidateNodes(info.InSyncReplicas(), "inSyncReplicas");
            ValidateNodes(info.OfflineReplicas(), "offlineReplicas");

            return info;
        }

        /// <summary>
        /// The field name appears in the message. A null InSyncReplicas gives 'partitions must not
        /// contain a PartitionInfo with null inSyncReplicas', still reported under the parameter
        /// name partitions.
        /// </summary>
        private static void ValidateNodes(Node[] nodes, string field)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(
                    "partitions", $"partitions must not contain a PartitionInfo with null {field}");
            }

            foreach (Node node in nodes)
            {
                if (node == null)
                {
                    throw new ArgumentNullException(
                        "partitions", "partitions must not contain a PartitionInfo with a null node");
                }

                ValidateNode(node, "partitions");
            }
        }

        /// <summary>
        /// Both the host and the rack of the node are checked for NUL under the given parameter
        /// name.
        /// </summary>
        private static void ValidateNode(Node node, string parameterName)
        {
            NativeStrings.Validate(
                node.Host(),
                "A string argument must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                parameterName);
            NativeStrings.Validate(
                node.Rack(),
                "A string argument must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                parameterName);
        }

        /// <summary>
        /// The caller's list is copied into a snapshot, so later changes to it do not reach the
        /// native call.
        /// </summary>
        internal void Assign(IReadOnlyList<(string topic, int partition)>? topicPartitions)
        {
            if (topicPartitions == null)
                throw new ArgumentNullException(nameof(topicPartitions));

            (string, int)[] snapshot = new (string, int)[topicPartitions.Count];
            for (int i = 0; i < snapshot.Length; i++)
            {
                (string topic, int partition) = topicPartitions[i];

                if (topic == null)
                    throw new ArgumentNullException(nameof(topicPartitions),
                        "topicPartitions must not contain a null topic");
                if (partition < 0)
                    throw new ArgumentOutOfRangeException(nameof(topicPartitions), partition,
                        "Partition must not be negative.");

                snapshot[i] = (topic, partition);
            }

            // The NUL check runs only after the whole loop. For [("a\0",0), (null,1)], the null
            // topic at the second position throws ArgumentNullException before the first topic's
            // NUL is ever reported.
            if (HasNulTopic(snapshot))
            {
                throw new ArgumentException(
                    "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    nameof(topicPartitions));
            }

            // No routed form is given, so Assign from inside a callback is refused.
            RunPartitionsSync(
                snapshot,
                NativeMethods.ConsumerAssign);
        }

        // Enqueues a record for the next poll. A key or value whose serializer fails surfaces
        // the serializer's exception, and no record reaches the queue.
        internal void AddRecord<TKey, TValue>(
            Consumer.ConsumerRecord<TKey, TValue> record, MockRecordSlots<TKey, TValue> slots)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            CallMock((mock, _) =>
            {
                // A NUL in the topic is reported as IllegalStateException with the
                // add-record-not-assigned message, not as an argument error.
                if (NativeStrings.ContainsNul(record.Topic()))
                {
                    throw new IllegalStateException(AddRecordNotAssignedMessage);
                }

                // The serializers run here; if one throws, no handles exist yet and nothing is
                // enqueued.
                slots.Add(record.Key(), record.Value(),
                    out nint keyHandle, out nint valueHandle);
                // keep becomes true only after the native add succeeds; until then the outer
                // finally removes the key and value from slots.
                bool keep = false;
                try
                {
                    nint recordHandle = ConsumerRecordMarshal.BuildRecord(record, keyHandle, valueHandle);
                    try
                    {
                        nint error = IntPtr.Zero;
                        NativeMethods.MockConsumerAddRecord(mock, recordHandle, ref error);
                        KafkaException.ThrowIfFfiFailed(ref error);
                        keep = true;

                        // The bytes are now the client's.
                        slots.MarkInCore(keyHandle, valueHandle,
                            record.Topic(), record.Partition());
                    }
                    finally
                    {
                        // The native record is destroyed whether or not the add succeeded. By that
                        // point the add has already taken what it keeps.
                        nint error = IntPtr.Zero;
                        NativeMethods.ConsumerRecordDestroy(recordHandle, ref error);
                        KafkaException.ThrowIfFfiFailed(ref error);
                    }
                }
                finally
                {
                    // If only the destroy fails after a successful add, keep is already true and
                    // the slots stay.
                    if (!keep) slots.Remove(keyHandle, valueHandle);
                }
            });
        }

        // Enqueues a record of raw bytes for the next poll; the bytes are kept until the
        // consumer frees its record bytes.
        internal void AddRecord(string topic, int partition, long offset, byte[] key, byte[] value)
        {
            if (topic == null)
            {
                throw new ArgumentNullException(nameof(topic));
            }

            // The negative-partition check runs before CallMock, so it is reported regardless of
            // the mock's state.
            if (partition < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(partition), partition,
                    "Partition must not be negative.");
            }

            CallMock((mock, arguments) =>
            {
                if (NativeStrings.ContainsNul(topic))
                {
                    throw new IllegalStateException(AddRecordNotAssignedMessage);
                }

                // Each block is registered in _recordBytes before the record exists, so a later
                // failure leaves it there to be freed with the other record bytes.
                nint keyBytes = KeepRecordBytes(key);
                nint valueBytes = KeepRecordBytes(value);

                nint error = IntPtr.Zero;
                nint recordHandle = NativeMethods.ConsumerRecordNew(
                    arguments.Utf8(topic), partition, offset, keyBytes, valueBytes, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                try
                {
                    NativeMethods.MockConsumerAddRecord(mock, recordHandle, ref error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                }
                finally
                {
                    // Uses a fresh error slot so the destroy's status is checked on its own.
                    nint destroyError = IntPtr.Zero;
                    NativeMethods.ConsumerRecordDestroy(recordHandle, ref destroyError);
                    KafkaException.ThrowIfFfiFailed(ref destroyError);
                }
            });
        }

        // Copies the bytes into one unmanaged block holding a KafkaBytes header followed by
        // the data it points at. The block is kept with the consumer's record bytes.
        private nint KeepRecordBytes(byte[]? data)
        {
            if (data == null)
            {
                return IntPtr.Zero;
            }

            // Layout: with a header of H bytes and 5 data bytes, the block has H+5 bytes and the
            // data starts at block+H.
            int dataOffset = System.Runtime.InteropServices.Marshal.SizeOf<KafkaBytes>();
            // One block: the header, then the bytes it points at, at least one byte long.
            nint block = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                dataOffset + Math.Max(data.Length, 1));
            // Registered under the list's lock before the block is written, the same lock
            // AfterDestroy uses to decide on freeing.
            lock (_recordBytes)
            {
                _recordBytes.Add(block);
            }

            nint bytes = block + dataOffset;
            System.Runtime.InteropServices.Marshal.Copy(data, 0, bytes, data.Length);
            // fDeleteOld is false because the memory is freshly allocated and holds no earlier
            // structure.
            System.Runtime.InteropServices.Marshal.StructureToPtr(
                new KafkaBytes(bytes, data.Length), block, false);
            return block;
        }

        // Marks the consumer destroyed and releases what it still holds: the callback handle,
        // the listener registrations, the parked commit callbacks and, once no record holds
        // them, the record bytes.
        private void AfterDestroy()
        {
            // Set first; CloseSync returns early on this flag, so a later close does nothing.
            _destroyed = true;
            _reporter.MarkDestroyed();

            lock (_callbackHandleGate)
            {
                _callbackHandle?.Dispose();
            }

            lock (_retainedListenerRegistrations)
            {
                // The Exchange takes the current registration exactly once, so it is not released
                // twice through this field.
                Interlocked.Exchange(ref _listenerRegistration, null)?.Release();
                foreach (ListenerRegistration registration in _retainedListenerRegistrations)
                {
                    registration.Release();
                }

                _retainedListenerRegistrations.Clear();
                // The flag is set under the same lock as the clearing, together with the release.
                _listenerRegistrationsReleased = true;
            }

            lock (_parkedCommitCallbacks)
            {
                foreach (CommitCallbackRegistration callback in _parkedCommitCallbacks)
                {
                    callback.Release();
                }

                _parkedCommitCallbacks.Clear();
                _parkedCommitCallbacksReleased = true;
            }

            _pump?.ReleaseNotifyOpaque();

            // Freed now only if no record still holds or retains the bytes; otherwise later.
            lock (_recordBytes)
            {
                // The flag and the two counters are read under one lock. If any record still holds
                // or retains bytes, freeing is left to whoever brings the counts to zero.
                _recordBytesReleasable = true;
                if (_recordsHeld == 0 && _recordsRetained == 0)
                {
                    FreeRecordBytes();
                }
            }
        }

        private void ReleaseTheGateThenDisposeTheDeserializers(bool destroyedBefore)
        {
            // destroyedNow is true only for the passage that saw _destroyed go from false to true
            // during its close.
            bool destroyedNow = !destroyedBefore && _destroyed;

            // The gate is released before the deserializers are disposed.
            _closeGate.Release();

            // Deserializers are disposed only on that transition, and only when
            // HandTheDeserializersToThePolls returns false; the gate is already released, so
            // disposal never runs while holding it.
            if (destroyedNow && !HandTheDeserializersToThePolls()) _serdes?.DisposeOnce();
        }
    }
}
