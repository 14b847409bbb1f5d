/*
 * Builds a managed FeatureMetadata from a native feature-metadata handle. It reads three parts in
 * order: the finalized-features map, the supported-features map, then the finalized epoch. CopyOut
 * fetches each map handle, passes it to CopyOutFinalized or CopyOutSupported, and frees it in a
 * finally through DestroyMap before fetching the next, so only one map handle is held at a time.
 * Both copy routines walk the map by index, reading each key through ReadName and each value's two
 * short version bounds through separate native getters. The metadata handle itself is only read
 * here, never freed.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Math = System.Math;

namespace Confluent.Kafka.Internal.Interop
{
    // Pulls a get-features result's FeatureMetadata out of its three FFI
    // parts. finalized_features / supported_features return map handles,
    // copied out into Dictionary<,> instances and then freed via MapDestroy.
    // finalized_features_epoch is a raw int64 where a negative value means
    // "not present".
    internal static class FeatureMetadataMarshal
    {
        internal static FeatureMetadata? CopyOut(IntPtr metadata)
        {
            // A zero handle yields null rather than a FeatureMetadata with empty maps, so callers
            // must treat a missing result separately from an empty one.
            if (metadata == IntPtr.Zero)
            {
                return null;
            }

            // Each getter is followed by ThrowIfFfiFailed, so no later getter runs after an
            // earlier one has reported an error.
            IntPtr error = IntPtr.Zero;
            IntPtr finalizedFeaturesHandle = NativeMethods.FeatureMetadataFinalizedFeatures(metadata, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            Dictionary<string, FinalizedVersionRange> finalizedFeatures;
            try
            {
                finalizedFeatures = CopyOutFinalized(finalizedFeaturesHandle);
            }
            finally
            {
                // Freeing in finally releases the map even when reading a key or value throws; the
                // dictionary already built holds only managed strings and short pairs, so it stays
                // usable after the free.
                DestroyMap(finalizedFeaturesHandle);
            }

            IntPtr supportedFeaturesHandle = NativeMethods.FeatureMetadataSupportedFeatures(metadata, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            Dictionary<string, SupportedVersionRange> supportedFeatures;
            try
            {
                supportedFeatures = CopyOutSupported(supportedFeaturesHandle);
            }
            finally
            {
                DestroyMap(supportedFeaturesHandle);
            }

            long finalizedFeaturesEpochRaw = NativeMethods.FeatureMetadataFinalizedFeaturesEpoch(metadata, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // The raw epoch goes through ToEpoch, so for example -1 becomes null and 7 stays 7.
            return new FeatureMetadata(finalizedFeatures, ToEpoch(finalizedFeaturesEpochRaw), supportedFeatures);
        }

        // Negative = "not present"; >= 0 present.
        internal static long? ToEpoch(long epoch)
        {
            // Every negative value counts as absent, including long.MinValue, while 0 is kept as a
            // present epoch of zero.
            return epoch < 0 ? (long?)null : epoch;
        }

        internal static Dictionary<string, FinalizedVersionRange> CopyOutFinalized(IntPtr map)
        {
            IntPtr error = IntPtr.Zero;
            int size = NativeMethods.MapSize(map, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // Math.Max turns a negative native size into a capacity of 0, because a negative
            // capacity would make the Dictionary constructor throw; the loop then runs zero times.
            // Keys compare ordinally, char by char with no culture rules.
            var result = new Dictionary<string, FinalizedVersionRange>(Math.Max(size, 0), StringComparer.Ordinal);
            for (int i = 0; i < size; i++)
            {
                string name = ReadName(map, i);
                IntPtr value = NativeMethods.MapValue(map, i, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                short minVersionLevel = NativeMethods.FinalizedVersionRangeMinVersionLevel(value, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                short maxVersionLevel = NativeMethods.FinalizedVersionRangeMaxVersionLevel(value, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                // Assigning through the indexer means a repeated name keeps the range from its
                // highest index instead of throwing, as Add would.
                result[name] = new FinalizedVersionRange(minVersionLevel, maxVersionLevel);
            }
            return result;
        }

        internal static Dictionary<string, SupportedVersionRange> CopyOutSupported(IntPtr map)
        {
            IntPtr error = IntPtr.Zero;
            int size = NativeMethods.MapSize(map, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            var result = new Dictionary<string, SupportedVersionRange>(Math.Max(size, 0), StringComparer.Ordinal);
            for (int i = 0; i < size; i++)
            {
                string name = ReadName(map, i);
                IntPtr value = NativeMethods.MapValue(map, i, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                short minVersion = NativeMethods.SupportedVersionRangeMinVersion(value, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                short maxVersion = NativeMethods.SupportedVersionRangeMaxVersion(value, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                result[name] = new SupportedVersionRange(minVersion, maxVersion);
            }
            return result;
        }

        private static string ReadName(IntPtr map, int index)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr keyPtr = NativeMethods.MapKey(map, index, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // A null key pointer becomes an empty string, so several null keys collapse into one
            // "" entry in the caller's dictionary.
            return Utf8Marshal.PtrToString(keyPtr) ?? string.Empty;
        }

        private static void DestroyMap(IntPtr map)
        {
            // A zero handle has nothing to free and is skipped without a native call.
            if (map == IntPtr.Zero)
            {
                return;
            }
            IntPtr destroyError = IntPtr.Zero;
            NativeMethods.MapDestroy(map, ref destroyError);
            // A destroy error is freed instead of thrown. This method runs from finally blocks,
            // where a throw would replace any exception already leaving the copy loop.
            if (destroyError != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(destroyError);
            }
        }
    }
}
