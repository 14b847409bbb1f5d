/*
 * Exception type for an invalid record. It sits one namespace above Errors and reaches
 * ApiException through that using directive, and its constructors only forward to the base.
 */
using System;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common
{
    /// <summary>
    /// A record is invalid.
    /// </summary>
    public class InvalidRecordException : ApiException
    {
        public InvalidRecordException(string message) : base(message) { }
        public InvalidRecordException(string message, Exception innerException) : base(message, innerException) { }
        internal InvalidRecordException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Constant returned for every instance.
        /// </summary>
        internal override int FfiId => 87;
    }
}
