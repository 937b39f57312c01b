using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.Hub.Configuration;
using Attain.Module.Hub.Core;
using Attain.Module.Hub.DevOps.Models;
using Attain.Module.Hub.DevOps.Utilities;
using Attain.Module.Hub.Extensions;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace Attain.Module.Hub.DevOps.Core.Services;

#region Custom Code: DevOps Sprints Hub Plugin Service
//======================================
//== Add your changes BELOW this line ==

/// <summary>
/// DevOps Sprints Hub Plugin 
/// </summary>
[Export(typeof(IHubPluginService))]
[HubPluginExport(typeof(DevOpsSprintsHubPluginService))]
public class DevOpsSprintsHubPluginService : HubPluginBaseService, IHubPluginService, ICoreService, IServiceWithCache
{
    #region Constructors

    /// <summary>
    /// Initialize a new instance of <see cref="DevOpsSprintsHubPluginService"/>
    /// </summary>
    /// <param name="dependencies">List of the essential objects for core service </param>
    public DevOpsSprintsHubPluginService(HubCoreDependencies dependencies) : base(dependencies) { }

    #endregion


    #region Properties

    public override string SourceRef => "DevOpsSprints";
    #endregion

    #region Override Methods

    /// <summary>
    /// Gets the properties for section of supported items by source.
    /// </summary>
    /// <returns>An instance of <see cref="HubSourceSectionModel"/> containing description, icon name and more.</returns>
    protected override HubSourceSectionModel GetSourceSectionInternal()
    {
        var model = new HubSourceSectionModel
        {
            Source = @"DevOps Sprints",
            InternalRef = SourceRef,
                
        };
        return model;
    }

    /// <summary>
    /// Determine if a given link can be handled by this hub plugin service.
    /// </summary>
    /// <param name="link">A string representing a link to a source item.</param>
    /// <returns>true if the link can be handled by this hub plugin service, otherwise false.</returns>
    public override bool CanHandle(string link) => (link?.Contains(@"dev.azure.com") == true || link?.Contains(@".visualstudio.com/") == true) && link?.Contains(@"workitem") == false;



    /// <summary>
    /// Returns all objects of provided source from related attachments.<br/>
    /// Optionally receives a specific achievement ID to query only from the relationship, otherwise all items will be returned.
    /// </summary>
    /// <param name="achId">An integer representing the achievement ID.</param>
    /// <returns>List of <see cref="IQueryable{T}"/> with entity of <see cref="CORAchToAttachment"/> containing the data according to the built query.</returns>
    protected override IQueryable<CORAchToAttachment> ObjectItemsQuery(int achId = 0)
    {
        var all = achId == 0;
        return Db.Set<CORAchToAttachment>()
            .Where(x => (all || x.AchId == achId) && x.Attachment.TypeRef == AttachmentType.Uri
            && (x.Attachment.Link.Contains("dev.azure.com") || x.Attachment.Link.Contains(@".visualstudio.com/"))
            && !x.Attachment.Link.Contains("workitem"))
            .Include(x => x.Attachment);
    }

    /// <summary>
    /// Returns all objects of provided source from related attachments with provided parameter.<br/>
    /// Optionally receives a specific achievement ID to query only from the relationship, otherwise all items will be returned.
    /// </summary>
    /// <param name="achId">An integer representing the achievement ID.</param>
    /// <returns>List of <see cref="HubObjectItemModel"/> containing linked objects of provided source.</returns>
    protected override IList<HubObjectItemModel> GetObjectItemsInternal(int achId = 0)
    {
        return [.. ObjectItemsQuery(achId).ToList().Select(l => AttToDevOpsSprintModel(l.Attachment, l.AchId))];
    }

    /// <summary>
    /// Converts an attachment entity to an object item model of DevOps Sprints.
    /// </summary>
    /// <returns>Object item model of DevOps Sprints with fund information.</returns>
    private HubObjectItemModel AttToDevOpsSprintModel(CORAttachment corAtt, int achId = 0)
    {
        dynamic item = JsonConvert.DeserializeObject(corAtt.MimeType);
        var title = $"{item.name}"; // sprint
        var startDate = item.attributes.startDate;
        var finishDate = item.attributes.finishDate;
        var timeframe = item.attributes.timeFrame;

        var model = new DevOpsSprintModel
        {
            Id = corAtt.Id,
            AchId = achId,
            SourceRef = SourceRef,
            Title = title,
            Url = corAtt.Link,
            Subtitle = "Microsoft Azure DevOps",
            Type = "Sprint",
            Warning = false,
            System = "devops",
            CreatedAt = corAtt.CreatedAt,
            

            SynchronizedFields = new HubObjectSynchronizedFieldModel[]
            {
                new() { Name = "Start Date", Value = startDate, Type = "date" },
                new() { Name = "End Date", Value = finishDate, Type = "date" },
                new() { Name = "Timeframe", Value = timeframe }
            }
        };
        return model;
    }
    #endregion

    #region public logic methods

    /// <summary>
    /// Create a HUB source object from provided URL.
    /// </summary>
    /// <param name="model">An instance of <see cref="HubObjectItemModel"/> from source to create.</param>
    /// <returns>An instance of <see cref="HubObjectItemModel"/> of source object created.</returns>
    [LogBefore("create DevOps Sprint object from URL '{model.Url}'")]
    public override async Task<HubObjectItemModel> CreateObjectAsync(HubObjectItemModel model)
    {
        var achId = model.AchId;

        (model, var responseBody) = await FetchAsync(model.Url);

        var att = new CORAttachment
        {
            DataRef = Guid.NewGuid(),
            Link = model.Url,
            Title = model.Title,
            Size = responseBody.Length,
            MimeType = responseBody,
            TypeRef = AttachmentType.Uri
        };

        Db.Set<CORAttachment>().Add(att);
        Db.SaveChanges();

        if (achId > 0)
        {
            Db.Set<CORAchToAttachment>().Add(new CORAchToAttachment
            {
                AchId = achId,
                AttachmentId = att.Id,
                LinkTypeId = 1
            });
            Db.SaveChanges();
        }

        model.Id = att.Id;
        model.AchId = achId;
        model.CreatedAt = att.CreatedAt;
        return model;
    }

    /// <summary>
    /// Synchronize HUB object propeties updating database and returning items with differences.
    /// </summary>
    /// <param name="id">Source object ID.</param>
    /// <returns>Object <see cref="UpdateModel{T}"/> containing changes and element updated.</returns>
    [LogBefore("synchronize DevOps Sprint object ID={id}")]
    public override async Task<UpdateModel<HubObjectItemModel>> SynchronizeAsync(int id)
    {
        var corAtt = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == id) ?? throw new ArgumentException($"The ID={id} of the HUB Source object is not valid.", nameof(id));

        var sourceItem = AttToDevOpsSprintModel(corAtt) as HubObjectModel;

        (var newItem, var responseBody) = await FetchAsync(corAtt.Link);

        Db.Set<CORAttachment>().Modify(corAtt);
        corAtt.Title = newItem.Title;
        corAtt.Size = responseBody.Length;
        corAtt.MimeType = responseBody;
        Db.SaveChanges();

        HubObjectItemModel item = AttToDevOpsSprintModel(corAtt);
        var changes = sourceItem.DetectChanges(item as HubObjectModel);

        var achToAtt = Db.Set<CORAchToAttachment>().FirstOrDefault(x => x.AttachmentId == corAtt.Id);
        return new UpdateModel<HubObjectItemModel> { Item = item, Changes = changes, AchId = achToAtt?.AchId };
    }

    /// <summary>
    /// Converts attachment metadata from history to an object item model.
    /// </summary>
    /// <param name="corAttHistory">Attachment metadata.</param>
    /// <returns>Object item mode of DevOps Sprints with fund information.</returns>
    public override HubObjectItemModel AttachmentHistoryToHubObjectItemModel(CORAttachmentHistory corAttHistory)
    {
        var corAtt = new CORAttachment()
        {
            Id = corAttHistory.Id,
            CreatedAt = corAttHistory.CreatedAt,
            ModifiedAt = corAttHistory.ModifiedAt,
            CreatedBy = corAttHistory.CreatedBy,
            DataRef = corAttHistory.DataRef,
            Link = corAttHistory.Link,
            MimeType = corAttHistory.MimeType,
            ModifiedBy = corAttHistory.ModifiedBy,
            Size = corAttHistory.Size,
            Title = corAttHistory.Title,
            TypeRef = corAttHistory.TypeRef,
            Version = corAttHistory.Version
        };

        return AttToDevOpsSprintModel(corAtt);
    }
    #endregion

    #region private methods

    /// <summary>
    /// Fetch url and returns HubObjectItemModel
    /// </summary>
    protected override async Task<(HubObjectItemModel, string)> FetchAsync(string url)
    {
        var responseBody = await DevOpsLinkAnalyzer.FetchSprintAsync(await DevOpsLinkAnalyzer.GetSprintIdAsync(url));
    
        // Parse the JSON
        dynamic item = JsonConvert.DeserializeObject(responseBody);

        var title = $"{item.name}"; // sprint
        var startDate = item.attributes.startDate;
        var finishDate = item.attributes.finishDate;
        var timeframe = item.attributes.timeFrame;
        HubObjectItemModel model = new DevOpsSprintModel()
        {
            Title = title,
            Subtitle = "Microsoft Azure DevOps",
            Warning = false,
            System = "devops",
            Type = "Sprint",
            SourceRef = SourceRef,
            Url = url,

            SynchronizedFields = new HubObjectSynchronizedFieldModel[]
            {
                new() { Name = "Start Date", Value = startDate, Type = "date" },
                new() { Name = "End Date", Value = finishDate, Type = "date" },
                new() { Name = "Timeframe", Value = timeframe }
            }
        };
        return (model, responseBody);
    }
    #endregion
}

//== Add your changes ABOVE this line ==
//======================================
#endregion
