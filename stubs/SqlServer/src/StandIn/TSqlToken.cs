// Part of the SQL Server stand-in: one token of T-SQL text, as TSqlRewriter reads and rewrites it.
namespace SqlServer.StandIn;

public enum TSqlTokenKind
{
    Space,      // white space and comments
    Word,       // keyword or bare name
    Quoted,     // [name] or "name"
    String,     // 'text' (an N prefix is dropped)
    Number,
    Variable,   // @name, @@name
    Symbol,     // operators and punctuation
    Sqlite,     // text already in SQLite's dialect, left as it is
}

public sealed class TSqlToken
{
    public TSqlToken(TSqlTokenKind kind, string text)
    {
        Kind = kind;
        Text = text;
    }

    public TSqlTokenKind Kind { get; set; }

    public string Text { get; set; }

    public bool Is(string word)
        => Kind == TSqlTokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);

    public bool IsSymbol(string symbol) => Kind == TSqlTokenKind.Symbol && Text == symbol;

    /// <summary>The name without brackets or quotes.</summary>
    public string Name => Kind == TSqlTokenKind.Quoted ? Text[1..^1] : Text;

    public bool IsName(string name)
        => Kind is TSqlTokenKind.Word or TSqlTokenKind.Quoted && string.Equals(Name, name, StringComparison.OrdinalIgnoreCase);

    public override string ToString() => Text;
}
