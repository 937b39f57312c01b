/*
 * Maps a stored help resource to three contract models: an image list item without bytes, a full
 * image model whose data is a base64 data URL, and a resource model carrying the raw bytes. The
 * last two use an empty byte array when ResourceData is missing.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Contract;
using Attain.Module.Help.Contract;
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public static class HelpResourceExtensions
{
    public static HelpImageItemModel ToImageItemModel(this HelpResource entity)
    {
        return new HelpImageItemModel
        {
            id = entity.Id,
            title = entity.Title,
            link = entity.Link,
            size = entity.Size,
            mimeType = entity.MimeType,
            type = entity.Type,
            dataId = entity.DataId,
            category = entity.CategoryId == null ? null : entity.Category?.ToModel()
        };
    }
    
    /// <summary>
    /// data has the form "data:&lt;mime&gt;;base64,&lt;bytes&gt;", which
    /// ImageUtilityService.ReadData splits back apart. Without ResourceData it ends in an empty
    /// payload, for example "data:image/png;base64,".
    /// </summary>
    public static HelpImageModel ToImageModel(this HelpResource entity)
    {
        return new HelpImageModel
        {
            id = entity.Id,
            title = entity.Title,
            link = entity.Link,
            size = entity.Size,
            mimeType = entity.MimeType,
            type = entity.Type,
            dataId = entity.DataId,
            data = $"data:{entity.MimeType};base64,{Convert.ToBase64String(entity.ResourceData?.Data ?? Array.Empty<byte>())}",
            category = entity.CategoryId == null ? null : entity.Category?.ToModel()
        };
    }
    
    /// <summary>
    /// The category is mapped only when CategoryId is above zero and Category was loaded, whereas
    /// the two image mappings test CategoryId for null.
    /// </summary>
    public static HelpResourceModel ToModel(this HelpResource entity)
    {
        return new HelpResourceModel
        {
            id = entity.Id,
            title = entity.Title,
            type = entity.Type,
            size = entity.Size,
            mimeType = entity.MimeType,
            link = entity.Link,
            dataId = entity.DataId,
            data = entity.ResourceData?.Data ?? Array.Empty<byte>(),
            category = entity.CategoryId > 0 ? entity.Category?.ToModel() : null
        };
    }
}
