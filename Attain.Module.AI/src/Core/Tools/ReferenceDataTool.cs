/*
 * Answers a chat model's get_reference_data calls by returning one tenant reference vocabulary,
 * picked by a domain name, as a paged JSON envelope with a guidance message for the model.
 * OnExecuteAsync parses the arguments and resolves the domain and subject through static lookup
 * tables built from the ReferenceDomain enum and the policy subject dictionaries. It rejects
 * status and item-type subjects the user is not licensed for, then dispatches to one fetch method
 * per domain, each projecting service models into anonymous objects. Feature checks share one
 * closure that lets admins pass every check. The full list is then cut at skip, and BuildMessage
 * plus per-domain extras (tenant shape, license name, unlicensed subjects) form the message handed
 * to SerializeEnvelope.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools
{
    /// <summary>
    /// Exported as an IChatTool with scoped lifetime per the attribute arguments, so each scope
    /// gets its own instance bound to that scope's account context.
    /// </summary>
    [Export(typeof(IChatTool), DependencyScope.Scoped)]
    public class ReferenceDataTool : ChatToolBase
    {
        /// <summary>
        /// Result type tag written into both error payloads and successful envelopes, so every
        /// response from this tool carries the same resultType.
        /// </summary>
        private const string Format = "ReferenceData";
        /// <summary>
        /// Subject word meaning every subject the user may see; it is honoured only for statuses
        /// and item types and is also appended to the schema's subject enum.
        /// </summary>
        private const string AnySubject = "any";

        private readonly IAccountContextService _accountContext;
        private readonly IUtilityServices _utilityServices;
        private readonly ISourceReferenceService _sourceReference;

        /// <summary>
        /// The log is handed to the base class unchecked; the three services are null-guarded here
        /// so a misconfigured container fails at construction rather than mid-call.
        /// </summary>
        public ReferenceDataTool(ILog log, IUtilityServices utilityServices, ISourceReferenceService sourceReference, IAccountContextService accountContext) : base(log)
        {
            _utilityServices = utilityServices ?? throw new ArgumentNullException(nameof(utilityServices));
            _sourceReference = sourceReference ?? throw new ArgumentNullException(nameof(sourceReference));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
        }

        /// <summary>
        /// Member names double as the wire names the model sends, via ToWireName, so renaming or
        /// adding a member changes the accepted domain values and the schema enum, and a new member
        /// also needs a case in the dispatch switch.
        /// </summary>
        private enum ReferenceDomain
        {
            Statuses,
            ItemTypes,
            LinkTypes,
            Organizations,
            Departments,
            FilterFavorites,
            Alerts,
            SortOptions,
            Settings,
            Features,
            Workspaces,
            SourceTypes
        }

        /// <summary>
        /// Built once from every enum member, e.g. ItemTypes becomes "itemTypes"; static
        /// initializers run in textual order, so this must stay above DomainsByWireName, which
        /// reads it.
        /// </summary>
        private static readonly IReadOnlyDictionary<ReferenceDomain, string> DomainWireNames = Enum.GetValues<ReferenceDomain>()
            .ToDictionary(domain => domain, ToWireName);

        /// <summary>
        /// Reverse lookup used to validate the requested domain; it ignores case, so "ITEMTYPES"
        /// resolves as well as "itemTypes".
        /// </summary>
        private static readonly IReadOnlyDictionary<string, ReferenceDomain> DomainsByWireName = DomainWireNames
            .ToDictionary(pair => pair.Value, pair => pair.Key, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Domains where the caller's subject is honoured; for every other domain the subject is
        /// forced to "achievement" and a supplied subject only produces an "ignored" note in the
        /// message.
        /// </summary>
        private static readonly HashSet<ReferenceDomain> SubjectAwareDomains = new HashSet<ReferenceDomain>
        {
            ReferenceDomain.Statuses,
            ReferenceDomain.ItemTypes,
            ReferenceDomain.LinkTypes,
            ReferenceDomain.FilterFavorites,
            ReferenceDomain.SortOptions
        };

        /// <summary>
        /// Subject words for linkTypes, filterFavorites and sortOptions, mapping each word to its
        /// internal subject reference; non-subject domains also resolve through it, but their fetch
        /// methods ignore the result.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> CoreSubjects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["achievement"] = "ach",
            ["individual"] = "ind"
        };

        /// <summary>
        /// Schema enum for subject: the status and item-type subject words, de-duplicated without
        /// regard to case, plus "any".
        /// </summary>
        private static readonly string[] SubjectWords = Attain.Contract.AiReferenceDataPolicy.StatusSubjects.Keys
            .Concat(Attain.Contract.AiReferenceDataPolicy.TypeSubjects.Keys)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Append(AnySubject)
            .ToArray();

        public override string Name { get; } = "get_reference_data";

        /// <summary>
        /// The model reads this text when deciding how to call the tool, so its promises must keep
        /// matching the code, e.g. sortOptions always including inactive entries and the verbatim
        /// tenant-shape sentence.
        /// </summary>
        public override string Description { get; } =
            "Returns this tenant's own reference vocabulary from its configuration: statuses, item types, link types, organizations, departments, " +
            "filter favorites, alerts, sort options, site settings, the signed-in user's features and workspaces, and source types (domain). Values differ per " +
            "tenant. Organizations and departments are TWO separate unit tables and a tenant uses one or the other as its structure (one organization with " +
            "many departments, or several organizations and no departments) — a user saying 'department' or 'unit' may mean either, so read the tenant shape " +
            "either domain reports and resolve a unit the user NAMED in the populated one before filtering by it in query_records (organization / department); " +
            "a breakdown by unit needs no lookup here — query_records groupBy returns every unit's name. An answer that lists the organizations or the departments ENDS with the tenant shape " +
            "sentence the result gives, verbatim (e.g. 'Tenant shape: 1 organization and 3 departments (active).'). Values differ per tenant — never guess " +
            "an id, title or internal reference; look it up here, in the same turn, before naming any entry, even when an earlier turn or an example seems to " +
            "tell you the answer. Before calling get_achievements with a sort, resolve the user's phrase (e.g. \"by priority\") to a sortOptions entry " +
            "and pass its internalRef as 'sort'; sortOptions always lists its inactive entries, and when the phrase matches an inactive entry or none at all, " +
            "say that sort is not available — never substitute a different sort. Use the exact status titles returned here when you name statuses. Statuses and " +
            "item types belong to a subject (achievements, individuals, indicators, support tickets, sources, signals; achievements, deliverable targets and " +
            "notes for item types): pass it as subject, or 'any' for every subject the signed-in user may see. A subject or type the result reports as not " +
            "licensed to the user is not available: say so, never list or guess its entries. The individual favorites' internalId values are what get_individuals " +
            "accepts as filterFavoriteId; achievement favorites are listed for reference only. Link types are the ways people and achievements can be " +
            "connected; only their titles and labels are stored, so do not invent meanings. The linkTypes and departments domains also name the LinkTypeId and " +
            "DepartmentIds values that get_achievements reports on each owner entry; if an id is not in the list, call again with includeInactive true. Alerts are the automatic warnings raised " +
            "on achievements — always call them alerts. Say \"item types\", never just \"types\". " +
            "Inactive entries are left out unless includeInactive is true (except sortOptions, which always includes them). The settings domain returns the site " +
            "settings a user may ask about - fiscal year dates, achievement and approval behaviour, which fields are shown, alerts, the required mobile app " +
            "version, password, sign-in and MFA policy, and which integrations are enabled on the site (whether the user may use one is a features question) - and only those: a setting absent from the " +
            "result is not available to you, so never guess its value and never say it does not exist. Features are the signed-in user's own licensed " +
            "features (what they may use), workspaces are the workspaces granted to the signed-in user, and sourceTypes lists the source types together with the " +
            "source authority levels (kind tells them apart).";

        /// <summary>
        /// The domain enum comes from the same DomainWireNames table used for validation, so schema
        /// and accepted values cannot drift apart.
        /// </summary>
        public override object GetParametersSchema() => new
        {
            type = "object",
            properties = new
            {
                domain = new { type = "string", @enum = DomainWireNames.Values.ToArray(), description = "The reference vocabulary to return (required). 'statuses' - the tenant's configured statuses. 'itemTypes' - the tenant's configured item types. 'linkTypes' - the ways people and achievements can be linked, as this tenant configured them; their titles and labels come only from the result. 'organizations' - the tenant's organizations (one of two unit tables; the result says how many of each exist). 'departments' - the tenant's departments (the other unit table). 'filterFavorites' - the tenant's configured filter favorites (saved filter shortcuts). 'alerts' - the automatic warnings Attain raises on achievements. 'sortOptions' - the tenant's configured sort options. 'settings' - the site settings a user may ask about (dates, achievement behaviour, visible fields, alerts, app version, password and MFA policy, integrations); an allow-listed subset only. 'features' - the signed-in user's licensed features, with the license name. 'workspaces' - the workspaces granted to the signed-in user. 'sourceTypes' - the source types and the source authority levels (kind: sourceType / authorityLevel)." },
                subject = new { type = "string", @enum = SubjectWords, description = "Applies to statuses, itemTypes, linkTypes, filterFavorites and sortOptions only, and is ignored for the other domains. Default 'achievement'. statuses: achievement, individual, indicator, supportTicket, source, signal. itemTypes: achievement, deliverableTarget, note. linkTypes, filterFavorites, sortOptions: achievement, individual. 'any' (statuses and itemTypes only) returns every subject the signed-in user may see, with a subject field on each entry." },
                includeInactive = new { type = "boolean", description = "If true, include inactive/disabled entries. Default false. Ignored for sortOptions, which always includes them, and for settings and features; sourceTypes lists active source types only and applies it to the authority levels." },
                skip = new { type = "integer", description = "Number of entries to skip for paging; use metadata.nextSkip from a truncated result. Default 0." }
            },
            required = new[] { "domain" }
        };

        public override async Task<string> OnExecuteAsync(string arguments)
        {
            // Null arguments are treated as an empty object, and a literal JSON null deserializes
            // to null and is replaced by defaults, so every parameter property reads as null,
            // false or 0 when absent.
            var parameters = JsonConvert.DeserializeObject<ReferenceDataParameters>(arguments ?? "{}") ?? new ReferenceDataParameters();

            // The domain is trimmed and matched case-insensitively; a missing or unknown domain
            // returns an error payload listing every wire name rather than throwing.
            if (parameters.Domain == null || !DomainsByWireName.TryGetValue(parameters.Domain.Trim(), out var domain))
            {
                return Error($"Unknown or missing domain '{parameters.Domain}'. Pass one of: {string.Join(", ", DomainWireNames.Values)}.");
            }

            // Each domain resolves its subject against its own dictionary, so the same word can be
            // valid for one domain and rejected for another.
            var subjects = SubjectsFor(domain);
            // Example: domain "organizations" with subject "individual" still resolves to
            // "achievement", because only subject-aware domains keep the caller's value; a blank
            // subject also defaults to "achievement".
            var requestedSubject = string.IsNullOrWhiteSpace(parameters.Subject) || !SubjectAwareDomains.Contains(domain) ? "achievement" : parameters.Subject.Trim();
            // "any" counts only for statuses and item types; for linkTypes it falls through to the
            // lookup below, finds no match and returns an error listing achievement and
            // individual.
            var anySubject = AnySubjectApplies(domain) && requestedSubject.Equals(AnySubject, StringComparison.OrdinalIgnoreCase);
            // Taking the dictionary's own key normalises casing, e.g. "SUPPORTTICKET" becomes
            // "supportTicket", which Plural then renders as "support tickets".
            var subjectName = anySubject ? AnySubject : subjects.Keys.FirstOrDefault(k => k.Equals(requestedSubject, StringComparison.OrdinalIgnoreCase));
            if (subjectName == null)
            {
                var known = AnySubjectApplies(domain) ? subjects.Keys.Append(AnySubject) : subjects.Keys;
                return Error($"Unknown subject '{parameters.Subject}' for {DomainWireNames[domain]}. Pass one of: {string.Join(", ", known)} (default achievement).");
            }
            // A null subjectRef means all subjects; the status and item-type fetchers then filter
            // per entry instead of asking for one subject.
            var subjectRef = anySubject ? null : subjects[subjectName];

            // A missing account context counts as non-admin; admins pass every feature check
            // through the closure below, so licensing never hides data from them.
            var isAdmin = _accountContext.Get()?.IsAdmin ?? false;
            bool hasFeature(FeatureType feature) => isAdmin || _accountContext.HasFeature((int)feature);
            // A single subject the user is not licensed for short-circuits with an empty envelope
            // whose message names the missing feature, so no entries are ever fetched for it.
            if (domain is ReferenceDomain.Statuses or ReferenceDomain.ItemTypes
                && Attain.Contract.AiReferenceDataPolicy.MissingSubjectFeature(subjectRef, hasFeature) is { } missing)
            {
                return SerializeEnvelope(Array.Empty<object>(), Format, 0, 0, NotLicensed(domain, subjectName, missing) + " Say so; do not list or guess them.");
            }

            // Sort options always include inactive entries so the model can tell a switched-off
            // sort apart from one that does not exist; the flag also drives BuildMessage's
            // wording.
            var includeInactive = parameters.IncludeInactive || domain == ReferenceDomain.SortOptions;

            // The license is loaded only for the features domain; a non-null value later selects
            // the "License:" suffix, so this also keeps that suffix off every other domain.
            var license = domain == ReferenceDomain.Features ? _utilityServices.Licenses.GetLicenseForCurrentAccount() : null;
            // Each branch returns the full, unpaged list; the default arm throws only if a
            // ReferenceDomain member has no branch.
            var all = domain switch
            {
                ReferenceDomain.Statuses => await GetStatusesAsync(subjectRef, subjectName, includeInactive, hasFeature),
                ReferenceDomain.ItemTypes => await GetItemTypesAsync(subjectRef, subjectName, includeInactive, hasFeature),
                ReferenceDomain.LinkTypes => await GetLinkTypesAsync(subjectRef, includeInactive, hasFeature),
                ReferenceDomain.Organizations => await GetOrganizationsAsync(includeInactive),
                ReferenceDomain.Departments => await GetDepartmentsAsync(includeInactive),
                ReferenceDomain.FilterFavorites => GetFilterFavorites(subjectRef, includeInactive),
                ReferenceDomain.Alerts => await GetAlertsAsync(includeInactive),
                ReferenceDomain.SortOptions => GetSortOptions(subjectRef, includeInactive),
                ReferenceDomain.Settings => GetSettings(),
                ReferenceDomain.Features => GetFeatures(license),
                ReferenceDomain.Workspaces => await GetWorkspacesAsync(includeInactive),
                ReferenceDomain.SourceTypes => await GetSourceTypesAsync(includeInactive),
                _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, "Unhandled reference domain.")
            };

            // Negative skips are clamped to 0; a skip past the end gives an empty page while the
            // total count stays the full list length.
            var skip = Math.Max(0, parameters.Skip);
            var page = all.Skip(skip).ToList();
            // The count given to the message is the total before paging, so a paged call still
            // reports the full number of entries.
            var message = BuildMessage(domain, subjectName, includeInactive, all.Count, parameters.Subject);
            // At most one extra is appended: tenant shape for unit domains, the license name for
            // features, or the unlicensed-subject list for an "any" status or item-type request.
            if (domain is ReferenceDomain.Organizations or ReferenceDomain.Departments)
            {
                var tenantShape = await BuildTenantShapeAsync(domain, includeInactive, all.Count);
                message += " " + tenantShape;
            }
            else if (license != null)
            {
                message += $" License: {license.LicenseName}.";
            }
            else if (anySubject)
            {
                // Subjects whose reference is null are skipped; the rest are checked with a
                // trimmed, lower-cased reference, and those still missing a feature are named so
                // the model can explain what it cannot see.
                var notLicensed = subjects.Where(s => s.Value != null
                        && Attain.Contract.AiReferenceDataPolicy.MissingSubjectFeature(s.Value.Trim().ToLowerInvariant(), hasFeature).HasValue)
                    .Select(s => s.Key).ToList();
                if (notLicensed.Count > 0) message += $" Not available to the signed-in user (feature not licensed): {string.Join(", ", notLicensed)}.";
            }
            return SerializeEnvelope(page, Format, all.Count, skip, message);
        }

        /// <summary>
        /// Statuses and item types use the policy's dictionaries; every other domain uses
        /// CoreSubjects.
        /// </summary>
        private static IReadOnlyDictionary<string, string> SubjectsFor(ReferenceDomain domain) =>
            domain switch
            {
                ReferenceDomain.Statuses => Attain.Contract.AiReferenceDataPolicy.StatusSubjects,
                ReferenceDomain.ItemTypes => Attain.Contract.AiReferenceDataPolicy.TypeSubjects,
                _ => CoreSubjects
            };

        private static bool AnySubjectApplies(ReferenceDomain domain) => domain is ReferenceDomain.Statuses or ReferenceDomain.ItemTypes;

        /// <summary>
        /// Reverse lookup from an internal reference to its subject word using ordinal,
        /// case-sensitive equality; when nothing matches, the default pair yields a null key, which
        /// IsListedSubject treats as not listed.
        /// </summary>
        private static string SubjectWord(string subjectRef, IReadOnlyDictionary<string, string> subjects) =>
            subjects.FirstOrDefault(s => s.Value == subjectRef).Key;

        /// <summary>
        /// Example: statuses with subject "supportTicket" yields "statuses for support tickets are
        /// not available to the signed-in user: the … feature is not licensed."
        /// </summary>
        private static string NotLicensed(ReferenceDomain domain, string subjectName, FeatureType feature) =>
            $"{DomainWireNames[domain]} for {Plural(subjectName)} are not available to the signed-in user: the {feature} feature is not licensed.";

        /// <summary>
        /// Splits camelCase words on capitals and appends "s": "deliverableTarget" becomes
        /// "deliverable targets", "achievement" becomes "achievements".
        /// </summary>
        private static string Plural(string subjectName) => string.Concat(subjectName.Select(c => char.IsUpper(c) ? $" {char.ToLowerInvariant(c)}" : c.ToString())) + "s";

        /// <summary>
        /// Lower-cases only the first character, e.g. SortOptions becomes "sortOptions"; enum names
        /// are never empty, so indexing the first character is safe from empty input.
        /// </summary>
        private static string ToWireName(ReferenceDomain domain)
        {
            var value = domain.ToString();
            return char.ToLowerInvariant(value[0]) + value[1..];
        }

        /// <summary>
        /// Errors carry the same resultType tag but no envelope, entries or count.
        /// </summary>
        private static string Error(string message)
        {
            return JsonConvert.SerializeObject(new { error = message, metadata = new { resultType = Format } });
        }

        /// <summary>
        /// With a null subjectRef the service is asked without a subject, and each status is then
        /// kept only if its subject appears in StatusSubjects and the user is licensed for it; the
        /// subject field is then looked up per entry, otherwise it is the requested word.
        /// </summary>
        private async Task<IReadOnlyList<object>> GetStatusesAsync(string subjectRef, string subjectName, bool includeInactive, Func<FeatureType, bool> hasFeature)
        {
            var statuses = await _utilityServices.CoreItems.GetStatusesAsync(subjectRef, null, includeInactive);
            var subjects = Attain.Contract.AiReferenceDataPolicy.StatusSubjects;
            return statuses
                .Where(s => subjectRef != null || IsListedSubject(s.SubjectInternalRef, subjects, hasFeature))
                .Select(s => new
                {
                    s.Id,
                    subject = subjectRef == null ? SubjectWord(s.SubjectInternalRef, subjects) : subjectName,
                    s.Title,
                    s.InternalRef,
                    s.Active,
                    s.Achieved,
                    s.Default,
                    s.Enabled
                })
                .ToList<object>();
        }

        /// <summary>
        /// For one subject each item type must pass IsVisibleType against that subject; for "any"
        /// the entry's own subject must be listed and licensed, and the type must be visible under
        /// its own subject.
        /// </summary>
        private async Task<IReadOnlyList<object>> GetItemTypesAsync(string subjectRef, string subjectName, bool includeInactive, Func<FeatureType, bool> hasFeature)
        {
            var itemTypes = await _utilityServices.CoreItems.GetItemTypesAsync(subjectRef, includeInactive);
            var subjects = Attain.Contract.AiReferenceDataPolicy.TypeSubjects;
            return itemTypes
                .Where(t => subjectRef != null
                    ? Attain.Contract.AiReferenceDataPolicy.IsVisibleType(subjectRef, t.InternalId, hasFeature)
                    : IsListedSubject(t.SubjectInternalRef, subjects, hasFeature)
                        && Attain.Contract.AiReferenceDataPolicy.IsVisibleType(t.SubjectInternalRef, t.InternalId, hasFeature))
                .Select(t => new
                {
                    t.Id,
                    subject = subjectRef == null ? SubjectWord(t.SubjectInternalRef, subjects) : subjectName,
                    t.Title,
                    t.InternalId,
                    t.Default,
                    t.Active
                })
                .ToList<object>();
        }

        /// <summary>
        /// Gathers the visible item types for the subject, then merges link types across them by
        /// link Id, keeping the first model seen; entries are ordered by title.
        /// </summary>
        private async Task<IReadOnlyList<object>> GetLinkTypesAsync(string subjectRef, bool includeInactive, Func<FeatureType, bool> hasFeature)
        {
            var itemTypes = (await _utilityServices.CoreItems.GetItemTypesAsync(subjectRef, includeInactive))
                .Where(t => Attain.Contract.AiReferenceDataPolicy.IsVisibleType(subjectRef, t.InternalId, hasFeature))
                .ToList();
            var byType = new Dictionary<int, (Attain.Contract.Models.LinkTypeModel Model, List<string> TypeTitles)>();
            // Only item types with a positive Id are queried for link types.
            foreach (var type in itemTypes.Where(t => t.Id > 0))
            {
                foreach (var link in _utilityServices.Links.GetLinkTypes(type.Id, 0, includeInactive))
                {
                    if (!byType.TryGetValue(link.Id, out var entry))
                    {
                        entry = (link, new List<string>());
                        byType[link.Id] = entry;
                    }
                    // A type title is recorded only for an active link with a non-empty title;
                    // example: link 7 returned for types "Goal" and "Task" while active gives
                    // itemTypes [Goal, Task] and enabled true, while an inactive link 7 gives an
                    // empty list and enabled false.
                    if (link.Active && !string.IsNullOrEmpty(type.Title)) entry.TypeTitles.Add(type.Title);
                }
            }
            return byType.Values.OrderBy(v => v.Model.Title).Select(v => (object)new
            {
                v.Model.Id,
                v.Model.Title,
                labels = new[] { v.Model.LinkedTitle1, v.Model.LinkedTitle2 }.Where(l => !string.IsNullOrWhiteSpace(l)).Distinct().ToArray(),
                v.Model.InternalId,
                subject = SubjectName(v.Model.Subject2),
                v.Model.Default,
                enabled = v.TypeTitles.Count > 0,
                itemTypes = v.TypeTitles
            }).ToList();
        }

        /// <summary>
        /// A subject counts as listed only if its reference appears among the dictionary's values
        /// and the policy reports no missing feature for it.
        /// </summary>
        private static bool IsListedSubject(string subjectRef, IReadOnlyDictionary<string, string> subjects, Func<FeatureType, bool> hasFeature) =>
            SubjectWord(subjectRef, subjects) != null
            && !Attain.Contract.AiReferenceDataPolicy.MissingSubjectFeature(subjectRef, hasFeature).HasValue;

        /// <summary>
        /// Turns a stored subject reference back into its word for output; any other reference is
        /// returned unchanged.
        /// </summary>
        private static string SubjectName(string subjectRef) => subjectRef switch
        {
            "ach" => "achievement",
            "ind" => "individual",
            _ => subjectRef
        };

        private async Task<IReadOnlyList<object>> GetOrganizationsAsync(bool includeInactive)
        {
            var organizations = await _utilityServices.Organizations.GetOrganizationsAsync(includeInactive);
            return organizations.Select(o => new { o.Id, o.Title, o.Active }).ToList<object>();
        }

        /// <summary>
        /// The listed domain reuses its already-fetched total, and only the other table is fetched,
        /// with the same includeInactive, so both counts use the same active filter.
        /// </summary>
        private async Task<string> BuildTenantShapeAsync(ReferenceDomain domain, bool includeInactive, int listedCount)
        {
            var organizations = domain == ReferenceDomain.Organizations
                ? listedCount
                : (await _utilityServices.Organizations.GetOrganizationsAsync(includeInactive)).Count;
            var departments = domain == ReferenceDomain.Departments
                ? listedCount
                : (await _utilityServices.Departments.GetDepartmentsAsync(includeInactive)).Count;
            // Example: organizations domain listing 1 entry, 3 departments, includeInactive false
            // gives "Tenant shape: 1 organization and 3 departments (active)." and the
            // department-dimension hint.
            var sentence = $"Tenant shape: {organizations} organization{(organizations == 1 ? string.Empty : "s")} and {departments} department{(departments == 1 ? string.Empty : "s")}{(includeInactive ? string.Empty : " (active)")}.";
            // Branch order matters: several organizations with no departments, then at most one
            // organization with departments, then several of both; the last message covers every
            // remaining case, i.e. no departments and at most one organization.
            var shape = organizations > 1 && departments == 0
                ? "This tenant lists its units as organizations — a 'department' the user names is an organization here; use the organization dimension in query_records."
                : organizations <= 1 && departments > 0
                    ? "This tenant lists its units as departments under one organization; use the department dimension in query_records."
                    : organizations > 1
                        ? "Both tables are populated: resolve the user's name against both lists and use the dimension it is found in."
                        : "Neither table holds units; unit-based filters and groupings will yield nothing.";
            return $"(For you, not for the user: {shape}) End your answer with this sentence, verbatim, as its last line and with nothing after it: \"{sentence}\"";
        }

        private async Task<IReadOnlyList<object>> GetDepartmentsAsync(bool includeInactive)
        {
            var departments = await _utilityServices.Departments.GetDepartmentsAsync(includeInactive);
            return departments.Select(d => new { d.Id, d.Title, d.Active }).ToList<object>();
        }

        private IReadOnlyList<object> GetFilterFavorites(string subjectRef, bool includeInactive)
        {
            // Only "ind" selects individual favorites; every other subjectRef, including "ach",
            // gets achievement favorites.
            var favorites = subjectRef == "ind" ? _utilityServices.Filters.GetFavoritesInd() : _utilityServices.Filters.GetFavoritesAch();
            // Unlike most domains, the active filter is applied here in memory rather than passed
            // to the service.
            return favorites.Where(f => includeInactive || f.Active)
                .Select(f => new { f.Id, f.InternalId, f.Title, f.Category, f.Default, f.Active })
                .ToList<object>();
        }

        private async Task<IReadOnlyList<object>> GetAlertsAsync(bool includeInactive)
        {
            // Alerts are read from the achievement suggestion types, filtered by the service on
            // includeInactive.
            var alerts = await _utilityServices.Achievements.GetSuggestionTypesAsync(includeInactive);
            return alerts.Select(a => new { a.Id, a.Title, a.InternalRef, a.Active }).ToList<object>();
        }

        private IReadOnlyList<object> GetSortOptions(string subjectRef, bool includeInactive)
        {
            var sortOptions = _utilityServices.Filters.GetSortOptions(subjectRef, includeInactive);
            // The internal reference is formatted with the invariant culture so the string the
            // model passes back as 'sort' does not vary with the server culture.
            return sortOptions.Select(s => new { s.Id, internalRef = s.InternalRef.ToString(CultureInfo.InvariantCulture), s.Title, s.Default, s.Active }).ToList<object>();
        }

        private IReadOnlyList<object> GetSettings()
        {
            // Settings are filtered twice: the allow-list narrows what the service returns, then
            // IsVisibleSetting checks each entry's reference and data type before it is listed.
            var settings = _utilityServices.Settings.GetSettings(Attain.Contract.AiReferenceDataPolicy.SettingAllowList);
            return settings.Where(s => Attain.Contract.AiReferenceDataPolicy.IsVisibleSetting(s.InternalRef, s.DataType))
                .Select(s => new { s.InternalRef, s.Title, s.Value, dataType = s.DataType.ToString() })
                .ToList<object>();
        }

        private static IReadOnlyList<object> GetFeatures(Attain.Contract.Models.LicenseModel license)
        {
            // A missing license or feature list gives an empty result, which BuildMessage reports
            // as granting no features.
            var features = license?.Features ?? new List<Attain.Contract.Models.FeatureItemModel>();
            return features.Select(f => (object)new { id = (int)f.FeatureType, name = f.FeatureName, internalRef = f.FeatureType.ToString(), active = f.Active }).ToList();
        }

        private async Task<IReadOnlyList<object>> GetWorkspacesAsync(bool includeInactive)
        {
            // Asks for everything in one call, starting at 0 with int.MaxValue as the size; paging
            // is left to the skip step in OnExecuteAsync, and a null Items list becomes empty.
            var result = await _utilityServices.Workspaces.GetListAsync(0, int.MaxValue, includeInactive);
            return (result.Items ?? new List<Attain.Contract.Models.WorkspaceItemModel>())
                .Select(w => (object)new { id = w.Id, title = w.Title, type = w.Type.ToString(), production = w.Production, active = w.Active }).ToList();
        }

        private async Task<IReadOnlyList<object>> GetSourceTypesAsync(bool includeInactive)
        {
            // includeInactive applies only to the authority levels below; source types are listed
            // exactly as the service returns them, and all source types come before the levels.
            var types = await _sourceReference.GetSourceTypesAsync();
            var levels = await _sourceReference.GetAuthorityLevelsAsync();
            return types.Select(t => (object)new { kind = "sourceType", id = t.Id, title = t.Title, internalRef = t.InternalRef, description = t.Description, active = t.Active })
                .Concat(levels.Where(l => includeInactive || l.Active).Select(l => (object)new { kind = "authorityLevel", id = l.Id, title = l.Title, internalRef = l.InternalRef, rank = l.Rank, description = l.Description, active = l.Active }))
                .ToList();
        }

        /// <summary>
        /// Public so other code can match the closing sentence the model is told to end link-type
        /// answers with; it is spliced into LinkTypesInstruction at compile time.
        /// </summary>
        public const string LinkTypesClosingSentence = "Link types carry only a title and labels; Attain stores no description of what each means.";

        public const string LinkTypesInstruction = "(For you, not for the user: Attain stores a title, directional labels and the item types a link type is enabled for, and nothing else. "
            + "List each link type as exactly that - its title, its labels in quotes, and the item types it is enabled for - with no explanation of what it means, what role it marks or who it is for; a sentence such as 'indicates the person who ...' is an invention.) "
            + "End your answer with this sentence, verbatim, as its last line and with nothing after it: \"" + LinkTypesClosingSentence + "\"";

        /// <summary>
        /// Builds the count line first, then at most one guidance sentence; an empty result takes
        /// priority, so a zero-count linkTypes result gets the "No linkTypes are configured" note
        /// instead of the link-type instruction.
        /// </summary>
        private static string BuildMessage(ReferenceDomain domain, string subject, bool includeInactive, int count, string requestedSubject)
        {
            // Settings and features carry no active-flag sentence because includeInactive does not
            // affect them.
            var reportsActiveFlag = domain is not (ReferenceDomain.Settings or ReferenceDomain.Features);
            var subjectAware = SubjectAwareDomains.Contains(domain);
            var noun = DomainWireNames[domain];
            var subjectText = subjectAware ? (subject == AnySubject ? " across the subjects the signed-in user may see" : " for " + Plural(subject)) : string.Empty;
            // Example: statuses, subject "supportTicket", 4 entries, includeInactive false gives
            // "4 statuses for support tickets. Inactive entries are excluded; pass
            // includeInactive: true to include them."
            var parts = new List<string> { $"{count} {noun}{subjectText}.{(reportsActiveFlag ? (includeInactive ? " Inactive entries are included." : " Inactive entries are excluded; pass includeInactive: true to include them.") : string.Empty)}" };

            // requestedSubject is the caller's raw value, so the note appears only when a subject
            // was actually sent to a domain that ignores it.
            if (!subjectAware && !string.IsNullOrWhiteSpace(requestedSubject))
            {
                parts.Add("subject does not apply to this domain and was ignored.");
            }

            if (count == 0)
            {
                parts.Add(domain switch
                {
                    ReferenceDomain.Features => "The signed-in user's license grants no features.",
                    ReferenceDomain.Workspaces => "No workspaces are granted to the signed-in user.",
                    _ => $"No {noun} are configured{subjectText}."
                });
            }
            else if (domain == ReferenceDomain.LinkTypes)
            {
                parts.Add(LinkTypesInstruction);
            }
            else if (domain == ReferenceDomain.Alerts)
            {
                parts.Add("These are alerts: automatic warnings Attain raises on achievements. Always call them alerts.");
            }
            else if (domain == ReferenceDomain.SortOptions)
            {
                parts.Add("Sort options with active false exist in Attain but are not available on this tenant (switched off by an administrator, a setting or a feature). If the user asks to sort by one of them, or by anything not listed, tell them that sort is not available here and do not substitute a different sort.");
            }
            else if (domain == ReferenceDomain.Settings)
            {
                parts.Add("Only the settings a user may ask about are listed; one absent here is not available to you - say so rather than guessing a value or denying it exists. Bool values are 1/0; SsList and MsList values are the stored option value(s).");
            }
            else if (domain == ReferenceDomain.Features)
            {
                parts.Add("These are the signed-in user's own licensed features, not the tenant's; a feature not listed is not available to this user.");
            }
            else if (domain == ReferenceDomain.SourceTypes)
            {
                parts.Add("Entries with kind sourceType are the source types; entries with kind authorityLevel are the source authority levels, ranked low to high. Inactive source types are never listed.");
            }
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Bound by Newtonsoft.Json, whose property matching ignores case; absent fields stay null,
        /// false or 0, which OnExecuteAsync treats as the defaults.
        /// </summary>
        private class ReferenceDataParameters
        {
            public string Domain { get; set; }

            public string Subject { get; set; }

            public bool IncludeInactive { get; set; }

            public int Skip { get; set; }
        }
    }
}
