/*
 * ApiException subtype that forwards three constructor shapes to the base unchanged and reports a
 * fixed FfiId; it declares no fields.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidUpdateVersionException : ApiException
    {
        public InvalidUpdateVersionException(string message) : base(message) { }

        public InvalidUpdateVersionException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload that adds a CoreError.
        /// </summary>
        internal InvalidUpdateVersionException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 95;
    }
}
