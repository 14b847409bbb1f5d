/*
 * Exercises the security and cluster-management admin calls against a dedicated three-broker
 * cluster: ACLs, client quotas, SCRAM credentials, delegation tokens, feature versions and
 * controller unregistration. Each test does its first steps with a blocking KafkaAdminClient and
 * the rest with an AsyncKafkaAdminClient on the same servers, so each client is checked against
 * the state the other left. Steps within a test build on each other: later assertions read back
 * what earlier calls wrote. Resource names carry per-test prefixes (acl-, quota-, scram-, token-),
 * which keeps the broad filters in one test from matching another test's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Common.Resource;
using Confluent.Kafka.Common.Security.Auth;
using Xunit;
using static Confluent.Kafka.Tests.FutureAssert;

namespace Confluent.Kafka.Tests
{
    /// <summary>
    /// The tests share one cluster and nothing resets it between them;
    /// FeaturesAreDescribedAndUpdated ends by restoring metadata.version to 25, while
    /// ControllersAreUnregisteredOnce leaves controller 2 unregistered.
    /// </summary>
    public class AdminSecurityTests
    {
        // Three brokers (ids 0, 1, 2; every one a controller) in a cluster of this class's own.
        private const string Servers = "admin-security-tests-0:9092,admin-security-tests-1:9092,admin-security-tests-2:9092";

        /// <summary>
        /// Returns a new dictionary on every call, so a client that changes its config map leaves
        /// the maps of other clients untouched.
        /// </summary>
        private static Dictionary<string, object> Configs() => new() { ["bootstrap.servers"] = Servers };

        /// <summary>
        /// Every entry built here allows any host ("*"), so bindings differ only in resource
        /// pattern, principal, operation and permission, which is what the equality checks below
        /// compare.
        /// </summary>
        private static AclBinding Acl(ResourceType type, string name, PatternType pattern, string principal,
            AclOperation operation, AclPermissionType permission)
            => new AclBinding(new ResourcePattern(type, name, pattern),
                new AccessControlEntry(principal, "*", operation, permission));

        [Fact]
        public async Task AclsAreCreatedDescribedWithAFilterAndDeleted()
        {
            // Three valid bindings plus one using PatternType.MATCH, a pattern meant for filters;
            // the test expects that one to be refused at creation.
            var literal = Acl(ResourceType.TOPIC, "acl-orders", PatternType.LITERAL, "User:acl-alice", AclOperation.READ, AclPermissionType.ALLOW);
            var prefixed = Acl(ResourceType.TOPIC, "acl-ord", PatternType.PREFIXED, "User:acl-bob", AclOperation.WRITE, AclPermissionType.ALLOW);
            var group = Acl(ResourceType.GROUP, "acl-group", PatternType.LITERAL, "User:acl-alice", AclOperation.READ, AclPermissionType.DENY);
            var invalid = Acl(ResourceType.TOPIC, "acl-orders", PatternType.MATCH, "User:acl-alice", AclOperation.READ, AclPermissionType.ALLOW);

            using var admin = KafkaAdminClient.Create(Configs());
            // All four bindings go in one request and each gets its own future keyed by the
            // binding, so the invalid one fails alone while the other three succeed.
            var created = admin.CreateAcls(new[] { literal, prefixed, group, invalid });
            created.Values()[literal].Get();
            created.Values()[prefixed].Get();
            created.Values()[group].Get();
            FailsWith<InvalidRequestException>(created.Values()[invalid]);

            // MATCH on a topic name: the literal binding of that name and the prefixed one that covers it.
            var matching = admin.DescribeAcls(new AclBindingFilter(
                new ResourcePatternFilter(ResourceType.TOPIC, "acl-orders", PatternType.MATCH),
                new AccessControlEntryFilter(null, null, AclOperation.ANY, AclPermissionType.ANY))).Values().Get();
            // Compared as sets because result order is not asserted; the DENY group binding is
            // left out by the TOPIC type, and the prefixed binding matches because "acl-orders"
            // starts with "acl-ord".
            Assert.Equal(new[] { literal, prefixed }.ToHashSet(), matching.ToHashSet());

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // ANY type, a null name and ANY pattern match every resource, so this filter selects
            // by principal alone and catches the literal topic binding and the group binding
            // across resource types.
            var alicesFilter = new AclBindingFilter(
                new ResourcePatternFilter(ResourceType.ANY, null, PatternType.ANY),
                new AccessControlEntryFilter("User:acl-alice", null, AclOperation.ANY, AclPermissionType.ANY));
            // Results are keyed by the filter instance that was passed in, so the same object is
            // used to look up its outcome.
            var deleted = await asyncAdmin.DeleteAcls(new[] { alicesFilter }).Values()[alicesFilter].Get();
            Assert.Equal(new[] { literal, group }.ToHashSet(), deleted.Values().Select(r => r.Binding()).ToHashSet());
            // Each deleted binding carries its own exception slot; null everywhere means every
            // match was removed.
            Assert.All(deleted.Values(), r => Assert.Null(r.Exception()));

            // PatternType.ANY compares the name exactly, unlike MATCH, so only bindings named
            // "acl-ord" qualify and the prefixed WRITE binding is the one expected.
            var left = await asyncAdmin.DescribeAcls(new AclBindingFilter(
                new ResourcePatternFilter(ResourceType.ANY, "acl-ord", PatternType.ANY),
                new AccessControlEntryFilter(null, null, AclOperation.ANY, AclPermissionType.ANY))).Values().Get();
            Assert.Equal(new[] { prefixed }, left);
        }

        [Fact]
        public async Task QuotasAreSetDescribedAndRemoved()
        {
            // An entity is a map from entity type to name; the user entity and the
            // user-plus-client-id entity are distinct even though they share the user, and the
            // "bogus" type is expected to fail.
            var user = new ClientQuotaEntity(new Dictionary<string, string?> { ["user"] = "quota-alice" });
            var userAndClient = new ClientQuotaEntity(new Dictionary<string, string?> { ["user"] = "quota-alice", ["client-id"] = "quota-app" });
            var bogus = new ClientQuotaEntity(new Dictionary<string, string?> { ["bogus"] = "x" });
            // One component on user: Contains matches any entity that includes it (both entities),
            // ContainsOnly only an entity made of that component alone.
            var ofAlice = new[] { ClientQuotaFilterComponent.OfEntity("user", "quota-alice") };

            using var admin = KafkaAdminClient.Create(Configs());
            // Three alterations in one call with per-entity futures, so the bogus one can fail
            // while the other two apply.
            var altered = admin.AlterClientQuotas(new[]
            {
                new ClientQuotaAlteration(user, new[]
                {
                    new ClientQuotaAlteration.Op("producer_byte_rate", 1024), new ClientQuotaAlteration.Op("consumer_byte_rate", 2048),
                }),
                new ClientQuotaAlteration(userAndClient, new[] { new ClientQuotaAlteration.Op("request_percentage", 50) }),
                new ClientQuotaAlteration(bogus, new[] { new ClientQuotaAlteration.Op("producer_byte_rate", 1) }),
            });
            altered.Values()[user].Get();
            altered.Values()[userAndClient].Get();
            FailsWith<InvalidRequestException>(altered.Values()[bogus]);

            // Results are keyed by entity and then by quota name: the user has 1024 producer and
            // 2048 consumer byte rate, the user-plus-client entity has request_percentage 50.
            var contains = admin.DescribeClientQuotas(ClientQuotaFilter.Contains(ofAlice)).Entities().Get();
            Assert.Equal(2, contains.Count);
            Assert.Equal(1024, contains[user]["producer_byte_rate"]);
            Assert.Equal(50, contains[userAndClient]["request_percentage"]);
            var only = admin.DescribeClientQuotas(ClientQuotaFilter.ContainsOnly(ofAlice)).Entities().Get();
            // ContainsOnly drops the entity that also names client-id, leaving just the bare user.
            Assert.Equal(new[] { user }, only.Keys);

            // validateOnly changes nothing.
            admin.AlterClientQuotas(new[] { new ClientQuotaAlteration(user, new[] { new ClientQuotaAlteration.Op("producer_byte_rate", 1) }) },
                new AlterClientQuotasOptions().ValidateOnly(true)).All().Get();
            Assert.Equal(1024, admin.DescribeClientQuotas(ClientQuotaFilter.ContainsOnly(ofAlice)).Entities().Get()[user]["producer_byte_rate"]);

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // An Op with a null value removes that quota; removing the only quota of the
            // user-plus-client entity leaves it with none, and the describe below shows it gone
            // from the results.
            await asyncAdmin.AlterClientQuotas(new[]
            {
                new ClientQuotaAlteration(user, new[] { new ClientQuotaAlteration.Op("producer_byte_rate", null) }),
                new ClientQuotaAlteration(userAndClient, new[] { new ClientQuotaAlteration.Op("request_percentage", null) }),
            }).All().Get();
            var after = await asyncAdmin.DescribeClientQuotas(ClientQuotaFilter.Contains(ofAlice)).Entities().Get();
            Assert.Equal(new[] { user }, after.Keys);
            // consumer_byte_rate survives because only producer_byte_rate was removed from the
            // user entity; quota values come back as doubles.
            Assert.Equal(new Dictionary<string, double> { ["consumer_byte_rate"] = 2048 }, after[user]);
        }

        [Fact]
        public async Task ScramCredentialsAreUpsertedDescribedAndDeleted()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // The upsertion names the mechanism and iteration count; 8192 is read back unchanged
            // by the describe call below.
            var upserted = admin.AlterUserScramCredentials(new UserScramCredentialAlteration[]
            {
                new UserScramCredentialUpsertion("scram-alice", new ScramCredentialInfo(ScramMechanism.SCRAM_SHA_256, 8192), "secret"),
            });
            upserted.All().Get();

            var alice = admin.DescribeUserScramCredentials(new[] { "scram-alice" }).Description("scram-alice").Get();
            Assert.Equal(ScramMechanism.SCRAM_SHA_256, Assert.Single(alice.CredentialInfos()).Mechanism());
            Assert.Equal(8192, alice.CredentialInfos()[0].Iterations());

            // Asks for a known and an unknown user in one call: the unknown user's future fails
            // with ResourceNotFoundException, while Users() lists only the user that was found.
            var missing = admin.DescribeUserScramCredentials(new[] { "scram-alice", "scram-nobody" });
            FailsWith<ResourceNotFoundException>(missing.Description("scram-nobody"));
            Assert.Equal(new[] { "scram-alice" }, missing.Users().Get());

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // Upserting the same user with another mechanism adds a second credential next to the
            // first instead of replacing it, as the describe below shows both SHA-256 and SHA-512.
            await asyncAdmin.AlterUserScramCredentials(new UserScramCredentialAlteration[]
            {
                new UserScramCredentialUpsertion("scram-alice", new ScramCredentialInfo(ScramMechanism.SCRAM_SHA_512, 4096), "secret"),
            }).Values()["scram-alice"].Get();
            // With no user list every user is described, returned as a map from user name to
            // description.
            var all = await asyncAdmin.DescribeUserScramCredentials().All().Get();
            // Sorted before comparing so the check does not depend on the order the server returns
            // credentials in.
            Assert.Equal(new[] { ScramMechanism.SCRAM_SHA_256, ScramMechanism.SCRAM_SHA_512 },
                all["scram-alice"].CredentialInfos().Select(i => i.Mechanism()).OrderBy(m => m));

            // A deletion removes one mechanism only; the user keeps the SHA-512 credential.
            await asyncAdmin.AlterUserScramCredentials(new UserScramCredentialAlteration[]
            {
                new UserScramCredentialDeletion("scram-alice", ScramMechanism.SCRAM_SHA_256),
            }).All().Get();
            var left = await asyncAdmin.DescribeUserScramCredentials(new[] { "scram-alice" }).Description("scram-alice").Get();
            Assert.Equal(ScramMechanism.SCRAM_SHA_512, Assert.Single(left.CredentialInfos()).Mechanism());
        }

        [Fact]
        public async Task DelegationTokensAreCreatedRenewedDescribedAndExpired()
        {
            // Owner and renewer are principals of type User; the token info hands them back and
            // GetName yields the bare name.
            var owner = new KafkaPrincipal("User", "token-alice");
            var renewer = new KafkaPrincipal("User", "token-bob");

            using var admin = KafkaAdminClient.Create(Configs());
            // MaxLifetimeMs caps the token at one hour; the check below expects max timestamp
            // minus issue timestamp to be exactly 3,600,000 ms.
            var token = admin.CreateDelegationToken(new CreateDelegationTokenOptions()
                .Owner(owner).Renewers(new[] { renewer }).MaxLifetimeMs(3_600_000)).DelegationToken().Get();
            var info = token.TokenInfo();
            Assert.NotEmpty(token.Hmac());
            Assert.Equal("token-alice", info.Owner().GetName());
            Assert.Equal("token-bob", Assert.Single(info.Renewers()).GetName());
            Assert.Equal(3_600_000, info.MaxTimestamp() - info.IssueTimestamp());

            // The HMAC identifies the token for renewal; a 60,000 ms period must give an expiry
            // between issue + 60,000 and the max timestamp, e.g. issued at T means an expiry in [T
            // + 60,000, T + 3,600,000].
            long renewed = admin.RenewDelegationToken(token.Hmac(), new RenewDelegationTokenOptions().RenewTimePeriodMs(60_000))
                .ExpiryTimestamp().Get();
            Assert.InRange(renewed, info.IssueTimestamp() + 60_000, info.MaxTimestamp());

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // Filtering by owner finds exactly this token, and its stored expiry now equals the
            // renewed value.
            var described = await asyncAdmin.DescribeDelegationToken(new DescribeDelegationTokenOptions().Owners(new[] { owner }))
                .DelegationTokens().Get();
            var same = Assert.Single(described);
            Assert.Equal(info.TokenId(), same.TokenInfo().TokenId());
            Assert.Equal(renewed, same.TokenInfo().ExpiryTimestamp());

            // Expiring returns an expiry no later than the current time, after which the token no
            // longer appears even in an unfiltered describe.
            long expired = await asyncAdmin.ExpireDelegationToken(token.Hmac()).ExpiryTimestamp().Get();
            Assert.True(expired <= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            Assert.DoesNotContain(await asyncAdmin.DescribeDelegationToken().DelegationTokens().Get(),
                t => t.TokenInfo().TokenId() == info.TokenId());
            // Renewing with the same HMAC after expiry fails with
            // DelegationTokenNotFoundException.
            await FailsWithAsync<DelegationTokenNotFoundException>(asyncAdmin.RenewDelegationToken(token.Hmac()).ExpiryTimestamp());
        }

        [Fact]
        public async Task FeaturesAreDescribedAndUpdated()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // The supported range of metadata.version is asserted as 1 to 25, with the finalized
            // level at 25 before any update.
            var before = admin.DescribeFeatures().FeatureMetadata().Get();
            Assert.Equal(1, before.SupportedFeatures()["metadata.version"].MinVersion());
            Assert.Equal(25, before.SupportedFeatures()["metadata.version"].MaxVersion());
            Assert.Equal(25, before.FinalizedFeatures()["metadata.version"].MaxVersionLevel());

            // Two updates in one call with per-feature futures: the SAFE_DOWNGRADE of
            // metadata.version from 25 to 20 is refused, while kraft.version down to 0 goes
            // through.
            var refused = admin.UpdateFeatures(new Dictionary<string, FeatureUpdate>
            {
                ["metadata.version"] = new FeatureUpdate(20, UpgradeType.SAFE_DOWNGRADE),
                ["kraft.version"] = new FeatureUpdate(0, UpgradeType.SAFE_DOWNGRADE),
            });
            FailsWith<InvalidUpdateVersionException>(refused.Values()["metadata.version"]);
            refused.Values()["kraft.version"].Get();
            // The same downgrade to 20 is accepted once it is marked UNSAFE_DOWNGRADE.
            admin.UpdateFeatures(new Dictionary<string, FeatureUpdate>
            {
                ["metadata.version"] = new FeatureUpdate(20, UpgradeType.UNSAFE_DOWNGRADE),
            }).All().Get();
            // A validate-only upgrade back to 25 succeeds but leaves the level at 20, as the async
            // describe confirms.
            admin.UpdateFeatures(new Dictionary<string, FeatureUpdate> { ["metadata.version"] = new FeatureUpdate(25, UpgradeType.UPGRADE) },
                new UpdateFeaturesOptions().ValidateOnly(true)).All().Get();

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            var after = await asyncAdmin.DescribeFeatures().FeatureMetadata().Get();
            Assert.Equal(20, after.FinalizedFeatures()["metadata.version"].MaxVersionLevel());
            // Updating kraft.version to level 0 removes it from the finalized features rather than
            // storing a zero.
            Assert.False(after.FinalizedFeatures().ContainsKey("kraft.version"));
            // The applied changes raised the finalized epoch, so it is strictly greater than
            // before.
            Assert.True(after.FinalizedFeaturesEpoch() > before.FinalizedFeaturesEpoch());
            // Restores metadata.version to 25 and kraft.version to 1, the levels this test's first
            // assertions expect.
            await asyncAdmin.UpdateFeatures(new Dictionary<string, FeatureUpdate>
            {
                ["metadata.version"] = new FeatureUpdate(25, UpgradeType.UPGRADE),
                ["kraft.version"] = new FeatureUpdate(1, UpgradeType.UPGRADE),
            }).All().Get();
        }

        [Fact]
        public async Task ControllersAreUnregisteredOnce()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // Controller 2 is unregistered once; repeating the call for the same id fails with
            // UnknownControllerIdException.
            admin.UnregisterController(2).All().Get();
            FailsWith<UnknownControllerIdException>(admin.UnregisterController(2).All());

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // Id 7 is outside the brokers 0, 1 and 2, so it was never a controller and fails the
            // same way on the async client.
            await FailsWithAsync<UnknownControllerIdException>(asyncAdmin.UnregisterController(7).All());
        }
    }
}
