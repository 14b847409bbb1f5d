using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   Result of a CreateTopics request.
    /// </summary>
    public sealed class CreateTopicsResult
    {
        /// <summary>
        /// Set only by the futures-map constructor and null on the native path. Every accessor
        /// checks _native first so it never reads a null _values.
        /// </summary>
        private readonly IReadOnlyDictionary<string, KafkaFuture<TopicMetadataAndConfig>> _values;

        // Retained native createTopics result and its per-topic refinements (topicId,
        // numPartitions, replicationFactor, config).
        private readonly CreateTopicsRefinements _native;

        /// <summary>
        /// On this path _native stays null, so every accessor falls through to _values.
        /// </summary>
        internal CreateTopicsResult(IReadOnlyDictionary<string, KafkaFuture<TopicMetadataAndConfig>> futures)
        {
            _values = futures ?? throw new ArgumentNullException("futures");
        }

        /// <summary>
        /// On this path _values stays null. Any new accessor must branch on _native before using
        /// _values.
        /// </summary>
        private CreateTopicsResult(CreateTopicsRefinements native)
        {
            _native = native;
        }

        // Assembles the public createTopics result over the token the CreateTopics method
        // retained. The per-topic refinements resolve later, when a refinement is awaited.
        internal static CreateTopicsResult OfClient(CreateTopicsRefinements native)
        {
            return new CreateTopicsResult(native);
        }

        // The retained native createTopics result, or null.
        internal SafeAdminResultHandle Native
        {
            // Null-conditional, so this returns null when the result was built from a futures map.
            get { return _native?.Result; }
        }

        /// <summary>
        ///   A dictionary from topic name to future indicating success or failure.
        /// </summary>
        public IReadOnlyDictionary<string, KafkaFuture> Values()
        {
            if (_native != null)
            {
                // Built anew on each call and not cached. Each per-topic future is narrowed so the
                // result carries only success or failure.
                var outcomes = new Dictionary<string, KafkaFuture>(_native.Values.Count, StringComparer.Ordinal);
                foreach (var entry in _native.Values)
                {
                    // Capability reduction: each per-topic outcome narrows to a unit KafkaFuture.
                    outcomes.Add(entry.Key, SyncAdminFutures.Of(entry.Value.ThenApplyFunc<object>(_ => null)));
                }
                return outcomes;
            }
            // A copy is returned so callers never share the dictionary given to the constructor.
            // Ordinal equality is the strictest string equality, so Add cannot meet a duplicate
            // among keys that were distinct in the source.
            var copy = new Dictionary<string, KafkaFuture>(_values.Count, StringComparer.Ordinal);
            foreach (var entry in _values)
            {
                copy.Add(entry.Key, entry.Value);
            }
            return copy;
        }

        /// <summary>
        ///   A future that completes when all the topics have been created.
        /// </summary>
        public KafkaFuture All()
        {
            if (_native != null)
            {
                // A new cancellable future receives the combined outcome. The
                // per-topic native futures are copied into a list for the gather.
                return FutureState.AllOf(new KafkaFutureImpl<object>(true), new List<IKafkaFutureImpl>(_native.Values.Values));
            }
            // This fallback serves results built from a futures map.
            return SyncAdminFutures.AllOf(_values.Values);
        }

        /// <summary>
        ///   A future with the configuration of the topic.
        /// </summary>
        public KafkaFuture<Config> Config(string topic)
        {
            if (_native != null)
            {
                // The per-topic refinement is taken from the retained token and resolves only when
                // awaited.
                return SyncAdminFutures.Of(_native.Config(topic));
            }
            return Apply(topic, value => value.Config());
        }

        /// <summary>
        ///   A future with the topic id of the topic.
        /// </summary>
        public KafkaFuture<Uuid> TopicId(string topic)
        {
            if (_native != null)
            {
                return SyncAdminFutures.Of(_native.TopicId(topic));
            }
            return Apply(topic, value => value.TopicId());
        }

        /// <summary>
        ///   A future that provides the number of partitions in the topic.
        /// </summary>
        public KafkaFuture<int> NumPartitions(string topic)
        {
            if (_native != null)
            {
                return SyncAdminFutures.Of(_native.NumPartitions(topic));
            }
            return Apply(topic, value => value.NumPartitions());
        }

        /// <summary>
        ///   A future that provides the replication factor of the topic.
        /// </summary>
        public KafkaFuture<int> ReplicationFactor(string topic)
        {
            if (_native != null)
            {
                return SyncAdminFutures.Of(_native.ReplicationFactor(topic));
            }
            return Apply(topic, value => value.ReplicationFactor());
        }

        private KafkaFuture<TResult> Apply<TResult>(string topic, Func<TopicMetadataAndConfig, TResult> map)
        {
            // Checked before the lookup so a null topic always fails with an exception naming
            // topic, whatever the map does with null keys.
            if (topic == null)
            {
                throw new ArgumentNullException("topic");
            }
            // A topic outside the request throws at once rather than yielding a failed future.
            if (!_values.TryGetValue(topic, out var future))
            {
                throw new ArgumentException( string.Format(CultureInfo.InvariantCulture, "Topic '{0}' was not part of this createTopics request.", topic), "topic");
            }
            // Each future in _values must also implement IKafkaFutureImpl<TopicMetadataAndConfig>,
            // or the cast throws InvalidCastException.
            return SyncAdminFutures.Of(((IKafkaFutureImpl<TopicMetadataAndConfig>)future).ThenApplyFunc(map));
        }

        /// <summary>
        ///   Information about a created topic.
        /// </summary>
        public sealed class TopicMetadataAndConfig
        {
            /// <summary>
            /// Holds exactly one of two states. On failure _exception is set and the other fields
            /// are defaults. On success _exception is null and _config is non-null.
            /// </summary>
            private readonly ApiException _exception;
            private readonly Uuid _topicId;
            private readonly int _numPartitions;
            private readonly int _replicationFactor;
            private readonly Config _config;

            /// <param name="topicId">
            ///   The id of the topic.
            /// </param>
            /// <param name="numPartitions">
            ///   The number of partitions in the topic.
            /// </param>
            /// <param name="replicationFactor">
            ///   The replication factor of the topic.
            /// </param>
            /// <param name="config">
            ///   The config of the topic.
            /// </param>
            public TopicMetadataAndConfig(Uuid topicId, int numPartitions, int replicationFactor, Config config)
            {
                _topicId = topicId;
                _numPartitions = numPartitions;
                _replicationFactor = replicationFactor;
                // Config is required on success, so Config() never returns null for a topic that
                // was created.
                _config = config ?? throw new ArgumentNullException("config");
            }

            /// <param name="exception">
            ///   The exception.
            /// </param>
            public TopicMetadataAndConfig(ApiException exception)
            {
                _exception = exception ?? throw new ArgumentNullException("exception");
                // A failed topic still carries ZERO_UUID, but TopicId() throws before returning
                // it.
                _topicId = Uuid.ZERO_UUID;
            }

            /// <returns>
            ///   The id of the topic.
            /// </returns>
            public Uuid TopicId()
            {
                // Every accessor rethrows the stored failure rather than returning default values.
                EnsureSuccess();
                return _topicId;
            }

            /// <returns>
            ///   The number of partitions in the topic.
            /// </returns>
            public int NumPartitions()
            {
                EnsureSuccess();
                return _numPartitions;
            }

            /// <returns>
            ///   The replication factor of the topic.
            /// </returns>
            public int ReplicationFactor()
            {
                EnsureSuccess();
                return _replicationFactor;
            }

            /// <returns>
            ///   The config of the topic.
            /// </returns>
            public Config Config()
            {
                EnsureSuccess();
                return _config;
            }

            private void EnsureSuccess()
            {
                if (_exception != null)
                {
                    // Dispatch keeps the exception's original stack trace. Each call rethrows the
                    // same instance.
                    ExceptionDispatchInfo.Capture(_exception).Throw();
                }
            }
        }
    }
}
