using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common.Header;


namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     Defines a serializer for use with
    ///     <see cref="ProducerBuilder{TKey,TValue}" /> for a type T.
    /// </summary>
    /// <remarks>
    ///     Serializers should not throw exceptions under normal usage.
    /// </remarks>
    public interface ISerializer<T>
    {
        /// <summary>
        ///     Serializes an instance of type <typeparamref name="T" />
        ///     to bytes.
        /// </summary>
        /// <param name="topic">
        ///     The topic associated with the data.
        /// </param>
        /// <param name="data">
        ///     The value to serialize.
        /// </param>
        /// <returns>
        ///     <paramref name="data" /> serialized as bytes, or null.
        /// </returns>
        ReadOnlyMemory<byte>? Serialize(string topic, T data);
    }

    /// <summary>
    ///     Defines a serializer which takes headers as input for use with
    ///     <see cref="ProducerBuilder{TKey,TValue}" /> for a type T.
    /// </summary>
    /// <remarks>
    ///     Serializers should not throw exceptions under normal usage.
    /// </remarks>
    public interface ISerializerWithHeaders<T> : ISerializer<T>
    {
        /// <summary>
        ///     Serializes an instance of type <typeparamref name="T" />
        ///     to bytes.
        /// </summary>
        /// <param name="topic">
        ///     The topic associated with the data.
        /// </param>
        /// <param name="headers">
        ///     The record headers.
        /// </param>
        /// <param name="data">
        ///     The value to serialize.
        /// </param>
        /// <returns>
        ///     <paramref name="data" /> serialized as bytes, or null.
        /// </returns>
        ReadOnlyMemory<byte>? Serialize(string topic, IHeaders headers, T data);
    }

    /// <summary>
    ///     Defines a serializer for use with <see cref="ProducerBuilder{TKey,TValue}" />
    ///     that requires a configuration phase. 
    /// </summary>
    public interface ISerializerWithConfigure<T> : ISerializer<T>
    {
        /// <summary>
        ///     A method to configure this object before it is first used.
        /// </summary>
        /// <param name="configs">
        ///     Configuration settings. Property values are the entries
        ///     of the read-only dictionary. The name of those properties
        ///     match the associated `*.serializer.config` configuration
        ///     property. e.g., key.serializer.config and value.serializer.config
        ///     when constructing a ProducerBuilder.
        /// </param>
        /// <param name="isKey">
        ///     Whether the serializer is for a record's key or a record's value
        ///     when passed as an argument to the ProducerBuilder constructor
        ///     (typically: `new ProducerBuilder(...).SetValueSerializer(...)` or
        ///     `new ProducerBuilder(...).SetKeySerializer(...)`
        /// </param>
        void Configure(IReadOnlyDictionary<string, object> configs, bool isKey);
    }

    /// <summary>
    ///     Defines an async serializer for use with <see cref="ProducerBuilder{TKey,TValue}" />.
    /// </summary>
    public interface IAsyncSerializer<T>
    {
        /// <summary>
        ///     Serializes an instance of type <typeparamref name="T" /> to bytes.
        /// </summary>
        /// <param name="topic">
        ///     The topic associated with the data.
        /// </param>
        /// <param name="data">
        ///     The value to serialize.
        /// </param>
        /// <param name="cancellationToken">
        ///     An optional cancellation token.
        /// </param>
        /// <returns>
        ///     <paramref name="data" /> serialized as bytes, or null.
        /// </returns>
        ValueTask<ReadOnlyMemory<byte>?> Serialize(string topic, T data, CancellationToken cancellationToken = default);
    }

    /// <summary>
    ///     Defines an async serializer which takes headers as input for use with
    ///     <see cref="ProducerBuilder{TKey,TValue}" /> for a type T.
    /// </summary>
    /// <remarks>
    ///     Serializers should not throw exceptions under normal usage.
    /// </remarks>
    public interface IAsyncSerializerWithHeaders<T> : IAsyncSerializer<T>
    {
        /// <summary>
        ///     Serializes an instance of type <typeparamref name="T" />
        ///     to bytes.
        /// </summary>
        /// <param name="topic">
        ///     The topic associated with the data.
        /// </param>
        /// <param name="headers">
        ///     The record headers.
        /// </param>
        /// <param name="data">
        ///     The value to serialize.
        /// </param>
        /// <param name="cancellationToken">
        ///     An optional cancellation token.
        /// </param>
        /// <returns>
        ///     <paramref name="data" /> serialized as bytes, or null.
        /// </returns>
        ValueTask<ReadOnlyMemory<byte>?> Serialize(string topic, IHeaders headers, T data, CancellationToken cancellationToken = default);
    }

    /// <summary>
    ///     Defines an async serializer for use with <see cref="ProducerBuilder{TKey,TValue}" />
    ///     that requires a configuration phase. 
    /// </summary>
    public interface IAsyncSerializerWithConfigure<T> : IAsyncSerializer<T>
    {
        /// <summary>
        ///     A method to configure this object before it is first used.
        /// </summary>
        /// <param name="configs">
        ///     Configuration settings. Property values are the entries
        ///     of the read-only dictionary. The name of those properties
        ///     match the associated `*.serializer.config` configuration
        ///     property. e.g., key.serializer.config and value.serializer.config
        ///     when constructing a ProducerBuilder.
        /// </param>
        /// <param name="isKey">
        ///     Whether the serializer is for a record's key or a record's value
        ///     when passed as an argument to the ProducerBuilder constructor
        ///     (typically: `new ProducerBuilder(...).SetValueSerializer(...)` or
        ///     `new ProducerBuilder(...).SetKeySerializer(...)`
        /// </param>
        /// <param name="cancellationToken">
        ///     An optional cancellation token.
        /// </param>
        public ValueTask Configure(IReadOnlyDictionary<string, object> configs, bool isKey, CancellationToken cancellationToken = default);
    }
}
