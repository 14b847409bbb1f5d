/*
 * Exception type for a controller that moved to another broker. It derives from ApiException, and
 * its constructors only forward to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The controller moved to another broker.
    /// </summary>
    public class ControllerMovedException : ApiException
    {
        public ControllerMovedException(string message) : base(message) { }
        public ControllerMovedException(string message, Exception innerException) : base(message, innerException) { }
        internal ControllerMovedException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Constant for all instances of this class.
        /// </summary>
        internal override int FfiId => 11;
    }
}
