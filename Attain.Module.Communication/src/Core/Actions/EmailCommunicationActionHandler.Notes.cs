/*
 * Builds the JSON template data for note e-mails from the event JSON, with a path for added notes
 * and one for updated notes. Both deserialize the event, then pass the note ID and achievement ID
 * to GetNoteEmailData, which reads the note and achievement from Db and fills an ExpandoObject;
 * the update path also adds the change list before serializing.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Dynamic;

namespace Attain.Module.Communication.Core.Actions;

/// <summary>
/// The template data of the e-mails for the note events ("note-added", "note-updated"): the note,
/// its achievement and who wrote it; an update also lists its changes.
/// </summary>
public partial class EmailCommunicationActionHandler
{
    /// <summary>
    /// The event JSON is read as a CreateModel whose Item carries the note ID and whose AchId names
    /// its achievement.
    /// </summary>
    private string GetActionDataForNoteItemCreateEmail(string eventJsonData, string eventType, string sender, TriggeredByModel triggeredBy)
    {
        CreateModel<IdModel>? eventData = JsonConvert.DeserializeObject<CreateModel<IdModel>>(eventJsonData);
        dynamic data = GetNoteEmailData(eventData.Item.Id, eventData.AchId, eventType, sender, triggeredBy);

        return JsonConvert.SerializeObject(data);
    }

    /// <summary>
    /// Same as the create path, but the event JSON is read as an UpdateModel so that its Changes
    /// can go into the template data.
    /// </summary>
    private string GetActionDataForNoteItemUpdateEmail(string eventJsonData, string eventType, string sender, TriggeredByModel triggeredBy)
    {
        UpdateModel<IdModel>? eventData = JsonConvert.DeserializeObject<UpdateModel<IdModel>>(eventJsonData);
        dynamic data = GetNoteEmailData(eventData.Item.Id, eventData.AchId, eventType, sender, triggeredBy);
        // A missing Changes list becomes an empty list, so the template always gets a ChangesList
        // array.
        data.ChangesList = eventData.Changes ?? new List<UpdateChangeModel>();

        return JsonConvert.SerializeObject(data);
    }

    /// <summary>
    /// Returns an ExpandoObject so callers can add fields such as ChangesList before it is
    /// serialized as one JSON object.
    /// </summary>
    private ExpandoObject GetNoteEmailData(int noteId, int? achId, string eventType, string sender, TriggeredByModel triggeredBy)
    {
        // The note type is included because NoteType is read from it below.
        CORNote? note = Db.Set<CORNote>().Include(x => x.Type).FirstOrDefault(x => x.Id == noteId);
        // With no achievement ID, or none found, achItem stays null and every achievement field
        // falls back to an empty string.
        CORAch? ach = achId.HasValue ? Db.Set<CORAch>().FirstOrDefault(x => x.Id == achId) : null;
        AchItemModel? achItem = ach != null ? E2M.AchToAchItemModel(ach, false) : null;

        // Prepare template replacement data
        dynamic data = new ExpandoObject();
        data.AchTitle = achItem?.Title ?? "";
        data.AchStatusTitle = achItem?.Status?.Title ?? "";
        data.AchStatusColor = achItem?.Status?.Color ?? "";
        data.NoteTitle = note?.Title ?? "";
        data.NoteDescription = note?.Description ?? "";
        // A note with no type is shown as "Achievement Note".
        data.NoteType = note?.Type?.Title ?? "Achievement Note";
        // When the action was taken by proxy, the proxy individual's name is used instead of the
        // account's.
        data.LoggedInUser = triggeredBy.ProxyIndId.HasValue ? Utility.Individuals.GetIndTitleByIndId(triggeredBy.ProxyIndId.Value) : Utility.Individuals.GetIndTitleByAccId(triggeredBy.AccountId);
        data.SiteUrl = AttainSettings.SiteLink;

        // Taken from UTC time, so the year can differ from local time on New Year's Eve.
        data.Year = DateTime.UtcNow.Year;
        data.Template = Utility.Templates.GetEmailTemplateRef(eventType);
        data.Sender = sender;
        return data;
    }
}
