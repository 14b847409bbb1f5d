/*
 * Creates, runs and shuts down one native Kafka admin client, and also holds mock-only seeding
 * calls and a few native marshalling helpers. Start builds the client around a CompletionThread
 * whose drain function runs native callbacks, then registers the notify hook, tearing everything
 * down if that registration fails. Every call into the handle is bracketed by EnterUse/ExitUse on
 * the shared _uses counter, so teardown can wait for in-flight work. Closing is claimed once
 * through a compare-and-swap on _closed. On the drain thread the close is submitted and teardown
 * is deferred; elsewhere the code waits for native close completion and then runs TearDown, which
 * stops the drain thread, waits out uses and closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// One native Kafka admin client; its completion drains run only on the handle's dedicated drain thread.
    /// </summary>
    internal sealed partial class NativeAdminClient : IDisposable
    {
        /// <summary>
        /// Field initializers run before this body, so _uses is already set when DrainOf captures
        /// it. The flavour only chooses the drain thread's name.
        /// </summary>
        private NativeAdminClient(SafeAdminClientHandle handle, bool isMock, AdminFlavour flavour)
        {
            _handle = handle;
            _isMock = isMock;
            _flavour = flavour;
            _completion = new CompletionThread(
                flavour == AdminFlavour.Sync ? SyncDrainThreadName : AsyncDrainThreadName,
                DrainOf(handle, _uses));
            handle.ReleaseAfterDestroy(_completion.ReleaseNotifyOpaque);
        }

        /// <summary>
        /// The preview warning is logged only after Start succeeds; if Start throws, nothing is
        /// logged and the exception reaches the caller.
        /// </summary>
        internal static NativeAdminClient Create(
            IReadOnlyDictionary<string, object> configs, AdminFlavour flavour = AdminFlavour.Sync)
        {
            var prepared = ClientConfigs.Prepare(configs, ClientKind.Admin);
            var handle = new SafeKafkaAdminClientHandle(
                ConfigMarshal.NewClient(prepared, ClientKind.Admin));
            var client = Start(handle, false, flavour);
            PreviewWarning.Log();
            return client;
        }

        /// <summary>
        /// The built mock pointer is handed to StartMock, which either wraps it in a handle or
        /// destroys it on failure.
        /// </summary>
        internal static NativeAdminClient CreateMock(int numBrokers, AdminFlavour flavour = AdminFlavour.Sync)
        {
            var builder = MockAdminClientBuilderCore.Create();
            builder.NumBrokers(numBrokers);
            return StartMock(builder.Build(), flavour);
        }

        /// <summary>
        /// If converting the mock to an admin pointer fails, the mock is destroyed first and any
        /// destroy error is freed and discarded, so the conversion error is the one thrown and the
        /// mock is not left allocated.
        /// </summary>
        internal static NativeAdminClient StartMock(IntPtr mock, AdminFlavour flavour)
        {
            var error = IntPtr.Zero;
            var admin = NativeMethods.MockAdminClientAsAdmin(mock, ref error);
            if (error != IntPtr.Zero)
            {
                var destroyError = IntPtr.Zero;
                NativeMethods.MockAdminClientDestroy(mock, ref destroyError);
                FreeError(destroyError);
                KafkaException.ThrowIfFfiFailed(ref error);
            }
            var handle = new SafeMockAdminClientHandle(admin, mock);
            return Start(handle, true, flavour);
        }

        /// <summary>
        /// The client must exist before the hook is registered, because its completion's notify
        /// opaque is what the native side is given. On failure, _closed is set before TearDown so
        /// any later Close or Dispose finds the close already claimed and returns at once.
        /// </summary>
        private static NativeAdminClient Start(SafeAdminClientHandle handle, bool isMock, AdminFlavour flavour)
        {
            var client = new NativeAdminClient(handle, isMock, flavour);
            try
            {
                var callbackError = IntPtr.Zero;
                NativeMethods.AdminSetCallbacksNotify(
                    handle, CompletionThread.NotifyHook, client._completion.NotifyOpaque, ref callbackError);
                KafkaException.ThrowIfFfiFailed(ref callbackError);
            }
            catch
            {
                Interlocked.Exchange(ref client._closed, 1);
                client.TearDown();
                throw;
            }
            return client;
        }

        /// <summary>
        /// Sync flavour yields a KafkaFutureImpl and every other flavour an AsyncKafkaFutureImpl.
        /// </summary>
        internal static IKafkaFutureImpl<T> NewFuture<T>(AdminFlavour flavour)
        {
            if (flavour == AdminFlavour.Sync)
            {
                return new KafkaFutureImpl<T>(true);
            }
            return new AsyncKafkaFutureImpl<T>(true);
        }

        /// <summary>
        /// The closure holds the handle only weakly, so the drain thread does not keep it alive on
        /// its own. A drain reports 0 events when the handle has been collected or when _uses has
        /// been marked destroyed by TearDown. Otherwise it runs native callbacks under a use,
        /// throws on a native error, and returns the event count.
        /// </summary>
        private static Func<int> DrainOf(SafeAdminClientHandle handle, HandleUses uses)
        {
            var weak = new WeakReference<SafeAdminClientHandle>(handle);
            return () =>
            {
                if (!weak.TryGetTarget(out var target) || !uses.TryEnterUnlessDestroyed()) return 0;
                try
                {
                    var error = IntPtr.Zero;
                    var events = NativeMethods.AdminExecuteCallbacks(target, ref error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                    return events;
                }
                finally
                {
                    // Unlike ExitUse, this wakes a waiter whenever Exit reports true, without
                    // checking _closed.
                    if (uses.Exit()) uses.Wake();
                }
            };
        }

        /// <summary>
        /// A zero pointer means no error was produced, so there is nothing to destroy.
        /// </summary>
        private static void FreeError(IntPtr error)
        {
            if (error != IntPtr.Zero) NativeMethods.ErrorDestroy(error);
        }

        // The caller's distinct partitions; null entries and null topics are rejected.
        private static List<TopicPartition> DistinctPartitions(
            IReadOnlyCollection<TopicPartition> partitions, string parameterName)
        {
            // A null collection yields an empty list instead of throwing. Every entry is checked,
            // duplicates included, and only the first occurrence of each equal TopicPartition is
            // kept in input order: [t-0, t-1, t-0] becomes [t-0, t-1].
            var distinct = new List<TopicPartition>(partitions?.Count ?? 0);
            if (partitions == null) return distinct;
            var seen = new HashSet<TopicPartition>();
            foreach (var partition in partitions)
            {
                if (partition == null)
                    throw new ArgumentNullException(parameterName, parameterName + " must not contain null");
                if (partition.Topic() == null) throw new ArgumentNullException(parameterName,
                    parameterName + " must not contain a TopicPartition with a null topic");
                NativeStrings.Validate(partition.Topic(),
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    parameterName);
                if (seen.Add(partition)) distinct.Add(partition);
            }
            return distinct;
        }

        /// <summary>
        /// A null timeout means the native close is submitted without a timeout.
        /// </summary>
        internal void Close() => CloseWithin(null);

        /// <summary>
        /// The timeout is converted, and negative values are rejected, before the close is claimed,
        /// so a bad argument leaves the client open.
        /// </summary>
        internal void CloseSync(TimeSpan timeout) => CloseWithin(CloseTimeoutMs(timeout));

        internal Task Close(CancellationToken cancellationToken) => CloseWithinAsync(null, cancellationToken);

        internal Task Close(TimeSpan timeout, CancellationToken cancellationToken) =>
            CloseWithinAsync(CloseTimeoutMs(timeout), cancellationToken);

        /// <summary>
        /// Only the first close attempt proceeds. Every exception from closing is swallowed so
        /// Dispose never throws. On the drain thread, teardown is deferred instead of waited for.
        /// </summary>
        public void Dispose()
        {
            if (!TryBeginClose()) return;
            try
            {
                if (InCallback) CloseFromCallback(null);
                else CloseAndTearDown(null);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Mirrors Dispose: a close started on the drain thread completes synchronously, otherwise
        /// the native close is awaited without cancellation.
        /// </summary>
        internal async ValueTask DisposeAsync()
        {
            if (!TryBeginClose()) return;
            try
            {
                if (InCallback)
                {
                    CloseFromCallback(null);
                    return;
                }
                await CloseAndTearDownAsync(null, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Recovers the Action stored by SubmitClose. The GCHandle is freed before the action runs,
        /// so it is released even if the action throws.
        /// </summary>
        private static void OnCloseCompletion(IntPtr opaque)
        {
            try
            {
                var cell = GCHandle.FromIntPtr(opaque);
                var onClosed = (Action)cell.Target;
                cell.Free();
                onClosed();
            }
            catch (Exception) { } // nothing to propagate to for a C callback
        }

        /// <summary>
        /// Negative timeouts are allowed only for the mock, whose SubmitClose ignores the timeout
        /// anyway. The cast truncates toward zero: 1.9 ms becomes 1.
        /// </summary>
        private long CloseTimeoutMs(TimeSpan timeout)
        {
            if (timeout < TimeSpan.Zero && !_isMock)
                throw new IllegalArgumentException(CloseNegativeTimeoutMessage);
            return (long)timeout.TotalMilliseconds;
        }

        private void CloseWithin(long? timeoutMs)
        {
            if (!TryBeginClose()) return;
            if (InCallback) CloseFromCallback(timeoutMs);
            else CloseAndTearDown(timeoutMs);
        }

        /// <summary>
        /// Cancellation is checked before the close is claimed, so a cancelled token leaves the
        /// client open and a later close can still run.
        /// </summary>
        private Task CloseWithinAsync(long? timeoutMs, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!TryBeginClose()) return Task.CompletedTask;
            if (InCallback)
            {
                CloseFromCallback(timeoutMs);
                return Task.CompletedTask;
            }
            return CloseAndTearDownAsync(timeoutMs, cancellationToken);
        }

        /// <summary>
        /// A mock has no native close, so its completion runs at once. Otherwise a GCHandle keeps
        /// the delegate alive until OnCloseCompletion frees it. If submission throws, the handle is
        /// freed here instead.
        /// </summary>
        private void SubmitClose(long? timeoutMs, Action onClosed)
        {
            if (_isMock)
            {
                onClosed();
                return;
            }
            var cell = GCHandle.Alloc(onClosed);
            try
            {
                if (timeoutMs.HasValue)
                    NativeMethods.AdminCloseWithTimeoutCb(_handle, timeoutMs.Value, s_closeCompletion,
                        GCHandle.ToIntPtr(cell));
                else
                    NativeMethods.AdminCloseCb(_handle, s_closeCompletion, GCHandle.ToIntPtr(cell));
            }
            catch
            {
                cell.Free();
                throw;
            }
        }

        /// <summary>
        /// TearDown disposes the completion thread that this code is running on, so it is passed to
        /// RequestTeardown instead of being called here. The close's completion action does
        /// nothing.
        /// </summary>
        private void CloseFromCallback(long? timeoutMs)
        {
            SubmitClose(timeoutMs, () => { });
            _completion.RequestTeardown(TearDown);
        }

        /// <summary>
        /// The wait itself has no limit; any timeout applies only to the native close. TearDown
        /// runs in finally, so the handle is also torn down when submission throws.
        /// </summary>
        private void CloseAndTearDown(long? timeoutMs)
        {
            var closed = new Completion<bool>(_ => { });
            try
            {
                SubmitClose(timeoutMs, () => closed.Complete(true));
                closed.Wait(Timeout.InfiniteTimeSpan, out _);
            }
            finally
            {
                TearDown();
            }
        }

        /// <summary>
        /// Asynchronous continuations keep TrySetResult, which is called from the native completion
        /// callback, from running the rest of this method inline on that thread.
        /// </summary>
        private async Task CloseAndTearDownAsync(long? timeoutMs, CancellationToken cancellationToken)
        {
            var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                SubmitClose(timeoutMs, () => closed.TrySetResult(true));
            }
            catch
            {
                TearDown();
                throw;
            }
            // Only a token that can be cancelled needs the race. If cancellation wins, the native
            // close is still in flight, so teardown is chained to its completion and
            // OperationCanceledException is thrown now.
            if (cancellationToken.CanBeCanceled)
            {
                var abandoned = new TaskCompletionSource<bool>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                using (cancellationToken.Register(() => abandoned.TrySetResult(true)))
                {
                    if (await Task.WhenAny(closed.Task, abandoned.Task).ConfigureAwait(false) != closed.Task)
                    {
                        _ = closed.Task.ContinueWith(
                            _ => TearDownAfterAbandonedClose(),
                            CancellationToken.None,
                            TaskContinuationOptions.None,
                            TaskScheduler.Default);
                        throw new OperationCanceledException(cancellationToken);
                    }
                }
            }
            await closed.Task.ConfigureAwait(false);
            TearDown();
        }

        /// <summary>
        /// Any exception is swallowed because nothing observes the continuation that calls this.
        /// </summary>
        private void TearDownAfterAbandonedClose()
        {
            try
            {
                TearDown();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The order matters. Stopping the completion thread ends new drains. Waiting on _uses lets
        /// in-flight calls and drains finish and marks the counter destroyed, so later drains
        /// return 0. Only then is the handle closed, so no running call loses it.
        /// </summary>
        private void TearDown()
        {
            _completion.Dispose();
            _uses.WaitForNoneThenMarkDestroyed();
            _handle.CloseExplicitly();
        }

        /// <summary>
        /// Null maps to Timeout.Infinite and negatives clamp to zero: -5 gives 0 and 3000 stays
        /// 3000.
        /// </summary>
        private static int ToNativeTimeoutMs(int? timeoutMs) =>
            timeoutMs.HasValue ? Math.Max(0, timeoutMs.Value) : Timeout.Infinite;

        // The caller's distinct strings; null entries are rejected.
        private static List<string> DistinctNames(IReadOnlyCollection<string> names, string parameterName)
        {
            // Unlike DistinctPartitions, names must be non-null here. Duplicates are found by
            // ordinal comparison, so "a" and "A" are both kept, while ["a","b","a"] becomes
            // ["a","b"].
            var distinct = new List<string>(names.Count);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var name in names)
            {
                if (name == null)
                    throw new System.ArgumentNullException(parameterName, parameterName + " must not contain null");
                NativeStrings.Validate(name,
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    parameterName);
                if (seen.Add(name)) distinct.Add(name);
            }
            return distinct;
        }

        /// <summary>
        /// A null controller is rejected with the broker-list message before any host or rack
        /// validation, and the closed check runs ahead of both.
        /// </summary>
        internal void Controller(Node controller)
        {
            ThrowIfClosed();
            if (controller == null) throw new IllegalArgumentException("The controller node must be in the list of brokers");
            ValidateNode(controller, "controller");
            CallMock((mock, arguments) =>
            {
                var error = IntPtr.Zero;
                NativeMethods.MockAdminClientSetController(mock, arguments.Node(controller), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        /// <summary>
        /// Every argument is checked and copied before CallMock, so the native call is built from a
        /// fixed snapshot and a bad entry fails before any native memory is allocated.
        /// </summary>
        internal void AddTopic(
            bool @internal, string name,
            IReadOnlyList<TopicPartitionInfo> partitions, IReadOnlyDictionary<string, string> configs)
        {
            ThrowIfClosed();
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (partitions == null) throw new ArgumentNullException(nameof(partitions));
            NativeStrings.Validate(name,
                "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                nameof(name));
            // A partition's leader may be null and its node lists may be null, but any null node
            // inside those lists is rejected.
            var partitionSnapshot = new TopicPartitionInfo[partitions.Count];
            for (var i = 0; i < partitionSnapshot.Length; i++)
            {
                var partition = partitions[i] ??
                    throw new ArgumentNullException(nameof(partitions), "partitions must not contain null");
                var leader = partition.Leader();
                if (leader != null) ValidateNode(leader, nameof(partitions));
                ValidateNodes(partition.Replicas(), nameof(partitions));
                ValidateNodes(partition.Isr(), nameof(partitions));
                ValidateNodes(partition.Elr(), nameof(partitions));
                ValidateNodes(partition.LastKnownElr(), nameof(partitions));
                partitionSnapshot[i] = partition;
            }
            // A null configs argument is passed as a zero pointer, while an empty dictionary still
            // produces an empty native map.
            List<KeyValuePair<string, string>> configSnapshot = null;
            if (configs != null)
            {
                configSnapshot = new List<KeyValuePair<string, string>>(configs.Count);
                foreach (var entry in configs)
                {
                    if (entry.Key == null || entry.Value == null)
                        throw new ArgumentNullException(nameof(configs), "configs must not contain null");
                    NativeStrings.Validate(entry.Key,
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        nameof(configs));
                    NativeStrings.Validate(entry.Value,
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        nameof(configs));
                    configSnapshot.Add(entry);
                }
            }
            CallMock((mock, arguments) =>
            {
                // The partition infos are added in their original order, and the internal flag is
                // sent as 1 or 0.
                var partitionList = arguments.List();
                foreach (var partition in partitionSnapshot)
                    arguments.Add(partitionList, arguments.TopicPartitionInfo(partition));
                var error = IntPtr.Zero;
                NativeMethods.MockAdminClientAddTopic(
                    mock, (sbyte)(@internal ? 1 : 0), arguments.Utf8(name), partitionList,
                    configSnapshot == null ? IntPtr.Zero : arguments.StringMap(configSnapshot), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        internal void MarkTopicForDeletion(string name)
        {
            ThrowIfClosed();
            if (name == null) throw new ArgumentNullException(nameof(name));
            NativeStrings.Validate(name,
                "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                nameof(name));
            CallMock((mock, arguments) =>
            {
                var error = IntPtr.Zero;
                NativeMethods.MockAdminClientMarkTopicForDeletion(mock, arguments.Utf8(name), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        /// <summary>
        /// There is no up-front closed check here; EnterUse inside CallMock throws instead when the
        /// client is closed.
        /// </summary>
        internal void TimeoutNextRequest(int numberOfRequest) => CallMock((mock, arguments) =>
        {
            var error = IntPtr.Zero;
            NativeMethods.MockAdminClientTimeoutNextRequest(mock, numberOfRequest, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
        });

        /// <summary>
        /// The three update methods differ only in the native seeding function passed to
        /// SeedOffsets.
        /// </summary>
        internal void UpdateBeginningOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets) =>
            SeedOffsets(newOffsets, s_mockAdminClientUpdateBeginningOffsets);

        internal void UpdateEndOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets) =>
            SeedOffsets(newOffsets, s_mockAdminClientUpdateEndOffsets);

        internal void UpdateConsumerGroupOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets) =>
            SeedOffsets(newOffsets, s_mockAdminClientUpdateConsumerGroupOffsets);

        internal void SetFetchesRemainingUntilVisible(string topicName, int fetchesRemainingUntilVisible)
        {
            ThrowIfClosed();
            if (topicName == null) throw new ArgumentNullException(nameof(topicName));
            NativeStrings.Validate(topicName,
                "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                nameof(topicName));
            CallMock((mock, arguments) =>
            {
                var error = IntPtr.Zero;
                NativeMethods.MockAdminClientSetFetchesRemainingUntilVisible(
                    mock, arguments.Utf8(topicName), fetchesRemainingUntilVisible, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        /// <summary>
        /// Only the host and rack strings are checked; the node itself must already be non-null.
        /// </summary>
        private static void ValidateNode(Node node, string parameterName)
        {
            NativeStrings.Validate(node.Host(),
                "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                parameterName);
            NativeStrings.Validate(node.Rack(),
                "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                parameterName);
        }

        /// <summary>
        /// A null list counts as absent and is accepted, but any null entry inside it is rejected.
        /// </summary>
        private static void ValidateNodes(IReadOnlyList<Node> nodes, string parameterName)
        {
            if (nodes == null) return;
            foreach (var node in nodes)
            {
                if (node == null)
                    throw new ArgumentNullException(parameterName, parameterName + " must not contain a TopicPartitionInfo with a null node");
                ValidateNode(node, parameterName);
            }
        }

        /// <summary>
        /// Entries are flattened into parallel arrays in enumeration order: {(t,0):5, (t,1):9}
        /// gives topics [t,t], partitions [0,1], values [5,9], with index ending at 2. That index
        /// is passed as the map's length.
        /// </summary>
        private void SeedOffsets(
            IReadOnlyDictionary<TopicPartition, long> newOffsets, SeedOffsetsFunction seed)
        {
            ThrowIfClosed();
            if (newOffsets == null) throw new ArgumentNullException(nameof(newOffsets));
            var count = newOffsets.Count;
            var topics = new string[count];
            var partitions = new int[count];
            var values = new long[count];
            var index = 0;
            foreach (var entry in newOffsets)
            {
                if (entry.Key == null)
                    throw new ArgumentNullException(nameof(newOffsets), "newOffsets must not contain null");
                if (entry.Key.Topic() == null)
                    throw new ArgumentNullException(nameof(newOffsets),
                        "newOffsets must not contain a TopicPartition with a null topic");
                NativeStrings.Validate(entry.Key.Topic(),
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    nameof(newOffsets));
                topics[index] = entry.Key.Topic();
                partitions[index] = entry.Key.Partition();
                values[index] = entry.Value;
                index += 1;
            }
            CallMock((mock, arguments) =>
            {
                var error = IntPtr.Zero;
                seed(mock, arguments.LongMap(topics, partitions, values, index), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        /// <summary>
        /// The use is entered before the handle reference is taken and exited after it is released.
        /// The native arguments are disposed before the reference is dropped, and the release
        /// happens only if DangerousAddRefClass actually added one.
        /// </summary>
        private void CallMock(Action<IntPtr, NativeCallArguments> call)
        {
            var addedReference = false;
            EnterUse();
            try
            {
                using (var arguments = new NativeCallArguments())
                {
                    call(_handle.DangerousAddRefClass(ref addedReference), arguments);
                }
            }
            finally
            {
                if (addedReference) _handle.DangerousRelease();
                ExitUse();
            }
        }

        /// <summary>
        /// True only on the completion thread, which is where native callbacks are drained.
        /// </summary>
        private bool InCallback => _completion.IsCurrentThread;

        /// <summary>
        /// Only the first caller moves _closed from 0 to 1 and gets true; every later close or
        /// dispose becomes a no-op.
        /// </summary>
        private bool TryBeginClose() => Interlocked.CompareExchange(ref _closed, 1, 0) == 0;

        /// <summary>
        /// The use is registered before _closed is read, so a close that starts after this check
        /// must wait for the use. If already closed, the use is undone and the closed exception is
        /// thrown.
        /// </summary>
        private void EnterUse()
        {
            _uses.Enter();
            if (Volatile.Read(ref _closed) != 0)
            {
                ExitUse();
                ThrowIfClosed();
            }
        }

        /// <summary>
        /// A waiter is woken only once closing has begun and Exit reports true, so ordinary calls
        /// skip the wake.
        /// </summary>
        private void ExitUse()
        {
            if (_uses.Exit() && Volatile.Read(ref _closed) != 0) _uses.Wake();
        }

        private void ThrowIfClosed()
        {
            if (Volatile.Read(ref _closed) != 0) throw new IllegalStateException(ClosedMessage);
        }

        /// <summary>
        /// Counts in-flight native calls and drains; TearDown waits on it before closing the
        /// handle.
        /// </summary>
        private readonly HandleUses _uses = new HandleUses();

        /// <summary>
        /// Pinned strings are added to the caller's pins so their pointers stay valid until the
        /// caller releases them. The config entry goes into entries before the op is created, so
        /// the caller can destroy it even if a later step throws. A null value is passed as a zero
        /// pointer, and any op type not listed falls back to SET.
        /// </summary>
        internal static IntPtr NewAlterConfigOp(AlterConfigOp op, List<Utf8Marshal.PinnedUtf8String> pins, List<nint> entries)
        {
            var nameUtf8 = Utf8Marshal.Pin(op.ConfigEntry().Name());
            pins.Add(nameUtf8);
            var valueNat = IntPtr.Zero;
            var value = op.ConfigEntry().Value();
            if (value != null)
            {
                var valueUtf8 = Utf8Marshal.Pin(value);
                pins.Add(valueUtf8);
                valueNat = valueUtf8.Pointer;
            }
            var err = IntPtr.Zero;
            var entry = NativeMethods.ConfigEntryNew(nameUtf8.Pointer, valueNat, ref err);
            Common.KafkaException.ThrowIfFfiFailed(ref err);
            entries.Add(entry);
            var opType = op.OpType() switch
            {
                OpType.DELETE => NativeMethods.AlterConfigOpTypeDelete(ref err),
                OpType.APPEND => NativeMethods.AlterConfigOpTypeAppend(ref err),
                OpType.SUBTRACT => NativeMethods.AlterConfigOpTypeSubtract(ref err),
                _ => NativeMethods.AlterConfigOpTypeSet(ref err),
            };
            Common.KafkaException.ThrowIfFfiFailed(ref err);
            var native = NativeMethods.AlterConfigOpNew(entry, opType, ref err);
            Common.KafkaException.ThrowIfFfiFailed(ref err);
            return native;
        }

        private static void ListAdd(IntPtr list, IntPtr element)
        {
            var err = IntPtr.Zero;
            NativeMethods.ListAdd(list, element, ref err);
            Common.KafkaException.ThrowIfFfiFailed(ref err);
        }

        /// <summary>
        /// A zero pointer is ignored, and a destroy error is released rather than thrown, which
        /// suits cleanup paths.
        /// </summary>
        private static void DestroyAlterConfigOp(IntPtr op)
        {
            if (op == IntPtr.Zero) return;
            var err = IntPtr.Zero;
            NativeMethods.AlterConfigOpDestroy(op, ref err);
            ReleaseError(err);
        }

        /// <summary>
        /// Behaves like DestroyAlterConfigOp: zero is ignored and the error is released rather than
        /// thrown.
        /// </summary>
        private static void DestroyConfigEntry(IntPtr entry)
        {
            if (entry == IntPtr.Zero) return;
            var err = IntPtr.Zero;
            NativeMethods.ConfigEntryDestroy(entry, ref err);
            ReleaseError(err);
        }

        /// <summary>
        /// The native request is made under a use, and the result handle is returned alongside its
        /// future so the caller holds both.
        /// </summary>
        internal (IKafkaFutureImpl<object>, SafeAdminResultHandle) UnregisterController(
            int controllerId, UnregisterControllerOptions options)
        {
            EnterUse();
            try
            {
                var result = CallWithOptions(
                    NewUnregisterControllerOptions(options), s_destroyUnregisterControllerOptions,
                    (nativeClient, nativeOptions, out outError) =>
                        NativeMethods.AdminUnregisterControllerReplicas(
                            nativeClient, controllerId, nativeOptions, out outError),
                    s_destroyUnregisterControllerResult);
                return (StartOwnedFuture(result, s_unregisterControllerAll, s_noValue), result);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// The options and their list of setters are handed to AdminOptionsMarshal with the create,
        /// set and destroy functions for this options type.
        /// </summary>
        internal static IntPtr NewUnregisterControllerOptions(UnregisterControllerOptions options) =>
            AdminOptionsMarshal.Build(
                s_newUnregisterControllerOptions, options, options?.Setters, s_setUnregisterControllerOption,
                s_destroyUnregisterControllerOptions);

        internal static void FreeUnregisterControllerOptions(IntPtr native) =>
            AdminOptionsMarshal.Free(native, s_destroyUnregisterControllerOptions);

        /// <summary>
        /// Only the TimeoutMs setter has a native counterpart, and any other setter name throws.
        /// The timeout goes through ToNativeTimeoutMs, so null means infinite.
        /// </summary>
        private static void SetUnregisterControllerOption(
            IntPtr native, UnregisterControllerOptions options, string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case nameof(UnregisterControllerOptions.TimeoutMs):
                    NativeMethods.UnregisterControllerOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                default:
                    throw new InvalidOperationException(
                        "UnregisterControllerOptions has no C setter for " + setter + ".");
            }
        }

        /// <summary>
        /// Follows the same use-bracketed pattern as UnregisterController, but its future is
        /// completed by copying out FeatureMetadata.
        /// </summary>
        internal (IKafkaFutureImpl<FeatureMetadata>, SafeAdminResultHandle) DescribeFeatures(
            DescribeFeaturesOptions options)
        {
            EnterUse();
            try
            {
                var result = CallWithOptions(
                    NewDescribeFeaturesOptions(options), s_destroyDescribeFeaturesOptions,
                    (nativeClient, nativeOptions, out outError) =>
                        NativeMethods.AdminDescribeFeatures(
                            nativeClient, nativeOptions, out outError),
                    s_destroyDescribeFeaturesResult);
                return (StartOwnedFuture(
                    result, s_describeFeaturesFeatureMetadata, s_copyOutFeatureMetadata), result);
            }
            finally
            {
                ExitUse();
            }
        }
    }
}
