/*
 * Builds the HTML body of the "active-items" achievement summary email for one person, or returns
 * null when there is nothing to report. It runs a series of separate synchronous queries over
 * three sets of achievements: those where the person holds a primary role, those of the person's
 * open direct reports, and the child achievements linked under the person's own. Each set becomes
 * a list of count/label summary lines and a list of item models with their primary individuals
 * attached. Only the sections whose keys appear in the caller's collection are then appended,
 * between a fixed greeting and the shared footer.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Net;

namespace Attain.Core.Utility;

public partial class AchSummaryUtilityService : UtilityService, IAchSummaryUtilityService
{
    /// <summary>
    /// A section is written only when its exact key is in sections, and keys that match no section
    /// are ignored. Each query is a separate database round trip. The direct-report loop adds one
    /// query per report, and a second one for any report that has no open achievements.
    /// </summary>
    private string? AchSummaryActiveItems(int indId, ICollection<string> sections)
    {
        // This is the person being summarised, and only their short title is used, in the
        // greeting.
        var ind = Db
            .Set<CORInd>()
            .Include(x => x.Status)
            .FirstOrDefault(x => x.Id == indId);
        // Supplies the organisation title for the footer. It comes from the person's first
        // individual-to-org link, or from the first organisation in the table when the person has
        // no link.
        var org = Db
            .Set<CORIndToOrg>()
            .Include(x => x.Org)
            .FirstOrDefault(x => x.IndId == indId)
            ?.Org ?? Db.Set<COROrg>().FirstOrDefault();

        // The fiscal-year bounds come from the configured default start and end dates, and here
        // they only restrict the approval count.
        var (fyStart, fyEnd) = GetFiscalYearRange();
        // This query is deferred and not run here. It keeps achievements whose date span overlaps
        // the fiscal year, and a missing start or end counts as open-ended. An achievement with no
        // end date that starts before the year ends is kept, while one that ended before the year
        // began is not.
        var thisFyAch = Db
            .Set<CORAch>()
            .Where(x => ( ! x.EndDate.HasValue || x.EndDate.Value >= fyStart)
                && (!x.StartDate.HasValue || x.StartDate.Value <= fyEnd));

        // Holds the ids of achievements on which the person's link role is flagged Primary. Every
        // "for you" count and list below filters on this list, which is sent to the database as a
        // set of values.
        var achIds = Db
            .Set<CORAchToInd>()
            .Include(x => x.Role)
            .Where(x => x.IndId == indId && x.Role.Primary)
            .Select(x => x.AchId)
            .ToList();

        // Statuses are matched by their InternalRef text: "3" is counted under the Critical label
        // below and "2" under the Warning label.
        var achCritical = Db
            .Set<CORAch>()
            .Count(x => achIds.Contains(x.Id) && x.Status.InternalRef == "3");

        var achWarning = Db
            .Set<CORAch>()
            .Count(x => achIds.Contains(x.Id) && x.Status.InternalRef == "2");

        // Overdue means the achievement is still open and its end date is strictly before today's
        // UTC date, so an achievement ending today is not yet overdue.
        var achOverdue = Db
            .Set<CORAch>()
            .Count(x => achIds.Contains(x.Id)
                && x.Status.Open
                && x.EndDate.HasValue
                && x.EndDate.Value.Date < DateTime.UtcNow.Date);
        
        // This open count only decides whether the "You have no open achievements" line is added.
        var achOpen = Db
            .Set<CORAch>()
            .Count(x => achIds.Contains(x.Id) && x.Status.Open);

        // Direct reports are child individuals linked to this person with RoleId 5 whose own
        // status is open.
        var dirRepIds = Db
            .Set<CORIndToInd>()
            .Include(x => x.Child)
                .ThenInclude(x => x.Status)
            .Where(x => x.ParentId == indId && x.RoleId == 5 && x.Child.Status.Open)
            .Select(x => x.ChildId)
            .ToList();

        // These are achievements on which any direct report holds a primary role. An achievement
        // shared by two reports appears twice in the list, which does not change any Contains
        // test.
        var dirRepAchIds = Db
            .Set<CORAchToInd>()
            .Include(x => x.Role)
            .Where(x => dirRepIds.Contains(x.IndId) && x.Role.Primary)
            .Select(x => x.AchId)
            .ToList();

        // Counts direct-report achievements overlapping the fiscal year whose Agree flag is false.
        // They are reported as needing the person's approval.
        var dirRepAchAgree = thisFyAch
            .Count(x => dirRepAchIds.Contains(x.Id) && ! x.Agree);

        var dirRepAchCritical = Db
            .Set<CORAch>()
            .Count(x => dirRepAchIds.Contains(x.Id) && x.Status.InternalRef == "3");

        var dirRepAchWarning = Db
            .Set<CORAch>()
            .Count(x => dirRepAchIds.Contains(x.Id) && x.Status.InternalRef == "2");

        var dirRepAchOverdue = Db
            .Set<CORAch>()
            .Count(x => dirRepAchIds.Contains(x.Id)
                && x.Status.Open
                && x.EndDate.HasValue
                && x.EndDate.Value.Date < DateTime.UtcNow.Date);

        // Collects the titles of direct reports who have no open achievement on which they hold a
        // primary role. A report whose individual row cannot be found is skipped.
        var dirRepsWithoutOpenAch = new List<string>();
        foreach(var dirRepId in dirRepIds) {
            var hasOpenLinks = Db
                .Set<CORAchToInd>()
                .Include(x => x.Role)
                .Include(x => x.Ach)
                    .ThenInclude(x => x.Status)
                .Where(x => x.IndId == dirRepId
                    && x.Role.Primary
                    && x.Ach.Status.Open)
                .Count();
            if (hasOpenLinks == 0)
            {
                var thisInd = Db.Set<CORInd>().Include(x => x.Status).FirstOrDefault(x => x.Id == dirRepId);
                if (thisInd != null) dirRepsWithoutOpenAch.Add(thisInd.GetIndTitle());
            }
        }

        // These are filled by the three scoped blocks below. Each block repeats the same open,
        // recently closed and render steps for a different id set, and locals such as achItemsOpen
        // are reused by name inside each block.
        var achOpenCount = 0;
        var achClosed7Count = 0;
        var dirRepAchOpenCount = 0;
        var dirRepAchClosedCount = 0;
        var achItemsOpenOrClosed7 = new List<AchItemModel>();
        var achItemsOpenOrClosed7IndLinks = new List<CORAchToInd>();
        var dirRepAchItemsOpenOrClosed7 = new List<AchItemModel>();
        var dirRepAchItemsOpenOrClosed7IndLinks = new List<CORAchToInd>();
        var supportingAchItemsOpenOrClosed7 = new List<AchItemModel>();
        var supportingAchItemsOpenOrClosed7IndLinks = new List<CORAchToInd>();
        var supportingAchOpenCount = 0;
        var supportingAchClosedCount = 0;
        // ind achievements
        {
            // open & all
            var achItemsOpen = Db
                .Set<CORAch>()
                .Include(x => x.Status)
                .Where(x => achIds.Contains(x.Id) && x.Status.Open)
                .Select(x => x.Id)
                .ToList();
            // This number feeds the "Achievements Open" line, separately from achOpen, which only
            // gates the "no open" line.
            achOpenCount = achItemsOpen.Count;

            // closed
            var achItemsClosed = Db
                .Set<CORAchToInd>()
                .Include(x => x.Role)
                .Include(x => x.Ach)
                    .ThenInclude(x => x.Status)
                .Where(x => x.IndId == indId
                    && x.Role.Primary
                    && ! x.Ach.Status.Open)
                .Select(x => x.AchId)
                .ToList();
            // Holds the ids of every status flagged Open, which are used to pick out history rows
            // recorded with an open status.
            var openStatusIds = Db
                .Set<REFStatus>()
                .Where(x => x.Open)
                .Select(x => x.Id)
                .ToList();
            // The cutoff is today's UTC date minus 8 days. Run on the 10th of a month, history
            // rows modified on the 2nd or later qualify.
            var closed7 = DateTime.UtcNow.Date.AddDays(-8);
            // Keeps history rows whose Id is among the closed ids, whose status is open and which
            // were modified on or after the cutoff. Distinct leaves one id however many rows
            // match.
            var achItemClosed7Ids = Db
                .Set<CORAchHistory>()
                .Where(x => achItemsClosed.Contains(x.Id) && openStatusIds.Contains(x.StatusId) && x.ModifiedAt.Date >= closed7.Date)
                .Select(x => x.Id)
                .Distinct()
                .ToList();
            achClosed7Count = achItemClosed7Ids.Count;

            // all
            var allActiveOrClosedInLast7DaysIds = achItemsOpen.Concat(achItemClosed7Ids).Distinct().ToList();
            // The achievement rows for the combined open and recently closed ids are loaded first.
            // ToItemModel is then applied in memory to each row after ToList.
            achItemsOpenOrClosed7 = Db
                .Set<CORAch>()
                .Include(x => x.Status)
                .Where(x => allActiveOrClosedInLast7DaysIds.Contains(x.Id))
                .ToList()
                .Select(x => x.ToItemModel(Db))
                .ToList();
            // A single query loads all primary-role links for these achievements, together with
            // each individual's status and subject, so the matching in the ForEach below runs in
            // memory.
            achItemsOpenOrClosed7IndLinks = Db
                .Set<CORAchToInd>()
                .Include(x => x.Role)
                .Include(x => x.Ind)
                    .ThenInclude(x => x.Status)
                        .ThenInclude(x => x.Subject)
                .Where(x => allActiveOrClosedInLast7DaysIds.Contains(x.AchId) && x.Role.Primary)
                .ToList();
            // Each item gets the primary individuals linked to it. An item with no primary link
            // gets an empty list.
            achItemsOpenOrClosed7.ForEach(item =>
            {
                item.PrimaryInds = achItemsOpenOrClosed7IndLinks
                    .Where(x => x.AchId == item.Id)
                    .Select(x => x.Ind.ToItemWithColor())
                    .ToList();
            });
        }
        // direct reports achievements
        {
            // open & all
            var achItemsOpen = Db
                .Set<CORAch>()
                .Include(x => x.Status)
                .Where(x => dirRepAchIds.Contains(x.Id) && x.Status.Open)
                .Select(x => x.Id)
                .ToList();
            // This number feeds the direct reports' "Achievements Open" line.
            dirRepAchOpenCount = achItemsOpen.Count;

            // closed
            var openStatusIds = Db
                .Set<REFStatus>()
                .Where(x => x.Open)
                .Select(x => x.Id)
                .ToList();
            // Unlike the person's block, closed ids here come from the achievement table filtered
            // by the direct-report achievement ids, not from link rows.
            var achItemsClosed = Db
                .Set<CORAch>()
                .Include(x => x.Status)
                .Where(x => dirRepAchIds.Contains(x.Id) && ! x.Status.Open)
                .Select(x => x.Id)
                .ToList();
            // This uses the same 8-day cutoff and open-status history test as the person's block.
            var closed7 = DateTime.UtcNow.Date.AddDays(-8);
            var achItemClosed7Ids = Db
                .Set<CORAchHistory>()
                .Where(x => achItemsClosed.Contains(x.Id) && openStatusIds.Contains(x.StatusId) && x.ModifiedAt.Date >= closed7.Date)
                .Select(x => x.Id)
                .Distinct()
                .ToList();
            dirRepAchClosedCount = achItemClosed7Ids.Count;

            // all
            var allActiveOrClosedInLast7DaysIds = achItemsOpen.Concat(achItemClosed7Ids).Distinct().ToList();
            // The direct reports' items are loaded and converted in the same way as the person's
            // items, and a shared achievement appears once because the ids are made distinct.
            dirRepAchItemsOpenOrClosed7 = Db
                .Set<CORAch>()
                .Include(x => x.Status)
                .Where(x => allActiveOrClosedInLast7DaysIds.Contains(x.Id))
                .ToList()
                .Select(x => x.ToItemModel(Db))
                .ToList();
            dirRepAchItemsOpenOrClosed7IndLinks = Db
                .Set<CORAchToInd>()
                .Include(x => x.Role)
                .Include(x => x.Ind)
                    .ThenInclude(x => x.Status)
                        .ThenInclude(x => x.Subject)
                .Where(x => allActiveOrClosedInLast7DaysIds.Contains(x.AchId) && x.Role.Primary)
                .ToList();
            dirRepAchItemsOpenOrClosed7.ForEach(item =>
            {
                item.PrimaryInds = dirRepAchItemsOpenOrClosed7IndLinks
                    .Where(x => x.AchId == item.Id)
                    .Select(x => x.Ind.ToItemWithColor())
                    .ToList();
            });
        }
        // supporting achievements
        {
            // open & all
            var supportingAchIds = Db
                .Set<CORAchToAch>()
                .Where(x => achIds.Contains(x.ParentId))
                .Select(x => x.ChildId)
                .ToList();
            // supportingAchIds holds the child ids, from the achievement-to-achievement table, of
            // any achievement the person holds primarily. Only one level down is followed.
            var supportingAchItemsOpen = Db
                .Set<CORAch>()
                .Include(x => x.Status)
                .Where(x => supportingAchIds.Contains(x.Id) && x.Status.Open)
                .Select(x => x.Id)
                .ToList();
            supportingAchOpenCount = supportingAchItemsOpen.Count;

            // closed
            var openStatusIds = Db
                .Set<REFStatus>()
                .Where(x => x.Open)
                .Select(x => x.Id)
                .ToList();
            // The supporting block reads closed ids from the achievement table, as the
            // direct-reports block does.
            var supportingAchItemsClosed = Db
                .Set<CORAch>()
                .Include(x => x.Status)
                .Where(x => supportingAchIds.Contains(x.Id) && ! x.Status.Open)
                .Select(x => x.Id)
                .ToList();
            var closed7 = DateTime.UtcNow.Date.AddDays(-8);
            var supportingAchItemClosed7Ids = Db
                .Set<CORAchHistory>()
                .Where(x => supportingAchItemsClosed.Contains(x.Id) && openStatusIds.Contains(x.StatusId) && x.ModifiedAt.Date >= closed7.Date)
                .Select(x => x.Id)
                .Distinct()
                .ToList();
            // This is the only closed count for supporting achievements, and it feeds their
            // "Closed in last 7 days" line.
            supportingAchClosedCount = supportingAchItemClosed7Ids.Count;

            // all
            var allActiveOrClosedInLast7DaysIds = supportingAchItemsOpen.Concat(supportingAchItemClosed7Ids).Distinct().ToList();
            // Supporting items are loaded and given their primary individuals in the same way as
            // the other two lists.
            supportingAchItemsOpenOrClosed7 = Db
                .Set<CORAch>()
                .Include(x => x.Status)
                .Where(x => allActiveOrClosedInLast7DaysIds.Contains(x.Id))
                .ToList()
                .Select(x => x.ToItemModel(Db))
                .ToList();
            supportingAchItemsOpenOrClosed7IndLinks = Db
                .Set<CORAchToInd>()
                .Include(x => x.Role)
                .Include(x => x.Ind)
                    .ThenInclude(x => x.Status)
                        .ThenInclude(x => x.Subject)
                .Where(x => allActiveOrClosedInLast7DaysIds.Contains(x.AchId) && x.Role.Primary)
                .ToList();
            supportingAchItemsOpenOrClosed7.ForEach(item =>
            {
                item.PrimaryInds = supportingAchItemsOpenOrClosed7IndLinks
                    .Where(x => x.AchId == item.Id)
                    .Select(x => x.Ind.ToItemWithColor())
                    .ToList();
            });
        }

        // Assemble summary values
        
        // ind summary
        var summary = new List<KeyValuePair<string, string>>();
        // Each line pairs a count string, as the key, with a label. Zero counts are left out
        // rather than shown as 0.
        if (achOpenCount > 0) summary.Add(new(achOpenCount.ToString(), "Achievements Open"));
        if (achClosed7Count > 0) summary.Add(new(achClosed7Count.ToString(), "Achievements Closed in last 7 days"));
        if (achCritical > 0) summary.Add(new(achCritical.ToString(), "Achievements Critical"));
        if (achWarning > 0) summary.Add(new(achWarning.ToString(), "Achievements Warning"));
        if (achOverdue > 0) summary.Add(new(achOverdue.ToString(), "Achievements Overdue"));
        // The key is default, so null, which marks a message line with no count.
        if (achOpen == 0) summary.Add(new(default, "You have no open achievements"));
        
        // dir summary
        var actionsForDirRep = new List<KeyValuePair<string, string>>();
        if (dirRepAchOpenCount > 0) actionsForDirRep.Add(new(dirRepAchOpenCount.ToString(), "Achievements Open"));
        if (dirRepAchClosedCount > 0) actionsForDirRep.Add(new(dirRepAchClosedCount.ToString(), "Achievements Closed in last 7 days"));
        if (dirRepAchCritical > 0) actionsForDirRep.Add(new(dirRepAchCritical.ToString(), "Achievements Critical"));
        if (dirRepAchWarning > 0) actionsForDirRep.Add(new(dirRepAchWarning.ToString(), "Achievements Warning"));
        if (dirRepAchOverdue > 0) actionsForDirRep.Add(new(dirRepAchOverdue.ToString(), "Achievements Overdue"));
        // Comes from the fiscal-year-limited count of direct-report achievements not yet agreed.
        if (dirRepAchAgree > 0) actionsForDirRep.Add(new(dirRepAchAgree.ToString(), "Achievements require your Approval"));
        // Adds one count-less line per direct report found without open achievements, after the
        // count lines.
        dirRepsWithoutOpenAch.ForEach(x => actionsForDirRep.Add(new(default, $"{x} has no open achievements")));
        
        // people supporting you summary
        var actionsForSupporting = new List<KeyValuePair<string, string>>();
        // The supporting summary has only open and recently closed lines, with no critical,
        // warning, overdue or approval lines.
        if (supportingAchOpenCount > 0) actionsForSupporting.Add(new(supportingAchOpenCount.ToString(), "Achievements Open"));
        if (supportingAchClosedCount > 0) actionsForSupporting.Add(new(supportingAchClosedCount.ToString(), "Achievements Closed in last 7 days"));

        // Returns null, so no email body, when both the personal and the direct-report summaries
        // are empty. The supporting summary is not checked here.
        if (summary.Count == 0 && actionsForDirRep.Count == 0) return null;
        
        // All three item lists are rendered up front, one AchLine per item in query order, whether
        // or not their sections are requested later.
        var achItemsOpenOrClosed7Html = "";
        foreach (var item in achItemsOpenOrClosed7)
        {
            achItemsOpenOrClosed7Html += AchLine(item.Title, item.Owners, item.Status.Color);
        }
        var dirRepAchItemsOpenOrClosed7Html = "";
        foreach (var item in dirRepAchItemsOpenOrClosed7)
        {
            dirRepAchItemsOpenOrClosed7Html += AchLine(item.Title, item.Owners, item.Status.Color);
        }
        var supportingAchItemsOpenOrClosed7Html = "";
        foreach (var item in supportingAchItemsOpenOrClosed7)
        {
            supportingAchItemsOpenOrClosed7Html += AchLine(item.Title, item.Owners, item.Status.Color);
        }

        // The fixed head carries inline styles and the greeting. The short title is HTML-encoded
        // so that characters such as < or & in a name are not read as markup.
        var html = @"
<html>
<head>
<style>
.spNotificationTable{
    font: 14px 'Helvetica-Light', Arial, sans-serif;
}
.spChangesGray {
	color: #8e8e8e;
}
.spChangesUl {
}
.spChangesLi {
	margin-bottom: 15px;
    font-size: 14px;
}
</style>
</head>
<body>
<table class=""spNotificationTable"" style=""width:100%; border:0px; padding:0px; border-collapse:collapse;"">
<tr><td style=""padding-bottom: 20px; color: #6D6D72"">" + WebUtility.HtmlEncode(ind.GetIndShortTitle()) + ", please review the details below and update Shared Performance if necessary.</td></tr>\r\n</table>";
        
        // Sections are appended in this fixed order, whatever order the keys have in sections.
        if (sections.Contains("summary-for-you")) {
            html += SectionHeader("SUMMARY FOR YOU") + " " + SummaryList(summary);
        }
        
        if (sections.Contains("summary-for-your-direct-reports")) {
            // The direct-reports summary appears only when the person has at least one open direct
            // report, even if its key is requested.
            html += dirRepIds.Count > 0 ? SectionHeader("SUMMARY FOR YOUR DIRECT REPORTS") + " " + SummaryList(actionsForDirRep) : "";
        }
        
        if (sections.Contains("summary-for-people-supporting-you")) {
            // This section is skipped when there are no supporting counts.
            html += actionsForSupporting.Count > 0 ? SectionHeader("SUMMARY FOR PEOPLE SUPPORTING YOU") + " " + SummaryList(actionsForSupporting) : "";
        }
        
        if (sections.Contains("ach-open-or-c7d-for-you")) {
            // The header shows the item count. When the list is empty, both the header and the
            // line HTML add nothing.
            html += achItemsOpenOrClosed7.Count > 0 ? SectionHeader($"{achItemsOpenOrClosed7.Count} ACHIEVEMENTS OPEN OR CLOSED IN LAST 7 DAYS FOR YOU") : "";
            html += achItemsOpenOrClosed7Html;
        }
        
        if (sections.Contains("ach-open-or-c7d-for-your-direct-reports")) {
            html += dirRepAchItemsOpenOrClosed7.Count > 0 ? SectionHeader($"{dirRepAchItemsOpenOrClosed7.Count} ACHIEVEMENTS OPEN OR CLOSED IN LAST 7 DAYS FOR YOUR DIRECT REPORTS") : "";
            html += dirRepAchItemsOpenOrClosed7Html;
        }
        
        if (sections.Contains("ach-open-or-c7d-for-people-supporting-you")) {
            html += supportingAchItemsOpenOrClosed7.Count > 0 ? SectionHeader($"{supportingAchItemsOpenOrClosed7.Count} ACHIEVEMENTS OPEN OR CLOSED IN LAST 7 DAYS FOR PEOPLE SUPPORTING YOU") : "";
            html += supportingAchItemsOpenOrClosed7Html;
        }

        // The footer takes the organisation title, or an empty string when no organisation was
        // found.
        html += GetFooter(org?.Title ?? "");
        html += "\r\n</body>\r\n</html>";
        return html;
    }
}
