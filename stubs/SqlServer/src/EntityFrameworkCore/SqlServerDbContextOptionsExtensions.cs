// Stand-in for Microsoft.EntityFrameworkCore.SqlServer: UseSqlServer, handing on to SQLite
// (Microsoft.EntityFrameworkCore.Sqlite). The catalog of the connection string becomes a database
// file (see StandInConnectionString), T-SQL is rewritten on each command (TSqlCommand), and
// Migrate() creates the model's tables (TSqlMigrator).
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using SqlServer.StandIn;

namespace Microsoft.EntityFrameworkCore;

public static class SqlServerDbContextOptionsExtensions
{
    public static DbContextOptionsBuilder UseSqlServer(
        this DbContextOptionsBuilder optionsBuilder,
        string? connectionString,
        Action<SqlServerDbContextOptionsBuilder>? sqlServerOptionsAction = null)
    {
        ArgumentNullException.ThrowIfNull(optionsBuilder);

        if (connectionString is null)
        {
            optionsBuilder.UseSqlite();
        }
        else
        {
            optionsBuilder.UseSqlite(StandInConnectionString.ToSqlite(connectionString));
        }

        optionsBuilder.ReplaceService<ISqliteRelationalConnection, TSqlRelationalConnection>();
        optionsBuilder.ReplaceService<IMigrator, TSqlMigrator>();

        sqlServerOptionsAction?.Invoke(new SqlServerDbContextOptionsBuilder(optionsBuilder));
        return optionsBuilder;
    }
}
