// Part of the SQL Server stand-in: gives a SQLite error the number that SQL Server uses for the same
// failure, so that callers which look at SqlException.Number (retry, log flush) see the same.
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn;

public static class TSqlErrors
{
    /// <summary>Number of a user-defined error, for failures with no SQL Server counterpart.</summary>
    public const int Other = 50000;

    public static SqlException ToSqlException(SqliteException ex)
        => new(ex.Message, NumberOf(ex), ex);

    public static int NumberOf(SqliteException ex)
    {
        string message = ex.Message;
        return ex.SqliteExtendedErrorCode switch
        {
            1555 => 2627,            // primary key
            2067 => 2601,            // unique index
            1299 => 515,             // NOT NULL
            787 or 275 => 547,       // foreign key, check
            _ when ex.SqliteErrorCode is 5 or 6 => 1222, // busy, locked
            _ when ex.SqliteErrorCode is 8 => 229,       // read-only: permission denied
            _ when message.Contains("no such table", StringComparison.OrdinalIgnoreCase) => 208,
            _ when message.Contains("no such column", StringComparison.OrdinalIgnoreCase) => 207,
            _ when message.Contains("no such function", StringComparison.OrdinalIgnoreCase) => 195,
            _ when message.Contains("syntax error", StringComparison.OrdinalIgnoreCase) => 102,
            _ => Other,
        };
    }
}
