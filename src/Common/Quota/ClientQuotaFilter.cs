using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Common.Quota
{
    /// <summary>
    /// Selects the client quotas to describe. Made through <see cref="Contains"/> (entities that
    /// match every component, whatever other entity types they have) or <see cref="ContainsOnly"/>
    /// (entities that match every component and have no other entity types).
    /// </summary>
    public sealed class ClientQuotaFilter
    {
        private readonly IReadOnlyCollection<ClientQuotaFilterComponent> _components;
        private readonly bool _strict;

        private ClientQuotaFilter(IReadOnlyCollection<ClientQuotaFilterComponent> components, bool strict)
        {
            _components = components ?? throw new ArgumentNullException(nameof(components));
            _strict = strict;
        }

        /// <summary>
        /// Matches entities that satisfy every component; they may also have other entity types.
        /// An empty collection matches every entity.
        /// </summary>
        public static ClientQuotaFilter Contains(IReadOnlyCollection<ClientQuotaFilterComponent> components) =>
            new ClientQuotaFilter(components, false);

        /// <summary>
        /// Matches entities that satisfy every component and have no other entity types.
        /// </summary>
        public static ClientQuotaFilter ContainsOnly(IReadOnlyCollection<ClientQuotaFilterComponent> components) =>
            new ClientQuotaFilter(components, true);

        /// <summary>
        /// Returns the components.
        /// </summary>
        public IReadOnlyCollection<ClientQuotaFilterComponent> Components() => _components;

        /// <summary>
        /// True for a filter made by <see cref="ContainsOnly"/>.
        /// </summary>
        public bool Strict() => _strict;
    }
}
