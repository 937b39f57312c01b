/*
 * Provides the base for Hub source plugins, each identified by SourceRef. Most public synchronous
 * methods either call a protected abstract member or block on their async counterpart. Subclasses
 * therefore mainly supply source sections, object queries, fetching, per-object synchronization
 * and history conversion. UpdateObjectAsync refreshes a stored attachment from its URL,
 * SynchronizeAsync walks every object the plugin's query returns, and GetHistory turns attachment
 * history rows into models, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Core.Contract.Aspects;
using Attain.Module.Hub.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Attain.Module.Hub.Core
{
    public abstract class HubPluginBaseService : HubCoreService, IHubPluginService
    {
        public abstract string SourceRef { get; }

        protected HubPluginBaseService(HubCoreDependencies coreDependencies) : base(coreDependencies)
        {
            
        }

        public virtual bool CanHandle(string link)
        {
            // A plugin claims no links unless it overrides this.
            return false; // override in concrete class
        }

        [LogBefore("get HUB source section information")]
        public HubSourceSectionModel GetSourceSection()
        {
            return GetSourceSectionInternal();
        }

        protected abstract HubSourceSectionModel GetSourceSectionInternal();

        [LogBefore("get HUB source section information with object items for achievement ID={achId}")]
        public virtual HubSourceSectionModel GetSourceSectionWithObjectItems(int achId)
        {
            var res = GetSourceSectionInternal();
            // Items on the returned section is replaced by the object items for achId.
            res.Items = GetObjectItemsInternal(achId);
            return res;
        }

        [LogBefore("get list of object items for achievement ID={achId}")]
        public IList<HubObjectItemModel> GetObjectItems(int achId)
        {
            return GetObjectItemsInternal(achId);
        }

        protected abstract IList<HubObjectItemModel> GetObjectItemsInternal(int achId);

        public HubObjectItemModel CreateObject(HubObjectItemModel model)
        {
            // GetAwaiter().GetResult() blocks the calling thread until the task finishes and
            // rethrows its exception unwrapped rather than as an AggregateException.
            return CreateObjectAsync(model).GetAwaiter().GetResult();
        }

        public abstract Task<HubObjectItemModel> CreateObjectAsync(HubObjectItemModel model);

        [LogBefore("update HUB object ID={model.Id}")]
        public virtual HubObjectItemModel UpdateObject(HubObjectItemModel model)
        {
            return UpdateObjectAsync(model).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Update a HUB source object from its URL, stored as each plugin's creation stores it.
        /// </summary>
        public virtual async Task<HubObjectItemModel> UpdateObjectAsync(HubObjectItemModel model)
        {
            // An unknown id throws ArgumentException before anything is fetched.
            var corAtt = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == model.Id)
                ?? throw new ArgumentException($"The ID={model.Id} of the HUB Source object is not valid.", nameof(model));
            (model, string content) = await FetchAsync(model.Url);

            Db.Set<CORAttachment>().Modify(corAtt);
            corAtt.Link = model.Url;
            corAtt.Title = model.Title;
            // Size is the character count of the content, and the content itself goes into
            // MimeType, which HubActionHandler later reads as action data.
            corAtt.Size = content.Length;
            corAtt.MimeType = content;
            Db.SaveChanges();

            model.Id = corAtt.Id;
            model.CreatedAt = corAtt.CreatedAt;

            return model;
        }

        /// <summary>
        /// Fetch the object at the URL: its model and the raw content stored with it.
        /// </summary>
        protected abstract Task<(HubObjectItemModel, string)> FetchAsync(string url);

        protected abstract IQueryable<CORAchToAttachment> ObjectItemsQuery(int achId = 0);

        [LogBefore("synchronize Hub objects for '{SourceRef}'")]
        public virtual IEnumerable<Attain.Contract.Models.UpdateModel<HubObjectItemModel>> Synchronize()
        {
            return SynchronizeAsync().GetAwaiter().GetResult();
        }

        public virtual async Task<IEnumerable<Attain.Contract.Models.UpdateModel<HubObjectItemModel>>> SynchronizeAsync()
        {
            // achId defaults to 0 here, and the ids are materialized before the loop so each
            // object is synchronized in sequence.
            var ids = ObjectItemsQuery().Select(x => x.AttachmentId).ToList();
            Log.Info($"Found {ids.Count} Hub objects for {SourceRef}: {string.Join(", ", ids.ToArray())}.");
            var results = new List<Attain.Contract.Models.UpdateModel<HubObjectItemModel>>();
            foreach (var id in ids)
            {
                try
                {
                    Log.Info($"Processing synchronization of Hub object ID={id} of type '{SourceRef}'.");
                    // A failure for one id is logged and skipped, so results can be shorter than
                    // ids: ids 4, 7, 9 with 7 throwing yield two results.
                    var result = await SynchronizeAsync(id);
                    results.Add(result);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error during synchronization of Hub object ID={id} of type '{SourceRef}': {ex.Message}");
                }
            }
            return results;
        }


        public Attain.Contract.Models.UpdateModel<HubObjectItemModel> Synchronize(int id)
        {
            return SynchronizeAsync(id).GetAwaiter().GetResult();
        }
        public abstract Task<Attain.Contract.Models.UpdateModel<HubObjectItemModel>> SynchronizeAsync(int id);


        [LogBefore("get history for HUB object ID={id}")]
        public System.Collections.Generic.ICollection<HubObjectHistoryModel> GetHistory(int id)
        {
            var models = new List<HubObjectHistoryModel>();
            CORAttachmentHistory current = null;
            // Visible history rows for the object go to the converter one by one with the row
            // before them, null for the first, in the order the query returns them.
            foreach (var item in Db.Set<CORAttachmentHistory>().Where(i => !i.Hidden && i.Id == id).ToList())
            {
                // A null result adds nothing; AttachmentHistoryToHubObjectItemModel is passed
                // along as a delegate.
                var model = E2MConverter.AttachmentHistoryToModelCollection(Db, item, current, AttachmentHistoryToHubObjectItemModel);
                if (model != null)
                {
                    models.AddRange(model);
                }
                current = item;
            }
            // The final list is sorted newest first by ChangedAt, whatever order the rows were
            // read in.
            return models.OrderByDescending(x => x.ChangedAt).ToList();
        }

        public abstract HubObjectItemModel AttachmentHistoryToHubObjectItemModel(CORAttachmentHistory corAtt);
    }
}
