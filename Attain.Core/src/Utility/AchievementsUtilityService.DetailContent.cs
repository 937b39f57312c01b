using Attain.Contract.Enums;
using Attain.Contract.Exceptions;
using Attain.Contract.Misc;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;
using System.Linq.Expressions;

namespace Attain.Core.Utility
{
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        private string TryGetAchievementHyperlinks(AchModel achModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                var achId = achModel.Id;
                var fullItems = Db.Set<CORAchToAttachment>()
                    .Where(x => x.AchId == achId && x.Attachment.TypeRef == AttachmentType.Uri)
                    .Include(x => x.Attachment)
                    .ToList();

                achModel.Hyperlinks = fullItems
                    .Select(l => l.Attachment.ToHyperlinkItemModel(m => E2M.GetIndNameByAccId(Db, m)))
                    .ToList();

                internalLogs += $"GetAch[Hyperlinks]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        private string TryGetAchievementAttachments(AchModel achModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                var achId = achModel.Id;
                var fullItems = Db.Set<CORAchToAttachment>()
                        .Where(x => x.AchId == achId && x.Attachment.TypeRef == AttachmentType.File) // POAMIncompleteTask has no AttachmentType here
                        .Include(x => x.Attachment)
                        .ToList();

                achModel.Attachments = fullItems
                    .Select(x => x.ToAttachmentItemModel(modifiedBy => E2M.GetIndNameByAccId(Db, modifiedBy)))
                    .ToList();

                internalLogs += $"GetAch[Attachments]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        private string TryGetAchievementIntegratedSystems(AchModel achModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                internalLogs += $"GetAch[IntegratedSystems]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        private string TryGetAchievementExternalObjects(AchModel achModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                var fullItems = Db.Set<CORAchToObject>()
                        .Include(x => x.Object)
                        .Where(x => x.AchId == achModel.Id)
                        .ToList();

                achModel.ExternalObjects = fullItems
                    .OrderByDescending(x => x.CreatedAt)
                    .Select(x => x.Object.ToItemModel(modifiedBy => E2M.GetIndNameByAccId(Db, modifiedBy)))
                    .ToList();

                internalLogs += $"GetAch[ExternalObjects]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        private string TryGetAchievementDeliverables(AchModel achModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                var fullItems = Db.Set<CORAchToAchDeliverable>()
                        .Where(x => x.AchId == achModel.Id)
                        .Include(x => x.Deliverable)
                        .ThenInclude(d => d.TargetLinks)
                        .ThenInclude(tl => tl.Target)
                        .ThenInclude(t => t.Type)
                        .ToList();

                achModel.Deliverables = fullItems
                    .OrderBy(x => x.CreatedAt)
                    .Select(x => x.Deliverable.ToItemModel(true))
                    .ToList();

                if (achModel.Deliverables.Count == 0)
                {
                    achModel.Deliverables.Add(Utility.Deliverables.GetDefault(true));
                }

                if (achModel.Deliverables.Count == 1)
                {
                    achModel.Description = achModel.Deliverables.First().Description;
                }

                internalLogs += $"GetAch[Deliverables]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        private string TryGetAchievementIndicators(AchModel achModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                var fullItems = Db.Set<CORAchToAchIndicator>()
                        .Where(x => x.AchId == achModel.Id)
                        .Include(x => x.Indicator)
                        .ThenInclude(i => i.Status)
                        .ToList();

                achModel.Indicators = fullItems
                    .OrderBy(x => x.Indicator.DueDate)
                    .Select(x => x.Indicator.ToItemModel(Db))
                    .ToList();

                internalLogs += $"GetAch[Indicators]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        private string TryGetAchievementQualityRating(AchModel achModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                internalLogs += $"GetAch[QualityRating]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        // Async wrappers for parallel execution
        private Task<string> TryGetLinkedAchievementsAsync(AchModel achModel) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetLinkedAchievements(achModel, ref sw); });

        private Task<string> TryGetLinkedIndividualsAsync(AchModel achModel) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetLinkedIndividuals(achModel, ref sw); });

        private Task<string> TryGetAchievementSecurityAsync(AchModel achModel, CORAch ach) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetAchievementSecurity(achModel, ach, ref sw); });

        private Task<string> TryGetAchievementNotesAsync(AchModel achModel) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetAchievementNotes(achModel, ref sw); });

        private Task<string> TryGetAchievementHyperlinksAsync(AchModel achModel) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetAchievementHyperlinks(achModel, ref sw); });

        private Task<string> TryGetAchievementAttachmentsAsync(AchModel achModel) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetAchievementAttachments(achModel, ref sw); });

        private Task<string> TryGetAchievementIntegratedSystemsAsync(AchModel achModel) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetAchievementIntegratedSystems(achModel, ref sw); });

        private Task<string> TryGetAchievementExternalObjectsAsync(AchModel achModel) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetAchievementExternalObjects(achModel, ref sw); });

        private Task<string> TryGetAchievementDeliverablesAsync(AchModel achModel) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetAchievementDeliverables(achModel, ref sw); });

        private Task<string> TryGetAchievementIndicatorsAsync(AchModel achModel) =>
            Task.Run(() => { var sw = Stopwatch.StartNew(); return TryGetAchievementIndicators(achModel, ref sw); });

#if false // another version (AchievementEnrichmentData has no ExternalObjects, Deliverables): GetAchievementEnrichmentDataAsync is built from AchievementsUtilityService.EnrichmentData.cs
        /// <summary>
        /// Returns detail-only enrichment data for achievements: Description (when requested),
        /// ExternalObjects, and Deliverables.
        /// </summary>
        public async Task<Dictionary<int, Attain.Contract.Dtos.AchievementEnrichmentData>> GetAchievementEnrichmentDataAsync(
            IEnumerable<int> achievementIds,
            bool includeDescription)
        {
            var result = new Dictionary<int, Attain.Contract.Dtos.AchievementEnrichmentData>();

            foreach (var achId in achievementIds)
            {
                var achModel = new AchModel { Id = achId };

                var extObjTask = TryGetAchievementExternalObjectsAsync(achModel);
                var deliverableTask = TryGetAchievementDeliverablesAsync(achModel);

                await Task.WhenAll(extObjTask, deliverableTask);

                result[achId] = new Attain.Contract.Dtos.AchievementEnrichmentData
                {
                    ExternalObjects = achModel.ExternalObjects ?? new List<ObjectItemModel>(),
                    Deliverables = achModel.Deliverables ?? new List<DeliverableItemModel>(),
                    Description = includeDescription ? achModel.Description : null
                };
            }

            return result;
        }
#endif
    }
}
