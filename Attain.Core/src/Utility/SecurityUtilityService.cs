using Attain.Contract.Dtos;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Core.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using System.Text;

namespace Attain.Core.Utility
{
    public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService
    {
        #region Private tasks
        private string PrepareAchGraphicalIndQuery(FilterModel filter, bool withSecondary)
        {
            var listQuery = PrepareAchListBaseQuery(filter, withSecondary);

            var cte = PrepareAchHierarchicalCte();
            var hql = ReadSqlScript(SecurityScripts.AchHierarchical.SelectInd).StripSqlComments();

            return $"{listQuery}{cte}{hql}";
        }

        private string PrepareAchMatrixQuery(FilterModel filter, bool withSecondary)
        {
            var listQuery = PrepareAchListBaseQuery(filter, withSecondary);

            var cte = PrepareAchHierarchicalCte();
            var hql = ReadSqlScript(SecurityScripts.AchHierarchical.SelectAch2).StripSqlComments();

            return $"{listQuery}{cte}{hql}";
        }

        private string PrepareAchNestedQuery(FilterModel filter, bool withSecondary, bool forcedL1 = false)
        {
            var listQuery = PrepareAchListBaseQuery(filter, withSecondary);

            var cte = PrepareAchHierarchicalCte(forcedL1);
            var hql = ReadSqlScript(SecurityScripts.AchHierarchical.SelectAch1).StripSqlComments();

            return $"{listQuery}{cte}{hql}";
        }
        #endregion

        private IConfigurationSection ConnectionStrings { get; set; }

        public SecurityUtilityService(CoreDependencies coreDependencies, IConfiguration configuration)
            : base(coreDependencies)
        {            
            ConnectionStrings = configuration.GetSection("ConnectionStrings");
        }

        private string ReadSqlScript(string resourceName)
        {
            return EmbResourceReader.FromAssemblyOf<SecurityUtilityService>(resourceName);
        }

        private Task<long> DoWorkAsync(Action<Stopwatch> action, string label, StringBuilder output = null)
        {
            ArgumentNullException.ThrowIfNull(action);
            return Task.Run(() =>
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                action(stopwatch);
                stopwatch.Stop();
                output?.Append($"{label}: {stopwatch.ElapsedMilliseconds} ms; ");
                return stopwatch.ElapsedMilliseconds;
            });
        }

        #region Common methods
        [Contract.Aspects.LogBefore("check access to achievements for specified identifiers")]
        public bool HasAccessToAchievement(params int[] achIds)
        {
            // if it is administrator
            if (AccountContext.Current.IsAdmin)
            {
                return true;
            }

            // get the query part to filter roots
            var listQuery = PrepareAchListBaseQuery(null, false);
            var query =
                $@"{listQuery}
SELECT SUM(cnt) FROM
(
	SELECT COUNT(*) as cnt FROM IndHierarchyAccess WHERE AchId IN ({string.Join(",", achIds)})
	UNION ALL
	SELECT COUNT(*) as cnt FROM AchHierarchyAccess WHERE AchId IN ({string.Join(",", achIds)})
) t";

            return Db.Database.SqlQueryRaw<int>(query).AsEnumerable().First() > 0;
        }

        /// <summary>
        /// Distinct values for a given column on the selected achievements
        /// </summary>
        public IList<int?> AchUniqueProperties(string columnName, FilterModel filter, bool withSecondary)
        {
            // get the query part to filter roots
            var listQuery = PrepareAchListBaseQuery(filter, withSecondary);
            listQuery += $@"
SELECT DISTINCT a.[{columnName?.Replace("]", "]]")}] FROM FilteredList
JOIN CORAch AS a ON AchId = a.Id
WHERE IndRank = 1";

            return Db.Database.SqlQueryRaw<int?>(listQuery).ToList();
        }

        /// <summary>
        /// Distinct signal ids on the selected achievements
        /// </summary>
        public IList<int> AchUniqueSignals(FilterModel filter, bool withSecondary)
        {
            // get the query part to filter roots
            string listQuery = PrepareAchListBaseQuery(filter, withSecondary);
            listQuery += $@"
SELECT DISTINCT a2s.SignalId
FROM FilteredList
JOIN CORAch AS a ON FilteredList.AchId = a.Id
JOIN CORAchToSignal AS a2s ON a2s.AchId = a.Id
WHERE IndRank = 1";

            return Db.Database.SqlQueryRaw<int>(listQuery).ToList();
        }
        #endregion

        #region ACHIEVEMENT
        /// <summary>
        /// The list of achievement ordered based on the specified request and paged by skip and take
        /// </summary>
        public IQueryable<SqlAchItemDto> AchListQuery(out int counter, FilterModel filter, int skip = 0, int take = int.MaxValue, bool withSecondary = true, bool withDescription = false)
        {
            var totalStopwatch = new Stopwatch();
            totalStopwatch.Start();
            var internalLogs = "";
            IQueryable<SqlAchItemDto> result = null;
            var indId = AccountContext.Current.IndividualId;
            var baseQuery = PrepareAchListBaseQuery(filter, withSecondary);

            #region Without more Additionals

            var taskList = Task.Run(() =>
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var sortBy = AchSortBy(filter.SortOption?.InternalRef ?? 123);
                var selectListQuery = $"{baseQuery} {SelectAch(skip, take, sortBy, indId, withDescription)}";
                result = Db.Database.SqlQueryRaw<SqlAchItemDto>(selectListQuery).ToList().AsQueryable();
                internalLogs += $"AchListQuery[List]: {stopwatch.ElapsedMilliseconds} ms; ";
                stopwatch.Stop();
            });

            taskList.Wait();
            var count = 0;
            var taskCount = Task.Run(() =>
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                if (skip == 0)
                {
                    var countQuery = $"{baseQuery} {SelectAchListCountQuery}";
                    count = Db.Database.SqlQueryRaw<int>(countQuery).AsEnumerable().First();
                }
                internalLogs += $"AchListQuery[Count]: {stopwatch.ElapsedMilliseconds} ms; ";
                stopwatch.Stop();
            });

            Task.WaitAll(taskList, taskCount);
            counter = count;
            #endregion

            totalStopwatch.Stop();
            internalLogs += $"AchListQuery[End]: {totalStopwatch.ElapsedMilliseconds} ms; ";
            Log.Info(internalLogs);
            return result;
        }

        /// <summary>
        /// The list of individual ordered based on the specified request and paged by skip and take
        /// </summary>
        public IQueryable<SqlIndItemDto> IndListQuery(out int counter, FilterModel filter, int skip = 0, int take = int.MaxValue, bool withSecondary = true)
        {
            var totalStopwatch = new Stopwatch();
            totalStopwatch.Start();
            var internalLogs = "";
            IQueryable<SqlIndItemDto> result = null;
            var baseQuery = PrepareIndListBaseQuery(filter, withSecondary);

            #region Without more Additionals

            var taskList = Task.Run(() =>
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var sortBy = IndSortBy(filter.SortOption?.InternalRef ?? 123);
                var selectListQuery = $"{baseQuery} {SelectInd(skip, take, sortBy)}";
                result = Db.Database.SqlQueryRaw<SqlIndItemDto>(selectListQuery).ToList().AsQueryable();
                internalLogs += $"IndListQuery[List]: {stopwatch.ElapsedMilliseconds} ms; ";
                stopwatch.Stop();
            });

            taskList.Wait();
            var count = 0;
            var taskCount = Task.Run(() =>
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                if (skip == 0)
                {
                    var countQuery = $@"{baseQuery} SELECT COUNT(*) FROM FilteredList WHERE ManagerRank = 1";
                    count = Db.Database.SqlQueryRaw<int>(countQuery).AsEnumerable().First();
                }
                internalLogs += $"IndListQuery[Count]: {stopwatch.ElapsedMilliseconds} ms; ";
                stopwatch.Stop();
            });

            Task.WaitAll(taskList, taskCount);
            counter = count;
            #endregion


            totalStopwatch.Stop();
            internalLogs += $"IndListQuery[End]: {totalStopwatch.ElapsedMilliseconds} ms; ";
            Log.Info(internalLogs);
            return result;
        }

        /// <summary>
        /// The nested list of roots achievement ordered based on the specified request and paged by skip and take
        /// </summary>
        public IQueryable<SqlAchNestedItemDto> AchNestedRootsQuery(out int counter, FilterModel filter, int skip = 0, int take = int.MaxValue, bool withSecondary = true, bool forcedL1 = false)
        {
            var totalStopwatch = new Stopwatch();
            totalStopwatch.Start();
            var internalLogs = "";
            IQueryable<SqlAchNestedItemDto> result = null;
            var indId = AccountContext.Current.IndividualId;
            var baseQuery = PrepareAchListBaseQuery(filter, withSecondary);
            var nestedQuery = PrepareAchNestedQuery(filter, withSecondary, forcedL1);

            #region Without more Additionals

            var taskList = Task.Run(() =>
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var sortBy = AchSortBy(filter.SortOption?.InternalRef ?? 123);
                var selectListQuery = nestedQuery.Replace("@skip", $"{skip}").Replace("@take", $"{take}").Replace("@parentId", "0")
                    .Replace("@degree", "0")
                    .Replace("@extraColumns", "")
                    .Replace("@order", $"ORDER BY {sortBy}").Replace("@SourceName", "RootsData")
                    .Replace("@indId", indId.ToString());
                result = Db.Database.SqlQueryRaw<SqlAchNestedItemDto>(selectListQuery).ToList().AsQueryable();
                internalLogs += $"AchNestedQuery[List]: {stopwatch.ElapsedMilliseconds} ms; ";
                stopwatch.Stop();
            });

            taskList.Wait();
            var count = 0;
            var taskCount = Task.Run(() =>
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var countSql = forcedL1 ? SelectAchNestedForcedL1CountQuery : SelectAchListCountQuery;
                var countQuery = $"{baseQuery} {countSql}";
                count = Db.Database.SqlQueryRaw<int>(countQuery).AsEnumerable().First();
                internalLogs += $"AchNestedQuery[Count]: {stopwatch.ElapsedMilliseconds} ms; ";
                stopwatch.Stop();
            });

            Task.WaitAll(taskList, taskCount);
            counter = count;
            #endregion


            totalStopwatch.Stop();
            internalLogs += $"AchNestedQuery[End]: {totalStopwatch.ElapsedMilliseconds} ms; ";
            Log.Info(internalLogs);
            return result;
        }

        /// <summary>
        /// The graph list of achievement ordered based on the specified request and up to specified degree
        /// </summary>
        public IQueryable<SqlAchGraphicalItemDto> AchGraphicalQuery(int? level, FilterModel filter, bool withSecondary = true)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var internalLogs = "";
            var indId = AccountContext.Current.IndividualId;

            string TransformQuery(string q) => q.Replace("@skip", "0").Replace("@take", "9999").Replace("@parentId", "0")
                .Replace("@degree", level?.ToString() ?? "3")
                .Replace("@extraColumns", "")
                .Replace("@order", "ORDER BY a.Id").Replace("@indId", indId.ToString()).Replace("@SourceName", "RootsData");

            var query = TransformQuery(PrepareAchGraphicalQuery(filter, withSecondary));
            var achs = Db.Database.SqlQueryRaw<SqlAchGraphicalItemDto>(query).ToList();

            var queryInd = TransformQuery(PrepareAchGraphicalIndQuery(filter, withSecondary));
            var inds = Db.Database.SqlQueryRaw<SqlIndGraphicalItemDto>(queryInd).ToList()
                .Select(i => new SqlAchGraphicalItemDto
                {
                    Id = i.Id,
                    Title = i.Title,
                    DirectParentId = i.DirectParentId,
                    Secured = i.Secured,
                    Filtered = i.Filtered,
                    StatusColor = i.StatusColor,
                    StatusId = i.StatusId,
                    StatusOpen = i.StatusOpen,
                    Type = i.Type
                });

            internalLogs += $"AchGraphicalQuery[End]: {stopwatch.ElapsedMilliseconds} ms; ";
            stopwatch.Stop();
            Log.Info(internalLogs);
            return achs.Concat(inds).ToList().AsQueryable();
        }

        /// <summary>
        /// The matrix list of achievement ordered based on the specified request and up to specified degree
        /// </summary>
        public IQueryable<SqlAchGraphicalItemDto> AchMatrixQuery(int level, FilterModel filter, bool withSecondary = true)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var internalLogs = "";
            var indId = AccountContext.Current.IndividualId;
            var query = PrepareAchNestedQuery(filter, withSecondary);
            var sortBy = AchSortBy(filter.SortOption?.InternalRef ?? 123);

            var selectQuery = query
                .Replace("@skip", "0")
                .Replace("@take", "9999")
                .Replace("@parentId", "0")
                .Replace("@degree", level.ToString())
                .Replace("@extraColumns", "")
                .Replace("@order", $"ORDER BY {sortBy}")
                .Replace("@SourceName", "RootsData")
                .Replace("@indId", indId.ToString());
            var items = Db.Database.SqlQueryRaw<SqlAchGraphicalItemDto>(selectQuery).ToList().AsQueryable();

            internalLogs += $"AchMatrixQuery[End]: {stopwatch.ElapsedMilliseconds} ms; ";
            stopwatch.Stop();
            Log.Info(internalLogs);
            return items;
        }

        /// <summary>
        /// The nested list of specified achievement's level +1 ordered based on the specified request
        /// </summary>
        public IQueryable<SqlAchNestedItemDto> AchNestedBranchQuery(int parentId, int? level, FilterModel filter, bool withSecondary = true)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var internalLogs = "";
            var indId = AccountContext.Current.IndividualId;
            var query = PrepareAchNestedQuery(filter, withSecondary);
            var sortBy = AchSortBy(filter.SortOption?.InternalRef ?? 123);

            var selectQuery = query
                .Replace("@skip", "0")
                .Replace("@take", "9999")
                .Replace("@parentId", $"{parentId}")
                .Replace("@degree", $"{level ?? 999}")
                .Replace("@extraColumns", "")
                .Replace("@order", $"ORDER BY {sortBy}")
                .Replace("@SourceName", "BranchData")
                .Replace("@indId", indId.ToString());
            var items = Db.Database.SqlQueryRaw<SqlAchNestedItemDto>(selectQuery).ToList().AsQueryable();

            internalLogs += $"AchNestedNextLevelsQuery[End]: {stopwatch.ElapsedMilliseconds} ms; ";
            stopwatch.Stop();
            Log.Info(internalLogs);
            return items;
        }
        #endregion

        #region INDIVIDUAL
        /// <summary>
        /// The nested list of roots individual ordered based on the specified request and paged by skip and take
        /// </summary>
        public IQueryable<SqlIndNestedItemDto> IndNestedRootsQuery(out int counter, FilterModel filter, int skip = 0, int take = int.MaxValue, bool withSecondary = true)
        {
            var totalStopwatch = new Stopwatch();
            totalStopwatch.Start();
            var internalLogs = "";
            var indId = AccountContext.Current.IndividualId;
            IQueryable<SqlIndNestedItemDto> result = null;
            var baseQuery = PrepareIndListBaseQuery(filter, withSecondary);
            var nestedQuery = PrepareIndNestedQuery(filter, withSecondary);

            #region Without more Additionals

            var taskList = Task.Run(() =>
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var sortBy = IndSortBy(filter?.SortOption?.InternalRef ?? 123);
                var selectListQuery = nestedQuery.Replace("@skip", $"{skip}").Replace("@take", $"{take}").Replace("@parentId", "0")
                    .Replace("@degree", "0")
                    .Replace("@extraColumns", "")
                    .Replace("@order", $"ORDER BY {sortBy}").Replace("@SourceName", "RootsData")
                    .Replace("@indId", indId.ToString());
                result = Db.Database.SqlQueryRaw<SqlIndNestedItemDto>(selectListQuery).ToList().AsQueryable();
                internalLogs += $"IndNestedQuery[List]: {stopwatch.ElapsedMilliseconds} ms; ";
                stopwatch.Stop();
            });

            taskList.Wait();
            var count = 0;
            var taskCount = Task.Run(() =>
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var countQuery = $@"{baseQuery} SELECT COUNT(*) FROM FilteredList WHERE ManagerRank = 1";
                count = Db.Database.SqlQueryRaw<int>(countQuery).AsEnumerable().First();
                internalLogs += $"IndNestedQuery[Count]: {stopwatch.ElapsedMilliseconds} ms; ";
                stopwatch.Stop();
            });

            Task.WaitAll(taskList, taskCount);
            counter = count;
            #endregion

            totalStopwatch.Stop();
            internalLogs += $"IndNestedQuery[End]: {totalStopwatch.ElapsedMilliseconds} ms; ";
            Log.Info(internalLogs);
            return result;
        }

        /// <summary>
        /// The nested list of specified achievement's individuals one level +1 ordered based on the specified request
        /// </summary>
        public IQueryable<SqlIndNestedItemDto> IndNestedBranchQuery(int parentId, int? level, FilterModel filter, bool withSecondary = true)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var internalLogs = "";
            var indId = AccountContext.Current.IndividualId;
            var query = PrepareIndNestedQuery(filter, withSecondary);
            var sortBy = IndSortBy(filter?.SortOption?.InternalRef ?? 123);

            var selectQuery = query
                .Replace("@skip", "0")
                .Replace("@take", "9999")
                .Replace("@parentId", $"{parentId}")
                .Replace("@degree", $"{level ?? 999}")
                .Replace("@extraColumns", "")
                .Replace("@order", $"ORDER BY {sortBy}")
                .Replace("@SourceName", "BranchData")
                .Replace("@indId", indId.ToString());
            var items = Db.Database.SqlQueryRaw<SqlIndNestedItemDto>(selectQuery).ToList().AsQueryable();

            internalLogs += $"IndNestedNextLevelsQuery[End]: {stopwatch.ElapsedMilliseconds} ms; ";
            stopwatch.Stop();
            Log.Info(internalLogs);
            return items;
        }
        #endregion

        #region Home
        public SqlAchSumDto AchHomeCounts(FilterModel filter)
        {
            var listQuery = PrepareAchListBaseQuery(filter, false);
            var hql = ReadSqlScript(SecurityScripts.Home.Ach).StripSqlComments();
            var query = $"{listQuery} {hql}";
            return Db.Database.SqlQueryRaw<SqlAchSumDto>(query).AsEnumerable().First();
        }

        public SqlAchSumBasicDto AchHomeBasicCounts(FilterModel filter)
        {
            var listQuery = PrepareAchListBaseQuery(filter, false);
            var hql = ReadSqlScript(SecurityScripts.Home.AchBasic).StripSqlComments();
            var query = $"{listQuery} {hql}";
            return Db.Database.SqlQueryRaw<SqlAchSumBasicDto>(query).AsEnumerable().First();
        }

        public IQueryable<SqlLatestAchItemDto> HomeLatestAch2DegreesQuery(FilterModel filter)
        {
            var query = $"{PrepareAchListBaseQuery(filter, false, queryType: "Home2Degrees")} {ReadSqlScript(SecurityScripts.Home.SelectLatestAch).StripSqlComments()}";
            return Db.Database.SqlQueryRaw<SqlLatestAchItemDto>(query).ToList().AsQueryable();
        }
        #endregion
    }
}
