using System;

namespace Confluent.Kafka.Common.Quota
{
    /// <summary>
    /// One part of a client quota filter: an entity type and how entities of that type are
    /// matched. Made through <see cref="OfEntity"/>, <see cref="OfDefaultEntity"/> or
    /// <see cref="OfEntityType"/>.
    /// </summary>
    public sealed class ClientQuotaFilterComponent
    {
        private readonly string _entityType;
        private readonly string? _match;
        private readonly ClientQuotaMatchType _matchType;

        private ClientQuotaFilterComponent(string entityType, string? match, ClientQuotaMatchType matchType)
        {
            _entityType = entityType ?? throw new ArgumentNullException(nameof(entityType));
            _match = match;
            _matchType = matchType;
        }

        /// <summary>
        /// Matches the entity of the given type with exactly the given name.
        /// </summary>
        public static ClientQuotaFilterComponent OfEntity(string entityType, string entityName) =>
            new ClientQuotaFilterComponent(entityType, entityName, ClientQuotaMatchType.Exact);

        /// <summary>
        /// Matches the default entity of the given type.
        /// </summary>
        public static ClientQuotaFilterComponent OfDefaultEntity(string entityType) =>
            new ClientQuotaFilterComponent(entityType, null, ClientQuotaMatchType.Default);

        /// <summary>
        /// Matches every entity of the given type that has a name (the default entity excluded).
        /// </summary>
        public static ClientQuotaFilterComponent OfEntityType(string entityType) =>
            new ClientQuotaFilterComponent(entityType, null, ClientQuotaMatchType.Specified);

        /// <summary>
        /// Returns the entity type.
        /// </summary>
        public string EntityType() => _entityType;

        /// <summary>
        /// Returns the entity name to match exactly; null unless the match type is Exact.
        /// </summary>
        public string? Match() => _match;

        /// <summary>
        /// Returns how entities of the type are matched.
        /// </summary>
        public ClientQuotaMatchType MatchType() => _matchType;
    }
}
