namespace Attain.Storage.Contract;

/// <summary>
/// Defines a contract for retrieving database connection strings.
/// This abstraction is implemented by the host application
/// to provide connection strings from its configuration system.
/// </summary>
public interface IStorageConnection
{
    /// <summary>
    /// Gets a connection string by its name.
    /// </summary>
    /// <param name="name">The connection string name.</param>
    /// <returns>The connection string, or null if not found.</returns>
    string? GetConnectionString(string name);
}
