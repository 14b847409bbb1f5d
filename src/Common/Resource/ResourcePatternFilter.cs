using System;

namespace Confluent.Kafka.Common.Resource
{
    /// <summary>
    /// A filter over resource patterns. A null name matches any name. Equal when the resource
    /// type, name and pattern type are equal; the name compares ordinally.
    /// </summary>
    public sealed class ResourcePatternFilter : IEquatable<ResourcePatternFilter>
    {
        private readonly ResourceType _resourceType;
        private readonly string? _name;
        private readonly PatternType _patternType;

        /// <summary>
        /// Creates a filter.
        /// </summary>
        /// <param name="resourceType">The resource type to match.</param>
        /// <param name="name">The resource name to match, or null for any name.</param>
        /// <param name="patternType">The pattern type to match.</param>
        public ResourcePatternFilter(ResourceType resourceType, string? name, PatternType patternType)
        {
            _resourceType = resourceType;
            _name = name;
            _patternType = patternType;
        }

        /// <summary>
        /// Returns the resource type.
        /// </summary>
        public ResourceType ResourceType() => _resourceType;

        /// <summary>
        /// Returns the resource name, or null when any name matches.
        /// </summary>
        public string? Name() => _name;

        /// <summary>
        /// Returns the pattern type.
        /// </summary>
        public PatternType PatternType() => _patternType;

        public bool Equals(ResourcePatternFilter? other) =>
            other is not null
            && _resourceType == other._resourceType
            && _patternType == other._patternType
            && string.Equals(_name, other._name, StringComparison.Ordinal);

        public override bool Equals(object? obj) => Equals(obj as ResourcePatternFilter);

        public override int GetHashCode() =>
            HashCode.Combine(_resourceType, _name == null ? 0 : StringComparer.Ordinal.GetHashCode(_name), _patternType);

        public override string ToString() =>
            "ResourcePatternFilter(resourceType=" + _resourceType + ", name=" + (_name ?? "<any>") + ", patternType=" + _patternType + ")";
    }
}
