using Attain.Core.Contract;

namespace Attain.Module.Help.Contract;

/// <summary>
/// Category data container.
/// </summary> 
public class HelpCategoryModel
{
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public int id { get; set; }
    
    /// <summary>
    /// Title of the category.
    /// </summary>
    public string title { get; set; } = string.Empty;
    
    /// <summary>
    /// Slug of the category.
    /// </summary>
    public string slug { get; set; } = string.Empty;
    
    /// <summary>
    /// Marks the category as special. 
    /// </summary>
    public bool special { get; set; }

    /// <summary>
    /// Description of the category. 
    /// </summary>
    public string description { get; set; } = string.Empty;
}
