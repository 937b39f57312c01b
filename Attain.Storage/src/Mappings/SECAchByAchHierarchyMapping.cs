using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECAchByAchHierarchy"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECAchByAchHierarchyMapping : VersionableMapping<SECAchByAchHierarchy>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECAchByAchHierarchyMapping"/> instance.
    /// </summary>
	public SECAchByAchHierarchyMapping()
		: base("SECAchByAchHierarchy", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<SECAchByAchHierarchy> builder)
	{
	}
}
