using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECAchByIndHierarchy"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECAchByIndHierarchyMapping : VersionableMapping<SECAchByIndHierarchy>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECAchByIndHierarchyMapping"/> instance.
    /// </summary>
	public SECAchByIndHierarchyMapping()
		: base("SECAchByIndHierarchy", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<SECAchByIndHierarchy> builder)
	{
	}
}
