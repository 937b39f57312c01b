/*
 * Maps SECRole for EF Core. The constructor supplies VersionableMapping with the name "SECRole"
 * and Id as the key selector, and OnConfigureVersionable declares the Title, Active, Primary and
 * Mask columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECRole"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECRoleMapping : VersionableMapping<SECRole>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECRoleMapping"/> instance.
    /// </summary>
	public SECRoleMapping()
		: base("SECRole", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<SECRole> builder)
	{
		// All four columns call IsRequired, so each one is non-nullable in the model.
		builder.Property(e => e.Title)
			.IsRequired()
			.HasColumnName("Title");

		builder.Property(e => e.Active)
			.IsRequired()
			.HasColumnName("Active");

		// HasColumnName keeps the column named "Primary" even if the property is renamed.
		builder.Property(e => e.Primary)
			.IsRequired()
			.HasColumnName("Primary");

		builder.Property(e => e.Mask)
			.IsRequired()
			.HasColumnName("Mask");
	}
}
