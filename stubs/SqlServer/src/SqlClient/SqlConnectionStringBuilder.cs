// Stand-in for Microsoft.Data.SqlClient.SqlConnectionStringBuilder: the keys that the callers read
// and set (Pooling, Application Name); other keys pass through as they are.
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
{
    const string DefaultApplicationName = "Core Microsoft SqlClient Data Provider";

    public SqlConnectionStringBuilder()
    {
    }

    public SqlConnectionStringBuilder(string? connectionString)
    {
        ConnectionString = connectionString ?? "";
    }

    public bool Pooling
    {
        get => !TryGetValue("Pooling", out var value) || !bool.TryParse(value?.ToString(), out var pooling) || pooling;
        set => this["Pooling"] = value;
    }

    public string ApplicationName
    {
        get => TryGetValue("Application Name", out var value) || TryGetValue("App", out value)
            ? value?.ToString() ?? ""
            : DefaultApplicationName;
        set
        {
            Remove("App");
            this["Application Name"] = value;
        }
    }
}
