/*
 * Serves and maintains the help tags. Each Async method runs its synchronous counterpart before
 * returning an already completed task. Lists and slug lookups use untracked queries, while Find
 * loads a tracked tag by ID and throws ArgumentException when no tag has that ID. As a result,
 * GetTag(int), UpdateTag and DeleteTag all fail the same way for an unknown ID. Create and update
 * return the model of the entity they just saved, without reading it back.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Help.Contract;
using Attain.Module.Help.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core.Utility;

/// <summary>
/// Reads and maintains the help tags (<see cref="HelpTag"/>).
/// </summary>
[ServiceExport(typeof(ITagUtilityService), typeof(IHelpCoreUtilityService))]
[ServiceFilter]
public class TagUtilityService : HelpCoreUtilityService, ITagUtilityService
{
    public TagUtilityService(HelpCoreDependencies coreDependencies) : base(coreDependencies)
    {
    }

    #region Async

    /// <summary>
    /// The check compares slugs, not titles, and is true when any tag has the slug.
    /// </summary>
    [LogBefore("check whether the help tag '{tag}' exists")]
    public async Task<bool> CheckIfExistsAsync(string tag)
        => await Task.FromResult(CheckIfExists(tag));

    [LogBefore("get the default help tag")]
    public async Task<HelpTagModel> GetDefaultTagAsync()
        => await Task.FromResult(GetDefaultTag());

    [LogBefore("get all help tags")]
    public async Task<ICollection<HelpTagModel>> GetAllTagsAsync()
        => await Task.FromResult(GetAllTags());

    [LogBefore("get the help tag #{id}")]
    public async Task<HelpTagModel> GetTagAsync(int id)
        => await Task.FromResult(GetTag(id));

    [LogBefore("get the help tag '{slug}'")]
    public async Task<HelpTagModel> GetTagAsync(string slug)
        => await Task.FromResult(GetTag(slug));

    [LogBefore("create the help tag '{tag.slug}'")]
    public async Task<HelpTagModel> CreateTagAsync(HelpTagModel tag)
        => await Task.FromResult(CreateTag(tag));

    [LogBefore("update the help tag #{model.id}")]
    public async Task<HelpTagModel> UpdateTagAsync(HelpTagModel model)
        => await Task.FromResult(UpdateTag(model));

    [LogBefore("delete the help tag #{id}")]
    public async Task DeleteTagAsync(int id)
    {
        DeleteTag(id);
        await Task.CompletedTask;
    }

    #endregion

    #region Sync

    /// <summary>
    /// Whether a tag with the slug <paramref name="tag"/> exists.
    /// </summary>
    public bool CheckIfExists(string tag)
        => Db.Set<HelpTag>().Any(t => t.Slug == tag);

    /// <summary>
    /// A new, empty tag.
    /// </summary>
    public HelpTagModel GetDefaultTag()
        => new HelpTagModel();

    /// <summary>
    /// Tags are sorted by Title in the query; ToModel runs in memory after AsEnumerable.
    /// </summary>
    public ICollection<HelpTagModel> GetAllTags()
        => Db.Set<HelpTag>().AsNoTracking()
            .OrderBy(t => t.Title)
            .AsEnumerable()
            .Select(t => t.ToModel())
            .ToList();

    /// <exception cref="ArgumentException">No tag has the ID.</exception>
    public HelpTagModel GetTag(int id)
        => Find(id).ToModel();

    /// <exception cref="ArgumentException">No tag has the slug.</exception>
    public HelpTagModel GetTag(string slug)
    {
        // This read is untracked because the row is only mapped, never changed.
        var tag = Db.Set<HelpTag>().AsNoTracking().FirstOrDefault(t => t.Slug == slug);
        if (tag == null)
            throw new ArgumentException($"The help tag '{slug}' does not exist.", nameof(slug));
        return tag.ToModel();
    }

    public HelpTagModel CreateTag(HelpTagModel tag)
    {
        // Only Title and Slug come from the model; its id is ignored.
        var entity = new HelpTag
        {
            Title = tag.title,
            Slug = tag.slug,
        };
        Db.Set<HelpTag>().Add(entity);
        Db.SaveChanges();
        // The model is built from the entity just saved, not from a fresh read.
        return entity.ToModel();
    }

    /// <exception cref="ArgumentException">No tag has the ID of the model.</exception>
    public HelpTagModel UpdateTag(HelpTagModel model)
    {
        // Find throws for an unknown ID before any field is touched.
        var entity = Find(model.id);
        Db.Set<HelpTag>().Modify(entity);
        entity.Title = model.title;
        entity.Slug = model.slug;
        Db.SaveChanges();
        return entity.ToModel();
    }

    /// <summary>
    /// Deletes the tag and its links to articles.
    /// </summary>
    /// <exception cref="ArgumentException">No tag has the ID.</exception>
    public void DeleteTag(int id)
    {
        var entity = Find(id);
        // Find has already run, so an unknown ID throws before any link is removed. The article
        // links to this tag and the tag itself are then written by one SaveChanges.
        Db.Set<CORHelpToTag>().RemoveMany(l => l.TagId == id);
        Db.Set<HelpTag>().Remove(entity);
        Db.SaveChanges();
    }

    #endregion

    /// <summary>
    /// This is a tracked lookup, unlike GetTag(string), because UpdateTag and DeleteTag change or
    /// remove the row it returns.
    /// </summary>
    private HelpTag Find(int id)
        => Db.Set<HelpTag>().FirstOrDefault(t => t.Id == id)
           ?? throw new ArgumentException($"The ID={id} of the help tag is not valid.", nameof(id));
}
