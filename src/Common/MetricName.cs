using System;
using System.Collections.Generic;
using System.Linq;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     The name of a metric: its name, group and tags identify it, the description explains it.
    ///     Equal when name, group and tags are equal (strings compare ordinally).
    /// </summary>
    public sealed class MetricName : IEquatable<MetricName>
    {
        private readonly string _name;
        private readonly string _group;
        private readonly string _description;
        private readonly IReadOnlyDictionary<string, string> _tags;

        public MetricName(string name, string group, string description, IReadOnlyDictionary<string, string> tags)
        {
            _name = name;
            _group = group;
            _description = description;
            _tags = tags;
        }

        public string Name() => _name;

        public string Group() => _group;

        public string Description() => _description;

        public IReadOnlyDictionary<string, string> Tags() => _tags;

        public bool Equals(MetricName? other) =>
            other is not null
            && string.Equals(_name, other._name, StringComparison.Ordinal)
            && string.Equals(_group, other._group, StringComparison.Ordinal)
            && _tags.Count == other._tags.Count
            && _tags.All(tag => other._tags.TryGetValue(tag.Key, out string value) && string.Equals(tag.Value, value, StringComparison.Ordinal));

        public override bool Equals(object? obj) => Equals(obj as MetricName);

        public override int GetHashCode()
        {
            // The tags add up in any order, as their dictionary has none.
            int tags = 0;
            foreach (KeyValuePair<string, string> tag in _tags)
            {
                tags += HashCode.Combine(tag.Key, tag.Value);
            }

            return HashCode.Combine(_name, _group, tags);
        }

        public override string ToString() =>
            "MetricName [name=" + _name + ", group=" + _group + ", description=" + _description + ", tags="
            + "{" + string.Join(", ", _tags.Select(tag => tag.Key + "=" + tag.Value)) + "}]";
    }
}
