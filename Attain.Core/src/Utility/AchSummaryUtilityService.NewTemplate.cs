/*
 * Builds the HTML body of the achievement summary e-mail for one individual, or returns null when
 * there is nothing to report. It first loads the recipient's context, then fills each enabled
 * section's list: the recipient's open achievements, the two one-degree achievement sections, and
 * the direct-report section. Each section runs only when its key is in sections.
 * ProcessOneDegreeAchievements builds the one-degree lists. CalculatePendingAgreement then adjusts
 * the pending flags of all three achievement lists before any line is rendered. Counters gathered
 * while rendering feed the summary sentence, and the sections are appended after the greeting in a
 * fixed order.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{
    public partial class AchSummaryUtilityService : UtilityService, IAchSummaryUtilityService
    {
        /// <summary>
        /// sections holds the enabled section keys; a missing key leaves that section's list empty
        /// and its header out of the output.
        /// </summary>
        private string AchSummaryNewTemplate(int indId, ICollection<string> sections)
        {
            // The individual's account supplies the scope for the show-inactive setting; with no
            // linked account, 0 is passed as the account id.
            var accountId = Db.Set<CORAccount>().Where(x => x.IndId.HasValue && x.IndId == indId).FirstOrDefault()?.Id ?? 0;
            var showInactive = this.Utility.Individuals.GetSetting<bool>("general*show-inactive-ind", accountId);

            // indId must name an existing individual, because recipient is used without a null
            // check in the queries below.
            var recipient = Db.Set<CORInd>().Include(x => x.Status).FirstOrDefault(x => x.Id == indId);
            // With no organisation link, the first organisation in the table is used; org can
            // still be null, which the footer handles with an empty title.
            var org = Db.Set<CORIndToOrg>().Include(x => x.Org).FirstOrDefault(x => x.IndId == indId)?.Org ?? Db.Set<COROrg>().FirstOrDefault();
            // These direct-report ids cover every relation where the recipient is the parent,
            // whatever the role or status, and are used for link handling and the "This Supports
            // Nobody" owner check.
            var recipDirRepIds = Db.Set<CORIndToInd>().Where(x => x.ParentId == recipient.Id).Select(x => x.ChildId).ToList();
            // recipHasManager is true when the recipient appears as a child in any individual
            // relation; it gates "Pending Approval" on the recipient's own items.
            var recipHasManager = Db.Set<CORIndToInd>().Count(x => x.ChildId == indId) > 0;

            // Open individual status ids, used later to tell whether a direct report was still
            // open before being deactivated.
            var openIndStatuses = Db.Set<REFStatus>().Where(x => x.Subject.InternalRef == "ind" && x.Open).Select(x => x.Id).ToList();
            // Colour for deactivated direct-report lines, falling back to "#999" when that status
            // row is missing.
            var closedIndStatusColor = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "13")?.Color ?? "#999";

            // Open achievements that user supports
            var yourAchIds = Db.Set<CORAchToInd>().Include(x => x.Role).Where(x => x.IndId == indId && x.Role.Primary == true).Select(x => x.AchId).ToList();
            // yourAchIds, above, holds every achievement where the recipient has a primary role,
            // open or closed, and the one-degree sections reuse it as their anchor.
            var yourAch = new List<AchItemLinkedModel>();
            List<CORAchToAchIndicator> yourChildIndicators = null;
            if (sections.Contains("ach-your-open"))
            {
                // Narrowed to the open ones, and only these are rendered and linked in this
                // section.
                var yourOpenAchIds = Db.Set<CORAch>().Include(x => x.Status).Where(x => yourAchIds.Contains(x.Id) && x.Status.Open == true).Select(x => x.Id).ToList();
                yourAch = Db.Set<CORAch>().Include(x => x.Status).Where(x => yourOpenAchIds.Contains(x.Id)).ToList()
                    .Select(x => new AchItemLinkedModel(x.ToItemModel(Db, false))).OrderBy(x => x.Status.Order).ToList();
                // Primary owners of each own item are attached in memory from one query rather
                // than one query per item.
                var yourChildAch = Db.Set<CORAchToInd>().Include(x => x.Role).Include(x => x.Ind).ThenInclude(x => x.Status).ThenInclude(x => x.Subject).Where(x => yourOpenAchIds.Contains(x.AchId) && x.Role.Primary == true).ToList();
                foreach (var item in yourAch) item.PrimaryInds = yourChildAch.Where(x => x.AchId == item.Id).Select(x => x.Ind.ToItemWithColor()).ToList();
                yourChildIndicators = Db.Set<CORAchToAchIndicator>().Include(x => x.Indicator).Include(x => x.Indicator.Status).Where(x => yourOpenAchIds.Contains(x.AchId)).ToList();
                var yourChildAchRelations = Db.Set<CORAchToAch>().Where(x => yourOpenAchIds.Contains(x.ChildId)).ToList();
                // Unlike the helper, only one direction is labelled here: an own item whose parent
                // is also one of the recipient's achievements.
                foreach (var ach in yourAch)
                {
                    var parents = yourChildAchRelations.Where(x => x.ChildId == ach.Id).Select(x => x.ParentId).ToList();
                    if (parents.Count > 0) ach.LinkType = yourAchIds.Any(x => parents.Contains(x)) ? "This Supports You" : "";
                }
            }

            // Open 1 degree warning achievements
            var oneDegreeWarnAndCritAch = new List<AchItemLinkedModel>();
            List<CORAchToAchIndicator> oneDegreeWarnAndCritAchIndicators = null;
            if (sections.Contains("ach-1degree-warning-critical"))
            {
                // Both queries below stay composed until ToList, so the Union and the status
                // filter on the other end of each link run in the database; Union removes
                // duplicate ids.
                var sectionStatuses = new List<string>() { "2", "3" };
                var fromTheseAchToMyAch = Db.Set<CORAchToAch>().Where(x => yourAchIds.Contains(x.ParentId) && sectionStatuses.Contains(x.Child.Status.InternalRef)).Select(x => x.ChildId);
                var fromMyAchToTheseAch = Db.Set<CORAchToAch>().Where(x => yourAchIds.Contains(x.ChildId) && sectionStatuses.Contains(x.Parent.Status.InternalRef)).Select(x => x.ParentId);
                var linkedAchIds = fromTheseAchToMyAch.Union(fromMyAchToTheseAch).ToList();

                // People one degree away are direct reports and managers through relations with
                // RoleId 5; unless showInactive is set, only those with an open status count.
                var directReportIds = Db.Set<CORIndToInd>().Include(x => x.Child).ThenInclude(x => x.Status).Where(x => x.ParentId == indId && x.RoleId == 5 && (showInactive ? true : x.Child.Status.Open == true)).Select(x => x.ChildId).ToList();
                var managerIds = Db.Set<CORIndToInd>().Include(x => x.Parent).ThenInclude(x => x.Status).Where(x => x.ChildId == indId && x.RoleId == 5 && (showInactive ? true : x.Parent.Status.Open == true)).Select(x => x.ParentId).ToList();
                var oneDegreePeopleIds = directReportIds.Concat(managerIds);

                // Adds achievements where a one-degree person holds a primary role and whose
                // status reference is in the same status set.
                var fromOneDegreeToDirectToOpenAch = Db.Set<CORAchToInd>().Include(x => x.Role).Where(x => oneDegreePeopleIds.Contains(x.IndId) && sectionStatuses.Contains(x.Ach.Status.InternalRef) && x.Role.Primary == true).Select(x => x.AchId).ToList();
                var combinedIdList = linkedAchIds.Concat(fromOneDegreeToDirectToOpenAch).Distinct().ToList();
                // The helper then drops items the recipient owns alone and labels each remaining
                // item's link to the recipient's achievements.
                ProcessOneDegreeAchievements(recipient.Id, yourAchIds, recipDirRepIds, combinedIdList, out oneDegreeWarnAndCritAch, out oneDegreeWarnAndCritAchIndicators);
            }

            // Closed 1 degree achievements recently
            var oneDegreeClosedAch = new List<AchItemLinkedModel>();
            List<CORAchToAchIndicator> oneDegreeClosedAchIndicators = null;
            if (sections.Contains("ach-1degree-closed14d"))
            {
                // Midnight UTC fourteen days back: a run at any time on day 20 gives day 6 at
                // 00:00.
                var dateInPast = DateTime.UtcNow.Date.AddDays(-14);
                // (a) Get achievements linked to your primary open achs
                var fromTheseAchToMyAch = Db.Set<CORAchToAch>().Where(x => yourAchIds.Contains(x.ParentId)).Select(x => x.ChildId);
                var fromMyAchToTheseAch = Db.Set<CORAchToAch>().Where(x => yourAchIds.Contains(x.ChildId)).Select(x => x.ParentId);
                var linkedAchIds = fromTheseAchToMyAch.Union(fromMyAchToTheseAch).ToList();
                // (b) Get additional achievements from 1 degree indivs
                var directReportIds = Db.Set<CORIndToInd>().Include(x => x.Child).ThenInclude(x => x.Status).Where(x => x.ParentId == indId && x.RoleId == 5 && (showInactive ? true : x.Child.Status.Open == true)).Select(x => x.ChildId).ToList();
                var managerIds = Db.Set<CORIndToInd>().Include(x => x.Parent).ThenInclude(x => x.Status).Where(x => x.ChildId == indId && x.RoleId == 5 && (showInactive ? true : x.Parent.Status.Open == true)).Select(x => x.ParentId).ToList();
                var oneDegreePeopleIds = directReportIds.Concat(managerIds);
                // Every primary achievement of a one-degree person is a candidate, open or not.
                var fromOneDegreeToDirect = Db.Set<CORAchToInd>().Include(x => x.Role).Where(x => oneDegreePeopleIds.Contains(x.IndId) && x.Role.Primary == true).Select(x => x.AchId).ToList();
                // (c) Combine with your direct ach and some direct ind ach links
                var securedAchIds = linkedAchIds.Concat(fromOneDegreeToDirect).Distinct().ToList();

                // (2) Now find out who closed in the last 14 days and isn't nobody
                var closedAchIds = Db.Set<CORAch>().Include(x => x.Status).Where(x => securedAchIds.Contains(x.Id) && x.Status.Open == false && x.Status.InternalRef != "11").Select(x => x.Id).ToList();

                // We're going to use achievement history for "closing in last 14 days" instead of "updated in last 14 days"
                var changedInLast14DaysIds = Db.Set<CORAchHistory>().Where(x => closedAchIds.Contains(x.Id) && x.ModifiedAt.Date >= dateInPast.Date).Select(x => x.Id).Distinct().ToList();
                // Candidates are closed items with at least one history row on or after the window
                // start. History rows share the achievement's Id and are ordered by HistoryId.
                var changedInLast14Days = Db.Set<CORAch>().Include(x => x.Status).Where(x => changedInLast14DaysIds.Contains(x.Id)).ToList();
                // The list is named potentiallyClosedInLast14DaysIds, but after the loop it holds
                // only the ids that pass one of the two tests below.
                var potentiallyClosedInLast14DaysIds = new List<int>();  // Those who COULD have closed in last 14 days - the process below removes those that actually closed prior

                // Check for status change exactly on last 14 days - if matched, they closed in last 14 day
                foreach (var ach in changedInLast14Days)
                {
                    // This is the newest history row whose status differs from the current one. If
                    // it was written inside the window, the item is taken as having changed to its
                    // current status recently.
                    var lastStatusDate = Db.Set<CORAchHistory>().Where(x => x.Id == ach.Id && x.StatusId != ach.StatusId).OrderByDescending(o => o.HistoryId).FirstOrDefault();
                    if (lastStatusDate != null && lastStatusDate.ModifiedAt >= dateInPast)
                    {
                        potentiallyClosedInLast14DaysIds.Add(ach.Id);
                        // Skips the second test, which is only needed when the first gives no
                        // answer.
                        continue;
                    }

                    // Otherwise, find the last status OUTSIDE of last 14 days and check if item was closed then
                    var beforeLast14Days = Db.Set<CORAchHistory>().Where(x => x.Id == ach.Id && x.ModifiedAt.Date < dateInPast.Date).OrderByDescending(o => o.HistoryId).FirstOrDefault();
                    // Otherwise the newest row before the window decides. A different status there
                    // means the current status was set inside the window, and with no such row the
                    // item is left out.
                    if (beforeLast14Days != null && beforeLast14Days.StatusId != ach.StatusId)
                    {
                        potentiallyClosedInLast14DaysIds.Add(ach.Id);
                    }
                }

                // The helper also drops closed items that the recipient owns alone.
                ProcessOneDegreeAchievements(recipient.Id, yourAchIds, recipDirRepIds, potentiallyClosedInLast14DaysIds, out oneDegreeClosedAch, out oneDegreeClosedAchIndicators);
            }


            // Non agreement logic
            var relApprovals = new Dictionary<int, bool>();
            // One dictionary is shared across all three lists so each owner's has-parent lookup is
            // queried once per e-mail; this must run before rendering, which reads
            // Agreement.Pending.
            foreach (var item in yourAch) CalculatePendingAgreement(item, ref relApprovals);
            foreach (var item in oneDegreeWarnAndCritAch) CalculatePendingAgreement(item, ref relApprovals);
            foreach (var item in oneDegreeClosedAch) CalculatePendingAgreement(item, ref relApprovals);

            // Overall counter object
            var overdueIndicators = 0;
            // Status counters are keyed by the titles of active, open achievement statuses and
            // added first, in status order. Titles must be unique because Add throws on a repeated
            // key.
            var relevantCounters = new Dictionary<string, int>();
            var openAchStatuses = Db.Set<REFStatus>().Where(x => x.Subject.InternalRef == "ach" && x.Active && x.Open).OrderBy(x => x.Order).ToList().Select(x => new KeyValuePair<int, string>(x.Id, x.Title)).ToList();
            openAchStatuses.ForEach(x => relevantCounters.Add(x.Value, 0));


            // START GENERATING EMAIL

            // YourAch
            var yourAchLines = "";
            if (sections.Contains("ach-your-open"))
            {
                // Child-side relations of the recipient's open items, used to find items with no
                // parent achievement.
                var yourOpenAchievementsIds = yourAch.Select(x => x.Id).ToList();
                var yourOpenAchievementsChildRelations = Db.Set<CORAchToAch>().Where(x => yourOpenAchievementsIds.Contains(x.ChildId)).ToList();
                foreach (var item in yourAch)
                {
                    var alerts = new List<string>();
                    // An item counts once when any linked indicator is open and due before today
                    // (UTC), however many such indicators it has.
                    if (yourChildIndicators != null && yourChildIndicators.Where(x => x.AchId == item.Id).Any(x => x.Indicator.Status.Open && x.Indicator.DueDate < DateTime.UtcNow.Date))
                    {
                        alerts.Add("Indicator Overdue");
                        overdueIndicators += 1;
                    }

                    // An item with no parent relation supports nobody, unless its ForcedLevel is
                    // 1.
                    var itemIsNobody = yourOpenAchievementsChildRelations.Where(x => x.ChildId == item.Id).Select(x => x.ParentId).ToList().Count == 0;
                    if (itemIsNobody && item.ForcedLevel != 1) alerts.Add("This Supports Nobody");

                    // Reference comparison with the last item; that item's line is drawn without a
                    // bottom border.
                    var isLast = item == yourAch.Last();
                    // The end date is formatted with en-US month abbreviations, and a missing date
                    // gives an empty string. Pending shows only when the recipient has a manager,
                    // and overdue is false when EndDate is null.
                    yourAchLines += AchLine2(item.Title, item.OwnersHtml, item.EndDate?.ToString("MMM dd, yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US")) ?? "", item.Status.Color, item.Status.Title, item.Complete.ToString(), item.Agreement.Pending && recipHasManager, item.EndDate < DateTime.UtcNow.Date, item.LinkType, alerts, isLast);
                }
                // Adds the number of own items in each counted status; items in statuses outside
                // openAchStatuses are not counted.
                foreach (var counterStatus in openAchStatuses) relevantCounters[counterStatus.Value] += yourAch.Count(x => x.Status.Id == counterStatus.Key);
            }

            // 1 degree all
            var oneDegreeAndDirectAchLines = "";
            if (sections.Contains("ach-1degree-warning-critical"))
            {
                // Groups items with equal display fields and collects their non-blank link labels;
                // the loop reads every display value from the group key, sorted by status order.
                var linked = oneDegreeWarnAndCritAch.GroupBy(p => new { p.Id, p.Title, p.Owners, p.OwnersHtml, p.OwnerIndIds, EndDate = p.EndDate?.ToString("MMM dd, yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US")) ?? "", Overdue = p.EndDate < DateTime.UtcNow.Date, StatusId = p.Status.Id, StatusColor = p.Status.Color, StatusTitle = p.Status.Title, StatusOrder = p.Status.Order, Complete = p.Complete.Value, PendingAgreement = p.Agreement.Pending, p.ForcedLevel }, p => p.LinkType, (key, g) => new { Ach = key, LinkTypes = g.Where(x => !String.IsNullOrWhiteSpace(x)).ToList() }).OrderBy(x => x.Ach.StatusOrder).ToList();
                var oneDegreeWarnAndCritAchIds = oneDegreeWarnAndCritAch.Select(x => x.Id).Distinct().ToList();
                var oneDegreeWarnAndCritChildRelations = Db.Set<CORAchToAch>().Where(x => oneDegreeWarnAndCritAchIds.Contains(x.ChildId)).ToList();
                foreach (var ach in linked)
                {
                    // Distinct labels are joined with commas, for example "This Supports You, You
                    // Support This".
                    var linkTypes = ach.LinkTypes.Count > 0 ? string.Join(", ", ach.LinkTypes.Distinct()) : "";
                    var alerts = new List<string>();
                    if (oneDegreeWarnAndCritAchIndicators != null && oneDegreeWarnAndCritAchIndicators.Where(x => x.AchId == ach.Ach.Id).Any(x => x.Indicator.Status.Open && x.Indicator.DueDate < DateTime.UtcNow.Date))
                    {
                        alerts.Add("Indicator Overdue");
                        overdueIndicators += 1;
                    }

                    var itemIsNobody = oneDegreeWarnAndCritChildRelations.Where(x => x.ChildId == ach.Ach.Id).Select(x => x.ParentId).ToList().Count == 0;
                    // Here "This Supports Nobody" is added only when one of the item's owners is
                    // among the recipient's direct reports.
                    if (itemIsNobody && ach.Ach.ForcedLevel != 1)
                    {
                        if (ach.Ach.OwnerIndIds.Any(x => recipDirRepIds.Contains(x))) alerts.Add("This Supports Nobody");
                    }

                    var isLast = ach == linked.Last();
                    // Unlike the own section, the pending flag is not gated on the recipient
                    // having a manager.
                    oneDegreeAndDirectAchLines += AchLine2(ach.Ach.Title, ach.Ach.OwnersHtml, ach.Ach.EndDate, ach.Ach.StatusColor, ach.Ach.StatusTitle, ach.Ach.Complete.ToString(), ach.Ach.PendingAgreement, ach.Ach.Overdue, linkTypes, alerts, isLast);
                }
                // Counted per group, so each grouped entry adds one to its status title.
                foreach (var counterStatus in openAchStatuses) relevantCounters[counterStatus.Value] += linked.Count(x => x.Ach.StatusId == counterStatus.Key);
            }

            // Closed 1 degree achievements
            var oneDegreeClosedAchLines = "";
            // Built whether or not the section is enabled; without the section the source list is
            // empty and so are the lines. Closed lines carry no alerts and are never shown as
            // overdue.
            var linkedClosed = oneDegreeClosedAch.GroupBy(p => new { p.Id, p.Title, p.Owners, p.OwnersHtml, EndDate = p.EndDate?.ToString("MMM dd, yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US")) ?? "", Overdue = p.EndDate < DateTime.UtcNow.Date, StatusId = p.Status.Id, StatusColor = p.Status.Color, StatusTitle = p.Status.Title, StatusOrder = p.Status.Order, Complete = p.Complete.Value, PendingAgreement = p.Agreement.Pending }, p => p.LinkType, (key, g) => new { Ach = key, LinkTypes = g.Where(x => !String.IsNullOrWhiteSpace(x)).ToList() }).OrderBy(x => x.Ach.StatusOrder).ToList();
            foreach (var ach in linkedClosed)
            {
                var linkTypes = ach.LinkTypes.Count > 0 ? string.Join(", ", ach.LinkTypes.Distinct()) : "";
                var isLast = ach == linkedClosed.Last();
                oneDegreeClosedAchLines += AchLine2(ach.Ach.Title, ach.Ach.OwnersHtml, ach.Ach.EndDate, ach.Ach.StatusColor, ach.Ach.StatusTitle, ach.Ach.Complete.ToString(), ach.Ach.PendingAgreement, false, linkTypes, new List<string>(), isLast);
            }

            // Direct report not open achievements
            var directReportDirects = new List<Tuple<string, string, DateTime?>>();
            if (sections.Contains("ach-dir-rep-no-open"))
            {
                // This uses relations with RoleId 5 to open children only, regardless of
                // showInactive.
                foreach (var dirRepId in Db.Set<CORIndToInd>().Include(x => x.Child).ThenInclude(x => x.Status).Where(x => x.ParentId == indId && x.RoleId == 5 && x.Child.Status.Open == true).Select(x => x.ChildId).ToList())
                {
                    // A direct report with no open primary achievement gets an entry with a null
                    // date, which marks it as a "No Open Achievements" line.
                    if (Db.Set<CORAchToInd>().Include(x => x.Role).Include(x => x.Ach).ThenInclude(x => x.Status).Count(x => x.IndId == dirRepId && x.Role.Primary == true && x.Ach.Status.Open == true) == 0)
                    {
                        var dirRepInd = Db.Set<CORInd>().Include(x => x.Status).ThenInclude(x => x.Subject).Include(x => x.Accounts).FirstOrDefault(x => x.Id == dirRepId);
                        if (dirRepInd != null) directReportDirects.Add(new Tuple<string, string, DateTime?>(dirRepInd.ToItemWithColor().Title, dirRepInd.ToItemWithColor().Color, null));
                    }
                }

                var dateInPast = DateTime.UtcNow.Date.AddDays(-14);
                // Closed direct reports are the candidates for the "deactivated in the last 14
                // days" lines.
                var closedDirRepIds = Db.Set<CORIndToInd>().Include(x => x.Child).ThenInclude(x => x.Status).Where(x => x.ParentId == indId && x.RoleId == 5 && x.Child.Status.Open == false).Select(x => x.ChildId).ToList();
                // Keeps each closed report's newest history row from inside the window, giving its
                // display name and the time shown as the deactivation date. The display name is
                // the preferred name if set, otherwise first and last name.
                var closedDirReps = Db.Set<CORIndHistory>().Where(x => closedDirRepIds.Contains(x.Id) && x.ModifiedAt.Date >= dateInPast.Date).GroupBy(x => x.Id).Select(g => g.OrderByDescending(x => x.ModifiedAt).First()).ToList().Select(x => new { x.Id, IndTitle = x.PreferredName ?? x.FirstName + " " + x.LastName, x.ModifiedAt }).ToList();
                var potentiallyClosedInLast14DaysIds = closedDirReps.Select(x => x.Id).ToList();
                // A report counts as deactivated in the window when its newest row before the
                // window has an open status, or when any row inside the window does. For example,
                // open before and closed inside is kept, while closed in every row is dropped.
                var closedInLast14DaysIds = Db.Set<CORIndHistory>().Where(x => potentiallyClosedInLast14DaysIds.Contains(x.Id) && x.ModifiedAt.Date < dateInPast.Date).GroupBy(x => x.Id).Select(g => g.OrderByDescending(x => x.ModifiedAt).First()).ToList().Where(x => openIndStatuses.Contains(x.StatusId)).Select(x => x.Id).ToList()
                       .Concat(Db.Set<CORIndHistory>().Where(x => potentiallyClosedInLast14DaysIds.Contains(x.Id) && x.ModifiedAt.Date >= dateInPast.Date && openIndStatuses.Contains(x.StatusId)).Select(x => x.Id).Distinct().ToList())
                       .Distinct().ToList();
                var closedDirectReports = closedDirReps.Where(x => closedInLast14DaysIds.Contains(x.Id)).ToList();
                // Entries with a date render as deactivated lines in the shared closed-status
                // colour.
                directReportDirects.AddRange(closedDirectReports.Select(x => new Tuple<string, string, DateTime?>(x.IndTitle ?? "", closedIndStatusColor, x.ModifiedAt)).ToList());
            }

            // Compile DD section lines
            var directReportDirectLines = "";
            // Pairs each entry with its index so the last line can drop its bottom border.
            foreach (var (line, i) in directReportDirects.Select((value, i) => (value, i)))
            {
                var isLast = i == directReportDirects.Count - 1;
                directReportDirectLines += line.Item3 == null ? NoAchLine(line.Item1, line.Item2, isLast) : InactiveIndLine(line.Item1, line.Item2, line.Item3.Value, isLast);
            }

            // Summary
            if (linkedClosed.Count > 0) relevantCounters.Add("Recently Closed", linkedClosed.Count);
            if (overdueIndicators > 0) relevantCounters.Add("with Overdue Indicators", overdueIndicators);
            if (directReportDirects.Count(x => x.Item3 == null) > 0) relevantCounters.Add("Direct Reports have no open achievements", directReportDirects.Count(x => x.Item3 == null));
            if (directReportDirects.Count(x => x.Item3 != null) > 0) relevantCounters.Add("Direct Reports deactivated in last 14 days", directReportDirects.Count(x => x.Item3 != null));

            // Culling empty items
            relevantCounters = relevantCounters.Where(x => x.Value > 0).ToDictionary(x => x.Key, x => x.Value);
            var summary = "";
            // When every counter is zero, an enabled own section still gives a zero summary;
            // otherwise null is returned and no content is produced.
            if (relevantCounters.Count == 0)
            {
                if (sections.Contains("ach-your-open")) summary = $"Summary: <b>0</b> Open Achievements for you.";
                else return null;
            }
            else
            {
                var countersText = "";
                foreach (var kvp in relevantCounters)
                {
                    countersText += $"<b>{kvp.Value}</b> {kvp.Key}";
                    // Puts " and " after the second-to-last entry and ", " between earlier ones.
                    // For {A:2, B:1, C:3} this gives "<b>2</b> A, <b>1</b> B and <b>3</b> C"; with
                    // a single entry, ElementAtOrDefault(-1) yields a null key and no separator is
                    // added.
                    if (relevantCounters.ElementAtOrDefault(relevantCounters.Count - 2).Key == kvp.Key) countersText += " and ";
                    else if (kvp.Key != relevantCounters.Last().Key) countersText += ", ";
                }
                summary = $"Summary: {countersText}.";
            }

            // The same link is used by both site-link rows.
            var link = GetSiteLink();

            #region CSS
            // Doubled braces escape CSS braces inside the interpolated string. The mso conditional
            // block applies only in clients that honour it, and the recipient's name is
            // HTML-encoded.
            var textBeforeBody = $@"
<html><head>
<meta http-equiv=""Content-Type"" content=""text/html; charset=iso-8859-1"">
<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
<style type=""text/css"">
@media only screen and (max-width:660px) {{
.spEmail {{
	width: 100% !important;
}}
}}
</style>
<!--[if mso]><style type=""text/css"">body {{font-family: Arial, sans-serif;}} .emptyLeft {{ line-height: 10pt !important; mso-line-height-rule:exactly; width: 26px !important }} .owner, .date {{ line-height: 1.0em !important; }} .status, .account {{ line-height: 13pt !important; mso-line-height-rule:exactly; margin-bottom: 4px; }} .dot {{ line-height: 12pt !important; mso-line-height-rule:exactly; }} .title {{padding-top: 1px !important; line-height: 1.0em !important;}} .tdBottom {{ line-height: 9pt !important; mso-line-height-rule:exactly; }} .alerts, .approval {{ padding-top: 3px !important; }} .relationship, .complete {{ padding-top: 4px !important; }} .alertNext {{ margin-top: 3px !important; }} .tdTop {{ line-height: 11px !important; height: 11px !important; }}</style><![endif]-->
</head>
<body style=""font-family: 'Helvetica Neue', Helvetica, Arial, sans-serif; font-size: 14px; "">
<style type=""text/css"">
@media only screen and (max-width:660px) {{
.spEmail {{
	width: 100% !important;
}}
}}
</style>
<table class=""spEmail"" align=""center"" style=""font-family: 'Helvetica Neue', Helvetica, Arial, sans-serif; font-size: 14px; text-align: center; width: 600px; margin: auto;"">
<tr>
<td>
<table class=""spOpeningSentence"" style=""width:100%; border:0px; padding:0px; border-collapse:collapse;"">
<tr><td style=""font-size: 14px;"">Hi {WebUtility.HtmlEncode(recipient.GetIndShortTitle())},<br/ ><br />{summary}</td></tr>
</table>";
            #endregion

            var html = textBeforeBody;
            html += $@"
<table class=""spSiteUrl"" style=""width:100%; border:0px; padding:0px; border-collapse:collapse;"">
<tr><td style=""text-align: center; color: #ccc; padding-top: 20px; font-size: 13px;""><a href=""{link}"">Go to SP Attain</a></td></tr>
</table>
<br /><br />";
            // When enabled, the own section always shows its header, with a placeholder if there
            // are no lines; the other sections appear only when they have lines.
            if (!String.IsNullOrWhiteSpace(yourAchLines)) html += SectionHeader2("YOUR OPEN ACHIEVEMENTS", "All statuses") + " " + yourAchLines;
            else if (sections.Contains("ach-your-open")) html += SectionHeader2("YOUR OPEN ACHIEVEMENTS", "All statuses") + " " + CenterInfo("You have no open achievements");
            if (!String.IsNullOrWhiteSpace(oneDegreeAndDirectAchLines)) html += SectionHeader2("OPEN ACHIEVEMENTS 1 DEGREE FROM YOU", "Critical and Warning Only") + " " + oneDegreeAndDirectAchLines;
            if (!String.IsNullOrWhiteSpace(oneDegreeClosedAchLines)) html += SectionHeader2("CLOSED ACHIEVEMENTS 1 DEGREE FROM YOU", "Closed in the last 14 days") + " " + oneDegreeClosedAchLines;
            if (!String.IsNullOrWhiteSpace(directReportDirectLines)) html += SectionHeader2("DIRECT REPORTS", null) + " " + directReportDirectLines;
            html += $@"
<table class=""spLine"" style=""width:100%; padding:0px; border-collapse:collapse;"">
<tr><td class=""line"" style=""font-size: 12px; color: #6D6D72; text-align: center; padding: 16px 0 5px 0; border-top: solid 1px #E5E6EB;""></td></tr>
</table>";

            // The organisation title is HTML-encoded and may be empty; the year comes from UTC.
            html += $@"
<table class=""spCopyright"" style=""width:100%; border:0px; padding:0px; border-collapse:collapse;"">
<tr>
	<td style=""text-align: center; color: #ccc; padding-top: 20px; font-size: 11px;"">
		{WebUtility.HtmlEncode(org?.Title ?? "")} &copy; {DateTime.UtcNow.Year} Example Works LLC.
	</td>
</tr>
</table>
<table class=""spSiteUrl"" style="" width:100%; border:0px; padding:0px; border-collapse:collapse;"">
<tr><td style=""text-align: center; color: #ccc; padding-top: 20px; font-size: 13px;""><a href=""{link}"">Go to SP Attain</a></td></tr>
</table>
<br/>
</td>
</tr>
</table>
</body>
</html>";

            return html;
        }
    }
}
