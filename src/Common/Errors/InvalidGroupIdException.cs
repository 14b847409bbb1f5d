/*
 * ApiException subtype; all three constructors forward unchanged to the base, and FfiId returns a
 * fixed value that does not depend on the instance.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidGroupIdException : ApiException
    {
        public InvalidGroupIdException(string message, System.Exception innerException) : base(message, innerException) { }

        public InvalidGroupIdException(string message) : base(message) { }

        /// <summary>
        /// Internal overload that keeps the CoreError.
        /// </summary>
        internal InvalidGroupIdException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 24;
    }
}
