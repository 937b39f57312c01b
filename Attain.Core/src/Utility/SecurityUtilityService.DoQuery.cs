/*
 * Runs a tail query over the filtered-list base query of the security service. The tail is
 * written between "SQL+" and "SQL-" markers; its @joins and @achOverdue placeholders take no extra
 * text and @condition takes an always-true condition, since the base query already holds the
 * joins and conditions of the filter. Named values are passed as command parameters. With
 * missingSchemaErrorReturnsEmpty, a query that the database rejects gives no rows.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Utility
{
    public partial class SecurityUtilityService
    {
        private IEnumerable<T> DoQueryFilter<T>(string baseQuery, string tailTemplate, bool missingSchemaErrorReturnsEmpty = true,
            int? commandTimeout = null, IDictionary<string, object> paramsObjects = null)
        {
            var sql = $"{baseQuery}\n{PrepareQueryTail(tailTemplate)}";
            var parameters = (paramsObjects ?? new Dictionary<string, object>())
                .Select(p => (object)new SqlParameter("@" + p.Key.TrimStart('@'), p.Value ?? DBNull.Value))
                .ToArray();

            var previousTimeout = Db.Database.GetCommandTimeout();
            try
            {
                if (commandTimeout.HasValue)
                {
                    Db.Database.SetCommandTimeout(commandTimeout.Value);
                }
                return Db.Database.SqlQueryRaw<T>(sql, parameters).ToList();
            }
            catch (DbException ex) when (missingSchemaErrorReturnsEmpty)
            {
                Log.Error($"{nameof(DoQueryFilter)}<{typeof(T).Name}> returned no rows: {ex.Message}");
                return [];
            }
            finally
            {
                Db.Database.SetCommandTimeout(previousTimeout);
            }
        }

        private T[] DoQueryEntities<T>(string baseQuery, string tailTemplate, int? commandTimeout = null)
        {
            return DoQueryFilter<T>(baseQuery, tailTemplate, missingSchemaErrorReturnsEmpty: false, commandTimeout: commandTimeout).ToArray();
        }

        private static string PrepareQueryTail(string tailTemplate)
        {
            var tail = tailTemplate ?? "";
            var start = tail.IndexOf("SQL+", StringComparison.Ordinal);
            var end = tail.LastIndexOf("SQL-", StringComparison.Ordinal);
            if (start >= 0 && end > start)
            {
                tail = tail.Substring(start + 4, end - start - 4);
            }

            return ReplaceSqlPlaceholders(tail, new Dictionary<string, string>
            {
                ["joins"] = "",
                ["condition"] = "1 = 1",
                ["achOverdue"] = ""
            });
        }
    }
}
