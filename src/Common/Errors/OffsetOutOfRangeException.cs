/*
 * InvalidOffsetException subtype whose constructors forward to that parent; its FfiId override
 * replaces the parent's -13 with 1.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class OffsetOutOfRangeException : InvalidOffsetException
    {
        public OffsetOutOfRangeException(string message) : base(message) { }

        /// <summary>
        /// Message and cause pass to InvalidOffsetException unchanged.
        /// </summary>
        public OffsetOutOfRangeException(string message, System.Exception innerException) : base(message, innerException) { }

        internal OffsetOutOfRangeException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 1;
    }
}
