using System;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// One incremental change to a resource's configuration: the entry and what to do with it
    /// (set, delete, append to a list, or subtract from a list).
    /// </summary>
    public sealed class AlterConfigOp
    {
        private readonly ConfigEntry _configEntry;
        private readonly OpType _opType;

        /// <summary>
        /// Creates a change.
        /// </summary>
        /// <param name="configEntry">The entry. Must not be null.</param>
        /// <param name="opType">The operation.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="configEntry"/> is null.</exception>
        public AlterConfigOp(ConfigEntry configEntry, OpType opType)
        {
            _configEntry = configEntry ?? throw new ArgumentNullException(nameof(configEntry));
            _opType = opType;
        }

        /// <summary>
        /// Returns the entry.
        /// </summary>
        public ConfigEntry ConfigEntry() => _configEntry;

        /// <summary>
        /// Returns the operation.
        /// </summary>
        public OpType OpType() => _opType;
    }
}
