using Attain.Contract;
using System;

namespace Attain.Module.Help.Contract;

public class HelpResourceModel
{
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public int id { get; set; }
    
    /// <summary>
    /// Title of the resource.
    /// </summary>
    public string title { get; set; }

    /// <summary>
    /// Type of the resource.
    /// </summary>
    public HelpResourceType type { get; set; }

    /// <summary>
    /// Size of the data in bytes.
    /// </summary>
    public long size { get; set; }
    
    /// <summary>
    /// Mime type to be rendered in the response.
    /// </summary>
    public string mimeType { get; set; }
    
    /// <summary>
    /// Link of the resource.
    /// </summary>
    public string link { get; set; }

    /// <summary>
    /// Guid generated for the resource.
    /// </summary>
    public Guid dataId { get; set; }

    /// <summary>
    /// Raw data of the resource.
    /// </summary>
    public byte[] data { get; set; }
    
    /// <summary>
    /// Category of the resource.
    /// </summary>
    public HelpCategoryModel category { get; set; }
}
