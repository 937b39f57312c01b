/*
 * Resolves the person and the footer organisation and passes a fiscal-year achievement query to
 * GetCriticalItemsData. It then returns null when both summary lists are empty, and otherwise
 * assembles the HTML.
 */
using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using System.Net;

namespace Attain.Core.Utility;

// The "critical-items" weekly email template: the counts and the critical achievements that
// GetCriticalItemsData gathers, laid out with the same pieces as the "active-items" template.
public partial class AchSummaryUtilityService : UtilityService, IAchSummaryUtilityService
{
    /// <summary>
    /// Only the two summary sections depend on the section keys. The two critical-achievement lists
    /// are written whenever they have items.
    /// </summary>
    private string? AchSummaryCriticalItems(int indId, ICollection<string> sections)
    {
        var ind = Db.Set<CORInd>().Include(x => x.Status).FirstOrDefault(x => x.Id == indId);
        var org = Db.Set<CORIndToOrg>().Include(x => x.Org).FirstOrDefault(x => x.IndId == indId)?.Org
            ?? Db.Set<COROrg>().FirstOrDefault();

        var (fyStart, fyEnd) = GetFiscalYearRange();
        var thisFyAch = Db.Set<CORAch>()
            .Where(x => (!x.EndDate.HasValue || x.EndDate.Value >= fyStart)
                && (!x.StartDate.HasValue || x.StartDate.Value <= fyEnd));

        // thisFyAch is passed unexecuted and is run inside GetCriticalItemsData only for the
        // approval count.
        var (summary, actionsForDirRep, criticalGoals, criticalGoalsDirRep) = GetCriticalItemsData(indId, thisFyAch);

        // A person with open achievements, none of them critical, warning or overdue, and no
        // direct-report lines gets null here.
        if (summary.Count == 0 && actionsForDirRep.Count == 0) return null;

        // No style block is written, unlike the active-items greeting. ind?. lets a missing person
        // produce an empty greeting name instead of throwing.
        var html = @"
<html>
<body>
<table class=""spNotificationTable"" style=""width:100%; border:0px; padding:0px; border-collapse:collapse;"">
<tr><td style=""padding-bottom: 20px; color: #6D6D72"">" + WebUtility.HtmlEncode(ind?.GetIndShortTitle()) + ", please review the details below and update Shared Performance if necessary.</td></tr>\r\n</table>";

        if (sections.Contains("summary-for-you"))
            html += SectionHeader("SUMMARY FOR YOU") + " " + SummaryList(summary);

        // The direct-reports summary is written only when there is at least one direct-report
        // line.
        if (sections.Contains("summary-for-your-direct-reports") && actionsForDirRep.Count > 0)
            html += SectionHeader("SUMMARY FOR YOUR DIRECT REPORTS") + " " + SummaryList(actionsForDirRep);

        if (criticalGoals.Count > 0)
        {
            html += SectionHeader($"{criticalGoals.Count} CRITICAL ACHIEVEMENTS FOR YOU");
            foreach (var item in criticalGoals)
                html += AchLine(item.Title, item.Owners, item.Status.Color);
        }

        if (criticalGoalsDirRep.Count > 0)
        {
            html += SectionHeader($"{criticalGoalsDirRep.Count} CRITICAL ACHIEVEMENTS FOR YOUR DIRECT REPORTS");
            foreach (var item in criticalGoalsDirRep)
                html += AchLine(item.Title, item.Owners, item.Status.Color);
        }

        // The footer takes the organisation title, or an empty string when none was found.
        html += GetFooter(org?.Title ?? "");
        html += "\r\n</body>\r\n</html>";
        return html;
    }
}
