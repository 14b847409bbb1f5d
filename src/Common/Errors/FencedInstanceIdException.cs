/*
 * Exception type under ApplicationRecoverableException whose constructors all forward unchanged to
 * the base, and which reports a fixed FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class FencedInstanceIdException : ApplicationRecoverableException
    {
        public FencedInstanceIdException(string message) : base(message) { }

        public FencedInstanceIdException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload that carries a CoreError through to the base.
        /// </summary>
        internal FencedInstanceIdException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 82;
    }
}
