using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage;

/// <summary>
/// Contract of the EF mappings of the AI module; <see cref="AiAttainDbContext"/> adds them to
/// the core model and <see cref="AiAttainMigrationsDbContext"/> builds its model from them alone.
/// </summary>
public interface IAIStorageMapping : IAttainStorageMapping
{
}
