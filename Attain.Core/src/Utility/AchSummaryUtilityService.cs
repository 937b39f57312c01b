/*
 * Provides the weekly achievement summary service: it chooses which accounts receive the e-mail
 * and produces each account's HTML, along with the HTML fragment builders the templates share.
 * GenerateAchSummaryHtml reads the account's weekly-email template setting and dispatches on the
 * template name. GetAccountsForWeeklyEmails maps a numeric scope setting to an enum. For the
 * owner-based scopes it starts from individuals with a primary role on an open achievement,
 * optionally adds their managers through ExpandManagers, and maps the set to accounts. The
 * fragment builders return table markup that callers concatenate in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IAchSummaryUtilityService), typeof(IUtilityService))]
    public partial class AchSummaryUtilityService : UtilityService, IAchSummaryUtilityService
    {
        /// <summary>
        /// Holds the configured site link used when no request host is available.
        /// </summary>
        private readonly AttainSettings _attainSettings;

        public AchSummaryUtilityService(CoreDependencies coreDependencies) : base(coreDependencies)
        {
            _attainSettings = coreDependencies.AttainSettings;
        }

        /// <summary>
        /// Resolves the individual to an account first, so the template settings stored per account
        /// can be read; with no linked account it logs a warning and returns null.
        /// </summary>
        [LogBefore("generate ach summary HTML for individual ID={indId}")]
        public string GenerateAchSummaryHtml(int indId)
        {
            var acc = Db.Set<CORAccount>()
                .Where(x => x.IndId == indId)
                .Select(x => x.ToModelBasic())
                .FirstOrDefault();

            if (acc == null)
            {
                Log.Warning($"Cannot generate ach summary for individual ID={indId}: no linked account found.");
                return null;
            }

            return GenerateAchSummaryHtml(acc);
        }

        [LogBefore("generate ach summary HTML for account ID={acc.AccId}")]
        public string GenerateAchSummaryHtml(AccountBasicModel acc)
        {
            // Only the weekly-email template rows for this account are loaded and mapped into
            // settings that carry the template name and the enabled section keys.
            var settings = Db.Set<AccountSetting>().Where(x => x.AccountId == acc.AccId && x.InternalRef == "weekly-email*template").ToList().ToModel(Db, Log, null);
            var template = settings.WeeklyEmailTemplateName;
            var sections = settings.WeeklyEmailTemplateSections;

            string content = null;

            // Template names are matched exactly; an unknown or missing name leaves content null,
            // which is logged below and returned.
            if (template == "critical-items")
            {
                content = AchSummaryCriticalItems(acc.IndividualId, sections);
            }

            if (template == "active-items")
            {
                content = AchSummaryActiveItems(acc.IndividualId, sections);
            }

            if (template == "ach-summary")
            {
                content = AchSummaryNewTemplate(acc.IndividualId, sections);
            }

            // A null result is also what a template returns when it has nothing to report.
            if (content == null)
                Log.Info($"Empty Ach Summary generated for {acc.AccName} with template {template}.");

            return content;
        }

        [LogBefore("get accounts for weekly emails")]
        public ICollection<AccountBasicModel> GetAccountsForWeeklyEmails()
        {
            try
            {
                // The stored scope is an integer and is validated against the enum below.
                var scopeSetting = Db.Set<REFSetting>().GetSetting<int>(x => x.AchSummaryUsersScope);
                var scope = ResolveScope(scopeSetting);

                Log.Info($"Getting accounts for weekly email with scope setting {scopeSetting} ({scope?.ToString() ?? "unknown"}).");

                // An undefined value skips the switch and falls through to the warning and an
                // empty list.
                if (scope.HasValue)
                    switch (scope.Value)
                    {
                        case WeeklyEmailUsersScope.ActiveUsers:
                            // Active scope: active accounts linked to an individual whose status
                            // is open.
                            return Db.Set<CORAccount>()
                                .Where(x => x.Active && x.IndId.HasValue && x.Ind.Status.Open)
                                .Select(x => new AccountBasicModel {
                                    AccId = x.Id,
                                    AccName = x.Login,
                                    IndividualId = x.IndId.Value
                                })
                                .ToList();

                        case WeeklyEmailUsersScope.UsersWithActiveAch:
                            // Accounts of every individual who holds a primary role on an open
                            // achievement.
                            return AccountsOf(OwnersOfOpenAchievements());

                        case WeeklyEmailUsersScope.UsersWithActiveAchOrTheirDirectMgmt:
                            // Adds one level of open managers above those owners.
                            return AccountsOf(ExpandManagers(OwnersOfOpenAchievements(), OpenManagersOf, anyLevel: false));

                        case WeeklyEmailUsersScope.UsersWithActiveAchOrTheirAnyMgmt:
                            // Keeps adding managers upward until no new ones appear.
                            return AccountsOf(ExpandManagers(OwnersOfOpenAchievements(), OpenManagersOf, anyLevel: true));
                    }

                // The message lists every valid value as "number (name)" to help correct the
                // setting.
                Log.Warning($"Wrong scope when trying to calculate accounts for weekly email: ref*ach-summary-users-scope is {scopeSetting}, " +
                    $"expected {string.Join(", ", Enum.GetValues<WeeklyEmailUsersScope>().Select(s => $"{(int) s} ({s})"))}. No weekly email will be sent.");

                return new List<AccountBasicModel>();
            }
            catch (Exception ex)
            {
                // Any failure is logged and yields an empty list, so no weekly e-mail goes out
                // instead of the exception reaching the caller.
                Log.Error(ex, "Error when trying to calculate accounts for weekly email " + ex.Message);
                return new List<AccountBasicModel>();
            }
        }

        /// <summary>
        /// Checks the raw integer against the defined enum values; for example, a value with no
        /// enum member gives null.
        /// </summary>
        public static WeeklyEmailUsersScope? ResolveScope(int value) =>
            Enum.IsDefined(typeof(WeeklyEmailUsersScope), value) ? (WeeklyEmailUsersScope?) value : null;

        /// <summary>
        /// Adds the managers of the given individuals to the set. <c>anyLevel: false</c> adds only the
        /// direct managers (a single pass); <c>anyLevel: true</c> keeps walking upward until nobody is
        /// left to add, at most 64 levels.
        /// </summary>
        public static HashSet<int> ExpandManagers(
            HashSet<int> individualIds,
            Func<IReadOnlyCollection<int>, IEnumerable<int>> managersOf,
            bool anyLevel)
        {
            // result starts as a copy of the input; frontier holds only the ids added in the
            // latest pass.
            var result = new HashSet<int>(individualIds);
            var frontier = new List<int>(individualIds);

            for (var depth = 0; frontier.Count > 0 && depth < 64; depth++)
            {
                // HashSet.Add returns false for ids already present, so only new managers form the
                // next frontier; this also ends cycles. For the chain A→B→C with anyLevel, the
                // passes add B, then C, then nothing, and the loop stops.
                frontier = managersOf(frontier).Where(result.Add).ToList();

                // With anyLevel false, a single pass adds the direct managers only.
                if (!anyLevel)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Individuals holding a primary role on an open achievement.
        /// </summary>
        private HashSet<int> OwnersOfOpenAchievements() =>
            Db.Set<CORAch>()
                .Where(x => x.Status.Open)
                .Join(
                    Db.Set<CORAchToInd>().Where(x => x.Role.Primary),
                    ach => ach.Id,
                    a2i => a2i.AchId,
                    (ach, a2i) => a2i.IndId)
                .Distinct()
                .ToHashSet();

        /// <summary>
        /// Parents count as managers when their relation role mask has the Manager flag and the
        /// parent's status is open; the result is materialized immediately.
        /// </summary>
        private IEnumerable<int> OpenManagersOf(IReadOnlyCollection<int> individualIds) =>
            Db.Set<CORIndToInd>()
                .Where(x => individualIds.Contains(x.ChildId) && x.Role.Mask.HasFlag(Role.Manager) && x.Parent.Status.Open)
                .Select(x => x.ParentId)
                .Distinct()
                .ToList();

        /// <summary>
        /// Accounts whose individual is in the resolved set.
        /// </summary>
        private ICollection<AccountBasicModel> AccountsOf(HashSet<int> individualIds) =>
            Db.Set<CORAccount>()
                .Where(x => x.IndId.HasValue && individualIds.Contains(x.IndId.Value))
                .Select(x => new AccountBasicModel {
                    AccId = x.Id,
                    AccName = x.Login,
                    IndividualId = x.IndId.Value
                })
                .ToList();

        /// <summary>
        /// Plain grey title row; the title is inserted as given.
        /// </summary>
        private string SectionHeader(string title)
            => $@"
<table class=""spNotificationTable"" style=""width:100%; padding:0px; border-collapse:collapse;"">
<tr><td style=""color: #6d6d72; font-size: 12.5px; padding: 15px 15px 0 15px;"">{title}</td></tr>
</table>";

        /// <summary>
        /// A blank key shows the value alone. Other keys must be integer text: a non-zero count is
        /// shown in bold before the value, and a zero entry is skipped. If nothing is listed,
        /// "None" is shown.
        /// </summary>
        private string SummaryList(IList<KeyValuePair<string, string>> items)
        {
            var list = "";
            foreach (var kvp in items)
            {
                if (string.IsNullOrWhiteSpace(kvp.Key))
                {
                    list += $"<li class=\"spChangesLi\">{kvp.Value}</li>";
                }
                else
                {
                    if (Convert.ToInt32(kvp.Key) != 0.00)
                    {
                        list += $"<li class=\"spChangesLi\"><b>{kvp.Key}</b> {kvp.Value}</li>";
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(list))
                list += "<li class=\"spChangesLi\">None</li>";

            return $@"
<table class=""spNotificationTable"" style=""width:100%; padding:0px; border-collapse:collapse; border-bottom: 1px solid #e5e6eb;"">
<tr>
	<td style=""padding: 15px 15px 4px 0;"">
		<ul class=""spChangesUl"">
		{list}
		</ul>
	</td>
</tr>
</table>";
        }

        /// <summary>
        /// Two-row item: a coloured title and an owners row, indented from the left.
        /// </summary>
        private string AchLine(string title, string owners, string color)
            => $@"
<table class=""spNotificationTable"" style=""width:100%; border-collapse:collapse; border-bottom: 1px solid #e5e6eb; padding: 0 0 0 0;"">
<tr><td style=""padding: 15px 15px 4px 60px;""><span style=""color: {color};"">{title}</span></td></tr>
<tr><td style=""padding: 5px 15px 15px 60px;""><span>{owners}</span></td></tr>
</table>";

        /// <summary>
        /// Always starts with a shaded spacer band. A null or empty description gives the compact
        /// "light" header; otherwise an italic description row follows the title.
        /// </summary>
        private string SectionHeader2(string title, string description)
        {
            var html = @"
<table style=""width:100%; padding:0px; margin:0px; border-collapse:collapse; border:none;"">
<tr><td style=""margin:0; padding: 0; height: 16px; line-height: 16px; font-size: 1px; background: #F9F9FB"">&nbsp;</td></tr>
</table>";

            if (string.IsNullOrEmpty(description))
            {
                html += $@"
<table class=""spSectionHeader light"" style=""width:100%; padding:0px; border-collapse:collapse; border-bottom: solid 1px #E5E6EB;"">
<tr><td class=""headerNoInfo"" style=""font-size: 12px; color: #6D6D72; text-align: center; padding: 16px 0 16px 0;"">{title}</td></tr>
</table>";
            }
            else
            {
                html += $@"
<table class=""spSectionHeader"" style=""width:100%; padding:0px; border-collapse:collapse; border-bottom: solid 1px #E5E6EB;"">
<tr><td class=""header"" style=""font-size: 12px; color: #6D6D72; text-align: center; padding: 16px 0 5px 0;"">{title}</td></tr>
<tr><td class=""headerInfo"" style=""font-size: 12px; color: #6D6D72; text-align: center; font-style: italic; padding: 5px 0 16px 0;"">{description}</td></tr>
</table>";
            }

            return html;
        }

        /// <summary>
        /// Renders one item card with a status dot, the title, owners and end date, the
        /// relationship and completion, an optional alerts and approval row, and a bottom divider
        /// that last removes.
        /// </summary>
        private string AchLine2(
            string title,
            string ownersHtml,
            string endDate,
            string color,
            string status,
            string complete,
            bool pendingApproval,
            bool overdue,
            string relationship,
            ICollection<string> alerts,
            bool last = false)
        {
            string alertsString = "";

            if (alerts != null)
            {
                foreach (var a in alerts)
                {
                    // The first alert gets no top padding and later ones get 5px, so they stack
                    // under one another.
                    alertsString += a == alerts.First()
                        ? "<div class=\"alertFirst\" style=\"padding:0;margin:0\"><span style=\"color:red;font-size: 16px;\">*</span> " + a + "</div>"
                        : "<div class=\"alertNext\" style=\"padding:5px 0 0 0;margin:0\"><span style=\"color:red;font-size: 16px;\">*</span> " + a + "</div>";
                }
            }

            var alertsHtml = $@"<td colspan=""2"" class=""alerts"" style=""font-size: 14px; color: darkgray; padding: 5px 0 0px 0; text-align: left;line-height: 1.2em; padding-left:16px"">{ (!string.IsNullOrEmpty(alertsString) ? alertsString : "&nbsp;") }</td>";
            var approvalHtml = "";

            // The alerts and approval row is emitted only when there is an alert or a pending
            // approval; otherwise the card ends with just the divider.
            if (!string.IsNullOrEmpty(alertsString) | pendingApproval)
                approvalHtml += $@"
<tr>
	{alertsHtml}
	<td class=""approval"" style=""font-size: 14px; color: darkgray; padding: 5px 0 0px 0; text-align: right; line-height: 1.2em; vertical-align: top;"">{ (pendingApproval ? "Pending Approval" : "&nbsp;") }</td>
</tr>";

            return $@"
<table class=""spItemTable"" style=""width:100%; padding:0px; border-collapse:collapse;"">
<tr><td class=""tdTop"" colspan=""3"" style=""padding: 0; margin: 0; line-height: 14px; height: 14px; font-size: 1px;"">&nbsp;</td></tr>
<tr>
	<td class=""dot"" style=""font-size: 12px; color: darkgray; padding: 0 0 0 0; text-align: left; margin: 0; width: 26px"">
	    <!--[if mso]>
	    <v:roundrect xmlns:v=""urn:schemas-microsoft-com:vml"" xmlns:w=""urn:schemas-microsoft-com:office:word""style=""height:13px;v-text-anchor:middle;width:13px;"" arcsize=""100%"" stroke=""f"" fillcolor=""{color}"">
	    <w:anchorlock/>
	    <center>
	    <![endif]-->
	    <div style=""background-color:{color};border-radius:10px;color:#ffffff;display:inline-block;font-family:sans-serif;font-size:13px;font-weight:bold;line-height:13px;text-align:center;text-decoration:none;width:13px;-webkit-text-size-adjust:none;"">&nbsp;</div>
	    <!--[if mso]>
	    </center>
	    </v:roundrect>
	    <![endif]-->
    </td>
	<td class=""status"" style=""font-size: 12px; color: darkgray; padding: 0; text-align: left;"">{status}</td>
	<td class=""account"" style=""font-size: 12px;color: darkgray; text-align: right;padding: 0;width: 130px;max-width: 130px;"">&nbsp;</td>
</tr>
<tr>
	<td class=""emptyLeft"" style=""padding: 0; margin: 0; line-height: 1.0em;""></td>
	<td class=""title"" colspan=""2"" style=""font-size: 14px; color: #000000;font-weight: bold;padding: 5px 0 0px 0;width: auto;text-align: left;line-height: 1.2em;"">
		{title}
	</td>
</tr>
<tr>
	<td class=""emptyLeft"" style="" padding: 0; margin: 0; line-height: 1.0em;""></td>
	<td class=""owner"" style=""font-size: 14px; color: #000000; padding: 6px 0 0px 0; text-align: left;line-height: 1.2em;"">{ownersHtml}</td>
	<td class=""date"" style=""font-size: 14px; color: {(overdue ? "red" : "gray")}; text-align: right; padding: 6px 0 0px 0;line-height: 1.2em; vertical-align: top;"">{endDate}</td>
</tr>
<tr>
	<td class=""emptyLeft"" style="" padding: 0; margin: 0; line-height: 1.0em;""></td>
	<td class=""relationship"" style=""font-size: 14px; color: darkgray; padding: 6px 0 0px 0; text-align: left;line-height: 1.2em;"">{(string.IsNullOrWhiteSpace(relationship) ? "&nbsp;" : relationship)}</td>
    <td class=""complete"" style=""font-size: 14px; color: darkgray; padding: 6px 0 0px 0; text-align: right; line-height: 1.2em; vertical-align: top;"">{complete}% Complete</td>
</tr>
</table>
<table class=""spItemBottomTable"" style=""width:100%; padding:0px; border-collapse:collapse; border: 0px;"">
{approvalHtml}
<tr>
	<td class=""tdBottom {(last ? "noBorder" : "")}"" colspan=""3"" style=""padding: 0; margin: 0; line-height: 13px; height: 13px; border-bottom: solid 1px #E5E6EB; {(last ? "border-bottom: none;" : "")}"">&nbsp;</td>
</tr>
</table>";
        }

        /// <summary>
        /// Direct-report line with no date, saying the report has no open achievements.
        /// </summary>
        private string NoAchLine(string title, string color, bool last)
            => $@"
<table class=""spItemTable light"" style=""width:100%; padding:0px; border-collapse:collapse;"">
<tr><td class=""tdTop"" style=""padding: 0; margin: 0; line-height: 14px; height: 14px; font-size: 1px;"">&nbsp;</td></tr>
<tr><td class=""title left"" style=""font-size: 14px; color: {color}; font-weight: bold; padding: 8px 0 5px 0; width: auto; padding-left: 26px; text-align: left;"">{title}</td></tr>
<tr><td class=""bottomInfo last right"" style=""font-size: 12px; color: #333333; text-align: left; border: 0px; margin: 0; padding: 0 0 5px 0; text-align: right;"">No Open Achievements</td></tr>
<tr><td class=""tdBottom {(last ? "noBorder" : "")}"" style=""padding: 0; margin: 0; line-height: 11px; height: 11px; border-bottom: solid 1px #E5E6EB; {(last ? "border-bottom: none;" : "")}"">&nbsp;</td></tr>
</table>";

        /// <summary>
        /// date is compared with UtcNow, so it is expected to be UTC.
        /// </summary>
        private string InactiveIndLine(string title, string color, DateTime date, bool last)
        {
            var timeSpan = DateTime.UtcNow.Subtract(date);

            // Under 24 hours gives "less than a day ago", under 2 days gives "1 day ago", and
            // longer spans are floored, so 3.7 days gives "3 days ago".
            var dateString = timeSpan.TotalHours < 24
                ? "less than a day ago"
                : timeSpan.TotalDays < 2
                    ? "1 day ago"
                    : $"{(int) timeSpan.TotalDays} days ago";

            return $@"
<table class=""spItemTable light"" style=""width:100%; padding:0px; border-collapse:collapse;"">
<tr><td class=""tdTop"" style=""padding: 0; margin: 0; line-height: 14px; height: 14px; font-size: 1px;"">&nbsp;</td></tr>
<tr><td class=""title left"" style=""font-size: 14px; color: {color}; font-weight: bold; padding: 8px 0 5px 0; width: auto; padding-left: 26px; text-align: left;"">{title}</td></tr>
<tr><td class=""bottomInfo last right"" style=""font-size: 12px; color: #333333; text-align: left; border: 0px; margin: 0; padding: 0 0 5px 0; text-align: right;"">Deactivated {dateString}</td></tr>
<tr><td class=""tdBottom {(last ? "noBorder" : "")}"" style=""padding: 0; margin: 0; line-height: 11px; height: 11px; border-bottom: solid 1px #E5E6EB; {(last ? "border-bottom: none;" : "")}"">&nbsp;</td></tr>
</table>";
        }

        /// <summary>
        /// Centred placeholder text, used when a section has no items.
        /// </summary>
        private string CenterInfo(string info)
            => $@"
<table class=""spInfo"" style=""width:100%; padding:0px; border-collapse:collapse;"">
<tr><td class=""tdTop"" style=""padding: 0; margin: 0; line-height: 11px; height: 11px;"">&nbsp;</td></tr>
<tr><td class=""centerInfo"" style=""font-size: 12px; color: #333333; text-align: left; border: 0px; margin: 0; padding: 17px 0 17px 0; text-align: center;"">{info}</td></tr>
<tr><td class=""tdBottom noBorder"" style=""padding: 0; margin: 0; line-height: 11px; height: 11px; border-bottom: solid 1px #E5E6EB; border-bottom: none;"">&nbsp;</td></tr>
</table>";

        /// <summary>
        /// Prefers the host URL of the current request. If there is no request, or reading it
        /// throws AuthenticationException, the configured site link is used.
        /// </summary>
        private string GetSiteLink()
        {
            try
            {
                return AccountContext.Request?.RequestHostUrl ?? _attainSettings.SiteLink;
            }
            catch (System.Security.Authentication.AuthenticationException)
            {
                return _attainSettings.SiteLink;
            }
        }

        /// <summary>
        /// Footer with the organisation title as given, the current UTC year, and a link to the
        /// site.
        /// </summary>
        private string GetFooter(string orgTitle)
        {
            var siteLink = GetSiteLink();
            return $@"<table class=""spNotificationTable"" style=""width:100%; border:0px; padding:0px; border-collapse:collapse;"">
<tr><td style=""text-align: center; color: #ccc; padding-top: 20px; font-size: 11px;"">{orgTitle} &copy; {DateTime.UtcNow.Year} Northwind Labs LLC.</td></tr>
</table>
<table class=""spNotificationTable"" style=""width:100%; border:0px; padding:0px; border-collapse:collapse;"">
<tr><td style=""text-align: center; color: #ccc; padding-top: 20px; font-size: 13px;""><a href=""{siteLink}"">Go to SP Attain</a></td></tr>
</table>";
        }
    }
}
