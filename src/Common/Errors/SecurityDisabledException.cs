/*
 * ApiException signalling that security is disabled, with a message constructor and a
 * message-plus-cause constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class SecurityDisabledException : ApiException {
        public SecurityDisabledException(string message) : base(message) { }
        public SecurityDisabledException(string message, Exception innerException) : base(message, innerException) { }
        internal SecurityDisabledException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 54.
        /// </summary>
        internal override int FfiId { get { return 54; } }
    }
}
