using Confluent.Kafka.Common.Serialization;

namespace Confluent.Kafka.Internal;

/// <summary>
///     Supplies pre-configured key and value serializers or deserializers for the built-in client types,
///     together with the extra role validation and configuration those built-ins require.
/// </summary>
internal abstract class ConfiguredSerdes
{
    /// <summary>
    /// Subclasses supply a blocking and an awaited form of building, and both forms yield a
    /// SerdeDisposal.
    /// </summary>
    internal abstract SerdeDisposal Build();
    internal abstract ValueTask<SerdeDisposal> BuildAwaited(CancellationToken cancellationToken);
    /// <summary>
    /// Disposal likewise comes in a blocking and an awaited form.
    /// </summary>
    internal abstract void DisposeBuilt();
    internal abstract ValueTask DisposeBuiltAwaited();

    /// <summary>
    ///     Configures a sync key and value serializer pair for a producer based on the supplied configurations and serializers,
    ///     ensuring each satisfies both the base Serde contract and the producer specific configuration requirements.
    /// </summary>
    internal static ConfiguredSerdes<ISerializer<TKey>, ISerializer<TValue>> Serializers<TKey, TValue>(
        IReadOnlyDictionary<string, object> configs,
        ISerializer<TKey> keySerializer,
        ISerializer<TValue> valueSerializer) =>
            new(
                configs,
                keySerializer,
                valueSerializer,
                new Role<ISerializer<TKey>>(
                    "key.serializer",
                    check: static serializer => SerdeGuard.Check(serializer, "producer", true),
                    configure: static (serializer, configs, isKey) =>
                        serializer.Configure(configs, isKey)),
                new Role<ISerializer<TValue>>(
                    "value.serializer",
                    check: static serializer => SerdeGuard.Check(serializer, "producer", true),
                    configure: static (serializer, configs, isKey) =>
                        serializer.Configure(configs, isKey)),
                "Failed to construct kafka producer",
                false,
                true);

    /// <summary>
    ///     Configures a sync key and value deserializer pair for a consumer based on the supplied configurations and deserializers,
    ///     ensuring each satisfies both the base Serde contract and the consumer specific configuration requirements.
    /// </summary>
    internal static ConfiguredSerdes<IDeserializer<TKey>, IDeserializer<TValue>> Deserializers<TKey, TValue>(
        IReadOnlyDictionary<string, object> configs,
        IDeserializer<TKey> keyDeserializer,
        IDeserializer<TValue> valueDeserializer) =>
            new(
                configs,
                keyDeserializer,
                valueDeserializer,
                new Role<IDeserializer<TKey>>(
                    "key.deserializer",
                    check: static deserializer => SerdeGuard.Check(deserializer, "consumer", true),
                    configure: static (deserializer, configs, isKey) =>
                        deserializer.Configure(configs, isKey)),
                new Role<IDeserializer<TValue>>(
                    "value.deserializer",
                    check: static deserializer => SerdeGuard.Check(deserializer, "consumer", true),
                    configure: static (deserializer, configs, isKey) =>
                        deserializer.Configure(configs, isKey)),
                "Failed to construct kafka consumer",
                false,
                false);

    /// <summary>
    ///     Configures an async key and value serializer pair for a producer based on the supplied configurations and serializers,
    ///     ensuring each satisfies both the base Serde contract and the producer specific configuration requirements.
    /// </summary>
    internal static ConfiguredSerdes<IAsyncSerializer<TKey>, IAsyncSerializer<TValue>> AsyncSerializers<TKey, TValue>(
        IReadOnlyDictionary<string, object> configs,
        IAsyncSerializer<TKey> keySerializer,
        IAsyncSerializer<TValue> valueSerializer) =>
            new(
                configs,
                keySerializer,
                valueSerializer,
                new Role<IAsyncSerializer<TKey>>(
                    "key.serializer",
                    check: static serializer => SerdeGuard.Check(serializer, "producer", true),
                    configureAwaited: static (serializer, configs, isKey, c) =>
                        serializer.Configure(configs, isKey, c)),
                new Role<IAsyncSerializer<TValue>>(
                    "value.serializer",
                    check: static serializer => SerdeGuard.Check(serializer, "producer", true),
                    configureAwaited: static (serializer, configs, isKey, c) =>
                        serializer.Configure(configs, isKey, c)),
                "Failed to construct kafka producer",
                true,
                true);

    /// <summary>
    ///     Configures an async key and value deserializer pair for a consumer based on the supplied configurations and deserializers,
    ///     ensuring each satisfies both the base Serde contract and the consumer specific configuration requirements.
    /// </summary>
    internal static ConfiguredSerdes<IAsyncDeserializer<TKey>, IAsyncDeserializer<TValue>> AsyncDeserializers<TKey, TValue>(
        IReadOnlyDictionary<string, object> configs,
        IAsyncDeserializer<TKey> keyDeserializer,
        IAsyncDeserializer<TValue> valueDeserializer) =>
            new(
                configs,
                keyDeserializer,
                valueDeserializer,
                new Role<IAsyncDeserializer<TKey>>(
                    "key.deserializer",
                    check: static deserializer => SerdeGuard.Check(deserializer, "consumer", true),
                    configureAwaited: static (deserializer, configs, isKey, c) =>
                        deserializer.Configure(configs, isKey, c)),
                new Role<IAsyncDeserializer<TValue>>(
                    "value.deserializer",
                    check: static deserializer => SerdeGuard.Check(deserializer, "consumer", true),
                    configureAwaited: static (deserializer, configs, isKey, c) =>
                        deserializer.Configure(configs, isKey, c)),
                "Failed to construct kafka consumer",
                true,
                false);

    /// <summary>
    /// Describes how one key or value serde is named, checked and configured. Only one of Configure
    /// and ConfigureAwaited is ever set, depending on which constructor ran, and the other stays
    /// null. The blocking factories therefore yield roles with only Configure, and the async
    /// factories yield roles with only ConfigureAwaited.
    /// </summary>
    internal sealed class Role<TSerde>
    {
        /// <summary>
        /// Blocking form, which leaves ConfigureAwaited null.
        /// </summary>
        internal Role(
            string config,
            Action<TSerde> check,
            Action<TSerde, IReadOnlyDictionary<string, object>, bool> configure)
        {
            Config = config;
            Check = check;
            Configure = configure;
        }

        /// <summary>
        /// Awaited form, which leaves Configure null. Its delegate also receives a cancellation
        /// token, which the async factories forward to the serde's Configure.
        /// </summary>
        internal Role(string config,
            Action<TSerde> check,
            Func<TSerde, IReadOnlyDictionary<string, object>, bool, CancellationToken, ValueTask> configureAwaited)
        {
            Config = config;
            Check = check;
            ConfigureAwaited = configureAwaited;
        }

        /// <summary>
        /// Name of the configuration setting this role stands for, such as "key.serializer" or
        /// "value.deserializer".
        /// </summary>
        internal string Config { get; }
        /// <summary>
        /// Validation run against the supplied serde. The factories make it call SerdeGuard.Check
        /// with "producer" or "consumer".
        /// </summary>
        internal Action<TSerde> Check { get; }
        /// <summary>
        /// Receives the configurations and whether the serde serves the key as arguments, so the
        /// factory lambdas can be static and capture nothing. This is null for roles built with the
        /// awaited constructor.
        /// </summary>
        internal Action<TSerde, IReadOnlyDictionary<string, object>, bool> Configure { get; }
        /// <summary>
        /// This is null for roles built with the blocking constructor.
        /// </summary>
        internal Func<TSerde, IReadOnlyDictionary<string, object>, bool, CancellationToken, ValueTask> ConfigureAwaited { get; }
    }
}
