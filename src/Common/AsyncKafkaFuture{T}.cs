using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     An async future whose success carries a value. Every future the
    ///     library hands out is of this type; <c>AsyncKafkaFuture</c> is its
    ///     value-less error-only base.
    /// </summary>
    public abstract class AsyncKafkaFuture<T> : AsyncKafkaFuture
    {
        /// <summary>
        ///     The value-or-error <c>Task</c>.
        /// </summary>
        public abstract System.Threading.Tasks.Task<T> ToCompletionStage();

        /// <summary>
        ///     Maps the completed value with <c>function</c>.
        /// </summary>
        public abstract AsyncKafkaFuture<TR> ThenApply<TR>(KafkaFuture.BaseFunction<T, TR> function);

        /// <summary>
        ///     Runs <c>action</c> when the future completes, whether with the
        ///     value or with an error.
        /// </summary>
        public abstract AsyncKafkaFuture<T> WhenComplete(KafkaFuture.BiConsumer<T, System.Exception> action);

        /// <summary>
        ///     The value, waiting for completion, as a <c>Task</c> that throws
        ///     the error on failure.
        /// </summary>
        public abstract System.Threading.Tasks.Task<T> Get();

        /// <summary>
        ///     As Get, bounded by <c>timeout</c>.
        /// </summary>
        public abstract System.Threading.Tasks.Task<T> Get(System.TimeSpan timeout);

        /// <summary>
        ///     As Get, bounded by <c>cancellationToken</c>.
        /// </summary>
        public abstract System.Threading.Tasks.Task<T> Get(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     The completed value, or <c>valueIfAbsent</c>.
        /// </summary>
        /// <param name="valueIfAbsent">
        ///     What not-yet-completed yields.
        /// </param>
        public abstract T GetNow(T valueIfAbsent);

        /// <summary>
        /// Same restriction as the base: only this assembly can derive.
        /// </summary>
        private protected AsyncKafkaFuture()
        {
        }

        /// <summary>
        /// Sealed so the typed and value-less views always hand out the same task. Calls through an
        /// AsyncKafkaFuture reference bind to the base methods, which reach the typed ones only
        /// through these overrides.
        /// </summary>
        private protected sealed override System.Threading.Tasks.Task CompletionStageTask()
        {
            return ToCompletionStage();
        }

        /// <summary>
        /// Task&lt;T&gt; returned as Task: a failure still throws when awaited through the base
        /// view.
        /// </summary>
        private protected sealed override System.Threading.Tasks.Task GetTask()
        {
            return Get();
        }

        /// <summary>
        /// The timeout is passed on unchanged to the typed Get.
        /// </summary>
        private protected sealed override System.Threading.Tasks.Task GetTask(System.TimeSpan timeout)
        {
            return Get(timeout);
        }

        /// <summary>
        /// The token is passed on unchanged to the typed Get.
        /// </summary>
        private protected sealed override System.Threading.Tasks.Task GetTask(System.Threading.CancellationToken cancellationToken)
        {
            return Get(cancellationToken);
        }
    }
}
