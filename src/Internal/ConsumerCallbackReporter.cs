/*
 * Passes each consumer callback's result, either a native error or none, to the native consumer
 * through one view handle, and records which threads and asynchronous flows are inside this
 * reporter's callbacks. Synchronous callbacks push a frame on a per-thread chain and asynchronous
 * ones set an AsyncLocal flag, which Exit restores. A count of asynchronous callbacks drops only
 * once a callback's task has ended. Kept callbacks are reported as successful at once while their
 * task goes on; callers can wait for the last of them and take the first failure. After
 * MarkDestroyed, reports only free their error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    // Reports the outcome of the consumer's callbacks back to the native consumer, and tracks which threads and asynchronous flows run within such a callback.
    internal sealed class ConsumerCallbackReporter
    {
        /// <summary>
        /// Per-thread chains of frames. One thread may be inside callbacks of several reporters at
        /// once, so membership is found by walking a chain rather than by reading a single flag.
        /// </summary>
        [ThreadStatic] private static ConsumerCallbackReporter.ThreadFrame? s_syncCallbacks;
        [ThreadStatic] private static ConsumerCallbackReporter.ThreadFrame? s_handleCommits;
        private readonly nint _view;
        private readonly Action? _asyncCallbackStarted;

        /// <summary>
        /// Once set under _gate, reports no longer reach the native consumer; their error is freed
        /// instead.
        /// </summary>
        private bool _destroyed;
        private int _asyncCallbacksRunning;
        private int _keptRunning;
        /// <summary>
        /// Created by the first waiter, and completed and cleared when the kept count reaches zero.
        /// </summary>
        private TaskCompletionSource<bool>? _keptEnded;
        private Exception? _keptError;
        private Exception? _deferredError;
        private readonly object _gate = new object();
        /// <summary>
        /// Flows with the execution context, so code awaited inside an asynchronous callback still
        /// sees it set.
        /// </summary>
        private readonly AsyncLocal<bool> _inAsyncCallback = new AsyncLocal<bool>();
        internal ConsumerCallbackReporter(nint view, Action? asyncCallbackStarted = null)
        {
            _view = view;
            _asyncCallbackStarted = asyncCallbackStarted;
        }

        // Whether this thread, or this asynchronous flow, runs within one of this reporter's callbacks.
        internal bool InCallback => _inAsyncCallback.Value || OnThisThread(s_syncCallbacks);

        // Whether some asynchronous callback has been entered and not yet ended.
        internal bool RunsAsyncCallback => Volatile.Read(ref _asyncCallbacksRunning) != 0;
        internal bool InHandleCommit => OnThisThread(s_handleCommits);

        // Whether a kept callback still runs, or one ended with an error not yet taken.
        internal bool HasKeptCallbacks => Volatile.Read(ref _keptRunning) != 0 || Volatile.Read(ref _keptError) != null;

        // An asynchronous callback marks its asynchronous flow; a synchronous one marks the thread, restored to its outer marking on exit.
        internal CallbackScope Enter(bool asyncCallback)
        {
            // The running count is raised here but lowered only in EndAsyncCallback or
            // EndKeptCallback, so RunsAsyncCallback stays true after Exit until the callback's
            // task has ended.
            if (asyncCallback)
            {
                Interlocked.Increment(ref _asyncCallbacksRunning);
                _asyncCallbackStarted?.Invoke();
                var outerAsync = _inAsyncCallback.Value;
                _inAsyncCallback.Value = true;
                return new CallbackScope(asyncCallback: true, outerAsync, outerFrame: null);
            }
            // The scope holds the previous top frame. Exit must run on the same thread, with the
            // innermost scope closed first, or the chain is restored to the wrong frame.
            var outer = s_syncCallbacks;
            s_syncCallbacks = new ThreadFrame(this, outer);
            return new CallbackScope(asyncCallback: false, outerAsync: false, outer);
        }

        internal HandleCommitScope EnterHandleCommit()
        {
            var outer = s_handleCommits;
            s_handleCommits = new ThreadFrame(this, outer);
            return new HandleCommitScope(outer);
        }

        internal void Exit(CallbackScope scope)
        {
            if (scope.AsyncCallback) _inAsyncCallback.Value = scope.OuterAsync;
            else s_syncCallbacks = scope.OuterFrame;
        }

        internal void Report(long callbackId, Exception? failure)
        {
            Report(callbackId, ErrorOf(failure));
        }

        /// <summary>
        /// The error is freed here when the reporter is destroyed or the native call throws;
        /// otherwise it is passed to the native call and not freed here. Any error the call returns
        /// in callError is freed without being raised. The lock keeps MarkDestroyed from landing
        /// between the check and the call.
        /// </summary>
        internal void Report(long callbackId, nint error)
        {
            lock (_gate)
            {
                if (_destroyed)
                {
                    FreeError(error);
                    return;
                }

                var callError = IntPtr.Zero;
                try { NativeMethods.ConsumerSetCallbackResult(_view, callbackId, IntPtr.Zero, error, ref callError); }
                catch (Exception)
                {
                    FreeError(error);
                }
                FreeError(callError);
            }
        }

        /// <summary>
        /// Reports at once when starting failed, there is no task, or the task has already ended.
        /// Otherwise a continuation reports when the task ends; it runs synchronously on the
        /// completing thread and cannot be cancelled. Either way the asynchronous count drops
        /// before the report, and reported runs after it.
        /// </summary>
        internal void ReportWhenEnded(long callbackId, Task? task, Exception? started, Action? reported = null)
        {
            if (started != null || task == null || task.IsCompleted)
            {
                EndAsyncCallback(callbackId, started ?? FailureOf(task), reported);
                return;
            }

            task.ContinueWith(
                ended => EndAsyncCallback(callbackId, FailureOf(ended), reported),
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        // Reports success at once, and keeps the callback counted until its task ends.
        internal void ReportAndKeep(long callbackId, Task task, Exception? started, Action? reported = null)
        {
            // Counted under the lock, so a concurrent WhenKeptCallbacksEnd either sees this
            // callback or has already returned.
            lock (_gate) Interlocked.Increment(ref _keptRunning);
            if (started != null || task == null || task.IsCompleted)
            {
                // Even when the task has already failed, success is reported first, and the
                // failure goes only to the kept error, not to the native consumer.
                Report(callbackId, IntPtr.Zero);
                EndKeptCallback(started ?? FailureOf(task), reported);
                return;
            }

            task.ContinueWith(
                ended => EndKeptCallback(FailureOf(ended), reported),
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            // Success is reported only after the continuation is attached; the task's failure, if
            // any, is kept for TakeKeptError.
            Report(callbackId, IntPtr.Zero);
        }

        /// <summary>
        /// Returns a completed task when nothing is kept. Otherwise all callers share one task,
        /// whose continuations run asynchronously and so do not execute inside EndKeptCallback.
        /// </summary>
        internal Task WhenKeptCallbacksEnd()
        {
            lock (_gate)
            {
                if (_keptRunning == 0) return Task.CompletedTask;
                _keptEnded ??= new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                return _keptEnded.Task;
            }
        }

        /// <summary>
        /// Blocks the calling thread until the kept count reaches zero.
        /// </summary>
        internal void WaitForKeptCallbacks()
        {
            WhenKeptCallbacksEnd().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gives out the first kept failure once. After it is taken and no kept callback runs,
        /// HasKeptCallbacks turns false.
        /// </summary>
        internal Exception? TakeKeptError()
        {
            lock (_gate)
            {
                var error = _keptError;
                _keptError = null;
                return error;
            }
        }

        // Keeps the first error for the next call into the consumer.
        internal void KeepForTheNextCall(Exception? error)
        {
            lock (_gate)
            {
                if (error != null && _deferredError == null) _deferredError = error;
            }
        }

        /// <summary>
        /// Returns and clears the deferred error, so each one is raised by a single call.
        /// </summary>
        internal Exception? TakeKeptForTheNextCall()
        {
            lock (_gate)
            {
                var error = _deferredError;
                _deferredError = null;
                return error;
            }
        }

        internal void MarkDestroyed()
        {
            lock (_gate)
            {
                _destroyed = true;
            }
        }

        /// <summary>
        /// GetResult rethrows a faulted task's first inner exception, or a TaskCanceledException
        /// for a cancelled task, so the caller gets that exception rather than an
        /// AggregateException.
        /// </summary>
        private static Exception? FailureOf(Task? task)
        {
            if (task == null || task.Status == TaskStatus.RanToCompletion)
                return null;

            try
            {
                task.GetAwaiter().GetResult();
                return null;
            }
            catch (Exception exception)
            {
                return exception;
            }
        }

        /// <summary>
        /// If the exception cannot be converted, the result reported is zero, the same as success.
        /// </summary>
        private static nint ErrorOf(Exception? failure)
        {
            if (failure == null)
                return IntPtr.Zero;

            try { return ManagedExceptionCarrier.ToError(failure); }
            catch (Exception) { return IntPtr.Zero; }
        }

        private static void FreeError(nint error)
        {
            if (error != IntPtr.Zero)
                NativeMethods.ErrorDestroy(error);
        }

        private void EndAsyncCallback(long callbackId, Exception? failure, Action? reported)
        {
            Interlocked.Decrement(ref _asyncCallbacksRunning);
            Report(callbackId, failure);
            reported?.Invoke();
        }

        /// <summary>
        /// Lowers the asynchronous count as EndAsyncCallback does, runs reported, and records the
        /// failure only if none is held yet. If two kept callbacks fail, the one that ends first is
        /// what TakeKeptError returns.
        /// </summary>
        private void EndKeptCallback(Exception? failure, Action? reported)
        {
            Interlocked.Decrement(ref _asyncCallbacksRunning);
            reported?.Invoke();
            TaskCompletionSource<bool>? ended = null;
            lock (_gate)
            {
                if (failure != null && _keptError == null) _keptError = failure;
                if (Interlocked.Decrement(ref _keptRunning) == 0)
                {
                    ended = _keptEnded;
                    _keptEnded = null;
                }
            }
            // Completed outside the lock.
            ended?.TrySetResult(true);
        }

        /// <summary>
        /// Walks from the innermost frame outward and compares reporters by reference.
        /// </summary>
        private bool OnThisThread(ThreadFrame? top)
        {
            for (var frame = top; frame != null; frame = frame.Outer)
            {
                if (ReferenceEquals(frame.Reporter, this)) return true;
            }
            return false;
        }

        internal readonly struct CallbackScope
        {
            internal CallbackScope(bool asyncCallback, bool outerAsync, ThreadFrame? outerFrame)
            {
                AsyncCallback = asyncCallback;
                OuterAsync = outerAsync;
                OuterFrame = outerFrame;
            }

            internal bool AsyncCallback { get; }
            internal bool OuterAsync { get; }
            internal ThreadFrame? OuterFrame { get; }
        }

        /// <summary>
        /// Dispose puts the thread's chain back to the frame that was on top when EnterHandleCommit
        /// ran, so it must run on that same thread.
        /// </summary>
        internal readonly struct HandleCommitScope : IDisposable
        {
            private readonly ThreadFrame? _outer;
            internal HandleCommitScope(ThreadFrame? outer) { _outer = outer; }
            public void Dispose() { s_handleCommits = _outer; }
        }

        internal sealed class ThreadFrame
        {
            internal ThreadFrame(ConsumerCallbackReporter reporter, ThreadFrame? outer)
            {
                Reporter = reporter;
                Outer = outer;
            }

            internal ConsumerCallbackReporter Reporter { get; }
            internal ThreadFrame? Outer { get; }
        }
    }
}
