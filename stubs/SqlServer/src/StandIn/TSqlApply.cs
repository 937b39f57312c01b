// Part of the SQL Server stand-in: CROSS APPLY and OUTER APPLY of a subquery, which SQLite lacks.
// The clause is taken out and each reference alias.Column in the statement becomes the column's
// value: its expression when the subquery has no FROM (CROSS APPLY (SELECT p.[id] AS Id) a), else a
// scalar subquery (OUTER APPLY (SELECT MIN(h.T) AS T FROM ... WHERE ...) cl, one row at most).
// References inside derived tables of the FROM clause, and inside the bodies of the WITH clause's common
// table expressions (Name AS (...)), belong to those and are left alone.
namespace SqlServer.StandIn;

public static class TSqlApply
{
    public static void Rewrite(List<TSqlToken> tokens)
    {
        for (int i = 0; i < tokens.Count; i++)
        {
            bool cross = tokens[i].Is("CROSS");
            if (!(cross || tokens[i].Is("OUTER"))) continue;
            int apply = TSqlRewriter.Next(tokens, i);
            int open = TSqlRewriter.Next(tokens, apply);
            if (!(apply < tokens.Count && tokens[apply].Is("APPLY") && open < tokens.Count && tokens[open].IsSymbol("("))) continue;

            int close = TSqlRewriter.Close(tokens, open);
            int aliasAt = TSqlRewriter.Next(tokens, close);
            if (aliasAt < tokens.Count && tokens[aliasAt].Is("AS")) aliasAt = TSqlRewriter.Next(tokens, aliasAt);
            int select = TSqlRewriter.Next(tokens, open);
            if (aliasAt >= tokens.Count || !tokens[select].Is("SELECT")) continue;

            TSqlSelectList list = TSqlSelectList.Read(tokens, select, close);
            if (cross && list.From >= 0) continue; // a CROSS APPLY that can drop rows is not rewritten

            string alias = tokens[aliasAt].Name;
            var values = new Dictionary<string, List<TSqlToken>>(StringComparer.OrdinalIgnoreCase);
            foreach (TSqlSelectList.Column column in list.Columns)
            {
                var value = new List<TSqlToken> { new(TSqlTokenKind.Symbol, "(") };
                if (list.From >= 0) value.Add(new(TSqlTokenKind.Word, "SELECT "));
                value.AddRange(column.Expression);
                if (list.From >= 0)
                {
                    value.Add(new(TSqlTokenKind.Space, " "));
                    value.AddRange(tokens.GetRange(list.From, close - list.From));
                }
                value.Add(new(TSqlTokenKind.Symbol, ")"));
                values[column.Name] = value;
            }

            for (int j = i; j <= aliasAt; j++) tokens[j] = new(TSqlTokenKind.Space, "");
            tokens[i] = new(TSqlTokenKind.Space, " ");
            Substitute(tokens, alias, values, i);
        }
    }

    static void Substitute(List<TSqlToken> tokens, string alias, Dictionary<string, List<TSqlToken>> values, int at)
    {
        (int start, int end) = Statement(tokens, at);
        for (int j = start; j < end; j++)
        {
            TSqlToken t = tokens[j];
            if (t.IsSymbol("(") && (tokens.ElementAtOrDefault(TSqlRewriter.Previous(tokens, j)) is { } before)
                && (before.Is("FROM") || before.Is("JOIN") || before.Is("APPLY") || before.Is("AS")))
            {
                j = TSqlRewriter.Close(tokens, j);
                continue;
            }

            int dot = TSqlRewriter.Next(tokens, j);
            int name = TSqlRewriter.Next(tokens, dot);
            if (t.IsName(alias) && dot < end && tokens[dot].IsSymbol(".") && name < end
                && values.TryGetValue(tokens[name].Name, out List<TSqlToken>? value)
                && !(tokens.ElementAtOrDefault(TSqlRewriter.Previous(tokens, j))?.IsSymbol(".") ?? false))
            {
                tokens.RemoveRange(j, name - j + 1);
                tokens.InsertRange(j, value.Select(v => new TSqlToken(v.Kind, v.Text)));
                end += value.Count - (name - j + 1);
                j += value.Count - 1;
            }
        }
    }

    /// <summary>The tokens of the query that holds index at: inside its enclosing parentheses, or the whole text.</summary>
    static (int Start, int End) Statement(List<TSqlToken> tokens, int at)
    {
        int depth = 0;
        for (int j = at - 1; j >= 0; j--)
        {
            if (tokens[j].IsSymbol(")")) depth++;
            else if (tokens[j].IsSymbol("(") && depth-- == 0) return (j + 1, TSqlRewriter.Close(tokens, j));
        }
        return (0, tokens.Count);
    }
}
