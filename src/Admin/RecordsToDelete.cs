namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Which records of a partition to delete: those before an offset. Made through
    /// <see cref="BeforeOffset(long)"/>.
    /// </summary>
    public sealed class RecordsToDelete
    {
        private readonly long _offset;

        private RecordsToDelete(long offset)
        {
            _offset = offset;
        }

        /// <summary>
        /// Deletes every record with an offset below <paramref name="offset"/>.
        /// </summary>
        public static RecordsToDelete BeforeOffset(long offset) => new RecordsToDelete(offset);

        /// <summary>
        /// Returns the offset before which records are deleted.
        /// </summary>
        public long BeforeOffset() => _offset;
    }
}
