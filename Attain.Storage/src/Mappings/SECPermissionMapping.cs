using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECPermission"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECPermissionMapping : VersionableMapping<SECPermission>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECPermissionMapping"/> instance.
    /// </summary>
	public SECPermissionMapping()
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<SECPermission> builder)
	{
		builder.Property(e => e.Title)
			.IsRequired()
			.HasColumnName("Title");

		builder.Property(e => e.Mask)
			.IsRequired()
			.HasColumnName("Mask");
	}
}
