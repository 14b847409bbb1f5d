using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Common.Quota
{
    /// <summary>
    /// The changes to make to one entity's client quotas.
    /// </summary>
    public sealed class ClientQuotaAlteration
    {
        private readonly ClientQuotaEntity _entity;
        private readonly IReadOnlyCollection<Op> _ops;

        /// <summary>
        /// Creates an alteration.
        /// </summary>
        /// <param name="entity">The entity whose quotas change. Must not be null.</param>
        /// <param name="ops">The quota changes. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If either argument is null.</exception>
        public ClientQuotaAlteration(ClientQuotaEntity entity, IReadOnlyCollection<Op> ops)
        {
            _entity = entity ?? throw new ArgumentNullException(nameof(entity));
            _ops = ops ?? throw new ArgumentNullException(nameof(ops));
        }

        /// <summary>
        /// Returns the entity.
        /// </summary>
        public ClientQuotaEntity Entity() => _entity;

        /// <summary>
        /// Returns the quota changes.
        /// </summary>
        public IReadOnlyCollection<Op> Ops() => _ops;

        /// <summary>
        /// One quota change: sets the quota named by the key to the value, or removes it when the
        /// value is null.
        /// </summary>
        public sealed class Op
        {
            private readonly string _key;
            private readonly double? _value;

            /// <summary>
            /// Creates a change.
            /// </summary>
            /// <param name="key">The quota name. Must not be null.</param>
            /// <param name="value">The new value, or null to remove the quota.</param>
            /// <exception cref="ArgumentNullException">If <paramref name="key"/> is null.</exception>
            public Op(string key, double? value)
            {
                _key = key ?? throw new ArgumentNullException(nameof(key));
                _value = value;
            }

            /// <summary>
            /// Returns the quota name.
            /// </summary>
            public string Key() => _key;

            /// <summary>
            /// Returns the new value, or null when the quota is removed.
            /// </summary>
            public double? Value() => _value;
        }
    }
}
