/*
 * Connects ServiceNow project links to the hub. It recognises service-now.com URIs, fetches the
 * project JSON through ServiceNowLinkAnalyzer, and stores that raw JSON in the attachment's
 * MimeType column, with its length as Size. Creation and synchronization both fetch through
 * FetchAsync. Every read path (object lists, sync diffs, history entries) rebuilds a
 * ServiceNowProjectModel by parsing the stored JSON again, and reads its actions from ITGActToAtt
 * rows whose action system is "svcnow". Synchronization saves the new JSON before comparing the
 * old and new models, so the reported changes match what was stored.
 */
#pragma warning disable IDE1006

using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.Hub.Configuration;
using Attain.Module.Hub.Core;
using Attain.Module.Hub.Extensions;
using Attain.Module.Hub.ServiceNow.Models;
using Attain.Module.Hub.ServiceNow.Utilities;
using Attain.Module.Hub.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Attain.Module.Hub.ServiceNow.Core.Services;


[HubPluginExport(typeof(ServiceNowProjectsHubPluginService))]
[Export(typeof(IHubPluginService))]
public class ServiceNowProjectsHubPluginService : HubPluginBaseService, IHubPluginService
{
    /// <summary>
    /// The same value is set as InternalRef in the source section and as SourceRef on every parsed
    /// model.
    /// </summary>
    public override string SourceRef { get; } = "ServiceNowProjects";

    public ServiceNowProjectsHubPluginService(HubCoreDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override HubSourceSectionModel GetSourceSectionInternal()
    {
        return new HubSourceSectionModel()
        {
            Source = "ServiceNow Projects",
            InternalRef = this.SourceRef
        };
    }

    /// <summary>
    /// This is a plain substring test on the whole link, so the text can appear anywhere in the
    /// URL; a null link gives false.
    /// </summary>
    public override bool CanHandle(string link) => link?.Contains("service-now.com") ?? false;

    protected override IQueryable<CORAchToAttachment> ObjectItemsQuery(int achId = 0)
    {
        // An achId of 0 means no filter by AchId: every Uri attachment linked to any AchId whose
        // link contains service-now.com is returned.
        var all = achId == 0;
        return Db.Set<CORAchToAttachment>()
                .Where(x => (all || x.AchId == achId) && x.Attachment.TypeRef == AttachmentType.Uri && x.Attachment.Link.Contains("service-now.com"))
                .Include(x => x.Attachment);
    }

    /// <summary>
    /// The first ToList runs the query, so the mapping that follows runs in memory, because it
    /// parses JSON and runs its own action query for each attachment.
    /// </summary>
    protected override IList<HubObjectItemModel> GetObjectItemsInternal(int achId = 0) =>
        ObjectItemsQuery(achId).ToList()
                                    .Select(l => AttToServiceNowProjectModel(l.Attachment))
                                    .ToList();

    private HubObjectItemModel AttToServiceNowProjectModel(CORAttachment corAtt)
    {
        var m = JsonStringToServiceNowProjectModel(corAtt.Link, corAtt.MimeType, corAtt.Id);

        m.Actions = Db.Set<ITGActToAtt>()
                        .Where(l => l.AttachmentId == corAtt.Id && l.Action.System == "svcnow")
                        .Select(l => l.Action)
                        .AsNoTracking()
                        .ToList()
                        .Select(itgAct =>
                        {
                            // A title is read as "name template, value": for "Set {Field} to
                            // {Value}, done" the Name is built from "Set {Field} to {Value}" and
                            // the Value is "done". A missing action Value becomes "(any)".
                            string[] parts = itgAct.Title.Split(", ");

                            return new HubObjectActionModel()
                            {
                                Id = itgAct.Id,
                                Name = parts[0].Replace("{Field}", itgAct.Field.ToTitleCase2()).Replace("{Value}", itgAct.Value?.ToTitleCase2() ?? "(any)"),
                                Value = parts[1]
                            };
                        })
                        .ToArray();

        return m;
    }

    [LogBefore("create ServiceNow Project object from URL '{model.Url}'")]
    public override async Task<HubObjectItemModel> CreateObjectAsync(HubObjectItemModel model)
    {
        // AchId is taken before the tuple assignment replaces model with the fetched one, which
        // does not carry the caller's AchId.
        var achId = model.AchId;
        (model, string content) = await FetchAsync(model.Url);

        var itm = new CORAttachment()
        {
            DataRef = Guid.NewGuid(),
            Link = model.Url,
            Title = model.Title,
            Size = content.Length,
            MimeType = content,
            TypeRef = AttachmentType.Uri
        };
        Db.Set<CORAttachment>().Add(itm);
        // The attachment is saved first so that its Id exists before the link row points to it.
        Db.SaveChanges();

        // The link row is only added for a positive achId; otherwise the attachment is saved
        // without any link.
        if (achId > 0)
        {
            Db.Set<CORAchToAttachment>().Add(new CORAchToAttachment()
            {
                AchId = achId,
                AttachmentId = itm.Id,
                LinkTypeId = 1 // the default relationship (REFLinkType 1), as the DevOps plugins link their objects
            });
            Db.SaveChanges();
        }

        // Id, AchId and CreatedAt in the returned model come from the saved entity, replacing the
        // creation date parsed from ServiceNow.
        model.Id = itm.Id;
        model.AchId = achId;
        model.CreatedAt = itm.CreatedAt;

        return model;
    }

    [LogBefore("synchronize ServiceNow Project object ID={id}")]
    public override async Task<UpdateModel<HubObjectItemModel>> SynchronizeAsync(int id)
    {
        // An unknown id causes an ArgumentException before any fetch.
        var corAtt = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == id);

        if (corAtt == null)
        {
            throw new ArgumentException($"The ID={id} of the HUB Source object is not valid.", nameof(id));
        }

        // Update object data
        HubObjectModel sourceItem = AttToServiceNowProjectModel(corAtt) as HubObjectModel;
        (HubObjectItemModel updated, string content) = await FetchAsync(corAtt.Link);

        // The entity is passed to Modify before its title, size and JSON content are overwritten
        // with the fetched values.
        Db.Set<CORAttachment>().Modify(corAtt);
        corAtt.Title = updated.Title;
        corAtt.Size = content.Length;
        corAtt.MimeType = content;
        Db.SaveChanges();

        // The model is rebuilt from the updated entity, so DetectChanges compares the model built
        // from the previously stored JSON with the one built from the new JSON.
        HubObjectItemModel refreshedItem = AttToServiceNowProjectModel(corAtt);
        IList<UpdateChangeModel> changes = sourceItem.DetectChanges(refreshedItem as HubObjectModel);

        // Only the first link is used; AchId stays null when the attachment has no link.
        var link = Db.Set<CORAchToAttachment>().FirstOrDefault(x => x.AttachmentId == corAtt.Id);

        return new UpdateModel<HubObjectItemModel>()
        {
            Item = refreshedItem,
            Changes = changes,
            AchId = link?.AchId
        };
    }

    /// <summary>
    /// History rows keep the same JSON layout in MimeType, so they parse the same way, using the
    /// history row's Id.
    /// </summary>
    public override HubObjectItemModel AttachmentHistoryToHubObjectItemModel(CORAttachmentHistory corAttHistory)
    {
        return JsonStringToServiceNowProjectModel(corAttHistory.Link, corAttHistory.MimeType, corAttHistory.Id);
    }

    protected override async Task<(HubObjectItemModel, string)> FetchAsync(string url)
    {
        // The project id is taken from the URL, and the fetched string is returned unchanged so
        // that callers store it as is.
        string content = await ServiceNowLinkAnalyzer.FetchProjectAsync(ServiceNowLinkAnalyzer.GetProjectId(url));
        ServiceNowProjectModel m = JsonStringToServiceNowProjectModel(url, content);
        return (m, content);
    }

    public ServiceNowProjectModel JsonStringToServiceNowProjectModel(string url, string content, int id = 0)
    {
        dynamic? data;
        try
        {
            data = JsonConvert.DeserializeObject(content);
        }
        catch (JsonException ex)
        {
            Log.Warning($"ServiceNow Project ID={id}: stored content is not valid JSON and will be re-fetched on next sync. Error: {ex.Message}");
            return new ServiceNowProjectModel
            {
                Id = id,
                Title = "",
                Subtitle = "ServiceNow Project",
                SourceRef = this.SourceRef,
                Url = url,
                CreatedAt = DateTime.UtcNow,
                System = "svcnow",
                SynchronizedFields = Array.Empty<HubObjectSynchronizedFieldModel>()
            };
        }

        // Each field is read from the JSON's result object; a null value becomes "".
        string shortDescription = data.result["short_description"]?.ToString() ?? "";
        string? executionType = data.result["execution_type"]?.ToString() ?? "";
        string? state = data.result["state"]?.ToString() ?? "";
        string status = data.result["status"]?.ToString() ?? "";

        string sys_created_by = data.result["sys_created_by"]?.ToString() ?? "";
        string? sys_created_on = data.result["sys_created_on"]?.ToString() ?? "";
        string risk = data.result["risk"]?.ToString() ?? "";
        string number = data.result["number"]?.ToString() ?? "";
        string phase = data.result["phase"]?.ToString() ?? "";
        string? endDate = data.result["end_date"]?.ToString() ?? "";

        // CreatedAt falls back to the current UTC time when sys_created_on is empty; otherwise it
        // comes from DateTime.Parse with the current culture.
        return new ServiceNowProjectModel
        {
            Id = id,
            Title = shortDescription,
            Subtitle = "ServiceNow Project",
            Type = Capitalize(executionType),
            State = Capitalize(state),
            SourceRef = this.SourceRef,
            Url = url,
            CreatedBy = sys_created_by,
            CreatedAt = string.IsNullOrEmpty(sys_created_on) ? DateTime.UtcNow : DateTime.Parse(sys_created_on),
            System = "svcnow",
            SynchronizedFields = new HubObjectSynchronizedFieldModel[]
            {
                new()
                {
                    // Number and Created By keep their received values. Status, Phase and Risk are
                    // capitalized. End Date is marked as type "date" but keeps its raw string.
                    Name = "Number",
                    Value = number
                },
                new()
                {
                    Name = "Status",
                    Value = Capitalize(status)
                },
                new()
                {
                    Name = "Phase",
                    Value = Capitalize(phase)
                },
                new()
                {
                    Name = "Risk",
                    Value = Capitalize(risk)
                },
                new()
                {
                    Name = "End Date",
                    Value = endDate,
                    Type = "date"
                },
                new()
                {
                    Name = "Created By",
                    Value = sys_created_by,
                }
            }
        };
    }

    private string Capitalize(string input)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(input))
            return input;

        // Each lowercase letter that starts a word is made uppercase: "in progress" becomes "In
        // Progress". "on_hold" becomes "On_hold", because the underscore is a word character, so
        // no boundary comes before the h.
        return Regex.Replace(input, @"\b([a-z])", m => m.Value.ToUpper());
    }
}
