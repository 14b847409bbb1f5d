/*
 * Bridges native rebalance callbacks to a managed rebalance listener. Root wraps a synchronous or
 * asynchronous listener in a registration and allocates a GC handle to it. NewHandle passes that
 * handle's pointer as the context word to the native listener constructor, together with three
 * shared static delegates. When native code calls one of those delegates, Fire turns the context
 * word back into the registration. Invoke then copies the partition list out, calls the matching
 * listener method, and hands the outcome to the reporter under the callback id.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// A user supplied rebalance listener registered with the native consumer: the native listener
    /// calls back into the managed object through a GC handle.
    ///
    /// Release() frees that handle once; callers release it only when no more native callbacks
    /// can arrive.
    /// </summary>
    internal sealed class ListenerRegistration
    {
        /// <summary>
        /// Static readonly fields keep these delegates reachable for the life of the process, so
        /// the function pointers handed to native code stay valid. One instance of each is shared
        /// by all registrations, which are told apart only by the self pointer.
        /// </summary>
        private static readonly NativeMethods.ConsumerRebalanceListenerMethod s_revoked = new(OnRevoked);
        private static readonly NativeMethods.ConsumerRebalanceListenerMethod s_assigned = new(OnAssigned);
        private static readonly NativeMethods.ConsumerRebalanceListenerMethod s_lost = new(OnLost);

        /// <summary>
        /// Each Root overload fills one of these two fields and passes null for the other. Invoke
        /// tests _listener first to choose the synchronous path.
        /// </summary>
        private readonly IConsumerRebalanceListener _listener;
        private readonly IAsyncConsumerRebalanceListener _asyncListener;
        private readonly ConsumerCallbackReporter _reporter;
        /// <summary>
        /// Allocated in Root as a normal (not pinned) handle, so the registration stays alive while
        /// native code holds its pointer. Self reads it, so Self is valid only after Root.
        /// </summary>
        private GCHandle _gcHandle;
        /// <summary>
        /// 0 until Release runs, then 1; written with Interlocked so that concurrent Release calls
        /// free the handle at most once.
        /// </summary>
        private int _released;

        private ListenerRegistration(
                IConsumerRebalanceListener listener,
                IAsyncConsumerRebalanceListener asyncListener,
                ConsumerCallbackReporter reporter)
        {
            _listener = listener;
            _asyncListener = asyncListener;
            _reporter = reporter;
        }

        /// <summary>The context word for the listener handshake.</summary>
        internal IntPtr Self => GCHandle.ToIntPtr(_gcHandle);

        internal bool IsReleased => Volatile.Read(ref _released) != 0;

        private enum Method { Revoked, Assigned, Lost }

        internal static ListenerRegistration Root(
                IConsumerRebalanceListener listener, ConsumerCallbackReporter reporter)
            => Root(new ListenerRegistration(listener, null, reporter));

        internal static ListenerRegistration Root(
                IAsyncConsumerRebalanceListener listener, ConsumerCallbackReporter reporter)
            => Root(new ListenerRegistration(null, listener, reporter));

        /// <summary>
        /// Each call creates a new native listener bound to this registration's Self. A native
        /// error is turned into a thrown KafkaException by ThrowIfFfiFailed.
        /// </summary>
        internal IntPtr NewHandle()
        {
            IntPtr error = IntPtr.Zero;
            IntPtr handle = NativeMethods.ConsumerRebalanceListenerNew(
                    Self, s_revoked, s_assigned, s_lost, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            return handle;
        }

        /// <summary>Destroys an unused handle; otherwise the consumer owns it.</summary>
        internal static void DestroyHandle(IntPtr handle)
        {
            IntPtr error = IntPtr.Zero;
            NativeMethods.ConsumerRebalanceListenerDestroy(handle, ref error);
            // A failure while destroying the handle is not thrown: the native error object is
            // freed and otherwise ignored.
            if (error != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(error);
            }
        }

        /// <summary>
        /// Frees the context pin after the consumer is destroyed and no more callbacks can arrive.
        /// </summary>
        internal void Release()
        {
            // Exchange returns the previous value, so only the first caller sees 0. IsAllocated
            // additionally skips freeing when no handle was ever allocated.
            if (Interlocked.Exchange(ref _released, 1) == 0 && _gcHandle.IsAllocated)
            {
                _gcHandle.Free();
            }
        }

        private static ListenerRegistration Root(ListenerRegistration registration)
        {
            registration._gcHandle = GCHandle.Alloc(registration);
            return registration;
        }

        // ── Native callbacks ─────────────────────────────────────────────────

        private static void OnRevoked(IntPtr self, IntPtr partitions, long callbackId)
            => Fire(self, partitions, callbackId, Method.Revoked);

        private static void OnAssigned(IntPtr self, IntPtr partitions, long callbackId)
            => Fire(self, partitions, callbackId, Method.Assigned);

        private static void OnLost(IntPtr self, IntPtr partitions, long callbackId)
            => Fire(self, partitions, callbackId, Method.Lost);

        /// <summary>
        /// Every exception, including one from resolving the handle, is caught here.
        /// </summary>
        private static void Fire(IntPtr self, IntPtr partitions, long callbackId, Method method)
        {
            try
            {
                // The as cast yields null when the handle's target is not a registration, and the
                // null-conditional call then does nothing.
                var registration = GCHandle.FromIntPtr(self).Target as ListenerRegistration;
                registration?.Invoke(partitions, callbackId, method);
            }
            catch (Exception)
            {
                // A callback never unwinds into the native rebalance machinery.
            }
        }

        private void Invoke(IntPtr partitions, long callbackId, Method method)
        {
            IReadOnlyCollection<TopicPartition> topicPartitions;
            // If the partitions cannot be copied, the failure is reported under the callback id
            // and no listener method is called.
            try
            {
                topicPartitions = TopicPartitionListMarshal.CopyOut(partitions);
            }
            catch (Exception e)
            {
                _reporter.Report(callbackId, e);
                return;
            }

            if (_listener != null) // synchronous callback
            {
                // The scope is exited in finally even when the listener throws. Report then
                // receives null when the listener returned normally, or the caught exception
                // otherwise.
                Exception error = null;
                var scope = _reporter.Enter(asyncCallback: false);
                try
                {
                    Call(_listener, topicPartitions, method);
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    _reporter.Exit(scope);
                }
                _reporter.Report(callbackId, error);
                return;
            }

            // Asynchronous callback.
            Task task = null;
            // If the listener throws before returning a task, task stays null and syncError holds
            // the exception. ReportWhenEnded receives both values and settles the callback id.
            Exception syncError = null;
            var asyncScope = _reporter.Enter(asyncCallback: true);
            try
            {
                task = Call(_asyncListener, topicPartitions, method);
            }
            catch (Exception e)
            {
                syncError = e;
            }
            finally
            {
                _reporter.Exit(asyncScope);
            }

            _reporter.ReportWhenEnded(callbackId, task, syncError, reported: null);
        }

        private static void Call(IConsumerRebalanceListener listener,
                                 IReadOnlyCollection<TopicPartition> partitions, Method method)
        {
            // The default branch handles Method.Lost, the only value left of the three.
            switch (method)
            {
                case Method.Revoked: listener.OnPartitionsRevoked(partitions); break;
                case Method.Assigned: listener.OnPartitionsAssigned(partitions); break;
                default: listener.OnPartitionsLost(partitions); break;
            }
        }

        /// <summary>
        /// Returns the listener's task without awaiting it; the reporter observes its completion.
        /// </summary>
        private static Task Call(IAsyncConsumerRebalanceListener listener,
                                 IReadOnlyCollection<TopicPartition> partitions, Method method)
            => method switch
            {
                Method.Revoked => listener.OnPartitionsRevoked(partitions),
                Method.Assigned => listener.OnPartitionsAssigned(partitions),
                _ => listener.OnPartitionsLost(partitions),
            };
    }
}
