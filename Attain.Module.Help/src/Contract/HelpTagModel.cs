using Attain.Core.Contract;

namespace Attain.Module.Help.Contract;

/// <summary>
/// Help article tags data container.
/// </summary> 
public class HelpTagModel
{
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public int id { get; set; }
    
    /// <summary>
    /// Title of the tag.
    /// </summary>
    public string title { get; set; } = string.Empty;
    
    /// <summary>
    /// Slug of the tag. 
    /// </summary>
    public string slug { get; set; } = string.Empty;
}
