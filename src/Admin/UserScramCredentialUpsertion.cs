using Confluent.Kafka.Internal.Interop;
using System;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Represents the upsertion of a <see cref="ScramCredentialInfo"/>.
    /// </summary>
    public sealed class UserScramCredentialUpsertion : UserScramCredentialAlteration
    {
        /// <summary>
        /// Only bytes are kept, since the string constructor encodes the password before any
        /// constructor body runs.
        /// </summary>
        private readonly byte[] _password;
        /// <summary>
        /// Either given by the caller or produced by UserScramCredentialMarshal.GenerateSalt from
        /// the user, credential info and password.
        /// </summary>
        private readonly byte[] _salt;
        private readonly ScramCredentialInfo _credentialInfo;

        /// <summary>
        /// Initialize a class instance.
        /// </summary>
        /// <param name="user">User for which the credential is added or updated.</param>
        /// <param name="credentialInfo">The mechanism and iterations.</param>
        /// <param name="password">The password, which will be UTF-8 encoded to get the array of bytes.</param>
        /// <exception cref="ArgumentNullException">Exception thrown when any of the parameters is null.</exception>
        public UserScramCredentialUpsertion(string user, ScramCredentialInfo credentialInfo, string password)
            : this(user, credentialInfo, Utf8Marshal.QuestionMarkUtf8.GetBytes(password ?? throw new ArgumentNullException(nameof(password))))
        { }

        /// <summary>
        /// Initialize a instance.
        /// </summary>
        /// <param name="user">User for which the credential is added or updated.</param>
        /// <param name="credentialInfo">The mechanism and iterations.</param>
        /// <param name="password">The password.</param>
        /// <exception cref="ArgumentNullException">Exception thrown when any of the parameters is null.</exception>
        public UserScramCredentialUpsertion(string user, ScramCredentialInfo credentialInfo, byte[] password)
            : this(user, credentialInfo, password, UserScramCredentialMarshal.GenerateSalt(user, credentialInfo, password)) { }

        /// <summary>
        /// Initialize a instance.
        /// </summary>
        /// <param name="user">User for which the credential is added or updated.</param>
        /// <param name="credentialInfo">The mechanism and iterations.</param>
        /// <param name="password">The password.</param>
        /// <param name="salt">Salt to use.</param>
        /// <exception cref="ArgumentNullException">Exception thrown when any of the parameters is null.</exception>
        public UserScramCredentialUpsertion(string user, ScramCredentialInfo credentialInfo, byte[] password, byte[] salt) : base(user)
        {
            // These checks run after base(user) and, on the chained paths, after the password is
            // encoded or the salt is generated.
            _credentialInfo = credentialInfo ?? throw new ArgumentNullException(nameof(credentialInfo));
            _password = password ?? throw new ArgumentNullException(nameof(password));
            _salt = salt ?? throw new ArgumentNullException(nameof(salt));
        }

        /// <summary>
        /// Returns the credential info, containing the mechanism and iterations.
        /// </summary>
        public ScramCredentialInfo CredentialInfo()
        {
            return _credentialInfo;
        }

        /// <summary>
        /// Returns the salt
        /// </summary>
        public byte[] Salt()
        {
            // Returns the stored array itself, not a copy, so a caller's writes to it change this
            // instance.
            return _salt;
        }

        /// <summary>
        /// Returns the password.
        /// </summary>
        public byte[] Password()
        {
            // Returns the stored array itself, so a caller's writes to it change this instance.
            return _password;
        }
    }
}
