/*
 * RetriableException subtype with a public message constructor, an internal CoreError constructor
 * and a fixed FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class OffsetNotAvailableException : RetriableException
    {
        public OffsetNotAvailableException(string message) : base(message) { }

        internal OffsetNotAvailableException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        /// <summary>
        /// Same for every instance.
        /// </summary>
        internal override int FfiId => 78;
    }
}
