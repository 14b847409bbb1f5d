/*
 * ApiException raised while a group rebalance is in progress, with the usual four public
 * constructor shapes.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class RebalanceInProgressException : ApiException {
        public RebalanceInProgressException() : base() { }
        public RebalanceInProgressException(string message, Exception innerException) : base(message, innerException) { }
        public RebalanceInProgressException(string message) : base(message) { }
        public RebalanceInProgressException(Exception innerException) : base(innerException) { }
        /// <summary>
        /// Internal form passes a core error object through to ApiException together with the
        /// message and cause.
        /// </summary>
        internal RebalanceInProgressException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 27; each concrete exception in these files returns its own distinct number.
        /// </summary>
        internal override int FfiId { get { return 27; } }
    }
}
