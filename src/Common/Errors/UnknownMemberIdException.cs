/*
 * Exception for an unknown group member id, with the usual four public constructor shapes.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Derives from ApplicationRecoverableException, so handlers written for that base also catch
    /// it.
    /// </summary>
    public class UnknownMemberIdException : ApplicationRecoverableException {
        public UnknownMemberIdException() : base() { }
        public UnknownMemberIdException(string message, Exception innerException) : base(message, innerException) { }
        public UnknownMemberIdException(string message) : base(message) { }
        public UnknownMemberIdException(Exception innerException) : base(innerException) { }
        internal UnknownMemberIdException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 25.
        /// </summary>
        internal override int FfiId { get { return 25; } }
    }
}
