/*
 * Runs integration actions for a Hub object update raised by the rules engine. HandleAction reads
 * the update JSON and finds the integration actions linked to the updated attachment for its
 * system and source type. For each action whose field changed to its configured value, it asks the
 * target handler from HubActionTargetHandlerFactory to apply it. The combined outcome decides
 * whether a SYSCompletedAction row is saved or a warning is logged. Every exception is logged and
 * swallowed, so callers never see a failure.
 */
using System;
using System.Collections.Generic;
using ImportingConstructorAttribute = System.Composition.ImportingConstructorAttribute;
using System.Linq;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Module.Hub.Configuration;
using Attain.Module.Hub.Storage;
using Attain.Module.Hub.Storage.Entities;
using Attain.Storage.Entities;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Hub.Core
{
    [RulesEngineActionExport(Contract.Enums.ActionCategory.Integration)]
    public class HubActionHandler : IRulesEngineActionHandler
    {
        protected Attain.Contract.Logging.ILog Log { get { return _logService.Value; } }
        private readonly ExportFactory<Attain.Contract.Logging.ILog> _logService;
        private readonly Lazy<HubDbContext> _lazyDb;
        /// <summary>
        /// Lazy defers creating the database context until Db is first read.
        /// </summary>
        private HubDbContext Db { get { return _lazyDb.Value; } }
        private Attain.Core.Contract.Cache.IAttainCache Cache { get; set; }
        private readonly HubActionTargetHandlerFactory ActionTargetHandlers;

        [ImportingConstructor]
        public HubActionHandler(HubCoreDependencies coreDependencies, Lazy<HubDbContext> lazyDb, HubActionTargetHandlerFactory actionTargetHandlers)
        {
            this.Cache = coreDependencies.Cache;
            this._logService = coreDependencies.AsyncLogFactory;
            this._lazyDb = lazyDb;
            this.ActionTargetHandlers = actionTargetHandlers;
        }

        public void HandleAction(int? jobId, List<string> whos, List<int> inds, List<int> accs, string eventType, string eventJsonData, string actionRef, int ruleId, Contract.Models.TriggeredByModel triggeredBy)
        {
            try
            {
                var action = Db.Set<REFAction>().FirstOrDefault(x => x.InternalRef == actionRef);
                // The same JSON is read twice: here as an update of a full HubObjectItemModel, and
                // inside GetActionDataForIntegratedSystemsUpdate as an update of an IdModel.
                var eventData = Newtonsoft.Json.JsonConvert.DeserializeObject<Contract.Models.UpdateModel<Attain.Contract.Models.HubObjectItemModel>>(eventJsonData);
                var actData = GetActionDataForIntegratedSystemsUpdate(eventJsonData, eventType);

                var achId = eventData.AchId;

                // A null Changes list makes this comparison false, so an update without changes
                // does nothing.
                if (eventData.Changes?.Count > 0)
                {
                    // Links from the attachment to integration actions, kept only where the
                    // action's System and Type equal the item's System and SourceRef.
                    var itgActions = Db.Set<ITGActToAtt>().Where(x => x.AttachmentId == eventData.Item.Id).Select(x => x.Action).Where(a => a.System == eventData.Item.System && a.Type == eventData.Item.SourceRef).ToList();

                    if (itgActions?.Count > 0)
                    {
                        // Status starts as Created and stays so if no handler runs, in which case
                        // nothing is saved or logged.
                        var status = EventStatus.Created;
                        var output = string.Empty;
                        foreach (var itgAction in itgActions)
                        {
                            var targetValues = new Dictionary<string, dynamic>();
                            if (!string.IsNullOrEmpty(itgAction.TargetValue))
                            {
                                targetValues = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(itgAction.TargetValue);
                            }
                            // Field names are compared case-insensitively, and only the first
                            // change for a field is considered.
                            var change = eventData.Changes.FirstOrDefault(x => x.FieldName.ToLower() == itgAction.Field?.ToLower());
                            if (change != null)
                            {
                                // Also case-insensitive, and two null values count as a match.
                                if (change.NewValue?.ToLower() == itgAction.Value?.ToLower())
                                {
                                    var actionTargetHandler = this.ActionTargetHandlers.Get(itgAction.Target);
                                    if (actionTargetHandler != null)
                                    {
                                        var outputSingle = string.Empty;
                                        // The achievement id is passed as the id, which the target
                                        // handler uses as the parent for a create or as the object
                                        // to update.
                                        var result = actionTargetHandler.HandleAction(itgAction.Action, achId, targetValues, itgAction.Field, itgAction.Value, out outputSingle);
                                        // Error is sticky: results true, false, true give Sent,
                                        // then Error, and Error stays, so one failure marks the
                                        // whole run.
                                        if (status != EventStatus.Error)
                                        {
                                            status = result ? EventStatus.Sent : EventStatus.Error;
                                        }
                                        if (!string.IsNullOrEmpty(outputSingle))
                                        {
                                            // Outputs from all handlers are joined in action order
                                            // with no separator.
                                            output += outputSingle;
                                        }
                                    }
                                }
                            }
                        }

                        // Sent means at least one handler ran and every handler that ran returned
                        // true.
                        if (status == EventStatus.Sent)
                        {
                            Db.Set<SYSCompletedAction>().Add(new SYSCompletedAction { ActionId = action.Id, ActData = actData, RuleId = ruleId, CompletedAt = DateTime.UtcNow, Output = output });
                            Db.SaveChanges();
                        }
                        else if (status == EventStatus.Error)
                        {
                            Log.Warning($"RuleService: action {actionRef} (Id {action.Id}) finished with status {status}. ActionData: {actData}.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error handling integration systems actions.");
            }
        }

        /// <summary>
        /// Returns the MimeType column of the updated attachment when its TypeRef is Uri;
        /// UpdateObjectAsync in HubPluginBaseService writes fetched content into that column.
        /// </summary>
        private string GetActionDataForIntegratedSystemsUpdate(string eventJsonData, string eventType)
        {
            var eventData = Newtonsoft.Json.JsonConvert.DeserializeObject<Contract.Models.UpdateModel<Attain.Contract.Models.IdModel>>(eventJsonData);
            return Db.Set<Attain.Storage.Entities.CORAttachment>().FirstOrDefault(x => x.Id == eventData.Item.Id && x.TypeRef == Contract.Enums.AttachmentType.Uri).MimeType;
        }
    }
}
