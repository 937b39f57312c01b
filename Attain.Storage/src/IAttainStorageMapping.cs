using Attain.Storage.Contract;

namespace Attain.Storage;

/// <summary>
/// Contract under which the mappings of the Attain storage export themselves; AttainDbContext and the
/// contexts derived from it take every mapping exported under it.
/// </summary>
public interface IAttainStorageMapping : IStorageMapping
{
}
