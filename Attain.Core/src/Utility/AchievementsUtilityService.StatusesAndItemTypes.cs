using System.Linq.Expressions;
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Attain.Core.Utility
{
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        [LogBefore("get achievement notes of ach #{achId}")]
        public async Task<IList<Attain.Contract.Models.NoteItemModel>> GetAchNotesAsync(int achId)
        {
            var notes = await Db.Set<CORNote>()
                .Include(n => n.Type)
                .Where(n => n.AchToNote.Any(x => x.AchId == achId))
                .OrderByDescending(n => n.ModifiedAt)
                .ToListAsync();
            return notes.Select(n => n.ToItemModel(Db)).ToList();
        }

#if false // another version (AITAchievementIndicatorNotes, REFSubject exist nowhere; NoteItemModel has no Code, Time, UserName, Value): the notes are read from CORAchToNote above
        public async Task<IList<Attain.Contract.Models.NoteItemModel>> GetAchNotesAsync(int achId)
        {
            var query = from ind in Db.Set<AITAchievementIndicatorNotes>()
                        join sub in Db.Set<REFSubject>() on ind.SubjectId equals sub.Id
                        where ind.AchievementIndicatorId == achId
                        orderby ind.Time descending
                        select new Attain.Contract.Models.NoteItemModel
                        {
                            Code = sub.ShortCode,
                            Time = ind.Time,
                            UserName = ind.UserName,
                            Value = ind.Value,
                        };
            return await query.ToListAsync();
        }
#endif

        [LogBefore("set status #{id} to enabled '{enabled}'")]
        public async Task SetStatusEnabledAsync(int id, bool enabled)
        {
            var status = await Db.Set<REFStatus>().FirstOrDefaultAsync(x => x.Id == id);
            if (status == null)
                throw new InvalidOperationException($"Status #{id} not found");

            status.Active = enabled;
            Db.Set<REFStatus>().Update(status);
            await Db.SaveChangesAsync();
            Cache.Evict("coreitem-statuses");
        }

        [LogBefore("set status #{id} to default '{@default}'")]
        public async Task SetStatusDefaultAsync(int id, bool @default)
        {
            var status = await Db.Set<REFStatus>().FirstOrDefaultAsync(x => x.Id == id);
            if (status == null)
                throw new InvalidOperationException($"Status #{id} not found");

            status.Default = @default;
            if (@default)
            {
                var existing = await Db.Set<REFStatus>().Where(x => x.SubjectId == status.SubjectId && x.Id != status.Id).ToListAsync();
                existing.ForEach(x => x.Default = false);
                Db.Set<REFStatus>().UpdateRange(existing);
            }
            Db.Set<REFStatus>().Update(status);
            await Db.SaveChangesAsync();
            Cache.Evict("coreitem-statuses");
        }

        [LogBefore("set item type #{id} to enabled '{enabled}'")]
        public async Task SetItemTypeEnabledAsync(int id, bool enabled)
        {
            var type = await Db.Set<REFType>().FirstOrDefaultAsync(x => x.Id == id);
            if (type == null)
                throw new InvalidOperationException($"Item type #{id} not found");

            type.Active = enabled;
            Db.Set<REFType>().Update(type);
            await Db.SaveChangesAsync();
            Cache.Evict("coreitem-itemtypes");
        }

        [LogBefore("set item type #{id} to default '{@default}'")]
        public async Task SetItemTypeDefaultAsync(int id, bool @default)
        {
            var type = await Db.Set<REFType>().FirstOrDefaultAsync(x => x.Id == id);
            if (type == null)
                throw new InvalidOperationException($"Item type #{id} not found");

            type.Default = @default;
            if (@default)
            {
                var existing = await Db.Set<REFType>().Where(x => x.SubjectId == type.SubjectId && x.Id != type.Id).ToListAsync();
                existing.ForEach(x => x.Default = false);
                Db.Set<REFType>().UpdateRange(existing);
            }
            Db.Set<REFType>().Update(type);
            await Db.SaveChangesAsync();
            Cache.Evict("coreitem-itemtypes");
        }

        [LogBefore("get count of manager achievements")]
        public async Task<int> GetManagerAchievementsCountAsync()
        {
            string? fyStart = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault);
            string? fyEnd = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault);
            DateTime[] fy = Utils.GetFiscalYearRange($"{fyStart}-{fyEnd}");

            int count = 0;
            // what are the staff managers for the current user
            var loggedInIndId = AccountContext.Current.IndividualId;
            if (loggedInIndId < 1)
                return -1;

            var managerLinks = await Db
                .Set<CORIndToInd>()
                .Where(x => x.ChildId == loggedInIndId && x.RoleId == 5)
                .ToListAsync();

            if (managerLinks.Count == 0)
                return -1;

            foreach (var item in managerLinks)
            {
                int currentUserMngrAchs = await Db.Set<CORAchToInd>()
                    .CountAsync(
                        x =>
                        x.IndId == item.ParentId
                        && x.RoleId == 3
                        && (x.Ach.StartDate == null || x.Ach.StartDate <= fy[1])
                        && (x.Ach.EndDate == null || x.Ach.EndDate >= fy[0]));

                count += currentUserMngrAchs;
            }

            return count;
        }

#if false // another version (AuditLog, SECUser exist nowhere): GetAchHistoryAsync is built from AchievementsUtilityService.HistoryAsync.cs
        public async Task<ICollection<CoreItemHistoryModel>> GetAchHistoryAsync(int achId, ICollection<string>? fields = null)
        {
            var list = await Db.Set<AuditLog>()
                .Where(x => x.RowId == achId.ToString() && x.TableName == "COR_Ach")
                .OrderByDescending(x => x.LogDate)
                .ToListAsync();

            var q = from log in list
                    join ind in Db.Set<CORInd>() on log.UserId equals ind.SysUserId into indJn
                    from ind in indJn.DefaultIfEmpty()
                    join usr in Db.Set<SECUser>() on log.UserId equals usr.Id into usrJn
                    from usr in usrJn.DefaultIfEmpty()
                    join sub in Db.Set<REFSubject>() on log.SubjectId equals sub.Id
                    where log.IgnoreMe == false
                    select new CoreItemHistoryModel
                    {
                        ItemId = Convert.ToInt32(log.RowId), // shouldnt be out of int bounds
                        Item = "ach",
                        AccountName = ind != null ? ind.Name : usr.UserName,
                        SubjectName = sub.Name,
                        SubjectCode = sub.ShortCode,
                        Operation = log.Operation,
                        FieldsJson = log.Changes,
                        LogDate = log.LogDate,
                        IsApi = log.ByApi,
                        IsMigration = log.IsMigration,
                    };

            var history = q.ToList();
            var perField = new List<CoreItemHistoryModel>();
            foreach (var item in history)
            {
                #nullable disable
                if (item.SubjectCode == "SEC_User")
                {
                    Dictionary<string, string> keyWords = new Dictionary<string, string>
                    {
                        { "active", "Active"},
                        { "changePassOnLogon", "changePasswordOnLogon" },
                        { "email", "Email" },
                        { "firstName", "First name" },
                        { "lastName", "Last name" },
                        { "nickname", "Nickname" },
                        { "pass", "Password" },
                        { "startDate", "Start date" },
                        { "userName", "User name" }
                    };
                    foreach (var keyWord in keyWords)
                    {
                        item.FieldsJson = item.FieldsJson.Replace(keyWord.Key, keyWord.Value);
                    }
                }

                var fieldsFull = JsonConvert.DeserializeObject<Dictionary<string, object>>(item.FieldsJson);
                // One entry per changed field, so no field of the change set is lost and the field filter sees each one.
                foreach (var jToken in fieldsFull)
                {
                    var entry = new CoreItemHistoryModel();
                    entry.CopyProperties(item);
                    entry.FieldsJson = string.Empty;
                    entry.Field = jToken.Key;
                    if (jToken.Value != null && jToken.Value != System.DBNull.Value)
                        entry.Value = $"{jToken.Value}";
                    else
                        entry.Value = null;
                    perField.Add(entry);
                }
                item.FieldsJson = string.Empty;
                if (fieldsFull.Count == 0)
                    perField.Add(item);
                #nullable restore
            }
            history = perField;

            if (fields != null)
                history = history.Where(x => fields.Contains(x.Field)).ToList();

            return history;
        }
#endif

        public string Assert(Func<bool> assertion)
        {
            ArgumentNullException.ThrowIfNull(assertion);
            return assertion().ToString();
        }

        [LogBefore("set status #{id} to enabled '{enabled}'")]
        public async Task<string?> GetIndNameByAccIdAsync(int id)
        {
            return await Task.FromResult(GetIndNameByAccId(id));
        }

        public string? GetIndNameByAccId(int id)
        {
            return E2M.GetIndNameByAccId(Db, id);
        }

#if false // another version (AIT* tables exist nowhere): the batch members are built from AchievementsUtilityService.DeliverableCountsBatch.cs, .DeliverablesBatch.cs, .EnrichmentData.cs (indicator counts), .IndicatorsBatch.cs, .NoteCountsBatch.cs, .NotesBatch.cs and .DeliverableTargetsBatch.cs
        [LogBefore("get achievement notes batch")]
        public async Task<IReadOnlyDictionary<int, IList<AchNoteItemModel>>> GetAchievementNotesBatchAsync(
            int[] achIds,
            DateTime? since = null,
            int takePerAchievement = 20,
            int skipPerAchievement = 0)
        {
            if (achIds == null || achIds.Length == 0)
                return new Dictionary<int, IList<AchNoteItemModel>>();

            var uniqueAchIds = achIds.Distinct().ToArray();

            var baseQuery = from ind in Db.Set<AITAchievementIndicatorNotes>()
                            join sub in Db.Set<REFSubject>() on ind.SubjectId equals sub.Id
                            where uniqueAchIds.Contains(ind.AchievementIndicatorId)
                            select new
                            {
                                ind.Id,
                                AchievementIndicatorId = ind.AchievementIndicatorId,
                                NoteText = ind.Value,
                                NoteDate = (DateTime?)ind.Time,
                                SubjectCode = sub.ShortCode
                            };

            if (since.HasValue)
            {
                baseQuery = baseQuery.Where(x => x.NoteDate != null && x.NoteDate >= since.Value);
            }

            var rows = await baseQuery
                .OrderByDescending(x => x.NoteDate)
                .ToListAsync();

            var result = new Dictionary<int, IList<AchNoteItemModel>>();
            var seenPerAchievement = new Dictionary<int, int>();

            foreach (var achId in uniqueAchIds)
            {
                result[achId] = new List<AchNoteItemModel>();
            }

            foreach (var row in rows)
            {
                if (!result.TryGetValue(row.AchievementIndicatorId, out var list))
                    continue;

                seenPerAchievement.TryGetValue(row.AchievementIndicatorId, out var seen);
                seenPerAchievement[row.AchievementIndicatorId] = seen + 1;

                if (seen < skipPerAchievement)
                    continue;

                if (list.Count >= takePerAchievement)
                    continue;

                list.Add(new AchNoteItemModel
                {
                    AchId = row.AchievementIndicatorId,
                    Id = row.Id,
                    NoteText = row.NoteText,
                    NoteDate = row.NoteDate,
                    Type = row.SubjectCode
                });
            }

            return result;
        }

        [LogBefore("get achievement note counts batch")]
        public async Task<IReadOnlyDictionary<int, int>> GetAchievementNoteCountsBatchAsync(
            int[] achIds,
            DateTime? since = null)
        {
            if (achIds == null || achIds.Length == 0)
                return new Dictionary<int, int>();

            var uniqueAchIds = achIds.Distinct().ToArray();

            var baseQuery = from ind in Db.Set<AITAchievementIndicatorNotes>()
                            where uniqueAchIds.Contains(ind.AchievementIndicatorId)
                            select ind;

            if (since.HasValue)
            {
                baseQuery = baseQuery.Where(x => x.Time >= since.Value);
            }

            var grouped = await baseQuery
                .GroupBy(x => x.AchievementIndicatorId)
                .Select(g => new
                {
                    AchievementIndicatorId = g.Key,
                    Count = g.Count()
                })
                .ToListAsync();

            var result = new Dictionary<int, int>();

            foreach (var achId in uniqueAchIds)
            {
                result[achId] = 0;
            }

            foreach (var item in grouped)
            {
                result[item.AchievementIndicatorId] = item.Count;
            }

            return result;
        }

        [LogBefore("get achievement indicators batch")]
        public async Task<IReadOnlyDictionary<int, IList<AchIndicatorItemModel>>> GetAchievementIndicatorsBatchAsync(
            int[] achIds,
            int takePerAchievement = 10,
            int skipPerAchievement = 0)
        {
            if (achIds == null || achIds.Length == 0)
                return new Dictionary<int, IList<AchIndicatorItemModel>>();

            var uniqueAchIds = achIds.Distinct().ToArray();

            var rows = await (
                from aind in Db.Set<AITAchievementIndicator>()
                join kind in Db.Set<AITKeyIndicator>() on aind.KeyIndicatorId equals kind.Id into kindGroup
                from kind in kindGroup.DefaultIfEmpty()
                join inProgStat in Db.Set<REFStatus>() on aind.InProgressStatusId equals inProgStat.Id into inProgGroup
                from inProgStat in inProgGroup.DefaultIfEmpty()
                join achiev in Db.Set<AITAchievement>() on aind.AchievementId equals achiev.Id
                where uniqueAchIds.Contains(aind.AchievementId)
                select new
                {
                    aind.Id,
                    aind.AchievementId,
                    aind.Value,
                    aind.Description,
                    aind.OriginalId,
                    aind.OriginalSubjectId,
                    aind.CarryOver,
                    aind.IsAggregate,
                    aind.DueDate,
                    kind.IndType,
                    kind.ProgressCalcType,
                    InProgressStatusColor = inProgStat != null ? inProgStat.Color : null,
                    aind.ProgressStatus
                }
            ).ToListAsync();

            var result = new Dictionary<int, IList<AchIndicatorItemModel>>();

            foreach (var achId in uniqueAchIds)
            {
                result[achId] = new List<AchIndicatorItemModel>();
            }

            var grouped = rows.GroupBy(x => x.AchievementId);

            foreach (var group in grouped)
            {
                var list = result[group.Key];

                var ordered = group
                    .OrderBy(x => x.Id)
                    .Skip(skipPerAchievement)
                    .Take(takePerAchievement);

                foreach (var row in ordered)
                {
                    list.Add(new AchIndicatorItemModel
                    {
                        AchievementId = row.AchievementId,
                        Id = row.Id,
                        Value = row.Value,
                        Description = row.Description,
                        OriginalId = row.OriginalId,
                        OriginalSubjectId = row.OriginalSubjectId,
                        CarryOver = row.CarryOver,
                        IsAggregate = row.IsAggregate,
                        DueDate = row.DueDate,
                        IndType = row.IndType,
                        ProgressCalcType = row.ProgressCalcType,
                        InProgressStatusColor = row.InProgressStatusColor,
                        ProgressStatus = row.ProgressStatus
                    });
                }
            }

            return result;
        }

        [LogBefore("get achievement indicator counts batch")]
        public async Task<IReadOnlyDictionary<int, int>> GetAchievementIndicatorCountsBatchAsync(int[] achIds)
        {
            if (achIds == null || achIds.Length == 0)
                return new Dictionary<int, int>();

            var uniqueAchIds = achIds.Distinct().ToArray();

            var grouped = await Db.Set<AITAchievementIndicator>()
                .Where(x => uniqueAchIds.Contains(x.AchievementId))
                .GroupBy(x => x.AchievementId)
                .Select(g => new
                {
                    AchievementId = g.Key,
                    Count = g.Count()
                })
                .ToListAsync();

            var result = new Dictionary<int, int>();

            foreach (var achId in uniqueAchIds)
            {
                result[achId] = 0;
            }

            foreach (var item in grouped)
            {
                result[item.AchievementId] = item.Count;
            }

            return result;
        }

        [LogBefore("get achievement deliverables batch")]
        public async Task<IReadOnlyDictionary<int, IList<AchDeliverableItemModel>>> GetAchievementDeliverablesBatchAsync(
            int[] achIds,
            int takePerAchievement = 10,
            int takeTargetsPerDeliverable = 5,
            int skipPerAchievement = 0)
        {
            if (achIds == null || achIds.Length == 0)
                return new Dictionary<int, IList<AchDeliverableItemModel>>();

            var uniqueAchIds = achIds.Distinct().ToArray();

            var rows = await (
                from deliverable in Db.Set<AITAchievementDeliverable>()
                join aind in Db.Set<AITAchievementIndicator>() on deliverable.AchievementIndicatorId equals aind.Id
                join inProgStat in Db.Set<REFStatus>() on deliverable.InProgressStatusId equals inProgStat.Id into inProgGroup
                from inProgStat in inProgGroup.DefaultIfEmpty()
                join achiev in Db.Set<AITAchievement>() on aind.AchievementId equals achiev.Id
                where uniqueAchIds.Contains(aind.AchievementId)
                select new
                {
                    deliverable.Id,
                    aind.AchievementId,
                    deliverable.AchievementIndicatorId,
                    deliverable.Value,
                    deliverable.Description,
                    deliverable.OriginalId,
                    deliverable.OriginalSubjectId,
                    deliverable.CarryOver,
                    deliverable.DueDate,
                    deliverable.ProgressStatus,
                    InProgressStatusColor = inProgStat != null ? inProgStat.Color : null,
                    deliverable.AgencyUnit
                }
            ).ToListAsync();

            var result = new Dictionary<int, IList<AchDeliverableItemModel>>();

            foreach (var achId in uniqueAchIds)
            {
                result[achId] = new List<AchDeliverableItemModel>();
            }

            if (rows.Count == 0)
                return result;

            int[] effectiveDeliverableIds;
            {
                var filteredRows = rows
                    .GroupBy(r => r.AchievementId)
                    .SelectMany(g => g.OrderBy(x => x.Id).Skip(skipPerAchievement).Take(takePerAchievement))
                    .ToList();

                effectiveDeliverableIds = filteredRows
                    .Select(x => x.Id)
                    .Distinct()
                    .ToArray();
            }

            var targetsData = await GetDeliverableTargetsBatchAsync(
                Db,
                effectiveDeliverableIds,
                takeTargetsPerDeliverable
            );

            var grouped = rows
                .Where(r => effectiveDeliverableIds.Contains(r.Id))
                .GroupBy(x => x.AchievementId);

            foreach (var group in grouped)
            {
                var list = result[group.Key];

                var ordered = group.OrderBy(x => x.Id).Take(takePerAchievement);

                foreach (var row in ordered)
                {
                    targetsData.TryGetValue(row.Id, out var targetInfo);
                    var targets = targetInfo.Targets ?? new List<AchTargetItemModel>();

                    list.Add(new AchDeliverableItemModel
                    {
                        AchievementId = row.AchievementId,
                        Id = row.Id,
                        AchievementIndicatorId = row.AchievementIndicatorId,
                        Value = row.Value,
                        Description = row.Description,
                        OriginalId = row.OriginalId,
                        OriginalSubjectId = row.OriginalSubjectId,
                        CarryOver = row.CarryOver,
                        DueDate = row.DueDate,
                        ProgressStatus = row.ProgressStatus,
                        InProgressStatusColor = row.InProgressStatusColor,
                        AgencyUnit = row.AgencyUnit,
                        Targets = targets
                    });
                }
            }

            return result;
        }

        [LogBefore("get achievement deliverable counts batch")]
        public async Task<IReadOnlyDictionary<int, int>> GetAchievementDeliverableCountsBatchAsync(int[] achIds)
        {
            if (achIds == null || achIds.Length == 0)
                return new Dictionary<int, int>();

            var uniqueAchIds = achIds.Distinct().ToArray();

            var rows = await (
                from deliverable in Db.Set<AITAchievementDeliverable>()
                join aind in Db.Set<AITAchievementIndicator>() on deliverable.AchievementIndicatorId equals aind.Id
                where uniqueAchIds.Contains(aind.AchievementId)
                select new
                {
                    aind.AchievementId,
                    deliverable.Id
                }
            ).ToListAsync();

            var deliverableIds = rows.Select(x => x.Id).Distinct().ToArray();

            var targetsData = await GetDeliverableTargetsBatchAsync(Db, deliverableIds, int.MaxValue);

            var deliverableTargetCounts = targetsData.ToDictionary(
                kvp => kvp.Key,
                kvp => kvp.Value.TargetCount
            );

            var result = new Dictionary<int, int>();

            foreach (var achId in uniqueAchIds)
            {
                result[achId] = 0;
            }

            var byAch = rows.GroupBy(x => x.AchievementId);

            foreach (var grp in byAch)
            {
                int total = 0;
                foreach (var row in grp)
                {
                    total += 1;
                }

                result[grp.Key] = total;
            }

            return result;
        }

        private async Task<Dictionary<int, (IList<AchTargetItemModel> Targets, int TargetCount)>> GetDeliverableTargetsBatchAsync(
            AttainDbContext db,
            int[] deliverableIds,
            int takePerDeliverable)
        {
            var result = new Dictionary<int, (IList<AchTargetItemModel> Targets, int TargetCount)>();

            var targetRows = await (
                from dtin in db.Set<AITDeliverableTargets>()
                where deliverableIds.Contains(dtin.AchievementDeliverableId)
                select new
                {
                    dtin.Id,
                    dtin.AchievementDeliverableId,
                    dtin.TargetDate,
                    dtin.Description
                }
            ).ToListAsync();

            var grouped = targetRows.GroupBy(x => x.AchievementDeliverableId);

            foreach (var grp in grouped)
            {
                var orderedTargets = grp.OrderBy(x => x.Id);
                var list = orderedTargets
                    .Take(takePerDeliverable)
                    .Select(x => new AchTargetItemModel
                    {
                        AchievementDeliverableId = x.AchievementDeliverableId,
                        Id = x.Id,
                        TargetDate = x.TargetDate,
                        Description = x.Description
                    })
                    .ToList();

                result[grp.Key] = (list, grp.Count());
            }

            return result;
        }
#endif
    }
}
