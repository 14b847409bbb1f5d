/*
 * Gives async access to per-topic results of topic creation in two modes. Built by OfClient, it
 * answers each query through CreateTopicsRefinements; built by the internal constructor, it reads
 * a dictionary of futures that each carry a TopicMetadataAndConfig. Every public method checks
 * _native first to pick the mode. The per-topic getters (Config, TopicId, NumPartitions,
 * ReplicationFactor) either ask the refinements object or map the stored future through Apply, so
 * each returns a new future derived from the topic's result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class AsyncCreateTopicsResult
    {
        /// <summary>
        /// Set only by the internal constructor; it stays null whenever _native is set, so exactly
        /// one of the two fields is in use.
        /// </summary>
        private readonly IReadOnlyDictionary<string, AsyncKafkaFuture<CreateTopicsResult.TopicMetadataAndConfig>>? _values;
        private readonly CreateTopicsRefinements? _native;

        internal AsyncCreateTopicsResult(IReadOnlyDictionary<string, AsyncKafkaFuture<CreateTopicsResult.TopicMetadataAndConfig>> futures)
        {
            _values = futures ?? throw new ArgumentNullException(nameof(futures));
        }

        private AsyncCreateTopicsResult(CreateTopicsRefinements native)
        {
            _native = native;
        }

        internal static AsyncCreateTopicsResult OfClient(CreateTopicsRefinements native)
        {
            return new AsyncCreateTopicsResult(native);
        }

        /// <summary>
        /// Null in dictionary mode, because there is no refinements object to read the handle from.
        /// </summary>
        internal SafeAdminResultHandle Native => _native?.Result!;

        public IReadOnlyDictionary<string, AsyncKafkaFuture> Values()
        {
            if (_native != null)
            {
                var nativeValues = new Dictionary<string, AsyncKafkaFuture>(_native.Values.Count, StringComparer.Ordinal);
                foreach (KeyValuePair<string, IKafkaFutureImpl<object?>> kvp in _native.Values)
                {
                    // Each future is mapped to a null result, so Values reports only completion or
                    // failure and hides whatever the native future yields.
                    nativeValues.Add(kvp.Key, AsyncAdminFutures.Of(kvp.Value.ThenApplyFunc<object?>(_ => null)));
                }
                return nativeValues;
            }
            // Dictionary mode copies the typed futures into a new untyped dictionary, so callers
            // cannot reach the stored one.
            var values = new Dictionary<string, AsyncKafkaFuture>(_values!.Count, StringComparer.Ordinal);
            foreach (KeyValuePair<string, AsyncKafkaFuture<CreateTopicsResult.TopicMetadataAndConfig>> kvp in _values!)
            {
                values.Add(kvp.Key, kvp.Value);
            }
            return values;
        }

        public AsyncKafkaFuture All()
        {
            if (_native != null)
            {
                // The refinements' futures are copied into a new list because FutureState.AllOf
                // takes a list.
                return AsyncAdminFutures.Of(FutureState.AllOf(new AsyncKafkaFutureImpl<object?>(), new List<IKafkaFutureImpl>(_native.Values.Values)));
            }
            return AsyncAdminFutures.AllOf(_values!.Values);
        }

        public AsyncKafkaFuture<Config?> Config(string topic)
        {
            if (_native != null)
            {
                return AsyncAdminFutures.Of(_native.Config(topic));
            }
            // The lambda runs only when the topic's future completes, taking Config from the
            // finished metadata.
            return Apply(topic, value => value.Config());
        }

        public AsyncKafkaFuture<Common.Uuid> TopicId(string topic)
        {
            if (_native != null)
            {
                return AsyncAdminFutures.Of(_native.TopicId(topic));
            }
            return Apply(topic, value => value.TopicId());
        }

        public AsyncKafkaFuture<int> NumPartitions(string topic)
        {
            if (_native != null)
            {
                return AsyncAdminFutures.Of(_native.NumPartitions(topic));
            }
            return Apply(topic, value => value.NumPartitions());
        }

        public AsyncKafkaFuture<int> ReplicationFactor(string topic)
        {
            if (_native != null)
            {
                return AsyncAdminFutures.Of(_native.ReplicationFactor(topic));
            }
            return Apply(topic, value => value.ReplicationFactor());
        }

        private AsyncKafkaFuture<TResult> Apply<TResult>(string topic, Func<CreateTopicsResult.TopicMetadataAndConfig, TResult> map)
        {
            if (topic == null)
            {
                throw new ArgumentNullException(nameof(topic));
            }
            // A topic not in the request fails here at call time and does not yield a failed
            // future; for example, asking for "b" when only "a" was created throws
            // ArgumentException.
            if (!_values!.TryGetValue(topic, out AsyncKafkaFuture<CreateTopicsResult.TopicMetadataAndConfig>? value))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "Topic '{0}' was not part of this createTopics request.", topic), nameof(topic));
            }
            // Engine exposes the underlying implementation so ThenApplyFunc can chain the mapping,
            // and the result is then wrapped again as an async future.
            return AsyncAdminFutures.Of(AsyncAdminFutures.Engine(value).ThenApplyFunc(map));
        }
    }
}
