using System.Collections.Generic;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The configuration of a resource: its config entries.
    /// </summary>
    public sealed class Config
    {
        private readonly IReadOnlyCollection<ConfigEntry> _entries;

        /// <summary>
        /// Creates a configuration from its entries.
        /// </summary>
        public Config(IReadOnlyCollection<ConfigEntry> entries)
        {
            _entries = entries;
        }

        /// <summary>
        /// Returns the config entries.
        /// </summary>
        public IReadOnlyCollection<ConfigEntry> Entries() => _entries;
    }
}
