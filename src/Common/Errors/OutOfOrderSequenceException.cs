/*
 * ApiException subtype whose two constructors forward straight to the base and whose FfiId returns
 * a fixed value.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class OutOfOrderSequenceException : ApiException
    {
        public OutOfOrderSequenceException(string message) : base(message) { }

        internal OutOfOrderSequenceException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 45;
    }
}
