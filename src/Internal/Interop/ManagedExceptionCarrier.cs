using System;
using System.Runtime.InteropServices;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Carries a managed callback's exception across the boundary without taking its meaning from the glue.
    /// </summary>
    /// <remarks>
    ///     The thrown exception travels out as a <c>LocalCallback</c> error. The wrapper built over the slot
    ///     reads it back with <see cref="Carried"/> and rethrows it unchanged — the instance, its type, its
    ///     <c>InnerException</c>.
    ///     <para>
    ///         The message is this carrier's only for diagnostics; the exception's own <c>Message</c> names
    ///         what was thrown.
    ///     </para>
    /// </remarks>
    internal static class ManagedExceptionCarrier
    {
        /// <summary>
        /// Used when reading the exception's Message throws.
        /// </summary>
        private const string UnreadableMessage = "callback raised an exception";

        /// <summary>Allocates an error that carries the exception. The caller owns the returned handle.</summary>
        internal static nint ToError(Exception exception)
        {
            using Utf8Marshal.PinnedUtf8String message = Utf8Marshal.Pin(MessageOf(exception));
            // The handle keeps the exception rooted until the glue calls Release through
            // s_release.
            var handle = GCHandle.Alloc(exception);
            nint outError = IntPtr.Zero;
            nint error = NativeMethods.ErrorLocalCallback(message.Pointer,
                GCHandle.ToIntPtr(handle), s_release, ref outError);
            // When creation fails, the ffi's own error handle is returned instead, so the caller
            // still gets an error to report and destroy.
            return error != IntPtr.Zero ? error : outError;
        }

        /// <summary>
        ///     The carried exception, or <see langword="null"/> when the event carries none.
        /// </summary>
        internal static Exception Carried(nint error)
        {
            nint outError = IntPtr.Zero;
            nint local = NativeMethods.ErrorLocalCallbackError(error, ref outError);
            KafkaException.ThrowIfFfiFailed(ref outError);
            if (local == IntPtr.Zero) return null;

            // Borrowed: the event still owns the error. The restored handle is dropped here, not freed —
            // the instance stays rooted by the handle until the error is destroyed.
            nint opaque = NativeMethods.LocalCallbackErrorOpaque(local, ref outError);
            KafkaException.ThrowIfFfiFailed(ref outError);
            // Target is the same instance that ToError stored, so rethrowing it keeps its type and
            // InnerException.
            return opaque != IntPtr.Zero ? (Exception)GCHandle.FromIntPtr(opaque).Target : null;
        }

        private static string MessageOf(Exception exception)
        {
            string message;
            // Reading Message on someone else's exception type is itself user code.
            try
            {
                message = exception.Message;
            }
            catch (Exception)
            {
                return UnreadableMessage;
            }
            // An empty message falls back to the exception type's full name.
            if (!string.IsNullOrEmpty(message)) return message;
            return exception.GetType().FullName;
        }

        /// <summary>
        ///     Called by the glue when the carrier is destroyed; frees the handle to the exception.
        /// </summary>
        private static void Release(nint opaque)
        {
            try
            {
                GCHandle.FromIntPtr(opaque).Free();
            }
            catch (Exception)
            {
                // A native callback must not unwind into C.
            }
        }

        /// <summary>
        /// The glue calls this with the cdecl convention, passing the opaque value given to
        /// ErrorLocalCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ReleaseCallback(nint opaque);

        // One callback for every carrier, kept alive for as long as the process runs.
        private static readonly ReleaseCallback s_release = Release;
    }
}
