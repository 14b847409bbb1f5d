namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     Marks an async deserializer that may keep the memory it is given after the call: its
    ///     bytes stay valid as long as the batch they came from, rather than only for the call.
    /// </summary>
    public interface IAsyncDeserializerWithRetention<T> : IAsyncDeserializer<T>
    {
    }
}
