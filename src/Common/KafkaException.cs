using System;
using System.Runtime.ExceptionServices;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     The base of the client's exceptions, and the exception native errors surface as when no
    ///     more specific type matches their code.
    /// </summary>
    public class KafkaException : Exception, IExceptionText
    {
        /// <summary>
        /// Keeps the message exactly as the caller gave it, null included. The base always receives
        /// a non-null string.
        /// </summary>
        private readonly string _givenMessage;

        public KafkaException() : this(default(CoreError), null, null) { }
        public KafkaException(string message) : this(default(CoreError), message, null) { }
        public KafkaException(string message, Exception innerException) : this(default(CoreError), message, innerException) { }
        /// <summary>
        /// With an inner exception and no message, the message becomes the inner exception's text
        /// via JavaText.ToString.
        /// </summary>
        public KafkaException(Exception innerException) : this(default(CoreError), (innerException == null) ? null : JavaText.ToString(innerException), innerException) { }
        internal KafkaException(CoreError _, string message, Exception innerException) : base(message ?? string.Empty, innerException) => _givenMessage = message;

        /// <summary>
        /// The native core's code for this type (ErrorClasses.Ids); -1 is the generic error.
        /// </summary>
        internal virtual int FfiId => -1;

        string IExceptionText.TypeAndMessage() => JavaText.TypeAndMessage(this, _givenMessage);

        /// <summary>
        ///     Throws the exception a failed native call stored in <paramref name="error"/>, after
        ///     destroying the error and zeroing the slot; does nothing when the slot is zero. A
        ///     managed exception the error carries is rethrown unchanged.
        /// </summary>
        internal static void ThrowIfFfiFailed(ref IntPtr error)
        {
            if (error == IntPtr.Zero)
            {
                return;
            }

            IntPtr failed = error;
            error = IntPtr.Zero;
            ExceptionDispatchInfo.Capture(FromFfiError(failed, destroy: true)).Throw();
        }

        /// <summary>
        ///     The exception for a native error, null for a zero handle: the managed exception it
        ///     carries, or else the type its code names (ErrorClasses.Factories), with its cause
        ///     as the inner exception. The error is destroyed when <paramref name="destroy"/> is
        ///     true, and only borrowed otherwise.
        /// </summary>
        internal static Exception FromFfiError(IntPtr error, bool destroy)
        {
            if (error == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                Exception carried = ManagedExceptionCarrier.Carried(error);
                if (carried != null)
                {
                    return carried;
                }

                int code = NativeMethods.Code(error);
                string message = Utf8Marshal.PtrToString(NativeMethods.Message(error));
                IntPtr outErr = IntPtr.Zero;
                // The cause is borrowed from this error, so it is read before the error is destroyed.
                IntPtr source = NativeMethods.ErrorSource(error, ref outErr);
                ThrowIfFfiFailed(ref outErr);
                Exception innerException = FromFfiError(source, destroy: false);

                // The factories read the error's payload views, so they too run before the destroy.
                // -1 and unknown codes have no factory.
                return ErrorClasses.Factories.TryGetValue(code, out Func<string, Exception, IntPtr, Exception> factory)
                    ? factory(message, innerException, error)
                    : new KafkaException(default(CoreError), message, innerException);
            }
            finally
            {
                if (destroy)
                {
                    NativeMethods.ErrorDestroy(error);
                }
            }
        }

        /// <summary>
        ///     Whether a subscribe that failed with <paramref name="error"/> was refused before it
        ///     registered its rebalance listener: a refused argument, a refused state, or a missing
        ///     group id. The error is only borrowed; zero gives false.
        /// </summary>
        internal static bool RefusedBeforeRegistering(IntPtr error)
        {
            if (error == IntPtr.Zero)
            {
                return false;
            }

            int code = NativeMethods.Code(error);
            return code == ErrorClasses.Ids[typeof(IllegalArgumentException)]
                || code == ErrorClasses.Ids[typeof(IllegalStateException)]
                || code == ErrorClasses.Ids[typeof(Errors.InvalidGroupIdException)];
        }

        /// <summary>
        ///     The exception a poll throws for a callback failure kept for it: a KafkaException
        ///     as it is, anything else wrapped in one.
        /// </summary>
        internal static Exception WrapAtPoll(Exception error) =>
            error as KafkaException ?? new KafkaException(error);

        /// <summary>
        ///     The exception a close throws for a callback failure kept for it: a KafkaException
        ///     as it is, anything else wrapped in one.
        /// </summary>
        internal static Exception WrapAtClose(Exception error) => WrapAtPoll(error);
    }
}
