// Part of the SQL Server stand-in: a SQLite command that takes T-SQL. CommandText keeps the text as
// the caller gave it; when the command runs, the text is rewritten into SQLite's dialect
// (TSqlRewriter) and a SQLite error comes out as a SqlException with the SQL Server number.
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn;

public class TSqlCommand : SqliteCommand
{
    string _text = "";

    [AllowNull]
    public override string CommandText
    {
        get => _text;
        set
        {
            _text = value ?? "";
            base.CommandText = _text;
        }
    }

    /// <summary>The text as it is sent to SQLite after the last rewrite.</summary>
    public string SqliteText => base.CommandText;

    public override void Prepare()
    {
        Rewrite();
        base.Prepare();
    }

    public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
    {
        Rewrite();
        try
        {
            return base.ExecuteReader(behavior);
        }
        catch (SqliteException ex)
        {
            throw TSqlErrors.ToSqlException(ex);
        }
    }

    void Rewrite()
    {
        string sqlite = TSqlRewriter.Rewrite(_text);
        if (sqlite != base.CommandText)
        {
            base.CommandText = sqlite;
        }
    }
}
