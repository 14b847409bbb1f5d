using System.Collections.Generic;
using Confluent.Kafka.Common.Security.Token.Delegation;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The async result of a DescribeDelegationToken request: one future for the whole list of tokens.
    /// </summary>
    public sealed class AsyncDescribeDelegationTokenResult
    {
        private readonly IKafkaFutureImpl<IReadOnlyList<DelegationToken>> _tokens;
        private readonly SafeAdminResultHandle _native;

        private AsyncDescribeDelegationTokenResult(IKafkaFutureImpl<IReadOnlyList<DelegationToken>> tokens, SafeAdminResultHandle native)
        {
            _tokens = tokens;
            _native = native;
        }

        /// <summary>
        /// Returns a future which yields the described tokens.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyList<DelegationToken>> DelegationTokens() => AsyncAdminFutures.Of(_tokens);

        internal static AsyncDescribeDelegationTokenResult OfClient((IKafkaFutureImpl<IReadOnlyList<DelegationToken>> tokens, SafeAdminResultHandle native) native)
        {
            return new AsyncDescribeDelegationTokenResult(native.tokens, native.native);
        }
    }
}
