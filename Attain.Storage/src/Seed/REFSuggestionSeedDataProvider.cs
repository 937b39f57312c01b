/*
 * Seeds the suggestion reference rows keyed by SuggestionConst values, so other code that uses
 * those constants finds the same InternalRef. Several suggestions are first added as active and
 * then switched off or retitled by an Update that follows on the same key.
 */
using System.Collections.Generic;

using Attain.Contract;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class REFSuggestionSeedDataProvider : SeedDataProviderBase<REFSuggestion>
{
    /// <summary>
    /// Passes InternalRef as the key that identifies each seeded row and each Update target.
    /// </summary>
    public REFSuggestionSeedDataProvider() : base(e => e.InternalRef)
    {
    }
    /// <summary>
    /// Nine suggestions are created: five end up inactive, two are retitled, and Orphan and
    /// MissingFutureIndicator keep their first values.
    /// </summary>
    public override IList<SeedItem<REFSuggestion>> GetEntities() => new List<SeedItem<REFSuggestion>>()
        .New(new()
        {
            InternalRef = SuggestionConst.MissingIndicators,
            Title = "Indicators are missing.",
            Active = true
        })
        .Update(SuggestionConst.MissingIndicators, x =>
        {
            // Deactivates the missing-indicators suggestion but keeps its row and title.
            x.Active = false;
        })
        .New(new()
        {
            InternalRef = SuggestionConst.MissingDeliverable,
            Title = "Deliverables are missing.",
            Active = true
        })
        .Update(SuggestionConst.MissingDeliverable, x =>
        {
            // Retitles the deliverable suggestion; its key and active flag stay the same.
            x.Title = "No deliverable defined.";
        })
        .New(new()
        {
            InternalRef = SuggestionConst.NotSupporting,
            Title = "Not supporting any other achievement.",
            Active = true
        })
        .Update(SuggestionConst.NotSupporting, x =>
        {
            // Rewords the not-supporting title; the suggestion stays active.
            x.Title = "Does not contribute to an achievement.";
        })
        .New(new()
        {
            InternalRef = SuggestionConst.Orphan,
            Title = "Not linked to any other achievement.",
            Active = true
        })
        .New(new()
        {
            InternalRef = SuggestionConst.OverdueSoon,
            Title = "Achievement will be overdue soon.",
            Active = true
        })
        .Update(SuggestionConst.OverdueSoon, x =>
        {
            // The same deactivation follows for OverdueSoon, IndicatorOverdueSoon,
            // LongPendingApproval and Abandoned.
            x.Active = false;
        })
        .New(new()
        {
            InternalRef = SuggestionConst.IndicatorOverdueSoon,
            Title = "One of the indicators will be overdue soon.",
            Active = true
        })
        .Update(SuggestionConst.IndicatorOverdueSoon, x =>
        {
            x.Active = false;
        })
        .New(new()
        {
            InternalRef = SuggestionConst.LongPendingApproval,
            Title = "Pending approval for quite some time.",
            Active = true
        })
        .Update(SuggestionConst.LongPendingApproval, x =>
        {
            x.Active = false;
        })
        .New(new()
        {
            InternalRef = SuggestionConst.Abandoned,
            Title = "Not updated for quite some time.",
            Active = true
        })
        .Update(SuggestionConst.Abandoned, x =>
        {
            // Abandoned is the last suggestion turned off. The MissingFutureIndicator entry after
            // it has no Update and stays active.
            x.Active = false;
        })
        .New(new()
        {
            InternalRef = SuggestionConst.MissingFutureIndicator,
            Title = "No Future Indicator.",
            Active = true
        });
}
