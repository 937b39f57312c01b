using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.Messaging.Storage;

/// <summary>
/// Contract of the EF mappings of the Messaging module; <see cref="MessagingDbContext"/> adds them
/// to the core model.
/// </summary>
public interface IMessagingStorageMapping : IAttainStorageMapping
{
}
