using System;
using System.Threading;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     A blocking future whose success carries a value: the blocking twin of
    ///     <see cref="AsyncKafkaFuture{T}"/>.
    /// </summary>
    public abstract class KafkaFuture<T> : KafkaFuture
    {
        /// <summary>
        /// Same restriction as the base: only this assembly can derive.
        /// </summary>
        private protected KafkaFuture()
        {
        }

        /// <summary>
        ///     Maps the completed value with <c>function</c>.
        /// </summary>
        public abstract KafkaFuture<TR> ThenApply<TR>(BaseFunction<T, TR> function);

        /// <summary>
        ///     Runs <c>action</c> when the future completes, whether with the value or with an error.
        /// </summary>
        public abstract KafkaFuture<T> WhenComplete(BiConsumer<T, Exception> action);

        /// <summary>
        ///     The value, waiting for completion; a failure throws.
        /// </summary>
        public abstract T Get();

        /// <summary>
        ///     As Get, bounded by <c>timeout</c>.
        /// </summary>
        public abstract T Get(TimeSpan timeout);

        /// <summary>
        ///     As Get, bounded by <c>cancellationToken</c>.
        /// </summary>
        public abstract T Get(CancellationToken cancellationToken);

        /// <summary>
        ///     The completed value, or <c>valueIfAbsent</c> while not completed.
        /// </summary>
        public abstract T GetNow(T valueIfAbsent);
    }
}
