using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage;

/// <summary>
/// Contract of the EF mappings of the Help module; <see cref="HelpDbContext"/> builds its model
/// from every mapping exported under it.
/// </summary>
public interface IHelpStorageMapping : IStorageMapping
{
}
