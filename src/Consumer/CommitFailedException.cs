using System;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    /// An offset commit failed and cannot be retried.
    /// </summary>
    public class CommitFailedException : KafkaException
    {
        /// <summary>
        /// Exception type for an offset commit that failed and cannot be retried. It derives
        /// directly from KafkaException, and each constructor only forwards message, cause and core
        /// error to the base.
        /// </summary>
        public CommitFailedException(string message) : base(message) { }
        public CommitFailedException(string message, Exception innerException) : base(message, innerException) { }
        internal CommitFailedException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed value for every instance of this class.
        /// </summary>
        internal override int FfiId => -19;
    }
}
