using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies the topic listings of a list-topics result out as managed <see cref="TopicListing"/>
    ///     values.
    /// </summary>
    internal static class TopicListingMarshal
    {
        /// <summary>
        ///     Copies a borrowed map of topic name to listing out in map order. The keys are compared
        ///     ordinally, and a repeated name keeps the listing from the later index. The map and its
        ///     entries stay with their owner.
        /// </summary>
        internal static IReadOnlyDictionary<string, TopicListing> CopyOutMap(IntPtr map) =>
            StringMapMarshal.CopyOutStringKeyed(map, CopyOut);

        /// <summary>
        ///     Copies one borrowed listing out: its name, its topic id (null when the native side has
        ///     none) and whether the topic is internal.
        /// </summary>
        internal static TopicListing CopyOut(IntPtr listing)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr namePtr = NativeMethods.TopicListingName(listing, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr topicIdPtr = NativeMethods.TopicListingTopicId(listing, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            sbyte isInternal = NativeMethods.TopicListingIsInternal(listing, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return new TopicListing(
                Utf8Marshal.PtrToString(namePtr) ?? string.Empty,
                UuidMarshal.CopyOut(topicIdPtr),
                isInternal != 0);
        }
    }
}
