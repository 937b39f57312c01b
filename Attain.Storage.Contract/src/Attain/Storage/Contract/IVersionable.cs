namespace Attain.Storage.Contract;

/// <summary>
/// Indicates the mode to be used when seeding (or configuring db) an IVersionable entity
/// </summary>
public enum SeedMode { Create, Update, Delete, UpdateDefaults }

/// <summary>
/// Defines an entity identified by an integer Id.
/// </summary>
public interface IVersionable
{
    /// <summary>
    /// Gets or sets the unique identifier for the entity.
    /// </summary>
    int Id { get; set; }
}
