using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Attain.Contract;
using Microsoft.Data.SqlClient;

namespace Attain.Core.Utility;

static class DbQueryHelper
{
    const int QueryTimeoutSeconds = 30;

    // Database user the read-only connections execute as by default.
    internal const string ReadOnlyDatabaseUser = "SPDBAI";

    // Connection string keyword naming the database user a read-only connection impersonates.
    // It is removed before the connection string reaches SqlClient.
    internal const string ReaderIdentityKeyword = "Reader Identity";

    // Name the read-only connections show up under in SQL Server session monitoring.
    internal const string ReadOnlyApplicationName = "Attain-AI-ReadOnly";

    static readonly string[] ForbiddenKeywords =
    [
        "INSERT", "UPDATE", "DELETE", "DROP", "TRUNCATE", "ALTER", "CREATE",
        "EXEC", "EXECUTE", "SP_", "XP_", "GRANT", "REVOKE", "BACKUP", "RESTORE",
        "SHUTDOWN", "RECONFIGURE", "INTO", "MERGE", "OPENROWSET", "OPENDATASOURCE", "BULK",
        "REVERT", "SETUSER"
    ];

    internal static void ValidateReadOnlyQuery(string sqlQuery)
    {
        if (string.IsNullOrWhiteSpace(sqlQuery))
        {
            throw new ArgumentException("Query cannot be empty.", nameof(sqlQuery));
        }

        // Strip out comments and string literals before validating, so keywords
        // appearing only inside a comment or string value do not trip the check.
        var stripped = StripCommentsAndLiterals(sqlQuery);

        var upper = stripped.ToUpperInvariant().Trim();

        // A query must start as a read-only statement, checked after comments and string literals
        // are removed.
        if (!upper.StartsWith("SELECT", StringComparison.Ordinal)
            && !upper.StartsWith("WITH", StringComparison.Ordinal))
        {
            throw new InvalidOperationException("Query must start with SELECT or WITH. Only read-only queries are allowed.");
        }

        // Use word-boundary matching (\b) so forbidden keywords must appear as whole tokens,
        // not as substrings of column names like LAST_UPDATED or Update_At.
        foreach (var keyword in ForbiddenKeywords)
        {
            var pattern = $@"\b{Regex.Escape(keyword)}\b";
            if (Regex.IsMatch(upper, pattern, RegexOptions.IgnoreCase))
            {
                throw new InvalidOperationException($"Query contains forbidden keyword: {keyword}. Only SELECT queries are allowed.");
            }
        }

        RejectProtectedData(stripped);

        // Semicolons would allow more than one statement.
        if (sqlQuery.Contains(';'))
        {
            throw new InvalidOperationException("Multiple statements are not allowed. Remove semicolons from your query.");
        }
    }

    // Reads the text the way SQL Server does: quotes inside a bracketed or double-quoted name do not
    // start a literal, comment markers inside a literal or name do not start a comment, and block
    // comments nest. Comments become a space, literals become '' and names are kept as written.
    static string StripCommentsAndLiterals(string sql)
    {
        var result = new System.Text.StringBuilder(sql.Length);
        var i = 0;
        while (i < sql.Length)
        {
            var c = sql[i];
            var next = i + 1 < sql.Length ? sql[i + 1] : '\0';
            if (c == '-' && next == '-')
            {
                while (i < sql.Length && sql[i] != '\n')
                {
                    i++;
                }

                result.Append(' ');
            }
            else if (c == '/' && next == '*')
            {
                var depth = 0;
                while (i < sql.Length)
                {
                    if (sql[i] == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                    {
                        depth++;
                        i += 2;
                    }
                    else if (sql[i] == '*' && i + 1 < sql.Length && sql[i + 1] == '/')
                    {
                        depth--;
                        i += 2;
                        if (depth == 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }

                result.Append(' ');
            }
            else if (c == '\'')
            {
                i = SkipQuoted(sql, i, '\'');
                result.Append("''");
            }
            else if (c == '[' || c == '"')
            {
                var end = SkipQuoted(sql, i, c == '[' ? ']' : '"');
                result.Append(sql, i, end - i);
                i = end;
            }
            else
            {
                result.Append(c);
                i++;
            }
        }

        return result.ToString();
    }

    // Returns the index just past the quoted section starting at start; a doubled closing
    // character stands for itself.
    static int SkipQuoted(string sql, int start, char close)
    {
        var i = start + 1;
        while (i < sql.Length)
        {
            if (sql[i] == close)
            {
                if (i + 1 < sql.Length && sql[i + 1] == close)
                {
                    i += 2;
                    continue;
                }

                return i + 1;
            }

            i++;
        }

        return sql.Length;
    }

    // Protected data is not readable through this tool, see AiDatabasePolicy.
    static readonly Regex Identifier = new(@"\b[A-Za-z_]\w*", RegexOptions.Compiled);
    static readonly Regex StarSelect = new(@"\bSELECT\b(\s+DISTINCT)?(\s+TOP\s*\(?\s*\d+\s*\)?(\s+PERCENT)?)?\s+\*|[.,]\s*\*", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    static void RejectProtectedData(string cleanQuery)
    {
        // Brackets are dropped so a bracketed name is checked like a bare one.
        var search = cleanQuery.Replace("[", "").Replace("]", "");

        // Table names are compared against the full identifier, so a column whose name merely
        // contains a table name, for example VENDOR.LoginUser_ID, is allowed through.
        foreach (Match word in Identifier.Matches(search))
        {
            if (AiDatabasePolicy.IsHiddenTable(word.Value))
            {
                throw new InvalidOperationException($"Query reads table {word.Value}, which is hidden here. Leave it out.");
            }
        }

        foreach (var (table, columns) in AiDatabasePolicy.SecretColumns)
        {
            if (!MentionsTable(search, table))
            {
                continue;
            }

            foreach (var column in columns)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(search, @"\b" + System.Text.RegularExpressions.Regex.Escape(column) + @"\b", RegexOptions.IgnoreCase))
                {
                    throw new InvalidOperationException($"Query reads column {table}.{column}, which holds a secret. Leave it out.");
                }
            }

            // SELECT * cannot be rejected after the fact, so it is rejected up front where the table is named.
            if (StarSelect.IsMatch(search))
            {
                throw new InvalidOperationException($"Query selects * while reading {table}, which has protected columns. List the columns you need instead.");
            }
        }

        // A table with row filters may only be named right after FROM or JOIN, where the filter
        // is applied, or as a column prefix.
        foreach (var table in AiDatabasePolicy.RowFilters.Keys)
        {
            var reference = TableReference(table);
            var references = reference.Matches(search);
            foreach (Match name in Regex.Matches(search, @"\b" + Regex.Escape(table) + @"\b(?!\s*\.)", RegexOptions.IgnoreCase))
            {
                if (!references.Any(r => name.Index >= r.Index && name.Index < r.Index + r.Length))
                {
                    throw new InvalidOperationException($"Name {table} only as a table right after FROM or JOIN (an alias is fine), or as a column prefix.");
                }
            }
        }
    }

    // Row filters are added as sub-queries, so the statement itself cannot lift them.
    const string NotAnAlias = "ON|WHERE|JOIN|LEFT|RIGHT|INNER|OUTER|CROSS|FULL|GROUP|ORDER|HAVING|UNION|EXCEPT|INTERSECT|WITH|AS|SELECT|PIVOT|UNPIVOT|TABLESAMPLE|FOR|OPTION";

    // Whitespace or comments (block comments may nest) between FROM/JOIN and the table name.
    const string Gap = @"(?:\s|--[^\r\n]*|/\*(?>/\*(?<c>)|\*/(?<-c>)|(?!/\*|\*/)[\s\S])*\*/(?(c)(?!)))+";

    internal static string ApplyRowFilters(string sqlQuery)
    {
        var tables = AiDatabasePolicy.RowFilters.Keys.ToList();
        var pattern = "'[^']*'|--[^\\r\\n]*|/\\*.*?\\*/|" +
                      @"\[[^\]]*(?:\]\][^\]]*)*\]|""[^""]*""|" +
                      string.Join("|", tables.Select((table, i) => $"(?<t{i}>{ReferencePattern(table)})"));
        return Regex.Replace(sqlQuery, pattern, m =>
        {
            if (!m.Groups["keyword"].Success)
            {
                return m.Value;
            }

            var table = tables[Enumerable.Range(0, tables.Count).First(i => m.Groups[$"t{i}"].Success)];
            var alias = m.Groups["alias"].Success ? m.Groups["alias"].Value : table;
            return $"{m.Groups["keyword"].Value} (SELECT * FROM {table} WHERE {AiDatabasePolicy.RowFilters[table]}) {alias}";
        }, RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    static string ReferencePattern(string table)
    {
        return $@"\b(?<keyword>FROM|JOIN){Gap}(?:\[?dbo\]?\.)?\[?{Regex.Escape(table)}\]?(?![\w\]])" +
               $@"(?:\s+(?:AS\s+)?(?!(?:{NotAnAlias})\b)(?<alias>[A-Za-z_]\w*))?";
    }

    static Regex TableReference(string table)
    {
        return new Regex(ReferencePattern(table), RegexOptions.IgnoreCase);
    }

    static bool MentionsTable(string query, string table)
    {
        // A table's _History counterpart counts as the table.
        return Regex.IsMatch(query, @"\b" + Regex.Escape(table) + @"(_History)?\b", RegexOptions.IgnoreCase);
    }

    internal static List<Dictionary<string, object?>> ExecuteReadOnlyQuery(string connectionString, string sqlQuery)
    {
        return ExecuteQueryInternal(connectionString, sqlQuery, "AttainDbReadContext", ReadOnlyDatabaseUser, applyRowFilters: true);
    }

    // Log queries run without row filters and without a default reader identity.
    internal static List<Dictionary<string, object?>> ExecuteReadOnlyLogsQuery(string connectionString, string sqlQuery)
    {
        return ExecuteQueryInternal(connectionString, sqlQuery, "AttainLogsDbContext", defaultReaderIdentity: null, applyRowFilters: false);
    }

    // Takes the reader identity out of the connection string, falling back to the default one.
    // With an identity, pooling is turned off so the impersonation ends with the connection, and
    // the application name is set unless the connection string already gives one.
    internal static (string ConnectionString, string? ReaderIdentity) PrepareReadOnlyConnection(string connectionString, string? defaultReaderIdentity)
    {
        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
        var hadIntent = builder.TryGetValue(ReaderIdentityKeyword, out var configured);
        builder.Remove(ReaderIdentityKeyword);

        var configuredIdentity = configured?.ToString()?.Trim();
        var identity = string.IsNullOrEmpty(configuredIdentity) ? defaultReaderIdentity : configuredIdentity;

        // Without an identity the connection string is used as it is, minus the keyword.
        if (identity is null)
        {
            return (hadIntent ? builder.ConnectionString : connectionString, null);
        }

        var redirected = new SqlConnectionStringBuilder(builder.ConnectionString) { Pooling = false };

        // An application name set in the connection string is kept.
        if (string.IsNullOrEmpty(redirected.ApplicationName) || redirected.ApplicationName == new SqlConnectionStringBuilder().ApplicationName)
        {
            redirected.ApplicationName = ReadOnlyApplicationName;
        }

        return (redirected.ConnectionString, identity);
    }

    internal static string ImpersonateStatement(string readerIdentity)
    {
        return $"EXECUTE AS USER = N'{readerIdentity.Replace("'", "''")}' WITH NO REVERT";
    }

    static List<Dictionary<string, object?>> ExecuteQueryInternal(string? connectionString, string sqlQuery, string connectionName, string? defaultReaderIdentity, bool applyRowFilters)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            throw new InvalidOperationException($"Connection string '{connectionName}' not found in configuration.");
        }

        // Validate before the filters are applied, they are our own words, not the writer's, and would
        // fail the check that rejects everything else that is not a plain SELECT.
        ValidateReadOnlyQuery(sqlQuery);
        if (applyRowFilters)
        {
            sqlQuery = ApplyRowFilters(sqlQuery);
        }

        var results = new List<Dictionary<string, object?>>();

        (connectionString, var readerIdentity) = PrepareReadOnlyConnection(connectionString, defaultReaderIdentity);

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        if (readerIdentity is not null)
        {
            using var impersonate = connection.CreateCommand();
            impersonate.CommandText = ImpersonateStatement(readerIdentity);
            impersonate.CommandTimeout = QueryTimeoutSeconds;
            impersonate.ExecuteNonQuery();
        }

        using var cmd = connection.CreateCommand();
        cmd.CommandText = sqlQuery;
        cmd.CommandType = CommandType.Text;
        cmd.CommandTimeout = QueryTimeoutSeconds;

        using var reader = cmd.ExecuteReader(CommandBehavior.Default);

        while (reader.Read())
        {
            var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

            for (var i = 0; i < reader.FieldCount; i++)
            {
                var columnName = reader.GetName(i);
                var columnValue = reader.IsDBNull(i) ? null : reader.GetValue(i);
                row[columnName] = columnValue;
            }

            results.Add(row);
        }

        return results;
    }
}
