/*
 * Holds a client's key and value serdes, each either passed in or made later by a factory function
 * read from the configuration. The constructor snapshots the configuration, checks supplied serdes
 * through their role, and for missing ones fetches and type-checks the factory. Build or
 * BuildAwaited then calls each factory, checks the result and configures it with a private copy of
 * the configuration, key before value. A failure while building the value also releases the key.
 * DisposeBuilt or DisposeBuiltAwaited later release what was built here and leave supplied serdes
 * alone, and the asynchronous flag picks the disposal flavour for every release.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Internal
{
    // The key and value serdes of a client: either supplied by the application or built from factory functions found in its configuration.
    internal sealed class ConfiguredSerdes<TKeySerde, TValueSerde> : ConfiguredSerdes where TKeySerde : class where TValueSerde : class
    {
        internal ConfiguredSerdes(
            IReadOnlyDictionary<string, object> configs,
            TKeySerde key, TValueSerde value,
            Role<TKeySerde> keyRole, Role<TValueSerde> valueRole,
            string constructionFailedMessage,
            bool asynchronous, bool holdsKeyBeforeValue)
        {
            if (configs == null) throw new ArgumentNullException(nameof(configs));

            // A snapshot taken now, so later changes to the caller's dictionary reach neither the
            // factory lookup nor the copies handed to serdes.
            var own = new List<KeyValuePair<string, object>>(configs).ToArray();
            // Both required lookups run before either type check, so a missing value factory is
            // reported ahead of a key factory of the wrong type.
            var keyConfig = key == null ? Required(own, keyRole.Config) : null;
            var valueConfig = value == null ? Required(own, valueRole.Config) : null;
            // A factory is kept only for a missing serde. A supplied serde is checked here and its
            // factory field stays null, which later tells TakeKey and TakeBuiltValue that the
            // application owns it.
            if (key == null)
                _keyFunction = FunctionOf<TKeySerde>(keyRole.Config, keyConfig);
            else
                keyRole.Check(key);
            if (value == null)
                _valueFunction = FunctionOf<TValueSerde>(valueRole.Config, valueConfig);
            else
                valueRole.Check(value);

            _configs = own;
            _key = key;
            _value = value;
            _keyRole = keyRole;
            _valueRole = valueRole;
            _constructionFailedMessage = constructionFailedMessage;
            _asynchronous = asynchronous;
            _holdsKeyBeforeValue = holdsKeyBeforeValue;
        }

        // A copy of the application's configuration.
        internal IReadOnlyCollection<KeyValuePair<string, object>> Configs => _configs;

        /// <summary>
        /// Before Build, only a supplied serde is available. A factory-made one reads as missing
        /// until it is built, and again after it has been taken for disposal.
        /// </summary>
        internal TKeySerde Key => _key ?? throw new InvalidOperationException("The key serde was not built.");
        internal TValueSerde Value => _value ?? throw new InvalidOperationException("The value serde was not built.");

        /// <summary>
        /// Builds the key and then the value, skipping any that is already present, so a second
        /// call after success returns a disposal for the same pair without building anything.
        /// </summary>
        internal override SerdeDisposal Build()
        {
            if (_key == null)
            {
                // Any failure, including a null from the factory or a rejected check, is wrapped
                // in a KafkaException that carries the message given at construction.
                try { _key = Built(_keyFunction!, _keyRole, isKey: true); }
                catch (Exception failure) { throw new KafkaException(_constructionFailedMessage, failure); }
            }
            if (_value == null)
            {
                try { _value = Built(_valueFunction!, _valueRole, isKey: false); }
                catch (Exception failure)
                {
                    // Releases the key before rethrowing. A built key is cleared from its field
                    // and disposed, and when _holdsKeyBeforeValue is set a supplied key is
                    // disposed too. With the field cleared, a later Build makes a new key.
                    Disposal(TakeKey(builtOnly: !_holdsKeyBeforeValue), null).DisposeOnce();
                    throw new KafkaException(_constructionFailedMessage, failure);
                }
            }
            return Disposal(_key, _value);
        }

        /// <summary>
        /// Same steps as Build, but a cancellation of the caller's token passes through unwrapped
        /// instead of becoming a KafkaException.
        /// </summary>
        internal override async ValueTask<SerdeDisposal> BuildAwaited(CancellationToken cancellationToken)
        {
            if (_key == null)
            {
                try { _key = await BuiltAwaited(_keyFunction!, _keyRole, isKey: true, cancellationToken).ConfigureAwait(false); }
                catch (Exception failure) when (!IsCancellation(failure, cancellationToken))
                { throw new KafkaException(_constructionFailedMessage, failure); }
            }
            if (_value == null)
            {
                try { _value = await BuiltAwaited(_valueFunction!, _valueRole, isKey: false, cancellationToken).ConfigureAwait(false); }
                catch (Exception failure)
                {
                    var cancelled = IsCancellation(failure, cancellationToken);
                    // On cancellation only a built key is released, whatever _holdsKeyBeforeValue
                    // says; otherwise the rule is the same as in Build.
                    await Disposal(TakeKey(builtOnly: cancelled || !_holdsKeyBeforeValue), null).DisposeOnceAsync().ConfigureAwait(false);
                    if (cancelled) throw;
                    throw new KafkaException(_constructionFailedMessage, failure);
                }
            }
            return Disposal(_key, _value);
        }

        /// <summary>
        /// Disposes only factory-made serdes and clears their fields, so supplied serdes stay with
        /// the application and a second call finds nothing to take.
        /// </summary>
        internal override void DisposeBuilt()
        {
            Disposal(TakeKey(builtOnly: true), TakeBuiltValue()).DisposeOnce();
        }

        internal override ValueTask DisposeBuiltAwaited()
        {
            return Disposal(TakeKey(builtOnly: true), TakeBuiltValue()).DisposeOnceAsync();
        }

        /// <summary>
        /// An OperationCanceledException counts as cancellation only when this token was cancelled;
        /// one raised for another reason is wrapped like any other failure.
        /// </summary>
        private static bool IsCancellation(Exception failure, CancellationToken cancellationToken)
            => failure is OperationCanceledException && cancellationToken.IsCancellationRequested;

        private SerdeDisposal Disposal(object? key, object? value)
            => _asynchronous ? SerdeDisposal.OfAsyncSerdes(key, value) : new SerdeDisposal(key, value);

        /// <summary>
        /// A factory-made key is returned and its field cleared. For a supplied key, builtOnly
        /// chooses between returning null, which keeps the key, and returning it while leaving the
        /// field set.
        /// </summary>
        private TKeySerde TakeKey(bool builtOnly)
        {
            var serde = _key;
            if (_keyFunction == null) return builtOnly ? null! : serde!;
            _key = null;
            return serde!;
        }

        /// <summary>
        /// Returns the value for disposal only when a factory made it, clearing the field; a
        /// supplied value yields null.
        /// </summary>
        private TValueSerde TakeBuiltValue()
        {
            if (_valueFunction == null) return null!;
            var serde = _value;
            _value = null;
            return serde!;
        }

        private static object Required(KeyValuePair<string, object>[] configs, string config)
            => ValueOf(configs, config) ?? throw new ConfigException(config, null, "must be non-null.");

        // A configuration repeated is the last.
        private static object? ValueOf(KeyValuePair<string, object>[] configs, string config)
        {
            object? value = null;
            foreach (var entry in configs)
            {
                // Ordinal comparison, so names that differ only in case are different
                // configurations.
                if (string.Equals(entry.Key, config, StringComparison.Ordinal))
                    value = entry.Value;
            }
            return value;
        }

        /// <summary>
        /// Rejects anything that is not a Func of exactly this serde type, and names both the
        /// expected and the actual type in the ConfigException.
        /// </summary>
        private static Func<TSerde> FunctionOf<TSerde>(string config, object? value)
            => value as Func<TSerde> ?? throw new ConfigException(config, value,
                "Expected value to be a " + DefaultMethodGuard.TypeText(typeof(Func<TSerde>))
                + ", but it was a " + DefaultMethodGuard.TypeText(value?.GetType()));

        /// <summary>
        /// A factory that returns null is reported as a configuration error against the same
        /// configuration name.
        /// </summary>
        private static TSerde Instance<TSerde>(Func<TSerde> function, string config) where TSerde : class
            => function() ?? throw new ConfigException(config, null,
                "Expected the function to return a " + DefaultMethodGuard.TypeText(typeof(TSerde)) + ", but it returned null");

        /// <summary>
        /// Makes and prepares one serde. If Check or Configure throws, the new instance is disposed
        /// before the exception leaves, so no half-prepared serde escapes; a null from the factory
        /// throws before there is anything to dispose.
        /// </summary>
        private TSerde Built<TSerde>(Func<TSerde> function, Role<TSerde> role, bool isKey) where TSerde : class
        {
            var serde = Instance(function, role.Config);
            try
            {
                role.Check(serde);
                role.Configure(serde, OwnCopy(), isKey);
            }
            catch
            {
                Disposal(serde, null).DisposeOnce();
                throw;
            }
            return serde;
        }

        private async ValueTask<TSerde> BuiltAwaited<TSerde>(Func<TSerde> function, Role<TSerde> role, bool isKey, CancellationToken cancellationToken) where TSerde : class
        {
            // Checked before the factory runs, so a token that is already cancelled creates no
            // instance.
            cancellationToken.ThrowIfCancellationRequested();
            var serde = Instance(function, role.Config);
            try
            {
                role.Check(serde);
                await role.ConfigureAwaited(serde, OwnCopy(), isKey, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                await Disposal(serde, null).DisposeOnceAsync().ConfigureAwait(false);
                throw;
            }
            return serde;
        }

        // Each serde gets a copy of its own, so whatever it does to it stays its own.
        private Dictionary<string, object> OwnCopy()
        {
            // Uses the same ordinal comparer as the lookups, and a repeated name keeps its last
            // value, as ValueOf does.
            var copy = new Dictionary<string, object>(_configs.Length, StringComparer.Ordinal);
            foreach (var entry in _configs) copy[entry.Key] = entry.Value;
            return copy;
        }

        private readonly KeyValuePair<string, object>[] _configs;
        private readonly Role<TKeySerde> _keyRole;
        private readonly Role<TValueSerde> _valueRole;
        private readonly string _constructionFailedMessage;
        private readonly bool _asynchronous;
        private readonly bool _holdsKeyBeforeValue;
        private readonly Func<TKeySerde>? _keyFunction;
        private readonly Func<TValueSerde>? _valueFunction;
        /// <summary>
        /// Set by the constructor for supplied serdes and by Build for made ones, and cleared again
        /// when a made one is taken for disposal.
        /// </summary>
        private TKeySerde? _key;
        private TValueSerde? _value;
    }
}
