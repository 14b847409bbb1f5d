namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     Methods for the GroupState enum.
    /// </summary>
    public static class GroupStateMethods
    {
        /// <summary>
        /// The text of a state, CamelCase of its name; null for a value not named here.
        /// </summary>
        internal static string TextOf(GroupState state)
        {
            return state switch
            {
                GroupState.UNKNOWN => "Unknown",
                GroupState.PREPARING_REBALANCE => "PreparingRebalance",
                GroupState.COMPLETING_REBALANCE => "CompletingRebalance",
                GroupState.STABLE => "Stable",
                GroupState.DEAD => "Dead",
                GroupState.EMPTY => "Empty",
                GroupState.ASSIGNING => "Assigning",
                GroupState.RECONCILING => "Reconciling",
                GroupState.NOT_READY => "NotReady",
                _ => null
            };
        }
    }
}
