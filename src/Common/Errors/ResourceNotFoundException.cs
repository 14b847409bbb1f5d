/*
 * ApiException for a missing resource; it can optionally name that resource, which Resource() then
 * returns.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class ResourceNotFoundException : ApiException {
        private readonly string _resource;
        /// <summary>
        /// A lone string is treated as the message, not the resource, so Resource() returns null
        /// for this form and the next one.
        /// </summary>
        public ResourceNotFoundException(string message) : this(null, message) { }
        public ResourceNotFoundException(string message, Exception innerException) : this(null, message, innerException) { }

        /// <summary>
        /// Takes the resource first and the message second.
        /// </summary>
        public ResourceNotFoundException(string resource, string message) : base(message) { _resource = resource; }

        public ResourceNotFoundException(string resource, string message, Exception innerException) : base(message, innerException) { _resource = resource; }
        /// <summary>
        /// Internal form takes the resource last, after the core error, message and cause.
        /// </summary>
        internal ResourceNotFoundException(CoreError error, string message, Exception innerException, string resource) : base(error, message, innerException) { _resource = resource; }
        public string Resource() { return _resource; }

        internal override int FfiId { get { return 91; } }
    }
}
