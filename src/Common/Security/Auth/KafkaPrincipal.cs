using System;

namespace Confluent.Kafka.Common.Security.Auth
{
    /// <summary>
    /// A principal: a type (for example "User") and a name. Its text form is "type:name".
    /// </summary>
    public sealed class KafkaPrincipal
    {
        private readonly string _principalType;
        private readonly string _name;
        private readonly bool _tokenAuthenticated;

        /// <summary>
        /// Creates a principal.
        /// </summary>
        /// <param name="principalType">The principal type, for example "User". Must not be null.</param>
        /// <param name="name">The principal name. Must not be null.</param>
        /// <param name="tokenAuthenticated">Whether the principal authenticated with a delegation token.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="principalType"/> or <paramref name="name"/> is null.</exception>
        public KafkaPrincipal(string principalType, string name, bool tokenAuthenticated = false)
        {
            _principalType = principalType ?? throw new ArgumentNullException(nameof(principalType));
            _name = name ?? throw new ArgumentNullException(nameof(name));
            _tokenAuthenticated = tokenAuthenticated;
        }

        /// <summary>
        /// Returns the principal type.
        /// </summary>
        public string GetPrincipalType() => _principalType;

        /// <summary>
        /// Returns the principal name.
        /// </summary>
        public string GetName() => _name;

        /// <summary>
        /// Returns whether the principal authenticated with a delegation token.
        /// </summary>
        public bool TokenAuthenticated() => _tokenAuthenticated;

        public override string ToString() => _principalType + ":" + _name;
    }
}
