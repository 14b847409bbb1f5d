using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Result of a describe-user-SCRAM-credentials admin request. Whole-request futures (no
    /// per-item futures or callbacks).
    /// </summary>
    public sealed class DescribeUserScramCredentialsResult
    {
        private readonly SafeAdminResultHandle _native;

        private DescribeUserScramCredentialsResult(SafeAdminResultHandle native)
        {
            _native = native;
        }

        /// <returns> A future to the map from user name to the user's SCRAM credential description. </returns>
        public KafkaFuture<IReadOnlyDictionary<string, UserScramCredentialsDescription>> All()
            => SyncAdminFutures.Of(NativeAdminClient.DescribeUserScramCredentialsAll(_native, AdminFlavour.Sync));

        /// <returns> A future to the list of users with SCRAM credentials. </returns>
        public KafkaFuture<IReadOnlyList<string>> Users()
            => SyncAdminFutures.Of(NativeAdminClient.DescribeUserScramCredentialsUsers(_native, AdminFlavour.Sync));

        /// <summary>
        /// Returns the future for a specific user. The <paramref name="userName"/> argument
        /// must be one of the users contained by <see cref="Users"/>.
        /// </summary>
        /// <param name="userName">the name of the user description being requested</param>
        /// <returns>A future to the description of the given user.</returns>
        public KafkaFuture<UserScramCredentialsDescription> Description(string userName)
        {
            // The name goes to the native client as a plain string. A NUL character is rejected
            // here rather than being sent altered.
            NativeStrings.Validate(userName, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(userName));
            // No per-user futures are kept, so every call asks the native handle afresh and
            // returns a new future.
            return SyncAdminFutures.Of(NativeAdminClient.DescribeUserScramCredentialsDescription(_native, userName, AdminFlavour.Sync));
        }

        /// <summary>
        /// Nothing is resolved up front. All, Users and Description each query the handle when
        /// called.
        /// </summary>
        internal static DescribeUserScramCredentialsResult OfClient(SafeAdminResultHandle native)
        {
            return new DescribeUserScramCredentialsResult(native);
        }
    }
}
