/*
 * Holds the settlement of one future: a pending, succeeded, failed or cancelled state with its
 * value or captured exception, optionally filled by polling an IFutureValueSource. Every method
 * takes the owning future, whose monitor serialises settlement, guards the lazily created task
 * sources and listener list, and carries the pulses that wake blocking getters. Complete and Fail
 * publish the outcome under that lock and then, outside it, settle any task sources and run queued
 * listeners. Blocking, non-blocking and async getters come in plain and wrapped forms, and the
 * wrapped forms turn an ordinary failure into an ExecutionException. The static companion builds
 * completed, combined and keyed-gather futures from these pieces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Confluent.Kafka.Internal
{
    [StructLayout(LayoutKind.Auto)]
    internal struct FutureState<T>
    {
        // Sentinel values store cancellations distinctly from ordinary failures.
        private const int Pending = 0, Succeeded = 1, Failed = 2, Cancelled = 3;
        // Source waits poll in small slices so closing the source cannot strand a blocked caller.
        private const int SourceSliceMilliseconds = 100;
        // Callback threads pulsed by cancellation need no captured per-wait delegate.
        private static readonly Action<object?> s_pulseWaiters = state =>
        {
            // Monitor.PulseAll requires the monitor to be held, so the callback briefly takes the
            // owner's lock, waking AwaitSettled's Monitor.Wait so it can notice the cancelled
            // token.
            lock (state)
                Monitor.PulseAll(state);
        };

        // The cancellation behaviour and failure surface are fixed by the future flavour.
        private readonly bool _mayCancel;
        /// <summary>
        /// Optional producer that ReadSource polls with TryRead; its IsDone can report done before
        /// its value has been read into this state.
        /// </summary>
        private readonly IFutureValueSource<T>? _source;
        /// <summary>
        /// Selects the TimeoutException form: one with a millisecond message when set, a bare one
        /// otherwise.
        /// </summary>
        private readonly bool _send;

        /// <summary>
        /// Read without the lock by fast paths, but written only under the owner's lock, and only
        /// once, from Pending to a final state.
        /// </summary>
        private volatile int _state;
        /// <summary>
        /// True when the failure arrived through Propagate; Cancel then reports false for an
        /// inherited cancellation, while a direct cancel keeps answering true.
        /// </summary>
        private bool _propagated;
        private T _value = default!;
        /// <summary>
        /// Captured so Answer rethrows the original exception with its stack; for Cancelled it
        /// always holds an OperationCanceledException, which SetTask's cast relies on.
        /// </summary>
        private ExceptionDispatchInfo? _failure;
        /// <summary>
        /// Created on the first Listen while pending and detached under the lock at settlement, so
        /// each queued listener is handed to exactly one settling thread.
        /// </summary>
        private List<Action<IKafkaFutureImpl<T>>>? _listeners;

        // Waiters and wrappers do not burden futures that never ask for them.
        private TaskCompletionSource<T>? _task;
        /// <summary>
        /// Holds either a TaskCompletionSource&lt;T&gt; created while pending, which settlement
        /// completes, or a ready Task&lt;T&gt; published after settlement; WrappedTask reads both
        /// shapes.
        /// </summary>
        private object? _wrapped;

        internal FutureState(bool mayCancel, IFutureValueSource<T>? source, bool send)
        {
            _state = Pending;
            _propagated = false;
            _failure = null;
            _listeners = null;
            _task = null;
            _wrapped = null;
            _value = default!;
            _mayCancel = mayCancel;
            _source = source;
            _send = send;
        }

        /// <summary>
        /// A source that reports done counts as done here even before its value is read into
        /// _state; IsSettled ignores the source.
        /// </summary>
        internal bool IsDone => _state != Pending || (_source is not null && _source.IsDone);
        internal bool IsSettled => _state != Pending;
        /// <summary>
        /// Polling the source first lets a finished producer settle this state before the check.
        /// </summary>
        internal bool IsCancelled(IKafkaFutureImpl<T> owner) { ReadSource(owner); return _state == Cancelled; }
        /// <summary>
        /// The &gt;= Failed check also covers Cancelled, so a cancelled future counts as completed
        /// exceptionally.
        /// </summary>
        internal bool IsCompletedExceptionally(IKafkaFutureImpl<T> owner) { ReadSource(owner); return _state >= Failed; }
        internal Exception? Failure => _failure?.SourceException;

        /// <summary>
        /// Returns false if already settled, so the first of competing Complete, Fail or Cancel
        /// calls wins. Task sources and listeners are captured and detached inside the lock, then
        /// settled outside it so continuations and listeners do not run under this lock.
        /// </summary>
        internal bool Complete(IKafkaFutureImpl<T> owner, T value)
        {
            TaskCompletionSource<T>? task, wrapped;
            List<Action<IKafkaFutureImpl<T>>>? listeners;
            lock (owner)
            {
                if (_state != Pending)
                    return false;
                _value = value;
                _state = Succeeded;
                task = _task; wrapped = _wrapped as TaskCompletionSource<T>; listeners = _listeners; _listeners = null;
                // Wakes blocking getters parked in AwaitSettled's Monitor.Wait.
                Monitor.PulseAll(owner);
            }

            Settled(owner, task, wrapped, listeners);
            return true;
        }

        /// <summary>
        /// An OperationCanceledException becomes Cancelled only if this flavour may cancel;
        /// otherwise it is stored as a plain failure.
        /// </summary>
        internal bool CompleteWithError(IKafkaFutureImpl<T> owner, Exception error)
            => Fail(owner, StateFor(error), error, propagated: false);

        /// <summary>
        /// Same settlement as CompleteWithError, but marks the failure as inherited, which changes
        /// what a later Cancel returns.
        /// </summary>
        internal bool Propagate(IKafkaFutureImpl<T> owner, Exception error)
            => Fail(owner, StateFor(error), error, propagated: true);

        /// <summary>
        /// Refuses when this flavour cannot cancel, or when a source has finished but not yet been
        /// read, so a produced value is not overwritten. A successful transition returns true, and
        /// so does a repeat call on a directly cancelled future; a future cancelled via Propagate,
        /// or settled any other way, gives false.
        /// </summary>
        internal bool Cancel(IKafkaFutureImpl<T> owner, bool mayInterruptIfRunning)
        {
            if (!_mayCancel || (_state == Pending && _source is not null && _source.IsDone))
                return false;
            if (_state == Pending && Fail(owner, Cancelled, new OperationCanceledException(), propagated: false))
                return true;
            if (_state == Cancelled && !_propagated)
                return true;
            return false;
        }

        /// <summary>
        /// Blocks without limit; Answer rethrows a stored failure unchanged, including a cancelled
        /// future's OperationCanceledException.
        /// </summary>
        internal T GetUnwrapped(IKafkaFutureImpl<T> owner)
        {
            AwaitSettled(owner, Timeout.InfiniteTimeSpan, CancellationToken.None);
            return Answer();
        }

        internal T GetUnwrapped(IKafkaFutureImpl<T> owner, TimeSpan timeout)
        {
            // No token is passed, so false here can only mean the timeout elapsed.
            if (!AwaitSettled(owner, timeout, CancellationToken.None))
                throw TimedOut(timeout, _send);
            return Answer();
        }

        internal T GetUnwrapped(IKafkaFutureImpl<T> owner, CancellationToken cancellationToken)
        {
            // Throws OperationCanceledException if the token fires before settlement.
            AwaitSettled(owner, cancellationToken);
            return Answer();
        }

        internal T GetNowUnwrapped(IKafkaFutureImpl<T> owner, T valueIfAbsent)
        {
            // Polls the source once without blocking; valueIfAbsent is returned only while still
            // pending, and a settled failure still throws.
            ReadSource(owner);
            return _state != Pending ? Answer() : valueIfAbsent;
        }

        /// <summary>
        /// Waits exactly like the unwrapped getters; only the final answer differs, through
        /// WrappedAnswer.
        /// </summary>
        internal T GetWrapped(IKafkaFutureImpl<T> owner)
        {
            AwaitSettled(owner, Timeout.InfiniteTimeSpan, CancellationToken.None);
            return WrappedAnswer();
        }

        internal T GetWrapped(IKafkaFutureImpl<T> owner, TimeSpan timeout)
        {
            if (!AwaitSettled(owner, timeout, CancellationToken.None))
                throw TimedOut(timeout, _send);
            return WrappedAnswer();
        }

        internal T GetWrapped(IKafkaFutureImpl<T> owner, CancellationToken cancellationToken)
        {
            AwaitSettled(owner, cancellationToken);
            return WrappedAnswer();
        }

        internal T GetNowWrapped(IKafkaFutureImpl<T> owner, T valueIfAbsent)
        {
            ReadSource(owner);
            return _state != Pending ? WrappedAnswer() : valueIfAbsent;
        }

        /// <summary>
        /// Lazily creates one shared TaskCompletionSource, with continuations forced asynchronous
        /// so awaiting code does not run inside settlement. The lock-free read serves later calls,
        /// while the locked path creates the source and records whether settlement already
        /// happened, since Complete and Fail only complete a source that existed when they took the
        /// lock.
        /// </summary>
        internal Task<T> GetAsync(IKafkaFutureImpl<T> owner)
        {
            ReadSource(owner);
            var task = Volatile.Read(ref _task);
            if (task is not null)
                return task.Task;

            bool settled;
            lock (owner)
            {
                task = _task;
                if (task is null)
                {
                    task = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                    Volatile.Write(ref _task, task);
                }
                // If this is false, the settling thread will capture _task under the same lock and
                // complete it in Settled.
                settled = _state != Pending;
            }

            // A publication race is harmless: TrySet makes settlement idempotent.
            if (settled)
                SetTask(task);
            return task.Task;
        }

        internal Task<T> WaitFor(Task<T> task, TimeSpan timeout)
        {
            // The task is returned as is when already done or when the timeout is infinite; a zero
            // or negative timeout fails at once without starting a timer.
            if (task.IsCompleted || timeout == Timeout.InfiniteTimeSpan)
                return task;
            if (timeout <= TimeSpan.Zero)
                return Task.FromException<T>(TimedOut(timeout, _send));
            // The wrapper leaves the caller's task and its attached observers untouched.
            return WithTimeout(task, timeout, _send);
        }

        internal static Task<T> WaitFor(Task<T> task, CancellationToken cancellationToken)
        {
            // A token that cannot be cancelled adds nothing, and one already cancelled yields a
            // cancelled task without any wait.
            if (task.IsCompleted || !cancellationToken.CanBeCanceled)
                return task;
            if (cancellationToken.IsCancellationRequested)
                return Task.FromCanceled<T>(cancellationToken);
            return WithCancellation(task, cancellationToken);
        }

        internal Task<T> GetAsync(IKafkaFutureImpl<T> owner, TimeSpan timeout) => WaitFor(GetAsync(owner), timeout);
        internal Task<T> GetAsync(IKafkaFutureImpl<T> owner, CancellationToken cancellationToken)
            => WaitFor(GetAsync(owner), cancellationToken);

        /// <summary>
        /// While pending, stores a TaskCompletionSource in _wrapped that SetWrappedTask later
        /// completes. Once settled, a Failed state gets a new faulted task wrapping the failure in
        /// ExecutionException, while success and cancellation reuse GetAsync's task.
        /// CompareExchange keeps the first published task, so concurrent callers share one
        /// instance.
        /// </summary>
        internal Task<T> GetWrappedAsync(IKafkaFutureImpl<T> owner)
        {
            // Fast path: an already published wrapper, in either shape, is returned without
            // locking.
            var wrapped = Volatile.Read(ref _wrapped);
            var task = WrappedTask(wrapped);
            if (task is not null)
                return task;
            // Polling first lets a finished source settle now, so the settled path is taken
            // instead of creating a pending wrapper.
            ReadSource(owner);

            lock (owner)
            {
                task = WrappedTask(_wrapped);
                if (task is null && _state == Pending)
                {
                    var assumed = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                    Volatile.Write(ref _wrapped, assumed);
                    return assumed.Task;
                }
            }

            if (task is not null)
                return task;
            // Failure is non-null here because Failed is only entered together with a captured
            // exception.
            task = _state == Failed ? Task.FromException<T>(new ExecutionException(Failure!)) : GetAsync(owner);
            return WrappedTask(Interlocked.CompareExchange(ref _wrapped, task, null)) ?? task;
        }

        internal Task<T> GetWrappedAsync(IKafkaFutureImpl<T> owner, TimeSpan timeout)
            => WaitFor(GetWrappedAsync(owner), timeout);

        internal Task<T> GetWrappedAsync(IKafkaFutureImpl<T> owner, CancellationToken cancellationToken)
            => WaitFor(GetWrappedAsync(owner), cancellationToken);

        /// <summary>
        /// The listener runs on the thread that settles the owner, or at once on this thread if
        /// already settled. A failure or cancellation is passed on through Propagate; otherwise the
        /// function's result completes the dependant, and an exception it throws is propagated
        /// instead.
        /// </summary>
        internal void ThenApply<TResult>(IKafkaFutureImpl<T> owner, IKafkaFutureImpl<TResult> dependant, Func<T, TResult> function)
            => Listen(owner, source =>
            {
                var failure = source.Failure;
                if (failure is not null)
                {
                    dependant.Propagate(failure);
                    return;
                }
                TResult result;
                try { result = function(source.GetNowUnwrapped(default!)); }
                catch (Exception error) { dependant.Propagate(error); return; }
                dependant.Complete(result);
            });

        /// <summary>
        /// The action sees either the value with a null error or a default value with the failure.
        /// The dependant takes the source's outcome unless the action throws on a successful
        /// source, in which case it fails with the action's exception.
        /// </summary>
        internal void WhenComplete(IKafkaFutureImpl<T> owner, IKafkaFutureImpl<T> dependant, Action<T, Exception?> action)
            => Listen(owner, source =>
            {
                var failure = source.Failure;
                Exception? actionFailure = null;
                try
                {
                    if (failure is null)
                        action(source.GetNowUnwrapped(default!), null);
                    else
                        action(default!, failure);
                }
                catch (Exception error) { actionFailure = error; }
                // The source's error takes precedence: the action receives it without altering the chain.
                if (failure is not null) { dependant.Propagate(failure); return; }
                if (actionFailure is not null) { dependant.Propagate(actionFailure); return; }
                // On success the source's original value passes through; the action cannot replace
                // it.
                dependant.Complete(source.GetNowUnwrapped(default!));
            });

        internal void AddListener(IKafkaFutureImpl<T> owner, Action<IKafkaFutureImpl> listener)
            => Listen(owner, listener);

        /// <summary>
        /// Produces text such as KafkaFuture{value=42,exception=null,done=true}, formatting the
        /// value invariantly and showing it only for a non-null success. done reads true only for a
        /// failure, a cancellation or a non-null success, so a pending future and a success holding
        /// null both print done=false.
        /// </summary>
        internal string ToString(IKafkaFutureImpl<T> owner)
        {
            ReadSource(owner);
            var stateValue = _state;
            var value = stateValue == Succeeded && _value is not null
                ? Convert.ToString(_value, CultureInfo.InvariantCulture) ?? "null" : "null";
            var failure = stateValue >= Failed ? Failure : null;
            var exception = failure is null ? "null" : JavaText.ToString(failure);
            var done = failure is not null || (stateValue == Succeeded && _value is not null) ? "true" : "false";
            return "KafkaFuture{value=" + value + ",exception=" + exception + ",done=" + done + "}";
        }

        /// <summary>
        /// Throws the flavour's TimeoutException if the task is unfinished in time; otherwise
        /// awaiting the task returns its value or rethrows its failure.
        /// </summary>
        private static async Task<T> WithTimeout(Task<T> task, TimeSpan timeout, bool send)
        {
            if (!await CompletesWithin(task, timeout).ConfigureAwait(false))
                throw TimedOut(timeout, send);
            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Integer division truncates the milliseconds: a timeout of 1.9999 ms, or 19999 ticks,
        /// prints as 1 ms.
        /// </summary>
        private static Exception TimedOut(TimeSpan timeout, bool send)
            => send ? new TimeoutException("Timeout after waiting for " + (timeout.Ticks / TimeSpan.TicksPerMillisecond).ToString(CultureInfo.InvariantCulture) + " ms.")
                : new TimeoutException();

        /// <summary>
        /// Cancellation only abandons this wait; the underlying task keeps running and its other
        /// observers are unaffected.
        /// </summary>
        private static async Task<T> WithCancellation(Task<T> task, CancellationToken cancellationToken)
        {
            await AwaitUntil(task, cancellationToken).ConfigureAwait(false);
            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Races the task against a delay for the remaining time, recomputed each round from a
        /// stopwatch, so a timeout longer than int.MaxValue milliseconds simply takes several
        /// rounds. When the task wins, cancelling the probe token ends the still-pending delay and
        /// its timer.
        /// </summary>
        private static async Task<bool> CompletesWithin(Task task, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            var remainingProbe = new CancellationTokenSource();
            try
            {
                for (;;)
                {
                    var remaining = RemainingMilliseconds(clock, timeout);
                    if (remaining <= 0)
                        return false;
                    var delay = Task.Delay((int)Math.Min(remaining, int.MaxValue), remainingProbe.Token);
                    if (await Task.WhenAny(task, delay).ConfigureAwait(false) == task)
                    {
                        remainingProbe.Cancel();
                        return true;
                    }
                }
            }
            finally
            {
                remainingProbe.Dispose();
            }
        }

        /// <summary>
        /// The registration completes a private TaskCompletionSource when the token fires, turning
        /// cancellation into a task that WhenAny can race; the using detaches it from the token
        /// afterwards. If the token wins, the thrown OperationCanceledException carries that token.
        /// </summary>
        private static async Task AwaitUntil(Task task, CancellationToken cancellationToken)
        {
            var caller = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var registration = cancellationToken.Register(s => ((TaskCompletionSource<bool>)s!).TrySetResult(true), caller);
            if (await Task.WhenAny(task, caller.Task).ConfigureAwait(false) != task)
                throw new OperationCanceledException(cancellationToken);
        }

        private int StateFor(Exception error)
            => error is OperationCanceledException && _mayCancel ? Cancelled : Failed;

        /// <summary>
        /// Captures the exception before locking so Answer can later rethrow it with its original
        /// stack. Otherwise mirrors Complete: the first settlement wins, and _propagated is
        /// recorded together with the state.
        /// </summary>
        private bool Fail(IKafkaFutureImpl<T> owner, int state, Exception error, bool propagated)
        {
            var dispatch = ExceptionDispatchInfo.Capture(error);
            TaskCompletionSource<T>? task, wrapped;
            List<Action<IKafkaFutureImpl<T>>>? listeners;
            lock (owner)
            {
                if (_state != Pending)
                    return false;
                _failure = dispatch;
                _propagated = propagated;
                _state = state;
                task = _task; wrapped = _wrapped as TaskCompletionSource<T>; listeners = _listeners; _listeners = null;
                Monitor.PulseAll(owner);
            }

            Settled(owner, task, wrapped, listeners);
            return true;
        }

        /// <summary>
        /// Runs on the settling thread after the lock is released, with listeners invoked
        /// synchronously in the order they were added.
        /// </summary>
        private void Settled(IKafkaFutureImpl<T> owner, TaskCompletionSource<T>? task, TaskCompletionSource<T>? wrapped,
            List<Action<IKafkaFutureImpl<T>>>? listeners)
        {
            // Publish waiters before dependants so whole-graph readers see settled futures.
            if (task is not null)
                SetTask(task);
            if (wrapped is not null)
                SetWrappedTask(wrapped);
            if (listeners is not null)
                foreach (var listener in listeners)
                    listener(owner);
        }

        /// <summary>
        /// Reads the already final state, so it is only meaningful after settlement; the Try
        /// methods make repeated calls from GetAsync and Settled harmless. Cancelled yields a
        /// cancelled task carrying the original token, and every other state is treated as Failed.
        /// </summary>
        private void SetTask(TaskCompletionSource<T> task)
        {
            switch (_state)
            {
                case Succeeded:
                    task.TrySetResult(_value);
                    break;
                case Cancelled:
                    task.TrySetCanceled(((OperationCanceledException)_failure!.SourceException).CancellationToken);
                    break;
                default:
                    task.TrySetException(_failure!.SourceException);
                    break;
            }
        }

        /// <summary>
        /// Null means no wrapper has been published yet.
        /// </summary>
        private static Task<T>? WrappedTask(object? wrapped)
            => wrapped is TaskCompletionSource<T> assumed ? assumed.Task : (Task<T>?)wrapped;

        private void SetWrappedTask(TaskCompletionSource<T> wrapped)
        {
            // The consumer-facing wrapper carries an execution failure; cancellation stays a cancellation.
            if (_state == Failed)
                wrapped.TrySetException(new ExecutionException(_failure!.SourceException));
            else
                SetTask(wrapped);
        }

        /// <summary>
        /// Checking and adding under one lock means a listener is either captured by the settling
        /// thread or run here on the caller's thread after the lock is released, never both and
        /// never neither.
        /// </summary>
        private void Listen(IKafkaFutureImpl<T> owner, Action<IKafkaFutureImpl<T>> listener)
        {
            lock (owner)
            {
                if (_state == Pending)
                {
                    (_listeners ??= new List<Action<IKafkaFutureImpl<T>>>()).Add(listener);
                    return;
                }
            }
            listener(owner);
        }

        /// <summary>
        /// TryRead returns false while the source has nothing yet. When it yields an outcome,
        /// Complete or CompleteWithError settles this state; if another thread settled first, those
        /// calls return false and the read outcome is dropped.
        /// </summary>
        private void ReadSource(IKafkaFutureImpl<T> owner)
        {
            if (_source is null || _state != Pending)
                return;
            if (_source.TryRead(out var value, out var failure))
            {
                if (failure is null)
                    Complete(owner, value!);
                else
                    CompleteWithError(owner, failure);
            }
        }

        /// <summary>
        /// Each round polls the source, then waits on the owner's monitor until Complete, Fail or a
        /// cancellation pulse wakes it. Without a source the wait is unbounded, and with one it is
        /// sliced to 100 ms; a timeout clamps the slice, so with a source and 250 ms the waits run
        /// 100, 100, then about 50 ms. Settlement is checked before the token, so a settled future
        /// wins over a fired token.
        /// </summary>
        private bool AwaitSettled(IKafkaFutureImpl<T> owner, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // A missing stopwatch stands for an infinite timeout.
            var clock = timeout == Timeout.InfiniteTimeSpan ? null : Stopwatch.StartNew();
            for (;;)
            {
                ReadSource(owner);
                lock (owner)
                {
                    if (_state != Pending)
                        return true;
                    if (cancellationToken.IsCancellationRequested)
                        return false;
                    var wait = _source is null ? Timeout.Infinite : SourceSliceMilliseconds;
                    if (clock is not null)
                    {
                        var remaining = RemainingMilliseconds(clock, timeout);
                        if (remaining <= 0)
                            return false;
                        if (wait == Timeout.Infinite || remaining < wait)
                            wait = (int)Math.Min(remaining, int.MaxValue);
                    }
                    // Monitor.Wait releases the lock while parked, letting the settling thread
                    // take it and pulse.
                    Monitor.Wait(owner, wait);
                }
            }
        }

        /// <summary>
        /// A stored failure is rethrown with its captured stack; for a cancelled future that is the
        /// OperationCanceledException.
        /// </summary>
        private T Answer()
        {
            _failure?.Throw();
            return _value!;
        }

        /// <summary>
        /// Only Failed is wrapped in ExecutionException; Cancelled falls through to Answer and
        /// throws its OperationCanceledException unwrapped.
        /// </summary>
        private T WrappedAnswer()
            => _state == Failed ? throw new ExecutionException(_failure!.SourceException) : Answer();

        /// <summary>
        /// The shared pulse callback is registered only when the wait could block, so the token
        /// firing wakes Monitor.Wait; the using ends the registration whether the wait settles or
        /// is cancelled.
        /// </summary>
        private void AwaitSettled(IKafkaFutureImpl<T> owner, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled)
            {
                AwaitSettled(owner, Timeout.InfiniteTimeSpan, CancellationToken.None);
                return;
            }

            ReadSource(owner);
            if (_state == Pending)
            {
                var settled = false;
                using (cancellationToken.Register(s_pulseWaiters, owner))
                    settled = AwaitSettled(owner, Timeout.InfiniteTimeSpan, cancellationToken);
                if (!settled)
                    throw new OperationCanceledException(cancellationToken);
            }
        }

        /// <summary>
        /// Rounds up so a fraction of a millisecond still left counts as 1 rather than ending the
        /// wait early; 0.3 ms remaining gives 1, and a non-positive timeout gives 0.
        /// </summary>
        private static long RemainingMilliseconds(Stopwatch clock, TimeSpan timeout)
        {
            if (timeout <= TimeSpan.Zero)
                return 0;
            var remaining = timeout - clock.Elapsed;
            return remaining <= TimeSpan.Zero ? 0 : (long)Math.Ceiling(remaining.TotalMilliseconds);
        }
    }

    // The static helpers allow the public futures to delegate only the behaviours they need.
    internal static class FutureState
    {
        internal const string ContainsNullMessage = "futures must not contain null";

        /// <summary>
        /// Completes the given future and returns that same instance, keeping its concrete type.
        /// </summary>
        internal static TFuture CompletedFuture<TFuture, TValue>(TFuture future, TValue value)
            where TFuture : IKafkaFutureImpl<TValue>
        {
            future.Complete(value);
            return future;
        }

        /// <summary>
        /// An empty list completes result at once with null. Each listener decrements a shared
        /// counter; the first failure in completion order, not list order, is kept by
        /// CompareExchange, and the listener that brings the counter to zero completes result with
        /// null or that failure. A future listed twice registers two listeners and is counted
        /// twice.
        /// </summary>
        internal static TFuture AllOf<TFuture>(TFuture result, IReadOnlyList<IKafkaFutureImpl> futures)
            where TFuture : IKafkaFutureImpl<object?>
        {
            if (futures.Count == 0)
            {
                result.Complete(null);
                return result;
            }
            var remaining = futures.Count;
            Exception? firstFailure = null;
            Action<IKafkaFutureImpl> completed = source =>
            {
                var failure = source.Failure;
                if (failure is not null)
                    Interlocked.CompareExchange(ref firstFailure, failure, null);
                if (Interlocked.Decrement(ref remaining) == 0)
                {
                    var observed = Volatile.Read(ref firstFailure);
                    if (observed is null)
                        result.Complete(null);
                    else
                        result.CompleteWithError(observed);
                }
            };
            foreach (var future in futures)
                future.AddListener(completed);
            return result;
        }

        /// <summary>
        /// Waits for every value through AllOf, then builds a dictionary with the given comparer,
        /// or the default one when it is null. The pairs are enumerated again, so for duplicate
        /// keys the later pair's value replaces the earlier one.
        /// </summary>
        internal static IKafkaFutureImpl<IReadOnlyDictionary<TKey, TValue>> GatherAll<TKey, TValue>(
            IKafkaFutureImpl<object?> all, IReadOnlyCollection<KeyValuePair<TKey, IKafkaFutureImpl<TValue>>> futures,
            IEqualityComparer<TKey>? comparer)
        {
            var pending = new List<IKafkaFutureImpl>(futures.Count);
            foreach (var pair in futures)
                pending.Add(pair.Value);
            return AllOf(all, pending).ThenApplyFunc<IReadOnlyDictionary<TKey, TValue>>(_ =>
            {
                var results = new Dictionary<TKey, TValue>(futures.Count, comparer);
                foreach (var pair in futures)
                    results[pair.Key] = pair.Value.GetNowUnwrapped(default!);
                return results;
            });
        }
    }
}
