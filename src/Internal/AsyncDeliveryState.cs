using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;
using Confluent.Kafka.Producer;

namespace Confluent.Kafka.Internal
{
    /// <remarks>
    /// What an asynchronous produce carries past its send: the hand-over from the native side, which
    /// completes the first stage the caller awaits — with the delivery future, the hand-over's failure, or
    /// the caller's cancellation.
    /// </remarks>
    internal sealed class AsyncDeliveryState : DeliveryState
    {
        /// <summary>
        /// The delegate is held in a static field so that the delegate handed to native code stays
        /// reachable for the life of the type.
        /// </summary>
        private static readonly NativeMethods.ProducerSendCallback s_handOver = OnHandOver;

        /// <summary>
        /// 0, neither the hand-over nor a request for the first stage has happened; 1, the hand-over was
        /// recorded first; 2, the first stage is pending on the hand-over.
        /// </summary>
        private const int InCall = 0;
        private const int Recorded = 1;
        private const int Pending = 2;

        private readonly CancellationToken _cancellationToken;
        private SendPins _pins;
        private GCHandle _handOver;
        private Exception _failure;
        private TaskCompletionSource<AsyncKafkaFuture<RecordMetadata>> _firstStage;
        private int _stage;

        internal AsyncDeliveryState(
            DeliveryReporter reporter,
            ICallback callback,
            IAsyncCallback asyncCallback,
            string topic,
            int partition,
            CancellationToken cancellationToken)
            : base(reporter, AsyncKafkaFutureImpl<RecordMetadata>.ForSend(), callback, asyncCallback, topic, partition)
        {
            _cancellationToken = cancellationToken;
        }

        /// <remarks>
        /// On a false return or an exception the pins and the handle are released and the state handed back.
        /// </remarks>
        internal bool Send(SafeProducerHandle producer, in SerializedProducerRecord record, ref IntPtr outErr)
        {
            // The handle keeps this state alive and lets the native opaque pointer lead back to
            // it. It is freed once: by Abandon when sending fails, and otherwise in OnHandOver.
            _handOver = GCHandle.Alloc(this);
            bool sent;
            try
            {
                sent = ProducerSendMarshal.SendWithHandOver(producer, record, ref _pins, this, s_handOver,
                    GCHandle.ToIntPtr(_handOver), ref outErr);
            }
            catch
            {
                Abandon();
                throw;
            }

            if (!sent)
            {
                Abandon();
            }

            return sent;
        }

        internal ValueTask<AsyncKafkaFuture<RecordMetadata>> FirstStage()
        {
            // The caller gets a pending task only while nothing is recorded. If HandOver wins the
            // exchange first, this falls through to the recorded result.
            if (Volatile.Read(ref _stage) == InCall)
            {
                // Published before it is raced for, so whoever wins the race sees the completion source.
                var stage = new TaskCompletionSource<AsyncKafkaFuture<RecordMetadata>>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                Volatile.Write(ref _firstStage, stage);
                if (Interlocked.CompareExchange(ref _stage, Pending, InCall) == InCall)
                {
                    return new ValueTask<AsyncKafkaFuture<RecordMetadata>>(stage.Task);
                }
            }

            // HandOver writes the failure before it moves the stage, so once the stage is seen as
            // Recorded the failure is visible here.
            Exception failure = Volatile.Read(ref _failure);
            if (failure != null)
            {
                return new ValueTask<AsyncKafkaFuture<RecordMetadata>>(
                    Task.FromException<AsyncKafkaFuture<RecordMetadata>>(failure));
            }

            return new ValueTask<AsyncKafkaFuture<RecordMetadata>>((AsyncKafkaFuture<RecordMetadata>)Future);
        }

        private static void OnHandOver(IntPtr future, IntPtr error, IntPtr opaque)
        {
            try
            {
                // The handle is freed before the state handles the hand-over.
                var state = (AsyncDeliveryState)GCHandle.FromIntPtr(opaque).Target;
                GCHandle.FromIntPtr(opaque).Free();
                state.HandOver(future, error);
            }
            catch (Exception)
            {
                // No exception may escape into the native caller.
            }
        }

        private void Abandon()
        {
            _pins.Release();
            _handOver.Free();
            Release();
        }

        private void HandOver(IntPtr future, IntPtr error)
        {
            Exception failure;
            try
            {
                DestroyFuture(future);
                // Passing destroy: true makes the conversion destroy the native error. If either
                // call throws, that exception becomes the failure.
                failure = KafkaException.FromFfiError(error, destroy: true);
            }
            catch (Exception e)
            {
                failure = e;
            }

            // The native side is done with the record by now, so its pins can be released.
            _pins.Release();
            if (failure != null)
            {
                KeepUntilDestroy();
            }

            Volatile.Write(ref _failure, failure);
            // If no first stage was asked for yet, FirstStage reads the recorded failure or the
            // delivery future later.
            if (Interlocked.CompareExchange(ref _stage, Recorded, InCall) == InCall)
            {
                return;
            }

            TaskCompletionSource<AsyncKafkaFuture<RecordMetadata>> stage = Volatile.Read(ref _firstStage);
            // Cancellation takes precedence over a failure, and a failure over the delivery
            // future.
            if (_cancellationToken.IsCancellationRequested)
            {
                stage.TrySetCanceled(_cancellationToken);
            }
            else if (failure != null)
            {
                stage.TrySetException(failure);
            }
            else
            {
                stage.TrySetResult((AsyncKafkaFuture<RecordMetadata>)Future);
            }
        }
    }
}
