// Part of the SQL Server stand-in: the stored procedures that the code EXECs, as SQLite bodies. Each
// is a file Procedures/<name>.sql of this project (an embedded resource) whose first line names the
// parameters in order ("-- parameters: @a, @b"). A procedure without a file is unknown, as on a SQL
// Server where it was never created (error 2812).
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Data.SqlClient;

namespace SqlServer.StandIn;

public static class TSqlProcedures
{
    const string ResourcePrefix = "SqlServer.StandIn.Procedures.";
    const string ParametersLine = "-- parameters:";

    static readonly ConcurrentDictionary<string, TSqlProcedure?> Cache = new(StringComparer.OrdinalIgnoreCase);

    public static TSqlProcedure Find(string name)
        => Cache.GetOrAdd(name, Load) ?? throw new SqlException($"Could not find stored procedure '{name}'.", 2812);

    static TSqlProcedure? Load(string name)
    {
        Assembly assembly = typeof(TSqlProcedures).Assembly;
        string? resource = assembly.GetManifestResourceNames()
            .FirstOrDefault(r => string.Equals(r, ResourcePrefix + name + ".sql", StringComparison.OrdinalIgnoreCase));
        if (resource is null)
        {
            return null;
        }

        using var reader = new StreamReader(assembly.GetManifestResourceStream(resource)!);
        string body = reader.ReadToEnd();

        string firstLine = body.Split('\n', 2)[0].Trim();
        string[] parameters = firstLine.StartsWith(ParametersLine, StringComparison.OrdinalIgnoreCase)
            ? firstLine[ParametersLine.Length..].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            : Array.Empty<string>();

        return new TSqlProcedure(name, parameters, body);
    }
}
