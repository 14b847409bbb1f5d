using System.Collections.Generic;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The SCRAM credentials of one user: one entry per mechanism the user has a credential for.
    /// </summary>
    public sealed class UserScramCredentialsDescription
    {
        private readonly string _name;
        private readonly IReadOnlyList<ScramCredentialInfo> _credentialInfos;

        /// <summary>
        /// Creates a description.
        /// </summary>
        public UserScramCredentialsDescription(string name, IReadOnlyList<ScramCredentialInfo> credentialInfos)
        {
            _name = name;
            _credentialInfos = credentialInfos;
        }

        /// <summary>
        /// Returns the user name.
        /// </summary>
        public string Name() => _name;

        /// <summary>
        /// Returns the user's credentials.
        /// </summary>
        public IReadOnlyList<ScramCredentialInfo> CredentialInfos() => _credentialInfos;
    }
}
