/*
 * Translates between native group type and state handles and the GroupType, GroupState and
 * ClassicGroupState enums. In the read direction it fetches an integer code from the handle and
 * switches on it. In the build direction, used for the list-groups filters, it calls one native
 * constructor per enum member. The *From readers accept zero handles and unrecognized codes, while
 * the *Singleton builders reject any value outside the declared members. The NameFrom methods only
 * forward to each enum's TextOf helper.
 */
using System;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    // Converts between the native group type / state handles and the
    // public GroupType / GroupState / ClassicGroupState enums.
    internal static class GroupMarshal
    {
        // A null handle yields null; unrecognized codes map to UNKNOWN.
        internal static GroupType? TypeFrom(IntPtr type)
        {
            if (type == IntPtr.Zero)
            {
                return null;
            }
            IntPtr error = IntPtr.Zero;
            // Code 0 and any code above 4 match no case, so for example code 2 gives CLASSIC while
            // 0 or 9 give UNKNOWN.
            int code = NativeMethods.GroupTypeEnum(type, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            switch (code)
            {
                case 1: return GroupType.CONSUMER;
                case 2: return GroupType.CLASSIC;
                case 3: return GroupType.SHARE;
                case 4: return GroupType.STREAMS;
                default: return GroupType.UNKNOWN;
            }
        }

        /// <summary>
        /// Follows the TypeFrom pattern: a zero handle gives null, codes 1 to 8 map to named
        /// members, and anything else, including 0, maps to UNKNOWN.
        /// </summary>
        internal static GroupState? StateFrom(IntPtr state)
        {
            if (state == IntPtr.Zero)
            {
                return null;
            }
            IntPtr error = IntPtr.Zero;
            int code = NativeMethods.GroupStateEnum(state, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            switch (code)
            {
                case 1: return GroupState.PREPARING_REBALANCE;
                case 2: return GroupState.COMPLETING_REBALANCE;
                case 3: return GroupState.STABLE;
                case 4: return GroupState.DEAD;
                case 5: return GroupState.EMPTY;
                case 6: return GroupState.ASSIGNING;
                case 7: return GroupState.RECONCILING;
                case 8: return GroupState.NOT_READY;
                default: return GroupState.UNKNOWN;
            }
        }

        /// <summary>
        /// Classic groups recognize only codes 1 to 5, so a code such as 6, 7 or 8 falls to UNKNOWN
        /// here even though StateFrom names those codes.
        /// </summary>
        internal static ClassicGroupState? ClassicStateFrom(IntPtr state)
        {
            if (state == IntPtr.Zero)
            {
                return null;
            }
            IntPtr error = IntPtr.Zero;
            int code = NativeMethods.ClassicGroupStateEnum(state, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            switch (code)
            {
                case 1: return ClassicGroupState.PREPARING_REBALANCE;
                case 2: return ClassicGroupState.COMPLETING_REBALANCE;
                case 3: return ClassicGroupState.STABLE;
                case 4: return ClassicGroupState.DEAD;
                case 5: return ClassicGroupState.EMPTY;
                default: return ClassicGroupState.UNKNOWN;
            }
        }

        // Enum -> native handle for the list-groups state / type filters.
        // An undefined member fails rather than falling through to UNKNOWN.
        internal static IntPtr TypeSingleton(GroupType type)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr result;
            switch (type)
            {
                case GroupType.UNKNOWN: result = NativeMethods.GroupTypeUnknown(ref error); break;
                case GroupType.CONSUMER: result = NativeMethods.GroupTypeConsumer(ref error); break;
                case GroupType.CLASSIC: result = NativeMethods.GroupTypeClassic(ref error); break;
                case GroupType.SHARE: result = NativeMethods.GroupTypeShare(ref error); break;
                case GroupType.STREAMS: result = NativeMethods.GroupTypeStreams(ref error); break;
                // The throw happens before any native call, so a value such as (GroupType)99
                // creates no handle and leaves the error slot untouched.
                default: throw new ArgumentOutOfRangeException(nameof(type), type, "Not a defined GroupType member.");
            }
            // The error slot is checked once, after whichever constructor ran, so this single
            // check covers all five branches.
            KafkaException.ThrowIfFfiFailed(ref error);
            return result;
        }

        /// <summary>
        /// Follows TypeSingleton for all nine GroupState members, UNKNOWN included, so a filter can
        /// ask for UNKNOWN explicitly.
        /// </summary>
        internal static IntPtr StateSingleton(GroupState state)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr result;
            switch (state)
            {
                case GroupState.UNKNOWN: result = NativeMethods.GroupStateUnknown(ref error); break;
                case GroupState.PREPARING_REBALANCE: result = NativeMethods.GroupStatePreparingRebalance(ref error); break;
                case GroupState.COMPLETING_REBALANCE: result = NativeMethods.GroupStateCompletingRebalance(ref error); break;
                case GroupState.STABLE: result = NativeMethods.GroupStateStable(ref error); break;
                case GroupState.DEAD: result = NativeMethods.GroupStateDead(ref error); break;
                case GroupState.EMPTY: result = NativeMethods.GroupStateEmpty(ref error); break;
                case GroupState.ASSIGNING: result = NativeMethods.GroupStateAssigning(ref error); break;
                case GroupState.RECONCILING: result = NativeMethods.GroupStateReconciling(ref error); break;
                case GroupState.NOT_READY: result = NativeMethods.GroupStateNotReady(ref error); break;
                default: throw new ArgumentOutOfRangeException(nameof(state), state, "Not a defined GroupState member.");
            }
            KafkaException.ThrowIfFfiFailed(ref error);
            return result;
        }

        /// <summary>
        /// These three name methods do no mapping of their own; they forward to the TextOf helper
        /// of the matching enum type.
        /// </summary>
        internal static string NameFromType(GroupType type)
        {
            return GroupTypeMethods.TextOf(type);
        }

        internal static string NameFromState(GroupState state)
        {
            return GroupStateMethods.TextOf(state);
        }

        internal static string NameFromClassicState(ClassicGroupState state)
        {
            return ClassicGroupStateMethods.TextOf(state);
        }
    }
}
