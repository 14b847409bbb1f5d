/*
 * Holds a consumer group's identity in one unmanaged block so native code can read it through
 * callbacks. Of copies groupId, memberId and groupInstanceId into separate NUL-terminated UTF-8
 * allocations and stores their pointers, plus the generation id, at fixed pointer-sized offsets in
 * that block. Register hands the block and four static reader delegates to
 * ConsumerGroupMetadataNew. Each reader only loads one slot from the pointer it is given.
 * ReleaseHandle frees each string and then the block, and Live counts instances that were created
 * but not yet released.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Internal.Interop
{
    internal sealed class ConsumerGroupMetadataValues : SafeHandleZeroIsInvalid
    {
        private const string NullGroupIdMessage = "group.id can't be null";
        private const string NullMemberIdMessage = "member.id can't be null";
        private const string NullByteMessage = "Group metadata must not contain a NUL character: such a string cannot be passed to the native client unchanged.";
        private const string MetadataParameterName = "groupMetadata";

        // memberId, groupInstanceId, and generationId
        private static readonly int s_memberIdOffset = IntPtr.Size;
        /// <summary>
        /// Slot layout is group id at 0, member id one pointer in, group instance id two pointers
        /// in and generation id three pointers in; with 8-byte pointers that gives offsets 0, 8, 16
        /// and 24.
        /// </summary>
        private static readonly int s_groupInstanceIdOffset = 2 * IntPtr.Size;
        private static readonly int s_generationIdOffset = 3 * IntPtr.Size;
        // A live instance is one whose free has not yet run (ReleaseHandle has not been called).
        private static int s_live;
        // A delegate per registered callback, held in a field so it is not collected while native code can still call it.
        private static readonly NativeMethods.ConsumerGroupMetadataStringGetter s_groupId = GroupId;
        private static readonly NativeMethods.ConsumerGroupMetadataIntGetter s_generationId = GenerationId;
        private static readonly NativeMethods.ConsumerGroupMetadataStringGetter s_memberId = MemberId;
        private static readonly NativeMethods.ConsumerGroupMetadataStringGetter s_groupInstanceId = GroupInstanceId;

        private ConsumerGroupMetadataValues() { }

        /// <summary>
        /// The volatile read pairs with the Interlocked updates in Of and ReleaseHandle, so the
        /// count reflects changes made on other threads.
        /// </summary>
        internal static int Live => Volatile.Read(ref s_live);

        internal static ConsumerGroupMetadataValues Of(IConsumerGroupMetadata metadata)
        {
            string groupId = metadata.GroupId();
            int generationId = metadata.GenerationId();
            string memberId = metadata.MemberId();
            string groupInstanceId = metadata.GroupInstanceId();

            // Group id and member id are required; groupInstanceId may be null, and Copy then
            // stores it as a zero pointer.
            if (groupId == null)
            {
                throw new ArgumentNullException(MetadataParameterName, NullGroupIdMessage);
            }

            if (memberId == null)
            {
                throw new ArgumentNullException(MetadataParameterName, NullMemberIdMessage);
            }

            // All three strings are validated before any native memory is allocated, so a throw
            // here leaves nothing to free.
            NativeStrings.Validate(groupId, NullByteMessage, MetadataParameterName);
            NativeStrings.Validate(memberId, NullByteMessage, MetadataParameterName);
            NativeStrings.Validate(groupInstanceId, NullByteMessage, MetadataParameterName);

            var values = new ConsumerGroupMetadataValues();
            // The block holds three pointers plus 8 bytes for the generation id: 32 bytes with
            // 8-byte pointers, or 20 bytes with 4-byte ones.
            IntPtr block = Marshal.AllocHGlobal((IntPtr)(s_generationIdOffset + 8));
            // Slots are zeroed and the handle is set before any string is copied, so if a later
            // Copy throws, ReleaseHandle frees only the copies already written and Free skips the
            // zero slots.
            Marshal.WriteIntPtr(block, 0, IntPtr.Zero);
            Marshal.WriteIntPtr(block, s_memberIdOffset, IntPtr.Zero);
            Marshal.WriteIntPtr(block, s_groupInstanceIdOffset, IntPtr.Zero);
            Marshal.WriteInt32(block, s_generationIdOffset, generationId);
            values.SetHandle(block);
            // The increment follows SetHandle, so every counted instance owns a handle whose
            // release will decrement the count.
            Interlocked.Increment(ref s_live);

            try
            {
                Marshal.WriteIntPtr(block, 0, Copy(groupId));
                Marshal.WriteIntPtr(block, s_memberIdOffset, Copy(memberId));
                Marshal.WriteIntPtr(block, s_groupInstanceIdOffset, Copy(groupInstanceId));

                return values;
            }
            catch
            {
                // Disposing frees the block and any strings copied so far and decrements Live; the
                // original exception is then rethrown.
                values.Dispose();
                throw;
            }
        }

        internal SafeConsumerGroupMetadataHandle Register()
        {
            IntPtr outError = IntPtr.Zero;
            // Native code receives the block pointer together with readers that use the same
            // offsets Of wrote; any error reported in outError is thrown before the returned
            // handle is wrapped.
            IntPtr handle = NativeMethods.ConsumerGroupMetadataNew(this.handle, s_groupId, s_generationId, s_memberId, s_groupInstanceId, ref outError);
            KafkaException.ThrowIfFfiFailed(ref outError);
            return new SafeConsumerGroupMetadataHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            // The strings are freed before the block because their pointers are read out of it.
            Free(Marshal.ReadIntPtr(handle, 0));
            Free(Marshal.ReadIntPtr(handle, s_memberIdOffset));
            Free(Marshal.ReadIntPtr(handle, s_groupInstanceIdOffset));
            Marshal.FreeHGlobal(handle);
            Interlocked.Decrement(ref s_live);
            return true;
        }

        private static IntPtr Copy(string value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }

            // The string is encoded and one extra byte is allocated for the terminator; for
            // example, "g1" becomes 2 bytes in a 3-byte block with byte 2 set to 0.
            byte[] encoded = Utf8Marshal.QuestionMarkUtf8.GetBytes(value);
            IntPtr block = Marshal.AllocHGlobal(encoded.Length + 1);
            Marshal.Copy(encoded, 0, block, encoded.Length);
            Marshal.WriteByte(block, encoded.Length, 0);
            return block;
        }

        private static void Free(IntPtr copy)
        {
            if (copy != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(copy);
            }
        }

        /// <summary>
        /// Each reader catches every exception and returns a sentinel instead, so no managed
        /// exception leaves a callback: IntPtr.Zero for the string slots and -1 for the generation
        /// id.
        /// </summary>
        private static IntPtr GroupId(IntPtr self)
        {
            try
            {
                return Marshal.ReadIntPtr(self, 0);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        private static int GenerationId(IntPtr self)
        {
            try
            {
                return Marshal.ReadInt32(self, s_generationIdOffset);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static IntPtr MemberId(IntPtr self)
        {
            try
            {
                return Marshal.ReadIntPtr(self, s_memberIdOffset);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        private static IntPtr GroupInstanceId(IntPtr self)
        {
            try
            {
                return Marshal.ReadIntPtr(self, s_groupInstanceIdOffset);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }
    }
}
