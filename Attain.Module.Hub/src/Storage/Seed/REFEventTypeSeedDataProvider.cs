/*
 * Seeds one active reference event type, integrated-systems-synchronized.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(220)]
public class REFEventTypeSeedDataProvider : SeedDataProviderBase<REFEventType>
{
    public REFEventTypeSeedDataProvider() : base(e => e.InternalRef)
    { }

    public override IList<SeedItem<REFEventType>> GetEntities()
    {
        return new List<SeedItem<REFEventType>>()
            .New(new REFEventType { InternalRef = "integrated-systems-synchronized", Title = "Integrated System Synchronized", Active = true });
    }
}
