/*
 * Answers a chat tool call that expands notes, indicators, deliverables and approvals for a batch
 * of achievement ids. OnExecuteAsync parses the JSON arguments, normalises ids and section names,
 * clamps page sizes, and rejects any skip window past its limit before it touches data. It then
 * queries which of the ids the user may see, and only those ids go to the batch loaders. Each
 * section loader fetches per-achievement totals plus one page of rows. Every item carries its own
 * total, shown, hasMore and nextSkip fields, and the batch-wide hint texts are joined and passed
 * with the items to SerializeEnvelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools
{
    /// <summary>
    /// Registered under the IChatTool contract: Name, Description and GetParametersSchema describe
    /// the tool to the model, and OnExecuteAsync answers each call.
    /// </summary>
    [Export(typeof(IChatTool))]
    public class AchievementDetailTool : ChatToolBase
    {
        /// <summary>
        /// The only section names OnExecuteAsync acts on. The same array becomes the enum in the
        /// parameter schema, and names outside it are listed as unknown only when no known section
        /// remains.
        /// </summary>
        private static readonly string[] KnownSections = new[] { "notes", "indicators", "deliverables", "approvals" };

        // MaxNotesWindow bounds notesSkip + notesPerAchievement: paging stops where it cannot be served.
        private const int MaxNotesWindow = 500;
        // MaxIndicatorsWindow / MaxDeliverablesWindow bound indicatorsSkip + indicatorsPerAchievement
        // and deliverablesSkip + deliverablesPerAchievement for the same reason.
        private const int MaxIndicatorsWindow = 500;
        private const int MaxDeliverablesWindow = 500;
        /// <summary>
        /// Targets have no skip parameter, so this cap needs no matching window constant; it only
        /// clamps targetsPerDeliverable.
        /// </summary>
        private const int MaxTargetsPerDeliverable = 25;
        /// <summary>
        /// Distinct positive ids beyond the first 20 are dropped, and their count is added to
        /// totalAvailable so the envelope shows more exist than were returned.
        /// </summary>
        private const int MaxIds = 20;
        /// <summary>
        /// Defaults apply when a count is missing, zero or negative; the Max values clamp anything
        /// larger (see ResolveCap).
        /// </summary>
        private const int DefaultNotesPerAchievement = 10;
        private const int MaxNotesPerAchievement = 50;
        private const int DefaultIndicatorsPerAchievement = 10;
        private const int MaxIndicatorsPerAchievement = 50;
        private const int DefaultDeliverablesPerAchievement = 10;
        private const int MaxDeliverablesPerAchievement = 50;
        private const int DefaultTargetsPerDeliverable = 5;

        /// <summary>
        /// Every data read in OnExecuteAsync goes through this: cached filters, the access query
        /// and the per-section batch loaders.
        /// </summary>
        private readonly IUtilityServices _utilityServices;

        public override string Name => "get_achievement_detail";

        /// <summary>
        /// Model-facing text. Its key names (notesTotal, notesNextSkip, awaitingMyApproval,
        /// TargetsTotal and so on) must stay in step with what OnExecuteAsync and the loaders emit.
        /// The limit of 20 is written literally here rather than taken from MaxIds, so change both
        /// together.
        /// </summary>
        public override string Description =>
            "Expands detail sections for specific achievements the user may access. " +
            "Resolve the achievement ids via get_achievements first; never guess ids. " +
            "Supported sections: 'notes' — the human-written notes, comments and feedback attached to each achievement, newest first; " +
            "'indicators' — the dated milestones tracking the achievement, earliest due first, each with its status title and a precomputed 'overdue' flag; " +
            "'deliverables' — what the achievement must produce, each with its 'targets' nested inside it; " +
            "'approvals' — the field changes on the achievement that still await a manager's approval (field, old and new value, who changed it and when, decision status), with per-item facts 'pendingChanges', 'firstTimeApproval', 'approvalStatus' and 'awaitingMyApproval' (true only when THIS user may approve them: they manage an owner, or they are an administrator; false means the changes await someone else, typically the user's own manager — never present those as awaiting the user's approval). " +
            "Achievements the user is not allowed to see are silently omitted from the result. " +
            "Deliverables carry no dates of their own — due dates belong to indicators. " +
            "Targets are declarative criteria only: no actual or achieved value is recorded anywhere in the system, " +
            "so never state or imply that a target was met, missed, on track or at risk — report the criterion and say attainment is not tracked. " +
            "Use 'since' to limit notes to a date range, and notesPerAchievement, indicatorsPerAchievement, " +
            "deliverablesPerAchievement and targetsPerDeliverable to control depth. " +
            "NOTES ARE PAGED PER ACHIEVEMENT, independently of the achievement list: every item reports 'notesTotal' (how many notes match the request in full), " +
            "'notesShown', 'notesHasMore' and 'notesNextSkip'. State counts from 'notesTotal' — never infer them from how many notes came back. " +
            "When an item's 'notesHasMore' is true, call this tool again for that id with 'notesSkip' set to its 'notesNextSkip'. " +
            "Do NOT use metadata.truncated or metadata.nextSkip to page notes — those page the ACHIEVEMENT list. " +
            // INDICATORS AND DELIVERABLES ARE PAGED THE SAME WAY ('indicatorsSkip' / 'deliverablesSkip'). Targets
            // are not paged: each deliverable reports 'TargetsTotal' and 'TargetsHasMore' instead — read those.
            "INDICATORS AND DELIVERABLES ARE PAGED THE SAME WAY: every item reports 'indicatorsTotal', 'indicatorsShown', " +
            "'indicatorsHasMore' and 'indicatorsNextSkip' (and the same four for deliverables); state counts from the totals, " +
            "and page with 'indicatorsSkip' / 'deliverablesSkip'. Targets are not paged: each deliverable reports " +
            "'TargetsTotal' and 'TargetsHasMore'; state target counts from 'TargetsTotal'. " +
            "Maximum 20 achievement ids per call; if metadata.truncated is true, call again with the remaining ids (metadata.nextSkip tells how many achievements were returned).";

        /// <summary>
        /// A null utilityServices fails at construction time rather than on the first tool call;
        /// log is handed to the base class.
        /// </summary>
        public AchievementDetailTool(ILog log, IUtilityServices utilityServices)
            : base(log)
        {
            _utilityServices = utilityServices ?? throw new ArgumentNullException(nameof(utilityServices));
        }

        // The item here is one whole achievement, so point at less depth.
        protected override string PartialResultPagingHint(int nextSkip)
            => "To get the rest, call this tool again with the requested ids that are not in this result.";

        /// <summary>
        /// Points the caller at depth parameters and the include list rather than at skip, because
        /// one item is a whole achievement and cannot be split further.
        /// </summary>
        protected override string OversizedItemHint => "Instead, ask for less of each achievement: lower notesPerAchievement, indicatorsPerAchievement, deliverablesPerAchievement or targetsPerDeliverable, or leave sections out of include.";

        public override object GetParametersSchema()
        {
            return new
            {
                type = "object",
                properties = new
                {
                    ids = new
                    {
                        type = "array",
                        items = new { type = "integer" },
                        description = "The achievement ids to expand (required, 1-20). Resolve ids via get_achievements first; never guess ids."
                    },
                    include = new
                    {
                        type = "array",
                        items = new { type = "string", @enum = KnownSections },
                        description = "The detail sections to include (required). Supported: 'notes', 'indicators', 'deliverables', 'approvals'. A section that is not requested is absent from each item."
                    },
                    since = new
                    {
                        type = "string",
                        description = "Optional ISO date (YYYY-MM-DD). Only notes modified on or after this date are returned. Applies to the 'notes' section only."
                    },
                    notesPerAchievement = new
                    {
                        type = "integer",
                        description = $"Maximum notes per achievement, newest first. Default {DefaultNotesPerAchievement}, maximum {MaxNotesPerAchievement}."
                    },
                    notesSkip = new
                    {
                        type = "integer",
                        description =
                            "Number of notes to skip per achievement, newest first. Default 0. " +
                            "To read the next page of one achievement's notes, pass the value " +
                            "that achievement's item reported as 'notesNextSkip'. " +
                            $"notesSkip + notesPerAchievement may not exceed {MaxNotesWindow}; " +
                            "beyond that, narrow the request with 'since'."
                    },
                    indicatorsPerAchievement = new
                    {
                        type = "integer",
                        description = $"Maximum indicators per achievement, earliest due first. Default {DefaultIndicatorsPerAchievement}, maximum {MaxIndicatorsPerAchievement}."
                    },
                    indicatorsSkip = new
                    {
                        type = "integer",
                        description =
                            "Number of indicators to skip per achievement, earliest due first. Default 0. " +
                            "To read the next page of one achievement's indicators, pass the value " +
                            "that achievement's item reported as 'indicatorsNextSkip'. " +
                            $"indicatorsSkip + indicatorsPerAchievement may not exceed {MaxIndicatorsWindow}."
                    },
                    deliverablesPerAchievement = new
                    {
                        type = "integer",
                        description = $"Maximum deliverables per achievement. Default {DefaultDeliverablesPerAchievement}, maximum {MaxDeliverablesPerAchievement}."
                    },
                    deliverablesSkip = new
                    {
                        type = "integer",
                        description =
                            "Number of deliverables to skip per achievement. Default 0. " +
                            "To read the next page of one achievement's deliverables, pass the value " +
                            "that achievement's item reported as 'deliverablesNextSkip'. " +
                            $"deliverablesSkip + deliverablesPerAchievement may not exceed {MaxDeliverablesWindow}."
                    },
                    targetsPerDeliverable = new
                    {
                        type = "integer",
                        description = $"Maximum targets nested in each deliverable. Default {DefaultTargetsPerDeliverable}, maximum {MaxTargetsPerDeliverable}."
                    }
                },
                required = new[] { "ids", "include" }
            };
        }

        /// <summary>
        /// Validation runs first and returns plain message JSON with only metadata.recordType on
        /// any failure. Otherwise the order is: access query, then the section loaders awaited one
        /// after another, then item assembly, then batch hints. Only requested sections are
        /// fetched, and only their keys appear in the items.
        /// </summary>
        public override async Task<string> OnExecuteAsync(string arguments)
        {
            // Null arguments are read as an empty object, and a JSON null literal is replaced by a
            // fresh DetailParameters, so later code only checks individual properties. Malformed
            // JSON makes DeserializeObject throw, and this method does not catch it.
            var parameters = JsonConvert.DeserializeObject<DetailParameters>(arguments ?? "{}") ?? new DetailParameters();

            // Drops zero and negative ids and duplicates while keeping first-seen order; for
            // example [5, 0, 5, -2, 9] becomes [5, 9].
            var ids = (parameters.Ids ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToArray();
            // Returns before any query, so an empty or all-invalid id list costs no data access.
            if (ids.Length == 0)
            {
                return JsonConvert.SerializeObject(new { message = "No achievement ids provided. Pass 1-20 achievement ids (resolve them via get_achievements first).", metadata = new { recordType = "AchievementDetail" } });
            }

            // Hard cap: never hydrate more than MaxIds achievements. metadata.truncated signals the caller to page.
            var droppedIds = ids.Length > MaxIds ? ids.Length - MaxIds : 0;
            // With 25 distinct ids, droppedIds is 5 and the first 20 in request order are kept.
            // Which ids survive therefore depends on the order the caller sent them.
            if (ids.Length > MaxIds)
            {
                ids = ids.Take(MaxIds).ToArray();
            }

            // Trims, lowercases and deduplicates section names, so " Notes " and "NOTES" both
            // become "notes"; null and blank entries are removed before matching.
            var include = (parameters.Include ?? Array.Empty<string>()).Select(s => s?.Trim().ToLowerInvariant()).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();
            // Used only in the no-section message below; when at least one known section is
            // present, unknown names are ignored without mention.
            var unknown = include.Except(KnownSections).ToArray();
            var includeNotes = include.Contains("notes");
            var includeIndicators = include.Contains("indicators");
            var includeDeliverables = include.Contains("deliverables");
            var includeApprovals = include.Contains("approvals");
            // The call is rejected only when none of the four sections remains after normalising.
            if (!includeNotes && !includeIndicators && !includeDeliverables && !includeApprovals)
            {
                return JsonConvert.SerializeObject(new { message = $"No supported section requested. Supported sections: {string.Join(", ", KnownSections)}." + (unknown.Length > 0 ? $" Unknown sections ignored: {string.Join(", ", unknown)}." : string.Empty), metadata = new { recordType = "AchievementDetail" } });
            }

            DateTime? since = null;
            // An unparseable since is ignored rather than rejected, so notes come back unfiltered
            // by date. TryParse uses the current culture.
            if (!string.IsNullOrWhiteSpace(parameters.Since) && DateTime.TryParse(parameters.Since, out var sinceDate))
            {
                since = sinceDate;
            }

            // Per-item caps.
            var notesPerAchievement = ResolveCap(parameters.NotesPerAchievement, DefaultNotesPerAchievement, MaxNotesPerAchievement);
            var indicatorsPerAchievement = ResolveCap(parameters.IndicatorsPerAchievement, DefaultIndicatorsPerAchievement, MaxIndicatorsPerAchievement);
            var deliverablesPerAchievement = ResolveCap(parameters.DeliverablesPerAchievement, DefaultDeliverablesPerAchievement, MaxDeliverablesPerAchievement);
            var targetsPerDeliverable = ResolveCap(parameters.TargetsPerDeliverable, DefaultTargetsPerDeliverable, MaxTargetsPerDeliverable);
            // A missing or negative skip becomes 0. There is no upper clamp here; the window check
            // below is what bounds it.
            var notesSkip = parameters.NotesSkip.HasValue && parameters.NotesSkip.Value > 0 ? parameters.NotesSkip.Value : 0;
            // Uses the clamped page size, so notesPerAchievement 80 counts as 50. For example,
            // notesSkip 455 with 50 gives 505, which is over 500, and the whole call is rejected
            // even if other sections were requested too.
            if (includeNotes && notesSkip + notesPerAchievement > MaxNotesWindow)
            {
                return JsonConvert.SerializeObject(new { message =
                    $"notesSkip {notesSkip} with notesPerAchievement {notesPerAchievement} reaches past the maximum note window of {MaxNotesWindow}. " +
                    "Narrow the request with 'since' instead of paging further.", metadata = new { recordType = "AchievementDetail" } });
            }

            // Same normalisation as notesSkip; the window check applies only when indicators are
            // requested.
            var indicatorsSkip = parameters.IndicatorsSkip.HasValue && parameters.IndicatorsSkip.Value > 0 ? parameters.IndicatorsSkip.Value : 0;
            if (includeIndicators && indicatorsSkip + indicatorsPerAchievement > MaxIndicatorsWindow)
            {
                return JsonConvert.SerializeObject(new { message =
                    $"indicatorsSkip {indicatorsSkip} with indicatorsPerAchievement {indicatorsPerAchievement} reaches past the maximum indicator window of {MaxIndicatorsWindow}. " +
                    "Indicators beyond that window cannot be listed.", metadata = new { recordType = "AchievementDetail" } });
            }

            // Same pattern as notes and indicators. A deliverables overrun rejects the call before
            // any data is loaded.
            var deliverablesSkip = parameters.DeliverablesSkip.HasValue && parameters.DeliverablesSkip.Value > 0 ? parameters.DeliverablesSkip.Value : 0;
            if (includeDeliverables && deliverablesSkip + deliverablesPerAchievement > MaxDeliverablesWindow)
            {
                return JsonConvert.SerializeObject(new { message =
                    $"deliverablesSkip {deliverablesSkip} with deliverablesPerAchievement {deliverablesPerAchievement} reaches past the maximum deliverable window of {MaxDeliverablesWindow}. " +
                    "Deliverables beyond that window cannot be listed.", metadata = new { recordType = "AchievementDetail" } });
            }

            // GroundingWorkspaceId falls back to 0 when null. The id list goes in as
            // LinkedAchievementsIds, and StartDate/EndDate span the whole DateTime range. This
            // object is mutated below for the second query, so it must not be shared.
            var filter = new FilterModel
            {
                WorkspaceId = GroundingWorkspaceId ?? 0,
                Statuses = _utilityServices.Filters.GetCachedStatuses(),
                RangePoints = _utilityServices.Filters.GetRangePoints(true),
                Deleted = false,
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MaxValue,
                InactiveIndividuals = true,
                LinkedAchievementsIds = ids,
            };

            // Grounding workspace first, so its records win any id overlap with the other workspaces.
            var accessible = _utilityServices.Security.AchListQuery(out _, filter, 0, int.MaxValue, true).ToList();
            // The second query runs only when a positive grounding workspace is set, and it reuses
            // the same filter with WorkspaceId set to 0. UnionBy keeps the first list's entry for
            // each duplicate Id and appends unseen ones, so grounding records come first in the
            // output order.
            if (GroundingWorkspaceId.GetValueOrDefault() > 0)
            {
                filter.WorkspaceId = 0;
                var accessibleFromAnyWorkspace = _utilityServices.Security.AchListQuery(out _, filter, 0, int.MaxValue, true).ToList();
                accessible = accessible.UnionBy(accessibleFromAnyWorkspace, a => a.Id).ToList();
            }
            // None of the ids are visible to the user. totalAvailable then carries only
            // droppedIds, so 25 requested ids with none accessible reports 5.
            if (accessible.Count == 0)
            {
                return SerializeEnvelope(Array.Empty<object>(), recordTypeName: "AchievementDetail", totalAvailable: droppedIds, skip: 0,
                    message: "No matching achievements were found. The ids may not exist or may not be accessible to this user.");
            }

            // Only ids that passed the access query reach the loaders, so rows for achievements
            // the user cannot see are never loaded.
            var accessibleIds = accessible.Select(a => a.Id).ToArray();

            // Per-achievement totals first, then the section windows, so every item can report
            // hasMore/nextSkip for its own section independently of the achievement-list paging.
            IReadOnlyDictionary<int, int> noteTotals = null;
            // Note totals use the same since as the note rows, so notesTotal counts exactly the
            // set the pages are cut from.
            if (includeNotes)
            {
                noteTotals = await _utilityServices.Achievements.GetAchievementNoteCountsBatchAsync(accessibleIds, since);
            }

            IReadOnlyDictionary<int, IList<AchNoteItemModel>> notesByAch = null;
            if (includeNotes)
            {
                // notesPerAchievement and notesSkip are applied per achievement inside the batch
                // call, not across the whole batch.
                notesByAch = await _utilityServices.Achievements.GetAchievementNotesBatchAsync(accessibleIds, since, notesPerAchievement, notesSkip);
            }

            IReadOnlyDictionary<int, int> indicatorTotals = null;
            if (includeIndicators)
            {
                // Indicators take no date filter, so the totals are unfiltered counts per
                // achievement.
                indicatorTotals = await _utilityServices.Achievements.GetAchievementIndicatorCountsBatchAsync(accessibleIds);
            }

            IReadOnlyDictionary<int, IList<AchIndicatorItemModel>> indicatorsByAch = null;
            if (includeIndicators)
            {
                // The same skip and page size apply to every achievement in the batch; per-id
                // paging happens by calling again with a single id.
                indicatorsByAch = await _utilityServices.Achievements.GetAchievementIndicatorsBatchAsync(
                    accessibleIds, indicatorsPerAchievement, indicatorsSkip);
            }

            IReadOnlyDictionary<int, int> deliverableTotals = null;
            if (includeDeliverables)
            {
                deliverableTotals = await _utilityServices.Achievements.GetAchievementDeliverableCountsBatchAsync(accessibleIds);
            }

            IReadOnlyDictionary<int, IList<AchDeliverableItemModel>> deliverablesByAch = null;
            if (includeDeliverables)
            {
                // targetsPerDeliverable travels with the deliverable page because targets are
                // nested inside each deliverable and have no skip of their own.
                deliverablesByAch = await _utilityServices.Achievements.GetAchievementDeliverablesBatchAsync(
                    accessibleIds, deliverablesPerAchievement, targetsPerDeliverable, deliverablesSkip);
            }

            IReadOnlyDictionary<int, IList<PendingAgreementItemModel>> approvalsByAch = null;
            if (includeApprovals)
            {
                // Pending approval rows have no page size or skip; every row the loader returns is
                // used.
                approvalsByAch = await _utilityServices.Achievements.GetAchievementPendingApprovalsBatchAsync(accessibleIds);
            }

            IReadOnlyDictionary<int, AgreementInfoModel> agreementByAch = null;
            if (includeApprovals)
            {
                // Takes the accessible models rather than their ids. An empty result is later read
                // as the approval feature being off (see BuildApprovalsMessage).
                agreementByAch = await _utilityServices.Achievements.GetAchievementAgreementBatchAsync(accessible);
            }

            // Builds one dictionary per accessible achievement, in accessible order, so the JSON
            // keys follow insertion order and absent sections simply have no keys.
            var items = accessible.Select(a =>
            {
                var item = new Dictionary<string, object>
                {
                    ["achievementId"] = a.Id,
                    ["title"] = a.Title,
                    ["status"] = a.StatusTitle,
                };

                // Every section reports its own paging block off the per-achievement totals, so a fetched
                // but empty section still says how many records there are and where to ask for more.
                if (notesByAch != null && noteTotals != null)
                {
                    // Section yields an empty list for an achievement with no rows, so the paging
                    // fields are still written.
                    var notes = Section(notesByAch, a.Id);
                    var total = noteTotals.TryGetValue(a.Id, out var c) ? c : 0;
                    // notesSkip 10, 10 notes shown and total 25 gives 20 < 25, so hasMore is true
                    // and notesNextSkip is 20. With total 20, hasMore is false and notesNextSkip
                    // is null. A skip past the total shows 0 notes and hasMore false.
                    var notesHasMore = notesSkip + notes.Count < total;
                    item["notes"] = notes;
                    item["notesTotal"] = total;
                    item["notesSkip"] = notesSkip;
                    item["notesShown"] = notes.Count;
                    item["notesHasMore"] = notesHasMore;
                    item["notesNextSkip"] = notesHasMore ? notesSkip + notes.Count : (int?)null;
                }

                if (indicatorsByAch != null && indicatorTotals != null)
                {
                    var list = Section(indicatorsByAch, a.Id);
                    var total = indicatorTotals.TryGetValue(a.Id, out var c) ? c : 0;
                    // Same arithmetic as notes: skip plus rows shown, compared with the
                    // per-achievement total.
                    var hasMore = indicatorsSkip + list.Count < total;
                    item["indicators"] = list;
                    item["indicatorsTotal"] = total;
                    item["indicatorsSkip"] = indicatorsSkip;
                    item["indicatorsShown"] = list.Count;
                    item["indicatorsHasMore"] = hasMore;
                    item["indicatorsNextSkip"] = hasMore ? indicatorsSkip + list.Count : (int?)null;
                }

                if (deliverablesByAch != null && deliverableTotals != null)
                {
                    var list = Section(deliverablesByAch, a.Id);
                    var total = deliverableTotals.TryGetValue(a.Id, out var c) ? c : 0;
                    // Deliverable paging counts deliverables only; nested targets do not affect
                    // hasMore or nextSkip.
                    var hasMore = deliverablesSkip + list.Count < total;
                    item["deliverables"] = list;
                    item["deliverablesTotal"] = total;
                    item["deliverablesSkip"] = deliverablesSkip;
                    item["deliverablesShown"] = list.Count;
                    item["deliverablesHasMore"] = hasMore;
                    item["deliverablesNextSkip"] = hasMore ? deliverablesSkip + list.Count : (int?)null;
                }

                if (approvalsByAch != null && agreementByAch != null)
                {
                    // agreement is null when the batch has no entry for this id, and the
                    // null-conditional reads below then fall back or yield false.
                    agreementByAch.TryGetValue(a.Id, out var agreement);
                    // hideApproval wins over everything else: it is the same rule that produces an empty 'approvals' section, so the per-item facts must honour it too.
                    var hideApproval = agreement?.HideApproval ?? a.HideApproval;
                    // A hidden achievement gets an empty list without reading approvalsByAch, so
                    // its rows never reach the output.
                    var approvals = hideApproval
                        ? new List<ApprovalItem>()
                        : Section(approvalsByAch, a.Id).Select(ToApprovalItem).ToList();

                    item["approvals"] = approvals;
                    // This is the count of returned rows rather than a separately loaded total,
                    // because approvals are not paged.
                    item["approvalsTotal"] = approvals.Count;
                    // Parsed as hideApproval ? 0 : (agreement?.ChangesCount ?? 0), so a missing
                    // agreement also reports 0.
                    item["pendingChanges"] = hideApproval ? 0 : agreement?.ChangesCount ?? 0;
                    item["firstTimeApproval"] = agreement != null && !hideApproval && agreement.Pending && agreement.FirstTime;
                    // Null when hidden or when no agreement exists; otherwise the text form of
                    // Approve.
                    item["approvalStatus"] = hideApproval ? null : agreement?.Approve.ToString();
                    // True only when the agreement exists, is not hidden, is pending and CanAgree
                    // is set; all four must hold.
                    item["awaitingMyApproval"] = agreement != null && !hideApproval && agreement.Pending && agreement.CanAgree;
                }

                return item;
            }).ToList();

            // Aggregate hints across the batch, so one achievement's bounded window cannot hide another's backlog.
            var notesMessage = noteTotals != null && notesByAch != null
                ? BuildNotesMessage(noteTotals, notesByAch, notesSkip, items.Count(i => i.TryGetValue("notesHasMore", out var v) && v is bool b && b))
                : null;
            // The hasMore counts are read back from the finished item dictionaries, so they match
            // exactly what each item reports.
            var indicatorsMessage = indicatorTotals != null && indicatorsByAch != null
                ? BuildIndicatorsMessage(indicatorTotals, indicatorsByAch, indicatorsSkip, items.Count(i => i.TryGetValue("indicatorsHasMore", out var v) && v is bool b && b))
                : null;
            var deliverablesMessage = deliverableTotals != null && deliverablesByAch != null
                ? BuildDeliverablesMessage(deliverableTotals, deliverablesByAch, deliverablesSkip, items.Count(i => i.TryGetValue("deliverablesHasMore", out var v) && v is bool b && b))
                : null;
            // Takes the items because it counts approvalsTotal and awaitingMyApproval from them
            // rather than recomputing them.
            var approvalsMessage = approvalsByAch != null && agreementByAch != null
                ? BuildApprovalsMessage(agreementByAch, items)
                : null;
            // A null message means no section produced a hint.
            var message = BuildMessage(notesMessage, indicatorsMessage, deliverablesMessage, approvalsMessage);

            // totalAvailable counts accessible plus dropped ids: 25 requested, 18 of the first 20
            // accessible gives 18 + 5 = 23. skip is always 0 because the achievement list itself
            // is not paged by offset.
            return SerializeEnvelope(items, recordTypeName: "AchievementDetail", totalAvailable: accessible.Count + droppedIds, skip: 0, message: message);
        }

        /// <summary>
        /// OfType&lt;string&gt; drops null hints. The hints are joined in fixed order: notes,
        /// indicators, deliverables, approvals.
        /// </summary>
        private static string BuildMessage(string notesMessage, string indicatorsMessage, string deliverablesMessage, string approvalsMessage = null)
        {
            var hints = new[] { notesMessage, indicatorsMessage, deliverablesMessage, approvalsMessage }
                .OfType<string>()
                .ToList();
            return hints.Count == 0 ? null : string.Join(" ", hints);
        }

        /// <summary>
        /// The checks run in order: an empty agreement map first, then no pending rows, then the
        /// split between changes awaiting this user and changes awaiting others.
        /// </summary>
        private static string BuildApprovalsMessage(IReadOnlyDictionary<int, AgreementInfoModel> agreementByAch, IReadOnlyList<Dictionary<string, object>> items)
        {
            if (agreementByAch.Count == 0)
            {
                return "The approval feature is not enabled for this account, so no approvals data is available — say so rather than reporting that nothing is pending.";
            }

            // Counts items with at least one visible pending row; hidden approvals report 0 and
            // are not counted.
            var withPending = items.Count(i => i.TryGetValue("approvalsTotal", out var v) && v is int c && c > 0);
            if (withPending == 0)
            {
                return "No field changes await approval on the accessible achievements.";
            }

            // Two different things can both be true: changes awaiting the user's approval, and changes
            // that are the user's own and await someone else — do not let a generic count blur them.
            var forMe = items.Count(i => i.TryGetValue("awaitingMyApproval", out var v) && v is bool b && b);
            // forMe is counted independently of approvalsTotal, so forOthers can be zero or
            // negative, and either returns null. For example, 3 items with pending changes and 1
            // awaiting this user gives "1 of the 3 … the other 2".
            var forOthers = withPending - forMe;
            return forOthers <= 0 ? null : $"{forMe} of the {withPending} achievement(s) with pending changes await THIS user's approval (awaitingMyApproval true); the other {forOthers} await someone else — typically the user's own manager — so do not present them as awaiting the user's approval.";
        }

        /// <summary>
        /// Field falls back to the internal Name when FieldName is null. A default ChangedAt is
        /// emitted as null rather than as a formatted minimum date.
        /// </summary>
        private static ApprovalItem ToApprovalItem(PendingAgreementItemModel pending) => new ApprovalItem
        {
            Field = pending.FieldName ?? pending.Name,
            FieldKey = pending.Name,
            OldValue = pending.OldValue,
            NewValue = pending.NewValue,
            ChangedBy = pending.NameChangedBy,
            ChangedAt = pending.ChangedAt == default ? null : pending.ChangedAt.ToString("yyyy-MM-dd HH:mm"),
            Created = pending.Created,
            Status = pending.ApproveStatus.ToString()
        };

        /// <summary>
        /// Serialisation shape for one pending change; the JsonProperty names are the camelCase
        /// keys the model sees inside 'approvals'.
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
        /// For example, (null, 10, 50) gives 10, (0, 10, 50) gives 10, (80, 10, 50) gives 50, and
        /// (7, 10, 50) gives 7.
        /// </summary>
        private static int ResolveCap(int? requested, int defaultValue, int max) =>
            requested.HasValue && requested.Value > 0 ? Math.Min(requested.Value, max) : defaultValue;

        /// <summary>
        /// Returns an empty array instead of null for ids missing from a batch, so callers can read
        /// Count without checking.
        /// </summary>
        private static IList<T> Section<T>(IReadOnlyDictionary<int, IList<T>> batch, int achId) =>
            batch.TryGetValue(achId, out var list) ? list : Array.Empty<T>();

        // Nothing fetched for the whole request (a notesSkip past the end of every accessible achievement
        // reads the same way) → say so with the skip and counts; otherwise only report additional pages.
        private static string BuildNotesMessage(IReadOnlyDictionary<int, int> noteTotals, IReadOnlyDictionary<int, IList<AchNoteItemModel>> notesByAch, int notesSkip, int withMoreNotes)
        {
            // An empty count map means the count loader returned nothing for any id, which is read
            // as no notes at all.
            if (noteTotals.Count == 0)
            {
                return "No notes found for the accessible achievements in the requested range (the Notes feature may also be disabled for this account).";
            }

            if (notesByAch.Count == 0 && notesSkip > 0)
            {
                return $"notesSkip {notesSkip} is past the last note of every accessible achievement here; each item's notesTotal says how many notes it actually has.";
            }

            // Reached when some notes exist; null when no returned item has more notes than shown.
            return withMoreNotes <= 0
                ? null
                : $"{withMoreNotes} of the returned achievement(s) have more notes than shown. Report counts from notesTotal, and call this tool again for those ids with notesSkip set to the item's notesNextSkip.";
        }

        private static string BuildIndicatorsMessage(IReadOnlyDictionary<int, int> indicatorTotals, IReadOnlyDictionary<int, IList<AchIndicatorItemModel>> indicatorsByAch, int indicatorsSkip, int withMoreIndicators)
        {
            // Same three-step check as BuildNotesMessage: no totals, skip overrun, then the count
            // of items with more.
            if (indicatorTotals.Count == 0)
            {
                return "No indicators found for the accessible achievements (the Indicators feature may also be disabled for this account).";
            }

            // Empty rows because indicatorsSkip is past the end look identical to "filter matched nothing":
            // without the skip the caller cannot tell whether that is a real answer or a paging overrun.
            if (indicatorsByAch.Count == 0 && indicatorsSkip > 0)
            {
                return $"indicatorsSkip {indicatorsSkip} is past the last indicator of every accessible achievement here; each item's indicatorsTotal says how many indicators it actually has.";
            }

            return withMoreIndicators <= 0
                ? null
                : $"{withMoreIndicators} of the returned achievement(s) have more indicators than shown. Report counts from indicatorsTotal, and call this tool again for those ids with indicatorsSkip set to the item's indicatorsNextSkip.";
        }

        private static string BuildDeliverablesMessage(IReadOnlyDictionary<int, int> deliverableTotals, IReadOnlyDictionary<int, IList<AchDeliverableItemModel>> deliverablesByAch, int deliverablesSkip, int withMoreDeliverables)
        {
            // Same three-step check as notes and indicators; unlike those, the empty case does not
            // mention a disabled feature.
            if (deliverableTotals.Count == 0)
            {
                return "No deliverables found for the accessible achievements.";
            }

            if (deliverablesByAch.Count == 0 && deliverablesSkip > 0)
            {
                return $"deliverablesSkip {deliverablesSkip} is past the last deliverable of every accessible achievement here; each item's deliverablesTotal says how many deliverables it actually has.";
            }

            return withMoreDeliverables <= 0
                ? null
                : $"{withMoreDeliverables} of the returned achievement(s) have more deliverables than shown. Report counts from deliverablesTotal, and call this tool again for those ids with deliverablesSkip set to the item's deliverablesNextSkip.";
        }

        /// <summary>
        /// Binding target for the tool arguments. Newtonsoft matches property names
        /// case-insensitively, so camelCase keys such as notesPerAchievement bind here. The
        /// nullable ints let a missing value fall through to the defaults.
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
        }
    }
}
