using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Contract;

/// <summary>
/// Interface for configuring entity type mappings directly on the ModelBuilder.
/// </summary>
public interface IStorageMapping
{
    /// <summary>
    /// Configures the entity model using the provided ModelBuilder.
    /// </summary>
    /// <param name="builder">The ModelBuilder to use for configuration.</param>
    void Configure(ModelBuilder builder);
}
