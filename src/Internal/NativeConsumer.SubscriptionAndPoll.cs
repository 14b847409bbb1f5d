/*
 * Implements the subscription, seek, lag, commit and poll operations of the native consumer, plus
 * building and driving the mock consumer. Most public operations capture their arguments first,
 * then either hand the call to the handle through Route when RoutesToTheHandle holds, or run a
 * native call inside CallSync or QuerySync with a UseKind. Commit callbacks and rebalance
 * listeners become registrations whose native handles last only for the call. Registrations are
 * then released, parked, or kept as the current or retained listener, all under locks that check a
 * released flag. Polls copy native records out and free them, and after a deserialization failure
 * they seek back so the failing record is fetched again.
 */
using System.Runtime.CompilerServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Confluent.Kafka.Internal
{
    internal sealed partial class NativeConsumer : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Creates the mock core from the reset strategy and then asks for its consumer view. The
        /// returned handle holds both pointers, so the core and the view live and die together.
        /// </summary>
        private static SafeMockConsumerHandle NewMockHandle(string autoOffsetReset)
        {
            // A NUL cannot cross to the native side, so the refusal text is decided here.
            if (NativeStrings.ContainsNul(autoOffsetReset))
            {
                // Strategies beginning with ByDurationStrategyPrefix are reported as an unparsable
                // duration with a parse-failure inner exception. Any other strategy is reported as
                // unknown, with the text appended.
                throw autoOffsetReset.StartsWith(ByDurationStrategyPrefix, StringComparison.Ordinal)
                    ? new IllegalArgumentException(UnparsableDurationMessage, new IllegalArgumentException(DurationParseFailureMessage))
                    : new IllegalArgumentException("Unknown auto offset reset strategy: " + autoOffsetReset);
            }

            IntPtr error = IntPtr.Zero;
            IntPtr core;
            // A null strategy is passed as IntPtr.Zero. The pinned UTF-8 copy is disposed as soon
            // as MockConsumerNew returns, so the native side must not keep the pointer.
            using (Utf8Marshal.PinnedUtf8String pinned = autoOffsetReset == null ? null : Utf8Marshal.Pin(autoOffsetReset))
            {
                core = NativeMethods.MockConsumerNew(pinned?.Pointer ?? IntPtr.Zero, ref error);
            }

            // Any construction error is thrown here, before core is used by the next call.
            KafkaException.ThrowIfFfiFailed(ref error);

            IntPtr raw = NativeMethods.MockConsumerAsConsumer(core, ref error);
            // When no consumer view can be made, the core is destroyed first so it does not leak.
            // The destroy call gets its own error slot, so the original error in error is still
            // the one thrown.
            if (error != IntPtr.Zero)
            {
                IntPtr ignored = IntPtr.Zero;
                NativeMethods.MockConsumerDestroy(core, ref ignored);
                // Any error from the destroy call is freed and dropped, because only the view
                // error is surfaced.
                FreeError(ref ignored);
                KafkaException.ThrowIfFfiFailed(ref error);
            }

            return new SafeMockConsumerHandle(raw, core);
        }

        /// <summary>
        /// Validates the arguments before routing, so a bad partition or offset is refused the same
        /// way on both paths. Topic and partition are read into locals so the lambdas capture plain
        /// values.
        /// </summary>
        internal void Seek(TopicPartition partition, long offset)
        {
            CheckSeekArguments(partition, offset);
            string topic = partition.Topic();
            int partitionIndex = partition.Partition();
            if (RoutesToTheHandle)
            {
                Route(h => h.Seek(topic, partitionIndex, offset));
                return;
            }

            CallSync(
                arguments =>
                {
                    IntPtr error = IntPtr.Zero;
                    // arguments marshals the topic-partition for this call only; the pointer is
                    // not used after the lambda returns.
                    NativeMethods.ConsumerSeekWithOffset(_handle, arguments.TopicPartition(topic, partitionIndex), offset, ref error);
                    ThrowIfWaitingCallFailed(ref error);
                },
                UseKind.Owned
            );
        }

        /// <summary>
        /// Zero is accepted; only offsets below zero are refused.
        /// </summary>
        private static void RequireSeekOffset(long offset)
        {
            if (offset < 0)
            {
                throw new IllegalArgumentException("seek offset must not be a negative number");
            }
        }

        /// <summary>
        /// Same flow as Seek, with the offset, leader epoch and metadata all marshalled into one
        /// native structure.
        /// </summary>
        internal void SeekWithMetadata(TopicPartition partition, Consumer.OffsetAndMetadata offsetAndMetadata)
        {
            CheckSeekArguments(partition, offsetAndMetadata);
            string topic = partition.Topic();
            int partitionIndex = partition.Partition();
            if (RoutesToTheHandle)
            {
                Route(h => h.SeekWithMetadata(topic, partitionIndex, offsetAndMetadata));
                return;
            }

            CallSync(
                arguments =>
                {
                    IntPtr error = IntPtr.Zero;
                    NativeMethods.ConsumerSeekWithOffsetAndMetadata(
                        _handle,
                        arguments.TopicPartition(topic, partitionIndex),
                        // Left -1 when the caller set none.
                        arguments.OffsetAndMetadata(offsetAndMetadata.Offset(), offsetAndMetadata.LeaderEpoch() ?? -1, offsetAndMetadata.Metadata()),
                        ref error
                    );
                    ThrowIfWaitingCallFailed(ref error);
                },
                UseKind.Owned
            );
        }

        /// <summary>
        /// Returns null when the native side reports no valid lag, and the lag value otherwise. For
        /// example, valid 0 gives null, while valid 1 with lag 5 gives 5.
        /// </summary>
        internal long? CurrentLag(TopicPartition partition)
        {
            // When this check reports true, the lag is 0 and no native call or routing happens at
            // all.
            if (CheckInAUse(() => LagOfAnUnknownPartition(partition), UseKind.UnownedOnMock))
            {
                return 0;
            }

            string topic = partition.Topic();
            int partitionIndex = partition.Partition();
            if (RoutesToTheHandle)
            {
                return Route(h => h.CurrentLag(topic, partitionIndex));
            }

            return QuerySync(
                arguments =>
                {
                    IntPtr error = IntPtr.Zero;
                    sbyte valid = NativeMethods.ConsumerCurrentLag(_handle, arguments.TopicPartition(topic, partitionIndex), out long lag, ref error);
                    ThrowIfWaitingCallFailed(ref error);
                    return valid == 0 ? default(long?) : lag;
                },
                UseKind.UnownedOnMock
            );
        }

        /// <summary>
        /// Starts an asynchronous commit of the current positions, without a callback to notify.
        /// </summary>
        internal void CommitAsync()
        {
            if (RoutesToTheHandle)
            {
                Route(h => h.CommitAsync());
                return;
            }

            CallSync(
                _ =>
                {
                    IntPtr error = IntPtr.Zero;
                    NativeMethods.ConsumerCommitAsync(_handle, ref error);
                    ThrowIfWaitingCallFailed(ref error);
                },
                UseKind.Owned
            );
        }

        /// <summary>
        /// The null check runs inside CheckInAUse with UseKind.Owned before the routing decision,
        /// so a missing callback is refused on either path.
        /// </summary>
        internal void CommitAsync(IOffsetCommitCallback callback)
        {
            CheckInAUse(
                () =>
                {
                    RequireCallback(callback);
                },
                UseKind.Owned
            );
            if (RoutesToTheHandle)
            {
                Route(h => h.CommitAsync(callback));
                return;
            }

            // Passes false for emptyOffsets because this overload commits positions, not an
            // explicit offsets map.
            CallSync(
                _ => CommitWithRegistration(
                    callback,
                    false,
                    registration =>
                    {
                        IntPtr error = IntPtr.Zero;
                        NativeMethods.ConsumerCommitAsyncWithCallback(_handle, registration, ref error);
                        return error;
                    }
                ),
                UseKind.Owned
            );
        }

        /// <summary>
        /// The offsets are captured once, before routing, so both paths commit the same snapshot.
        /// </summary>
        internal void CommitAsync(IReadOnlyDictionary<TopicPartition, Confluent.Kafka.Consumer.OffsetAndMetadata> offsets, IOffsetCommitCallback callback)
        {
            OffsetsSnapshot snapshot = SnapshotCommitOffsetsWhenOpen(offsets);
            if (RoutesToTheHandle)
            {
                Route(h => h.CommitAsync(snapshot, callback));
                return;
            }

            CallSync(
                arguments =>
                {
                    // The map is marshalled before the registration is created. An empty snapshot,
                    // for example zero entries, passes true as emptyOffsets.
                    IntPtr map = arguments.OffsetMap(snapshot);
                    CommitWithRegistration(
                        callback,
                        snapshot.Count == 0,
                        registration =>
                        {
                            IntPtr error = IntPtr.Zero;
                            NativeMethods.ConsumerCommitAsyncWithOffsetsCallback(_handle, map, registration, ref error);
                            return error;
                        }
                    );
                },
                UseKind.Owned
            );
        }

        /// <summary>
        /// Both public overloads root the callback into a tracked registration and then share the
        /// private overload below.
        /// </summary>
        internal void CommitWithRegistration(IOffsetCommitCallback callback, bool emptyOffsets, Func<IntPtr, IntPtr> commit) =>
            CommitWithRegistration(RootCommitCallback(callback, emptyOffsets), commit);

        internal void CommitWithRegistration(IAsyncOffsetCommitCallback callback, bool emptyOffsets, Func<IntPtr, IntPtr> commit) =>
            CommitWithRegistration(RootCommitCallback(callback, emptyOffsets), commit);

        // Holds the registration's handle through the native call and parks the registration
        // when the call reports an error, before the throw.
        private void CommitWithRegistration(CommitCallbackRegistration registration, Func<IntPtr, IntPtr> commit)
        {
            IntPtr error;
            try
            {
                // The handle is destroyed in the finally block whether or not commit throws, so it
                // never outlives the native call.
                IntPtr handle = registration.NewHandle();
                try
                {
                    error = commit(handle);
                }
                finally
                {
                    CommitCallbackRegistration.DestroyHandle(handle);
                }
            }
            catch
            {
                // If creating the handle or the commit itself throws, the registration is released
                // and the exception rethrown. Nothing is parked in that case.
                registration.Release();
                throw;
            }

            // Parking happens before ThrowIfWaitingCallFailed raises the error, so the
            // registration is already kept when the exception leaves.
            if (error != IntPtr.Zero)
            {
                ParkCommitCallback(registration);
            }

            ThrowIfWaitingCallFailed(ref error);
        }

        internal ConsumerCallbackReporter.HandleCommitScope EnterHandleCommit() => _reporter.EnterHandleCommit();

        /// <summary>
        /// Each new root registration also becomes the one stored in _commitCallbackRegistration.
        /// </summary>
        private CommitCallbackRegistration RootCommitCallback(IOffsetCommitCallback callback, bool emptyOffsets) =>
            Track(CommitCallbackRegistration.Root(callback, NullOffsetsFor(emptyOffsets), _reporter));

        private CommitCallbackRegistration RootCommitCallback(IAsyncOffsetCommitCallback callback, bool emptyOffsets) =>
            Track(CommitCallbackRegistration.Root(callback, NullOffsetsFor(emptyOffsets), _reporter));

        /// <summary>
        /// True only for an empty offset set on a real consumer. On a mock, an empty set still
        /// gives false.
        /// </summary>
        private bool NullOffsetsFor(bool emptyOffsets) => emptyOffsets && !IsMock;

        private CommitCallbackRegistration Track(CommitCallbackRegistration registration)
        {
            // Volatile.Write makes the newest registration visible to threads that read the field
            // without a lock.
            Volatile.Write(ref _commitCallbackRegistration, registration);
            return registration;
        }

        // Keeps the registration until the parked list is released; once it has been, the
        // registration is released right away.
        private void ParkCommitCallback(CommitCallbackRegistration registration)
        {
            // The released flag is checked and the add is made under the same lock as the list, so
            // no registration can join the list after it has been released.
            lock (_parkedCommitCallbacks)
            {
                if (!_parkedCommitCallbacksReleased)
                {
                    _parkedCommitCallbacks.Add(registration);
                    return;
                }
            }

            // Released outside the lock, and reached only when the parked list is already
            // released.
            registration.Release();
        }

        /// <summary>
        /// Polls natively, deserializes through whichever deserializer forms are supplied, and
        /// frees the native batch. When deserialization fails, it seeks back so the failing record
        /// is fetched again.
        /// </summary>
        internal ConsumerRecords<TKey, TValue> PollTyped<TKey, TValue>(
            TimeSpan timeout,
            IDeserializer<TKey> keyDeserializer,
            IDeserializerWithHeaders<TKey> keyWithHeaders,
            IDeserializerWithReadOnlyMemory<TKey> keyWithMemory,
            IDeserializer<TValue> valueDeserializer,
            IDeserializerWithHeaders<TValue> valueWithHeaders,
            IDeserializerWithReadOnlyMemory<TValue> valueWithMemory)
        {
            // The timeout is converted before RefuseInsideACallback runs.
            long timeoutMs = TimerTimeoutMs(timeout);
            RefuseInsideACallback();
            IntPtr records = QuerySync(
                _ =>
                {
                    IntPtr error = IntPtr.Zero;
                    IntPtr records = NativeMethods.ConsumerPoll(_handle, timeoutMs, ref error);
                    ThrowIfWaitingCallFailed(ref error);
                    // Reached only after a successful poll, before the pointer leaves the use
                    // scope.
                    HoldRecords();
                    return records;
                },
                UseKind.Owned
            );
            ConsumerRecords<TKey, TValue> result;
            RecordDeserializationException deserializationFailure;
            IReadOnlyList<KeyValuePair<TopicPartition, long>> resumeOffsets;
            // Stays null unless CopyOut hands back an owning handle, and that choice decides how
            // the batch is freed.
            SafeConsumerRecordsHandle ownership = null;
            try
            {
                result = ConsumerRecordsMarshal.CopyOut(
                    records,
                    keyDeserializer,
                    keyWithHeaders,
                    keyWithMemory,
                    valueDeserializer,
                    valueWithHeaders,
                    valueWithMemory,
                    ref ownership,
                    out deserializationFailure,
                    out resumeOffsets
                );
            }
            finally
            {
                // Without an owning handle the records are destroyed here; otherwise the
                // handle releases them.
                if (ownership == null)
                {
                    DestroyRecords(records);
                }
                else
                {
                    ReleaseRecords(ownership);
                }
            }

            if (deserializationFailure == null)
            {
                return result;
            }

            // Seeks back so that the next poll fetches the failing record again.
            SeekBack(resumeOffsets);
            // Records copied out before the failure are returned, and the failure is dropped until
            // the next poll meets it again. If nothing was copied out, the failure is thrown
            // instead.
            if (result.Count() == 0)
            {
                throw deserializationFailure;
            }

            return result;
        }

        /// <summary>
        /// Mock path: records are resolved into slots inside the use scope and destroyed in the
        /// finally block, whatever CopyOut does.
        /// </summary>
        internal ConsumerRecords<TKey, TValue> PollResolved<TKey, TValue>(TimeSpan timeout, MockRecordSlots<TKey, TValue> slots)
        {
            long timeoutMs = TimerTimeoutMs(timeout);
            RefuseInsideACallback();
            return QuerySync(
                _ =>
                {
                    IntPtr error = IntPtr.Zero;
                    IntPtr records = NativeMethods.ConsumerPoll(_handle, timeoutMs, ref error);
                    ThrowIfWaitingCallFailed(ref error);
                    HoldRecords();
                    try
                    {
                        return ConsumerRecordsMarshal.CopyOut(records, slots);
                    }
                    finally
                    {
                        DestroyRecords(records);
                    }
                },
                UseKind.Owned
            );
        }

        /// <summary>
        ///     Seeks every partition back to the given offset after a poll whose
        ///     deserialization failed; failures are traced rather than thrown.
        /// </summary>
        private void SeekBack(IReadOnlyList<KeyValuePair<TopicPartition, long>> positions)
        {
            // An empty list returns without entering a use.
            if (positions.Count == 0)
            {
                return;
            }

            int owner;
            try
            {
                // If the use cannot be entered, each position is traced with the same exception
                // and nothing is thrown.
                owner = EnterUse(UseKind.Owned, 0);
            }
            catch (Exception exception)
            {
                TraceSeekBackFailures(positions, exception);
                return;
            }

            try
            {
                // One arguments scope serves every seek in the loop.
                using (NativeCallArguments arguments = new NativeCallArguments())
                {
                    foreach (KeyValuePair<TopicPartition, long> position in positions)
                    {
                        // Each seek has its own try, so one failed partition does not stop the
                        // others from being seeked back.
                        try
                        {
                            IntPtr error = IntPtr.Zero;
                            NativeMethods.ConsumerSeekWithOffset(_handle, arguments.TopicPartition(position.Key.Topic(), position.Key.Partition()), position.Value, ref error);
                            ThrowIfWaitingCallFailed(ref error);
                        }
                        catch (Exception exception)
                        {
                            TraceSeekBackFailure(position.Key, position.Value, exception);
                        }
                    }
                }
            }
            finally
            {
                // Exiting in the finally block keeps the use balanced even if tracing throws.
                ExitUse(owner);
            }
        }

        private static void TraceSeekBackFailures(IReadOnlyList<KeyValuePair<TopicPartition, long>> positions, Exception exception)
        {
            foreach (KeyValuePair<TopicPartition, long> position in positions)
            {
                TraceSeekBackFailure(position.Key, position.Value, exception);
            }
        }

        private static void TraceSeekBackFailure(TopicPartition partition, long offset, Exception exception)
        {
            // Format arguments: partition, offset, then exception.
            Trace.TraceError("Could not seek {0} back to offset {1}: {2}", partition, offset, exception);
        }

        internal void Subscribe(IReadOnlyCollection<string> topics)
        {
            // The topics are captured under CheckAfterAcquire before the callback check runs.
            string[] topicArray = CheckAfterAcquire(() => SnapshotTopics(topics));
            RefuseInsideACallback();
            CallSync(
                arguments =>
                {
                    IntPtr error = IntPtr.Zero;
                    NativeMethods.ConsumerSubscribeWithTopics(_handle, arguments.StringList(topicArray), ref error);
                    ThrowIfWaitingCallFailed(ref error);
                    // Without a listener this settles to no listener. An empty list on a real
                    // consumer marks notRegistered, which leaves the current listener untouched;
                    // otherwise the previous listener and all retained ones are released.
                    SettleListener(null, true, Unsubscribes(topicArray));
                },
                UseKind.Owned
            );
        }

        internal void Subscribe(IReadOnlyCollection<string> topics, Consumer.IConsumerRebalanceListener listener)
        {
            // The listener is checked before the topics are captured, so a bad listener is
            // reported first.
            RequireListener(listener);
            string[] topicArray = CheckAfterAcquire(() => SnapshotTopics(topics));
            SubscribeWithListener(
                arguments => arguments.StringList(topicArray),
                NativeMethods.ConsumerSubscribeWithTopicsListener,
                listener,
                Unsubscribes(topicArray)
            );
        }

        internal void Subscribe(SubscriptionPattern pattern)
        {
            string patternText = SnapshotPattern(pattern);
            RefuseInsideACallback();
            CallSync(
                arguments =>
                {
                    IntPtr error = IntPtr.Zero;
                    NativeMethods.ConsumerSubscribeWithPattern(_handle, arguments.SubscriptionPattern(patternText), ref error);
                    ThrowIfWaitingCallFailed(ref error);
                    // A pattern subscription without a listener always releases the current and
                    // retained listeners.
                    SettleListener(null, true, false);
                },
                UseKind.Owned
            );
        }

        internal void Subscribe(SubscriptionPattern pattern, Consumer.IConsumerRebalanceListener listener)
        {
            RequireListener(listener);
            string patternText = SnapshotPattern(pattern);
            SubscribeWithListener(arguments => arguments.SubscriptionPattern(patternText), NativeMethods.ConsumerSubscribeWithPatternListener, listener, false);
        }

        /// <summary>
        ///     The listener-bearing subscribe call, common to the topic-set and pattern
        ///     overloads. The listener registration is settled once the native call has run,
        ///     and released if the call was never made.
        /// </summary>
        private void SubscribeWithListener(
            Func<NativeCallArguments, IntPtr> subscription,
            NativeSubscribeWithListener subscribe,
            Consumer.IConsumerRebalanceListener listener,
            bool unsubscribes)
        {
            // This refusal comes before CallSync, so no registration is created inside a callback.
            RefuseInsideACallback();
            CallSync(
                arguments =>
                {
                    // The subscription is marshalled before the registration exists, so a
                    // marshalling failure leaves nothing to release.
                    IntPtr nativeSubscription = subscription(arguments);
                    ListenerRegistration registration = ListenerRegistration.Root(listener, _reporter);
                    bool nativeCalled = false;
                    bool accepted = false;
                    // Starts true for an unsubscribing empty topic list, so even an accepted call
                    // keeps the current listener and releases the new one.
                    bool notRegistered = unsubscribes;
                    try
                    {
                        IntPtr listenerHandle = registration.NewHandle();
                        try
                        {
                            IntPtr error = IntPtr.Zero;
                            subscribe(_handle, nativeSubscription, listenerHandle, ref error);
                            nativeCalled = true;
                            accepted = error == IntPtr.Zero;
                            // A call refused before registering leaves the current listener in place.
                            notRegistered |= KafkaException.RefusedBeforeRegistering(error);
                            ThrowIfWaitingCallFailed(ref error);
                        }
                        finally
                        {
                            ListenerRegistration.DestroyHandle(listenerHandle);
                        }
                    }
                    finally
                    {
                        // Only a call that actually reached the native side can change the current
                        // listener. Otherwise the new registration is simply released.
                        if (nativeCalled)
                        {
                            SettleListener(registration, accepted, notRegistered);
                        }
                        else
                        {
                            registration.Release();
                        }
                    }
                },
                UseKind.Owned
            );
        }

        /// <summary>
        /// Takes the slots still in the core before the native call, so DiscardIfTheCoreDid can
        /// drop them across all partitions, passing null, when the core discarded them.
        /// </summary>
        internal void Rebalance<TKey, TValue>(IReadOnlyCollection<TopicPartition> newAssignment, MockRecordSlots<TKey, TValue> slots)
        {
            (string, int)[] snapshot = SnapshotPartitions(newAssignment, false, nameof(newAssignment), NullElement.Refused, NulTopic.Refused);
            CallMock(
                (mock, arguments) =>
                {
                    IntPtr marshalled = arguments.TopicPartitionList(snapshot);
                    MockRecordSlots<TKey, TValue>.InCore[] inCore = slots.SnapshotInCore();
                    IntPtr error = IntPtr.Zero;
                    NativeMethods.MockConsumerRebalance(mock, marshalled, ref error);
                    DiscardIfTheCoreDid(error, slots, inCore, null);
                    KafkaException.ThrowIfFfiFailed(ref error);
                },
                UseKind.Owned
            );
        }

        /// <summary>
        /// A null snapshot means some partition is not lost-able, and the thrown exception names
        /// the unassigned ones. Only slots of the lost partitions are discarded.
        /// </summary>
        internal void LosePartitions<TKey, TValue>(IReadOnlyCollection<TopicPartition> partitionsLost, MockRecordSlots<TKey, TValue> slots)
        {
            (string, int)[] snapshot = TrySnapshotPartitions(partitionsLost, nameof(partitionsLost), NulTopic.Refused) ?? throw NotAssignedToLose(partitionsLost);
            CallMock(
                (mock, arguments) =>
                {
                    IntPtr marshalled = arguments.TopicPartitionList(snapshot);
                    MockRecordSlots<TKey, TValue>.InCore[] inCore = slots.SnapshotInCore();
                    IntPtr error = IntPtr.Zero;
                    NativeMethods.MockConsumerLosePartitions(mock, marshalled, ref error);
                    DiscardIfTheCoreDid(error, slots, inCore, new HashSet<(string, int)>(snapshot));
                    KafkaException.ThrowIfFfiFailed(ref error);
                },
                UseKind.Owned
            );
        }

        /// <summary>
        /// Does nothing when no slots were in the core, or when the error shows the core kept them.
        /// </summary>
        internal static void DiscardIfTheCoreDid<TKey, TValue>(
            IntPtr error,
            MockRecordSlots<TKey, TValue> slots,
            MockRecordSlots<TKey, TValue>.InCore[] inCore,
            ICollection<(string, int)> partitions)
        {
            if (inCore.Length == 0 || !CoreDiscarded(error))
            {
                return;
            }

            slots.Discard(inCore, partitions);
        }

        /// <summary>
        /// No error counts as discarded. An error that carries a managed exception, or that has
        /// IllegalArgumentException's code, also counts as discarded. Any other error, or a failure
        /// while reading it, counts as kept.
        /// </summary>
        private static bool CoreDiscarded(IntPtr error)
        {
            if (error == IntPtr.Zero)
            {
                return true;
            }

            try
            {
                return ManagedExceptionCarrier.Carried(error) != null ||
                    NativeMethods.Code(error) == ErrorClasses.Ids[typeof(IllegalArgumentException)];
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Lists each lost partition that is null or not in Assignment(), once each. For example,
        /// lost [A0, B1, B1] with only A0 assigned gives [B1].
        /// </summary>
        private IllegalStateException NotAssignedToLose(IReadOnlyCollection<TopicPartition> partitionsLost)
        {
            HashSet<TopicPartition> assigned = new HashSet<TopicPartition>(Assignment());
            List<TopicPartition> missing = new List<TopicPartition>();
            foreach (TopicPartition partition in partitionsLost)
            {
                if ((partition == null || !assigned.Contains(partition)) && !missing.Contains(partition))
                {
                    missing.Add(partition);
                }
            }

            return new IllegalStateException("Cannot lose partitions that are not currently assigned: " + JavaText.ValueOf(missing));
        }

        /// <summary>
        /// Cases: notRegistered releases the new registration and keeps the current one. Subscribed
        /// swaps in the new registration (null included) and releases the old one and every
        /// retained one. A refused call with a registration swaps it in and moves the old one into
        /// the retained list.
        /// </summary>
        private void SettleListener(ListenerRegistration registration, bool subscribed, bool notRegistered)
        {
            if (notRegistered)
            {
                registration?.Release();
                return;
            }

            // A failed call without a new listener leaves everything as it is.
            if (!subscribed && registration == null)
            {
                return;
            }

            lock (_retainedListenerRegistrations)
            {
                // After the registrations are released, a new one is released at once instead of
                // being installed.
                if (_listenerRegistrationsReleased)
                {
                    registration?.Release();
                    return;
                }

                ListenerRegistration retired = Interlocked.Exchange(ref _listenerRegistration, registration);
                if (!subscribed)
                {
                    if (retired != null)
                    {
                        _retainedListenerRegistrations.Add(retired);
                    }

                    return;
                }

                retired?.Release();
                foreach (ListenerRegistration retainedRegistration in _retainedListenerRegistrations)
                {
                    retainedRegistration.Release();
                }

                _retainedListenerRegistrations.Clear();
            }
        }

        /// <summary>
        /// True only for an empty topic array on a real consumer.
        /// </summary>
        private bool Unsubscribes(string[] topics)
        {
            return topics.Length == 0 && !IsMock;
        }

        /// <summary>
        /// Refuses null, then refuses a listener that declares a void
        /// OnPartitionsLost(IReadOnlyCollection&lt;TopicPartition&gt;) without implementing
        /// IConsumerRebalanceListenerWithPartitionsLost.
        /// </summary>
        private static void RequireListener(Confluent.Kafka.Consumer.IConsumerRebalanceListener listener)
        {
            RequireNotNull(listener);
            if (!(listener is IConsumerRebalanceListenerWithPartitionsLost) &&
                DeclaresOnPartitionsLost(listener, typeof(void)))
            {
                throw DefaultMethodGuard.NeverCalled(listener, OnPartitionsLostMethod,
                    "IConsumerRebalanceListenerWithPartitionsLost", "consumer");
            }
        }

        /// <summary>
        /// Same as the synchronous check, but the declared OnPartitionsLost must return Task and
        /// the interface checked is the async one.
        /// </summary>
        private static void RequireListener(Consumer.IAsyncConsumerRebalanceListener listener)
        {
            RequireNotNull(listener);
            if (!(listener is IAsyncConsumerRebalanceListenerWithPartitionsLost) &&
                DeclaresOnPartitionsLost(listener, typeof(Task)))
            {
                throw DefaultMethodGuard.NeverCalled(listener, OnPartitionsLostMethod,
                    "IAsyncConsumerRebalanceListenerWithPartitionsLost", "consumer");
            }
        }

        private static void RequireNotNull(object listener)
        {
            if (listener == null)
            {
                throw new IllegalArgumentException(NullListenerMessage);
            }
        }

        private static bool DeclaresOnPartitionsLost(object listener, Type returnType) =>
            DefaultMethodGuard.DeclaresReturning(listener, returnType, nameof(IConsumerRebalanceListenerWithPartitionsLost.OnPartitionsLost),
                typeof(IReadOnlyCollection<TopicPartition>));

        /// <summary>
        /// The null collection check comes first, then a pass that copies the topics while refusing
        /// null elements, then a NUL pass over the copy. The exception type depends on IsMock and
        /// GroupIdMissing.
        /// </summary>
        private string[] SnapshotTopics(IReadOnlyCollection<string> topics)
        {
            if (topics == null)
            {
                throw IsMock ? new ArgumentNullException(nameof(topics)) :
                    GroupIdMissing ? GroupIdNotDefined() : new IllegalArgumentException(NullSubscribeTopicsMessage);
            }

            string[] array = new string[topics.Count];
            int index = 0;
            foreach (string topic in topics)
            {
                if (topic == null)
                {
                    throw IsMock ? new ArgumentNullException(nameof(topics), "topics must not contain null") :
                        GroupIdMissing ? GroupIdNotDefined() : new IllegalArgumentException(NullSubscribeTopicMessage);
                }

                array[index++] = topic;
            }

            foreach (string topic in array)
            {
                if (NativeStrings.ContainsNul(topic))
                {
                    // For a NUL topic, a missing group id wins. A mock, or an array without a
                    // blank topic, gets an ArgumentException. A real consumer whose array has a
                    // blank topic gets the null-topic IllegalArgumentException.
                    throw GroupIdMissing ? GroupIdNotDefined() :
                        IsMock || !HasBlankTopic(array) ? new ArgumentException("A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(topics)) : new IllegalArgumentException(NullSubscribeTopicMessage);
                }
            }

            return array;
        }

        private string SnapshotPattern(SubscriptionPattern pattern)
        {
            // For a real consumer, every check runs inside CheckAfterAcquire. For a mock, the
            // checks run first and CheckAfterAcquire only returns the text.
            if (!IsMock)
            {
                return CheckAfterAcquire(() =>
                {
                    if (pattern == null)
                    {
                        throw GroupIdMissing ? GroupIdNotDefined() : new IllegalArgumentException(NullSubscribePatternMessage);
                    }

                    string text = pattern.Pattern() ?? throw (GroupIdMissing ? GroupIdNotDefined() : new ArgumentNullException(nameof(pattern), NullPatternTextMessage));
                    if (GroupIdMissing && text.IndexOf('\0') >= 0)
                    {
                        // The missing group outranks the NUL refusal.
                        throw GroupIdNotDefined();
                    }

                    NativeStrings.Validate(text, "A subscription pattern must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(pattern));
                    return text;
                });
            }

            if (pattern == null)
            {
                throw new IllegalArgumentException(NullMockPatternMessage);
            }

            string patternText = pattern.Pattern() ?? throw new ArgumentNullException(nameof(pattern), NullPatternTextMessage);
            NativeStrings.Validate(patternText, "A subscription pattern must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(pattern));
            // Only the mock refuses an empty pattern text.
            if (patternText.Length == 0)
            {
                throw new IllegalArgumentException(EmptyMockPatternMessage);
            }

            return CheckAfterAcquire(() => patternText);
        }

        /// <summary>
        /// Refuses to run inside a callback, then unsubscribes natively. Listener registrations are
        /// not touched here.
        /// </summary>
        internal void Unsubscribe()
        {
            RefuseInsideACallback();
            CallSync(
                _ =>
                {
                    IntPtr error = IntPtr.Zero;
                    NativeMethods.ConsumerUnsubscribe(_handle, ref error);
                    ThrowIfWaitingCallFailed(ref error);
                },
                UseKind.Owned
            );
        }
    }
}
