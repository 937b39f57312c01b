/*
 * Maps RULActToAcc for EF Core. The constructor gives VersionableMapping the name "RULActToAcc"
 * and Id as the key selector, and OnConfigureVersionable adds RuleId and AccId as columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULActToAcc"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULActToAccMapping : VersionableMapping<RULActToAcc>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULActToAccMapping"/> instance.
    /// </summary>
	public RULActToAccMapping()
		: base("RULActToAcc", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<RULActToAcc> builder)
	{
		// IsRequired makes the column non-nullable in the model, and HasColumnName keeps it
		// "RuleId" even if the property is renamed.
		builder.Property(e => e.RuleId)
			.IsRequired()
			.HasColumnName("RuleId");

		builder.Property(e => e.AccId)
			.IsRequired()
			.HasColumnName("AccId");
	}
}
