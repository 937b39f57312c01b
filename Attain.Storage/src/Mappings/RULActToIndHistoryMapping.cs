/*
 * Maps RULActToIndHistory for EF Core. The constructor gives HistoryMapping the name
 * "RULActToInd_History", and OnConfigureHistory maps the RuleId and IndId columns beyond what the
 * base sets up.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULActToIndHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULActToIndHistoryMapping : HistoryMapping<RULActToIndHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULActToIndHistoryMapping"/> instance.
    /// </summary>
	public RULActToIndHistoryMapping()
		: base("RULActToInd_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<RULActToIndHistory> builder)
	{
		// No IsRequired call is made on either column, so EF Core's type-based conventions decide
		// whether null is allowed.
		builder.Property(e => e.RuleId)
			.HasColumnName("RuleId");

		builder.Property(e => e.IndId)
			.HasColumnName("IndId");
	}
}
