/*
 * Answers one assistant tool call by turning a JSON argument string into a JSON reply of
 * per-achievement detail. OnExecuteAsync checks the arguments first: ids, sections, then the
 * paging windows. Any failure returns a message with no items. It then keeps the ids that
 * TrimToAccessibleAchievements returns. Each requested section is loaded in one batch call for all
 * those ids, and one item dictionary is built per achievement. The Build*Message helpers then read
 * back the finished items and batch results to write the guidance text that goes out with the
 * envelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract.Dtos;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

/// <summary>
/// The tool keeps no per-call state: every limit and skip is read fresh from the arguments, and the
/// only instance field is the service root.
/// </summary>
[Export(typeof(IChatTool))]
public class AchievementDetailTool : DetailToolBase
{
    /// <summary>
    /// The order matters: a side's index in this array is the sort key that puts parents before
    /// children. Links whose side is not listed here are dropped. The array also supplies the keys
    /// of linkedAchievementsBySide.
    /// </summary>
    private static readonly string[] LinkSides = { "parent", "child" };

    /// <summary>
    /// Shared by the schema enum and the unknown-section message, so adding a section here without
    /// a matching include flag and item block only makes it accepted and then ignored.
    /// </summary>
    private static readonly string[] KnownSections =
        { "notes", "indicators", "deliverables", "approvals", "links", "alerts", "attachments" };

    /// <summary>
    /// Applied after non-positive ids and duplicates are removed, so 25 distinct positive ids keep
    /// the first 20 in request order.
    /// </summary>
    private const int MaxIds = 20;

    /// <summary>
    /// Each Default/Max pair is handed to ResolveCap. The Max values are also quoted in the schema
    /// text the model reads.
    /// </summary>
    private const int DefaultNotesPerAchievement = 10;
    private const int MaxNotesPerAchievement = 50;

    /// <summary>
    /// The limit is on skip plus page size, not on the skip alone. A skip of 450 with 50 per
    /// achievement reaches 500 and passes, while 460 with 50 reaches 510 and the call is refused.
    /// </summary>
    private const int MaxNotesWindow = 500;

    private const int DefaultIndicatorsPerAchievement = 10;
    private const int MaxIndicatorsPerAchievement = 50;

    private const int MaxIndicatorsWindow = 500;

    private const int DefaultDeliverablesPerAchievement = 10;
    private const int MaxDeliverablesPerAchievement = 50;

    private const int MaxDeliverablesWindow = 500;

    /// <summary>
    /// Targets are capped per deliverable inside each deliverables page and have no skip of their
    /// own.
    /// </summary>
    private const int DefaultTargetsPerDeliverable = 5;
    private const int MaxTargetsPerDeliverable = 25;

    /// <summary>
    /// Linked individuals and linked achievements have caps but no window constant, because they
    /// are paged in memory from the full link lists.
    /// </summary>
    private const int DefaultLinkedIndividualsPerAchievement = 20;
    private const int MaxLinkedIndividualsPerAchievement = 100;

    private const int DefaultLinkedAchievementsPerAchievement = 20;
    private const int MaxLinkedAchievementsPerAchievement = 100;

    private const int DefaultAttachmentsPerAchievement = 20;
    private const int MaxAttachmentsPerAchievement = 100;

    private const int MaxAttachmentsWindow = 500;

    /// <summary>
    /// Also passed to the base constructor. This copy is what gives the tool access to the
    /// Achievements and Attachments batch queries.
    /// </summary>
    private readonly IUtilityServices _utilityServices;

    /// <summary>
    /// The description below names get_achievements and search_in_attain_attachment by these same
    /// kinds of names, so a renamed tool has to be renamed in that text too.
    /// </summary>
    public override string Name => "get_achievement_detail";

    /// <summary>
    /// The model reads this text to interpret the reply, so every key it names ('notesTotal',
    /// 'linkedAchievementsBySide', 'awaitingMyApproval' and so on) must stay in step with the keys
    /// written into each item in OnExecuteAsync.
    /// </summary>
    public override string Description =>
        "Expands detail sections for specific achievements the user may access. Resolve the achievement ids via " +
        "get_achievements first; never guess ids. Supported sections: 'notes' — the human-written notes, comments and " +
        "feedback attached to each achievement, newest first; 'indicators' — the dated milestones tracking the " +
        "achievement, earliest due first, each with its status title and a precomputed 'overdue' flag; 'deliverables' — " +
        "what the achievement must produce, each with its 'targets' nested inside it; 'approvals' — the field changes on " +
        "the achievement that still await a manager's approval (field, old and new value, who changed it and when, " +
        "decision status), with per-item facts 'pendingChanges', 'firstTimeApproval', 'approvalStatus' and " +
        "'awaitingMyApproval' (true only when THIS user may approve them: they manage an owner, or they are an " +
        "administrator; false means the changes await someone else, typically the user's own manager — never present " +
        "those as awaiting the user's approval). " +
        "'links' — who is linked to each achievement and where it sits: " +
        "'linkedIndividuals' (each individual's name and 'linkType', the link type title exactly as configured, such as " +
        "Owner or Contributor — quote it as given; 'inactive' true marks an inactive individual), 'linkedAchievements' " +
        "(one list of the linked achievements that the user can see, parents first, each with title, status, link type " +
        "and 'side': parent or child) and 'organizations'. A missing parent or child means none that the user can see — " +
        "never say that none exists, and never call the listed ones the only ones; 'linkedAchievementsTotal' and " +
        "'linkedAchievementsBySide' ('parent' and 'child' counts) count only the linked achievements that the user can " +
        "see. Linked individuals are paged like notes ('linkedIndividualsTotal', 'linkedIndividualsShown', " +
        "'linkedIndividualsHasMore', 'linkedIndividualsNextSkip'; page with 'linkedIndividualsSkip'), and linked " +
        "achievements are paged the same way ('linkedAchievementsTotal', 'linkedAchievementsShown', " +
        "'linkedAchievementsHasMore', 'linkedAchievementsNextSkip'; page with 'linkedAchievementsSkip'). " +
        "'alerts' — the automatic warnings Attain raises on an achievement (such as a missing deliverable), each with " +
        "its 'title' and 'raisedAt' (when it was raised, yyyy-MM-dd HH:mm UTC), newest first, with 'alertsTotal'; " +
        "always call them alerts. " +
        "'attachments' — the files, SharePoint files and hyperlinks on each achievement, plus the email files saved on its " +
        "notes, newest upload first, each with 'title', 'type' (file, sharepoint or link), 'fileType' (the file " +
        "extension), 'sizeBytes' (as recorded at upload; absent for links and when no size was recorded), 'url' (links " +
        "only), 'uploadedBy' and 'uploadedAt' (the original upload, yyyy-MM-dd HH:mm UTC — the page's 'Created by' shows " +
        "the last editor instead, so the two can differ) and 'source' ('achievement', or 'email note' for an email saved " +
        "on one of its notes). Attachments are paged like linked individuals ('attachmentsTotal', 'attachmentsShown', " +
        "'attachmentsHasMore', 'attachmentsNextSkip'; page with 'attachmentsSkip'). Files on achievements the user is " +
        "not allowed to see are never listed. A file's contents are not returned here: to read one, the user adds the " +
        "file to the chat context and search_in_attain_attachment reads it (files on the achievement only). " +
        "Achievements the user is not allowed to see are silently omitted from the result. Deliverables carry no dates " +
        "of their own — due dates belong to indicators. Targets are declarative criteria only: no actual or achieved " +
        "value is recorded anywhere in the system, so never state or imply that a target was met, missed, on track or at " +
        "risk — report the criterion and say attainment is not tracked. " +
        "Use 'since' to limit notes to a date range, and notesPerAchievement, indicatorsPerAchievement, " +
        "deliverablesPerAchievement and targetsPerDeliverable to control depth. NOTES ARE PAGED PER ACHIEVEMENT, " +
        "independently of the achievement list: every item reports 'notesTotal' (how many notes match the request in " +
        "full), 'notesShown', 'notesHasMore' and 'notesNextSkip'. State counts from 'notesTotal' — never infer them " +
        "from how many notes came back. When an item's 'notesHasMore' is true, call this tool again for that id with " +
        "'notesSkip' set to its 'notesNextSkip'. Do NOT use metadata.truncated or metadata.nextSkip to page notes — " +
        "those page the ACHIEVEMENT list. " +
        "INDICATORS AND DELIVERABLES ARE PAGED THE SAME WAY: every item reports 'indicatorsTotal', " +
        "'indicatorsShown', 'indicatorsHasMore' and 'indicatorsNextSkip' (and the same four for deliverables); state " +
        "counts from the totals, and page with 'indicatorsSkip' / 'deliverablesSkip'. Targets are not paged: each " +
        "deliverable reports 'TargetsTotal' and 'TargetsHasMore'; state target counts from 'TargetsTotal'. " +
        "Maximum 20 achievement ids per call; if metadata.truncated is true, call again with the remaining ids " +
        "(metadata.nextSkip tells how many achievements were returned).";

    /// <summary>
    /// The null check gives a clear error at construction instead of a null dereference on the
    /// first call.
    /// </summary>
    public AchievementDetailTool(ILog log, IUtilityServices utilityServices) : base(log, utilityServices)
    {
        _utilityServices = utilityServices ?? throw new ArgumentNullException(nameof(utilityServices));
    }

    /// <summary>
    /// Lists every per-achievement size parameter of the schema. A new cap parameter belongs here
    /// as well.
    /// </summary>
    protected override string OversizedItemHint =>
        "Instead, ask for less of each achievement: lower notesPerAchievement, indicatorsPerAchievement, " +
        "deliverablesPerAchievement, targetsPerDeliverable, linkedIndividualsPerAchievement, " +
        "linkedAchievementsPerAchievement or attachmentsPerAchievement, or leave sections out of include.";

    public override object GetParametersSchema() => new
    {
        type = "object",
        properties = new
        {
            ids = new { type = "array", items = new { type = "integer" }, description = "The achievement ids to expand (required, 1-20). Resolve ids via get_achievements first; never guess ids." },
            include = new { type = "array", items = new { type = "string", @enum = KnownSections }, description = "The detail sections to include (required). Supported: 'notes', 'indicators', 'deliverables', 'approvals', 'links', 'alerts', 'attachments'. A section that is not requested is absent from each item." },
            since = new { type = "string", description = "Optional ISO date (YYYY-MM-DD). Only notes modified on or after this date are returned. Applies to the 'notes' section only." },
            notesPerAchievement = new { type = "integer", description = $"Maximum notes per achievement, newest first. Default {DefaultNotesPerAchievement}, maximum {MaxNotesPerAchievement}." },
            notesSkip = new { type = "integer", description = $"Number of notes to skip per achievement, newest first. Default 0. To read the next page of one achievement's notes, pass the value that achievement's item reported as 'notesNextSkip'. notesSkip + notesPerAchievement may not exceed {MaxNotesWindow}; beyond that, narrow the request with 'since'." },
            indicatorsPerAchievement = new { type = "integer", description = $"Maximum indicators per achievement, earliest due first. Default {DefaultIndicatorsPerAchievement}, maximum {MaxIndicatorsPerAchievement}." },
            indicatorsSkip = new { type = "integer", description = $"Number of indicators to skip per achievement, earliest due first. Default 0. To read the next page of one achievement's indicators, pass the value that achievement's item reported as 'indicatorsNextSkip'. indicatorsSkip + indicatorsPerAchievement may not exceed {MaxIndicatorsWindow}." },
            deliverablesPerAchievement = new { type = "integer", description = $"Maximum deliverables per achievement. Default {DefaultDeliverablesPerAchievement}, maximum {MaxDeliverablesPerAchievement}." },
            deliverablesSkip = new { type = "integer", description = $"Number of deliverables to skip per achievement. Default 0. To read the next page of one achievement's deliverables, pass the value that achievement's item reported as 'deliverablesNextSkip'. deliverablesSkip + deliverablesPerAchievement may not exceed {MaxDeliverablesWindow}." },
            targetsPerDeliverable = new { type = "integer", description = $"Maximum targets nested in each deliverable. Default {DefaultTargetsPerDeliverable}, maximum {MaxTargetsPerDeliverable}." },
            linkedIndividualsPerAchievement = new { type = "integer", description = $"Maximum linked individuals per achievement in the 'links' section. Default {DefaultLinkedIndividualsPerAchievement}, maximum {MaxLinkedIndividualsPerAchievement}." },
            linkedIndividualsSkip = new { type = "integer", description = "Number of linked individuals to skip per achievement in the 'links' section. Default 0. To read the next page of one achievement's individuals, pass the value that achievement's item reported as 'linkedIndividualsNextSkip'." },
            linkedAchievementsPerAchievement = new { type = "integer", description = $"Maximum linked achievements (parents and children together) per achievement in the 'links' section. Default {DefaultLinkedAchievementsPerAchievement}, maximum {MaxLinkedAchievementsPerAchievement}." },
            linkedAchievementsSkip = new { type = "integer", description = "Number of linked achievements to skip per achievement. Default 0. To read the next page, pass the item's 'linkedAchievementsNextSkip'." },
            attachmentsPerAchievement = new { type = "integer", description = $"Maximum attachments per achievement in the 'attachments' section, newest upload first. Default {DefaultAttachmentsPerAchievement}, maximum {MaxAttachmentsPerAchievement}." },
            attachmentsSkip = new { type = "integer", description = $"Number of attachments to skip per achievement in the 'attachments' section, newest upload first. Default 0. To read the next page of one achievement's attachments, pass the value that achievement's item reported as 'attachmentsNextSkip'. attachmentsSkip + attachmentsPerAchievement may not exceed {MaxAttachmentsWindow}." }
        },
        required = new[] { "ids", "include" }
    };

    /// <summary>
    /// Nothing is fetched until every argument check has passed and at least one id is accessible.
    /// Each section's batch call is awaited in turn, and a section left out of include triggers no
    /// query at all.
    /// </summary>
    public override async Task<string> OnExecuteAsync(string arguments)
    {
        // A null argument string is read as an empty object. JSON null also deserializes to null,
        // so the fallback gives a parameters object with every property unset.
        var parameters = JsonConvert.DeserializeObject<DetailParameters>(arguments ?? "{}") ?? new DetailParameters();

        // Distinct keeps the first occurrence of each id. For example, [7, 0, 7, -3, 9] becomes
        // [7, 9].
        var ids = (parameters.Ids ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToArray();
        if (ids.Length == 0)
            return JsonConvert.SerializeObject(new
            {
                message = "No achievement ids provided. Pass 1-20 achievement ids (resolve them via get_achievements first).",
                metadata = new { entityType = "AchievementDetail" }
            });

        // The ids beyond the cap are dropped before the accessibility check and are never looked
        // up.
        var idsBeyondCap = Math.Max(0, ids.Length - MaxIds);
        if (ids.Length > MaxIds) ids = ids.Take(MaxIds).ToArray();

        // Null and blank entries are dropped, and " Notes " and "NOTES" both become "notes", so
        // matching against the lowercase section names is case-insensitive.
        var include = (parameters.Include ?? Array.Empty<string>())
            .Select(s => s?.Trim().ToLowerInvariant())
            .Where(s => !string.IsNullOrEmpty(s))
            .Distinct()
            .ToArray();
        // Unknown names show up only in the reply for a call with no known section at all. Next to
        // a known section they are ignored silently.
        var unknownSections = include.Except(KnownSections).ToArray();
        var includeNotes = include.Contains("notes");
        var includeIndicators = include.Contains("indicators");
        var includeDeliverables = include.Contains("deliverables");
        var includeApprovals = include.Contains("approvals");
        var includeLinks = include.Contains("links");
        var includeAlerts = include.Contains("alerts");
        var includeAttachments = include.Contains("attachments");
        // Ids without any recognised section get a plain message and no envelope, because there is
        // nothing to return for them.
        if (!includeNotes && !includeIndicators && !includeDeliverables && !includeApprovals && !includeLinks && !includeAlerts && !includeAttachments)
            return JsonConvert.SerializeObject(new
            {
                message = "No supported section requested. Supported sections: " + string.Join(", ", KnownSections) + "." +
                          (unknownSections.Length > 0 ? " Unknown sections ignored: " + string.Join(", ", unknownSections) + "." : string.Empty),
                metadata = new { entityType = "AchievementDetail" }
            });

        // A since value that DateTime.TryParse cannot read is ignored rather than rejected, so the
        // notes come back unfiltered.
        DateTime? since = null;
        if (!string.IsNullOrWhiteSpace(parameters.Since) && DateTime.TryParse(parameters.Since, out var s)) since = s;

        // Each cap comes from the base helper, given the requested value, the default and the
        // maximum. The window checks below use these resolved values.
        var notesPerAchievement = ResolveCap(parameters.NotesPerAchievement, DefaultNotesPerAchievement, MaxNotesPerAchievement);
        var indicatorsPerAchievement =
            ResolveCap(parameters.IndicatorsPerAchievement, DefaultIndicatorsPerAchievement, MaxIndicatorsPerAchievement);
        var deliverablesPerAchievement =
            ResolveCap(parameters.DeliverablesPerAchievement, DefaultDeliverablesPerAchievement, MaxDeliverablesPerAchievement);
        var targetsPerDeliverable = ResolveCap(parameters.TargetsPerDeliverable, DefaultTargetsPerDeliverable, MaxTargetsPerDeliverable);
        var linkedIndividualsPerAchievement = ResolveCap(
            parameters.LinkedIndividualsPerAchievement, DefaultLinkedIndividualsPerAchievement, MaxLinkedIndividualsPerAchievement);
        var linkedAchievementsPerAchievement = ResolveCap(
            parameters.LinkedAchievementsPerAchievement, DefaultLinkedAchievementsPerAchievement, MaxLinkedAchievementsPerAchievement);
        // The "is > 0" pattern is false for null, zero and negatives alike, so all three mean no
        // skip.
        var linkedIndividualsSkip = parameters.LinkedIndividualsSkip is > 0 ? parameters.LinkedIndividualsSkip.Value : 0;
        var linkedAchievementsSkip = parameters.LinkedAchievementsSkip is > 0 ? parameters.LinkedAchievementsSkip.Value : 0;

        // The window check runs only when notes are requested, so a large notesSkip is harmless in
        // a call without notes. When it fails, the whole call is refused, even if other sections
        // were valid.
        var notesSkip = parameters.NotesSkip is > 0 ? parameters.NotesSkip.Value : 0;
        if (includeNotes && notesSkip + notesPerAchievement > MaxNotesWindow)
            return JsonConvert.SerializeObject(new
            {
                message = $"notesSkip {notesSkip} with notesPerAchievement {notesPerAchievement} reaches past the maximum note window of {MaxNotesWindow}. " +
                          "Narrow the request with 'since' instead of paging further.",
                metadata = new { entityType = "AchievementDetail" }
            });

        // Same rule as notes. The message offers no narrowing option, because indicators take no
        // date filter.
        var indicatorsSkip = parameters.IndicatorsSkip is > 0 ? parameters.IndicatorsSkip.Value : 0;
        if (includeIndicators && indicatorsSkip + indicatorsPerAchievement > MaxIndicatorsWindow)
            return JsonConvert.SerializeObject(new
            {
                message = $"indicatorsSkip {indicatorsSkip} with indicatorsPerAchievement {indicatorsPerAchievement} reaches past the maximum indicator window of {MaxIndicatorsWindow}. " +
                          "Indicators beyond that window cannot be listed.",
                metadata = new { entityType = "AchievementDetail" }
            });

        // Same rule for deliverables. The window counts deliverables only; targets nested inside
        // them do not add to it.
        var deliverablesSkip = parameters.DeliverablesSkip is > 0 ? parameters.DeliverablesSkip.Value : 0;
        if (includeDeliverables && deliverablesSkip + deliverablesPerAchievement > MaxDeliverablesWindow)
            return JsonConvert.SerializeObject(new
            {
                message = $"deliverablesSkip {deliverablesSkip} with deliverablesPerAchievement {deliverablesPerAchievement} reaches past the maximum deliverable window of {MaxDeliverablesWindow}. " +
                          "Deliverables beyond that window cannot be listed.",
                metadata = new { entityType = "AchievementDetail" }
            });

        // Resolved after the other window checks. When several windows overflow, only the first
        // one in notes, indicators, deliverables, attachments order is reported.
        var attachmentsPerAchievement = ResolveCap(parameters.AttachmentsPerAchievement, DefaultAttachmentsPerAchievement, MaxAttachmentsPerAchievement);
        var attachmentsSkip = parameters.AttachmentsSkip is > 0 ? parameters.AttachmentsSkip.Value : 0;
        if (includeAttachments && attachmentsSkip + attachmentsPerAchievement > MaxAttachmentsWindow)
            return JsonConvert.SerializeObject(new
            {
                message = $"attachmentsSkip {attachmentsSkip} with attachmentsPerAchievement {attachmentsPerAchievement} reaches past the maximum attachment window of {MaxAttachmentsWindow}. " +
                          "Attachments beyond that window cannot be listed.",
                metadata = new { entityType = "AchievementDetail" }
            });

        // The rest of the method uses only this list, and the items follow its order. An id
        // missing from it gets no item and no mention.
        var accessible = TrimToAccessibleAchievements(ids);
        // The message does not tell an id that does not exist apart from one the user cannot see,
        // so nothing reveals which case it was.
        if (accessible.Count == 0)
            return SerializeEnvelope(Array.Empty<object>(), "AchievementDetail", 0, 0,
                "No matching achievements were found. The ids may not exist or may not be accessible to this user.");

        // This id array is what every id-based batch call below receives. The agreement batch is
        // the exception and takes the DTOs themselves.
        var accessibleIds = accessible.Select(a => a.Id).ToArray();

        IReadOnlyDictionary<int, int>? noteTotals = null;
        IReadOnlyDictionary<int, IList<AchNoteItemModel>>? notesByAch = null;
        if (includeNotes)
        {
            // Totals and pages come from separate queries. Both get the same since value, so
            // notesTotal counts exactly the set being paged.
            noteTotals = await _utilityServices.Achievements.GetAchievementNoteCountsBatchAsync(accessibleIds, since);
            notesByAch = await _utilityServices.Achievements.GetAchievementNotesBatchAsync(
                accessibleIds, since, notesPerAchievement, notesSkip);
        }

        IReadOnlyDictionary<int, int>? indicatorTotals = null;
        IReadOnlyDictionary<int, IList<AchIndicatorItemModel>>? indicatorsByAch = null;
        if (includeIndicators)
        {
            // Indicators take no since filter, so the total covers all of an achievement's
            // indicators.
            indicatorTotals = await _utilityServices.Achievements.GetAchievementIndicatorCountsBatchAsync(accessibleIds);
            indicatorsByAch = await _utilityServices.Achievements.GetAchievementIndicatorsBatchAsync(
                accessibleIds, indicatorsPerAchievement, indicatorsSkip);
        }

        IReadOnlyDictionary<int, int>? deliverableTotals = null;
        IReadOnlyDictionary<int, IList<AchDeliverableItemModel>>? deliverablesByAch = null;
        if (includeDeliverables)
        {
            // The deliverables total counts deliverables only. targetsPerDeliverable limits the
            // targets inside each returned deliverable.
            deliverableTotals = await _utilityServices.Achievements.GetAchievementDeliverableCountsBatchAsync(accessibleIds);
            deliverablesByAch = await _utilityServices.Achievements.GetAchievementDeliverablesBatchAsync(
                accessibleIds, deliverablesPerAchievement, targetsPerDeliverable, deliverablesSkip);
        }

        IReadOnlyDictionary<int, IList<PendingAgreementItemModel>>? approvalsByAch = null;
        IReadOnlyDictionary<int, AgreementInfoModel>? agreementByAch = null;
        if (includeApprovals)
        {
            // Pending changes and the agreement state are both needed. The item block below runs
            // only when both maps are present.
            approvalsByAch = await _utilityServices.Achievements.GetAchievementPendingApprovalsBatchAsync(accessibleIds);
            // This call takes the accessible DTOs rather than ids. Each DTO's HideApproval also
            // serves as the fallback when no agreement entry comes back.
            agreementByAch = await _utilityServices.Achievements.GetAchievementAgreementBatchAsync(accessible);
        }

        IReadOnlyDictionary<int, AchLinksResultModel>? linksByAch = null;
        // Links come back unpaged. Individuals and linked achievements are sliced in memory
        // further down, which is why they have no window check.
        if (includeLinks)
            linksByAch = await _utilityServices.Achievements.GetAchievementLinksBatchAsync(accessibleIds);

        // Every linked achievement id across all items is gathered and deduplicated so that one
        // accessibility check covers them all. If links were not requested, the list is empty and
        // the check is skipped.
        var allLinkedIds = (linksByAch?.Values.SelectMany(l => l.Achievements) ?? Enumerable.Empty<AchLinkedAchievementItemModel>())
            .Select(l => l.AchId).Distinct().ToArray();
        // A linked id missing from this dictionary is treated as not visible, and its link is left
        // out of every list, total and side count.
        var visibleLinked = allLinkedIds.Length > 0
            ? TrimToAccessibleAchievements(allLinkedIds).ToDictionary(a => a.Id)
            : new Dictionary<int, SqlAchItemDto>();

        IReadOnlyDictionary<int, AchAlertsResultModel>? alertsByAch = null;
        // Alerts are not paged: an item always carries every alert returned for its achievement.
        if (includeAlerts)
            alertsByAch = await _utilityServices.Achievements.GetAchievementAlertsBatchAsync(accessibleIds);

        IReadOnlyDictionary<int, AttachmentsPageResultModel>? attachmentsByAch = null;
        // Unlike links, attachments are paged by the service itself, using the resolved cap and
        // skip.
        if (includeAttachments)
            attachmentsByAch = await _utilityServices.Attachments.GetAchievementAttachmentsBatchAsync(accessibleIds, attachmentsPerAchievement, attachmentsSkip);

        // A section's keys are added only when its batch map is non-null. This is how sections
        // left out of include end up absent from each item instead of empty.
        var items = accessible.Select(a =>
        {
            var item = new Dictionary<string, object>
            {
                ["achievementId"] = a.Id,
                ["title"] = a.Title,
                ["status"] = a.StatusTitle
            };

            // Worked example: notesTotal 23 with notesSkip 10 returns 10 notes. 10 + 10 = 20 is
            // less than 23, so hasMore is true and notesNextSkip is 20. On the next call 3 notes
            // come back, 23 is not less than 23, and notesNextSkip is null.
            if (notesByAch != null && noteTotals != null)
            {
                // An achievement with no entry in the page map gets an empty list rather than a
                // missing key.
                var notes = Section(notesByAch, a.Id);
                var total = noteTotals.TryGetValue(a.Id, out var t) ? t : 0;
                // A skip past the end gives 0 shown, and skip + 0 is not less than the total, so
                // hasMore stays false. A skip of 30 against 23 notes returns an empty page with no
                // next skip.
                var hasMore = notesSkip + notes.Count < total;
                item["notes"] = notes;
                item["notesTotal"] = total;
                item["notesSkip"] = notesSkip;
                item["notesShown"] = notes.Count;
                item["notesHasMore"] = hasMore;
                // The cast to object lets the null branch and the int branch share one conditional
                // type.
                item["notesNextSkip"] = hasMore ? (object)(notesSkip + notes.Count) : null;
            }

            // Indicators and deliverables use the same total/skip/shown/hasMore arithmetic as
            // notes, with their own skip values.
            if (indicatorsByAch != null && indicatorTotals != null)
            {
                var indicators = Section(indicatorsByAch, a.Id);
                var total = indicatorTotals.TryGetValue(a.Id, out var t) ? t : 0;
                var hasMore = indicatorsSkip + indicators.Count < total;
                item["indicators"] = indicators;
                item["indicatorsTotal"] = total;
                item["indicatorsSkip"] = indicatorsSkip;
                item["indicatorsShown"] = indicators.Count;
                item["indicatorsHasMore"] = hasMore;
                item["indicatorsNextSkip"] = hasMore ? (object)(indicatorsSkip + indicators.Count) : null;
            }

            if (deliverablesByAch != null && deliverableTotals != null)
            {
                var deliverables = Section(deliverablesByAch, a.Id);
                var total = deliverableTotals.TryGetValue(a.Id, out var t) ? t : 0;
                var hasMore = deliverablesSkip + deliverables.Count < total;
                item["deliverables"] = deliverables;
                item["deliverablesTotal"] = total;
                item["deliverablesSkip"] = deliverablesSkip;
                item["deliverablesShown"] = deliverables.Count;
                item["deliverablesHasMore"] = hasMore;
                item["deliverablesNextSkip"] = hasMore ? (object)(deliverablesSkip + deliverables.Count) : null;
            }

            // Approvals are shown only when both batch maps are present. A missing agreement entry
            // leaves agreement null and sends every flag below to its false or empty value.
            if (approvalsByAch != null && agreementByAch != null)
            {
                agreementByAch.TryGetValue(a.Id, out var agreement);
                // The agreement's own HideApproval takes precedence; the achievement DTO's flag is
                // used only when no agreement came back. When it is true, the item reports no
                // pending changes.
                var hiddenField = agreement?.HideApproval ?? a.HideApproval;
                var pendingItems = hiddenField
                    ? new List<ApprovalItem>()
                    : Section(approvalsByAch, a.Id).Select(ToApprovalItem).ToList();

                item["approvals"] = pendingItems;
                item["approvalsTotal"] = pendingItems.Count;
                // pendingChanges is the agreement's own ChangesCount, not the length of the
                // approvals list, so the two can differ.
                item["pendingChanges"] = agreement is not null && !hiddenField ? agreement.ChangesCount : 0;
                // All three conditions must hold. A hidden or non-pending agreement always reports
                // false, whatever FirstTime says.
                item["firstTimeApproval"] = agreement?.Pending == true && !hiddenField && agreement.FirstTime;
                // Not gated by the hidden flag: approvalStatus still shows the agreement's Approve
                // value, and it is null only when there is no agreement.
                item["approvalStatus"] = agreement?.Approve.ToString();
                // Requires a pending agreement that is not hidden and whose CanAgree is true. The
                // approvals message counts these items to split "awaiting me" from "awaiting
                // someone else".
                item["awaitingMyApproval"] = agreement?.Pending == true && !hiddenField && agreement.CanAgree;
            }

            if (linksByAch != null)
            {
                // A missing links entry falls back to empty lists, so the item still carries zero
                // totals.
                linksByAch.TryGetValue(a.Id, out var links);
                var individuals = links?.Individuals ?? Array.Empty<AchLinkedIndividualItemModel>();
                // In-memory paging. With 45 individuals, a skip of 20 and a cap of 20, entries 20
                // to 39 are shown. 40 is less than 45, so the next skip is 40.
                var individualItems = individuals.Skip(linkedIndividualsSkip).Take(linkedIndividualsPerAchievement).Select(ToLinkedIndividualItem).ToList();
                var individualsHasMore = linkedIndividualsSkip + individualItems.Count < individuals.Count;
                item["linkedIndividuals"] = individualItems;
                item["linkedIndividualsTotal"] = individuals.Count;
                item["linkedIndividualsSkip"] = linkedIndividualsSkip;
                item["linkedIndividualsShown"] = individualItems.Count;
                item["linkedIndividualsHasMore"] = individualsHasMore;
                item["linkedIndividualsNextSkip"] = individualsHasMore ? (object)(linkedIndividualsSkip + individualItems.Count) : null;

                // Filtering and sorting happen before Skip/Take. Totals and side counts therefore
                // cover only visible links, and a given skip lands on the same entry across calls
                // as long as the data is unchanged.
                var achievements = VisibleLinkedAchievements(links?.Achievements ?? Array.Empty<AchLinkedAchievementItemModel>(), visibleLinked);
                var achievementItems = achievements.Skip(linkedAchievementsSkip).Take(linkedAchievementsPerAchievement).Select(ToLinkedAchievementItem).ToList();
                var achievementsHasMore = linkedAchievementsSkip + achievementItems.Count < achievements.Count;
                item["linkedAchievements"] = achievementItems;
                item["linkedAchievementsTotal"] = achievements.Count;
                item["linkedAchievementsSkip"] = linkedAchievementsSkip;
                item["linkedAchievementsShown"] = achievementItems.Count;
                item["linkedAchievementsHasMore"] = achievementsHasMore;
                item["linkedAchievementsNextSkip"] = achievementsHasMore ? (object)(linkedAchievementsSkip + achievementItems.Count) : null;
                // Counts run over all visible linked achievements, not just the current page. Both
                // keys are always present, with 0 for a side that has none.
                item["linkedAchievementsBySide"] = LinkSides.ToDictionary(side => side, side => achievements.Count(l => l.Side == side));

                // Organizations are neither paged nor filtered by visibility; every one returned
                // is listed.
                var organizations = (links?.Organizations ?? Array.Empty<LinkedOrgItemModel>())
                    .Select(o => new LinkedOrgItem { OrgId = o.OrgId, Title = o.Title })
                    .ToList();
                item["organizations"] = organizations;
                item["organizationsTotal"] = organizations.Count;
            }

            if (alertsByAch != null)
            {
                alertsByAch.TryGetValue(a.Id, out var alerts);
                // RaisedAt is formatted to the minute with no zone conversion, so seconds are
                // dropped and the value is written as stored.
                var alertItems = (alerts?.Alerts ?? Array.Empty<AchAlertItemModel>()).Select(alert => new AlertItem
                {
                    Title = alert.Title,
                    RaisedAt = alert.RaisedAt.ToString("yyyy-MM-dd HH:mm")
                }).ToList();
                item["alerts"] = alertItems;
                item["alertsTotal"] = alertItems.Count;
            }

            if (attachmentsByAch != null)
            {
                // A missing entry still yields an empty section with total 0. Only an entry with
                // Enabled false leaves the section out.
                attachmentsByAch.TryGetValue(a.Id, out var attachments);
                // When the attachments module is switched off the section is omitted rather than reported as empty.
                if (attachments == null || attachments.Enabled)
                {
                    // Paging was done by the service, so this list is already the requested page.
                    var attachmentItems = (attachments?.Items ?? Array.Empty<AttachmentInfoItemModel>()).Select(ToAttachmentItem).ToList();
                    var attachmentsTotal = attachments?.Total ?? 0;
                    // The total comes from the service result, not from the list length, which is
                    // what lets hasMore detect further pages.
                    var hasMore = attachmentsSkip + attachmentItems.Count < attachmentsTotal;
                    item["attachments"] = attachmentItems;
                    item["attachmentsTotal"] = attachmentsTotal;
                    item["attachmentsSkip"] = attachmentsSkip;
                    item["attachmentsShown"] = attachmentItems.Count;
                    item["attachmentsHasMore"] = hasMore;
                    item["attachmentsNextSkip"] = hasMore ? (object)(attachmentsSkip + attachmentItems.Count) : null;
                }
            }

            return item;
        }).ToList();

        // Item values are stored as object, so "v is bool b && b" is needed to count only the
        // items whose hasMore flag is true.
        var notesMessage = noteTotals != null && notesByAch != null
            ? BuildNotesMessage(noteTotals, notesByAch, notesSkip, items.Count(i => i.TryGetValue("notesHasMore", out var v) && v is bool b && b))
            : null;
        var indicatorsMessage = indicatorTotals != null && indicatorsByAch != null
            ? BuildIndicatorsMessage(indicatorTotals, indicatorsByAch, indicatorsSkip, items.Count(i => i.TryGetValue("indicatorsHasMore", out var v) && v is bool b && b))
            : null;
        var deliverablesMessage = deliverableTotals != null && deliverablesByAch != null
            ? BuildDeliverablesMessage(deliverableTotals, deliverablesByAch, deliverablesSkip, items.Count(i => i.TryGetValue("deliverablesHasMore", out var v) && v is bool b && b))
            : null;
        var approvalsMessage = approvalsByAch != null && agreementByAch != null
            ? BuildApprovalsMessage(agreementByAch, items)
            : null;
        // Links and approvals messages read the finished items, so they must be built after the
        // item list.
        var linksMessage = linksByAch != null ? BuildLinksMessage(linksByAch, items) : null;
        var alertsMessage = alertsByAch != null ? BuildAlertsMessage(alertsByAch) : null;
        var attachmentsMessage = attachmentsByAch != null
            ? BuildAttachmentsMessage(attachmentsByAch, items.Count(i => i.TryGetValue("attachmentsHasMore", out var v) && v is bool b && b))
            : null;
        // Parts are joined in a fixed order: notes, indicators, deliverables, approvals, links,
        // alerts, attachments. Null parts are skipped.
        var message = BuildMessage(notesMessage, indicatorsMessage, deliverablesMessage, approvalsMessage, linksMessage, alertsMessage, attachmentsMessage);

        // The count passed is the number of accessible achievements plus the ids dropped by the
        // 20-id cap, so those remaining ids mark the result as truncated. Ids dropped by the access
        // check are not counted here.
        return SerializeEnvelope(items, "AchievementDetail", accessible.Count + idsBeyondCap, 0, message);
    }

    /// <summary>
    /// Sorted by side (parent first), then StatusOrder, then latest EndDate, then ordinal title,
    /// then Id. The final Id key makes the order total, which keeps skip-based paging from
    /// repeating or skipping entries between calls. Each tuple pairs the visible DTO with the
    /// link's own side and link type.
    /// </summary>
    private static List<(SqlAchItemDto Achievement, string Side, string LinkType)> VisibleLinkedAchievements(
        IEnumerable<AchLinkedAchievementItemModel> links, IReadOnlyDictionary<int, SqlAchItemDto> visibleLinked) =>
        links.Where(l => LinkSides.Contains(l.Side) && visibleLinked.ContainsKey(l.AchId))
            .Select(l => (Achievement: visibleLinked[l.AchId], l.Side, l.LinkType))
            .OrderBy(l => Array.IndexOf(LinkSides, l.Side)).ThenBy(l => l.Achievement.StatusOrder)
            .ThenByDescending(l => l.Achievement.EndDate).ThenBy(l => l.Achievement.Title, StringComparer.Ordinal)
            .ThenBy(l => l.Achievement.Id).ToList();

    /// <summary>
    /// An empty link type becomes null, so an empty string is never reported as a type.
    /// </summary>
    private static LinkedAchievementItem ToLinkedAchievementItem((SqlAchItemDto Achievement, string Side, string LinkType) link) => new()
    {
        AchievementId = link.Achievement.Id,
        Title = link.Achievement.Title,
        Status = link.Achievement.StatusTitle,
        LinkType = string.IsNullOrEmpty(link.LinkType) ? null : link.LinkType,
        Side = link.Side
    };

    /// <summary>
    /// The JsonProperty names set the lowercase reply keys that the description promises.
    /// </summary>
    private sealed class AlertItem
    {
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("raisedAt")] public string RaisedAt { get; set; }
    }

    /// <summary>
    /// Inactive is true or null, never false, so only inactive individuals carry a meaningful flag.
    /// </summary>
    private static LinkedIndividualItem ToLinkedIndividualItem(AchLinkedIndividualItemModel individual) => new()
    {
        IndId = individual.IndId,
        Name = individual.Name,
        LinkType = individual.LinkType,
        Inactive = individual.Inactive ? true : null
    };

    /// <summary>
    /// A feature flag that is off on any returned achievement produces an account-wide note.
    /// </summary>
    private static string BuildLinksMessage(
        IReadOnlyDictionary<int, AchLinksResultModel> linksByAch, IReadOnlyList<Dictionary<string, object>> items)
    {
        var notes = new List<string>();
        // The individuals note is independent of the achievements branch below, so both feature
        // notes can appear together.
        if (linksByAch.Values.Any(l => !l.LinkedIndividualsEnabled))
            notes.Add("In the links section, linked individuals are not enabled for this account, so no individuals are listed — say so rather than reporting that nobody is linked.");
        // Because of the if/else, exactly one linked-achievements note is always added, so the
        // result is never an empty string.
        if (linksByAch.Values.Any(l => !l.LinkedAchievementsEnabled))
            notes.Add("In the links section, linked achievements are not enabled for this account, so no linked " +
                      "achievements are listed — say so rather than reporting that there are none.");
        else
            notes.Add("Linked achievements list only the linked achievements that the user can see: when none are " +
                      "listed, say there are none that the user can see, never that none exist, and never call the " +
                      "listed ones the only ones.");

        // Counts come from the finished items because individuals were paged in memory there.
        var withMoreIndividuals = items.Count(i => i.TryGetValue("linkedIndividualsHasMore", out var v) && v is bool b && b);
        if (withMoreIndividuals > 0)
            notes.Add($"{withMoreIndividuals} of the returned achievement(s) have more linked individuals than shown. " +
                      "Report counts from linkedIndividualsTotal, and call this tool again for those ids with linkedIndividualsSkip " +
                      "set to the item's linkedIndividualsNextSkip.");

        var withMoreAchievements = items.Count(i => i.TryGetValue("linkedAchievementsHasMore", out var v) && v is bool b && b);
        if (withMoreAchievements > 0)
            notes.Add($"{withMoreAchievements} of the returned achievement(s) have more linked achievements than shown. " +
                      "Report counts from linkedAchievementsTotal and linkedAchievementsBySide, and call this tool again for those " +
                      "ids with linkedAchievementsSkip set to the item's linkedAchievementsNextSkip.");

        return string.Join(" ", notes);
    }

    /// <summary>
    /// Alerts have no paging, so the only message is the disabled-feature note, and null otherwise.
    /// </summary>
    private static string BuildAlertsMessage(IReadOnlyDictionary<int, AchAlertsResultModel> alertsByAch) =>
        alertsByAch.Values.Any(a => !a.AlertsEnabled)
            ? "Alerts are not enabled for this account; say so rather than reporting that there are no alerts."
            : null;

    /// <summary>
    /// withMoreAttachments is counted by the caller from the items' attachmentsHasMore flags.
    /// </summary>
    private static string BuildAttachmentsMessage(
        IReadOnlyDictionary<int, AttachmentsPageResultModel> attachmentsByAch, int withMoreAttachments)
    {
        // A disabled flag on any entry takes precedence, and no paging note is added alongside it.
        if (attachmentsByAch.Values.Any(a => !a.Enabled))
            return "Attachments are not enabled for this account; say so rather than reporting that there are no files.";
        return withMoreAttachments > 0
            ? $"{withMoreAttachments} of the returned achievement(s) have more attachments than shown. Report counts from " +
              "attachmentsTotal, and call this tool again for those ids with attachmentsSkip set to the item's attachmentsNextSkip."
            : null;
    }

    /// <summary>
    /// The JsonProperty names set the reply keys for each pending field change.
    /// </summary>
    private sealed class ApprovalItem
    {
        [JsonProperty("field")] public string Field { get; set; }
        [JsonProperty("fieldKey")] public string FieldKey { get; set; }
        [JsonProperty("oldValue")] public string OldValue { get; set; }
        [JsonProperty("newValue")] public string NewValue { get; set; }
        [JsonProperty("changedBy")] public string ChangedBy { get; set; }
        [JsonProperty("changedAt")] public string ChangedAt { get; set; }
        [JsonProperty("created")] public bool Created { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
    }

    /// <summary>
    /// Field falls back to the internal Name when FieldName is null, while FieldKey always carries
    /// Name.
    /// </summary>
    private static ApprovalItem ToApprovalItem(PendingAgreementItemModel pending) => new()
    {
        Field = pending.FieldName ?? pending.Name,
        FieldKey = pending.Name,
        OldValue = pending.OldValue,
        NewValue = pending.NewValue,
        ChangedBy = pending.NameChangedBy,
        ChangedAt = pending.ChangedAt != default ? pending.ChangedAt.ToString("yyyy-MM-dd HH:mm") : null,
        Created = pending.Created,
        Status = pending.ApproveStatus.ToString()
    };

    /// <summary>
    /// Returns null when every achievement with pending changes awaits this user, because the
    /// items' flags already say so.
    /// </summary>
    private static string BuildApprovalsMessage(
        IReadOnlyDictionary<int, AgreementInfoModel> agreementByAch,
        IReadOnlyList<Dictionary<string, object>> items)
    {
        // An empty agreement map is read as the feature being off for the account, not as "nothing
        // pending".
        if (agreementByAch.Count == 0)
            return "The approval feature is not enabled for this account, so no approvals data is available — say " +
                   "so rather than reporting that nothing is pending.";

        // Counts only items with at least one listed change. Hidden agreements have an empty list,
        // so they never count here.
        var withPending = items.Count(i => i.TryGetValue("approvalsTotal", out var v) && v is int n && n > 0);
        if (withPending == 0)
            return "No field changes await approval on the accessible achievements.";

        // Example: 5 achievements with pending changes and 2 flagged awaitingMyApproval give "2 of
        // the 5", with 3 awaiting someone else.
        var awaitingMe = items.Count(i => i.TryGetValue("awaitingMyApproval", out var v) && v is bool b && b);
        var awaitingSomeoneElse = withPending - awaitingMe;
        return awaitingSomeoneElse > 0
            ? $"{awaitingMe} of the {withPending} achievement(s) with pending changes await THIS user's approval " +
              $"(awaitingMyApproval true); the other {awaitingSomeoneElse} await someone else — typically the user's " +
              "own manager — so do not present them as awaiting the user's approval."
            : null;
    }

    /// <summary>
    /// Missing keys map to an empty list, so callers never need their own TryGetValue for the
    /// per-achievement lists.
    /// </summary>
    private static IList<T> Section<T>(IReadOnlyDictionary<int, IList<T>> batch, int achId)
    {
        if (!batch.TryGetValue(achId, out var rows)) return Array.Empty<T>();
        return rows;
    }

    /// <summary>
    /// The checks are ordered: no totals at all, then a skip past every achievement's end, then the
    /// more-notes note. Only the first that applies is returned.
    /// </summary>
    private static string BuildNotesMessage(
        IReadOnlyDictionary<int, int> noteTotals, IReadOnlyDictionary<int, IList<AchNoteItemModel>> notesByAch, int notesSkip, int withMoreNotes)
    {
        // An empty totals map is read as no notes in range anywhere, and the message allows for
        // the feature being off.
        if (noteTotals.Count == 0)
            return "No notes found for the accessible achievements in the requested range " +
                   "(the Notes feature may also be disabled for this account).";
        // An empty page map together with a positive skip means the skip overshot for every
        // achievement. With skip 0, an empty page map falls through to the more-notes check.
        if (notesByAch.Count == 0 && notesSkip > 0)
            return $"notesSkip {notesSkip} is past the last note of every accessible achievement here; each item's notesTotal says how many notes it actually has.";
        return withMoreNotes > 0
            ? $"{withMoreNotes} of the returned achievement(s) have more notes than shown. " +
              "Report counts from notesTotal, and call this tool again for those ids with notesSkip " +
              "set to the item's notesNextSkip."
            : null;
    }

    /// <summary>
    /// Same ordering as the notes message, with wording for indicators.
    /// </summary>
    private static string BuildIndicatorsMessage(
        IReadOnlyDictionary<int, int> indicatorTotals, IReadOnlyDictionary<int, IList<AchIndicatorItemModel>> indicatorsByAch, int indicatorsSkip, int withMoreIndicators)
    {
        if (indicatorTotals.Count == 0)
            return "No indicators found for the accessible achievements (the Indicators feature may also be disabled for this account).";
        if (indicatorsByAch.Count == 0 && indicatorsSkip > 0)
            return $"indicatorsSkip {indicatorsSkip} is past the last indicator of every accessible achievement here; each item's indicatorsTotal says how many indicators it actually has.";
        return withMoreIndicators > 0
            ? $"{withMoreIndicators} of the returned achievement(s) have more indicators than shown. " +
              "Report counts from indicatorsTotal, and call this tool again for those ids with indicatorsSkip " +
              "set to the item's indicatorsNextSkip."
            : null;
    }

    /// <summary>
    /// Same ordering again. The empty case here does not mention a disabled feature.
    /// </summary>
    private static string BuildDeliverablesMessage(
        IReadOnlyDictionary<int, int> deliverableTotals, IReadOnlyDictionary<int, IList<AchDeliverableItemModel>> deliverablesByAch, int deliverablesSkip, int withMoreDeliverables)
    {
        if (deliverableTotals.Count == 0)
            return "No deliverables found for the accessible achievements.";
        if (deliverablesByAch.Count == 0 && deliverablesSkip > 0)
            return $"deliverablesSkip {deliverablesSkip} is past the last deliverable of every accessible achievement here; each item's deliverablesTotal says how many deliverables it actually has.";
        return withMoreDeliverables > 0
            ? $"{withMoreDeliverables} of the returned achievement(s) have more deliverables than shown. " +
              "Report counts from deliverablesTotal, and call this tool again for those ids with " +
              "deliverablesSkip set to the item's deliverablesNextSkip."
            : null;
    }

    /// <summary>
    /// The four trailing parameters are optional, so a call can pass only the first three.
    /// </summary>
    private static string BuildMessage(string notesMessage, string indicatorsMessage, string deliverablesMessage,
        string approvalsMessage = null, string linksMessage = null, string alertsMessage = null, string attachmentsMessage = null)
    {
        // OfType<string> drops the null parts; whatever remains is joined with single spaces.
        var notes = new[] { notesMessage, indicatorsMessage, deliverablesMessage, approvalsMessage, linksMessage, alertsMessage, attachmentsMessage }.OfType<string>().ToList();
        return notes.Count > 0 ? string.Join(" ", notes) : null;
    }

    /// <summary>
    /// Newtonsoft matches JSON names such as "notesPerAchievement" to these properties
    /// case-insensitively. The nullable ints keep an absent value apart from an explicit 0.
    /// </summary>
    private class DetailParameters
    {
        public int[] Ids { get; set; }
        public string[] Include { get; set; }
        public string Since { get; set; }
        public int? NotesPerAchievement { get; set; }
        public int? NotesSkip { get; set; }
        public int? IndicatorsPerAchievement { get; set; }
        public int? IndicatorsSkip { get; set; }
        public int? DeliverablesPerAchievement { get; set; }
        public int? DeliverablesSkip { get; set; }
        public int? TargetsPerDeliverable { get; set; }
        public int? LinkedIndividualsPerAchievement { get; set; }
        public int? LinkedIndividualsSkip { get; set; }
        public int? LinkedAchievementsPerAchievement { get; set; }
        public int? LinkedAchievementsSkip { get; set; }
        public int? AttachmentsPerAchievement { get; set; }
        public int? AttachmentsSkip { get; set; }
    }
}
