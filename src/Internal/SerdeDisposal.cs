/*
 * Disposes a key serde and a value serde at most once between them, and reports any failure as a
 * Trace warning instead of throwing it. A single shared flag goes to whichever of DisposeOnce or
 * DisposeOnceAsync runs first, and later calls of either kind do nothing. Instances built by
 * OfAsyncSerdes dispose through IAsyncDisposable, and DisposeOnce blocks until that finishes;
 * other instances dispose through IDisposable on both paths. The key is always disposed before the
 * value, and a failure on the key still lets the value be disposed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Confluent.Kafka.Internal
{
    internal sealed class SerdeDisposal
    {
        private const string DisposeFailedMessage = "Exception while closing serde {0}: {1}";

        private readonly object _key;
        private readonly object _value;
        private readonly bool _asynchronous;
        /// <summary>
        /// Holds 0 until the first dispose call claims it with Interlocked.Exchange, and 1 from
        /// then on.
        /// </summary>
        private int _disposed;

        internal SerdeDisposal(object key, object value)
            : this(key, value, false)
        {
        }

        private SerdeDisposal(object key, object value, bool asynchronous)
        {
            _key = key;
            _value = value;
            _asynchronous = asynchronous;
        }

        internal static SerdeDisposal OfAsyncSerdes(object key, object value)
            => new SerdeDisposal(key, value, true);

        internal void DisposeOnce()
        {
            // Exchange returns the previous value, so among several calls, even concurrent ones,
            // only the call that sees 0 goes on to dispose.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) { return; }

            DisposeBlocking(_key);
            DisposeBlocking(_value);
        }

        internal ValueTask DisposeOnceAsync()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0) { return new ValueTask(); }

            // Serdes not built as asynchronous are disposed synchronously here, and a completed
            // ValueTask is returned.
            if (!_asynchronous)
            {
                DisposeIfDisposable(_key);
                DisposeIfDisposable(_value);
                return new ValueTask();
            }

            return DisposeBothAsync();
        }

        private async ValueTask DisposeBothAsync()
        {
            await DisposeAsync(_key).ConfigureAwait(false);
            await DisposeAsync(_value).ConfigureAwait(false);
        }

        private static async ValueTask DisposeAsync(object? serde)
        {
            if (!(serde is IAsyncDisposable disposable)) { return; }

            try
            {
                await Start(disposable).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                TraceDisposeFailure(serde, exception);
            }
        }

        private static ValueTask Start(IAsyncDisposable disposable)
        {
            // With no synchronization context and the default scheduler in place, DisposeAsync can
            // be started directly.
            if (SynchronizationContext.Current == null && TaskScheduler.Current == TaskScheduler.Default)
            {
                return disposable.DisposeAsync();
            }

            // Runs the synchronous part of DisposeAsync without the caller's context or scheduler.
            SynchronizationContext? saved = SynchronizationContext.Current;
            // The context is cleared, and DisposeAsync is started as a task on the default
            // scheduler, so its synchronous part runs without the caller's context or scheduler.
            // The saved context is restored in finally, even when DisposeAsync throws.
            SynchronizationContext.SetSynchronizationContext(null);

            try
            {
                var task = new Task<ValueTask>(disposable.DisposeAsync);
                task.RunSynchronously(TaskScheduler.Default);
                // RunSynchronously has already finished, so GetResult yields DisposeAsync's
                // ValueTask at once or rethrows what its synchronous part threw.
                return task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(saved);
            }
        }

        private void DisposeBlocking(object? serde)
        {
            if (!_asynchronous)
            {
                DisposeIfDisposable(serde);
                return;
            }

            if (!(serde is IAsyncDisposable disposable)) { return; }

            try
            {
                ValueTask disposing = Start(disposable);
                // A completed ValueTask can be read directly. An incomplete one may not support a
                // blocking GetResult, so it is turned into a Task and waited on.
                if (disposing.IsCompleted)
                {
                    disposing.GetAwaiter().GetResult();
                }
                else
                {
                    disposing.AsTask().GetAwaiter().GetResult();
                }
            }
            catch (Exception exception)
            {
                TraceDisposeFailure(serde, exception);
            }
        }

        internal static void DisposeIfDisposable(object? serde)
        {
            if (!(serde is IDisposable disposable)) { return; }

            try
            {
                disposable.Dispose();
            }
            catch (Exception exception)
            {
                TraceDisposeFailure(serde, exception);
            }
        }

        private static void TraceDisposeFailure(object serde, Exception exception)
        {
            // Invariant culture keeps the warning text the same whatever the thread's culture is.
            string message = string.Format(
                CultureInfo.InvariantCulture,
                DisposeFailedMessage,
                SerdeText(serde),
                ExceptionText(exception));
            try
            {
                Trace.TraceWarning(message);
            }
            catch (Exception)
            {
                // Tracing is unavailable; the failure has nowhere to be reported.
            }
        }

        private static string SerdeText(object serde)
        {
            try
            {
                // ToString may return null or throw. Null gives an empty name, and a throw falls
                // back to the type name.
                return serde.ToString() ?? string.Empty;
            }
            catch (Exception)
            {
                return TypeName(serde);
            }
        }

        private static string ExceptionText(Exception exception)
        {
            try
            {
                // Each fallback drops the part that might throw again: first the full text, then
                // the message, leaving only the type name.
                return exception.ToString();
            }
            catch (Exception)
            {
                string type = TypeName(exception);
                try
                {
                    return type + ": " + exception.Message;
                }
                catch (Exception)
                {
                    return type;
                }
            }
        }

        /// <summary>
        /// FullName can be null, and the short Name is used in that case.
        /// </summary>
        private static string TypeName(object value)
            => value.GetType().FullName ?? value.GetType().Name;
    }
}
