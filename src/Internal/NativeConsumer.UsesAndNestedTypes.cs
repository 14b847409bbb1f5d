/*
 * Tracks which thread is using a consumer and coordinates those uses with an explicit close; it
 * also holds the native error helpers, a mock-consumer factory, and the nested types and delegate
 * shapes the consumer uses. Every use enters through TryEnterUse, which counts it in _calls and
 * _uses and, for owned kinds, records the owning thread number in _ownerThread and _ownerUses;
 * ExitUse undoes exactly those counts. All owner state changes under the _owner lock, and blocked
 * callers park with Monitor.Wait on it until a PulseAll after the owner, closing thread or refusal
 * count changes. RefusedWhileBusy decides whether a blocked caller waits or gets
 * ConcurrentModificationException.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal
{
    internal sealed partial class NativeConsumer
        : IDisposable, IAsyncDisposable
    {
        // Builds a consumer over a mock handle. The built serdes are disposed
        // again if the handle cannot be created or the consumer cannot start.
        internal static async Task<NativeConsumer> CreateMockAsync(
            ConfiguredSerdes serdes,
            string autoOffsetReset,
            CancellationToken cancellationToken)
        {
            SerdeDisposal builtSerdes
                = await serdes.BuildAwaited(
                cancellationToken).ConfigureAwait(
                continueOnCapturedContext: false);

            Internal.Interop.SafeMockConsumerHandle handle;

            try
            {
                // The token is checked only after the serdes are built, so a cancellation here
                // still goes through the catch that disposes them.
                cancellationToken.ThrowIfCancellationRequested();

                handle = NewMockHandle(autoOffsetReset);
            }
            catch (Exception)
            {
                await serdes.DisposeBuiltAwaited().ConfigureAwait(
                    continueOnCapturedContext: false);

                throw;
            }

            try
            {
                return Start(handle, false, true, builtSerdes);
            }
            catch (Exception)
            {
                // Once the handle exists, cleanup goes through the disposal object returned by the
                // build rather than through the serdes.
                await builtSerdes.DisposeOnceAsync().ConfigureAwait(
                    continueOnCapturedContext: false);

                throw;
            }
        }

        /// <summary>
        /// Returns false if the consumer is already closed or closing. While another thread owns
        /// the consumer it waits on _owner, or throws if RefusedWhileBusy holds. On success the
        /// state is ClosePending and _closingThread is set, and it moves straight to Closing only
        /// when no call is counted in _calls.
        /// </summary>
        private bool TryBeginExplicitClose(int thread)
        {
            lock (_owner)
            {
                while (true)
                {
                    if (Volatile.Read(ref _closed) != Open)
                    {
                        // Either closed or already closing on another thread.
                        return false;
                    }

                    if (!HeldByAnotherThread(UseKind.Owned, thread))
                    {
                        break;
                    }

                    if (RefusedWhileBusy)
                    {
                        throw new ConcurrentModificationException(
                            ConcurrentAccessMessage);
                    }

                    Monitor.Wait(_owner);
                }

                // The state is re-checked atomically because a reader outside the lock may also
                // change _closed after the loop's check.
                if (Interlocked.CompareExchange(ref _closed, ClosePending, Open) != Open)
                {
                    return false;
                }

                _closingThread = thread;

                if (Volatile.Read(ref _calls) == 0)
                {
                    Volatile.Write(ref _closed, Closing);
                }

                return true;
            }
        }

        /// <summary>
        /// Clears the closing thread and wakes callers that TryEnterUse parked as pending behind
        /// it, so they can re-check and see the consumer closed.
        /// </summary>
        private void EndExplicitClose()
        {
            lock (_owner)
            {
                _closingThread = 0;
                Monitor.PulseAll(_owner);
            }
        }

        private void PulseOwnerWaiters()
        {
            lock (_owner)
            {
                Monitor.PulseAll(_owner);
            }
        }

        /// <summary>
        /// Calls nest as a counter, so each true must be matched by a false. The pulse makes parked
        /// waiters re-check RefusedWhileBusy and throw instead of waiting on.
        /// </summary>
        private void RefuseOtherThreads(bool refusing)
        {
            lock (_owner)
            {
                _refusingUses += refusing ? 1 : -1;
                Monitor.PulseAll(_owner);
            }
        }

        private bool IsMock => _handle is Internal.Interop.SafeMockConsumerHandle;

        /// <summary>
        /// Thread numbers are drawn from a shared counter and cached in s_threadNumber; zero is
        /// reserved as "no thread" across the owner fields.
        /// </summary>
        private static int CurrentThreadNumber()
        {
            int number = s_threadNumber;

            if (number == 0)
            {
                // Zero means unassigned, so it is never handed out.
                do
                {
                    // If the counter wraps through int.MaxValue to negative values and back to
                    // zero, that zero is skipped and another number is drawn.
                    number = Interlocked.Increment(ref s_lastThreadNumber);
                }
                while (number == 0);

                s_threadNumber = number;
            }

            return number;
        }

        private bool HeldByAnotherThread(UseKind kind, int thread)
            => ChecksOwner(kind) && _ownerUses != 0 && _ownerThread != thread;

        /// <summary>
        /// Never waits: it throws only when RefusedWhileBusy holds and either another thread is
        /// closing, or the consumer is open and owned by another thread; otherwise it returns.
        /// </summary>
        private void ThrowIfHeldByAnotherThread(int thread)
        {
            lock (_owner)
            {
                bool shut = Volatile.Read(ref _closed) != Open;

                bool closing = ChecksOwner(UseKind.Owned)
                               && _closingThread != 0
                               && _closingThread != thread;

                if ((closing || (!shut
                                 && HeldByAnotherThread(UseKind.Owned, thread)))
                    && RefusedWhileBusy)
                {
                    throw new ConcurrentModificationException(ConcurrentAccessMessage);
                }
            }
        }

        /// <summary>
        /// Returns the owner number that must be passed to the matching ExitUse; zero means the use
        /// was not owner-tracked.
        /// </summary>
        private int EnterUse(UseKind kind = UseKind.Owned, int thread = 0)
        {
            if (!TryEnterUse(out int owner, kind, thread))
            {
                throw new IllegalStateException(ClosedMessage);
            }

            return owner;
        }

        private bool TryEnterUse(out int owner, UseKind kind = UseKind.Owned, int thread = 0)
        {
            // Only an owned use is marked; an unowned use runs alongside either.
            owner = ChecksOwner(kind) ? thread != 0 ? thread : CurrentThreadNumber() : 0;
            // A refused or closed use leaves its counts in place when the loop ends; the
            // ExitUse(owner: 0) after the lock removes them.
            bool refused = false;
            bool closed = false;

            lock (_owner)
            {
                while (true)
                {
                    // The use is counted before the checks so a closer sees it in _calls; if it
                    // must wait, the counts are undone first so a waiting caller does not hold up
                    // a closer.
                    _uses.Enter();
                    Interlocked.Increment(ref _calls);

                    // A use is pending while a different thread is closing; pending skips the
                    // closed check, so the caller waits until EndExplicitClose clears
                    // _closingThread.
                    bool pending = owner != 0 && _closingThread != 0
                                   && _closingThread != owner;

                    closed = !pending && IsClosed();
                    bool busy = !pending && !closed && owner != 0
                                && _ownerUses != 0 && _ownerThread != owner;

                    if (!pending && !busy)
                    {
                        break;
                    }

                    if (RefusedWhileBusy)
                    {
                        refused = true;
                        break;
                    }

                    Interlocked.Decrement(ref _calls);

                    // If this was the last counted use and the consumer is no longer open, whoever
                    // waits on _uses is woken.
                    if (_uses.Exit() && Volatile.Read(ref _closed) != Open)
                    {
                        _uses.Wake();
                    }

                    Monitor.Wait(_owner);
                }

                if (!refused && !closed && owner != 0)
                {
                    _ownerThread = owner;
                    // The same thread may enter again while it owns the consumer; _ownerUses
                    // counts the nesting, and ownership clears when ExitUse brings it back to
                    // zero.
                    _ownerUses++;
                }
            }

            // owner is reset to zero so a caller never passes a number that was not recorded to
            // ExitUse.
            if (refused | closed)
            {
                ExitUse(owner: 0);

                owner = 0;

                if (refused)
                {
                    throw new ConcurrentModificationException(ConcurrentAccessMessage);
                }

                return false;
            }

            return true;
        }

        private void ExitUse(int owner)
        {
            if (owner != 0)
            {
                lock (_owner)
                {
                    // Only the last nested exit of the owning thread releases ownership and wakes
                    // threads waiting to enter or to close.
                    if (--_ownerUses == 0)
                    {
                        _ownerThread = 0;
                        Monitor.PulseAll(_owner);
                    }
                }
            }

            Interlocked.Decrement(ref _calls);

            if (_uses.Exit() && Volatile.Read(ref _closed) != Open)
            {
                _uses.Wake();
            }
        }

        /// <summary>
        /// Owned is always checked, UnownedOnMock only on a real handle, OwnedOnMock only on a mock
        /// handle, and Unowned and Closing never. No kind is checked while the reporter is inside a
        /// callback.
        /// </summary>
        private bool ChecksOwner(UseKind kind)
            => (kind == UseKind.Owned
                || (kind == UseKind.UnownedOnMock && !IsMock)
                || (kind == UseKind.OwnedOnMock && IsMock))
               && !_reporter.InCallback;

        /// <summary>
        /// A real handle always refuses a busy consumer; a mock handle waits instead unless the
        /// reporter runs an async callback or RefuseOtherThreads is active.
        /// </summary>
        private bool RefusedWhileBusy => !IsMock || _reporter.RunsAsyncCallback
                                         || Volatile.Read(ref _refusingUses) != 0;

        /// <summary>
        /// Frees an error handed over by value, such as a close's completion payload; zero is a
        /// no-op.
        /// </summary>
        private static void FreeError(nint error) => FreeError(ref error);

        /// <summary>
        /// Zeroes the caller's variable after destroying it, so calling it again on the same
        /// variable does nothing.
        /// </summary>
        private static void FreeError(ref nint error)
        {
            if (error != nint.Zero)
            {
                Internal.Interop.NativeMethods.ErrorDestroy(error);
                error = nint.Zero;
            }
        }

        internal static void ThrowIfWaitingCallFailed(ref nint outErr)
        {
            // outErr is cleared before throwing so the caller's variable no longer points at an
            // error whose ownership passed to the exception path.
            nint error = outErr;
            outErr = nint.Zero;

            if (error != nint.Zero)
            {
                // Capture and Throw keep the stack trace a carried exception already has instead
                // of restarting it here.
                ExceptionDispatchInfo.Capture(WaitingCallException(error)).Throw();
            }
        }

        /// <summary>
        /// A carried KafkaException is returned and the native error destroyed. Otherwise,
        /// including when a non-Kafka exception is carried, the error is handed to FromFfiError
        /// instead of being destroyed here. If the chain walk throws, the error is destroyed before
        /// rethrowing.
        /// </summary>
        internal static Exception WaitingCallException(nint error)
        {
            Exception carried;

            try
            {
                carried = CarriedInTheChain(error);
            }
            catch
            {
                Internal.Interop.NativeMethods.ErrorDestroy(error);
                throw;
            }

            if (carried is KafkaException)
            {
                Internal.Interop.NativeMethods.ErrorDestroy(error);
                return carried;
            }

            return KafkaException.FromFfiError(error, true);
        }

        // Walks the error and its sources for a managed exception carried along.
        private static Exception CarriedInTheChain(nint error)
        {
            nint current = error;

            while (current != nint.Zero)
            {
                Exception carried = Internal.Interop.ManagedExceptionCarrier.Carried(current);

                if (carried != null)
                {
                    return carried;
                }

                nint sourceError = nint.Zero;
                current = Internal.Interop.NativeMethods.ErrorSource(current, ref sourceError);
                KafkaException.ThrowIfFfiFailed(ref sourceError);
            }

            return null;
        }

        /// <summary>
        /// When another thread is closing, it throws ConcurrentModificationException if refused and
        /// otherwise returns without checking IsClosed; IllegalStateException is thrown only when
        /// no other thread is closing.
        /// </summary>
        private void ThrowIfClosed()
        {
            int thread = CurrentThreadNumber();
            bool refused;

            lock (_owner)
            {
                bool closing = ChecksOwner(UseKind.Owned)
                               && _closingThread != 0
                               && _closingThread != thread;

                refused = closing && RefusedWhileBusy;

                if (!closing && IsClosed())
                {
                    throw new IllegalStateException(ClosedMessage);
                }
            }

            if (refused)
            {
                throw new ConcurrentModificationException(ConcurrentAccessMessage);
            }
        }

        /// <summary>
        /// The three arrays are read together by index; Count is stored apart from their lengths.
        /// </summary>
        internal readonly struct TimestampsSnapshot
        {
            internal TimestampsSnapshot(string[] topics, int[] partitions, long[] timestamps, int count)
            {
                Topics = topics;
                Partitions = partitions;
                Timestamps = timestamps;
                Count = count;
            }

            internal string[] Topics { get; }

            internal int[] Partitions { get; }

            internal long[] Timestamps { get; }

            internal int Count { get; }
        }

        private enum MockOffsets
        {
            Beginning,
            End,
            Duration,
        }

        internal enum NullElement
        {
            Refused,
            NotAssigned,
            Skipped,
        }

        internal enum NulTopic
        {
            Refused,
            NotAssigned,
            GivesNone,
            Kept,
        }

        /// <summary>
        /// How ChecksOwner treats a use: whether it is owner-tracked, waited for or refused depends
        /// on the kind and on whether the handle is a mock.
        /// </summary>
        private enum UseKind
        {
            Owned,
            Unowned,
            UnownedOnMock,
            OwnedOnMock,
            /// <summary>
            /// The tail of a use that has already ended, such as the seek-back of a poll. ChecksOwner
            /// does not check it, so it neither waits for nor is refused by the owner thread; a closed
            /// consumer still refuses it.
            /// </summary>
            Closing,
        }

        /// <summary>
        /// Native call shapes: those taking ref outErr report failure through that pointer, while
        /// the cb and opaque forms report completion through a ConsumerVoidCallback.
        /// </summary>
        private delegate void NativeMockPartitionsCb(
            nint mock,
            nint partitions,
            Internal.Interop.NativeMethods.ConsumerVoidCallback cb,
            nint opaque);

        private delegate void NativePartitionsCall(
            Internal.Interop.SafeConsumerHandle consumer,
            nint partitions,
            ref nint outErr);

        private delegate void NativePartitionsCb(
            Internal.Interop.SafeConsumerHandle consumer,
            nint partitions,
            Internal.Interop.NativeMethods.ConsumerVoidCallback cb,
            nint opaque);

        private delegate void NativeSubscribeWithListener(
            Internal.Interop.SafeConsumerHandle consumer,
            nint subscription,
            nint listener,
            ref nint outErr);

        private delegate void NativeSubscribeWithListenerCb(
            Internal.Interop.SafeConsumerHandle consumer,
            nint subscription,
            nint listener,
            Internal.Interop.NativeMethods.ConsumerVoidCallback cb,
            nint opaque);

        /// <summary>
        /// Selectors that turn a native (pointer, value) result pair into the managed result:
        /// s_void ignores both, s_scalar keeps the value and s_records keeps the pointer.
        /// </summary>
        private static readonly Func<nint, long, bool> s_void = (_, _) => true;

        private static readonly Func<nint, long, long> s_scalar = (_, value) => value;

        private static readonly Func<nint, long, nint> s_records = (records, _) => records;

        /// <summary>
        /// A zero pointer means no lag is known: (0, 42) gives null, and any nonzero pointer with
        /// 42 gives 42.
        /// </summary>
        private static readonly Func<nint, long, long?> s_lag =
            (present, value) => present == nint.Zero ? null : value;

        internal enum AsyncOperation
        {
            Subscribe,
            Unsubscribe,
            Assign,
            Pause,
            Resume,
            SeekToBeginning,
            SeekToEnd,
            Seek,
            Poll,
            Commit,
            CommitAsync,
            Position,
            Committed,
            OffsetsForTimes,
            BeginningOffsets,
            EndOffsets,
            PartitionsFor,
            ListTopics,
            CurrentLag,
            Rebalance,
            LosePartitions,
        }

        /// <summary>
        /// Held in a static field so one delegate instance stays reachable for as long as native
        /// code may call it, since a delegate passed to native code must not be collected.
        /// </summary>
        private static readonly Internal.Interop.NativeMethods.ConsumerVoidCallback s_closed = OnClosed;
    }
}
