/*
 * Handles Azure DevOps work item links. Each fetched work item is stored as a URI attachment whose
 * MimeType column holds the raw JSON, and hub models are rebuilt from that stored JSON.
 * CreateObjectAsync and SynchronizeAsync call FetchAsync to download the item and then persist its
 * JSON through Db. GetObjectItemsInternal and AttachmentHistoryToHubObjectItemModel make no
 * network call: they parse stored JSON with AttToDevOpsWorkItemModel. CanHandle and
 * ObjectItemsQuery apply the same link test, one in memory and one inside the database query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Attain.Contract.Enums;
using Attain.Contract.Models;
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

#nullable disable

namespace Attain.Module.Hub.DevOps.Core.Services
{
    /// <summary>
    /// The <see cref="DevOpsWorkItemsHubPluginService"/> class.
    /// </summary>
    [Export(typeof(IHubPluginService))]
    [HubPluginExport(typeof(DevOpsWorkItemsHubPluginService))]
    public class DevOpsWorkItemsHubPluginService : HubPluginBaseService
    {
        /// <inheritdoc/>
        public override string SourceRef => "DevOpsWorkItems";

        /// <inheritdoc/>
        public DevOpsWorkItemsHubPluginService(HubCoreDependencies dependencies) : base(dependencies) { }

        /// <inheritdoc/>
        protected override HubSourceSectionModel GetSourceSectionInternal()
        {
            // InternalRef ties the section back to SourceRef, so section entries and object items
            // share one key.
            return new HubSourceSectionModel { Source = "DevOps Work Items", InternalRef = SourceRef };
        }

        /// <inheritdoc/>
        public override bool CanHandle(string link)
        {
            return link?.Contains("dev.azure.com") == true || link?.Contains(".visualstudio.com/") == true
                ? link?.Contains("workitem") ?? false
                : false;
        }

        /// <inheritdoc/>
        protected override IQueryable<CORAchToAttachment> ObjectItemsQuery(int achId = 0)
        {
            // An achId of 0 drops the AchId filter, so links for every AchId are returned.
            bool all = achId == 0;

            // The filter repeats CanHandle in a form the query can translate. It also requires a
            // Uri attachment type. Include loads Attachment so the mapper can read its JSON.
            return Db.Set<CORAchToAttachment>()
                .Where(x => (all || x.AchId == achId) && x.Attachment.TypeRef == AttachmentType.Uri
                    && (x.Attachment.Link.Contains("dev.azure.com") || x.Attachment.Link.Contains(".visualstudio.com/"))
                    && x.Attachment.Link.Contains("workitem"))
                .Include(x => x.Attachment);
        }

        /// <inheritdoc/>
        protected override IList<HubObjectItemModel> GetObjectItemsInternal(int achId = 0)
        {
            // ToList runs the query before Select, because the mapper parses JSON dynamically and
            // that cannot be translated into the query.
            return [.. ObjectItemsQuery(achId).ToList().Select(l => AttToDevOpsWorkItemModel(l.Attachment))];
        }

        /// <inheritdoc/>
        [LogBefore("create DevOps Work Item object from URL '{model.Url}'")]
        public override async Task<HubObjectItemModel> CreateObjectAsync(HubObjectItemModel model)
        {
            // AchId is read before the model is replaced, because the item built by FetchAsync
            // never sets AchId.
            int achId = model.AchId;
            var (item, jsonContent) = await FetchAsync(model.Url);
            model = item;

            // Size is the JSON string's character count. MimeType holds the whole JSON body, which
            // every read path later deserializes.
            var corAtt = new CORAttachment
            {
                DataRef = Guid.NewGuid(),
                Link = model.Url,
                Title = model.Title,
                Size = jsonContent.Length,
                MimeType = jsonContent,
                TypeRef = AttachmentType.Uri
            };

            Db.Set<CORAttachment>().Add(corAtt);
            // Saving first gives corAtt its Id before the link row below refers to it.
            Db.SaveChanges();

            // With an achId of 0 or less, no link row is written. ObjectItemsQuery joins through
            // link rows, so it never returns such an attachment, not even with its all-links
            // query.
            if (achId > 0)
            {
                Db.Set<CORAchToAttachment>().Add(new CORAchToAttachment
                {
                    AchId = achId,
                    AttachmentId = corAtt.Id,
                    LinkTypeId = 1
                });

                Db.SaveChanges();
            }

            // Id and CreatedAt come from the saved entity and replace the work item creation date
            // parsed in FetchAsync.
            model.Id = corAtt.Id;
            model.CreatedAt = corAtt.CreatedAt;

            return model;
        }

        /// <inheritdoc/>
        [LogBefore("synchronize DevOps Work Item object ID={id}")]
        public override async Task<UpdateModel<HubObjectItemModel>> SynchronizeAsync(int id)
        {
            var corAtt = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == id);

            // An unknown id stops the method before any network call.
            if (corAtt == null)
                throw new ArgumentException($"The ID={id} of the HUB Source object is not valid.", nameof(id));

            // The old state is mapped before its fields are overwritten, so DetectChanges can
            // compare before with after.
            var sourceItem = AttToDevOpsWorkItemModel(corAtt) as HubObjectModel;

            var (item, jsonContent) = await FetchAsync(corAtt.Link);
            Db.Set<CORAttachment>().Modify(corAtt);

            corAtt.Title = item.Title;
            corAtt.Size = jsonContent.Length;
            corAtt.MimeType = jsonContent;

            Db.SaveChanges();

            // Both sides of the comparison are built from stored JSON by the same mapper, so only
            // real data changes show as differences.
            var hubObjItemModel = AttToDevOpsWorkItemModel(corAtt);

            var changes = sourceItem.DetectChanges(hubObjItemModel as HubObjectModel);
            // Only the first link row is used. An attachment without a link row gives a null
            // AchId.
            var corAchToAttachment = Db.Set<CORAchToAttachment>().FirstOrDefault(x => x.AttachmentId == corAtt.Id);

            return new UpdateModel<HubObjectItemModel>
            {
                Item = hubObjItemModel,
                Changes = changes,
                AchId = corAchToAttachment?.AchId,
            };
        }

        /// <inheritdoc/>
        public override HubObjectItemModel AttachmentHistoryToHubObjectItemModel(CORAttachmentHistory corAttHistory)
        {
            // The history row is copied into a new attachment object that is never added to Db.
            // Its only job is to let the same mapper parse the historical JSON.
            CORAttachment corAttachment = new()
            {
                Id = corAttHistory.Id,
                CreatedAt = corAttHistory.CreatedAt,
                ModifiedAt = corAttHistory.ModifiedAt,
                CreatedBy = corAttHistory.CreatedBy,
                DataRef = corAttHistory.DataRef,
                Link = corAttHistory.Link,
                MimeType = corAttHistory.MimeType,
                ModifiedBy = corAttHistory.ModifiedBy,
                ProxyId = corAttHistory.ProxyId,
                RowVersion = corAttHistory.RowVersion,
                Size = corAttHistory.Size,
                Title = corAttHistory.Title,
                TypeRef = corAttHistory.TypeRef,
                Version = corAttHistory.Version
            };

            return AttToDevOpsWorkItemModel(corAttachment);
        }

        private HubObjectItemModel AttToDevOpsWorkItemModel(CORAttachment corAtt)
        {
            // The values read below stay dynamic JSON tokens. They are converted to the model's
            // property types at runtime when they are assigned.
            dynamic dynamicWorkItem = JsonConvert.DeserializeObject(corAtt.MimeType);

            var title = dynamicWorkItem.fields["System.Title"];
            var state = dynamicWorkItem.fields["System.State"];
            var type = dynamicWorkItem.fields["System.WorkItemType"];
            // System.CreatedBy is a nested object, and only its displayName is used.
            var createdBy = dynamicWorkItem.fields["System.CreatedBy"].displayName;
            var createdAt = dynamicWorkItem.fields["System.CreatedDate"];

            var model = new DevOpsWorkItemModel
            {
                Id = corAtt.Id,
                SourceRef = SourceRef,
                Subtitle = "DevOps Work Item",
                Type = type,
                Title = title,
                State = state,
                Url = corAtt.Link,
                CreatedAt = createdAt,
                CreatedBy = createdBy,
                System = "devops",
                SynchronizedFields =
                [
                    new HubObjectSynchronizedFieldModel
                    {
                        // These three fields match those built in FetchAsync, so models from both
                        // paths expose the same synchronized fields.
                        Name = "State",
                        Value = state
                    },
                    new HubObjectSynchronizedFieldModel
                    {
                        Name = "Created On",
                        Value = createdAt,
                        Type = "date"
                    },
                    new HubObjectSynchronizedFieldModel
                    {
                        Name = "Created By",
                        Value = createdBy
                    }
                ]
            };

            return model;
        }

        protected override async Task<(HubObjectItemModel, string)> FetchAsync(string url)
        {
            // The work item id is taken from the URL, and the raw JSON text is fetched for that
            // id.
            var jsonContent = await DevOpsLinkAnalyzer.FetchWorkItemAsync(DevOpsLinkAnalyzer.GetWorkItemId(url));
            dynamic dynamicWorkItem = JsonConvert.DeserializeObject(jsonContent);

            // A null document or one without a fields object is rejected before any field is read.
            if (dynamicWorkItem == null || (dynamicWorkItem != null && dynamicWorkItem.fields == null))
            {
                throw new InvalidOperationException("Invalid work item data received from DevOps API.");
            }

            // Casting to object makes ?.ToString bind statically. A missing field gives null,
            // which becomes an empty string.
            var title = ((object)(dynamicWorkItem?.fields["System.Title"]))?.ToString() ?? "";
            var type = ((object)(dynamicWorkItem?.fields["System.WorkItemType"]))?.ToString() ?? "";
            var state = ((object)(dynamicWorkItem?.fields["System.State"]))?.ToString() ?? "";
            var createdBy = ((dynamicWorkItem?.fields["System.CreatedBy"]))?.displayName?.ToString() ?? "";
            var createdAt = (dynamicWorkItem?.fields["System.CreatedDate"])?.ToString() ?? "";

            // When the creation date is empty, CreatedAt falls back to the current UTC time.
            // Otherwise it is parsed with DateTime.Parse under the current culture.
            var item = new DevOpsWorkItemModel
            {
                Title = title,
                Subtitle = "DevOps Work Item",
                Type = type,
                State = state,
                SourceRef = SourceRef,
                Url = url,
                CreatedAt = string.IsNullOrEmpty(createdAt) ? DateTime.UtcNow : DateTime.Parse(createdAt),
                CreatedBy = createdBy,
                SynchronizedFields =
                [
                    new HubObjectSynchronizedFieldModel
                    {
                        // "Created On" keeps the raw date string, while CreatedAt above holds the
                        // parsed value.
                        Name = "State",
                        Value = state
                    },
                    new HubObjectSynchronizedFieldModel
                    {
                        Name = "Created On",
                        Value = createdAt,
                        Type = "date"
                    },
                    new HubObjectSynchronizedFieldModel
                    {
                        Name = "Created By",
                        Value = createdBy
                    }
                ]
            };

            // The raw JSON is returned as well, so callers store exactly the text that was parsed
            // here.
            return (item, jsonContent);
        }
    }
}
