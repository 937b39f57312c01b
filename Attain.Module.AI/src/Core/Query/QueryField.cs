namespace Attain.Module.AI.Core.Query;

/// <summary>A plain field listed per record; <paramref name="Json"/> marks a column holding a JSON list.</summary>
public sealed record QueryField(
    string Name,
    string ColumnSql,
    bool Json = false);
