using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     A callback interface that the user can implement to trigger custom actions when a commit request completes.
    ///     The callback runs on the thread that polls the consumer.
    /// </summary>
    public interface IOffsetCommitCallback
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
        void OnComplete(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, Exception exception);
    }
}
