// Part of the SQL Server stand-in: reads the select list of a SELECT (its columns, each with its
// expression tokens and its name), for the rewrites of FOR JSON and APPLY.
namespace SqlServer.StandIn;

public sealed class TSqlSelectList
{
    public sealed record Column(string Name, List<TSqlToken> Expression);

    TSqlSelectList(List<Column> columns, int from)
    {
        Columns = columns;
        From = from;
    }

    public List<Column> Columns { get; }

    /// <summary>The index of the FROM that ends the list, or -1 when the SELECT has none.</summary>
    public int From { get; }

    /// <summary>The list of the SELECT at index select, which ends before index end.</summary>
    public static TSqlSelectList Read(List<TSqlToken> tokens, int select, int end)
    {
        var columns = new List<Column>();
        int from = -1;
        int start = select + 1;
        int depth = 0;
        for (int i = select + 1; i <= end; i++)
        {
            if (i < end)
            {
                TSqlToken t = tokens[i];
                if (t.IsSymbol("(")) depth++;
                else if (t.IsSymbol(")")) depth--;
                bool stop = depth == 0 && (t.Is("FROM") || t.Is("WHERE") || t.Is("ORDER") || t.Is("FOR") || t.Is("GROUP"));
                if (stop && t.Is("FROM")) from = i;
                if (!stop && !(depth == 0 && t.IsSymbol(","))) continue;
            }

            AddColumn(tokens, start, i, columns);
            start = i + 1;
            if (i == end || !tokens[i].IsSymbol(",")) break;
        }
        return new TSqlSelectList(columns, from);
    }

    static void AddColumn(List<TSqlToken> tokens, int start, int end, List<Column> columns)
    {
        int first = TSqlRewriter.Next(tokens, start - 1);
        int last = TSqlRewriter.Previous(tokens, end);
        if (first >= end || last < first) return;

        // expression AS name, or the name of the column the expression reads (t.[Name] -> Name)
        int @as = -1;
        int depth = 0;
        for (int i = first; i <= last; i++)
        {
            if (tokens[i].IsSymbol("(")) depth++;
            else if (tokens[i].IsSymbol(")")) depth--;
            else if (depth == 0 && tokens[i].Is("AS")) @as = i;
        }

        int expressionEnd = @as >= 0 ? TSqlRewriter.Previous(tokens, @as) : last;
        string name = tokens[last].Name;
        columns.Add(new Column(name, tokens.GetRange(first, expressionEnd - first + 1)));
    }
}
