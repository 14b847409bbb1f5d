using System;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// Where a future reads its outcome when it is backed by something outside it, such as a
    /// native future.
    /// </summary>
    internal interface IFutureValueSource<T>
    {
        /// <summary>
        /// Whether the outcome can be read.
        /// </summary>
        bool IsDone { get; }

        /// <summary>
        /// Reads the outcome: the value, or the error. False while there is none yet.
        /// </summary>
        bool TryRead(out T value, out Exception? error);
    }
}
