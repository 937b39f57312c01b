using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECAchByIndHierarchyHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECAchByIndHierarchyHistoryMapping : HistoryMapping<SECAchByIndHierarchyHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECAchByIndHierarchyHistoryMapping"/> instance.
    /// </summary>
	public SECAchByIndHierarchyHistoryMapping()
		: base("SECAchByIndHierarchy_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<SECAchByIndHierarchyHistory> builder)
	{
	}
}
