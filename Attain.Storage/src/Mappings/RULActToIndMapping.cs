/*
 * Maps RULActToInd for EF Core. The constructor passes VersionableMapping the name "RULActToInd"
 * and Id as the key selector, and OnConfigureVersionable declares RuleId and IndId.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULActToInd"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULActToIndMapping : VersionableMapping<RULActToInd>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULActToIndMapping"/> instance.
    /// </summary>
	public RULActToIndMapping()
		: base("RULActToInd", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<RULActToInd> builder)
	{
		// IsRequired marks each column non-nullable in the model, and the explicit column name
		// stays fixed if the property is renamed.
		builder.Property(e => e.RuleId)
			.IsRequired()
			.HasColumnName("RuleId");

		builder.Property(e => e.IndId)
			.IsRequired()
			.HasColumnName("IndId");
	}
}
