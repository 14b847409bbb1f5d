/*
 * Copies a native config description into managed Config, ConfigEntry and ConfigSynonym objects.
 * CopyOut walks the native entry list and hands each entry to CopyOutEntry, which reads the fields
 * one native call at a time and pulls the synonym list through CopyOutSynonyms. SourceOf and
 * TypeOf convert the source and type handles to enums. The lists taken from the native side are
 * destroyed in finally blocks after copying, whether or not a read failed.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
namespace Confluent.Kafka.Internal.Interop
{
    internal static class ConfigEntriesMarshal
    {
        /// <summary>
        /// The entry handles from ListGet are read in place and are not destroyed one by one; only
        /// the list is released.
        /// </summary>
        internal static Config CopyOut(IntPtr config)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr entries = NativeMethods.ConfigEntries(config, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            try
            {
                int count = NativeMethods.ListSize(entries, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                var result = new List<ConfigEntry>(count);
                for (int i = 0; i < count; ++i)
                {
                    IntPtr entry = NativeMethods.ListGet(entries, i, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    result.Add(CopyOutEntry(entry));
                }
                return new Config(result);
            }
            finally
            {
                DestroyList(entries);
            }
        }

        /// <summary>
        /// A null name becomes the empty string, while a null value or documentation stays null.
        /// The sensitive and read-only flags arrive as sbyte, and any nonzero value means true.
        /// </summary>
        private static ConfigEntry CopyOutEntry(IntPtr entry)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr name = NativeMethods.ConfigEntryName(entry, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr value = NativeMethods.ConfigEntryValue(entry, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr source = NativeMethods.ConfigEntrySource(entry, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            sbyte sensitive = NativeMethods.ConfigEntryIsSensitive(entry, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            sbyte readOnly = NativeMethods.ConfigEntryIsReadOnly(entry, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr type = NativeMethods.ConfigEntryType(entry, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr documentation = NativeMethods.ConfigEntryDocumentation(entry, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return new ConfigEntry(
                Utf8Marshal.PtrToString(name) ?? string.Empty,
                Utf8Marshal.PtrToString(value),
                SourceOf(source),
                sensitive != 0,
                readOnly != 0,
                CopyOutSynonyms(entry),
                TypeOf(type),
                Utf8Marshal.PtrToString(documentation));
        }

        /// <summary>
        /// Same list walk as CopyOut, but each synonym keeps only its name, value and source, with
        /// a null name turned into the empty string.
        /// </summary>
        private static IReadOnlyList<ConfigEntry.ConfigSynonym> CopyOutSynonyms(IntPtr entry)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr synonyms = NativeMethods.ConfigEntrySynonyms(entry, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            try
            {
                int count = NativeMethods.ListSize(synonyms, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                var result = new List<ConfigEntry.ConfigSynonym>(count);
                for (int i = 0; i < count; ++i)
                {
                    IntPtr synonym = NativeMethods.ListGet(synonyms, i, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    IntPtr name = NativeMethods.ConfigSynonymName(synonym, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    IntPtr value = NativeMethods.ConfigSynonymValue(synonym, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    IntPtr source = NativeMethods.ConfigSynonymSource(synonym, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    result.Add(new ConfigEntry.ConfigSynonym(
                        Utf8Marshal.PtrToString(name) ?? string.Empty,
                        Utf8Marshal.PtrToString(value),
                        SourceOf(source)));
                }
                return result;
            }
            finally
            {
                DestroyList(synonyms);
            }
        }

        /// <summary>
        /// The native source is read as an integer and mapped by value. Any integer outside 0
        /// through 7, such as 8 or -1, becomes UNKNOWN instead of throwing.
        /// </summary>
        private static ConfigEntry.ConfigSource SourceOf(IntPtr source)
        {
            IntPtr outErr = IntPtr.Zero;
            int result = NativeMethods.ConfigSourceEnum(source, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return result switch
            {
                0 => ConfigEntry.ConfigSource.DYNAMIC_TOPIC_CONFIG,
                1 => ConfigEntry.ConfigSource.DYNAMIC_BROKER_LOGGER_CONFIG,
                2 => ConfigEntry.ConfigSource.DYNAMIC_BROKER_CONFIG,
                3 => ConfigEntry.ConfigSource.DYNAMIC_DEFAULT_BROKER_CONFIG,
                4 => ConfigEntry.ConfigSource.DYNAMIC_CLIENT_METRICS_CONFIG,
                5 => ConfigEntry.ConfigSource.DYNAMIC_GROUP_CONFIG,
                6 => ConfigEntry.ConfigSource.STATIC_BROKER_CONFIG,
                7 => ConfigEntry.ConfigSource.DEFAULT_CONFIG,
                _ => ConfigEntry.ConfigSource.UNKNOWN
            };
        }

        /// <summary>
        /// A zero type handle gives null, which is distinct from UNKNOWN. UNKNOWN means a handle
        /// whose integer falls outside 1 through 9, 0 included.
        /// </summary>
        private static ConfigEntry.ConfigType? TypeOf(IntPtr type)
        {
            if (type == IntPtr.Zero)
                return null;
            IntPtr outErr = IntPtr.Zero;
            int result = NativeMethods.ConfigTypeEnum(type, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return result switch
            {
                1 => ConfigEntry.ConfigType.BOOLEAN,
                2 => ConfigEntry.ConfigType.STRING,
                3 => ConfigEntry.ConfigType.INT,
                4 => ConfigEntry.ConfigType.SHORT,
                5 => ConfigEntry.ConfigType.LONG,
                6 => ConfigEntry.ConfigType.DOUBLE,
                7 => ConfigEntry.ConfigType.LIST,
                8 => ConfigEntry.ConfigType.CLASS,
                9 => ConfigEntry.ConfigType.PASSWORD,
                _ => ConfigEntry.ConfigType.UNKNOWN
            };
        }

        /// <summary>
        /// An error reported while destroying the list is freed and dropped, so this can run in a
        /// finally block without masking an earlier exception.
        /// </summary>
        private static void DestroyList(IntPtr list)
        {
            IntPtr outErr = IntPtr.Zero;
            NativeMethods.ListDestroy(list, ref outErr);
            if (outErr != IntPtr.Zero)
                NativeMethods.ErrorDestroy(outErr);
        }
    }
}
