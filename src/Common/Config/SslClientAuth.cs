namespace Confluent.Kafka.Common.Config
{
    /// <summary>
    ///     The SSL Client Auth setting of Kafka broker.
    /// </summary>
    public enum SslClientAuth
    {
        /// <summary>
        ///     The broker requires a client certificate.
        /// </summary>
        REQUIRED = 0,

        /// <summary>
        ///     The broker requests the client to supply a certificate, but it is not required.
        /// </summary>
        REQUESTED = 1,

        /// <summary>
        ///     The broker will not ask a client to supply a certificate.
        /// </summary>
        NONE = 2
    }
}
