/*
 * Routes Hub object requests to plugin services, one kept per interface type reported in each
 * plugin's metadata. Create, update, per-object synchronize and history calls validate account
 * features, then pick the plugin whose SourceRef matches the request and fall back to the first
 * dictionary entry when none does. Section loading and synchronize-all visit every plugin and
 * merge the results. Action listing, linking and unlinking go straight to the database, turning
 * each action's Title into a display name and a value. Most async variants wrap the synchronous
 * methods with Task.FromResult, while create, update and the two synchronize variants await the
 * plugins' own async methods.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Hub.Configuration;
using Attain.Module.Hub.Core;
using Attain.Module.Hub.Core.Utility;
using Attain.Module.Hub.Storage.Entities;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.Hub.Core.Utility
{
    /// <summary>
    /// The service is exported under both interfaces with a per-request dependency scope.
    /// </summary>
    [ServiceExport(typeof(IHubObjectUtilityService), typeof(IHubCoreUtilityService), DependencyScope.InstancePerRequest)]
    [ServiceFilter]
    public class HubObjectUtilityService : HubCoreUtilityService, IHubObjectUtilityService
    {
        /// <summary>
        /// Maps each plugin's interface type to its lazily created plugin and metadata; reading
        /// .Value.Value creates the plugin if needed.
        /// </summary>
        private readonly Dictionary<Type, LazyWithMeta<IHubPluginService, IHubPluginExport>> _pluginServices;

        public HubObjectUtilityService(HubCoreDependencies dependencies,
            IEnumerable<LazyWithMeta<IHubPluginService, IHubPluginExport>> pluginServices) : base(dependencies)
        {
            // When two plugins report the same InterfacedType, the first one enumerated is kept
            // and later ones are dropped.
            _pluginServices = [];
            foreach (var serv in pluginServices)
            {
                var type = serv.Metadata.InterfacedType;
                if (!_pluginServices.ContainsKey(type))
                {
                    _pluginServices.Add(type, serv);
                }
            }
        }

        /// <summary>
        /// Task.FromResult adds no asynchrony: the synchronous work runs before the task is
        /// returned.
        /// </summary>
        [LogBefore($"get Hub section with data for achievement ID #'{{achId}}'")]
        public async Task<IList<HubSourceSectionModel>> GetSectionsWithDataAsync(int achId)
            => await Task.FromResult(GetSectionsWithData(achId));

        [LogBefore($"get the default Hub object of type '{{sourceRef}}'")]
        public async Task<HubObjectItemModel> DefaultAsync(string sourceRef)
            => await Task.FromResult(Default(sourceRef));

        [LogBefore($"create a Hub object of type '{{model?.SourceRef ?? \"(unknown)\"}}' for achievement id #'{{model?.AchId ?? 0}}'")]
        public async Task<HubObjectItemModel> CreateAsync(HubObjectItemModel model)
        {
            // Both features must be valid before any plugin is resolved.
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSources);
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSourcesEdit);

            // First() throws InvalidOperationException when no plugins are registered, and it
            // creates the fallback plugin even when a matching plugin is found.
            var servicePlugin = _pluginServices.First().Value.Value;
            // The predicate creates each plugin it tests. When nothing matches, FirstOrDefault
            // yields a default KeyValuePair whose Value is null, so ?. falls through to the
            // fallback. For example, an unknown SourceRef sends the model to the first plugin
            // unchanged.
            var plugin = _pluginServices.FirstOrDefault(p => p.Value.Value.SourceRef == model.SourceRef)
                .Value?.Value ?? servicePlugin;

            return await plugin.CreateObjectAsync(model);
        }

        [LogBefore($"update the Hub object ID #'{{model?.Id ?? 0}}' of type '{{model?.SourceRef ?? \"(unknown)\"}}' for achievement ID #'{{model?.AchId ?? 0}}'")]
        public async Task<HubObjectItemModel> UpdateAsync(HubObjectItemModel model)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSources);
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSourcesEdit);

            var servicePlugin = _pluginServices.First().Value.Value;
            var plugin = _pluginServices.FirstOrDefault(p => p.Value.Value.SourceRef == model.SourceRef)
                .Value?.Value ?? servicePlugin;

            return await plugin.UpdateObjectAsync(model);
        }

        [LogBefore($"synchronize Hub object ID #'{{id}}' of type '{{sourceRef}}' with Integrated System")]
        public async Task<UpdateModel<HubObjectItemModel>> SynchronizeAsync(int id, string sourceRef)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSources);
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSourcesEdit);

            var servicePlugin = _pluginServices.First().Value.Value;
            var plugin = _pluginServices.FirstOrDefault(p => p.Value.Value.SourceRef == sourceRef)
                .Value?.Value ?? servicePlugin;

            return await plugin.SynchronizeAsync(id);
        }

        [LogBefore($"synchronize all Hub objects with Integrated Systems")]
        public async Task<IEnumerable<UpdateModel<HubObjectItemModel>>> SynchronizeAsync()
        {
            // Results are appended in plugin order; an exception from any plugin stops the loop
            // and discards results gathered so far.
            var allResults = new List<UpdateModel<HubObjectItemModel>>();
            foreach (var plugin in _pluginServices)
            {
                var results = await plugin.Value.Value.SynchronizeAsync();
                allResults.AddRange(results);
            }
            return allResults;
        }

        [LogBefore($"get history for Hub object ID #'{{id}}' of type '{{sourceRef}}'")]
        public async Task<ICollection<HubObjectHistoryModel>> GetHistoryAsync(int id, string sourceRef)
            => await Task.FromResult(GetHistory(id, sourceRef));

        [LogBefore($"get Hub actions available for Hub object ID #'{{id}}'")]
        public async Task<HubObjectActionDictionaryModel> GetObjectActionsAvailableAsync(int id)
            => await Task.FromResult(GetObjectActionsAvailable(id));

        [LogBefore($"link Hub action ID #'{{id}}' to Hub object ID #'{{itemId}}'")]
        public async Task<HubObjectActionModel> LinkObjectToActionAsync(int id, int itemId)
            => await Task.FromResult(LinkObjectToAction(id, itemId));

        [LogBefore($"unlink Hub action ID #'{{id}}' from Hub object ID #'{{itemId}}'")]
        public async Task<bool> UnlinkObjectFromActionAsync(int id, int itemId)
            => await Task.FromResult(UnlinkObjectFromAction(id, itemId));

        [LogBefore($"get Hub section with data for achievement ID #'{{achId}}'")]
        public IList<HubSourceSectionModel> GetSectionsWithData(int achId)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSources);
            // The collection expression enumerates the lazy iterator at once, so the feature check
            // and every plugin call happen here rather than when the caller reads the list.
            return [.. GetSectionWithData(achId)];
        }
        /// <summary>
        /// As an iterator, this method runs its own feature check only once enumeration begins.
        /// </summary>
        private IEnumerable<HubSourceSectionModel> GetSectionWithData(int achId)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSources);
            foreach (var plugin in _pluginServices)
            {
                // Each plugin contributes exactly one section for the given achievement.
                yield return plugin.Value.Value.GetSourceSectionWithObjectItems(achId);
            }
        }

        [LogBefore($"get the default Hub object of type '{{sourceRef}}'")]
        public HubObjectItemModel Default(string sourceRef)
        {
            // No feature check is made; the result is an otherwise empty model carrying only a
            // SourceRef.
            var model = new HubObjectItemModel();
            var plugin = _pluginServices.FirstOrDefault(p => p.Value.Value.SourceRef == sourceRef);
            // A known sourceRef is echoed back, while an unknown or null one is replaced by the
            // first plugin's SourceRef. For example, "abc" with no matching plugin yields the
            // first plugin's ref.
            model.SourceRef = (plugin.Value?.Value ?? _pluginServices.First().Value.Value).SourceRef;
            return model;
        }

        [LogBefore($"create a Hub object of type '{{model?.SourceRef ?? \"(unknown)\"}}' for achievement id #'{{model?.AchId ?? 0}}'")]
        public HubObjectItemModel Create(HubObjectItemModel model)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSources);
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSourcesEdit);

            var servicePlugin = _pluginServices.First().Value.Value;
            var plugin = _pluginServices.FirstOrDefault(p => p.Value.Value.SourceRef == model.SourceRef)
                .Value?.Value ?? servicePlugin;

            // The synchronous create follows the same plugin selection as CreateAsync.
            return plugin.CreateObject(model);

        }

        [LogBefore($"update the Hub object ID #'{{model?.Id ?? 0}}' of type '{{model?.SourceRef ?? \"(unknown)\"}}' for achievement ID #'{{model?.AchId ?? 0}}'")]
        public HubObjectItemModel Update(HubObjectItemModel model)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSources);
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSourcesEdit);

            var servicePlugin = _pluginServices.First().Value.Value;
            var plugin = _pluginServices.FirstOrDefault(p => p.Value.Value.SourceRef == model.SourceRef)
                .Value?.Value ?? servicePlugin;

            return plugin.UpdateObject(model);

        }

        [LogBefore($"synchronize Hub object ID #'{{id}}' of type '{{sourceRef}}' with Integrated System")]
        public UpdateModel<HubObjectItemModel> Synchronize(int id, string sourceRef)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSources);
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSourcesEdit);

            // The lookup order differs from Create, but selection is the same: the matching
            // plugin, otherwise the first.
            var plugin = _pluginServices.FirstOrDefault(p => p.Value.Value.SourceRef == sourceRef);
            var servicePlugin = _pluginServices.First().Value.Value;
            return (plugin.Value?.Value ?? servicePlugin).Synchronize(id);
        }

        [LogBefore($"synchronize all Hub objects with Integrated Systems")]
        public IEnumerable<UpdateModel<HubObjectItemModel>> Synchronize()
        {
            // This is lazy and makes no feature check; no plugin synchronizes until the caller
            // enumerates, and each plugin's results are streamed in turn.
            foreach (var plugin in _pluginServices)
                foreach (var result in plugin.Value.Value.Synchronize())
                    yield return result;
        }

        [LogBefore($"get history for Hub object ID #'{{id}}' of type '{{sourceRef}}'")]
        public ICollection<HubObjectHistoryModel> GetHistory(int id, string sourceRef)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSources);
            AccountContext.Service.ValidateFeature((int)FeatureType.AchievementSourcesEdit);

            // Reading history also requires the edit feature, validated above.
            var plugin = _pluginServices.FirstOrDefault(p => p.Value.Value.SourceRef == sourceRef);
            var servicePlugin = _pluginServices.First().Value.Value;
            return (plugin.Value?.Value ?? servicePlugin).GetHistory(id);
        }

        [LogBefore($"get Hub actions available for Hub object ID #'{{id}}'")]
        public HubObjectActionDictionaryModel GetObjectActionsAvailable(int id)
        {
            // Null is returned both when the attachment does not exist and when no plugin can
            // handle its link.
            HubObjectActionDictionaryModel res = null;
            var corAtt = Db.Set<CORAttachment>().FirstOrDefault(x => x.Id == id);
            if (corAtt == null)
                return res;

            // The plugin is chosen by CanHandle on the attachment's Link instead of by SourceRef,
            // and there is no fallback to the first plugin.
            var plugin = _pluginServices.FirstOrDefault(p => p.Value.Value.CanHandle(corAtt.Link)).Value?.Value;
            if (plugin != null)
            {
                // These are the IDs of actions already linked to this attachment, which are
                // excluded from the offered list.
                var linked = Db.Set<ITGActToAtt>().Where(x => x.AttachmentId == id).Select(x => x.ActionId).ToList();
                // The Type filter runs in the database. After ToList the exclusion of linked IDs
                // runs in memory against the list loaded above.
                var itgActs = Db.Set<ITGAction>().Where(x => x.Type == plugin.SourceRef).ToList().Where(x => !linked.Contains(x.Id))
                    .Select(itgAct =>
                    {
                        // Title must contain at least one ", " because the second part becomes
                        // Value; any parts after the second are ignored.
                        var splits = itgAct.Title.Split(", ");
                        var act = new HubObjectActionModel() { Id = itgAct.Id };
                        // {Field} is replaced by the title-cased Field, and {Value} by the
                        // title-cased Value, or "(any)" when Value is null.
                        act.Name = splits[0].Replace("{Field}", itgAct.Field.ToTitleCase2()).Replace("{Value}", itgAct.Value?.ToTitleCase2() ?? "(any)");
                        act.Value = splits[1];
                        // Each action is sent as a JSON string, so Actions holds serialized models
                        // rather than objects.
                        return JsonConvert.SerializeObject(act);
                    });

                res = new HubObjectActionDictionaryModel()
                {
                    Actions = itgActs.ToArray()
                };
            }
            return res;
        }

        [LogBefore($"link Hub action ID #'{{id}}' to Hub object ID #'{{itemId}}'")]
        public HubObjectActionModel LinkObjectToAction(int id, int itemId)
        {
            // Include loads the Action navigation so that an existing link can be formatted
            // without a second query.
            var linked = Db.Set<ITGActToAtt>().Include(x => x.Action).FirstOrDefault(x => x.ActionId == id && x.AttachmentId == itemId);

            // Linking is idempotent: an existing pair is reused and no duplicate row is added.
            if (linked == null)
            {
                // The action is attached to the new row so that linked.Action is populated for the
                // formatting below; if the ID is unknown it stays null.
                var action = Db.Set<ITGAction>().FirstOrDefault(x => x.Id == id);
                linked = new ITGActToAtt() { ActionId = id, Action = action, AttachmentId = itemId };
                Db.Set<ITGActToAtt>().Add(linked);
                Db.SaveChanges();
            }

            // The formatting matches GetObjectActionsAvailable, so any change to the title format
            // must be made in both places.
            var itgAct = linked.Action;
            var splits = itgAct.Title.Split(", ");
            var ret = new HubObjectActionModel() { Id = itgAct.Id };
            ret.Name = splits[0].Replace("{Field}", itgAct.Field.ToTitleCase2()).Replace("{Value}", itgAct.Value?.ToTitleCase2() ?? "(any)");
            ret.Value = splits[1];
            return ret;
        }

        [LogBefore($"unlink Hub action ID #'{{id}}' from Hub object ID #'{{itemId}}'")]
        public bool UnlinkObjectFromAction(int id, int itemId)
        {
            // False means no link existed, so repeated unlink calls are harmless.
            bool ret = false;
            var linked = Db.Set<ITGActToAtt>().FirstOrDefault(x => x.ActionId == id && x.AttachmentId == itemId);

            if (linked != null)
            {
                Db.Set<ITGActToAtt>().Remove(linked);
                // SaveChanges commits the removal immediately, before true is returned.
                Db.SaveChanges();
                ret = true;
            }

            return ret;
        }
    }
}
