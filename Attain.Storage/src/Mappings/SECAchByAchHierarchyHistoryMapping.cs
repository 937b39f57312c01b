using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECAchByAchHierarchyHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECAchByAchHierarchyHistoryMapping : HistoryMapping<SECAchByAchHierarchyHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECAchByAchHierarchyHistoryMapping"/> instance.
    /// </summary>
	public SECAchByAchHierarchyHistoryMapping()
		: base("SECAchByAchHierarchy_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<SECAchByAchHierarchyHistory> builder)
	{
	}
}
