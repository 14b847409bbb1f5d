using System;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A change to one user's SCRAM credentials.
    /// </summary>
    public abstract class UserScramCredentialAlteration
    {
        private readonly string _user;

        /// <summary>
        /// Initializes the alteration for a user.
        /// </summary>
        /// <param name="user">The user whose credentials change. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="user"/> is null.</exception>
        private protected UserScramCredentialAlteration(string user)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
        }

        /// <summary>
        /// Returns the user.
        /// </summary>
        public string User() => _user;
    }
}
