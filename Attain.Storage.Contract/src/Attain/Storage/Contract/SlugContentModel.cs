namespace Attain.Storage.Contract;

public class SlugContentModel
{
    /// <summary>
    /// Slug
    /// </summary>
    public string? Slug { get; set; }

    /// <summary>
    /// Content
    /// </summary>
    public string? Content { get; set; }

    /// <summary>
    /// Compact
    /// </summary>
    public bool Compact { get; set; }
}
