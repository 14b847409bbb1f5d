using System;
using System.Linq;
using System.Collections.Generic;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Serialization
{
    /// <summary>
    ///     Factory methods for serializers and deserializers corresponding to various primitive
    ///     types.
    /// </summary>
    public static class Serdes
    {

        /// <summary>
        ///     Returns a serializer implementation for <see cref="string"/> <see cref="long"/> <see cref="int"/> <see cref="float"/> <see cref="double"/>
        ///      <see cref="System.ReadOnlyMemory{byte}"/> <see cref="Guid"/> <see cref="bool"/> types.
        /// </summary>
        public static ISerde<T> SerdeFrom<T>()
        {
            // Cache the type.
            Type type = typeof(T);

            // Strings
            if (type == typeof(string))
            {
                // The cast holds because T is exactly string here. Every branch below relies on
                // the same exact-type match.
                return (ISerde<T>)String();
            }

            // Short
            if (type == typeof(short?))
            {
                // Only nullable value types match. SerdeFrom<short>() skips this branch and
                // reaches the throw below, and the same goes for int, long and the rest.
                return (ISerde<T>)Short();
            }

            // Int
            if (type == typeof(int?))
            {
                return (ISerde<T>)Integer();
            }

            // Long
            if (type == typeof(long?))
            {
                return (ISerde<T>)Long();
            }

            // Float
            if (type == typeof(float?))
            {
                return (ISerde<T>)Float();
            }

            // Double
            if (type == typeof(double?))
            {
                return (ISerde<T>)Double();
            }

            // Byte Array
            if (type == typeof(byte[]))
            {
                return (ISerde<T>)ByteArray();
            }

            // ReadOnlyMemory<byte>
            if (type == typeof(ReadOnlyMemory<byte>?))
            {
                // Only ReadOnlyMemory<byte>? matches. The error message below lists this type as
                // ByteBuffer.
                return (ISerde<T>)ReadOnlyMemory();
            }

            // UUID
            if (type == typeof(Guid?))
            {
                return (ISerde<T>)UUID();
            }

            // Boolean
            if (type == typeof(bool?))
            {
                return (ISerde<T>)Boolean();
            }

            // Reached for every other T, including object, so the Void pair is only available by
            // calling Void() directly.
            throw new IllegalArgumentException("Unknown class for built-in serializer. Supported types are: " +
                "String, Short, Integer, Long, Float, Double, ByteArray, ByteBuffer, UUID, Boolean");
        }

        /// <summary>
        ///     Constructs a wrapper from a serializer and deserializer.
        /// </summary>
        public static ISerde<T> SerdeFrom<T>(
            ISerializer<T> serializer,
            IDeserializer<T> deserializer)
        {
            // Both halves are required; a null one is refused here with IllegalArgumentException.
            if (serializer == null)
            {
                throw new IllegalArgumentException("serializer must not be null");
            }
            if (deserializer == null)
            {
                throw new IllegalArgumentException("deserializer must not be null");
            }
            // The wrapper owns the pair it is given: disposing it also disposes the serializer and
            // the deserializer.
            return new WrapperSerde<T>(serializer, deserializer);
        }

        /// <summary>
        ///     Returns a serializer instance for <see cref="long" /> data.
        /// </summary>
        /// <returns>
        ///     The serializer instance.
        /// </returns>
        public static ISerde<long?> Long()
        {
            // Each factory call builds fresh serializer and deserializer instances, so configuring
            // one returned serde never affects another.
            return new LongSerde();
        }

        /// <summary>
        ///     Returns a serializer instance for <see cref="int" /> data.
        /// </summary>
        /// <returns>
        ///     The serializer instance.
        /// </returns>
        public static ISerde<int?> Integer()
        {
            return new IntegerSerde();
        }

        /// <summary>
        ///     Returns a serializer instance for <see cref="short" /> data.
        /// </summary>
        /// <returns>
        ///     The returned serializer instance.
        /// </returns>
        public static ISerde<short?> Short()
        {
            return new ShortSerde();
        }

        /// <summary>
        ///     Returns a serializer instance for <see cref="float" /> data.
        /// </summary>
        /// <returns>
        ///     The serializer instance.
        /// </returns>
        public static ISerde<float?> Float()
        {
            return new FloatSerde();
        }

        /// <summary>
        ///     Returns a serializer instance for <see cref="double" /> data.
        /// </summary>
        /// <returns>
        ///     The serializer instance.
        /// </returns>
        public static ISerde<double?> Double()
        {
            return new DoubleSerde();
        }

        /// <summary>
        ///     Returns a serializer instance for <see cref="string" /> data.
        /// </summary>
        /// <returns>
        ///     The serializer instance.
        /// </returns>
        public static ISerde<string> String()
        {
            return new StringSerde();
        }

        /// <summary>
        ///     Returns a serializer and deserializer instance for <see cref="ReadOnlyMemory{Byte}" /> data.
        /// </summary>
        /// <returns>
        ///     The serializer and deserializer instance.
        /// </returns>
        public static ISerde<ReadOnlyMemory<byte>?> ReadOnlyMemory()
        {
            return new ReadOnlyMemorySerde();
        }

        /// <summary>
        ///     Returns a serializer instance for <see cref="System.Guid" /> data.
        /// </summary>
        /// <returns>
        ///     The serializer instance.
        /// </returns>
        public static ISerde<Guid?> UUID()
        {
            return new UUIDSerde();
        }

        /// <summary>
        ///     Returns a serializer and deserializer instance for <see cref="bool" /> data.
        /// </summary>
        /// <returns>
        ///     The serializer and deserializer instance.
        /// </returns>
        public static ISerde<bool?> Boolean()
        {
            return new BooleanSerde();
        }

        /// <summary>
        ///     Returns a serializer instance for a byte array.
        /// </summary>
        /// <returns>
        ///     The serializer instance.
        /// </returns>
        public static ISerde<byte[]> ByteArray()
        {
            return new ByteArraySerde();
        }

        /// <summary>
        ///     Returns a serializer instance for a null value.
        /// </summary>
        /// <returns>
        ///     The serializer instance.
        /// </returns>
        public static ISerde<Object> Void()
        {
            return new VoidSerde();
        }

        /// <summary>
        /// Pairs one serializer with one deserializer. Configure and Dispose fan out to both,
        /// always serializer first.
        /// </summary>
        public class WrapperSerde<T> : ISerdeWithConfigure<T>, ISerde<T>, IDisposable
        {
            private readonly ISerializer<T> _serializer;
            private readonly IDeserializer<T> _deserializer;

            public WrapperSerde(ISerializer<T> serializer, IDeserializer<T> deserializer)
            {
                this._serializer = serializer;
                this._deserializer = deserializer;
            }

            public ISerializer<T> Serializer()
            {
                return _serializer;
            }

            public IDeserializer<T> Deserializer()
            {
                return _deserializer;
            }

            public virtual void Configure(IReadOnlyDictionary<string, object> configs, bool isKey)
            {
                // The serializer is configured first. If it throws, the deserializer keeps its
                // previous configuration.
                _serializer.Configure(configs, isKey);
                _deserializer.Configure(configs, isKey);
            }

            /// <summary>
            /// Parts that do not implement IDisposable are skipped without error. A second Dispose
            /// call forwards to both parts again.
            /// </summary>
            public virtual void Dispose()
            {
                (_serializer as IDisposable)?.Dispose();
                (_deserializer as IDisposable)?.Dispose();
            }
        }

        public sealed class VoidSerde : WrapperSerde<Object>
        {
            /// <summary>
            /// The serializer always yields null and the deserializer throws on every call, so this
            /// pair carries no payload.
            /// </summary>
            public VoidSerde() : base(new VoidSerializer(), new VoidDeserializer())
            {
            }
        }

        public sealed class LongSerde : WrapperSerde<long?>
        {
            public LongSerde() : base(new LongSerializer(), new LongDeserializer())
            {
            }
        }

        public sealed class IntegerSerde : WrapperSerde<int?>
        {
            public IntegerSerde() : base(new IntegerSerializer(), new IntegerDeserializer())
            {
            }
        }

        public sealed class ShortSerde : WrapperSerde<short?>
        {
            public ShortSerde() : base(new ShortSerializer(), new ShortDeserializer())
            {
            }
        }

        public sealed class FloatSerde : WrapperSerde<float?>
        {
            public FloatSerde() : base(new FloatSerializer(), new FloatDeserializer())
            {
            }
        }

        public sealed class DoubleSerde : WrapperSerde<double?>
        {
            public DoubleSerde() : base(new DoubleSerializer(), new DoubleDeserializer())
            {
            }
        }

        /// <summary>
        /// Only the string and UUID pairs read an encoding in Configure. For the other built-in
        /// pairs, Configure finds no configure interface and changes nothing.
        /// </summary>
        public sealed class StringSerde : WrapperSerde<string>
        {
            public StringSerde() : base(new StringSerializer(), new StringDeserializer())
            {
            }
        }

        public sealed class ReadOnlyMemorySerde : WrapperSerde<ReadOnlyMemory<byte>?>
        {
            public ReadOnlyMemorySerde() : base(new ReadOnlyMemorySerializer(), new ReadOnlyMemoryDeserializer())
            {
            }
        }

        public sealed class ByteArraySerde : WrapperSerde<byte[]>
        {
            public ByteArraySerde() : base(new ByteArraySerializer(), new ByteArrayDeserializer())
            {
            }
        }

        public sealed class UUIDSerde : WrapperSerde<Guid?>
        {
            public UUIDSerde() : base(new UUIDSerializer(), new UUIDDeserializer())
            {
            }
        }

        public sealed class BooleanSerde : WrapperSerde<bool?>
        {
            public BooleanSerde() : base(new BooleanSerializer(), new BooleanDeserializer())
            {
            }
        }
    }
}
