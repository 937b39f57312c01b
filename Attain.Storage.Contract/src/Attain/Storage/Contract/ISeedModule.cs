namespace Attain.Storage.Contract;

/// <summary>
/// A module of seed data: an exported part that <see cref="SeedDataProviderFactory"/> hands out by type
/// (<see cref="SeedDataProviderFactory.GetModules{TModule}"/>) to the seeders.
/// </summary>
public interface ISeedModule
{
}
