using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     Options for the AlterUserScramCredentials operation.
    /// </summary>
    public sealed class AlterUserScramCredentialsOptions
    {
        internal OptionSetters Setters { get; } = new OptionSetters();

        private int? _timeoutMs;

        /// <summary>
        ///     The overall request timeout. Null = broker default.
        /// </summary>
        public int? TimeoutMs() => _timeoutMs;

        /// <summary>
        ///     The overall request timeout. Null = broker default.
        /// </summary>
        public AlterUserScramCredentialsOptions TimeoutMs(int? timeoutMs)
        {
            this._timeoutMs = timeoutMs;
            // This is recorded even when timeoutMs is null.
            Setters.Ran(nameof(TimeoutMs));
            return this;
        }
    }

    /// <summary>
    ///     The result of a AlterUserScramCredentials request.
    /// </summary>
    public sealed class AlterUserScramCredentialsResult
    {
        private readonly IReadOnlyDictionary<string, KafkaFuture> _values;
        private readonly System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Admin.AlterUserScramCredentialsResult" /> class.
        /// </summary>
        /// <param name="futures">
        ///     A map from username to futures which can be used to check the statuses of the alters for the respective users.
        /// </param>
        public AlterUserScramCredentialsResult(IReadOnlyDictionary<string, KafkaFuture> futures)
        {
            // A null map is rejected up front. An empty map is accepted.
            if (futures == null)
            {
                throw new ArgumentNullException(nameof(futures));
            }

            // The entries are copied so that later changes to the caller's map do not show through
            // Values(). Usernames are matched ordinally, case-sensitive, whatever comparer the
            // caller's map used.
            var copy = new Dictionary<string, KafkaFuture>(futures.Count, StringComparer.Ordinal);
            foreach (var kvp in futures)
            {
                copy.Add(kvp.Key, kvp.Value);
            }

            // This path leaves _nativeFutures and _native null, so All() combines the given
            // futures and Native returns null.
            _values = copy;
        }

        private AlterUserScramCredentialsResult(
            IReadOnlyDictionary<string, KafkaFuture> values,
            System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        ///     A map from username to futures which can be used to check the
        ///     statuses of the alters for the respective users.
        /// </summary>
        public IReadOnlyDictionary<string, KafkaFuture> Values()
        {
            return _values;
        }

        /// <summary>
        ///     Returns the selected users' results in a future.
        /// </summary>
        /// <returns>
        ///     A future, which can be used to check when the operation is
        ///     complete. If the request for any of the selected users failed,
        ///     the future returned by this method will throw an exception.
        /// </returns>
        public KafkaFuture All()
        {
            // This is null only for instances built by the public constructor.
            if (_nativeFutures == null)
            {
                return SyncAdminFutures.AllOf(_values.Values);
            }

            return FutureState.AllOf(new KafkaFutureImpl<object>(), _nativeFutures);
        }

        internal static AlterUserScramCredentialsResult OfClient(
            (IReadOnlyDictionary<string, IKafkaFutureImpl<object>> Futures, SafeAdminResultHandle Native) native)
        {
            // This uses the same ordinal comparer as the public constructor, so username lookups
            // behave alike for both kinds of instance.
            var values = new Dictionary<string, KafkaFuture>(native.Futures.Count, StringComparer.Ordinal);
            var nativeFutures = new System.Collections.Generic.List<IKafkaFutureImpl>(native.Futures.Count);
            // The map and the raw list are filled together, so All() covers exactly the futures
            // Values() exposes.
            foreach (var kvp in native.Futures)
            {
                values.Add(kvp.Key, SyncAdminFutures.Of<object>(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AlterUserScramCredentialsResult(values, nativeFutures, native.Native);
        }
    }
}
