namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     Methods for the GroupType enum.
    /// </summary>
    public static class GroupTypeMethods
    {
        /// <summary>
        /// The text of a group type, CamelCase of its name; null for a value not named here.
        /// </summary>
        internal static string TextOf(GroupType type)
        {
            return type switch
            {
                GroupType.UNKNOWN => "Unknown",
                GroupType.CONSUMER => "Consumer",
                GroupType.CLASSIC => "Classic",
                GroupType.SHARE => "Share",
                GroupType.STREAMS => "Streams",
                _ => null
            };
        }
    }
}
