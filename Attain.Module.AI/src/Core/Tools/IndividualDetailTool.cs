/*
 * Answers the assistant's request to expand up to twenty individuals in depth. Each requested
 * section adds keys to that person's row: links, departments, attachments and proxies.
 * OnExecuteAsync first checks the JSON arguments and keeps only the people the user may see. It
 * then loads each requested section in batches for all of them. It runs one shared visibility
 * query for every person those sections mention and one for the linked achievements. It builds one
 * dictionary row per visible individual, trimming and paging each list, and adds guidance messages
 * that tell the assistant how to page and how to phrase counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract.Logging;
using Attain.Contract.Dtos;
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract;
using Attain.Contract;

namespace Attain.Module.AI.Core.Tools
{
    /// <summary>
    /// Expands one or more specific individuals by Id in depth: their links — linked individuals,
    /// the achievements through owned/contributed/viewing links, parent organizations —
    /// their departments, their files, and their proxies (the people who can act on their behalf,
    /// in both directions). The "deep dive" capability — the counterpart to get_individuals' "find" role.
    /// </summary>
    [Export(typeof(IChatTool), DependencyScope.Scoped)]
    public class IndividualDetailTool : DetailToolBase
    {
        /// <summary>Upper bound on individual ids accepted per call.</summary>
        const int MaxIds = 20;

        /// <summary>Default number of linked individuals listed per individual in the links section.</summary>
        const int DefaultLinkedIndividualsPerIndividual = 20;

        /// <summary>Hard ceiling on linked individuals listed per individual, whatever the caller asks for.</summary>
        const int MaxLinkedIndividualsPerIndividual = 100;

        /// <summary>Default number of linked achievements listed per individual in the links section.</summary>
        const int DefaultLinkedAchievementsPerIndividual = 20;

        /// <summary>Hard ceiling on linked achievements listed per individual, whatever the caller asks for.</summary>
        const int MaxLinkedAchievementsPerIndividual = 100;

        /// <summary>Default number of attachments listed per individual in the attachments section.</summary>
        const int DefaultAttachmentsPerIndividual = 20;

        /// <summary>Hard ceiling on attachments listed per individual, whatever the caller asks for.</summary>
        const int MaxAttachmentsPerIndividual = 100;

        /// <summary>Hard ceiling on attachments skip + take together — the maximum attachment window.</summary>
        const int MaxAttachmentsWindow = 500;

        /// <summary>Default number of people listed per individual in each proxies-section list (actsFor, actedForBy).</summary>
        const int DefaultProxiesPerIndividual = 20;

        /// <summary>Hard ceiling on people listed per proxies-section list, whatever the caller asks for.</summary>
        const int MaxProxiesPerIndividual = 100;

        /// <summary>
        /// Largest number of proxy targets still checked id-by-id for visibility; beyond it the
        /// open-people universe is used instead.
        /// </summary>
        const int MaxProxyTargetsInPeopleTrim = 500;

        /// <summary>The detail sections this tool supports.</summary>
        static readonly string[] KnownSections = { "links", "departments", "attachments", "proxies" };

        /// <summary>Achievement groups in priority order, keyed by the <see cref="IndLinksResultModel"/> group tags, each with its neutral role.</summary>
        static readonly (string Group, string Role)[] AchievementGroups =
        {
            ("owned", "owner"),
            ("contributed", "contributor"),
            ("viewing", "viewer"),
        };
        /// <summary>
        /// Shared entry point to the individuals, attachments, accounts, security and filter
        /// services. Every batch and visibility query in OnExecuteAsync goes through it.
        /// </summary>
        readonly IUtilityServices _utilityServices;
        /// <summary>
        /// Used only for the account feature check that gates the attachments section.
        /// </summary>
        readonly IAccountContextService _accountContextService;

        /// <summary>
        /// The tool name the assistant calls; the role text in Description points to
        /// get_individuals and get_achievements by their names.
        /// </summary>
        public override string Name => "get_individual_detail";

        /// <summary>
        /// Text the assistant reads to choose and call the tool. It names the row keys that
        /// OnExecuteAsync writes (linkedIndividualsTotal, actsForNextSkip and so on), so renaming a
        /// key means changing both places.
        /// </summary>
        public override string Description =>
            "Expands one or more specific individuals in depth (\"tell me about <person>\"). " +
            "Use get_individuals to find people and resolve their ids first — never guess ids; use get_achievements to list achievements across many people; " +
            "use this tool to expand a person. Individuals the user is not allowed to see are silently omitted from the result. " +
            "Supported sections: " +
            "'links' — who and what the person is linked to: 'linkedIndividuals' (managers, direct reports and other linked people, each with 'name' and 'linkType', the link label exactly as configured, such as Manager or Direct Report — quote it as given; 'inactive' true marks an inactive individual), 'linkedAchievements' (one list, owners first, each achievement with 'title', 'status', 'linkType' and 'role': owner for owner-level links such as Owner or Accountable, contributor or viewer), 'linkedAchievementsByRole' ('owner', 'contributor' and 'viewer' counts) and 'organizations'; " +
            "'departments' — the departments the person belongs to ('inactive' true marks an inactive department); " +
            "'attachments' — the files, SharePoint files and hyperlinks on the person, newest upload first, each with 'title', 'type' (file, sharepoint or link), 'fileType' (the file extension), 'sizeBytes' (as recorded at upload; absent for links and when no size was recorded), 'url' (links only), 'uploadedBy' and 'uploadedAt' (the original upload, yyyy-MM-dd HH:mm UTC). A file's contents are not returned here. As on the individual's page, attachments are listed only for the user themself and the people they manage; for anyone else the attachments keys are absent. " +
            "'proxies' — who can act on whose behalf (proxy): 'actsFor' lists the people this person can act for, i.e. act on their behalf; 'actedForBy' lists the people who can act on this person's behalf; each person with 'indId' and 'name'. " +
            "Linked individuals, linked achievements and both proxies lists list only the people and achievements that the user can see, and every total counts only those: when none are listed, say there are none that the user can see, never that none exist, and never call the listed ones the only ones. " +
            "LINKED INDIVIDUALS, LINKED ACHIEVEMENTS, ATTACHMENTS AND THE PROXIES LISTS ARE PAGED PER INDIVIDUAL: each reports '<list>Total', '<list>Skip', '<list>Shown', '<list>HasMore' and '<list>NextSkip' (lists: linkedIndividuals, linkedAchievements, attachments, actsFor, actedForBy); when a list's HasMore is true, call this tool again for that id with the list's skip argument set to its NextSkip. " +
            "Organizations and departments come in full with 'organizationsTotal' and 'departmentsTotal'. State counts from the totals — never infer them from how many came back. " +
            "Do NOT use metadata.truncated or metadata.nextSkip to page these lists — those page the INDIVIDUAL list. " +
            $"Maximum {MaxIds} individual ids per call; if metadata.truncated is true, call again with the remaining ids.";

        /// <summary>
        /// Rejects a null utilityServices or accountContextService at construction, so later calls
        /// need no null checks on either.
        /// </summary>
        public IndividualDetailTool(ILog log, IUtilityServices utilityServices, IAccountContextService accountContextService) : base(log, utilityServices)
        {
            // A reference is kept here as well as being passed to the base constructor, because
            // the batch queries below use it directly.
            _utilityServices = utilityServices ?? throw new ArgumentNullException(nameof(utilityServices));
            _accountContextService = accountContextService ?? throw new ArgumentNullException(nameof(accountContextService));
        }

        /// <summary>
        /// Suggestion text given to the base class when an item is oversized; it names the
        /// per-individual caps and the include list the caller can lower.
        /// </summary>
        protected override string OversizedItemHint =>
            "Instead, ask for less of each individual: lower linkedIndividualsPerIndividual, linkedAchievementsPerIndividual, " +
            "attachmentsPerIndividual or proxiesPerIndividual, or leave sections out of include.";

        /// <summary>
        /// JSON schema for the arguments. The include descriptions use KnownSections by position (0
        /// links, 2 attachments, 3 proxies), so reordering that array changes the wording and the
        /// enum together.
        /// </summary>
        public override object GetParametersSchema() => new
        {
            type = "object",
            properties = new
            {
                ids = new { type = "array", items = new { type = "integer" }, description = $"The individual ids to expand (required, 1-{MaxIds}). Resolve ids via get_individuals first; never guess ids." },
                include = new { type = "array", items = new { type = "string", @enum = KnownSections }, description = $"The detail sections to include (required). Supported: '{KnownSections[0]}', '{KnownSections[1]}', '{KnownSections[2]}', '{KnownSections[3]}'. A section that is not requested is absent from each item." },
                linkedIndividualsPerIndividual = new { type = "integer", description = $"Maximum linked individuals per individual in the '{KnownSections[0]}' section. Default {DefaultLinkedIndividualsPerIndividual}, maximum {MaxLinkedIndividualsPerIndividual}." },
                linkedIndividualsSkip = new { type = "integer", description = $"Number of linked individuals to skip per individual. Default 0. To read the next page, pass the item's 'linkedIndividualsNextSkip'." },
                linkedAchievementsPerIndividual = new { type = "integer", description = $"Maximum linked achievements (owned, contributed and viewed together) per individual in the '{KnownSections[0]}' section. Default {DefaultLinkedAchievementsPerIndividual}, maximum {MaxLinkedAchievementsPerIndividual}." },
                linkedAchievementsSkip = new { type = "integer", description = $"Number of linked achievements to skip per individual. Default 0. To read the next page, pass the item's 'linkedAchievementsNextSkip'." },
                attachmentsPerIndividual = new { type = "integer", description = $"Maximum attachments per individual in the '{KnownSections[2]}' section, newest upload first. Default {DefaultAttachmentsPerIndividual}, maximum {MaxAttachmentsPerIndividual}." },
                attachmentsSkip = new { type = "integer", description = $"Number of attachments to skip per individual, newest upload first. Default 0. To read the next page, pass the item's 'attachmentsNextSkip'. attachmentsSkip + attachmentsPerIndividual may not exceed {MaxAttachmentsWindow}." },
                proxiesPerIndividual = new { type = "integer", description = $"Maximum people per individual in each list of the '{KnownSections[3]}' section (actsFor, actedForBy). Default {DefaultProxiesPerIndividual}, maximum {MaxProxiesPerIndividual}." },
                actsForSkip = new { type = "integer", description = $"Number of people to skip per individual in 'actsFor'. Default 0. To read the next page, pass the item's 'actsForNextSkip'." },
                actedForBySkip = new { type = "integer", description = $"Number of people to skip per individual in 'actedForBy'. Default 0. To read the next page, pass the item's 'actedForByNextSkip'." },
            },
            required = new[] { "ids", "include" }
        };

        /// <summary>
        /// Returns a serialized JSON string in every case: an error object for bad arguments, or
        /// the envelope with one row per visible individual.
        /// </summary>
        public override async Task<string> OnExecuteAsync(string arguments)
        {
            // A null arguments string is parsed as an empty object, and a JSON null literal falls
            // back to a fresh DetailParameters, so every later step sees a non-null parameters
            // object.
            var parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<DetailParameters>(arguments ?? "{}") ?? new DetailParameters();
            // Drops zero and negative ids, removes duplicates and keeps the first MaxIds. For
            // example, [3, -1, 3, 0, 7] becomes [3, 7]; with 25 distinct ids, the last 5 are never
            // read.
            var ids = (parameters.Ids ?? Array.Empty<int>()).Where(id => id > 0).Distinct().Take(MaxIds).ToArray();

            // Rejects the call before any query when no valid ids remain.
            if (ids.Length == 0)
            {
                // The error replies here and below carry only a tool tag in metadata, with no
                // items.
                return Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    error = $"No individual ids provided. Pass 1-{MaxIds} individual ids (resolve them via get_individuals first).",
                    metadata = new { tool = "IndividualDetail" },
                });
            }

            // Section names are trimmed, lower-cased and deduplicated, so [" Links ", "LINKS",
            // null, ""] becomes ["links"].
            var requested = (parameters.Include ?? Array.Empty<string>())
                .Select(s => s?.Trim().ToLowerInvariant()).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();
            // Unknown names are reported only in the no-supported-section error; alongside a
            // supported section they are silently ignored.
            var unknown = requested.Except(KnownSections).ToArray();
            // Each flag decides whether that section's batch query runs at all; a section left out
            // adds no keys to any row.
            bool wantLinks = requested.Contains("links");
            bool includeDepartments = requested.Contains("departments");
            bool includeAttachments = requested.Contains("attachments");
            bool includeProxies = requested.Contains("proxies");

            // The call fails only when none of the four sections is requested, even if the include
            // list was not empty.
            if (!wantLinks && !includeDepartments && !includeAttachments && !includeProxies)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    error = $"No supported section requested. Supported sections: {string.Join(", ", KnownSections)}." +
                        (unknown.Length > 0 ? $" Unknown sections ignored: {string.Join(", ", unknown)}." : ""),
                    metadata = new { tool = "IndividualDetail" },
                });
            }

            // Each per-individual cap goes to ResolveCap with its default and its ceiling, so a
            // caller's oversized request is held to the ceiling named in the schema.
            var linkedIndividualsPerIndividual = ResolveCap(parameters.LinkedIndividualsPerIndividual, DefaultLinkedIndividualsPerIndividual, MaxLinkedIndividualsPerIndividual);
            // A null or negative skip becomes 0, because a lifted comparison with null is false.
            // Each list keeps its own skip, so the lists page independently.
            var linkedIndividualsSkip = parameters.LinkedIndividualsSkip > 0 ? parameters.LinkedIndividualsSkip.Value : 0;
            var linkedAchievementsPerIndividual = ResolveCap(parameters.LinkedAchievementsPerIndividual, DefaultLinkedAchievementsPerIndividual, MaxLinkedAchievementsPerIndividual);
            var linkedAchievementsSkip = parameters.LinkedAchievementsSkip > 0 ? parameters.LinkedAchievementsSkip.Value : 0;
            var attachmentsPerIndividual = ResolveCap(parameters.AttachmentsPerIndividual, DefaultAttachmentsPerIndividual, MaxAttachmentsPerIndividual);
            var attachmentsSkip = parameters.AttachmentsSkip > 0 ? parameters.AttachmentsSkip.Value : 0;
            var proxiesPerIndividual = ResolveCap(parameters.ProxiesPerIndividual, DefaultProxiesPerIndividual, MaxProxiesPerIndividual);
            // The two proxy lists share one page size but have separate skips, so the caller can
            // page actsFor without moving actedForBy.
            var actsForSkip = parameters.ActsForSkip > 0 ? parameters.ActsForSkip.Value : 0;
            var actedForBySkip = parameters.ActedForBySkip > 0 ? parameters.ActedForBySkip.Value : 0;

            // The window is checked only when attachments are requested. For example, skip 490
            // with 20 per individual reaches 510, over 500, and the call fails instead of
            // returning a partial page.
            if (includeAttachments && attachmentsSkip + attachmentsPerIndividual > MaxAttachmentsWindow)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    error = $"attachmentsSkip {attachmentsSkip} with attachmentsPerIndividual {attachmentsPerIndividual} " +
                        $"reaches past the maximum attachment window of {MaxAttachmentsWindow}. " +
                        "Attachments beyond that window cannot be listed.",
                    metadata = new { tool = "IndividualDetail" },
                });
            }

            // The requested individuals the user may see — inaccessible or unknown ids drop out.
            var visible = TrimToVisiblePeople(ids);

            // No visible person means no further queries; the reply is an empty item list with an
            // explanatory message.
            if (visible.Count == 0)
                return SerializeEnvelope(Array.Empty<object>(), "IndividualDetail", 0, 0,
                    "No matching individuals were found. The ids may not exist or may not be accessible to this user.");

            // A failed connection query must abort the call; swallowing it would serialize a
            // misleading "no links" result.
            var visibleIds = visible.Select(i => i.Id).ToArray();
            // Each batch query is keyed by individual id and covers all visible ids at once. A
            // section that was not requested stays null, which later code uses as "section
            // absent".
            var linksByInd = wantLinks ? await _utilityServices.Individuals.GetIndividualLinksBatchAsync(visibleIds) : null;
            var departmentsByInd = includeDepartments ? await _utilityServices.Individuals.GetIndividualDepartmentsBatchAsync(visibleIds) : null;

            // Attachments are gated by the feature and by the user being allowed to see the
            // individual's attachments; individuals failing that gate are absent from the listing.
            var attachmentsEnabled = includeAttachments && _accountContextService.HasFeature(44);
            // Collects the ids whose attachments the user may see. Only these are passed to the
            // attachment batch, and the difference from visible.Count feeds the not-allowed
            // message.
            var attachmentIds = new List<int>();
            if (attachmentsEnabled)
            {
                // One security lookup per visible id, awaited in turn; with at most MaxIds ids
                // this is at most twenty calls.
                foreach (var id in visibleIds)
                {
                    var security = await _utilityServices.Security.GetSecuritySettingsAsync(id, "ind");
                    if (security.CanSeeIndAttachments) attachmentIds.Add(id);
                }
            }

            // Stays null when no id passes the gate, so no row receives attachment keys. Paging is
            // applied inside the batch call with the resolved page size and skip.
            var attachmentsByInd = attachmentIds.Count > 0
                ? await _utilityServices.Attachments.GetIndividualAttachmentsBatchAsync(attachmentIds.ToArray(), attachmentsPerIndividual, attachmentsSkip)
                : null;

            // Only the requested individuals' targets and actors are needed. With targets over the
            // per-id visibility cap the open-people universe serves instead; for higher roles or
            // any-target proxies the open-people universe is exactly what the user can see. Every
            // returned person is then re-verified for visibility and the lists are trimmed and paged per id.
            var proxyTargetsByInd = includeProxies ? await _utilityServices.Accounts.GetProxyTargetsBatchAsync(visibleIds) : null;
            // Like the targets, the actors are loaded only when proxies are requested; both maps
            // are keyed by the requested individual's id.
            var proxyActorsByInd = includeProxies ? await _utilityServices.Accounts.GetProxyActorsBatchAsync(visibleIds) : null;
            // Gathers every person id the rows may show, so that one visibility query covers them
            // all. These are linked individuals, proxy targets from lists of at most
            // MaxProxyTargetsInPeopleTrim, and all proxy actors. Larger target lists are left out
            // here and resolved against the open-people universe instead.
            var linkedPeople = (linksByInd?.Values.SelectMany(l => l.Individuals).Select(l => l.IndId) ?? Enumerable.Empty<int>())
                .Concat(proxyTargetsByInd?.Values.Where(t => t.TargetIds.Count <= MaxProxyTargetsInPeopleTrim).SelectMany(t => t.TargetIds) ?? Enumerable.Empty<int>())
                .Concat(proxyActorsByInd?.Values.SelectMany(a => a) ?? Enumerable.Empty<int>())
                .Distinct().ToArray();
            // Becomes an id lookup so each row can both test visibility and take the display row
            // of a linked person, target or actor.
            var visibleLinkedPeople = linkedPeople.Length > 0 ? TrimToVisiblePeople(linkedPeople).ToDictionary(i => i.Id) : new Dictionary<int, SqlIndItemDto>();

            // Linked achievement ids across all individuals are deduplicated so one accessibility
            // query serves the whole batch.
            var linkedAchievementIds = linksByInd?.Values.SelectMany(l => l.Achievements).Select(l => l.AchId).Distinct().ToArray() ?? Array.Empty<int>();
            var visibleLinked = linkedAchievementIds.Length > 0
                ? TrimToAccessibleAchievements(linkedAchievementIds).ToDictionary(a => a.Id)
                : new Dictionary<int, SqlAchItemDto>();

            // The lists too big to check id-by-id (any-target proxies, or more targets than the
            // per-id cap) take the open-individuals universe — exactly what the user can see.
            // It is fetched only when such a list exists.
            var unreachableWideTargets = proxyTargetsByInd != null
                && proxyTargetsByInd.Values.Any(t => t.CanActForEveryone || t.TargetIds.Count > MaxProxyTargetsInPeopleTrim);
            // The unfiltered open-people query runs only when some target list is marked
            // any-target or exceeds the cap. Otherwise both this list and its lookup are empty and
            // match nothing.
            var visibleOpenPeople = unreachableWideTargets ? VisibleOpenPeople() : new List<SqlIndItemDto>();
            var visibleOpenPeopleById = visibleOpenPeople.ToDictionary(p => p.Id);

            // Rows follow the order in which the visibility query returned the individuals, not
            // the order of the ids argument.
            var items = visible.Select(ind =>
            {
                var row = new Dictionary<string, object?>
                {
                    ["indId"] = ind.Id,
                    ["name"] = ind.Title,
                    ["status"] = ind.StatusTitle,
                };
                // The flag is written only for individuals whose status is not open, so active
                // people carry no inactive key instead of false.
                if (!ind.StatusOpen) row["inactive"] = true;

                // With no links entry for this id, the row gets no links keys at all, not even
                // empty lists.
                if (linksByInd != null && linksByInd.TryGetValue(ind.Id, out var links))
                {
                    // When the account has linked individuals turned off, the linkedIndividuals
                    // keys are left out and BuildLinksMessage explains why.
                    if (links.LinkedIndividualsEnabled)
                    {
                        // Keeps the link order from the batch and drops people the user cannot
                        // see, so the total counts only visible links.
                        var visibleLinks = links.Individuals.Where(l => visibleLinkedPeople.ContainsKey(l.IndId)).ToList();
                        // Pages the visible links. For example, 45 visible links with skip 20 and
                        // page size 20 show entries 21 to 40.
                        var pageLinks = visibleLinks.Skip(linkedIndividualsSkip).Take(linkedIndividualsPerIndividual)
                            .Select(l => ToLinkedIndividualItem(l, visibleLinkedPeople[l.IndId])).ToList();
                        // Continuing that example, 20 + 20 = 40 < 45, so more remain. With skip 40
                        // only 5 come back, and 45 is not less than 45, so paging stops.
                        bool linkedIndividualsHasMore = linkedIndividualsSkip + pageLinks.Count < visibleLinks.Count;
                        row["linkedIndividuals"] = pageLinks;
                        row["linkedIndividualsTotal"] = visibleLinks.Count;
                        row["linkedIndividualsSkip"] = linkedIndividualsSkip;
                        row["linkedIndividualsShown"] = pageLinks.Count;
                        row["linkedIndividualsHasMore"] = linkedIndividualsHasMore;
                        // NextSkip is the first unshown index (40 in the example) and is set to
                        // null once nothing remains, so a caller can pass it back unchanged.
                        row["linkedIndividualsNextSkip"] = linkedIndividualsHasMore ? linkedIndividualsSkip + pageLinks.Count : (int?)null;
                    }

                    // Owners first, then contributors, then viewers; within a group by status order,
                    // latest end date, title, then id.
                    if (links.LinkedAchievementsEnabled)
                    {
                        // Drops links whose group is not owned, contributed or viewing, and
                        // achievements the user cannot access. An achievement linked under two
                        // groups appears once for each link.
                        var achievements = VisibleLinkedAchievements(links.Achievements, visibleLinked);
                        // Paging works as for linked individuals but runs over the ordered list,
                        // so owners always fill the first pages.
                        var pageAchievements = achievements.Skip(linkedAchievementsSkip).Take(linkedAchievementsPerIndividual)
                            .Select(ToLinkedAchievementItem).ToList();
                        // HasMore is measured against the full visible list, the same way as for
                        // linked individuals.
                        bool linkedAchievementsHasMore = linkedAchievementsSkip + pageAchievements.Count < achievements.Count;
                        row["linkedAchievements"] = pageAchievements;
                        row["linkedAchievementsTotal"] = achievements.Count;
                        row["linkedAchievementsSkip"] = linkedAchievementsSkip;
                        row["linkedAchievementsShown"] = pageAchievements.Count;
                        row["linkedAchievementsHasMore"] = linkedAchievementsHasMore;
                        row["linkedAchievementsNextSkip"] = linkedAchievementsHasMore ? linkedAchievementsSkip + pageAchievements.Count : (int?)null;
                        // Counts roles over the whole visible list, not the page, and always
                        // writes all three keys. Three owned and five viewed links give owner 3,
                        // contributor 0 and viewer 5.
                        row["linkedAchievementsByRole"] = AchievementGroups.ToDictionary(g => g.Role, g => achievements.Count(l => l.Role == g.Role));
                    }

                    // Organizations are neither checked for visibility nor paged; the whole list
                    // is returned with its count.
                    var orgs = links.Organizations.Select(o => new LinkedOrgItem { OrgId = o.OrgId, Title = o.Title }).ToList();
                    row["organizations"] = orgs;
                    row["organizationsTotal"] = orgs.Count;
                }

                // Unlike links, departments are written for every row once requested. A missing
                // entry gives an empty list with departmentsTotal 0.
                if (departmentsByInd != null)
                {
                    departmentsByInd.TryGetValue(ind.Id, out var departments);
                    // An active department gets a null Inactive, which its JSON attribute omits,
                    // so only inactive ones carry the flag.
                    var departmentItems = (departments ?? Array.Empty<IndDepartmentItemModel>()).Select(d => new DepartmentItem
                    {
                        DepartmentId = d.DepartmentId, Title = d.Title, Inactive = d.Active ? null : true,
                    }).ToList();
                    row["departments"] = departmentItems;
                    row["departmentsTotal"] = departmentItems.Count;
                }

                // Attachment keys appear only when the id passed the security gate, the batch
                // returned an entry for it and that entry is enabled.
                if (attachmentsByInd != null && attachmentsByInd.TryGetValue(ind.Id, out var attachments) && attachments.Enabled)
                {
                    // Items arrive already paged by the batch call, so no Skip or Take is applied
                    // here.
                    var pageDtos = attachments.Items.Select(a => ToAttachmentItem(a)).ToList();
                    int attachmentsTotal = attachments.Total;
                    // The total comes from the service rather than the page size. For example,
                    // total 30 with skip 20 and 10 shown gives 30 < 30, which is false, so no more
                    // remain.
                    bool attachmentsHasMore = attachmentsSkip + pageDtos.Count < attachmentsTotal;
                    row["attachments"] = pageDtos;
                    row["attachmentsTotal"] = attachmentsTotal;
                    row["attachmentsSkip"] = attachmentsSkip;
                    row["attachmentsShown"] = pageDtos.Count;
                    row["attachmentsHasMore"] = attachmentsHasMore;
                    row["attachmentsNextSkip"] = attachmentsHasMore ? attachmentsSkip + pageDtos.Count : (int?)null;
                }

                // Both maps are non-null only when proxies were requested. Rows then always carry
                // both lists, empty when the person has no proxy data.
                if (proxyTargetsByInd != null && proxyActorsByInd != null)
                {
                    proxyTargetsByInd.TryGetValue(ind.Id, out var targets);
                    proxyActorsByInd.TryGetValue(ind.Id, out var actors);
                    // An id missing from the targets map is treated as having no targets.
                    var allTargets = targets?.TargetIds ?? Array.Empty<int>();

                    // Targets over the per-id cap are checked against the open-individuals universe;
                    // the rest against the people already verified above.
                    var visibleTargets = allTargets.Count > MaxProxyTargetsInPeopleTrim ? visibleOpenPeopleById : visibleLinkedPeople;
                    // Any-target proxies list every open individual but themself (only those with an
                    // active account unless no-account targets are allowed).
                    var canActFor = targets != null && targets.CanActForEveryone
                        ? visibleOpenPeople.Where(p => p.Id != ind.Id && (targets.NoAccountTargetsAllowed || (p.AccountId.HasValue && p.AccountActive == true))).ToList()
                        : allTargets.Where(visibleTargets.ContainsKey).Select(id => visibleTargets[id]).ToList();
                    // Every actor id was added to the shared visibility query, so checking against
                    // visibleLinkedPeople keeps exactly the actors the user can see.
                    var actedForBy = (actors ?? Array.Empty<int>()).Where(visibleLinkedPeople.ContainsKey).Select(id => visibleLinkedPeople[id]).ToList();

                    // The same page-and-report steps run for both lists, and the prefix becomes
                    // the start of each key, such as actsForTotal or actedForByNextSkip.
                    foreach (var (prefix, source, skip) in new[] { ("actsFor", canActFor, actsForSkip), ("actedForBy", actedForBy, actedForBySkip) })
                    {
                        // Both lists share the page size but use their own skip.
                        var page = source.Skip(skip).Take(proxiesPerIndividual)
                            .Select(p => new ProxyPersonItem { IndId = p.Id, Name = p.Title }).ToList();
                        // HasMore and NextSkip follow the same arithmetic as the link lists,
                        // counted against this list's visible total.
                        var hasMore = skip + page.Count < source.Count;
                        row[prefix] = page;
                        row[prefix + "Total"] = source.Count;
                        row[prefix + "Skip"] = skip;
                        row[prefix + "Shown"] = page.Count;
                        row[prefix + "HasMore"] = hasMore;
                        row[prefix + "NextSkip"] = hasMore ? skip + page.Count : (int?)null;
                    }
                }

                // Each row is a plain dictionary, so sections that were not requested or not
                // allowed leave no keys behind.
                return row;
            }).ToList();

            // Messages are collected only for the sections requested; linksByInd is non-null
            // exactly when links were asked for.
            var messages = new List<string?>();
            if (linksByInd != null) messages.Add(BuildLinksMessage(linksByInd, items));
            if (includeProxies) messages.Add(BuildProxiesMessage(items));
            // The not-allowed count is the visible individuals that failed the security gate. For
            // example, 5 visible individuals with 2 passing gives 3. The with-more count is rows
            // whose attachmentsHasMore is true.
            if (includeAttachments) messages.Add(BuildAttachmentsMessage(attachmentsEnabled, attachmentsByInd, visible.Count - attachmentIds.Count,
                items.Count(i => i.TryGetValue("attachmentsHasMore", out var more) && more is bool b && b)));
            // Sections that had nothing to report returned null, and OfType drops those before
            // joining.
            var message = messages.OfType<string>().ToList();

            // The message is null when no section produced text, so the envelope carries no empty
            // message.
            return SerializeEnvelope(items, "IndividualDetail", visible.Count, 0, message.Count == 0 ? null : string.Join(" ", message));
        }

        /// <summary>The individuals among <paramref name="ids"/> that the user may see.</summary>
        List<SqlIndItemDto> TrimToVisiblePeople(int[] ids)
        {
            // Uses every Individual status and no time-range restriction beyond
            // GetRangePoints(true), and passes the ids as LinkedIndividualsIds to narrow the
            // query.
            var filterModel = new FilterModel
            {
                Statuses = _utilityServices.Filters.GetCachedStatuses().Where(s => s.SubjectTitle == "Individual").ToList(),
                RangePoints = _utilityServices.Filters.GetRangePoints(true),
                LinkedIndividualsIds = ids,
            };
            // The range 0 to int.MaxValue asks for every matching row in one page; the total count
            // output is discarded, and a null result becomes an empty list.
            return _utilityServices.Security.IndListQuery(out _, filterModel, 0, int.MaxValue, true)?.ToList() ?? new List<SqlIndItemDto>();
        }

        /// <summary>Open individuals the user may see — the universe an administrator acts for.</summary>
        List<SqlIndItemDto> VisibleOpenPeople()
        {
            // Unlike TrimToVisiblePeople, this query keeps only active Individual statuses and has
            // no id filter, so it returns every person the user can see.
            var filterModel = new FilterModel
            {
                Statuses = _utilityServices.Filters.GetCachedStatuses().Where(s => s.SubjectTitle == "Individual" && s.Active).ToList(),
                RangePoints = _utilityServices.Filters.GetRangePoints(true),
            };
            // Keeps only open rows on top of the status filter, so inactive people never appear in
            // any-target or over-cap proxy lists.
            return _utilityServices.Security.IndListQuery(out _, filterModel, 0, int.MaxValue, true)?.Where(p => p.StatusOpen).ToList() ?? new List<SqlIndItemDto>();
        }

        /// <summary>
        /// The achievement links the user may see, owners first, then contributors, then viewers;
        /// within a group by status order, latest end date, title, then id. Each tuple carries the link-level role.
        /// </summary>
        static List<(SqlAchItemDto Ach, string Role, string? LinkType)> VisibleLinkedAchievements(IEnumerable<IndLinkedAchievementItemModel> links, IReadOnlyDictionary<int, SqlAchItemDto> visibleLinked) =>
            links.Select(l => (l, Group: Array.FindIndex(AchievementGroups, g => g.Group == l.Group))).Where(l => l.Group >= 0 && visibleLinked.ContainsKey(l.l.AchId))
                .Select(l => (Ach: visibleLinked[l.l.AchId], Priority: l.Group, Role: AchievementGroups[l.Group].Role, l.l.LinkType))
                .OrderBy(l => l.Priority).ThenBy(l => l.Ach.StatusOrder).ThenByDescending(l => l.Ach.EndDate)
                .ThenBy(l => l.Ach.Title, StringComparer.Ordinal).ThenBy(l => l.Ach.Id)
                .Select(l => (l.Ach, l.Role, l.LinkType)).ToList();

        /// <summary>Shapes one linked-achievement tuple into its listing item.</summary>
        static LinkedAchievementItem ToLinkedAchievementItem((SqlAchItemDto Ach, string Role, string? LinkType) link) =>
            new LinkedAchievementItem { AchievementId = link.Ach.Id, Title = link.Ach.Title, Status = link.Ach.StatusTitle, LinkType = string.IsNullOrEmpty(link.LinkType) ? null : link.LinkType, Role = link.Role };

        /// <summary>Shapes one visible linked-individual into its listing item, with its link type and inactive flag.</summary>
        static LinkedIndividualItem ToLinkedIndividualItem(IndLinkedIndividualItemModel link, SqlIndItemDto row) =>
            new LinkedIndividualItem { IndId = row.Id, Name = row.Title, LinkType = link.LinkType, Inactive = row.StatusOpen ? null : true };

        /// <summary>Builds the links-section message.</summary>
        static string? BuildLinksMessage(IReadOnlyDictionary<int, IndLinksResultModel> linksByInd, IReadOnlyList<Dictionary<string, object?>> items)
        {
            // Counts the rows whose linked-individuals page was cut short. Rows without the key,
            // because the feature is off for that person, are not counted.
            var individualsTruncated = items.Count(i => i.TryGetValue("linkedIndividualsHasMore", out var more) && more is bool b && b);
            var achievementsTruncated = items.Count(i => i.TryGetValue("linkedAchievementsHasMore", out var more) && more is bool b && b);

            var parts = new List<string>();
            // True only when every links result has linked individuals enabled (also true for an
            // empty map). When it is false, the not-enabled note below is added.
            bool anyIndividualsDisabled = linksByInd.Values.All(l => l.LinkedIndividualsEnabled);
            // Same rule for linked achievements: true only when every result has them enabled.
            bool anyAchievementsDisabled = linksByInd.Values.All(l => l.LinkedAchievementsEnabled);
            if (!anyIndividualsDisabled)
                parts.Add("Linked individuals are not enabled for this account, so the links section lists no individuals — say so rather than reporting that nobody is linked.");
            if (!anyAchievementsDisabled)
                parts.Add("Linked achievements are not enabled for this account, so the links section lists no linked achievements — say so rather than reporting that there are none.");
            // The visibility note is added when at least one of the two kinds is enabled for every
            // result. Because of that, parts is never empty.
            if (anyIndividualsDisabled || anyAchievementsDisabled)
                parts.Add("Linked individuals and linked achievements list only those that the user can see, and their totals count only those: when none are listed, say there are none that the user can see, never that none exist, and never call the listed ones the only ones.");
            // Pagination guidance for linked individuals is added only when at least one row has
            // more to show.
            if (individualsTruncated > 0)
                parts.Add($"{individualsTruncated} of the returned individual(s) have more linked individuals than shown. Report counts from linkedIndividualsTotal, and call this tool again for those ids with linkedIndividualsSkip set to the item's linkedIndividualsNextSkip.");
            if (achievementsTruncated > 0)
                parts.Add($"{achievementsTruncated} of the returned individual(s) have more linked achievements than shown. Report counts from linkedAchievementsTotal and linkedAchievementsByRole, and call this tool again for those ids with linkedAchievementsSkip set to the item's linkedAchievementsNextSkip.");

            // Parts are joined with single spaces into one message.
            return string.Join(" ", parts);
        }

        /// <summary>Builds the attachments-section message, or <c>null</c> when there is nothing to report.</summary>
        static string? BuildAttachmentsMessage(bool enabled, IReadOnlyDictionary<int, AttachmentsPageResultModel>? attachmentsByInd, int notAllowed, int withMore)
        {
            // Reached only when attachments were requested and the account feature check failed.
            // The whole section is then reported as not enabled.
            if (!enabled)
                return "Individual attachments are not enabled for this account; say so rather than reporting that there are no files.";

            var parts = new List<string>();
            // Tells the assistant to say the files are hidden from the user, not absent, for
            // individuals that failed the security gate.
            if (notAllowed > 0)
                parts.Add($"The user is not allowed to see the attachments of {notAllowed} of the returned individual(s): as on the individual's page, the user sees only their own attachments and those of the people they manage. Those items carry no attachments — say the user cannot see them, never that there are none.");
            // If any batch entry reports attachments as disabled, the not-enabled note replaces
            // the pagination hint; the else branch is reached only when all entries are enabled.
            if (attachmentsByInd != null && attachmentsByInd.Values.Any(a => !a.Enabled))
                parts.Add("Individual attachments are not enabled for this account; say so rather than reporting that there are no files.");
            else if (withMore > 0)
                parts.Add($"{withMore} of the returned individual(s) have more attachments than shown. Report counts from attachmentsTotal, and call this tool again for those ids with attachmentsSkip set to the item's attachmentsNextSkip.");

            // Returns null when there is nothing to say, so OnExecuteAsync drops it.
            return parts.Count == 0 ? null : string.Join(" ", parts);
        }

        /// <summary>Builds the proxies-section message — pagination guidance when any per-individual list was capped.</summary>
        static string? BuildProxiesMessage(IReadOnlyList<Dictionary<string, object?>> items)
        {
            // Counts each individual once even when both of its proxy lists were capped.
            int withMore = items.Count(i =>
                (i.TryGetValue("actsForHasMore", out var m1) && m1 is bool b1 && b1) ||
                (i.TryGetValue("actedForByHasMore", out var m2) && m2 is bool b2 && b2));

            // The explanation of the two directions and the visibility wording is always returned
            // when proxies are requested, so this method never returns null.
            string message = "'actsFor' lists the people each individual can act for (act on their behalf, as their proxy); 'actedForBy' lists the people who can act on that individual's behalf. " +
                             "Both list only people the user can see, and their totals count only those: when none are listed, say there are none that the user can see, never that none exist, and never call the listed ones the only ones.";
            // Pagination guidance is added only when at least one row has more proxies than shown.
            if (withMore > 0)
                message += $" {withMore} of the returned individual(s) have more proxies than shown. Report counts from actsForTotal and actedForByTotal, " +
                           "and call this tool again for those ids with actsForSkip set to the item's actsForNextSkip, or actedForBySkip set to its actedForByNextSkip.";
            return message;
        }

        /// <summary>One acts-for / acted-for entry — the proxy partner's id and display name.</summary>
        sealed class ProxyPersonItem
        {
            /// <summary>
            /// The serialized names match the indId and name keys that Description promises for
            /// each proxy entry.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("indId")] public int IndId { get; set; }
            [Newtonsoft.Json.JsonProperty("name")] public string? Name { get; set; }
        }

        /// <summary>One department entry; inactive rows are flagged rather than omitted. <see cref="Inactive"/> is <c>null</c>/absent for active rows.</summary>
        sealed class DepartmentItem
        {
            /// <summary>
            /// Written to JSON under lower-camel names that match the department keys named in
            /// Description.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("departmentId")] public int DepartmentId { get; set; }
            [Newtonsoft.Json.JsonProperty("title")] public string? Title { get; set; }
            /// <summary>
            /// The null of an active department is skipped when serialized, so inactive is absent
            /// rather than null.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("inactive", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)] public bool? Inactive { get; set; }
        }

        /// <summary>
        /// Newtonsoft matches property names without regard to case by default, so the camel-case
        /// argument names in the schema bind to these properties. Every member is nullable so that
        /// an absent argument falls back to its default in OnExecuteAsync.
        /// </summary>
        class DetailParameters
        {
            /// <summary>
            /// Zero and negative values are dropped and duplicates removed before use, and at most
            /// MaxIds are kept.
            /// </summary>
            public int[]? Ids { get; set; }

            /// <summary>
            /// Entries are trimmed and lower-cased before they are matched against KnownSections.
            /// </summary>
            public string[]? Include { get; set; }

            /// <summary>
            /// A null value takes the default, and any value is held under the ceiling by
            /// ResolveCap.
            /// </summary>
            public int? LinkedIndividualsPerIndividual { get; set; }

            /// <summary>
            /// A null or negative value is read as 0.
            /// </summary>
            public int? LinkedIndividualsSkip { get; set; }

            public int? LinkedAchievementsPerIndividual { get; set; }

            public int? LinkedAchievementsSkip { get; set; }

            /// <summary>
            /// Used both as the page size of the attachment batch call and in the window check
            /// against MaxAttachmentsWindow.
            /// </summary>
            public int? AttachmentsPerIndividual { get; set; }

            /// <summary>
            /// Added to the page size and checked against MaxAttachmentsWindow before any query
            /// runs.
            /// </summary>
            public int? AttachmentsSkip { get; set; }

            /// <summary>
            /// One page size shared by both proxy lists.
            /// </summary>
            public int? ProxiesPerIndividual { get; set; }

            /// <summary>
            /// Pages actsFor only; actedForBy has its own skip.
            /// </summary>
            public int? ActsForSkip { get; set; }

            /// <summary>
            /// Pages actedForBy only; a null or negative value is read as 0.
            /// </summary>
            public int? ActedForBySkip { get; set; }
        }
    }
}
