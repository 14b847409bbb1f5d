using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the topic deletion operation.
/// </summary>
public sealed class DeleteTopicsResult
{
    // Exactly one of these two dictionaries is populated.
    private readonly IReadOnlyDictionary<Uuid, KafkaFuture> _topicIdValues;
    private readonly IReadOnlyDictionary<string, KafkaFuture> _topicNameValues;

    // The native futures backing the values shown above. They are null for a
    // result created through the internal constructor.
    private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    /// <summary>
    /// Exactly one of the two maps must be non-null. Passing both or neither throws. This
    /// constructor leaves the native future list null, so All() combines the public futures.
    /// </summary>
    internal DeleteTopicsResult(IReadOnlyDictionary<Uuid, KafkaFuture> topicIdFutures, IReadOnlyDictionary<string, KafkaFuture> nameFutures)
    {
        if (topicIdFutures != null && nameFutures != null)
        {
            throw new IllegalArgumentException("topicIdFutures and nameFutures cannot both be specified.");
        }
        if (topicIdFutures == null && nameFutures == null)
        {
            throw new IllegalArgumentException("topicIdFutures and nameFutures cannot both be null.");
        }
        _topicIdValues = topicIdFutures;
        _topicNameValues = nameFutures;
    }

    /// <summary>
    /// Chains to the validating constructor, so results built from native futures obey the same
    /// one-of-two rule.
    /// </summary>
    private DeleteTopicsResult(
        IReadOnlyDictionary<Uuid, KafkaFuture> topicIdFutures, IReadOnlyDictionary<string, KafkaFuture> nameFutures,
        IReadOnlyList<IKafkaFutureImpl> nativeFutures, SafeAdminResultHandle native)
        : this(topicIdFutures, nameFutures)
    {
        _nativeFutures = nativeFutures;
        _native = native;
    }

    internal SafeAdminResultHandle Native => _native;

    /// <summary>
    /// Return a map of topic IDs to futures which can be used to check the status of
    /// individual deletions, if the deleteTopics request used topic IDs. Otherwise
    /// return null.
    /// </summary>
    public IReadOnlyDictionary<Uuid, KafkaFuture> TopicIdValues() => _topicIdValues;

    /// <summary>
    /// Return a map from topic names to futures which can be used to check the status of
    /// individual deletions, if the deleteTopics request used topic names. Otherwise
    /// return null.
    /// </summary>
    public IReadOnlyDictionary<string, KafkaFuture> TopicNameValues() => _topicNameValues;

    /// <summary>
    /// Return a future which succeeds only if all the topic deletions succeed.
    /// </summary>
    public KafkaFuture All()
    {
        // Without native futures, All() combines the public futures of whichever map is set.
        // Otherwise it combines the native futures directly, which Views() collected from the same
        // entries.
        return _nativeFutures == null
            ? SyncAdminFutures.AllOf(_topicIdValues != null ? _topicIdValues.Values : _topicNameValues.Values)
            : FutureState.AllOf<KafkaFutureImpl<object>>(new KafkaFutureImpl<object>(true, null), _nativeFutures);
    }

    /// <summary>
    /// Views() fills the shared list for whichever map the tuple carries. If both maps are present,
    /// the chained constructor throws.
    /// </summary>
    internal static DeleteTopicsResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<object>> nameFutures, IReadOnlyDictionary<Uuid, IKafkaFutureImpl<object>> idFutures, SafeAdminResultHandle native) native)
    {
        var nativeFutures = new List<IKafkaFutureImpl>();
        return new DeleteTopicsResult(
            native.idFutures == null ? null : Views(native.idFutures, EqualityComparer<Uuid>.Default, nativeFutures),
            native.nameFutures == null ? null : Views(native.nameFutures, StringComparer.Ordinal, nativeFutures),
            nativeFutures,
            native.native);
    }

    private static Dictionary<TKey, KafkaFuture> Views<TKey>(
        IReadOnlyDictionary<TKey, IKafkaFutureImpl<object>> futures, IEqualityComparer<TKey> comparer, List<IKafkaFutureImpl> nativeFutures)
    {
        // Sized to the source count; the caller picks the key comparer (ordinal for names).
        var values = new Dictionary<TKey, KafkaFuture>(futures.Count, comparer);
        foreach (var kv in futures)
        {
            // Each entry goes into both the public map and the shared native list, so the two
            // always cover the same futures.
            values.Add(kv.Key, SyncAdminFutures.Of<object>(kv.Value));
            nativeFutures.Add(kv.Value);
        }
        return values;
    }
}
