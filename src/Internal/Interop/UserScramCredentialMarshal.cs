using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Builds native SCRAM credential alterations and copies SCRAM credential descriptions out as
    ///     managed values.
    /// </summary>
    internal static class UserScramCredentialMarshal
    {
        /// <summary>
        ///     The length in bytes of a generated salt.
        /// </summary>
        private const int SaltLength = 32;

        /// <summary>
        ///     A fresh random salt for an upsertion. The user, the credential info and the password
        ///     do not enter it, and none of them is read here, so the upsertion's own null checks
        ///     still report a null credential info or password.
        /// </summary>
        internal static byte[] GenerateSalt(string user, ScramCredentialInfo credentialInfo, byte[] password)
        {
            return RandomNumberGenerator.GetBytes(SaltLength);
        }

        /// <summary>
        ///     Builds the native alteration. For an upsertion the password never crosses: the salted
        ///     password, SCRAM's Hi(password, salt, iterations), is computed here with the
        ///     mechanism's hash and sent together with the salt, the mechanism code and the
        ///     iterations. When no hash applies (an unknown mechanism) or the iterations are not
        ///     positive, an empty salted password is sent and the native side judges the request.
        ///     A deletion sends the user and the mechanism code.
        ///     The caller destroys the result with <see cref="DestroyAlteration"/>.
        /// </summary>
        internal static unsafe IntPtr NewAlteration(UserScramCredentialAlteration alteration)
        {
            if (alteration is UserScramCredentialDeletion deletion)
            {
                using var deletedUser = Utf8Marshal.Pin(deletion.User());
                IntPtr deletionError = IntPtr.Zero;
                IntPtr deleted = NativeMethods.UserScramCredentialDeletionNew(deletedUser.Pointer, (sbyte)deletion.Mechanism(), ref deletionError);
                KafkaException.ThrowIfFfiFailed(ref deletionError);
                return deleted;
            }
            if (alteration is not UserScramCredentialUpsertion upsertion)
            {
                throw new ArgumentException(
                    "Unsupported user SCRAM credential alteration: " + alteration?.GetType().Name + ".", nameof(alteration));
            }

            ScramCredentialInfo info = upsertion.CredentialInfo();
            byte[] salt = upsertion.Salt();
            byte[] saltedPassword = SaltedPassword(info.Mechanism(), upsertion.Password(), salt, info.Iterations());
            IntPtr error = IntPtr.Zero;
            IntPtr native;
            using (var user = Utf8Marshal.Pin(upsertion.User()))
            fixed (byte* saltPtr = salt)
            fixed (byte* saltedPasswordPtr = saltedPassword)
            {
                native = NativeMethods.UserScramCredentialUpsertionNew(
                    user.Pointer, (sbyte)info.Mechanism(), info.Iterations(),
                    (IntPtr)saltPtr, salt.Length, (IntPtr)saltedPasswordPtr, saltedPassword.Length, ref error);
            }
            KafkaException.ThrowIfFfiFailed(ref error);
            return native;
        }

        /// <summary>
        ///     Hi() of SCRAM: PBKDF2 with HMAC over the mechanism's hash, one hash length of output.
        /// </summary>
        private static byte[] SaltedPassword(ScramMechanism mechanism, byte[] password, byte[] salt, int iterations)
        {
            if (iterations <= 0)
            {
                return Array.Empty<byte>();
            }
            switch (mechanism)
            {
                case ScramMechanism.SCRAM_SHA_256:
                    return Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, 32);
                case ScramMechanism.SCRAM_SHA_512:
                    return Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA512, 64);
                default:
                    return Array.Empty<byte>();
            }
        }

        /// <summary>
        ///     A zero handle is ignored. A destroy error is freed rather than thrown, because this runs
        ///     in cleanup loops.
        /// </summary>
        internal static void DestroyAlteration(IntPtr alteration)
        {
            if (alteration == IntPtr.Zero)
            {
                return;
            }
            IntPtr error = IntPtr.Zero;
            NativeMethods.UserScramCredentialAlterationDestroy(alteration, ref error);
            if (error != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(error);
            }
        }

        /// <summary>
        ///     Copies a borrowed map of user name to description out in map order; keys compare
        ///     ordinally and a repeated user keeps the later description.
        /// </summary>
        internal static IReadOnlyDictionary<string, UserScramCredentialsDescription> CopyOutDescriptions(IntPtr map) =>
            StringMapMarshal.CopyOutStringKeyed(map, CopyOutDescription);

        /// <summary>
        ///     Copies a borrowed list of user names out in order; a null entry becomes empty.
        /// </summary>
        internal static IReadOnlyList<string> CopyOutUsers(IntPtr list) =>
            (IReadOnlyList<string>)StringListMarshal.CopyOut(list);

        /// <summary>
        ///     Copies one borrowed description out. Its credential-info list is owned by the caller
        ///     and destroyed once copied, even if the copy throws.
        /// </summary>
        internal static UserScramCredentialsDescription CopyOutDescription(IntPtr description)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr namePtr = NativeMethods.UserScramCredentialsDescriptionName(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr infosHandle = NativeMethods.UserScramCredentialsDescriptionCredentialInfos(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            var infos = new List<ScramCredentialInfo>();
            if (infosHandle != IntPtr.Zero)
            {
                try
                {
                    int size = NativeMethods.ListSize(infosHandle, ref error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                    for (int i = 0; i < size; i++)
                    {
                        IntPtr info = NativeMethods.ListGet(infosHandle, i, ref error);
                        KafkaException.ThrowIfFfiFailed(ref error);
                        infos.Add(CopyOutCredentialInfo(info));
                    }
                }
                finally
                {
                    TopicDescriptionMarshal.DestroyList(infosHandle);
                }
            }
            return new UserScramCredentialsDescription(Utf8Marshal.PtrToString(namePtr) ?? string.Empty, infos);
        }

        /// <summary>
        ///     The mechanism crosses as its enum code; an unlisted code gives UNKNOWN.
        /// </summary>
        private static ScramCredentialInfo CopyOutCredentialInfo(IntPtr info)
        {
            IntPtr error = IntPtr.Zero;
            sbyte mechanismCode = NativeMethods.ScramCredentialInfoMechanism(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            int iterations = NativeMethods.ScramCredentialInfoIterations(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            ScramMechanism mechanism = mechanismCode switch
            {
                1 => ScramMechanism.SCRAM_SHA_256,
                2 => ScramMechanism.SCRAM_SHA_512,
                _ => ScramMechanism.UNKNOWN
            };
            return new ScramCredentialInfo(mechanism, iterations);
        }
    }
}
