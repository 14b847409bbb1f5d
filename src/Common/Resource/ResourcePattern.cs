using System;

namespace Confluent.Kafka.Common.Resource
{
    /// <summary>
    /// A resource pattern: a resource type, a name and how the name is matched. Equal when all
    /// three are equal; the name compares ordinally.
    /// </summary>
    public sealed class ResourcePattern : IEquatable<ResourcePattern>
    {
        private readonly ResourceType _resourceType;
        private readonly string _name;
        private readonly PatternType _patternType;

        /// <summary>
        /// Creates a pattern.
        /// </summary>
        /// <param name="resourceType">The resource type.</param>
        /// <param name="name">The resource name. Must not be null.</param>
        /// <param name="patternType">How the name is matched.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="name"/> is null.</exception>
        public ResourcePattern(ResourceType resourceType, string name, PatternType patternType)
        {
            _resourceType = resourceType;
            _name = name ?? throw new ArgumentNullException(nameof(name));
            _patternType = patternType;
        }

        /// <summary>
        /// Returns the resource type.
        /// </summary>
        public ResourceType ResourceType() => _resourceType;

        /// <summary>
        /// Returns the resource name.
        /// </summary>
        public string Name() => _name;

        /// <summary>
        /// Returns the pattern type.
        /// </summary>
        public PatternType PatternType() => _patternType;

        public bool Equals(ResourcePattern? other) =>
            other is not null
            && _resourceType == other._resourceType
            && _patternType == other._patternType
            && string.Equals(_name, other._name, StringComparison.Ordinal);

        public override bool Equals(object? obj) => Equals(obj as ResourcePattern);

        public override int GetHashCode() =>
            HashCode.Combine(_resourceType, StringComparer.Ordinal.GetHashCode(_name), _patternType);

        public override string ToString() =>
            "ResourcePattern(resourceType=" + _resourceType + ", name=" + _name + ", patternType=" + _patternType + ")";
    }
}
