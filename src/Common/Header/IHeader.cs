namespace Confluent.Kafka.Common.Header
{
    /// <summary>
    ///     Message header interface.
    /// </summary>
    public interface IHeader
    {
        /// <summary>
        /// The header's key.
        /// </summary>
        public string Key();

        /// <summary>
        /// The header's value, as raw byte[].
        /// </summary>
        public byte[] Value();
    }
}
