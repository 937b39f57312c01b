// Stand-in for Microsoft.Data.SqlClient.SqlConnection: a connection to the SQLite file of the
// catalog named in the SQL Server connection string, speaking T-SQL through TSqlSqliteConnection.
using SqlServer.StandIn;

namespace Microsoft.Data.SqlClient;

public class SqlConnection : TSqlSqliteConnection
{
    public SqlConnection()
    {
    }

    public SqlConnection(string connectionString)
        : base(StandInConnectionString.ToSqlite(connectionString))
    {
    }
}
