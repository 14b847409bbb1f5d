/*
 * Exception for an unknown producer id; its only public constructor takes a message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Derives from OutOfOrderSequenceException, so a catch for that type also catches this one.
    /// </summary>
    public class UnknownProducerIdException : OutOfOrderSequenceException {
        public UnknownProducerIdException(string message) : base(message) { }
        internal UnknownProducerIdException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        internal override int FfiId { get { return 59; } }
    }
}
