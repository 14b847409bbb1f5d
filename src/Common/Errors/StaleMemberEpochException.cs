/*
 * ApiException for a stale member epoch; its only public constructor takes a message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class StaleMemberEpochException : ApiException {
        public StaleMemberEpochException(string message) : base(message) { }
        internal StaleMemberEpochException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 113.
        /// </summary>
        internal override int FfiId { get { return 113; } }
    }
}
