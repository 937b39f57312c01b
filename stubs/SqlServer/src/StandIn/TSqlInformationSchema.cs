// Part of the SQL Server stand-in: the INFORMATION_SCHEMA views that the code reads, as SQLite
// queries over sqlite_master and the table pragmas. Constraints get the names PK_<table> and
// FK_<table>_<n>, since SQLite keeps no names for them; every table is in schema dbo.
namespace SqlServer.StandIn;

public static class TSqlInformationSchema
{
    const string Tables = "sqlite_master AS m WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%'";

    /// <summary>
    /// TABLE_CONSTRAINTS reports only primary and foreign keys, where SQL Server also lists UNIQUE
    /// and CHECK constraints; REFERENTIAL_CONSTRAINTS always points at PK_ of the referenced table
    /// and lacks SQL Server's MATCH_OPTION, UPDATE_RULE and DELETE_RULE columns.
    /// </summary>
    static readonly Dictionary<string, string> Views = new(StringComparer.OrdinalIgnoreCase)
    {
        ["TABLES"] =
            "SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, " +
            "CASE m.type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE " +
            "FROM sqlite_master AS m WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite%'",

        ["COLUMNS"] =
            "SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, p.name AS COLUMN_NAME, " +
            "p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, " +
            "CASE WHEN p.\"notnull\" = 0 AND p.pk = 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, " +
            "lower(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END) AS DATA_TYPE, " +
            "CASE WHEN lower(p.type) LIKE '%char%' AND instr(p.type, '(') > 0 THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) " +
            "WHEN lower(p.type) LIKE '%char%' THEN -1 END AS CHARACTER_MAXIMUM_LENGTH " +
            "FROM sqlite_master AS m JOIN pragma_table_info(m.name) AS p WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite%'",

        ["TABLE_CONSTRAINTS"] =
            "SELECT 'dbo' AS CONSTRAINT_SCHEMA, 'PK_' || m.name AS CONSTRAINT_NAME, 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, " +
            "'PRIMARY KEY' AS CONSTRAINT_TYPE FROM " + Tables + " AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) AS p WHERE p.pk > 0) " +
            "UNION ALL SELECT DISTINCT 'dbo', 'FK_' || m.name || '_' || f.id, 'dbo', m.name, 'FOREIGN KEY' " +
            "FROM " + Tables.Replace(" WHERE ", " JOIN pragma_foreign_key_list(m.name) AS f WHERE "),

        ["KEY_COLUMN_USAGE"] = KeyColumns,

        ["CONSTRAINT_COLUMN_USAGE"] = KeyColumns,

        ["REFERENTIAL_CONSTRAINTS"] =
            "SELECT DISTINCT 'dbo' AS CONSTRAINT_SCHEMA, 'FK_' || m.name || '_' || f.id AS CONSTRAINT_NAME, " +
            "'dbo' AS UNIQUE_CONSTRAINT_SCHEMA, 'PK_' || f.\"table\" AS UNIQUE_CONSTRAINT_NAME " +
            "FROM " + Tables.Replace(" WHERE ", " JOIN pragma_foreign_key_list(m.name) AS f WHERE "),
    };

    /// <summary>
    /// CONSTRAINT_COLUMN_USAGE reuses this query, so it has ORDINAL_POSITION, which SQL Server's
    /// view of that name does not.
    /// </summary>
    const string KeyColumns =
        "SELECT 'dbo' AS CONSTRAINT_SCHEMA, 'PK_' || m.name AS CONSTRAINT_NAME, 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, " +
        "p.name AS COLUMN_NAME, p.pk AS ORDINAL_POSITION " +
        "FROM sqlite_master AS m JOIN pragma_table_info(m.name) AS p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%' AND p.pk > 0 " +
        "UNION ALL SELECT 'dbo', 'FK_' || m.name || '_' || f.id, 'dbo', m.name, f.\"from\", f.seq + 1 " +
        "FROM sqlite_master AS m JOIN pragma_foreign_key_list(m.name) AS f WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%'";

    /// <summary>The SQLite query of the view, or null when the stand-in has none.</summary>
    public static string? Find(string view) => Views.TryGetValue(view, out string? query) ? query : null;
}
