/*
 * Decides which tables and columns the AI agent may see, and renders those rules as text for the
 * agent. IsHiddenTable and IsSecretColumn pass names through BaseName, so a _History table shares
 * its base table's secrecy. RowFilters holds SQL predicates for tables that stay visible but lose
 * some rows. Describe joins all the lists into a three-line summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Contract
{
    /// <summary>
    /// Single source of truth for what the customer-facing AI agent may query: hidden tables,
    /// secret columns and row filters.
    /// The hidden-table rule is by name so tables added later stay hidden without a code change.
    /// </summary>
    public static class AiDatabasePolicy
    {
        // Tables that never appear in the model, by exact name (their _History tables included) plus any _* or *_Security* name.
        public static readonly IReadOnlyCollection<string> SecretTables = new[] { "AccountIdentity", "AccountAuthenticator", "SYSPasswordReset", "GAIChatSetting" };
        /// <summary>
        /// Names here are matched exactly, with no _History stripping, so each history variant must
        /// be listed on its own.
        /// </summary>
        public static readonly IReadOnlyCollection<string> InternalTables = new[] { "REFFavorite_Old", "REFFavorite_History_Old", "REFLinkTypeClassic", "REFLinkTypeClassic_History", "REFTypeToLinkTypeClassic", "REFTypeToLinkTypeClassic_History", "IndHierarchyPrecalc", "SYSLog", "SYSUsage" };

        // Columns never returned, per table; a _History table shares the list of its base table.
        public static readonly IReadOnlyDictionary<string, IReadOnlyCollection<string>> SecretColumns = new Dictionary<string, IReadOnlyCollection<string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["CORAccount"] = new[] { "Password", "PasswordTemporary", "MfaSecret" },
            ["GAIChatDeployment"] = new[] { "APIKey" },
            ["SYSDevice"] = new[] { "Token" }
        };

        /// <summary>
        /// Builds the predicate from the integer values of the two enum members. It must stay above
        /// RowFilters, because static initializers run in textual order; placed below, both filters
        /// would be built from a null string.
        /// </summary>
        static readonly string NonSecretSettings = $"DataType NOT IN ({(int)Enums.SettingDataType.Passwd}, {(int)Enums.SettingDataType.Secret})";

        // Tables whose sensitive rows are filtered out instead of hiding the whole table.
        public static readonly IReadOnlyDictionary<string, string> RowFilters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["REFSetting"] = NonSecretSettings,
            ["REFSetting_History"] = $"Id IN (SELECT Id FROM REFSetting WHERE {NonSecretSettings})"
        };

        /// <summary>
        /// The checks run cheapest first. _Temp and Goal_Security are hidden by prefix or suffix,
        /// SYSLog by the internal list, and AccountIdentity_History because its base name is
        /// secret. A null name throws at the first check.
        /// </summary>
        public static bool IsHiddenTable(string tableName)
        {
            if (tableName.StartsWith('_')
                || tableName.EndsWith("_Security", StringComparison.OrdinalIgnoreCase)
                || tableName.EndsWith("_Security_Old", StringComparison.OrdinalIgnoreCase)
                || tableName.EndsWith("_SecurityHistory", StringComparison.OrdinalIgnoreCase)
                || tableName.EndsWith("_SecurityHistory_Old", StringComparison.OrdinalIgnoreCase))
                return true;

            if (InternalTables.Contains(tableName, StringComparer.OrdinalIgnoreCase))
                return true;

            // Worked case for the final test: REFSetting_History has the row-filtered base
            // REFSetting but also a filter of its own, so it is visible. A history table whose
            // filtered base has no history filter returns true and is hidden.
            var baseName = BaseName(tableName);
            if (SecretTables.Contains(baseName, StringComparer.OrdinalIgnoreCase))
                return true;

            // The _History table of a row-filtered table stays hidden unless it has a filter of its own.
            return baseName.Length != tableName.Length && RowFilters.ContainsKey(baseName) && !RowFilters.ContainsKey(tableName);
        }

        /// <summary>Columns that must never be returned.</summary>
        public static bool IsSecretColumn(string tableName, string columnName) =>
            SecretColumns.TryGetValue(BaseName(tableName), out var names) && names.Contains(columnName, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only reports the policy and enforces nothing. Secret columns print as table.col1/col2,
        /// for example CORAccount.Password/PasswordTemporary/MfaSecret.
        /// </summary>
        public static string Describe()
        {
            var columns = SecretColumns.Select(pair => $"{pair.Key}.{string.Join("/", pair.Value)}");
            var rows = RowFilters.Select(pair => $"{pair.Key} WHERE {pair.Value}");
            return $"Hidden tables (not listed, not queryable): {string.Join(",", SecretTables)} and their _History; {string.Join(",", InternalTables)}; any _* or *_Security* table.\n" +
                   $"Hidden columns: {string.Join(",", columns)}. Never SELECT * from those tables.\n" +
                   $"Row-filtered tables, filter added automatically to every FROM/JOIN: {string.Join("; ", rows)}.";
        }

        /// <summary>
        /// Strips one trailing _History, ignoring case. REFSetting_History gives REFSetting, while
        /// Foo_History_Old does not end with _History and comes back unchanged.
        /// </summary>
        static string BaseName(string tableName) =>
            tableName.EndsWith("_History", StringComparison.OrdinalIgnoreCase)
                ? tableName[..^"_History".Length]
                : tableName;
    }
}
