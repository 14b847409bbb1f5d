using System;

namespace Confluent.Kafka.Common.Acl
{
    /// <summary>
    /// A filter over access control entries. A null principal or host matches any value. Equal
    /// when all four parts are equal; strings compare ordinally.
    /// </summary>
    public sealed class AccessControlEntryFilter : IEquatable<AccessControlEntryFilter>
    {
        private readonly string? _principal;
        private readonly string? _host;
        private readonly AclOperation _operation;
        private readonly AclPermissionType _permissionType;

        /// <summary>
        /// Creates a filter.
        /// </summary>
        /// <param name="principal">The principal to match, or null for any principal.</param>
        /// <param name="host">The host to match, or null for any host.</param>
        /// <param name="operation">The operation to match.</param>
        /// <param name="permissionType">The permission type to match.</param>
        public AccessControlEntryFilter(string? principal, string? host, AclOperation operation, AclPermissionType permissionType)
        {
            _principal = principal;
            _host = host;
            _operation = operation;
            _permissionType = permissionType;
        }

        /// <summary>
        /// Returns the principal, or null when any principal matches.
        /// </summary>
        public string? Principal() => _principal;

        /// <summary>
        /// Returns the host, or null when any host matches.
        /// </summary>
        public string? Host() => _host;

        /// <summary>
        /// Returns the operation.
        /// </summary>
        public AclOperation Operation() => _operation;

        /// <summary>
        /// Returns the permission type.
        /// </summary>
        public AclPermissionType PermissionType() => _permissionType;

        public bool Equals(AccessControlEntryFilter? other) =>
            other is not null
            && _operation == other._operation
            && _permissionType == other._permissionType
            && string.Equals(_principal, other._principal, StringComparison.Ordinal)
            && string.Equals(_host, other._host, StringComparison.Ordinal);

        public override bool Equals(object? obj) => Equals(obj as AccessControlEntryFilter);

        public override int GetHashCode() =>
            HashCode.Combine(_principal == null ? 0 : StringComparer.Ordinal.GetHashCode(_principal),
                _host == null ? 0 : StringComparer.Ordinal.GetHashCode(_host), _operation, _permissionType);

        public override string ToString() =>
            "(principal=" + (_principal ?? "<any>") + ", host=" + (_host ?? "<any>") + ", operation=" + _operation
            + ", permissionType=" + _permissionType + ")";
    }
}
