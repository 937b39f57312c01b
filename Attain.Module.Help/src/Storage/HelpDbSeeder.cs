using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Storage;

/// <summary>
/// Seeds the Help database with the seed data providers whose entities are in
/// <see cref="HelpDbContext"/>'s model.
/// </summary>
[Export(typeof(HelpDbSeeder))]
[Export(typeof(IStorageSeeder))]
public class HelpDbSeeder : StorageSeederBase
{
    public HelpDbSeeder(SeedDataProviderFactory factory) : base(factory)
    {
    }

    public override Type StorageContextType => typeof(HelpDbContext);
}
