using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;
using Confluent.Kafka.Producer;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    ///     One delivery's caller state: the future to settle and the handler to
    ///     run.
    /// </summary>
    /// <remarks>
    ///     Registered with native code, which calls OnCompletion with the
    ///     delivery's result. The handler then runs through the reporter's
    ///     chain, the result is reported back to the producer, and the state
    ///     is released. A state kept until the producer is destroyed is
    ///     released from there instead.
    /// </remarks>
    internal class DeliveryState
    {
        private const string CallbackThrew =
            "Confluent.Kafka: an ICallback (OnCompletion) threw; the producer was told, and the record's outcome is unchanged. Details: {0}";
        private const string AsyncCallbackFailed =
            "Confluent.Kafka: an IAsyncCallback (OnCompletion) threw, or its task faulted or was canceled; the producer was told, and the record's outcome is unchanged. Details: {0}";

        /// <summary>
        /// Held in a static field so the delegate stays reachable for as long as native code may
        /// call the pointer made from it.
        /// </summary>
        private static readonly NativeMethods.CallbackOnCompletion s_onCompletion = OnCompletion;
        /// <summary>
        /// Cached so each continuation needs no new delegate; the state travels as the object
        /// argument.
        /// </summary>
        private static readonly Action<Task, object> s_onAsyncCallbackEnded = OnAsyncCallbackEnded;

        private readonly DeliveryReporter _reporter;
        private readonly ICallback _callback;           // null when none was given
        private readonly IAsyncCallback _asyncCallback; // null unless one was given

        // Used for the metadata of a delivery whose metadata could not be
        // copied out.
        private readonly string _topic;
        private readonly int _partition;

        private GCHandle _self;
        /// <summary>
        /// Holds 0 or 1 and is exchanged atomically, so Release's body runs once even if Finish and
        /// ReleaseKept race.
        /// </summary>
        private int _released;
        private volatile bool _kept;
        private RecordMetadata _delivered;
        private Exception _failure;
        private long _callbackId;

        internal DeliveryState(
            DeliveryReporter reporter,
            IKafkaFutureImpl<RecordMetadata> future,
            ICallback callback,
            string topic,
            int partition)
            : this(reporter, future, callback, null, topic, partition)
        {
        }

        internal DeliveryState(
            DeliveryReporter reporter,
            IKafkaFutureImpl<RecordMetadata> future,
            ICallback callback,
            IAsyncCallback asyncCallback,
            string topic,
            int partition)
        {
            _reporter = reporter;
            _callback = callback;
            _asyncCallback = asyncCallback;
            _topic = topic;
            _partition = partition;
            Future = future;
        }

        internal IKafkaFutureImpl<RecordMetadata> Future { get; }

        /// <summary>
        ///     Destroys a native future, freeing any error its destruction reports.
        /// </summary>
        internal static void DestroyFuture(IntPtr future)
        {
            if (future == IntPtr.Zero)
            {
                return;
            }
            IntPtr error = IntPtr.Zero;
            NativeMethods.KafkaFutureDestroy(future, ref error);
            FreeError(error);
        }

        /// <summary>
        ///     Allocates the handle and registers OnCompletion.
        /// </summary>
        internal IntPtr Register()
        {
            // Allocated first, because its pointer is what native code hands back to OnCompletion.
            // It also keeps this object alive until Release.
            _self = GCHandle.Alloc(this);

            IntPtr error = IntPtr.Zero;
            IntPtr callbackId;
            try
            {
                callbackId = NativeMethods.CallbackNew(
                    GCHandle.ToIntPtr(_self), s_onCompletion, ref error);
            }
            catch
            {
                // Released on either failure path, so no handle outlives a callback that was never
                // created.
                Release();
                throw;
            }
            if (error != IntPtr.Zero)
            {
                Release();
                KafkaException.ThrowIfFfiFailed(ref error);
            }
            return callbackId;
        }
        internal void KeepUntilDestroy()
        {
            _kept = true;
            _reporter.Keep(this);
        }
        internal void Release()
        {
            if (Interlocked.Exchange(ref _released, 1) != 0)
            {
                return;
            }
            if (_kept)
            {
                _reporter.Forget(this);
            }
            // _self stays unallocated until Register, so a Release before then has nothing to
            // free.
            if (_self.IsAllocated)
            {
                _self.Free();
            }
        }

        /// <summary>
        ///     Runs the handler, reports its outcome and settles the future.
        /// </summary>
        /// <remarks>
        ///     Returns whether an IAsyncCallback left its task pending; the
        ///     chain then stops until the task ends. queued tells whether this
        ///     delivery waited behind others: if it did, the future settles
        ///     after the reply, otherwise before it.
        /// </remarks>
        internal bool Run(bool queued)
        {
            // The async path ignores queued: it always replies first and settles the future after.
            if (_asyncCallback != null)
            {
                return RunAsyncCallback();
            }

            IntPtr report = IntPtr.Zero;
            bool settled = false;
            try
            {
                if (_callback != null)
                {
                    try
                    {
                        _callback.OnCompletion(_delivered, _failure);
                    }
                    catch (Exception thrown)
                    {
                        report = ReportOf(thrown, CallbackThrew);
                    }
                }
                // The delivery that started the chain settles its future before the reply. A
                // queued one settles after the reply, in the finally.
                if (!queued)
                {
                    CompleteFuture();
                    settled = true;
                }
            }
            finally
            {
                // The reply and release happen even if settling throws.
                Finish(report);
                if (!settled)
                {
                    CompleteFuture();
                }
            }
            return false;
        }

        /// <summary>
        ///     Runs an IAsyncCallback's OnCompletion. Returns whether its task
        ///     is still pending; its end is then handled by a continuation.
        /// </summary>
        private bool RunAsyncCallback()
        {
            Task task;
            try
            {
                task = _reporter.CallAsync(_asyncCallback, _delivered, _failure);
            }
            catch (Exception thrown)
            {
                EndAsyncCallback(thrown);
                return false;
            }

            // A null task counts as success. A finished task ends inline, and the chain goes on
            // without a continuation.
            if (task == null || task.IsCompleted)
            {
                EndAsyncCallback(task == null ? null : FailureOfTask(task));
                return false;
            }

            // The continuation only posts, so running it synchronously on whatever thread finishes
            // the task is cheap.
            task.ContinueWith(
                s_onAsyncCallbackEnded, this, CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return true;
        }

        /// <summary>
        ///     Where the handler's task finishes: its end and the chain's
        ///     resumption are posted to the completion thread.
        /// </summary>
        private static void OnAsyncCallbackEnded(Task task, object state)
        {
            DeliveryState delivery = (DeliveryState)state;
            delivery._reporter.Post(delegate
            {
                // Ended before resuming, so the next delivery runs only after this one has replied
                // and settled.
                delivery.EndAsyncCallback(FailureOfTask(task));
                delivery._reporter.Resume();
            });
        }

        /// <summary>
        ///     Reports how an IAsyncCallback ended and settles the future.
        /// </summary>
        private void EndAsyncCallback(Exception thrown)
        {
            try
            {
                Finish(thrown == null
                    ? IntPtr.Zero
                    : ReportOf(thrown, AsyncCallbackFailed));
            }
            finally
            {
                CompleteFuture();
            }
        }

        /// <summary>
        ///     How the task ended, as an exception to report.
        /// </summary>
        private static Exception FailureOfTask(Task task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                return null;
            }
            try
            {
                // GetResult rethrows the task's own exception rather than an AggregateException. A
                // canceled task throws a TaskCanceledException.
                task.GetAwaiter().GetResult();
                return null;
            }
            catch (Exception thrown)
            {
                return thrown;
            }
        }

        private void CompleteFuture()
        {
            if (_failure == null)
            {
                Future.Complete(_delivered);
            }
            else
            {
                Future.CompleteWithError(_failure);
            }
        }

        /// <summary>
        ///     Reports the handler's outcome to the producer and releases this state.
        /// </summary>
        private void Finish(IntPtr report)
        {
            _reporter.Report(_callbackId, report);
            Release();
        }

        /// <summary>
        ///     Takes the delivery's result from native code and hands the
        ///     delivery to the reporter's chain.
        /// </summary>
        private void Arrive(IntPtr metadata, IntPtr error, long callbackId)
        {
            // Kept for Finish, which may run later on the completion thread.
            _callbackId = callbackId;
            _failure = FailureOf(error);
            try
            {
                _delivered = RecordMetadataMarshal.CopyOut(metadata);
            }
            catch (Exception thrown)
            {
                // -1 marks the fields that are not known. The copy failure becomes the failure
                // only when native code reported none, so a native error is never masked.
                _delivered = new RecordMetadata(_topic, _partition, -1, -1, -1, -1);
                if (_failure == null)
                {
                    _failure = thrown;
                }
            }

            // This may run the handler here, on native code's thread, or queue it behind the
            // running chain.
            _reporter.Deliver(this);
        }

        private static void OnCompletion(
            IntPtr self, IntPtr metadata, IntPtr error, long callbackId)
        {
            // No exception may leave a callback that native code called.
            try
            {
                DeliveryState state = (DeliveryState)
                    GCHandle.FromIntPtr(self).Target;
                state.Arrive(metadata, error, callbackId);
            }
            catch (Exception)
            {
            }
        }

        private static void FreeError(IntPtr error)
        {
            if (error != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(error);
            }
        }

        private static Exception FailureOf(IntPtr error)
        {
            try
            {
                return KafkaException.FromFfiError(error, false);
            }
            catch (Exception thrown)
            {
                // A delivery whose error cannot be read fails with the conversion's exception
                // rather than looking successful.
                return thrown;
            }
        }

        /// <summary>
        ///     Turns a handler's throw into the error native code takes: logging
        ///     first, because reporting can itself fail and this runs where an
        ///     uncaught exception would take the host down with it.
        /// </summary>
        private static IntPtr ReportOf(Exception thrown, string message)
        {
            try
            {
                // thrown fills the {0} placeholder.
                Trace.TraceError(message, thrown);
            }
            catch (Exception)
            {
            }
            try
            {
                return ManagedExceptionCarrier.ToError(thrown);
            }
            catch (Exception)
            {
                // The reply then carries no error; the throw was at least traced above.
                return IntPtr.Zero;
            }
        }
    }
}
