/*
 * Wraps a native Kafka producer, or its mock counterpart, in a managed object. Creation validates
 * the configuration, builds the native client, converts it to a producer handle and starts a
 * completion thread that drains native callbacks. Most operations submit a native callback-style
 * call that carries a GCHandle to a managed completion, which a static callback frees and invokes;
 * the caller then waits on it either synchronously or as a Task. On the mock, and from inside
 * callbacks, some operations call the blocking native form directly instead. Every touch of the
 * handle is bracketed by EnterUse/ExitUse, so teardown can wait for in-flight users before the
 * handle is destroyed, and serializers are disposed only after pending failure callbacks finish.
 */
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;
using Confluent.Kafka.Producer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Confluent.Kafka.Internal
{
    internal sealed partial class NativeProducer : IDisposable, IAsyncDisposable
    {
        internal const string CompletionThreadName = "confluent-kafka-producer-completion";
        internal const string PumpThreadName = "confluent-kafka-producer-pump";
        private const string RecordNotBuilt = "The producer record could not be built.";
        internal const string ConstructionFailedMessage = "Failed to construct kafka producer";
        /// <summary>
        /// Config key read by MaxBlockMsOf; when it is absent or unparsable, the 60000 ms default
        /// below is used instead.
        /// </summary>
        private const string MaxBlockMsConfig = "max.block.ms";
        private const long DefaultMaxBlockMs = 60000L;
        private const string FlushInCallbackMessage = "KafkaProducer.flush() invocation inside a callback is not permitted because it may lead to deadlock.";
        /// <summary>
        /// Placeholder {0} receives _maxBlockMs and {1} the operation name; CallbackWaitTimeout
        /// fills both with the invariant culture.
        /// </summary>
        private const string CallbackWaitTimeoutMessage = "Timeout expired after {0}ms while awaiting {1} from a send() callback, which blocks the producer's completion thread";
        private const string AsyncCallbackWaitTimeoutMessage = "Timeout expired after {0}ms while awaiting {1} from an async send() callback, whose own report it waits for";
        private const string CloseNegativeTimeoutMessage = "The timeout cannot be negative.";
        private const string ClosedMessage = "Cannot perform operation after producer has been closed";
        private const string MockClosedMessage = "MockProducer is already closed.";
        private const string CloseInCallbackMessage = "Overriding close timeout {0} ms to 0 ms in order to prevent useless blocking due to self-join. This means you have incorrectly invoked close with a non-zero timeout from the producer call-back.";

        /// <summary>
        /// Operation names that appear only in timeout messages built by CallbackWaitTimeout, so a
        /// timed-out transactional wait names the request it was waiting on.
        /// </summary>
        private const string InitTransactionsOperation = "InitProducerId";
        private const string BeginTransactionOperation = "beginTransaction";
        private const string SendOffsetsOperation = "AddOffsetsToTxn";
        private const string CommitTransactionOperation = "EndTxn(true)";
        private const string AbortTransactionOperation = "EndTxn(false)";

        /// <summary>
        /// Static, stateless entry points handed to native code as function pointers; keeping them
        /// in static fields keeps the delegates reachable for the process lifetime. Per-call state
        /// travels separately as the GCHandle passed in the opaque argument.
        /// </summary>
        private static readonly NativeMethods.ProducerVoidCallback s_voidCompletion = new NativeMethods.ProducerVoidCallback(OnVoidCompletion);
        private static readonly NativeMethods.ProducerListCallback s_listCompletion = new NativeMethods.ProducerListCallback(OnListCompletion);

        private readonly SafeProducerHandle _handle;
        private readonly CompletionThread _completion;
        private readonly DeliveryReporter _reporter;
        private readonly long _maxBlockMs;
        private readonly SerdeDisposal _serdes;
        /// <summary>
        /// Closed flag: 0 while open, 1 once closing has begun. It is set by TryBeginClose's
        /// compare-exchange or by Start when registration fails, and it is read with Volatile
        /// everywhere.
        /// </summary>
        private int _closed;
        /// <summary>
        /// Managed copies of injected mock errors. Flush and send errors are mirrored here so that
        /// CompletePending and MockSendRefusal can act on them without a native call.
        /// </summary>
        private Exception _mockFlushError;
        private Exception _mockSendError;
        private bool _mockFenced;
        /// <summary>
        /// Close error for the mock is held only on the managed side; CloseWithin and
        /// CloseWithCallbackWithin raise it before TryBeginClose, so the producer stays open.
        /// </summary>
        private Exception _mockCloseError;
        /// <summary>
        /// Counts callers currently using the native handle. TearDown waits for this count to reach
        /// zero and then marks it destroyed, after which the drain loop's TryEnterUnlessDestroyed
        /// fails.
        /// </summary>
        private readonly HandleUses _uses = new HandleUses();
        private readonly FutureFailure.PendingCallbacks _failureCallbacks = new FutureFailure.PendingCallbacks();
        /// <summary>
        /// Starts completed so that waiting before destruction returns at once; AfterDestroy
        /// replaces it with the real serializer-disposal task.
        /// </summary>
        private Task _serializersDisposed = Task.CompletedTask;
        /// <summary>
        /// Serializes MockSetSendError and MockSetFlushError, so the native error and its managed
        /// copy are updated together.
        /// </summary>
        private readonly object _mockErrorGate = new object();

        private delegate void BlockingCall(ref nint outErr);
        private delegate T MockCall<T>(nint mock, ref nint outErr);
        private delegate void MockErrorSetter(nint mock, nint error, ref nint outErr);
        private delegate sbyte MockFlagReader(nint mock, ref nint outErr);

        /// <summary>
        /// The _uses field initializer has already run here, so DrainOf captures a live counter.
        /// The reporter shares the completion thread, and AfterDestroy is registered to run once
        /// the handle is finally destroyed.
        /// </summary>
        private NativeProducer(SafeProducerHandle handle, string completionThreadName, long maxBlockMs, SerdeDisposal serdes)
        {
            _handle = handle;
            _maxBlockMs = maxBlockMs;
            _serdes = serdes;
            _completion = new CompletionThread(completionThreadName, DrainOf(handle, _uses));
            _reporter = new DeliveryReporter(handle, _completion);
            handle.ReleaseAfterDestroy(AfterDestroy);
        }

        /// <summary>
        /// Throws once closing has begun, so callers cannot obtain the handle after close even
        /// though the field itself stays set.
        /// </summary>
        internal SafeProducerHandle Handle
        {
            get
            {
                ThrowIfClosed();
                return _handle;
            }
        }

        internal FutureFailure.PendingCallbacks FailureCallbacks => _failureCallbacks;

        private bool IsMock => _handle is SafeMockProducerHandle;

        /// <summary>
        /// True on the completion thread, or while the reporter is running an async callback; flush
        /// and close use this to avoid waiting on work that the current callback itself would hold
        /// up.
        /// </summary>
        private bool InCallback => _completion.IsCurrentThread || _reporter.InAsyncCallback;

        /// <summary>
        /// On the completion thread the wait is capped at max.block.ms, so a call made from a
        /// callback ends in a timeout error instead of waiting without limit; on any other thread
        /// it waits indefinitely.
        /// </summary>
        private TimeSpan WaitTimeout => _completion.IsCurrentThread ? MaxBlock : Timeout.InfiniteTimeSpan;

        /// <summary>
        /// Used by operations that wait for delivery reports, such as flush, commit and abort;
        /// unlike WaitTimeout it is also capped inside an async callback, whose own report such a
        /// wait would include.
        /// </summary>
        private TimeSpan ReportWaitTimeout =>
            _completion.IsCurrentThread || _reporter.InAsyncCallback ? MaxBlock : Timeout.InfiniteTimeSpan;

        /// <summary>
        /// Clamps to int.MaxValue milliseconds before conversion; for example the default 60000
        /// becomes a 60-second TimeSpan.
        /// </summary>
        private TimeSpan MaxBlock => TimeSpan.FromMilliseconds(Math.Min(_maxBlockMs, int.MaxValue));

        private string CallbackWaitFormat =>
            _completion.IsCurrentThread ? CallbackWaitTimeoutMessage : AsyncCallbackWaitTimeoutMessage;

        /// <summary>
        /// Synchronous construction: prepare and validate the configs, build the serde disposal,
        /// create the native client, then convert and start it. Each failure path disposes the
        /// serdes built so far before rethrowing.
        /// </summary>
        internal static NativeProducer Create(
            IReadOnlyCollection<KeyValuePair<string, object>> configs,
            string completionThreadName = CompletionThreadName,
            ConfiguredSerdes serdes = null)
        {
            IReadOnlyList<KeyValuePair<string, string>> prepared = ClientConfigs.Prepare(configs, ClientKind.Producer);
            nint client;
            SerdeDisposal disposal;
            using (ConfigMarshal.ValidatedConfig validated = ConfigMarshal.Validate(prepared, ClientKind.Producer))
            {
                // Serdes are built before the client so that construction failures can dispose
                // them; a null serdes argument leaves the disposal null.
                disposal = serdes != null ? serdes.Build() : null;
                try
                {
                    client = validated.CreateClient();
                }
                catch (KafkaException e) when (e.Message == ConstructionFailedMessage)
                {
                    // A failure that carries the construction-failed message disposes through the
                    // built disposal, at most once.
                    disposal?.DisposeOnce();
                    throw;
                }
                catch
                {
                    // Any other failure disposes through the configured serdes object rather than
                    // the disposal instance.
                    if (serdes != null)
                    {
                        serdes.DisposeBuilt();
                    }
                    throw;
                }
            }

            // The validated config has been disposed by this point; a failure in Started still
            // owns the disposal, so it is disposed here.
            try
            {
                return Started(client, completionThreadName, prepared, disposal);
            }
            catch
            {
                disposal?.DisposeOnce();
                throw;
            }
        }

        /// <summary>
        /// Prepares and validates on the calling thread, then passes ownership of the validated
        /// config to the private overload below, which disposes it on every path.
        /// </summary>
        internal static Task<NativeProducer> CreateAwaited(
            IReadOnlyCollection<KeyValuePair<string, object>> configs,
            string completionThreadName,
            ConfiguredSerdes serdes,
            CancellationToken cancellationToken)
        {
            IReadOnlyList<KeyValuePair<string, string>> prepared = ClientConfigs.Prepare(configs, ClientKind.Producer);
            return CreateAwaited(ConfigMarshal.Validate(prepared, ClientKind.Producer), prepared, completionThreadName, serdes, cancellationToken);
        }

        /// <summary>
        /// The awaited form of Create. It owns validated and disposes it on every path, before the
        /// producer is started. The client is created on the thread pool, off the caller. A cancel
        /// is honoured until the client exists; after that the producer is started and returned.
        /// </summary>
        private static Task<NativeProducer> CreateAwaited(
            ConfigMarshal.ValidatedConfig validated,
            IReadOnlyList<KeyValuePair<string, string>> prepared,
            string completionThreadName,
            ConfiguredSerdes serdes,
            CancellationToken cancellationToken)
        {
            return ConfigMarshal.CreateClientAwaited(
                validated, serdes, ConstructionFailedMessage,
                (classPointer, disposal) => Started(classPointer, completionThreadName, prepared, disposal),
                cancellationToken);
        }

        /// <summary>
        /// Turns a native client pointer into a started producer. If the producer view cannot be
        /// obtained, the client is destroyed here, because no handle owns it yet.
        /// </summary>
        private static NativeProducer Started(
            nint classPointer,
            string completionThreadName,
            IReadOnlyList<KeyValuePair<string, string>> prepared,
            SerdeDisposal disposal)
        {
            nint error = IntPtr.Zero;
            nint producerPointer = NativeMethods.KafkaProducerAsProducer(classPointer, ref error);
            // Any error from destroying the client is freed and discarded, so the exception thrown
            // is always the original conversion error.
            if (error != IntPtr.Zero)
            {
                nint destroyError = IntPtr.Zero;
                NativeMethods.KafkaProducerDestroy(classPointer, ref destroyError);
                FreeError(ref destroyError);
                KafkaException.ThrowIfFfiFailed(ref error);
            }
            // The handle owns both the producer pointer and the client pointer from here on;
            // max.block.ms comes from the prepared configs.
            NativeProducer producer = Start(
                new SafeKafkaProducerHandle(producerPointer, classPointer),
                completionThreadName,
                MaxBlockMsOf(prepared),
                disposal);
            // Logged only after a producer has started successfully.
            PreviewWarning.Log();
            return producer;
        }

        /// <summary>
        /// Builds a mock producer; autoComplete is passed as 1 or 0. The mock always uses the 60000
        /// ms default block time and has no serdes to dispose.
        /// </summary>
        internal static NativeProducer CreateMock(bool autoComplete = true, string completionThreadName = CompletionThreadName)
        {
            nint error = IntPtr.Zero;
            nint mock = NativeMethods.MockProducerWithAutoComplete((sbyte)(autoComplete ? 1 : 0), ref error);
            // A failure here happens before any mock exists, so there is nothing to destroy.
            KafkaException.ThrowIfFfiFailed(ref error);
            nint producerPointer = NativeMethods.MockProducerAsProducer(mock, ref error);
            // The mock is destroyed on conversion failure because no handle owns it yet; the
            // destroy error is freed so that the conversion error is the one reported.
            if (error != IntPtr.Zero)
            {
                nint destroyError = IntPtr.Zero;
                NativeMethods.MockProducerDestroy(mock, ref destroyError);
                FreeError(ref destroyError);
                KafkaException.ThrowIfFfiFailed(ref error);
            }
            // The mock handle keeps both pointers, so CallMock can reach the mock's own API
            // through DangerousAddRefClass.
            return Start(new SafeMockProducerHandle(producerPointer, mock), completionThreadName, DefaultMaxBlockMs, null);
        }

        /// <summary>
        /// The returned task also waits for pending failure callbacks, via _failureCallbacks.After,
        /// once the native flush completes.
        /// </summary>
        internal Task FlushWithCallback(CancellationToken cancellationToken = default)
        {
            return _failureCallbacks.After(FlushNativeWithCallback(cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Chooses between three forms of flush. The mock flushes with the blocking call while the
        /// completion thread is draining, and completes its pending records directly when called
        /// from a callback. The real producer refuses to flush from a callback; everywhere else the
        /// native flush is queued with a completion.
        /// </summary>
        private Task FlushNativeWithCallback(CancellationToken cancellationToken)
        {
            ThrowIfClosed();
            cancellationToken.ThrowIfCancellationRequested();
            if (IsMock)
            {
                if (_completion.IsDraining)
                {
                    // While draining, the blocking mock flush runs on the calling thread, and its
                    // outcome is wrapped in a task.
                    return FlushBlockingAsTask();
                }
                if (InCallback)
                {
                    // A mock flush inside a callback completes queued records one by one instead
                    // of waiting for a flush report.
                    return CompletePendingAsTask();
                }
            }
            else if (InCallback)
            {
                // Returned as a faulted task rather than thrown, so an async caller observes it
                // when awaiting.
                return Task.FromException(FlushInCallback());
            }

            // Timeout and message format are captured here, on the caller's thread, because the
            // properties depend on which thread is current and the later await may resume
            // elsewhere.
            TimeSpan timeout = ReportWaitTimeout;
            string format = CallbackWaitFormat;
            // The FreeError argument lets the completion release a native error that arrives after
            // the waiter has stopped listening.
            AsyncCompletion<nint> done = new AsyncCompletion<nint>(FreeError);
            // The completion delegate is pinned by a GCHandle inside Submit and freed by
            // OnVoidCompletion when the native flush reports.
            Submit(new Action<nint>(done.Complete), opaque =>
                NativeMethods.ProducerFlushCb(_handle, s_voidCompletion, opaque));
            return AwaitVoid(done, timeout, format, "flush", cancellationToken);
        }

        internal Task<IReadOnlyList<PartitionInfo>> PartitionsForWithCallback(string topic, CancellationToken cancellationToken = default)
        {
            if (topic == null)
            {
                throw new ArgumentNullException(nameof(topic));
            }
            ThrowIfClosed();
            ValidatePartitionsForTopic(topic);
            cancellationToken.ThrowIfCancellationRequested();
            // On the mock's completion thread the lookup uses the blocking native call, since a
            // queued request would need that same thread to deliver its result.
            if (IsMock && _completion.IsCurrentThread)
            {
                return PartitionsForBlockingAsTask(topic);
            }

            // Metadata lookups do not wait for delivery reports, so they use the plain
            // WaitTimeout.
            TimeSpan timeout = WaitTimeout;
            string format = CallbackWaitFormat;
            // The payload is a native list paired with a native error; FreeListPayload releases
            // both if the result is never consumed.
            AsyncCompletion<(nint, nint)> done = new AsyncCompletion<(nint, nint)>(FreeListPayload);
            // The UTF-8 copy of the topic stays pinned only while the native request is submitted.
            using (Utf8Marshal.PinnedUtf8String pinned = Utf8Marshal.Pin(topic))
            {
                nint topicPointer = pinned.Pointer;
                Submit(
                    new Action<nint, nint>((value, error) => done.Complete((value, error))),
                    opaque => NativeMethods.ProducerPartitionsForCb(_handle, topicPointer, s_listCompletion, opaque));
            }
            return AwaitPartitions(done, timeout, format, topic, cancellationToken);
        }

        /// <summary>
        /// Starts a send whose first stage is returned as a ValueTask. The use bracket covers only
        /// the submission, not the later delivery.
        /// </summary>
        internal ValueTask<AsyncKafkaFuture<RecordMetadata>> SendViaPump(
            SerializedProducerRecord record,
            ICallback callback,
            CancellationToken cancellationToken = default,
            IAsyncCallback asyncCallback = null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Entered after the cancellation check, so a cancelled call never touches the use
            // counter.
            EnterUse();
            try
            {
                AsyncDeliveryState state = new AsyncDeliveryState(
                    _reporter, callback, asyncCallback, record.Topic, record.Partition.GetValueOrDefault(RecordMetadata.UNKNOWN_PARTITION), cancellationToken);
                // Mock deliveries are kept until the handle is destroyed.
                KeepIfMock(state);
                nint error = IntPtr.Zero;
                // A false return with no native error still means that the record was not built,
                // so an InvalidOperationException follows.
                if (!state.Send(_handle, in record, ref error))
                {
                    KafkaException.ThrowIfFfiFailed(ref error);
                    throw new InvalidOperationException(RecordNotBuilt);
                }
                return state.FirstStage();
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// Synchronous send that returns a managed future completed later by the delivery reporter.
        /// The native future is destroyed immediately, because only the managed future is handed
        /// back to the caller.
        /// </summary>
        internal KafkaFuture<RecordMetadata> Send(SerializedProducerRecord record, ICallback callback)
        {
            EnterUse();
            try
            {
                KafkaFutureImpl<RecordMetadata> future = KafkaFutureImpl<RecordMetadata>.ForSend();
                DeliveryState state = new DeliveryState(_reporter, future, callback, record.Topic, record.Partition.GetValueOrDefault(RecordMetadata.UNKNOWN_PARTITION));
                KeepIfMock(state);
                nint error = IntPtr.Zero;
                nint nativeFuture;
                bool sent;
                try
                {
                    // If marshalling throws, the delivery state is released before rethrowing,
                    // because no native send holds it yet.
                    nativeFuture = ProducerSendMarshal.Send(_handle, in record, state, ref error, out sent);
                }
                catch
                {
                    state.Release();
                    throw;
                }
                // Destroyed on every path, including when the send was not made.
                DeliveryState.DestroyFuture(nativeFuture);
                // Not sent means that the native side holds no reference to the state, so it is
                // released before the error is raised.
                if (!sent)
                {
                    state.Release();
                    KafkaException.ThrowIfFfiFailed(ref error);
                    throw new InvalidOperationException(RecordNotBuilt);
                }
                // Sent but with an error: the state is kept until the handle is destroyed instead
                // of being released, because the native send has already taken it.
                if (error != IntPtr.Zero)
                {
                    state.KeepUntilDestroy();
                    KafkaException.ThrowIfFfiFailed(ref error);
                }
                return future;
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// Mock delivery states are kept until the handle is destroyed, not released on completion.
        /// </summary>
        private void KeepIfMock(DeliveryState state)
        {
            if (IsMock)
            {
                state.KeepUntilDestroy();
            }
        }

        /// <summary>
        /// Blocking flush. The choice of form matches FlushNativeWithCallback, but here errors are
        /// thrown and the wait is synchronous, bounded by ReportWaitTimeout.
        /// </summary>
        internal void Flush()
        {
            ThrowIfClosed();
            if (IsMock)
            {
                if (_completion.IsDraining)
                {
                    FlushBlocking();
                    return;
                }
                if (InCallback)
                {
                    CompletePending();
                    return;
                }
            }
            else if (InCallback)
            {
                throw FlushInCallback();
            }

            // The true argument makes WaitQueued use ReportWaitTimeout, because flush waits for
            // delivery reports.
            Completion<nint> done = new Completion<nint>(FreeError);
            nint error = WaitQueued(
                done,
                new Action<nint>(done.Complete),
                opaque => NativeMethods.ProducerFlushCb(_handle, s_voidCompletion, opaque),
                "flush",
                true);
            KafkaException.ThrowIfFfiFailed(ref error);
        }

        internal IReadOnlyList<PartitionInfo> PartitionsFor(string topic)
        {
            if (topic == null)
            {
                throw new ArgumentNullException(nameof(topic));
            }
            ThrowIfClosed();
            ValidatePartitionsForTopic(topic);
            // Same rule as the callback form: on the mock's completion thread the blocking native
            // lookup is used.
            if (IsMock && _completion.IsCurrentThread)
            {
                return PartitionsForBlocking(topic);
            }

            Completion<(nint, nint)> done = new Completion<(nint, nint)>(FreeListPayload);
            (nint, nint) payload;
            using (Utf8Marshal.PinnedUtf8String pinned = Utf8Marshal.Pin(topic))
            {
                nint topicPointer = pinned.Pointer;
                payload = WaitQueued(
                    done,
                    new Action<nint, nint>((value, error) => done.Complete((value, error))),
                    opaque => NativeMethods.ProducerPartitionsForCb(_handle, topicPointer, s_listCompletion, opaque),
                    MetadataOf(topic),
                    false);
            }
            // Consumes the payload: it throws on a native error, otherwise copies out and destroys
            // the list, or returns an empty list when the list is null.
            return PartitionsOf(payload);
        }

        /// <summary>
        /// Only the real producer rejects a topic containing NUL; the mock accepts it unchanged.
        /// </summary>
        private void ValidatePartitionsForTopic(string topic)
        {
            if (!IsMock)
            {
                NativeStrings.Validate(
                    topic,
                    "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    "topic");
            }
        }

        /// <summary>
        /// The use bracket covers only the native call; the error is checked afterwards, and a null
        /// metrics pointer yields an empty dictionary.
        /// </summary>
        internal IReadOnlyDictionary<MetricName, IMetric> Metrics()
        {
            nint error = IntPtr.Zero;
            EnterUse();
            nint metrics;
            try
            {
                metrics = NativeMethods.ProducerMetrics(_handle, ref error);
            }
            finally
            {
                ExitUse();
            }
            KafkaException.ThrowIfFfiFailed(ref error);
            if (metrics != IntPtr.Zero)
            {
                // The native metrics object is destroyed once its contents have been copied into
                // managed objects.
                return MetricsViewMarshal.CopyOutAndDestroy(metrics);
            }
            return new Dictionary<MetricName, IMetric>();
        }

        /// <summary>
        /// Returns true when the mock had a pending record to complete; CompletePending loops on
        /// this until it returns false.
        /// </summary>
        internal bool MockCompleteNext()
        {
            return CallMock<sbyte>((nint mock, ref nint outErr) => NativeMethods.MockProducerCompleteNext(mock, ref outErr)) != 0;
        }

        /// <summary>
        /// A null exception completes the next record successfully instead of failing it.
        /// </summary>
        internal bool MockErrorNext(Exception exception)
        {
            if (exception == null)
            {
                return MockCompleteNext();
            }
            return CallMock<sbyte>((nint mock, ref nint outErr) =>
                NativeMethods.MockProducerErrorNext(mock, ManagedExceptionCarrier.ToError(exception), ref outErr)) != 0;
        }

        /// <summary>
        /// The history list is freed in the finally block even when reading its size fails; a null
        /// history counts as zero.
        /// </summary>
        internal int MockHistoryCount()
        {
            nint history = CallMock<nint>((nint mock, ref nint outErr) => NativeMethods.MockProducerHistory(mock, ref outErr));
            nint error = IntPtr.Zero;
            int count;
            try
            {
                count = history == IntPtr.Zero ? 0 : NativeMethods.ListSize(history, ref error);
            }
            finally
            {
                FreeList(history);
            }
            KafkaException.ThrowIfFfiFailed(ref error);
            return count;
        }

        internal void MockClear()
        {
            CallMock<int>((nint mock, ref nint outErr) =>
            {
                NativeMethods.MockProducerClear(mock, ref outErr);
                return 0;
            });
        }

        /// <summary>
        /// Reports closed without a native call once _closed is set. If close begins during the
        /// call, the resulting IllegalStateException is also read as closed.
        /// </summary>
        internal bool MockClosed()
        {
            if (Volatile.Read(ref _closed) != 0)
            {
                return true;
            }
            try
            {
                return CallMock<sbyte>((nint mock, ref nint outErr) => NativeMethods.MockProducerClosed(mock, ref outErr)) != 0;
            }
            catch (IllegalStateException) when (Volatile.Read(ref _closed) != 0)
            {
                return true;
            }
        }

        internal bool MockFlushed()
        {
            return CallMock<sbyte>((nint mock, ref nint outErr) => NativeMethods.MockProducerFlushed(mock, ref outErr)) != 0;
        }

        /// <summary>
        /// The overload with no timeout passes null, which SubmitClose maps to the native close
        /// without a timeout.
        /// </summary>
        internal Task CloseWithCallback(CancellationToken cancellationToken = default)
        {
            return CloseWithCallbackWithin(null, cancellationToken);
        }

        /// <summary>
        /// The timeout is converted to whole milliseconds by CloseTimeoutMs, which also rejects
        /// negative values for the real producer.
        /// </summary>
        internal Task CloseWithCallback(TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            return CloseWithCallbackWithin(CloseTimeoutMs(timeout), cancellationToken);
        }

        internal void Close()
        {
            CloseWithin(null);
        }

        internal void Close(TimeSpan timeout)
        {
            CloseWithin(CloseTimeoutMs(timeout));
        }

        /// <summary>
        /// Flushes an open mock first, then closes once; later calls return immediately. Close
        /// errors are swallowed, but the call still waits for failure callbacks and serializer
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            FlushOpenMock();
            // Only the first caller to win the compare-exchange continues; a second Dispose, or a
            // Dispose after Close, does nothing.
            if (!TryBeginClose())
            {
                return;
            }
            // Inside a callback, close is submitted with a zero timeout and teardown is deferred
            // to the completion thread, so nothing waits here.
            if (InCallback)
            {
                CloseFromCallback(null);
                return;
            }
            try
            {
                CloseAndTearDown(null);
            }
            catch (Exception)
            {
            }
            _failureCallbacks.Wait();
            WaitForTheSerializers();
        }

        /// <summary>
        /// Async counterpart of Dispose with the same order: mock flush, a single close, then
        /// waiting for failure callbacks and serializers.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await FlushOpenMockAsync().ConfigureAwait(false);
            if (!TryBeginClose())
            {
                return;
            }
            if (InCallback)
            {
                CloseFromCallback(null);
                return;
            }
            try
            {
                await CloseAndTearDownAsync(null).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            await _failureCallbacks.Snapshot().ConfigureAwait(false);
            await TheSerializersDisposed().ConfigureAwait(false);
        }

        /// <summary>
        /// Only an open mock is flushed before dispose, so its pending records complete; any flush
        /// error is ignored.
        /// </summary>
        private void FlushOpenMock()
        {
            if (!IsMock || Volatile.Read(ref _closed) != 0)
            {
                return;
            }
            try
            {
                Flush();
            }
            catch (Exception)
            {
            }
        }

        private async Task FlushOpenMockAsync()
        {
            if (!IsMock || Volatile.Read(ref _closed) != 0)
            {
                return;
            }
            try
            {
                await FlushWithCallback().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The message differs between the mock and the real producer; both raise
        /// IllegalStateException.
        /// </summary>
        internal void ThrowIfClosed()
        {
            if (Volatile.Read(ref _closed) != 0)
            {
                throw new IllegalStateException(IsMock ? MockClosedMessage : ClosedMessage);
            }
        }

        /// <summary>
        /// Missing or non-integer values fall back to 60000 ms; the text is parsed with the
        /// invariant culture.
        /// </summary>
        private static long MaxBlockMsOf(IReadOnlyList<KeyValuePair<string, string>> configs)
        {
            if (!long.TryParse(
                    ConfigMarshal.TextOf(configs, MaxBlockMsConfig),
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out long maxBlockMs))
            {
                return DefaultMaxBlockMs;
            }
            return maxBlockMs;
        }

        /// <summary>
        /// Constructs the producer and registers the completion thread's notify hook with the
        /// native handle; until this succeeds, native callbacks have no way to wake the drain loop.
        /// </summary>
        private static NativeProducer Start(SafeProducerHandle handle, string completionThreadName, long maxBlockMs, SerdeDisposal serdes)
        {
            NativeProducer producer = new NativeProducer(handle, completionThreadName, maxBlockMs, serdes);
            try
            {
                nint error = IntPtr.Zero;
                NativeMethods.ProducerSetCallbacksNotify(handle, CompletionThread.NotifyHook, producer._completion.NotifyOpaque, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            }
            catch
            {
                // Marked closed before teardown, so concurrent EnterUse calls fail instead of
                // touching a handle being destroyed.
                Interlocked.Exchange(ref producer._closed, 1);
                producer.TearDown();
                throw;
            }
            return producer;
        }

        /// <summary>
        /// Builds the drain function run by the completion thread. It holds the handle only weakly,
        /// so the thread does not keep it alive, and it returns 0 once the handle is collected or
        /// marked destroyed.
        /// </summary>
        private static Func<int> DrainOf(SafeProducerHandle handle, HandleUses uses)
        {
            WeakReference<SafeProducerHandle> weak = new WeakReference<SafeProducerHandle>(handle);
            return () =>
            {
                // TryEnterUnlessDestroyed counts this drain as a user, which makes TearDown wait
                // for it to finish before destruction.
                if (!weak.TryGetTarget(out SafeProducerHandle target) || !uses.TryEnterUnlessDestroyed())
                {
                    return 0;
                }
                try
                {
                    return ExecuteCallbacks(target);
                }
                finally
                {
                    // Wakes a waiting TearDown when this drain was the last user.
                    if (uses.Exit())
                    {
                        uses.Wake();
                    }
                }
            };
        }

        /// <summary>
        /// Runs queued native callbacks on the current thread and returns how many ran; a native
        /// error is thrown.
        /// </summary>
        private static int ExecuteCallbacks(SafeProducerHandle handle)
        {
            nint error = IntPtr.Zero;
            int executed = NativeMethods.ProducerExecuteCallbacks(handle, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            return executed;
        }

        private static void FreeError(nint error)
        {
            if (error != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(error);
            }
        }

        /// <summary>
        /// Frees the error and zeroes the variable, so it cannot be freed or thrown a second time.
        /// </summary>
        private static void FreeError(ref nint error)
        {
            FreeError(error);
            error = IntPtr.Zero;
        }

        /// <summary>
        /// The error from destroying the list is freed and ignored.
        /// </summary>
        private static void FreeList(nint list)
        {
            if (list != IntPtr.Zero)
            {
                nint error = IntPtr.Zero;
                NativeMethods.ListDestroy(list, ref error);
                FreeError(error);
            }
        }

        private static void FreeListPayload((nint, nint) payload)
        {
            FreeList(payload.Item1);
            FreeError(payload.Item2);
        }

        /// <summary>
        /// Item1 is the list and Item2 the error; on error the list is freed before throwing, so
        /// nothing leaks.
        /// </summary>
        private static IReadOnlyList<PartitionInfo> PartitionsOf((nint, nint) payload)
        {
            nint error = payload.Item2;
            if (error != IntPtr.Zero)
            {
                FreeList(payload.Item1);
                KafkaException.ThrowIfFfiFailed(ref error);
            }
            if (payload.Item1 != IntPtr.Zero)
            {
                return PartitionInfoListMarshal.CopyOutAndDestroy(payload.Item1);
            }
            return Array.Empty<PartitionInfo>();
        }

        private static string MetadataOf(string topic)
        {
            return "the metadata of topic " + topic;
        }

        /// <summary>
        /// Logs the refusal and returns a native-backed Kafka error for it. A failure to trace is
        /// ignored, so the error is still produced.
        /// </summary>
        private static Exception FlushInCallback()
        {
            try
            {
                Trace.TraceError(FlushInCallbackMessage);
            }
            catch (Exception)
            {
            }
            using (Utf8Marshal.PinnedUtf8String pinned = Utf8Marshal.Pin(FlushInCallbackMessage))
            {
                nint outErr = IntPtr.Zero;
                return CoreError(NativeMethods.ErrorKafkaMessage(pinned.Pointer, ref outErr), ref outErr);
            }
        }

        /// <summary>
        /// If creating the native error itself failed, that failure is thrown; otherwise the new
        /// error becomes an exception.
        /// </summary>
        private static Exception CoreError(nint error, ref nint outErr)
        {
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return KafkaException.FromFfiError(error, true);
        }

        /// <summary>
        /// Invoked by native code with the GCHandle created in SubmitOwned. The handle is freed
        /// before the completion runs, so a throwing completion does not leak it; exceptions are
        /// swallowed so none escapes back into the native caller.
        /// </summary>
        private static void OnVoidCompletion(nint error, nint opaque)
        {
            try
            {
                System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(opaque);
                Action<nint> completion = (Action<nint>)handle.Target;
                handle.Free();
                completion(error);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern as OnVoidCompletion for callbacks that deliver a value together with an
        /// error.
        /// </summary>
        private static void OnListCompletion(nint value, nint error, nint opaque)
        {
            try
            {
                System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(opaque);
                Action<nint, nint> completion = (Action<nint, nint>)handle.Target;
                handle.Free();
                completion(value, error);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pins the completion delegate and passes its GCHandle as the opaque argument. If
        /// submission throws, the handle is freed here, since the native callback that would free
        /// it will not run.
        /// </summary>
        private static void SubmitOwned(Delegate completion, Action<nint> submit)
        {
            System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(completion);
            try
            {
                submit(System.Runtime.InteropServices.GCHandle.ToIntPtr(handle));
            }
            catch
            {
                handle.Free();
                throw;
            }
        }

        /// <summary>
        /// A zero or negative timeout gets no warning, since nothing is overridden; null timeouts
        /// arrive here as long.MaxValue, so they warn.
        /// </summary>
        private static void TraceCloseOverride(long timeoutMs)
        {
            if (timeoutMs <= 0L)
            {
                return;
            }
            try
            {
                Trace.TraceWarning(string.Format(CultureInfo.InvariantCulture, CloseInCallbackMessage, timeoutMs));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The mock accepts negative values and passes them through. The cast truncates, so 1.9 ms
        /// becomes 1.
        /// </summary>
        private long CloseTimeoutMs(TimeSpan timeout)
        {
            if (timeout < TimeSpan.Zero && !IsMock)
            {
                throw new IllegalArgumentException(CloseNegativeTimeoutMessage);
            }
            return (long)timeout.TotalMilliseconds;
        }

        /// <summary>
        /// Formats the message with the configured max.block.ms rather than the clamped TimeSpan,
        /// and converts a native timeout error into an exception.
        /// </summary>
        private Exception CallbackWaitTimeout(string format, string operation)
        {
            using (Utf8Marshal.PinnedUtf8String pinned = Utf8Marshal.Pin(
                string.Format(CultureInfo.InvariantCulture, format, _maxBlockMs, operation)))
            {
                nint outErr = IntPtr.Zero;
                return CoreError(NativeMethods.ErrorTimeout(pinned.Pointer, ref outErr), ref outErr);
            }
        }

        /// <summary>
        /// Bracketing the submission with a use means teardown cannot destroy the handle while the
        /// request is being handed over.
        /// </summary>
        private void Submit(Delegate completion, Action<nint> submit)
        {
            EnterUse();
            try
            {
                SubmitOwned(completion, submit);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// Timeout and format are read before submitting, because they describe the caller's
        /// thread. A timed-out wait throws, leaving the completion's free function to release a
        /// late payload.
        /// </summary>
        private T WaitQueued<T>(Completion<T> done, Delegate completion, Action<nint> submit, string operation, bool waitsForReports = false)
        {
            TimeSpan timeout = waitsForReports ? ReportWaitTimeout : WaitTimeout;
            string format = CallbackWaitFormat;
            Submit(completion, submit);
            if (!done.Wait(timeout, out T payload))
            {
                throw CallbackWaitTimeout(format, operation);
            }
            return payload;
        }

        /// <summary>
        /// A false result from the wait means timeout; cancellation is passed to the wait itself.
        /// </summary>
        private async Task<T> AwaitQueued<T>(AsyncCompletion<T> done, TimeSpan timeout, string format, string operation, CancellationToken cancellationToken)
        {
            if (!await done.Wait(timeout, cancellationToken).ConfigureAwait(false))
            {
                throw CallbackWaitTimeout(format, operation);
            }
            return done.Payload;
        }

        private async Task AwaitVoid(AsyncCompletion<nint> done, TimeSpan timeout, string format, string operation, CancellationToken cancellationToken)
        {
            nint error = await AwaitQueued(done, timeout, format, operation, cancellationToken).ConfigureAwait(false);
            KafkaException.ThrowIfFfiFailed(ref error);
        }

        private async Task<IReadOnlyList<PartitionInfo>> AwaitPartitions(
            AsyncCompletion<(nint, nint)> done,
            TimeSpan timeout,
            string format,
            string topic,
            CancellationToken cancellationToken)
        {
            return PartitionsOf(await AwaitQueued(done, timeout, format, MetadataOf(topic), cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// Direct blocking native flush, used only by the mock while the completion thread is
        /// draining.
        /// </summary>
        private void FlushBlocking()
        {
            nint error = IntPtr.Zero;
            EnterUse();
            try
            {
                NativeMethods.ProducerFlush(_handle, ref error);
            }
            finally
            {
                ExitUse();
            }
            KafkaException.ThrowIfFfiFailed(ref error);
        }

        private Task FlushBlockingAsTask()
        {
            try
            {
                FlushBlocking();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        /// <summary>
        /// A mock flush error set through MockSetFlushError is thrown before any record is
        /// completed.
        /// </summary>
        private void CompletePending()
        {
            Exception flushError = Volatile.Read(ref _mockFlushError);
            if (flushError != null)
            {
                throw flushError;
            }
            // Completes every pending mock record one at a time, stopping when MockCompleteNext
            // reports none left.
            while (MockCompleteNext())
            {
            }
        }

        private Task CompletePendingAsTask()
        {
            try
            {
                CompletePending();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        /// <summary>
        /// Blocking lookup used on the mock's completion thread; the result is consumed the same
        /// way as the queued form.
        /// </summary>
        private IReadOnlyList<PartitionInfo> PartitionsForBlocking(string topic)
        {
            nint error = IntPtr.Zero;
            EnterUse();
            nint partitions;
            try
            {
                using (Utf8Marshal.PinnedUtf8String pinned = Utf8Marshal.Pin(topic))
                {
                    partitions = NativeMethods.ProducerPartitionsFor(_handle, pinned.Pointer, ref error);
                }
            }
            finally
            {
                ExitUse();
            }
            return PartitionsOf((partitions, error));
        }

        private Task<IReadOnlyList<PartitionInfo>> PartitionsForBlockingAsTask(string topic)
        {
            try
            {
                return Task.FromResult(PartitionsForBlocking(topic));
            }
            catch (Exception e)
            {
                return Task.FromException<IReadOnlyList<PartitionInfo>>(e);
            }
        }

        /// <summary>
        /// Calls the mock's own API. DangerousAddRefClass yields the mock pointer and records
        /// whether a reference was added, and the finally block releases it only in that case.
        /// </summary>
        private T CallMock<T>(MockCall<T> call)
        {
            nint error = IntPtr.Zero;
            T result;
            bool added = false;
            EnterUse();
            try
            {
                result = call(_handle.DangerousAddRefClass(ref added), ref error);
            }
            finally
            {
                if (added)
                {
                    _handle.DangerousRelease();
                }
                ExitUse();
            }
            KafkaException.ThrowIfFfiFailed(ref error);
            return result;
        }

        /// <summary>
        /// Checks in order: cancellation, an injected mock close error, whether this call is first
        /// to close, and whether it runs inside a callback. Only the normal path waits for the
        /// native close, teardown, failure callbacks and serializer disposal.
        /// </summary>
        private Task CloseWithCallbackWithin(long? timeoutMs, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The injected error is returned before TryBeginClose, so the producer remains open.
            Exception closeError = Volatile.Read(ref _mockCloseError);
            if (closeError != null)
            {
                return Task.FromException(closeError);
            }
            // Closing is already under way or done, so the task completes at once.
            if (!TryBeginClose())
            {
                return Task.CompletedTask;
            }
            // From a callback nothing is awaited; teardown will run later on the completion
            // thread.
            if (InCallback)
            {
                CloseFromCallback(timeoutMs);
                return Task.CompletedTask;
            }
            // Failure callbacks are awaited without cancellation, and ThenTheSerializersAsync
            // waits for serializer disposal even if the close faulted.
            return ThenTheSerializersAsync(_failureCallbacks.After(CloseAndTearDownAsync(timeoutMs), CancellationToken.None));
        }

        /// <summary>
        /// Synchronous close following the same order as CloseWithCallbackWithin.
        /// </summary>
        private void CloseWithin(long? timeoutMs)
        {
            Exception closeError = Volatile.Read(ref _mockCloseError);
            if (closeError != null)
            {
                throw closeError;
            }
            if (!TryBeginClose())
            {
                return;
            }
            if (InCallback)
            {
                CloseFromCallback(timeoutMs);
                return;
            }
            // Waiting for failure callbacks and serializers happens in the finally block, so it
            // occurs even when the close error is thrown.
            try
            {
                CloseAndTearDown(timeoutMs);
            }
            finally
            {
                _failureCallbacks.Wait();
                WaitForTheSerializers();
            }
        }

        /// <summary>
        /// A value selects the native close with a timeout in milliseconds; null selects the close
        /// without one.
        /// </summary>
        private void SubmitClose(long? timeoutMs, Action<nint> onClosed)
        {
            SubmitOwned(onClosed, opaque =>
            {
                if (timeoutMs.HasValue)
                {
                    NativeMethods.ProducerCloseWithTimeoutCb(_handle, timeoutMs.Value, s_voidCompletion, opaque);
                    return;
                }
                NativeMethods.ProducerCloseCb(_handle, s_voidCompletion, opaque);
            });
        }

        /// <summary>
        /// Close requested from inside a callback. The real producer warns about overriding a
        /// positive timeout, and the close is then submitted with a zero timeout.
        /// </summary>
        private void CloseFromCallback(long? timeoutMs)
        {
            if (!IsMock)
            {
                TraceCloseOverride(timeoutMs.GetValueOrDefault(long.MaxValue));
            }
            // From an async callback on the completion thread, the submission is posted back to
            // that thread and runs later instead of now.
            if (_reporter.InAsyncCallback && _completion.IsCurrentThread)
            {
                _completion.Post(SubmitCloseFromCallback);
                return;
            }
            SubmitCloseFromCallback();
        }

        /// <summary>
        /// The completion frees the native error and asks the completion thread to run TearDown,
        /// rather than tearing down on the thread that receives the callback.
        /// </summary>
        private void SubmitCloseFromCallback()
        {
            SubmitOwned(
                new Action<nint>(error =>
                {
                    FreeError(error);
                    _completion.RequestTeardown(TearDown);
                }),
                opaque => NativeMethods.ProducerCloseWithTimeoutCb(_handle, 0L, s_voidCompletion, opaque));
        }

        /// <summary>
        /// Waits without a limit for the native close, then tears down in the finally block, so
        /// teardown also runs if submission throws.
        /// </summary>
        private void CloseAndTearDown(long? timeoutMs)
        {
            Completion<nint> done = new Completion<nint>(FreeError);
            nint error = IntPtr.Zero;
            try
            {
                SubmitClose(timeoutMs, done.Complete);
                done.Wait(Timeout.InfiniteTimeSpan, out error);
            }
            finally
            {
                // If teardown throws, the close error is freed and the teardown exception
                // propagates instead.
                TearDownKeeping(ref error);
            }
            KafkaException.ThrowIfFfiFailed(ref error);
        }

        private async Task CloseAndTearDownAsync(long? timeoutMs)
        {
            // Continuations run asynchronously, so the native callback thread does not run
            // teardown inline through the await.
            TaskCompletionSource<nint> closed = new TaskCompletionSource<nint>(TaskCreationOptions.RunContinuationsAsynchronously);
            nint error = IntPtr.Zero;
            try
            {
                SubmitClose(timeoutMs, e => closed.SetResult(e));
                error = await closed.Task.ConfigureAwait(false);
            }
            finally
            {
                TearDownKeeping(ref error);
            }
            KafkaException.ThrowIfFfiFailed(ref error);
        }

        /// <summary>
        /// Releases the pending close error when TearDown fails, so it is not leaked while
        /// TearDown's exception propagates.
        /// </summary>
        private void TearDownKeeping(ref nint closeError)
        {
            try
            {
                TearDown();
            }
            catch
            {
                FreeError(ref closeError);
                throw;
            }
        }

        /// <summary>
        /// Order matters here. The completion thread is stopped first, then in-flight users are
        /// waited for and the use counter marked destroyed, so the drain can no longer enter; only
        /// then are the reporter and the handle destroyed.
        /// </summary>
        private void TearDown()
        {
            _completion.Dispose();
            _uses.WaitForNoneThenMarkDestroyed();
            _reporter.BeginDestroy();
            _handle.CloseExplicitly();
        }

        /// <summary>
        /// Runs once the handle has been destroyed: it releases the notify opaque and kept delivery
        /// states, then starts serializer disposal behind the failure callbacks.
        /// </summary>
        private void AfterDestroy()
        {
            _completion.ReleaseNotifyOpaque();
            _reporter.ReleaseKept();
            Volatile.Write(ref _serializersDisposed, DisposeTheSerializersAfter(_failureCallbacks.All()));
        }

        /// <summary>
        /// With no serdes the task is already complete. When failure callbacks are finished,
        /// disposal starts now, and a synchronously finished disposal yields a completed task;
        /// otherwise disposal runs as a continuation.
        /// </summary>
        private Task DisposeTheSerializersAfter(Task failureCallbacks)
        {
            SerdeDisposal serdes = _serdes;
            if (serdes == null)
            {
                return Task.CompletedTask;
            }
            if (failureCallbacks.IsCompleted)
            {
                ValueTask disposing = serdes.DisposeOnceAsync();
                if (!disposing.IsCompletedSuccessfully)
                {
                    return disposing.AsTask();
                }
                return Task.CompletedTask;
            }
            // Unwrap makes the returned task finish only when the async serializer disposal does,
            // not when the continuation returns.
            return failureCallbacks.ContinueWith(
                _ => serdes.DisposeOnceAsync().AsTask(),
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default).Unwrap();
        }

        private void WaitForTheSerializers()
        {
            TheSerializersDisposed().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Inside a failure callback the method returns a completed task, because disposal waits
        /// for all failure callbacks, including the one currently running.
        /// </summary>
        private Task TheSerializersDisposed()
        {
            if (!_failureCallbacks.Inside)
            {
                return Volatile.Read(ref _serializersDisposed);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The finally block ensures serializer disposal is awaited even when closing faults; the
        /// close exception then propagates after it.
        /// </summary>
        private async Task ThenTheSerializersAsync(Task closing)
        {
            try
            {
                await closing.ConfigureAwait(false);
            }
            finally
            {
                await TheSerializersDisposed().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The use is entered before the closed check, so a TearDown that starts concurrently
        /// either sees this user and waits, or the check fails and the use is undone before
        /// throwing.
        /// </summary>
        private void EnterUse()
        {
            _uses.Enter();
            if (Volatile.Read(ref _closed) != 0)
            {
                ExitUse();
                throw new IllegalStateException(IsMock ? MockClosedMessage : ClosedMessage);
            }
        }

        /// <summary>
        /// Wakes a waiting TearDown only when this was the last user and closing has begun.
        /// </summary>
        private void ExitUse()
        {
            if (_uses.Exit() && Volatile.Read(ref _closed) != 0)
            {
                _uses.Wake();
            }
        }

        /// <summary>
        /// Only the first caller moves _closed from 0 to 1 and gets true.
        /// </summary>
        private bool TryBeginClose()
        {
            return Interlocked.CompareExchange(ref _closed, 1, 0) == 0;
        }

        /// <summary>
        /// Sets the native send error and the managed copy used by MockSendRefusal under one lock.
        /// </summary>
        internal void MockSetSendError(Exception exception)
        {
            lock (_mockErrorGate)
            {
                MockSetError(NativeMethods.MockProducerSetSendError, exception);
                Volatile.Write(ref _mockSendError, exception);
            }
        }

        internal void MockSetFlushError(Exception exception)
        {
            lock (_mockErrorGate)
            {
                MockSetError(NativeMethods.MockProducerSetFlushError, exception);
                Volatile.Write(ref _mockFlushError, exception);
            }
        }

        /// <summary>
        /// Fencing takes precedence over an injected send error; null means sends are not refused.
        /// </summary>
        internal Exception MockSendRefusal()
        {
            if (Volatile.Read(ref _mockFenced))
            {
                return new KafkaException("MockProducer is fenced.", new ProducerFencedException("Fenced"));
            }
            return Volatile.Read(ref _mockSendError);
        }

        internal void MockSetPartitionsForError(Exception exception)
        {
            MockSetError(NativeMethods.MockProducerSetPartitionsForError, exception);
        }

        /// <summary>
        /// Held only on the managed side; the close methods raise it without calling native code.
        /// </summary>
        internal void MockSetCloseError(Exception exception)
        {
            Volatile.Write(ref _mockCloseError, exception);
        }

        internal void MockSetInitTransactionError(Exception exception)
        {
            MockSetError(NativeMethods.MockProducerSetInitTransactionError, exception);
        }

        internal void MockSetBeginTransactionError(Exception exception)
        {
            MockSetError(NativeMethods.MockProducerSetBeginTransactionError, exception);
        }

        internal void MockSetSendOffsetsToTransactionError(Exception exception)
        {
            MockSetError(NativeMethods.MockProducerSetSendOffsetsToTransactionError, exception);
        }

        internal void MockSetCommitTransactionError(Exception exception)
        {
            MockSetError(NativeMethods.MockProducerSetCommitTransactionError, exception);
        }

        internal void MockSetAbortTransactionError(Exception exception)
        {
            MockSetError(NativeMethods.MockProducerSetAbortTransactionError, exception);
        }

        /// <summary>
        /// The managed fenced flag is set only after the native fence call succeeds.
        /// </summary>
        internal void MockFenceProducer()
        {
            CallMock<int>((nint mock, ref nint outErr) =>
            {
                NativeMethods.MockProducerFenceProducer(mock, ref outErr);
                return 0;
            });
            Volatile.Write(ref _mockFenced, true);
        }

        internal bool MockTransactionInitialized()
        {
            return MockFlag(NativeMethods.MockProducerTransactionInitialized);
        }

        internal bool MockTransactionInFlight()
        {
            return MockFlag(NativeMethods.MockProducerTransactionInFlight);
        }

        internal bool MockTransactionCommitted()
        {
            return MockFlag(NativeMethods.MockProducerTransactionCommitted);
        }

        internal bool MockTransactionAborted()
        {
            return MockFlag(NativeMethods.MockProducerTransactionAborted);
        }

        internal bool MockSentOffsets()
        {
            return MockFlag(NativeMethods.MockProducerSentOffsets);
        }

        internal long MockCommitCount()
        {
            return CallMock<long>((nint mock, ref nint outErr) => NativeMethods.MockProducerCommitCount(mock, ref outErr));
        }

        internal IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> MockConsumerGroupOffsetsHistory()
        {
            return GroupOffsetsMarshal.CopyOutListAndDestroy(
                CallMock<nint>((nint mock, ref nint outErr) => NativeMethods.MockProducerConsumerGroupOffsetsHistory(mock, ref outErr)));
        }

        internal IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>> MockUncommittedOffsets()
        {
            return GroupOffsetsMarshal.CopyOutMapAndDestroy(
                CallMock<nint>((nint mock, ref nint outErr) => NativeMethods.MockProducerUncommittedOffsets(mock, ref outErr)));
        }

        /// <summary>
        /// Reads a mock boolean that native code reports as a non-zero sbyte.
        /// </summary>
        private bool MockFlag(MockFlagReader reader)
        {
            return CallMock<sbyte>((nint mock, ref nint outErr) => reader(mock, ref outErr)) != 0;
        }

        /// <summary>
        /// A null exception passes a null error, which the native setter receives as zero.
        /// </summary>
        private void MockSetError(MockErrorSetter setter, Exception exception)
        {
            CallMock<int>((nint mock, ref nint outErr) =>
            {
                setter(mock, exception == null ? IntPtr.Zero : ManagedExceptionCarrier.ToError(exception), ref outErr);
                return 0;
            });
        }

        /// <summary>
        /// InitTransactions and BeginTransaction do not wait for delivery reports, so they use
        /// WaitTimeout; both forms are supplied so that Transaction can choose between them.
        /// </summary>
        internal void InitTransactions()
        {
            Transaction(
                InitTransactionsOperation,
                false,
                opaque => NativeMethods.ProducerInitTransactionsCb(_handle, s_voidCompletion, opaque),
                (ref nint outErr) => NativeMethods.ProducerInitTransactions(_handle, ref outErr));
        }

        internal void BeginTransaction()
        {
            Transaction(
                BeginTransactionOperation,
                false,
                opaque => NativeMethods.ProducerBeginTransactionCb(_handle, s_voidCompletion, opaque),
                (ref nint outErr) => NativeMethods.ProducerBeginTransaction(_handle, ref outErr));
        }

        /// <summary>
        /// Offsets and group metadata are marshalled by WithTransactionOffsets. A deferred
        /// marshalling error is thrown only after the transactional call has run.
        /// </summary>
        internal void SendOffsetsToTransaction(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
            IConsumerGroupMetadata groupMetadata)
        {
            ThrowIfClosed();
            WithTransactionOffsets<int>(offsets, groupMetadata, (map, metadata, values, deferred) =>
            {
                Transaction(
                    SendOffsetsOperation,
                    false,
                    opaque => NativeMethods.ProducerSendOffsetsToTransactionCb(_handle, map, metadata, s_voidCompletion, opaque),
                    (ref nint outErr) => NativeMethods.ProducerSendOffsetsToTransaction(_handle, map, metadata, ref outErr),
                    values);
                // The deferred error covers a null key or a NUL character in the offsets; the
                // native call still ran, with a default snapshot in place of those offsets.
                if (deferred != null)
                {
                    throw deferred;
                }
                return 0;
            });
        }

        /// <summary>
        /// Commit and abort wait for delivery reports, so they are passed true and use
        /// ReportWaitTimeout.
        /// </summary>
        internal void CommitTransaction()
        {
            Transaction(
                CommitTransactionOperation,
                true,
                opaque => NativeMethods.ProducerCommitTransactionCb(_handle, s_voidCompletion, opaque),
                (ref nint outErr) => NativeMethods.ProducerCommitTransaction(_handle, ref outErr));
        }

        internal void AbortTransaction()
        {
            Transaction(
                AbortTransactionOperation,
                true,
                opaque => NativeMethods.ProducerAbortTransactionCb(_handle, s_voidCompletion, opaque),
                (ref nint outErr) => NativeMethods.ProducerAbortTransaction(_handle, ref outErr));
        }

        internal Task InitTransactionsWithCallback(CancellationToken cancellationToken = default)
        {
            return TransactionWithCallback(
                InitTransactionsOperation,
                false,
                opaque => NativeMethods.ProducerInitTransactionsCb(_handle, s_voidCompletion, opaque),
                (ref nint outErr) => NativeMethods.ProducerInitTransactions(_handle, ref outErr),
                cancellationToken);
        }

        internal Task BeginTransactionWithCallback(CancellationToken cancellationToken = default)
        {
            return TransactionWithCallback(
                BeginTransactionOperation,
                false,
                opaque => NativeMethods.ProducerBeginTransactionCb(_handle, s_voidCompletion, opaque),
                (ref nint outErr) => NativeMethods.ProducerBeginTransaction(_handle, ref outErr),
                cancellationToken);
        }

        /// <summary>
        /// Async form: the deferred offset error faults the returned task only after the native
        /// request completes.
        /// </summary>
        internal Task SendOffsetsToTransactionWithCallback(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
            IConsumerGroupMetadata groupMetadata,
            CancellationToken cancellationToken = default)
        {
            ThrowIfClosed();
            cancellationToken.ThrowIfCancellationRequested();
            return WithTransactionOffsets<Task>(offsets, groupMetadata, (map, metadata, values, deferred) =>
            {
                Task sending = TransactionWithCallback(
                    SendOffsetsOperation,
                    false,
                    opaque => NativeMethods.ProducerSendOffsetsToTransactionCb(_handle, map, metadata, s_voidCompletion, opaque),
                    (ref nint outErr) => NativeMethods.ProducerSendOffsetsToTransaction(_handle, map, metadata, ref outErr),
                    cancellationToken,
                    values);
                if (deferred != null)
                {
                    return ThrowAfter(sending, deferred);
                }
                return sending;
            });
        }

        /// <summary>
        /// Awaits the send first, so a fault in the send surfaces before the deferred error.
        /// </summary>
        private static async Task ThrowAfter(Task sending, Exception deferred)
        {
            await sending.ConfigureAwait(false);
            throw deferred;
        }

        /// <summary>
        /// Also waits for pending failure callbacks after the native commit completes.
        /// </summary>
        internal Task CommitTransactionWithCallback(CancellationToken cancellationToken = default)
        {
            return _failureCallbacks.After(
                TransactionWithCallback(
                    CommitTransactionOperation,
                    true,
                    opaque => NativeMethods.ProducerCommitTransactionCb(_handle, s_voidCompletion, opaque),
                    (ref nint outErr) => NativeMethods.ProducerCommitTransaction(_handle, ref outErr),
                    cancellationToken),
                cancellationToken);
        }

        internal Task AbortTransactionWithCallback(CancellationToken cancellationToken = default)
        {
            return _failureCallbacks.After(
                TransactionWithCallback(
                    AbortTransactionOperation,
                    true,
                    opaque => NativeMethods.ProducerAbortTransactionCb(_handle, s_voidCompletion, opaque),
                    (ref nint outErr) => NativeMethods.ProducerAbortTransaction(_handle, ref outErr),
                    cancellationToken),
                cancellationToken);
        }

        /// <summary>
        /// The shared path for synchronous transactional calls: the blocking form on the mock in
        /// the cases MockTakesTheBlockingForm selects, otherwise a queued request with a bounded or
        /// unbounded wait. keepUntilDone is disposed after either form finishes.
        /// </summary>
        private void Transaction(string operation, bool waitsForReports, Action<nint> submit, BlockingCall blocking, IDisposable keepUntilDone = null)
        {
            ThrowIfClosed();
            if (MockTakesTheBlockingForm(waitsForReports))
            {
                try
                {
                    TransactionBlocking(blocking);
                }
                finally
                {
                    keepUntilDone?.Dispose();
                }
                return;
            }
            Completion<nint> done = new Completion<nint>(FreeError);
            // Completing disposes keepUntilDone before the waiter is released; on timeout it is
            // disposed later, when the native callback arrives.
            nint error = WaitQueued(done, Completing(done.Complete, keepUntilDone), submit, operation, waitsForReports);
            KafkaException.ThrowIfFfiFailed(ref error);
        }

        /// <summary>
        /// Async counterpart of Transaction. The mock's blocking form is reported through a
        /// completed or faulted task, and keepUntilDone is disposed in the finally block.
        /// </summary>
        private Task TransactionWithCallback(
            string operation,
            bool waitsForReports,
            Action<nint> submit,
            BlockingCall blocking,
            CancellationToken cancellationToken,
            IDisposable keepUntilDone = null)
        {
            ThrowIfClosed();
            cancellationToken.ThrowIfCancellationRequested();
            if (MockTakesTheBlockingForm(waitsForReports))
            {
                try
                {
                    TransactionBlocking(blocking);
                    return Task.CompletedTask;
                }
                catch (Exception e)
                {
                    return Task.FromException(e);
                }
                finally
                {
                    keepUntilDone?.Dispose();
                }
            }
            // Captured before submitting, because both values depend on the calling thread.
            TimeSpan timeout = waitsForReports ? ReportWaitTimeout : WaitTimeout;
            string format = CallbackWaitFormat;
            AsyncCompletion<nint> done = new AsyncCompletion<nint>(FreeError);
            Submit(Completing(done.Complete, keepUntilDone), submit);
            return AwaitVoid(done, timeout, format, operation, cancellationToken);
        }

        /// <summary>
        /// Wraps the completion so that keepUntilDone is disposed before the waiter sees the
        /// result; without it, the completion is returned unchanged.
        /// </summary>
        private static Action<nint> Completing(Action<nint> complete, IDisposable keepUntilDone)
        {
            if (keepUntilDone != null)
            {
                return error =>
                {
                    keepUntilDone.Dispose();
                    complete(error);
                };
            }
            return complete;
        }

        /// <summary>
        /// True only for the mock, either while draining or, for operations that do not wait for
        /// reports, when called from inside a callback.
        /// </summary>
        private bool MockTakesTheBlockingForm(bool waitsForReports)
        {
            return IsMock && (_completion.IsDraining || !waitsForReports && InCallback);
        }

        private void TransactionBlocking(BlockingCall blocking)
        {
            nint error = IntPtr.Zero;
            EnterUse();
            try
            {
                blocking(ref error);
            }
            finally
            {
                ExitUse();
            }
            KafkaException.ThrowIfFfiFailed(ref error);
        }

        /// <summary>
        /// Marshals the group metadata and offsets for a transactional call and releases both
        /// afterwards. A null groupMetadata skips everything and passes zeros and nulls; values is
        /// non-null only when a temporary native handle was registered here.
        /// </summary>
        private static T WithTransactionOffsets<T>(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
            IConsumerGroupMetadata groupMetadata,
            Func<nint, nint, ConsumerGroupMetadataValues, Exception, T> call)
        {
            if (groupMetadata == null)
            {
                return call(IntPtr.Zero, IntPtr.Zero, null, null);
            }

            ConsumerGroupMetadataValues values = null;
            SafeConsumerGroupMetadataHandle metadata;
            // Metadata from this library already carries a native handle, which is only borrowed.
            if (groupMetadata is ConsumerGroupMetadataImpl impl)
            {
                metadata = impl.Handle;
            }
            else
            {
                // Other implementations are copied and registered as a temporary handle; if
                // registration fails, the copy is disposed.
                values = ConsumerGroupMetadataValues.Of(groupMetadata);
                try
                {
                    metadata = values.Register();
                }
                catch
                {
                    values.Dispose();
                    throw;
                }
            }

            NativeCallArguments arguments = null;
            bool added = false;
            try
            {
                nint map = IntPtr.Zero;
                Exception deferred = null;
                if (offsets != null)
                {
                    // TryOf returns null when the offsets cannot be snapshotted, which is reported
                    // as a null key; a NUL character in a string is reported through its message.
                    OffsetsSnapshot? snapshot = OffsetsSnapshot.TryOf(offsets);
                    if (snapshot.HasValue)
                    {
                        string nulMessage = snapshot.Value.NulMessage;
                        deferred = nulMessage != null ? OffsetsSnapshot.NulString(nulMessage) : null;
                    }
                    else
                    {
                        deferred = OffsetsSnapshot.NullKey();
                    }
                    arguments = new NativeCallArguments();
                    // With a deferred error, a default snapshot is marshalled in place of the
                    // given offsets.
                    map = arguments.OffsetMap(deferred != null ? default(OffsetsSnapshot) : snapshot.GetValueOrDefault());
                }
                // The reference is held across the call, so the metadata handle cannot be released
                // while native code uses its pointer.
                metadata.DangerousAddRef(ref added);
                return call(map, metadata.DangerousGetHandle(), values, deferred);
            }
            finally
            {
                if (added)
                {
                    metadata.DangerousRelease();
                }
                // Only a handle registered here is disposed; a borrowed handle is left to its
                // owner.
                if (values != null)
                {
                    metadata.Dispose();
                }
                arguments?.Dispose();
            }
        }
    }
}
