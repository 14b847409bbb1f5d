using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// One configuration entry: a name and a value, with what a describe reports about it.
    /// </summary>
    public sealed class ConfigEntry
    {
        private readonly string _name;
        private readonly string? _value;
        private readonly ConfigSource _source;
        private readonly bool _isSensitive;
        private readonly bool _isReadOnly;
        private readonly IReadOnlyList<ConfigSynonym> _synonyms;
        private readonly ConfigType? _type;
        private readonly string? _documentation;

        /// <summary>
        /// Creates an entry with a name and a value, for example for an <see cref="AlterConfigOp"/>.
        /// The source is UNKNOWN, the entry is neither sensitive nor read-only, and it has no
        /// synonyms, type or documentation.
        /// </summary>
        /// <param name="name">The config name. Must not be null.</param>
        /// <param name="value">The config value; may be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="name"/> is null.</exception>
        public ConfigEntry(string name, string? value)
            : this(name, value, ConfigSource.UNKNOWN, false, false, Array.Empty<ConfigSynonym>(), null, null)
        {
        }

        /// <summary>
        /// Creates an entry with everything a describe reports.
        /// </summary>
        /// <param name="name">The config name. Must not be null.</param>
        /// <param name="value">The config value; null when not set or sensitive.</param>
        /// <param name="source">Where the value comes from.</param>
        /// <param name="isSensitive">Whether the value is sensitive.</param>
        /// <param name="isReadOnly">Whether the value can be changed.</param>
        /// <param name="synonyms">The synonyms, in precedence order.</param>
        /// <param name="type">The value type, or null when not reported.</param>
        /// <param name="documentation">The documentation, or null when not reported.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="name"/> is null.</exception>
        public ConfigEntry(string name, string? value, ConfigSource source, bool isSensitive, bool isReadOnly,
            IReadOnlyList<ConfigSynonym> synonyms, ConfigType? type, string? documentation)
        {
            _name = name ?? throw new ArgumentNullException(nameof(name));
            _value = value;
            _source = source;
            _isSensitive = isSensitive;
            _isReadOnly = isReadOnly;
            _synonyms = synonyms;
            _type = type;
            _documentation = documentation;
        }

        /// <summary>
        /// Returns the config name.
        /// </summary>
        public string Name() => _name;

        /// <summary>
        /// Returns the config value, or null.
        /// </summary>
        public string? Value() => _value;

        /// <summary>
        /// Returns where the value comes from.
        /// </summary>
        public ConfigSource Source() => _source;

        /// <summary>
        /// Returns whether the value is sensitive.
        /// </summary>
        public bool IsSensitive() => _isSensitive;

        /// <summary>
        /// Returns whether the value is read-only.
        /// </summary>
        public bool IsReadOnly() => _isReadOnly;

        /// <summary>
        /// Returns the synonyms, in precedence order.
        /// </summary>
        public IReadOnlyList<ConfigSynonym> Synonyms() => _synonyms;

        /// <summary>
        /// Returns the value type, or null when not reported.
        /// </summary>
        public ConfigType? Type() => _type;

        /// <summary>
        /// Returns the documentation, or null when not reported.
        /// </summary>
        public string? Documentation() => _documentation;

        /// <summary>
        /// Where a config value comes from.
        /// </summary>
        public enum ConfigSource
        {
            DYNAMIC_TOPIC_CONFIG,
            DYNAMIC_BROKER_LOGGER_CONFIG,
            DYNAMIC_BROKER_CONFIG,
            DYNAMIC_DEFAULT_BROKER_CONFIG,
            DYNAMIC_CLIENT_METRICS_CONFIG,
            DYNAMIC_GROUP_CONFIG,
            STATIC_BROKER_CONFIG,
            DEFAULT_CONFIG,
            UNKNOWN
        }

        /// <summary>
        /// The type of a config value.
        /// </summary>
        public enum ConfigType
        {
            BOOLEAN,
            STRING,
            INT,
            SHORT,
            LONG,
            DOUBLE,
            LIST,
            CLASS,
            PASSWORD,
            UNKNOWN
        }

        /// <summary>
        /// Another name under which a value of this config is set, with that value and its source.
        /// </summary>
        public sealed class ConfigSynonym
        {
            private readonly string _name;
            private readonly string? _value;
            private readonly ConfigSource _source;

            /// <summary>
            /// Creates a synonym.
            /// </summary>
            public ConfigSynonym(string name, string? value, ConfigSource source)
            {
                _name = name;
                _value = value;
                _source = source;
            }

            /// <summary>
            /// Returns the synonym's name.
            /// </summary>
            public string Name() => _name;

            /// <summary>
            /// Returns the synonym's value, or null.
            /// </summary>
            public string? Value() => _value;

            /// <summary>
            /// Returns where the synonym's value comes from.
            /// </summary>
            public ConfigSource Source() => _source;
        }
    }
}
