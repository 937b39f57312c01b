/*
 * Builds a snapshot of the help articles that apply to one product version, together with a change
 * stamp over the help tables. GetCorpusAsync parses the version, takes the stamp through
 * GetStampAsync, then loads every article with its category, version, tags and tag links. It
 * passes those rows to HelpVersionResolver and maps what it returns to flat records. Each public
 * method opens and disposes its own context from _asyncDbFactory.
 */
using System.Linq.Expressions;
using Attain.Module.Help.Contract.Reading;
using Attain.Module.Help.Core.Versioning;
using Attain.Module.Help.Storage;
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core.Reading;

[Export(typeof(IHelpReader), DependencyScope.Scoped)]
public class HelpReader : HelpCoreUtilityService, IHelpReader
{
    public HelpReader(HelpCoreDependencies coreDependencies) : base(coreDependencies)
    {
    }

    /// <inheritdoc />
    public async Task<string> GetStampAsync(CancellationToken cancellationToken = default)
    {
        await using var db = _asyncDbFactory.CreateDbContext();

        // The five queries are awaited one after another because a single DbContext cannot run two
        // queries at once. The fixed order keeps each table in the same slot of the joined stamp.
        var parts = new[]
        {
            await StampOfAsync(db.Set<CORHelp>(), cancellationToken),
            await StampOfAsync(db.Set<HelpCategory>(), cancellationToken),
            await StampOfAsync(db.Set<HelpTag>(), cancellationToken),
            await StampOfAsync(db.Set<CORHelpToTag>(), cancellationToken),
            await StampOfAsync(db.Set<HelpVersion>(), cancellationToken),
        };

        // For example, with an empty tag table the third slot reads "0", as in "3:…:7|2:…:2|0|…".
        return string.Join("|", parts);
    }

    /// <summary>
    /// A MAX + COUNT + SUM in one round trip: row count, latest <c>ModifiedAt</c> and the sum of
    /// <c>Version</c>, or "0" for an empty set.
    /// </summary>
    private static async Task<string> StampOfAsync<TEntity>(IQueryable<TEntity> set, CancellationToken cancellationToken)
        where TEntity : SharedVersionable<Guid>
    {
        // Grouping on a constant folds the whole table into one group. An empty table yields no
        // group, so the row is null. Versions are summed as long.
        var row = await set
            .GroupBy(_ => 1)
            .Select(g => new { Count = g.Count(), Max = g.Max(e => e.ModifiedAt), Sum = g.Sum(e => (long)e.Version) })
            .FirstOrDefaultAsync(cancellationToken);

        // For example, three rows with versions 1, 2 and 4 give "3:<ticks of latest
        // ModifiedAt>:7".
        return row is null ? "0" : $"{row.Count}:{row.Max.Ticks}:{row.Sum}";
    }

    /// <inheritdoc />
    public async Task<HelpCorpusSnapshot> GetCorpusAsync(string productVersion, CancellationToken cancellationToken = default)
    {
        // Fail loudly on a malformed version: silently treating it as 0.0.0 changes which
        // min/max-gated articles are reachable and is unobservable.
        var running = HelpVersionResolver.Parse(productVersion)
                      ?? throw new ArgumentException($"'{productVersion}' is not a product version.", nameof(productVersion));

        // The stamp is read first, through its own context, before the rows below are loaded.
        var stamp = await GetStampAsync(cancellationToken);

        await using var db = _asyncDbFactory.CreateDbContext();

        // AsNoTracking + an explicit Include graph, without AsSplitQuery().
        var rows = await db.Set<CORHelp>().AsNoTracking()
            .Include(h => h.Category)
            .Include(h => h.AttainVersion)
            .Include(h => h.Tags).ThenInclude(t => t.Tag)
            .ToListAsync(cancellationToken);

        // All categories are loaded, including those no article uses.
        var categories = await db.Set<HelpCategory>().AsNoTracking().ToListAsync(cancellationToken);

        // The slug map is built from every loaded row, not just the resolved ones. A parent that
        // is filtered out by version still supplies its slug, but a parent with a blank slug
        // yields a null ParentSlug.
        var slugById = rows
            .Where(r => !string.IsNullOrWhiteSpace(r.Slug))
            .ToDictionary(r => r.Id, r => r.Slug.Trim());

        // The resolver gets the running version and selectors for slug, version string and id.
        // Each result carries the row plus RowVersion and NextVersion.
        var articles = HelpVersionResolver
            .Resolve(rows, r => r.Slug, r => r.AttainVersion?.AttainVersion, r => r.Id, running)
            .Select(c => new HelpArticleRecord
            {
                Id = c.Row.Id,
                // Trim at the read boundary so every consumer sees one key.
                Slug = c.Row.Slug.Trim(),
                Title = c.Row.Title ?? string.Empty,
                Content = c.Row.Content ?? string.Empty,
                Order = c.Row.Order,
                ParentSlug = c.Row.ParentArticleId is int parentId && slugById.TryGetValue(parentId, out var s) ? s : null,
                Category = c.Row.Category is null ? null : ToRecord(c.Row.Category),
                Tags = (c.Row.Tags ?? [])
                    .Where(t => t.Tag is not null && !string.IsNullOrWhiteSpace(t.Tag.Slug))
                    .Select(t => new HelpTagRecord
                    {
                        Slug = t.Tag!.Slug,
                        Title = t.Tag.Title ?? t.Tag.Slug,
                    })
                    .ToList(),
                ModifiedAt = c.Row.ModifiedAt,
                RowVersion = c.RowVersion,
                NextVersion = c.NextVersion,
            })
            .OrderBy(a => a.Order).ThenBy(a => a.Slug, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return new HelpCorpusSnapshot
        {
            Stamp = stamp,
            ResolvedFor = productVersion.Trim(),
            Articles = articles,
            Categories = categories.Select(ToRecord).ToList(),
        };
    }

    /// <summary>
    /// Title falls back to the slug, then to an empty string, so the record never carries a null
    /// title.
    /// </summary>
    private static HelpCategoryRecord ToRecord(HelpCategory category) => new()
    {
        Id = category.Id,
        Slug = category.Slug ?? string.Empty,
        Title = category.Title ?? category.Slug ?? string.Empty,
        Description = category.Description,
        Special = category.Special,
    };
}
