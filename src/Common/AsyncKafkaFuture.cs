using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     A value-less administrative operation future: the typed operations'
    ///     <c>All()</c> and <c>Operation()</c> are of this type.
    /// </summary>
    public abstract class AsyncKafkaFuture
    {
        /// <summary>
        ///     Returns a future that completes with the result of
        ///     <c>function</c> once this one completes.
        /// </summary>
        public abstract AsyncKafkaFuture<TR> ThenApply<TR>(System.Func<TR> function);

        /// <summary>
        ///     Runs <c>action</c> when the future completes, successfully or
        ///     not.
        /// </summary>
        public abstract AsyncKafkaFuture WhenComplete(System.Action<System.Exception> action);

        /// <summary>
        ///     Requests a cancel of the underlying operation; returns whether
        ///     the request took effect.
        /// </summary>
        public abstract bool Cancel(bool mayInterruptIfRunning);

        /// <summary>
        /// Value-less counterpart of the typed GetNow(T).
        /// </summary>
        public abstract void GetNow();

        /// <summary>
        ///     Whether Cancel has been called on the future.
        /// </summary>
        public abstract bool IsCancelled();

        /// <summary>
        ///     Whether the operation has completed exceptionally, whether with
        ///     an error or by a cancel.
        /// </summary>
        public abstract bool IsCompletedExceptionally();

        /// <summary>
        ///     Whether the operation has completed, successfully, with a
        ///     failure, or by cancel. To find out if the operation was
        ///     cancelled, use IsCancelled.
        /// </summary>
        public abstract bool IsDone();

        /// <summary>
        ///     A text identifying the operation and its outcome.
        /// </summary>
        public abstract override string ToString();

        /// <summary>
        /// These hooks let the value-less members reach the typed future's Task&lt;T&gt;.
        /// Task&lt;T&gt; is a Task, so completion and failure still show through.
        /// </summary>
        private protected abstract System.Threading.Tasks.Task CompletionStageTask();

        private protected abstract System.Threading.Tasks.Task GetTask();

        private protected abstract System.Threading.Tasks.Task GetTask(System.TimeSpan timeout);

        private protected abstract System.Threading.Tasks.Task GetTask(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// private protected: only subclasses inside this assembly can exist.
        /// </summary>
        private protected AsyncKafkaFuture()
        {
        }

        /// <summary>
        ///     A future already completed with <c>value</c>.
        /// </summary>
        public static AsyncKafkaFuture<TU> CompletedFuture<TU>(TU value)
        {
            // Completes at once with value; Get returns without waiting.
            return FutureState.CompletedFuture(new AsyncKafkaFutureImpl<TU>(true, null), value);
        }

        /// <summary>
        ///     A future that completes when all the given futures complete.
        /// </summary>
        public static AsyncKafkaFuture AllOf(params AsyncKafkaFuture[] futures)
        {
            // A null array is rejected before any element is read.
            if (futures == null)
            {
                throw new System.ArgumentNullException(nameof(futures));
            }

            // The cast binds before ??. A null element therefore becomes null and hits the throw,
            // while a non-null future without IKafkaFutureImpl fails the cast with
            // InvalidCastException.
            IKafkaFutureImpl[] members = new IKafkaFutureImpl[futures.Length];
            for (int i = 0; i < futures.Length; i++)
            {
                members[i] = (IKafkaFutureImpl)futures[i] ?? throw new System.ArgumentNullException(nameof(futures), "futures must not contain null");
            }

            // An empty array passes both checks and reaches FutureState.AllOf with no members.
            return FutureState.AllOf(new AsyncKafkaFutureImpl<object>(true, null), members);
        }

        /// <summary>
        ///     A future that completes when all the given futures complete.
        /// </summary>
        public static AsyncKafkaFuture AllOf<T>(params AsyncKafkaFuture<T>[] futures)
        {
            // Array covariance turns the typed array into AsyncKafkaFuture[] without copying. A
            // null array stays null and is caught by the overload above.
            return AllOf((AsyncKafkaFuture[])futures);
        }

        /// <summary>
        ///     The <c>Task</c> that completes with the operation.
        /// </summary>
        public System.Threading.Tasks.Task ToCompletionStage()
        {
            // On a typed future, this returns the same Task<T> its own ToCompletionStage gives.
            return CompletionStageTask();
        }

        /// <summary>
        ///     Waits for completion, as a <c>Task</c> that throws the error on
        ///     failure.
        /// </summary>
        public System.Threading.Tasks.Task Get()
        {
            // Reaches the typed Get through GetTask, so both views wait on the same Task.
            return GetTask();
        }

        /// <summary>
        ///     As Get, bounded by <c>timeout</c>.
        /// </summary>
        public System.Threading.Tasks.Task Get(System.TimeSpan timeout)
        {
            return GetTask(timeout);
        }

        /// <summary>
        ///     As Get, bounded by <c>cancellationToken</c>.
        /// </summary>
        public System.Threading.Tasks.Task Get(System.Threading.CancellationToken cancellationToken)
        {
            return GetTask(cancellationToken);
        }
    }
}
