using System.Collections;
using System.Collections.Generic;

namespace Confluent.Kafka.Internal;

/// <summary>
/// A live read-only collection over an existing dictionary's keys: every read reflects the
/// dictionary's present content.
/// </summary>
internal sealed class KeySetView<TKey, TValue> : IReadOnlyCollection<TKey>
    where TKey : notnull
{
    private readonly IReadOnlyDictionary<TKey, TValue> _map;

    /// <summary>
    /// The dictionary is referenced, not copied, so Count and enumeration follow its later changes.
    /// </summary>
    internal KeySetView(IReadOnlyDictionary<TKey, TValue> map) => _map = map;

    public int Count => _map.Count;

    public IEnumerator<TKey> GetEnumerator() => _map.Keys.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
