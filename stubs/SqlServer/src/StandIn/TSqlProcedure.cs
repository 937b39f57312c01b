// Part of the SQL Server stand-in: a stored procedure as SQLite runs it: its parameters in order and
// a body in SQLite's dialect that uses them. EXEC binds the call's arguments into the body.
using System.Text;

namespace SqlServer.StandIn;

public sealed class TSqlProcedure
{
    public TSqlProcedure(string name, IReadOnlyList<string> parameters, string body)
    {
        Name = name;
        Parameters = parameters;
        Body = body;
    }

    public string Name { get; }

    /// <summary>The parameter names with their @, in the order that positional arguments fill them.</summary>
    public IReadOnlyList<string> Parameters { get; }

    public string Body { get; }

    /// <summary>The body with each parameter replaced by its argument (SQL text), NULL when none is given.</summary>
    public string Bind(IReadOnlyList<string> positional, IReadOnlyDictionary<string, string> named)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < Parameters.Count; i++)
        {
            string parameter = Parameters[i];
            values[parameter] = i < positional.Count ? positional[i]
                : named.TryGetValue(parameter, out string? value) ? value
                : "NULL";
        }

        var text = new StringBuilder(Body.Length);
        foreach (TSqlToken token in TSqlRewriter.Tokenize(Body))
        {
            text.Append(token.Kind == TSqlTokenKind.Variable && values.TryGetValue(token.Text, out string? value) ? value : token.Text);
        }
        return text.ToString();
    }
}
