namespace Attain.Module.Help.Contract.Reading;

/// <summary>
/// One help category, flattened for reading.
/// </summary>
public sealed class HelpCategoryRecord
{
    public int Id { get; init; }

    public string Slug { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;

    public string? Description { get; init; }

    public bool Special { get; init; }
}
