using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECAchByTypeHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECAchByTypeHistoryMapping : HistoryMapping<SECAchByTypeHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECAchByTypeHistoryMapping"/> instance.
    /// </summary>
	public SECAchByTypeHistoryMapping()
		: base("SECAchByType_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<SECAchByTypeHistory> builder)
	{
	}
}
