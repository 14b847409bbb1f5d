/*
 * ApiException for when a rebootstrap is required; its public constructors take a message,
 * optionally with a cause.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class RebootstrapRequiredException : ApiException {
        public RebootstrapRequiredException(string message) : base(message) { }
        public RebootstrapRequiredException(string message, Exception innerException) : base(message, innerException) { }
        internal RebootstrapRequiredException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 129 for this type.
        /// </summary>
        internal override int FfiId { get { return 129; } }
    }
}
