/*
 * Maps RULActToWhoHistory for EF Core. HistoryMapping receives the name "RULActToWho_History" from
 * the constructor, and OnConfigureHistory adds the RuleId and WhoId columns to the base
 * configuration.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULActToWhoHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULActToWhoHistoryMapping : HistoryMapping<RULActToWhoHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULActToWhoHistoryMapping"/> instance.
    /// </summary>
	public RULActToWhoHistoryMapping()
		: base("RULActToWho_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<RULActToWhoHistory> builder)
	{
		// These history columns omit IsRequired, so their nullability follows EF Core conventions
		// for each property's type.
		builder.Property(e => e.RuleId)
			.HasColumnName("RuleId");

		builder.Property(e => e.WhoId)
			.HasColumnName("WhoId");
	}
}
