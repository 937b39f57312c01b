/*
 * Maps SECPermissionLevelToPermission for EF Core. The class is marked with Export for
 * IAttainStorageMapping, and its constructor uses the base's parameterless constructor.
 * OnConfigureVersionable adds only a unique composite index.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECPermissionLevelToPermission"/> mapping configuration.
/// </summary>
[Export(typeof(IAttainStorageMapping))]
public class SECPermissionLevelToPermissionMapping : VersionableMapping<SECPermissionLevelToPermission>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECPermissionLevelToPermissionMapping"/> instance.
    /// </summary>
	public SECPermissionLevelToPermissionMapping()
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<SECPermissionLevelToPermission> builder)
	{
		// The unique index allows each PermissionLevelId and PermissionId pair only once, so a
		// second row with level 3 and permission 7 is rejected by the database.
		builder.HasIndex( e => new {
				e.PermissionLevelId, e.PermissionId
			})
			.HasDatabaseName("IX_PermLvlToPerm")
			.IsUnique();
	}
}
