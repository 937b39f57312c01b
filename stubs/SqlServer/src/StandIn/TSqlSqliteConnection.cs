// Part of the SQL Server stand-in: a SQLite connection that speaks the T-SQL the code uses. It has
// the T-SQL functions registered (TSqlFunctions), its commands rewrite their text before they run
// (TSqlCommand), and it puts its database file in WAL mode so that readers and a writer can share it.
using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn;

public class TSqlSqliteConnection : SqliteConnection
{
    static readonly ConcurrentDictionary<string, bool> WalFiles = new(StringComparer.Ordinal);

    public TSqlSqliteConnection()
    {
        TSqlFunctions.Register(this);
    }

    public TSqlSqliteConnection(string? connectionString)
        : base(connectionString)
    {
        TSqlFunctions.Register(this);
    }

    public override void Open()
    {
        base.Open();

        string file = DataSource;
        if (!string.IsNullOrEmpty(file) && file != ":memory:" && !WalFiles.ContainsKey(file))
        {
            using var pragma = base.CreateCommand();
            pragma.CommandText = "PRAGMA journal_mode=WAL;";
            pragma.ExecuteNonQuery();
            WalFiles[file] = true;
        }
    }

    public override SqliteCommand CreateCommand()
        => new TSqlCommand
        {
            Connection = this,
            CommandTimeout = DefaultTimeout,
            Transaction = Transaction,
        };
}
