// Stand-in for Microsoft.Data.SqlClient.SqlParameter: a SQLite parameter that takes the SQL Server
// type names (SqlDbType). It keeps a Direction other than Input (which SQLite can't bind) so that
// callers can build it; the value is sent as an input.
using System.Data;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

public class SqlParameter : SqliteParameter
{
    ParameterDirection _direction = ParameterDirection.Input;

    public SqlParameter()
    {
    }

    public SqlParameter(string parameterName, object? value)
        : base(parameterName, value)
    {
    }

    public SqlParameter(string parameterName, SqlDbType dbType)
        : base(parameterName, ToSqliteType(dbType))
    {
        SqlDbType = dbType;
    }

    public SqlParameter(string parameterName, SqlDbType dbType, int size)
        : base(parameterName, ToSqliteType(dbType), size)
    {
        SqlDbType = dbType;
    }

    public SqlDbType SqlDbType { get; set; }

    /// <summary>The value, as SQL Server would take it.</summary>
    public object? SqlValue
    {
        get => Value;
        set => Value = value ?? DBNull.Value;
    }

    public override ParameterDirection Direction
    {
        get => _direction;
        set => _direction = value;
    }

    static SqliteType ToSqliteType(SqlDbType dbType) => dbType switch
    {
        SqlDbType.BigInt or SqlDbType.Int or SqlDbType.SmallInt or SqlDbType.TinyInt or SqlDbType.Bit => SqliteType.Integer,
        SqlDbType.Float or SqlDbType.Real => SqliteType.Real,
        SqlDbType.Binary or SqlDbType.VarBinary or SqlDbType.Image or SqlDbType.Timestamp => SqliteType.Blob,
        _ => SqliteType.Text,
    };
}
