using System;
using Confluent.Kafka.Common.Resource;

namespace Confluent.Kafka.Common.Acl
{
    /// <summary>
    /// Binds a resource pattern to an access control entry. Equal when both parts are equal, so
    /// bindings can serve as dictionary keys.
    /// </summary>
    public sealed class AclBinding : IEquatable<AclBinding>
    {
        private readonly ResourcePattern _pattern;
        private readonly AccessControlEntry _entry;

        /// <summary>
        /// Creates a binding.
        /// </summary>
        /// <param name="pattern">The resource pattern. Must not be null.</param>
        /// <param name="entry">The access control entry. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If either argument is null.</exception>
        public AclBinding(ResourcePattern pattern, AccessControlEntry entry)
        {
            _pattern = pattern ?? throw new ArgumentNullException(nameof(pattern));
            _entry = entry ?? throw new ArgumentNullException(nameof(entry));
        }

        /// <summary>
        /// Returns the resource pattern.
        /// </summary>
        public ResourcePattern Pattern() => _pattern;

        /// <summary>
        /// Returns the access control entry.
        /// </summary>
        public AccessControlEntry Entry() => _entry;

        public bool Equals(AclBinding? other) =>
            other is not null && _pattern.Equals(other._pattern) && _entry.Equals(other._entry);

        public override bool Equals(object? obj) => Equals(obj as AclBinding);

        public override int GetHashCode() => HashCode.Combine(_pattern, _entry);

        public override string ToString() => "(pattern=" + _pattern + ", entry=" + _entry + ")";
    }
}
