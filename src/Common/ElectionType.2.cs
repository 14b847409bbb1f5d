namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     partition leader election type
    /// </summary>
    public enum ElectionType
    {
        /// <summary>
        ///     Preferred election uses the priority list to determine the correct leader.
        /// </summary>
        PREFERRED,

        /// <summary>
        ///     Unclean election selects a leader even if it results in data loss.
        /// </summary>
        UNCLEAN
    }
}
