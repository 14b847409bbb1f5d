using System.Globalization;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     Methods for the IsolationLevel enum.
    /// </summary>
    public static class IsolationLevelMethods
    {
        /// <summary>
        ///     Checks that a value is one of the defined ones and returns it.
        ///     The message reads, for example, "Value 7 must be one of [READ_UNCOMMITTED, READ_COMMITTED]".
        /// </summary>
        internal static IsolationLevel RequireDefined(IsolationLevel level)
        {
            if (level != IsolationLevel.READ_UNCOMMITTED && level != IsolationLevel.READ_COMMITTED)
            {
                throw new IllegalArgumentException(
                    "Value " + ((int)level).ToString(CultureInfo.InvariantCulture)
                    + " must be one of [READ_UNCOMMITTED, READ_COMMITTED]");
            }

            return level;
        }
    }
}
