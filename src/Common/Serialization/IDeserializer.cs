using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common.Header;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     Defines a deserializer for use with
    ///     <see cref="ConsumerBuilder{TKey,TValue}" />.
    /// </summary>
    /// <remarks>
    ///     Deserializers should not throw exceptions under normal usage.
    /// </remarks>
    public interface IDeserializer<T>
    {
        /// <summary>
        ///     Deserialize a UTF8 byte array into an instance of type
        ///     <typeparamref name="T" />.
        /// </summary>
        /// <param name="topic">
        ///     The topic associated with the data.
        /// </param>
        /// <param name="data">
        ///     The raw byte data to deserialize.
        /// </param>
        /// <returns>
        ///     <paramref name="data" /> deserialized as an instance of
        ///     type <typeparamref name="T" />.
        /// </returns>
        T Deserialize(string topic, ReadOnlySpan<byte> data);
    }

    /// <summary>
    ///     Defines a deserializer which takes a readonly memory of bytes as input for use with
    ///     <see cref="ConsumerBuilder{TKey,TValue}" />
    /// </summary>
    /// <remarks>
    ///     Deserializers should not throw exceptions under normal usage. 
    /// </remarks>
    public interface IDeserializerWithReadOnlyMemory<T> : IDeserializer<T>
    {
        /// <summary>
        ///     Deserialize a UTF8 byte array into an instance of type
        ///     <typeparamref name="T" />.
        /// </summary>
        /// <param name="topic">
        ///     The topic associated with the data.
        /// </param>
        /// <param name="headers">
        ///     The record headers. 
        /// </param>
        /// <param name="data">
        ///     The raw byte data to deserialize.
        /// </param>
        /// <returns>
        ///     <paramref name="data" /> deserialized as an instance of
        ///     type <typeparamref name="T" />.
        /// </returns>
        T Deserialize(string topic, IHeaders headers, ReadOnlyMemory<byte> data);
    }


    /// <summary>
    ///     Defines a deserializer which takes headers as input for use with
    ///     <see cref="ConsumerBuilder{TKey,TValue}" />.
    /// </summary>
    /// <remarks>
    ///     Deserializers should not throw exceptions under normal usage.
    /// </remarks>
    public interface IDeserializerWithHeaders<T> : IDeserializer<T>
    {
        /// <summary>
        ///     Deserialize a UTF8 byte array into an instance of type
        ///     <typeparamref name="T" />.
        /// </summary>
        /// <param name="topic">
        ///     The topic associated with the data.
        /// </param>
        /// <param name="headers">
        ///     The record headers. 
        /// </param>
        /// <param name="data">
        ///     The raw byte data to deserialize.
        /// </param>
        /// <returns>
        ///     <paramref name="data" /> deserialized as an instance of
        ///     type <typeparamref name="T" />.
        /// </returns>
        T Deserialize(string topic, IHeaders headers, ReadOnlySpan<byte> data);
    }

    /// <summary>
    ///     Defines a deserializer for use with
    ///     <see cref="ConsumerBuilder{TKey,TValue}" /> that requires a
    ///     configuration phase.
    /// </summary>
    public interface IDeserializerWithConfigure<T> : IDeserializer<T>
    {
        /// <summary>
        ///     A method to configure this object before it is first used.
        /// </summary>
        /// <param name="configs">
        ///     Configuration settings. Property values are the entries
        ///     of the read-only dictionary. The name of those properties
        ///     match the associated `*.deserializer.config` configuration
        ///     property. e.g., key.deserializer.config and value.deserializer.config
        ///     when constructing a ConsumerBuilder.
        /// </param>
        /// <param name="isKey">
        ///     Whether the serializer is for a record's key or a record's value
        ///     when passed as an argument to the ConsumerBuilder constructor
        ///     (typically: `new ConsumerBuilder(...).SetValueDeserializer(...)` or
        ///     `new ConsumerBuilder(...).SetKeyDeserializer(...)`
        /// </param>
        void Configure(IReadOnlyDictionary<string, object> configs, bool isKey);
    }

    /// <summary>
    ///     Defines an async deserializer for use with <see cref="ConsumerBuilder{TKey,TValue}" />.
    /// </summary>
    public interface IAsyncDeserializer<T>
    {
        /// <summary>
        ///     Deserialize a UTF8 byte array into an instance of type
        ///     <typeparamref name="T" />.
        /// </summary>
        /// <param name="topic">
        ///     The topic associated with the data.
        /// </param>
        /// <param name="data">
        ///     The raw byte data to deserialize.
        /// </param>
        /// <param name="cancellationToken">
        ///     An optional cancellation token.
        /// </param>
        /// <returns>
        ///     <paramref name="data" /> deserialized as an instance of
        ///     type <typeparamref name="T" />.
        /// </returns>
        ValueTask<T> Deserialize(string topic, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
    }

    /// <summary>
    ///     Defines a async deserializer for use with
    ///     <see cref="ConsumerBuilder{TKey,TValue}" /> that requires a
    ///     configuration phase.
    /// </summary>
    public interface IAsyncDeserializerWithConfigure<T> : IAsyncDeserializer<T>
    {
        /// <summary>
        ///     A method to configure this object before it is first used.
        /// </summary>
        /// <param name="configs">
        ///     Configuration settings. Property values are the entries
        ///     of the read-only dictionary. The name of those properties
        ///     match the associated `*.deserializer.config` configuration
        ///     property. e.g., key.deserializer.config and value.deserializer.config
        ///     when constructing a ConsumerBuilder.
        /// </param>
        /// <param name="isKey">
        ///     Whether the serializer is for a record's key or a record's value
        ///     when passed as an argument to the ConsumerBuilder constructor
        ///     (typically: `new ConsumerBuilder(...).SetValueDeserializer(...)` or
        ///     `new ConsumerBuilder(...).SetKeyDeserializer(...)`
        /// </param>
        /// <param name="cancellationToken">
        ///     An optional cancellation token.
        /// </param>
        ValueTask Configure(IReadOnlyDictionary<string, object> configs, bool isKey, CancellationToken cancellationToken = default);
    }

    /// <summary>
    ///     Defines an async deserializer which takes headers as input for use with
    ///     <see cref="ConsumerBuilder{TKey,TValue}" />.
    /// </summary>
    /// <remarks>
    ///     Deserializers should not throw exceptions under normal usage.
    /// </remarks>
    public interface IAsyncDeserializerWithHeaders<T> : IAsyncDeserializer<T>
    {
        /// <summary>
        ///     Deserialize a UTF8 byte array into an instance of type
        ///     <typeparamref name="T" />.
        /// </summary>
        /// <param name="topic">
        ///     The topic associated with the data.
        /// </param>
        /// <param name="headers">
        ///     The record headers. 
        /// </param>
        /// <param name="data">
        ///     The raw byte data to deserialize.
        /// </param>
        /// <param name="cancellationToken">
        ///     An optional cancellation token.
        /// </param>
        /// <returns>
        ///     <paramref name="data" /> deserialized as an instance of
        ///     type <typeparamref name="T" />.
        /// </returns>
        ValueTask<T> Deserialize(string topic, Confluent.Kafka.Common.Header.IHeaders headers, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
    }
}
