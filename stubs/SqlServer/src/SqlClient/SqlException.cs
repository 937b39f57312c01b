// Stand-in for Microsoft.Data.SqlClient.SqlException: the error that the stand-in's commands raise
// when SQLite fails, with the SQL Server error number that matches the failure (see TSqlErrors).
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

public sealed class SqlException : DbException
{
    internal SqlException(string message, int number, Exception? innerException = null)
        : base(message, innerException)
    {
        Number = number;
    }

    /// <summary>The SQL Server error number.</summary>
    public int Number { get; }
}
