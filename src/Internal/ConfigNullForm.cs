namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// How a configuration refuses a null value.
    /// </summary>
    internal enum ConfigNullForm
    {
        /// <summary>
        /// The message names the configuration ("Invalid value null for configuration X: ...").
        /// </summary>
        Named,

        /// <summary>
        /// The message is given as it is.
        /// </summary>
        Plain,

        /// <summary>
        /// Another name for Named: the null reaches the check as an argument of the native call.
        /// </summary>
        NativeArgument = Named
    }
}
