/*
 * ApiException for a topic that already exists, with a message constructor and a
 * message-plus-cause constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class TopicExistsException : ApiException {
        public TopicExistsException(string message) : base(message) { }
        public TopicExistsException(string message, Exception innerException) : base(message, innerException) { }
        internal TopicExistsException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 36.
        /// </summary>
        internal override int FfiId { get { return 36; } }
    }
}
