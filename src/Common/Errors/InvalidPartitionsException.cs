/*
 * ApiException subtype whose public and internal constructors all pass their arguments directly to
 * the base, with FfiId returning a fixed value.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidPartitionsException : ApiException
    {
        public InvalidPartitionsException(string message) : base(message) { }

        public InvalidPartitionsException(string message, System.Exception innerException) : base(message, innerException) { }

        internal InvalidPartitionsException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        /// <summary>
        /// Same value for every instance.
        /// </summary>
        internal override int FfiId => 37;
    }
}
