/*
 * Declares security-scoped data access: security settings for a core item, and filtered IQueryable
 * builders for achievement, individual and note lists and for graphical, matrix and nested views.
 * It also covers access checks, inheritance updates for linking and unlinking, home page counts,
 * and raw query execution. The five query builders with an out counter return a count alongside
 * the query, and their skip and take default to 0 and int.MaxValue.
 */
using Attain.Contract.Dtos;
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Utility;

public interface ISecurityUtilityService : IUtilityService, IServiceWithCache
{
    SecuritySettingsModel GetSecuritySettings(int coreItemId, string coreItemType);
    Task<SecuritySettingsModel> GetSecuritySettingsAsync(int id, string type);

    /// <summary>
    /// When take is left at int.MaxValue, the call sets no practical page limit; counter is an out
    /// value, so the method must assign it before returning.
    /// </summary>
    IQueryable<SqlAchItemDto> AchListQuery(out int counter, FilterModel filter, int skip = 0, int take = int.MaxValue, bool withSecondary = true, bool withDescription = false);
    IQueryable<SqlIndItemDto> IndListQuery(out int counter, FilterModel filter, int skip = 0, int take = int.MaxValue, bool withSecondary = true);

    /// <summary>
    /// level is nullable here but required in AchMatrixQuery.
    /// </summary>
    IQueryable<SqlAchGraphicalItemDto> AchGraphicalQuery(int? level, FilterModel filter, bool withSecondary = true);
    IQueryable<SqlAchGraphicalItemDto> AchMatrixQuery(int level, FilterModel filter, bool withSecondary = true);

    IQueryable<SqlAchNestedItemDto> AchNestedRootsQuery(out int counter, FilterModel filter, int skip = 0, int take = int.MaxValue, bool withSecondary = true, bool forcedL1 = false);
    /// <summary>
    /// Branch queries start from a parentId and take a nullable level, while the root queries page
    /// with skip and take.
    /// </summary>
    IQueryable<SqlAchNestedItemDto> AchNestedBranchQuery(int parentId, int? levels, FilterModel filter, bool withSecondary = true);
    IQueryable<SqlIndNestedItemDto> IndNestedRootsQuery(out int counter, FilterModel filter, int skip = 0, int take = int.MaxValue, bool withSecondary = true);
    IQueryable<SqlIndNestedItemDto> IndNestedBranchQuery(int parentId, int? level, FilterModel filter, bool withSecondary = true);
    /// <summary>
    /// Returns a string query, and SecondaryFilterCount takes a string query, so the output of one
    /// can be passed to the other.
    /// </summary>
    string IndSecondaryFilterQuery(FilterModel filter);
    int SecondaryFilterCount(string query);

    /// <summary>
    /// The params arrays let callers pass any number of ids, for example HasAccessToAchievement(3,
    /// 7), or an existing int array.
    /// </summary>
    bool HasAccessToAchievement(params int[] achIds);
    bool HasAccessToIndividual(params int[] indIds);

    IList<int?> AchUniqueProperties(string columnName, FilterModel filter, bool withSecondary);
    IList<int> AchUniqueSignals(FilterModel filter, bool withSecondary);
    FilterSecondaryActiveOptionsModel DynamicSecondaryFilters(FilterModel filter);

    /// <summary>
    /// correlationId is optional and defaults to null in all four link and unlink updates.
    /// </summary>
    Task LinkAchToAchInheritanceUpdateAsync(int achParentId, int achChildId, string correlationId = null);
    Task UnlinkAchToAchInheritanceUpdateAsync(int achParentId, int achChildId, string correlationId = null);

    Task LinkIndToIndInheritanceUpdateAsync(int indParentId, int indChildId, string correlationId = null);
    Task UnlinkIndToIndInheritanceUpdateAsync(int indParentId, int indChildId, string correlationId = null);

    Task RebuildIndToIndInheritanceAsync();
    Task RebuildAchToAchInheritanceAsync();

    /// <summary>
    /// managerId is nullable and forceRecalc defaults to false.
    /// </summary>
    Task RecalcPeerViewAccessIfNeededAsync(int? managerId, bool forceRecalc = false);

    SqlAchSumDto AchHomeCounts(FilterModel filter);
    SqlAchSumBasicDto AchHomeBasicCounts(FilterModel filter);
    IQueryable<SqlLatestAchItemDto> HomeLatestAch2DegreesQuery(FilterModel filter);
    IQueryable<SqlLatestAchNoteItemDto> HomeLatestNotes2DegreesQuery(FilterModel filter);

    int AchListCount(FilterModel filter);
    SqlIndSumDto IndHomeCounts(FilterModel filter);
    int IndListCount(FilterModel filter);
    int AchNotesCount(FilterModel filter);

    IQueryable<SqlNoteItemDto> AchNotesList(FilterModel filter);
    IQueryable<SqlNoteItemDto> AchNotesQuery(out int counter, FilterModel filter, int skip = 0, int take = int.MaxValue);

    /// <summary>
    /// Takes a SecurityScopeRoot, a filter, a trailing SQL fragment and named parameters, and
    /// returns each row as a read-only dictionary keyed by string.
    /// </summary>
    IReadOnlyList<IReadOnlyDictionary<string, object>> ExecuteScopedQuery(SecurityScopeRoot root, FilterModel filter, string tailSql, IReadOnlyDictionary<string, object> parameters);

    string GenerateDatabaseSchema();

    /// <summary>
    /// Both query calls take raw SQL text and return a QueryResultDto.
    /// </summary>
    QueryResultDto ExecuteQuery(string sqlQuery);
    QueryResultDto ExecuteLogsQuery(string sqlQuery);
}
