/*
 * Maps RULActToExtHistory for EF Core. The constructor passes HistoryMapping the name
 * "RULActToExtHistory_History" exactly as written, and OnConfigureHistory adds the RuleId and
 * ExternalAddress columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULActToExtHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULActToExtHistoryMapping : HistoryMapping<RULActToExtHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULActToExtHistoryMapping"/> instance.
    /// </summary>
	public RULActToExtHistoryMapping()
		: base("RULActToExtHistory_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<RULActToExtHistory> builder)
	{
		builder.Property(e => e.RuleId)
			.HasColumnName("RuleId");

		// ExternalAddress is not marked required, so its nullability comes from EF Core's
		// conventions for its property type.
		builder.Property(e => e.ExternalAddress)
			.HasColumnName("ExternalAddress");
	}
}
