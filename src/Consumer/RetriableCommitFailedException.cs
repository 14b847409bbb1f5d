using System;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     Error indicating an offset commit failed with a retriable exception.
    /// </summary>
    public class RetriableCommitFailedException : RetriableException
    {
        /// <param name="innerException">
        ///     underlying exception causing the commit failure.
        /// </param>
        public RetriableCommitFailedException(Exception innerException) 
            : base("Offset commit failed with a retriable exception. You should retry committing " +
                   "the latest consumed offsets.", innerException)
        {
        }

        /// <param name="message">
        ///     Detailed message about this exception.
        /// </param>
        public RetriableCommitFailedException(string message) : base(message)
        {
        }

        /// <param name="message">
        ///     Detailed message about this exception.
        /// </param>
        /// <param name="innerException">
        ///     underlying exception causing the commit failure.
        /// </param>
        public RetriableCommitFailedException(string message, Exception innerException) 
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Only this constructor carries a CoreError. The public ones build the exception from a
        /// message and an inner exception alone.
        /// </summary>
        internal RetriableCommitFailedException(CoreError error, string message, Exception innerException)
                : base(error, message, innerException)
        {
        }


        /// <summary>
        /// Distinct from the -20, -21 and -22 of the offset exceptions.
        /// </summary>
        internal override int FfiId { get { return -23; } }
    }
}
