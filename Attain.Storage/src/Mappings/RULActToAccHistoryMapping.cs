/*
 * Maps RULActToAccHistory for EF Core. The constructor hands HistoryMapping the name
 * "RULActToAcc_History", and OnConfigureHistory adds the RuleId and AccId columns to whatever the
 * base configures.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULActToAccHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULActToAccHistoryMapping : HistoryMapping<RULActToAccHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULActToAccHistoryMapping"/> instance.
    /// </summary>
	public RULActToAccHistoryMapping()
		: base("RULActToAcc_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<RULActToAccHistory> builder)
	{
		// Neither column calls IsRequired here, so whether it may hold null follows EF Core's
		// conventions for the property's type.
		builder.Property(e => e.RuleId)
			.HasColumnName("RuleId");

		builder.Property(e => e.AccId)
			.HasColumnName("AccId");
	}
}
