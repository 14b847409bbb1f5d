using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copying-out of broker nodes reported by native results, singly and as lists.
    /// </summary>
    /// <remarks>
    ///     A native node handle is owned by its result and must not be used after the result is destroyed, so a node
    ///     always carries its data out as managed values.
    /// </remarks>
    internal static class NodeMarshal
    {
        /// <summary>
        ///     Copies the data of an optional borrowed node out: a null handle is the optional's absence and is
        ///     preserved as a null node.
        /// </summary>
        internal static Node CopyOut(IntPtr node)
        {
            // A zero handle is the optional's absence, not a failure, and it maps to a null node.
            if (node == IntPtr.Zero)
            {
                return null;
            }

            // The out-handle is reused because each call is checked before the next one writes to
            // it.
            IntPtr outErr = IntPtr.Zero;
            int id = NativeMethods.NodeId(node, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr hostPtr = NativeMethods.NodeHost(node, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            int port = NativeMethods.NodePort(node, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr rackPtr = NativeMethods.NodeRack(node, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            bool isFenced = NativeMethods.NodeIsFenced(node, ref outErr) != 0;
            KafkaException.ThrowIfFfiFailed(ref outErr);

            // A missing host reads as an empty string, but a missing rack stays null because the
            // rack is optional.
            return new Node(id, Utf8Marshal.PtrToString(hostPtr) ?? string.Empty, port, Utf8Marshal.PtrToString(rackPtr), isFenced);
        }

        /// <summary>
        ///     Copies an optional borrowed node list out element by element: a null handle is the optional's absence
        ///     and reads null, anything else copies out its non-null elements.
        /// </summary>
        internal static List<Node> CopyOutList(IntPtr list)
        {
            if (list == IntPtr.Zero)
            {
                return null;
            }

            IntPtr outErr = IntPtr.Zero;
            int size = NativeMethods.ListSize(list, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            var result = new List<Node>(size);
            // Null elements are skipped, so the result can hold fewer nodes than the reported
            // size.
            for (int i = 0; i < size; i++)
            {
                IntPtr elementPtr = NativeMethods.ListGet(list, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                Node element = CopyOut(elementPtr);
                if (element != null)
                {
                    result.Add(element);
                }
            }

            return result;
        }
    }
}
