/*
 * Holds the accepted log level names as string constants, plus one read-only collection of all
 * six.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Confluent.Kafka.Common.Config {
    public class LogLevelConfig {
        public const string FATAL_LOG_LEVEL = "FATAL";
        public const string ERROR_LOG_LEVEL = "ERROR";
        public const string WARN_LOG_LEVEL = "WARN";
        public const string INFO_LOG_LEVEL = "INFO";
        public const string DEBUG_LOG_LEVEL = "DEBUG";
        public const string TRACE_LOG_LEVEL = "TRACE";
        /// <summary>
        /// Lists the six constants in declaration order. ReadOnlyCollection wraps the new array
        /// without copying it, and no other reference to that array exists, so the contents cannot
        /// be changed through this field.
        /// </summary>
        public static readonly IReadOnlyCollection<string> VALID_LOG_LEVELS = new ReadOnlyCollection<string>(new string[]{FATAL_LOG_LEVEL, ERROR_LOG_LEVEL, WARN_LOG_LEVEL, INFO_LOG_LEVEL, DEBUG_LOG_LEVEL, TRACE_LOG_LEVEL});
    }
}
