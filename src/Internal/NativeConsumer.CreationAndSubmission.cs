using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;
using static Confluent.Kafka.Internal.Interop.NativeMethods;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    ///     The one native consumer the handle-owning APIs share.
    /// </summary>
    internal sealed partial class NativeConsumer : IDisposable, IAsyncDisposable
    {
        private readonly HandleUses _uses = new HandleUses();

        private readonly List<nint> _recordBytes = new List<nint>();

        /// <summary>
        /// Count one: only one close or dispose holds it at a time.
        /// </summary>
        private readonly SemaphoreSlim _closeGate = new SemaphoreSlim(1, 1);
        private readonly object _owner = new object();
        private readonly List<ListenerRegistration> _retainedListenerRegistrations =
            new List<ListenerRegistration>();

        private readonly List<CommitCallbackRegistration> _parkedCommitCallbacks =
            new List<CommitCallbackRegistration>();
        private readonly object _wakeups = new object();

        private readonly object _callbackHandleGate = new object();

        private NativeConsumer(
            SafeConsumerHandle handle, bool groupIdDefined, bool withPump, SerdeDisposal serdes)
        {
            _handle = handle;
            _groupIdDefined = groupIdDefined;
            _serdes = serdes;
            _reporter = new ConsumerCallbackReporter(handle.DangerousGetHandle(), PulseOwnerWaiters);
            // Without a pump, StartClose closes synchronously.
            if (withPump) { _pump = new CompletionThread(PumpThreadName, DrainOf(handle, _uses)); }
            handle.ReleaseAfterDestroy(AfterDestroy);
        }

        /// <summary>The raw handle, once the consumer is checked to be open.</summary>
        internal SafeConsumerHandle Handle
        {
            get
            {
                ThrowIfClosed();
                return _handle;
            }
        }

        /// <summary>
        /// Read without a lock; returns the most recently published registration.
        /// </summary>
        internal ListenerRegistration CurrentListenerRegistration =>
            Volatile.Read(ref _listenerRegistration);

        internal int RetainedListenerRegistrationCount
        {
            get
            {
                // The list is its own lock, shared with whatever adds or removes registrations.
                lock (_retainedListenerRegistrations)
                    return _retainedListenerRegistrations.Count;
            }
        }

        internal CommitCallbackRegistration CurrentCommitCallbackRegistration =>
            Volatile.Read(ref _commitCallbackRegistration);

        /// <summary>
        ///     Configures, creates, and starts a consumer.
        /// </summary>
        /// <param name="serdes">
        ///     The codec classes the constructor wired handlers of its own for; a
        ///     failing construction disposes whatever was built from them.
        /// </param>
        internal static NativeConsumer Create(
            IReadOnlyCollection<KeyValuePair<string, object>> configs,
            bool withPump = true,
            ConfiguredSerdes serdes = null)
        {
            var prepared = ClientConfigs.Prepare(configs, ClientKind.Consumer);
            SerdeDisposal disposal;
            nint classPointer;
            using (var validated = ConfigMarshal.Validate(prepared, ClientKind.Consumer))
            {
                disposal = serdes?.Build();
                try
                {
                    classPointer = validated.CreateClient();
                }
                catch (KafkaException ex) when (ex.Message == ConstructionFailedMessage)
                {
                    // Only a KafkaException with the construction-failed message reaches here. Any
                    // other failure, including other KafkaExceptions, falls through to the next
                    // clause, which disposes through the serdes instead.
                    disposal?.DisposeOnce();
                    throw;
                }
                catch
                {
                    serdes?.DisposeBuilt();
                    throw;
                }
            }

            try
            {
                // The validated configuration is already disposed at this point. A failure while
                // starting disposes the built codecs once.
                return Started(classPointer, withPump, prepared, disposal);
            }
            catch
            {
                disposal?.DisposeOnce();
                throw;
            }
        }

        /// <summary>
        ///     Creates and starts a consumer while construction runs off the caller.
        ///     <para>
        ///         The configuration is validated before any task exists, so a bad
        ///         configuration still fails on the calling thread.
        ///     </para>
        /// </summary>
        internal static Task<NativeConsumer> CreateAwaited(
            IReadOnlyCollection<KeyValuePair<string, object>> configs,
            ConfiguredSerdes serdes, CancellationToken cancellationToken)
        {
            var prepared = ClientConfigs.Prepare(configs, ClientKind.Consumer);
            // Validation runs before the overload creates its task.
            return CreateAwaited(
                ConfigMarshal.Validate(prepared, ClientKind.Consumer), prepared,
                serdes, cancellationToken);
        }

        /// <summary>
        ///     The awaited form of Create. It owns <paramref name="validated"/> and disposes it
        ///     on every path, before the consumer is started. The client is created on the
        ///     thread pool, off the caller; a cancel is honoured until the client exists, after
        ///     which the consumer is started, with its pump, and returned.
        /// </summary>
        private static Task<NativeConsumer> CreateAwaited(
            ConfigMarshal.ValidatedConfig validated,
            IReadOnlyList<KeyValuePair<string, string>> prepared,
            ConfiguredSerdes serdes, CancellationToken cancellationToken) =>
            ConfigMarshal.CreateClientAwaited(
                validated, serdes, ConstructionFailedMessage,
                (classPointer, disposal) => Started(classPointer, true, prepared, disposal),
                cancellationToken);

        private static NativeConsumer Started(
            nint classPointer, bool withPump,
            IReadOnlyList<KeyValuePair<string, string>> prepared, SerdeDisposal disposal)
        {
            nint error = IntPtr.Zero;
            var view = KafkaConsumerAsConsumer(classPointer, ref error);
            // A non-zero error means the conversion failed. The class pointer has no other owner
            // yet, so it is destroyed here before the conversion error is thrown. The destroy's
            // own error is freed and discarded so that the conversion error is the one reported.
            if (error != IntPtr.Zero)
            {
                nint destroyError = IntPtr.Zero;
                KafkaConsumerDestroy(classPointer, ref destroyError);
                FreeError(ref destroyError);
                KafkaException.ThrowIfFfiFailed(ref error);
            }

            SafeConsumerHandle handle = new SafeKafkaConsumerHandle(view, classPointer);
            var consumer = Start(
                handle, groupIdDefined: ConfigMarshal.TextOf(prepared, GroupIdConfig) != null,
                withPump, disposal);
            PreviewWarning.Log();
            return consumer;
        }

        /// <summary>
        ///     Builds the consumer over its handle and, when it has a pump, registers the pump's
        ///     notify hook with the native consumer. If registering fails, the consumer is marked
        ///     closed before TearDown, so ThrowIfClosed and EnterUse already refuse it.
        /// </summary>
        private static NativeConsumer Start(
            SafeConsumerHandle handle, bool groupIdDefined, bool withPump, SerdeDisposal serdes)
        {
            var consumer = new NativeConsumer(handle, groupIdDefined, withPump, serdes);
            // Without a pump, callbacks are run by the caller's own calls, so there is nothing
            // to notify.
            if (consumer._pump is null) return consumer;

            try
            {
                nint error = IntPtr.Zero;
                ConsumerSetCallbacksNotify(
                    handle, CompletionThread.NotifyHook, consumer._pump.NotifyOpaque, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            }
            catch
            {
                Interlocked.Exchange(ref consumer._closed, Closing);
                consumer.TearDown();
                throw;
            }

            return consumer;
        }

        /// <summary>
        ///     The pump's drain: runs the queued native callbacks and returns how many ran.
        /// </summary>
        private static Func<int> DrainOf(SafeConsumerHandle handle, HandleUses uses)
        {
            // The drain holds the handle weakly and captures only the handle and the counter, not
            // the consumer, so the pump keeps neither of them alive. A collected handle, or a
            // counter already marked destroyed, yields 0 with no native call.
            var weak = new WeakReference<SafeConsumerHandle>(handle);
            return () =>
            {
                if (!weak.TryGetTarget(out SafeConsumerHandle target) || !uses.TryEnterUnlessDestroyed())
                    return 0;

                try
                {
                    nint error = IntPtr.Zero;
                    int executed = ConsumerExecuteCallbacks(target, ref error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                    return executed;
                }
                finally
                {
                    // Unlike ExitUse, this wakes whenever the counter reports true, since TearDown
                    // may already be waiting for this drain to leave.
                    if (uses.Exit()) uses.Wake();
                }
            };
        }

        /// <summary>
        ///     Creates a consumer over the in-process mock cluster.
        /// </summary>
        internal static NativeConsumer CreateMock(string autoOffsetReset = "latest", bool withPump = true) =>
            Start(NewMockHandle(autoOffsetReset), groupIdDefined: false, withPump,
                serdes: null);

        /// <summary>Creates a consumer over the in-process mock cluster with codecs built from its serializer classes.</summary>
        internal static NativeConsumer CreateMock(
            string autoOffsetReset, bool withPump, ConfiguredSerdes serdes)
        {
            // Unlike Create, serdes must not be null here.
            var disposal = serdes.Build();
            SafeMockConsumerHandle handle;
            // Handle creation failing disposes through the serdes; a failing start disposes the
            // built codecs once.
            try { handle = NewMockHandle(autoOffsetReset); }
            catch { serdes.DisposeBuilt(); throw; }
            try
            {
                return Start(handle, groupIdDefined: false, withPump, disposal);
            }
            catch { disposal.DisposeOnce(); throw; }
        }

        /// <summary>
        ///     Lists the beginning or end offsets of every requested partition.
        /// </summary>
        private Task<IReadOnlyDictionary<TopicPartition, long>> ListOffsets(
            (string Topic, int Partition)[] snapshot, long? timeoutMs, bool beginning,
            CancellationToken cancellationToken) =>
            Finish(Submit(cancellationToken, (map, _) => LongOffsetMapMarshal.CopyOutAndDestroy(map),
                (arguments, opaque) =>
                {
                    var list = arguments.TopicPartitionList(snapshot);
                    if (beginning)
                    {
                        if (timeoutMs is null)
                            ConsumerBeginningOffsetsCb(
                                _handle, list, ConsumerCompletion.Pointer, opaque);
                        else
                            ConsumerBeginningOffsetsWithTimeoutCb(
                                _handle, list, timeoutMs.Value, ConsumerCompletion.Pointer,
                                opaque);
                    }
                    else
                    {
                        if (timeoutMs is null)
                            ConsumerEndOffsetsCb(
                                _handle, list, ConsumerCompletion.Pointer, opaque);
                        else
                            ConsumerEndOffsetsWithTimeoutCb(
                                _handle, list, timeoutMs.Value, ConsumerCompletion.Pointer,
                                opaque);
                    }
                }), beginning
                    ? AsyncOperation.BeginningOffsets : AsyncOperation.EndOffsets,
                cancellationToken);

        private Task<IReadOnlyList<PartitionInfo>> SubmitPartitionsFor(
            string topic, long? timeoutMs, CancellationToken cancellationToken) =>
            Finish(Submit(cancellationToken, (list, _) => PartitionInfoListMarshal.CopyOutAndDestroy(list),
                (arguments, opaque) =>
                {
                    var native = arguments.Utf8(topic);
                    if (timeoutMs is null)
                        ConsumerPartitionsForCb(
                            _handle, native, ConsumerCompletion.Pointer, opaque);
                    else
                        ConsumerPartitionsForWithTimeoutCb(
                            _handle, native, timeoutMs.Value, ConsumerCompletion.Pointer,
                            opaque);
                }), AsyncOperation.PartitionsFor, cancellationToken);

        private Task<IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>>>
            SubmitListTopics(long? timeoutMs, CancellationToken cancellationToken) =>
            Finish(Submit(cancellationToken,
                (map, _) => TopicPartitionInfoMapMarshal.CopyOutAndDestroy(map), (_, opaque) =>
                {
                    if (timeoutMs is null)
                        ConsumerListTopicsCb(_handle, ConsumerCompletion.Pointer, opaque);
                    else
                        ConsumerListTopicsWithTimeoutCb(
                            _handle, timeoutMs.Value, ConsumerCompletion.Pointer, opaque);
                }), AsyncOperation.ListTopics, cancellationToken);

        /// <summary>
        ///     Begins the close, returning the task the caller awaits. A destroyed
        ///     consumer returns without doing the close again; a caller the thread
        ///     discipline refuses sees the refusal as a faulted task rather than a
        ///     throw at the call site.
        /// </summary>
        private ValueTask StartClose(CloseOptions option, CancellationToken cancellationToken)
        {
            // A cancelled token returns before any close work, even on an open consumer.
            if (cancellationToken.IsCancellationRequested)
                return new ValueTask(Task.FromCanceled(cancellationToken));
            if (_destroyed) return new ValueTask();

            // Without a pump, or from inside a callback, the close runs synchronously on this
            // thread. Its failure still comes back as a faulted task.
            if (_pump is null || _reporter.InCallback)
            {
                try
                {
                    if (option is null) { CloseSync(); } else { CloseSync(option); }

                    return default;
                }
                catch (Exception ex) { return new ValueTask(Task.FromException(ex)); }
            }

            // Recorded here, on the caller's thread, because CloseAsync continues after
            // ConfigureAwait(false) awaits on whatever thread resumes it.
            int thread = CurrentThreadNumber();
            try { ThrowIfHeldByAnotherThread(thread); }
            catch (Exception ex) { return new ValueTask(Task.FromException(ex)); }
            return new ValueTask(CloseAsync(option, thread, cancellationToken));
        }

        private Task RouteAsync(
            CancellationToken cancellationToken, Action<NativeConsumerHandle> call) =>
            RouteAsync<bool>(cancellationToken, handle => { call(handle); return true; });

        private Task<T> RouteAsync<T>(
            CancellationToken cancellationToken, Func<NativeConsumerHandle, T> call)
        {
            ThrowIfClosed();
            cancellationToken.ThrowIfCancellationRequested();
            int owner = EnterUse(UseKind.Owned, 0);
            try
            {
                T result;
                // Only the call's own failure becomes a faulted task. A closed consumer or a
                // cancelled token throws at the call site.
                try { result = call(CallbackHandle()); }
                catch (Exception ex) { return Task.FromException<T>(ex); }

                return Task.FromResult(result);
            }
            finally { ExitUse(owner); }
        }

        /// <summary>
        ///     Starts one operation, refusing a call once the consumer is closed and
        ///     enforcing the thread discipline.
        /// </summary>
        /// <param name="kind">The use the call takes while it runs.</param>
        /// <param name="atPoll">
        ///     A poll, so a failure kept for the next call is rethrown wrapped as a
        ///     poll failure.
        /// </param>
        private ConsumerCompletion<T> Submit<T>(
            CancellationToken cancellationToken, Func<nint, long, T> convert,
            Action<NativeCallArguments, nint> submit,
            Action<nint> settle = null, UseKind kind = UseKind.Owned,
            bool refusesOtherThreads = false, bool atPoll = false,
            bool subscribes = false)
        {
            ThrowIfClosed();
            cancellationToken.ThrowIfCancellationRequested();

            // Before the call's own failure, so a kept failure reaches the
            // application from this call's boundary rather than hiding behind
            // this call's own failure.
            ThrowKeptForTheNextCall(atPoll);
            // From here the use belongs to the returned completion, and Finish ends it. Only a
            // failure before the completion exists ends it in this method.
            int owner = EnterUse(kind, 0);
            if (refusesOtherThreads) RefuseOtherThreads(true);
            object subscribing = null;
            try
            {
                if (subscribes)
                {
                    subscribing = BeginSubscribe();
                    // The wrapper ends the subscribe even when settle throws.
                    settle = EndingTheSubscribe(settle, subscribing);
                }

                var completion = Start(convert, submit, settle);
                completion.UseOwner = owner;
                completion.RefusesOtherThreads = refusesOtherThreads;
                return completion;
            }
            catch
            {
                EndSubscribe(subscribing);
                EndUse(owner, refusesOtherThreads);
                throw;
            }
        }

        /// <summary>Admits one subscribing call at a time.</summary>
        private object BeginSubscribe()
        {
            var subscribing = new object();
            // A fresh object per call serves as the token. A second subscribe arriving while one
            // is in flight throws instead of waiting.
            if (Interlocked.CompareExchange(ref _subscribeInFlight, subscribing, null) != null)
                throw new ConcurrentModificationException(ConcurrentAccessMessage);

            return subscribing;
        }

        /// <summary>Only the call that began the subscribe may release it.</summary>
        private void EndSubscribe(object subscribing)
        {
            if (subscribing != null)
                Interlocked.CompareExchange(ref _subscribeInFlight, null, subscribing);
        }

        /// <summary>Releases the subscribe once the call's settle has run.</summary>
        private Action<nint> EndingTheSubscribe(Action<nint> settle, object subscribing) =>
            error =>
            {
                try { settle?.Invoke(error); } finally { EndSubscribe(subscribing); }
            };

        private static ConsumerCompletion<T> Start<T>(
            Func<nint, long, T> convert, Action<NativeCallArguments, nint> submit,
            Action<nint> settle)
        {
            var completion = new ConsumerCompletion<T>(convert, settle) { Again = () => Start(convert, submit, settle) };
            nint opaque = completion.Root();
            // The native arguments live only until submit returns. If submit throws, the native
            // side never received the opaque, so the root is released here.
            try { using var arguments = new NativeCallArguments(); submit(arguments, opaque); }
            catch { ConsumerCompletion.Abandon(opaque); throw; }

            return completion;
        }

        /// <summary>
        ///     Ends the owner mark and converts the outcome, whichever way the
        ///     completion or the caller's token finished.
        /// </summary>
        private async Task<T> Finish<T>(
            ConsumerCompletion<T> completion, AsyncOperation operation,
            CancellationToken cancellationToken)
        {
            try
            {
                T result;
                try
                {
                    result = await Outcome(completion, operation, cancellationToken)
                        .ConfigureAwait(false);
                }

                // A call that failed while callbacks were still running waits them
                // out and reports their failure first.
                catch (Exception) when (_reporter.HasKeptCallbacks)
                {
                    await ThrowKeptError(cancellationToken).ConfigureAwait(false);
                    throw;
                }

                // A call that succeeded still fails with a callback failure if one was collected
                // while it ran. The result is discarded.
                if (_reporter.HasKeptCallbacks) await ThrowKeptError(cancellationToken).ConfigureAwait(false);

                // A call whose own cancel raced its broker answer surfaces as the
                // call's own cancellation.
                cancellationToken.ThrowIfCancellationRequested();
                return result;
            }
            finally { EndUse(completion.UseOwner, completion.RefusesOtherThreads); }
        }

        /// <summary>Waits out every callback this consumer still has running, then throws whatever any of them failed with.</summary>
        private async Task ThrowKeptError(CancellationToken cancellationToken)
        {
            await _reporter.WhenKeptCallbacksEnd().ConfigureAwait(false);
            var error = _reporter.TakeKeptError();
            if (error is null) return;

            // A call already cancelled keeps the failure for the next call
            // rather than discarding it.
            if (cancellationToken.IsCancellationRequested)
            {
                // The current call surfaces its cancellation; the callback failure waits for the
                // next call.
                _reporter.KeepForTheNextCall(error);
                return;
            }

            ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Waits out this consumer's callbacks and keeps whatever any of them failed with for the next call.</summary>
        private async Task KeepKeptError()
        {
            await _reporter.WhenKeptCallbacksEnd().ConfigureAwait(false);
            _reporter.KeepForTheNextCall(_reporter.TakeKeptError());
        }

        /// <summary>Outside a callback, throws a failure kept for the next call; a poll wraps it as a poll failure.</summary>
        private void ThrowKeptForTheNextCall(bool atPoll)
        {
            // Inside a callback the kept failure stays for a call made outside it.
            if (_reporter.InCallback) return;

            var error = _reporter.TakeKeptForTheNextCall();
            if (error is null) return;

            if (atPoll) throw KafkaException.WrapAtPoll(error);

            ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Exits the use and, for a refusing call, allows other threads again.</summary>
        private void EndUse(int owner, bool refusedOtherThreads)
        {
            // Undoes Submit's steps in reverse: the refusal is lifted before the use is exited.
            if (refusedOtherThreads) RefuseOtherThreads(false);
            ExitUse(owner);
        }

        /// <summary>
        ///     Awaits the operation's outcome, re-running it when a wake its own
        ///     cancelled token caused interrupted it.
        /// </summary>
        /// <remarks>
        ///     A failure that is not such a wake propagates, as a cancellation when
        ///     the token was cancelled.
        /// </remarks>
        private async Task<T> Outcome<T>(
            ConsumerCompletion<T> completion, AsyncOperation operation,
            CancellationToken cancellationToken)
        {
            bool wakeable = IsWakeable(operation);
            while (true)
            {
                using (var wakeRegistration = WakeOnCancel(completion, wakeable, cancellationToken))
                {
                    try
                    {
                        var result = await completion.Result.ConfigureAwait(false);

                        if (wakeable) OwnWakeOutcome(completion.OwnWakeMark, false, false);
                        return result;
                    }
                    catch (Exception)
                    {
                        bool cancelled = cancellationToken.IsCancellationRequested;
                        bool wakeSignal = completion.ErrorCode == WakeupCode;
                        // Only a wakeable call whose failure OwnWakeOutcome claims as its own wake
                        // is retried. Anything else propagates, and it surfaces as a cancellation
                        // whenever the token is cancelled, whatever the native error was.
                        if (!wakeable || !OwnWakeOutcome(completion.OwnWakeMark, wakeSignal, cancelled))
                        {
                            if (cancelled) throw new OperationCanceledException(cancellationToken);
                            throw;
                        }
                    }
                }

                // Again resubmits the same native call with a fresh completion that carries no use
                // owner or refusal flag. Callers keep ending the use through the completion they
                // passed in. The wake registration was disposed just above, so a late cancel
                // cannot wake the new completion through the old one.
                completion = completion.Again();
            }
        }

        /// <summary>
        ///     The wakeable operation's token-to-wake registration, or an
        ///     empty one for a call the token does not wake.
        /// </summary>
        /// <remarks>
        ///     Cancelling the token posts one wake command to the pump; a completion
        ///     whose answer has already arrived is left alone.
        /// </remarks>
        private CancellationTokenRegistration WakeOnCancel(
            ConsumerCompletion completion, bool wakeable, CancellationToken cancellationToken)
        {
            if (!wakeable || !cancellationToken.CanBeCanceled)
                return default;

            return cancellationToken.Register(() => _pump.PostAfterDrain(() =>
            {
                // A completion whose answer already arrived gets no wake mark, so a late cancel
                // does not retry it.
                if (completion.HasArrived) return;

                completion.OwnWakeMark = OwnWake();
            }));
        }

        // ------------------------------------------------------------------
        //  Poll
        // ------------------------------------------------------------------

        /// <summary>
        ///     Finishes one poll: copies the answered batch into managed records and
        ///     releases the native batch.
        /// </summary>
        /// <remarks>
        ///     A cancelled poll discards the batch and seeks back to its first
        ///     positions. A deserialization failure seeks the undelivered remainder
        ///     back; messages copied before the failing one still return, and the
        ///     failure is thrown only when none were.
        /// </remarks>
        private async Task<ConsumerRecords<TKey, TValue>> CompletePoll<TKey, TValue>(
            ConsumerCompletion<nint> completion, AsyncDeserializerCall<TKey> key,
            AsyncDeserializerCall<TValue> value, MockRecordSlots<TKey, TValue> slots,
            CancellationToken cancellationToken)
        {
            ConsumerRecords<TKey, TValue> records = null;
            ExceptionDispatchInfo slotCopyFailure = null;
            nint rawRecords;
            try
            {
                try
                {
                    rawRecords = await Outcome(
                            completion, AsyncOperation.Poll, cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (Exception) when (_reporter.HasKeptCallbacks)
                {
                    await KeepKeptError().ConfigureAwait(false);
                    throw;
                }

                // A poll never throws a callback failure itself. It keeps the failure for the next
                // call, and a following poll rethrows it wrapped as a poll failure, so this batch
                // can still be delivered.
                if (_reporter.HasKeptCallbacks) await KeepKeptError().ConfigureAwait(false);

                HoldRecords();
                if (slots != null)
                {
                    try { records = ConsumerRecordsMarshal.CopyOut(rawRecords, slots); }
                    catch (Exception ex) { slotCopyFailure = ExceptionDispatchInfo.Capture(ex); }
                }
            }
            finally { ExitUse(completion.UseOwner); }

            RecordDeserializationException failure = null;
            IReadOnlyList<KeyValuePair<TopicPartition, long>> rewind =
                Array.Empty<KeyValuePair<TopicPartition, long>>();
            IReadOnlyList<KeyValuePair<TopicPartition, long>> dropped = null;
            SafeConsumerRecordsHandle decoded = null;
            AsyncCopyOut<TKey, TValue> copy = null;
            try
            {
                if (!cancellationToken.IsCancellationRequested && slots is null)
                {
                    if (key.Inner is null || value.Inner is null)
                    {
                        copy = new AsyncCopyOut<TKey, TValue>();
                        // Taken when either side lacks a synchronous deserializer. The records,
                        // the failure and the rewind positions all come from the async copy.
                        await ConsumerRecordsMarshal.CopyOutAsync(
                                rawRecords, key, value, copy, cancellationToken)
                            .ConfigureAwait(false);
                        records = copy.Records;
                        failure = copy.Error;
                        rewind = copy.Rewind;
                    }
                    else if (key.InnerWithMemory is null
                             && value.InnerWithMemory is null)
                    {
                        records = ConsumerRecordsMarshal.CopyOut(
                            rawRecords, key.Inner, key.InnerWithHeaders,
                            value.Inner, value.InnerWithHeaders, out failure, out rewind);
                    }
                    else
                    {
                        records = ConsumerRecordsMarshal.CopyOut(
                            rawRecords, key.Inner, key.InnerWithHeaders,
                            key.InnerWithMemory, value.Inner,
                            value.InnerWithHeaders, value.InnerWithMemory,
                            ref decoded, out failure, out rewind);
                    }
                }

                // Checked again after decoding, so a token cancelled during the async decode also
                // drops the batch. The first position of every partition is captured before the
                // native batch is released.
                if (cancellationToken.IsCancellationRequested && slots is null)
                    dropped = ConsumerRecordsMarshal.FirstPositions(rawRecords);
            }
            finally
            {
                // Runs whether decoding finished, threw or was skipped, so the native batch is
                // always released. It also frees whichever managed buffer owns decoded bytes: the
                // memory-aware copy's handle first, otherwise the async copy's batch.
                await ReleaseRecordsAsync(rawRecords, decoded ?? copy?.Batch).ConfigureAwait(false);
            }

            // A failed slot copy is rethrown only now, after the use was exited and the batch
            // released.
            slotCopyFailure?.Throw();

            // Mock slot records are kept when cancelled; only a cancelled poll with no records
            // throws.
            if (slots is not null && cancellationToken.IsCancellationRequested
                && records.Count() is 0)
                throw new OperationCanceledException(cancellationToken);

            // A poll cancelled after its wait ended discards the batch and seeks
            // back to where it began.
            if (dropped != null)
            {
                await SeekBackAsync(dropped, completion.UseOwner).ConfigureAwait(false);
                throw new OperationCanceledException(cancellationToken);
            }

            if (failure != null)
            {
                // Messages copied successfully before the failing one still return.
                await SeekBackAsync(rewind, completion.UseOwner).ConfigureAwait(false);
                // A batch whose decoding failed part-way still returns the records copied before
                // the failure; the failure is dropped here. Because the remainder was rewound, the
                // failing record comes first on a later poll. There nothing precedes it, so the
                // failure is thrown then. Example: records 0–4 where 3 fails return 0–2, and
                // offset 3 is fetched again.
                if (records.Count() is 0) throw failure;
            }

            return records;
        }

        /// <summary>
        ///     Seeks the undelivered remainder back to its first position,
        ///     one native call per partition; a seek that fails is traced.
        /// </summary>
        private async Task SeekBackAsync(
            IReadOnlyList<KeyValuePair<TopicPartition, long>> positions, int pollOwner)
        {
            if (positions.Count is 0) return;

            int owner;
            // With no poll owner the seek enters as an ordinary owned use. If entering fails,
            // every position is only traced and none is rewound.
            try { owner = EnterUse(pollOwner is 0 ? UseKind.Owned : UseKind.Closing, pollOwner); }
            catch (Exception ex)
            {
                TraceSeekBackFailures(positions, ex);
                return;
            }
            try
            {
                foreach (var position in positions)
                {
                    try
                    {
                        // Seeks run one partition at a time. A failed seek is traced and the loop
                        // moves on to the remaining partitions.
                        _ = await Start(s_void, (arguments, opaque) =>
                        {
                            ConsumerSeekWithOffsetCb(_handle,
                                arguments.TopicPartition(position.Key.Topic(), position.Key.Partition()),
                                position.Value, ConsumerCompletion.Void, opaque);
                        }, null).Result.ConfigureAwait(false);
                    }
                    catch (Exception ex)
                        { TraceSeekBackFailure(position.Key, position.Value, ex); }
                }
            }
            finally { ExitUse(owner); }
        }

        // ------------------------------------------------------------------
        //  Close
        // ------------------------------------------------------------------

        /// <summary>Closes once and reports a failure as a cancellation when the caller's token was cancelled.</summary>
        private async Task CloseAsync(CloseOptions option, int thread, CancellationToken cancellationToken)
        {
            try { await CloseOnceAsync(option, thread).ConfigureAwait(false); }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                // Any close failure under a cancelled token is reported as the cancellation. A
                // close that completed is not undone when the token is checked below.
                throw new OperationCanceledException(cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>One close runs at a time under the close gate; a close arriving after it finds the consumer already closed.</summary>
        private async Task CloseOnceAsync(CloseOptions option, int thread)
        {
            // Allocated before the gate and destroyed only after the gate is released, so the
            // native options outlive the whole close.
            nint options = option == null ? IntPtr.Zero : NewCloseOptions(option);
            try
            {
                await _closeGate.WaitAsync().ConfigureAwait(false);
                var destroyedBefore = _destroyed;
                try
                {
                    if (TryBeginExplicitClose(thread))
                    {
                        // Kept for the explicit close's own rethrow, and put back
                        // only when the close is refused.
                        var heldBeforeTheClose = _reporter.TakeKeptForTheNextCall();
                        try
                        {
                            var error = await CloseOnThePumpAsync(options).ConfigureAwait(false);
                            // If the close is refused, the failure taken above is put back for the
                            // next call before the refusal propagates.
                            try { ReopenIfRefused(ref error); }
                            catch
                            {
                                _reporter.KeepForTheNextCall(heldBeforeTheClose);
                                throw;
                            }

                            // Calls still in flight finish against the closed consumer before
                            // teardown starts.
                            await _uses.WhenNone().ConfigureAwait(false);

                            await _reporter.WhenKeptCallbacksEnd().ConfigureAwait(false);

                            var kept = _reporter.TakeKeptError();
                            // A failure already kept for the next call outranks a callback failure
                            // collected during the close. Only one of them reaches the caller.
                            TearDownThenThrow(ref error, heldBeforeTheClose ?? kept);
                        }
                        finally { EndExplicitClose(); }
                    }
                }
                finally
                {
                    // Both close paths release the gate here. The destroyed state seen on entry
                    // tells a repeat close from the first one.
                    await ReleaseTheGateThenDisposeTheDeserializersAsync(destroyedBefore).ConfigureAwait(false);
                }
            }
            finally { DestroyCloseOptions(options); }
        }

        /// <summary>A close with no caller to report to: every failure is swallowed and the teardown runs regardless.</summary>
        private async Task DisposeOnThePumpAsync()
        {
            await _closeGate.WaitAsync().ConfigureAwait(false);
            var destroyedBefore = _destroyed;
            try
            {
                if (TryBeginClose())
                {
                    try
                    {
                        // A dispose wakes in-flight calls and waits for every use to end before it
                        // submits the close. An explicit close does the reverse: it closes first
                        // and then waits for the uses.
                        WakeForTheDispose(true);
                        try { await _uses.WhenNone().ConfigureAwait(false); }
                        finally { WakeForTheDispose(false); }

                        FreeError(await CloseOnThePumpAsync(IntPtr.Zero).ConfigureAwait(false));
                    }
                    catch (Exception) { }

                    // Runs even after a failed close, so teardown never overlaps a running
                    // callback.
                    await _reporter.WhenKeptCallbacksEnd().ConfigureAwait(false);

                    try { TearDown(); } catch (Exception) { }
                }
            }
            finally
            {
                await ReleaseTheGateThenDisposeTheDeserializersAsync(destroyedBefore).ConfigureAwait(false);
            }
        }

        /// <summary>Submits the close and blocks until it completes, returning its error.</summary>
        private nint CloseOnThePump()
        {
            // The returned error pointer belongs to the caller, to free or throw.
            var closed = new Completion<nint>(FreeError);
            SubmitClose(IntPtr.Zero, closed.Complete);
            closed.Wait(Timeout.InfiniteTimeSpan, out var payload);
            return payload;
        }

        private async Task<nint> CloseOnThePumpAsync(nint options)
        {
            var closed = new AsyncCompletion<nint>(FreeError);
            SubmitClose(options, closed.Complete);
            // No token: once submitted, the close is always awaited to the end.
            await closed.Wait(Timeout.InfiniteTimeSpan, CancellationToken.None)
                .ConfigureAwait(false);
            return closed.Payload;
        }

        /// <summary>
        ///     Submits the native close with the completion as the opaque,
        ///     freeing the opaque again when the submission throws.
        /// </summary>
        private void SubmitClose(nint options, Action<nint> complete)
        {
            // The handle keeps the completion delegate alive while the native close runs. It is
            // freed here only when submission throws, because the native side then never received
            // it.
            nint closeOpaque = GCHandle.ToIntPtr(GCHandle.Alloc(complete));
            try
            {
                if (options == IntPtr.Zero)
                    ConsumerCloseCb(_handle, s_closed, closeOpaque);
                else
                    ConsumerCloseWithOptionsCb(_handle, options, s_closed, closeOpaque);
            }
            catch
            {
                GCHandle.FromIntPtr(closeOpaque).Free();
                throw;
            }
        }

        /// <summary>
        ///     The native close's callback: frees the rooted completion delegate and hands it the
        ///     close's error, which it then owns.
        /// </summary>
        private static void OnClosed(nint error, nint opaque)
        {
            // Nothing may unwind into the native caller.
            try
            {
                var handle = GCHandle.FromIntPtr(opaque);
                var complete = (Action<nint>)handle.Target;
                handle.Free();
                complete(error);
            }
            catch (Exception)
            {
            }
        }
    }
}
