using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    /// Helper methods for the consumer-group protocol (org.apache.kafka.clients.consumer.GroupProtocol).
    /// </summary>
    public static class GroupProtocolMethods
    {
        /// <summary>
        /// Used only in the error text, which names the class with its full dotted path.
        /// </summary>
        private const string JavaClass = "org.apache.kafka.clients.consumer.GroupProtocol";

        /// <summary>
        /// Returns the <see cref="GroupProtocol" /> enum constant with the specified name.
        /// </summary>
        /// <param name="name">The name of the enum to return.</param>
        /// <returns>The GroupProtocol enum value, if a constant with the specified name is found.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="name"/> is null.</exception>
        /// <exception cref="IllegalArgumentException">If there is no constant with the specified name.</exception>
        public static GroupProtocol Of(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The name is normalized by JavaText.ToUpperRoot before matching against the
            // constants. The error message quotes the normalized form, not the input.
            string upper = JavaText.ToUpperRoot(name);
            switch (upper)
            {
                case "CLASSIC":
                    return GroupProtocol.CLASSIC;
                case "CONSUMER":
                    return GroupProtocol.CONSUMER;
                default:
                    throw new IllegalArgumentException($"No enum constant {JavaClass}.{upper}");
            }
        }

    }
}
