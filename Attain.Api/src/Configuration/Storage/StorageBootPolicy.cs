namespace Attain.Api.Configuration.Storage;

/// <summary>
/// Decides whether base content (tutorial pages, help articles, migration
/// baselines) should be seeded on this boot. Explicit bool parameters keep
/// the decision testable exactly the way the production branch uses it.
/// </summary>
public static class StorageBootPolicy
{
    /// <summary>
    /// Seeding runs after migrations (new content reaches existing databases),
    /// when the setting is on, or when baselines are missing (a fresh database
    /// that no migration has touched).
    /// </summary>
    public static bool ShouldSeed(bool migrated, bool seedAtBoot, bool baselineMissing) =>
        migrated || seedAtBoot || baselineMissing;
}
