using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     The asynchronous form of <see cref="IOffsetCommitCallback"/>: the commit completion is not finished
    ///     until the returned task ends.
    /// </summary>
    public interface IAsyncOffsetCommitCallback
    {
        /// <summary>
        ///     Called when the commit request sent to the server has been acknowledged.
        /// </summary>
        /// <param name="offsets">
        ///     The offsets that were committed, or null when the commit failed or no offsets were handed back.
        /// </param>
        /// <param name="exception">
        ///     The failure of the commit, or null if it succeeded.
        /// </param>
        /// <returns>
        ///     A task that ends when the completion has been handled.
        /// </returns>
        Task OnComplete(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, Exception exception);
    }
}
