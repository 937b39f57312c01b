using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage;

/// <summary>
/// Contract of the EF mappings of the Communication module; <see cref="CommunicationDbContext"/>
/// adds them to the core model and <see cref="CommunicationMigrationsDbContext"/> builds its model
/// from them alone.
/// </summary>
public interface ICommunicationStorageMapping : IAttainStorageMapping
{
}
