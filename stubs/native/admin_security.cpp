// Stand-in for the native client core `confluent_kafka`, written for this project: the security and cluster
// control admin operations (CreateAcls, DescribeAcls, DeleteAcls, DescribeClientQuotas, AlterClientQuotas,
// DescribeUserScramCredentials, AlterUserScramCredentials, Create/Renew/Expire/DescribeDelegationToken,
// DescribeFeatures, UpdateFeatures, UnregisterController) over the in-memory cluster, and their model objects.
// All of its state is in the process.
#include "admin.h"

#include <algorithm>
#include <cmath>

namespace kc {
namespace {

// ---------------------------------------------------------------------------------------------- codes

constexpr int32_t UNSUPPORTED_SASL_MECHANISM = 33;
constexpr int32_t DELEGATION_TOKEN_NOT_FOUND = 62;
constexpr int32_t RESOURCE_NOT_FOUND = 91;
constexpr int32_t UNACCEPTABLE_CREDENTIAL = 93;
constexpr int32_t INVALID_UPDATE_VERSION = 95;
constexpr int32_t UNKNOWN_CONTROLLER_ID = 116;

// The enum codes (see cluster.h): 0 is UNKNOWN and 1 ANY in all four enums.
constexpr int8_t UNKNOWN = 0, ANY = 1;
constexpr int8_t PATTERN_MATCH = 2, PATTERN_LITERAL = 3, PATTERN_PREFIXED = 4;

// ---------------------------------------------------------------------------------------------- enum singletons

/// The handle of a ResourceType, PatternType or AclPermissionType: one per code (AclOperation has its own,
/// acl_operation()).
struct EnumCode {
    int8_t code;
};

template <size_t N> EnumCode* singleton_of(EnumCode (&all)[N], int8_t code)
{
    return &all[code >= 0 && static_cast<size_t>(code) < N ? code : 0];
}

EnumCode* resource_type(int8_t code)
{
    static EnumCode all[] = {{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}};
    return singleton_of(all, code);
}

EnumCode* pattern_type(int8_t code)
{
    static EnumCode all[] = {{0}, {1}, {2}, {3}, {4}};
    return singleton_of(all, code);
}

EnumCode* permission_type(int8_t code)
{
    static EnumCode all[] = {{0}, {1}, {2}, {3}};
    return singleton_of(all, code);
}

/// UpgradeType singletons: 0 UNKNOWN, 1 UPGRADE, 2 SAFE_DOWNGRADE, 3 UNSAFE_DOWNGRADE.
struct UpgradeType {
    uint8_t code;
};

UpgradeType* upgrade_type(uint8_t code)
{
    static UpgradeType all[] = {{0}, {1}, {2}, {3}};
    return &all[code <= 3 ? code : 0];
}

// ---------------------------------------------------------------------------------------------- model objects

/// The handles of a ResourcePatternFilter / AccessControlEntryFilter / AclBindingFilter (a null string matches any).
struct ResourcePatternFilter {
    int8_t resource_type = 0;
    std::optional<std::string> name;
    int8_t pattern_type = 0;
};

struct AccessControlEntryFilter {
    std::optional<std::string> principal, host;
    int8_t operation = 0, permission = 0;
};

struct AclBindingFilter {
    ResourcePatternFilter pattern;
    AccessControlEntryFilter entry;
};

/// One binding a DeleteAcls filter removed.
struct DeleteAclsFilterResult {
    AclBinding binding;
};

/// The value of a DeleteAcls future.
struct DeleteAclsFilterResults {
    std::vector<DeleteAclsFilterResult> values;
};

/// ClientQuotaFilterComponent kinds, as ClientQuotaMatchType numbers them.
enum class QuotaMatch { Exact = 0, Default = 1, Specified = 2 };

struct ClientQuotaFilterComponent {
    std::string entity_type;
    std::optional<std::string> match;
    QuotaMatch kind = QuotaMatch::Exact;
};

struct ClientQuotaFilter {
    std::vector<ClientQuotaFilterComponent> components;
    bool strict = false;   // ContainsOnly
};

/// The handle of a ClientQuotaEntity: entity type -> name (NULL for the default entity), in type order.
struct ClientQuotaEntity {
    std::vector<std::pair<std::string, std::optional<std::string>>> entries;
};

struct ClientQuotaAlterationOp {
    std::string key;
    double value;   // NaN = remove the quota
};

struct ClientQuotaAlteration {
    QuotaEntity entity;
    std::vector<ClientQuotaAlterationOp> ops;
};

/// The handle a UserScramCredentialUpsertionNew or UserScramCredentialDeletionNew makes
/// (UserScramCredentialAlterationDestroy frees it). A deletion carries only the user and the mechanism.
struct ScramAlteration {
    std::string user;
    int8_t mechanism = 0;
    ScramCredential credential;
    bool deletion = false;
};

struct ScramCredentialInfo {
    int8_t mechanism = 0;
    int32_t iterations = 0;
};

struct UserScramCredentialsDescription {
    std::string name;
    std::vector<ScramCredentialInfo> infos;
};

struct FeatureUpdate {
    int16_t max_level = 0;
    uint8_t upgrade_type = 0;
};

struct VersionRange {
    int16_t min = 0, max = 0;
};

/// The value of a DescribeFeatures future.
struct FeatureMetadata {
    std::vector<std::pair<std::string, VersionRange>> finalized, supported;
    int64_t epoch = -1;
};

// ---------------------------------------------------------------------------------------------- ACL helpers

/// A key text part for an optional string (NULL apart from every string).
std::string opt_text(const std::optional<std::string>& s) { return s ? "=" + *s : std::string("\x1e"); }

std::string binding_text(const AclBinding& b)
{
    return std::to_string(b.pattern.resource_type) + '\x1f' + b.pattern.name + '\x1f' +
           std::to_string(b.pattern.pattern_type) + '\x1f' + b.entry.principal + '\x1f' + b.entry.host + '\x1f' +
           std::to_string(b.entry.operation) + '\x1f' + std::to_string(b.entry.permission);
}

ResultKey binding_key(const AclBinding& b)
{
    return ResultKey{binding_text(b), [b] { return static_cast<void*>(new AclBinding(b)); }, delete_as<AclBinding>};
}

ResultKey filter_key(const AclBindingFilter& f)
{
    std::string text = std::to_string(f.pattern.resource_type) + '\x1f' + opt_text(f.pattern.name) + '\x1f' +
                       std::to_string(f.pattern.pattern_type) + '\x1f' + opt_text(f.entry.principal) + '\x1f' +
                       opt_text(f.entry.host) + '\x1f' + std::to_string(f.entry.operation) + '\x1f' +
                       std::to_string(f.entry.permission);
    return ResultKey{text, [f] { return static_cast<void*>(new AclBindingFilter(f)); }, delete_as<AclBindingFilter>};
}

bool same_binding(const AclBinding& a, const AclBinding& b) { return binding_text(a) == binding_text(b); }

/// True when any enum of the filter is UNKNOWN.
bool is_unknown(const AclBindingFilter& f)
{
    return f.pattern.resource_type == UNKNOWN || f.pattern.pattern_type == UNKNOWN || f.entry.operation == UNKNOWN ||
           f.entry.permission == UNKNOWN;
}

/// The name and pattern type part of a filter. ANY: any pattern type, the exact name if one is given. MATCH: the
/// bindings that apply to a resource of the given name: LITERAL ones of that name or "*", PREFIXED ones whose name
/// is a prefix of it (any binding when no name is given). LITERAL / PREFIXED: that pattern type, the exact name if
/// one is given.
bool pattern_matches(const ResourcePatternFilter& f, const ResourcePattern& p)
{
    if (f.resource_type != ANY && f.resource_type != p.resource_type) return false;
    if (f.pattern_type == PATTERN_MATCH)
    {
        if (!f.name) return true;
        if (p.pattern_type == PATTERN_LITERAL) return p.name == *f.name || p.name == "*";
        if (p.pattern_type == PATTERN_PREFIXED) return f.name->compare(0, p.name.size(), p.name) == 0;
        return false;
    }
    if (f.pattern_type != ANY && f.pattern_type != p.pattern_type) return false;
    return !f.name || *f.name == p.name;
}

bool entry_matches(const AccessControlEntryFilter& f, const AccessControlEntry& e)
{
    return (!f.principal || *f.principal == e.principal) && (!f.host || *f.host == e.host) &&
           (f.operation == ANY || f.operation == e.operation) && (f.permission == ANY || f.permission == e.permission);
}

bool matches(const AclBindingFilter& f, const AclBinding& b)
{
    return !is_unknown(f) && pattern_matches(f.pattern, b.pattern) && entry_matches(f.entry, b.entry);
}

/// Why a binding cannot be created (empty when it can): it must name a concrete resource type, a LITERAL or
/// PREFIXED pattern, a concrete operation and DENY or ALLOW.
std::string binding_problem(const AclBinding& b)
{
    if (b.pattern.resource_type == UNKNOWN || b.pattern.resource_type == ANY)
        return "Invalid resource type: a binding needs a concrete resource type.";
    if (b.pattern.pattern_type != PATTERN_LITERAL && b.pattern.pattern_type != PATTERN_PREFIXED)
        return "Invalid pattern type: a binding's pattern type must be LITERAL or PREFIXED.";
    if (b.entry.operation == UNKNOWN || b.entry.operation == ANY)
        return "Invalid operation: a binding needs a concrete operation.";
    if (b.entry.permission != 2 && b.entry.permission != 3)
        return "Invalid permission type: a binding's permission type must be DENY or ALLOW.";
    return "";
}

const char* const UNKNOWN_FILTER_MESSAGE = "The filter contains UNKNOWN elements.";

// ---------------------------------------------------------------------------------------------- quota helpers

bool known_entity_type(const std::string& type) { return type == "user" || type == "client-id" || type == "ip"; }

bool known_quota_key(const std::string& key)
{
    return key == "producer_byte_rate" || key == "consumer_byte_rate" || key == "request_percentage" ||
           key == "controller_mutation_rate" || key == "connection_creation_rate";
}

ClientQuotaEntity entity_handle(const QuotaEntity& e)
{
    ClientQuotaEntity h;
    for (const auto& entry : e) h.entries.push_back(entry);
    return h;
}

ResultKey entity_key(const QuotaEntity& e)
{
    std::string text;
    for (const auto& entry : e) text += entry.first + '\x1f' + opt_text(entry.second) + '\x1d';
    return ResultKey{text, [e] { return static_cast<void*>(new ClientQuotaEntity(entity_handle(e))); },
                     delete_as<ClientQuotaEntity>};
}

bool component_matches(const ClientQuotaFilterComponent& c, const QuotaEntity& e)
{
    auto it = e.find(c.entity_type);
    if (it == e.end()) return false;
    switch (c.kind)
    {
    case QuotaMatch::Exact: return it->second && c.match && *it->second == *c.match;
    case QuotaMatch::Default: return !it->second;
    case QuotaMatch::Specified: return it->second.has_value();
    }
    return false;
}

/// Contains: every component matches (other entity types allowed). ContainsOnly: also no other entity types.
bool filter_matches(const ClientQuotaFilter& f, const QuotaEntity& e)
{
    for (const auto& c : f.components)
        if (!component_matches(c, e)) return false;
    if (!f.strict) return true;
    for (const auto& entry : e)
    {
        bool named = false;
        for (const auto& c : f.components) named = named || c.entity_type == entry.first;
        if (!named) return false;
    }
    return true;
}

// ---------------------------------------------------------------------------------------------- SCRAM helpers

constexpr int32_t MIN_ITERATIONS = 4096, MAX_ITERATIONS = 16384;

/// The salted password length of a mechanism (its hash length); 0 for an unknown mechanism.
size_t salted_length(int8_t mechanism) { return mechanism == 1 ? 32 : mechanism == 2 ? 64 : 0; }

UserScramCredentialsDescription scram_description(const std::string& user,
                                                  const std::map<int8_t, ScramCredential>& credentials)
{
    UserScramCredentialsDescription d;
    d.name = user;
    for (const auto& c : credentials) d.infos.push_back(ScramCredentialInfo{c.first, c.second.iterations});
    return d;
}

/// ResourceNotFound for a user without credentials; action is "describe" or "delete".
Error* no_such_user(const std::string& user, const char* action = "describe")
{
    auto view = std::make_shared<ErrorView>(ViewKind::ResourceNotFound);
    view->name = user;
    return make_view_error(RESOURCE_NOT_FOUND,
                           std::string("Attempt to ") + action + " a user credential that does not exist: " + user, view);
}

// ---------------------------------------------------------------------------------------------- token helpers

constexpr int64_t MAX_TOKEN_LIFETIME_MS = 7LL * 24 * 60 * 60 * 1000;   // the cluster's maximum lifetime
constexpr int64_t TOKEN_RENEW_PERIOD_MS = 24LL * 60 * 60 * 1000;       // the cluster's renewal period

/// The principal requests come from (the stand-in does not authenticate).
KafkaPrincipal requesting_principal() { return KafkaPrincipal{"User", "ANONYMOUS", false}; }

/// Drops the tokens whose expiry has passed.
void purge_expired_tokens(Cluster& c, int64_t now)
{
    auto& tokens = c.delegation_tokens;
    tokens.erase(std::remove_if(tokens.begin(), tokens.end(),
                                [now](const DelegationTokenState& t) { return t.expiry_ms < now; }),
                 tokens.end());
}

DelegationTokenState* find_token(Cluster& c, const std::vector<uint8_t>& hmac)
{
    for (auto& t : c.delegation_tokens)
        if (t.hmac == hmac) return &t;
    return nullptr;
}

/// 32 random bytes: the HMAC that identifies a token.
std::vector<uint8_t> random_hmac(Cluster& c)
{
    std::vector<uint8_t> bytes;
    for (int i = 0; i < 2; ++i)
    {
        Uuid u = c.new_uuid();
        for (int b = 0; b < 8; ++b) bytes.push_back(static_cast<uint8_t>(u.msb >> (8 * b)));
        for (int b = 0; b < 8; ++b) bytes.push_back(static_cast<uint8_t>(u.lsb >> (8 * b)));
    }
    return bytes;
}

bool same_principal(const KafkaPrincipal& a, const KafkaPrincipal& b) { return a.type == b.type && a.name == b.name; }

// ---------------------------------------------------------------------------------------------- feature helpers

constexpr uint8_t UPGRADE = 1, SAFE_DOWNGRADE = 2, UNSAFE_DOWNGRADE = 3;

/// Why an update cannot be applied (empty when it can). The level must be 0 (not finalized) or inside the supported
/// range; UPGRADE may not lower the level, a downgrade may not raise it; metadata.version cannot be downgraded safely
/// (lower levels lose metadata), only with UNSAFE_DOWNGRADE.
std::string feature_problem(const Cluster& c, const std::string& name, const FeatureUpdate& u)
{
    auto it = c.features.find(name);
    if (it == c.features.end())
        return "Could not apply finalized feature update because the provided feature is not supported.";
    const FeatureLevel& f = it->second;
    std::string level = std::to_string(u.max_level);
    if (u.max_level != 0 && (u.max_level < f.min_supported || u.max_level > f.max_supported))
        return "Could not apply finalized feature update because the provided level " + level +
               " is outside the supported range [" + std::to_string(f.min_supported) + ", " +
               std::to_string(f.max_supported) + "] of " + name + ".";
    if (u.upgrade_type == UPGRADE)
    {
        if (u.max_level < f.level)
            return "Can not downgrade " + name + " from " + std::to_string(f.level) + " to " + level +
                   " without setting the upgrade type to SAFE_DOWNGRADE or UNSAFE_DOWNGRADE.";
        return "";
    }
    if (u.upgrade_type == SAFE_DOWNGRADE || u.upgrade_type == UNSAFE_DOWNGRADE)
    {
        if (u.max_level > f.level)
            return "Can not upgrade " + name + " from " + std::to_string(f.level) + " to " + level +
                   " with a downgrade upgrade type.";
        if (u.upgrade_type == SAFE_DOWNGRADE && name == "metadata.version" && u.max_level < f.level)
            return "Refusing to perform the requested downgrade of metadata.version because it might delete "
                   "metadata information. Retry using UNSAFE_DOWNGRADE if you want to force the downgrade to "
                   "proceed.";
        return "";
    }
    return "Invalid upgrade type for " + name + ".";
}

std::vector<int32_t>& controllers_of(Cluster& c)
{
    if (!c.controllers)
    {
        c.controllers.emplace();
        for (const auto& b : c.brokers) c.controllers->push_back(b.id);
    }
    return *c.controllers;
}

}  // namespace
}  // namespace kc

using namespace kc;

// ================================================================================================ exports

// ---------------------------------------------------------------------------------------------- enum singletons

KAFKA_EXPORT void* kafka_admin_ResourceType_fromCode_err(int8_t code, void**) { return resource_type(code); }

KAFKA_EXPORT int8_t kafka_admin_ResourceType_code_err(void* type, void** err)
{
    EnumCode* t = need<EnumCode>(type, err, "resource type");
    return t ? t->code : 0;
}

KAFKA_EXPORT void* kafka_admin_PatternType_fromCode_err(int8_t code, void**) { return pattern_type(code); }

KAFKA_EXPORT int8_t kafka_admin_PatternType_code_err(void* type, void** err)
{
    EnumCode* t = need<EnumCode>(type, err, "pattern type");
    return t ? t->code : 0;
}

KAFKA_EXPORT void* kafka_admin_AclPermissionType_fromCode_err(int8_t code, void**) { return permission_type(code); }

KAFKA_EXPORT int8_t kafka_admin_AclPermissionType_code_err(void* type, void** err)
{
    EnumCode* t = need<EnumCode>(type, err, "acl permission type");
    return t ? t->code : 0;
}

KAFKA_EXPORT void* kafka_admin_UpgradeType_fromCode_err(uint8_t code, void**) { return upgrade_type(code); }

// ---------------------------------------------------------------------------------------------- ACL objects

static int8_t code_of(void* singleton) { return singleton ? static_cast<EnumCode*>(singleton)->code : 0; }
static int8_t operation_code_of(void* singleton) { return singleton ? static_cast<AclOperation*>(singleton)->code : 0; }

KAFKA_EXPORT void* kafka_admin_ResourcePattern_new_err(void* resourceType, const char* name, void* patternType, void**)
{
    return new ResourcePattern{code_of(resourceType), to_string(name), code_of(patternType)};
}

KAFKA_EXPORT void* kafka_admin_ResourcePattern_resourceType_err(void* pattern, void** err)
{
    ResourcePattern* p = need<ResourcePattern>(pattern, err, "resource pattern");
    return p ? resource_type(p->resource_type) : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_ResourcePattern_name_err(void* pattern, void** err)
{
    ResourcePattern* p = need<ResourcePattern>(pattern, err, "resource pattern");
    return p ? p->name.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ResourcePattern_patternType_err(void* pattern, void** err)
{
    ResourcePattern* p = need<ResourcePattern>(pattern, err, "resource pattern");
    return p ? pattern_type(p->pattern_type) : nullptr;
}

KAFKA_EXPORT void kafka_admin_ResourcePattern_destroy_err(void* pattern, void**)
{
    delete static_cast<ResourcePattern*>(pattern);
}

KAFKA_EXPORT void* kafka_admin_ResourcePatternFilter_new_err(void* resourceType, const char* name, void* patternType,
                                                             void**)
{
    return new ResourcePatternFilter{code_of(resourceType), to_optional(name), code_of(patternType)};
}

KAFKA_EXPORT void* kafka_admin_ResourcePatternFilter_resourceType_err(void* filter, void** err)
{
    ResourcePatternFilter* f = need<ResourcePatternFilter>(filter, err, "resource pattern filter");
    return f ? resource_type(f->resource_type) : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_ResourcePatternFilter_name_err(void* filter, void** err)
{
    ResourcePatternFilter* f = need<ResourcePatternFilter>(filter, err, "resource pattern filter");
    return f ? c_str_or_null(f->name) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ResourcePatternFilter_patternType_err(void* filter, void** err)
{
    ResourcePatternFilter* f = need<ResourcePatternFilter>(filter, err, "resource pattern filter");
    return f ? pattern_type(f->pattern_type) : nullptr;
}

KAFKA_EXPORT void kafka_admin_ResourcePatternFilter_destroy_err(void* filter, void**)
{
    delete static_cast<ResourcePatternFilter*>(filter);
}

KAFKA_EXPORT void* kafka_admin_AccessControlEntry_new_err(const char* principal, const char* host, void* operation,
                                                          void* permissionType, void**)
{
    return new AccessControlEntry{to_string(principal), to_string(host), operation_code_of(operation),
                                  code_of(permissionType)};
}

KAFKA_EXPORT const char* kafka_admin_AccessControlEntry_principal_err(void* entry, void** err)
{
    AccessControlEntry* e = need<AccessControlEntry>(entry, err, "access control entry");
    return e ? e->principal.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_AccessControlEntry_host_err(void* entry, void** err)
{
    AccessControlEntry* e = need<AccessControlEntry>(entry, err, "access control entry");
    return e ? e->host.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_admin_AccessControlEntry_operation_err(void* entry, void** err)
{
    AccessControlEntry* e = need<AccessControlEntry>(entry, err, "access control entry");
    return e ? const_cast<AclOperation*>(acl_operation(e->operation)) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_AccessControlEntry_permissionType_err(void* entry, void** err)
{
    AccessControlEntry* e = need<AccessControlEntry>(entry, err, "access control entry");
    return e ? permission_type(e->permission) : nullptr;
}

KAFKA_EXPORT void kafka_admin_AccessControlEntry_destroy_err(void* entry, void**)
{
    delete static_cast<AccessControlEntry*>(entry);
}

KAFKA_EXPORT void* kafka_admin_AccessControlEntryFilter_new_err(const char* principal, const char* host,
                                                                void* operation, void* permissionType, void**)
{
    return new AccessControlEntryFilter{to_optional(principal), to_optional(host), operation_code_of(operation),
                                        code_of(permissionType)};
}

KAFKA_EXPORT const char* kafka_admin_AccessControlEntryFilter_principal_err(void* filter, void** err)
{
    AccessControlEntryFilter* f = need<AccessControlEntryFilter>(filter, err, "access control entry filter");
    return f ? c_str_or_null(f->principal) : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_AccessControlEntryFilter_host_err(void* filter, void** err)
{
    AccessControlEntryFilter* f = need<AccessControlEntryFilter>(filter, err, "access control entry filter");
    return f ? c_str_or_null(f->host) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_AccessControlEntryFilter_operation_err(void* filter, void** err)
{
    AccessControlEntryFilter* f = need<AccessControlEntryFilter>(filter, err, "access control entry filter");
    return f ? const_cast<AclOperation*>(acl_operation(f->operation)) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_AccessControlEntryFilter_permissionType_err(void* filter, void** err)
{
    AccessControlEntryFilter* f = need<AccessControlEntryFilter>(filter, err, "access control entry filter");
    return f ? permission_type(f->permission) : nullptr;
}

KAFKA_EXPORT void kafka_admin_AccessControlEntryFilter_destroy_err(void* filter, void**)
{
    delete static_cast<AccessControlEntryFilter*>(filter);
}

KAFKA_EXPORT void* kafka_admin_AclBinding_new_err(void* pattern, void* entry, void** err)
{
    ResourcePattern* p = need<ResourcePattern>(pattern, err, "resource pattern");
    if (!p) return nullptr;
    AccessControlEntry* e = need<AccessControlEntry>(entry, err, "access control entry");
    return e ? new AclBinding{*p, *e} : nullptr;
}

KAFKA_EXPORT void* kafka_admin_AclBinding_pattern_err(void* binding, void** err)
{
    AclBinding* b = need<AclBinding>(binding, err, "acl binding");
    return b ? &b->pattern : nullptr;
}

KAFKA_EXPORT void* kafka_admin_AclBinding_entry_err(void* binding, void** err)
{
    AclBinding* b = need<AclBinding>(binding, err, "acl binding");
    return b ? &b->entry : nullptr;
}

KAFKA_EXPORT void kafka_admin_AclBinding_destroy_err(void* binding, void**) { delete static_cast<AclBinding*>(binding); }

KAFKA_EXPORT void* kafka_admin_AclBindingFilter_new_err(void* patternFilter, void* entryFilter, void** err)
{
    ResourcePatternFilter* p = need<ResourcePatternFilter>(patternFilter, err, "resource pattern filter");
    if (!p) return nullptr;
    AccessControlEntryFilter* e = need<AccessControlEntryFilter>(entryFilter, err, "access control entry filter");
    return e ? new AclBindingFilter{*p, *e} : nullptr;
}

KAFKA_EXPORT void* kafka_admin_AclBindingFilter_patternFilter_err(void* filter, void** err)
{
    AclBindingFilter* f = need<AclBindingFilter>(filter, err, "acl binding filter");
    return f ? &f->pattern : nullptr;
}

KAFKA_EXPORT void* kafka_admin_AclBindingFilter_entryFilter_err(void* filter, void** err)
{
    AclBindingFilter* f = need<AclBindingFilter>(filter, err, "acl binding filter");
    return f ? &f->entry : nullptr;
}

KAFKA_EXPORT void kafka_admin_AclBindingFilter_destroy_err(void* filter, void**)
{
    delete static_cast<AclBindingFilter*>(filter);
}

/// An owned list of the results (the results stay with `results`).
KAFKA_EXPORT void* kafka_admin_DeleteAclsFilterResults_values_err(void* results, void** err)
{
    DeleteAclsFilterResults* r = need<DeleteAclsFilterResults>(results, err, "delete acls filter results");
    if (!r) return nullptr;
    return borrowed_list(r->values);
}

KAFKA_EXPORT void* kafka_admin_DeleteAclsFilterResult_binding_err(void* result, void** err)
{
    DeleteAclsFilterResult* r = need<DeleteAclsFilterResult>(result, err, "delete acls filter result");
    return r ? &r->binding : nullptr;
}

/// Every result carries a deleted binding, never an error.
KAFKA_EXPORT void* kafka_admin_DeleteAclsFilterResult_error_err(void* result, void** err)
{
    need<DeleteAclsFilterResult>(result, err, "delete acls filter result");
    return nullptr;
}

// ---------------------------------------------------------------------------------------------- CreateAcls

KC_ADMIN_OPTIONS(CreateAcls)
KC_ADMIN_RESULT_DESTROY(CreateAcls)
KC_ADMIN_MAP_ACCESSOR(CreateAcls, values, "values")

/// acls: a list of AclBinding*. Void futures under "values" by binding; a binding already there stays one.
KAFKA_EXPORT void* kafka_admin_Admin_createAcls_err(void* admin, void* acls, void* options, void** err)
{
    auto bindings = copy_items<AclBinding>(acls);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        for (const auto& b : bindings)
        {
            ResultKey key = binding_key(b);
            std::string problem = binding_problem(b);
            if (!problem.empty())
            {
                op.fail("values", key, code::INVALID_REQUEST, problem);
                continue;
            }
            auto& acls = op.cluster.acls;
            if (std::none_of(acls.begin(), acls.end(), [&](const AclBinding& a) { return same_binding(a, b); }))
                acls.push_back(b);
            op.ok("values", key);
        }
    });
}

// ---------------------------------------------------------------------------------------------- DescribeAcls

KC_ADMIN_OPTIONS(DescribeAcls)
KC_ADMIN_RESULT_DESTROY(DescribeAcls)
KC_ADMIN_BORROWED_ACCESSOR(DescribeAcls, values, "values")

/// One future: an owning List of AclBinding* copies of the bindings the filter matches.
KAFKA_EXPORT void* kafka_admin_Admin_describeAcls_err(void* admin, void* filter, void* options, void** err)
{
    AclBindingFilter* given = need<AclBindingFilter>(filter, err, "acl binding filter");
    if (!given) return nullptr;
    AclBindingFilter f = *given;
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        if (is_unknown(f))
        {
            op.fail("values", ResultKey::none(), code::INVALID_REQUEST, UNKNOWN_FILTER_MESSAGE);
            return;
        }
        List* list = new List(delete_as<AclBinding>);
        for (const auto& b : op.cluster.acls)
            if (matches(f, b)) list->items.push_back(new AclBinding(b));
        op.ok("values", ResultKey::none(), list, delete_as<List>);
    });
}

// ---------------------------------------------------------------------------------------------- DeleteAcls

KC_ADMIN_OPTIONS(DeleteAcls)
KC_ADMIN_RESULT_DESTROY(DeleteAcls)
KC_ADMIN_MAP_ACCESSOR(DeleteAcls, values, "values")

/// filters: a list of AclBindingFilter*, applied in order. Futures of DeleteAclsFilterResults* (the bindings each
/// filter deleted) under "values" by filter.
KAFKA_EXPORT void* kafka_admin_Admin_deleteAcls_err(void* admin, void* filters, void* options, void** err)
{
    auto given = copy_items<AclBindingFilter>(filters);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        for (const auto& f : given)
        {
            ResultKey key = filter_key(f);
            if (is_unknown(f))
            {
                op.fail("values", key, code::INVALID_REQUEST, UNKNOWN_FILTER_MESSAGE);
                continue;
            }
            auto* deleted = new DeleteAclsFilterResults();
            auto& acls = op.cluster.acls;
            for (auto it = acls.begin(); it != acls.end();)
            {
                if (!matches(f, *it))
                {
                    ++it;
                    continue;
                }
                deleted->values.push_back(DeleteAclsFilterResult{*it});
                it = acls.erase(it);
            }
            op.ok("values", key, deleted, delete_as<DeleteAclsFilterResults>);
        }
    });
}

// ---------------------------------------------------------------------------------------------- quota objects

KAFKA_EXPORT void* kafka_admin_ClientQuotaFilterComponent_ofEntity_err(const char* entityType, const char* match,
                                                                       void**)
{
    return new ClientQuotaFilterComponent{to_string(entityType), to_optional(match), QuotaMatch::Exact};
}

KAFKA_EXPORT void* kafka_admin_ClientQuotaFilterComponent_ofDefaultEntity_err(const char* entityType, void**)
{
    return new ClientQuotaFilterComponent{to_string(entityType), std::nullopt, QuotaMatch::Default};
}

KAFKA_EXPORT void* kafka_admin_ClientQuotaFilterComponent_ofEntityType_err(const char* entityType, void**)
{
    return new ClientQuotaFilterComponent{to_string(entityType), std::nullopt, QuotaMatch::Specified};
}

KAFKA_EXPORT void kafka_admin_ClientQuotaFilterComponent_destroy_err(void* component, void**)
{
    delete static_cast<ClientQuotaFilterComponent*>(component);
}

static void* new_quota_filter(void* components, bool strict)
{
    auto* f = new ClientQuotaFilter();
    f->strict = strict;
    f->components = copy_items<ClientQuotaFilterComponent>(components);
    return f;
}

KAFKA_EXPORT void* kafka_admin_ClientQuotaFilter_contains_err(void* components, void**)
{
    return new_quota_filter(components, false);
}

KAFKA_EXPORT void* kafka_admin_ClientQuotaFilter_containsOnly_err(void* components, void**)
{
    return new_quota_filter(components, true);
}

KAFKA_EXPORT void kafka_admin_ClientQuotaFilter_destroy_err(void* filter, void**)
{
    delete static_cast<ClientQuotaFilter*>(filter);
}

/// entries: a map char* type -> char* name (NULL = the default entity).
KAFKA_EXPORT void* kafka_admin_ClientQuotaEntity_new_err(void* entries, void**)
{
    QuotaEntity e;
    for (const auto& entry : entries_of(entries))
        if (entry.first) e[static_cast<const char*>(entry.first)] = to_optional(static_cast<const char*>(entry.second));
    return new ClientQuotaEntity(entity_handle(e));
}

/// An owned map char* -> char* (NULL for a default entity); the strings stay with the entity.
KAFKA_EXPORT void* kafka_admin_ClientQuotaEntity_entries_err(void* entity, void** err)
{
    ClientQuotaEntity* e = need<ClientQuotaEntity>(entity, err, "client quota entity");
    if (!e) return nullptr;
    Map* map = new Map();
    for (auto& entry : e->entries)
        map->entries.emplace_back(const_cast<char*>(entry.first.c_str()),
                                  entry.second ? const_cast<char*>(entry.second->c_str()) : nullptr);
    return map;
}

KAFKA_EXPORT void kafka_admin_ClientQuotaEntity_destroy_err(void* entity, void**)
{
    delete static_cast<ClientQuotaEntity*>(entity);
}

KAFKA_EXPORT void* kafka_admin_ClientQuotaAlterationOp_new_err(const char* key, double value, void**)
{
    return new ClientQuotaAlterationOp{to_string(key), value};
}

KAFKA_EXPORT void kafka_admin_ClientQuotaAlterationOp_destroy_err(void* op, void**)
{
    delete static_cast<ClientQuotaAlterationOp*>(op);
}

KAFKA_EXPORT void* kafka_admin_ClientQuotaAlteration_new_err(void* entity, void* ops, void** err)
{
    ClientQuotaEntity* e = need<ClientQuotaEntity>(entity, err, "client quota entity");
    if (!e) return nullptr;
    auto* a = new ClientQuotaAlteration();
    for (const auto& entry : e->entries) a->entity[entry.first] = entry.second;
    a->ops = copy_items<ClientQuotaAlterationOp>(ops);
    return a;
}

KAFKA_EXPORT void kafka_admin_ClientQuotaAlteration_destroy_err(void* alteration, void**)
{
    delete static_cast<ClientQuotaAlteration*>(alteration);
}

// ---------------------------------------------------------------------------------------------- DescribeClientQuotas

KC_ADMIN_OPTIONS(DescribeClientQuotas)
KC_ADMIN_RESULT_DESTROY(DescribeClientQuotas)
KC_ADMIN_BORROWED_ACCESSOR(DescribeClientQuotas, entities, "entities")

/// One future: a Map ClientQuotaEntity* -> Map char* quota key -> double*, of the entities the filter matches. A
/// component of an entity type other than user, client-id and ip fails the request.
KAFKA_EXPORT void* kafka_admin_Admin_describeClientQuotas_err(void* admin, void* filter, void* options, void** err)
{
    ClientQuotaFilter* given = need<ClientQuotaFilter>(filter, err, "client quota filter");
    if (!given) return nullptr;
    ClientQuotaFilter f = *given;
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        for (const auto& c : f.components)
        {
            if (!known_entity_type(c.entity_type))
            {
                op.fail("entities", ResultKey::none(), code::INVALID_REQUEST,
                        "Custom entity type '" + c.entity_type + "' not supported.");
                return;
            }
        }
        Map* entities = new Map(delete_as<ClientQuotaEntity>, delete_as<Map>);
        for (const auto& entry : op.cluster.quotas)
        {
            if (!filter_matches(f, entry.first)) continue;
            Map* values = new Map(free_cstr, delete_as<double>);
            for (const auto& q : entry.second) values->entries.emplace_back(dup_cstr(q.first.c_str()), new double(q.second));
            entities->entries.emplace_back(new ClientQuotaEntity(entity_handle(entry.first)), values);
        }
        op.ok("entities", ResultKey::none(), entities, delete_as<Map>);
    });
}

// ---------------------------------------------------------------------------------------------- AlterClientQuotas

KC_ADMIN_OPTIONS(AlterClientQuotas)
KC_ADMIN_FLAG_SETTER(AlterClientQuotas, setValidateOnly, "validateOnly")
KC_ADMIN_RESULT_DESTROY(AlterClientQuotas)
KC_ADMIN_MAP_ACCESSOR(AlterClientQuotas, values, "values")

/// entries: a list of ClientQuotaAlteration*. Void futures under "values" by entity. Each op sets its quota, or
/// removes it (NaN); an entity left without quotas is dropped. validateOnly checks without changing anything.
KAFKA_EXPORT void* kafka_admin_Admin_alterClientQuotas_err(void* admin, void* entries, void* options, void** err)
{
    auto alterations = copy_items<ClientQuotaAlteration>(entries);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        bool validate_only = op.options.get<bool>("validateOnly", false);
        for (const auto& a : alterations)
        {
            ResultKey key = entity_key(a.entity);
            std::string problem;
            if (a.entity.empty()) problem = "Invalid empty client quota entity.";
            for (const auto& entry : a.entity)
                if (problem.empty() && !known_entity_type(entry.first))
                    problem = "Custom entity type '" + entry.first + "' not supported.";
            for (const auto& o : a.ops)
                if (problem.empty() && !known_quota_key(o.key)) problem = "Invalid configuration key " + o.key + ".";
            if (!problem.empty())
            {
                op.fail("values", key, code::INVALID_REQUEST, problem);
                continue;
            }
            if (!validate_only)
            {
                auto& quotas = op.cluster.quotas[a.entity];
                for (const auto& o : a.ops)
                {
                    if (std::isnan(o.value)) quotas.erase(o.key);
                    else quotas[o.key] = o.value;
                }
                if (quotas.empty()) op.cluster.quotas.erase(a.entity);
            }
            op.ok("values", key);
        }
    });
}

// ---------------------------------------------------------------------------------------------- SCRAM objects

/// The salted password is computed by managed code (empty when it could not be: unknown mechanism, iterations
/// not positive).
KAFKA_EXPORT void* kafka_admin_UserScramCredentialUpsertion_new_err(const char* user, int8_t mechanism,
                                                                    int32_t iterations, const uint8_t* salt,
                                                                    int32_t saltLength, const uint8_t* saltedPassword,
                                                                    int32_t saltedPasswordLength, void**)
{
    auto* u = new ScramAlteration();
    u->user = to_string(user);
    u->mechanism = mechanism;
    u->credential.iterations = iterations;
    if (salt && saltLength > 0) u->credential.salt.assign(salt, salt + saltLength);
    if (saltedPassword && saltedPasswordLength > 0)
        u->credential.salted_password.assign(saltedPassword, saltedPassword + saltedPasswordLength);
    return u;
}

KAFKA_EXPORT void* kafka_admin_UserScramCredentialDeletion_new_err(const char* user, int8_t mechanism, void**)
{
    auto* u = new ScramAlteration();
    u->user = to_string(user);
    u->mechanism = mechanism;
    u->deletion = true;
    return u;
}

KAFKA_EXPORT void kafka_admin_UserScramCredentialAlteration_destroy_err(void* alteration, void**)
{
    delete static_cast<ScramAlteration*>(alteration);
}

KAFKA_EXPORT const char* kafka_admin_UserScramCredentialsDescription_name_err(void* description, void** err)
{
    auto* d = need<UserScramCredentialsDescription>(description, err, "user scram credentials description");
    return d ? d->name.c_str() : nullptr;
}

/// An owned list of ScramCredentialInfo* (the infos stay with the description).
KAFKA_EXPORT void* kafka_admin_UserScramCredentialsDescription_credentialInfos_err(void* description, void** err)
{
    auto* d = need<UserScramCredentialsDescription>(description, err, "user scram credentials description");
    if (!d) return nullptr;
    return borrowed_list(d->infos);
}

KAFKA_EXPORT int8_t kafka_admin_ScramCredentialInfo_mechanism_err(void* info, void** err)
{
    ScramCredentialInfo* i = need<ScramCredentialInfo>(info, err, "scram credential info");
    return i ? i->mechanism : 0;
}

KAFKA_EXPORT int32_t kafka_admin_ScramCredentialInfo_iterations_err(void* info, void** err)
{
    ScramCredentialInfo* i = need<ScramCredentialInfo>(info, err, "scram credential info");
    return i ? i->iterations : 0;
}

// ---------------------------------------------------------------------------------------------- DescribeUserScramCredentials

KC_ADMIN_OPTIONS(DescribeUserScramCredentials)
KC_ADMIN_RESULT_DESTROY(DescribeUserScramCredentials)
KC_ADMIN_OWNED_ACCESSOR(DescribeUserScramCredentials, all, "all")
KC_ADMIN_OWNED_ACCESSOR(DescribeUserScramCredentials, users, "users")

/// The future of one user's description; a user the request did not describe fails with ResourceNotFound.
KAFKA_EXPORT void* kafka_admin_DescribeUserScramCredentialsResult_description_err(void* result, const char* user,
                                                                                  void** err)
{
    AdminResult* r = need<AdminResult>(result, err, "result");
    if (!r) return nullptr;
    std::string name = to_string(user);
    ResultKey key = ResultKey::of_string(name);
    r->core->record("description", key, Outcome{nullptr, nullptr, no_such_user(name)});   // kept only if unrecorded
    return result_future(result, "description", key, err);
}

/// users: a list of char*, or NULL (or empty) for every user with credentials. Futures: "all" a Map char* user ->
/// UserScramCredentialsDescription* (failing with the first unknown user's ResourceNotFound), "users" a List of the
/// described users, "description" by user.
KAFKA_EXPORT void* kafka_admin_Admin_describeUserScramCredentials_err(void* admin, void* users, void* options,
                                                                     void** err)
{
    std::vector<std::string> requested = copy_strings(users);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        const auto& credentials = op.cluster.scram_credentials;
        std::vector<std::string> names = requested;
        if (names.empty())
            for (const auto& entry : credentials) names.push_back(entry.first);
        Map* all = new Map(free_cstr, delete_as<UserScramCredentialsDescription>);
        std::vector<std::string> described;
        Error* first_missing = nullptr;
        for (const auto& name : names)
        {
            if (std::find(described.begin(), described.end(), name) != described.end()) continue;
            auto it = credentials.find(name);
            if (it == credentials.end())
            {
                if (!first_missing) first_missing = no_such_user(name);
                op.fail("description", ResultKey::of_string(name), no_such_user(name));
                continue;
            }
            described.push_back(name);
            UserScramCredentialsDescription d = scram_description(name, it->second);
            all->entries.emplace_back(dup_cstr(name.c_str()), new UserScramCredentialsDescription(d));
            op.ok("description", ResultKey::of_string(name), new UserScramCredentialsDescription(d),
                  delete_as<UserScramCredentialsDescription>);
        }
        if (first_missing)
        {
            delete all;
            op.fail("all", ResultKey::none(), first_missing);
        }
        else
        {
            op.ok("all", ResultKey::none(), all, delete_as<Map>);
        }
        op.ok("users", ResultKey::none(), new_string_list(described), delete_as<List>);
    });
}

// ---------------------------------------------------------------------------------------------- AlterUserScramCredentials

KC_ADMIN_OPTIONS(AlterUserScramCredentials)
KC_ADMIN_RESULT_DESTROY(AlterUserScramCredentials)
KC_ADMIN_MAP_ACCESSOR(AlterUserScramCredentials, values, "values")

/// alterations: a list of upsertions and deletions. Void futures under "values" by user. An upsertion's credential
/// (iterations, salt, salted password) replaces the user's credential of that mechanism; a deletion removes it
/// (ResourceNotFound when there is none), and a user left without credentials is gone.
KAFKA_EXPORT void* kafka_admin_Admin_alterUserScramCredentials_err(void* admin, void* alterations, void* options,
                                                                   void** err)
{
    auto requests = copy_items<ScramAlteration>(alterations);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        for (const auto& u : requests)
        {
            ResultKey key = ResultKey::of_string(u.user);
            const ScramCredential& c = u.credential;
            if (u.user.empty())
                op.fail("values", key, UNACCEPTABLE_CREDENTIAL, "Username must not be empty.");
            else if (salted_length(u.mechanism) == 0)
                op.fail("values", key, UNSUPPORTED_SASL_MECHANISM, "Unknown SCRAM mechanism.");
            else if (u.deletion)
            {
                auto& credentials = op.cluster.scram_credentials;
                auto it = credentials.find(u.user);
                if (it == credentials.end() || it->second.erase(u.mechanism) == 0)
                    op.fail("values", key, no_such_user(u.user, "delete"));
                else
                {
                    if (it->second.empty()) credentials.erase(it);
                    op.ok("values", key);
                }
            }
            else if (c.iterations < MIN_ITERATIONS)
                op.fail("values", key, UNACCEPTABLE_CREDENTIAL, "Too few iterations: " + std::to_string(c.iterations));
            else if (c.iterations > MAX_ITERATIONS)
                op.fail("values", key, UNACCEPTABLE_CREDENTIAL, "Too many iterations: " + std::to_string(c.iterations));
            else if (c.salt.empty() || c.salted_password.size() != salted_length(u.mechanism))
                op.fail("values", key, UNACCEPTABLE_CREDENTIAL, "The salt or the salted password is missing.");
            else
            {
                op.cluster.scram_credentials[u.user][u.mechanism] = c;
                op.ok("values", key);
            }
        }
    });
}

// ---------------------------------------------------------------------------------------------- token objects

KAFKA_EXPORT void* kafka_admin_KafkaPrincipal_new_err(const char* principalType, const char* name, void**)
{
    return new KafkaPrincipal{to_string(principalType), to_string(name), false};
}

KAFKA_EXPORT const char* kafka_admin_KafkaPrincipal_principalType_err(void* principal, void** err)
{
    KafkaPrincipal* p = need<KafkaPrincipal>(principal, err, "kafka principal");
    return p ? p->type.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_KafkaPrincipal_name_err(void* principal, void** err)
{
    KafkaPrincipal* p = need<KafkaPrincipal>(principal, err, "kafka principal");
    return p ? p->name.c_str() : nullptr;
}

KAFKA_EXPORT int8_t kafka_admin_KafkaPrincipal_tokenAuthenticated_err(void* principal, void** err)
{
    KafkaPrincipal* p = need<KafkaPrincipal>(principal, err, "kafka principal");
    return p && p->token_authenticated ? 1 : 0;
}

KAFKA_EXPORT void kafka_admin_KafkaPrincipal_destroy_err(void* principal, void**)
{
    delete static_cast<KafkaPrincipal*>(principal);
}

// A DelegationToken handle is a DelegationTokenState copy, and is its own TokenInformation handle.

KAFKA_EXPORT void* kafka_admin_DelegationToken_tokenInfo_err(void* token, void** err)
{
    return need<DelegationTokenState>(token, err, "delegation token");
}

KAFKA_EXPORT KafkaBytes kafka_admin_DelegationToken_hmac_err(void* token, void** err)
{
    DelegationTokenState* t = need<DelegationTokenState>(token, err, "delegation token");
    return t ? KafkaBytes{t->hmac.data(), static_cast<int32_t>(t->hmac.size())} : KafkaBytes{nullptr, 0};
}

KAFKA_EXPORT const char* kafka_admin_TokenInformation_tokenId_err(void* info, void** err)
{
    DelegationTokenState* t = need<DelegationTokenState>(info, err, "token information");
    return t ? t->token_id.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_admin_TokenInformation_owner_err(void* info, void** err)
{
    DelegationTokenState* t = need<DelegationTokenState>(info, err, "token information");
    return t ? &t->owner : nullptr;
}

KAFKA_EXPORT void* kafka_admin_TokenInformation_tokenRequester_err(void* info, void** err)
{
    DelegationTokenState* t = need<DelegationTokenState>(info, err, "token information");
    return t ? &t->requester : nullptr;
}

/// An owned list of KafkaPrincipal* (the principals stay with the token).
KAFKA_EXPORT void* kafka_admin_TokenInformation_renewers_err(void* info, void** err)
{
    DelegationTokenState* t = need<DelegationTokenState>(info, err, "token information");
    if (!t) return nullptr;
    return borrowed_list(t->renewers);
}

KAFKA_EXPORT int64_t kafka_admin_TokenInformation_issueTimestamp_err(void* info, void** err)
{
    DelegationTokenState* t = need<DelegationTokenState>(info, err, "token information");
    return t ? t->issue_ms : 0;
}

KAFKA_EXPORT int64_t kafka_admin_TokenInformation_maxTimestamp_err(void* info, void** err)
{
    DelegationTokenState* t = need<DelegationTokenState>(info, err, "token information");
    return t ? t->max_ms : 0;
}

KAFKA_EXPORT int64_t kafka_admin_TokenInformation_expiryTimestamp_err(void* info, void** err)
{
    DelegationTokenState* t = need<DelegationTokenState>(info, err, "token information");
    return t ? t->expiry_ms : 0;
}

// ---------------------------------------------------------------------------------------------- CreateDelegationToken

KC_ADMIN_OPTIONS(CreateDelegationToken)
KC_ADMIN_LONG_SETTER(CreateDelegationToken, setMaxLifetimeMs, "maxLifetimeMs")
KC_ADMIN_RESULT_DESTROY(CreateDelegationToken)
KC_ADMIN_BORROWED_ACCESSOR(CreateDelegationToken, delegationToken, "token")

KAFKA_EXPORT void kafka_admin_CreateDelegationTokenOptions_setOwner_err(void* options, void* owner, void** err)
{
    AdminOptions* o = need<AdminOptions>(options, err, "options");
    if (o && owner) o->set("owner", *static_cast<KafkaPrincipal*>(owner));
}

KAFKA_EXPORT void kafka_admin_CreateDelegationTokenOptions_setRenewers_err(void* options, void* principals, void** err)
{
    if (AdminOptions* o = need<AdminOptions>(options, err, "options")) o->set("renewers", copy_items<KafkaPrincipal>(principals));
}

/// One future: the new DelegationToken*. The owner defaults to the requesting principal; the token lives until the
/// max lifetime (the option, at most the cluster's 7 days) and expires a renewal period (24 h) after issue, at most
/// at its max.
KAFKA_EXPORT void* kafka_admin_Admin_createDelegationToken_err(void* admin, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        int64_t now = now_ms();
        purge_expired_tokens(c, now);
        int64_t lifetime = op.options.get<int64_t>("maxLifetimeMs", -1);
        DelegationTokenState t;
        t.token_id = uuid_text(c.new_uuid());
        t.hmac = random_hmac(c);
        t.requester = requesting_principal();
        t.owner = op.options.get<KafkaPrincipal>("owner", t.requester);
        t.renewers = op.options.get<std::vector<KafkaPrincipal>>("renewers", {});
        t.issue_ms = now;
        t.max_ms = now + (lifetime > 0 ? std::min(lifetime, MAX_TOKEN_LIFETIME_MS) : MAX_TOKEN_LIFETIME_MS);
        t.expiry_ms = std::min(now + TOKEN_RENEW_PERIOD_MS, t.max_ms);
        c.delegation_tokens.push_back(t);
        op.ok("token", ResultKey::none(), new DelegationTokenState(t), delete_as<DelegationTokenState>);
    });
}

// ---------------------------------------------------------------------------------------------- Renew/ExpireDelegationToken

KC_ADMIN_OPTIONS(RenewDelegationToken)
KC_ADMIN_LONG_SETTER(RenewDelegationToken, setRenewTimePeriodMs, "renewTimePeriodMs")
KC_ADMIN_RESULT_DESTROY(RenewDelegationToken)
KC_ADMIN_BORROWED_ACCESSOR(RenewDelegationToken, expiryTimestamp, "expiryTimestamp")

KC_ADMIN_OPTIONS(ExpireDelegationToken)
KC_ADMIN_LONG_SETTER(ExpireDelegationToken, setExpiryTimePeriodMs, "expiryTimePeriodMs")
KC_ADMIN_RESULT_DESTROY(ExpireDelegationToken)
KC_ADMIN_BORROWED_ACCESSOR(ExpireDelegationToken, expiryTimestamp, "expiryTimestamp")

/// One future: the token's new expiry (an int64_t*). Renew: now + the period (the option, else 24 h), at most the
/// max. Expire: now + the period, at most the max; a negative period (the default) expires it now. A token whose
/// expiry has passed is gone. An unknown HMAC fails with DelegationTokenNotFound.
static void* change_token_expiry(void* admin, KafkaBytes hmac, void* options, void** err, bool renew)
{
    Bytes given = copy_bytes(&hmac);
    std::vector<uint8_t> key = given ? *given : std::vector<uint8_t>();
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        int64_t now = now_ms();
        purge_expired_tokens(c, now);
        DelegationTokenState* t = find_token(c, key);
        if (!t)
        {
            op.fail("expiryTimestamp", ResultKey::none(), DELEGATION_TOKEN_NOT_FOUND, "Delegation Token is not found "
                                                                                       "on server.");
            return;
        }
        if (renew)
        {
            int64_t period = op.options.get<int64_t>("renewTimePeriodMs", -1);
            t->expiry_ms = std::min(now + (period < 0 ? TOKEN_RENEW_PERIOD_MS : period), t->max_ms);
        }
        else
        {
            int64_t period = op.options.get<int64_t>("expiryTimePeriodMs", -1);
            t->expiry_ms = period < 0 ? now : std::min(now + period, t->max_ms);
        }
        int64_t expiry = t->expiry_ms;
        if (expiry <= now) purge_expired_tokens(c, now + 1);
        op.ok("expiryTimestamp", ResultKey::none(), new int64_t(expiry), delete_as<int64_t>);
    });
}

KAFKA_EXPORT void* kafka_admin_Admin_renewDelegationToken_err(void* admin, KafkaBytes hmac, void* options, void** err)
{
    return change_token_expiry(admin, hmac, options, err, true);
}

KAFKA_EXPORT void* kafka_admin_Admin_expireDelegationToken_err(void* admin, KafkaBytes hmac, void* options, void** err)
{
    return change_token_expiry(admin, hmac, options, err, false);
}

// ---------------------------------------------------------------------------------------------- DescribeDelegationToken

KC_ADMIN_OPTIONS(DescribeDelegationToken)
KC_ADMIN_RESULT_DESTROY(DescribeDelegationToken)
KC_ADMIN_BORROWED_ACCESSOR(DescribeDelegationToken, delegationTokens, "tokens")

/// principals: a list of KafkaPrincipal*, or NULL for every owner.
KAFKA_EXPORT void kafka_admin_DescribeDelegationTokenOptions_setOwners_err(void* options, void* principals, void** err)
{
    AdminOptions* o = need<AdminOptions>(options, err, "options");
    if (o && principals) o->set("owners", copy_items<KafkaPrincipal>(principals));
}

/// One future: an owning List of DelegationToken* copies of the live tokens (of the given owners).
KAFKA_EXPORT void* kafka_admin_Admin_describeDelegationToken_err(void* admin, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        purge_expired_tokens(c, now_ms());
        bool all = !op.options.has("owners");
        auto owners = op.options.get<std::vector<KafkaPrincipal>>("owners", {});
        List* tokens = new List(delete_as<DelegationTokenState>);
        for (const auto& t : c.delegation_tokens)
        {
            bool wanted = all || std::any_of(owners.begin(), owners.end(),
                                             [&](const KafkaPrincipal& p) { return same_principal(p, t.owner); });
            if (wanted) tokens->items.push_back(new DelegationTokenState(t));
        }
        op.ok("tokens", ResultKey::none(), tokens, delete_as<List>);
    });
}

// ---------------------------------------------------------------------------------------------- feature objects

KAFKA_EXPORT void* kafka_admin_FeatureUpdate_new_err(int16_t maxVersionLevel, void* upgradeType, void**)
{
    return new FeatureUpdate{maxVersionLevel, upgradeType ? static_cast<UpgradeType*>(upgradeType)->code : uint8_t(0)};
}

KAFKA_EXPORT void kafka_admin_FeatureUpdate_destroy_err(void* update, void**) { delete static_cast<FeatureUpdate*>(update); }

/// Owned maps char* -> VersionRange* (names and ranges stay with the metadata).
static void* range_map(std::vector<std::pair<std::string, VersionRange>>& ranges)
{
    Map* map = new Map();
    for (auto& r : ranges) map->entries.emplace_back(const_cast<char*>(r.first.c_str()), &r.second);
    return map;
}

KAFKA_EXPORT void* kafka_admin_FeatureMetadata_finalizedFeatures_err(void* metadata, void** err)
{
    FeatureMetadata* m = need<FeatureMetadata>(metadata, err, "feature metadata");
    return m ? range_map(m->finalized) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_FeatureMetadata_supportedFeatures_err(void* metadata, void** err)
{
    FeatureMetadata* m = need<FeatureMetadata>(metadata, err, "feature metadata");
    return m ? range_map(m->supported) : nullptr;
}

KAFKA_EXPORT int64_t kafka_admin_FeatureMetadata_finalizedFeaturesEpoch_err(void* metadata, void** err)
{
    FeatureMetadata* m = need<FeatureMetadata>(metadata, err, "feature metadata");
    return m ? m->epoch : -1;
}

KAFKA_EXPORT int16_t kafka_admin_FinalizedVersionRange_minVersionLevel_err(void* range, void** err)
{
    VersionRange* r = need<VersionRange>(range, err, "finalized version range");
    return r ? r->min : 0;
}

KAFKA_EXPORT int16_t kafka_admin_FinalizedVersionRange_maxVersionLevel_err(void* range, void** err)
{
    VersionRange* r = need<VersionRange>(range, err, "finalized version range");
    return r ? r->max : 0;
}

KAFKA_EXPORT int16_t kafka_admin_SupportedVersionRange_minVersion_err(void* range, void** err)
{
    VersionRange* r = need<VersionRange>(range, err, "supported version range");
    return r ? r->min : 0;
}

KAFKA_EXPORT int16_t kafka_admin_SupportedVersionRange_maxVersion_err(void* range, void** err)
{
    VersionRange* r = need<VersionRange>(range, err, "supported version range");
    return r ? r->max : 0;
}

// ---------------------------------------------------------------------------------------------- DescribeFeatures

KC_ADMIN_OPTIONS(DescribeFeatures)
KC_ADMIN_INT_SETTER(DescribeFeatures, setNodeId, "nodeId")
KC_ADMIN_RESULT_DESTROY(DescribeFeatures)
KC_ADMIN_OWNED_ACCESSOR(DescribeFeatures, featureMetadata, "featureMetadata")

/// One future: a FeatureMetadata* with every feature's supported range, the finalized levels (features at level 0
/// are not finalized; a finalized range is [level, level]) and the epoch.
KAFKA_EXPORT void* kafka_admin_Admin_describeFeatures_err(void* admin, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        auto* m = new FeatureMetadata();
        for (const auto& f : op.cluster.features)
        {
            m->supported.emplace_back(f.first, VersionRange{f.second.min_supported, f.second.max_supported});
            if (f.second.level > 0) m->finalized.emplace_back(f.first, VersionRange{f.second.level, f.second.level});
        }
        m->epoch = op.cluster.features_epoch;
        op.ok("featureMetadata", ResultKey::none(), m, delete_as<FeatureMetadata>);
    });
}

// ---------------------------------------------------------------------------------------------- UpdateFeatures

KC_ADMIN_OPTIONS(UpdateFeatures)
KC_ADMIN_FLAG_SETTER(UpdateFeatures, setValidateOnly, "validateOnly")
KC_ADMIN_RESULT_DESTROY(UpdateFeatures)
KC_ADMIN_MAP_ACCESSOR(UpdateFeatures, values, "values")

/// featureUpdates: a Map char* feature -> FeatureUpdate*. Void futures under "values" by feature (see
/// feature_problem for the refusals, InvalidUpdateVersion). validateOnly checks without changing anything; each
/// request that changes a level bumps the epoch.
KAFKA_EXPORT void* kafka_admin_Admin_updateFeatures_err(void* admin, void* featureUpdates, void* options, void** err)
{
    std::vector<std::pair<std::string, FeatureUpdate>> updates;
    for (const auto& entry : entries_of(featureUpdates))
        if (entry.first && entry.second)
            updates.emplace_back(static_cast<const char*>(entry.first), *static_cast<FeatureUpdate*>(entry.second));
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        bool validate_only = op.options.get<bool>("validateOnly", false);
        bool changed = false;
        for (const auto& u : updates)
        {
            ResultKey key = ResultKey::of_string(u.first);
            std::string problem = feature_problem(c, u.first, u.second);
            if (!problem.empty())
            {
                op.fail("values", key, INVALID_UPDATE_VERSION, problem);
                continue;
            }
            if (!validate_only)
            {
                c.features[u.first].level = u.second.max_level;
                changed = true;
            }
            op.ok("values", key);
        }
        if (changed) ++c.features_epoch;
    });
}

// ---------------------------------------------------------------------------------------------- UnregisterController

KC_ADMIN_OPTIONS(UnregisterController)
KC_ADMIN_RESULT_DESTROY(UnregisterController)
KC_ADMIN_OWNED_ACCESSOR(UnregisterController, all, "all")

/// One void future: the controller id leaves the controllers; an id that is none fails with UnknownControllerId.
KAFKA_EXPORT void* kafka_admin_Admin_unregisterControllerReplicas_err(void* admin, int32_t controllerId, void* options,
                                                                      void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        std::vector<int32_t>& controllers = controllers_of(op.cluster);
        auto it = std::find(controllers.begin(), controllers.end(), controllerId);
        if (it == controllers.end())
        {
            op.fail("all", ResultKey::none(), UNKNOWN_CONTROLLER_ID,
                    "Controller " + std::to_string(controllerId) + " is not a registered controller.");
            return;
        }
        controllers.erase(it);
        op.ok("all", ResultKey::none());
    });
}
