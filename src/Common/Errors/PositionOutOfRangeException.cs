/*
 * ApiException subtype, not an InvalidOffsetException subtype, whose three constructors forward to
 * the base and whose FfiId is fixed.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class PositionOutOfRangeException : ApiException
    {
        public PositionOutOfRangeException(string message) : base(message) { }

        public PositionOutOfRangeException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload that also passes a CoreError.
        /// </summary>
        internal PositionOutOfRangeException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 99;
    }
}
