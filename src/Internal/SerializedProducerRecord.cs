/*
 * Serializes a ProducerRecord's key and then its value, and packs the bytes into an immutable
 * SerializedProducerRecord together with the record's topic, partition, timestamp and own headers.
 * Serialize uses synchronous serializers. SerializeAsync takes an AsyncSerializerCall for each
 * field, and a call's synchronous inner serializer, when it has one, is used instead of its
 * asynchronous serializer. On the real path a headered serializer receives the record's own
 * headers, and an InvalidCastException is rethrown as a SerializationException naming the field
 * and the classes involved. On the mock path each headered call gets a fresh RecordHeaders, and
 * exceptions pass through unchanged.
 */
using System;
using System.Buffers;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Header;
using Confluent.Kafka.Common.Header.Internals;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Producer;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// Key and Value are nullable because a serializer's result is typed
    /// ReadOnlyMemory&lt;byte&gt;?, and that result is stored as returned.
    /// </summary>
    internal readonly struct SerializedProducerRecord
    {
        internal SerializedProducerRecord(string topic, int? partition, long? timestamp, ReadOnlyMemory<byte>? key, ReadOnlyMemory<byte>? value, RecordHeaders? headers = null)
        {
            Topic = topic;
            Partition = partition;
            Timestamp = timestamp;
            Key = key;
            Value = value;
            Headers = headers;
        }
        internal string Topic { get; }
        internal int? Partition { get; }
        internal long? Timestamp { get; }
        internal ReadOnlyMemory<byte>? Key { get; }
        internal ReadOnlyMemory<byte>? Value { get; }
        internal RecordHeaders? Headers { get; }

        /// <summary>
        ///     Serializes a record in caller order: key, then value.
        ///
        ///     <paramref name="mock"/> selects a mock producer, whose headered serializers are given a
        ///     fresh header set rather than the record's own headers.
        /// </summary>
        internal static SerializedProducerRecord Serialize<TKey, TValue>(
            ProducerRecord<TKey, TValue> record,
            ISerializer<TKey>? keySerializer, ISerializerWithHeaders<TKey>? keyWithHeaders,
            ISerializer<TValue>? valueSerializer, ISerializerWithHeaders<TValue>? valueWithHeaders,
            bool mock)
        {
            // The headers are read once, so both fields' headered serializers and the result share
            // this same instance; whatever a real-path serializer does to it shows in Headers.
            RecordHeaders headers = record.OwnHeaders;
            // The key is serialized completely before the value, so a throwing key serializer
            // keeps the value serializer from running.
            ReadOnlyMemory<byte>? key = mock
                ? SerializeOnMock(keySerializer, keyWithHeaders, record.Topic(), record.Key())
                : SerializeField(keySerializer, keyWithHeaders, record.Topic(), headers, record.Key(), true);
            ReadOnlyMemory<byte>? value = mock
                ? SerializeOnMock(valueSerializer, valueWithHeaders, record.Topic(), record.Value())
                : SerializeField(valueSerializer, valueWithHeaders, record.Topic(), headers, record.Value(), false);
            return new SerializedProducerRecord(record.Topic(), record.Partition(), record.Timestamp(), key, value, headers);
        }

        internal static async ValueTask<SerializedProducerRecord> SerializeAsync<TKey, TValue>(
            ProducerRecord<TKey, TValue> record,
            AsyncSerializerCall<TKey> key, AsyncSerializerCall<TValue> value,
            bool mock, CancellationToken cancellationToken)
        {
            RecordHeaders headers = record.OwnHeaders;
            // Key and value are awaited one after the other, never concurrently, which keeps the
            // key-then-value order on the asynchronous path too.
            ReadOnlyMemory<byte>? keyBytes = await SerializeFieldAsync(key, record.Topic(), headers, record.Key(), true, mock, cancellationToken).ConfigureAwait(false);
            ReadOnlyMemory<byte>? valueBytes = await SerializeFieldAsync(value, record.Topic(), headers, record.Value(), false, mock, cancellationToken).ConfigureAwait(false);
            return new SerializedProducerRecord(record.Topic(), record.Partition(), record.Timestamp(), keyBytes, valueBytes, headers);
        }

        /// <summary>
        ///     One field: through the call's synchronous inner serializer when it has one, otherwise
        ///     through its asynchronous serializer.
        /// </summary>
        private static ValueTask<ReadOnlyMemory<byte>?> SerializeFieldAsync<T>(AsyncSerializerCall<T> call, string topic, IHeaders headers, T data, bool isKey, bool mock, CancellationToken cancellationToken)
        {
            // A synchronous inner serializer completes at once.
            ISerializer<T>? inner = call.Inner;
            // With a synchronous inner serializer, the result is wrapped in an already completed
            // ValueTask, and a failure is thrown from this call rather than from an awaited task.
            if (inner is not null)
            {
                return new ValueTask<ReadOnlyMemory<byte>?>(mock
                    ? SerializeOnMock(inner, call.InnerWithHeaders, topic, data)
                    : SerializeField(inner, call.InnerWithHeaders, topic, headers, data, isKey));
            }
            // The mock path returns the serializer's ValueTask as it is, with a new RecordHeaders
            // for headered calls, so an InvalidCastException is not converted here.
            if (mock)
            {
                return call.WithHeaders != null
                    ? call.WithHeaders.Serialize(topic, new RecordHeaders(), data, cancellationToken)
                    : call.Serializer.Serialize(topic, data, cancellationToken);
            }
            // A failed cast surfaces as the same SerializationException the synchronous path raises.
            return AwaitField(call, topic, headers, data, isKey, cancellationToken);
        }

        /// <summary>
        /// Because this method is async, it catches an InvalidCastException whether the serializer
        /// throws it synchronously or faults its ValueTask with it.
        /// </summary>
        private static async ValueTask<ReadOnlyMemory<byte>?> AwaitField<T>(AsyncSerializerCall<T> call, string topic, IHeaders headers, T data, bool isKey, CancellationToken cancellationToken)
        {
            try
            {
                return await (call.WithHeaders == null
                    ? call.Serializer.Serialize(topic, data, cancellationToken)
                    : call.WithHeaders.Serialize(topic, headers, data, cancellationToken)).ConfigureAwait(false);
            }
            catch (InvalidCastException exception)
            {
                throw CannotConvert(call.Serializer, data, isKey, exception);
            }
        }

        private static ReadOnlyMemory<byte>? SerializeOnMock<T>(ISerializer<T>? serializer, ISerializerWithHeaders<T>? withHeaders, string topic, T data)
        {
            // A null withHeaders requires a non-null serializer. Each headered call gets its own
            // empty header set, so mock serializers never see or change the record's headers.
            return withHeaders != null
                ? withHeaders.Serialize(topic, new RecordHeaders(), data)
                : serializer!.Serialize(topic, data);
        }

        /// <summary>
        ///     One field's record serializer: the headered serializer with the record's own headers
        ///     when there is one, the plain serializer otherwise.
        /// </summary>
        private static ReadOnlyMemory<byte>? SerializeField<T>(ISerializer<T>? serializer, ISerializerWithHeaders<T>? withHeaders, string topic, IHeaders headers, T data, bool isKey)
        {
            try
            {
                // The headered serializer is used whenever it is present, and the plain serializer
                // only without one.
                return withHeaders == null
                    ? serializer!.Serialize(topic, data)
                    : withHeaders.Serialize(topic, headers, data);
            }
            catch (InvalidCastException exception)
            {
                throw CannotConvert(serializer!, data, isKey, exception);
            }
        }

        /// <summary>
        ///     Names the conversion a serializer could not perform on a field's data.
        /// </summary>
        private static SerializationException CannotConvert<T>(object serializer, T data, bool isKey, InvalidCastException exception)
        {
            // Example: with isKey true, data of type System.Int32 and a serializer of type X, the
            // message reads "Can't convert key of class System.Int32 to class X specified in
            // key.serializer".
            string field = isKey ? "key" : "value";
            return new SerializationException(
                $"Can't convert {field} of class {ClassName(data?.GetType())} to class {ClassName(serializer.GetType())} specified in {field}.serializer",
                exception);
        }

        /// <summary>
        /// A null type, as with null data, gives the text null, and a type without FullName falls
        /// back to Name.
        /// </summary>
        private static string ClassName(Type? type) => type?.FullName ?? type?.Name ?? "null";
    }
}
