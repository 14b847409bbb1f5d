using System.Collections.Generic;
using Confluent.Kafka.Common.Security.Token.Delegation;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of a DescribeDelegationToken request: one future for the whole list of tokens.
    /// </summary>
    public sealed class DescribeDelegationTokenResult
    {
        private readonly IKafkaFutureImpl<IReadOnlyList<DelegationToken>> _tokens;
        private readonly SafeAdminResultHandle _native;

        private DescribeDelegationTokenResult(IKafkaFutureImpl<IReadOnlyList<DelegationToken>> tokens, SafeAdminResultHandle native)
        {
            _tokens = tokens;
            _native = native;
        }

        /// <summary>
        /// Returns a future which yields the described tokens.
        /// </summary>
        public KafkaFuture<IReadOnlyList<DelegationToken>> DelegationTokens() => SyncAdminFutures.Of(_tokens);

        internal static DescribeDelegationTokenResult OfClient((IKafkaFutureImpl<IReadOnlyList<DelegationToken>> tokens, SafeAdminResultHandle native) native)
        {
            return new DescribeDelegationTokenResult(native.tokens, native.native);
        }
    }
}
