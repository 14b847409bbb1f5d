using System.Runtime.InteropServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal;

internal sealed partial class NativeConsumer : IDisposable, IAsyncDisposable
{
    private ValueTask ReleaseTheGateThenDisposeTheDeserializersAsync(bool destroyedBefore)
    {
        // True only for the call whose close moved _destroyed from false to true. A caller that
        // waited behind a finished close read destroyedBefore as true, so it never disposes the
        // deserializers a second time.
        var closed = !destroyedBefore && _destroyed;
        _closeGate!.Release();

        // Short-circuit order matters. HandTheDeserializersToThePolls runs, and sets the handover
        // flag, only for the closing call. When records are still held, it hands disposal to the
        // last hold's release and nothing is disposed here.
        if (!closed || HandTheDeserializersToThePolls() || _serdes is null)
        {
            return default;
        }

        return _serdes.DisposeOnceAsync();
    }

    /// <summary>
    ///     Whether a poll runs in a block of its own: holds its own reference on
    ///     any state, so a close only detaches this consumer's one (more polls
    ///     may still be blocking, unawaited) - but every block reads a
    ///     notification or a key-only list the deserializers parse, so a close
    ///     defers disposing them to the last poll.
    /// </summary>
    private bool HandTheDeserializersToThePolls()
    {
        lock (_recordBytes)
        {
            // Set under the same lock that decrements _recordsHeld. A release racing this close
            // either sees the flag when the count reaches zero, or the count was already zero and
            // this call disposes instead.
            _deserializersHandedOver = _recordsHeld != 0;
            return _deserializersHandedOver;
        }
    }

    /// <summary>
    ///     Every native record handle carries its own hold on the deserializers -
    ///     according to how native's lifetimes turned out, and held until those
    ///     resources are freed (so after a TIMED-OUT close as well). A handle's
    ///     async dispose releases it with no completion of its own; a batch's
    ///     release happens inside the poll's.
    /// </summary>
    private void HoldRecords()
    {
        lock (_recordBytes)
        {
            // Each increment must be paired with exactly one EndRecordsHold or EndRecordsHoldOnly.
            // Otherwise the count never reaches zero, and neither the record bytes nor the
            // handed-over deserializers are ever freed.
            _recordsHeld++;
        }
    }

    /// <summary>
    ///     Releases a background callback's records when the callback ran
    ///     to completion? A callback parked promise would destroy the
    ///     handle's records out from under the promise, so those alone
    ///     destroy them synchronously; the rest go through ReleaseRecords.
    /// </summary>
    private void DestroyRecords(IntPtr records)
    {
        try
        {
            Interop.ConsumerRecordsMarshal.Destroy(records);
        }
        finally
        {
            // In finally, so a Destroy that throws still gives up its hold.
            EndRecordsHold();
        }
    }

    /// <summary>
    ///     Releases poll success's batch: a disposed result lets go across
    ///     the boundary while the desc-carrying borrow lending it backs is
    ///     destroyed with it - safe because this runs on the poll thread
    ///     after handoff, the borrow's PROMISE - which running it without
    ///     one came to break, leaving nothing to fulfil - and the desc only ever
    ///     on the caller's own thread, never crossing over to be serialized
    ///     under this one. On a mock the borrow rides a retain too: the next
    ///     poll's own release resets every retain on the handle.
    /// </summary>
    private void ReleaseRecords(Interop.SafeConsumerRecordsHandle batch)
    {
        try
        {
            ReleaseBatch(batch);
        }
        finally
        {
            EndRecordsHold();
        }
    }

    /// <summary>
    /// A null batch means a raw records pointer that is destroyed directly. Either way, the hold
    /// ends in finally. If this was the last hold after a close handed the deserializers over, they
    /// are disposed asynchronously.
    /// </summary>
    private async ValueTask ReleaseRecordsAsync(
        IntPtr records,
        Interop.SafeConsumerRecordsHandle? batch)
    {
        try
        {
            if (batch is null)
            {
                // A background callback's records: destroyable only when its
                // thread is known to have run to completion - destroying
                // after an unfinished one parked destroying the handle's
                // records under its own promise and deadlocked the client.
                Interop.ConsumerRecordsMarshal.Destroy(records);

                return;
            }

            ReleaseBatch(batch);
        }
        finally
        {
            // EndRecordsHoldOnly rather than EndRecordsHold, so the disposal is awaited here
            // instead of running synchronously.
            if (EndRecordsHoldOnly() && _serdes is not null)
            {
                await _serdes.DisposeOnceAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    ///     Lets go of a batch. Off a mock it is just letting go - the records
    ///     are native's. On a MOCK they are too, but alias the consumer's own
    ///     queued messages, which the state retains: while CALLBACK secondaries
    ///     kept the batch's release promise (a kept finish keeps one of its
    ///     OWN, so a disposable callback's names outlive the release as well),
    ///     the doc's case, whatever else still references the names rides the
    ///     mock's consumer retain instead; else the bytes are the consumer's own
    ///     and a later fetch rebuilds what it refcounts. Not a card's case: the
    ///     queue entry will be reset by a release that waits for every retain,
    ///     and an extra retain there would hang the poll - resetting those
    ///     messages frees the queue, so there is nothing for them to alias in
    ///     the first place.
    /// </summary>
    private void ReleaseBatch(Interop.SafeConsumerRecordsHandle batch)
    {
        // Only a batch that was neither handed out nor lent on a mock is disposed outright. It
        // skips the retain count, so its release never waits on ReleaseRetainedRecords.
        if (!batch.HandedOut && !(IsMock && batch.Lent))
        {
            // The records nobody took are the poller's to drop.
            batch.Dispose();

            return;
        }

        Action? finished = null;

        if (IsMock)
        {
            lock (_recordBytes)
            {
                // Every mock release adds one retain, and the finished callback takes it away
                // again. The record bytes are freed only when this count and _recordsHeld are both
                // zero.
                _recordsRetained++;
            }

            // Cached in the field on first use, so later releases reuse one delegate instead of
            // converting the method group each time.
            finished = _releaseRetainedRecords
                ??= ReleaseRetainedRecords;
        }

        // Off a mock, finished is null here, so the retain or dispose carries no callback and
        // _recordsRetained is untouched.
        if (batch.HandedOut)
        {
            // The consumer's message here is a handed-out versioned ABI struct
            // (lfn's) real callbacks name into and an advertised callback reads in
            // full: the mock serves a just-polled fetch from the consumer's queue
            // without replacing those, and a close keeps the allocation instead.
            batch.Retain(finished);

            return;
        }

        batch.Dispose(finished);
    }

    /// <summary>
    ///     Lets go of one record hold. On a real client the records
    ///     carry their own hold; on a mock they ride the handle's
    ///     consumer retain instead, so a LENT batch is the hold's. The last one
    ///     out, after the poller or callback that took the deserializers has let
    ///     go, disposes them - on the polling thread, since a finish on a mock
    ///     runs there, which is the reference's laziness too.
    /// </summary>
    private void EndRecordsHold()
    {
        if (EndRecordsHoldOnly())
        {
            _serdes?.DisposeOnce();
        }
    }

    /// <summary>
    ///     EndRecordsHold's count and frees without the disposal - the async
    ///     callbacks need the dispose to complete willingly, since a synchronous
    ///     Dispose would block the thread its own deserializer runs on.
    /// </summary>
    private bool EndRecordsHoldOnly()
    {
        // Whether the caller must now dispose the deserializers. It is true for at most one caller
        // per handover.
        var deserializersDisposable = false;

        lock (_recordBytes)
        {
            _recordsHeld--;

            // Only the release that brings the count to zero frees the bytes or collects the
            // handover.
            if (_recordsHeld == 0)
            {
                // The records' bytes are native's allocation, not the consumer's -
                // a release of the kept retain's own (a FETCH's bytes on a mock),
                // or a callback that used the records otherwise - and the last
                // record out frees them.
                if (_recordBytesReleasable && _recordsRetained == 0)
                {
                    FreeRecordBytes();
                }

                // Read and cleared together under the lock, so two releases can never both report
                // that disposal is due.
                deserializersDisposable = _deserializersHandedOver;
                _deserializersHandedOver = false;
            }
        }

        return deserializersDisposable;
    }

    /// <summary>
    ///     A mock callback's retain let go. The bytes outlast it only while
    ///     another record hold is in flight: a fetch's bytes are not the
    ///     consumer's own queue entries (those alias the FETCH's instead), so
    ///     once every record and retain is out there is nothing left to alias.
    /// </summary>
    private void ReleaseRetainedRecords()
    {
        lock (_recordBytes)
        {
            _recordsRetained--;

            // Mirrors EndRecordsHoldOnly's condition. Whichever count reaches zero last frees the
            // bytes, and both checks run under _recordBytes.
            if (_recordBytesReleasable && _recordsHeld == 0 && _recordsRetained == 0)
            {
                FreeRecordBytes();
            }
        }
    }

    /// <summary>
    ///     Frees every tracked record allocation. Called under _recordBytes.
    /// </summary>
    private void FreeRecordBytes()
    {
        // Called with the _recordBytes lock held. The list is its own lock object.
        foreach (var bytes in _recordBytes)
        {
            Marshal.FreeHGlobal(bytes);
        }

        // Cleared after freeing, so a later free pass finds nothing and no pointer goes to
        // FreeHGlobal twice.
        _recordBytes.Clear();
    }

    /// <summary>
    ///     Makes the next poll return NULL with the error, once - to drive
    ///     a consumer's listener-failure path deterministically.
    /// </summary>
    internal void SetPollException(KafkaException? exception)
    {
        CallMock((mock, _) =>
        {
            var error = IntPtr.Zero;
            NativeMethods.MockConsumerSetPollError(
                mock, exception is null ? IntPtr.Zero : ManagedExceptionCarrier.ToError(exception), ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
        });
    }

    /// <summary>
    ///     Makes the next commit or offsets request fail with the error, once.
    /// </summary>
    internal void SetOffsetsException(KafkaException? exception)
    {
        CallMock((mock, _) =>
        {
            var error = IntPtr.Zero;
            NativeMethods.MockConsumerSetOffsetsError(
                mock, exception is null ? IntPtr.Zero : ManagedExceptionCarrier.ToError(exception), ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
        });
    }

    /// <summary>
    ///     Updates the beginning offsets the next OffsetAndTimestamp query
    ///     reports without asking the broker.
    /// </summary>
    internal void UpdateBeginningOffsets(
        IReadOnlyDictionary<TopicPartition, long> newOffsets)
        => UpdateOffsets(newOffsets, MockOffsets.Beginning);

    /// <summary>
    ///     As UpdateBeginningOffsets, for the end offsets.
    /// </summary>
    internal void UpdateEndOffsets(
        IReadOnlyDictionary<TopicPartition, long> newOffsets)
        => UpdateOffsets(newOffsets, MockOffsets.End);

    /// <summary>
    ///     As UpdateBeginningOffsets, for the duration-search offsets.
    /// </summary>
    internal void UpdateDurationOffsets(
        IReadOnlyDictionary<TopicPartition, long> newOffsets)
        => UpdateOffsets(newOffsets, MockOffsets.Duration);

    /// <summary>
    /// Every refusal comes before CallMock, so a rejected map never reaches the mock. An empty map
    /// passes empty arrays with a count of 0.
    /// </summary>
    private void UpdateOffsets(
        IReadOnlyDictionary<TopicPartition, long> newOffsets, MockOffsets kind)
    {
        if (newOffsets is null)
        {
            throw new ArgumentNullException(nameof(newOffsets));
        }

        // The partitions cross as TLVs - the mock side reads one the same way -
        // and each topic is named before the marshalling, as VALIDATED strings:
        // the TLV copy would otherwise carry a NUL truncating a topic the Java
        // client keeps whole (a message takes the same care, and the mock's
        // updates are the tests standing in for exactly that side).
        var count = newOffsets.Count;

        var topics = new string[count];
        var partitions = new int[count];
        var offsets = new long[count];

        var index = 0;

        foreach (var entry in newOffsets)
        {
            if (entry.Key is null)
            {
                throw new ArgumentNullException(
                    nameof(newOffsets), "newOffsets must not contain null");
            }

            topics[index] = entry.Key.Topic()
                ?? throw new ArgumentNullException(
                    nameof(newOffsets), "newOffsets must not contain a TopicPartition with a null topic");
            partitions[index] = entry.Key.Partition();
            offsets[index] = entry.Value;
            index++;
        }

        // Runs after the loop, so a null key or null topic anywhere is reported ahead of a NUL
        // topic.
        foreach (var topic in topics)
        {
            Interop.NativeStrings.Validate(
                topic, "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(newOffsets));
        }

        CallMock((mock, arguments) =>
        {
            var list = arguments.LongMap(topics, partitions, offsets, count);
            var error = IntPtr.Zero;

            // Any kind other than Beginning or End updates the duration offsets.
            switch (kind)
            {
                case MockOffsets.Beginning:
                    NativeMethods.MockConsumerUpdateBeginningOffsets(mock, list, ref error);
                    break;
                case MockOffsets.End:
                    NativeMethods.MockConsumerUpdateEndOffsets(mock, list, ref error);
                    break;
                default:
                    NativeMethods.MockConsumerUpdateDurationOffsets(mock, list, ref error);
                    break;
            }

            KafkaException.ThrowIfFfiFailed(ref error);
        });
    }

    /// <summary>
    ///     Queues a NOP when the next poll would block.
    /// </summary>
    internal void ScheduleNopPollTask()
    {
        CallMock((mock, _) =>
        {
            var error = IntPtr.Zero;
            NativeMethods.MockConsumerScheduleNopPollTask(mock, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
        });
    }

    /// <summary>
    ///     Makes a mock consumer's poll fill at most the real client's
    ///     max.poll.records - truncating rather than refusing, like every
    ///     other bound this client's mock keeps.
    /// </summary>
    internal void SetMaxPollRecords(long maxPollRecords)
    {
        CallMock((mock, _) =>
        {
            var error = IntPtr.Zero;
            NativeMethods.MockConsumerSetMaxPollRecords(
                mock, maxPollRecords, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
        });
    }

    /// <summary>
    ///     The timeout the last poll waited for, in milliseconds - the
    ///     prefetch tests' way of observing the bound a wakeup validates.
    /// </summary>
    internal TimeSpan? LastPollTimeout()
    {
        // Stays -1 unless the native call returns a value. Any negative result maps to null.
        var timeoutMs = -1L;

        CallMock((mock, _) =>
        {
            var error = IntPtr.Zero;
            timeoutMs = NativeMethods.MockConsumerLastPollTimeout(mock, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
        }, UseKind.Unowned);

        // For example, 250 becomes 250 ms, while -1 becomes null.
        return timeoutMs >= 0 ? TimeSpan.FromMilliseconds(timeoutMs) : null;
    }

    /// <summary>
    ///     Whether a query on the closed mock consumer fails with "Consumer is
    ///     closed" - the real one's wording, which java's callers match on.
    /// </summary>
    internal bool MockClosed()
    {
        // One atomic flag both sides' close set under their own locks.
        if (Volatile.Read(in _closed) != Open)
        {
            return true;
        }

        var closed = false;

        // The IllegalStateException is swallowed only when _closed was set in the meantime.
        // Otherwise it propagates.
        try
        {
            CallMock((mock, _) =>
            {
                var error = IntPtr.Zero;
                closed = NativeMethods.MockConsumerClosed(mock, ref error) != 0;
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }
        catch (IllegalStateException) when (Volatile.Read(in _closed) != Open)
        {
            // The call refused on the closed handle already.
            return true;
        }

        return closed;
    }

    internal void Wakeup()
    {
        // When no use can be entered, the wakeup is dropped silently.
        if (!TryEnterUse(out var used, UseKind.Unowned))
        {
            return;
        }

        try
        {
            // Counted before the raise, so a wait's wake can tell a caller's
            // own wakeup from a close's.
            CountUserWakeup();

            var error = IntPtr.Zero;
            NativeMethods.ConsumerWakeup(_handle, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
        }
        finally
        {
            ExitUse(used);
        }
    }

    /// <summary>
    ///     A caller's own wake: counted, and - since a close's own may race
    ///     in - also marked, so a confirmation racing the close's own raise
    ///     cannot pocket it as the close's.
    /// </summary>
    internal void CountUserWakeup()
    {
        lock (_wakeups)
        {
            // Counted and the flag cleared under one lock. A close wake left pending is then never
            // consumed by the next interrupted wait.
            _userWakeups++;
            _ownWakeLeft = false;
        }
    }

    internal bool OwnWakeRaised(ref IntPtr error)
    {
        // Only an error carrying WakeupCode counts as an interruption. Any other error, or none,
        // leaves interrupted false.
        var interrupted = error != IntPtr.Zero
            && NativeMethods.Code(error) == WakeupCode;

        if (interrupted)
        {
            WakeAgainWhileADisposeWaits();
        }

        // An interruption that came at a confirmation the raise's own preceded
        // - the whole call-and-wait, assignment and all, already behind it in
        // invocation order, the same order a wait's return is read - is the
        // wake and nothing else.
        if (!OwnWakeOutcome(ConsumerCompletion.NoOwnWake, interrupted, false))
        {
            return false;
        }

        // The confirmation is what stays raised; the code was the interrupt's.
        FreeError(ref error);

        return true;
    }

    // A dispose may be bootstrapping still: its wake must not be consumed
    // before a wait's return is - the same hazard close's own raise has - so
    // while one waits, every wake-up raised again, and the last of them is
    // what the wait consumes - one only the wait's thread consumes (on
    // Free()), so the raise can be ordered after that thread's return, which
    // is what makes it the one its wait consumed.
    private void WakeAgainWhileADisposeWaits()
    {
        lock (_wakeups)
        {
            // The flag is read under _wakeups but the wakeup is raised outside it, so the native
            // call never runs while the lock is held.
            if (!_disposeWaking)
            {
                return;
            }
        }

        var error = IntPtr.Zero;
        NativeMethods.ConsumerWakeup(_handle, ref error);
        FreeError(ref error);
    }

    private void WakeForTheDispose(bool waking)
    {
        // Under _wakeups, in the one order with WakeAgainWhileADisposeWaits's
        // waking branch: the wake that waking sends is ordered before every
        // branch the flag is visible to, so that branch's ordered-after
        // wake-up is always additional to it, never its predecessor - its
        // call-and-then-wait-thread being single-threaded, nothing from the
        // other side is in flight between them.
        lock (_wakeups)
        {
            // Set before the wake and cleared with no wake, so a dispose's waiting window is
            // bracketed exactly by the flag.
            _disposeWaking = waking;
        }

        if (waking)
        {
            var error = IntPtr.Zero;
            NativeMethods.ConsumerWakeup(_handle, ref error);
            FreeError(ref error);
        }
    }

    /// <summary>
    ///     Close's own raise: the count of a caller's wakes read back before
    ///     it, for OwnWakeOutcome to classify a wait's wake by.
    /// </summary>
    private long OwnWake()
    {
        long mark;

        var error = IntPtr.Zero;

        // The count is read before the native raise. A caller's wakeup counted after this point
        // makes _userWakeups differ from the mark, so no close wake is recorded for it.
        mark = Interlocked.Read(in _userWakeups);
        NativeMethods.ConsumerWakeup(_handle, ref error);

        KafkaException.ThrowIfFfiFailed(ref error);

        return mark;
    }

    /// <summary>
    ///     Classifies a wait's wake - with a confirmation's own wording
    ///     captured under _wakeups - against close's own raise: mark -1
    ///     is a confirmation's, any other the waiting call's own wakeup. A
    ///     caller's wake since the mark - or one marked by a confirmation
    ///     that arrived before it - lets no close wake through; an
    ///     interruption that came at a close's own raise closes it,
    ///     except a confirmation closing its own ask's wait if the ask
    ///     ended in the meantime. Returns whether this was the close's
    ///     own wakeup; a caller's keeps looping either way.
    /// </summary>
    private bool OwnWakeOutcome(long mark, bool interrupted, bool cancelled)
    {
        lock (_wakeups)
        {
            // An interrupted wait always clears the flag, so one recorded close wake is consumed
            // at most once.
            if (interrupted)
            {
                var ownHere = _ownWakeLeft;

                _ownWakeLeft = false;

                return ownHere && !cancelled;
            }

            // For example, with a mark of 3 and _userWakeups still 3, the flag is raised. A
            // CountUserWakeup in between moves the count to 4 and clears the flag, so nothing is
            // raised.
            if (mark != ConsumerCompletion.NoOwnWake && mark == _userWakeups)
            {
                _ownWakeLeft = true;
            }

            return false;
        }
    }

    /// <summary>
    ///     The group member's metadata. Throws when the consumer has no group id:
    ///     java refuses the same way, since assign() disables auto-rebalance and
    ///     the generation and member id would be meaningless.
    /// </summary>
    internal ConsumerGroupMetadataImpl GroupMetadata()
    {
        // Entered before the group id check, so the finally always exits the use, including when
        // the check throws.
        var used = EnterUse(UseKind.UnownedOnMock);

        try
        {
            if (GroupIdMissing)
            {
                throw GroupIdNotDefined();
            }

            // A callback's workspace borrows the loop's handle: no staged frame
            // may read or replace the original's parked stateful message - and
            // java's caller is on that thread anyway, where this asks of what
            // the callback knows rather than blocking on what it is waiting out.
            if (RoutesToTheHandle)
            {
                return CallbackHandle().GroupMetadata();
            }

            var error = IntPtr.Zero;
            var metadata
                = NativeMethods.ConsumerGroupMetadata(_handle, ref error);

            KafkaException.ThrowIfFfiFailed(ref error);

            return Interop.ConsumerGroupMetadataMarshal.CopyOutAndKeep(metadata);
        }
        finally
        {
            ExitUse(used);
        }
    }

    internal IReadOnlyDictionary<MetricName, IMetric> Metrics()
    {
        var used = EnterUse(UseKind.OwnedOnMock);

        try
        {
            var error = IntPtr.Zero;
            var view
                = NativeMethods.ConsumerMetrics(_handle, ref error);

            KafkaException.ThrowIfFfiFailed(ref error);

            return Interop.MetricsViewMarshal.CopyOutAndDestroy(view);
        }
        finally
        {
            ExitUse(used);
        }
    }

    internal IReadOnlyCollection<TopicPartition> Assignment()
    {
        // A callback's workspace borrows the loop's handle: no staged frame
        // may read or replace the original's parked stateful message -
        // outside - java's caller is on that thread anyway, where this asks
        // of what the callback knows rather than blocking on what it is
        // waiting out. On the mock the counterpart returns the handle's
        // callback workspace.
        if (RoutesToTheHandle)
        {
            // Routed before any use is entered, so this path takes no use on this consumer.
            return Route(handle => handle.Assignment());
        }

        var used = EnterUse(UseKind.Owned);

        try
        {
            var error = IntPtr.Zero;
            var partitions
                = NativeMethods.ConsumerAssignment(_handle, ref error);

            KafkaException.ThrowIfFfiFailed(ref error);

            return Interop.TopicPartitionListMarshal.CopyOutAndDestroy(partitions);
        }
        finally
        {
            ExitUse(used);
        }
    }

    internal IReadOnlyCollection<string> Subscription()
    {
        var used = EnterUse(UseKind.Owned);

        try
        {
            var error = IntPtr.Zero;
            var topics
                = NativeMethods.ConsumerSubscription(_handle, ref error);

            KafkaException.ThrowIfFfiFailed(ref error);

            return Interop.StringListMarshal.CopyOutAndDestroy(topics);
        }
        finally
        {
            ExitUse(used);
        }
    }

    internal IReadOnlyCollection<TopicPartition> Paused()
    {
        // A callback's workspace borrows the loop's handle: no staged frame
        // may read or replace the original's parked stateful message -
        // outside - java's caller is on that thread anyway, where this asks
        // of what the callback knows rather than blocking on what it is
        // waiting out. On the mock the counterpart returns the handle's
        // callback workspace.
        if (RoutesToTheHandle)
        {
            return Route(handle => handle.Paused());
        }

        var used = EnterUse(UseKind.Owned);

        try
        {
            var error = IntPtr.Zero;
            var partitions = NativeMethods.ConsumerPaused(_handle, ref error);

            KafkaException.ThrowIfFfiFailed(ref error);

            return Interop.TopicPartitionListMarshal.CopyOutAndDestroy(partitions);
        }
        finally
        {
            ExitUse(used);
        }
    }

    internal void EnforceRebalance(string? reason)
    {
        // The Java client accepts any reason, at any time.
        // On the mock the reason rides the consumer ABI, where the Java client's
        // ConsumerRebalanceListener::rebalance reads it in the workspace.
        if (!TryEnterUse(out var used, UseKind.Unowned))
        {
            // A fresh batch's trigger races its close: on a disposable the
            // batch closes the consumer on the caller's thread, and the ask,
            // arriving while the close runs, finds it gone. A close
            // supersedes an unstarted rebalance, and java's is async as well:
            // it only flags one, raced with heartbeat teardown and never
            // guaranteed. A handle the close already RELEASED - this caller
            // is the old registration's own workspace closing its records,
            // finishing a trigger its poll already received - races exactly
            // the same way, so that is dropped too: its listener with it.
            return;
        }

        try
        {
            // On the real client the call can block on the main thread until
            // the os thread reaches the main queue (e.g. when polling).
            using var arguments = new Interop.NativeCallArguments();
            var error = IntPtr.Zero;

            // Only null takes the no-reason entry point. An empty string is passed as a reason.
            if (reason is null)
            {
                NativeMethods.ConsumerEnforceRebalance(_handle, ref error);
            }
            else
            {
                NativeMethods.ConsumerEnforceRebalanceWithReason(
                    _handle, arguments.Utf8(reason), ref error);
            }

            KafkaException.ThrowIfFfiFailed(ref error);
        }
        finally
        {
            ExitUse(used);
        }
    }

    public void Dispose()
    {
        // A second close never waits behind a first one's progress.
        if (_destroyed)
        {
            return;
        }

        // A callback being disposed - the consumer is not separately usable
        // there. It may be the class's own callback (a latest message closes
        // its consumer) or a record transform's: either way the loop will be
        // waiting out this callback's own poll when it returns, so this only
        // QUEUES the close and the wait runs on a thread free to do the work.
        if (_reporter.InCallback)
        {
            // Inside a callback, the close is only scheduled, and this call returns without
            // waiting for it.
            DisposeInsideACallback();

            return;
        }

        // assign() and the close are the one exclusion the Java client keeps:
        // it discovers a close mid-seek and pauses the heartbeat thread, which
        // its next poll otherwise wakes. The whole close runs under it - a
        // lending close waits here for the class to return the handle, and the
        // call is the caller's to write, so as in the Java client nothing runs
        // concurrently outside the markers while a close runs anyway. The gate
        // serialises two closes as well; the losing one returns once the first
        // is through, and messages still in flight fail on the closed consumer.
        _closeGate!.Wait();

        // Read only after the gate is held. A close that finished while this caller waited makes
        // it true.
        var destroyedBefore = _destroyed;

        try
        {
            // Compare-and-swap of _closed from 0 to 1. Only the first close gets past here, and
            // the rest return through the finally that releases the gate.
            if (!TryBeginClose())
            {
                // Another close is at it; messages still in flight fail on
                // the closed consumer.
                return;
            }

            try
            {
                // Errors are swallowed so that the callback wait, TearDown and the gate release
                // still run.
                WakeUpThenCloseAfterTheUses();
            }
            catch (Exception)
            {
                // Errors while closing the native handle are ignored.
            }

            // Kept callbacks finish before TearDown closes the handle they may still reach.
            _reporter.WaitForKeptCallbacks();

            try
            {
                TearDown();
            }
            catch (Exception)
            {
                // The same reasoning.
            }
        }
        finally
        {
            // Runs on every path, including the early return, so the gate is always released.
            ReleaseTheGateThenDisposeTheDeserializers(destroyedBefore);
        }
    }

    /// <summary>
    ///     The awaited Dispose. With a pump, the close runs on the pump and is awaited; without
    ///     one, or from inside a callback, it is the synchronous Dispose, as StartClose does for
    ///     a close.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        if (_pump is null || _reporter.InCallback)
        {
            Dispose();

            return default;
        }

        // A second dispose never waits behind a first one's progress.
        if (_destroyed)
        {
            return default;
        }

        return new ValueTask(DisposeOnThePumpAsync());
    }

    /// <summary>
    ///     Dispose called from a consumer callback - the consumer is not
    ///     separately usable there. The work runs on a thread free to do it:
    ///     on the real client the dispatcher - the callback's own loop -
    ///     which servicing would deadlock (each job disposes asynchronously
    ///     and only returns once the dispatcher services it); on the mock a
    ///     queued job's TPL continuation servicing likewise.
    /// </summary>
    private void DisposeInsideACallback()
    {
        if (_pump is null)
        {
            // Without a pump, a Dispose from inside a callback succeeds only once a close has set
            // _closed to 1. Otherwise it throws the concurrent-access error.
            ThrowUnlessClosing();

            return;
        }

        // The task is not awaited, so the callback returns before the close runs.
        Task.Run(DisposeOnThePumpAsync);
    }

    private void ThrowUnlessClosing()
    {
        // Java's wording for the concurrent access it ran unsynchronised.
        if (Volatile.Read(in _closed) != Closing)
        {
            throw new ConcurrentModificationException(
                ConcurrentAccessMessage);
        }
    }

    /// <summary>
    ///     Every operation that may still reference the handle must have
    ///     left its PInvoke before the handle closes - an Unsubscribe whose
    ///     producer poll overruns would otherwise be unmapped under that
    ///     call and crash the process. Under the lock, so an unenlisted use
    ///     cannot slip past the check.
    /// </summary>
    private void WakeUpThenCloseAfterTheUses()
    {
        // The waking flag is raised before waiting for uses, so a wait interrupted inside a use
        // raises the wakeup again. The finally clears it even if WaitForNone throws.
        WakeForTheDispose(true);

        try
        {
            _uses.WaitForNone();
        }
        finally
        {
            WakeForTheDispose(false);
        }

        // Kafka may be stuck inside a blocking consumer operation (e.g. a
        // poll still in progress on the pump). Closing the native consumer
        // breaks it out so stack unwinding can release the handles and lets
        // Kafka destroy the consumer normally.
        var error = IntPtr.Zero;

        // Without a pump, the native close runs on the caller's thread. With one, it runs on the
        // pump.
        if (_pump is null)
        {
            NativeMethods.ConsumerClose(_handle, ref error);
        }
        else
        {
            // On a real client the close runs on the pump too: the
            // deserializer borrows are released by hand and must not land on
            // an arbitrary threadpool thread.
            error = CloseOnThePump();
        }

        // Close errors are freed, not thrown.
        FreeError(ref error);
    }

    /// <summary>
    ///     TearDown's part after the consumer's operations are over.
    /// </summary>
    private void TearDown()
    {
        lock (_owner)
        {
            // A caller's wake marked from this instant on is never a close's
            // own.
            Volatile.Write(ref _closeEnded, true);
        }

        if (_pump is not null)
        {
            // No job left running on the pump before it stops.
            _uses.WaitForNone();

            _pump.Dispose();
        }

        // Every use has left the handle, and none may start, before it is
        // closed.
        _uses.WaitForNoneThenMarkDestroyed();

        _handle.CloseExplicitly();

        // Runs only after the handle is closed. Only the last action registered through OnTornDown
        // runs.
        _onTornDown?.Invoke();
    }

    /// <summary>
    ///     Registers the action to run once the close handed back by this
    ///     consumer is through - on a mock, where that close is what frees the
    ///     handle, and the handle is what callbacks borrow.
    /// </summary>
    internal void OnTornDown(Action action)
    {
        // Replaces any action registered earlier.
        _onTornDown = action;
    }

    private (string Topic, int Partition)[] SnapshotAssignPartitions(
        IReadOnlyCollection<TopicPartition>? partitions)
    {
        // The mock side rejects only pairs the Java client itself does, a
        // NUL topic is one such pair and keeps the reference's wording - but a
        // topic string the FFI cannot carry is still refused, its wording
        // naming the difference, since - unlike the other entry points'
        // unobserved null elements - there is no reference wording to match.
        if (IsMock)
        {
            return SnapshotPartitions(partitions);
        }

        // On the real client, null checks throw IllegalArgumentException before any snapshot is
        // taken, so Snapshot's own null refusals are never reached here.
        if (partitions is null)
        {
            // Java refuses a null collection before any content check, and before
            // polled consumers and a null group id are told apart.
            throw new IllegalArgumentException(NullAssignPartitionsMessage);
        }

        foreach (var partition in partitions)
        {
            if (partition is null || partition.Topic() is null)
            {
                throw new IllegalArgumentException(NullAssignTopicMessage);
            }
        }

        var snapshot = Snapshot(partitions, false, "partitions", NullElement.Refused, NulTopic.Kept)!;

        // NulTopic.Kept leaves NUL topics in the snapshot for this check. If any topic in it is
        // blank per JavaText.IsBlank, the null-topic wording is used instead.
        if (HasNulTopic(snapshot))
        {
            throw HasBlankTopic(snapshot)
                ? new IllegalArgumentException(NullAssignTopicMessage)
                : new ArgumentException(
                    "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    nameof(partitions));
        }

        return snapshot;
    }

    /// <summary>
    ///     Seek's intake: its distinct wordings take the pairing's place, and a
    ///     collection that cannot cross the boundary cannot enter a partition's
    ///     seek queue - queuing a null would fault the queueing call's own
    ///     caller instead of the seek's, a topic string more than that, on the
    ///     reference's miss the never-ran job would answer it unrefusable.
    /// </summary>
    private (string Topic, int Partition)[] SnapshotSeekPartitions(
        IReadOnlyCollection<TopicPartition>? partitions)
    {
        // The snapshot is taken inside a use, so its refusals are raised in that use rather than
        // before it.
        if (IsMock)
        {
            // On a mock one seek runs at a time: a null pair was taken for a
            // partition with no current assignment then, and a NUL topic keeps
            // that answer - the mock's own rejection landed on the seek's task
            // with the same wording and class. The rejection runs in that task
            // (model-side), so the caller's snapshot must wait for the seek
            // already queued ahead of it.
            return CheckInAUse(
                () => SnapshotPartitions(
                    partitions, false, "partitions", NullElement.NotAssigned, NulTopic.NotAssigned));
        }

        if (partitions is null)
        {
            throw new IllegalArgumentException(
                "Partitions collection cannot be null");
        }

        // GivesNone, with no null-element rule, returns null for a null element or a NUL topic. A
        // null topic still throws.
        var snapshot = CheckWhenOpen(
            () => TrySnapshotPartitions(partitions, nulTopic: NulTopic.GivesNone));

        if (snapshot is null)
        {
            // Open now, closed inside a use: no later point refuses - the
            // consumer would be gone before any of the deferred clauses
            // could, and the never-executing wording is the closed one,
            // like the other operations'.
            var unassigned = FirstNullOrNulPartition(partitions);

            // The type argument is spelled out because the lambda only throws and gives no return
            // type to infer.
            return CheckInAUse<(string, int)[]>(() => throw new IllegalStateException(
                NoCurrentAssignment(unassigned)));
        }

        return snapshot;
    }

    /// <summary>
    ///     The first element the Java client reports as having no current
    ///     assignment, or null if every element would be keepable - the closed
    ///     consumer's all null ones are, java's "No current assignment for
    ///     partition null" carrying no topic at all while a NUL-topic one names
    ///     itself. A miss returns the null with the message's "null".
    /// </summary>
    private static TopicPartition? FirstNullOrNulPartition(
        IReadOnlyCollection<TopicPartition> partitions)
    {
        // Returns the first null element or NUL-topic partition in enumeration order, or null when
        // there is none.
        foreach (var partition in partitions)
        {
            if (partition is null
                || (partition.Topic() is { } topic && Interop.NativeStrings.ContainsNul(topic)))
            {
                return partition;
            }
        }

        return null;
    }

    /// <summary>
    ///     Validates an argument collection's null elements and materialises a
    ///     flat (topic, partition) snapshot, which the query's borrow wants:
    ///     the actual queried model types keep managed strings.
    /// </summary>
    internal static (string Topic, int Partition)[] SnapshotPartitions(
        IReadOnlyCollection<TopicPartition>? partitions,
        bool nullTopicIsUnassigned = false,
        string paramName = "partitions",
        NullElement nullElement = NullElement.Refused,
        NulTopic nulTopic = NulTopic.Refused)
        => Snapshot(partitions, nullTopicIsUnassigned, paramName, nullElement, nulTopic)!;

    /// <summary>
    ///     Pause's and resume's intake: the pair lands on the consumer state's
    ///     own pause set, where a null pair is one the Java client never sees
    ///     ("Assigned partition null is not currently assigned"), and the
    ///     reference's own behaviour - the mock's arm too - is that such a set
    ///     fails; the no-assignment answers are correct polished by nothing.
    /// </summary>
    private static (string Topic, int Partition)[] SnapshotPausePartitions(
        IReadOnlyCollection<TopicPartition>? partitions)
        => SnapshotPartitions(
            partitions,
            nullTopicIsUnassigned: true,
            nullElement: NullElement.NotAssigned,
            nulTopic: NulTopic.NotAssigned);

    /// <summary>
    ///     For an operation java lets go unobserved: a null element means
    ///     "nothing here" to the caller - the mock's query behaviour - and an
    ///     element the queried set can hold becomes a pair in the snapshot.
    /// </summary>
    private static (string Topic, int Partition)[]? TrySnapshotPartitions(
        IReadOnlyCollection<TopicPartition>? partitions,
        string paramName = "partitions",
        NulTopic nulTopic = NulTopic.Refused)
        => Snapshot(partitions, false, paramName, null, nulTopic);

    /// <summary>
    /// Rules for Snapshot. A null collection throws ArgumentNullException. For a null element, a
    /// null nullElement returns null for the whole snapshot, Skipped drops it, NotAssigned throws
    /// IllegalStateException, and anything else throws ArgumentNullException. A null topic throws
    /// IllegalStateException or ArgumentNullException depending on nullTopicIsUnassigned.
    /// </summary>
    private static (string Topic, int Partition)[]? Snapshot(
        IReadOnlyCollection<TopicPartition>? partitions,
        bool nullTopicIsUnassigned,
        string paramName,
        NullElement? nullElement,
        NulTopic nulTopic)
    {
        if (partitions is null)
        {
            throw new ArgumentNullException(paramName);
        }

        var snapshot = new (string Topic, int Partition)[partitions.Count];
        var index = 0;

        foreach (var partition in partitions)
        {
            if (partition is null)
            {
                if (nullElement is not null)
                {
                    switch (nullElement.Value)
                    {
                        case NullElement.NotAssigned:
                            throw new IllegalStateException(
                                NoCurrentAssignment(null));
                        case NullElement.Skipped:
                            continue;
                        default:
                            throw new ArgumentNullException(
                                paramName, paramName + " must not contain null");
                    }
                }

                return null;
            }

            if (partition.Topic() is null)
            {
                throw nullTopicIsUnassigned
                    ? new IllegalStateException(NoCurrentAssignment(partition))
                    : new ArgumentNullException(
                        paramName, paramName + " must not contain a TopicPartition with a null topic");
            }

            // The pattern binds before the &&, so this reads "(GivesNone or NotAssigned) and the
            // topic has a NUL". Kept and Refused pass the pair through to the snapshot.
            if (nulTopic is NulTopic.GivesNone or NulTopic.NotAssigned
                && Interop.NativeStrings.ContainsNul(partition.Topic()))
            {
                // The pair cannot be in the consumer's (a topic string from
                // Java up is a valid one), so its add says its piece is not
                // assigned - the same answer the never-ran queued add gave.
                if (nulTopic is NulTopic.NotAssigned)
                {
                    throw new IllegalStateException(NoCurrentAssignment(partition));
                }

                return null;
            }

            snapshot[index++] = (partition.Topic()!, partition.Partition());
        }

        // Shorter only when Skipped dropped null elements. For example, three elements with one
        // null give a snapshot of length 2.
        if (index != snapshot.Length)
        {
            Array.Resize(ref snapshot, index);
        }

        // Checked after the loop, so a null element or null topic anywhere is reported ahead of a
        // NUL topic that came earlier.
        if (nulTopic is NulTopic.Refused && HasNulTopic(snapshot))
        {
            throw new ArgumentException(
                "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                paramName);
        }

        return snapshot;
    }

    private static bool HasNulTopic((string Topic, int Partition)[] snapshot)
    {
        foreach (var pair in snapshot)
        {
            if (Interop.NativeStrings.ContainsNul(pair.Topic))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    ///     Subscription's own, java-bound shape of the javaBlank test: a string
    ///     whose code points are Character.isWhitespace all the way through.
    /// </summary>
    private static bool HasBlankTopic(string[] topics)
    {
        foreach (var topic in topics)
        {
            if (JavaText.IsBlank(topic))
            {
                return true;
            }
        }

        return false;
    }

    private static bool HasBlankTopic((string Topic, int Partition)[] snapshot)
    {
        foreach (var pair in snapshot)
        {
            if (JavaText.IsBlank(pair.Topic))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    ///     Materialises the managed dictionary into a flat snapshot and rejects
    ///     null keys before any of the query's refusals can run.
    /// </summary>
    internal static TimestampsSnapshot SnapshotTimestamps(
        IReadOnlyDictionary<TopicPartition, long> timestampsToSearch)
        => SnapshotTimestamps(timestampsToSearch, false)!.Value;

    private static TimestampsSnapshot? TrySnapshotTimestamps(
        IReadOnlyDictionary<TopicPartition, long> timestampsToSearch)
        => SnapshotTimestamps(timestampsToSearch, true);

    // nullKeyGivesNone is the finish's tolerance for a null key: the result
    // drops it rather than refusing, and the refusals the java wording runs
    // ahead of would not match the reference there.
    private static TimestampsSnapshot? SnapshotTimestamps(
        IReadOnlyDictionary<TopicPartition, long> timestampsToSearch, bool nullKeyGivesNone)
    {
        // With nullKeyGivesNone, a null key or NUL topic returns null. Otherwise, any negative
        // target time in the whole map is reported first. For example, a null key alongside a
        // partition set to -1 throws IllegalArgumentException for that partition, not the null-key
        // error.
        if (timestampsToSearch is null)
        {
            throw new ArgumentNullException(nameof(timestampsToSearch));
        }

        var count = timestampsToSearch.Count;

        var topics = new string[count];
        var partitions = new int[count];
        var timestamps = new long[count];

        var index = 0;

        foreach (var entry in timestampsToSearch)
        {
            var key = entry.Key;

            if (key is null)
            {
                if (nullKeyGivesNone)
                {
                    return null;
                }

                // A negative target in a map without a null key names ITS
                // partition - java's loop cannot know it is about to meet no
                // null at all.
                ThrowIfATargetTimeIsNegative(timestampsToSearch);

                throw new ArgumentNullException(
                    nameof(timestampsToSearch), "timestampsToSearch must not contain null");
            }

            // A null topic throws at once, with no negative-time scan.
            if (key.Topic() is null)
            {
                throw new ArgumentNullException(
                    nameof(timestampsToSearch),
                    "timestampsToSearch must not contain a TopicPartition with a null topic");
            }

            topics[index] = key.Topic()!;
            partitions[index] = key.Partition();
            timestamps[index] = entry.Value;
            index++;
        }

        // NUL topics are checked only after every key passed the null checks, so null errors win.
        foreach (var topic in topics)
        {
            if (Interop.NativeStrings.ContainsNul(topic))
            {
                if (nullKeyGivesNone)
                {
                    return null;
                }

                ThrowIfATargetTimeIsNegative(timestampsToSearch);

                throw new ArgumentException(
                    "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    nameof(timestampsToSearch));
            }
        }

        return new TimestampsSnapshot(topics, partitions, timestamps, count);
    }

    private static void ThrowIfATargetTimeIsNegative(
        IReadOnlyDictionary<TopicPartition, long> timestampsToSearch)
    {
        foreach (var entry in timestampsToSearch)
        {
            if (entry.Value < 0)
            {
                throw new IllegalArgumentException(
                    "The target time for partition " + JavaText.ValueOf(entry.Key) + " is " +
                    entry.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                    ". The target time cannot be negative.");
            }
        }
    }

    /// <summary>
    /// The native reference is taken only when added is set, and is released before the use exits.
    /// The arguments are disposed when the try block ends, before the finally runs.
    /// </summary>
    private void CallMock(Action<IntPtr, Interop.NativeCallArguments> call, UseKind kind = UseKind.Owned)
    {
        var added = false;
        var used = EnterUse(kind);

        try
        {
            using var arguments = new Interop.NativeCallArguments();
            call(_handle.DangerousAddRefClass(ref added), arguments);
        }
        finally
        {
            if (added)
            {
                _handle.DangerousRelease();
            }

            ExitUse(used);
        }
    }

    /// <returns>
    ///     Whether this call finishes the close - only the first close to arrive
    ///     continues past here.
    /// </returns>
    private bool TryBeginClose()
    {
        if (Interlocked.CompareExchange(ref _closed, Closing, Open) != Open)
        {
            return false;
        }

        // Only the winning close pulses the owner waiters.
        PulseOwnerWaiters();

        return true;
    }
}
