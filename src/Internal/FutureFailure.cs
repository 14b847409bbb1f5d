/*
 * Completes a produce send that failed before reaching the broker, such as a record a serializer
 * rejected. The user callback receives placeholder metadata and the error, and the returned future
 * is completed with that same error. Send does all of this synchronously. SendAsync prefers an
 * IAsyncCallback, and if that callback's task is still running, it completes the future only when
 * the task ends. PendingCallbacks keeps those ending tasks in a locked set and keeps an
 * async-local stack of invocations, so a waiter can tell whether it is itself running inside a
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Producer;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal
{
    static internal class FutureFailure
    {
        /// <summary>
        /// Composite format for Trace.TraceError. {0} receives the callback's base exception, or a
        /// TaskCanceledException when the task was canceled.
        /// </summary>
        const string AsyncCallbackFailed =
            "Confluent.Kafka: an IAsyncCallback (OnCompletion) task faulted or was canceled after a serializer failed the record; the record's outcome is unchanged. Details: {0}";

        // synchronous callback form
        internal static KafkaFuture<RecordMetadata> Send(
            string topic, int? partition, ApiException error, ICallback callback)
        {
            // The callback runs before the failed future is created, so it sees the error before
            // any holder of the future can.
            if (callback != null)
                callback.OnCompletion(Placeholder(topic, partition), error);
            return Failed(KafkaFutureImpl<RecordMetadata>.ForSend(), error);
        }

        // async form: when an async callback is given, it replaces the synchronous one
        internal static ValueTask<AsyncKafkaFuture<RecordMetadata>> SendAsync(
            string topic, int? partition, ApiException error,
            ICallback callback, IAsyncCallback asyncCallback, CancellationToken cancellationToken,
            PendingCallbacks pending = null)
        {
            // Checked before any callback runs, so a send whose token is already canceled invokes
            // no callback and completes no future.
            cancellationToken.ThrowIfCancellationRequested();
            var metadata = Placeholder(topic, partition);
            if (asyncCallback == null)
            {
                if (callback != null)
                    callback.OnCompletion(metadata, error);
                return new ValueTask<AsyncKafkaFuture<RecordMetadata>>(Failed(AsyncKafkaFutureImpl<RecordMetadata>.ForSend(), error));
            }

            var future = AsyncKafkaFutureImpl<RecordMetadata>.ForSend();
            PendingCallbacks.Calling calling = null;
            // With pending, the invocation goes through Call, which pushes it on the async-local
            // stack. A synchronous throw from OnCompletion leaves SendAsync with that exception.
            Task done = pending == null
                ? asyncCallback.OnCompletion(metadata, error)
                : pending.Call(asyncCallback, metadata, error, out calling);
            // A null task counts as a callback that has already finished. Both cases end on this
            // thread, so the returned future is already completed.
            if (done == null || done.IsCompleted)
            {
                EndAsyncCallback(done, future, error, pending, calling);
            }
            else
            {
                // ExecuteSynchronously ends the record on the thread that finished the callback
                // task. CancellationToken.None keeps a later cancellation from skipping the
                // ending.
                var ended = done.ContinueWith(task => EndAsyncCallback(task, future, error, pending, calling),
                    CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
                // The continuation is tracked rather than the callback task, so waiting on it also
                // waits for the record's future to be completed.
                pending?.Add(ended);
            }
            // On the continuation path this future may still be pending and completes when
            // EndAsyncCallback runs.
            return new ValueTask<AsyncKafkaFuture<RecordMetadata>>(future);
        }

        /// <summary>
        /// Stands in for broker metadata: the four numeric fields after the partition are -1, and a
        /// null partition becomes RecordMetadata.UNKNOWN_PARTITION, while partition 3 stays 3.
        /// </summary>
        static RecordMetadata Placeholder(string topic, int? partition) =>
            new RecordMetadata(topic, partition.GetValueOrDefault(RecordMetadata.UNKNOWN_PARTITION),
                -1L, -1L, -1, -1);

        /// <summary>
        /// Generic so each caller gets back the concrete future type it passed in, already failed
        /// with error.
        /// </summary>
        static TFuture Failed<TFuture>(TFuture future, ApiException error) where TFuture : IKafkaFutureImpl<RecordMetadata>
        {
            future.CompleteWithError(error);
            return future;
        }

        static void EndAsyncCallback(Task task, IKafkaFutureImpl<RecordMetadata> future, ApiException error,
            PendingCallbacks pending, PendingCallbacks.Calling calling)
        {
            // calling is set only when Call ran, so a pending set alone does not route through
            // End.
            if (pending != null && calling != null)
            {
                pending.End(calling, task, future, error);
                return;
            }
            EndAsyncCallback(task, future, error);
        }

        static void EndAsyncCallback(Task task, IKafkaFutureImpl<RecordMetadata> future, ApiException error)
        {
            try
            {
                // Faulted and canceled tasks are both reported, while a null task has nothing to
                // report.
                if (task != null && task.Status != TaskStatus.RanToCompletion)
                {
                    // GetBaseException unwraps the AggregateException. A canceled task has no
                    // Exception, so a TaskCanceledException naming the task is reported instead.
                    var ex = task.Exception?.GetBaseException() ?? new TaskCanceledException(task);
                    System.Diagnostics.Trace.TraceError(AsyncCallbackFailed, ex);
                }
            }
            catch (Exception)
            {
                // never fail the record for a bad user continuation
            }
            finally
            {
                // In finally, so the record fails with the original error whether the callback
                // succeeded, failed, or tracing threw.
                future.CompleteWithError(error);
            }
        }

        // Tracks running IAsyncCallback.OnCompletion tasks so flush and close can wait for them.
        internal sealed class PendingCallbacks
        {
            /// <summary>
            /// Holds the ending continuations from SendAsync. It is locked on itself because Add,
            /// the removal continuation and Snapshot may run on different threads.
            /// </summary>
            readonly HashSet<Task> _running = new HashSet<Task>();

            // async-local stack of the callbacks currently executing on this flow
            readonly AsyncLocal<Calling> _calling = new AsyncLocal<Calling>();

            // one OnCompletion invocation, with a signal that fires when it ends,
            // linked to the invocation it runs inside
            internal sealed class Calling
            {
                internal Calling(Calling outer)
                    => Outer = outer;

                /// <summary>
                /// Asynchronous continuations keep code that waits on Ended from running inline
                /// inside End's finally block.
                /// </summary>
                internal TaskCompletionSource<bool> Ended { get; } =
                    new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                internal Calling Outer { get; }
            }

            /// <summary>
            /// True while this flow runs inside Call or End. This includes async continuations of a
            /// callback started there, since AsyncLocal values flow with the execution context.
            /// </summary>
            internal bool Inside => _calling.Value != null;

            // run one OnCompletion with its invocation pushed on the stack
            internal Task Call(IAsyncCallback callback, RecordMetadata metadata, Exception exception,
                out Calling calling)
            {
                var outer = _calling.Value;
                calling = new Calling(outer);
                // Pushed before the invocation, so work the callback starts captures this
                // invocation as current.
                _calling.Value = calling;
                try
                {
                    return callback.OnCompletion(metadata, exception);
                }
                catch
                {
                    // synchronous throw: no end will come, so signal it now
                    calling.Ended.TrySetResult(true);
                    throw;
                }
                finally
                {
                    // Pops only on this flow, while the callback's captured context keeps its own
                    // value.
                    _calling.Value = outer;
                }
            }

            // end exactly once per Call: complete the record with this invocation current,
            // then restore the enclosing invocation and signal the end
            internal void End(Calling calling, Task task, IKafkaFutureImpl<RecordMetadata> future, ApiException error)
            {
                var outer = _calling.Value;
                // Made current while completing, so code reached from CompleteWithError on this
                // thread sees Inside.
                _calling.Value = calling;
                try
                {
                    EndAsyncCallback(task, future, error);
                }
                finally
                {
                    _calling.Value = outer;
                    // Signaled after restoring the outer invocation, so waiters in All resume only
                    // once this invocation has fully ended.
                    calling.Ended.TrySetResult(true);
                }
            }

            internal void Add(Task ended)
            {
                // Added before the removal continuation is attached, so even an already completed
                // task is removed and never lingers.
                lock (_running)
                    _running.Add(ended);
                ended.ContinueWith(task =>
                {
                    lock (_running)
                        _running.Remove(task);
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            // waits for every running callback and every invocation still open on this flow
            internal Task All()
            {
                var all = new List<Task>();
                lock (_running)
                    all.AddRange(_running);
                // Walks the stack from innermost to outermost, adding each open invocation's end
                // signal.
                for (var c = _calling.Value; c != null; c = c.Outer)
                    all.Add(c.Ended.Task);
                // With nothing to wait for, returns a completed task rather than calling WhenAll
                // on an empty list.
                return all.Count > 0 ? Task.WhenAll(all) : Task.CompletedTask;
            }

            // the callbacks running at this moment; nothing when called from inside a callback
            internal Task Snapshot()
            {
                // From inside a callback it would wait for its own continuation, which cannot
                // start until that callback returns.
                if (Inside)
                    return Task.CompletedTask;
                // ToArray copies the set under the lock, since finishing continuations keep
                // removing entries.
                lock (_running)
                    return _running.Count == 0
                        ? Task.CompletedTask
                        : Task.WhenAll(_running.ToArray());
            }

            // blocks until the callbacks running at this moment have ended
            internal void Wait()
            {
                // GetResult rethrows the first exception unwrapped rather than as an
                // AggregateException.
                Snapshot().GetAwaiter().GetResult();
            }

            // completes after first and after the callbacks running at entry
            internal Task After(Task first, CancellationToken cancellationToken)
            {
                var snapshot = this.Snapshot();
                // When no callback is running, first itself is returned with no async wrapper
                // around it.
                if (snapshot.IsCompleted)
                    return first;
                return AfterBoth(first, snapshot, cancellationToken);
            }

            static async Task AfterBoth(Task first, Task callbacks, CancellationToken cancellationToken)
            {
                // first is awaited without the token, and its exception leaves AfterBoth before
                // callbacks are considered.
                await first.ConfigureAwait(false);
                if (callbacks.IsCompleted || !cancellationToken.CanBeCanceled)
                {
                    await callbacks.ConfigureAwait(false);
                    return;
                }
                var canceled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The registration is disposed once the race ends. If the token wins, the
                // callbacks keep running but the caller gets OperationCanceledException.
                using (cancellationToken.Register(() => canceled.TrySetResult(true)))
                    if (await Task.WhenAny(callbacks, canceled.Task).ConfigureAwait(false) != callbacks)
                        throw new OperationCanceledException(cancellationToken);
            }
        }
    }
}
