/*
 * An immutable pair of a producer id and its short epoch, set once by the constructor.
 */
namespace Confluent.Kafka.Internal
{
    internal readonly struct ProducerIdAndEpoch
    {
        internal ProducerIdAndEpoch(long producerId, short epoch)
        {
            ProducerId = producerId;
            Epoch = epoch;
        }
        internal long ProducerId { get; }
        internal short Epoch { get; }
    }
}
