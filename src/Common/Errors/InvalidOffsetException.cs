/*
 * Non-sealed ApiException subtype with message and message-with-cause constructors plus an
 * internal CoreError one; OffsetOutOfRangeException derives from it and overrides its FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidOffsetException : ApiException
    {
        public InvalidOffsetException(string message) : base(message) { }

        public InvalidOffsetException(string message, System.Exception innerException) : base(message, innerException) { }

        internal InvalidOffsetException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => -13;
    }
}
