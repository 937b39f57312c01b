/*
 * Maps SECPermissionLevel for EF Core on top of VersionableMapping. The constructor passes no
 * arguments, so the base's parameterless constructor runs, and OnConfigureVersionable adds Title
 * and Mask as required columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECPermissionLevel"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECPermissionLevelMapping : VersionableMapping<SECPermissionLevel>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECPermissionLevelMapping"/> instance.
    /// </summary>
	public SECPermissionLevelMapping()
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<SECPermissionLevel> builder)
	{
		// IsRequired makes Title non-nullable in the model, so saving a level without a title
		// fails.
		builder.Property(e => e.Title)
			.IsRequired()
			.HasColumnName("Title");

		builder.Property(e => e.Mask)
			.IsRequired()
			.HasColumnName("Mask");
	}
}
