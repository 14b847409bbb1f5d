using System;
using System.Collections.Generic;
using System.Linq;

namespace Confluent.Kafka.Common.Quota
{
    /// <summary>
    /// The entity a client quota applies to: a map from entity type (for example "user" or
    /// "client-id") to entity name, where a null name stands for the default entity of that type.
    /// Equal when the maps hold the same entries, in any order; keys and names compare ordinally.
    /// </summary>
    public sealed class ClientQuotaEntity : IEquatable<ClientQuotaEntity>
    {
        private readonly Dictionary<string, string?> _entries;

        /// <summary>
        /// Creates an entity from its entries. The entries are copied, so later changes to
        /// <paramref name="entries"/> do not change the entity or its hash.
        /// </summary>
        /// <param name="entries">Entity type to entity name (null = the default entity). Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="entries"/> is null.</exception>
        public ClientQuotaEntity(IReadOnlyDictionary<string, string?> entries)
        {
            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }
            _entries = new Dictionary<string, string?>(entries, StringComparer.Ordinal);
        }

        /// <summary>
        /// Returns the entries: entity type to entity name, with null for the default entity.
        /// </summary>
        public IReadOnlyDictionary<string, string?> Entries() => _entries;

        public bool Equals(ClientQuotaEntity? other)
        {
            if (other is null || other._entries.Count != _entries.Count)
            {
                return false;
            }
            foreach (KeyValuePair<string, string?> entry in _entries)
            {
                if (!other._entries.TryGetValue(entry.Key, out string? value)
                    || !string.Equals(entry.Value, value, StringComparison.Ordinal))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object? obj) => Equals(obj as ClientQuotaEntity);

        /// <summary>
        /// Summed over the entries, so the order of entries does not change the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (KeyValuePair<string, string?> entry in _entries)
            {
                hash += HashCode.Combine(StringComparer.Ordinal.GetHashCode(entry.Key),
                    entry.Value == null ? 0 : StringComparer.Ordinal.GetHashCode(entry.Value));
            }
            return hash;
        }

        public override string ToString() =>
            "ClientQuotaEntity(entries={" + string.Join(", ", _entries.Select(e => e.Key + "=" + (e.Value ?? "<default>"))) + "})";
    }
}
