namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// An exception that renders its own Java-style text (JavaText.ToString), for example to keep
    /// a null message apart from an empty one.
    /// </summary>
    internal interface IExceptionText
    {
        /// <summary>
        /// The full type name, followed by ": " and the message when there is one.
        /// </summary>
        string TypeAndMessage();
    }
}
