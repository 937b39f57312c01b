namespace Attain.Storage.Contract;

/// <summary>
/// Interface for initializing and seeding storage contexts
/// </summary>
public interface IStorageSeeder
{
    /// <summary>
    /// Gets the storage context type this seeder is for
    /// </summary>
    Type StorageContextType { get; }

    /// <summary>
    /// Seeds the database with initial data
    /// </summary>
    /// <param name="db">The storage context to seed</param>
    void Seed(StorageContext db);
}
