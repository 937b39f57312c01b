/*
 * Seeds three support categories, Question, Problem and Improvement, keyed by short InternalRef
 * codes given to the base class.
 */
using System.Collections.Generic;

using Attain.Storage.Contract;
using Attain.Storage.Entities;

using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class REFSupportCategorySeedDataProvider : SeedDataProviderBase<REFSupportCategory>
{
    public REFSupportCategorySeedDataProvider() : base(e => e.InternalRef)
    {
    }
    /// <summary>
    /// These rows set no Active flag and have no Update entries, so every other field keeps the
    /// entity's default.
    /// </summary>
    public override IList<SeedItem<REFSupportCategory>> GetEntities() => new List<SeedItem<REFSupportCategory>>()
        .New(new()
        {
            InternalRef = "que",
            Title = "Question"
        })
        .New(new()
        {
            InternalRef = "pro",
            Title = "Problem"
        })
        .New(new()
        {
            InternalRef = "imp",
            Title = "Improvement"
        });
}
