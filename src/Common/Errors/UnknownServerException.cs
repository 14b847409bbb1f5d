/*
 * ApiException for an unknown server-side error, with all four public constructor shapes.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class UnknownServerException : ApiException {
        public UnknownServerException() : base() { }
        public UnknownServerException(string message) : base(message) { }
        public UnknownServerException(Exception innerException) : base(innerException) { }
        public UnknownServerException(string message, Exception innerException) : base(message, innerException) { }
        internal UnknownServerException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId -1 for this type.
        /// </summary>
        internal override int FfiId { get { return -1; } }
    }
}
