// Part of the SQL Server stand-in: rewrites the T-SQL constructs that Attain's SQL uses into SQLite's
// dialect, token by token (string literals, comments and [names] are never touched):
//   N'text' -> 'text'                          [dbo].[T], dbo.T -> [T], T
//   nvarchar(max) -> nvarchar                  ISNULL( -> IFNULL(
//   DATEDIFF(SECOND, ...) -> DATEDIFF('SECOND', ...) (also DATEADD; the functions are TSqlFunctions)
//   CAST(x AS date) -> date(x)                 OBJECT_ID(n[, type]) -> lookup in sqlite_master
//   SELECT TOP n ... -> SELECT ... LIMIT n     OFFSET x ROWS FETCH NEXT y ROWS ONLY -> LIMIT y OFFSET x
//   'a' + x + SPACE(1) -> 'a' || x || SPACE(1) (a + chain with a string operand)
//   INFORMATION_SCHEMA.TABLES/COLUMNS/...      -> subqueries over sqlite_master (TSqlInformationSchema)
//   SET IDENTITY_INSERT ... -> nothing (SQLite takes explicit keys as they are)
//   EXECUTE AS USER = ... -> PRAGMA query_only = 1 (the reader identity can only read)
//   EXEC [dbo].[P] a, @b = c -> the SQLite body of P (TSqlProcedures), with the arguments put in
//   CROSS/OUTER APPLY (SELECT ...) x -> the values of x's columns in place (TSqlApply)
//   SELECT ... FOR JSON PATH -> json_group_array of the rows (TSqlForJson)
using System.Text;

namespace SqlServer.StandIn;

public static class TSqlRewriter
{
    static readonly HashSet<string> StatementWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "WITH", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "SET", "BEGIN", "COMMIT",
        "ROLLBACK", "END", "PRAGMA", "EXEC", "EXECUTE", "DECLARE", "IF", "MERGE", "VALUES", "REPLACE", "ANALYZE",
        "VACUUM", "ATTACH", "DETACH", "REINDEX", "SAVEPOINT", "RELEASE", "EXPLAIN", "TRUNCATE", "PRINT", "THROW",
        "WHILE", "RETURN", "GO", "USE",
    };

    static readonly HashSet<string> MaxTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "nvarchar", "varchar", "varbinary",
    };

    static readonly HashSet<string> StringFunctions = new(StringComparer.OrdinalIgnoreCase)
    {
        "SPACE", "LTRIM", "RTRIM", "TRIM", "CONCAT", "CONCAT_WS", "REPLACE", "SUBSTRING", "LEFT", "RIGHT", "UPPER",
        "LOWER", "CHAR", "NCHAR", "STR", "FORMAT", "STUFF", "REPLICATE", "QUOTENAME", "STRING_AGG",
    };

    static readonly HashSet<string> ExpressionBoundaries = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "AS", "CASE", "WHEN", "THEN", "ELSE", "END", "ORDER",
        "GROUP", "BY", "HAVING", "JOIN", "UNION", "ALL", "IN", "IS", "LIKE", "BETWEEN", "SET", "VALUES", "INTO",
        "DISTINCT", "TOP", "OVER", "PARTITION", "ASC", "DESC", "WITH", "LEFT", "RIGHT", "INNER", "OUTER", "CROSS",
        "APPLY", "FOR", "EXISTS", "RETURN", "ESCAPE", "OFFSET", "FETCH", "ROWS",
    };

    static readonly HashSet<string> BoundarySymbols = new() { ",", ";", "=", "<", ">", "<=", ">=", "<>", "!=" };

    public static string Rewrite(string sql)
    {
        if (string.IsNullOrWhiteSpace(sql))
        {
            return sql;
        }

        List<TSqlToken> tokens = Tokenize(sql);
        RewriteStatements(tokens);
        TSqlApply.Rewrite(tokens);
        TSqlForJson.Rewrite(tokens);
        for (int i = 0; i < tokens.Count; i++)
        {
            RewriteAt(tokens, i);
        }
        RewriteConcatenation(tokens);

        var text = new StringBuilder(sql.Length + 16);
        TSqlToken previous = null;
        foreach (TSqlToken token in tokens)
        {
            // T-SQL ends a number at the first letter ("1 = 0AND ..."); SQLite needs the space.
            if (previous?.Kind == TSqlTokenKind.Number && token.Kind == TSqlTokenKind.Word)
            {
                text.Append(' ');
            }
            text.Append(token.Text);
            previous = token;
        }
        return text.ToString();
    }

    // ---- tokens ---------------------------------------------------------------------------------

    public static List<TSqlToken> Tokenize(string s)
    {
        var tokens = new List<TSqlToken>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            char next = i + 1 < s.Length ? s[i + 1] : '\0';
            int start = i;
            if (char.IsWhiteSpace(c))
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                tokens.Add(new(TSqlTokenKind.Space, s[start..i]));
            }
            else if (c == '-' && next == '-')
            {
                while (i < s.Length && s[i] != '\n') i++;
                tokens.Add(new(TSqlTokenKind.Space, s[start..i]));
            }
            else if (c == '/' && next == '*')
            {
                int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? s.Length : end + 2;
                tokens.Add(new(TSqlTokenKind.Space, s[start..i]));
            }
            else if (c == '\'' || ((c == 'N' || c == 'n') && next == '\''))
            {
                if (c != '\'') start = ++i; // N'text' is 'text' here
                i = ReadQuoted(s, i, '\'');
                tokens.Add(new(TSqlTokenKind.String, s[start..i]));
            }
            else if (c == '[')
            {
                i = ReadQuoted(s, i, ']');
                tokens.Add(new(TSqlTokenKind.Quoted, s[start..i]));
            }
            else if (c == '"' || c == '`')
            {
                i = ReadQuoted(s, i, c);
                tokens.Add(new(TSqlTokenKind.Quoted, s[start..i]));
            }
            else if (c == '@')
            {
                i++;
                while (i < s.Length && (IsNameChar(s[i]) || s[i] == '@')) i++;
                tokens.Add(new(TSqlTokenKind.Variable, s[start..i]));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(next)))
            {
                if (c == '0' && (next == 'x' || next == 'X'))
                {
                    i += 2;
                    while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                }
                else
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                    {
                        int e = i + 1;
                        if (e < s.Length && (s[e] == '+' || s[e] == '-')) e++;
                        if (e < s.Length && char.IsDigit(s[e]))
                        {
                            i = e;
                            while (i < s.Length && char.IsDigit(s[i])) i++;
                        }
                    }
                }
                tokens.Add(new(TSqlTokenKind.Number, s[start..i]));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < s.Length && IsNameChar(s[i])) i++;
                tokens.Add(new(TSqlTokenKind.Word, s[start..i]));
            }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                i += two is "<=" or ">=" or "<>" or "!=" or "||" or "!<" or "!>" ? 2 : 1;
                tokens.Add(new(TSqlTokenKind.Symbol, s[start..i]));
            }
        }
        return tokens;
    }

    static int ReadQuoted(string s, int i, char close)
    {
        i++;
        while (i < s.Length)
        {
            if (s[i] == close)
            {
                if (i + 1 < s.Length && s[i + 1] == close)
                {
                    i += 2;
                    continue;
                }
                return i + 1;
            }
            i++;
        }
        return i;
    }

    static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';

    /// <summary>The index of the next token that is not space, or tokens.Count.</summary>
    public static int Next(List<TSqlToken> tokens, int i)
    {
        for (i++; i < tokens.Count; i++)
        {
            if (tokens[i].Kind != TSqlTokenKind.Space) return i;
        }
        return tokens.Count;
    }

    /// <summary>The index of the previous token that is not space, or -1.</summary>
    public static int Previous(List<TSqlToken> tokens, int i)
    {
        for (i--; i >= 0; i--)
        {
            if (tokens[i].Kind != TSqlTokenKind.Space) return i;
        }
        return -1;
    }

    static TSqlToken? At(List<TSqlToken> tokens, int i) => i >= 0 && i < tokens.Count ? tokens[i] : null;

    /// <summary>The index of the ")" that closes the "(" at open, or tokens.Count.</summary>
    public static int Close(List<TSqlToken> tokens, int open)
    {
        int depth = 0;
        for (int i = open; i < tokens.Count; i++)
        {
            if (tokens[i].IsSymbol("(")) depth++;
            else if (tokens[i].IsSymbol(")") && --depth == 0) return i;
        }
        return tokens.Count;
    }

    static void Clear(List<TSqlToken> tokens, int from, int to)
    {
        for (int i = from; i <= to && i < tokens.Count; i++)
        {
            tokens[i].Text = "";
            tokens[i].Kind = TSqlTokenKind.Space;
        }
    }

    static string Join(List<TSqlToken> tokens, int from, int to)
    {
        var text = new StringBuilder();
        for (int i = from; i <= to && i < tokens.Count; i++) text.Append(tokens[i].Text);
        return text.ToString().Trim();
    }

    // ---- statements -----------------------------------------------------------------------------

    static void RewriteStatements(List<TSqlToken> tokens)
    {
        int start = 0;
        int depth = 0;
        bool first = true;
        for (int i = 0; i <= tokens.Count; i++)
        {
            if (i < tokens.Count)
            {
                if (tokens[i].IsSymbol("(")) depth++;
                else if (tokens[i].IsSymbol(")")) depth--;
                // Statements are split only at semicolons outside parentheses. SQL Server needs no
                // semicolon between statements, so unseparated statements reach RewriteStatement
                // as one, and an EXEC among them takes all the text that follows as its arguments.
                if (!(depth == 0 && tokens[i].IsSymbol(";"))) continue;
            }

            int f = Next(tokens, start - 1);
            if (f < i)
            {
                RewriteStatement(tokens, f, i, first);
                first = false;
            }
            start = i + 1;
        }
    }

    static void RewriteStatement(List<TSqlToken> tokens, int f, int end, bool first)
    {
        TSqlToken head = tokens[f];
        TSqlToken? second = At(tokens, Next(tokens, f));
        if (head.Is("SET") && second is not null && second.Is("IDENTITY_INSERT"))
        {
            Clear(tokens, f, end - 1);
        }
        else if (head.Is("EXECUTE") && second is not null && second.Is("AS"))
        {
            // Whatever user is named, this makes the whole connection read-only, where SQL Server
            // would apply that user's own permissions.
            Clear(tokens, f, end - 1);
            tokens[f] = new(TSqlTokenKind.Sqlite, "PRAGMA query_only = 1");
        }
        else if (head.Is("EXEC") || head.Is("EXECUTE"))
        {
            RewriteCall(tokens, Next(tokens, f), end, f);
        }
        else if (first && head.Kind is TSqlTokenKind.Word or TSqlTokenKind.Quoted && !StatementWords.Contains(head.Text)
                 && (second is null || second.IsSymbol(".") || second.IsSymbol(";") || second.Kind == TSqlTokenKind.Variable))
        {
            // a procedure called without EXEC, as the first statement of a batch
            RewriteCall(tokens, f, end, f);
        }
    }

    static void RewriteCall(List<TSqlToken> tokens, int nameAt, int end, int statementStart)
    {
        if (nameAt >= end) return;

        // [schema].[name] or name: the last part names the procedure
        int last = nameAt;
        while (At(tokens, Next(tokens, last)) is { } dot && dot.IsSymbol(".") && Next(tokens, Next(tokens, last)) < end)
        {
            last = Next(tokens, Next(tokens, last));
        }
        string name = tokens[last].Name;

        var positional = new List<string>();
        var named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int argStart = last + 1;
        int depth = 0;
        for (int i = argStart; i <= end; i++)
        {
            if (i < end)
            {
                if (tokens[i].IsSymbol("(")) depth++;
                else if (tokens[i].IsSymbol(")")) depth--;
                if (!(depth == 0 && tokens[i].IsSymbol(","))) continue;
            }

            int a = Next(tokens, argStart - 1);
            int z = Previous(tokens, i);
            if (a < i && z >= a)
            {
                // OUTPUT and OUT are dropped and the argument is bound as text. Nothing here
                // copies a value back to the caller's variable, as SQL Server does for OUTPUT
                // parameters.
                if (tokens[z].Is("OUTPUT") || tokens[z].Is("OUT")) z = Previous(tokens, z);
                int eq = Next(tokens, a);
                if (tokens[a].Kind == TSqlTokenKind.Variable && eq <= z && tokens[eq].IsSymbol("="))
                {
                    named[tokens[a].Text] = Argument(tokens, Next(tokens, eq), z);
                }
                else
                {
                    positional.Add(Argument(tokens, a, z));
                }
            }
            argStart = i + 1;
        }

        TSqlProcedure procedure = TSqlProcedures.Find(name);
        // Bind puts NULL for each parameter the call leaves out, where SQL Server uses the
        // parameter's declared default or fails with error 201 when it has none.
        string body = procedure.Bind(positional, named);
        Clear(tokens, statementStart, end - 1);
        tokens[statementStart] = new(TSqlTokenKind.Sqlite, body);
    }

    static string Argument(List<TSqlToken> tokens, int from, int to)
    {
        // The argument goes into the body as rewritten SQL text, so an expression such as a
        // function call is accepted here, whereas T-SQL EXEC takes only constants, variables and
        // DEFAULT.
        string text = Rewrite(Join(tokens, from, to));
        return Next(tokens, from) > to ? text : "(" + text + ")";
    }

    // ---- expressions ----------------------------------------------------------------------------

    static void RewriteAt(List<TSqlToken> tokens, int i)
    {
        TSqlToken t = tokens[i];
        if (t.Kind is not (TSqlTokenKind.Word or TSqlTokenKind.Quoted)) return;

        int n = Next(tokens, i);
        TSqlToken? next = At(tokens, n);
        bool call = next is not null && next.IsSymbol("(");

        // Only the dbo prefix is removed. A name under another schema keeps its prefix, which
        // SQLite reads as the name of an attached database.
        if (t.IsName("dbo") && next is not null && next.IsSymbol(".") && !(At(tokens, Previous(tokens, i))?.IsSymbol(".") ?? false))
        {
            Clear(tokens, i, n);
        }
        else if (t.IsName("INFORMATION_SCHEMA") && next is not null && next.IsSymbol("."))
        {
            int v = Next(tokens, n);
            if (At(tokens, v) is { } view && TSqlInformationSchema.Find(view.Name) is { } query)
            {
                Clear(tokens, i, v);
                tokens[i] = new(TSqlTokenKind.Sqlite, "(" + query + ")");
            }
        }
        else if (t.Kind == TSqlTokenKind.Word && MaxTypes.Contains(t.Text) && call
                 && At(tokens, Next(tokens, n)) is { } max && max.Is("max")
                 && At(tokens, Next(tokens, Next(tokens, n))) is { } close && close.IsSymbol(")"))
        {
            Clear(tokens, i + 1, Next(tokens, Next(tokens, n)));
        }
        else if (t.Is("ISNULL") && call)
        {
            // T-SQL ISNULL converts its result to the first argument's type, but IFNULL does not.
            // For a varchar(2) column with 'abcd' as the fallback, SQL Server gives 'ab' and this
            // gives 'abcd'.
            t.Text = "IFNULL";
        }
        else if ((t.Is("DATEDIFF") || t.Is("DATEADD")) && call)
        {
            int p = Next(tokens, n);
            if (At(tokens, p) is { Kind: TSqlTokenKind.Word } part)
            {
                part.Kind = TSqlTokenKind.String;
                part.Text = "'" + part.Text + "'";
            }
        }
        else if (t.Is("CAST") && call)
        {
            RewriteCastAsDate(tokens, i, n);
        }
        else if (t.Is("OBJECT_ID") && call)
        {
            int c = Close(tokens, n);
            if (c < tokens.Count)
            {
                t.Kind = TSqlTokenKind.Sqlite;
                // Yields the table's rootpage instead of a SQL Server object id; a view's rootpage
                // is 0. Procedures and other object kinds are never found, so they give NULL,
                // where SQL Server returns their id.
                t.Text = "(SELECT m.rootpage FROM sqlite_master AS m WHERE m.type IN ('table', 'view') AND m.name = tsql_object_name";
                tokens[c] = new(TSqlTokenKind.Sqlite, ") COLLATE NOCASE)");
            }
        }
        else if (t.Is("TOP"))
        {
            RewriteTop(tokens, i);
        }
        else if (t.Is("OFFSET"))
        {
            RewriteOffsetFetch(tokens, i);
        }
    }

    static void RewriteCastAsDate(List<TSqlToken> tokens, int cast, int open)
    {
        int close = Close(tokens, open);
        if (close >= tokens.Count) return;

        int depth = 0;
        int @as = -1;
        for (int j = open + 1; j < close; j++)
        {
            if (tokens[j].IsSymbol("(")) depth++;
            else if (tokens[j].IsSymbol(")")) depth--;
            else if (depth == 0 && tokens[j].Is("AS")) @as = j;
        }
        if (@as < 0) return;

        int type = Next(tokens, @as);
        if (Next(tokens, type) != close) return;
        if (tokens[type].Is("date") || tokens[type].Is("time"))
        {
            // SQLite's date() and time() return text, and time() has no fractional seconds, unlike
            // SQL Server's time(7). A value that cannot be read as a date gives NULL here, where
            // SQL Server's CAST fails with a conversion error.
            tokens[cast].Text = tokens[type].Text.ToLowerInvariant();
            Clear(tokens, Previous(tokens, @as) + 1, close - 1);
        }
    }

    static void RewriteTop(List<TSqlToken> tokens, int top)
    {
        TSqlToken? before = At(tokens, Previous(tokens, top));
        if (before is null || !(before.Is("SELECT") || before.Is("DISTINCT") || before.Is("ALL"))) return;

        int count = Next(tokens, top);
        if (count >= tokens.Count) return;
        int countEnd = tokens[count].IsSymbol("(") ? Close(tokens, count) : count;
        if (countEnd >= tokens.Count) return;
        if (At(tokens, Next(tokens, countEnd)) is { } after && (after.Is("PERCENT") || after.Is("WITH"))) return;

        string limit = Join(tokens, count, countEnd);
        Clear(tokens, top, countEnd);

        int depth = 0;
        int end = countEnd + 1;
        for (; end < tokens.Count; end++)
        {
            TSqlToken t = tokens[end];
            if (t.IsSymbol("(")) depth++;
            else if (t.IsSymbol(")") && depth-- == 0) break;
            else if (depth == 0 && (t.IsSymbol(";") || t.Is("UNION") || t.Is("EXCEPT") || t.Is("INTERSECT"))) break;
        }
        tokens.Insert(end, new(TSqlTokenKind.Sqlite, " LIMIT " + limit + " "));
    }

    static void RewriteOffsetFetch(List<TSqlToken> tokens, int offset)
    {
        int rows = FindAtSameDepth(tokens, offset + 1, "ROWS", "ROW");
        if (rows < 0) return;
        string skip = Join(tokens, offset + 1, rows - 1);

        string take = "-1";
        int last = rows;
        int fetch = Next(tokens, rows);
        if (At(tokens, fetch) is { } f && f.Is("FETCH"))
        {
            int firstOrNext = Next(tokens, fetch);
            int fetchRows = FindAtSameDepth(tokens, firstOrNext + 1, "ROWS", "ROW");
            int only = Next(tokens, fetchRows);
            if (fetchRows < 0 || !(At(tokens, only)?.Is("ONLY") ?? false)) return;
            take = Join(tokens, firstOrNext + 1, fetchRows - 1);
            last = only;
        }

        Clear(tokens, offset + 1, last);
        tokens[offset] = new(TSqlTokenKind.Sqlite, "LIMIT " + take + " OFFSET " + skip);
    }

    static int FindAtSameDepth(List<TSqlToken> tokens, int from, params string[] words)
    {
        int depth = 0;
        for (int i = from; i < tokens.Count; i++)
        {
            TSqlToken t = tokens[i];
            if (t.IsSymbol("(")) depth++;
            else if (t.IsSymbol(")") && depth-- == 0) return -1;
            else if (depth == 0 && t.IsSymbol(";")) return -1;
            else if (depth == 0 && words.Any(t.Is)) return i;
        }
        return -1;
    }

    // ---- + on strings ---------------------------------------------------------------------------

    static void RewriteConcatenation(List<TSqlToken> tokens)
    {
        for (int i = 0; i < tokens.Count; i++)
        {
            if (!tokens[i].IsSymbol("+")) continue;

            int from = RunEdge(tokens, i, -1);
            int to = RunEdge(tokens, i, +1);
            // A + chain becomes || only when a string literal, a listed string function or a cast
            // to a char type sits at its top level. A + of two text columns stays +, which SQLite
            // evaluates numerically, where SQL Server would concatenate.
            if (!HasStringOperand(tokens, from, to)) continue;

            int depth = 0;
            for (int j = from; j <= to; j++)
            {
                if (tokens[j].IsSymbol("(")) depth++;
                else if (tokens[j].IsSymbol(")")) depth--;
                else if (depth == 0 && tokens[j].IsSymbol("+")) tokens[j].Text = "||";
            }
        }
    }

    /// <summary>The last token, going in direction step from plus, that belongs to plus's expression.</summary>
    static int RunEdge(List<TSqlToken> tokens, int plus, int step)
    {
        int depth = 0;
        int edge = plus;
        for (int j = plus + step; j >= 0 && j < tokens.Count; j += step)
        {
            TSqlToken t = tokens[j];
            bool open = t.IsSymbol(step > 0 ? "(" : ")");
            bool close = t.IsSymbol(step > 0 ? ")" : "(");
            if (open) depth++;
            else if (close && depth-- == 0) break;
            else if (depth == 0 && (t.Kind == TSqlTokenKind.Sqlite
                                    || (t.Kind == TSqlTokenKind.Symbol && BoundarySymbols.Contains(t.Text))
                                    || (t.Kind == TSqlTokenKind.Word && ExpressionBoundaries.Contains(t.Text)))) break;
            edge = j;
        }
        return edge;
    }

    static bool HasStringOperand(List<TSqlToken> tokens, int from, int to)
    {
        int depth = 0;
        for (int j = from; j <= to; j++)
        {
            TSqlToken t = tokens[j];
            if (t.IsSymbol("(")) depth++;
            else if (t.IsSymbol(")")) depth--;
            else if (depth == 0 && t.Kind == TSqlTokenKind.String) return true;
            else if (depth == 0 && t.Kind == TSqlTokenKind.Word && StringFunctions.Contains(t.Text)
                     && (At(tokens, Next(tokens, j))?.IsSymbol("(") ?? false)) return true;
            else if (depth == 0 && t.Is("CAST") && IsCastToText(tokens, Next(tokens, j))) return true;
        }
        return false;
    }

    static bool IsCastToText(List<TSqlToken> tokens, int open)
    {
        if (!(At(tokens, open)?.IsSymbol("(") ?? false)) return false;
        int close = Close(tokens, open);
        for (int j = close - 1; j > open; j--)
        {
            if (tokens[j].Is("AS"))
            {
                return At(tokens, Next(tokens, j)) is { Kind: TSqlTokenKind.Word } type
                       && (type.Text.EndsWith("char", StringComparison.OrdinalIgnoreCase)
                           || type.Text.Equals("text", StringComparison.OrdinalIgnoreCase)
                           || type.Text.Equals("ntext", StringComparison.OrdinalIgnoreCase));
            }
        }
        return false;
    }
}
