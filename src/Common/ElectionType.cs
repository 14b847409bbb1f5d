using System.Globalization;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     The election type to use during a leader change.
    /// </summary>
    public enum ElectionType : byte
    {
        /// <summary>
        ///     Elect the preferred replica.
        /// </summary>
        PREFERRED,

        /// <summary>
        ///     Elect any available replica with unclean leader election.
        /// </summary>
        UNCLEAN
    }


    /// <summary>
    ///     Methods for the ElectionType enum.
    /// </summary>
    public static class ElectionTypeMethods
    {
        /// <summary>
        /// Must stay above s_valuesText. Static initializers run in textual order, and that field
        /// joins this array.
        /// </summary>
        private static readonly ElectionType[] s_values = new ElectionType[]
        {
            ElectionType.PREFERRED,
            ElectionType.UNCLEAN
        };


        /// <summary>
        ///     The ElectionType with the given value.
        ///     @throws IllegalArgumentException if the value is not one of the values
        /// </summary>
        public static ElectionType ValueOf(byte value)
        {
            // Byte values map to the enum's implicit numbering: 0 is PREFERRED and 1 is UNCLEAN.
            switch (value)
            {
                case 0:
                    return ElectionType.PREFERRED;
                case 1:
                    return ElectionType.UNCLEAN;
                default:
                    throw NotOneOf(value);
            }
        }

        /// <summary>
        ///     Checks that a value is one of the defined ones and returns it.
        /// </summary>
        internal static ElectionType RequireDefined(ElectionType type)
        {
            // For example, (ElectionType)7 passes this range check and is rejected by ValueOf's
            // default branch.
            int value = (int)type;
            if (value < 0 || value > byte.MaxValue)
            {
                throw NotOneOf(value);
            }
            return ValueOf((byte)value);
        }

        /// <summary>
        /// The enum names are joined, giving "[PREFERRED, UNCLEAN]".
        /// </summary>
        private static readonly string s_valuesText = "[" + string.Join(", ", s_values) + "]";

        /// <summary>
        /// Returns the exception rather than throwing it, so call sites write "throw
        /// NotOneOf(...)". The message reads, for example, "Value 7 must be one of [PREFERRED,
        /// UNCLEAN]".
        /// </summary>
        private static IllegalArgumentException NotOneOf(int value)
        {
            return new IllegalArgumentException(
                "Value " + value.ToString(CultureInfo.InvariantCulture)
                + " must be one of " + s_valuesText);
        }
    }
}
