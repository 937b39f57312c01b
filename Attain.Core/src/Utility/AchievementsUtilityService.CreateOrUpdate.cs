/*
 * Creates or updates one achievement from an AchModel and returns the model rebuilt from what was
 * saved. Permission checks come first and depend on whether the item is new, whether a publish
 * timestamp changed, or whether the status changed. Defaults are then filled in, and the child
 * links (CORAchToAch) are built according to the status's PerfType. The entity is saved through
 * AchievementModelEngine in two SaveChanges passes, one for the main row and one for sub-parts and
 * form config. After that come optional inheritance recalculation and image regeneration, then up
 * to three publish-notification tasks that each use their own DbContext; the finally block clears
 * both caches on every outcome.
 */
using Attain.Contract;
using Attain.Contract.ModelUtilities;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Core.Utility.Constants;
using Attain.Core.Utility.ModelUtilities;
using Attain.Core.Utility.ModelUtilities.Engines;
using Attain.Storage;
using Attain.Storage.BulkCopy;
using Attain.Storage.Entities;
using IdentityServer.Common.Mapper;
using IdentityServer.Contract.Service;
using IdentityServer.Contract.Service.Utility;
using IdentityServer.Contract.Service.Utility.Constants;
using IdentityServer.Storage;
using IdentityServer.Storage.AuthCore;
using IdentityServer.Storage.AuthQuery;
using IdentityServer.Storage.AuthQuery.Entities;
using IdentityServer.Storage.Core;
using IdentityServer.Storage.Entities;
using IdentityServer.Storage.Logging.Entities;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Core.Utility.ModelUtilities.Configuration;

namespace Attain.Core.Utility
{
    [ServiceFilter]
    [ServiceExport(typeof(IAchievementsUtilityService), typeof(IUtilityService))]
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService, IUtilityService, IServiceWithCache
    {
        public async Task<AchModel> CreateOrUpdateAsync(AchModel item, bool generateNotifications, bool recalcInheritance, bool generateSuggestions)
        {
            // A missing item or no selected organization gives a null result rather than an
            // exception.
            if (item == null || ContextModel.SelectedOrganizationId == 0) return null;
            // Uniqueid and Name are trimmed before anything is saved, so the stored values carry
            // no surrounding whitespace.
            if (!string.IsNullOrEmpty(item.Uniqueid)) item.Uniqueid = item.Uniqueid.Trim();
            if (!string.IsNullOrEmpty(item.Name)) item.Name = item.Name.Trim();

            var timer = new Stopwatch("CreateOrUpdate Achievement", Level);
            AttainDbContext dbContext = ContextInfo;
            Stopwatch innerTimer;
            var isNew = false;
            string eventType;
            try
            {
                item.Modified = DateTime.UtcNow;
                item.ModifiedBy = ContextModel.AccountId;

                var acct = ContextModel == null ? null : ContextModel.Account;
                // A Statusid of 0 is looked up as status 1. The result may be null, and the
                // null-tolerant checks below (status == null, status?.PerfType) take that case
                // into account.
                var status = dbContext.REFStatus.SingleOrDefault(s => s.Statusid == (item.Statusid == 0 ? 1 : item.Statusid));
                // The create permission (A_C) only decides the new-item path. On the update path,
                // allowed is overwritten before it is read.
                bool allowed = await FindIfPermissionIsAllowed(PolicyConstants.A_C);

                var otherToAchs = new List<CORAchToAch>();
                if (item.Id == 0)
                {
                    isNew = true;
                    if (!allowed) throw new Exception("Unauthorized to create the achievement");
                    item.CreatedBy = ContextModel.AccountId;
                }
                else
                {
                    var entity = (from prog in dbContext.ACHAchievement where prog.Id == item.Id select prog).SingleOrDefault();
                    if (entity != null)
                    {
                        // A difference in any of the three publish timestamps counts as a publish
                        // action, which requires A_PUB.
                        if (entity.PublishedToAchieveAt != item.PublishedToAchieveAt ||
                            entity.PublishedToOpsAt != item.PublishedToOpsAt ||
                            entity.PublishedToMISAt != item.PublishedToMISAt)
                        {
                            allowed = await FindIfPermissionIsAllowed(PolicyConstants.A_PUB);
                            if (entity.PublishedToMISAt != item.PublishedToMISAt)
                            {
                                // &= keeps the A_PUB result and also requires that the status is
                                // not REGULAR. So changing the MIS timestamp on a REGULAR
                                // achievement is refused even with A_PUB.
                                allowed &= status == null || status.PerfType != REFStatus.PERFORMANCE.REGULAR;
                            }
                            if (!allowed) throw new Exception("Unauthorized to publish the achievement");
                        }
                        else
                        {
                            // On an online achievement, moving to any status other than NOTREADY
                            // needs A_PUB.
                            if (entity.IsOnline && entity.Statusid != item.Statusid && status.Statusid != REFStatus.NOTREADY.Statusid)
                            {
                                if (entity.Statusid != item.Statusid)
                                {
                                    allowed = await FindIfPermissionIsAllowed(PolicyConstants.A_PUB);
                                    if (!allowed) throw new Exception("Unauthorized to change status on this achievement type");
                                }
                            }
                            else
                            {
                                // Because && binds tighter than ||, this throws for a null status
                                // even for a super admin. It also throws for REGULAR or SHOWN when
                                // the account is not super admin. This branch covers every update
                                // that does not change a publish date and does not move an online
                                // item's status.
                                if ((status == null || ((status.PerfType == REFStatus.PERFORMANCE.REGULAR || status.PerfType == REFStatus.PERFORMANCE.SHOWN)) && !IsSuperAdmin(acct.Id)))
                                    throw new Exception("Cannot publish an achievement");
                            }
                        }

                        // The account may edit only if it created the achievement or is among the
                        // users returned for the entity's organization level.
                        allowed = entity.CreatedBy == acct.Id;
                        if (!allowed) allowed = (await GetUsersViaOrgLevel(entity.Organizationid)).Any(m => m == acct.Id);
                        if (!allowed) throw new Exception("Not authorized to edit this achievement");
                        // The stored organization replaces any organization sent by the caller.
                        item.Organizationid = entity.Organizationid;
                    }
                    eventType = LogConstants.EVENT_UPDATE;
                }

                if (item.AchPoolId == null)
                {
                    // With no pool given, the lowest pool Id is used. When Pools is empty, this
                    // yields the default of the Id type.
                    item.AchPoolId = item.Pools.OrderBy(p => p.Id).Select(p => p.Id).FirstOrDefault();
                }

                // An empty visibility list is replaced with the single value 1001.
                if (item.VisibilityTypes.ToArray().Length <= 0) item.VisibilityTypes = new List<int> { 1001 };
                item.Statusid = (item.Statusid == 0 ? (int)REFStatus.NOTREADY.Statusid : item.Statusid);
                // New items take the currently selected organization. Updates keep the one copied
                // from the stored entity.
                item.Organizationid = (item.Id == 0 ? ContextModel.SelectedOrganizationId : item.Organizationid);

                // This flag triggers the display and medal image regeneration after the saves.
                var fileNameHasChanged = false;
                string mgrStatName = status?.StatNameManager;
                switch (status?.PerfType)
                {
                    case REFStatus.PERFORMANCE.REGULAR:
                    case REFStatus.PERFORMANCE.SHOWN:
                        fileNameHasChanged = true;
                        // REGULAR and SHOWN override the manager-facing status name with fixed
                        // text. Other statuses keep StatNameManager, which is null when status is
                        // null.
                        mgrStatName = (status.PerfType == REFStatus.PERFORMANCE.REGULAR ? "Achieved" : "Shown");
                        // The MIS publish time is stamped automatically only when it is unset or
                        // zero, the item is online and AchPoints is above 0.
                        if ((item.PublishedToMISAt == null || item.PublishedToMISAt == new DateTime(0)) && item.IsOnline && item.AchPoints > 0)
                        {
                            item.PublishedToMISAt = DateTime.UtcNow;
                        }
                        if (item.IsMissionMandatory)
                        {
                            // A mandatory mission gets a self-link for its PeriodMonth with period
                            // type "P" and SHOWN status.
                            otherToAchs.Add(new CORAchToAch
                            {
                                Achievementid = item.Id,
                                AchievementidChild = item.Id,
                                Periodtype = "P",
                                Period = item.PeriodMonth,
                                Statusid = (int)REFStatus.PERFORMANCE.SHOWN.Statusid
                            });
                        }
                        break;
                    case REFStatus.PERFORMANCE.NONE:
                        // Child entries missing an id, status or period are dropped. A status of 0
                        // becomes SHOWN, and period types "P" and "O" become "P" while everything
                        // else becomes "C"; for example, "O" maps to "P" and null maps to "C".
                        otherToAchs = (from c in item.ChildAchievements
                                       where !(c == null || c.ChildAchievementId == null || c.Statusid == null || c.Period == null)
                                       select new CORAchToAch
                                       {
                                           Achievementid = item.Id,
                                           AchievementidChild = (int)c.ChildAchievementId,
                                           Statusid = (c.Statusid == 0 ? (int)REFStatus.PERFORMANCE.SHOWN.Statusid : ((int)c.Statusid)),
                                           Period = (int)c.Period,
                                           Periodtype = (c.Periodtype == "P" || c.Periodtype == "O" ? "P" : "C")
                                       }).ToList();

                        if (item.IsMissionMandatory)
                        {
                            // Here allowed only records whether the mandatory self-link is already
                            // among the children.
                            allowed = otherToAchs.Any(m => m.AchievementidChild == item.Id && m.Periodtype == "P" && m.Period == item.PeriodMonth);
                            if (!allowed)
                                otherToAchs.Add(new CORAchToAch
                                {
                                    Achievementid = item.Id,
                                    AchievementidChild = item.Id,
                                    Period = item.PeriodMonth,
                                    Periodtype = "P",
                                    Statusid = (int)REFStatus.PERFORMANCE.SHOWN.Statusid
                                });
                            else
                            {
                                otherToAchs.ForEach(d =>
                                {
                                    if (d.AchievementidChild == item.Id && d.Periodtype == "P" && d.Period == item.PeriodMonth)
                                    {
                                        // An existing self-link that was not already SHOWN is
                                        // forced to SHOWN, and that change also marks the images
                                        // for regeneration.
                                        if (d.Statusid != (int)REFStatus.PERFORMANCE.SHOWN.Statusid) fileNameHasChanged = true;
                                        d.Statusid = (int)REFStatus.PERFORMANCE.SHOWN.Statusid;
                                    }
                                });
                            }
                        }
                        break;
                }
                item.StatusManager = mgrStatName;
                innerTimer = new Stopwatch("CreateOrUpdate Achievement :: Setup", Level, timer);
                // StatusNotMet gets the NOTREADY name when no link has period type "P", and an
                // empty string otherwise.
                item.StatusNotMet = (!otherToAchs.Any(m => m.Periodtype == "P") ? REFStatus.NOTREADY.Statusname : string.Empty);

                item.AchtypeManualName = (string.IsNullOrEmpty(item.AchtypeManualName) ? item.Name : item.AchtypeManualName);

                var entityEngine = new AchievementModelEngine();
                // The Entity exposed by the engine after this call is what gets added or updated
                // below.
                await entityEngine.SetupAchievementCategories(dbContext, item);

                if (item.Id == 0) dbContext.ACHAchievement.Add(entityEngine.Entity);
                else
                {
                    // On update, visibility is kept only when the item's organization is the
                    // account's first organization; otherwise it becomes "Limited".
                    item.Visibility = (item.Organizationid == ContextModel.Organizations[0].Id ? item.Visibility : "Limited");
                    dbContext.ACHAchievement.Update(entityEngine.Entity);
                }

                // The first save gives a new row its Id. That Id is copied back to item because
                // the publish tasks below reload the achievement by item.Id.
                await dbContext.SaveChangesAsync();
                innerTimer.Stop();
                if (item.Id == 0) item.Id = entityEngine.Entity.Id;

                innerTimer = new Stopwatch("CreateOrUpdate Achievement :: SubParts", Level, timer);
                await entityEngine.SetupAchievementsSubs(dbContext, otherToAchs);
                // Surrounding braces and whitespace are stripped before the length test. For
                // example, "{ }" trims to "", so the WEBFORM configs are removed instead of saved.
                if (item.FormJson.Trim('{', '}').Trim().Length > 0)
                {
                    entityEngine.SaveLearningToolConfiguration(dbContext, item.FormJson, false);
                }
                else
                {
                    dbContext.ACHLearningToolConfig.RemoveRange(entityEngine.Entity.LearningToolConfigs.Where(m => m.Type == LearningToolConfig.TYPE.WEBFORM.ToString()));
                }
                // The second save persists the sub-part links and the learning tool config
                // changes.
                await dbContext.SaveChangesAsync();
                innerTimer.Stop();

                //Regenerate the inherited achievement statuses
                if (recalcInheritance) await RecalculateInheritedConsequences(ContextModel.AccountId, entityEngine.Entity, dbContext);

                if (fileNameHasChanged)
                {
                    //Regenerate the display image to change associated parent badges
                    GetChildMilestonesThatAreMandatory(entityEngine.Entity);
                    // The item counts as a badge when any parent milestone's parent has no
                    // RootAchievementId.
                    var isBadge = entityEngine.Entity.ParentAchievementMilestones.Count(m => m.ParentAchievement.RootAchievementId == null) > 0;
                    entityEngine.Entity.ImageInactiveFile = utilityGraphics.GenerateDisplayImageFile(entityEngine.Entity);

                    if (isBadge)
                    {
                        // Medal images are regenerated for the achievement and its parents. The
                        // filter keeps only those with no RootAchievementId, so the achievement
                        // itself is included only when it is a root.
                        new List<ACHAchievement>() { entityEngine.Entity}
                            .Concat(entityEngine.Entity.ParentAchievementMilestones
                                .Select(m => m.ParentAchievement))
                            .Where(m => m.RootAchievementId == null)
                            .ToList().ForEach(p =>
                            {
                                utilityGraphics.GenerateMedalImageFile(p, true);
                            });
                    }

                    // This persists the regenerated image file values on the tracked entities.
                    await dbContext.SaveChangesAsync();
                }

                innerTimer = new Stopwatch("CreateOrUpdate Achievement :: Publish", Level, timer);
                // Unused slots stay as completed tasks, so WaitAll can always wait on all three
                // channels.
                var publishTasks = new Task[] { Task.CompletedTask, Task.CompletedTask, Task.CompletedTask };

                // Publish to Achieve
                if (item.PublishedToAchieveAt != new DateTime(0) && item.PublishedToAchieveAt != null)
                {
                    publishTasks[0] = Task.Run(async () =>
                    {
                        // Each task resolves its own AttainDbContext because the tasks run
                        // concurrently, and an EF Core context does not support parallel use. The
                        // reloaded row is checked again before an event is generated.
                        var publishDbContext = Provider.GetService<AttainDbContext>();
                        var achievement = await achievementEngine.GetAchievement(item.Id, publishDbContext);
                        if (achievement?.PublishedToAchieveAt != null && achievement?.PublishedToAchieveAt != new DateTime(0))
                        {
                            // The event type depends on whether this call created the achievement
                            // or updated it.
                            var achEventType = (isNew ? LogConstants.EVENT_PUBLISH_OP : LogConstants.EVENT_UPDATE_PUBLISH_OP);

                            await GenerateNotificationEventProcess(achievement, achEventType, publishDbContext);
                        }
                    });
                }

                // Publish to Ops
                if (item.PublishedToOpsAt != new DateTime(0) && item.PublishedToOpsAt != null)
                {
                    publishTasks[1] = Task.Run(async () =>
                    {
                        var publishDbContext = Provider.GetService<AttainDbContext>();
                        var achievement = await achievementEngine.GetAchievement(item.Id, publishDbContext);
                        if (achievement?.PublishedToOpsAt != null && achievement?.PublishedToOpsAt != new DateTime(0))
                        {
                            var opsEventType = (isNew ? LogConstants.EVENT_PUBLISH_OPS : LogConstants.EVENT_UPDATE_PUBLISH_OPS);

                            await GenerateNotificationEventProcess(achievement, opsEventType, publishDbContext);
                        }
                    });
                }

                // Publish to MIS
                if (item.PublishedToMISAt != new DateTime(0) && item.PublishedToMISAt != null)
                {
                    publishTasks[2] = Task.Run(async () =>
                    {
                        var publishDbContext = Provider.GetService<AttainDbContext>();
                        var achievement = await achievementEngine.GetAchievement(item.Id, publishDbContext);
                        if (achievement?.PublishedToMISAt != null && achievement?.PublishedToMISAt != new DateTime(0))
                        {
                            var misEventType = (isNew ? LogConstants.EVENT_PUBLISH_MIS : LogConstants.EVENT_UPDATE_PUBLISH_MIS);

                            var timer2 = new Stopwatch("Publish to mis ::::::: " + item.Id + " ???? " + item.IsMissionMandatory);
                            await GenerateNotificationEventProcess(achievement, misEventType, publishDbContext);
                            timer2.Stop();
                        }
                    });
                }

                // Task.WaitAll blocks the current thread. Any task failure surfaces as an
                // AggregateException, which the catch block logs and rethrows.
                Task.WaitAll(publishTasks);
                // The returned model is rebuilt from the saved entity, not taken from the caller's
                // input.
                item = entityEngine.Entity.ConvertToAchModel();
                SetupBase(item);
                await achievementEngine.SetupAchievementSubs(item);
                innerTimer.Stop();

                // Consequences are generated only when requested, and the recalculation and
                // suggestion flags are passed through.
                if (generateNotifications) GenerateRecalcAndSuggestConsequences(item, recalcInheritance, generateSuggestions);
                return item;
            }
            catch (Exception ex)
            {
                timer.Error("Exception occurred", ex);
                // The bare throw rethrows with the original stack trace after logging.
                throw;
            }
            finally
            {
                timer.Stop();
                // Both caches are cleared in finally, so they are cleared after a failed save as
                // well.
                ClearAchCache();
                ClearAchPoolCache();
            }
        }
    }
}
