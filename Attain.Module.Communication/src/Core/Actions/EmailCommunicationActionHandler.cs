/*
 * Sends rule-triggered emails. HandleAction builds the recipient list, turns the event JSON into
 * one template-data string with a builder chosen by event type, renders the template once, then
 * sends the same output to each recipient and records each successful send. The builders
 * deserialize the event payload, load related entities through Db, fill an ExpandoObject or
 * dictionary and serialize it back to JSON for the template engine. The user-provisioning builder
 * calls IssuesTableHtml once per issue kind to embed ready-made HTML tables of EXTLog rows.
 * HandleAction catches any exception, so sends and saves that finished before a failure are kept.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Module.Communication.Configuration;
using Attain.Module.Communication.Storage;
using Attain.Storage.Entities;
using System.Dynamic;
using System.Globalization;
using System.Web;

namespace Attain.Module.Communication.Core.Actions;

[CommunicationActionExport("send-email")]
public partial class EmailCommunicationActionHandler : CommunicationActionHandlerBase, ICommunicationActionHandler
{
    /// <summary>
    /// Settings come through a factory, not a captured settings object.
    /// </summary>
    private ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;
    /// <summary>
    /// Each read calls Get on the factory's Value, so settings are read when a builder needs them,
    /// not once in the constructor.
    /// </summary>
    private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();

    public EmailCommunicationActionHandler(CommunicationCoreDependencies coreDependencies, Lazy<CommunicationDbContext> lazyDb, E2MConverter e2M, ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory) : base(coreDependencies, lazyDb, e2M)
    {
        _attainSettingsProviderFactory = attainSettingsProviderFactory;
    }

    public void HandleAction(List<CORAccount> accountRecipients, List<RULActToExt> externalRecipients, int ruleId, REFAction action, string overrideRecipientEmail, string replyTo, string eventJsonData, string eventType, string sender, TriggeredByModel triggeredBy)
    {
        try
        {
            var recipients = new List<KeyValuePair<int?, string>>();
            // A non-blank override replaces all account and external recipients. It is stored with
            // a null account id.
            if (!string.IsNullOrWhiteSpace(overrideRecipientEmail))
            {
                recipients.Add(new KeyValuePair<int?, string>(null, overrideRecipientEmail));
            }
            else
            {
                // Account logins are added without filtering, so duplicate logins among accounts
                // are kept.
                recipients.AddRange(accountRecipients.Select(x => new KeyValuePair<int?, string>(x.Id, x.Login)));
                recipients.AddRange(externalRecipients.Where(x => !recipients.Exists(y => y.Value.ToLower() == x.ExternalAddress.ToLower())).Select(x => new KeyValuePair<int?, string>(null, x.ExternalAddress)));
            }

            // An unhandled event type gives "" here, and it is still passed to the template.
            var actionData = GetActionDataForEmail(eventJsonData, eventType, sender, replyTo, triggeredBy);
            var emailOutput = Utility.Templates.GetOutput(actionData, Utility.Templates.GetEmailTemplateRef(eventType));

            // Sending happens one recipient at a time, and each send is checked on its own.
            foreach (var recipient in recipients)
            {
                var status = Utility.Communication.SendEmailNotification(action.InternalRef, recipient.Value, sender, emailOutput.Key, emailOutput.Value, replyTo);
                if (status == Attain.Core.EventStatus.Sent)
                {
                    // A completed-action row is written only for a Sent status. It records the
                    // account id (null for external or override addresses), the shared action data
                    // and the rendered value.
                    Db.Set<SYSCompletedAction>().Add(new()
                    {
                        AccId = recipient.Key,
                        Recipient = recipient.Value,
                        ActionId = action.Id,
                        ActData = actionData,
                        RuleId = ruleId,
                        CompletedAt = DateTime.UtcNow,
                        Output = emailOutput.Value
                    });
                    // Saving after each send keeps earlier successful sends recorded even if a
                    // later send throws.
                    Db.SaveChanges();
                }
                else
                {
                    // Any status other than Sent is only logged, and no completed-action row is
                    // written.
                    Log.Warning($"RuleService: action {action.InternalRef} (Id {action.Id}) finished with status {status.ToString()}. Recipient: {recipient.Value}.");
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error handling email communication.");
        }
    }

    /// <summary>
    /// Dispatch uses exact, case-sensitive string comparison on eventType. Both password-reset
    /// types share one builder. The summary-report builder receives only the JSON.
    /// </summary>
    private string GetActionDataForEmail(string eventJsonData, string eventType, string sender, string replyTo, TriggeredByModel triggeredBy)
    {
        if (eventType == "ach-updated")
        {
            return GetActionDataForAchItemUpdateEmail(eventJsonData, eventType, sender, triggeredBy);
        }
        else if (eventType == "note-added")
        {
            return GetActionDataForNoteItemCreateEmail(eventJsonData, eventType, sender, triggeredBy);
        }
        else if (eventType == "note-updated")
        {
            return GetActionDataForNoteItemUpdateEmail(eventJsonData, eventType, sender, triggeredBy);
        }
        else if (eventType == "ach-summary-generated")
        {
            return GetActionDataForAchSummaryGeneratedEmail(eventJsonData, eventType, sender, triggeredBy);
        }
        else if (eventType == "users-provisioned")
        {
            return GetActionDataForUsersProvisionedEmail(eventJsonData, eventType, sender, triggeredBy);
        }
        else if (eventType == "ach-summary-report")
        {
            return GetActionDataForAchSummaryReportEmail(eventJsonData);
        }
        else if (eventType == "support-ticket-created")
        {
            return GetActionDataForSupportTicketCreatedEmail(eventJsonData, eventType, replyTo, triggeredBy);
        }
        else if (eventType == "password-reset-requested" || eventType == "password-reset-confirmation")
        {
            return GetActionDataForPasswordResetEmail(eventJsonData, eventType, replyTo, triggeredBy);
        }
        else
        {
            Log.Warning("Unhandled eventType: \"" + eventType + "\" in GetActionDataForEmail.");
            return "";
        }
    }

    /// <summary>
    /// Builds data for an achievement-update email from the event's item id and its list of field
    /// changes.
    /// </summary>
    private string GetActionDataForAchItemUpdateEmail(string eventJsonData, string eventType, string sender, TriggeredByModel triggeredBy)
    {
        // The result is not checked for null. A null payload throws on the next line, and
        // HandleAction catches it.
        UpdateModel<IdModel>? eventData = JsonConvert.DeserializeObject<UpdateModel<IdModel>>(eventJsonData); 
        IList<UpdateChangeModel> changes = eventData.Changes;
        // If the id has no matching row, null is passed on to the converter.
        CORAch? ach = Db.Set<CORAch>().FirstOrDefault(x => x.Id == eventData.Item.Id);
        AchItemModel achItem = E2M.AchToAchItemModel(ach, false);

        // Prepare template replacement data
        dynamic data = new ExpandoObject();
        // Status InternalRef "2" gives the prefix "Warning ", "3" gives "Critical ", and anything
        // else gives an empty string.
        data.HeaderPrefix = achItem.Status.InternalRef == "2" ? "Warning " : (achItem.Status.InternalRef == "3" ? "Critical " : "");
        data.AchTitle = achItem.Title;
        // When a proxy individual is set, that individual's title is used. Otherwise the
        // triggering account's title is used.
        data.LoggedInUser = triggeredBy.ProxyIndId.HasValue ? Utility.Individuals.GetIndTitleByIndId(triggeredBy.ProxyIndId.Value) : Utility.Individuals.GetIndTitleByAccId(triggeredBy.AccountId);
        data.AchStatusTitle = achItem.Status.Title;
        data.AchStatusColor = achItem.Status.Color;
        // Dates use a fixed en-US format: abbreviated month name, two-digit day and four-digit
        // year. A missing date becomes an empty string.
        data.AchStartDate = achItem.StartDate?.ToString("MMM dd, yyyy", CultureInfo.GetCultureInfo("en-US")) ?? "";
        data.AchEndDate = achItem.EndDate?.ToString("MMM dd, yyyy", CultureInfo.GetCultureInfo("en-US")) ?? "";
        data.AchOwners = achItem.OwnersHtml;
        data.AchItemType = achItem.ItemType.Title;
        // Overdue items get "red" as the end-date color. Others get an empty value.
        data.AchEndDateColor = achItem.Overdue ? "red" : "";
        data.AchDescription = achItem.Description;
        // A blank description hides its block through an inline CSS style.
        data.AchDescriptionDisplay = String.IsNullOrWhiteSpace(achItem.Description) ? "display: none;" : "";
        data.SiteUrl = AttainSettings.SiteLink;

        data.Year = DateTime.UtcNow.Year;
        data.Template = Utility.Templates.GetEmailTemplateRef(eventType);
        data.Sender = sender;

        // Only status, description and end-date changes are passed to the template, in that fixed
        // order. Only the first change for each field name is kept, and changes to any other field
        // are dropped.
        var changedValues = new List<UpdateChangeModel>();
        
        var changeStatus = changes.FirstOrDefault(x => x.FieldName == "StatusId");
        if (changeStatus != null)
        {
            changedValues.Add(changeStatus);
        }
        
        var changeDescription = changes.FirstOrDefault(x => x.FieldName == "Description");
        if(changeDescription != null)
        {
            changedValues.Add(changeDescription);
        }
        
        var changeEndDate = changes.FirstOrDefault(x => x.FieldName == "EndDate");
        if(changeEndDate != null)
        {
            changedValues.Add(changeEndDate);
        }

        data.ChangesList = changedValues;

        return JsonConvert.SerializeObject(data);
    }

    /// <summary>
    /// Passes only the generated content and the sender to the template. A null payload throws
    /// here, and HandleAction catches it.
    /// </summary>
    private string GetActionDataForAchSummaryGeneratedEmail(string eventJsonData, string eventType, string sender, TriggeredByModel triggeredBy)
    {
        CreateModel<AchSummaryGeneratedModel>? eventData = JsonConvert.DeserializeObject<CreateModel<AchSummaryGeneratedModel>>(eventJsonData);

        dynamic data = new ExpandoObject();
        data.Content = eventData.Item.Content;
        data.Sender = sender;

        return JsonConvert.SerializeObject(data);
    }

    /// <summary>
    /// Builds the provisioning report for an extract and for the related extracts that
    /// GetRelatedExtractIds returns. Every count and table below covers all of those ids.
    /// </summary>
    private string GetActionDataForUsersProvisionedEmail(string eventJsonData, string eventType, string sender, TriggeredByModel triggeredBy)
    {
        CreateModel<IdModel>? eventData = JsonConvert.DeserializeObject<CreateModel<IdModel>>(eventJsonData);

        var extractId = eventData.Item.Id;
        // A missing extract leaves null here, and the first property read below throws.
        var extract = Db.Set<EXTExtract>().FirstOrDefault(x => x.Id == extractId);
        var extractsIds = GetRelatedExtractIds(extract);

        Log.Info($"Calculated related extractsIds for {extractId}: {String.Join(",", extractsIds)}.");

        // Prepare template replacement data
        dynamic data = new ExpandoObject();
        data.Uri = extract.Uri;
        // Size is shown in KB with up to two decimals. For example, 1536 bytes becomes "1.5 KB".
        data.FileSize = (extract.Size / 1024.0).ToString("0.##", CultureInfo.GetCultureInfo("en-US")) + " KB";
        data.Source = extract.Source.ToString();
        // The stored time is formatted as is, and " GMT" is appended.
        data.Date = extract.Time.ToString("MMM dd, yyyy HH:mm:ss", CultureInfo.GetCultureInfo("en-US")) + " GMT";
        data.TotalRecords = extract.TotalRecords;
        data.FileErrors = extract.RecordErrors;
        data.ValidationErrors = extract.ValidationErrors;
        // Times under 60 are shown in seconds, so 30 becomes "30 sec". Longer times are converted
        // to minutes, so 90 becomes 90/60.0 = "1.5 min".
        data.TotalTime = extract.TotalTime < 60 ? extract.TotalTime.ToString("0.#", CultureInfo.GetCultureInfo("en-US")) + " sec" : (extract.TotalTime / 60.0).ToString("0.#", CultureInfo.GetCultureInfo("en-US")) + " min";
        // Each count is a separate query over EXTLog rows of the related extracts with the given
        // Kind.
        data.UsersCreatedCount = Db.Set<EXTLog>().Count(x => extractsIds.Contains(x.ExtractId) && x.Kind == "create-info");
        data.UsersUpdatedCount = Db.Set<EXTLog>().Count(x => extractsIds.Contains(x.ExtractId) && x.Kind == "update-info");
        data.UsersDeactivatedCount = Db.Set<EXTLog>().Count(x => extractsIds.Contains(x.ExtractId) && x.Kind == "deactivate-info");
        data.UsersReactivatedCount = Db.Set<EXTLog>().Count(x => extractsIds.Contains(x.ExtractId) && x.Kind == "reactivate-info");
        // Each table below is built by its own set of queries for one issue kind.
        data.FileIssues = IssuesTableHtml(extractsIds, "file-error");
        data.CreateIssues = IssuesTableHtml(extractsIds, "create-error");
        data.UpdateIssues = IssuesTableHtml(extractsIds, "update-error");
        data.DeactivateIssues = IssuesTableHtml(extractsIds, "deactivate-error");
        data.ReactivateIssues = IssuesTableHtml(extractsIds, "reactivate-error");
        data.SystemIssues = IssuesTableHtml(extractsIds, "internal-error");
        data.UnauthorizedUsers = IssuesTableHtml(extractsIds, "unauthorized-error");
        data.ManualUsers = IssuesTableHtml(extractsIds, "manual-error");
        data.IgnoredUsers = IssuesTableHtml(extractsIds, "ignored-emails");
        data.OtherIssues = IssuesTableHtml(extractsIds, "other-error");
        data.Year = DateTime.UtcNow.Year;

        return JsonConvert.SerializeObject(data);
    }

    /// <summary>
    /// Unlike most builders, this one throws ArgumentException on a null payload. The report data
    /// comes from AchSummaryReportData.Build.
    /// </summary>
    private string GetActionDataForAchSummaryReportEmail(string eventJsonData)
    {
        CreateModel<AchSummaryReportModel>? eventData = JsonConvert.DeserializeObject<CreateModel<AchSummaryReportModel>>(eventJsonData) ?? throw new ArgumentException("Unable to cast eventJsonData to CreateModel.", nameof(eventJsonData));
        
        var data = AchSummaryReportData.Build(eventData.Item, DateTime.UtcNow.Year);
        // The first organization row found is used, with no ordering. If there is none, the site
        // name becomes "(unknown site)".
        data["SiteName"] = Db.Set<COROrg>().FirstOrDefault()?.Title ?? "(unknown site)";

        return JsonConvert.SerializeObject(data);
    }

    /// <summary>
    /// Builds support-ticket data. Category is loaded eagerly because its title is read below. A
    /// missing ticket makes the first property read throw.
    /// </summary>
    private string GetActionDataForSupportTicketCreatedEmail(string eventJsonData, string eventType, string? replyTo, TriggeredByModel triggeredBy)
    {
        CreateModel<SupportTicketCreatedModel>? eventData = JsonConvert.DeserializeObject<CreateModel<SupportTicketCreatedModel>>(eventJsonData);
        var supportId = eventData.Item.Id;
        var support = Db.Set<CORSupport>()
            .Include(x => x.Category)
            .FirstOrDefault(x => x.Id == eventData.Item.Id);
        
        dynamic data = new ExpandoObject();
        data.LoggedInUser = triggeredBy.ProxyIndId.HasValue ? Utility.Individuals.GetIndTitleByIndId(triggeredBy.ProxyIndId.Value) : Utility.Individuals.GetIndTitleByAccId(triggeredBy.AccountId);
        data.Description = support.Description;
        data.Platform = support.Platform;
        // A blank application log is shown as the word "Empty".
        data.ApplicationLog = string.IsNullOrWhiteSpace(support.AppLog) ? "Empty" : support.AppLog;
        data.SubmitDate = support.CreatedAt.ToString("MMM dd, yyyy", CultureInfo.GetCultureInfo("en-US")) ?? "";
        data.Category = support.Category.Title;
        data.Year = DateTime.UtcNow.Year;
        // The reply-to address passed to HandleAction is exposed to the template.
        data.ReplyTo = replyTo;

        return JsonConvert.SerializeObject(data);
    }

    /// <summary>
    /// Shared by both password-reset event types. The template reference differs by eventType, but
    /// the data fields are the same.
    /// </summary>
    private string GetActionDataForPasswordResetEmail(string eventJsonData, string eventType, string? replyTo, TriggeredByModel triggeredBy)
    {
        AccountPasswordResetCreatedModel? eventData = JsonConvert.DeserializeObject<AccountPasswordResetCreatedModel>(eventJsonData) ?? throw new ArgumentException("Unable to cast eventJsonData to AccountPasswordResetCreatedModel.", nameof(eventJsonData));
        
        dynamic data = new ExpandoObject();
        data.Recipient = eventData.Item.Email;
        data.AccountId = eventData.Item.AccId;
        data.Token = eventData.Item.Token;
        var siteLink = AttainSettings.SiteLink;
        // Exactly one slash separates the site link from the path: none is added if SiteLink
        // already ends with '/'. The reset token is appended as the guid query value.
        data.Link = siteLink + (siteLink.EndsWith('/') ? "" : "/") + "SignIn/Reset?guid=" + eventData.Item.Token;
        data.Year = DateTime.UtcNow.Year;
        data.Template = Utility.Templates.GetEmailTemplateRef(eventType);
        // Sender is set to the reply-to address, not to the sender parameter.
        data.Sender = replyTo;
        return JsonConvert.SerializeObject(data);
    }

    /// <summary>
    /// Returns "&lt;i&gt;none&lt;/i&gt;" when a kind has no matching rows, or otherwise an HTML
    /// table with class spEtlTable. Rows are numbered from 1, and logged text is HTML-encoded. Each
    /// branch runs its own queries, and the final branch handles every kind not listed.
    /// </summary>
    private string IssuesTableHtml(List<int> extractsIds, string kind)
    {
        string output = "";
        if (kind == "internal-error")
        {
            // Internal errors are selected by ErrorCode "100", not by Kind.
            var issues = Db.Set<EXTLog>().Where(x => extractsIds.Contains(x.ExtractId) && x.ErrorCode == 100.ToString()).ToList();
            string issuesItemsHtml = "";
            if (issues.Count == 0)
            {
                output = "<i>none</i>";
            }
            else
            {
                var i = 1;
                issues.ForEach(item => {
                    issuesItemsHtml += $"<tr>" +
                        $"<td>{i}</td>" +
                        $"<td>{item.RowNumber}</td>" +
                        $"<td style=\"color: red;\">{HttpUtility.HtmlEncode(item.Message)} [time {item.Time}]</td>" +
                        $"</tr>";
                    i += 1;
                });

                output = $"<table class=\"spEtlTable\">" +
                    $"<tr>" +
                    $"<th></th>" +
                    $"<th>Row</th>" +
                    $"<th>Issue description</th>" +
                    $"</tr>" +
                    $"{issuesItemsHtml}" +
                    $"</table>";
            }
        }
        else if (kind == "file-error")
        {
            // The file-error table also includes line-error and field-error rows.
            var issues = Db.Set<EXTLog>().Where(x => extractsIds.Contains(x.ExtractId) && (x.Kind == "file-error" || x.Kind == "line-error" || x.Kind == "field-error")).ToList();
            string issuesItemsHtml = "";
            if (issues.Count == 0)
            {
                output = "<i>none</i>";
            }
            else
            {
                var i = 1;
                issues.ForEach(item => {
                    issuesItemsHtml += $"<tr>" +
                        $"<td>{i}</td>" +
                        $"<td>{item.RowNumber}</td>" +
                        $"<td style=\"color: red;\">{HttpUtility.HtmlEncode(item.Message)}</td>" +
                        $"</tr>";
                    i += 1;
                });

                output = $"<table class=\"spEtlTable\">" +
                    $"<tr>" +
                    $"<th></th>" +
                    $"<th>Row</th>" +
                    $"<th>Issue description</th>" +
                    $"</tr>" +
                    $"{issuesItemsHtml}" +
                    $"</table>";
            }
        }
        else if (kind == "deactivate-error")
        {
            // Deactivation issues are grouped per account, so each account gets one row with all
            // of its messages.
            var issues = Db.Set<EXTLog>().Where(x => extractsIds.Contains(x.ExtractId) && x.Kind == kind).ToList();
            string issuesItemsHtml = "";
            if (issues.Count == 0)
            {
                output = "<i>none</i>";
            }
            else
            {
                // The first ADFS authenticator is used to look up each account's identity login.
                // If there is none, the Login column stays empty.
                var authenticator = Db.Set<AccountAuthenticator>().FirstOrDefault(x => (int)x.Authentication == (int) AuthType.ADFS);
                var items = new List<KeyValuePair<int?, string>>();
                foreach (var item in issues)
                {
                    int? accId = null;
                    try {
                        // The account id is read from the row's JSON. Bad JSON, a missing key or a
                        // non-numeric value leaves it null, and the row is still listed.
                        var jsonData = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(item.JsonData);
                        accId = (int)jsonData["AccountId"];
                    } catch { }
                    items.Add(new KeyValuePair<int?, string>(accId, item.Message));
                }

                // Grouping only rows that have an account gives one table row per account. For
                // example, two messages for account 5 become one row with both messages joined by
                // "; ".
                var issuesByAccount = items
                    .Where(x => x.Key != null)
                    .GroupBy(e => e.Key, e => e.Value, (key, group) => new 
                    {
                        AccountId = key,
                        Issues = group.ToList()
                    })
                    .ToList();

                var i = 1;
                foreach (var item in issuesByAccount)
                {
                    // The account is loaded with a separate query for each group.
                    var acc = Db.Set<CORAccount>().FirstOrDefault(x => x.Id == item.AccountId);
                    string identityLogin = "";
                    if (authenticator != null && acc != null)
                    {
                        identityLogin = Db.Set<AccountIdentity>().FirstOrDefault(x => x.AccountId == acc.Id && x.AuthenticatorId == authenticator.Id)?.Identity;
                    }
                    // The Row column holds the literal text "n\a" because these issues are keyed
                    // by account, not by file row.
                    issuesItemsHtml += $"<tr>" +
                        $"<td>{i}</td>" +
                        $"<td>n\\a</td>" +
                        $"<td>{HttpUtility.HtmlEncode(acc?.Login)}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(identityLogin)}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(acc?.Ind?.FirstName)}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(acc?.Ind?.LastName)}</td>" +
                        $"<td></td>" +
                        $"<td></td>" +
                        $"<td style=\"color: red; \">{HttpUtility.HtmlEncode(String.Join("; ", item.Issues))}</td>" +
                        $"</tr>";
                    i += 1;
                }

                // Issues with no resolvable account follow the account rows, one per message, and
                // numbering continues.
                var issuesWithoutUser = items.Where(x => x.Key == null).ToList();
                foreach (var item in issuesWithoutUser)
                {
                    issuesItemsHtml += $"<tr>" +
                        $"<td>{i}</td>" +
                        $"<td></td>" +
                        $"<td></td>" +
                        $"<td></td>" +
                        $"<td></td>" +
                        $"<td></td>" +
                        $"<td></td>" +
                        $"<td></td>" +
                        $"<td style=\"color: red; \">{HttpUtility.HtmlEncode(item.Value)}</td>" +
                        $"</tr>";
                    i += 1;
                }

                output = $"<table class=\"spEtlTable\">" +
                    $"<tr>" +
                    $"<th></th>" +
                    $"<th>Row</th>" +
                    $"<th>Email</th>" +
                    $"<th>Login</th>" +
                    $"<th>First Name</th>" +
                    $"<th>Last Name</th>" +
                    $"<th>Associate Id</th>" +
                    $"<th>Manager Id</th>" +
                    $"<th>Issue description</th>" +
                    $"</tr>" +
                    $"{issuesItemsHtml}" +
                    $"</table>";
            }
        }
        else if (kind == "manual-error")
        {
            // Manual issues show the AccountName value from each row's JSON.
            var issues = Db.Set<EXTLog>().Where(x => extractsIds.Contains(x.ExtractId) && x.Kind == kind).ToList();
            string issuesItemsHtml = "";
            if (issues.Count == 0)
            {
                output = "<i>none</i>";
            }
            else
            {
                var count = 1;
                // Rows whose JSON fails to parse or lacks AccountName are skipped silently, and
                // count advances only for rows that are shown. If every row is skipped, a table
                // with only the header row is returned, not "<i>none</i>".
                foreach (var item in issues)
                {
                    try {
                        var jsonData = JsonConvert.DeserializeObject<Dictionary<string, object>>(item.JsonData);
                        if (jsonData.ContainsKey("AccountName"))
                        {
                            issuesItemsHtml += $"<tr>" +
                                $"<td>{(count++)}</td>" +
                                $"<td>{HttpUtility.HtmlEncode(jsonData["AccountName"])}</td>" +
                                $"<td style=\"color: red;\">{HttpUtility.HtmlEncode(item.Message)}</td>" +
                                $"</tr>";
                        }
                    } catch { }
                }
                output = $"<table class=\"spEtlTable\">" +
                    $"<tr>" +
                    $"<th></th>" +
                    $"<th>Account</th>" +
                    $"<th>Issue description</th>" +
                    $"</tr>" +
                    $"{issuesItemsHtml}" +
                    $"</table>";
            }
        }
        else if (kind == "other-error")
        {
            // These kinds are listed together in a single "other" table that shows only the
            // message.
            var otherErrors = new List<string>() { "admin-accounts", "ignored-accounts", "unauthorized-email", "unauthorized-hierarchy", "deactivate-acc-info", "transfer-achievements", "deactivate-achievements", "uniqueid-conflict", "multiple-managers" };
            var issues = Db.Set<EXTLog>().Where(x => extractsIds.Contains(x.ExtractId) && otherErrors.Contains(x.Kind)).ToList();
            var issuesItemsHtml = "";
            if (issues.Count == 0)
            {
                output = "<i>none</i>";
            }
            else
            {
                var i = 1;
                issues.ForEach(item => {
                    issuesItemsHtml += $"<tr>" +
                        $"<td>{i}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(item.Message)}</td>" +
                        $"</tr>";
                    i += 1;
                });

                output = $"<table class=\"spEtlTable\">" +
                    $"<tr>" +
                    $"<th></th>" +
                    $"<th>Issue</th>" +
                    $"</tr>" +
                    $"{issuesItemsHtml}" +
                    $"</table>";
            }
        }
        else
        {
            // Any other kind is joined with the individual data from the transforms of the same
            // row numbers.
            var issues = Db.Set<EXTLog>().Where(x => extractsIds.Contains(x.ExtractId) && x.Kind == kind).ToList();
            var transformsIds = issues.Select(x => x.RowNumber).Distinct();
            // Transforms for the issue row numbers are flattened into one entry per individual by
            // PivotIndividualEntry. Its RowId values are matched to the issue row numbers below.
            var issuesItemsDamped = Utility.ExtTransforms.PivotIndividualEntry(
                Db.Set<EXTTransform>().Where(x => extractsIds.Contains(x.ExtractId) && transformsIds.Contains(x.RowNumber)).ToList()
            );
            // Messages are grouped by row number and deduplicated. For example, row 7 with
            // messages A, A and B becomes one row showing "A; B".
            var issuesItems = issues.GroupBy(e => e.RowNumber, e => e.Message, (key, group) => new
            {
                RowNumber = key,
                Errors = group.ToList()
            })
            .Join(issuesItemsDamped,
            e => e.RowNumber.Value,
            t => t.RowId,
            (e, t) => new
            {
                e.RowNumber,
                Errors = e.Errors?.Distinct(),
                Individual = t
            }).ToList();

            var issuesItemsHtml = "";
            if (issuesItems.Count == 0)
            {
                output = "<i>none</i>";
            }
            else
            {
                var i = 1;
                issuesItems.ForEach(item => {
                    issuesItemsHtml += $"<tr>" +
                        $"<td>{i}</td>" +
                        $"<td>{item.RowNumber}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(item.Individual.Email)}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(item.Individual.Login)}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(item.Individual.FirstName)}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(item.Individual.LastName)}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(item.Individual.InternalId)}</td>" +
                        $"<td>{HttpUtility.HtmlEncode(item.Individual.ManagerInternalId)}</td>" +
                        $"<td style=\"color: red; \">{HttpUtility.HtmlEncode(String.Join("; ", item.Errors))}</td>" +
                        $"</tr>";
                    i += 1;
                });

                output = $"<table class=\"spEtlTable\">" +
                    $"<tr>" +
                    $"<th></th>" +
                    $"<th>Row</th>" +
                    $"<th>Email</th>" +
                    $"<th>Login</th>" +
                    $"<th>First Name</th>" +
                    $"<th>Last Name</th>" +
                    $"<th>Associate Id</th>" +
                    $"<th>Manager Id</th>" +
                    $"<th>Issue description</th>" +
                    $"</tr>" +
                    $"{issuesItemsHtml}" +
                    $"</table>";
            }
        }

        // The output holds "<i>none</i>" or a table for a known kind. Any other kind takes the
        // last branch and always sets it too.
        return output;
    }
}
