using System;
using System.Runtime.InteropServices;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Managed bindings for the error handles and callback shapes of the native client core.
    /// </summary>
    /// <remarks>
    ///     The entry-point names are the exported C symbols, bound by name with the Cdecl calling convention.
    /// </remarks>
    internal static partial class NativeMethods
    {
        /// <summary>
        ///     Decodes an error code from the opaque error handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error__enum_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ErrorEnum(IntPtr error, ref IntPtr outErr);

        /// <summary>
        ///     Returns the error message of the opaque error handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_message_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorMessage(IntPtr error, ref IntPtr outErr);

        /// <summary>
        ///     Destroys an opaque error handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ErrorDestroy(IntPtr error, ref IntPtr outErr);

        /// <summary>
        ///     Destroys an opaque error handle without propagating a destruction failure over an inflight exception.
        /// </summary>
        internal static void ErrorDestroy(IntPtr error)
        {
            // Any failure reported while destroying the handle is left in this local and never
            // raised. That lets this overload run in cleanup paths, such as finally blocks and
            // error release, without replacing an exception already in flight.
            IntPtr destroyError = IntPtr.Zero;
            // This binds to the extern overload. The out-handle parameter is what tells the two
            // overloads apart.
            ErrorDestroy(error, ref destroyError);
        }

        /// <summary>
        ///     Returns the error code wrapped by an opaque error handle.
        /// </summary>
        internal static int Code(IntPtr error)
        {
            // The out-handle starts at zero so that only a failure written by this call can be
            // mistaken for one.
            IntPtr outErr = IntPtr.Zero;
            int code = ErrorEnum(error, ref outErr);
            // The decoded code is only meaningful once this check passes. On a reported failure
            // the value from ErrorEnum is discarded with the throw.
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return code;
        }

        /// <summary>
        ///     Returns the null-terminated error message wrapped by an opaque error handle.
        /// </summary>
        internal static IntPtr Message(IntPtr error)
        {
            // The out-handle starts at zero so that only a failure written by this call is
            // reported.
            IntPtr outErr = IntPtr.Zero;
            IntPtr message = ErrorMessage(error, ref outErr);
            // The message pointer is returned raw, not decoded, and only after the call is known
            // to have succeeded. Decoding the null-terminated text is left to the caller.
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return message;
        }

        /// <summary>
        ///     The void admin callback: it carries no result handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void AdminVoidCallback(IntPtr opaque);

        /// <summary>
        ///     The admin callback shape paired with a correlation identifier.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CallbackOnCompletion(IntPtr self, IntPtr metadata, IntPtr error, long callbackId);

        /// <summary>
        ///     Carries an optional scalar and an opaque error out-handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ConsumerOptionalScalarCallback(sbyte present, long value, IntPtr error, IntPtr opaque);

        /// <summary>
        ///     Carries an opaque pointer out-handle and always carries an opaque error out-handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ConsumerPointerCallback(IntPtr value, IntPtr error, IntPtr opaque);

        /// <summary>
        ///     Directs a consumer group metadata operation that reports an integer outcome.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int ConsumerGroupMetadataIntGetter(IntPtr self);

        /// <summary>
        ///     Directs a consumer group metadata operation whose output handle is the result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr ConsumerGroupMetadataStringGetter(IntPtr self);

        /// <summary>
        ///     A consumer-group rebalance listener method, called with a partition list handle and a correlation
        ///     identifier.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ConsumerRebalanceListenerMethod(IntPtr self, IntPtr partitions, long callbackId);

        /// <summary>
        ///     Carries a scalar result out-handle and always carries an opaque error out-handle. A non-null error handle
        ///     means the call could not be completed at all.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ConsumerScalarCallback(long value, IntPtr error, IntPtr opaque);

        /// <summary>
        ///     Carries only opaque error handles; a non-null error handle means the call failed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ConsumerVoidCallback(IntPtr error, IntPtr opaque);

        /// <summary>
        ///     Carries the value out-handle of a future and an opaque error out-handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void KafkaFutureGetCallback(IntPtr value, IntPtr error, IntPtr opaque);

        /// <summary>
        ///     The offset commit completion callback, paired with a correlation identifier.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void OffsetCommitCallbackOnComplete(IntPtr self, IntPtr offsets, IntPtr error, long callbackId);

        /// <summary>
        ///     Carries a list result out-handle and always carries an opaque error out-handle. A non-null error handle
        ///     means the call could not be completed at all.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ProducerListCallback(IntPtr value, IntPtr error, IntPtr opaque);

        /// <summary>
        ///     Callback that receives the opaque future produced by an accepted asynchronous produce request, or the failure
        ///     that rejected it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ProducerSendCallback(IntPtr future, IntPtr error, IntPtr opaque);

        /// <summary>
        ///     Carries only opaque error handles; a non-null error handle means the call could not be completed at all.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ProducerVoidCallback(IntPtr error, IntPtr opaque);
    }
}
