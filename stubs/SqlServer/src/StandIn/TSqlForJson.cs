// Part of the SQL Server stand-in: SELECT ... FOR JSON PATH as SQLite's JSON functions. The select
// becomes the source of one JSON array of objects, named as its columns; like FOR JSON, members
// that are NULL are left out and an empty result gives NULL:
//   (SELECT x.Id AS id, ... ORDER BY x.Id FOR JSON PATH)
//   -> (SELECT json_group_array(json_patch('{}', json_object('id', [id], ...))) FROM (SELECT x.Id AS id, ... ORDER BY x.Id) HAVING COUNT(*) > 0)
namespace SqlServer.StandIn;

public static class TSqlForJson
{
    public static void Rewrite(List<TSqlToken> tokens)
    {
        for (int i = 0; i < tokens.Count; i++)
        {
            if (!tokens[i].Is("FOR")) continue;
            int json = TSqlRewriter.Next(tokens, i);
            int path = TSqlRewriter.Next(tokens, json);
            if (!(json < tokens.Count && tokens[json].Is("JSON") && path < tokens.Count && tokens[path].Is("PATH"))) continue;

            int select = SelectOf(tokens, i);
            if (select < 0) continue;

            TSqlSelectList list = TSqlSelectList.Read(tokens, select, i);
            string members = string.Join(", ", list.Columns.Select(c => $"'{c.Name.Replace("'", "''")}', [{c.Name.Replace("]", "]]")}]"));

            for (int j = i; j <= path; j++) tokens[j] = new(TSqlTokenKind.Space, "");
            tokens[i] = new(TSqlTokenKind.Sqlite, ") HAVING COUNT(*) > 0");
            tokens.Insert(select, new(TSqlTokenKind.Sqlite, $"SELECT json_group_array(json_patch('{{}}', json_object({members}))) FROM ("));
            i++;
        }
    }

    /// <summary>The SELECT that the clause at index at closes: the first token after the "(" that encloses it.</summary>
    static int SelectOf(List<TSqlToken> tokens, int at)
    {
        int depth = 0;
        for (int j = at - 1; j >= 0; j--)
        {
            if (tokens[j].IsSymbol(")")) depth++;
            else if (tokens[j].IsSymbol("(") && depth-- == 0)
            {
                int select = TSqlRewriter.Next(tokens, j);
                return tokens[select].Is("SELECT") ? select : -1;
            }
        }
        int first = TSqlRewriter.Next(tokens, -1);
        return first < tokens.Count && tokens[first].Is("SELECT") ? first : -1;
    }
}
