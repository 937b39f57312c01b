namespace Attain.Module.Help.Contract.Reading;

/// <summary>
/// The help articles resolved for one product version, as returned by
/// <see cref="IHelpReader.GetCorpusAsync"/>.
/// </summary>
public sealed class HelpCorpusSnapshot
{
    /// <summary>The change stamp of the help tables when the snapshot was read.</summary>
    public string Stamp { get; init; } = string.Empty;

    /// <summary>The product version the articles were resolved for.</summary>
    public string ResolvedFor { get; init; } = string.Empty;

    /// <summary>One article per slug, the version that applies.</summary>
    public IReadOnlyList<HelpArticleRecord> Articles { get; init; } = [];

    /// <summary>Every help category, used or not.</summary>
    public IReadOnlyList<HelpCategoryRecord> Categories { get; init; } = [];
}
