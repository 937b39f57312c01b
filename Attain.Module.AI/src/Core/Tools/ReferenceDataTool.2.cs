/*
 * Answers the model's reference-data calls by reading one configured vocabulary through the
 * utility services and returning its entries as a paged envelope with a guidance message.
 * OnExecuteAsync parses the JSON arguments, resolves the domain through wire-name dictionaries
 * built from the enum, maps the subject to its short reference, and dispatches to one reader per
 * domain. Each reader returns its complete list. The list is then skipped by the requested offset
 * and handed, with its total count, to the base class's envelope serializer. For organizations and
 * departments the message also gets a tenant-shape summary, which may fetch the other unit table;
 * a bad domain or subject yields a small JSON error object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Chatbot;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools
{
    /// <summary>
    /// Exposes a tenant's own reference vocabulary — statuses, item types, link types, organizations, departments, filter
    /// favorites, alerts and sort options — as configured in that tenant's settings. Their ids, titles and internal
    /// references differ per tenant, so the assistant calls this tool to resolve the user's words into the exact
    /// internalRef or id to pass to other tools. Read-only configuration lookups.
    ///
    /// Statuses, item types, link types, filter favorites and sort options are read for a subject (achievement or
    /// individual). Organizations and departments ignore the subject and report the tenant shape, i.e. how many entries
    /// each of the two unit tables holds.
    /// </summary>
    [Export(typeof(IChatTool), DependencyScope.Scoped)]
    public class ReferenceDataTool : ChatToolBase
    {
        /// <summary>
        /// Format tag written into both the success envelope and the error metadata, so a caller
        /// sees the same format name either way.
        /// </summary>
        private const string Format = "ReferenceData";

        /// <summary>
        /// The vocabularies the tenant configures. The wire name of each member is its camelCase form, so the enum is
        /// the source of truth for the schema's enum and for rejection.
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
            /// <summary>
            /// A new member needs its own arm in the OnExecuteAsync switch; otherwise its wire name
            /// is accepted and then reaches the default arm, which throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            SortOptions
        }

        /// <summary>
        /// Wire name for each domain: a camelCase form of the member name, matching how the schema exposes it.
        /// </summary>
        private static readonly IReadOnlyDictionary<ReferenceDomain, string> DomainWireNames =
            Enum.GetValues<ReferenceDomain>().ToDictionary(domain => domain, ToWireName);

        /// <summary>
        /// Reverse lookup with a case-insensitive comparer, so "statuses", "Statuses" and
        /// "STATUSES" all resolve to the same domain. ToDictionary would throw during type
        /// initialization if two wire names ever differed only by case.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, ReferenceDomain> DomainsByWireName =
            DomainWireNames.ToDictionary(pair => pair.Value, pair => pair.Key, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The domains whose entries are read for a subject (achievements or individuals); for the others a supplied
        /// subject is ignored and the result says so.
        /// </summary>
        private static readonly HashSet<ReferenceDomain> SubjectAwareDomains = new()
        {
            ReferenceDomain.Statuses, ReferenceDomain.ItemTypes, ReferenceDomain.LinkTypes,
            ReferenceDomain.FilterFavorites, ReferenceDomain.SortOptions
        };

        /// <summary>
        /// Maps the subject names offered in the schema to the short references the core services
        /// take. Keys ignore case, and the argument is also lower-cased before lookup.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> Subjects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["achievement"] = "ach",
            ["individual"] = "ind"
        };

        /// <summary>
        /// The only route to the core services; every domain reader and the tenant-shape summary
        /// query through it.
        /// </summary>
        private readonly IUtilityServices _utilityServices;

        public ReferenceDataTool(ILog log, IUtilityServices utilityServices) : base(log)
        {
            // A null service is rejected at construction, so the readers need no null checks of
            // their own.
            _utilityServices = utilityServices ?? throw new ArgumentNullException(nameof(utilityServices));
        }

        public override string Name => "get_reference_data";

        /// <summary>
        /// This text is the model's only guidance for the tool. Its claims that sortOptions always
        /// includes inactive entries and that a subject applies only to some domains are enforced
        /// in OnExecuteAsync and BuildMessage, so change the code and this text together.
        /// </summary>
        public override string Description =>
            "Returns this tenant's own reference vocabulary from its configuration: statuses, item types, link types, "
            + "organizations, departments, filter favorites, alerts and sort options (domain). Values differ per tenant. "
            + "Organizations and departments are TWO separate unit tables and a tenant uses one or the other as its structure (one organization with many departments, or several organizations and no departments) — "
            + "a user saying 'department' or 'unit' may mean either, so read the tenant shape either domain reports and "
            + "resolve the name in the populated one before filtering or grouping by it in query_records (organization / department). "
            + "Values differ per tenant — never guess an id, "
            + "title or internal reference; look it up here. Before calling get_achievements with a sort, resolve the "
            + "user's phrase (e.g. \"by priority\") to a sortOptions entry and pass its internalRef as 'sort'; "
            + "sortOptions always lists its inactive entries, and when the phrase matches an inactive entry or none at all, "
            + "say that sort is not available — never substitute a different sort. Use the exact status titles returned "
            + "here when you name statuses. The individual favorites' internalId values are what get_individuals accepts "
            + "as filterFavoriteId; achievement favorites are listed for reference only. Link types are the ways people "
            + "and achievements can be connected; only their titles and labels are stored, so do not invent meanings. The "
            + "linkTypes and departments domains also name the LinkTypeId and DepartmentIds values that get_achievements "
            + "reports on each owner entry; if an id is not in the list, call again with includeInactive true. Alerts are the automatic warnings raised on achievements — "
            + "always call them alerts. Say \"item types\", never just \"types\". Inactive entries are left out "
            + "unless includeInactive is true (except sortOptions, which always includes them).";

        /// <summary>
        /// The domain and subject value lists come from DomainWireNames and Subjects, so adding an
        /// enum member or a subject updates the offered values without editing this object.
        /// </summary>
        public override object GetParametersSchema() =>
            new
            {
                type = "object",
                properties = new
                {
                    domain = new
                    {
                        type = "string",
                        enumeration = DomainWireNames.Values.ToArray(),
                        description = "The reference vocabulary to return (required). "
                            + "'statuses' - the tenant's configured statuses. "
                            + "'itemTypes' - the tenant's configured item types. "
                            + "'linkTypes' - the ways people and achievements can be linked (e.g. Owner, Contributor, Viewer). "
                            + "'organizations' - the tenant's organizations (one of two unit tables; the result says how many of each exist). "
                            + "'departments' - the tenant's departments (the other unit table). "
                            + "'filterFavorites' - the tenant's configured filter favorites (saved filter shortcuts). "
                            + "'alerts' - the automatic warnings Attain raises on achievements. "
                            + "'sortOptions' - the tenant's configured sort options."
                    },
                    subject = new
                    {
                        type = "string",
                        enumeration = Subjects.Keys.ToArray(),
                        description = "Applies to statuses, itemTypes, linkTypes, filterFavorites and sortOptions only, "
                            + "and is ignored for organizations, departments and alerts. Default 'achievement'."
                    },
                    includeInactive = new { type = "boolean", description = "If true, include inactive/disabled entries. Default false. Ignored for sortOptions, which always includes them." },
                    skip = new { type = "integer", description = "Number of entries to skip for paging; use metadata.nextSkip from a truncated result. Default 0." }
                },
                required = new[] { "domain" }
            };

        /// <summary>
        /// Reads the whole selected list before paging, so the reported total always counts every
        /// entry, not just the returned page.
        /// </summary>
        public override async Task<string> OnExecuteAsync(string arguments)
        {
            // Null arguments are treated as "{}", and a literal JSON null falls back to a default
            // parameter object; both then fail the domain check below. Malformed JSON is not
            // caught in this method and propagates out of it.
            var parameters = JsonConvert.DeserializeObject<ReferenceDataParameters>(arguments ?? "{}") ?? new ReferenceDataParameters();

            // The domain is trimmed before the case-insensitive lookup, so " LinkTypes " resolves
            // to LinkTypes. A null or unknown domain returns an error that lists every wire name.
            if (parameters.Domain == null || !DomainsByWireName.TryGetValue(parameters.Domain.Trim(), out var domain))
                return Error($"Unknown or missing domain '{parameters.Domain}'. Pass one of: {string.Join(", ", DomainWireNames.Values)}.");

            // A missing or blank subject defaults to "achievement". Any other value is trimmed and
            // lower-cased, which is also the form BuildMessage prints.
            var subjectName = string.IsNullOrWhiteSpace(parameters.Subject) ? "achievement" : parameters.Subject.Trim().ToLowerInvariant();
            // An unknown subject is rejected only for subject-aware domains. For organizations,
            // departments and alerts it passes through with subjectRef left null, which their
            // readers never use. For example, domain "alerts" with subject "team" still succeeds,
            // and the message notes that the subject was ignored.
            if (!Subjects.TryGetValue(subjectName, out var subjectRef) && SubjectAwareDomains.Contains(domain))
                return Error($"Unknown subject '{parameters.Subject}'. Pass one of: {string.Join(", ", Subjects.Keys)} (default achievement).");

            // sortOptions forces inactive entries on whatever the argument says, which also makes
            // the message report them as included.
            var includeInactive = parameters.IncludeInactive || domain == ReferenceDomain.SortOptions;

            // The default arm is reachable only through an enum member that has no arm here; the
            // dictionary lookup above admits nothing else.
            var all = domain switch
            {
                ReferenceDomain.Statuses => await GetStatusesAsync(subjectRef, includeInactive),
                ReferenceDomain.ItemTypes => await GetItemTypesAsync(subjectRef, includeInactive),
                ReferenceDomain.LinkTypes => await GetLinkTypesAsync(subjectRef, includeInactive),
                ReferenceDomain.Organizations => await GetOrganizationsAsync(includeInactive),
                ReferenceDomain.Departments => await GetDepartmentsAsync(includeInactive),
                ReferenceDomain.FilterFavorites => GetFilterFavorites(subjectRef, includeInactive),
                ReferenceDomain.Alerts => await GetAlertsAsync(includeInactive),
                ReferenceDomain.SortOptions => GetSortOptions(subjectRef, includeInactive),
                _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, "Unhandled reference domain.")
            };

            // A negative skip is clamped to 0. A skip past the end gives an empty page with the
            // true total, e.g. 12 statuses with skip 20 return no entries and a count of 12.
            var skip = Math.Max(0, parameters.Skip);
            var page = all.Skip(skip).ToList();
            // The message gets the full count rather than the page size, and the raw subject
            // argument so it can decide whether to add the "ignored" note.
            var message = BuildMessage(domain, subjectName, includeInactive, all.Count, parameters.Subject);
            // Only the two unit domains get the tenant-shape summary; it may cost one extra
            // service call for the other table.
            if (domain is ReferenceDomain.Organizations or ReferenceDomain.Departments)
                message += " " + await BuildTenantShapeAsync(domain, includeInactive, all.Count);
            return SerializeEnvelope(page, Format, all.Count, skip, message);
        }

        private static string ToWireName(ReferenceDomain domain)
        {
            var name = domain.ToString();
            // Lower-cases only the first character, so FilterFavorites becomes filterFavorites and
            // SortOptions becomes sortOptions. Enum member names are never empty, so name[0]
            // always exists.
            return char.ToLowerInvariant(name[0]) + name[1..];
        }

        /// <summary>
        /// Errors are a bare object with an error text and metadata.format, not the paged envelope,
        /// so they carry no count or skip.
        /// </summary>
        private static string Error(string message) =>
            JsonConvert.SerializeObject(new { error = message, metadata = new { format = Format } });

        private async Task<IReadOnlyList<object>> GetStatusesAsync(string subjectRef, bool includeInactive)
        {
            // The includeInactive flag is passed as the service's includeService argument.
            var statuses = await _utilityServices.CoreItems.GetStatusesAsync(subjectRef, includeService: includeInactive);
            return statuses.Select(s => (object)new
            {
                // The active, achieved, default and enabled flags are passed through as stored;
                // @default escapes the keyword so the JSON key is "default".
                id = s.Id,
                title = s.Title,
                internalRef = s.InternalRef,
                active = s.Active,
                achieved = s.Achieved,
                @default = s.Default,
                enabled = s.Enabled
            }).ToList();
        }

        private async Task<IReadOnlyList<object>> GetItemTypesAsync(string subjectRef, bool includeInactive)
        {
            var types = await _utilityServices.CoreItems.GetItemTypesAsync(subjectRef, includeInactive);
            return types.Select(t => (object)new
            {
                // The item type's InternalId is exposed under internalRef, so the key matches the
                // other domains.
                id = t.Id,
                title = t.Title,
                internalRef = t.InternalId,
                @default = t.Default,
                active = t.Active
            }).ToList();
        }

        /// <summary>
        /// Link types are read for every item type of the subject and united by link type id. Each entry lists the
        /// titles of the item types on which the link type is active; an entry is reported active only when there is
        /// at least one such item type.
        /// </summary>
        private async Task<IReadOnlyList<object>> GetLinkTypesAsync(string subjectRef, bool includeInactive)
        {
            // Keyed by link type id, so a link type returned for several item types appears once.
            // The model kept is the first one seen; the label list grows on every later
            // occurrence.
            var byId = new Dictionary<int, (Attain.Contract.Models.LinkTypeModel Model, List<string> ObservedLabels)>();
            // Item types with an id of 0 or below are skipped, and their link types are never
            // read. One includeInactive flag governs both the item-type read and each link-type
            // read.
            foreach (var type in (await _utilityServices.CoreItems.GetItemTypesAsync(subjectRef, includeInactive)).Where(t => t.Id > 0))
                foreach (var link in _utilityServices.Links.GetLinkTypes(type.Id, direction: 0, includeInactive: includeInactive))
                {
                    if (!byId.TryGetValue(link.Id, out var entry))
                    {
                        // The tuple is a value copy, but its list is a reference, so labels added
                        // through a later entry fetched by TryGetValue land in the stored list
                        // without writing the tuple back.
                        entry = (link, new List<string>());
                        byId[link.Id] = entry;
                    }
                    // Only item types with a title on which the link type is active are recorded.
                    if (link.Active && !string.IsNullOrEmpty(type.Title))
                        entry.ObservedLabels.Add(type.Title);
                }
            // Output is ordered by title. active is derived from the recorded item types, not from
            // the model's own flag: a link type active on "Project" and inactive on "Goal" reports
            // active true with participantTypes ["Project"].
            return byId.Values.OrderBy(v => v.Model.Title).Select(v => (object)new
            {
                // labels keeps the two linked titles with blanks and duplicates removed, so it has
                // zero, one or two entries. subject turns Subject2 into its long name.
                id = v.Model.Id,
                title = v.Model.Title,
                labels = new[] { v.Model.LinkedTitle1, v.Model.LinkedTitle2 }
                    .Where(l => !string.IsNullOrWhiteSpace(l)).Distinct().ToArray(),
                internalRef = v.Model.InternalId,
                subject = SubjectName(v.Model.Subject2),
                @default = v.Model.Default,
                active = v.ObservedLabels.Count > 0,
                participantTypes = v.ObservedLabels
            }).ToList();
        }

        /// <summary>
        /// Unknown references pass through unchanged, and a null reference falls to the discard arm
        /// and returns null.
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
            return organizations.Select(o => (object)new
            {
                id = o.Id,
                title = o.Title,
                active = o.Active
            }).ToList();
        }

        /// <summary>
        /// Summarizes how many organizations and departments the tenant has, so the assistant resolves a unit name
        /// against the table that holds data rather than guessing. The count already listed is reused for the
        /// requested domain; the other table is fetched.
        /// </summary>
        private async Task<String> BuildTenantShapeAsync(ReferenceDomain domain, Boolean includeInactive, Int32 listedCount)
        {
            // The count already listed is reused for the requested table. The other table is
            // fetched with the same includeInactive flag, so both counts apply the same filter.
            var organizations = domain == ReferenceDomain.Organizations
                ? listedCount
                : (await _utilityServices.Organizations.GetOrganizationsAsync(includeInactive)).Count;
            var departments = domain == ReferenceDomain.Departments
                ? listedCount
                : (await _utilityServices.Departments.GetDepartmentsAsync(includeInactive)).Count;
            // Pluralizes each noun separately and marks active-only counts, e.g. "Tenant shape: 1
            // organization and 3 departments (active)."
            var summary = $"Tenant shape: {organizations} organization{(organizations == 1 ? String.Empty : "s")} and {departments} department{(departments == 1 ? String.Empty : "s")}{(includeInactive ? String.Empty : " (active)")}.";
            // Checked in order: organizations with no departments means organizations; at most one
            // organization with departments means departments, including zero organizations; more
            // than one organization with departments means both. The only remaining case is zero
            // of each.
            var guidance = organizations > 0 && departments == 0
                ? "This tenant lists its units as organizations — a 'department' the user names is an organization here; use the organization dimension in query_records."
                : organizations <= 1 && departments > 0
                    ? "This tenant lists its units as departments under one organization; use the department dimension in query_records."
                    : organizations > 1
                        ? "Both tables are populated: resolve the user's name against both lists and use the dimension it is found in."
                        : "Neither table holds units; unit-based filters and groupings will yield nothing.";
            return summary + " " + guidance;
        }

        private async Task<IReadOnlyList<object>> GetDepartmentsAsync(bool includeInactive)
        {
            var departments = await _utilityServices.Departments.GetDepartmentsAsync(includeInactive);
            return departments.Select(d => (object)new
            {
                id = d.Id,
                title = d.Title,
                active = d.Active
            }).ToList();
        }

        /// <summary>
        /// Filter favorites are subject-scoped: the individual pool is returned for individuals, the achievement pool
        /// otherwise. Inactive favorites are left out unless requested.
        /// </summary>
        private IReadOnlyList<object> GetFilterFavorites(string subjectRef, bool includeInactive)
        {
            // Any subjectRef other than "ind", including "ach", reads the achievement pool. Both
            // pool reads are given null.
            var favorites = subjectRef == "ind"
                ? _utilityServices.Filters.GetFavoritesInd(null)
                : _utilityServices.Filters.GetFavoritesAch(null);
            // Inactive favorites are filtered here in memory rather than by the service, so the
            // same service call serves both settings.
            return favorites.Where(f => includeInactive || f.Active).Select(f => (object)new
            {
                id = f.Id,
                internalId = f.InternalId,
                title = f.Title,
                category = f.Category,
                @default = f.Default,
                active = f.Active
            }).ToList();
        }

        private async Task<IReadOnlyList<object>> GetAlertsAsync(bool includeInactive)
        {
            // The alerts domain is served by the achievement service's suggestion types, with
            // includeInactive passed through.
            var alerts = await _utilityServices.Achievements.GetSuggestionTypesAsync(includeInactive);
            return alerts.Select(a => (object)new
            {
                id = a.Id,
                title = a.Title,
                internalRef = a.InternalRef,
                active = a.Active
            }).ToList();
        }

        /// <summary>
        /// Sort options are the tenant's configured sort definitions for the subject. The returned internalRef is what
        /// get_achievements takes as its sort argument. Unlike the other domains, sortOptions always carries inactive
        /// entries, so the assistant can tell a sort that does not exist from one that is switched off.
        /// </summary>
        private IReadOnlyList<object> GetSortOptions(string subjectRef, bool includeInactive)
        {
            // includeInactive always arrives true here, because OnExecuteAsync forces it for this
            // domain.
            var sorts = _utilityServices.Filters.GetSortOptions(subjectRef, includeInactive);
            return sorts.Select(s => (object)new
            {
                // internalRef is formatted with the invariant culture so its text does not vary
                // with the server's culture; this string is what get_achievements takes as its
                // sort argument.
                id = s.Id,
                internalRef = s.InternalRef.ToString(CultureInfo.InvariantCulture),
                title = s.Title,
                @default = s.Default,
                active = s.Active
            }).ToList();
        }

        private static string BuildMessage(ReferenceDomain domain, string subject, bool includeInactive, int count, string requestedSubject)
        {
            var subjectAware = SubjectAwareDomains.Contains(domain);
            var domainName = DomainWireNames[domain];
            // Only subject-aware domains name the subject, e.g. "5 statuses for achievements.
            // Inactive entries are excluded; pass includeInactive: true to include them."
            var subjectNote = subjectAware ? $" for {subject}s" : string.Empty;

            var message = $"{count} {domainName}{subjectNote}. " +
                          (includeInactive ? "Inactive entries are included." : "Inactive entries are excluded; pass includeInactive: true to include them.");

            var notes = new List<string> { message };
            // Tests the raw argument, so even a valid "achievement" sent with the alerts domain
            // adds the ignored-subject note.
            if (!subjectAware && !string.IsNullOrWhiteSpace(requestedSubject))
                notes.Add("subject does not apply to this domain and was ignored.");
            // At most one extra note is added, and the empty note comes first: zero sort options
            // give "No sortOptions are configured for achievements." without the availability
            // note.
            if (count == 0)
                notes.Add($"No {domainName} are configured{subjectNote}.");
            else if (domain == ReferenceDomain.LinkTypes)
                notes.Add("Only titles and directional labels are configured; the system stores no further definition of what a link type means — do not invent one.");
            else if (domain == ReferenceDomain.Alerts)
                notes.Add("These are alerts: automatic warnings Attain raises on achievements. Always call them alerts.");
            else if (domain == ReferenceDomain.SortOptions)
                notes.Add("Sort options with active false exist in Attain but are not available on this tenant (switched off by an administrator, a setting or a feature). If the user asks to sort by one of them, or by anything not listed, tell them that sort is not available here and do not substitute a different sort.");

            // The notes are joined by spaces into one line, to which OnExecuteAsync may still
            // append the tenant shape.
            return string.Join(" ", notes);
        }

        /// <summary>
        /// Missing JSON fields keep the defaults null, false and 0. Newtonsoft matches property
        /// names without regard to case, so "includeInactive" binds to IncludeInactive.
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
