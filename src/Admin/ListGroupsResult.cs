using System;
using System.Collections.Generic;

using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the AdminClient listGroups operation.
    /// </summary>
    public sealed class ListGroupsResult
    {
        /// <summary>
        /// All three futures come from the same client call. _all fails on error, _valid never
        /// does, and _errors collects failures.
        /// </summary>
        private readonly IKafkaFutureImpl<IReadOnlyCollection<GroupListing>> _all;
        private readonly IKafkaFutureImpl<IReadOnlyCollection<GroupListing>> _valid;
        private readonly IKafkaFutureImpl<IReadOnlyCollection<System.Exception>> _errors;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Private, so instances come only from OfClient.
        /// </summary>
        private ListGroupsResult(
            IKafkaFutureImpl<IReadOnlyCollection<GroupListing>> all,
            IKafkaFutureImpl<IReadOnlyCollection<GroupListing>> valid,
            IKafkaFutureImpl<IReadOnlyCollection<System.Exception>> errors,
            SafeAdminResultHandle native)
        {
            _all = all;
            _valid = valid;
            _errors = errors;
            _native = native;
        }

        /// <summary>
        /// Maps the tuple fields straight through without null checks.
        /// </summary>
        internal static ListGroupsResult OfClient((IKafkaFutureImpl<IReadOnlyCollection<GroupListing>> all, IKafkaFutureImpl<IReadOnlyCollection<GroupListing>> valid, IKafkaFutureImpl<IReadOnlyCollection<Exception>> errors, SafeAdminResultHandle result) native)
        {
            return new ListGroupsResult(native.all, native.valid, native.errors, native.result);
        }

        /// <summary>
        /// Returns a future that yields either an exception, or the full set of consumer group listings.
        /// 
        /// In the event of a failure, the future yields nothing but the first exception which occurred.
        /// </summary>
        public KafkaFuture<IReadOnlyCollection<GroupListing>> All()
        {
            return SyncAdminFutures.Of(_all);
        }

        /// <summary>
        ///  Returns a future which yields just the valid listings.
        ///
        /// This future never fails with an error, no matter what happens.
        /// errors.<see cref="Errors"/> future yield any errors.
        /// </summary>
        public KafkaFuture<IReadOnlyCollection<GroupListing>> Valid()
        {
            return SyncAdminFutures.Of(_valid);
        }
        /// <summary>
        /// Returns a future which yields just the errors which occurred.
        /// 
        /// If this future yields a non-exception, then all.<see cref="All"/> future will also yield an exception, and valid.<see cref="Valid"/> will
        /// yield a full collection of listings.
        /// </summary>
        public KafkaFuture<IReadOnlyCollection<Exception>> Errors()
        {
            return SyncAdminFutures.Of(_errors);
        }
    }
}
