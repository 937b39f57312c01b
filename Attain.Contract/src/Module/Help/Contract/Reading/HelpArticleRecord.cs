namespace Attain.Module.Help.Contract.Reading;

/// <summary>
/// One help article, flattened for reading.
/// </summary>
public sealed class HelpArticleRecord
{
    public int Id { get; init; }

    /// <summary>The article's slug, trimmed.</summary>
    public string Slug { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;

    public string Content { get; init; } = string.Empty;

    public int Order { get; init; }

    /// <summary>The slug of the parent article, or null.</summary>
    public string? ParentSlug { get; init; }

    public HelpCategoryRecord? Category { get; init; }

    public IReadOnlyList<HelpTagRecord> Tags { get; init; } = [];

    public DateTime ModifiedAt { get; init; }

    /// <summary>The version text of the chosen row, or null for the current-era row.</summary>
    public string? RowVersion { get; init; }

    /// <summary>The next newer version text of the same article, or null.</summary>
    public string? NextVersion { get; init; }
}
