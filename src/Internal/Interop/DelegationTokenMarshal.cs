/*
 * Converts delegation-token inputs to native handles and copies native results back into managed
 * objects, calling through NativeMethods. On the input side, WithHmac exposes a byte array to
 * native code only for the length of a callback. NewPrincipal and NewPrincipals build native
 * principals that the caller must later release with DestroyPrincipal or DestroyPrincipals. On the
 * result side, CopyOutTokens walks a native list, and CopyOutToken reads each token's metadata and
 * HMAC, handing them to CopyOutTokenInformation and CopyOutPrincipal. Each native call reports
 * through an error out-pointer that is checked before the next call, and the renewers list is the
 * only native object the copy-out path destroys itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Security.Auth;
using Confluent.Kafka.Common.Security.Token.Delegation;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Marshalling of the inputs and results of the delegation-token admin
    ///     operations.
    /// </summary>
    internal static class DelegationTokenMarshal
    {
        /// <summary>
        /// Pins hmac and passes call a KafkaBytes over it, so the pointer is valid only until call
        /// returns and must not be kept by the callee. A null array gives a zero pointer with
        /// length 0. An empty array gives length 0 but points at the local sentinel.
        /// </summary>
        internal static unsafe T WithHmac<T>(byte[] hmac, Func<KafkaBytes, T> call)
        {
            // Fixing an empty array yields a null pointer in C#, so this one-byte local gives an
            // empty HMAC a non-zero address that keeps it distinct from a null HMAC.
            byte sentinel = 0;

            fixed (byte* pinned = hmac)
            {
                // Example: a 32-byte array gives the pinned address and length 32, an empty array
                // gives the sentinel's address and length 0, and null gives zero and 0.
                KafkaBytes bytes = hmac == null
                    ? new KafkaBytes(IntPtr.Zero, 0)
                    : new KafkaBytes(
                        (IntPtr)(hmac.Length == 0 ? &sentinel : pinned),
                        hmac.Length);

                // The result is returned from inside the fixed block, so the array stays pinned
                // for the whole native call made by call.
                return call(bytes);
            }
        }

        // ---- principals ------------------------------------------------------

        internal static IntPtr NewPrincipal(KafkaPrincipal principal)
        {
            using Utf8Marshal.PinnedUtf8String type = Utf8Marshal.Pin(principal.GetPrincipalType());
            using Utf8Marshal.PinnedUtf8String name = Utf8Marshal.Pin(principal.GetName());

            // The native constructor reports failure through this out-pointer rather than by
            // return value.
            IntPtr error = IntPtr.Zero;
            // created is returned only when ThrowIfFfiFailed finds no native error.
            IntPtr created = NativeMethods.KafkaPrincipalNew(type.Pointer, name.Pointer, ref error);
            // Checked before returning, so a caller never receives a handle from a failed call;
            // the pinned UTF-8 strings are released when the method exits on either path.
            KafkaException.ThrowIfFfiFailed(ref error);
            return created;
        }

        /// <summary>
        /// A zero handle is ignored, and a native error from the destroy is released rather than
        /// thrown.
        /// </summary>
        internal static void DestroyPrincipal(IntPtr principal)
        {
            Destroy(principal, NativeMethods.KafkaPrincipalDestroy);
        }

        /// <summary>Creates one native principal for each value, destroying the created ones on failure.</summary>
        internal static IntPtr[] NewPrincipals(IReadOnlyList<KafkaPrincipal> principals)
        {
            // The array starts all zero, so on failure the slots that were never filled hold zero
            // and are skipped by Destroy. Example: three principals where the second fails leaves
            // [p0, 0, 0]; only p0 is destroyed and the exception is rethrown.
            IntPtr[] created = new IntPtr[principals.Count];

            try
            {
                for (int index = 0; index < created.Length; index++)
                {
                    created[index] = NewPrincipal(principals[index]);
                }

                return created;
            }
            catch
            {
                // Releases the principals already created so a partial failure leaves no native
                // principals behind.
                DestroyPrincipals(created);
                throw;
            }
        }

        internal static void DestroyPrincipals(IntPtr[] principals)
        {
            foreach (IntPtr principal in principals)
            {
                DestroyPrincipal(principal);
            }
        }

        // ---- result conversion ----------------------------------------------

        /// <summary>
        ///     Copies out each token of a native result list.
        /// </summary>
        internal static IReadOnlyList<DelegationToken> CopyOutTokens(IntPtr tokens)
        {
            // A zero list is treated as an empty result rather than an error.
            if (tokens == IntPtr.Zero)
            {
                return Array.Empty<DelegationToken>();
            }

            IntPtr error = IntPtr.Zero;
            int count = NativeMethods.ListSize(tokens, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // Math.Max keeps the capacity non-negative if the native size is negative, and the
            // loop then adds nothing.
            var result = new List<DelegationToken>(Math.Max(count, 0));

            for (int index = 0; index < count; index++)
            {
                // Elements are fetched by index after the size is read, and each fetch is checked
                // before it is converted.
                IntPtr token = NativeMethods.ListGet(tokens, index, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                result.Add(CopyOutToken(token));
            }

            return result;
        }

        /// <summary>
        /// A zero token yields a null entry, so CopyOutTokens keeps a slot for it instead of
        /// skipping it.
        /// </summary>
        internal static DelegationToken CopyOutToken(IntPtr token)
        {
            if (token == IntPtr.Zero)
            {
                return null;
            }

            IntPtr error = IntPtr.Zero;

            IntPtr info = NativeMethods.DelegationTokenTokenInfo(token, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            KafkaBytes hmac = NativeMethods.DelegationTokenHmac(token, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // The HMAC is copied into a managed array, and the metadata is copied field by field,
            // so the result holds no native pointers.
            return new DelegationToken(CopyOutTokenInformation(info), CopyBytes(hmac));
        }

        /// <summary>
        /// Returns an empty array, never null, when the pointer is zero or the length is zero or
        /// negative. Otherwise it copies exactly Length bytes, for example 20 bytes into a new
        /// 20-element array.
        /// </summary>
        internal static byte[] CopyBytes(KafkaBytes bytes)
        {
            if (bytes.Data == IntPtr.Zero || bytes.Length <= 0)
            {
                return Array.Empty<byte>();
            }

            var copy = new byte[bytes.Length];
            Marshal.Copy(bytes.Data, copy, 0, bytes.Length);
            return copy;
        }

        internal static TokenInformation CopyOutTokenInformation(IntPtr info)
        {
            if (info == IntPtr.Zero)
            {
                // A token without metadata is rejected here instead of producing a half-filled
                // TokenInformation.
                throw new InvalidOperationException(
                    "The admin result produced a delegation token with no metadata.");
            }

            IntPtr error = IntPtr.Zero;

            IntPtr tokenIdPtr = NativeMethods.TokenInformationTokenId(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // A missing token id becomes an empty string, unlike the owner, whose absence throws
            // in CopyOutPrincipal.
            string tokenId = Utf8Marshal.PtrToString(tokenIdPtr) ?? string.Empty;

            IntPtr owner = NativeMethods.TokenInformationOwner(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            IntPtr requester = NativeMethods.TokenInformationTokenRequester(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // Renewers are copied through a native list that CopyOutRenewers destroys itself,
            // unlike the owner and requester handles.
            IReadOnlyList<KafkaPrincipal> renewers = CopyOutRenewers(info);

            long issueTimestamp = NativeMethods.TokenInformationIssueTimestamp(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            long maxTimestamp = NativeMethods.TokenInformationMaxTimestamp(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            long expiryTimestamp = NativeMethods.TokenInformationExpiryTimestamp(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // A zero requester selects the constructor without a requester; otherwise the
            // requester is copied and passed. The owner is required in both branches.
            return requester == IntPtr.Zero
                ? new TokenInformation(
                    tokenId,
                    CopyOutPrincipal(owner),
                    renewers,
                    issueTimestamp,
                    maxTimestamp,
                    expiryTimestamp)
                : new TokenInformation(
                    tokenId,
                    CopyOutPrincipal(owner),
                    CopyOutPrincipal(requester),
                    renewers,
                    issueTimestamp,
                    maxTimestamp,
                    expiryTimestamp);
        }

        /// <summary>
        /// Throws InvalidOperationException when the handle, its type or its name is missing, so
        /// the returned principal always has a type and a name.
        /// </summary>
        internal static KafkaPrincipal CopyOutPrincipal(IntPtr principal)
        {
            if (principal == IntPtr.Zero)
            {
                throw new InvalidOperationException("The admin result produced no principal.");
            }

            IntPtr error = IntPtr.Zero;

            IntPtr typePtr = NativeMethods.KafkaPrincipalPrincipalType(principal, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            string type = Utf8Marshal.PtrToString(typePtr);
            if (type == null)
            {
                throw new InvalidOperationException(
                    "The admin result produced a principal with no type.");
            }

            IntPtr namePtr = NativeMethods.KafkaPrincipalName(principal, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            string name = Utf8Marshal.PtrToString(namePtr) ??
                throw new InvalidOperationException(
                    "The admin result produced a principal with no name.");

            sbyte tokenAuthenticated = NativeMethods.KafkaPrincipalTokenAuthenticated(principal, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // Any non-zero byte counts as token-authenticated, for example both 1 and -1 give
            // true.
            return new KafkaPrincipal(type, name, tokenAuthenticated != 0);
        }

        /// <summary>
        /// Reads the renewers list from the metadata, copies each principal, and destroys the list
        /// afterwards.
        /// </summary>
        private static IReadOnlyList<KafkaPrincipal> CopyOutRenewers(IntPtr info)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr renewers = NativeMethods.TokenInformationRenewers(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            try
            {
                // A zero list returns empty, and the finally block still runs, where Destroy skips
                // the zero handle.
                if (renewers == IntPtr.Zero)
                {
                    return Array.Empty<KafkaPrincipal>();
                }

                int count = NativeMethods.ListSize(renewers, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);

                var result = new List<KafkaPrincipal>(Math.Max(count, 0));

                for (int index = 0; index < count; index++)
                {
                    IntPtr principal = NativeMethods.ListGet(renewers, index, ref error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                    result.Add(CopyOutPrincipal(principal));
                }

                return result;
            }
            finally
            {
                // Runs even when CopyOutPrincipal throws partway through, so the native list is
                // released on both success and failure.
                Destroy(renewers, NativeMethods.ListDestroy);
            }
        }

        /// <summary>
        /// Shared release path: zero handles are skipped, and a native destroy error is released
        /// with ErrorDestroy instead of being thrown.
        /// </summary>
        private static void Destroy(IntPtr native, NativeDestroy destroy)
        {
            if (native == IntPtr.Zero)
            {
                return;
            }

            IntPtr error = IntPtr.Zero;
            destroy(native, ref error);

            if (error != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(error);
            }
        }

        /// <summary>
        /// The signature shared by the native destroy functions passed to Destroy.
        /// </summary>
        private delegate void NativeDestroy(IntPtr native, ref IntPtr outErr);
    }
}
