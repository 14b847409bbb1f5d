/*
 * ApiException for records too large to send, optionally carrying a dictionary that maps each
 * affected topic partition to a long value.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class RecordTooLargeException : ApiException {
        /// <summary>
        /// Stays null when one of the four constructors without a dictionary is used, so
        /// RecordTooLargePartitions can return null.
        /// </summary>
        private readonly IReadOnlyDictionary<TopicPartition, long> _recordTooLargePartitions;

        public RecordTooLargeException() : base() { }
        public RecordTooLargeException(string message, Exception innerException) : base(message, innerException) { }
        public RecordTooLargeException(string message) : base(message) { }
        public RecordTooLargeException(Exception innerException) : base(innerException) { }

        /// <summary>
        /// Keeps the caller's dictionary reference as is, and attaches no cause on this path.
        /// </summary>
        public RecordTooLargeException(string message, IReadOnlyDictionary<TopicPartition, long> recordTooLargePartitions) : base(message) {
            _recordTooLargePartitions = recordTooLargePartitions;
        }
        /// <summary>
        /// Unlike the public dictionary constructor, this form also takes a core error and a cause,
        /// with the dictionary as the last argument.
        /// </summary>
        internal RecordTooLargeException(CoreError error, string message, Exception innerException, IReadOnlyDictionary<TopicPartition, long> recordTooLargePartitions) : base(error, message, innerException) { _recordTooLargePartitions = recordTooLargePartitions; }

        public IReadOnlyDictionary<TopicPartition, long> RecordTooLargePartitions() {
            return _recordTooLargePartitions;
        }

        internal override int FfiId { get { return 10; } }
    }
}
