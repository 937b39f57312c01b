/*
 * Supplies seed items for SYSHighlight, selecting rows by ProductVersion through the selector
 * passed to the base constructor.
 */
using System.Linq.Expressions;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class SYSHighlightSeedDataProvider : SeedDataProviderBase<SYSHighlight>
{
    public SYSHighlightSeedDataProvider() : base(e => e.ProductVersion)
    {
    }

    public override IList<SeedItem<SYSHighlight>> GetEntities()
    {
        // The list holds one Delete entry and no New entries for this table.
        return new List<SeedItem<SYSHighlight>>()
            .Delete("6.0.2.0809");
    }
}
