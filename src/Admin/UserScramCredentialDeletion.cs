using System;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Represents the deletion of a user's SCRAM credential for one mechanism.
    /// </summary>
    public sealed class UserScramCredentialDeletion : UserScramCredentialAlteration
    {
        private readonly ScramMechanism _mechanism;

        /// <summary>
        /// Initialize a class instance.
        /// </summary>
        /// <param name="user">User for which the credential is deleted.</param>
        /// <param name="mechanism">The mechanism whose credential is deleted.</param>
        /// <exception cref="ArgumentNullException">Exception thrown when the user is null.</exception>
        public UserScramCredentialDeletion(string user, ScramMechanism mechanism) : base(user)
        {
            _mechanism = mechanism;
        }

        /// <summary>
        /// Returns the mechanism.
        /// </summary>
        public ScramMechanism Mechanism()
        {
            return _mechanism;
        }
    }
}
