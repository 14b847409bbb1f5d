using System;

namespace Confluent.Kafka.Common.Acl
{
    /// <summary>
    /// An access control entry: who (principal, host) may or may not (permission type) perform
    /// which operation. Equal when all four parts are equal; strings compare ordinally.
    /// </summary>
    public sealed class AccessControlEntry : IEquatable<AccessControlEntry>
    {
        private readonly string _principal;
        private readonly string _host;
        private readonly AclOperation _operation;
        private readonly AclPermissionType _permissionType;

        /// <summary>
        /// Creates an entry.
        /// </summary>
        /// <param name="principal">The principal, for example "User:alice". Must not be null.</param>
        /// <param name="host">The host, or "*" for any host. Must not be null.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="permissionType">Whether the operation is allowed or denied.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="principal"/> or <paramref name="host"/> is null.</exception>
        public AccessControlEntry(string principal, string host, AclOperation operation, AclPermissionType permissionType)
        {
            _principal = principal ?? throw new ArgumentNullException(nameof(principal));
            _host = host ?? throw new ArgumentNullException(nameof(host));
            _operation = operation;
            _permissionType = permissionType;
        }

        /// <summary>
        /// Returns the principal.
        /// </summary>
        public string Principal() => _principal;

        /// <summary>
        /// Returns the host.
        /// </summary>
        public string Host() => _host;

        /// <summary>
        /// Returns the operation.
        /// </summary>
        public AclOperation Operation() => _operation;

        /// <summary>
        /// Returns the permission type.
        /// </summary>
        public AclPermissionType PermissionType() => _permissionType;

        public bool Equals(AccessControlEntry? other) =>
            other is not null
            && _operation == other._operation
            && _permissionType == other._permissionType
            && string.Equals(_principal, other._principal, StringComparison.Ordinal)
            && string.Equals(_host, other._host, StringComparison.Ordinal);

        public override bool Equals(object? obj) => Equals(obj as AccessControlEntry);

        public override int GetHashCode() =>
            HashCode.Combine(StringComparer.Ordinal.GetHashCode(_principal), StringComparer.Ordinal.GetHashCode(_host),
                _operation, _permissionType);

        public override string ToString() =>
            "(principal=" + _principal + ", host=" + _host + ", operation=" + _operation + ", permissionType=" + _permissionType + ")";
    }
}
