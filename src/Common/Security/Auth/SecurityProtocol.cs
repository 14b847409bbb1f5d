/*
 * Security protocols stored as a 16-bit integer; PLAINTEXT is 0, the default.
 */
namespace Confluent.Kafka.Common.Security.Auth
{
    public enum SecurityProtocol : System.Int16
    {
        PLAINTEXT = 0,
        SSL = 1,
        SASL_PLAINTEXT = 2,
        SASL_SSL = 3,
    }
}
