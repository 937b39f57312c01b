// Part of the SQL Server stand-in: turns a SQL Server connection string into the SQLite one of the
// catalog's database file. The file is <folder>/<catalog>.db, where the catalog is Initial Catalog
// (or Database, default master) and the folder is the key "Sqlite Folder" of the connection string,
// else the environment variable ATTAIN_SQLITE_DIR, else "data" under the current directory.
// Server, credentials and the like have no meaning here and are dropped.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn;

public static class StandInConnectionString
{
    public const string FolderKey = "Sqlite Folder";
    public const string FolderVariable = "ATTAIN_SQLITE_DIR";

    public static string ToSqlite(string sqlServerConnectionString)
    {
        var source = new DbConnectionStringBuilder { ConnectionString = sqlServerConnectionString ?? "" };

        string catalog = Read(source, "Initial Catalog") ?? Read(source, "Database") ?? "master";
        string folder = Read(source, FolderKey)
            ?? Environment.GetEnvironmentVariable(FolderVariable)
            ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
        folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(folder);

        foreach (char c in Path.GetInvalidFileNameChars())
        {
            catalog = catalog.Replace(c, '_');
        }

        var target = new SqliteConnectionStringBuilder
        {
            DataSource = Path.Combine(folder, catalog + ".db"),
            Mode = SqliteOpenMode.ReadWriteCreate,
        };

        if (Read(source, "Pooling") is { } pooling && bool.TryParse(pooling, out bool pool))
        {
            target.Pooling = pool;
        }

        if (Read(source, "Command Timeout") is { } timeout && int.TryParse(timeout, out int seconds))
        {
            target.DefaultTimeout = seconds;
        }

        return target.ConnectionString;
    }

    static string? Read(DbConnectionStringBuilder builder, string key)
        => builder.TryGetValue(key, out object? value) && !string.IsNullOrWhiteSpace(value?.ToString())
            ? value.ToString()!.Trim()
            : null;
}
