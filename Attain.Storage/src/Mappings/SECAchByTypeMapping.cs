using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECAchByType"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECAchByTypeMapping : VersionableMapping<SECAchByType>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECAchByTypeMapping"/> instance.
    /// </summary>
	public SECAchByTypeMapping()
		: base("SECAchByType", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<SECAchByType> builder)
	{
	}
}
