/*
 * ApiException subtype without fields; it forwards a message or CoreError constructor to the base
 * and reports a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class NewLeaderElectedException : ApiException
    {
        public NewLeaderElectedException(string message) : base(message) { }

        internal NewLeaderElectedException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 108;
    }
}
