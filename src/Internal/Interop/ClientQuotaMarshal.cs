/*
 * Converts client quota filters, alterations and entities between the managed types and native
 * handles, and copies quota results back into managed dictionaries. Builders work bottom-up:
 * strings are pinned, leaf handles such as components, ops and maps are made first, then gathered
 * into a native list and passed to the final constructor. Every intermediate handle is released in
 * a finally block, so only the returned handle outlives the call. Builders and readers check each
 * native call's outErr with ThrowIfFfiFailed right after it. Cleanup goes through Destroy, which
 * skips zero handles and discards destroy errors, so it can run after a partial build.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Quota;
namespace Confluent.Kafka.Internal.Interop
{
    internal static class ClientQuotaMarshal
    {
        /// <summary>
        /// The filter is contains-only when Strict() is true and plain contains otherwise. The
        /// components and the list are destroyed on success too, so the caller owns only the
        /// returned filter and releases it with DestroyFilter.
        /// </summary>
        internal static IntPtr NewFilter(ClientQuotaFilter filter)
        {
            var components = new List<IntPtr>(filter.Components().Count);
            // The list starts as zero so the finally block skips it when building a component
            // throws before the list exists.
            IntPtr list = IntPtr.Zero;
            try
            {
                foreach (ClientQuotaFilterComponent component in filter.Components())
                    components.Add(NewComponent(component));
                list = NewList(components);
                IntPtr outErr = IntPtr.Zero;
                IntPtr result = filter.Strict()
                    ? NativeMethods.ClientQuotaFilterContainsOnly(list, ref outErr)
                    : NativeMethods.ClientQuotaFilterContains(list, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                return result;
            }
            finally
            {
                // The list is released before the components it held. A component whose
                // construction threw was never added, so only handles that were actually created
                // are destroyed.
                Destroy(list, NativeMethods.ListDestroy);
                foreach (IntPtr component in components)
                    Destroy(component, NativeMethods.ClientQuotaFilterComponentDestroy);
            }
        }

        internal static void DestroyFilter(IntPtr filter)
            => Destroy(filter, NativeMethods.ClientQuotaFilterDestroy);

        /// <summary>
        /// Two nested finally blocks are used: the inner one frees the ops and their list, and the
        /// outer one frees the entity. The entity is therefore released even when an op or the list
        /// fails to build. The caller owns the returned alteration and frees it with
        /// DestroyAlteration.
        /// </summary>
        internal static IntPtr NewAlteration(ClientQuotaAlteration alteration)
        {
            IntPtr entity = NewEntity(alteration.Entity());
            try
            {
                var ops = new List<IntPtr>(alteration.Ops().Count);
                IntPtr list = IntPtr.Zero;
                try
                {
                    foreach (ClientQuotaAlteration.Op op in alteration.Ops())
                        ops.Add(NewOp(op));
                    list = NewList(ops);
                    IntPtr outErr = IntPtr.Zero;
                    IntPtr result = NativeMethods.ClientQuotaAlterationNew(entity, list, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    return result;
                }
                finally
                {
                    Destroy(list, NativeMethods.ListDestroy);
                    foreach (IntPtr op in ops)
                        Destroy(op, NativeMethods.ClientQuotaAlterationOpDestroy);
                }
            }
            finally
            {
                Destroy(entity, NativeMethods.ClientQuotaEntityDestroy);
            }
        }

        internal static void DestroyAlteration(IntPtr alteration)
            => Destroy(alteration, NativeMethods.ClientQuotaAlterationDestroy);

        internal static IntPtr NewEntity(ClientQuotaEntity entity)
        {
            // Capacity is two per entry: one pin for the key and one for a non-null value.
            var pinnedStrings = new List<Utf8Marshal.PinnedUtf8String>(entity.Entries().Count * 2);
            IntPtr map = IntPtr.Zero;
            try
            {
                IntPtr outErr = IntPtr.Zero;
                map = NativeMethods.MapNew(ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                // The pins must outlive every MapPut and the ClientQuotaEntityNew call, since the
                // map holds only pointers to their bytes. They are disposed in the finally block,
                // after the map.
                foreach (KeyValuePair<string, string?> entry in entity.Entries())
                {
                    Utf8Marshal.PinnedUtf8String key = Utf8Marshal.Pin(entry.Key);
                    pinnedStrings.Add(key);
                    IntPtr valuePtr = IntPtr.Zero;
                    // A null value is put into the map as a zero pointer rather than pinned.
                    if (entry.Value != null)
                    {
                        Utf8Marshal.PinnedUtf8String value = Utf8Marshal.Pin(entry.Value);
                        pinnedStrings.Add(value);
                        valuePtr = value.Pointer;
                    }
                    NativeMethods.MapPut(map, key.Pointer, valuePtr, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                }
                IntPtr result = NativeMethods.ClientQuotaEntityNew(map, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                return result;
            }
            finally
            {
                Destroy(map, NativeMethods.MapDestroy);
                foreach (Utf8Marshal.PinnedUtf8String value in pinnedStrings)
                    value.Dispose();
            }
        }

        internal static void DestroyEntity(IntPtr entity)
            => Destroy(entity, NativeMethods.ClientQuotaEntityDestroy);

        /// <summary>
        /// Reads the entity's entries as a native map, copies each key and value into an ordinal
        /// dictionary, then destroys the map even if a read fails. A null key string becomes the
        /// empty string, so it shares a slot with an empty key. A duplicate key keeps the later
        /// value.
        /// </summary>
        internal static ClientQuotaEntity CopyOutEntity(IntPtr entity)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr map = NativeMethods.ClientQuotaEntityEntries(entity, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            try
            {
                int count = NativeMethods.MapSize(map, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                var entries = new Dictionary<string, string?>(count, StringComparer.Ordinal);
                for (int i = 0; i < count; ++i)
                {
                    IntPtr key = NativeMethods.MapKey(map, i, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    IntPtr value = NativeMethods.MapValue(map, i, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    entries[Utf8Marshal.PtrToString(key) ?? string.Empty] = Utf8Marshal.PtrToString(value);
                }
                return new ClientQuotaEntity(entries);
            }
            finally
            {
                Destroy(map, NativeMethods.MapDestroy);
            }
        }

        /// <summary>
        /// A zero pointer gives an empty dictionary. Each map slot pairs an entity handle as key
        /// with a quota map as value, copied by CopyOutEntity and CopyOutQuotas. Because the
        /// indexer assigns, a later key the dictionary treats as equal replaces the earlier entry.
        /// </summary>
        internal static IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>> CopyOutEntities(IntPtr entities)
        {
            var result = new Dictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>();
            if (entities == IntPtr.Zero)
                return result;
            IntPtr outErr = IntPtr.Zero;
            int count = NativeMethods.MapSize(entities, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            for (int i = 0; i < count; ++i)
            {
                IntPtr keyMap = NativeMethods.MapKey(entities, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                IntPtr valueMap = NativeMethods.MapValue(entities, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                result[CopyOutEntity(keyMap)] = CopyOutQuotas(valueMap);
            }
            return result;
        }

        /// <summary>
        /// A zero pointer gives an empty dictionary, and a null quota name becomes the empty
        /// string.
        /// </summary>
        private static IReadOnlyDictionary<string, double> CopyOutQuotas(IntPtr quotas)
        {
            var result = new Dictionary<string, double>(StringComparer.Ordinal);
            if (quotas == IntPtr.Zero)
                return result;
            IntPtr outErr = IntPtr.Zero;
            int count = NativeMethods.MapSize(quotas, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            for (int i = 0; i < count; ++i)
            {
                IntPtr key = NativeMethods.MapKey(quotas, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                IntPtr value = NativeMethods.MapValue(quotas, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                // Each value points to eight bytes holding a double's bit pattern, read as a long
                // and reinterpreted. For example, the bits 0x3FF0000000000000 give 1.0.
                result[Utf8Marshal.PtrToString(key) ?? string.Empty]
                    = BitConverter.Int64BitsToDouble(System.Runtime.InteropServices.Marshal.ReadInt64(value));
            }
            return result;
        }

        /// <summary>
        /// Maps the match type to one of three native constructors, and Exact also pins the match
        /// text, using the empty string when Match() is null. An unlisted match type throws before
        /// any native component is made. The single outErr check after the switch covers whichever
        /// constructor ran.
        /// </summary>
        private static IntPtr NewComponent(ClientQuotaFilterComponent component)
        {
            using Utf8Marshal.PinnedUtf8String entityType = Utf8Marshal.Pin(component.EntityType());
            IntPtr outErr = IntPtr.Zero;
            IntPtr result;
            switch (component.MatchType())
            {
                case ClientQuotaMatchType.Exact:
                {
                    using Utf8Marshal.PinnedUtf8String match = Utf8Marshal.Pin(component.Match() ?? string.Empty);
                    result = NativeMethods.ClientQuotaFilterComponentOfEntity(
                        entityType.Pointer,
                        match.Pointer,
                        ref outErr);
                    break;
                }

                case ClientQuotaMatchType.Default:
                    result = NativeMethods.ClientQuotaFilterComponentOfDefaultEntity(entityType.Pointer, ref outErr);
                    break;

                case ClientQuotaMatchType.Specified:
                    result = NativeMethods.ClientQuotaFilterComponentOfEntityType(entityType.Pointer, ref outErr);
                    break;

                default:
                    throw new InvalidOperationException(
                        "Unknown client quota match type " + component.MatchType() + ".");
            }
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return result;
        }

        /// <summary>
        /// Pins the key only for the constructor call, and a null Value() is passed as double.NaN.
        /// </summary>
        private static IntPtr NewOp(ClientQuotaAlteration.Op op)
        {
            using Utf8Marshal.PinnedUtf8String key = Utf8Marshal.Pin(op.Key());
            IntPtr outErr = IntPtr.Zero;
            IntPtr result = NativeMethods.ClientQuotaAlterationOpNew(
                key.Pointer,
                op.Value() ?? double.NaN,
                ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return result;
        }

        /// <summary>
        /// On a failed add, the partly filled list is destroyed and the error rethrown. The
        /// elements are not destroyed here, because the caller's finally block owns them.
        /// </summary>
        private static IntPtr NewList(List<IntPtr> elements)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr list = NativeMethods.ListNew(ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            try
            {
                foreach (IntPtr element in elements)
                {
                    NativeMethods.ListAdd(list, element, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                }
            }
            catch
            {
                Destroy(list, NativeMethods.ListDestroy);
                throw;
            }
            return list;
        }

        /// <summary>
        /// Zero handles are skipped, and an error the destroy call reports is freed rather than
        /// thrown. This lets cleanup in a finally block run without replacing an exception already
        /// in flight.
        /// </summary>
        private static void Destroy(IntPtr native, NativeDestroy destroy)
        {
            if (native == IntPtr.Zero)
                return;
            IntPtr outErr = IntPtr.Zero;
            destroy(native, ref outErr);
            if (outErr != IntPtr.Zero)
                NativeMethods.ErrorDestroy(outErr);
        }

        /// <summary>
        /// Shared signature of the native destroy functions, so Destroy can take any of them.
        /// </summary>
        private delegate void NativeDestroy(IntPtr native, ref IntPtr outErr);
    }
}
