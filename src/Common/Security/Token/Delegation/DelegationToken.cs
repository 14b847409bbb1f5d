namespace Confluent.Kafka.Common.Security.Token.Delegation
{
    /// <summary>
    /// A delegation token: its metadata and its HMAC, which identifies the token when it is
    /// renewed or expired.
    /// </summary>
    public sealed class DelegationToken
    {
        private readonly TokenInformation _tokenInfo;
        private readonly byte[] _hmac;

        /// <summary>
        /// Creates a token.
        /// </summary>
        /// <param name="tokenInfo">The token metadata.</param>
        /// <param name="hmac">The HMAC.</param>
        public DelegationToken(TokenInformation tokenInfo, byte[] hmac)
        {
            _tokenInfo = tokenInfo;
            _hmac = hmac;
        }

        /// <summary>
        /// Returns the token metadata.
        /// </summary>
        public TokenInformation TokenInfo() => _tokenInfo;

        /// <summary>
        /// Returns the HMAC. The stored array itself is returned, not a copy.
        /// </summary>
        public byte[] Hmac() => _hmac;
    }
}
