/*
 * Seeds five source-authority levels, from Public to Executive Confirmed, each with an InternalRef
 * key, a title, a description, a Rank and an Active flag. The base class receives InternalRef as
 * the selector that identifies each row.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class REFSourceAuthoritySeedDataProvider : SeedDataProviderBase<REFSourceAuthority>
{
    public REFSourceAuthoritySeedDataProvider()
        : base(e => e.InternalRef)
    { }

    public override IList<SeedItem<REFSourceAuthority>> GetEntities()
    {
        // Entries are listed in rising Rank order, in steps of 20 from 10 to 90, and all are
        // Active. Sorting by Rank puts Public lowest and Executive Confirmed highest, and a level
        // with rank 40 would fall between Customer Provided and Contractual.
        return new List<SeedItem<REFSourceAuthority>>()
            .New(new REFSourceAuthority()
            {
                InternalRef = "sou-ref-aut-pub",
                Title = "Public",
                Rank = 10,
                Description = "Public statements",
                Active = true
            })
            .New(new REFSourceAuthority()
            {
                InternalRef = "sou-ref-aut-cus",
                Title = "Customer Provided",
                Rank = 30,
                Description = "Customer-provided documents",
                Active = true
            })
            .New(new REFSourceAuthority()
            {
                InternalRef = "sou-ref-aut-con",
                Title = "Contractual",
                Rank = 50,
                Description = "Contractual commitments",
                Active = true
            })
            .New(new REFSourceAuthority()
            {
                InternalRef = "sou-ref-aut-int",
                Title = "Internal Approved",
                Rank = 70,
                Description = "Internally approved documents",
                Active = true
            })
            .New(new REFSourceAuthority()
            {
                InternalRef = "sou-ref-aut-exe",
                Title = "Executive Confirmed",
                Rank = 90,
                Description = "Executive confirmed",
                Active = true
            });
    }
}
