using Attain.Storage;

namespace Attain.Module.Scim.Storage;

/// <summary>
/// Contract under which the mappings of the SCIM module export themselves: <see cref="ScimDbContext"/>
/// takes them beside the Attain mappings, <see cref="ScimMigrationsDbContext"/> takes them alone.
/// </summary>
public interface IScimStorageMapping : IAttainStorageMapping
{
}
