using System.ComponentModel.DataAnnotations.Schema;
using Attain.Contract;
using Attain.Module.Help.Contract;
using Attain.Storage.Contract;
using Attain.Storage.Contract.Models;

namespace Attain.Module.Help.Storage.Entities;

public class HelpResource : SharedVersionable
{
    public int Id { get; set; }
    public string Title { get; set; }
    public HelpResourceType Type { get; set; }
    public long Size { get; set; }
    public string MimeType { get; set; }
    public string Link { get; set; }
    public Guid DataId { get; set; }
    public HelpResourceData ResourceData { get; set; }
    
    [ForeignKey("Category")]
    public int? CategoryId { get; set; }
    public HelpCategory Category { get; set; }
}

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
            data = $"data:{entity.MimeType};base64,{Convert.ToBase64String(entity.ResourceData?.Data)}",
            category = entity.CategoryId == null ? null : entity.Category?.ToModel()
        };
    }
    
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
