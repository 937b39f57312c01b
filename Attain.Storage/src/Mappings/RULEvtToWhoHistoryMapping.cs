/*
 * Maps RULEvtToWhoHistory for EF Core. The constructor passes HistoryMapping the name
 * "RULEvtToWho_History", and OnConfigureHistory adds the RuleId and WhoId columns to the base
 * setup.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULEvtToWhoHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULEvtToWhoHistoryMapping : HistoryMapping<RULEvtToWhoHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULEvtToWhoHistoryMapping"/> instance.
    /// </summary>
	public RULEvtToWhoHistoryMapping()
		: base("RULEvtToWho_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<RULEvtToWhoHistory> builder)
	{
		// These columns are not marked required, so their nullability follows EF Core's
		// conventions for the property types.
		builder.Property(e => e.RuleId)
			.HasColumnName("RuleId");

		builder.Property(e => e.WhoId)
			.HasColumnName("WhoId");
	}
}
