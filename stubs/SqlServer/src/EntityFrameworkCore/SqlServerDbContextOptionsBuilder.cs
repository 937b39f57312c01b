// Stand-in for Microsoft.EntityFrameworkCore.SqlServer: the options builder that UseSqlServer hands
// to its callback. The relational options (MigrationsAssembly, CommandTimeout, ...) land on the
// SQLite options extension; EnableRetryOnFailure sets the stand-in's retrying strategy.
using Microsoft.EntityFrameworkCore.Sqlite.Infrastructure.Internal;

namespace Microsoft.EntityFrameworkCore.Infrastructure;

public class SqlServerDbContextOptionsBuilder
    : RelationalDbContextOptionsBuilder<SqlServerDbContextOptionsBuilder, SqliteOptionsExtension>
{
    public SqlServerDbContextOptionsBuilder(DbContextOptionsBuilder optionsBuilder)
        : base(optionsBuilder)
    {
    }

    /// <summary>Retries an operation that failed on a transient error (a busy or locked database here).</summary>
    public virtual SqlServerDbContextOptionsBuilder EnableRetryOnFailure(
        int maxRetryCount,
        TimeSpan maxRetryDelay,
        IEnumerable<int>? errorNumbersToAdd)
        => ExecutionStrategy(d => new SqlServerRetryingExecutionStrategy(d, maxRetryCount, maxRetryDelay, errorNumbersToAdd));
}
