namespace Attain.Module.Help.Contract.Reading;

/// <summary>
/// One help tag of an article, flattened for reading.
/// </summary>
public sealed class HelpTagRecord
{
    public string Slug { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;
}
