/*
 * Gives, for each created topic, a future for one field of the native creation result. Refine
 * reads the field by topic name through a native accessor and wraps the native future it returns.
 * When the topic has its own future in Values, Refine links the two, so that cancelling the
 * topic's future fails the refined one.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    // Per-topic futures of a topic creation's result (Config, TopicId, NumPartitions, ReplicationFactor), read from the native result on demand.
    internal sealed class CreateTopicsRefinements
    {
        internal CreateTopicsRefinements(SafeAdminResultHandle result, IReadOnlyDictionary<string, IKafkaFutureImpl<object>> values, AdminFlavour flavour)
        {
            Result = result;
            Values = values;
            Flavour = flavour;
        }

        internal SafeAdminResultHandle Result { get; }
        internal IReadOnlyDictionary<string, IKafkaFutureImpl<object>> Values { get; }
        internal AdminFlavour Flavour { get; }

        internal IKafkaFutureImpl<Config> Config(string topic)
            => Refine(topic, NativeMethods.CreateTopicsResultConfig, CreateTopicsRefinements.s_copyOutConfig);
        internal IKafkaFutureImpl<Uuid> TopicId(string topic)
            => Refine(topic, NativeMethods.CreateTopicsResultTopicId, CreateTopicsRefinements.s_copyOutUuid);
        internal IKafkaFutureImpl<int> NumPartitions(string topic)
            => Refine(topic, NativeMethods.CreateTopicsResultNumPartitions, CreateTopicsRefinements.s_readInt32);
        internal IKafkaFutureImpl<int> ReplicationFactor(string topic)
            => Refine(topic, NativeMethods.CreateTopicsResultReplicationFactor, CreateTopicsRefinements.s_readInt32);

        // Reads a topic's value from the creation result. When the topic's own future is cancelled, its failure is propagated to the returned one.
        private IKafkaFutureImpl<T> Refine<T>(string topic, NativeAdminClient.KeyedResultFuture accessor, Func<nint, T> convert)
        {
            // A NUL would change the name that native code sees, so such a name is refused before
            // it is pinned as UTF-8.
            if (topic == null) throw new ArgumentNullException(nameof(topic));
            NativeStrings.Validate(topic, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(topic));
            nint value;
            using (var pinned = Utf8Marshal.Pin(topic))
                value = NativeAdminClient.CallAccessor(Result, accessor, pinned.Pointer);
            var future = NativeFutureSource<T>.Start(SafeKafkaFutureHandle.Owned(value), convert, Flavour);
            // A topic missing from Values gets the unlinked future.
            if (!Values.TryGetValue(topic, out var inner))
                return future;

            // The identity mapping makes a second future, so a propagated failure lands on it
            // rather than on the one that reads the native result.
            var linked = future.ThenApplyFunc<T>(value => value);
            inner.AddListener(_ =>
            {
                // Only a cancelled topic future that has a recorded failure is passed on; a normal
                // completion or an ordinary failure changes nothing here.
                if (inner.IsCancelled() && inner.Failure is { } failure) linked.Propagate(failure);
            });
            return linked;
        }

        private static readonly Func<nint, Config> s_copyOutConfig = ConfigEntriesMarshal.CopyOut;
        private static readonly Func<nint, Uuid> s_copyOutUuid = UuidMarshal.CopyOut;
        /// <summary>
        /// Reads the 32-bit signed integer stored at the given address.
        /// </summary>
        private static readonly Func<nint, int> s_readInt32 = value => System.Runtime.InteropServices.Marshal.ReadInt32(value);
    }
}
