using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Converts between the native transaction-state handles and the public
    ///     <see cref="TransactionState"/> enum, and copies transaction listings out.
    /// </summary>
    internal static class TransactionMarshal
    {
        /// <summary>
        ///     The native singleton for a state, for the list-transactions state filter. An undefined
        ///     member fails before any native call is made.
        /// </summary>
        internal static IntPtr Singleton(TransactionState state)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr result;
            switch (state)
            {
                case TransactionState.ONGOING: result = NativeMethods.TransactionStateOngoing(ref error); break;
                case TransactionState.PREPARE_ABORT: result = NativeMethods.TransactionStatePrepareAbort(ref error); break;
                case TransactionState.PREPARE_COMMIT: result = NativeMethods.TransactionStatePrepareCommit(ref error); break;
                case TransactionState.COMPLETE_ABORT: result = NativeMethods.TransactionStateCompleteAbort(ref error); break;
                case TransactionState.COMPLETE_COMMIT: result = NativeMethods.TransactionStateCompleteCommit(ref error); break;
                case TransactionState.EMPTY: result = NativeMethods.TransactionStateEmpty(ref error); break;
                case TransactionState.PREPARE_EPOCH_FENCE: result = NativeMethods.TransactionStatePrepareEpochFence(ref error); break;
                case TransactionState.UNKNOWN: result = NativeMethods.TransactionStateUnknown(ref error); break;
                default: throw new ArgumentOutOfRangeException(nameof(state), state, "Not a defined TransactionState member.");
            }
            KafkaException.ThrowIfFfiFailed(ref error);
            return result;
        }

        /// <summary>
        ///     The name of a defined state, or null for a value outside the named members.
        /// </summary>
        internal static string NameFromState(TransactionState state)
        {
            return state switch
            {
                TransactionState.ONGOING => "Ongoing",
                TransactionState.PREPARE_ABORT => "PrepareAbort",
                TransactionState.PREPARE_COMMIT => "PrepareCommit",
                TransactionState.COMPLETE_ABORT => "CompleteAbort",
                TransactionState.COMPLETE_COMMIT => "CompleteCommit",
                TransactionState.EMPTY => "Empty",
                TransactionState.PREPARE_EPOCH_FENCE => "PrepareEpochFence",
                TransactionState.UNKNOWN => "Unknown",
                _ => null
            };
        }

        /// <summary>
        ///     The state of a native singleton. The native codes are the managed enum values; a null
        ///     handle and any unlisted code give UNKNOWN.
        /// </summary>
        internal static TransactionState StateFrom(IntPtr state)
        {
            if (state == IntPtr.Zero)
            {
                return TransactionState.UNKNOWN;
            }
            IntPtr error = IntPtr.Zero;
            int code = NativeMethods.TransactionStateEnum(state, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            switch (code)
            {
                case 0: return TransactionState.ONGOING;
                case 1: return TransactionState.PREPARE_ABORT;
                case 2: return TransactionState.PREPARE_COMMIT;
                case 3: return TransactionState.COMPLETE_ABORT;
                case 4: return TransactionState.COMPLETE_COMMIT;
                case 5: return TransactionState.EMPTY;
                case 6: return TransactionState.PREPARE_EPOCH_FENCE;
                default: return TransactionState.UNKNOWN;
            }
        }

        /// <summary>
        ///     Copies a borrowed list of listings out in order. The list and its elements stay with
        ///     their owner.
        /// </summary>
        internal static IReadOnlyCollection<TransactionListing> CopyOutListings(IntPtr list)
        {
            IntPtr error = IntPtr.Zero;
            int size = NativeMethods.ListSize(list, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            var listings = new List<TransactionListing>(Math.Max(size, 0));
            for (int i = 0; i < size; i++)
            {
                IntPtr listing = NativeMethods.ListGet(list, i, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                listings.Add(CopyOutListing(listing));
            }
            return listings;
        }

        private static TransactionListing CopyOutListing(IntPtr listing)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr transactionalIdPtr = NativeMethods.TransactionListingTransactionalId(listing, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            long producerId = NativeMethods.TransactionListingProducerId(listing, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr statePtr = NativeMethods.TransactionListingState(listing, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            return new TransactionListing(
                Utf8Marshal.PtrToString(transactionalIdPtr) ?? string.Empty,
                producerId,
                StateFrom(statePtr));
        }
    }
}
