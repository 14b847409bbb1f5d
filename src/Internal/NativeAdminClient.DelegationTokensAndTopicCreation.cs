/*
 * Sends admin requests to the native client: SCRAM credential alterations, the create, renew,
 * expire and describe delegation-token calls, and topic creation. Each public entry point is
 * bracketed by EnterUse and ExitUse, checks its managed input (nulls, and NUL characters in any
 * string bound for C) before any native allocation, and builds temporary native objects. It then
 * passes native options from an AdminOptionsMarshal builder to CallWithOptions and frees the
 * temporaries in a finally once that call returns or throws. The result handle is returned to the
 * caller along with futures started from it: per-key futures from a native map, or one borrowed
 * future.
 */
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal
{
    internal sealed partial class NativeAdminClient : System.IDisposable
    {
        /// <summary>Alters the user SCRAM credentials.</summary>
        /// <remarks>
        /// Unlike <see cref="CreateTopics(System.Collections.Generic.IEnumerable{Confluent.Kafka.Admin.NewTopic},Confluent.Kafka.Admin.CreateTopicsOptions)"/>,
        /// no refinement classifies the failures: a refused alteration has no
        /// recovery that differs from any other error.
        /// </remarks>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<object>> Values, SafeAdminResultHandle Result) AlterUserScramCredentials(
            System.Collections.Generic.IEnumerable<UserScramCredentialAlteration> alterations,
            AlterUserScramCredentialsOptions options)
        {
            // Paired with the ExitUse in the outer finally, so every way out of the method
            // releases it, including the argument checks that throw below.
            EnterUse();
            try
            {
                // The null check sits inside the try so that ExitUse still runs when it throws.
                if (alterations == null)
                {
                    throw new ArgumentNullException(nameof(alterations));
                }
                // Reads the enumerable once into a list, so its count is known before the handle
                // array is sized. A null entry or a NUL in a user name throws here, before
                // anything native exists.
                var requested = RequestedScramAlterations(alterations);

                // One native alteration per requested entry. If NewAlteration throws partway
                // through, the later slots are still zero when the finally walks the array.
                var native = new nint[requested.Count];
                // Assigned only once NewList returns, so the finally sees either zero or the list
                // it has to destroy.
                nint list = IntPtr.Zero;
                SafeAdminResultHandle result;
                try
                {
                    for (int i = 0; i < native.Length; i++)
                    {
                        native[i] = UserScramCredentialMarshal.NewAlteration(requested[i]);
                    }
                    list = NewList(native);
                    // The lambda closes over list. The list and the alterations in it must outlive
                    // this call, which is why they are only destroyed in the finally that follows.
                    result = CallWithOptions(
                        NewAlterUserScramCredentialsOptions(options), s_destroyAlterUserScramCredentialsOptions,
                        (admin, opts, out err) => NativeMethods.AlterUserScramCredentials(admin, list, opts, out err),
                        s_destroyAlterUserScramCredentialsResult);
                }
                finally
                {
                    // Only the objects built for the request are freed here, after CallWithOptions
                    // returns or throws. The result handle survives and feeds the futures below.
                    DestroyList(list);
                    foreach (var alteration in native)
                    {
                        UserScramCredentialMarshal.DestroyAlteration(alteration);
                    }
                }

                // the user name is the key: values are not echoed
                return (StartMapFutures(result, s_alterUserScramCredentialsValues, s_stringKey, StringComparer.Ordinal, s_noValue), result);
            }
            finally
            {
                // Runs after the futures are started, so the use covers reading the result as well
                // as sending the request.
                ExitUse();
            }
        }

        /// <summary>
        /// Builds, as well as validates, the native options:
        /// AlterUserScramCredentials options are the AdminOptions set with no
        /// setter of their own.
        /// </summary>
        internal static nint NewAlterUserScramCredentialsOptions(AlterUserScramCredentialsOptions options)
        {
            // Options may be null. Both the managed options and their setter list then reach Build
            // as null. The per-setter callback and the destroyer passed here are the same ones
            // FreeAlterUserScramCredentialsOptions uses.
            return AdminOptionsMarshal.Build(
                s_newAlterUserScramCredentialsOptions, options, options?.Setters, s_setAlterUserScramCredentialsOption,
                s_destroyAlterUserScramCredentialsOptions);
        }

        /// <summary>Frees native options built by <see cref="NewAlterUserScramCredentialsOptions(Confluent.Kafka.Admin.AlterUserScramCredentialsOptions)"/>.</summary>
        internal static void FreeAlterUserScramCredentialsOptions(nint native)
        {
            // Uses the same destroyer given to Build, so a handle from
            // NewAlterUserScramCredentialsOptions is released the way it was made.
            AdminOptionsMarshal.Free(native, s_destroyAlterUserScramCredentialsOptions);
        }

        /// <summary>
        /// Called once per setter name. TimeoutMs is the only name with a native setter. It is
        /// converted through ToNativeTimeoutMs before the call, and any other name throws
        /// InvalidOperationException naming the setter.
        /// </summary>
        private static void SetAlterUserScramCredentialsOption(nint native, AlterUserScramCredentialsOptions options, string setter, ref nint outErr)
        {
            if (setter == nameof(AlterUserScramCredentialsOptions.TimeoutMs))
            {
                NativeMethods.AlterUserScramCredentialsOptionsSetTimeoutMs(
                    native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                return;
            }
            throw new System.InvalidOperationException($"{nameof(AlterUserScramCredentialsOptions)} has no C setter for {setter}.");
        }

        /// <summary>Validates user names for native boundary</summary>
        internal static List<string> RequestedScramUsers(IReadOnlyCollection<string> users)
        {
            // A null collection gives null rather than throwing. Null entries are skipped, not
            // rejected: for example ["a", null, "b"] yields ["a", "b"].
            if (users == null)
            {
                return null;
            }
            // Capacity comes from users.Count, so the list can end up shorter than its capacity
            // when nulls are dropped.
            var requested = new List<string>(users.Count);
            foreach (var user in users)
            {
                if (user == null)
                {
                    continue;
                }
                // Only strings that pass this check are added, so the returned list contains no
                // NUL-bearing name.
                NativeStrings.Validate(user, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(users));
                requested.Add(user);
            }
            return requested;
        }

        /// <summary>
        /// Validates the alterations for the C boundary: each user name
        /// reaches the native maps as NUL-terminated text.
        /// </summary>
        private static List<UserScramCredentialAlteration> RequestedScramAlterations(System.Collections.Generic.IEnumerable<UserScramCredentialAlteration> alterations)
        {
            // No capacity is given because an IEnumerable carries no count.
            var requested = new List<UserScramCredentialAlteration>();
            foreach (var alteration in alterations)
            {
                // Unlike RequestedScramUsers, a null alteration is an error rather than something
                // to skip.
                if (alteration == null)
                {
                    throw new ArgumentNullException(nameof(alterations), $"{nameof(alterations)} must not contain null");
                }
                // The user name is the string checked here. It is what later keys the result map.
                NativeStrings.Validate(alteration.User(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(alterations));
                requested.Add(alteration);
            }
            return requested;
        }

        /// <summary>
        /// The shared tail of every single-result call: starts the one
        /// future the accessor returns from the result.
        /// </summary>
        private static IKafkaFutureImpl<T> StartResultFuture<T>(SafeAdminResultHandle result, ResultFuture accessor, Func<nint, T> convert, AdminFlavour flavour)
        {
            // The future handle from the accessor is wrapped as Owned. In StartMapFutures each
            // value handle is Borrowed against its map instead.
            return NativeFutureSource<T>.Start(
                SafeKafkaFutureHandle.Owned(CallAccessor(result, accessor)),
                convert, flavour);
        }

        /// <summary>Creates a delegation token.</summary>
        /// <remarks>
        /// The accessor returns a borrowed handle into the result: the
        /// refinement reads the token while the result handle stays live,
        /// which it holds.
        /// </remarks>
        internal (IKafkaFutureImpl<Confluent.Kafka.Common.Security.Token.Delegation.DelegationToken> Value, SafeAdminResultHandle Result) CreateDelegationToken(CreateDelegationTokenOptions options)
        {
            // Paired with the ExitUse in the finally, as in the other entry points.
            EnterUse();
            try
            {
                // Null options skip every check below. Non-null options need a non-null Renewers
                // list with no null entries, whereas Owner may be null.
                if (options != null)
                {
                    if (options.Renewers() == null)
                    {
                        throw new ArgumentNullException(nameof(options), $"{nameof(CreateDelegationTokenOptions)}.{nameof(CreateDelegationTokenOptions.Renewers)} must not be null");
                    }
                    foreach (var renewer in options.Renewers())
                    {
                        if (renewer == null)
                        {
                            throw new ArgumentNullException(nameof(options), $"{nameof(CreateDelegationTokenOptions)}.{nameof(CreateDelegationTokenOptions.Renewers)} must not contain null");
                        }
                        // Checks each renewer's principal type and name for NUL before any native
                        // principal is built.
                        ValidatePrincipal(renewer, nameof(options));
                    }
                    var owner = options.Owner();
                    if (owner != null)
                    {
                        ValidatePrincipal(owner, nameof(options));
                    }
                }
                // The native method is passed as a method group because this request carries
                // nothing beyond its options.
                var result = CallWithOptions(NewCreateDelegationTokenOptions(options), s_destroyCreateDelegationTokenOptions,
                    NativeMethods.CreateDelegationToken, s_destroyCreateDelegationTokenResult);
                // The result goes back with the future so that the caller holds the handle the
                // borrowed future reads from.
                return (StartBorrowedFuture(result, s_createDelegationTokenToken, s_copyOutDelegationToken), result);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// Renews a delegation token, and resolves to its new expiry time.
        /// </summary>
        /// <remarks>
        /// To the libraries the HMAC is a byte array: it passes the wire exactly
        /// as read.
        /// </remarks>
        internal (IKafkaFutureImpl<long> Value, SafeAdminResultHandle Result) RenewDelegationToken(byte[] hmac, RenewDelegationTokenOptions options)
        {
            EnterUse();
            try
            {
                // A null HMAC throws only when _isMock is false, so a mock client lets null
                // through to DelegationTokenMarshal.WithHmac.
                ThrowIfNullHmacOnClient(hmac);
                // CallWithOptions runs inside the callback that WithHmac invokes, and the
                // callback's return, the result handle, becomes WithHmac's return. The native call
                // only sees the bytes while that callback runs.
                var result = DelegationTokenMarshal.WithHmac(hmac, bytes => CallWithOptions(NewRenewDelegationTokenOptions(options), s_destroyRenewDelegationTokenOptions,
                    (admin, opts, out err) => NativeMethods.RenewDelegationToken(admin, bytes, opts, out err), s_destroyRenewDelegationTokenResult));
                // Resolves to a long read through the expiry-timestamp accessor of the renew
                // result.
                return (StartBorrowedFuture(result, s_renewDelegationTokenExpiryTimestamp, s_copyOutTimestamp), result);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// Expires a delegation token, and resolves to its new expiry time.
        /// </summary>
        internal (IKafkaFutureImpl<long> Value, SafeAdminResultHandle Result) ExpireDelegationToken(byte[] hmac, ExpireDelegationTokenOptions options)
        {
            EnterUse();
            try
            {
                // Same null-HMAC rule as RenewDelegationToken, mock clients excepted.
                ThrowIfNullHmacOnClient(hmac);
                // Same shape as the renew call: native options and the native call live only
                // inside the WithHmac callback.
                var result = DelegationTokenMarshal.WithHmac(hmac, bytes => CallWithOptions(NewExpireDelegationTokenOptions(options), s_destroyExpireDelegationTokenOptions,
                    (admin, opts, out err) => NativeMethods.ExpireDelegationToken(admin, bytes, opts, out err), s_destroyExpireDelegationTokenResult));
                // Uses the expire result's own accessor but the same timestamp converter as the
                // renew call.
                return (StartBorrowedFuture(result, s_expireDelegationTokenExpiryTimestamp, s_copyOutTimestamp), result);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>Describes delegation tokens.</summary>
        internal (IKafkaFutureImpl<IReadOnlyList<Confluent.Kafka.Common.Security.Token.Delegation.DelegationToken>> Value, SafeAdminResultHandle Result) DescribeDelegationToken(DescribeDelegationTokenOptions options)
        {
            EnterUse();
            try
            {
                // Null options or a null Owners list skip validation. Unlike Renewers in
                // CreateDelegationToken, a null Owners list is accepted, and
                // SetDescribeDelegationTokenOption then passes zero for it.
                var owners = options?.Owners();
                if (owners != null)
                {
                    foreach (var owner in owners)
                    {
                        if (owner == null)
                        {
                            throw new ArgumentNullException(nameof(options), $"{nameof(DescribeDelegationTokenOptions)}.{nameof(DescribeDelegationTokenOptions.Owners)} must not contain null");
                        }
                        ValidatePrincipal(owner, nameof(options));
                    }
                }
                // As with CreateDelegationToken, only the options reach the native call.
                var result = CallWithOptions(NewDescribeDelegationTokenOptions(options), s_destroyDescribeDelegationTokenOptions,
                    NativeMethods.DescribeDelegationToken, s_destroyDescribeDelegationTokenResult);
                // The list of tokens is read from the result through a borrowed future, so the
                // result handle is returned with it.
                return (StartBorrowedFuture(result, s_describeDelegationTokenTokens, s_copyOutDelegationTokens), result);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// Builds, as well as validates, the native options:
        /// CreateDelegationToken options are the AdminOptions set with
        /// specific setters of their own.
        /// </summary>
        internal static nint NewCreateDelegationTokenOptions(CreateDelegationTokenOptions options)
        {
            // The Renewers, Owner, MaxLifetimeMs and TimeoutMs setters are dispatched by
            // SetCreateDelegationTokenOption.
            return AdminOptionsMarshal.Build(
                s_newCreateDelegationTokenOptions, options, options?.Setters, s_setCreateDelegationTokenOption,
                s_destroyCreateDelegationTokenOptions);
        }

        /// <summary>Frees native options built by <see cref="NewCreateDelegationTokenOptions(Confluent.Kafka.Admin.CreateDelegationTokenOptions)"/>.</summary>
        internal static void FreeCreateDelegationTokenOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyCreateDelegationTokenOptions);
        }

        /// <summary>
        /// Builds, as well as validates, the native options:
        /// RenewDelegationToken options are the AdminOptions set with a
        /// specific setter of their own.
        /// </summary>
        internal static nint NewRenewDelegationTokenOptions(RenewDelegationTokenOptions options)
        {
            // RenewTimePeriodMs and TimeoutMs are dispatched by SetRenewDelegationTokenOption.
            return AdminOptionsMarshal.Build(
                s_newRenewDelegationTokenOptions, options, options?.Setters, s_setRenewDelegationTokenOption,
                s_destroyRenewDelegationTokenOptions);
        }

        /// <summary>Frees native options built by <see cref="NewRenewDelegationTokenOptions(Confluent.Kafka.Admin.RenewDelegationTokenOptions)"/>.</summary>
        internal static void FreeRenewDelegationTokenOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyRenewDelegationTokenOptions);
        }

        /// <summary>
        /// Builds, as well as validates, the native options:
        /// ExpireDelegationToken options are the AdminOptions set with a
        /// specific setter of their own.
        /// </summary>
        internal static nint NewExpireDelegationTokenOptions(ExpireDelegationTokenOptions options)
        {
            // ExpiryTimePeriodMs and TimeoutMs are dispatched by SetExpireDelegationTokenOption.
            return AdminOptionsMarshal.Build(
                s_newExpireDelegationTokenOptions, options, options?.Setters, s_setExpireDelegationTokenOption,
                s_destroyExpireDelegationTokenOptions);
        }

        /// <summary>Frees native options built by <see cref="NewExpireDelegationTokenOptions(Confluent.Kafka.Admin.ExpireDelegationTokenOptions)"/>.</summary>
        internal static void FreeExpireDelegationTokenOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyExpireDelegationTokenOptions);
        }

        /// <summary>
        /// Builds, as well as validates, the native options:
        /// DescribeDelegationToken options are the AdminOptions set with a
        /// specific setter of their own.
        /// </summary>
        internal static nint NewDescribeDelegationTokenOptions(DescribeDelegationTokenOptions options)
        {
            // Owners and TimeoutMs are dispatched by SetDescribeDelegationTokenOption.
            return AdminOptionsMarshal.Build(
                s_newDescribeDelegationTokenOptions, options, options?.Setters, s_setDescribeDelegationTokenOption,
                s_destroyDescribeDelegationTokenOptions);
        }

        /// <summary>Frees native options built by <see cref="NewDescribeDelegationTokenOptions(Confluent.Kafka.Admin.DescribeDelegationTokenOptions)"/>.</summary>
        internal static void FreeDescribeDelegationTokenOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyDescribeDelegationTokenOptions);
        }

        /// <summary>
        /// Both the principal type and the name cross into C, so both are checked. The caller's
        /// parameter name is passed on so that the exception points at the caller's argument.
        /// </summary>
        private static void ValidatePrincipal(Common.Security.Auth.KafkaPrincipal principal, string paramName)
        {
            NativeStrings.Validate(principal.GetPrincipalType(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", paramName);
            NativeStrings.Validate(principal.GetName(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", paramName);
        }

        private void ThrowIfNullHmacOnClient(byte[] hmac)
        {
            // The mock flag is the only thing that lets a null HMAC past this check.
            if (hmac == null && !_isMock)
            {
                throw new ArgumentNullException(nameof(hmac));
            }
        }

        /// <summary>
        /// Dispatches one setter name to its native call. An unknown name throws
        /// InvalidOperationException.
        /// </summary>
        private static void SetCreateDelegationTokenOption(nint native, CreateDelegationTokenOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case nameof(CreateDelegationTokenOptions.TimeoutMs):
                    // TimeoutMs goes through ToNativeTimeoutMs, unlike MaxLifetimeMs below, which
                    // is passed as given.
                    NativeMethods.CreateDelegationTokenOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                case nameof(CreateDelegationTokenOptions.Renewers):
                    // The native principals and their list exist only for the duration of this
                    // setter call.
                    SetPrincipals(native, options.Renewers(), s_createDelegationTokenOptionsSetRenewers, ref outErr);
                    return;
                case nameof(CreateDelegationTokenOptions.Owner):
                    // A null Owner sets nothing and returns without touching outErr.
                    var owner = options.Owner();
                    if (owner != null)
                    {
                        // The native principal is destroyed in the finally once the setter
                        // returns, whether or not it reported an error through outErr.
                        var principal = DelegationTokenMarshal.NewPrincipal(owner);
                        try
                        {
                            NativeMethods.CreateDelegationTokenOptionsSetOwner(native, principal, ref outErr);
                        }
                        finally
                        {
                            DelegationTokenMarshal.DestroyPrincipal(principal);
                        }
                    }
                    return;
                case nameof(CreateDelegationTokenOptions.MaxLifetimeMs):
                    // Passed to the native setter without conversion.
                    NativeMethods.CreateDelegationTokenOptionsSetMaxLifetimeMs(
                        native, options.MaxLifetimeMs(), ref outErr);
                    return;
                default:
                    throw new System.InvalidOperationException($"{nameof(CreateDelegationTokenOptions)} has no C setter for {setter}.");
            }
        }

        /// <summary>
        /// RenewTimePeriodMs is passed raw. Only TimeoutMs goes through ToNativeTimeoutMs.
        /// </summary>
        private static void SetRenewDelegationTokenOption(nint native, RenewDelegationTokenOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case nameof(RenewDelegationTokenOptions.TimeoutMs):
                    NativeMethods.RenewDelegationTokenOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                case nameof(RenewDelegationTokenOptions.RenewTimePeriodMs):
                    NativeMethods.RenewDelegationTokenOptionsSetRenewTimePeriodMs(
                        native, options.RenewTimePeriodMs(), ref outErr);
                    return;
                default:
                    throw new System.InvalidOperationException($"{nameof(RenewDelegationTokenOptions)} has no C setter for {setter}.");
            }
        }

        /// <summary>
        /// ExpiryTimePeriodMs is passed raw. Only TimeoutMs goes through ToNativeTimeoutMs.
        /// </summary>
        private static void SetExpireDelegationTokenOption(nint native, ExpireDelegationTokenOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case nameof(ExpireDelegationTokenOptions.TimeoutMs):
                    NativeMethods.ExpireDelegationTokenOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                case nameof(ExpireDelegationTokenOptions.ExpiryTimePeriodMs):
                    NativeMethods.ExpireDelegationTokenOptionsSetExpiryTimePeriodMs(
                        native, options.ExpiryTimePeriodMs(), ref outErr);
                    return;
                default:
                    throw new System.InvalidOperationException($"{nameof(ExpireDelegationTokenOptions)} has no C setter for {setter}.");
            }
        }

        private static void SetDescribeDelegationTokenOption(nint native, DescribeDelegationTokenOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case nameof(DescribeDelegationTokenOptions.TimeoutMs):
                    NativeMethods.DescribeDelegationTokenOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                case nameof(DescribeDelegationTokenOptions.Owners):
                    var owners = options.Owners();
                    // A null Owners list is sent as a zero pointer rather than as an empty native
                    // list.
                    if (owners == null)
                    {
                        NativeMethods.DescribeDelegationTokenOptionsSetOwners(native, IntPtr.Zero, ref outErr);
                    }
                    else
                    {
                        SetPrincipals(native, owners, s_describeDelegationTokenOptionsSetOwners, ref outErr);
                    }
                    return;
                default:
                    throw new System.InvalidOperationException($"{nameof(DescribeDelegationTokenOptions)} has no C setter for {setter}.");
            }
        }

        /// <summary>
        /// Builds native principals, wraps them in a native list, hands the list to the given
        /// setter, then frees both. If NewPrincipals itself throws there is nothing yet to free
        /// here.
        /// </summary>
        private static void SetPrincipals(nint native, IReadOnlyList<Common.Security.Auth.KafkaPrincipal> principals, PrincipalListSetter set, ref nint outErr)
        {
            var natives = DelegationTokenMarshal.NewPrincipals(principals);
            nint list = IntPtr.Zero;
            try
            {
                // If NewList throws, list stays zero and the finally still destroys the principals
                // built above.
                list = NewList(natives);
                set(native, list, ref outErr);
            }
            finally
            {
                // The list is destroyed before the principals it held.
                DestroyList(list);
                DelegationTokenMarshal.DestroyPrincipals(natives);
            }
        }

        /// <summary>Creates topics.</summary>
        internal CreateTopicsRefinements CreateTopics(System.Collections.Generic.IEnumerable<NewTopic> newTopics,
            CreateTopicsOptions options)
        {
            // Paired with the ExitUse in the finally. It also covers the CreateTopicsRefinements
            // construction.
            EnterUse();
            try
            {
                // Null newTopics, a null topic, a null config value and NUL characters all throw
                // here, before any native topic is built.
                var requested = RequestedTopics(newTopics);

                // Slots stay zero until NewNativeTopic fills them. If it throws at topic i, the
                // later slots are zero when the finally runs.
                var native = new nint[requested.Count];
                var list = IntPtr.Zero;
                SafeAdminResultHandle result;
                try
                {
                    for (int i = 0; i < native.Length; i++)
                    {
                        // NewNativeTopic destroys its own half-built topic on a config failure, so
                        // only completed topics land in this array.
                        native[i] = NewNativeTopic(requested[i]);
                    }
                    list = NewList(native);
                    // The lambda captures list, so the native topic list must stay alive until
                    // this call returns.
                    result = CallWithOptions(
                        NewCreateTopicsOptions(options), s_destroyCreateTopicsOptions,
                        (admin, opts, out err) => NativeMethods.CreateTopics(admin, list, opts, out err),
                        s_destroyCreateTopicsResult);
                }
                finally
                {
                    // Request-side objects are freed after the call whatever its outcome. The
                    // result handle is kept.
                    DestroyList(list);
                    foreach (var topic in native)
                    {
                        DestroyNewTopic(topic);
                    }
                }

                // The refinements object receives the result handle, the per-topic futures keyed
                // ordinally by name, and the client's flavour.
                return new CreateTopicsRefinements(result,
                    StartMapFutures(result, s_createTopicsValues, s_stringKey, StringComparer.Ordinal, s_noValue),
                    _flavour);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// Builds, as well as validates, the native options:
        /// CreateTopics options are the AdminOptions set with specific
        /// setters of their own.
        /// </summary>
        internal static nint NewCreateTopicsOptions(CreateTopicsOptions options)
        {
            return AdminOptionsMarshal.Build(
                s_newCreateTopicsOptions, options, options?.Setters, s_setCreateTopicsOption,
                s_destroyCreateTopicsOptions);
        }

        /// <summary>Frees native options built by <see cref="NewCreateTopicsOptions(Confluent.Kafka.Admin.CreateTopicsOptions)"/>.</summary>
        internal static void FreeCreateTopicsOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyCreateTopicsOptions);
        }

        /// <summary>
        /// A null configs dictionary is allowed, but every config key and value is checked, and a
        /// null value throws ArgumentNullException.
        /// </summary>
        private static System.Collections.Generic.List<NewTopic> RequestedTopics(System.Collections.Generic.IEnumerable<NewTopic> newTopics)
        {
            if (newTopics == null)
            {
                throw new ArgumentNullException(nameof(newTopics));
            }
            var requested = new List<NewTopic>();
            foreach (var topic in newTopics)
            {
                if (topic == null)
                {
                    throw new ArgumentNullException(nameof(newTopics), $"{nameof(newTopics)} must not contain null");
                }
                NativeStrings.Validate(topic.Name(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(newTopics));
                var configs = topic.Configs();
                if (configs != null)
                {
                    foreach (var entry in configs)
                    {
                        NativeStrings.Validate(entry.Key, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(newTopics));
                        if (entry.Value == null)
                        {
                            throw new ArgumentNullException(nameof(newTopics), $"{nameof(newTopics)} must not contain a {nameof(NewTopic)} with a null config value");
                        }
                        NativeStrings.Validate(entry.Value, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(newTopics));
                    }
                }
                requested.Add(topic);
            }
            return requested;
        }

        /// <summary>
        /// Builds a native NewTopic: the fixed-layout partitioning, or the
        /// replica assignments when the topic carries them.
        /// </summary>
        internal static nint NewNativeTopic(NewTopic topic)
        {
            // Both creation paths report through this one err, which is checked after the pinned
            // name is released.
            nint err = IntPtr.Zero;
            nint native;
            // The pinned UTF-8 name lives only for the creation call and is released when the
            // using block ends.
            using (var name = Utf8Marshal.Pin(topic.Name()))
            {
                // With no replica assignments the topic is built from NumPartitions and
                // ReplicationFactor. Otherwise the assignments alone describe it.
                var assignments = topic.ReplicasAssignments();
                native = assignments == null
                    ? NativeMethods.NewTopicWithNumPartitionsReplicationFactor(name.Pointer, topic.NumPartitions(), topic.ReplicationFactor(), ref err)
                    : NewAssignedTopic(name.Pointer, assignments, ref err);
            }
            // Throws before configs are applied, so a failed creation never reaches SetConfigs.
            KafkaException.ThrowIfFfiFailed(ref err);
            // If applying configs fails, the native topic is destroyed before rethrowing, so the
            // caller never gets a half-configured handle.
            try
            {
                var configs = topic.Configs();
                if (configs != null)
                {
                    SetConfigs(native, configs);
                }
            }
            catch
            {
                DestroyNewTopic(native);
                throw;
            }
            return native;
        }

        /// <summary>
        /// Packs every partition key and replica id into one pinned int buffer, and the native map
        /// and lists receive pointers into it. For {0:[1,2], 1:[3]}: total = 2 keys + 3 replicas =
        /// 5, layout [0,1,2,1,3], with keys at slots 0 and 3.
        /// </summary>
        private static nint NewAssignedTopic(nint name, IReadOnlyDictionary<int, IReadOnlyList<int>> assignments, ref nint outErr)
        {
            // one slot per key, plus one per replica
            int total = assignments.Count;
            foreach (var assignment in assignments)
            {
                total += assignment.Value.Count;
            }
            var buffer = new int[total];
            // Pinned so that the addresses handed to ListAdd and MapPut stay fixed until the
            // finally frees the pin.
            var pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            var lists = new List<nint>(assignments.Count);
            nint map = IntPtr.Zero;
            try
            {
                var @base = pin.AddrOfPinnedObject();
                nint err = IntPtr.Zero;
                map = NativeMethods.MapNew(ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                int offset = 0;
                foreach (var assignment in assignments)
                {
                    // The key slot is reserved before its replicas, so each key directly precedes
                    // its replica ids in the buffer.
                    int keySlot = offset++;
                    buffer[keySlot] = assignment.Key;
                    var replicas = NativeMethods.ListNew(ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                    // The list is recorded before it is filled, so the finally destroys it even if
                    // a later ListAdd or MapPut throws.
                    lists.Add(replicas);
                    foreach (var replica in assignment.Value)
                    {
                        buffer[offset] = replica;
                        // Each int takes 4 bytes, so the address of slot offset is the pinned base
                        // plus offset * 4. In the example, replica 3 sits at base + 16.
                        NativeMethods.ListAdd(replicas, @base + offset * 4, ref err);
                        KafkaException.ThrowIfFfiFailed(ref err);
                        offset++;
                    }
                    // The key's address is computed the same way. The map pairs that key pointer
                    // with its replica list.
                    NativeMethods.MapPut(map, @base + keySlot * 4, replicas, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                }
                // This call reports through outErr, which the caller checks after the finally has
                // run. The local err is only for the map and list building above.
                return NativeMethods.NewTopicWithReplicasAssignments(name, map, ref outErr);
            }
            finally
            {
                // Cleanup order: map first, then the replica lists it referenced, and the buffer
                // is unpinned last.
                DestroyMap(map);
                foreach (var list in lists)
                {
                    DestroyList(list);
                }
                pin.Free();
            }
        }

        /// <summary>
        /// Pins every key and value as UTF-8 and puts the pointer pairs in a temporary native map,
        /// which NewTopicSetConfigs then applies to the topic. Capacity is two pins per entry.
        /// </summary>
        private static void SetConfigs(nint native, System.Collections.Generic.IReadOnlyDictionary<string, string> configs)
        {
            var pins = new List<Utf8Marshal.PinnedUtf8String>(configs.Count * 2);
            nint map = IntPtr.Zero;
            try
            {
                nint err = IntPtr.Zero;
                map = NativeMethods.MapNew(ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                foreach (var entry in configs)
                {
                    // Each pin joins the list immediately, so the finally disposes it even if the
                    // next Pin or MapPut throws.
                    var key = Utf8Marshal.Pin(entry.Key);
                    pins.Add(key);
                    var value = Utf8Marshal.Pin(entry.Value);
                    pins.Add(value);
                    NativeMethods.MapPut(map, key.Pointer, value.Pointer, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                }
                // The map and all pinned strings are still live when the topic receives them. They
                // are only released in the finally below.
                NativeMethods.NewTopicSetConfigs(native, map, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
            }
            finally
            {
                // The map is destroyed before the strings whose pointers it holds are unpinned.
                DestroyMap(map);
                foreach (var pin in pins)
                {
                    pin.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps each setter name to its native call. Unknown names throw InvalidOperationException.
        /// </summary>
        private static void SetCreateTopicsOption(nint native, CreateTopicsOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case nameof(CreateTopicsOptions.TimeoutMs):
                    NativeMethods.CreateTopicsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                case nameof(CreateTopicsOptions.ValidateOnly):
                    // The managed flag becomes an sbyte, 1 or 0, for the native setter.
                    NativeMethods.CreateTopicsOptionsSetValidateOnly(native, (sbyte)(options.ShouldValidateOnly() != false ? 1 : 0), ref outErr);
                    return;
                case nameof(CreateTopicsOptions.RetryOnQuotaViolation):
                    // Converted the same way as ValidateOnly, as a 1 or 0 sbyte.
                    NativeMethods.CreateTopicsOptionsSetRetryOnQuotaViolation(native, (sbyte)(options.ShouldRetryOnQuotaViolation() != false ? 1 : 0), ref outErr);
                    return;
                default:
                    throw new System.InvalidOperationException($"{nameof(CreateTopicsOptions)} has no C setter for {setter}.");
            }
        }

        /// <summary>
        /// Reads a native map from the result and starts one future per entry, each borrowing its
        /// value handle against the map, with keys decoded by readKey and compared with the given
        /// comparer.
        /// </summary>
        private System.Collections.Generic.Dictionary<TKey, IKafkaFutureImpl<TValue>> StartMapFutures<TKey, TValue>(SafeAdminResultHandle result, ResultFuture accessor, Func<nint, TKey> readKey, IEqualityComparer<TKey> comparer, Func<nint, TValue> convert)
        {
            // the result side is the one to dispose
            try
            {
                // The map handle is disposed when the method exits. The futures take their value
                // handles as Borrowed with the map as owner.
                using var map = new SafeKafkaMapHandle(CallAccessor(result, accessor));
                nint err = IntPtr.Zero;
                // The map size sets the loop bound and the dictionary capacity. A size of zero
                // yields an empty dictionary.
                int count = NativeMethods.MapSize(map.DangerousGetHandle(), ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var futures = new Dictionary<TKey, IKafkaFutureImpl<TValue>>(count, comparer);
                for (int i = 0; i < count; i++)
                {
                    nint key = NativeMethods.MapKey(map.DangerousGetHandle(), i, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                    nint value = NativeMethods.MapValue(map.DangerousGetHandle(), i, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                    // Assigned through the indexer, so if two native keys decode to equal keys
                    // under the comparer, the later entry replaces the earlier future.
                    futures[readKey(key)] = NativeFutureSource<TValue>.Start(
                        SafeKafkaFutureHandle.Borrowed(value, map), convert, _flavour);
                }
                return futures;
            }
            catch
            {
                // On any failure the result is disposed here before rethrowing, because the caller
                // only receives the result handle when this method returns normally.
                result.Dispose();
                throw;
            }
        }
    }
}
