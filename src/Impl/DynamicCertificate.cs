/*
 * Internal enums that name the outcome of setting a certificate, which certificate role is meant,
 * and how its bytes are encoded.
 */
using System.Security.Cryptography.X509Certificates;

namespace Confluent.Kafka.Impl
{
    internal enum CertificateSetResult 
    {
        Unknown = -2,
        Invalid = -1,
        /// <summary>
        /// Success is zero and both failure values are negative.
        /// </summary>
        OK = 0
    }
    internal enum CertificateType 
    {
        PublicKey = 0, 
        PrivateKey = 1,
        CA = 2
    }

    internal enum CertificateEncodingType
    {
        PKCS12 = 0,
        DER = 1, // X509 + PKCS8
        PEM = 2, // ASCII Base64 format
    }

}
