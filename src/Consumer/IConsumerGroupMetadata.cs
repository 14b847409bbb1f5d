namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     A consumer's group metadata, as a transactional producer sends it along with the offsets it commits.
    /// </summary>
    public interface IConsumerGroupMetadata
    {
        /// <summary>
        ///     The id of the consumer group.
        /// </summary>
        string GroupId();

        /// <summary>
        ///     The generation of the group the consumer belongs to.
        /// </summary>
        int GenerationId();

        /// <summary>
        ///     The consumer's member id within the group.
        /// </summary>
        string MemberId();

        /// <summary>
        ///     The consumer's static group instance id, or <c>null</c> when it has none.
        /// </summary>
        string? GroupInstanceId();
    }
}
