using System;
using System.Collections.Generic;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     A class that provides serializer and deserializer for type T.
    /// </summary>
    public interface ISerde<T> : IDisposable
    {
        /// <summary>
        ///     Return a serializer corresponding to the provided type T.
        /// </summary>
        public ISerializer<T> Serializer();

        /// <summary>
        ///     Return a deserializer corresponding to the provided type T.
        /// </summary>
        public IDeserializer<T> Deserializer();
    }

    /// <summary>
    ///     A class that provides serializer and deserializer for type T
    ///     with a configuration phase.
    /// </summary>
    public interface ISerdeWithConfigure<T> : ISerde<T>, IDisposable
    {
        /// <summary>
        ///     A method to configure this object before serializer and deserializer is returned.
        /// </summary>
        /// <param name="configs">
        ///     Configuration settings, given as the entries of a (read-only) dictionary.
        ///     The name property matches the associated `*.serializer.config` or
        ///     `*.deserializer.config` configuration property. e.g., specific to
        ///     <see cref="ProducerBuilder{TKey, TValue}" />:
        ///         key.serializer.config -> Configure&lt;TKey&gt;(..., isKey: true)
        ///         value.serializer.config -> Configure&lt;TValue&gt;(..., isKey: false)
        ///     and specific to <see cref="ConsumerBuilder{TKey, TValue}" />:
        ///         key.deserializer.config -> Configure&lt;TKey&gt;(..., isKey: true)
        ///         value.deserializer.config -> Configure&lt;TValue&gt;(..., isKey: false)
        ///     based on how the Serde(s) are assigned to builder.
        ///     (e.g., specifying a key serializer set isKey to true etc...).
        /// </param>
        /// <param name="isKey">
        ///     Whether the serde is used for serializing a record's key or value.
        /// </param>
        public void Configure(IReadOnlyDictionary<string, object> configs, bool isKey);
    }

}
