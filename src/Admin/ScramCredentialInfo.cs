namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The mechanism and iteration count of a SCRAM credential.
    /// </summary>
    public sealed class ScramCredentialInfo
    {
        private readonly ScramMechanism _mechanism;
        private readonly int _iterations;

        /// <summary>
        /// Creates credential info.
        /// </summary>
        /// <param name="mechanism">The SCRAM mechanism.</param>
        /// <param name="iterations">The number of iterations used to derive the credential.</param>
        public ScramCredentialInfo(ScramMechanism mechanism, int iterations)
        {
            _mechanism = mechanism;
            _iterations = iterations;
        }

        /// <summary>
        /// Returns the mechanism.
        /// </summary>
        public ScramMechanism Mechanism() => _mechanism;

        /// <summary>
        /// Returns the iteration count.
        /// </summary>
        public int Iterations() => _iterations;
    }
}
