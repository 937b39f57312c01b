// Stand-in for Microsoft.EntityFrameworkCore.SqlServer: the strategy that EnableRetryOnFailure sets.
// On the SQLite file behind the stand-in the transient errors are a busy or locked database
// (SqlException 1222, see TSqlErrors), a deadlock (1205) or a timeout (-2), plus the numbers the
// caller adds.
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Storage;

namespace Microsoft.EntityFrameworkCore;

public class SqlServerRetryingExecutionStrategy : ExecutionStrategy
{
    static readonly int[] TransientNumbers = { -2, 1205, 1222 };

    readonly HashSet<int> _errorNumbers;

    public SqlServerRetryingExecutionStrategy(
        ExecutionStrategyDependencies dependencies,
        int maxRetryCount,
        TimeSpan maxRetryDelay,
        IEnumerable<int>? errorNumbersToAdd)
        : base(dependencies, maxRetryCount, maxRetryDelay)
    {
        _errorNumbers = new HashSet<int>(TransientNumbers.Concat(errorNumbersToAdd ?? Enumerable.Empty<int>()));
    }

    protected override bool ShouldRetryOn(Exception exception)
        => exception switch
        {
            SqlException sql => _errorNumbers.Contains(sql.Number),
            SqliteException sqlite => sqlite.SqliteErrorCode is 5 or 6,
            TimeoutException => true,
            _ => false,
        };
}
