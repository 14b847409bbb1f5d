/*
 * ApiException subtype that forwards message, message-with-cause and internal CoreError
 * constructors to the base and reports a fixed FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class PrincipalDeserializationException : ApiException
    {
        public PrincipalDeserializationException(string message) : base(message) { }

        public PrincipalDeserializationException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Only overload that carries a CoreError; it is not public.
        /// </summary>
        internal PrincipalDeserializationException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 97;
    }
}
