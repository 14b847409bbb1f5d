using System;
using System.Collections.Generic;
using System.Globalization;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     The state a classic group consumer group.
    /// </summary>
    public enum ClassicGroupState : byte
    {
        /// <summary>
        ///     A not-yet-known state; from a newer broker.
        /// </summary>
        UNKNOWN,

        /// <summary>
        ///     Members are joining and the broker waits for the expected number of joins or
        ///     until a timeout occurs.
        /// </summary>
        PREPARING_REBALANCE,

        /// <summary>
        ///     The final sync before the group enters STABLE (if successful) or starts a new
        ///     rebalance (if it fails, e.g. due to a timeout).
        /// </summary>
        COMPLETING_REBALANCE,

        /// <summary>
        ///     A group with an established membership (protocol type and protocol are defined) and
        ///     a state that should stay in sync with group metadata (e.g. by reading
        ///     __consumer_offsets).
        /// </summary>
        STABLE,

        /// <summary>
        ///     A temporary state the group enters before getting removed from the broker's cache
        ///     along with all its metadata.
        /// </summary>
        DEAD,

        /// <summary>
        ///     A classic group, possibly with committed offsets and an expiration timer, but
        ///     without members.
        /// </summary>
        EMPTY
    }


    /// <summary>
    ///     Methods for the ClassicGroupState enum.
    /// </summary>
    public static class ClassicGroupStateMethods
    {
        /// <summary>
        ///     The value of text: case-insensitive on the ToString texts (such as
        ///     "PreparingRebalance"); any other text gives UNKNOWN.
        /// </summary>
        public static ClassicGroupState Parse(string name)
        {
            // A state not defined here (a newer broker) surfaces as UNKNOWN.
            return s_byUpperCaseText.TryGetValue(JavaText.ToUpperRoot(name ?? throw new ArgumentNullException(nameof(name))), out ClassicGroupState state)
                ? state : ClassicGroupState.UNKNOWN;
        }


        /// <summary>
        ///     The ToString of this ClassicGroupState.
        /// </summary>
        public static string ToString(ClassicGroupState state) => TextOf(state) ?? ((int)state).ToString(CultureInfo.InvariantCulture);


        /// <summary>
        /// Returns null for any value not named in the switch. ToString then falls back to the
        /// number, so (ClassicGroupState)9 prints as "9".
        /// </summary>
        internal static string TextOf(ClassicGroupState state)
        {
            // CamelCase of the enum name, as the Java client's toString.
            return state switch
            {
                ClassicGroupState.UNKNOWN => "Unknown",
                ClassicGroupState.PREPARING_REBALANCE => "PreparingRebalance",
                ClassicGroupState.COMPLETING_REBALANCE => "CompletingRebalance",
                ClassicGroupState.STABLE => "Stable",
                ClassicGroupState.DEAD => "Dead",
                ClassicGroupState.EMPTY => "Empty",
                _ => null
            };
        }


        // The upper-cased ToString text of each value in s_values, so Parse is case-insensitive
        // on those texts.
        private static Dictionary<string, ClassicGroupState> ByUpperCaseText()
        {
            // Keys are ordinal. Case-insensitivity comes from upper-casing both the keys and the
            // parsed text with the same JavaText.ToUpperRoot.
            Dictionary<string, ClassicGroupState> byText = new Dictionary<string, ClassicGroupState>(StringComparer.Ordinal);
            foreach (ClassicGroupState value in s_values)
            {
                // Add throws on a duplicate key, so two values whose texts upper-case alike would
                // fail type initialization. TextOf must also return non-null for every listed
                // value.
                byText.Add(JavaText.ToUpperRoot(TextOf(value)), value);
            }
            return byText;
        }


        /// <summary>
        /// Must stay above s_byUpperCaseText. Static initializers run in textual order, and
        /// ByUpperCaseText reads this array, so moving it below would make the foreach see null.
        /// </summary>
        private static readonly ClassicGroupState[] s_values = new ClassicGroupState[]
        {
            ClassicGroupState.UNKNOWN,
            ClassicGroupState.PREPARING_REBALANCE,
            ClassicGroupState.COMPLETING_REBALANCE,
            ClassicGroupState.STABLE,
            ClassicGroupState.DEAD,
            ClassicGroupState.EMPTY
        };
        /// <summary>
        /// Built once during type initialization. An exception here makes every later use of the
        /// class throw TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<string, ClassicGroupState> s_byUpperCaseText = ByUpperCaseText();
    }
}
