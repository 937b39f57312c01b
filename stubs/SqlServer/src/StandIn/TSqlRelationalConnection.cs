// Part of the SQL Server stand-in: EF Core's SQLite connection service, set up with a
// TSqlSqliteConnection, so that EF's commands and the commands that the code creates on
// Database.GetDbConnection() both take T-SQL. EF registers its own SQLite functions on it as usual.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Sqlite.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;

namespace SqlServer.StandIn;

public class TSqlRelationalConnection : SqliteRelationalConnection
{
    public TSqlRelationalConnection(
        RelationalConnectionDependencies dependencies,
        IRawSqlCommandBuilder rawSqlCommandBuilder,
        IDiagnosticsLogger<DbLoggerCategory.Infrastructure> logger)
        : base(WithTSqlConnection(dependencies), rawSqlCommandBuilder, logger)
    {
    }

    // The connection is handed to the base as if the options named it, owned by this service, so
    // that the base sets it up and disposes of it.
    static RelationalConnectionDependencies WithTSqlConnection(RelationalConnectionDependencies dependencies)
    {
        SqliteOptionsExtension? sqlite = dependencies.ContextOptions.FindExtension<SqliteOptionsExtension>();
        if (sqlite is null || sqlite.Connection is not null || string.IsNullOrWhiteSpace(sqlite.ConnectionString)
            || dependencies.ContextOptions is not DbContextOptions options)
        {
            return dependencies;
        }

        string connectionString = dependencies.ConnectionStringResolver.ResolveConnectionString(sqlite.ConnectionString);
        var withConnection = (SqliteOptionsExtension)sqlite.WithConnection(new TSqlSqliteConnection(connectionString), owned: true);
        return dependencies with { ContextOptions = options.WithExtension(withConnection) };
    }
}
