using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage;

/// <summary>
/// Contract of the EF mappings of the Sources module; <see cref="SourcesDbContext"/> adds them to
/// the core model and <see cref="SourcesMigrationsDbContext"/> builds its model from them alone.
/// </summary>
public interface ISourcesStorageMapping : IAttainStorageMapping
{
}
