namespace Attain.Module.Help.Contract;

/// <summary>
/// Image data container.
/// </summary> 
public class HelpImageModel : HelpImageItemModel
{
    /// <summary>
    /// Raw data of the image.
    /// </summary>
    public string data { get; set; }
}
