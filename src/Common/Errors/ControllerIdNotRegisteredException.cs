/*
 * Exception type for a controller id that is not registered. It derives from ApiException, and its
 * three constructors pass their arguments unchanged to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The controller id is not registered.
    /// </summary>
    public class ControllerIdNotRegisteredException : ApiException
    {
        public ControllerIdNotRegisteredException(string message) : base(message) { }
        public ControllerIdNotRegisteredException(string message, Exception innerException) : base(message, innerException) { }
        internal ControllerIdNotRegisteredException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed per-class value, never taken from the instance.
        /// </summary>
        internal override int FfiId => 136;
    }
}
