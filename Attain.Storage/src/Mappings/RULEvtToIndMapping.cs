/*
 * Maps RULEvtToInd for EF Core. VersionableMapping gets the name "RULEvtToInd" and Id as the key
 * selector, and OnConfigureVersionable adds RuleId and IndId.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULEvtToInd"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULEvtToIndMapping : VersionableMapping<RULEvtToInd>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULEvtToIndMapping"/> instance.
    /// </summary>
	public RULEvtToIndMapping()
		: base("RULEvtToInd", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<RULEvtToInd> builder)
	{
		// IsRequired keeps these columns non-nullable in the model, and HasColumnName fixes their
		// names against later property renames.
		builder.Property(e => e.RuleId)
			.IsRequired()
			.HasColumnName("RuleId");

		builder.Property(e => e.IndId)
			.IsRequired()
			.HasColumnName("IndId");
	}
}
