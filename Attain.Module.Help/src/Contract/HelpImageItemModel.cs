using Attain.Contract;
using System;

namespace Attain.Module.Help.Contract;

/// <summary>
/// Image list item container.
/// </summary> 
public class HelpImageItemModel
{
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public int id { get; set; }
    
    /// <summary>
    /// Title of the image.
    /// </summary>
    public string title { get; set; } = string.Empty;

    /// <summary>
    /// Size of the data in bytes.
    /// </summary>
    public long size { get; set; }
    
    /// <summary>
    /// Mime type to be rendered in the response.
    /// </summary>
    public string mimeType { get; set; }
    
    /// <summary>
    /// Type of the image.
    /// </summary>
    public HelpResourceType type { get; set; }
    
    /// <summary>
    /// Link of the image.
    /// </summary>
    public string link { get; set; } = string.Empty;
    
    /// <summary>
    /// Guid generated for the image.
    /// </summary>
    public Guid dataId { get; set; }
    
    /// <summary>
    /// Category of the image.
    /// </summary>
    public HelpCategoryModel category { get; set; }
}
