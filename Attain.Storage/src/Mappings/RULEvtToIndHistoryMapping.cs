/*
 * Maps RULEvtToIndHistory for EF Core. The constructor gives HistoryMapping the name
 * "RULEvtToInd_History", and OnConfigureHistory maps RuleId and IndId on top of the base
 * configuration.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULEvtToIndHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULEvtToIndHistoryMapping : HistoryMapping<RULEvtToIndHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULEvtToIndHistoryMapping"/> instance.
    /// </summary>
	public RULEvtToIndHistoryMapping()
		: base("RULEvtToInd_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<RULEvtToIndHistory> builder)
	{
		// Neither column calls IsRequired, so EF Core's conventions for the property types decide
		// whether these columns accept null.
		builder.Property(e => e.RuleId)
			.HasColumnName("RuleId");

		builder.Property(e => e.IndId)
			.HasColumnName("IndId");
	}
}
