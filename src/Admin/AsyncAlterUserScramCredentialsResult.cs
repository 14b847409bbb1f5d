/*
 * Holds per-user futures from a SCRAM credential change, keyed by user name with ordinal
 * comparison. It has two sources: the public constructor copies caller-supplied async futures and
 * leaves the native fields null, while OfClient wraps client futures and keeps the native list and
 * handle. All checks which source built the instance, combining the async futures directly when
 * there is no native list, and the native futures otherwise.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class AsyncAlterUserScramCredentialsResult
    {
        private readonly IReadOnlyDictionary<string, AsyncKafkaFuture> _values;
        /// <summary>
        /// Null when the instance came from the public constructor, which is the case All tests
        /// for.
        /// </summary>
        private readonly IReadOnlyList<IKafkaFutureImpl>? _nativeFutures;
        private readonly SafeAdminResultHandle? _native;

        public AsyncAlterUserScramCredentialsResult(IReadOnlyDictionary<string, AsyncKafkaFuture> futures)
        {
            if (futures == null)
            {
                throw new ArgumentNullException(nameof(futures));
            }
            // The copy uses ordinal comparison whatever comparer the caller's dictionary had, so
            // "Alice" and "alice" become separate keys here.
            var copy = new Dictionary<string, AsyncKafkaFuture>(futures.Count, StringComparer.Ordinal);
            foreach (KeyValuePair<string, AsyncKafkaFuture> kvp in futures)
            {
                copy.Add(kvp.Key, kvp.Value);
            }
            _values = copy;
        }

        private AsyncAlterUserScramCredentialsResult(
            IReadOnlyDictionary<string, AsyncKafkaFuture> values,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        /// <summary>
        /// Only OfClient sets the handle, so for an instance made through the public constructor
        /// this returns null.
        /// </summary>
        internal SafeAdminResultHandle Native => _native!;

        public IReadOnlyDictionary<string, AsyncKafkaFuture> Values() => _values;

        public AsyncKafkaFuture All()
        {
            if (_nativeFutures == null)
            {
                // Caller-built instance: combine the async futures themselves, since there are no
                // native futures to merge.
                return AsyncAdminFutures.AllOf(_values.Values);
            }
            return AsyncAdminFutures.Of(FutureState.AllOf(new AsyncKafkaFutureImpl<object?>(), _nativeFutures));
        }

        internal static AsyncAlterUserScramCredentialsResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<object?>> result, SafeAdminResultHandle native) native)
        {
            // Ordinal keys here match the public constructor, so name lookups behave alike
            // whichever way the instance was built.
            var values = new Dictionary<string, AsyncKafkaFuture>(native.result.Count, StringComparer.Ordinal);
            var nativeFutures = new List<IKafkaFutureImpl>(native.result.Count);
            foreach (var kvp in native.result)
            {
                values.Add(kvp.Key, AsyncAdminFutures.Of(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AsyncAlterUserScramCredentialsResult(values, nativeFutures, native.native);
        }
    }
}
