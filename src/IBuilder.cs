using System.Security.Cryptography.X509Certificates;


namespace Confluent.Kafka
{
    /// <summary>
    ///     An outer-builder that is used to allow programmatic
    ///     be able to add things to a producer or consumer
    ///     after initialization.
    /// </summary>
    public interface IBuilder
    {
        /// <summary>
        ///     Add a certificate authority certificate to a producer or consumer.
        ///     Suppose there is an certificate authority CA1 and it has issues
        ///     a Client Certificate C1. This client certificate can used to 
        ///     communicate with a broker if the broker trusts (TLS) the CA1
        /// </summary>
        /// <param name="cert">
        ///     The certificate authority certificate 
        /// </param>
        IBuilder SetSSLCaCert(
            X509Certificate2 cert
        );

        /// <summary>
        ///     Add a client certificate that will be used when the consumer 
        ///     or producer connects to broker 
        /// </summary>
        /// <param name="cert">
        ///     The public portion of the client certificate. 
        ///     The associated private portion needs to be associated 
        ///     with the X509Certificate2 before hand.
        /// </param>
        IBuilder SetSSLClientCert(X509Certificate2 cert);
    }
}
