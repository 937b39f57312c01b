/*
 * Builds the JSON data for push notifications about a note being created or updated. Both entry
 * points deserialize the event payload to get the note and achievement IDs. They then call
 * GetNotePushData, which loads the note with its type and the optional achievement from Db. It
 * assembles a dynamic object holding those titles, the acting user's display title and the push
 * template reference for the event type. The update path also adds the event's Changes before the
 * object is serialized back to JSON.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Dynamic;

namespace Attain.Module.Communication.Core
{
    /// <summary>
    /// The template data of the push notifications for the note events ("note-added",
    /// "note-updated"): the note, its achievement and who wrote it; an update also carries its
    /// changes.
    /// </summary>
    public abstract partial class PushBadgeCommunicationActionHandlerBase
    {
        private string GetActionDataForNoteItemCreatePush(string eventJsonData, string eventType, TriggeredByModel triggeredBy)
        {
            var eventData = JsonConvert.DeserializeObject<CreateModel<IdModel>>(eventJsonData);
            // The null-forgiving operator assumes the payload deserializes, and its Item must be
            // present for the ID to be read.
            dynamic actionData = GetNotePushData(eventData!.Item.Id, eventData.AchId, eventType, triggeredBy);

            string actionDataJson = JsonConvert.SerializeObject(actionData);
            return actionDataJson;
        }

        private string GetActionDataForNoteItemUpdatePush(string eventJsonData, string eventType, TriggeredByModel triggeredBy)
        {
            var eventData = JsonConvert.DeserializeObject<UpdateModel<IdModel>>(eventJsonData);
            dynamic actionData = GetNotePushData(eventData!.Item.Id, eventData.AchId, eventType, triggeredBy);
            // Added after GetNotePushData returns, so the change list becomes one more JSON
            // property next to the note fields.
            actionData.Changes = eventData.Changes;

            string actionDataJson = JsonConvert.SerializeObject(actionData);
            return actionDataJson;
        }

        private ExpandoObject GetNotePushData(int noteId, int? achId, string eventType, TriggeredByModel triggeredBy)
        {
            var note = Db.Set<CORNote>().Include(x => x.Type).FirstOrDefault(x => x.Id == noteId);
            // With no achievement ID the lookup is skipped, and AchTitle falls back to an empty
            // string.
            var ach = achId.HasValue ? Db.Set<CORAch>().FirstOrDefault(x => x.Id == achId) : null;

            dynamic actionData = new ExpandoObject();
            actionData.AchId = achId;
            actionData.AchTitle = ach?.Title ?? "";
            actionData.NoteId = noteId;
            actionData.NoteTitle = note?.Title ?? "";
            actionData.NoteType = note?.Type?.Title ?? "Achievement Note";
            // When the event was done by proxy, the proxy individual's title is used instead of
            // the account's.
            actionData.LoggedInUser = triggeredBy.ProxyIndId.HasValue ? this.Utility.Individuals.GetIndTitleByIndId(triggeredBy.ProxyIndId.Value) : this.Utility.Individuals.GetIndTitleByAccId(triggeredBy.AccountId);
            actionData.Template = this.Utility.Templates.GetPushTemplateRef(eventType);
            return actionData;
        }
    }
}
