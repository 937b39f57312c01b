/*
 * Maps RULActToWho for EF Core. The constructor supplies VersionableMapping with the name
 * "RULActToWho" and Id as the key, and OnConfigureVersionable adds RuleId and WhoId.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULActToWho"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULActToWhoMapping : VersionableMapping<RULActToWho>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULActToWhoMapping"/> instance.
    /// </summary>
	public RULActToWhoMapping()
		: base("RULActToWho", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<RULActToWho> builder)
	{
		// IsRequired on both columns makes them non-nullable, and HasColumnName pins the names
		// "RuleId" and "WhoId" to the database columns.
		builder.Property(e => e.RuleId)
			.IsRequired()
			.HasColumnName("RuleId");

		builder.Property(e => e.WhoId)
			.IsRequired()
			.HasColumnName("WhoId");
	}
}
