using System;
using Confluent.Kafka.Common.Resource;

namespace Confluent.Kafka.Common.Acl
{
    /// <summary>
    /// A filter over ACL bindings: a resource pattern filter and an access control entry filter.
    /// Equal when both parts are equal, so filters can serve as dictionary keys.
    /// </summary>
    public sealed class AclBindingFilter : IEquatable<AclBindingFilter>
    {
        private readonly ResourcePatternFilter _patternFilter;
        private readonly AccessControlEntryFilter _entryFilter;

        /// <summary>
        /// Creates a filter.
        /// </summary>
        /// <param name="patternFilter">The resource pattern filter. Must not be null.</param>
        /// <param name="entryFilter">The access control entry filter. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If either argument is null.</exception>
        public AclBindingFilter(ResourcePatternFilter patternFilter, AccessControlEntryFilter entryFilter)
        {
            _patternFilter = patternFilter ?? throw new ArgumentNullException(nameof(patternFilter));
            _entryFilter = entryFilter ?? throw new ArgumentNullException(nameof(entryFilter));
        }

        /// <summary>
        /// Returns the resource pattern filter.
        /// </summary>
        public ResourcePatternFilter PatternFilter() => _patternFilter;

        /// <summary>
        /// Returns the access control entry filter.
        /// </summary>
        public AccessControlEntryFilter EntryFilter() => _entryFilter;

        /// <summary>
        /// True when any part of the filter is UNKNOWN: the resource type, the pattern type, the
        /// operation or the permission type.
        /// </summary>
        public bool IsUnknown() =>
            _patternFilter.ResourceType() == ResourceType.UNKNOWN
            || _patternFilter.PatternType() == PatternType.UNKNOWN
            || _entryFilter.Operation() == AclOperation.UNKNOWN
            || _entryFilter.PermissionType() == AclPermissionType.UNKNOWN;

        public bool Equals(AclBindingFilter? other) =>
            other is not null && _patternFilter.Equals(other._patternFilter) && _entryFilter.Equals(other._entryFilter);

        public override bool Equals(object? obj) => Equals(obj as AclBindingFilter);

        public override int GetHashCode() => HashCode.Combine(_patternFilter, _entryFilter);

        public override string ToString() => "(patternFilter=" + _patternFilter + ", entryFilter=" + _entryFilter + ")";
    }
}
