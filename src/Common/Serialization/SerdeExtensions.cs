using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     Extension methods for <see cref="ISerde{T}"/></summary>
    public static class SerdeExtensions
    {
        /// <summary>
        ///     Configure a serializer and deserializer using configure parameters.
        /// </summary>
        /// <param name="serde">
        ///     <see cref="ISerde{T}" /> instance on which to execute the methods.
        /// </param>
        /// <param name="configs">
        ///     The configuration parameters.
        /// </param>
        /// <param name="isKey">IsKey</param>
        public static void Configure<T>(
            this ISerde<T> serde,
            IReadOnlyDictionary<string, object> configs,
            bool isKey)
        {
            // Thrown before the type test, so a null serde is reported even though configuring is
            // optional.
            if (serde == null)
            {
                throw new ArgumentNullException(nameof(serde));
            }

            // Serdes without the configure interface are skipped silently. WrapperSerde implements
            // it and forwards the same configs to both halves.
            if (serde is ISerdeWithConfigure<T> serdeWithConfiguration)
            {
                serdeWithConfiguration.Configure(configs, isKey);
            }
        }
    }
}
