using Attain.Contract;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Help.Contract;
using Attain.Module.Help.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core.Utility;

/// <summary>
/// Reads and maintains the images of the help articles: the <see cref="HelpResource"/> rows of type
/// <see cref="HelpResourceType.Image"/> and their data (<see cref="HelpResourceData"/>).
/// </summary>
[ServiceExport(typeof(IImageUtilityService), typeof(IHelpCoreUtilityService))]
[ServiceFilter]
public class ImageUtilityService : HelpCoreUtilityService, IImageUtilityService
{
    public ImageUtilityService(HelpCoreDependencies coreDependencies) : base(coreDependencies)
    {
    }

    #region Async

    [LogBefore("get {take} help images from {skip} for '{search}'")]
    public async Task<ICollection<HelpImageItemModel>> GetImagesAsync(int skip, int take, string search)
        => await Task.FromResult(GetImages(skip, take, search));

    [LogBefore("get the help image #{id}")]
    public async Task<HelpImageModel> GetImageAsync(int id)
        => await Task.FromResult(GetImage(id));

    [LogBefore("get the help image '{link}'")]
    public async Task<HelpImageModel> GetImageAsync(string link)
        => await Task.FromResult(GetImage(link));

    [LogBefore("create the help image '{model.title}'")]
    public async Task<HelpImageModel> CreateImageAsync(HelpImageModel model)
        => await Task.FromResult(CreateImage(model));

    [LogBefore("update the help image #{model.id}")]
    public async Task<HelpImageModel> UpdateImageAsync(HelpImageModel model)
        => await Task.FromResult(UpdateImage(model));

    [LogBefore("delete the help image #{id}")]
    public async Task<bool> DeleteImageAsync(int id)
        => await Task.FromResult(DeleteImage(id));

    #endregion

    #region sync

    /// <summary>
    /// A page of the images whose title or link contains <paramref name="search"/> (all images
    /// when it is blank), ordered by title.
    /// </summary>
    public ICollection<HelpImageItemModel> GetImages(int skip, int take, string search)
    {
        var images = Db.Set<HelpResource>().AsNoTracking()
            .Include(r => r.Category)
            .Where(r => r.Type == HelpResourceType.Image);
        if (!string.IsNullOrWhiteSpace(search))
            images = images.Where(r => r.Title.Contains(search) || r.Link.Contains(search));
        return images
            .OrderBy(r => r.Title).ThenBy(r => r.Id)
            .Skip(skip).Take(take)
            .AsEnumerable()
            .Select(r => r.ToImageItemModel())
            .ToList();
    }

    /// <exception cref="ArgumentException">No image has the ID.</exception>
    public HelpImageModel GetImage(int id)
        => (Images().FirstOrDefault(r => r.Id == id)
            ?? throw new ArgumentException($"The ID={id} of the help image is not valid.", nameof(id)))
            .ToImageModel();

    /// <exception cref="ArgumentException">No image has the link.</exception>
    public HelpImageModel GetImage(string link)
        => (Images().FirstOrDefault(r => r.Link == link)
            ?? throw new ArgumentException($"The help image '{link}' does not exist.", nameof(link)))
            .ToImageModel();

    /// <summary>
    /// Stores a new image; <see cref="HelpImageModel.data"/> holds its bytes as a data URL
    /// ("data:&lt;mime&gt;;base64,...") or as plain base64.
    /// </summary>
    public HelpImageModel CreateImage(HelpImageModel model)
    {
        var (mimeType, data) = ReadData(model.data);
        var entity = new HelpResource
        {
            Title = model.title,
            Type = HelpResourceType.Image,
            MimeType = model.mimeType ?? mimeType,
            Size = data.LongLength,
            Link = model.link,
            DataId = Guid.NewGuid(),
            CategoryId = model.category?.id > 0 ? model.category.id : null,
            ResourceData = new HelpResourceData { Data = data },
        };
        Db.Set<HelpResource>().Add(entity);
        Db.SaveChanges();
        return GetImage(entity.Id);
    }

    /// <summary>
    /// Updates the image's title, link and category and, when <see cref="HelpImageModel.data"/> is
    /// given, its bytes.
    /// </summary>
    /// <exception cref="ArgumentException">No image has the ID of the model.</exception>
    public HelpImageModel UpdateImage(HelpImageModel model)
    {
        var entity = Images().FirstOrDefault(r => r.Id == model.id)
                     ?? throw new ArgumentException($"The ID={model.id} of the help image is not valid.", nameof(model.id));
        Db.Set<HelpResource>().Modify(entity);
        entity.Title = model.title;
        entity.Link = model.link;
        entity.CategoryId = model.category?.id > 0 ? model.category.id : null;
        if (!string.IsNullOrEmpty(model.data))
        {
            var (mimeType, data) = ReadData(model.data);
            entity.MimeType = model.mimeType ?? mimeType;
            entity.Size = data.LongLength;
            entity.DataId = Guid.NewGuid();
            if (entity.ResourceData == null)
            {
                entity.ResourceData = new HelpResourceData { Data = data };
            }
            else
            {
                Db.Set<HelpResourceData>().Modify(entity.ResourceData);
                entity.ResourceData.Data = data;
            }
        }
        Db.SaveChanges();
        return GetImage(entity.Id);
    }

    /// <summary>
    /// Deletes the image and its data; false when no image has the ID.
    /// </summary>
    public bool DeleteImage(int id)
    {
        var entity = Images().FirstOrDefault(r => r.Id == id);
        if (entity == null)
            return false;
        var data = entity.ResourceData;
        Db.Set<HelpResource>().Remove(entity);
        Db.SaveChanges();
        if (data != null)
        {
            Db.Set<HelpResourceData>().Remove(data);
            Db.SaveChanges();
        }
        return true;
    }

    #endregion

    private IQueryable<HelpResource> Images()
        => Db.Set<HelpResource>()
            .Include(r => r.Category)
            .Include(r => r.ResourceData)
            .Where(r => r.Type == HelpResourceType.Image);

    /// <summary>
    /// Splits a data URL into its mime type and bytes; plain base64 gives no mime type.
    /// </summary>
    private static (string? MimeType, byte[] Data) ReadData(string? data)
    {
        if (string.IsNullOrEmpty(data))
            return (null, Array.Empty<byte>());
        string? mimeType = null;
        var comma = data.IndexOf(',');
        if (data.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0)
        {
            var header = data.Substring(5, comma - 5);
            mimeType = header.Split(';')[0];
            data = data.Substring(comma + 1);
        }
        return (mimeType, Convert.FromBase64String(data));
    }
}
