using System;
using System.Collections.Generic;
using Confluent.Kafka.Common.Security.Auth;

namespace Confluent.Kafka.Common.Security.Token.Delegation
{
    /// <summary>
    /// The metadata of a delegation token: its id, owner, requester, renewers and timestamps
    /// (milliseconds since the epoch).
    /// </summary>
    public sealed class TokenInformation
    {
        private readonly string _tokenId;
        private readonly KafkaPrincipal _owner;
        private readonly KafkaPrincipal _tokenRequester;
        private readonly IReadOnlyList<KafkaPrincipal> _renewers;
        private readonly long _issueTimestamp;
        private readonly long _maxTimestamp;
        private readonly long _expiryTimestamp;

        /// <summary>
        /// Creates token metadata for a token requested by its owner.
        /// </summary>
        public TokenInformation(string tokenId, KafkaPrincipal owner, IReadOnlyList<KafkaPrincipal> renewers,
            long issueTimestamp, long maxTimestamp, long expiryTimestamp)
            : this(tokenId, owner, owner, renewers, issueTimestamp, maxTimestamp, expiryTimestamp)
        {
        }

        /// <summary>
        /// Creates token metadata.
        /// </summary>
        public TokenInformation(string tokenId, KafkaPrincipal owner, KafkaPrincipal tokenRequester,
            IReadOnlyList<KafkaPrincipal> renewers, long issueTimestamp, long maxTimestamp, long expiryTimestamp)
        {
            _tokenId = tokenId;
            _owner = owner;
            _tokenRequester = tokenRequester;
            _renewers = renewers;
            _issueTimestamp = issueTimestamp;
            _maxTimestamp = maxTimestamp;
            _expiryTimestamp = expiryTimestamp;
        }

        /// <summary>
        /// Returns the token id.
        /// </summary>
        public string TokenId() => _tokenId;

        /// <summary>
        /// Returns the owner.
        /// </summary>
        public KafkaPrincipal Owner() => _owner;

        /// <summary>
        /// Returns the principal that requested the token; the owner when none was reported.
        /// </summary>
        public KafkaPrincipal TokenRequester() => _tokenRequester;

        /// <summary>
        /// Returns the principals allowed to renew the token.
        /// </summary>
        public IReadOnlyList<KafkaPrincipal> Renewers() => _renewers;

        /// <summary>
        /// Returns when the token was issued.
        /// </summary>
        public long IssueTimestamp() => _issueTimestamp;

        /// <summary>
        /// Returns the latest time the token can be renewed to.
        /// </summary>
        public long MaxTimestamp() => _maxTimestamp;

        /// <summary>
        /// Returns when the token expires unless renewed.
        /// </summary>
        public long ExpiryTimestamp() => _expiryTimestamp;
    }
}
