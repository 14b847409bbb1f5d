/*
 * Links a pending native consumer call to its managed result. Root keeps the completion alive in a
 * GC handle whose address goes to native code as the opaque value. One of the static callbacks
 * later turns that address back into the completion, frees the handle and completes it.
 * ConsumerCompletion<T> runs an optional settle step with the native error, then either faults its
 * task with an exception built from the error or converts the returned pointer and scalar into the
 * result.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    // Carries an asynchronous call into the native consumer to its result, delivered through a native callback.
    internal abstract class ConsumerCompletion
    {
        /// <summary>
        /// The starting value of OwnWakeMark, and the value meaning that no mark is set.
        /// </summary>
        internal const long NoOwnWake = -1;

        private long _ownWakeMark = NoOwnWake;

        // Whether the callback already arrived.
        private int _arrived;

        internal int UseOwner { get; set; }
        internal bool RefusesOtherThreads { get; set; }
        /// <summary>
        /// Read and written with Interlocked, so the 64-bit value is not torn on 32-bit platforms.
        /// </summary>
        internal long OwnWakeMark
        {
            get => Interlocked.Read(ref _ownWakeMark);
            set => Interlocked.Exchange(ref _ownWakeMark, value);
        }

        internal bool HasArrived => Volatile.Read(ref _arrived) != 0;

        // The callbacks the native client returns the call through; the opaque value is the handle rooting the completion.
        internal static readonly NativeMethods.ConsumerVoidCallback Void = OnVoid;
        internal static readonly NativeMethods.ConsumerScalarCallback Scalar = OnScalar;
        internal static readonly NativeMethods.ConsumerOptionalScalarCallback OptionalScalar = OnOptionalScalar;
        internal static readonly NativeMethods.ConsumerPointerCallback Pointer = OnPointer;

        /// <summary>
        /// Frees a handle made by Root without delivering anything; the completion's task stays
        /// incomplete.
        /// </summary>
        internal static void Abandon(nint opaque)
        {
            GCHandle.FromIntPtr(opaque).Free();
        }

        // Keeps the completion alive until its callback arrives.
        internal nint Root()
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(this));
        }

        private static void OnVoid(nint error, nint opaque)
        {
            Deliver(opaque, IntPtr.Zero, 0, error);
        }

        private static void OnScalar(long value, nint error, nint opaque)
        {
            Deliver(opaque, IntPtr.Zero, value, error);
        }

        /// <summary>
        /// The presence flag travels in the pointer slot: present 1 with value 5 delivers pointer 1
        /// and scalar 5.
        /// </summary>
        private static void OnOptionalScalar(sbyte present, long value, nint error, nint opaque)
        {
            Deliver(opaque, present, value, error);
        }

        private static void OnPointer(nint value, nint error, nint opaque)
        {
            Deliver(opaque, value, 0, error);
        }

        /// <summary>
        /// The handle is freed before Complete runs, and every exception is swallowed so none
        /// unwinds into the native caller. A target that is not a completion is ignored and its
        /// handle is not freed.
        /// </summary>
        private static void Deliver(nint opaque, nint value, long scalar, nint error)
        {
            try
            {
                var handle = GCHandle.FromIntPtr(opaque);
                if (handle.Target is not ConsumerCompletion completion)
                    return;

                handle.Free();
                // Set before Complete, so HasArrived is already true while the outcome is being
                // set.
                Volatile.Write(ref completion._arrived, 1);
                completion.Complete(value, scalar, error);
            }
            catch (Exception)
            {
            }
        }

        protected abstract void Complete(nint value, long scalar, nint error);
    }

    // A call's completion, turning the native result or error into the outcome of a task.
    internal sealed class ConsumerCompletion<T> : ConsumerCompletion
    {
        /// <summary>
        /// Runs first with the raw error, whether or not there is one.
        /// </summary>
        private readonly Action<nint>? _settle;

        // Builds the exception an await of the result throws for a native error.
        private readonly Func<nint, Exception> _exceptionOf;
        /// <summary>
        /// Continuations run asynchronously, so code awaiting Result does not run on the native
        /// callback thread.
        /// </summary>
        private readonly TaskCompletionSource<T> _result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        internal ConsumerCompletion(Func<nint, long, T> convert, Action<nint>? settle = null, Func<nint, Exception>? exceptionOf = null)
        {
            _convert = convert;
            _settle = settle;
            _exceptionOf = exceptionOf ?? NativeConsumer.WaitingCallException;
        }

        internal Task<T> Result => _result.Task;

        // The native error code of a failed call.
        internal int ErrorCode { get; private set; }
        private readonly Func<nint, long, T> _convert;

        internal Func<ConsumerCompletion<T>>? Again { get; set; }

        /// <summary>
        /// On error, ErrorCode is recorded before the exception is built. If reading the code
        /// throws, the error is destroyed here and that failure becomes the outcome; if building
        /// the exception throws, that exception is used instead. Without an error, a conversion
        /// that throws also faults the task.
        /// </summary>
        private void SetOutcome(nint value, long scalar, nint error)
        {
            if (error != IntPtr.Zero)
            {
                Exception exception;
                try { ErrorCode = NativeMethods.Code(error); }
                catch (Exception codeFailure)
                {
                    NativeMethods.ErrorDestroy(error);
                    _result.TrySetException(codeFailure);
                    return;
                }
                try { exception = _exceptionOf(error); }
                catch (Exception conversionFailure) { exception = conversionFailure; }
                _result.TrySetException(exception);
                return;
            }

            try { _result.TrySetResult(_convert(value, scalar)); }
            catch (Exception failure) { _result.TrySetException(failure); }
        }

        /// <summary>
        /// The finally block sets the outcome even when settle throws; that exception then reaches
        /// Deliver, which discards it.
        /// </summary>
        protected override void Complete(nint value, long scalar, nint error)
        {
            try { _settle?.Invoke(error); }
            finally { SetOutcome(value, scalar, error); }
        }
    }
}
