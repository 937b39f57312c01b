/*
 * Supplies the seed rows for source types through the ISeedDataProvider contract. The constructor
 * hands the base class InternalRef as its entity selector, and GetEntities returns seven
 * REFSourceType items built in one chained expression. The items match SourcesSeedData.SourceTypes
 * field for field, so a change to one list leaves the other out of step unless both are edited.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Storage.Seed;

/// <summary>
/// Exported under ISeedDataProvider rather than under its own type, so it is reached through that
/// interface.
/// </summary>
[Export(typeof(ISeedDataProvider))]
public class REFSourceTypeSeedDataProvider : SeedDataProviderBase<REFSourceType>
{
    /// <summary>
    /// The lambda picks InternalRef from each entity; all seven InternalRef values below differ,
    /// and a repeated one would give two items the same selected value.
    /// </summary>
    public REFSourceTypeSeedDataProvider() : base(e => e.InternalRef)
    {
    }

    /// <summary>
    /// Order climbs in steps of 10 from 10 to 70 through the chained New calls, and only the first
    /// two items are Active; the other five are seeded as inactive.
    /// </summary>
    public override IList<SeedItem<REFSourceType>> GetEntities()
    {
        return new List<SeedItem<REFSourceType>>()
            .New(new REFSourceType()
            {
                InternalRef = "sou-ref-typ-web",
                Title = "Official Website",
                Description = "Official organizational website",
                Active = true,
                Order = 10
            })
            .New(new REFSourceType()
            {
                InternalRef = "sou-ref-typ-doc-str",
                Title = "Strategy Document",
                Description = "Strategic planning document",
                Active = true,
                Order = 20
            })
            .New(new REFSourceType()
            {
                InternalRef = "sou-ref-typ-doc-pol",
                Title = "Policy Document",
                Description = "Organizational policy document",
                Active = false,
                Order = 30
            })
            .New(new REFSourceType()
            {
                InternalRef = "sou-ref-typ-doc-fin",
                Title = "Financial Document",
                Description = "Financial report or statement",
                Active = false,
                Order = 40
            })
            .New(new REFSourceType()
            {
                InternalRef = "sou-ref-typ-org",
                Title = "Organization Structure",
                Description = "Organizational structure document",
                Active = false,
                Order = 50
            })
            .New(new REFSourceType()
            {
                InternalRef = "sou-ref-typ-res",
                Title = "Third Party Research",
                Description = "External research report",
                Active = false,
                Order = 60
            })
            .New(new REFSourceType()
            {
                InternalRef = "sou-ref-typ-com",
                Title = "Competitive Intelligence",
                Description = "Competitive analysis document",
                Active = false,
                Order = 70
            });
    }
}
