/*
 * Builds the filtered individual and note list queries as raw SQL text, runs them through the EF
 * context, and calls the stored procedures that maintain the flattened hierarchy tables.
 * PrepareIndListBaseQuery fills the individuals CTE script with the current individual id, a WHERE
 * clause assembled from several filter builders, and an access type. Callers append a count,
 * statistics, page or hierarchy SELECT that reads FilteredList. The note methods build their own
 * SELECTs over PrepareAchListBaseQuery through ListQuery. The link, unlink and rebuild methods
 * each wrap one procedure call in RunTaskAsync. ExecuteScopedQuery appends any caller SELECT to
 * either base query.
 */
#nullable enable
namespace Attain.Core.Utility;

using Attain.Contract;
using Attain.Contract.Dtos;
using Attain.Contract.Models;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Core.Security;
using Attain.Storage;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService
{
    /// <summary>
    /// Achievements latest notes
    /// </summary>
    public IQueryable<SqlLatestAchNoteItemDto> HomeLatestNotes2DegreesQuery(FilterModel filter)
    {
        string sqlFilter = PrepareAchListBaseQuery(filter, false, "Home2Degrees");
        string sqlQuery = sqlFilter + " " + ReadSqlScript(SecurityScripts.Home.SelectLatestNote).StripSqlComments();

        // ToList runs the query immediately. The returned IQueryable works over the in-memory
        // list, so any later Where or Skip is not sent to the database.
        return Db.Database.SqlQueryRaw<SqlLatestAchNoteItemDto>(sqlQuery).ToList().AsQueryable();
    }

    //------------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Individuals count
    /// </summary>
    public int IndListCount(FilterModel filter)
    {
        // Only FilteredList rows whose ManagerRank is 1 are counted, not every row of the list.
        string sqlQuery = PrepareIndListBaseQuery(filter, true) + " SELECT COUNT(*) FROM FilteredList WHERE ManagerRank = 1";

        // COUNT(*) always yields one row, so First does not fail on an empty list.
        return Db.Database.SqlQueryRaw<int>(sqlQuery).AsEnumerable().First();
    }

    /// <summary>
    /// Individuals home counts (statistics and leads counter)
    /// </summary>
    public SqlIndSumDto IndHomeCounts(FilterModel filter)
    {
        string sqlFilter = PrepareIndListBaseQuery(filter, true);
        string sqlQueryStats = ReadSqlScript(SecurityScripts.Home.Ind).StripSqlComments();
        string sqlQuery = sqlFilter + " " + sqlQueryStats;

        // Takes the first row produced by the Home.Ind statistics script appended to the base
        // query.
        return Db.Database.SqlQueryRaw<SqlIndSumDto>(sqlQuery).AsEnumerable().First();
    }

    //------------------------------------------ Internal ------------------------------------------

    /// <summary>
    /// Individuals list base filter
    /// </summary>
    private string PrepareIndListBaseQuery(FilterModel filter, bool withSecondary)
    {
        // Being an administrator changes two things: the range filter is skipped, and @accessType
        // becomes "Admin".
        bool isAdmin = AccountContext.Current.IsAdmin;
        int indId = AccountContext.Current.IndividualId;

        string cteQuery = ReadSqlScript(SecurityScripts.IndList.Cte).StripSqlComments();
        // This is a plain text replacement, so every "@indId" occurrence in the script becomes the
        // number. The script must therefore not use any longer token that starts with "@indId".
        string replacedCteQuery = cteQuery.Replace("@indId", $"{indId}");

        // A null filter gives no WHERE at all. Otherwise the primary filter always comes first
        // with its leading AND removed, and each later piece begins with " AND". For example,
        // statuses {1,2}, no keywords and an administrator account give "WHERE  i.[StatusId] IN
        // (1,2)" followed by a newline.
        string conditions = filter is null ? "" : $@"WHERE {PrepareIndListPrimaryFilter(filter)} {(withSecondary ? PrepareIndListSecondaryFilter(filter) : "")} {(isAdmin ? "" : PrepareIndListRangeFilter(filter))}{((filter.LinkedIndividualsIds?.Length ?? 0) == 0 ? "" : PrepareLinkedIndividualsFilter(filter))}";

        string sqlFilter = replacedCteQuery.Replace("@conditions", conditions).Replace("@accessType", isAdmin ? "Admin" : "Regular");

        return sqlFilter;
    }

    private string PrepareIndListPrimaryFilter(FilterModel filter)
    {
        // A null or empty Statuses list leads to "AND 1 = 0", so choosing no statuses yields no
        // individuals rather than all of them.
        List<int>? statusIds = filter.Statuses?.Select(s => s.Id).ToList();

        // The text is lower-cased, single quotes are doubled for the SQL literal, and it is split
        // on spaces with empty entries dropped. For example, "O'Neil  Ann" becomes ["o''neil",
        // "ann"].
        string[] words = string.Join(" ", filter.KeywordSearch).ToLower().Replace("'", "''").Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

        StringBuilder sb = new StringBuilder();
        if (statusIds?.Count > 0)
        {
            sb.Append($"AND i.[StatusId] IN ({string.Join(",", statusIds)})");
        }
        else
        {
            sb.Append($"AND 1 = 0");
        }

        if (words.Length > 0)
        {
            // Every word must occur somewhere in "PreferredName-or-FirstName LastName". COALESCE
            // falls back to FirstName when PreferredName is NULL.
            List<string> wordsFullNameSearch = words.Select(w => $"CHARINDEX('{w}', COALESCE(i.PreferredName, i.FirstName) + ' ' + i.LastName) > 0").ToList();
            sb.Append($"AND ({string.Join(" AND ", wordsFullNameSearch)})");
        }

        sb.AppendLine();
        // Removing the first three characters drops the "AND" of the first fragment. This is valid
        // because the first append is always one of the two "AND ..." branches above.
        sb.Remove(0, 3);
        return sb.ToString();
    }

    private string PrepareIndListSecondaryFilter(FilterModel filter)
    {
        StringBuilder sb = new StringBuilder();

        // This is the only secondary option that adds SQL. It keeps individuals with zero
        // CORAchToInd rows of role 3 whose achievement status has [Open] = 1. The subquery
        // correlates on i2i.IndId, so the CTE script must expose the alias i2i.
        if (filter?.SelectedSecondaryFiltersOptionIds != null && filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.IndNoActiveAchievements))
        {
            sb.Append(@"
 AND (
    SELECT COUNT(*) FROM
    CORAchToInd noaA2i
    LEFT JOIN CORAch a ON a.Id = noaA2i.AchId
    JOIN REFStatus achStatusOpen ON achStatusOpen.Id = a.StatusId AND achStatusOpen.[Open] = 1
    WHERE noaA2i.IndId = i2i.IndId AND noaA2i.RoleId = 3) = 0");
        }

        return sb.ToString();
    }

    private string PrepareIndListRangeFilter(FilterModel filter)
    {
        string sqlFilter = "";

        // With a null filter or null RangePoints the result is "AND 1 = 0", which means no
        // individuals for a non-administrator.
        if (filter is not null && filter.RangePoints is not null)
        {
            var selected = filter.RangePoints.Where(x => x.Selected);

            // Selected points map to IndDirection values as follows: 0 to 0, 1 to 1, 2 to 2, and
            // -1 to NULL or 3. Only the first selected point for direction 1 or 2 supplies the
            // depth limit.
            bool hasPeers = selected.Any(x => x.IndDirection == 0);
            int? levelDown = selected.FirstOrDefault(x => x.IndDirection == 1)?.Level;
            int? levelUp = selected.FirstOrDefault(x => x.IndDirection == 2)?.Level;
            bool direction3 = selected.Any(x => x.IndDirection == -1);

            // A null level or a level of -1 means no depth limit. For example, Level 2 gives "AND
            // i2i.IndDegree <= 2".
            Func<int?, string> degreeClause = deg => deg.HasValue && deg.Value != -1
                ? $"AND i2i.IndDegree <= {deg.Value}"
                : "";

            sqlFilter = sqlFilter
                .SqlOrIf(hasPeers, "i2i.IndDirection = 0")
                .SqlOrIf(levelDown, $"i2i.IndDirection = 1 {degreeClause(levelDown)}")
                .SqlOrIf(levelUp, $"i2i.IndDirection = 2 {degreeClause(levelUp)}")
                .SqlOrIf(direction3, "i2i.IndDirection IS NULL OR i2i.IndDirection = 3");
        }

        // Substring(4) drops the first four characters of the accumulated text, so the first
        // SqlOrIf fragment must begin with a four-character connector. The surviving alternatives
        // are wrapped in one parenthesised AND clause.
        return string.IsNullOrWhiteSpace(sqlFilter) ? "AND 1 = 0" : $" AND ({sqlFilter.Substring(4)})";
    }

    private string PrepareLinkedIndividualsFilter(FilterModel filter)
    {
        // The caller adds this filter only when the ids array is non-empty. The values are ints,
        // so they are joined straight into the IN list.
        string idsCsv = string.Join(",", filter.LinkedIndividualsIds!);

        return $" AND i.Id IN ({idsCsv}) ";
    }

    /// <summary>
    /// Any unknown sort id falls back to ascending Id. The Manager* columns must be produced by the
    /// select script that receives this ORDER BY text.
    /// </summary>
    private static string IndSortBy(int sortRef) => sortRef switch
    {
        (int)SortColumnIdentifier.FullNamePreferred => $"i.[LastName] ASC, i.[PreferredName] ASC, i.[FirstName] ASC",
        (int)SortColumnIdentifier.FullNameDescPreferred => $"i.[LastName] DESC, i.[PreferredName] DESC, i.[FirstName] DESC",
        (int)SortColumnIdentifier.ManagerFullNamePreferred => $"ManagerLastName ASC, ManagerPreferredName ASC, ManagerFirstName ASC",
        (int)SortColumnIdentifier.ManagerFullNameDescPreferred => $"ManagerLastName DESC, ManagerPreferredName DESC, ManagerFirstName DESC",
        (int)SortColumnIdentifier.Status => $"i.[StatusId] ASC, i.[ModifiedAt] DESC",
        _ => "i.[Id] ASC"
    };

    private string SelectInd(int skip, int take, string order)
    {
        return ReadSqlScript(SecurityScripts.IndList.Select)
            .StripSqlComments()
            .Replace(@"@skip", $"{skip}")
            .Replace(@"@take", $"{take}")
            .Replace(@"@order", order);
    }

    /// <summary>
    /// The individuals base query, then the hierarchical CTE, then its SELECT are concatenated in
    /// this order, so the hierarchy script reads the base query's FilteredList.
    /// </summary>
    private string PrepareIndNestedQuery(FilterModel filter, bool withSecondary)
    {
        string sqlBaseQuery = PrepareIndListBaseQuery(filter, withSecondary);

        string cteQuery = ReadSqlScript(SecurityScripts.IndHierarchical.Cte).StripSqlComments();
        string selectQuery = ReadSqlScript(SecurityScripts.IndHierarchical.Select).StripSqlComments();

        string sqlFilter = sqlBaseQuery + cteQuery + selectQuery;

        return sqlFilter;
    }

    //------------------------------------------------------------------------------------------------------------------

    public async Task LinkAchToAchInheritanceUpdateAsync(int achParentId, int achChildId, string correlationId = null)
    {
        // When no id is given, a new GUID is generated. The correlation id appears only in
        // RunTaskAsync's log lines.
        correlationId ??= Guid.NewGuid().ToString("D");

        await RunTaskAsync("P_AchToAch_InheritanceUpdateOnLink", correlationId, async () =>
        {
            // The ids are sent as typed Int SqlParameters rather than embedded in the SQL text.
            await Db.Database.ExecuteSqlRawAsync($"exec [dbo].[P_AchToAch_InheritanceUpdateOnLink] @parentAchId, @childAchId;",
                new SqlParameter("@parentAchId", SqlDbType.Int) { Value = achParentId },
                new SqlParameter("@childAchId", SqlDbType.Int) { Value = achChildId }
            );
        });
    }

    public async Task UnlinkAchToAchInheritanceUpdateAsync(int achParentId, int achChildId, string correlationId = null)
    {
        correlationId ??= Guid.NewGuid().ToString("D");

        await RunTaskAsync("P_AchToAch_InheritanceUpdateOnUnlink", correlationId, async () =>
        {
            await Db.Database.ExecuteSqlRawAsync($"exec [dbo].[P_AchToAch_InheritanceUpdateOnUnlink] @parentAchId, @childAchId;",
                new SqlParameter("@parentAchId", SqlDbType.Int) { Value = achParentId },
                new SqlParameter("@childAchId", SqlDbType.Int) { Value = achChildId }
            );
        });
    }

    public async Task LinkIndToIndInheritanceUpdateAsync(int indParentId, int indChildId, string correlationId = null)
    {
        // Stores the id in a new local instead of reassigning the argument, with the same effect
        // as the sibling methods.
        string taskId = correlationId ?? Guid.NewGuid().ToString("D");

        await RunTaskAsync("P_IndToInd_InheritanceUpdateOnLink", taskId, async () =>
        {
            await Db.Database.ExecuteSqlRawAsync($"exec [dbo].[P_IndToInd_InheritanceUpdateOnLink] @parentIndId, @childIndId",
                new SqlParameter("@parentIndId", SqlDbType.Int) { Value = indParentId },
                new SqlParameter("@childIndId", SqlDbType.Int) { Value = indChildId }
            );
        });
    }

    public async Task UnlinkIndToIndInheritanceUpdateAsync(int indParentId, int indChildId, string correlationId = null)
    {
        correlationId ??= Guid.NewGuid().ToString("D");

        await RunTaskAsync("P_IndToInd_InheritanceUpdateOnUnlink", correlationId, async () =>
        {
            await Db.Database.ExecuteSqlRawAsync($"exec [dbo].[P_IndToInd_InheritanceUpdateOnUnlink] @parentIndId, @childIndId;",
                new SqlParameter("@parentIndId", SqlDbType.Int) { Value = indParentId },
                new SqlParameter("@childIndId", SqlDbType.Int) { Value = indChildId }
            );
        });
    }

    public async Task RebuildIndToIndInheritanceAsync()
    {
        string correlationId = Guid.NewGuid().ToString("D");

        await RunTaskAsync("P_IndToInd_InheritanceRebuild", correlationId, async () =>
        {
            // The full rebuild runs first. Peer view access is then rechecked for all managers
            // without forcing, so that step may return straight away.
            await Db.Database.ExecuteSqlRawAsync("exec [dbo].[P_IndToInd_InheritanceRebuild];");
            await Utility.Security.RecalcPeerViewAccessIfNeededAsync(null);
        });
    }

    public async Task RebuildAchToAchInheritanceAsync()
    {
        string correlationId = Guid.NewGuid().ToString("D");

        await RunTaskAsync("P_AchToAch_InheritanceRebuild", correlationId, async () =>
        {
            await Db.Database.ExecuteSqlRawAsync("exec [dbo].[P_AchToAch_InheritanceRebuild];");
        });
    }

    [LogBefore("recalc peer view access for managerId='{managerId}', forceRecalc='{forceRecalc}'.")]
    public async Task RecalcPeerViewAccessIfNeededAsync(int? managerId, bool forceRecalc = false)
    {
        // 1) Skip unless something actually changed
        if (!forceRecalc)
        {
            // Sums the account settings with that InternalRef and Value "1" and the
            // CORIndToIndAccess rows with reason Manager. A sum of 0 means there is nothing to
            // recalculate.
            long anyInsert = Db.Set<Attain.Storage.Entities.AccountSetting>().LongCount(s => s.InternalRef == "security*peer-view-access" && s.Value == "1")
                + Db.Set<Attain.Storage.Entities.CORIndToIndAccess>().LongCount(x => x.Reason == Attain.Contract.Enums.ProxyReason.Manager);
            if (anyInsert <= 0.5)
            {
                return;
            }
        }

        // 2) Which managers are affected?
        int[] managers = managerId is > 0
            ? new[] { managerId.Value }
            : await Db.Set<Attain.Storage.Entities.CORIndToInd>()
                .Where(t => t.RoleId == 5)
                .Select(m => m.ParentId)
                .Distinct()
                .OrderBy(r => r)                  // deterministic order
                .ToArrayAsync();

        // 3) Ensure peer rows exist and recalc once per manager
        foreach (int m in managers)
        {
            // For each manager, peers are synchronised before the recalculation runs. The {0}
            // placeholders are sent as parameters. Each call stands alone, so a failure partway
            // through the loop leaves earlier managers already processed.
            await Db.Database.ExecuteSqlRawAsync(
                "dbo.P_Security_SynchronizePeers @managerId={0};", m);

            await Db.Database.ExecuteSqlRawAsync(
                "exec [dbo].[P_Security_RecalculateAccessPeerView] @peerId = {0}", m);
        }
    }

    /// <summary>
    /// Logs the start, times the action, and logs the end. There is no try/finally, so if the
    /// action throws, the end line is not written and the exception reaches the caller.
    /// </summary>
    private async Task RunTaskAsync(string name, string correlationId, Func<Task> action)
    {
        Log.Info($"[{correlationId}] Synchronous task '{name}' starting.");

        Stopwatch swt = new Stopwatch();
        swt.Start();
        await action();
        swt.Stop();

        Log.Info($"[{correlationId}] Synchronous task '{name}' ended, time='{swt.Elapsed}'.");
    }

    /// <summary>
    /// Returns every matching note with its type title, without paging. A note matches when all
    /// keywords appear in its Title, or all appear in its Description. A note linked to several
    /// listed achievements is returned once per link.
    /// </summary>
    public IQueryable<SqlNoteItemDto> AchNotesList(FilterModel filter)
    {
        List<string> noteKeywordsSearchFullTextCondition = [];
        string[] words = string.Join(" ", filter.KeywordSearch).ToLower().Replace("'", "''").Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0)
        {
            List<string> wordsTitle = words.Select(w => $"CHARINDEX('{w}', n.[Title]) > 0").ToList();
            noteKeywordsSearchFullTextCondition.Add($"({string.Join(" AND ", wordsTitle)})");

            List<string> wordsDescription = words.Select(w => $"CHARINDEX('{w}', n.[Description]) > 0").ToList();
            noteKeywordsSearchFullTextCondition.Add($"({string.Join(" AND ", wordsDescription)})");
        }

        string baseQuery = PrepareAchListBaseQuery(filter, true);
        string sqlQueryData = $@"
{baseQuery} 
 SELECT n.*, t.Title AS TypeTitle FROM CORAchToNote a2n 
 JOIN ListQuery q ON q.AchId = a2n.AchId
 JOIN CORNote n ON n.Id = a2n.NoteId 
 JOIN REFType AS t ON t.Id = n.TypeId";
        if (noteKeywordsSearchFullTextCondition.Count > 0)
        {
            sqlQueryData += " WHERE " + String.Join(" OR ", noteKeywordsSearchFullTextCondition);
        }

        return Db.Database.SqlQueryRaw<SqlNoteItemDto>(sqlQueryData).ToList().AsQueryable();
    }

    /// <summary>
    /// Uses the same keyword rule as AchNotesList but counts DISTINCT note ids, so a note linked to
    /// several listed achievements is counted once.
    /// </summary>
    public int AchNotesCount(FilterModel filter)
    {
        List<string> noteKeywordsSearchFullTextCondition = [];
        string[] words = string.Join(" ", filter.KeywordSearch).ToLower().Replace("'", "''").Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0)
        {
            List<string> wordsTitle = words.Select(w => $"CHARINDEX('{w}', n.[Title]) > 0").ToList();
            noteKeywordsSearchFullTextCondition.Add($"({string.Join(" AND ", wordsTitle)})");

            List<string> wordsDescription = words.Select(w => $"CHARINDEX('{w}', n.[Description]) > 0").ToList();
            noteKeywordsSearchFullTextCondition.Add($"({string.Join(" AND ", wordsDescription)})");
        }

        string baseQuery = PrepareAchListBaseQuery(filter, true);
        string sqlQueryCounter = $@"
{baseQuery}
 SELECT COUNT(DISTINCT n.Id) FROM CORAchToNote a2n
 JOIN ListQuery q ON q.AchId = a2n.AchId
 JOIN CORNote n ON n.Id = a2n.NoteId";
        if (noteKeywordsSearchFullTextCondition.Count > 0)
        {
            sqlQueryCounter += " WHERE " + String.Join(" OR ", noteKeywordsSearchFullTextCondition);
        }

        return Db.Database.SqlQueryRaw<int>(sqlQueryCounter).AsEnumerable().First();
    }

    /// <summary>
    /// Same Title-or-Description keyword rule, returned as a clause that starts with "AND" so it
    /// can follow an existing WHERE. No words gives an empty string.
    /// </summary>
    private static string BuildNotesKeywordClause(FilterModel filter)
    {
        string[] words = string.Join(" ", filter.KeywordSearch ?? string.Empty)
                               .ToLower()
                               .Replace("'", "''")
                               .Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

        if (words.Length == 0) return string.Empty;

        var wordsTitle = words.Select(w => $"CHARINDEX('{w}', n.[Title]) > 0").ToList();
        var wordsDesc = words.Select(w => $"CHARINDEX('{w}', n.[Description]) > 0").ToList();

        return "AND ("
               + "(" + string.Join(" AND ", wordsTitle) + ")"
               + " OR "
               + "(" + string.Join(" AND ", wordsDesc) + ")"
               + ")";
    }

    private string SelectNot(int skip, int take, string order, string keywordsConditions)
    {
        return ReadSqlScript(SecurityScripts.NotesList.Select)
            .StripSqlComments()
            .Replace(@"@skip", $"{skip}")
            .Replace(@"@take", $"{take}")
            .Replace(@"@order", order)
            .Replace(@"@keywordsConditions", keywordsConditions);
    }

    /// <summary>
    /// Counts each linked note once, then applies the keyword clause after the IN condition.
    /// </summary>
    private static string SelectNotesCountQuery(string keywordsConditions)
    {
        return @$"
SELECT COUNT(*) FROM CORNote n
WHERE n.Id IN
(
    SELECT DISTINCT a2n.NoteId
    FROM ListQuery q
    JOIN CORAchToNote a2n ON a2n.AchId = q.AchId
)
{keywordsConditions}";
    }

    /// <summary>
    /// Returns one page of notes, newest ModifiedAt first, and outputs the total. The total is
    /// computed only when skip is 0; on later pages counter is 0, so callers must keep the first
    /// page's total.
    /// </summary>
    public IQueryable<SqlNoteItemDto> AchNotesQuery(out int counter, FilterModel filter, int skip = 0, int take = Int32.MaxValue)
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        string internalLogs = "";

        IQueryable<SqlNoteItemDto> result = null;

        string baseQuery = PrepareAchListBaseQuery(filter, true);
        string keywordsConditions = BuildNotesKeywordClause(filter);

        Task taskResult = Task.Run(() =>
        {
            var swResult = new Stopwatch();
            swResult.Start();

            string sqlQueryDataScopedWithParticipants = $"{baseQuery} {SelectNot(skip, take, "n.[ModifiedAt] DESC", keywordsConditions)}";

            result = Db.Database.SqlQueryRaw<SqlNoteItemDto>(sqlQueryDataScopedWithParticipants).ToList().AsQueryable();

            internalLogs += $"AchNotesQuery[List]: {swResult.ElapsedMilliseconds} ms; ";
            swResult.Stop();
        });

        // The list task finishes before the count task starts, so the two queries never run at the
        // same time on the shared DbContext, which does not allow concurrent operations.
        // Exceptions surface wrapped in an AggregateException.
        taskResult.Wait();

        int count = 0;
        Task taskCount = Task.Run(() =>
        {
            var swCount = new Stopwatch();
            swCount.Start();

            if (skip == 0) // no need to recount
            {
                string scopedCountSql = $"{baseQuery} {SelectNotesCountQuery(keywordsConditions)}";

                count = Db.Database.SqlQueryRaw<int>(scopedCountSql).AsEnumerable().First();
            }

            internalLogs += $"AchNotesQuery[Count]: {swCount.ElapsedMilliseconds} ms; ";
            swCount.Stop();
        });

        Task.WaitAll(taskResult, taskCount);

        // Copies the value from the local, because an out parameter cannot be captured by the
        // lambda above.
        counter = count;

        internalLogs += $"AchNotesQuery[End]: {sw.ElapsedMilliseconds} ms; ";
        sw.Stop();
        Log.Info(internalLogs);

        return result;
    }

    /// <summary>
    /// Appends the caller's SELECT to the chosen base query and runs it on the EF connection.
    /// Columns come back as case-insensitive dictionaries, with DBNull mapped to null. A repeated
    /// column name keeps the last value read.
    /// </summary>
    public IReadOnlyList<IReadOnlyDictionary<string, object?>> ExecuteScopedQuery(
        SecurityScopeRoot root,
        FilterModel filter,
        string tailSql,
        IReadOnlyDictionary<string, object?> parameters)
    {
        ArgumentNullException.ThrowIfNull(filter);
        ArgumentNullException.ThrowIfNull(parameters);

        if (string.IsNullOrWhiteSpace(tailSql))
        {
            throw new ArgumentException("A tail SELECT is required.", nameof(tailSql));
        }

        string baseSql = root switch
        {
            SecurityScopeRoot.Achievements => PrepareAchListBaseQuery(filter, withSecondary: false),
            SecurityScopeRoot.Individuals => PrepareIndListBaseQuery(filter, withSecondary: false),
            _ => throw new ArgumentOutOfRangeException(nameof(root))
        };

        string finalSql = baseSql + "\n" + tailSql;

        var conn = Db.Database.GetDbConnection();
        var shouldClose = false;

        // The connection is opened only when it is closed, and shouldClose makes sure only a
        // connection opened here is closed again.
        if (conn.State != ConnectionState.Open)
        {
            Db.Database.OpenConnection();
            shouldClose = true;
        }

        try
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = finalSql;
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = ScopedQueryTimeoutSeconds;

            // Enlist in ambient EF transaction if one exists
            cmd.Transaction = Db.Database.CurrentTransaction?.GetDbTransaction();

            foreach (var (name, value) in parameters)
            {
                var p = cmd.CreateParameter();
                // Names are used exactly as given, so any prefix the tail SQL expects must already
                // be part of the key.
                p.ParameterName = name;
                p.Value = value ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }

            var rows = new List<IReadOnlyDictionary<string, object?>>();
            using var reader = cmd.ExecuteReader(CommandBehavior.Default);
            while (reader.Read())
            {
                var dict = new Dictionary<string, object?>(reader.FieldCount, StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    dict[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }

                rows.Add(dict);
            }

            return rows;
        }
        finally
        {
            if (shouldClose)
            {
                Db.Database.CloseConnection();
            }
        }
    }
}
