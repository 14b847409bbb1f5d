/*
 * Wraps a native mock admin client builder handle. Each setter first validates its input and
 * copies it into arrays, then runs its native setter through Call. Call takes the instance lock
 * and gives the native call a fresh NativeCallArguments, which is disposed as soon as the call
 * returns. Build turns the current builder state into a mock cluster and returns it as a raw
 * pointer. Create, New and the static NewMock overloads call native constructors directly. Native
 * failures surface as KafkaException through ThrowIfFfiFailed, and strings containing a NUL
 * character are rejected by NativeStrings.Validate using NulMessage.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// Configures a native mock admin client builder and creates mock clusters from it.
    ///
    /// Arguments are validated and snapshotted before the native call. Setters and Build
    /// serialize on a lock, each with its own native call arguments, so the owner is
    /// thread-safe.
    /// </summary>
    internal sealed class MockAdminClientBuilderCore
    {
        /// <summary>
        /// Shared by every NUL check in this class, so all such rejections carry the same text.
        /// </summary>
        private const string NulMessage =
            "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.";

        /// <summary>
        /// The safe handle owns the native builder; _lock serializes every native call made on it.
        /// </summary>
        private readonly SafeMockAdminClientBuilderHandle _handle;
        private readonly object _lock = new();

        private MockAdminClientBuilderCore(SafeMockAdminClientBuilderHandle handle)
        {
            _handle = handle;
        }

        /// <summary>Creates the default builder.</summary>
        internal static MockAdminClientBuilderCore Create()
        {
            IntPtr error = IntPtr.Zero;
            var builder = NativeMethods.MockAdminClientCreate(ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            return new MockAdminClientBuilderCore(new SafeMockAdminClientBuilderHandle(builder));
        }

        /// <summary>
        /// Same shape as Create, but built through a different native constructor. Both wrap the
        /// resulting pointer in a safe handle.
        /// </summary>
        internal static MockAdminClientBuilderCore New()
        {
            IntPtr error = IntPtr.Zero;
            var builder = NativeMethods.MockAdminClientBuilderNew(ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            return new MockAdminClientBuilderCore(new SafeMockAdminClientBuilderHandle(builder));
        }

        /// <summary>
        /// Creates a mock cluster with default settings, without opening a builder handle.
        /// </summary>
        internal static IntPtr NewMock()
        {
            // The returned cluster pointer is not wrapped in a safe handle here. No lock is taken
            // because no instance state is touched.
            IntPtr error = IntPtr.Zero;
            var mock = NativeMethods.MockAdminClientNew(ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            return mock;
        }

        /// <summary>
        /// Creates a mock cluster with an explicit node list and controller, without opening
        /// a builder handle.
        /// </summary>
        internal static IntPtr NewMock(IReadOnlyList<Node> brokers, Node controller)
        {
            // The brokers are copied and validated before the controller is checked. A null
            // controller raises IllegalArgumentException here, so ValidateNode's own null check is
            // never reached for it.
            var nodes = SnapshotNodes(brokers, nameof(brokers));
            if (controller == null)
            {
                throw new IllegalArgumentException("The controller node must be in the list of brokers");
            }
            ValidateNode(controller, nameof(controller));

            // The using declaration disposes the marshalled arguments after the native call
            // returns, so their memory stays valid throughout the call.
            using var arguments = new NativeCallArguments();
            IntPtr error = IntPtr.Zero;
            var mock = NativeMethods.MockAdminClientWithBrokersController(
                    arguments.NodeList(nodes), arguments.Node(controller), ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            return mock;
        }

        internal void ClusterId(string clusterId)
        {
            // Both the null check and the NUL check happen before the lock is taken, so invalid
            // input never reaches the native builder.
            if (clusterId == null) throw new ArgumentNullException(nameof(clusterId));
            NativeStrings.Validate(clusterId, NulMessage, "clusterId");
            Call(arguments =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetClusterId(
                        _handle, arguments.Utf8(clusterId), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        internal void Brokers(IReadOnlyList<Node> brokers)
        {
            // The snapshot is taken outside the lock; later changes to the caller's list do not
            // affect what the native call sees.
            var nodes = SnapshotNodes(brokers, nameof(brokers));
            Call(arguments =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetBrokers(
                        _handle, arguments.NodeList(nodes), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        /// <summary>
        /// There is no managed range check; any rejection of the value comes from the native call
        /// through ThrowIfFfiFailed.
        /// </summary>
        internal void NumBrokers(int numBrokers)
            => Call(_ =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetNumBrokers(
                        _handle, numBrokers, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });

        /// <summary>
        /// The index is passed through unchanged, with no check against the broker list.
        /// </summary>
        internal void Controller(int index)
            => Call(_ =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetController(
                        _handle, index, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });

        internal void BrokerLogDirs(IReadOnlyList<IReadOnlyList<string>> brokerLogDirs)
        {
            if (brokerLogDirs == null) throw new ArgumentNullException(nameof(brokerLogDirs));
            // Both the outer list and each inner list are copied into arrays. For example,
            // [["a","b"],[]] becomes two arrays of length 2 and 0. A null inner list or a null
            // directory throws ArgumentNullException naming brokerLogDirs.
            var snapshot = new IReadOnlyList<string>[brokerLogDirs.Count];
            for (int i = 0; i < snapshot.Length; ++i)
            {
                var dirs = brokerLogDirs[i] ?? throw new ArgumentNullException(
                        nameof(brokerLogDirs), "brokerLogDirs must not contain null");
                var copy = new string[dirs.Count];
                for (int j = 0; j < copy.Length; ++j)
                {
                    copy[j] = dirs[j] ?? throw new ArgumentNullException(
                            nameof(brokerLogDirs), "brokerLogDirs must not contain null");
                    NativeStrings.Validate(copy[j], NulMessage, nameof(brokerLogDirs));
                }
                snapshot[i] = copy;
            }
            Call(arguments =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetBrokerLogDirs(
                        _handle, arguments.StringListList(snapshot), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        internal void DefaultReplicationFactor(int defaultReplicationFactor)
            => Call(_ =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetDefaultReplicationFactor(
                        _handle, defaultReplicationFactor, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });

        internal void UsingRaftController(bool usingRaftController)
            => Call(_ =>
            {
                IntPtr error = IntPtr.Zero;
                // The flag crosses the native boundary as a signed byte, 1 or 0.
                NativeMethods.MockAdminClientBuilderSetUsingRaftController(
                        _handle, usingRaftController ? (sbyte)1 : (sbyte)0, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });

        internal void DefaultPartitions(short numPartitions)
            => Call(_ =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetDefaultPartitions(
                        _handle, numPartitions, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });

        internal void FeatureLevels(IReadOnlyDictionary<string, short> featureLevels)
        {
            // Only the keys need checking, because the values are shorts and cannot be null.
            var snapshot = SnapshotLevels(featureLevels, nameof(featureLevels));
            Call(arguments =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetFeatureLevels(
                        _handle, arguments.ShortMap(snapshot), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        internal void MinSupportedFeatureLevels(IReadOnlyDictionary<string, short> minSupportedFeatureLevels)
        {
            var snapshot = SnapshotLevels(minSupportedFeatureLevels, nameof(minSupportedFeatureLevels));
            Call(arguments =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetMinSupportedFeatureLevels(
                        _handle, arguments.ShortMap(snapshot), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        internal void MaxSupportedFeatureLevels(IReadOnlyDictionary<string, short> maxSupportedFeatureLevels)
        {
            var snapshot = SnapshotLevels(maxSupportedFeatureLevels, nameof(maxSupportedFeatureLevels));
            Call(arguments =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetMaxSupportedFeatureLevels(
                        _handle, arguments.ShortMap(snapshot), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        internal void DefaultGroupConfigs(
                IReadOnlyDictionary<string, string> defaultGroupConfigs)
        {
            // Keys go through ValidateKey, and values get their own null and NUL checks. Entries
            // are copied in the dictionary's enumeration order.
            if (defaultGroupConfigs == null) throw new ArgumentNullException(nameof(defaultGroupConfigs));
            // Snapshot the validated entries so the native call sees a fixed set.
            var snapshot = new List<KeyValuePair<string, string>>(defaultGroupConfigs.Count);
            foreach (var entry in defaultGroupConfigs)
            {
                ValidateKey(entry.Key, nameof(defaultGroupConfigs));
                if (entry.Value == null) throw new ArgumentNullException(
                        nameof(defaultGroupConfigs), "defaultGroupConfigs must not contain null");
                NativeStrings.Validate(entry.Value, NulMessage, nameof(defaultGroupConfigs));
                snapshot.Add(entry);
            }
            Call(arguments =>
            {
                IntPtr error = IntPtr.Zero;
                NativeMethods.MockAdminClientBuilderSetDefaultGroupConfigs(
                        _handle, arguments.StringMap(snapshot), ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
        }

        /// <summary>Creates a mock cluster from the current builder state.</summary>
        internal IntPtr Build()
        {
            // The lambda assigns the captured local mock. When the native call fails,
            // ThrowIfFfiFailed throws, so no zero pointer is returned. Holding the lock keeps the
            // build from interleaving with a setter.
            var mock = IntPtr.Zero;
            Call(_ =>
            {
                IntPtr error = IntPtr.Zero;
                mock = NativeMethods.MockAdminClientBuilderBuild(_handle, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            });
            return mock;
        }

        /// <summary>
        /// A null list throws with the bare parameter name. A null element throws with
        /// "&lt;name&gt; must not contain null"; for example, brokers [n1, null] gives the message
        /// "brokers must not contain null".
        /// </summary>
        private static Node[] SnapshotNodes(IReadOnlyList<Node> nodes, string parameterName)
        {
            if (nodes == null) throw new ArgumentNullException(parameterName);
            var array = new Node[nodes.Count];
            for (int i = 0; i < array.Length; ++i)
            {
                array[i] = nodes[i] ?? throw new ArgumentNullException(
                        parameterName, parameterName + " must not contain null");
                ValidateNode(array[i], parameterName);
            }
            return array;
        }

        /// <summary>
        /// Host and rack are both checked for NUL characters, since each is passed to native code
        /// as a string.
        /// </summary>
        private static void ValidateNode(Node node, string parameterName)
        {
            if (node == null) throw new ArgumentNullException(parameterName);
            NativeStrings.Validate(node.Host(), NulMessage, parameterName);
            NativeStrings.Validate(node.Rack(), NulMessage, parameterName);
        }

        private static void ValidateKey(string key, string parameterName)
        {
            if (key == null) throw new ArgumentNullException(
                    parameterName, parameterName + " must not contain null");
            NativeStrings.Validate(key, NulMessage, parameterName);
        }

        /// <summary>
        /// The entries are copied into an array so that the native call sees a fixed set.
        /// </summary>
        private static KeyValuePair<string, short>[] SnapshotLevels(
                IReadOnlyDictionary<string, short> levels, string parameterName)
        {
            if (levels == null) throw new ArgumentNullException(parameterName);
            var snapshot = new List<KeyValuePair<string, short>>(levels.Count);
            foreach (var entry in levels)
            {
                ValidateKey(entry.Key, parameterName);
                snapshot.Add(entry);
            }
            return snapshot.ToArray();
        }

        /// <summary>
        /// The arguments are created inside the lock and disposed before the lock is released, even
        /// when the call throws, so no two native calls share marshalled memory.
        /// </summary>
        private void Call(Action<NativeCallArguments> call)
        {
            lock (_lock)
            {
                using var arguments = new NativeCallArguments();
                call(arguments);
            }
        }
    }
}
