/*
 * Manages achievement quality ratings for the Deliverable factor. It can read a stored rating, run
 * the deliverable advisor to produce a new one, advise every achievement that has no rating, write
 * a proposed description back, and copy ratings onto list items. AdviseAsync builds an AchModel
 * from the database, hands it to the advisor, then re-reads the stored row through GetAsync. Its
 * result therefore depends on the advisor having saved a row. AdviseUnadvisedAsync calls
 * AdviseAsync once per unrated achievement, so for any other factor it queries but yields nothing.
 */
using System.Runtime.CompilerServices;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Attain.Storage.Entities;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Quality operations keyed by achievement id; only AchievementQualityFactor.Deliverable produces
/// results.
/// </summary>
public interface IQualityAdvisorUtilityService : IAiCoreUtilityService
{
    /// <summary>
    /// Returns the stored quality row for the achievement and factor, or null.
    /// </summary>
    Task<AchQualityModel?> GetAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs the advisor for one achievement and returns the row it stored, or null.
    /// </summary>
    Task<AchQualityModel?> AdviseAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default);

    /// <summary>
    /// Streams quality assessments for achievements that have no stored quality row for the given factor, evaluating each in turn.
    /// </summary>
    IAsyncEnumerable<AchQualityModel> AdviseUnadvisedAsync(AchievementQualityFactor factor, CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes the assessment's proposed change into the achievement's first deliverable and reports
    /// whether anything was attempted.
    /// </summary>
    Task<bool> ApplyAsync(AchQualityModel achQuality, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets Rating on each item in place from stored Deliverable ratings.
    /// </summary>
    Task ApplyRatingsOnAsync(List<AchItemModel> achItems, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns every quality row of the achievement across all factors.
    /// </summary>
    Task<ICollection<AchQualityModel>> GetQualityHistoryAsync(int achId, CancellationToken cancellationToken = default);
}

[ServiceExport(typeof(IQualityAdvisorUtilityService), typeof(IAiCoreUtilityService), DependencyScope.Scoped)]
public class QualityAdvisorUtilityService(AiCoreDependencies coreDependencies, IDeliverableQualityAdvisorService deliverableAdvisor) : AiCoreUtilityService(coreDependencies), IQualityAdvisorUtilityService
{
    /// <summary>
    /// Produces and stores the assessment; AdviseAsync only reads back what it saved.
    /// </summary>
    private readonly IDeliverableQualityAdvisorService _deliverableAdvisor = deliverableAdvisor ?? throw new ArgumentNullException(nameof(deliverableAdvisor));

    [LogBefore("get quality rating for achievement #{achId}, factor '{factor}'")]
    public async Task<AchQualityModel?> GetAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default)
    {
        // Other factors have no stored ratings, so null is returned without querying.
        if (factor != AchievementQualityFactor.Deliverable)
        {
            return null;
        }

        // Read-only lookup; yields null when the advisor has not stored a row yet.
        AchQuality? achQuality = await Db.Set<AchQuality>().AsNoTracking().FirstOrDefaultAsync(aq => aq.Factor == factor && aq.AchId == achId, cancellationToken);

        return achQuality?.ToModel();
    }

    [LogBefore("advise quality for achievement #{achId}, factor '{factor}'")]
    public async Task<AchQualityModel?> AdviseAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default)
    {
        if (factor != AchievementQualityFactor.Deliverable)
        {
            return null;
        }

        // A missing achievement throws AttainException instead of returning null, unlike a missing
        // rating.
        CORAch ach = await Db.Set<CORAch>().AsNoTracking()
                                 .Include(a => a.AchToDeliverable)
                                 .ThenInclude(d => d.Deliverable)
                                 .FirstOrDefaultAsync(a => a.Id == achId, cancellationToken)
                     ?? throw new AttainException($"Achievement #{achId} not found.");

        // Takes the last name of the linked individual with the lowest IndId; null when no one is
        // linked, which leaves IndLinks empty.
        string? lastName = await Db.Set<CORAchToInd>().AsNoTracking()
            .Where(l => l.AchId == ach.Id)
            .OrderBy(l => l.IndId)
            .Select(l => l.Ind.LastName)
            .FirstOrDefaultAsync(cancellationToken);

        // Deliverables are ordered by DeliverableId so the first one the advisor sees is the same
        // one ApplyAsync later rewrites.
        AchModel achModel = new AchModel
        {
            Id = ach.Id,
            Title = ach.Title,
            EndDate = ach.EndDate,
            Deliverables = ach.AchToDeliverable?
                               .OrderBy(d => d.DeliverableId)
                               .Select(d => new DeliverableItemModel { Description = d.Deliverable?.Description })
                               .ToList()
                           ?? new List<DeliverableItemModel>(),
            IndLinks = lastName is null
                ? new List<IndItemLinkedToAchModel>()
                : new List<IndItemLinkedToAchModel> { new IndItemLinkedToAchModel { LastName = lastName } }
        };

        // Nothing is returned here; the advisor's outcome is observed only through the row it
        // stores.
        await _deliverableAdvisor.AdviseAsync(achModel, cancellationToken);

        return await GetAsync(achId, factor, cancellationToken);
    }

    [LogBefore("advise unadvised achievements for factor '{factor}'")]
    public async IAsyncEnumerable<AchQualityModel> AdviseUnadvisedAsync(AchievementQualityFactor factor, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Rated ids are loaded into memory and sent back as a list for Contains in the next query.
        List<int> ratedAchIds = await Db.Set<AchQuality>().AsNoTracking()
            .Where(x => factor == x.Factor)
            .Select(x => x.AchId)
            .Distinct()
            .ToListAsync(cancellationToken);

        // Highest achievement id is advised first.
        List<int> unadvisedAchIds = await Db.Set<CORAch>().AsNoTracking()
            .Where(a => !ratedAchIds.Contains(a.Id))
            .Select(a => a.Id)
            .OrderByDescending(id => id)
            .ToListAsync(cancellationToken);

        // Achievements are advised one at a time, each awaiting the advisor before the next
        // starts.
        foreach (int achId in unadvisedAchIds)
        {
            // Stops between achievements, so a cancel never abandons one midway through this loop.
            cancellationToken.ThrowIfCancellationRequested();

            AchQualityModel? result = await AdviseAsync(achId, factor, cancellationToken);

            // Skips achievements for which the advisor stored no row.
            if (result is not null)
            {
                yield return result;
            }
        }
    }

    [LogBefore("apply quality assessment for achievement #{achQuality.AchId}")]
    public async Task<bool> ApplyAsync(AchQualityModel achQuality, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(achQuality);

        // Returns false with no database access when there is nothing to apply.
        if (string.IsNullOrEmpty(achQuality.Assessment?.ProposedChange))
        {
            return false;
        }

        // The query is tracked, so the description change below is saved by SaveChangesAsync.
        AchDeliverable? achDeliverable = await Db.Set<CORAchToAchDeliverable>()
                                                        .Include(link => link.Deliverable)
                                                        .Where(link => link.AchId == achQuality.AchId)
                                                        .OrderBy(link => link.DeliverableId)
                                                        .Select(link => link.Deliverable)
                                                        .FirstOrDefaultAsync(cancellationToken);

        if (achDeliverable is not null)
        {
            // apply description
            achDeliverable.Description = achQuality.Assessment.ProposedChange;
        }

        // Found by the quality row's own Id, not by AchId; an unknown Id leaves ratings untouched.
        AchQuality? achQualityEntity = await Db.Set<AchQuality>().FirstOrDefaultAsync(aq => aq.Id == achQuality.Id, cancellationToken);
        if (achQualityEntity is not null)
        {
            achQualityEntity.Rating = 5; // Update the rating to 5 after applying the change
        }

        // Saves even when neither entity was found, and still returns true.
        await Db.SaveChangesAsync(cancellationToken);
        return true;
    }

    [LogBefore("apply ratings on {achItems.Count} achievement items")]
    public async Task ApplyRatingsOnAsync(List<AchItemModel> achItems, CancellationToken cancellationToken = default)
    {
        // A null or empty list is a no-op rather than an error.
        if (achItems is null || achItems.Count == 0)
        {
            return;
        }

        List<int> achIds = achItems.Select(a => a.Id).ToList();

        // One query fetches ratings for all items, avoiding a round trip per item.
        var ratings = await Db.Set<AchQuality>().AsNoTracking()
            .Where(x => achIds.Contains(x.AchId) && x.Factor == AchievementQualityFactor.Deliverable)
            .Select(x => new { x.AchId, x.Rating })
            .ToListAsync(cancellationToken);

        foreach (AchItemModel achItem in achItems)
        {
            // Items without a row get null, overwriting any earlier value; for ids 3 and 7 with
            // only 3 rated, item 7 ends with Rating null.
            achItem.Rating = ratings.FirstOrDefault(x => x.AchId == achItem.Id)?.Rating;
        }
    }

    [LogBefore("get quality history for achievement #{achId}")]
    public async Task<ICollection<AchQualityModel>> GetQualityHistoryAsync(int achId, CancellationToken cancellationToken = default)
    {
        // Newest ModifiedAt first; conversion to models happens after the query runs.
        return (await Db.Set<AchQuality>().AsNoTracking()
            .Where(q => q.AchId == achId)
            .OrderByDescending(q => q.ModifiedAt)
            .ToListAsync(cancellationToken))
            .Select(q => q.ToModel())
            .ToList();
    }
}
