/*
 * Turns an event's JSON into the JSON payload for a push or alert message, picking a builder by
 * the event type string. Each builder deserializes the event into its own model. Some builders
 * then load the matching record through `Db`, or convert it with `E2M`. Each builder fills an
 * `ExpandoObject` or a keyed report object, often with a template reference from
 * `Utility.Templates`, and serializes it with Newtonsoft.Json. Database access, conversion,
 * lookups and logging all go through members inherited from `CommunicationActionHandlerBase`.
 */
using Attain.Contract.Models;
using Attain.Core.Contract.Misc;
using Attain.Module.Communication.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Dynamic;
using System.Globalization;
using System.Linq;

namespace Attain.Module.Communication.Core
{
    public abstract partial class PushBadgeCommunicationActionHandlerBase : CommunicationActionHandlerBase
    {
        /// <summary>
        /// Adds no state of its own and passes every dependency straight to the base handler.
        /// </summary>
        public PushBadgeCommunicationActionHandlerBase(CommunicationCoreDependencies coreDependencies, Lazy<CommunicationDbContext> lazyDb, E2MConverter e2M)
            : base(coreDependencies, lazyDb, e2M) { }

        /// <summary>
        /// Compares the event type with exact, case-sensitive string equality, and the first match
        /// decides the builder. Only the account-related builders get `triggeredBy`, because they
        /// name the acting user. An event type with no builder is logged as a warning and yields an
        /// empty string, so callers get no payload rather than an exception.
        /// </summary>
        protected string GetActionDataForPushOrAlert(string eventJsonData, string eventType, TriggeredByModel triggeredBy)
        {
            if (eventType == "ach-updated")
                return GetActionDataForAchItemUpdatePush(eventJsonData, eventType, triggeredBy);

            if (eventType == "note-added")
                return GetActionDataForNoteItemCreatePush(eventJsonData, eventType, triggeredBy);

            if (eventType == "note-updated")
                return GetActionDataForNoteItemUpdatePush(eventJsonData, eventType, triggeredBy);

            if (eventType == "ach-summary-generated")
                return GetActionDataForAchSummaryGeneratedPush(eventJsonData, eventType);

            if (eventType == "users-provisioned")
                return GetActionDataForUsersProvisionedPush(eventJsonData, eventType);

            if (eventType == "ach-summary-report")
                return GetActionDataForAchSummaryReportPush(eventJsonData, eventType);

            if (eventType == "support-ticket-created")
                return GetActionDataForSupportTicketCreatedPush(eventJsonData, eventType, triggeredBy);

            // Both password-reset types share one builder. The template reference is still looked
            // up with the actual `eventType`, so each type can resolve to its own template.
            if (eventType == "password-reset-requested" || eventType == "password-reset-confirmation")
                return GetActionDataForPasswordResetRequestedPush(eventJsonData, eventType, triggeredBy);

            Log.Warning($"Unhandled eventType: \"{eventType}\" in GetActionDataForPush.");
            return "";
        }

        private string GetActionDataForAchItemUpdatePush(string eventJsonData, string eventType, TriggeredByModel triggeredBy)
        {
            var eventData = JsonConvert.DeserializeObject<UpdateModel<IdModel>>(eventJsonData);
            var changes = eventData!.Changes;
            // Loads the achievement by the id carried in the event and converts it to a model.
            // Only the id is taken from the event, so the status and title reflect the stored row.
            var updatedAchItem = E2M.AchToAchItemModel(Db.Set<CORAch>().FirstOrDefault(x => x.Id == eventData.Item.Id), false);

            var achStatusRef = updatedAchItem.Status.InternalRef;

            dynamic actionData = new ExpandoObject();
            actionData.AchId = updatedAchItem.Id;
            // Status reference "2" gives the header prefix "Warning ", "3" gives "Critical ", and
            // any other value gives no prefix. The trailing space lets the prefix sit directly
            // before the header text.
            actionData.HeaderPrefix = achStatusRef == "2" ? "Warning " : achStatusRef == "3" ? "Critical " : "";
            actionData.AchTitle = updatedAchItem.Title;
            // When the action was done by proxy, the proxy individual's title is used. Otherwise
            // the title is resolved from the triggering account.
            actionData.LoggedInUser = triggeredBy.ProxyIndId.HasValue ? this.Utility.Individuals.GetIndTitleByIndId(triggeredBy.ProxyIndId.Value) : this.Utility.Individuals.GetIndTitleByAccId(triggeredBy.AccountId);
            actionData.AchStatusTitle = updatedAchItem.Status.Title;
            actionData.AchStatusColor = updatedAchItem.Status.Color;
            // Passes the change set from the event through unchanged, so the template sees exactly
            // which fields were changed.
            actionData.Changes = changes;
            actionData.Template = this.Utility.Templates.GetPushTemplateRef(eventType);

            string actionDataJson = JsonConvert.SerializeObject(actionData);
            return actionDataJson;
        }

        private string GetActionDataForAchSummaryGeneratedPush(string eventJsonData, string eventType)
        {
            var eventData = JsonConvert.DeserializeObject<CreateModel<IdModel>>(eventJsonData);

            dynamic actionData = new ExpandoObject();
            actionData.Template = this.Utility.Templates.GetPushTemplateRef(eventType);

            string actionDataJson = JsonConvert.SerializeObject(actionData);
            return actionDataJson;
        }

        private string GetActionDataForAchSummaryReportPush(string eventJsonData, string eventType)
        {
            var eventData = JsonConvert.DeserializeObject<CreateModel<AchSummaryReportModel>>(eventJsonData)
                ?? throw new ArgumentException("Unable to cast eventJsonData to CreateModel.", nameof(eventJsonData));
            // The report data is built with the current UTC year. It is indexed by string keys, so
            // the template reference is added as the "Template" entry before serialization rather
            // than as a dynamic property.
            var reportData = AchSummaryReportData.Build(eventData.Item, DateTime.UtcNow.Year);

            reportData["Template"] = this.Utility.Templates.GetPushTemplateRef(eventType);
            string actionDataJson = JsonConvert.SerializeObject(reportData);
            return actionDataJson;
        }

        private string GetActionDataForUsersProvisionedPush(string eventJsonData, string eventType)
        {
            var eventData = JsonConvert.DeserializeObject<CreateModel<IdModel>>(eventJsonData);
            var extractId = eventData!.Item.Id;
            var usersProvisioned = Db.Set<EXTExtract>().FirstOrDefault(x => x.Id == extractId);
            // The log counts below cover every id returned for this extract, not only the extract
            // itself.
            var extractsIds = GetRelatedExtractIds(usersProvisioned);
            Log.Info($"Calculated related extractsIds for {extractId}: {string.Join(",", extractsIds)}.");

            dynamic actionData = new ExpandoObject();
            actionData.Uri = usersProvisioned!.Uri;
            // Converts bytes to kilobytes with up to two decimals and drops trailing zeros. For
            // example, a size of 2560 gives "2.5 KB" and 2048 gives "2 KB".
            actionData.FileSize = (usersProvisioned.Size / 1024.0).ToString("0.##", CultureInfo.GetCultureInfo("en-US")) + " KB";
            actionData.Source = usersProvisioned.Source.ToString();
            // Formats the stored time with en-US month names and appends a literal " GMT". The
            // value itself is not converted to another zone.
            actionData.Date = usersProvisioned.Time.ToString("MMM dd, yyyy HH:mm:ss", CultureInfo.GetCultureInfo("en-US")) + " GMT";
            actionData.TotalRecords = usersProvisioned.TotalRecords;
            actionData.FileErrors = usersProvisioned.RecordErrors;
            actionData.ValidationErrors = usersProvisioned.ValidationErrors;
            // Values under 60 are shown with a "sec" label. Values of 60 or more are divided by 60
            // and labelled "min". For example, 45 gives "45 sec" and 90 gives "1.5 min".
            actionData.TotalTime = usersProvisioned.TotalTime < 60
                ? usersProvisioned.TotalTime.ToString("0.#", CultureInfo.GetCultureInfo("en-US")) + " sec"
                : (usersProvisioned.TotalTime / 60.0).ToString("0.#", CultureInfo.GetCultureInfo("en-US")) + " min";
            // Each count is a separate query over `EXTLog` rows for the related extracts, filtered
            // by one `Kind` value.
            actionData.UsersCreatedCount = Db.Set<EXTLog>().Count(x => extractsIds.Contains(x.ExtractId) && x.Kind == "create-info");
            actionData.UsersUpdatedCount = Db.Set<EXTLog>().Count(x => extractsIds.Contains(x.ExtractId) && x.Kind == "update-info");
            actionData.UsersDeactivatedCount = Db.Set<EXTLog>().Count(x => extractsIds.Contains(x.ExtractId) && x.Kind == "deactivate-info");
            actionData.UsersReactivatedCount = Db.Set<EXTLog>().Count(x => extractsIds.Contains(x.ExtractId) && x.Kind == "reactivate-info");
            actionData.Year = DateTime.UtcNow.Year;

            string actionDataJson = JsonConvert.SerializeObject(actionData);
            return actionDataJson;
        }

        private string GetActionDataForSupportTicketCreatedPush(string eventJsonData, string eventType, TriggeredByModel triggeredBy)
        {
            var eventData = JsonConvert.DeserializeObject<CreateModel<IdModel>>(eventJsonData);
            var id = eventData!.Item.Id;
            var supportRequestDescription = Db.Set<CORSupport>().FirstOrDefault(x => x.Id == eventData.Item.Id);

            dynamic actionData = new ExpandoObject();
            // Resolves the acting user the same way as the achievement-update builder: the proxy
            // individual first, then the account.
            actionData.LoggedInUser = triggeredBy.ProxyIndId.HasValue ? this.Utility.Individuals.GetIndTitleByIndId(triggeredBy.ProxyIndId.Value) : this.Utility.Individuals.GetIndTitleByAccId(triggeredBy.AccountId);
            actionData.Description = supportRequestDescription!.Description;
            // Formats the creation date only (month, day, year) in en-US style.
            actionData.SubmitDate = supportRequestDescription.CreatedAt.ToString("MMM dd, yyyy", CultureInfo.GetCultureInfo("en-US")) ?? "";
            actionData.Category = supportRequestDescription.Category.Title;

            string actionDataJson = JsonConvert.SerializeObject(actionData);
            return actionDataJson;
        }

        private string GetActionDataForPasswordResetRequestedPush(string eventJsonData, string eventType, TriggeredByModel triggeredBy)
        {
            var eventData = JsonConvert.DeserializeObject<AccountPasswordResetCreatedModel>(eventJsonData)
                ?? throw new ArgumentException("Unable to cast eventJsonData to AccountPasswordResetCreatedModel.", nameof(eventJsonData));

            dynamic actionData = new ExpandoObject();
            // The recipient and account id come straight from the event, so this builder does no
            // database lookup.
            actionData.Recipient = eventData.Item.Email;
            actionData.AccountId = eventData.Item.AccId;
            actionData.Template = this.Utility.Templates.GetPushTemplateRef(eventType);

            string actionDataJson = JsonConvert.SerializeObject(actionData);
            return actionDataJson;
        }
    }
}
